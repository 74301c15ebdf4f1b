/*
 * Encodes H.264 video through a MediaCodec that takes its input from a Surface instead of from
 * input buffers. Prepare configures and starts the codec and keeps that surface. DrawFrame runs on
 * the GL thread with the camera texture. It builds an EGL window surface over the codec surface on
 * first use, sharing the caller's context, draws into it, stamps the camera time and swaps. It
 * then makes the caller's draw surface current again. StartRecording also sends the wall-clock
 * start time to the RecordFragment. ReleaseSurface and Release free the EGL surface and the codec
 * surface at the end.
 */
using Android.Hardware;
using Android.Media;
using Android.Opengl;
using Android.Views;
using GalviRen.Droid.Helpers.grafika;
using Java.Lang;

namespace GalviRen.Droid.Helpers.Recording
{
    /// <summary>
    /// H.264 from the camera frames that CameraGLView draws into the codec's input surface, on
    /// the GL thread, once SetVideoEncoder has handed this encoder over.
    /// </summary>
    public class MediaVideoEncoder : MediaEncoder
    {
        private const string TAG = "MediaVideoEncoder";
        private const string MIME_TYPE = "video/avc";
        private const int FRAME_RATE = 25;
        /// <summary>
        /// Bits per pixel per frame. For example, 1280x720 gives 0.25 × 25 × 921600 = 5,760,000
        /// bit/s.
        /// </summary>
        private const float BPP = 0.25f;

        private int width;
        private int height;
        private int rotation;
        private CameraFacing facing;
        /// <summary>
        /// Set to identity in the constructor and passed to drawer.Draw alongside the camera's
        /// texture matrix.
        /// </summary>
        private float[] identityMatrix = new float[16];
        private Surface inputSurface;
        private EGLDisplay eglDisplay;
        private EGLSurface eglSurface;
        private CameraGLView.TextureDrawer drawer;

        public MediaVideoEncoder(MediaMuxerWrapper muxer, IMediaEncoderListener listener, int width, int height, int rotation, CameraFacing facing) : base(muxer, listener)
        {
            this.width = width;
            this.height = height;
            this.rotation = rotation;
            this.facing = facing;
            Matrix.SetIdentityM(identityMatrix, 0);
        }

        internal override void Prepare()
        {
            logger.Log(TAG, $"prepare: {width}x{height}, rotation {rotation}, {facing} camera");
            isEOS = false;
            var format = MediaFormat.CreateVideoFormat(MIME_TYPE, width, height);
            // Surface color format is required because frames reach the codec through its input
            // surface, not through buffers.
            format.SetInteger(MediaFormat.KeyColorFormat, (int)MediaCodecCapabilities.Formatsurface);
            format.SetInteger(MediaFormat.KeyBitRate, (int)(BPP * FRAME_RATE * width * height));
            format.SetInteger(MediaFormat.KeyFrameRate, FRAME_RATE);
            // The interval is in seconds, so a key frame comes every 10 s, about every 250 frames
            // at 25 fps.
            format.SetInteger(MediaFormat.KeyIFrameInterval, 10);
            mediaCodec = MediaCodec.CreateEncoderByType(MIME_TYPE);
            mediaCodec.Configure(format, null, null, MediaCodecConfigFlags.Encode);
            // MediaCodec allows CreateInputSurface only between Configure and Start, so this order
            // must stay.
            inputSurface = mediaCodec.CreateInputSurface();
            mediaCodec.Start();
            listener?.OnPrepared(this);
        }

        /// <summary>
        /// Tells the RecordFragment, on the UI thread, when video recording starts, in Java
        /// milliseconds: the words' subtitle times count from it.
        /// </summary>
        internal override void StartRecording()
        {
            base.StartRecording();
            // Wall-clock milliseconds since the Unix epoch, taken after the base class has started
            // recording.
            long startMillis = JavaSystem.CurrentTimeMillis();
            if (listener is RecordFragment fragment)
            {
                fragment.Activity?.RunOnUiThread(() =>
                {
                    var handler = new CameraHandler(fragment);
                    // The message carries startMillis as its object under MSG_RECORDING_STARTED.
                    handler.SendMessage(handler.ObtainMessage(CameraHandler.MSG_RECORDING_STARTED, startMillis));
                });
            }
        }

        /// <summary>
        /// Runs on the GL thread: draws the camera texture into the codec's input surface with
        /// the camera's timestamp, then gives the view its own surface back.
        /// </summary>
        public void DrawFrame(int textureId, float[] texMatrix, long timestampNanos)
        {
            // Frames are skipped when the base class's FrameAvailableSoon returns false, or when
            // no codec input surface exists (before Prepare or after Release).
            if (!FrameAvailableSoon() || inputSurface == null)
            {
                return;
            }
            var context = EGL14.EglGetCurrentContext();
            // The view's own draw surface is saved here so it can be made current again at the
            // end. Otherwise the view's next draws would go into the encoder.
            var screenSurface = EGL14.EglGetCurrentSurface(EGL14.EglDraw);
            if (eglSurface == null)
            {
                eglDisplay = EGL14.EglGetCurrentDisplay();
                var configId = new int[1];
                var configs = new EGLConfig[1];
                // Looks up the config ID the current context was made with, then chooses that
                // exact config. This keeps the window surface compatible with the context used in
                // EglMakeCurrent.
                EGL14.EglQueryContext(eglDisplay, context, EGL14.EglConfigId, configId, 0);
                EGL14.EglChooseConfig(eglDisplay, new[] { EGL14.EglConfigId, configId[0], EGL14.EglNone }, 0, configs, 0, 1, new int[1], 0);
                eglSurface = EGL14.EglCreateWindowSurface(eglDisplay, configs[0], inputSurface, new[] { EGL14.EglNone }, 0);
                drawer = new CameraGLView.TextureDrawer();
            }
            EGL14.EglMakeCurrent(eglDisplay, eglSurface, eglSurface, context);
            // The view's viewport matches its own size, so it is reset to the encoder's width and
            // height before drawing.
            GLES20.GlViewport(0, 0, width, height);
            drawer.Draw(textureId, texMatrix, identityMatrix);
            // Gives the frame the camera's timestamp in nanoseconds as its presentation time,
            // instead of the time of the swap.
            EGLExt.EglPresentationTimeANDROID(eglDisplay, eglSurface, timestampNanos);
            EGL14.EglSwapBuffers(eglDisplay, eglSurface);
            EGL14.EglMakeCurrent(eglDisplay, screenSurface, screenSurface, context);
        }

        /// <summary>
        /// Runs on the GL thread once the encoder is detached from the view.
        /// </summary>
        public void ReleaseSurface()
        {
            // Destroys only the EGL surface. A later DrawFrame builds a new one because eglSurface
            // is null again. The codec's input Surface is released in Release.
            if (eglSurface != null)
            {
                EGL14.EglDestroySurface(eglDisplay, eglSurface);
                eglSurface = null;
            }
        }

        protected override void SignalEndOfInputStream()
        {
            // With surface input, end of stream is signalled on the codec itself, since there is
            // no input buffer to flag.
            mediaCodec.SignalEndOfInputStream();
            isEOS = true;
        }

        protected override void Release()
        {
            // The base class's release runs first, and only then is the codec's input surface
            // released.
            base.Release();
            inputSurface?.Release();
            inputSurface = null;
        }
    }
}
