/*
 * Device queries for camera and storage: HD recording support, camcorder profile, a directory
 * path, a camera id that may be null, and a legacy-or-limited check.
 */
using Android.Content;
using Android.Media;
using Android.OS;

namespace ElraTia.Droid.Services.Interfaces
{
    public interface IAndroidDeviceService
    {
        bool CanRecordHdVideo(Context context);

        CamcorderProfile GetCamcorderProfile(int cameraId);

        string CreateDirectory(string environment, Context context);

        int? GetCameraId(Context context);

        bool IsLegacyOrLimited(int cameraId, Context context);
    }
}
