/*
 * Lists the videos of one category, with pull-to-refresh, and opens YoutubeActivity for the tapped
 * video. The category comes from the constructor through Arguments and sets the title. In
 * OnViewCreated, MostRecent reuses the list the splash put in Global; any other case downloads
 * through RefreshLayout_Refresh. A successful download sets medias and raises DataLoaded, whose
 * handler stores the list back in Global for MostRecent and rebuilds the adapter. OnDestroy
 * detaches the handlers attached in OnViewCreated.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using GalviRen.Droid.Helpers;
using Android.Widget;
using Android.Views;
using Android.Support.V7.Widget;
using GalviRen.Entities;
using System.Collections.Generic;
using GalviRen.Webservice;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V4.Widget;
using Android.Content.PM;
using Android.Graphics;

namespace GalviRen.Droid
{
    public class VideoFragment : ListFragment
    {
        /// <summary>
        /// Looked up in the activity's view rather than the fragment's, so the activity layout must
        /// hold refresherLayout.
        /// </summary>
        global::Android.Support.V4.Widget.SwipeRefreshLayout refreshLayout;
        Global g = Global.Instance();
        /// <summary>
        /// Current list; both the adapter and click positions index it.
        /// </summary>
        List<Media> medias;
        /// <summary>
        /// One retriever per fragment; its DataLoaded event drives every adapter rebuild after a
        /// download.
        /// </summary>
        DataRetriever dataRetriever = new DataRetriever();
        VideoCategories category = VideoCategories.MostRecent;

        public VideoFragment()
        {
        }

        /// <summary>
        /// The category is also saved as an int under "category", e.g. History, so a recreated
        /// fragment restores it in OnCreate.
        /// </summary>
        public VideoFragment(VideoCategories _category)
        {
            category = _category;
            Bundle bundle = new Bundle();
            bundle.PutInt("category", (int)category);
            Arguments = bundle;
        }

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);


            try
            {
                // Arguments hold the category, also for a fragment recreated through the empty
                // constructor; without them the category stays at the field value, MostRecent.
                if (Arguments != null)
                {
                    // Cast back from the int written by the constructor.
                    category = (VideoCategories)Arguments.GetInt("category");
                }
            }catch(Exception e)
            {
                Console.WriteLine("Cound not find category argument in bundle !");
            }
            
        }
        

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            SetHasOptionsMenu(true);
            ((AppCompatActivity)Activity).SupportActionBar.Show();
            var view = LayoutInflater.From(Activity).Inflate(Resource.Layout.Videos, null);
            return view;
        }
      
        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {

            base.OnViewCreated(view, savedInstanceState);
            dataRetriever.DataLoaded += DataRetriever_DataLoaded;
            refreshLayout = Activity.FindViewById<SwipeRefreshLayout>(Resource.Id.refresherLayout);
            refreshLayout.SetColorSchemeColors((int)Color.LightGray, (int)Color.LightBlue);
            refreshLayout.Refresh += RefreshLayout_Refresh;
            string title = "";
            // Any category without its own case gets the recently-added title.
            switch (category)
            {
                case VideoCategories.MostRecent:
                    title = Resources.GetString(Resource.String.title_recently_added);
                    break;
                case VideoCategories.History:
                    title = Resources.GetString(Resource.String.title_history);
                    break;
                case VideoCategories.Stars:
                    title = Resources.GetString(Resource.String.title_most_loved);
                    break;
                default:
                    title = Resources.GetString(Resource.String.title_recently_added);
                    break;
            }
            ((AppCompatActivity)Activity).SupportActionBar.SetWindowTitle(title);

            // When ListView is still null, the click handler is attached 500 ms later through a
            // Handler on this thread's looper, and taps in that gap are not handled.
            if (ListView == null)
            {
                new Handler().PostDelayed(() =>
                {
                ListView.ItemClick += ListView_ItemClick;
            }, 500);
            }
            else
            {
                ListView.ItemClick += ListView_ItemClick;
            }
            var initMedias = g.GetInitialMediaList();
            // Only MostRecent with a list already in Global skips the download; every other case
            // starts one as a pull would.
            if (initMedias != null && category == VideoCategories.MostRecent)
            {
                medias = initMedias;
                SetDataLoaded();
                return;
            }
            // Called directly with a null sender, taking the same path as a pull by the user.
            RefreshLayout_Refresh(null, new EventArgs());
           
        }


        private async void RefreshLayout_Refresh(object sender, EventArgs e)
        {
            // A null result means the download failed; the spinner is stopped and the old list
            // stays on screen, with the medias it was built from. A fragment left meanwhile does
            // nothing more.
            var downloaded = await dataRetriever.DownloadData((int)category);
            if (Activity == null)
            {
                return;
            }
            if (downloaded == null)
            {
                refreshLayout.Refreshing = false;
                Toast.MakeText(Activity, Resources.GetString(Resource.String.data_loaded_failed), ToastLength.Long).Show();
                return;
            }
            // medias changes only on a successful download, so a failure leaves list and data in
            // step.
            medias = downloaded;
                
            // Raises DataLoaded, which runs DataRetriever_DataLoaded and rebuilds the adapter
            // before the spinner stops.
            dataRetriever.OnDataLoaded();
            refreshLayout.Refreshing = false;
        }

        public override void OnResume()
        {
            base.OnResume();
            Activity.RequestedOrientation = ScreenOrientation.Portrait;

        }

        public override void OnPause()
        {
            base.OnPause();
            Activity.RequestedOrientation = ScreenOrientation.Sensor;

        }
        public override void OnDestroy()
        {
            // The list's handler is detached only while its view is there; the others are on
            // objects the fragment still holds.
            if (View != null)
            {
                if (ListView != null)
                    ListView.ItemClick -= ListView_ItemClick;
            }
            if(dataRetriever != null)
                dataRetriever.DataLoaded -= DataRetriever_DataLoaded;
            if(refreshLayout != null)
                refreshLayout.Refresh -= RefreshLayout_Refresh;

            base.OnDestroy();
        }

        private void DataRetriever_DataLoaded(object sender, EventArgs e)
        {
            // Keeps Global's list current, so a later MostRecent fragment shows the newest
            // download without fetching again.
            if (category == VideoCategories.MostRecent)
                g.SetInitialMediaList(medias);
            SetDataLoaded();
        }

        void SetDataLoaded()
        {
            // A fresh adapter each load; the old one is disposed before it is replaced.
            var adapter = new MediaAdapter(Activity, medias);

            if (ListAdapter != null)
            {
                ListAdapter.Dispose();
                ListAdapter = null;
            }
            ListAdapter = adapter;
            adapter.NotifyDataSetChanged();
        }

        public void ListView_ItemClick(Object sender, AdapterView.ItemClickEventArgs e)
        {
            Intent youtubeActivity = new Intent(Activity, typeof(YoutubeActivity));
            Media media = medias[e.Position];
            // The video's ProviderReference is passed to YoutubeActivity as "UrlToPlay".
            youtubeActivity.PutExtra("UrlToPlay", media.ProviderReference);
            StartActivity(youtubeActivity);
        }

    }
}
