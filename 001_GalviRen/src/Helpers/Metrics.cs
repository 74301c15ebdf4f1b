/*
 * JSON shape for view and like counts, mapped to lowercase keys.
 */
using Newtonsoft.Json;

namespace GalviRen.Helpers
{
	public class Metrics
	{
		[JsonProperty("views")]
		public int Views { get; set; }

		[JsonProperty("likes")]
		public int Likes { get; set; }
	}
}
