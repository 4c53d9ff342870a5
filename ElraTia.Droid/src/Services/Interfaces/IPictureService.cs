/*
 * Contract for still capture through the Android.Hardware.Camera2 API. Its working state is
 * exposed as settable properties: the CameraDevice, capture session, request builder and request,
 * a background Handler, a Java Semaphore guarding the camera, the TextureView, the current
 * EnumCameraState and its two listeners. Its methods cover opening and closing the camera, the
 * preview session and transform, the focus and precapture steps, taking the picture, and starting
 * or stopping the background thread.
 */
using Android.Hardware.Camera2.Params;
using Android.OS;
using Java.IO;
using Java.Util.Concurrent;
using System;
using Android.Hardware.Camera2;
using Android.Views;
using Android.Content;
using ElraTia.Droid.Enums;
using ElraTia.Droid.Listeners;

namespace ElraTia.Droid.Services.Interfaces
{
    public interface IPictureService
    {
        bool IsPreviewing { get; set; }
        File File { get; set; }
        Handler BackgroundHandler { get; set; }
        CameraDevice Camera { get; set; }
        Semaphore CameraLock { get; set; }
        TextureView CameraTexture { get; set; }
        CaptureRequest.Builder Builder { get; set; }
        CameraCaptureSession CaptureSession { get; set; }
        CaptureRequest CaptureRequest { get; set; }
        CameraCaptureListener CaptureListener { get; set; }
        Android.App.Activity Activity { get; set; }
        EnumCameraState State { get; set; }
        Camera2SurfaceTextureListener SurfaceTextureListener { get; set; }

        void Init(Android.App.Activity activity, TextureView texture);
        void StartNextActivity(Type activityType);
        void OpenCamera(int width, int height);
        void CloseCamera();
        void CreateCameraPreviewSession();
        StreamConfigurationMap GetConfigurationMap(Context context, string cameraId);
        void ConfigureTransformation(int width, int height);
        void CaptureStillPicture();
        void RunPrecaptureSequence();
        void UnlockFocus();
        void StartBackgroundThread();
        void TakePicture();
        void StopBackgroundThread();
    }
}
