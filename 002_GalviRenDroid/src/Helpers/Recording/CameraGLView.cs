/*
 * Shows a live camera preview through OpenGL ES 2.0 and can feed the same frames to a video
 * encoder. The view owns the Camera and a CameraSurfaceRenderer. On the GL thread, the renderer
 * creates an external texture and a SurfaceTexture, and StartPreview opens the camera onto that
 * texture. Each new camera frame flags the renderer and requests a render. OnDrawFrame then
 * latches the frame, draws it to the screen with TextureDrawer and hands it to the encoder if one
 * is set. GL work is sent to the GL thread with QueueEvent, while the camera is guarded by a lock.
 */
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Opengl;
using Android.Util;
using Android.Views;
using GalviRen.Helpers;
using Java.Nio;
using Javax.Microedition.Khronos.Opengles;
using EGLConfig = Javax.Microedition.Khronos.Egl.EGLConfig;

namespace GalviRen.Droid.Helpers.Recording
{
    /// <summary>
    /// Camera preview drawn through GL. The camera writes into a SurfaceTexture, each frame is
    /// drawn to the screen and, while a video encoder is set, into the encoder's input surface.
    /// </summary>
    public class CameraGLView : GLSurfaceView
    {
        /// <summary>
        /// Chosen via SetScaleMode and read by the renderer's UpdateViewport; stretch leaves the
        /// quad exactly covering the view.
        /// </summary>
        public enum ScaleMode
        {
            SCALE_STRETCH_FIT, SCALE_CROP_CENTER
        }

        private const string TAG = "CameraGLView";
        private ILogger logger = new Logger();
        private CameraSurfaceRenderer renderer;
        /// <summary>
        /// Guards camera, since StartPreview runs on the GL thread while StopPreview is called from
        /// OnPause and SwitchCamera on the caller's thread.
        /// </summary>
        private object cameraSync = new object();
        private Camera camera;
        private CameraFacing cameraFacing = CameraFacing.Front;
        private ScaleMode scaleMode = ScaleMode.SCALE_STRETCH_FIT;
        /// <summary>
        /// Size the video is recorded at, 1280 by 720 by default; the renderer uses its aspect for
        /// crop center scaling.
        /// </summary>
        private int videoWidth = 1280;
        private int videoHeight = 720;
        /// <summary>
        /// Set each time StartPreview opens a camera, so it is zero before the first open.
        /// </summary>
        private int rotation;

        public CameraGLView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            renderer = new CameraSurfaceRenderer(this);
            // The GLES version has to be set before SetRenderer, which starts the GL thread.
            SetEGLContextClientVersion(2);
            SetRenderer(renderer);
            // Renders only on request. OnFrameAvailable calls RequestRender for each new camera
            // frame, so the view draws at the camera's rate.
            RenderMode = Rendermode.WhenDirty;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Queued because StartPreview needs the renderer's SurfaceTexture. If the surface is
            // not created yet, the texture is null and OnSurfaceCreated opens the camera instead.
            QueueEvent(() => StartPreview(renderer.SurfaceTexture));
        }

        public override void OnPause()
        {
            // The camera is released before the base pause. Detaching the encoder is queued, so
            // its surface is released on the GL thread.
            StopPreview();
            SetVideoEncoder(null);
            base.OnPause();
        }

        public void SetScaleMode(ScaleMode mode)
        {
            scaleMode = mode;
            // Viewport changes issue GL calls, so they run on the GL thread.
            QueueEvent(renderer.UpdateViewport);
        }

        public void SetVideoSize(int width, int height)
        {
            videoWidth = width;
            videoHeight = height;
            QueueEvent(renderer.UpdateViewport);
        }

        public void SetCameraFacing(CameraFacing facing)
        {
            cameraFacing = facing;
        }

        public int GetVideoWidth()
        {
            return videoWidth;
        }

        public int GetVideoHeight()
        {
            return videoHeight;
        }

        /// <summary>
        /// Degrees the recorded frames are turned from the display, for the camera in use.
        /// </summary>
        public int GetRotation()
        {
            return rotation;
        }

        public CameraFacing SwitchCamera()
        {
            // The old camera is released here on the calling thread, but the new one opens later
            // on the GL thread, so the returned facing is the new value before that camera is
            // open.
            StopPreview();
            cameraFacing = cameraFacing == CameraFacing.Front ? CameraFacing.Back : CameraFacing.Front;
            QueueEvent(() => StartPreview(renderer.SurfaceTexture));
            return cameraFacing;
        }

