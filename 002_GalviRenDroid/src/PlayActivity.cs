/*
 * Plays back one saved recording and lets the user share, export, delete or upload it from this
 * screen. OnCreate reads the recording id from the intent and sets up Google, Firebase and
 * Facebook sign-in. OnResume loads the recording row and points the video view at its file, and
 * OnStart/OnStop attach and detach the click handlers. Results from the folder picker, the
 * Facebook share and login dialogs and Google sign-in all return through OnActivityResult, routed
 * by request code. Upload runs in two steps: PostToFirebase sends the thumbnail, and its
 * completion event sends the video with the thumbnail's download URL.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V4.Provider;
using Android.Widget;
using Android.Views;
using GalviRen.Droid.Helpers;
using Java.IO;
using Java.Security;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Common.Apis;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Auth.Api;
using GalviRen.Droid.Helpers.OS;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Share.Model;
using Xamarin.Facebook.Share.Widget;
using Firebase.Auth;
using XamarinAndroidFFmpeg;
using GalviRen.Droid.Helpers.Facebook;
using System;
using GalviRen.Helpers;
using GalviRen.RecordingDb;
using GalviRen.RecordingDb.Model;
using Android.Graphics;
using Android.Provider;
using GalviRen.Droid.Helpers.UI;
using GalviRen.Droid.Helpers.Firebase;

namespace GalviRen.Droid
{
    /// <summary>
    /// Registered as an activity with a fixed title and theme. It is started with the recordingId
    /// and withWords intent extras, which OnCreate reads.
    /// </summary>
    [Activity(Label = "Mon freestyle", Theme = "@style/Theme.FensaTro")]

    public class PlayActivity : AppCompatActivity, View.IOnClickListener, GoogleApiClient.IOnConnectionFailedListener, Android.Gms.Tasks.IOnCompleteListener
    {
        /// <summary>
        /// Static, so every instance shares one manager. Each OnCreate replaces it and OnDestroy
        /// clears it. OnActivityResult hands both Facebook login and Facebook share results to it.
        /// </summary>
        static ICallbackManager callbackManager = null;
        /// <summary>
        /// Static counter that hands out upload request ids. Post-increment returns the current
        /// value, so ids start at 0 and stay distinct across instances within the process.
        /// </summary>
        static int uploadRequestId = 0;
        ILogger logger = new Logger();

        const string TAG = "PlayerActivity";
        RecordingsDatabase recordingsDatabase;

        int recordingId;
        RecordingItem recording;

        VideoView videoView;

        ImageView play;
        ImageView facebook;
        ImageView photos;
        ImageView delete;
        ImageView gm5share;

        LinearLayout buttons;

        PopupWindow authPopupWindow = null;
        /// <summary>
        /// Read permissions that Facebook login asks for. IsSignedInAlready checks a cached token
        /// for the same permission.
        /// </summary>
        static readonly string[] PERMISSIONS = new string[] { "public_profile" };

        private FirebaseAuth mAuth = null;
        private GoogleApiClient mGoogleApiClient = null;
        /// <summary>
        /// Request code for the Google sign-in intent. It differs from 10 (folder picker) and 20
        /// (Facebook share) so OnActivityResult can tell the results apart.
        /// </summary>
        const int RC_SIGN_IN = 9001;

        private FirebaseStorageHelper firebaseStorage = new FirebaseStorageHelper();
        /// <summary>
        /// Gets one entry per confirmed PostToFirebase, pairing a thumbnail request id with a video
        /// request id. Entries are looked up by either id and are not removed here.
        /// </summary>
        List<UploadFirebaseStatus> uploadTracking = new List<UploadFirebaseStatus>();

        /// <summary>
        /// Display name of the Firebase user, set by IsSignedInAlready or OnComplete. It prefixes
        /// uploaded file names and fills ArtistName, and it stays empty until one of those sets it.
        /// </summary>
        private string currentUser = "";
        /// <summary>
        /// Id of the latest video upload. It is -1 until the first thumbnail upload completes, and
        /// each later video upload overwrites it.
        /// </summary>
        private int videoUploadRequestId = -1;
        private Android.Support.V7.App.AlertDialog ad = null;

        /// <summary>
        /// Comes from the withWords intent extra and chooses the TypeOfVideo metadata value sent
        /// with the video upload.
        /// </summary>
        private bool withWords = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A value of 0 means no recording: OnResume then skips the lookup and recording stays
            // null, so every action handler returns early.
            recordingId = this.Intent.GetIntExtra("recordingId", 0);
            withWords = this.Intent.GetBooleanExtra("withWords", false);

            // Opened on the recordings file in the Databases library folder. Rows are read in
            // OnResume and deleted in DeleteClick.
            recordingsDatabase = new RecordingsDatabase(FileHelper.ToFileInLibraryFolder("recordings", this.BaseContext, "Databases"));

            SetContentView(Resource.Layout.play_layout);

            buttons = FindViewById<LinearLayout>(Resource.Id.buttons);
            videoView = FindViewById<VideoView>(Resource.Id.playvideo);
            play = FindViewById<ImageView>(Resource.Id.play);
            facebook = FindViewById<ImageView>(Resource.Id.facebook);
            photos = FindViewById<ImageView>(Resource.Id.photos);
            delete = FindViewById<ImageView>(Resource.Id.delete);
            gm5share = FindViewById<ImageView>(Resource.Id.gm5share);

            // OAuth web client id. Requesting an ID token with it lets the Google account's
            // IdToken be turned into a Firebase credential later.
            var requestIdToken = GetString(Resource.String.default_web_client_id);
            // Configure sign-in to request the user's ID, email address, and basic
            // profile. ID and basic profile are included in DEFAULT_SIGN_IN.
            var gso = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestIdToken(requestIdToken)
                .Build();

            // ... Firebase
            mAuth = FirebaseAuth.Instance;

            // ... Google
            mGoogleApiClient = new GoogleApiClient.Builder(this)
                .EnableAutoManage(this, this)
                .AddApi(Auth.GOOGLE_SIGN_IN_API, gso)
                .Build();

            // ... Facebook
            callbackManager = CallbackManagerFactory.Create();
            // On success the login result goes to HandleFacebookLogin, and on cancel a toast
            // appears. Among errors, only authorization failures produce a toast; other error
            // types show nothing.
            var facebookCallback = new FacebookCallback<LoginResult>
            {
                HandleSuccess = (loginResult) =>
                {
                    HandleFacebookLogin(loginResult);
                },
                HandleCancel = () =>
                {
                    Toast.MakeText(this, GetString(Resource.String.facebook_login_cancelled), ToastLength.Short).Show();
                },
                HandleError = (loginError) =>
                {
                    if (loginError is FacebookAuthorizationException)
                    {
                        Toast.MakeText(this, GetString(Resource.String.facebook_login_connection_error), ToastLength.Short).Show();
                    }
                }
            };
            // Login results reach this callback only after OnActivityResult passes them to
            // callbackManager.
            LoginManager.Instance.RegisterCallback(callbackManager, facebookCallback);

            // ... Setup Firebase method upon completed upload;
            firebaseStorage.UploadCompleted += FirebaseStorage_UploadCompleted;
        }

        /// <summary>
        /// Takes a SHA digest of each signing certificate of the named package and prints it
        /// Base64-encoded to the console. This is the key hash format Facebook login checks against
        /// the app's registration. It runs on every OnStart.
        /// </summary>
        private void GetFacebookHashKey()
        {
            foreach (Android.Content.PM.Signature signature in PackageManager.GetPackageInfo("be.norvatia.FensaTroDroid", Android.Content.PM.PackageInfoFlags.Signatures).Signatures)
            {
                MessageDigest md = MessageDigest.GetInstance("SHA");
                md.Update(signature.ToByteArray());
                string keyHash = System.Convert.ToBase64String(md.Digest());
                System.Console.WriteLine($"########## !!!!!!!!!!! ########## KeyHash: > {keyHash} <");
            }
        }

        /// <summary>
        /// Handlers are attached here and detached in OnStop. The two lists must match, or a
        /// handler would run twice after the activity is stopped and started again.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            // Tints the play icon white, drawing the colour only over the icon's own pixels.
            play.SetColorFilter(Color.White, PorterDuff.Mode.SrcAtop);

            play.Click += PlayStopClick;
            videoView.Touch += VideoViewClick;
            facebook.Click += FacebookClick;
            delete.Click += DeleteClick;
            photos.Click += ExportClick;
            gm5share.Click += Gm5ShareClick;
            videoView.Completion += VideoViewCompleted;

            GetFacebookHashKey();
        }

        /// <summary>
        /// Because this is async void, the video URI is set only after the database lookup returns.
        /// The recording is reloaded on every resume.
        /// </summary>
        protected async override void OnResume()
        {
            base.OnResume();

            if (recordingId != 0)
            {
                recording = await recordingsDatabase.GetRecordingItemAsync(recordingId);
            }

            if (recording != null)
            {
                var uri = Android.Net.Uri.Parse(recording.RecordingFilePath);
                videoView.SetVideoURI(uri);
                // SeekTo takes milliseconds, so 200 shows the frame 0.2 s in rather than an empty
                // view before playback. The completion and touch handlers restore the same
                // position.
                videoView.SeekTo(200);
            }
        }

        protected override void OnStop()
        {
            logger.Log(TAG, "OnStop !");

            // StopPlayback releases the player, and clearing the URI leaves nothing loaded until
            // OnResume sets it again. The handler removals below mirror OnStart.
            videoView.StopPlayback();
            videoView.SetVideoURI(null);

            play.Click -= PlayStopClick;
            videoView.Touch -= VideoViewClick;
            facebook.Click -= FacebookClick;
            delete.Click -= DeleteClick;
            photos.Click -= ExportClick;
            gm5share.Click -= Gm5ShareClick;
            videoView.Completion -= VideoViewCompleted;

            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            videoView = null;
            // Drops the static manager reference that OnCreate set.
            callbackManager = null;
        }

        /// <summary>
        /// When playback ends, the controls come back and the view rewinds to 200 ms, so the next
        /// play starts there.
        /// </summary>
        void VideoViewCompleted(object sender, System.EventArgs e)
        {
            logger.Log(TAG, "Video Completed !");
            buttons.Show();
            play.Visibility = ViewStates.Visible;
            videoView.SeekTo(200);
        }

        /// <summary>
        /// Only starts playback, hiding the play icon and the button bar. Pausing goes through
        /// VideoViewClick.
        /// </summary>
        void PlayStopClick(object sender, System.EventArgs e)
        {
            logger.Log(TAG, "Play Stop clicked");
            play.Visibility = ViewStates.Gone;
            buttons.Hide();
            videoView.Start();
        }

        /// <summary>
        /// Subscribed to Touch, so it runs for each touch event the view reports. Every run leaves
        /// the same state: paused, rewound to 200 ms, controls shown.
        /// </summary>
        void VideoViewClick(object sender, System.EventArgs e)
        {
            logger.Log(TAG, "VideoView clicked");
            if (videoView.IsPlaying)
            {
                videoView.Pause();
            }
            videoView.SeekTo(200);
            buttons.Show();
            play.Visibility = ViewStates.Visible;
        }

        void FacebookClick(object sender, System.EventArgs e)
        {
            logger.Log(TAG, "Facebook clicked");

            // recording is null until OnResume's lookup finishes, or when no row was found.
            if (recording == null)
            {
                return;
            }

            // The button bar stays hidden until a share callback shows it again.
            buttons.Hide();

            var videoFile = new File(recording.RecordingFilePath);

            var video = new ShareVideo.Builder()
                .SetLocalUrl(Android.Net.Uri.FromFile(videoFile))
                .Build();

            var hashtagBuilder = new ShareHashtag.Builder();
            hashtagBuilder.SetHashtag("#fensatro");
            // The double cast through object turns the built value into a ShareHashtag. The
            // SetShareHashtag call that follows reaches the method through the
            // ShareContent.Builder base type.
            var hashtag = (ShareHashtag)(object)hashtagBuilder.Build();

            var contentBuilder = new ShareVideoContent.Builder();
            contentBuilder.SetVideo(video);
            ((ShareContent.Builder)contentBuilder).SetShareHashtag(hashtag);
            var content = contentBuilder.Build();

            var shareDialog = new ShareDialog(this);
            var mode = ShareDialog.Mode.Native;

            var facebookCallback = new FacebookCallback<Xamarin.Facebook.Share.SharerResult>
            {
                HandleCancel = () =>
                {
                    logger.Log(TAG, "Facebook Share Cancelled!");
                    buttons.Show();
                    Toast.MakeText(this, Resources.GetString(Resource.String.facebook_sharing_cancelled), ToastLength.Short).Show();
                },
                HandleError = (shareError) =>
                {
                    logger.Log(TAG, "Facebook Share Failed!");
                    buttons.Show();
                    Toast.MakeText(this, Resources.GetString(Resource.String.facebook_sharing_failed) + " " + shareError.Message, ToastLength.Short).Show();
                },
                HandleSuccess = (result) =>
                {
                    logger.Log(TAG, "Facebook Share Success!");
                    Toast.MakeText(this, Resources.GetString(Resource.String.facebook_sharing_success), ToastLength.Short).Show();

                    // Removes compressed-video.mp4 from the library Temp folder.
                    // java.io.File.Delete returns false rather than throwing when the file is
                    // absent.
                    new File(FileHelper.ToFileInLibraryFolder("compressed-video.mp4", this, "Temp")).Delete();
                    buttons.Show();
                }
            };

            // If the native Facebook dialog cannot show this content, the feed dialog is used
            // instead.
            if (!shareDialog.CanShow(content, mode))
            {
                logger.Log(TAG, "Cannot show Native dialog, switching to Feed !");
                mode = ShareDialog.Mode.Feed;
            }

            // Request code 20 must match the OnActivityResult branch that forwards to
            // callbackManager, or this share callback never runs.
            shareDialog.RegisterCallback(callbackManager, facebookCallback, 20);
            shareDialog.Show(content, mode);
        }

        /// <summary>
        /// Rewrites src into dest with FFmpeg. -y overwrites an existing dest, and "-c:v copy" and
        /// "-c:a copy" carry the video and audio streams over without re-encoding. The completion
        /// callback only logs, and each progress message is logged as it arrives.
        /// </summary>
        private void CompressVideo(File src, File dest)
        {
            var pathSrc = src.Path;
            var processorArchitecture = Java.Lang.JavaSystem.GetProperty("os.arch");
            logger.Log("MakeComposition", $"Current OS Architecture: {processorArchitecture}");

            var vidCommand = new FFMpeg(this, pathSrc, processorArchitecture);

            var copyCommandComplete = new FFMpegCommand((message) => 
                {
                    logger.Log("CompressVideo", "FFMPEG Done !");
                }
             );

            var copyCommandExecute = new FFMpegCommand((message) =>
            {
                logger.Log("CompressVideo", message.ToString());
            });

            var callbacks = new FFMpegCallbacks(copyCommandComplete, copyCommandExecute);

            // Canonical paths give FFmpeg absolute paths with symbolic links and relative parts
            // resolved.
            var command = new List<string>()
            {
                "-y",
                "-i",
                src.CanonicalPath,
                "-c:v",
                "copy",
                "-b:v",
                "250K",
                "-c:a",
                "copy",
                dest.CanonicalPath
            };

            vidCommand.Execute(command.ToArray(), callbacks);
        }

        void ExportClick(object sender, System.EventArgs e)
        {
            logger.Log(TAG, "Export clicked");

            if (recording == null)
            {
                return;
            }

            // Opens the system folder picker, where the SHOW_ADVANCED extra asks it to list device
            // storage roots. The chosen tree comes back as request code 10 in OnActivityResult.
            var intent = new Intent("android.intent.action.OPEN_DOCUMENT_TREE");
            intent.PutExtra("android.content.extra.SHOW_ADVANCED", true);
            intent.PutExtra("android.content.extra.FANCY", true);
            StartActivityForResult(intent, 10);
        }

        /// <summary>
        /// Routes results by request code. 10 with OK is the export folder, 20 is the Facebook
        /// share, and RC_SIGN_IN is Google sign-in. Anything else goes to callbackManager,
        /// including Facebook login results and a cancelled picker (10 without OK).
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == 10 && resultCode == Result.Ok)
            {
                logger.Log(TAG, $"Open Directory result Uri : {data.Data}");

                if (recording == null)
                {
                    return;
                }

                var recordFile = new Java.IO.File(recording.RecordingFilePath);

                // The picked tree must be a writable directory. Otherwise an error dialog is
                // raised and nothing is copied.
                var pickedDir = DocumentFile.FromTreeUri(this, data.Data);
                if (pickedDir.IsDirectory)
                {
                    if (pickedDir.CanWrite())
                    {
                        // Turns the tree URI into the URI of its root document, which
                        // FileHelper.GetPath converts to a file system path. The copy then uses
                        // ordinary file APIs with that path and the recording's file name.
                        Android.Net.Uri docUri = Android.Provider.DocumentsContract.BuildDocumentUriUsingTree(data.Data, Android.Provider.DocumentsContract.GetTreeDocumentId(data.Data));
                        var path = FileHelper.GetPath(this, docUri);
                        var fout = new Java.IO.File(path, recordFile.Name);

                        try
                        {
                            // With overwrite set to true, a file of the same name already in the
                            // folder is replaced. Any exception is shown in an error dialog with
                            // its message.
                            System.IO.File.Copy(recording.RecordingFilePath, fout.AbsolutePath, true);
                        }
                        catch (Exception exception)
                        {
                            new ErrorDialog($"Erreur lors de la copie du fichier {recordFile.Name} vers {fout.AbsolutePath} ({exception.Message})");
                        }
                    }
                    else
                    {
                        new ErrorDialog(Resources.GetString(Resource.String.export_impossible_no_write_access));
                        return;
                    }
                }
                else
                {
                    new ErrorDialog(Resources.GetString(Resource.String.export_impossible_no_dir_chosen));
                    return;
                }
            }
            else if (requestCode == 20)
            {
                logger.Log(TAG, "Facebook CallbackManager execute OnActivityResult");
                // Facebook share results come back under the code passed to RegisterCallback in
                // FacebookClick.
                callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
            }
            else if (requestCode == RC_SIGN_IN)
            {
                var result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                HandleSignInResult(result);
            }
            else
            {
                // Facebook login results arrive here under the SDK's own request code and are
                // dispatched to the login callback registered in OnCreate.
                callbackManager.OnActivityResult(requestCode, (int)resultCode, data);
            }
        }

        /// <summary>
        /// Asks for confirmation first. On OK it removes the thumbnail and video files, then the
        /// database row, then closes the screen; NO leaves everything as it was.
        /// </summary>
        async void DeleteClick(object sender, System.EventArgs e)
        {
            logger.Log(TAG, "Delete clicked");

            if (recording == null)
            {
                return;
            }

            string title = ApplicationContext.Resources.GetString(Resource.String.delete_alert_title);
            string body = ApplicationContext.Resources.GetString(Resource.String.delete_alert_message);

            AsyncDialog info = new AsyncDialog(this);
            AsyncDialog.MessageResult result = await info.ShowDialog(title, body, false, AsyncDialog.MessageResult.OK, ApplicationContext.Resources.GetString(Resource.String.alert_accept_ok), AsyncDialog.MessageResult.NO, ApplicationContext.Resources.GetString(Resource.String.alert_accept_no));

            switch (result)
            {
                case AsyncDialog.MessageResult.OK:
                    var thumbnailFile = new File(recording.ThumbnailFilePath);
                    if (thumbnailFile != null)
                    {
                        thumbnailFile.Delete();
                    }
                    var recordingFile = new File(recording.RecordingFilePath);
                    if (recordingFile != null)
                    {
                        recordingFile.Delete();
                    }

                    // Finish runs only after the row delete has completed.
                    await recordingsDatabase.DeleteRecordItemAsync(recording);
                    Finish();
                    break;

                case AsyncDialog.MessageResult.NO:
                    break;
            }
        }

        /// <summary>
        /// Uploads straight away when a session exists or can be restored. Otherwise it shows the
        /// login popup, whose buttons report to OnClick.
        /// </summary>
        void Gm5ShareClick(object sender, System.EventArgs e)
        {
            logger.Log(TAG, "GM5 Share clicked");

            if (recording == null)
            {
                return;
            }

            if (!IsSignedInAlready())
            {
                var popupview = LayoutInflater.Inflate(Resource.Layout.popup_login, null);

                // The popup is created once per screen; later taps reuse its window, so its own
                // buttons are wired each time.
                if (authPopupWindow == null)
                {
                    authPopupWindow = new PopupWindow(popupview, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, true);
                    authPopupWindow.Touchable = true;
                    authPopupWindow.Focusable = true;
                }

                // Anchored to the bottom of the window's decor view, at full width as set when the
                // window was created.
                authPopupWindow.ShowAtLocation(Window.DecorView, GravityFlags.Bottom, 0, 0);

                Button btgoogle = authPopupWindow.ContentView.FindViewById<Button>(Resource.Id.logingoogle);
                btgoogle.SetOnClickListener(this);

                Button btfacebook = authPopupWindow.ContentView.FindViewById<Button>(Resource.Id.loginfacebook);
                btfacebook.SetOnClickListener(this);
            }
            else
            {
                PostToFirebase();
            }
        }

        /// <summary>
        /// Receives clicks from the popup's two buttons. Google opens the account picker intent.
        /// Facebook starts login with public_profile, and that result returns via callbackManager
        /// to HandleFacebookLogin.
        /// </summary>
        public void OnClick(View v)
        {
            if (v.Id == Resource.Id.logingoogle)
            {
                GoogleSignIn();
            }
            else if (v.Id == Resource.Id.loginfacebook)
            {
                LoginManager.Instance.LogInWithReadPermissions(this, PERMISSIONS);
            }
        }

        /// <summary>
        /// Stores Facebook as the sign-in method so later IsSignedInAlready calls try the cached
        /// token. It then starts the Firebase sign-in, whose result reaches OnComplete, and offers
        /// the upload without waiting for that result.
        /// </summary>
        private void HandleFacebookLogin(LoginResult loginResult)
        {
            Preferences.SaveStringForKey("AuthMethod", "Facebook");
            var credential = FacebookAuthProvider.GetCredential(loginResult.AccessToken.Token);
            mAuth.SignInWithCredential(credential)
                 .AddOnCompleteListener(this);

            authPopupWindow.Dismiss();

            // Upload recording on our server (firebase)
            PostToFirebase();
        }

        /// <summary>
        /// True when Firebase already has a user, a cached Google sign-in succeeds immediately, or
        /// a Facebook token with public_profile exists; the last two also sign in to Firebase. A
        /// pending Google result counts as not signed in.
        /// </summary>
        private bool IsSignedInAlready()
        {
            // This local variable shadows the currentUser field, so the field is set through
            // this.currentUser further down.
            var currentUser = mAuth.CurrentUser;
            if (currentUser == null)
            {
                // Facebook / Google prompt
                var authMethod = Preferences.GetStringForKey("AuthMethod");
                if (authMethod == "Google")
                {
                    // SilentSignIn can answer at once from a cached account. If the result is
                    // still pending, the method reports not signed in and the login popup appears.
                    var pendingResult = Auth.GoogleSignInApi.SilentSignIn(mGoogleApiClient);
                    if (pendingResult.IsDone)
                    {
                        // There's an immediate result available.
                        logger.Log(TAG, $"IsSignedInAlready: Got cached sign-in (Google)");
                        var result = pendingResult.Get() as GoogleSignInResult;
                        // Only the Firebase sign-in starts here; the click handler uploads.
                        if (result.IsSuccess)
                        {
                            mAuth.SignInWithCredential(GoogleAuthProvider.GetCredential(result.SignInAccount.IdToken, null))
                                 .AddOnCompleteListener(this);
                        }
                        return result.IsSuccess;
                    }
                    return false;
                }
                else if (authMethod == "Facebook")
                {
                    var facebookAuth = AccessToken.CurrentAccessToken;
                    // The token must still carry public_profile. The method returns true as soon
                    // as the Firebase sign-in starts, before it succeeds.
                    if (facebookAuth != null && facebookAuth.Permissions.Contains("public_profile"))
                    {
                        mAuth.SignInWithCredential(FacebookAuthProvider.GetCredential(facebookAuth.Token))
                             .AddOnCompleteListener(this);
                        return true;
                    }
                    return false;
                }

                return false;
            }

            this.currentUser = currentUser.DisplayName;
            return true;
        }

        /// <summary>
        /// The result comes back to OnActivityResult under RC_SIGN_IN and goes on to
        /// HandleSignInResult.
        /// </summary>
        private void GoogleSignIn()
        {
            var signInIntent = Auth.GoogleSignInApi.GetSignInIntent(mGoogleApiClient);
            this.StartActivityForResult(signInIntent, RC_SIGN_IN);
        }

        /// <summary>
        /// On success it records Google as the method, starts the Firebase sign-in and offers the
        /// upload; on failure it shows a toast. In both cases the popup is dismissed, using a
        /// null-conditional call.
        /// </summary>
        public void HandleSignInResult(GoogleSignInResult result)
        {
            logger.Log(TAG, "HandleSignInResult: " + result.IsSuccess);
            if (result.IsSuccess)
            {
                var acct = result.SignInAccount;

                Preferences.SaveStringForKey("AuthMethod", "Google");

                var credential = GoogleAuthProvider.GetCredential(acct.IdToken, null);
                mAuth.SignInWithCredential(credential)
                     .AddOnCompleteListener(this);

                // Upload recording on our server (firebase)
                PostToFirebase();
            }
            else
            {
                Toast.MakeText(this, GetString(Resource.String.common_signin_button_text_long), ToastLength.Short).Show();
            }
            authPopupWindow?.Dismiss();
        }

        /// <summary>
        /// Called by the auto-managed Google client when a connection fails. It reuses the sign-in
        /// prompt string for the toast and closes the popup if one exists.
        /// </summary>
        public void OnConnectionFailed(ConnectionResult result)
        {
            logger.Log(TAG, "OnConnectionFailed: " + result.ErrorMessage);

            Toast.MakeText(this, GetString(Resource.String.common_signin_button_text_long), ToastLength.Short).Show();

            authPopupWindow?.Dismiss();
        }

        /// <summary>
        /// After confirmation, it hides the buttons, shows a progress dialog, gives the thumbnail a
        /// fresh request id, records it in uploadTracking next to videoUploadRequestId and starts
        /// the thumbnail upload. The video upload starts from FirebaseStorage_UploadCompleted.
        /// </summary>
        private async void PostToFirebase()
        {
            AsyncDialog info = new AsyncDialog(this);
            AsyncDialog.MessageResult result = await info.ShowDialog("", ApplicationContext.Resources.GetString(Resource.String.upload_to_firebase_dialog_message), false, AsyncDialog.MessageResult.OK, ApplicationContext.Resources.GetString(Resource.String.alert_accept_ok), AsyncDialog.MessageResult.NO, ApplicationContext.Resources.GetString(Resource.String.alert_accept_no));

            switch (result)
            {
                case AsyncDialog.MessageResult.OK:
                    buttons.Hide();
                    ad = CustomProgressDialog.ShowProgressDialog(this);

                    // Example: with uploadRequestId at 3, the thumbnail gets 3 and the counter
                    // moves to 4. The video later gets 4 if no other upload took an id in between.
                    var imageUploadRequestId = uploadRequestId++;

                    uploadTracking.Add(new UploadFirebaseStatus(videoUploadRequestId, imageUploadRequestId, recording.RecordingFilePath));

                    var uri = Android.Net.Uri.FromFile(new File(recording.ThumbnailFilePath));
                    // The stored name is the display name, a dash and the thumbnail's file name;
                    // for example, display name X and thumb.jpg give "X-thumb.jpg".
                    var metaDataFilename = currentUser + "-" + recording.ThumbnailFilePath.GetFileNameFromPath();

                    firebaseStorage.UploadFromFile(uri, metaDataFilename, FileType.Thumbnail, imageUploadRequestId);

                    break;

                case AsyncDialog.MessageResult.NO:
                    break;
            }
        }

        /// <summary>
        /// Handles every finished upload, thumbnail or video. It finds the tracking entry whose
        /// thumbnail or video id matches and marks that request done. If IsCompleted then reports
        /// both done, it ends the progress; otherwise it starts the video upload, carrying the
        /// thumbnail's download URL.
        /// </summary>
        private void FirebaseStorage_UploadCompleted(string filename, Android.Net.Uri downloadUrl, int completedUploadRequestId)
        {
            logger.Log(TAG, $"Posted to firebase !");

            // Check if both image and video are uploaded...
            var uploadFirebaseStatus = uploadTracking.Where(x => (x.VideoRequestId == completedUploadRequestId) || (x.ImageRequestId == completedUploadRequestId)).FirstOrDefault();

            // With no matching entry, it only logs and returns, leaving the progress dialog and
            // hidden buttons as they are.
            if (uploadFirebaseStatus == null)
            {
                logger.Log(TAG, $"Could not find uploadTracking item !");
                return;
            }

            // This request is completed...
            uploadFirebaseStatus.SetRequestCompleted(completedUploadRequestId, downloadUrl.ToString());

            // If all requests are successfull, clear dialog and finish
            if (uploadFirebaseStatus.IsCompleted())
            {
                ClearProgressDialog();
                buttons.Show();
                return;
            }

            // else send video file to server...
            videoUploadRequestId = uploadRequestId++;
            uploadFirebaseStatus.SetVideoRequestId(videoUploadRequestId);
            var uri = Android.Net.Uri.FromFile(new File(recording.RecordingFilePath));
            var metaDataFilename = currentUser + "-" + recording.RecordingFilePath.GetFileNameFromPath();

            var typeOfVideo = withWords ? "Poignées" : "Freestyle";
            var beatmakerName = recording.BeatmakerName ?? "-";
            var beatName = recording.TrackName.StripExtension() ?? "-";

            // Custom metadata travels with the video: request id, artist, beatmaker and beat
            // names, type, the thumbnail's download URL, and the local time. The time is ISO 8601
            // with milliseconds, and K appends the local UTC offset because DateTime.Now is local.
            var metadata = new Firebase.Storage.StorageMetadata.Builder()
                .SetCustomMetadata("UploadRequestId", videoUploadRequestId.ToString())
                .SetCustomMetadata("ArtistName", currentUser)
                .SetCustomMetadata("BeatmakerName", beatmakerName)
                .SetCustomMetadata("BeatName", beatName)
                .SetCustomMetadata("TypeOfVideo", typeOfVideo)
                .SetCustomMetadata("ImageUrl", downloadUrl.ToString())
                .SetCustomMetadata("Moment", DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffK"))
                .Build();

            firebaseStorage.UploadFromFile(uri, metaDataFilename, FileType.Video, metadata);
        }

        /// <summary>
        /// Dismisses the dialog only if it is showing and always clears the reference, so calling
        /// again does nothing.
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
        /// Shared listener for every Firebase SignInWithCredential task started here. Success
        /// copies the Firebase display name into currentUser, and failure shows a toast.
        /// </summary>
        public void OnComplete(Android.Gms.Tasks.Task task)
        {
            if (task.IsSuccessful)
            {
                currentUser = mAuth.CurrentUser.DisplayName;
            }
            else
            {
                Toast.MakeText(this, GetString(Resource.String.auth_login_failed), ToastLength.Short).Show();
            }
        }
    }
}
