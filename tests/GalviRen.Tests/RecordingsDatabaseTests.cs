/*
 * Checks RecordingsDatabase on a throwaway file per test. Saving assigns an ID and then updates,
 * recordings list newest first with their words, deleting a recording removes its words, and
 * SaveWords rows come back as orphans. NewDatabase and Orphans are also used by WordsHelperTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GalviRen.Entities;
using GalviRen.RecordingDb;
using GalviRen.RecordingDb.Model;
using Xunit;

namespace GalviRen.Tests
{
    public class RecordingsDatabaseTests
    {
        /// <summary>
        /// Each call names a new file with a fresh GUID in the temp folder, so no test sees another
        /// test's rows.
        /// </summary>
        internal static RecordingsDatabase NewDatabase()
        {
            return new RecordingsDatabase(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3"));
        }

        /// <summary>
        /// Rereads the orphan list up to 100 more times, 20 ms apart (about 2 s), until it holds
        /// count items. It returns the last list read even if the count is never reached, so
        /// callers still assert on it.
        /// </summary>
        internal static async Task<List<WordItem>> Orphans(RecordingsDatabase db, int count)
        {
            var list = await db.GetOrphanRecordingWordItemsAsync();
            for (int i = 0; i < 100 && list.Count != count; i++)
            {
                await Task.Delay(20);
                list = await db.GetOrphanRecordingWordItemsAsync();
            }
            return list;
        }

        [Fact]
        public async Task AFreshDatabaseAnswersRightAfterItIsMade()
        {
            Assert.Empty(await NewDatabase().GetOrphanRecordingWordItemsAsync());
        }

        [Fact]
        public async Task SaveInsertsThenUpdates()
        {
            var db = NewDatabase();
            var item = new RecordingItem { TrackName = "a" };
            await db.SaveRecordingItemAsync(item);
            // A nonzero ID shows the first save inserted a row. The second save with the same ID
            // must replace that row, which Assert.Single checks.
            Assert.NotEqual(0, item.ID);
            item.TrackName = "b";
            await db.SaveRecordingItemAsync(item);
            var all = await db.GetRecordingItemsAsync();
            Assert.Equal("b", Assert.Single(all).TrackName);
        }

        [Fact]
        public async Task RecordingsComeNewestFirstWithTheirWordsAndDeleteTakesTheWords()
        {
            var db = NewDatabase();
            var old = new RecordingItem { RecordingDate = new DateTime(2020, 1, 1) };
            var recent = new RecordingItem { RecordingDate = new DateTime(2021, 1, 1) };
            await db.SaveRecordingItemAsync(old);
            await db.SaveRecordingItemAsync(recent);
            await db.SaveRecordingWordItemAsync(new RecordingWordItem { Word = "vieux", RecordingItemId = old.ID });
            await db.SaveRecordingWordItemAsync(new RecordingWordItem { Word = "neuf", RecordingItemId = recent.ID });

            var list = await db.GetRecordingsWithWordsAsync();
            // Old is saved first, yet the 2021 recording comes before the 2020 one, so the order
            // follows RecordingDate descending, not insertion.
            Assert.Equal(new[] { recent.ID, old.ID }, new[] { list[0].Recording.ID, list[1].Recording.ID });
            Assert.Equal("neuf", Assert.Single(list[0].Words).Word);
            Assert.Equal("vieux", Assert.Single(list[1].Words).Word);

            await db.DeleteRecordItemAsync(old);
            Assert.Empty(await db.GetRecordingWordItemsAsync(old.ID));
            Assert.Single(await db.GetRecordingItemsAsync());
        }

        [Fact]
        public async Task SaveWordsStoresOrphansThatMapBack()
        {
            var db = NewDatabase();
            db.SaveWords(new List<WordItem> { new WordItem { Id = 7, Word = "rime" } });
            var orphan = Assert.Single(await Orphans(db, 1));
            Assert.Equal(7, orphan.Id);
            Assert.Equal("rime", orphan.Word);
            // SaveWords keeps the word's own Id in ReferenceId and leaves RecordingItemId at 0,
            // meaning no recording; DbId is the stored row's key.
            var row = await db.GetRecordingWordItemAsync(orphan.DbId);
            Assert.Equal(0, row.RecordingItemId);
            Assert.Equal(7, row.ReferenceId);
        }
    }
}
