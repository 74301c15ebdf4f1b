/*
 * Holds app-wide state behind a lazily created single instance: a media list that one caller
 * stores and another reads back, plus a network connectivity check.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Net;
using GalviRen.Entities;

namespace GalviRen.Droid.Helpers
{
    /// <summary>
    /// App-wide state: the media list preloaded by the splash, and the connection check.
    /// </summary>
    public class Global
    {
        private static Global instance;
        private List<Media> initialMediaList;

        public static Global Instance()
        {
            // The first caller creates the instance, and later calls return that same object.
            if (instance == null)
            {
                instance = new Global();
            }
            return instance;
        }

        public bool CheckConnection(Context context)
        {
            var connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            var networkInfo = connectivityManager.ActiveNetworkInfo;
            // ActiveNetworkInfo is null when no network is active, which counts as disconnected.
            return networkInfo != null && networkInfo.IsConnected;
        }

        public void SetInitialMediaList(List<Media> medias)
        {
            initialMediaList = medias;
        }

        public List<Media> GetInitialMediaList()
        {
            // Returns null until SetInitialMediaList has been called; otherwise returns the stored
            // list reference itself.
            return initialMediaList;
        }
    }
}
