/*
 * Checks how WordsHelper.GetWords reuses orphan words already in the database, with a logger that
 * drops every message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviRen.Entities;
using GalviRen.Helpers;
using Xunit;

namespace GalviRen.Tests
{
    public class WordsHelperTests
    {
        internal class TestLogger : ILogger
        {
            public void Log(string context, string message) { }
            public void LogError(string context, string message, Exception ex) { }
        }

        /// <summary>
        /// Ids run from 1 to count with words from mot1 onward, so 2 gives (1, mot1) and (2, mot2).
        /// </summary>
        static List<WordItem> Words(int count)
        {
            return Enumerable.Range(1, count).Select(i => new WordItem { Id = i, Word = "mot" + i }).ToList();
        }

        [Fact]
        public async Task ReusesTheOrphans()
        {
            var db = RecordingsDatabaseTests.NewDatabase();
            db.SaveWords(Words(2));
            await RecordingsDatabaseTests.Orphans(db, 2);
            var words = await WordsHelper.GetWords(db, 5, new TestLogger());
            // With 2 orphans and 5 asked for, exactly those 2 come back in order, and nothing else
            // is added.
            Assert.Equal(new[] { "mot1", "mot2" }, words.Select(w => w.Word));
        }

        [Fact]
        public async Task CutsTooManyOrphansDownToTheCount()
        {
            var db = RecordingsDatabaseTests.NewDatabase();
            db.SaveWords(Words(5));
            await RecordingsDatabaseTests.Orphans(db, 5);
            var words = await WordsHelper.GetWords(db, 3, new TestLogger());
            Assert.Equal(3, words.Count);
            // Polling shows the database settles at 3 orphans after GetWords, so the 2 surplus
            // rows stop counting as orphans.
            Assert.Equal(3, (await RecordingsDatabaseTests.Orphans(db, 3)).Count);
        }
    }
}
