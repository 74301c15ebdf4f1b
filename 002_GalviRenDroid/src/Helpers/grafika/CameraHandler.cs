using GalviRen.Helpers;
using System;
using Android.OS;
using System.Runtime.CompilerServices;

namespace GalviRen.Droid.Helpers.grafika
{
    /// <summary>
    /// Handler bound to the looper of the thread that creates it. It holds the fragment weakly so
    /// queued messages do not keep the fragment alive.
    /// </summary>
    public class CameraHandler : Handler
    {
        const string TAG = "CameraHandler";

        public const int MSG_SET_SURFACE_TEXTURE = 0;
        public const int MSG_RECORDING_STARTED = 1;

        private WeakReference<RecordFragment> mWeakFragment;

        private static System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        private ILogger logger = new Logger();

        /// <summary>
        /// Constructor.  Instantiate object from main UI thread, allowing us to obtain the necessary threadsafe references.
        /// </summary>
        /// <param name="fragment"></param>
        public CameraHandler(RecordFragment fragment)
        {
            mWeakFragment = new WeakReference<RecordFragment>(fragment);
        }

        /// <summary>
        /// Drop the reference to the fragment.  Useful as a paranoid measure to ensure that attempts
        /// to access a stale fragment through a handler are caught.
        /// </summary>
        public void InvalidateHandler()
        {
            mWeakFragment = null;
        }


        public override void HandleMessage(Message inputMessage)
        {
            int what = inputMessage.What;
            logger.Log(TAG, "CameraHandler [" + this + "]: what=" + what);

            // Once the fragment has been collected or the handler invalidated, messages are
            // dropped with only a log line.
            RecordFragment fragment = null;
            mWeakFragment?.TryGetTarget(out fragment);
            if (fragment == null)
            {
                logger.Log(TAG, "CameraHandler.handleMessage: activity is null");
                return;
            }

            switch (what)
            {
                case MSG_SET_SURFACE_TEXTURE:
                    // Accepted, but no action is taken.
                    break;
                case MSG_RECORDING_STARTED:
                    // Obj must hold a Java long of milliseconds since the Unix epoch. It is
                    // converted to a UTC DateTime.
                    long millis = (long)inputMessage.Obj;
                    DateTime time = epoch.AddMilliseconds(millis);
                    fragment.startVideoRecordingTime = time;
                    break;
                default:
                    // Any other code throws on the handler's thread.
                    throw new Java.Lang.RuntimeException("unknown msg " + what);
            }
        }
    }
}
