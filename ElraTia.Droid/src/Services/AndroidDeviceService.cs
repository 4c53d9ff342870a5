using Android.Content;
using Android.Hardware.Camera2;
using Android.Media;
using ElraTia.Droid.Services.Interfaces;

namespace ElraTia.Droid.Services
{
    /// <summary>
    /// Camera and storage queries of the device; recordings use the front lens only.
    /// </summary>
    public class AndroidDeviceService : IAndroidDeviceService
    {
        /// <summary>
        /// Videos are recorded in 720p, so a device without a front camera that has that profile
        /// cannot record them.
        /// </summary>
        public bool CanRecordHdVideo(Context context)
        {
            var cameraId = GetCameraId(context);
            return cameraId.HasValue && CamcorderProfile.HasProfile(cameraId.Value, CamcorderQuality.Q720p);
        }

        public CamcorderProfile GetCamcorderProfile(int cameraId)
        {
            return CamcorderProfile.Get(cameraId, CamcorderQuality.Q720p);
        }

        /// <summary>
        /// The app's external files folder of that type, created when missing. Database looks its
        /// folder up through the same call, so a folder made here for DataDirectory is the one
        /// that holds Upload.db.
        /// </summary>
        public string CreateDirectory(string environment, Context context)
        {
            var directory = context.GetExternalFilesDir(environment).AbsolutePath;
            System.IO.Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// The front camera's id, parsed as the legacy Camera API numbers its cameras.
        /// </summary>
        public int? GetCameraId(Context context)
        {
            var cameraManager = (CameraManager)context.GetSystemService(Context.CameraService);

            foreach (var cameraId in cameraManager.GetCameraIdList())
            {
                var facing = (int)cameraManager.GetCameraCharacteristics(cameraId).Get(CameraCharacteristics.LensFacing);
                if (facing == (int)LensFacing.Front)
                {
                    return int.Parse(cameraId);
                }
            }
            return null;
        }

        /// <summary>
        /// Cameras at the LEGACY or LIMITED hardware level are driven through the legacy Camera
        /// API; FULL and better through Camera2.
        /// </summary>
        public bool IsLegacyOrLimited(int cameraId, Context context)
        {
            var cameraManager = (CameraManager)context.GetSystemService(Context.CameraService);
            var level = (int)cameraManager.GetCameraCharacteristics(cameraId.ToString()).Get(CameraCharacteristics.InfoSupportedHardwareLevel);
            return level == (int)InfoSupportedHardwareLevel.Legacy || level == (int)InfoSupportedHardwareLevel.Limited;
        }
    }
}
