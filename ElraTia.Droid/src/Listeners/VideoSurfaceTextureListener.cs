/*
 * Opens the video service's camera at the TextureView's size once its surface is available; size
 * changes and frame updates are ignored.
 */
using Android.Graphics;
using Android.Views;
using ElraTia.Droid.Services.Interfaces;

namespace ElraTia.Droid.Listeners
{
    public class VideoSurfaceTextureListener : Java.Lang.Object, TextureView.ISurfaceTextureListener
    {
        private readonly IVideoService _service;

        public VideoSurfaceTextureListener(IVideoService service)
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
        /// Unlike the picture listener, a resize does not reconfigure the preview transform.
        /// </summary>
        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
            //empty method
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
            //empty method
        }
    }
}
