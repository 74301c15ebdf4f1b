/*
 * Models a media item from an external provider, with the provider's JSON metadata in
 * ProviderMetaData under snake_case keys, and named groups of such items. getArtistNameProper
 * derives a name from the metadata file name using the StringExtensions helpers, so
 * ProviderMetaData must be set before it is called. MediaGroup starts collapsed.
 */
using GalviRen.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GalviRen.Entities
{
    public class Media
    {
        public int Id { get; set; }

        public string ProviderName { get; set; }

        public string ProviderReference { get; set; }

        public ProviderMetaData ProviderMetaData { get; set; }

        /// <summary>
        /// Trims the last extension, capitalises the first letter, then removes every '#' followed
        /// by two digits; for example "dj set#21.mp3" becomes "dj set#21", then "Dj set#21", then
        /// "Dj set". A third digit survives, so "#123" leaves "3". It throws if ProviderMetaData is
        /// null, and a null FileName reaches Regex.Replace, which throws on null input.
        /// </summary>
        public String getArtistNameProper() {
            var mediaName = ProviderMetaData.FileName.StripExtension().FirstLetterToUpper();

            // remove metadata stuff like #21 
            var regex = new Regex("#[0-9][0-9]");
            return regex.Replace(mediaName, "");
        }

        public string AuthorName { get; set; }

        public bool Enabled { get; set; }
    }

    public class MediaGroup
    {
        public string mediaGroupName { get; set; }
        public List<Media> mediaGroupList { get; set; }
        public bool Collapsed { get; set; }

        public MediaGroup()
        {
            // Groups begin collapsed; mediaGroupList stays null until it is assigned.
            this.Collapsed = true;
        }


    }

    public class ProviderMetaData
    {

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("filename")]
        public string FileName { get; set; }

        [JsonProperty("thumbnail_url")]
        public string ThumbnailUrl { get; set; }
        [JsonProperty("thumbnail_width")]
        public int ThumbnailWidth { get; set; }
        [JsonProperty("thumbnail_height")]
        public int ThumbnailHeight { get; set; }
        [JsonProperty("width")]
        public int Width { get; set; }
        [JsonProperty("height")]
        public int Height { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("html")]
        public string Html { get; set; }

        [JsonProperty("provider_name")]
        public string ProviderName { get; set; }
        [JsonProperty("provider_url")]
        public string ProviderUrl { get; set; }
        [JsonProperty("author_name")]
        public string AuthorName { get; set; }
        [JsonProperty("author_url")]
        public string AuthorUrl { get; set; }




        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
