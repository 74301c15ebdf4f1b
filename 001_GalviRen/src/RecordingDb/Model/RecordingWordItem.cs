/*
 * SQLite row for one saved word. RecordingItemId links it to a recording, and 0 means it has no
 * recording.
 */
using System;
using SQLite;

namespace GalviRen.RecordingDb.Model
{
	public class RecordingWordItem
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }
		public int ReferenceId { get; set; }
		public string Word { get; set; }
		public DateTime TapTime { get; set; }
		public TimeSpan TapMoment { get; set; }
		[Indexed]
		public int RecordingItemId { get; set; }
	}
}
