/*
 * Holds a tapped word with its times; WordsHelper deletes rows by DbId.
 */
using System;

namespace GalviRen.Entities
{
    public class WordItem
    {
        public int Id { get; set; }

        public string Word { get; set; }

        public DateTime TapTime { get; set; }
        public TimeSpan TapMoment { get; set; }
        public int DbId { get; set; }

    }
}