        public void SetVideoEncoder(MediaVideoEncoder encoder)
        {
            QueueEvent(() => renderer.SetVideoEncoder(encoder));
        }

        private void StartPreview(SurfaceTexture surfaceTexture)
        {
            lock (cameraSync)
            {
                // Does nothing while a camera is open or before the renderer has made its texture,
                // so the starts from OnResume and OnSurfaceCreated cannot open it twice.
                if (camera != null || surfaceTexture == null)
                {
                    return;
                }
                // Falls back to camera 0 when no camera has the wanted facing.
                int cameraId = 0;
                var info = new Camera.CameraInfo();
                for (int i = 0; i < Camera.NumberOfCameras; i++)
                {
                    Camera.GetCameraInfo(i, info);
                    if (info.Facing == cameraFacing)
                    {
                        cameraId = i;
                        break;
                    }
                }
                // Reloads info for the chosen id, since the loop leaves it holding the last camera
                // it examined.
                Camera.GetCameraInfo(cameraId, info);
                // The Rotation enum counts quarter turns from 0 to 3, so multiplying by 90 gives
                // degrees.
                int degrees = (int)((IWindowManager)Context.GetSystemService(Context.WindowService)).DefaultDisplay.Rotation * 90;
                // Front cameras add the display rotation and back cameras subtract it. Example: a
                // front camera mounted at 270 with the display turned 90 gives (270 + 90) % 360 =
                // 0. A back camera at 90 with the display at 0 gives (90 - 0 + 360) % 360 = 90.
                rotation = info.Facing == CameraFacing.Front ? (info.Orientation + degrees) % 360 : (info.Orientation - degrees + 360) % 360;
                logger.Log(TAG, $"Opening camera {cameraId} ({info.Facing}), rotation {rotation}");
                camera = Camera.Open(cameraId);
                camera.SetPreviewTexture(surfaceTexture);
                camera.StartPreview();
            }
        }

        private void StopPreview()
        {
            lock (cameraSync)
            {
                // Repeated calls after the first do nothing, because camera is cleared.
                if (camera != null)
                {
                    camera.StopPreview();
                    camera.Release();
                    camera = null;
                }
            }
        }

        /// <summary>
        /// Renderer run by the GLSurfaceView on its GL thread; it also receives frame-available
        /// callbacks from the SurfaceTexture, which may arrive on another thread.
        /// </summary>
        private class CameraSurfaceRenderer : Java.Lang.Object, GLSurfaceView.IRenderer, SurfaceTexture.IOnFrameAvailableListener
        {
            private CameraGLView parent;
            /// <summary>
            /// Texture transform supplied by the SurfaceTexture for the latest frame.
            /// </summary>
            private float[] texMatrix = new float[16];
            /// <summary>
            /// Position transform for the on-screen draw; it stays the identity unless crop center
            /// scales it.
            /// </summary>
            private float[] mvpMatrix = new float[16];
            private TextureDrawer drawer;
            private int textureId;
            private int viewWidth;
            private int viewHeight;
            /// <summary>
            /// Volatile because OnFrameAvailable sets it outside the GL thread and OnDrawFrame
            /// clears it on the GL thread.
            /// </summary>
            private volatile bool updateSurface;
            private MediaVideoEncoder videoEncoder;

            public SurfaceTexture SurfaceTexture { get; private set; }

            public CameraSurfaceRenderer(CameraGLView parent)
            {
                this.parent = parent;
                Matrix.SetIdentityM(mvpMatrix, 0);
            }

            public void OnSurfaceCreated(IGL10 gl, EGLConfig config)
            {
                // Runs with the GL context current, which the texture, the SurfaceTexture and the
                // shader program all need, so they are made here rather than in the constructor.
                textureId = TextureDrawer.CreateExternalTexture();
                SurfaceTexture = new SurfaceTexture(textureId);
                SurfaceTexture.SetOnFrameAvailableListener(this);
                drawer = new TextureDrawer();
                GLES20.GlClearColor(0f, 0f, 0f, 1f);
                // Called directly, since this already runs on the GL thread. Whichever of this
                // call and OnResume's queued start comes second finds the camera open and returns.
                parent.StartPreview(SurfaceTexture);
            }

            public void OnSurfaceChanged(IGL10 gl, int width, int height)
            {
                viewWidth = width;
                viewHeight = height;
                UpdateViewport();
            }

