/*
 * Copies the encoded bytes of the next image from an ImageReader, posts them to the picture
 * service's background handler to be saved, closes the reader and moves on to the picture
 * confirmation screen.
 */
using System.IO;

using Android.Media;
using ElraTia.Droid.Activities;
using ElraTia.Droid.Customs.ImageSavers;
using ElraTia.Droid.Services.Interfaces;

namespace ElraTia.Droid.Listeners
{
    /// <summary>
    /// Retrieve the JPEG ByteBuffer from the Image and write those bytes to a file
    /// </summary>
    public class ImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
    {
        private Java.IO.File _picFile;
        private readonly IPictureService _cameraService;

        public ImageAvailableListener(Java.IO.File picFile, IPictureService cameraService)
        {
            _picFile = picFile;
            _cameraService = cameraService;
        }

        public void OnImageAvailable(ImageReader reader)
        {
            var image = reader.AcquireNextImage();

            try
            {
                var buffer = image.GetPlanes()[0].Buffer;
                // The bytes are copied out because the buffer belongs to the image, which is
                // closed right after.
                var bytes = new byte[buffer.Remaining()];
                buffer.Get(bytes);

                // The file write runs on the background handler's thread, not in this callback.
                _cameraService.BackgroundHandler.Post(new ImageSaver(bytes, _picFile));
            }
            finally
            {
                // Closing in finally frees the image even if the copy throws.
                image.Close();
            }

            // Closing the reader ends delivery, so each listener handles one picture.
            reader.Close();
            _cameraService.StartNextActivity(typeof(PictureConfirmActivity));
        }
    }
}
