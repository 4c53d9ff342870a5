/*
 * Records front-camera video with a MediaRecorder through the older Camera API, previewing on a
 * TextureView. Init supplies the context, activity, view and a device service. OpenCamera(width,
 * height) stores the size and passes opening to a new CameraHandlerThread, while the parameterless
 * OpenCamera opens the front lens and starts the preview. StartPreview sets size and rotation,
 * starts the preview, and prepares the recorder against the same camera whenever none is prepared.
 * Stopping a recording or closing the camera releases the recorder, so the next preview prepares a
 * fresh one.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Hardware.Camera2;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Util;
using Java.Util.Concurrent;
using ElraTia.Droid.Activities;
using ElraTia.Droid.Handlers;
using ElraTia.Droid.Services.Interfaces;
using Camera = Android.Hardware.Camera;

namespace ElraTia.Droid.Services
{
    public class VideoServiceCamera1 : IVideoService
    {
        /// <summary>
        /// The recorder exists from construction, so the first SetupRecorder only configures it.
        /// After ReleaseRecorder has nulled it, SetupRecorder creates a new one.
        /// </summary>
        public VideoServiceCamera1()
        {
            _recorder = new MediaRecorder();
            _cameraLock = new Semaphore(1);
        }

        public void Init(Context context, Activity activity, global::Android.Views.TextureView texture, IAndroidDeviceService deviceService)
        {
            _context = context;
            _activity = activity;
            _textureView = texture;
            _deviceService = deviceService;
        }


        #region Public Methods

        #region IVideoService implementation

        /// <summary>
        /// Needs a recorder that StartPreview has prepared. The flag is set only after Start
        /// returns, so a start that throws leaves IsRecording false.
        /// </summary>
        public void StartRecording()
        {
            _recorder.Start();
            _isRecording = true;
        }

        public void StopRecording()
        {
            // The flag is cleared in finally, so IsRecording reports false even when Stop throws.
            // That exception still reaches the caller.
            try
            {
                _recorder.Stop();
            }
            finally
            {
                _isRecording = false;
                // After stopping, or a failed stop, the recorder is released, so a new preview
                // must prepare a new one before recording again.
                ReleaseRecorder();
            }
        }

        public void OpenCamera(int width, int height)
        {
            CloseCamera();
            _width = width;
            _height = height;
            _cameraThread = new CameraHandlerThread("CameraHandlerThread", this, width, height);
            // The width and height are stored before the thread is created, because StartPreview
            // reads them. The call is made while holding a lock on the new thread object.
            lock (_cameraThread) { _cameraThread.OpenCamera(); }
        }

        public void OpenCamera()
        {
            var cameraId = GetCameraId(LensFacing.Front);
            // Without a front camera there is nothing to preview.
            if (cameraId == null)
                return;
            _camera = Camera.Open(cameraId.Value);
            StartPreview();
        }

        public void CloseCamera()
        {
            if (_camera == null)
                return;
            // The recorder was bound to this camera by SetCamera, so it is released with the
            // camera. Clearing the setup flag makes the next preview prepare a new recorder.
            _camera.Release();
            _camera = null;
            ReleaseRecorder();
        }

        public void StartPreview()
        {
            var parameters = _camera.GetParameters();
            _camera.SetPreviewTexture(_textureView.SurfaceTexture);
            parameters.SetPreviewSize(_width, _height);
            _windowManager = _context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            var rotation = _windowManager.DefaultDisplay.Rotation;
            switch (rotation)
            {
                case SurfaceOrientation.Rotation0: // Portrait mode
                    _camera.SetDisplayOrientation(90);
                    break;
                case SurfaceOrientation.Rotation90: // Landscape mode (left edge at top)
                    _camera.SetDisplayOrientation(0);
                    break;
                case SurfaceOrientation.Rotation180: // Aply Reverse Protrait 
                    _camera.SetDisplayOrientation(270);
                    break;
                case SurfaceOrientation.Rotation270: // Landscape mode (right edge at top)
                    _camera.SetDisplayOrientation(180);
                    break;

            }
            try
            {
                // If the device rejects the stored size, the catch falls back to the nearest
                // supported preview size.
                _camera.SetParameters(parameters);
            }
            catch (Java.Lang.Exception ex)
            {
                var previewSize = GetOptimalSize(parameters.SupportedPreviewSizes);
                var layoutParameters = _textureView.LayoutParameters;
                if (Math.Abs((double)previewSize.Width / previewSize.Height - (double)_width / _height) > 0.1)
                {
                    if (_width != previewSize.Width)
                        layoutParameters.Width = previewSize.Width;
                    if (_height != previewSize.Height)
                        layoutParameters.Height = previewSize.Height;
                    // A view's layout may only be changed on the UI thread, so the assignment is
                    // posted through the activity.
                    _activity.RunOnUiThread(() => { _textureView.LayoutParameters = layoutParameters; });
                }
                parameters.SetPreviewSize(previewSize.Width, previewSize.Height);
                _camera.SetParameters(parameters);
            }

            _camera.StartPreview();
            // The recorder is prepared once per camera. The flag stays true until ReleaseRecorder
            // clears it, so restarting the preview does not prepare it again.
            if (!_mediaRecorderSetup)
                SetupRecorder();
            _isPreviewing = true;
        }

        public void UpdatePreview()
        {
        }

        public void ConfigureTransform(int width, int height)
        {
        }

        public void StartNextActivity()
        {
            var intent = new Intent();
            intent.SetClass(Android.App.Application.Context, typeof(VideoConfirmActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public void StartBackgroundThread()
        {

        }

        public bool IsRecording()
        {
            return _isRecording;
        }

        #endregion

        #endregion
        #region Private Methods

        /// <summary>
        /// Among sizes within 0.1 of the _width/_height ratio, returns the one whose height is
        /// closest to _height. If none passes, the closest height of all wins. A null list returns
        /// null.
        /// </summary>
        Camera.Size GetOptimalSize(IList<Camera.Size> sizes)
        {
            var aspectRatio = (double)(_width) / _height;
            if (sizes == null) return null;
            Camera.Size optimalSize = null;
            var minDiff = double.MaxValue;

            var targetHeight = _height;

            // Try to find size with same as device aspect ratio
            foreach (var size in sizes)
            {
                if (Math.Abs((double)size.Width / size.Height - aspectRatio) > 0.1)
                    continue;
                if (Math.Abs(size.Height - targetHeight) < minDiff)
                {
                    optimalSize = size;
                    minDiff = Math.Abs(size.Height - targetHeight);
                }
            }

            // If failed to find, make it based off of height ratio
            if (optimalSize == null)
            {
                minDiff = double.MaxValue;
                foreach (var size in sizes)
                {
                    if (Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = Math.Abs(size.Height - targetHeight);
                    }
                }
            }

            return optimalSize;
        }

        /// <summary>
        /// Returns the first Camera2 id whose lens facing matches, parsed to an int for
        /// Camera.Open, or null if no id matches.
        /// </summary>
        private int? GetCameraId(LensFacing facing)
        {
            var cameraManager = (CameraManager)_context.GetSystemService(Context.CameraService);

            foreach (var cameraId in cameraManager.GetCameraIdList())
            {
                var valueRaw = (int)cameraManager.GetCameraCharacteristics(cameraId).Get(CameraCharacteristics.LensFacing);
                if (valueRaw == (int)facing)
                {
                    return int.Parse(cameraId);
                }
            }
            return null;
        }

        /// <summary>
        /// Without a front camera nothing is prepared, and _mediaRecorderSetup stays false.
        /// </summary>
        private void SetupRecorder()
        {
            var cameraId = GetCameraId(LensFacing.Front);
            if (cameraId != null)
            {
                if (_recorder == null)
                    _recorder = new MediaRecorder();
                var texture = new Surface(_textureView.SurfaceTexture);
                Display display = _windowManager.DefaultDisplay;
                // The preview keeps the rotation StartPreview applied.
                _camera.Lock();
                // The camera must be unlocked before SetCamera, so that the recorder can take
                // control of it.
                _camera.Unlock();
                _recorder.SetCamera(_camera);

                // The hint turns the front camera's frames upright for each display rotation.
                switch (display.Rotation)
                {
                    case SurfaceOrientation.Rotation0:
                        _recorder.SetOrientationHint(270);
                        break;
                    case SurfaceOrientation.Rotation180:
                        _recorder.SetOrientationHint(90);
                        break;
                    case SurfaceOrientation.Rotation90:
                        _recorder.SetOrientationHint(0);
                        break;
                    case SurfaceOrientation.Rotation270:
                        _recorder.SetOrientationHint(180);
                        break;
                }
                // Both sources must be set before SetProfile, which applies the camcorder
                // profile's formats, encoders and frame size to them.
                _recorder.SetVideoSource(VideoSource.Camera);
                _recorder.SetAudioSource(AudioSource.Mic);
                // The path comes from App.VideoPath and App.FileName, so recordings share one file
                // path while those values stay the same.
                _recorder.SetOutputFile(App.VideoPath + Java.IO.File.Separator + App.FileName + ".mp4");
                var profile = _deviceService.GetCamcorderProfile(cameraId.Value);
                _recorder.SetProfile(profile);
                _recorder.SetPreviewDisplay(texture);
                // Recording is capped at 90000 milliseconds, which is 90 seconds.
                _recorder.SetMaxDuration(90000);
                // Prepare comes after every setting. The flag is set only if Prepare returns, so a
                // throwing Prepare leaves it false and the next preview tries again.
                _recorder.Prepare();
                _mediaRecorderSetup = true;
            }
        }

        /// <summary>
        /// Clears the setup flag even when no recorder exists, so the next StartPreview builds and
        /// prepares a new one.
        /// </summary>
        private void ReleaseRecorder()
        {
            if (_recorder != null)
            {
                _recorder.Release();
                _recorder = null;
            }
            _mediaRecorderSetup = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// _width and _height come from OpenCamera and drive both the preview size and
        /// GetOptimalSize. _recorder is null between a release and the next SetupRecorder.
        /// </summary>
        Context _context;
        TextureView _textureView;
        Camera _camera;
        bool _mediaRecorderSetup;
        object threadLock = new object();
        Semaphore _cameraLock;
        MediaRecorder _recorder;
        int _width;
        int _height;
        private IWindowManager _windowManager;
        private IAndroidDeviceService _deviceService;
        private bool _isPreviewing;
        private bool _isRecording;
        private CameraHandlerThread _cameraThread;

        private Activity _activity;
        #endregion
    }

}
