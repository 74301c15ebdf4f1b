/*
 * Shows the user's recordings in a list and opens PlayActivity for the tapped one. Each OnResume
 * reloads the recordings from the database reached through MainActivity and replaces the list
 * adapter. OnViewCreated attaches the click handler and OnDestroy detaches it. The
 * isLaunchingPlayActivity flag, cleared in OnResume, lets only the first tap launch PlayActivity
 * until the fragment resumes again.
 */
using System;

using Android.App;
using GalviRen.Droid.Helpers;
using Android.Content.PM;
using Android.Support.V7.App;
using GalviRen.Entities;
using Android.Views;
using Android.OS;
using Android.Widget;
using System.Collections.Generic;
using Android.Content;
using GalviRen.Helpers;

namespace GalviRen.Droid
{
    [Activity(Label = "@string/title_my_recordings")]
    public class RecordingsFragment : ListFragment
    {
        /// <summary>
        /// Set by SetDataLoaded and passed to the adapter, so a clicked position indexes the same
        /// list the rows were built from.
        /// </summary>
        private List<RecordingWithWords> recordings;
        private ILogger logger = new Logger();

        /// <summary>
        /// Intent of the last launch; the next launch disposes it before building a new one.
        /// </summary>
        private Intent playActivity;
        /// <summary>
        /// Set by the first handled click and cleared only in OnResume, so later taps before then
        /// start nothing.
        /// </summary>
        private bool isLaunchingPlayActivity;

        public RecordingsFragment()
        {
        }

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            SetHasOptionsMenu(true);
            ((AppCompatActivity)Activity).SupportActionBar.Show();
            var view = LayoutInflater.From(Activity).Inflate(Resource.Layout.Recordings, null);
            return view;
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            logger.Log("RecordingsFragment", "OnViewCreated");
            base.OnViewCreated(view, savedInstanceState);

            ListView.ItemClick += ListView_ItemClick;
        }

        public override void OnResume()
        {
            // Clearing the flag here is what re-enables a tap after returning to this screen.
            isLaunchingPlayActivity = false;
            logger.Log("RecordingsFragment", "OnResume");
            base.OnResume();
            // Portrait holds only while resumed; OnPause hands orientation back to the sensor.
            Activity.RequestedOrientation = ScreenOrientation.Portrait;

            string title = Resources.GetString(Resource.String.title_my_recordings);
            ((AppCompatActivity)Activity).SupportActionBar.SetWindowTitle(title);

            // SetDataLoaded is async void, so OnResume returns before the recordings arrive and
            // the list fills in afterwards.
            SetDataLoaded();
        }

        public override void OnPause()
        {
            logger.Log("RecordingsFragment", "OnPause");
            base.OnPause();
            Activity.RequestedOrientation = ScreenOrientation.Sensor;
        }

        public override void OnDestroy()
        {
            if (View != null)
            {
                if (ListView != null)
                {
                    ListView.ItemClick -= ListView_ItemClick;
                }
            }
            base.OnDestroy();
        }

        private async void SetDataLoaded()
        {
            logger.Log("RecordingsFragment", "SetDataLoaded");
            // The host must be a MainActivity, or this cast throws.
            recordings = await ((MainActivity)Activity).GetRecordingsDatabaseRef().GetRecordingsWithWordsAsync();

            var adapter = new RecordingsAdapter(Activity, recordings);

            // The previous adapter is disposed before the new one replaces it, since a reload
            // builds a fresh adapter each time.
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
            if (!isLaunchingPlayActivity)
            {
                isLaunchingPlayActivity = true;

                logger.Log("RecordingsFragment", "ListView_ItemClick");
                if (playActivity != null)
                {
                    playActivity.Dispose();
                    playActivity = null;
                }
                playActivity = new Intent(Activity, typeof(PlayActivity));

                var selectedRecordingWithWords = recordings[e.Position];

                playActivity.PutExtra("recordingId", selectedRecordingWithWords.Recording.ID);
                // True when the recording has at least one word; a recording with 0 words sends
                // false.
                playActivity.PutExtra("withWords", selectedRecordingWithWords.Words.Count != 0);

                Activity.StartActivity(playActivity);
            }
        }
    }
}
