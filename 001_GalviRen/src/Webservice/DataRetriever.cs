/*
 * Builds service URLs from a root taken from the GALVIREN_SERVER environment variable, and fetches
 * media, mp3, word and FirebaseItem lists as JSON through one static HttpClient. Failures inside
 * the downloads come back as an empty list, and a failed upload comes back as false. DataLoaded is
 * an instance event, raised only when OnDataLoaded is called.
 */
using GalviRen.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GalviRen.Webservice
{
    public class DataRetriever
    {
        /// <summary>
        /// Re-read on every access, so a changed variable redirects later calls. Paths are appended
        /// with a leading slash: root R and id 7 give R/api/media/7.
        /// </summary>
        public static string serverRootUri => Environment.GetEnvironmentVariable("GALVIREN_SERVER") ?? "https://media-service.example/appmanager";

        private const string mediaApiUri = "/api/media/";
        private const string wordsApiUri = "/api/words/";
        private const string mp3ApiUri = "/api/mp3/";
        private const string fbItemAdd = "/api/fbitems/add";
        private const string fbItemsList = "/api/fbitems/list";

        private static HttpClient client = new HttpClient();

        public static string MediaDownload
        {
            get
            {
                return DataRetriever.serverRootUri + "/media/download";
            }
        }

        public static string UriForMediaList(int id)
        {
            return DataRetriever.serverRootUri + DataRetriever.mediaApiUri + id;
        }

        public static string UriForWordsList(int id)
        {
            return DataRetriever.serverRootUri + DataRetriever.wordsApiUri + id;
        }

        public static string UriForMp3List(int id)
        {
            return DataRetriever.serverRootUri + DataRetriever.mp3ApiUri + id;
        }

        public static string UriForFBItemAdd()
        {
            return DataRetriever.serverRootUri + DataRetriever.fbItemAdd;
        }

        public static string UriForFBItemsList()
        {
            return DataRetriever.serverRootUri + DataRetriever.fbItemsList;
        }


        public event EventHandler DataLoaded;

        public void OnDataLoaded()
        {
            // The null check makes raising the event a no-op when there are no subscribers.
            if (DataLoaded != null)
            {
                DataLoaded(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Every call goes through the one shared HttpClient.
        /// </summary>
        public async Task<List<Media>> DownloadData(int id = 3)
        {
            var uri = DataRetriever.UriForMediaList(id);

			try
			{
				// Network errors, non-success status codes and malformed JSON all land in the
				// catch, so an empty list can also mean the request failed.
				var json = await client.GetStringAsync(uri);
				// A body of literal null deserializes to null rather than an empty list.
				return JsonConvert.DeserializeObject<List<Media>>(json);
			}
			catch (Exception)   //   Exception when I swipe so much fast
			{
				return new List<Media>();
			}
        }

        /// <summary>
        /// Same pattern as DownloadData against the mp3 path, still parsed as Media items.
        /// </summary>
        public async Task<List<Media>> DownloadMp3(int id = 3)
        {
            var uri = DataRetriever.UriForMp3List(id);

			try
			{
				var json = await client.GetStringAsync(uri);
				return JsonConvert.DeserializeObject<List<Media>>(json);
			}
			catch (Exception)   //   Exception when I swipe so much fast
			{
				return new List<Media>();
			}
        }

        /// <summary>
        /// The default id here is 10, while the media calls default to 3.
        /// </summary>
        public async Task<List<WordItem>> DownloadWords(int id = 10)
        {
            var uri = DataRetriever.UriForWordsList(id);

			try
			{
				var json = await client.GetStringAsync(uri);
				return JsonConvert.DeserializeObject<List<WordItem>>(json);
			}
			catch (Exception)   //   Exception when I swipe so much fast
			{
				return new List<WordItem>();
			}
        }


        public async Task<List<FirebaseItem>> DownloadFBItems()
        {
            var uri = DataRetriever.UriForFBItemsList();

            try
            {
                var json = await client.GetStringAsync(uri);
                return JsonConvert.DeserializeObject<List<FirebaseItem>>(json);
            }
            catch (Exception)   //   Exception when I swipe so much fast
            {
                return new List<FirebaseItem>();
            }
        }


        public async Task<bool> UploadFBItem(FirebaseItem item)
        {
            var uri = DataRetriever.UriForFBItemAdd();

            try
            {
                // The custom format writes hours without padding, so nine o'clock appears as T9
                // rather than T09. K writes an offset, Z, or nothing, depending on the DateTime
                // kind.
                var json = new JsonSerializerSettings {DateFormatString = "yyyy-MM-ddTH:mm:ss.fffK"};
                var postdata = JsonConvert.SerializeObject(item, json);
                var content = new StringContent(postdata, Encoding.UTF8, "application/json");

                // The HTTP status is not checked. Success depends only on the body's Message being
                // exactly OK!, compared case-sensitively.
                using (var response = await client.PostAsync(uri, content))
                {
                    // An empty body or a missing Message leads to a null reference, so the catch
                    // returns false.
                    var result = JsonConvert.DeserializeObject<FirebaseAddResult>(await response.Content.ReadAsStringAsync());

                    if (result.Message.Equals("OK!"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)   //   Exception when I swipe so much fast
            {
                return false;
            }
        }
    }
}
