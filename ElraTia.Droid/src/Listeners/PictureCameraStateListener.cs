using Android.Hardware.Camera2;
using Android.Runtime;

using ElraTia.Droid.Services;
using ElraTia.Droid.Services.Interfaces;

namespace ElraTia.Droid.Listeners
{
    /// <summary>
    /// Every callback releases CameraLock first, so a thread waiting on the open is never left
    /// blocked.
    /// </summary>
    public class PictureCameraStateListener : CameraDevice.StateCallback
    {
        private IPictureService _service;

        public PictureCameraStateListener(PictureService service)
        {
            _service = service;
        }

        public override void OnDisconnected(CameraDevice camera)
        {
            _service.CameraLock.Release();
            camera.Close();
            _service.Camera = null;
        }

        /// <summary>
        /// The camera handed in is closed. If no camera is held, only the lock is released as
        /// well. Otherwise the held camera is cleared, and the activity ends.
        /// </summary>
        public override void OnError(CameraDevice camera, [GeneratedEnum] CameraError error)
        {
            _service.CameraLock.Release();
            camera.Close();
            if (_service.Camera == null)
            {
                return;
            }
            _service.Camera = null;
            _service.Activity?.Finish();
        }

        /// <summary>
        /// The preview session is built only after Camera is set, because it uses that device.
        /// </summary>
        public override void OnOpened(CameraDevice camera)
        {
            _service.CameraLock.Release();
            _service.Camera = camera;
            _service.CreateCameraPreviewSession();
        }
    }
}
