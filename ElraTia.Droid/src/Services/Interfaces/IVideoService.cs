/*
 * Contract for recording video with a TextureView preview. Init takes the context, activity,
 * texture and an IAndroidDeviceService; OpenCamera exists with and without a preview size, and
 * IsRecording reports whether recording is active.
 */
using Android.Content;
using Android.Views;
using Android.Media;

namespace ElraTia.Droid.Services.Interfaces
{
    public interface IVideoService
    {
        void Init(Context context, Android.App.Activity activity, TextureView texture, IAndroidDeviceService deviceService);
        void StartRecording();
        void StopRecording();
        void OpenCamera(int width, int height);
        void OpenCamera();
        void CloseCamera();
        void StartPreview();
        void UpdatePreview();
        void ConfigureTransform(int width, int height);
        void StartNextActivity();
        void StartBackgroundThread();
        bool IsRecording();
    }
}
