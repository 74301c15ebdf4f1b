using System;

namespace GalviRen.Srt
{
	/// <summary>
	/// One subtitle entry: Text is shown from StartTime to EndTime.
	/// </summary>
	public class SrtItem
	{
		public int Id { get; set; }

		public TimeSpan StartTime { get; set; }

		public TimeSpan EndTime { get; set; }

		public string Text { get; set; }
	}
}
