/*
 * Launcher splash screen that checks the network once, then preloads the most recent videos and
 * starts MainActivity. OnResume runs Startup on a background task. With a connection, the
 * downloaded list is stored in the shared Global instance, then DataLoaded is raised to open
 * MainActivity. Without one, KillApp ends the process after a delay.
 */
using System;

using Android.App;
using Android.OS;

using Firebase.Crash;


using System.Threading.Tasks;
using GalviRen.Webservice;
using GalviRen.Entities;
using Android;
using GalviRen.Droid.Helpers;
using Xamarin.Facebook.AppEvents;
using System.Timers;

namespace GalviRen.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Android.Support.V7.App.AppCompatActivity
    {
        int numberOfPermReceived;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Reports the app activation to Facebook app events at each creation of the splash.
            AppEventsLogger.ActivateApp(Application);
        }

        string[] listOfNeededPerm = {
             Manifest.Permission.Camera,
                Manifest.Permission.RecordAudio,
                Manifest.Permission.WakeLock,
                Manifest.Permission.WriteExternalStorage,
                Manifest.Permission.Internet,
                Manifest.Permission.AccessWifiState,
                Manifest.Permission.AccessNetworkState,
                Manifest.Permission.ReadExternalStorage,
                Manifest.Permission.SystemAlertWindow,
                Manifest.Permission.MediaContentControl
        };
        /// <summary>
        /// Shared instance through which the preloaded list reaches VideoFragment.
        /// </summary>
        Global g = Global.Instance();
        Task startupTask;
        protected override void OnResume()
        {
            base.OnResume();
            // Startup runs once, off the UI thread so the connection check and download do not
            // block the splash screen; a later resume lets the running one end.
            if (startupTask != null)
            {
                return;
            }
            startupTask = new Task(()=> {
                Startup();
            });
            startupTask.Start();
        }



        async void Startup()
        {
            if (!g.CheckConnection(this))
            {
                KillApp();
            }
            else
            {
                var dataRetriever = new DataRetriever();
                // The handler is attached before OnDataLoaded raises the event, so MainActivity
                // starts only after the list is stored in Global.
                dataRetriever.DataLoaded += (s, e) =>
                {
                    g = null;
                    dataRetriever = null;
                    // Uses the application context, as this code may run off the UI thread.
                    StartActivity(new Android.Content.Intent(Application.Context, typeof(MainActivity)));
                };
                // The splash preloads MostRecent; VideoFragment reuses this list instead of
                // downloading again.
                g.SetInitialMediaList(await dataRetriever.DownloadData((int)VideoCategories.MostRecent));
                dataRetriever.OnDataLoaded();

            }
        }
        

        void KillApp()
        {
            // A System.Timers.Timer raises Elapsed on a pool thread after 1500 ms; that handler
            // turns off crash collection, removes the task and exits the process.
            Timer killTimer = new Timer(1500);
            killTimer.Elapsed += (s, e) =>
            {
                g = null;
                FirebaseCrash.CrashCollectionEnabled = false;
                FinishAndRemoveTask();
                System.Environment.Exit(0);
            };
            killTimer.Enabled = true;
            killTimer.Start();

        }

        /// <summary>
        /// Left empty so Back does nothing while the splash runs.
        /// </summary>
        public override void OnBackPressed()
        {
            
        }
    }
}