            /// <summary>
            /// Crop center scales the picture to cover the whole view, keeping the video's aspect.
            /// </summary>
            public void UpdateViewport()
            {
                // The matrix is reset first so repeated calls do not stack scales.
                Matrix.SetIdentityM(mvpMatrix, 0);
                // The size is zero until OnSurfaceChanged has run, and the identity matrix stays
                // in place until then.
                if (viewWidth == 0 || viewHeight == 0)
                {
                    return;
                }
                GLES20.GlViewport(0, 0, viewWidth, viewHeight);
                if (parent.scaleMode == ScaleMode.SCALE_CROP_CENTER)
                {
                    double videoAspect = parent.videoWidth / (double)parent.videoHeight;
                    double viewAspect = viewWidth / (double)viewHeight;
                    // Scales the axis that must overflow. Example: a 1280x720 video (aspect 1.78)
                    // in a 1080x1920 view (aspect 0.5625) scales x by 1.78 / 0.5625 ≈ 3.16, so the
                    // height fills the view and the sides are cut off.
                    if (videoAspect > viewAspect)
                    {
                        Matrix.ScaleM(mvpMatrix, 0, (float)(videoAspect / viewAspect), 1f, 1f);
                    }
                    else
                    {
                        Matrix.ScaleM(mvpMatrix, 0, 1f, (float)(viewAspect / videoAspect), 1f);
                    }
                }
            }

            public void SetVideoEncoder(MediaVideoEncoder encoder)
            {
                // Only a null encoder releases the current encoder's surface; passing a new
                // encoder replaces the old one without releasing it.
                if (encoder == null)
                {
                    videoEncoder?.ReleaseSurface();
                }
                videoEncoder = encoder;
            }

            public void OnDrawFrame(IGL10 gl)
            {
                GLES20.GlClear(GLES20.GlColorBufferBit);
                // Null until OnSurfaceCreated, so early frames are just cleared to black.
                if (SurfaceTexture == null)
                {
                    return;
                }
                // UpdateTexImage latches the newest camera frame and must run on the GL thread.
                // Without a new frame, the last one is drawn again with the old matrix.
                if (updateSurface)
                {
                    updateSurface = false;
                    SurfaceTexture.UpdateTexImage();
                    SurfaceTexture.GetTransformMatrix(texMatrix);
                }
                drawer.Draw(textureId, texMatrix, mvpMatrix);
                if (videoEncoder != null)
                {
                    // The encoder gets the texture matrix but not the view's scaling, along with
                    // the SurfaceTexture timestamp in nanoseconds.
                    videoEncoder.DrawFrame(textureId, texMatrix, SurfaceTexture.Timestamp);
                    // Restores the view's viewport for the next screen draw, in case the encoder's
                    // draw changed it.
                    GLES20.GlViewport(0, 0, viewWidth, viewHeight);
                }
            }

            public void OnFrameAvailable(SurfaceTexture surfaceTexture)
            {
                // May arrive on any thread, so it only flags the frame and asks for a render; the
                // GL work happens in OnDrawFrame.
                updateSurface = true;
                parent.RequestRender();
            }
        }

        /// <summary>
        /// Draws an external (camera) texture on a full quad.
        /// </summary>
        internal class TextureDrawer
        {
            /// <summary>
            /// The vertex shader applies the position matrix to each corner and the texture matrix
            /// to its coordinate.
            /// </summary>
            private const string VERTEX_SHADER =
                "uniform mat4 uMVPMatrix;\nuniform mat4 uTexMatrix;\nattribute highp vec4 aPosition;\nattribute highp vec4 aTextureCoord;\nvarying highp vec2 vTextureCoord;\n" +
                "void main() {\n gl_Position = uMVPMatrix * aPosition;\n vTextureCoord = (uTexMatrix * aTextureCoord).xy;\n}\n";
            /// <summary>
            /// Sampling an external OES texture needs this extension, since camera frames arrive in
            /// that texture type.
            /// </summary>
            private const string FRAGMENT_SHADER =
                "#extension GL_OES_EGL_image_external : require\nprecision mediump float;\nuniform samplerExternalOES sTexture;\nvarying highp vec2 vTextureCoord;\n" +
                "void main() {\n gl_FragColor = texture2D(sTexture, vTextureCoord);\n}\n";
            /// <summary>
            /// Four x,y corners ordered for a triangle strip that spans clip space from -1 to 1.
            /// </summary>
            private static readonly float[] VERTICES = { 1f, 1f, -1f, 1f, 1f, -1f, -1f, -1f };
            /// <summary>
            /// Texture coordinates matching each corner in order, spanning 0 to 1.
            /// </summary>
            private static readonly float[] TEXCOORDS = { 1f, 1f, 0f, 1f, 1f, 0f, 0f, 0f };

