/*
 * Describes one video entry as JSON: each property maps to a lowercase key through JsonProperty,
 * and the static ToSerializedString and FromString round-trip an item through Newtonsoft.Json
 * using those keys. FirebaseAddResult only carries a message string.
 */
using GalviRen.Helpers;
using Newtonsoft.Json;
using System;

namespace GalviRen.Entities
{
    public class FirebaseItem
    {
        /// <summary>
        /// These are static fields, not constants, so they can be reassigned at run time, and
        /// nothing in this class links them to TypeOfVideo.
        /// </summary>
        public static string TYPE_FREESTYLE = "Freestyle";
        public static string TYPE_P2P = "Poignée";

        [JsonProperty("id")]
        public int Id { get ; set; }

        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }
        [JsonProperty("videoUrl")]
        public string VideoUrl { get; set; }
        [JsonProperty("moment")]
        public DateTime Moment { get; set; }

        [JsonProperty("typeOfVideo")]
        public string TypeOfVideo { get; set; }
        [JsonProperty("artistName")]
        public string ArtistName { get; set; }
        [JsonProperty("beatName")]
        public string BeatName { get; set; }
        [JsonProperty("beatmakerName")]
        public string BeatmakerName { get; set; }

        /// <summary>
        /// Serialized under "metrics", so the C# name SocialMetrics never appears in the JSON.
        /// </summary>
        [JsonProperty("metrics")]
        public Metrics SocialMetrics { get; set; }

        public static string ToSerializedString(FirebaseItem item)
        {
            return JsonConvert.SerializeObject(item);
        }
        public static FirebaseItem FromString(string data)
        {
            return JsonConvert.DeserializeObject<FirebaseItem>(data);
        }
    }

    public class FirebaseAddResult
    {
        public string Message
        {
            get; set;
        }
    }
}
