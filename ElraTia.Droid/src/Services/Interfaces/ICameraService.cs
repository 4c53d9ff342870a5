/*
 * Contract around the older Android.Hardware.Camera API. It exposes the camera, preview size,
 * preview state, window manager and output path, and is marked obsolete, so every use draws a
 * warning.
 */
using Android.Content;
using Java.IO;
using System;
using Android.Views;
using Android.Hardware;

namespace ElraTia.Droid.Services.Interfaces
{
    [Obsolete("Moving to Camera 2")]
    public interface ICameraService
    {
        global::Android.Hardware.Camera Camera { get; set; }
        Camera.Size Size { get; set; }
        bool IsPreviewing { get; set; }
        IWindowManager WindowManager { get; set; }
        string FilePath { get; set; }
        void StartNextActivity(Type activityType);
        void ReleaseCamera();
        void OpenCamera();
    }
}
