/*
 * Keeps recordings and their words in one SQLite file behind an async connection, and creates both
 * tables synchronously in the constructor. Word rows point to a recording through RecordingItemId.
 * SaveWords leaves that at 0, and GetOrphanRecordingWordItemsAsync collects exactly those rows.
 * Reads join the two tables in code, and deleting a recording removes its words first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using GalviRen.Entities;
using GalviRen.RecordingDb.Model;

namespace GalviRen.RecordingDb
{
	public class RecordingsDatabase
	{
		SQLiteAsyncConnection database;

		public RecordingsDatabase (string dbPath)
		{
			database = new SQLiteAsyncConnection(dbPath, true);
			// The tables exist before the constructor returns, so a query issued right after
			// construction finds them.
			CreateDatabase();
		}

		/// <summary>
		/// Waits for both tables; a failure is thrown to the caller of the constructor.
		/// </summary>
		void CreateDatabase()
		{
			database.CreateTableAsync<RecordingItem> ().Wait();
			database.CreateTableAsync<RecordingWordItem> ().Wait();
		}

		public async Task<List<RecordingItem>> GetRecordingItemsAsync()
		{
			//Get all recordings from main table

			return await database.Table<RecordingItem>().ToListAsync();
		}

		public async Task<List<RecordingWithWords>> GetRecordingsWithWordsAsync()
		{
			//Get all recordings from main table

			var result = new List<RecordingWithWords> ();

			var recordings = await database.Table<RecordingItem>().ToListAsync();

			// Sorted newest first in memory, and each recording's words come from a separate
			// awaited query.
			foreach (var r in recordings.OrderByDescending(x => x.RecordingDate))
			{
				//For each recording get its associated words from recordingwords table
				var recordItem = new RecordingWithWords ();
				recordItem.Recording = r;
				recordItem.Words = await GetRecordingWordItemsAsync (r.ID);
				result.Add (recordItem);
			}
				 
			return result;
		}
			
		public Task<List<RecordingWordItem>> GetRecordingWordItemsAsync(int RecordingItemId)
		{
			return database.Table<RecordingWordItem>().Where(x => x.RecordingItemId == RecordingItemId).ToListAsync();
		}


		public async Task<List<WordItem>> GetOrphanRecordingWordItemsAsync ()
		{
			// ToWordItem maps each row back, putting ReferenceId in Id and the row ID in DbId.
			List<RecordingWordItem> list = await database.Table<RecordingWordItem> ().Where (x => x.RecordingItemId == 0).ToListAsync ();

			if (list.Count == 0) {
				return new List<WordItem> ();
			} else {
				return list.Select (x => ToWordItem (x)).ToList ();
			}
		}

		public async Task<RecordingItem> GetRecordingItemAsync(int id)
		{
			// Null when no row matches.
			return await database.Table<RecordingItem>().Where(i => i.ID == id).FirstOrDefaultAsync();
		}


		public Task<RecordingWordItem> GetRecordingWordItemAsync(int id)
		{
			return database.Table<RecordingWordItem>().Where(i => i.ID == id).FirstOrDefaultAsync();
		}

		public Task<int> SaveRecordingItemAsync(RecordingItem item)
		{
			// ID 0 means the row was never inserted. sqlite-net fills the auto-increment key on
			// insert, so saving the same object again updates it. Both paths return the affected
			// row count.
			if (item.ID != 0) {
				return database.UpdateAsync(item);
			} else {
				return database.InsertAsync(item);
			}
		}


		public Task<int> SaveRecordingWordItemAsync(RecordingWordItem item)
		{
			if (item.ID != 0) {
				return database.UpdateAsync(item);
			} else {
				return database.InsertAsync(item);
			}
		}


		/// <summary>
		/// As async void it returns to the caller at the first await. The inserts run in list
		/// order, and each w.DbId is set only after its own insert finishes.
		/// </summary>
		public async void SaveWords (List<WordItem> items) 
		{
			
			foreach (var w in items) {
				
				RecordingWordItem rwi = new RecordingWordItem {
					ReferenceId = w.Id,
					Word = w.Word
				};
				await this.SaveRecordingWordItemAsync (rwi);
				w.DbId = rwi.ID;
			}

		}



		/// <summary>
		/// If a word delete throws, the recording row remains. The returned count covers only the
		/// recording row.
		/// </summary>
		public async Task<int> DeleteRecordItemAsync(RecordingItem item)
		{
			//First delete recording words
			var recordingWords = await GetRecordingWordItemsAsync (item.ID);
			foreach (var word in recordingWords) {
				await database.DeleteAsync (word);
			}
			return await database.DeleteAsync(item);
		}

		public Task<int> DeleteRecordWordAsync(RecordingWordItem item)
		{
			return database.DeleteAsync(item);
		}

		public async Task<int> DeleteRecordWordAsync(int itemId)
		{
			var word = await database.Table<RecordingWordItem>().Where(i => i.ID == itemId).FirstOrDefaultAsync();
			// An unknown id returns 0, as if nothing was deleted.
			if (word == null) {
				return 0;
			}

			return await database.DeleteAsync (word);
		}


		WordItem ToWordItem (RecordingWordItem recordingWordItem)
		{
			return new WordItem() {
				Id = recordingWordItem.ReferenceId,
				Word = recordingWordItem.Word,
				DbId = recordingWordItem.ID
			};
		}
	}
}
