using System;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Views;
using ElraTia.Droid.Services.Interfaces;
using Camera = Android.Hardware.Camera;

namespace ElraTia.Droid.Services
{
    /// <summary>
    /// Holds the legacy front camera for CameraSurfaceView, which drives its preview and recorder.
    /// </summary>
    [Obsolete("Moving to Camera 2")]
    public class CameraService : ICameraService
    {
        #region Properties

        public Camera Camera { get; set; }

        /// <summary>
        /// Left null unless a caller sets it; CameraSurfaceView sets a preview size only when it
        /// is set.
        /// </summary>
        public Camera.Size Size { get; set; }

        public bool IsPreviewing { get; set; }

        public IWindowManager WindowManager { get; set; }

        public string FilePath { get; set; }

        #endregion

        #region Public Methods

        public void StartNextActivity(Type activityType)
        {
            var intent = new Intent();
            intent.SetClass(Application.Context, activityType);
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        public void ReleaseCamera()
        {
            if (Camera == null)
            {
                return;
            }
            Camera.Release();
            Camera = null;
            IsPreviewing = false;
        }

        /// <summary>
        /// Opens the front camera, releasing one already held; without a front camera Camera
        /// stays null.
        /// </summary>
        public void OpenCamera()
        {
            ReleaseCamera();
            var info = new Camera.CameraInfo();

            for (var index = 0; index < Camera.NumberOfCameras; index++)
            {
                Camera.GetCameraInfo(index, info);

                if (info.Facing == CameraFacing.Front)
                {
                    Camera = Camera.Open(index);
                    return;
                }
            }
        }

        #endregion
    }
}
