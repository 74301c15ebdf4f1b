// Stand-in for the camera of Mono.Android: a front and a back camera that deliver blank preview frames at 30 per second to the texture they are given.
using System.Threading;
using Android.Graphics;

namespace Android.Hardware
{
    public enum CameraFacing { Back = 0, Front = 1 }

    public partial class Camera : Java.Lang.Object
    {
        public partial class CameraInfo : Java.Lang.Object
        {
            public CameraFacing Facing;
            public int Orientation;
        }

        SurfaceTexture texture;
        Timer timer;

        public static int NumberOfCameras => 2;
        /// <summary>
        /// Any id other than 1 is reported as a back camera here; Android throws for an id outside
        /// 0 to NumberOfCameras - 1.
        /// </summary>
        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo) { cameraInfo.Facing = cameraId == 1 ? CameraFacing.Front : CameraFacing.Back; cameraInfo.Orientation = cameraId == 1 ? 270 : 90; }
        public static Camera Open(int cameraId) => new Camera();
        public void SetPreviewTexture(SurfaceTexture surfaceTexture) => texture = surfaceTexture;
        public void StartPreview() => timer = new Timer(_ => texture?.FrameArrived(), null, 0, 33);
        public void StopPreview() => timer?.Dispose();
        public void Release() => StopPreview();
    }
}

namespace Android.Hardware.Camera2
{
    public partial class CameraAccessException : Java.Lang.Exception
    {
    }

    public abstract partial class CameraCaptureSession : Java.Lang.Object
    {
        public abstract partial class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);
            public abstract void OnConfigureFailed(CameraCaptureSession session);
            public virtual void OnActive(CameraCaptureSession session) { }
            public virtual void OnReady(CameraCaptureSession session) { }
        }
    }
}
