using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Util.Concurrent;
using ElraTia.Droid.Customs.Comparators;
using ElraTia.Droid.Enums;
using ElraTia.Droid.Listeners;
using ElraTia.Droid.Services.Interfaces;
using Size = Android.Util.Size;

namespace ElraTia.Droid.Services
{
    /// <summary>
    /// Takes still pictures from the front lens through Camera2: opens the camera, runs the
    /// preview, and on TakePicture locks focus, runs the precapture sequence when exposure needs
    /// it, captures the still into an ImageReader and unlocks focus again. The listeners drive the
    /// steps from the camera's callbacks, which all run on the background thread.
    /// </summary>
    public class PictureService : IPictureService
    {
        public PictureService()
        {
            CameraLock = new Semaphore(1);
            State = EnumCameraState.StatePreview;
            CaptureListener = new CameraCaptureListener(this);
            SurfaceTextureListener = new Camera2SurfaceTextureListener(this);
            _stateListener = new PictureCameraStateListener(this);
        }

        #region Properties

        public bool IsPreviewing { get; set; }
        public Java.IO.File File { get; set; }
        public Handler BackgroundHandler { get; set; }
        public CameraDevice Camera { get; set; }
        public Semaphore CameraLock { get; set; }
        public TextureView CameraTexture { get; set; }
        public CaptureRequest.Builder Builder { get; set; }
        public CameraCaptureSession CaptureSession { get; set; }
        public CaptureRequest CaptureRequest { get; set; }
        public CameraCaptureListener CaptureListener { get; set; }
        public Activity Activity { get; set; }
        public EnumCameraState State { get; set; }
        public Camera2SurfaceTextureListener SurfaceTextureListener { get; set; }

        #endregion

        #region Public Methods

        public void Init(Activity activity, TextureView texture)
        {
            Activity = activity;
            CameraTexture = texture;
        }

