/*
 * Connects a TextureView's surface lifecycle to the picture service: a ready surface opens the
 * camera at the view's size, and a resize recomputes the preview transform.
 */
using Android.Graphics;
using Android.Views;

using ElraTia.Droid.Services.Interfaces;

namespace ElraTia.Droid.Listeners
{
    public class Camera2SurfaceTextureListener : Java.Lang.Object, TextureView.ISurfaceTextureListener
    {
        private readonly IPictureService _service;

        public Camera2SurfaceTextureListener(IPictureService service)
        {
            _service = service;
        }

        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            _service.OpenCamera(width, height);
        }

        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            // Returning true tells the TextureView to release the SurfaceTexture itself.
            return true;
        }

        /// <summary>
        /// Unlike the video listener, a resize here updates the transform rather than being
        /// ignored.
        /// </summary>
        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
            _service.ConfigureTransformation(width, height);
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
            //empty method
        }
    }
}
