/*
 * SQLite row for one saved recording with its files and track details. RecordingsDatabase treats
 * ID 0 as never saved, so it inserts instead of updating.
 */
using System;
using SQLite;

namespace GalviRen.RecordingDb.Model
{
	public class RecordingItem
	{
		[AutoIncrement, PrimaryKey]
		public int ID { get; set; }
		public string RecordingFilePath { get; set; }
		public string ThumbnailFilePath { get; set; }
		public DateTime RecordingDate { get; set; }
		public int TrackId { get; set; }
		public string TrackName { get; set; }
		public string BeatmakerName { get; set; }
		public int Likes { get; set; }
		public bool FacebookShared { get; set; }
		public bool Shared { get; set; }
	}
}