        public void StartNextActivity(Type activityType)
        {
            var intent = new Intent();
            intent.SetClass(Android.App.Application.Context, activityType);
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        /// <summary>
        /// Picks the front camera and its sizes, then opens it. CameraLock is held until
        /// PictureCameraStateListener reports back, so CloseCamera waits for an open under way.
        /// </summary>
        public void OpenCamera(int width, int height)
        {
            var manager = (CameraManager)Activity.GetSystemService(Context.CameraService);
            SetUpCameraOutputs(manager, width, height);
            if (_cameraId == null)
            {
                Log.Error(nameof(PictureService), "The device has no front camera.");
                return;
            }
            ConfigureTransformation(width, height);

            if (!CameraLock.TryAcquire(2500, TimeUnit.Milliseconds))
            {
                throw new Java.Lang.RuntimeException("Time out waiting to lock camera opening.");
            }
            manager.OpenCamera(_cameraId, _stateListener, BackgroundHandler);
        }

        public void CloseCamera()
        {
            CameraLock.Acquire();
            try
            {
                CaptureSession?.Close();
                CaptureSession = null;
                Camera?.Close();
                Camera = null;
                _imageReader?.Close();
                _imageReader = null;
                IsPreviewing = false;
            }
            finally
            {
                CameraLock.Release();
            }
        }

        /// <summary>
        /// One session feeds both the preview texture and the still-picture reader; the preview
        /// starts once the session is configured.
        /// </summary>
        public void CreateCameraPreviewSession()
        {
            var texture = CameraTexture.SurfaceTexture;
            texture.SetDefaultBufferSize(_previewSize.Width, _previewSize.Height);
            var surface = new Surface(texture);

            Builder = Camera.CreateCaptureRequest(CameraTemplate.Preview);
            Builder.AddTarget(surface);
            Camera.CreateCaptureSession(new List<Surface> { surface, _imageReader.Surface },
                new PreviewSessionListener(this), BackgroundHandler);
        }

        public StreamConfigurationMap GetConfigurationMap(Context context, string cameraId)
        {
            var manager = (CameraManager)context.GetSystemService(Context.CameraService);
            return (StreamConfigurationMap)manager.GetCameraCharacteristics(cameraId).Get(CameraCharacteristics.ScalerStreamConfigurationMap);
        }

        /// <summary>
        /// Fits the preview buffer to the view. In landscape the buffer is turned and scaled to
        /// fill the view; upside down it is turned half way round.
        /// </summary>
        public void ConfigureTransformation(int width, int height)
        {
            if (CameraTexture == null || _previewSize == null)
            {
                return;
            }
            var rotation = (int)GetDisplayRotation();
            var matrix = new Matrix();
            var viewRect = new RectF(0, 0, width, height);
            var bufferRect = new RectF(0, 0, _previewSize.Height, _previewSize.Width);
            var centerX = viewRect.CenterX();
            var centerY = viewRect.CenterY();

            if (rotation == (int)SurfaceOrientation.Rotation90 || rotation == (int)SurfaceOrientation.Rotation270)
            {
                bufferRect.Offset(centerX - bufferRect.CenterX(), centerY - bufferRect.CenterY());
                matrix.SetRectToRect(viewRect, bufferRect, Matrix.ScaleToFit.Fill);
                var scale = Math.Max((float)height / _previewSize.Height, (float)width / _previewSize.Width);
                matrix.PostScale(scale, scale, centerX, centerY);
                matrix.PostRotate(90 * (rotation - 2), centerX, centerY);
            }
            else if (rotation == (int)SurfaceOrientation.Rotation180)
            {
                matrix.PostRotate(180, centerX, centerY);
            }
            CameraTexture.SetTransform(matrix);
        }

        /// <summary>
        /// The state is set first, also for a result without a focus state, so later results
        /// start no second capture. The picture goes to the reader; focus is unlocked when the
        /// capture completes.
        /// </summary>
        public void CaptureStillPicture()
        {
            State = EnumCameraState.StatePictureTaken;
            var session = CaptureSession;
            if (Camera == null || session == null)
            {
                return;
            }

            var stillBuilder = Camera.CreateCaptureRequest(CameraTemplate.StillCapture);
            stillBuilder.AddTarget(_imageReader.Surface);
            stillBuilder.Set(CaptureRequest.ControlAfMode, (int)ControlAFMode.ContinuousPicture);
            stillBuilder.Set(CaptureRequest.JpegOrientation, _jpegOrientation);

            session.StopRepeating();
            session.AbortCaptures();
            session.Capture(stillBuilder.Build(), new CameraCaptureStillPictureSessionCallback(this), BackgroundHandler);
        }

        /// <summary>
        /// Asks the camera to meter exposure before the still; CameraCaptureListener waits for it.
        /// </summary>
        public void RunPrecaptureSequence()
        {
            Builder.Set(CaptureRequest.ControlAePrecaptureTrigger, (int)ControlAEPrecaptureTrigger.Start);
            State = EnumCameraState.StateWaitingPrecapture;
            CaptureSession.Capture(Builder.Build(), CaptureListener, BackgroundHandler);
        }

        /// <summary>
        /// Releases the focus lock and returns to the preview. Skipped while the camera is being
        /// opened or closed: a closed camera has nothing to unlock.
        /// </summary>
        public void UnlockFocus()
        {
            if (!CameraLock.TryAcquire())
            {
                return;
            }
            try
            {
                if (CaptureSession == null)
                {
                    return;
                }
                Builder.Set(CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Cancel);
                Builder.Set(CaptureRequest.ControlAePrecaptureTrigger, (int)ControlAEPrecaptureTrigger.Idle);
                CaptureSession.Capture(Builder.Build(), CaptureListener, BackgroundHandler);
                State = EnumCameraState.StatePreview;
                CaptureSession.SetRepeatingRequest(CaptureRequest, CaptureListener, BackgroundHandler);
            }
            finally
            {
                CameraLock.Release();
            }
        }

        public void StartBackgroundThread()
        {
            _backgroundThread = new HandlerThread("CameraBackground");
            _backgroundThread.Start();
            BackgroundHandler = new Handler(_backgroundThread.Looper);
        }

        /// <summary>
        /// Starts the capture by locking focus; CameraCaptureListener carries it on from the
        /// results. Nothing happens before the preview runs.
        /// </summary>
        public void TakePicture()
        {
            if (CaptureSession == null)
            {
                return;
            }
            Builder.Set(CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Start);
            State = EnumCameraState.StateWaitingLock;
            CaptureSession.Capture(Builder.Build(), CaptureListener, BackgroundHandler);
        }

        /// <summary>
        /// QuitSafely lets the messages already queued run, so a picture being saved is written
        /// before the thread ends.
        /// </summary>
        public void StopBackgroundThread()
        {
            if (_backgroundThread == null)
            {
                return;
            }
            _backgroundThread.QuitSafely();
            _backgroundThread.Join();
            _backgroundThread = null;
            BackgroundHandler = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Finds the front camera, makes the reader for its largest JPEG size writing
        /// App.PicturePath/App.FileName.jpg, and chooses the preview size.
        /// </summary>
        private void SetUpCameraOutputs(CameraManager manager, int width, int height)
        {
            _cameraId = null;
            foreach (var cameraId in manager.GetCameraIdList())
            {
                var characteristics = manager.GetCameraCharacteristics(cameraId);
                if ((int)characteristics.Get(CameraCharacteristics.LensFacing) == (int)LensFacing.Front)
                {
                    _cameraId = cameraId;
                    _sensorOrientation = (int)characteristics.Get(CameraCharacteristics.SensorOrientation);
                    break;
                }
            }
            if (_cameraId == null)
            {
                return;
            }

            var rotation = (int)GetDisplayRotation();
            // The front lens is mirrored, so the display's rotation adds to the sensor's.
            _jpegOrientation = (_sensorOrientation + rotation * 90) % 360;

            var map = GetConfigurationMap(Activity, _cameraId);
            var comparer = new CompareSizesByArea();
            var largest = map.GetOutputSizes((int)ImageFormatType.Jpeg).Aggregate((a, b) => comparer.Compare(a, b) >= 0 ? a : b);

            _imageReader = ImageReader.NewInstance(largest.Width, largest.Height, ImageFormatType.Jpeg, 2);
            File = new Java.IO.File(App.PicturePath + "/" + App.FileName + ".jpg");
            _imageReader.SetOnImageAvailableListener(new ImageAvailableListener(File, this), BackgroundHandler);

            // A view turned against the sensor (portrait on a landscape sensor) is compared by its
            // swapped size.
            var swapped = (rotation % 2 == 0) == (_sensorOrientation % 180 == 90);
            var viewWidth = swapped ? height : width;
            var viewHeight = swapped ? width : height;

            // The preview keeps the picture's shape when it can: the smallest such size covering
            // the view, else the largest.
            var sizes = map.GetOutputSizes(Java.Lang.Class.FromType(typeof(SurfaceTexture))).ToList();
            var sameShape = sizes.Where(s => (long)s.Width * largest.Height == (long)s.Height * largest.Width).ToList();
            if (sameShape.Count == 0)
            {
                sameShape = sizes;
            }
            var covering = sameShape.Where(s => s.Width >= viewWidth && s.Height >= viewHeight).ToList();
            _previewSize = covering.Count > 0
                ? covering.Aggregate((a, b) => comparer.Compare(a, b) <= 0 ? a : b)
                : sameShape.Aggregate((a, b) => comparer.Compare(a, b) >= 0 ? a : b);
        }

        private SurfaceOrientation GetDisplayRotation()
        {
            return Activity.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay.Rotation;
        }

        /// <summary>
        /// Starts the repeating preview once the session is ready, unless the camera was closed
        /// meanwhile.
        /// </summary>
        private class PreviewSessionListener : CameraCaptureSession.StateCallback
        {
            private readonly PictureService _service;

            public PreviewSessionListener(PictureService service)
            {
                _service = service;
            }

            public override void OnConfigured(CameraCaptureSession session)
            {
                if (_service.Camera == null)
                {
                    return;
                }
                _service.CaptureSession = session;
                // Focus follows the scene continuously while previewing.
                _service.Builder.Set(CaptureRequest.ControlAfMode, (int)ControlAFMode.ContinuousPicture);
                _service.CaptureRequest = _service.Builder.Build();
                session.SetRepeatingRequest(_service.CaptureRequest, _service.CaptureListener, _service.BackgroundHandler);
                _service.IsPreviewing = true;
            }

            public override void OnConfigureFailed(CameraCaptureSession session)
            {
                Log.Error(nameof(PictureService), "The camera preview session could not be configured.");
            }
        }

        #endregion

        #region Fields

        private readonly PictureCameraStateListener _stateListener;
        private string _cameraId;
        private int _sensorOrientation;
        private int _jpegOrientation;
        private Size _previewSize;
        private ImageReader _imageReader;
        private HandlerThread _backgroundThread;

        #endregion
    }
}
