// Stand-in for GL and EGL of Mono.Android: GLSurfaceView runs its renderer on a GL thread, nothing is drawn; swapping an encoder's window surface hands a frame to its codec.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Content;
using Android.Phone;
using Android.Util;

namespace Android.Opengl
{
    public enum Rendermode { WhenDirty = 0 }

    public partial class GLSurfaceView : Android.Views.View
    {
        public partial interface IRenderer
        {
            void OnSurfaceCreated(Javax.Microedition.Khronos.Opengles.IGL10 gl, Javax.Microedition.Khronos.Egl.EGLConfig config);
            void OnSurfaceChanged(Javax.Microedition.Khronos.Opengles.IGL10 gl, int width, int height);
            void OnDrawFrame(Javax.Microedition.Khronos.Opengles.IGL10 gl);
        }

        readonly BlockingCollection<Action> events = new BlockingCollection<Action>();
        IRenderer renderer;
        int drawPending;

        public GLSurfaceView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            new Thread(() => { foreach (var action in events.GetConsumingEnumerable()) try { action(); } catch (Exception e) { Host.Post(() => throw e); } }) { Name = "GLThread", IsBackground = true }.Start();
        }

        public Rendermode RenderMode { get; set; }
        public void SetEGLContextClientVersion(int version) { }
        public void SetRenderer(IRenderer renderer) => this.renderer = renderer;
        public void QueueEvent(Action action) => events.Add(action);
        public void RequestRender() { if (Interlocked.Exchange(ref drawPending, 1) == 0) QueueEvent(() => { drawPending = 0; renderer.OnDrawFrame(null); }); }
        /// <summary>
        /// Empty, so the GL thread keeps running queued events, unlike Android, which pauses its
        /// rendering thread.
        /// </summary>
        public virtual void OnPause() { }

        /// <summary>
        /// Calls both surface callbacks on every resume with the whole display's size, whereas
        /// Android passes the view's own surface size.
        /// </summary>
        public virtual void OnResume()
        {
            var metrics = Context.Resources.DisplayMetrics;
            QueueEvent(() => { renderer.OnSurfaceCreated(null, null); renderer.OnSurfaceChanged(null, metrics.WidthPixels, metrics.HeightPixels); });
        }
    }

    public static partial class GLES20
    {
        public const int GlVertexShader = 35633, GlFragmentShader = 35632, GlFloat = 5126, GlTexture0 = 33984, GlTriangleStrip = 5, GlColorBufferBit = 16384;
        public const int GlTextureMinFilter = 10241, GlTextureMagFilter = 10240, GlTextureWrapS = 10242, GlTextureWrapT = 10243, GlLinear = 9729, GlClampToEdge = 33071;
        static int names;
        public static int GlCreateProgram() => Interlocked.Increment(ref names);
        public static int GlCreateShader(int type) => Interlocked.Increment(ref names);
        public static void GlGenTextures(int n, int[] textures, int offset) { for (int i = 0; i < n; i++) textures[offset + i] = Interlocked.Increment(ref names); }
        /// <summary>
        /// Always 0 for any name; real GL gives separate locations, or -1 for a name the program
        /// lacks.
        /// </summary>
        public static int GlGetAttribLocation(int program, string name) => 0;
        public static int GlGetUniformLocation(int program, string name) => 0;
        public static void GlShaderSource(int shader, string source) { }
        public static void GlCompileShader(int shader) { }
        public static void GlAttachShader(int program, int shader) { }
        public static void GlLinkProgram(int program) { }
        public static void GlUseProgram(int program) { }
        public static void GlBindTexture(int target, int texture) { }
        public static void GlTexParameteri(int target, int pname, int param) { }
        public static void GlActiveTexture(int texture) { }
        public static void GlUniformMatrix4fv(int location, int count, bool transpose, float[] value, int offset) { }
        public static void GlVertexAttribPointer(int indx, int size, int type, bool normalized, int stride, Java.Nio.Buffer ptr) { }
        public static void GlEnableVertexAttribArray(int index) { }
        public static void GlDrawArrays(int mode, int first, int count) { }
        public static void GlViewport(int x, int y, int width, int height) { }
        public static void GlClearColor(float red, float green, float blue, float alpha) { }
        public static void GlClear(int mask) { }
    }

    public static partial class GLES11Ext
    {
        public const int GlTextureExternalOes = 36197;
    }

    public static partial class Matrix
    {
        public static void SetIdentityM(float[] sm, int smOffset) { for (int i = 0; i < 16; i++) sm[smOffset + i] = i % 5 == 0 ? 1f : 0f; }
        public static void ScaleM(float[] m, int mOffset, float x, float y, float z) { for (int i = 0; i < 4; i++) { m[mOffset + i] *= x; m[mOffset + 4 + i] *= y; m[mOffset + 8 + i] *= z; } }
    }

    public sealed partial class EGLDisplay : Java.Lang.Object { }
    public sealed partial class EGLContext : Java.Lang.Object { }
    public sealed partial class EGLConfig : Java.Lang.Object { }

    public sealed partial class EGLSurface : Java.Lang.Object
    {
        internal Android.Views.Surface Window;
        internal long PresentationTimeNs;
    }

    public static partial class EGL14
    {
        public const int EglDraw = 12377, EglConfigId = 12328, EglNone = 12344;
        static readonly EGLDisplay display = new EGLDisplay();
        static readonly EGLContext context = new EGLContext();
        static readonly ThreadLocal<EGLSurface> current = new ThreadLocal<EGLSurface>(() => new EGLSurface());
        public static EGLDisplay EglGetCurrentDisplay() => display;
        public static EGLContext EglGetCurrentContext() => context;
        public static EGLSurface EglGetCurrentSurface(int readdraw) => current.Value;
        /// <summary>
        /// Writes 1 for whatever attribute is asked.
        /// </summary>
        public static bool EglQueryContext(EGLDisplay dpy, EGLContext ctx, int attribute, int[] value, int offset) { value[offset] = 1; return true; }
        public static bool EglChooseConfig(EGLDisplay dpy, int[] attribList, int attribListOffset, EGLConfig[] configs, int configsOffset, int configSize, int[] numConfig, int numConfigOffset) { configs[configsOffset] = new EGLConfig(); numConfig[numConfigOffset] = 1; return true; }
        public static EGLSurface EglCreateWindowSurface(EGLDisplay dpy, EGLConfig config, Java.Lang.Object win, int[] attribList, int offset) => new EGLSurface { Window = (Android.Views.Surface)win };
        public static bool EglMakeCurrent(EGLDisplay dpy, EGLSurface draw, EGLSurface read, EGLContext ctx) { current.Value = draw; return true; }
        /// <summary>
        /// Instead of presenting pixels, this hands a one-byte buffer to the window surface's
        /// codec, timed in microseconds from the presentation time.
        /// </summary>
        public static bool EglSwapBuffers(EGLDisplay dpy, EGLSurface surface) { surface.Window?.Codec?.Queue(new byte[1], surface.PresentationTimeNs / 1000, Android.Media.MediaCodecBufferFlags.None); return true; }
        public static bool EglDestroySurface(EGLDisplay dpy, EGLSurface surface) => true;
    }

    public static partial class EGLExt
    {
        public static bool EglPresentationTimeANDROID(EGLDisplay dpy, EGLSurface sur, long nsecs) { sur.PresentationTimeNs = nsecs; return true; }
    }
}

namespace Javax.Microedition.Khronos.Opengles
{
    public partial interface IGL10 { }
}

namespace Javax.Microedition.Khronos.Egl
{
    public partial class EGLConfig : Java.Lang.Object { }
}
