/*
 * Sets up the main screen: it installs OomExceptionHandler, sets the layout and the toolbar as the
 * action bar, opens the recordings database and shows the most recent videos. Each options-menu
 * item replaces the fragment in content_frame with a VideoFragment for one category, a
 * RecordFragment or a RecordingsFragment. GetRecordingsDatabaseRef creates the database on first
 * use and returns that same instance afterwards.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using GalviRen.Droid.Helpers;
using GalviRen.Droid.Helpers.OS;
using GalviRen.RecordingDb;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace GalviRen.Droid
{
    /// <summary>
    /// Main screen: the toolbar as action bar, and the fragment chosen in the options menu shown in
    /// content_frame.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.FensaTro")]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// Created lazily by GetRecordingsDatabaseRef and kept for the life of this activity
        /// instance.
        /// </summary>
        RecordingsDatabase recordingsDatabase;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            OomExceptionHandler.Install(this);
            SetContentView(Resource.Layout.main);
            SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
            // Called only to open the database before the first fragment is shown. The returned
            // reference is not used here.
            GetRecordingsDatabaseRef();
            ShowFragment(new VideoFragment(VideoCategories.MostRecent));
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.main_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_recent:
                    ShowFragment(new VideoFragment(VideoCategories.MostRecent));
                    return true;
                case Resource.Id.menu_history:
                    ShowFragment(new VideoFragment(VideoCategories.History));
                    return true;
                case Resource.Id.menu_stars:
                    ShowFragment(new VideoFragment(VideoCategories.Stars));
                    return true;
                case Resource.Id.menu_record:
                    // The two record items differ only in their title and the bool flag: false
                    // here, and true for the item with words.
                    ShowFragment(RecordFragment.NewInstance(GetString(Resource.String.title_record), false));
                    return true;
                case Resource.Id.menu_record_words:
                    ShowFragment(RecordFragment.NewInstance(GetString(Resource.String.title_record_words), true));
                    return true;
                case Resource.Id.menu_recordings:
                    ShowFragment(new RecordingsFragment());
                    return true;
            }
            // Item IDs that are not handled above go to the base class, which returns its own
            // answer.
            return base.OnOptionsItemSelected(item);
        }

        public RecordingsDatabase GetRecordingsDatabaseRef()
        {
            // The database is opened once per activity instance, at the "recordings" file that
            // FileHelper places in the Databases library folder.
            if (recordingsDatabase == null)
            {
                recordingsDatabase = new RecordingsDatabase(FileHelper.ToFileInLibraryFolder("recordings", this, "Databases"));
            }
            return recordingsDatabase;
        }

        void ShowFragment(Fragment fragment)
        {
            // Replace drops the current fragment, and nothing is added to the back stack, so Back
            // does not return to it. Commit runs the transaction asynchronously.
            FragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, fragment).Commit();
        }
    }
}
