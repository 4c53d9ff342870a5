/*
 * The tests open camera "1" through the CameraManager and wait for its callbacks to store the
 * device and the session. They send one capture request carrying the chosen triggers to
 * CameraCaptureListener. A recording IPictureService starts in a given state, and the test
 * compares its final state and requested steps. The last test calls
 * PictureCameraStateListener.OnDisconnected directly and checks that the service's camera lock is
 * free again and that no camera is held. The Opened and Configured callbacks pass the device and
 * session back to the test.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.OS;
using Android.Views;
using ElraTia.Droid.Enums;
using ElraTia.Droid.Listeners;
using ElraTia.Droid.Services;
using ElraTia.Droid.Services.Interfaces;
using Xunit;

namespace ElraTia.Tests
{
    public class CameraRuleTests : DeviceTest
    {
        public CameraRuleTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// CameraCaptureListener takes one step per result that the device's front camera reports
        /// for a request carrying the given triggers: focus locks on the AF start trigger; exposure
        /// is converged, or flash-required in a dim scene until a precapture trigger meters it.
        /// </summary>
        [Theory]
        [InlineData(EnumCameraState.StateWaitingLock, false, true, false, EnumCameraState.StatePictureTaken, "still")]
        [InlineData(EnumCameraState.StateWaitingLock, true, true, false, EnumCameraState.StateWaitingLock, "precapture")]
        [InlineData(EnumCameraState.StateWaitingLock, false, false, false, EnumCameraState.StateWaitingLock, "")]
        [InlineData(EnumCameraState.StateWaitingPrecapture, true, false, true, EnumCameraState.StateWaitingNonPrecapture, "")]
        [InlineData(EnumCameraState.StateWaitingPrecapture, false, false, false, EnumCameraState.StateWaitingPrecapture, "")]
        [InlineData(EnumCameraState.StateWaitingNonPrecapture, true, false, true, EnumCameraState.StateWaitingNonPrecapture, "")]
        [InlineData(EnumCameraState.StateWaitingNonPrecapture, false, false, false, EnumCameraState.StatePictureTaken, "still")]
        public void CaptureListener_StepsOnTheFocusAndExposureTheCameraReports(EnumCameraState state, bool dimScene, bool focusTrigger,
            bool precaptureTrigger, EnumCameraState next, string call)
        {
            // DimScene is set before the camera opens so that every result of this run reports the
            // dim exposure. For example, row two (waiting lock, dim, AF start) stays in
            // StateWaitingLock and asks only for "precapture". Row four (waiting precapture, dim,
            // precapture trigger) moves on to StateWaitingNonPrecapture.
            Device.DimScene = dimScene;
            var manager = (CameraManager)Device.Activity.GetSystemService(Context.CameraService);
            var camera = new Opened();
            manager.OpenCamera("1", camera, null);
            // OpenCamera reports back through Opened.OnOpened later, so the test waits for idle
            // before it reads camera.Device. Without the wait, Device could still be null.
            Device.WaitIdle(TimeSpan.FromSeconds(5));
            camera.Device.CreateCaptureSession(new List<Surface>(), new Configured(camera), null);
            // The same wait lets Configured.OnConfigured store the session before the test reads
            // camera.Session.
            Device.WaitIdle(TimeSpan.FromSeconds(5));
            var builder = camera.Device.CreateCaptureRequest(CameraTemplate.Preview);
            if (focusTrigger) builder.Set(CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Start);
            if (precaptureTrigger) builder.Set(CaptureRequest.ControlAePrecaptureTrigger, (int)ControlAEPrecaptureTrigger.Start);
            // The listener reads and sets State on this object and asks it for steps, which
            // accumulate in Calls.
            var service = new Steps { State = state };

            camera.Session.Capture(builder.Build(), new CameraCaptureListener(service), null);
            Device.WaitIdle(TimeSpan.FromSeconds(5));

            // Calls stays "" when the listener asked for nothing, so one tuple checks both the
            // state step and the absence or kind of call.
            Assert.Equal((next, call), (service.State, service.Calls));
        }

        [Fact]
        public void StateListener_ACameraLostBeforeItOpened_ReleasesTheLockAndHoldsNone()
        {
            var camera = new Opened();
            ((CameraManager)Device.Activity.GetSystemService(Context.CameraService)).OpenCamera("1", camera, null);
            Device.WaitIdle(TimeSpan.FromSeconds(5));
            var service = new PictureService();
            // The lock is taken first, as it is held while a camera opens, so the assertion below
            // can see whether OnDisconnected gives the permit back.
            service.CameraLock.Acquire();

            new PictureCameraStateListener(service).OnDisconnected(camera.Device);

            // TryAcquire succeeding here expects the listener to have released the permit taken
            // above.
            Assert.True(service.CameraLock.TryAcquire());
            Assert.Null(service.Camera);
        }

        sealed class Opened : CameraDevice.StateCallback
        {
            public CameraDevice Device;
            public CameraCaptureSession Session;
            public override void OnOpened(CameraDevice camera) => Device = camera;
            /// <summary>
            /// An unexpected disconnect or error throws instead of being ignored, so a camera lost
            /// during setup fails the test loudly.
            /// </summary>
            public override void OnDisconnected(CameraDevice camera) => throw new InvalidOperationException();
            public override void OnError(CameraDevice camera, CameraError error) => throw new InvalidOperationException();
        }

        sealed class Configured : CameraCaptureSession.StateCallback
        {
            readonly Opened _opened;
            public Configured(Opened opened) { _opened = opened; }
            /// <summary>
            /// The session is stored on the Opened instance, so the test reads the device and the
            /// session from one object.
            /// </summary>
            public override void OnConfigured(CameraCaptureSession session) => _opened.Session = session;
            public override void OnConfigureFailed(CameraCaptureSession session) => throw new InvalidOperationException();
        }

        /// <summary>The picture service as the listener sees it: its state and the steps it asks for.</summary>
        sealed class Steps : IPictureService
        {
            /// <summary>
            /// Each requested step appends its name with no separator, so two calls would show as,
            /// for example, "precapturestill". Every other method below throws
            /// NotSupportedException if the listener calls it.
            /// </summary>
            public string Calls = "";
            public EnumCameraState State { get; set; }
            public void CaptureStillPicture() => Calls += "still";
            public void RunPrecaptureSequence() => Calls += "precapture";

            public bool IsPreviewing { get; set; }
            public Java.IO.File File { get; set; }
            public Handler BackgroundHandler { get; set; }
            public CameraDevice Camera { get; set; }
            public Java.Util.Concurrent.Semaphore CameraLock { get; set; }
            public TextureView CameraTexture { get; set; }
            public CaptureRequest.Builder Builder { get; set; }
            public CameraCaptureSession CaptureSession { get; set; }
            public CaptureRequest CaptureRequest { get; set; }
            public CameraCaptureListener CaptureListener { get; set; }
            public Activity Activity { get; set; }
            public Camera2SurfaceTextureListener SurfaceTextureListener { get; set; }
            public void Init(Activity activity, TextureView texture) => throw new NotSupportedException();
            public void StartNextActivity(Type activityType) => throw new NotSupportedException();
            public void OpenCamera(int width, int height) => throw new NotSupportedException();
            public void CloseCamera() => throw new NotSupportedException();
            public void CreateCameraPreviewSession() => throw new NotSupportedException();
            public StreamConfigurationMap GetConfigurationMap(Context context, string cameraId) => throw new NotSupportedException();
            public void ConfigureTransformation(int width, int height) => throw new NotSupportedException();
            public void UnlockFocus() => throw new NotSupportedException();
            public void StartBackgroundThread() => throw new NotSupportedException();
            public void TakePicture() => throw new NotSupportedException();
            public void StopBackgroundThread() => throw new NotSupportedException();
        }
    }
}
