/*
 * Tells the picture service to unlock focus once the still capture request has completed.
 */
using Android.Hardware.Camera2;
using ElraTia.Droid.Services.Interfaces;

namespace ElraTia.Droid.Listeners
{
    public class CameraCaptureStillPictureSessionCallback : CameraCaptureSession.CaptureCallback
    {
        private readonly IPictureService _service;

        public CameraCaptureStillPictureSessionCallback(IPictureService service)
        {
            _service = service;
        }


        public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
        {
            // Only completion is handled; progress and failure callbacks keep the base behavior.
            _service.UnlockFocus();
        }
    }
}
