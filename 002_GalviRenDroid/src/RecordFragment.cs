/*
 * Drives a camera screen for recording a performance over a chosen backing track, then turns the
 * take into a finished video. On view creation it wires the buttons, loads a track list grouped by
 * author and can scatter tappable words over the preview. A record click builds a muxer with video
 * and audio encoders, notes where the track was playing when audio capture began and shows a
 * running timer. Stopping asks the user whether to keep the take; a kept take gets a subtitle
 * script, FFmpeg mixes watermark, captions and, when headphones were used, the trimmed track, and
 * the result is saved with a thumbnail and database entries. Shared flags such as isRecording,
 * isPlaying and isSettingRecording keep these steps from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Hardware;
using Android.Media;
using Android.Net.Wifi;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Util;
using static Android.Net.Wifi.WifiManager;
using Android.Views;
using Android.Widget;

using Com.Github.Amlcurran.Showcaseview;
using Com.Github.Amlcurran.Showcaseview.Targets;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Extractor;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;

using GalviRen.Droid.Helpers;
using GalviRen.Droid.Helpers.grafika;
using GalviRen.Droid.Helpers.OS;
using GalviRen.Droid.Helpers.Recording;
using GalviRen.Droid.Helpers.UI;
using GalviRen.Entities;
using GalviRen.Helpers;
using GalviRen.Maths;
using GalviRen.RecordingDb.Model;
using GalviRen.Srt;
using GalviRen.Webservice;

using XamarinAndroidFFmpeg;

using Console = System.Console;
using IPlayerEventListener = Com.Google.Android.Exoplayer2.IPlayerEventListener;
using IWindowManager = Android.Views.IWindowManager;
using File = Java.IO.File;
using JavaSystem = Java.Lang.JavaSystem;
using Uri = Android.Net.Uri;
using Point = GalviRen.Maths.Point;

namespace GalviRen.Droid
{
    /// <summary>
    /// Fragment for the recording screen; it also receives tutorial hide events from ShowcaseView
    /// and prepare/stop callbacks from the media encoders.
    /// </summary>
    public class RecordFragment : global::Android.App.Fragment, IOnShowcaseEventListener, MediaEncoder.IMediaEncoderListener
    {
        /// <summary>
        /// Unix epoch in UTC; adding JavaSystem.CurrentTimeMillis() to it gives the current
        /// wall-clock time as a DateTime for the recording timer and word tap times.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        private const string TAG = "RecordFragment";
        /// <summary>
        /// File names for the working files; the getters further down join each one with a library
        /// folder such as Temp, Audio, Videos or Images.
        /// </summary>
        private static string tempVideoFileName = "freestyle.mp4";
        /// <summary>
        /// Format string filled with TrackId, so track 42 is cached as trackid-42.mp3 in the Audio
        /// folder.
        /// </summary>
        private static readonly string trackFileName = "trackid-{0}.mp3";
        private static readonly string trackTempFileName = "track.mp3";
        private static readonly string convertedTrackFileName = "track.wav";
        private static string trackCutFileName = "cuttedtrack.wav";
        private static string voiceRawTempFileName = "audiorec.raw";
        private static string voiceTempFileName = "audiorec.wav";
        private static string composedAudioFileName = "composed-audio.wav";
        private static string watermarkFileName = "watermark.png";
        private static string fontsFileName = "fonts.conf";
        private static string subtitleFileName = "subtitle.ass";

        private ILogger logger = new Logger();

        private CameraGLView mCameraView;
        private IPlayerEventListener exoPlayerEventListener;
        /// <summary>
        /// ExoPlayer that plays the backing track; it is null whenever ReleasePlayer or
        /// OnDestroyView has run and is rebuilt by PlayMp3.
        /// </summary>
        public SimpleExoPlayer player;

        /// <summary>
        /// Muxer for the current take; it exists only between the start of a recording and
        /// StopAllRecording.
        /// </summary>
        private MediaMuxerWrapper mMuxer;
        private MediaAudioEncoder audioEncoder;
        private WifiLock wifiLock;
        private global::Android.Support.V7.App.AlertDialog ad;
        /// <summary>
        /// Whether tappable words are overlaid; it is set by NewInstance and flipped by the mode
        /// switch in the toolbar.
        /// </summary>
        private bool showWords;

        public CameraFacing currentLensFacing = CameraFacing.Front;
        private string fragmentTitle = "";
        private DataRetriever dataRetriever = new DataRetriever();
        /// <summary>
        /// True from the moment a recording starts until it is stopped; play, list and camera
        /// switching are ignored while it is set.
        /// </summary>
        private bool isRecording = false;
        private bool isPlaying = false;
        /// <summary>
        /// True once PlayMp3 has built and prepared a player; when it is false a play click
        /// rebuilds the player, otherwise it only resumes.
        /// </summary>
        private bool isPlayerPrepared = false;
        /// <summary>
        /// Copied from isPlaying when recording starts and read by MakeComposition to decide
        /// whether the track is mixed in.
        /// </summary>
        private bool wasPlayingDuringRecording = false;
        /// <summary>
        /// Re-entry guard for RecordHandler; it stays set through the awaits of starting or
        /// finishing a take, so extra clicks in that time do nothing.
        /// </summary>
        private bool isSettingRecording = false;
        private bool isSwitchingCamera = false;
        /// <summary>
        /// Sampled when recording starts; the track is mixed into the composition only if
        /// headphones were connected then.
        /// </summary>
        private bool isHeadphonePluggedDuringRec = false;
        private float requestedGain = 1f;
        public bool isClosing = false;

        private ImageButton list;
        private ImageButton record;
        private ImageButton rewind;
        private ImageButton play;

        private List<WordItem> Words;
        /// <summary>
        /// Timestamp in nanoseconds that the audio encoder reported when it started.
        /// </summary>
        private long startAudioRecordingTimeNano = 0;
        /// <summary>
        /// Player position in milliseconds when audio capture began; MakeComposition cuts this much
        /// off the start of the track so it lines up with the voice.
        /// </summary>
        private long audioPositionWhenRecordingMilli = 0;
        /// <summary>
        /// Start time of the video; word TapMoment values are measured from it.
        /// </summary>
        public DateTime startVideoRecordingTime;
        /// <summary>
        /// Wall-clock start used by the on-screen recording timer.
        /// </summary>
        private DateTime startRecordingTime;
        private Timer recordingTimer;
        private SwipeRefreshLayout refreshLayout;
        private List<MediaGroup> tracks;
        private ExpandableListView tracksListView;
        private LinearLayout trackListLayout;
        /// <summary>
        /// Display rotation captured at record start; IsRecordedInLandscape reads it to place
        /// captions and the watermark.
        /// </summary>
        private int recordedOrientation;
        private int TrackId;
        private string ArtistName;
        private string TrackName;
        private string BeatmakerName;
        /// <summary>
        /// Lookup from display rotation to degrees, filled in the constructor.
        /// </summary>
        private SparseIntArray ORIENTATIONS = new SparseIntArray();
        private ImageView imageViewSwitch;
        private ImageView imageViewModeSwitch;
        /// <summary>
        /// Tutorial step counter, advanced each time a showcase is hidden.
        /// </summary>
        private int tutoView = 0;

        public RecordFragment()
        {
            logger.Log(TAG, "------------ctor()!");
            // Rotation0 maps to 90 and Rotation90 to 0, and the other two are shifted by 180, so
            // Rotation180 gives 270 and Rotation270 gives 180.
            ORIENTATIONS.Append((int)SurfaceOrientation.Rotation0, 90);
            ORIENTATIONS.Append((int)SurfaceOrientation.Rotation90, 0);
            ORIENTATIONS.Append((int)SurfaceOrientation.Rotation180, 270);
            ORIENTATIONS.Append((int)SurfaceOrientation.Rotation270, 180);
        }

        /// <summary>
        /// Builds a fragment with the title and words flag stored both in Arguments and directly on
        /// the fields that the view code reads.
        /// </summary>
        public static RecordFragment NewInstance(string title, bool words)
        {
            var args = new Bundle();
            args.PutString("title", title);
            args.PutBoolean("words", words);
            // RetainInstance keeps this object, and so the fields set here, across the recreation
            // of the host activity.
            return new RecordFragment() { RetainInstance = true, Arguments = args, showWords = words, fragmentTitle = title };
        }

        /// <summary>
        /// Inflates the recording layout; the options menu is turned off because this screen adds
        /// its own toolbar icons in OnResume.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            logger.Log(TAG, "------------OnCreateView!");
            SetHasOptionsMenu(false);
            return LayoutInflater.From(Activity).Inflate(Resource.Layout.record_fragment_layout, container, false);
        }

        /// <summary>
        /// async void so it can await SetupWords; the track list lookup and the refresh wiring run
        /// only after the words are in place.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            logger.Log(TAG, "------------OnViewCreated!");
            mCameraView = (CameraGLView)view.FindViewById(Resource.Id.record_camera_surface_view);
            // Requests a 1280x720 video size with a crop-to-center scale;
            // MakeSrtFileForComposition later reads these dimensions back to lay out captions.
            mCameraView.SetVideoSize(1280, 720);
            mCameraView.SetScaleMode(CameraGLView.ScaleMode.SCALE_CROP_CENTER);
            mCameraView.SetCameraFacing(currentLensFacing);
            
            SetupButtonHandler();

            if (showWords)
            {
                await SetupWords();
            }

            // Views from the activity layout rather than from this fragment's view, so they must
            // exist in the host activity.
            tracksListView = (ExpandableListView)Activity.FindViewById(Resource.Id.tracks_list_view);
            trackListLayout = (LinearLayout)Activity.FindViewById(Resource.Id.tracks_list_layout);
            // Raises the track list above the camera surface and the word labels so it can be seen
            // and tapped.
            trackListLayout.SetZ(20);

            dataRetriever.DataLoaded += DataRetriever_DataLoaded;
            refreshLayout = Activity.FindViewById<SwipeRefreshLayout>(Resource.Id.track_list_refresh);
            refreshLayout.SetColorSchemeColors(new int[] { Color.LightGray, Color.LightBlue });
            refreshLayout.Refresh += RefreshLayout_Refresh;

            // Loads the track list once at startup the same way a pull-to-refresh does.
            RefreshLayout_Refresh(null, new EventArgs());
        }

        private void InitCustomSeekBar()
        {
            var listOfProgressItem = new List<ProgressItem>();
            var pi1 = new ProgressItem { ProgressItemPercentage = 60, Color = Color.LightGreen };
            listOfProgressItem.Add(pi1);

            var item2 = new ProgressItem { ProgressItemPercentage = 20, Color = Color.Orange };
            listOfProgressItem.Add(item2);

            var item3 = new ProgressItem { ProgressItemPercentage = 0, Color = Color.Red };
            listOfProgressItem.Add(item3);
        }

        /// <summary>
        /// Releases the player and removes every event handler added in OnViewCreated,
        /// SetupButtonHandler and SetTracksLoaded, so a recreated view does not get duplicate
        /// subscriptions.
        /// </summary>
        public override void OnDestroyView()
        {
            logger.Log(TAG, "------------OnDestroyView!");
            if (player != null)
            {
                player.Release();
                player = null;
            }

            if (dataRetriever != null)
            {
                dataRetriever.DataLoaded -= DataRetriever_DataLoaded;
            }

            if(refreshLayout != null)
            {
                refreshLayout.Refresh -= RefreshLayout_Refresh;
            }

            if (tracksListView != null)
            {
                tracksListView.ChildClick -= TracksListView_ChildClick;
            }

            if (record != null)
            {
                this.record.Click -= this.RecordClick;
            }
            if (list != null)
            {
                this.list.Click -= this.ListClick;
            }
            if (play != null)
            {
                play.Click -= PlayClick;
            }
            if (rewind != null)
            {
                this.rewind.Click -= this.RewindClick;
            }

            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Each resume discards any existing player and resets isPlayerPrepared and isPlaying. The
        /// next Play then starts the track again from the beginning.
        /// </summary>
        public override void OnResume()
        {
            logger.Log(TAG, "------------OnResume!");
            base.OnResume();
            // Clears the closing flag set by OnPause, resumes the camera preview and takes a Wi-Fi
            // lock that OnPause releases.
            isClosing = false;
            mCameraView.OnResume();
            AcquireWifiLock();
            ReleasePlayer();
            ((AppCompatActivity)Activity).SupportActionBar.SetWindowTitle("");

            // The two toolbar icons are created and added on every resume and removed in OnPause,
            // so they never pile up across resume cycles.
            var toolbar = Activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            if (toolbar != null) { 
                imageViewSwitch = new ImageView(Activity.BaseContext);
                imageViewSwitch.SetImageResource(Resource.Drawable.ic_switch);
                imageViewSwitch.Clickable = true;
                imageViewSwitch.Click += ImageViewSwitch_Click;
                imageViewSwitch.SetPadding(10, 10, 10, 10);
                imageViewSwitch.SetAdjustViewBounds(true);
                imageViewSwitch.SetScaleType(ImageView.ScaleType.FitCenter);
                toolbar.AddView(imageViewSwitch);

                // The layout parameters only exist after AddView, which is why they are adjusted
                // after the view has been added to the toolbar.
                Android.Support.V7.Widget.Toolbar.LayoutParams imageViewSwitchLayout = (Android.Support.V7.Widget.Toolbar.LayoutParams)imageViewSwitch.LayoutParameters;
                imageViewSwitchLayout.Gravity = (int)(GravityFlags.Right);
                imageViewSwitchLayout.Height = ViewGroup.LayoutParams.MatchParent;
                imageViewSwitchLayout.RightMargin = 30;

                imageViewModeSwitch = new ImageView(Activity.BaseContext);
                // The icon shows the state that a tap would switch to: switch_off while words are
                // shown, switch_on while they are hidden.
                if(showWords)
                    imageViewModeSwitch.SetImageResource(Resource.Drawable.ic_switch_off);
                else
                    imageViewModeSwitch.SetImageResource(Resource.Drawable.ic_switch_on);
                imageViewModeSwitch.Clickable = true;
                imageViewModeSwitch.Click += ImageViewModeSwitch_Click;
                imageViewModeSwitch.SetPadding(10, 10, 10, 10);
                imageViewModeSwitch.SetAdjustViewBounds(true);
                imageViewModeSwitch.SetScaleType(ImageView.ScaleType.FitCenter);
                toolbar.AddView(imageViewModeSwitch);

                Android.Support.V7.Widget.Toolbar.LayoutParams imageViewModeSwitchLayout = (Android.Support.V7.Widget.Toolbar.LayoutParams)imageViewModeSwitch.LayoutParameters;
                imageViewModeSwitchLayout.Gravity = (int)(GravityFlags.Right);
                imageViewModeSwitchLayout.Height = ViewGroup.LayoutParams.MatchParent;
                imageViewModeSwitchLayout.RightMargin = 30;
            }

            // The tutorial runs only once camera permission is granted and while the tutorial
            // preference is still empty; OnShowcaseViewDidHide writes it when the last step
            // closes.
            if (PermissionHelper.HasCameraPermission(Activity))
            {
                if (string.IsNullOrEmpty(Preferences.GetStringForKey("tutorial")))
                    StartTutorial();
            }
        }


        /// <summary>
        /// Toggles word mode: turning it off removes the word labels and clears Words, turning it
        /// on fetches a new set of words and places them.
        /// </summary>
        private async void ImageViewModeSwitch_Click(object sender, EventArgs e)
        {
            if (showWords)
            {
                showWords = false;
                imageViewModeSwitch.SetImageResource(Resource.Drawable.ic_switch_on);

                CleanWords();
            }
            else
            {
                showWords = true;
                imageViewModeSwitch.SetImageResource(Resource.Drawable.ic_switch_off);

                await SetupWords();
            }
        }

        /// <summary>
        /// Camera permission is required: if it is still missing after the request, a toast is
        /// shown, the app's permission settings are opened and the activity is finished.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (!PermissionHelper.HasCameraPermission(Activity))
            {
                Toast.MakeText(Activity, "Camera permission is needed to run this application", ToastLength.Long).Show();
                PermissionHelper.LaunchPermissionSettings(Activity);
                Activity.Finish();
            }
        }

        /// <summary>
        /// Camera switching is ignored while recording, so a take never changes lens partway
        /// through.
        /// </summary>
        private void ImageViewSwitch_Click(object sender, EventArgs e)
        {
            logger.Log(TAG, "Switching cameras!");
            if(!isRecording)
                SwitchCamera();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            logger.Log(TAG, "------------OnConfigurationChanged!");
            base.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Leaving the screen mid-take stops the muxer and unlocks rotation without the keep
        /// dialog, so nothing is composed. The Wi-Fi lock is released and base.OnPause runs in
        /// finally even if one of these steps throws.
        /// </summary>
        public override void OnPause()
        {
            try
            {
                logger.Log(TAG, "------------OnPause!");
                if (isRecording)
                {
                    // recording finished
                    isRecording = false;
                    StopAllRecording();
                    UnlockRotation();
                }
                isClosing = true;
                mCameraView.OnPause();
                var toolbar = Activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null) {
                    // Removes the icons added in OnResume so the next resume can add them again.
                    toolbar.RemoveView(imageViewSwitch);
                    toolbar.RemoveView(imageViewModeSwitch);
                }
                ClearProgressDialog();
            }
            catch(Exception e)
            {
                logger.LogError(TAG, "OnPause exception catched !", e);
            }
            finally
            {
                ReleaseWifiLock();
                base.OnPause();
            }
        }

        /// <summary>
        /// Downloads the default track category and groups it by author: items A/x2, B/y1, A/x1
        /// become [A: x1, x2], [B: y1], with groups sorted by name and items by file name.
        /// </summary>
        private async void RefreshLayout_Refresh(object sender, EventArgs e)
        {
            var list = await dataRetriever.DownloadMp3((int)TracksCategories.Default);

            tracks = list.GroupBy(x => x.AuthorName)
                .Select(x => x.Key)
                .Select(authorName => new MediaGroup()
                {
                    mediaGroupName = authorName,
                    mediaGroupList = list.Where(m => m.AuthorName == authorName).OrderBy(m => m.ProviderMetaData.FileName).ToList()
                })
                .OrderBy(y => y.mediaGroupName)
                .ToList();

            // tracks is assigned before OnDataLoaded is called, so the DataLoaded handler,
            // SetTracksLoaded, reads the new groups.
            dataRetriever.OnDataLoaded();
            refreshLayout.Refreshing = false;
        }

        private void DataRetriever_DataLoaded(object sender, EventArgs e)
        {
            SetTracksLoaded();
        }

        /// <summary>
        /// Installs a new adapter for the loaded groups and selects the first item of the first
        /// group as the current track. An empty list only shows a toast, on the UI thread, and
        /// keeps the previous adapter and track.
        /// </summary>
        private void SetTracksLoaded()
        {
            if (tracks == null || tracks.Count==0 || tracks[0].mediaGroupList == null)
            {
                Activity.RunOnUiThread(new Action(() => { Toast.MakeText(Activity.BaseContext, Resources.GetString(Resource.String.no_tracks_available), ToastLength.Long).Show(); }));
                return;
            }

            var adapter = new TracksAdapter(Activity, tracks);
            if (tracksListView.Adapter != null)
            {
                // The old adapter is disposed and detached before the new one is set, so each
                // refresh leaves only one adapter.
                tracksListView.Adapter.Dispose();
                tracksListView.SetAdapter((IExpandableListAdapter)null);
            }

            // The first track becomes current straight away, so Play and Record work without
            // opening the list.
            SetTrack(tracks[0].mediaGroupList[0]);
            tracks[0].Collapsed = true;
            tracksListView.SetAdapter(adapter);
            adapter.SetSelectedItem(0, 0);
            // ChildClick is subscribed again on every successful load, so the earlier
            // subscription is removed first.
            tracksListView.ChildClick -= TracksListView_ChildClick;
            tracksListView.ChildClick += TracksListView_ChildClick;
        }

        /// <summary>
        /// Selecting a track drops any player built for the previous track, so the next Play
        /// streams or loads the new one; the list is then hidden.
        /// </summary>
        private void TracksListView_ChildClick(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            var item = tracks[e.GroupPosition].mediaGroupList[e.ChildPosition];
            ((TracksAdapter)tracksListView.ExpandableListAdapter).SetSelectedItem(e.GroupPosition, e.ChildPosition);
            SetTrack(item);
            ReleasePlayer();
            HideTracksTable();
        }

        /// <summary>
        /// Copies the fields of the chosen track that later feed file names, the download URL, the
        /// Beat subtitle and the saved recording.
        /// </summary>
        private void SetTrack(Media m)
        {
            TrackId = m.Id;
            TrackName = m.ProviderMetaData.FileName;
            BeatmakerName = m.AuthorName;
            ArtistName = m.getArtistNameProper();
        }

        private void ShowTracksTable()
        {
            trackListLayout.Visibility = ViewStates.Visible;
        }

        private void HideTracksTable()
        {
            trackListLayout.Visibility = ViewStates.Invisible;
        }

        private void StartTutorial()
        {
            // First tutorial step; the others are chained from OnShowcaseViewDidHide.
            MakeShowcaseView(imageViewModeSwitch, Context.GetString(Resource.String.showcase_switch_title), Context.GetString(Resource.String.showcase_switch_1), false);
        }

        /// <summary>
        /// Shows one tutorial bubble on the target view that closes on an outside touch; this
        /// fragment is the listener, so closing it moves on to the next step.
        /// </summary>
        public void MakeShowcaseView(View target, string title, string content, bool switchButton = false)
        {
            var builder = new ShowcaseView.Builder(Activity);
            builder.SetTarget(new ViewTarget(target));
            builder.SetContentTitle(title);
            builder.SetContentText(content);
            builder.HideOnTouchOutside();
            builder.SetShowcaseEventListener(this);
            var showcaseView = builder.Build();
            showcaseView.HideButton();
        }

        /// <summary>
        /// Each hide shows the next bubble in the order camera switch, track list, play, record,
        /// rewind; the hide that follows the rewind step reaches default and marks the tutorial
        /// done.
        /// </summary>
        public void OnShowcaseViewDidHide(ShowcaseView p0)
        {
            switch (tutoView)
            {
                case 0:
                    tutoView++;
                    MakeShowcaseView(imageViewSwitch, Context.GetString(Resource.String.showcase_twice_title), Context.GetString(Resource.String.showcase_twice_1), false);
                    break;

                case 1:
                    tutoView++;
                    MakeShowcaseView(list, Context.GetString(Resource.String.showcase_songlist_title), Context.GetString(Resource.String.showcase_songlist_1), false);
                    break;

                case 2:
                    tutoView++;
                    MakeShowcaseView(play, Context.GetString(Resource.String.showcase_listen_title), Context.GetString(Resource.String.showcase_listen_1), false);
                    break;

                case 3:
                    tutoView++;
                    MakeShowcaseView(record, Context.GetString(Resource.String.showcase_record_title), Context.GetString(Resource.String.showcase_record_1), false);
                    break;

                case 4:
                    tutoView++;
                    MakeShowcaseView(rewind, Context.GetString(Resource.String.showcase_rewind_title), Context.GetString(Resource.String.showcase_rewind_1), true);
                    break;

                default:
                    Preferences.SaveStringForKey("tutorial", "done");
                    return;
            }
        }

        public void OnShowcaseViewHide(ShowcaseView p0)
        {
            
        }

        public void OnShowcaseViewShow(ShowcaseView p0)
        {
            return;
        }

        /// <summary>
        /// Finds the control buttons in the activity layout and subscribes the click handlers that
        /// OnDestroyView removes again.
        /// </summary>
        private void SetupButtonHandler()
        {
            list = Activity.FindViewById<ImageButton>(Resource.Id.list);
            record = Activity.FindViewById<ImageButton>(Resource.Id.record);
            rewind = Activity.FindViewById<ImageButton>(Resource.Id.rewind);
            play = Activity.FindViewById<ImageButton>(Resource.Id.play);

            this.record.Click += this.RecordClick;
            this.list.Click += ListClick;
            this.play.Click += PlayClick;
            this.rewind.Click += RewindClick;
        }

        private void RecordClick(object sender, EventArgs e)
        {
            logger.Log(TAG, "Record clicked");
            RecordHandler();
        }

        /// <summary>
        /// First click starts a take, the next stops it and asks what to keep. isSettingRecording
        /// is set for the whole method, including its awaits, so clicks in between are dropped.
        /// </summary>
        private async void RecordHandler()
        {
            if (isSettingRecording)
            {
                return;
            }
            isSettingRecording = true;

            if (!isRecording)
            {
                isRecording = true;
                // Playing state and headphones are sampled before anything starts; MakeComposition
                // later uses them to decide whether the track is mixed into the take.
                wasPlayingDuringRecording = isPlaying;
                isHeadphonePluggedDuringRec = HeadphonesPluggedIn();

                // Rotation is locked before it is read, so recordedOrientation holds for the whole
                // take.
                LockRotation();
                recordedOrientation = (int)Activity.WindowManager.DefaultDisplay.Rotation;

                HideTracksTable();

                try
                {
                    // The muxer writes to the fixed temp video path, and ComposeRecordedVideo
                    // later reads the same path.
                    mMuxer = new MediaMuxerWrapper(GetVideoFile(Activity).ToString());
                    // Setting up the encoder and muxer runs on a worker Task. It is awaited, so its
                    // exceptions reach the catch below, and clicks wait until it has ended.
                    await Task.Run(() =>
                    {
                        // The video encoder is built with the muxer and this fragment as listener;
                        // OnPrepared then attaches it to the camera view so preview frames are
                        // encoded.
                        new MediaVideoEncoder(mMuxer, this, mCameraView.GetVideoWidth(), mCameraView.GetVideoHeight(), mCameraView.GetRotation(), currentLensFacing);
                        int newRotation;
                        if (currentLensFacing == CameraFacing.Back)
                        {
                            // The back camera needs a half turn more than the front one: a view
                            // rotation of 90 gives a hint of 270, and 270 gives 90.
                            newRotation = (mCameraView.GetRotation() + 180) % 360;
                        }
                        else
                        {
                            newRotation = mCameraView.GetRotation();
                        }
                        // A hint of 0 is never set, since no rotation is needed then.
                        if (newRotation != 0)
                        {
                            mMuxer.SetOrientationHint(newRotation);
                        }
                        audioEncoder = new MediaAudioEncoder(mMuxer, this);
                        // The start event records the track position and timestamp at the moment
                        // audio capture begins.
                        audioEncoder.OnStartEventHandler += AudioEncoder_OnStartEventHandler;
                        // Prepare runs after both encoders exist and before StartRecording.
                        mMuxer.Prepare();
                        mMuxer.StartRecording();
                    });
                }
                catch (Exception e)
                {
                    logger.LogError(TAG, "Could not start MediaRecorder !", e);
                    Activity.RunOnUiThread(new Action(() => { Toast.MakeText(Activity, "Pas possible de démarrer l'enregistrement ?! Une autre app utilise la caméra ou le mic? (" + e.Message + ")", ToastLength.Short).Show(); }));
                    // A failed start resets the recording flag, rotation lock and click guard, so
                    // the user can try again.
                    isRecording = false;
                    UnlockRotation();
                    isSettingRecording = false;
                    return;
                }

                LinearLayout recordingControls = (LinearLayout)Activity.FindViewById(Resource.Id.recordingControls);
                TextView recordingTime = (TextView)Activity.FindViewById(Resource.Id.recordingTime);

                recordingControls.Visibility = ViewStates.Visible;
                // The timer ticks every 100 ms on a thread-pool thread, so each tick moves back to
                // the UI thread before setting the label.
                startRecordingTime = epoch.AddMilliseconds(JavaSystem.CurrentTimeMillis());
                recordingTimer = new Timer(100);
                recordingTimer.Elapsed += (object sender, ElapsedEventArgs e) =>
                {
                    Activity.RunOnUiThread(new Action(() =>
                    {
                        recordingTime.Text = (startRecordingTime - epoch.AddMilliseconds(JavaSystem.CurrentTimeMillis())).ToString("h\\:mm\\:ss");
                    }));
                };
                recordingTimer.Start();

                // The record button turns into a stop icon until StopAllRecording restores it.
                record.SetImageResource(Resource.Drawable.ic_stop_rec);
            }
            else
            {
                isRecording = false;
                // Captured before StopAllRecording, because that call releases the player and sets
                // isPlaying to false.
                bool trackWasPlaying = isPlaying;
                StopAllRecording();
                var title = Resources.GetString(Resource.String.dialog_keep_video_title);
                var choices = new AsyncDialog(Activity);
                var choiceResult = AsyncDialog.MessageResult.NO;

                // With words shown, the third choice composes without saving the tapped words;
                // without words it is a neutral choice that lands in default.
                if (showWords)
                {
                    choiceResult = await choices.ShowDialog(title,
                        Resources.GetString(Resource.String.dialog_keep_video_buttons_text),
                        false,
                        AsyncDialog.MessageResult.OK, Resources.GetString(Resource.String.I_like_it),
                        AsyncDialog.MessageResult.NO, Resources.GetString(Resource.String.retry),
                        AsyncDialog.MessageResult.IGNORE, Resources.GetString(Resource.String.make_without_words),
                        Android.Resource.Attribute.AlertDialogIcon);
                }
                else
                {
                    choiceResult = await choices.ShowDialog(title,
                    Resources.GetString(Resource.String.dialog_keep_video_buttons_text_no_words),
                    false,
                    AsyncDialog.MessageResult.OK, Resources.GetString(Resource.String.I_like_it),
                    AsyncDialog.MessageResult.NO, Resources.GetString(Resource.String.retry),
                    AsyncDialog.MessageResult.NONE, "Don't know",
                    Android.Resource.Attribute.AlertDialogIcon);
                }

                switch (choiceResult)
                {
                    // OK keeps everything, IGNORE passes keepWords as true, which only stops the
                    // words from being saved in SaveRecordingToDatabase. Any other answer composes
                    // nothing and, in word mode, fetches a fresh set of words.
                    case AsyncDialog.MessageResult.OK:
                        await ComposeRecordedVideo(false, trackWasPlaying);
                        break;
                    case AsyncDialog.MessageResult.IGNORE: //withou words
                        await ComposeRecordedVideo(true, trackWasPlaying);
                        break;
                    default:
                        if (showWords)
                        {
                            await SetupWords();
                        }
                        break;
                }

                choices = null;
                UnlockRotation();
            }

            isSettingRecording = false;
        }

        /// <summary>
        /// Raised by the audio encoder when it starts; the track position is stored only while
        /// playing, so otherwise the previous value stays.
        /// </summary>
        private void AudioEncoder_OnStartEventHandler(object sender, MediaAudioEncoderEventArgs e)
        {
            if (isPlaying)
            {
                audioPositionWhenRecordingMilli = player.CurrentPosition;
            }
            startAudioRecordingTimeNano = e.TimeStampNano;
        }

        /// <summary>
        /// Stops the take and resets the recording UI. Muxer errors are logged but do not stop the
        /// timer, player release and button reset that follow.
        /// </summary>
        private void StopAllRecording()
        {
            try
            {
                if (audioEncoder != null)
                {
                    // The start handler is removed so a finished encoder can no longer write the
                    // timing fields.
                    audioEncoder.OnStartEventHandler -= AudioEncoder_OnStartEventHandler;
                }
                if (mMuxer != null)
                {
                    mMuxer.StopRecording();
                    mMuxer = null;
                }
            }
            catch (Exception e)
            {
                logger.LogError(TAG, "RecordHandler medieRecorder stop exception ! ", e);
            }

            recordingTimer.Stop();
            ReleasePlayer();
            LinearLayout recordingControls = (LinearLayout)Activity.FindViewById(Resource.Id.recordingControls);
            TextView recordingTime = (TextView)Activity.FindViewById(Resource.Id.recordingTime);
            recordingControls.Visibility = ViewStates.Invisible;
            recordingTime.Text = "0:00:00";
            record.SetImageResource(Resource.Drawable.ic_fiber_manual_record_black_24dp);
        }

        private void ListClick(object sender, EventArgs e)
        {
            logger.Log(TAG, "List clicked");
            ListHandler();
        }

        /// <summary>
        /// Shows or hides the track list; the list is locked while recording.
        /// </summary>
        private void ListHandler()
        {
            if (isRecording)
            {
                return;
            }
            if(trackListLayout.Visibility == ViewStates.Invisible)
            {
                ShowTracksTable();
            }
            else
            {
                HideTracksTable();
            }
        }

        private void PlayClick(object sender, EventArgs e)
        {
            logger.Log(TAG, "Play clicked");
            PlayHandler();
        }

        /// <summary>
        /// Ignored while recording. When not playing, it builds the player the first time (PlayMp3)
        /// or resumes a paused one; when playing, it pauses. The icon and isPlaying follow the new
        /// state.
        /// </summary>
        private void PlayHandler()
        {
            logger.Log(TAG, "Play clicked handler");
            if (isRecording)
            {
                return;
            }
            if (!isPlaying)
            {
                if (!isPlayerPrepared)
                {
                    PlayMp3();
                }
                else
                    ResumePlayer();

                play.SetImageResource(Resource.Drawable.ic_pause_black_24dp);
                isPlaying = true;
            }
            else
            {
                PausePlayer();
                play.SetImageResource(Resource.Drawable.ic_play_arrow_black_24dp);
                isPlaying = false;
            }
        }

        private void RewindClick(object sender, EventArgs e)
        {
            logger.Log(TAG, "Rewind clicked");
            RewindHandler();
        }

        /// <summary>
        /// Only acts while playing: it stops, seeks to 0 and clears isPlayerPrepared, so the next
        /// Play rebuilds the player through PlayMp3.
        /// </summary>
        private void RewindHandler()
        {
            if (isPlaying)
            {
                if (player != null)
                {
                    if (player.PlayWhenReady)
                    {
                        player.Stop();
                    }
                    player.SeekTo(0);
                }
                play.SetImageResource(Resource.Drawable.ic_play_arrow_black_24dp);
                isPlayerPrepared = false;
                isPlaying = false;
            }
        }

        /// <summary>
        /// On API 17 and above, compares the real display size with the usable size; for example, a
        /// real height of 1920 with a usable height of 1794 gives true. Older versions assume
        /// software keys when the device has neither a menu key nor a back key.
        /// </summary>
        public bool HasSoftKeys(IWindowManager windowManager)
        {
            //http://stackoverflow.com/questions/14853779/android-can-i-programmatically-detect-if-the-navigation-bar-is-showing
            bool hasSoftwareKeys = true;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
            {
                Display d = windowManager.DefaultDisplay;

                DisplayMetrics realDisplayMetrics = new DisplayMetrics();
                d.GetRealMetrics(realDisplayMetrics);

                int realHeight = realDisplayMetrics.HeightPixels;
                int realWidth = realDisplayMetrics.WidthPixels;

                DisplayMetrics displayMetrics = new DisplayMetrics();
                d.GetMetrics(displayMetrics);

                int displayHeight = displayMetrics.HeightPixels;
                int displayWidth = displayMetrics.WidthPixels;

                hasSoftwareKeys = (realWidth - displayWidth) > 0 || (realHeight - displayHeight) > 0;
            }
            else
            {
                var hasMenuKey = ViewConfiguration.Get(Context).HasPermanentMenuKey;
                var hasBackKey = KeyCharacterMap.DeviceHasKey(Keycode.Back);
                hasSoftwareKeys = !hasMenuKey && !hasBackKey;
            }
            return hasSoftwareKeys;
        }

        /// <summary>
        /// Despite its name it writes an Advanced SubStation Alpha script to subtitle.ass and
        /// returns its path, or an empty string when there are no lines, which MakeComposition
        /// takes as no captions.
        /// </summary>
        private string MakeSrtFileForComposition(bool playerWasPlaying)
        {
            var srtFile = new List<SrtItem>();

            var idx = 1;
            // When the track was playing, a Beat line naming the artist is shown from second 1 to
            // second 3 and takes id 1.
            if (playerWasPlaying)
            {
                var trackItem = new SrtItem { Id = idx, StartTime = new TimeSpan(0, 0, 1), EndTime = new TimeSpan(0, 0, 3), Text = "Beat: " + ArtistName };
                srtFile.Add(trackItem);
                idx += 1;
            }

            // Only tapped words are used (TapTime set), in tap order, each shown for 2 seconds
            // from its TapMoment.
            if (showWords && Words != null)
            {
                var threeSecsAfterVideoStart = startVideoRecordingTime.AddSeconds(3);
                var durationInTimeSpan = new TimeSpan(0, 0, 2);
                foreach (var item in Words.Where(x => x.TapTime != DateTime.MinValue).OrderBy(x => x.TapTime))
                {
                    // Each word must come at least 2.1 s after the previous reference, which
                    // starts at 3 s into the video. A tap at 3.5 s gives secsDif 0.5, so it moves
                    // by 1.6 s to 5.1 s, and the next word is then measured from 5.1 s.
                    var secsDif = (item.TapTime - threeSecsAfterVideoStart).TotalSeconds;
                    if (secsDif < 2.1)
                    {
                        logger.Log(TAG, "Composition : fix TapTime from " + item.TapMoment.ToString());
                        var diff = 2.1 - secsDif;
                        item.TapTime = item.TapTime.AddSeconds(diff);
                        // TapMoment moves by the same amount as TapTime, so the saved words match
                        // the timing written to the script.
                        item.TapMoment = item.TapMoment.Add(TimeSpan.FromMilliseconds(diff * 1000));
                        logger.Log(TAG, "                          to " + item.TapMoment.ToString());
                    }
                    threeSecsAfterVideoStart = item.TapTime;
                    var srtWord = new SrtItem { Id = idx, StartTime = item.TapMoment, EndTime = item.TapMoment.Add(durationInTimeSpan), Text = item.Word };
                    srtFile.Add(srtWord);
                    idx += 1;
                }
            }

            if (srtFile.Count > 0)
            {
                var width = mCameraView.GetVideoWidth();
                var height = mCameraView.GetVideoHeight();
                // w and h start as the video size and are swapped when it is wider than tall. For
                // 1280x720 this gives w=720, h=1280, centerX=360 and centerY=1200, and a landscape
                // take moves centerY to 1165.
                var w = mCameraView.GetVideoWidth();
                var h = mCameraView.GetVideoHeight();
                var centerX = width / 2;
                var centerY = 0;
                if (width > height)
                {
                    w = height;
                    h = width;
                    centerX = w / 2;
                    centerY = h - 80;
                }


                if (IsRecordedInLandscape())
                {
                    centerY = h - 115;
                }

                logger.Log(TAG, string.Format("SRT Composition : Video Heigth {0} - Width {1} - CenterX {2} - CenterY {3} - recordedOrientation {4}", h, w, centerX, centerY, recordedOrientation));

                var srtFileName = GetSrtFileName();
                // Written as UTF-8, overwriting any earlier script; PlayResX/PlayResY set the
                // coordinate space in which the pos values are placed.
                using (var file = new StreamWriter(srtFileName, false, System.Text.Encoding.UTF8))
                {
                    file.WriteLine("[Script Info]");
                    file.WriteLine("ScriptType: v4.00+");
                    file.WriteLine(String.Format("PlayResX: {0}", w));
                    file.WriteLine(String.Format("PlayResY: {0}", h));
                    file.WriteLine("");
                    file.WriteLine("[V4+ Styles]");
                    file.WriteLine("Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding");
                    file.WriteLine("Style: Default,Arial,48,&Hffffff,&Hffffff,&H0,&H0,0,0,0,0,100,100,0,0,1,1,0,5,10,10,10,0");
                    file.WriteLine("");
                    file.WriteLine("[Events]");
                    file.WriteLine("Format: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text");
                    foreach (var item in srtFile)
                    {
                        // Each line is centered on the computed point (an5 with pos) and has times
                        // formatted as hh:mm:ss.ff, for example 00:00:05.10.
                        file.WriteLine(String.Format("Dialogue: 0,{0},{1},Default,,0,0,0,Banner;50;1;400,{{\\an5}}{{\\pos({2},{3})}}{4}", item.StartTime.ToString("hh\\:mm\\:ss\\.ff"), item.EndTime.ToString("hh\\:mm\\:ss\\.ff"), centerX, centerY, item.Text));
                    }
                    file.Flush();
                    file.Close();
                }

                return srtFileName;
            }
            return "";
        }

        /// <summary>
        /// Shows a progress dialog, composes the temp video on a background task, exports and
        /// records the result, then reloads words if they are shown. Without a temp video nothing
        /// is exported.
        /// </summary>
        public async Task ComposeRecordedVideo(bool keepWords, bool playerWasPlaying)
        {
            ad = CustomProgressDialog.ShowProgressDialog(Activity);
            await Task.Factory.StartNew<Task>(async () =>
            {
                var inputFile = GetVideoFile(Activity.BaseContext);
                if (inputFile.Exists())
                {
                    var srtFile = MakeSrtFileForComposition(playerWasPlaying);
                    using (var freestyleVideoOutput = MakeComposition(inputFile, srtFile))
                    {
                        // A failed composition leaves no output: nothing is saved and the user is told.
                        if (!freestyleVideoOutput.Exists())
                        {
                            Activity.RunOnUiThread(new Action(() => { Toast.MakeText(Activity, "La composition de la vidéo a échoué.", ToastLength.Long).Show(); }));
                        }
                        else
                        {
                            // The export name carries the local time, for example
                            // freestyle-20240101-120000.mp4, in the Videos folder.
                            var freestyleFile = $"freestyle-{DateTime.Now.ToString("yyyyMMdd-HHmmss")}.mp4";
                            using (var exportFile = new File(FileHelper.ToFileInLibraryFolder(freestyleFile, Activity.BaseContext, "Videos")))
                            {
                                // The thumbnail is taken from the composed file before it is
                                // renamed, while its old path is still valid, and saved as PNG in
                                // the Images folder.
                                var thumbFilename = FileHelper.ToFileInLibraryFolder("thumb-" + exportFile.Name.Replace(".mp4", ".png"), Activity.BaseContext, "Images");
                                var thumb = ThumbnailUtils.CreateVideoThumbnail(freestyleVideoOutput.CanonicalPath, ThumbnailKind.MiniKind);
                                ImageHelper.SaveBitmapToFile(thumbFilename, thumb, Bitmap.CompressFormat.Png, 80);

                                freestyleVideoOutput.RenameTo(exportFile);
                                // keepWords decides here whether the tapped words are saved with
                                // the recording.
                                await SaveRecordingToDatabase(thumbFilename, exportFile, keepWords);
                            }
                        }
                    }
                }
                if (showWords)
                {
                    // Word labels are views, so refreshing them is posted to the UI thread.
                    Activity.RunOnUiThread(new Action(async () =>
                    {
                        await SetupWords();
                    }));
                }
            });
            ClearProgressDialog();
        }

        /// <summary>
        /// Runs FFmpeg one or more times to build &lt;input&gt;-ffmpeg.mp4 next to the input
        /// (freestyle.mp4 becomes freestyle-ffmpeg.mp4) and returns that file whether or not it was
        /// written, so the caller checks Exists.
        /// </summary>
        private File MakeComposition(File inputFile, string srtFile)
        {
            var outputFile = new File(inputFile.CanonicalPath.Replace(".mp4", "-ffmpeg.mp4"));
            var watermarkFilename = GetWatermarkImageFilename();
            // The watermark drawable is written to a temp PNG so FFmpeg can read it as its second
            // input.
            ImageHelper.SaveDrawableToPngFile(Activity.BaseContext, Resource.Drawable.fensatro_composition, watermarkFilename);

            var ffmpegPath = outputFile.Path;
            var processorArchitecture = Java.Lang.JavaSystem.GetProperty("os.arch");
            logger.Log("MakeComposition", $"Current OS Architecture: {processorArchitecture}");

            var ffmpeg = new FFMpeg(Activity.BaseContext, ffmpegPath, processorArchitecture);
            var execSuccessCommand = new FFMpegCommand((object _) => {
                logger.Log("MakeComposition", "FFMPEG Done !");
            });
            var execErrorCommand = new FFMpegCommand((object message) => {
                logger.Log("MakeComposition", message.ToString());
            });
            var callback = new FFMpegCallbacks(execSuccessCommand, execErrorCommand);

            var fontConfigFile = GetFontConfigFilename();
            // FONTCONFIG_FILE points FFmpeg at the copied fonts config, which the subtitles filter
            // needs to render captions.
            FileHelper.CopyResourceTo(fontConfigFile, Activity.BaseContext, Resource.Raw.fonts, 644);
            Android.Systems.Os.Setenv("FONTCONFIG_FILE", fontConfigFile, true);

            var composedAudioFile = GetAudioCompositionFilename();
            var trackCutFile = GetCutTrackName();
            var voiceFile = GetVoiceCompositionFilename();

            // Milliseconds become seconds with five decimals: 12345 ms becomes 12.345, later
            // passed to -ss in invariant culture so the decimal separator is always a dot.
            var timeWhenAudioRecordingStarted = Math.Round(audioPositionWhenRecordingMilli / 1000.0, 5);
            
            logger.Log(TAG, $"Difference between audio play time and audio rec {timeWhenAudioRecordingStarted}");

            var usedTrack = false;
            // The track is mixed only if it was playing and headphones were connected when
            // recording started; the flag is cleared so a later composition does not reuse it.
            if (wasPlayingDuringRecording && isHeadphonePluggedDuringRec)
            {
                wasPlayingDuringRecording = false;
                usedTrack = true;
                var trackFile = GetTempTrackName();
                // Uses the downloaded temp copy if it is still there, otherwise the cached copy in
                // the Audio folder.
                if (!new File(trackFile).Exists())
                {
                    trackFile = GetTrackName();
                }
                // Converts the track to mono 16-bit PCM WAV at 44100 Hz, which the cut step below
                // then copies without re-encoding.
                var convertAudioLine = new List<string>
                {
                    "-y",
                    "-i", trackFile,
                    "-acodec", "pcm_s16le",
                    "-ac", "1",
                    "-ar", "44100",
                    GetConvertedTrackName(),
                };
                ffmpeg.Execute(convertAudioLine.ToArray(), callback);

                // Skips the part of the track that had already played when audio capture began, so
                // the cut track starts in step with the voice.
                var cropAudioLine = new List<string>
                {
                    "-y",
                    "-i", GetConvertedTrackName(),
                    "-ss", timeWhenAudioRecordingStarted.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    "-c", "copy", "-map", "0", trackCutFile,
                };
                ffmpeg.Execute(cropAudioLine.ToArray(), callback);
            }


            // Inputs: 0 is the recorded video with voice, 1 is the watermark and, when used, 2 is
            // the cut track; the filter labels below refer to these indexes.
            var command = new List<string>
            {
                "-y",
                "-loglevel", "verbose",
                "-i", inputFile.CanonicalPath,
                "-i", watermarkFilename
            };
            if(usedTrack)
            {
                command.Add("-i");
                command.Add(trackCutFile);
            }
            command.Add("-preset");
            command.Add("ultrafast");
            command.Add("-filter_complex");

            var xPos = "30";
            var yPos = "120";
            var fontSize = 48;
            // Portrait takes get a box 120 px from the bottom, a watermark 30 px in from the right
            // and bottom, and 48-pt captions; landscape uses 95, 5 and 108.
            if (IsRecordedInLandscape())
            {
                xPos = "5";
                yPos = "95";
                fontSize = 108;
            }

            var captionsPart = "";
            if (srtFile.Length > 0)
            {
                // Adds a subtitles stage between the overlay and the output label; without a
                // script the overlay output is labeled vout directly.
                captionsPart = string.Format("[c];[c]subtitles={0}:force_style='FontName=DejaVu Serif,FontSize={1}'", srtFile, fontSize);
            }

            // Draws a half-transparent black band yPos px above the bottom, overlays the watermark
            // offset by xPos from the bottom-right corner, then optionally burns in captions.
            var usedFilters = string.Format("[0:v]drawbox=x=0:y=ih-{2}:w=iw:h=80:color=black@0.5:t=80[b];[b][1:v]overlay=x=(main_w-overlay_w-{0}):y=(main_h-overlay_h-{1}){3}[vout]", xPos, xPos, yPos, captionsPart);
            if (usedTrack)
            {
                // The voice is raised to 6.0 and the track lowered to 0.8 before mixing;
                // duration=first makes the mix as long as the recorded audio.
                usedFilters += ";[0:a]volume=6.0[aa];[2:a]volume=0.8[bb];[aa][bb]amix=duration=first:dropout_transition=0[aout]";
            }
            command.Add(usedFilters);

            command.Add("-map");
            command.Add("[vout]");
            if (usedTrack)
            {
                command.Add("-map");
                command.Add("[aout]");
            }
            else
            {
                // Without the track, the recorded audio stream is copied as is into the map and
                // encoded to AAC.
                command.Add("-map");
                command.Add("0:a");
            }
            command.Add("-c:a");
            command.Add("aac");
            command.Add(outputFile.CanonicalPath);
            ffmpeg.Execute(command.ToArray(), callback);

            // The source video is deleted only once FFmpeg has written the output; a failed
            // composition keeps it.
            if (outputFile.Exists())
            {
                Cleanup(inputFile);
            }
            return outputFile;
        }

        /// <summary>
        /// Deletes the source video and every temp file of the composition, including the
        /// downloaded track copy and the converted WAV; missing files are skipped.
        /// </summary>
        private void Cleanup(File inputFile)
        {
            logger.Log("MakeComposition Cleanup", "***Cleanup***");
            if (inputFile.Exists())
            {
                inputFile.Delete();
                logger.Log("MakeComposition", "***Cleanup : Input file deleted***");
            }
            inputFile.Dispose();
            inputFile = null;

            CleanupFile(GetWatermarkImageFilename());
            CleanupFile(GetSrtFileName());
            CleanupFile(GetCutTrackName());
            CleanupFile(GetAudioCompositionFilename());
            CleanupFile(GetTempTrackName());
            CleanupFile(GetConvertedTrackName());
        }

        /// <summary>
        /// Deletes one file if present; null or empty names are ignored.
        /// </summary>
        private void CleanupFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return;

            using (var file = new File(filename))
            {
                if (file.Exists())
                {
                    file.Delete();
                    logger.Log("MakeComposition Cleanup", $"***Cleanup :{filename} deleted***");
                }
            }
        }

        /// <summary>
        /// Encoder callback: the video encoder is handed to the camera view so preview frames are
        /// fed to it; audio encoders are only logged.
        /// </summary>
        public void OnPrepared(MediaEncoder encoder)
        {
            logger.Log(TAG, "MediaEncoder OnPrepared");
            if (encoder is MediaVideoEncoder)
            {
                mCameraView.SetVideoEncoder((MediaVideoEncoder)encoder);
            }
        }

        /// <summary>
        /// Detaches the video encoder from the camera view once it stops, so no frames go to a
        /// stopped encoder.
        /// </summary>
        public void OnStopped(MediaEncoder encoder)
        {
            logger.Log(TAG, "MediaEncodes OnStopped");
            if (encoder is MediaVideoEncoder)
            {
                mCameraView.SetVideoEncoder(null);
            }
        }

        #region camera setup

        /// <summary>
        /// Switches lens and stores the facing that the camera view returns; access, null and
        /// interrupt errors each end in a toast, and the finally block clears the guard.
        /// </summary>
        public void SwitchCamera()
        {
            if(isSwitchingCamera)
            {
                return;
            }
            isSwitchingCamera = true;
            if (Activity == null || Activity.IsFinishing)
            {
                return;
            }
            try
            {
                logger.Log(TAG, "Calling mCameraView.SwitchCamera()");
                currentLensFacing = mCameraView.SwitchCamera();
            }
            catch (Android.Hardware.Camera2.CameraAccessException)
            {
                Activity.RunOnUiThread(new Action(() => { Toast.MakeText(Activity, "Pas possible d'avoir accès à la camera.", ToastLength.Short).Show(); }));
            }
            catch (Java.Lang.NullPointerException)
            {
                Activity.RunOnUiThread(new Action(() => { Toast.MakeText(Activity, "Cet appareil bug!", ToastLength.Short).Show(); }));
            }
            catch (Java.Lang.InterruptedException)
            {
                Activity.RunOnUiThread(new Action(() => { Toast.MakeText(Activity, "Pas possible d'obtenir la caméra !", ToastLength.Short).Show(); }));
            }
            finally
            {
                isSwitchingCamera = false;
            }
        }
        #endregion

        /// <summary>
        /// Rotation0 and Rotation180 count as portrait; Rotation90 and Rotation270 count as
        /// landscape.
        /// </summary>
        private bool IsRecordedInLandscape()
        {
            if (recordedOrientation == (int)(SurfaceOrientation.Rotation0) ||
                recordedOrientation == (int)(SurfaceOrientation.Rotation180))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Builds a fresh player with adaptive track selection and attaches an event listener that
        /// is given this fragment.
        /// </summary>
        public void CreateExoPlayer()
        {
            ITrackSelectionFactory videoTrackSelectionFactory = new AdaptiveTrackSelection.Factory(new DefaultBandwidthMeter());
            TrackSelector trackSelector = new DefaultTrackSelector(videoTrackSelectionFactory);

            exoPlayerEventListener = new ExoPlayerEventListener(this);

            player = ExoPlayerFactory.NewSimpleInstance(Activity, trackSelector);
            player.AddListener(exoPlayerEventListener);
            
        }

        /// <summary>
        /// Plays the cached track from local storage and starts it once ready.
        /// </summary>
        public void PlayExoPlayerTrack(File file)
        {
            logger.Log(TAG, "PlayExoPlayerTrack");
            var fileDataSourceFactory = new FileDataSourceFactory(null);
            IExtractorsFactory extractorsFactory = new DefaultExtractorsFactory();
            IMediaSource videoSource = new ExtractorMediaSource(Uri.FromFile(file), fileDataSourceFactory, extractorsFactory, null, null);
            
            player.Prepare(videoSource);
            player.PlayWhenReady = true;
        }

        /// <summary>
        /// Streams the track from the URL through a data source that is given the temp file path;
        /// OnPlayCompletion moves that temp file into the Audio folder.
        /// </summary>
        public void PlayExoPlayerUrl(string url, File file)
        {
            logger.Log(TAG, "PlayExoPlayerTrack");
            var httpDataSourceFactory = new CustomHttpDataSourceFactory(Com.Google.Android.Exoplayer2.Util.Util.GetUserAgent(Activity, "FensaTroProd"), null, null, file.AbsolutePath);
            IExtractorsFactory extractorsFactory = new DefaultExtractorsFactory();
            IMediaSource videoSource = new ExtractorMediaSource(Uri.Parse(url), httpDataSourceFactory, extractorsFactory, null, null);
            
            player.Prepare(videoSource);
            player.PlayWhenReady = true;
        }

        /// <summary>
        /// At the end of playback the temp download becomes the cached track, so later plays load
        /// it locally; the player is then released and the play state reset.
        /// </summary>
        public void OnPlayCompletion()
        {
            logger.Log(TAG, "OnPlayCompletion ! Moving file to Audio folder");
            var file = new File(GetTempTrackName());
            if (file.Exists())
            {
                var newFile = new File(GetTrackName());
                file.RenameTo(newFile);
            }
            ReleasePlayer();
            play.SetImageResource(Resource.Drawable.ic_play_arrow_black_24dp);
            isPlaying = false;
            isPlayerPrepared = false;
        }

        /// <summary>
        /// Called when playback is ready; it closes the progress dialog opened by PlayMp3.
        /// </summary>
        public void OnPlayReady(long momentNano, string eventName)
        {
            ClearProgressDialog();
            logger.Log(TAG, eventName + " !");
        }

        /// <summary>
        /// Stops and frees the player if any and always resets the play icon and both play flags,
        /// so callers can use it without checking the state first.
        /// </summary>
        private void ReleasePlayer()
        {
            if (player != null)
            {
                if (player.PlayWhenReady)
                {
                    player.Stop();
                }
                player.RemoveListener(exoPlayerEventListener);
                player.Release();
                player = null;
            }
            play.SetImageResource(Resource.Drawable.ic_play_arrow_black_24dp);
            isPlaying = false;
            isPlayerPrepared = false;
        }

        /// <summary>
        /// Removes any partial temp download, rebuilds the player and plays the cached track if it
        /// exists or streams it otherwise. A progress dialog stays up until OnPlayReady.
        /// </summary>
        private void PlayMp3()
        {
            var url = $"{DataRetriever.MediaDownload}/{TrackId}";

            var tempFile = new File(GetTempTrackName());
            if (tempFile.Exists())
            {
                tempFile.Delete();
            }
            
            var file = new File(GetTrackName());

            ReleasePlayer();
            CreateExoPlayer();

            if (file.Exists())
                PlayExoPlayerTrack(file);
            else
                PlayExoPlayerUrl(url, tempFile);

            isPlayerPrepared = true;

            ad = CustomProgressDialog.ShowProgressDialog(Activity);
        }

        private void PausePlayer()
        {
            player.PlayWhenReady = false;
        }

        private void ResumePlayer()
        {
            player.PlayWhenReady = true;
        }

        /// <summary>
        /// Before API 23 only the wired and A2DP flags are checked; from 23 on, any output of a
        /// wired, USB or Bluetooth A2DP/SCO headset type counts.
        /// </summary>
        private bool HeadphonesPluggedIn()
        {
            var audioManager = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return audioManager.WiredHeadsetOn || audioManager.BluetoothA2dpOn;
            }

            var devices = audioManager.GetDevices(GetDevicesTargets.Outputs);
            foreach (var deviceInfo in devices)
            {
                if (deviceInfo.Type == AudioDeviceType.WiredHeadset
                 || deviceInfo.Type == AudioDeviceType.WiredHeadphones
                 || deviceInfo.Type == AudioDeviceType.UsbHeadset
                 || deviceInfo.Type == AudioDeviceType.BluetoothA2dp
                 || deviceInfo.Type == AudioDeviceType.BluetoothSco
                 )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the current labels first, then requests 10 words; without a connection it returns
        /// after clearing, so no labels are shown.
        /// </summary>
        private async Task SetupWords()
        {
            var wordsToTake = 10;
            CleanWords();

            var main = (MainActivity)Activity;

            if (!Global.Instance().CheckConnection(Activity))
            {
                return;
            }

            Words = await WordsHelper.GetWords(main.GetRecordingsDatabaseRef(), wordsToTake, logger);
            MakeWords();
        }

        /// <summary>
        /// Places one label per word at evenly spaced angles along a Circle in portrait or an
        /// Ellipse otherwise; with 10 words the step is 36 degrees, and integer division gives 51
        /// for 7 words.
        /// </summary>
        private void MakeWords()
        {
            logger.Log(TAG, "Making Words...");
            IPath path;
            bool isPortrait = false;

            DeviceOrientations orientation = DeviceOrientation.GetOrientation();
            var displayWidth = Resources.DisplayMetrics.WidthPixels;
            var displayHeight = Resources.DisplayMetrics.HeightPixels;

            if (orientation == DeviceOrientations.PortraitUpsideDown || orientation == DeviceOrientations.Portrait)
            {
                isPortrait = true;
                path = new Circle(displayWidth / 2 - 50, displayWidth / 2, displayHeight / 2);
            }
            else
            {
                path = new Ellipse(new Point(displayWidth / 2, displayHeight / 2), displayWidth / 3, displayHeight / 4);
            }

            for (int i = 0; i < Words.Count; i++)
            {
                var degrees = (360 / Words.Count) * i;
                var point = path.GetItemPosition(degrees);
                // In portrait, labels 2 and 8 move 30 px right and labels 3 and 7 move 30 px left,
                // away from the screen edges.
                if (isPortrait) //Locate words so they are not at the edges for better touch access, especially with longer words
                {
                    if (i == 2)
                    {
                        point.x += 30;
                    }
                    else if (i == 3)
                    {
                        point.x -= 30;
                    }
                    else if (i == 7)
                    {
                        point.x -= 30;
                    }
                    else if (i == 8)
                    {
                        point.x += 30;
                    }
                }
                MakeWordLabel(i, point);
            }
        }

        /// <summary>
        /// Adds one label to the container; tapping it animates it away and stores the tap as
        /// wall-clock time and as an offset from the video start.
        /// </summary>
        private void MakeWordLabel(int wordPositionInList, Point position)
        {
            var displayWidth = Resources.DisplayMetrics.WidthPixels;
            var displayHeight = Resources.DisplayMetrics.HeightPixels;

            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            RelativeLayout containerLayout = (RelativeLayout)Activity.FindViewById(Resource.Id.relativeLayoutContainer);
            var word = Words[wordPositionInList];

            var lbl = new UIWordLabel(Activity.BaseContext, word, displayWidth, displayHeight, position, layoutParams);
            lbl.Click += (object a, EventArgs b) => {
                lbl.SetBackgroundResource(Resource.Drawable.border_round_selected);
                lbl.AlphaOutScaleUpAndRemove();
                // Taps repeat the write, so the last tap on a label wins; these times feed the
                // subtitle script and SaveWords.
                Words[wordPositionInList].TapTime = epoch.AddMilliseconds(JavaSystem.CurrentTimeMillis());
                Words[wordPositionInList].TapMoment = Words[wordPositionInList].TapTime - startVideoRecordingTime;
            };

            containerLayout.AddView(lbl, layoutParams);
        }

        /// <summary>
        /// Saves each word in order, tapped or not, linked to the new recording id; each save is
        /// awaited before the next.
        /// </summary>
        private async Task SaveWords(int newRecId)
        {
            var main = (MainActivity)Activity;

            foreach (var w in Words)
            {
                var rwi = new RecordingWordItem()
                {
                    ID = w.DbId,
                    TapMoment = w.TapMoment,
                    TapTime = w.TapTime,
                    Word = w.Word,
                    ReferenceId = w.Id,
                    RecordingItemId = newRecId,
                };
                await main.GetRecordingsDatabaseRef().SaveRecordingWordItemAsync(rwi);
                logger.Log(TAG, "[SaveRecordingToDatabase] Saved word for RecordingID " + newRecId + " with ID " + rwi.ID + " (DbId:"+w.DbId+")");
            }
        }

        /// <summary>
        /// Label views are collected first and removed afterwards, because removing while iterating
        /// by index would shift the remaining children and skip some.
        /// </summary>
        private void CleanWords()
        {
            logger.Log(TAG, "Cleaning Words...");
            RelativeLayout containerLayout = (RelativeLayout)Activity.FindViewById(Resource.Id.relativeLayoutContainer);

            List<UIWordLabel> foundWordsToRemove = new List<UIWordLabel>();

            for (int i = 0; i < containerLayout.ChildCount; i++)
            {
                if (containerLayout.GetChildAt(i) is UIWordLabel child)
                {
                    logger.Log(TAG, "Removing word!");
                    foundWordsToRemove.Add(child);
                }
            }
            foreach (UIWordLabel toRemove in foundWordsToRemove)
            {
                containerLayout.RemoveView(toRemove);
            }

            if (Words != null)
                Words.Clear();
        }

        /// <summary>
        /// Saves the recording row, then its words when in word mode and keepWords is false. It
        /// returns false after logging any exception, so a failure never reaches the caller.
        /// </summary>
        private async Task<bool> SaveRecordingToDatabase(string thumbpath, File exportFile, bool keepWords)
        {
            try
            {
                var rec = new RecordingItem()
                {
                    ThumbnailFilePath = thumbpath,
                    RecordingDate = DateTime.Now,
                    TrackId = TrackId,
                    RecordingFilePath = exportFile.CanonicalPath,
                    TrackName = TrackName,
                    BeatmakerName = BeatmakerName
                };
                await ((MainActivity)Activity).GetRecordingsDatabaseRef().SaveRecordingItemAsync(rec);
                // The id is read from the item after the awaited save and is used as the link for
                // each word row.
                var newRecId = rec.ID;

                logger.Log(TAG, "[SaveRecordingToDatabase] New RecordingID:  " + newRecId);

                if (showWords && !keepWords)
                {
                    await SaveWords(newRecId);
                }
                return true;
            }
            catch(Exception ex)
            {
                logger.Log(TAG, $"Exception during SaveRecordingToDatabase ${ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Fixed temp path for the raw take, shared by the muxer and the composition.
        /// </summary>
        private File GetVideoFile(Context context)
        {
            return new File(FileHelper.ToFileInLibraryFolder(tempVideoFileName, context, "Temp"));
        }

        private string GetSrtFileName()
        {
            return FileHelper.ToFileInLibraryFolder(subtitleFileName, Activity.BaseContext, "Temp");
        }

        private string GetTrackName()
        {
            return FileHelper.ToFileInLibraryFolder(string.Format(trackFileName, TrackId), Activity.BaseContext, "Audio");
        }

        private string GetTempTrackName()
        {
            // Temp download path of the track; OnPlayCompletion renames it to the GetTrackName
            // path.
            return FileHelper.ToFileInLibraryFolder(string.Format(trackTempFileName, TrackId), Activity.BaseContext, "Temp");
        }

        private string GetConvertedTrackName()
        {
            return FileHelper.ToFileInLibraryFolder(string.Format(convertedTrackFileName, TrackId), Activity.BaseContext, "Temp");
        }

        private string GetCutTrackName()
        {
            return FileHelper.ToFileInLibraryFolder(trackCutFileName, Activity.BaseContext, "Temp");
        }

        private string GetWatermarkImageFilename()
        {
            return FileHelper.ToFileInLibraryFolder(watermarkFileName, Activity.BaseContext, "Temp");
        }

        private string GetFontConfigFilename()
        {
            // Unlike the other helpers, this one uses the external library folder.
            return FileHelper.ToFileInExternalLibraryFolder(fontsFileName, Activity.BaseContext, "Temp");
        }

        private string GetAudioCompositionFilename()
        {
            return FileHelper.ToFileInLibraryFolder(composedAudioFileName, Activity.BaseContext, "Temp");
        }

        private string GetVoiceCompositionFilename()
        {
            return FileHelper.ToFileInLibraryFolder(voiceTempFileName, Activity.BaseContext, "Temp");
        }

        private string GetRawVoiceCompositionFilename()
        {
            return FileHelper.ToFileInLibraryFolder(voiceRawTempFileName, Activity.BaseContext, "Temp");
        }


        /// <summary>
        /// Dismisses the shared progress dialog if it is showing and drops it; safe to call when
        /// none exists.
        /// </summary>
        private void ClearProgressDialog()
        {
            if (ad != null && ad.IsShowing)
            {
                ad.Dismiss();
            }
            ad = null;
        }

        /// <summary>
        /// Fixes the activity to its current rotation: Rotation0 to Portrait, 90 to Landscape, 180
        /// to ReversePortrait and any other value to ReverseLandscape.
        /// </summary>
        private void LockRotation()
        {
            logger.Log("LockRotation", "Locking rotation !");

            ScreenOrientation currentOrientation = Activity.RequestedOrientation;
            SurfaceOrientation rotation = Activity.WindowManager.DefaultDisplay.Rotation;
            switch (rotation)
            {
                case SurfaceOrientation.Rotation0:
                    currentOrientation = ScreenOrientation.Portrait;
                    break;
                case SurfaceOrientation.Rotation90:
                    currentOrientation = ScreenOrientation.Landscape;
                    break;
                case SurfaceOrientation.Rotation180:
                    currentOrientation = ScreenOrientation.ReversePortrait;
                    break;
                default:
                    currentOrientation = ScreenOrientation.ReverseLandscape;
                    break;
            }
            Activity.RequestedOrientation = currentOrientation;
        }

        /// <summary>
        /// Gives orientation back to the system once a take ends or fails to start.
        /// </summary>
        private void UnlockRotation()
        {
            logger.Log("LockRotation", "Unlocking rotation !");
            Activity.RequestedOrientation = ScreenOrientation.Unspecified;
        }

        /// <summary>
        /// The lock is created on first use and acquired on each resume; ReleaseWifiLock drops it,
        /// so the next resume creates a new one.
        /// </summary>
        private void AcquireWifiLock()
        {
            if (wifiLock == null)
            {
                wifiLock = ((WifiManager)Context.GetSystemService(Context.WifiService)).CreateWifiLock(Android.Net.WifiMode.Full, "fensatro_wifi_lock");
            }
            wifiLock.Acquire();
        }

        private void ReleaseWifiLock()
        {
            if (wifiLock == null)
                return;

            wifiLock.Release();
            wifiLock = null;
        }
    }
}
