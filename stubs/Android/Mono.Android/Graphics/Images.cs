// Stand-in for the images of Mono.Android: Bitmap and BitmapFactory carry encoded bytes; SurfaceTexture gets the camera's blank frames; Canvas draws nothing.
using System.IO;
using Android.Phone;

namespace Android.Graphics
{
    public sealed partial class Bitmap : Java.Lang.Object
    {
        public sealed partial class CompressFormat : Java.Lang.Object
        {
            public static CompressFormat Png { get; } = new CompressFormat();
        }

        internal byte[] Data;
        /// <summary>
        /// Format and quality are ignored here, and the stored encoded bytes are written as they
        /// are; Android encodes the pixels in the format asked for.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream) { stream.Write(Data, 0, Data.Length); return true; }
    }

    public partial class BitmapFactory : Java.Lang.Object
    {
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap { Data = File.ReadAllBytes(Host.FilePath(id)) };
    }

    public partial class SurfaceTexture : Java.Lang.Object
    {
        public partial interface IOnFrameAvailableListener
        {
            void OnFrameAvailable(SurfaceTexture surfaceTexture);
        }

        IOnFrameAvailableListener listener;
        public SurfaceTexture(int texName) { }
        public long Timestamp { get; private set; }
        public void SetOnFrameAvailableListener(IOnFrameAvailableListener listener) => this.listener = listener;
        public void UpdateTexImage() { }
        public void GetTransformMatrix(float[] mtx) => Android.Opengl.Matrix.SetIdentityM(mtx, 0);
        internal void FrameArrived() { Timestamp = Java.Lang.JavaSystem.NanoTime(); listener?.OnFrameAvailable(this); }
    }

    public partial class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
    }

    public partial class Rect : Java.Lang.Object
    {
        public void Set(int left, int top, int right, int bottom) { }
    }

    public partial class Canvas : Java.Lang.Object
    {
        public void DrawRect(Rect r, Paint paint) { }
    }
}
