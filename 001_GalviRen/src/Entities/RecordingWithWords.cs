/*
 * Pairs one RecordingItem with a list of RecordingWordItem entries.
 */
using GalviRen.RecordingDb.Model;
using System.Collections.Generic;

namespace GalviRen.Entities
{
    public class RecordingWithWords
    {
        public RecordingItem Recording { get; set; }
        public List<RecordingWordItem> Words { get; set; }
    }
}
