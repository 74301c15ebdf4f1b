/*
 * A Camera2 capture-session state callback tied to a RecordFragment. It logs the configured,
 * active and ready transitions, and shows a short toast through the fragment's activity if
 * configuration fails.
 */
using Android.Hardware.Camera2;
using Android.Widget;
using GalviRen.Helpers;

namespace GalviRen.Droid.Helpers
{
    public class PreviewCaptureStateCallback : CameraCaptureSession.StateCallback
    {

        // TAG for debug logcat messages
        const string TAG = "PreviewCaptureStateCallback";

        // Main reference to our fragment
        RecordFragment fragment;
        ILogger logger = new Logger();

        //Constructor
        public PreviewCaptureStateCallback(RecordFragment frag)
        {
            fragment = frag;
        }

        public override void OnConfigured(CameraCaptureSession session)
        {
            // This callback only logs; it starts no capture request on the session.
            logger.Log(TAG, "OnConfigured");
        }

        public override void OnConfigureFailed(CameraCaptureSession session)
        {
            // Activity is null once the fragment is detached, and a toast needs a context, so the
            // message is skipped then.
            if (null != fragment.Activity)
            {
                Toast.MakeText(fragment.Activity, "Failed to configure camera!", ToastLength.Short).Show();
            }
        }
        
        public override void OnActive(CameraCaptureSession session)
        {
            base.OnActive(session);
            logger.Log(TAG, "OnActive");
        }

        public override void OnReady(CameraCaptureSession session)
        {
            base.OnReady(session);
            logger.Log(TAG, "OnReady");
        }

    }
}