            private int program;
            private int positionLocation;
            private int textureCoordLocation;
            private int mvpMatrixLocation;
            private int texMatrixLocation;
            private FloatBuffer vertices = ToBuffer(VERTICES);
            private FloatBuffer texCoords = ToBuffer(TEXCOORDS);

            public TextureDrawer()
            {
                // Compiles and links on the thread holding the GL context, which is why the drawer
                // is built in OnSurfaceCreated.
                program = GLES20.GlCreateProgram();
                GLES20.GlAttachShader(program, LoadShader(GLES20.GlVertexShader, VERTEX_SHADER));
                GLES20.GlAttachShader(program, LoadShader(GLES20.GlFragmentShader, FRAGMENT_SHADER));
                GLES20.GlLinkProgram(program);
                positionLocation = GLES20.GlGetAttribLocation(program, "aPosition");
                textureCoordLocation = GLES20.GlGetAttribLocation(program, "aTextureCoord");
                mvpMatrixLocation = GLES20.GlGetUniformLocation(program, "uMVPMatrix");
                texMatrixLocation = GLES20.GlGetUniformLocation(program, "uTexMatrix");
            }

            public static int CreateExternalTexture()
            {
                var textures = new int[1];
                GLES20.GlGenTextures(1, textures, 0);
                // Camera frames from a SurfaceTexture require the external OES target; linear
                // filtering and clamp to edge are set on it.
                GLES20.GlBindTexture(GLES11Ext.GlTextureExternalOes, textures[0]);
                GLES20.GlTexParameteri(GLES11Ext.GlTextureExternalOes, GLES20.GlTextureMinFilter, GLES20.GlLinear);
                GLES20.GlTexParameteri(GLES11Ext.GlTextureExternalOes, GLES20.GlTextureMagFilter, GLES20.GlLinear);
                GLES20.GlTexParameteri(GLES11Ext.GlTextureExternalOes, GLES20.GlTextureWrapS, GLES20.GlClampToEdge);
                GLES20.GlTexParameteri(GLES11Ext.GlTextureExternalOes, GLES20.GlTextureWrapT, GLES20.GlClampToEdge);
                return textures[0];
            }

            public void Draw(int textureId, float[] texMatrix, float[] mvpMatrix)
            {
                GLES20.GlUseProgram(program);
                GLES20.GlUniformMatrix4fv(mvpMatrixLocation, 1, false, mvpMatrix, 0);
                GLES20.GlUniformMatrix4fv(texMatrixLocation, 1, false, texMatrix, 0);
                // Two floats per vertex; the stride of 8 bytes is two 4-byte floats.
                GLES20.GlVertexAttribPointer(positionLocation, 2, GLES20.GlFloat, false, 8, vertices);
                GLES20.GlEnableVertexAttribArray(positionLocation);
                GLES20.GlVertexAttribPointer(textureCoordLocation, 2, GLES20.GlFloat, false, 8, texCoords);
                GLES20.GlEnableVertexAttribArray(textureCoordLocation);
                GLES20.GlActiveTexture(GLES20.GlTexture0);
                GLES20.GlBindTexture(GLES11Ext.GlTextureExternalOes, textureId);
                // Four vertices as a triangle strip draw the two triangles of the quad.
                GLES20.GlDrawArrays(GLES20.GlTriangleStrip, 0, 4);
                // Leaves no texture or program bound for the GL calls that follow.
                GLES20.GlBindTexture(GLES11Ext.GlTextureExternalOes, 0);
                GLES20.GlUseProgram(0);
            }

            private static int LoadShader(int type, string source)
            {
                int shader = GLES20.GlCreateShader(type);
                GLES20.GlShaderSource(shader, source);
                GLES20.GlCompileShader(shader);
                return shader;
            }

            private static FloatBuffer ToBuffer(float[] values)
            {
                // GL reads vertex data from native memory, so the buffer is direct and in native
                // byte order, with 4 bytes per float.
                var buffer = ByteBuffer.AllocateDirect(values.Length * 4).Order(ByteOrder.NativeOrder()).AsFloatBuffer();
                buffer.Put(values);
                // Put advances the position, so it is moved back to 0 for GL to read from the
                // first value.
                buffer.Position(0);
                return buffer;
            }
        }
    }
}
