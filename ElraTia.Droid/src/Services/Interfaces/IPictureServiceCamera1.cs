/*
 * Smaller picture contract with no Camera2 types: Init takes a Context and a TextureView, and the
 * other methods open, preview, capture and close.
 */
using Java.IO;
using Android.Views;
using Android.Content;

namespace ElraTia.Droid.Services.Interfaces
{
    public interface IPictureServiceCamera1
    {
        void Init(Context context, TextureView texture);
        void TakePicture();
        void StartNextActivity();
        void OpenCamera(int width, int height);
        void CloseCamera();
        void StartPreview();
    }
}
