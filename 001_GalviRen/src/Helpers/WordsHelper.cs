/*
 * Supplies a list of word items, reusing orphan items from the database before downloading new
 * ones.
 */
using GalviRen.Entities;
using GalviRen.RecordingDb;
using GalviRen.Webservice;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviRen.Helpers
{
    public class WordsHelper
    {

        /// <summary>
        /// With no orphans, downloads numberOfWordsToGet words and saves them. With more orphans
        /// than requested, deletes every orphan by DbId and re-saves only the first
        /// numberOfWordsToGet distinct ones; for example, 5 orphans and 3 requested gives 5 deletes
        /// and 3 saves. Otherwise the orphans come back as they are, even when there are fewer than
        /// requested.
        /// </summary>
        public static async Task<List<WordItem>> GetWords(RecordingsDatabase db, int numberOfWordsToGet, ILogger logger)
        {
            List<WordItem> retList = await db.GetOrphanRecordingWordItemsAsync();

            if (retList.Count == 0)
            {
                logger.Log("GetWords", "Fetching new word items...");
                var datagetter = new DataRetriever();
                retList = await datagetter.DownloadWords(numberOfWordsToGet);
                db.SaveWords(retList);
            }
            else
            {
                logger.Log("GetWords", "Reusing orphan word items...");
                if (retList.Count > numberOfWordsToGet) {
                    logger.Log("GetWords", "[TOO MUCH ORPHANS!] Cleaning this mess up a bit...");
                    // keepItems is built before the deletes, and Distinct compares by reference
                    // because WordItem does not override Equals.
                    var keepItems = retList.Distinct().Take(numberOfWordsToGet).ToList();
                    foreach (var item in retList)
                    {
                        await db.DeleteRecordWordAsync(item.DbId);
                    }

                    retList = keepItems;

                    db.SaveWords(retList);
                }
            }

            return retList;
        }

    }
}
