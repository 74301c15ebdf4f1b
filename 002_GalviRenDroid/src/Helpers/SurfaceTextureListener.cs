/*
 * A TextureView surface listener that holds a RecordFragment. When the surface becomes available,
 * that is only logged; size changes and frame updates are ignored.
 */
using Android.Graphics;
using Android.Views;
using GalviRen.Helpers;
using Java.Lang;

namespace GalviRen.Droid.Helpers
{
    public class SurfaceTextureListener : Object, TextureView.ISurfaceTextureListener
    {
        private RecordFragment fragment;
        const string TAG = "SurfaceTextureListener";
        ILogger logger = new Logger();

        public SurfaceTextureListener(RecordFragment frag)
        {
            fragment = frag;
        }

        // Listeners for SurfaceTexture
        public void OnSurfaceTextureAvailable(SurfaceTexture surface_texture, int width, int height)
        {
            logger.Log(TAG, "OnSurfaceTextureAvailable: OpenCamera !");
        }

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface_texture, int width, int height)
        {
        }

        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface_texture)
        {
            // Returning true tells TextureView it may release the surface texture itself after
            // this call.
            return true;
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface_texture)
        {
        }
    }
}
