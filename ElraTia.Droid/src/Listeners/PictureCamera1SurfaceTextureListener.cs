/*
 * Starts the picture camera once its preview texture exists. When the TextureView reports its
 * surface available, the service opens the camera at the view's size and starts the preview. Size
 * changes and frame updates are ignored.
 */
using System;
using Android.Graphics;
using Android.Views;
using ElraTia.Droid.Services.Interfaces;

namespace ElraTia.Droid.Listeners
{
    public class PictureCamera1SurfaceTextureListener : Java.Lang.Object, TextureView.ISurfaceTextureListener
    {
        IPictureServiceCamera1 _pictureService;

        public PictureCamera1SurfaceTextureListener(IPictureServiceCamera1 pictureService) 
        {
            _pictureService = pictureService;
        }

        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            _pictureService.OpenCamera(width, height);
            _pictureService.StartPreview();
        }

        /// <summary>
        /// Returning true tells the TextureView that it may release the SurfaceTexture itself.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            return true;
        }

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
        }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }
    }
}
