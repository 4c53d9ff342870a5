/*
 * Shows a live preview from the legacy Camera held by CameraService on this SurfaceView, and
 * either saves a JPEG still or records an MP4 with a MediaRecorder. The constructor opens the
 * camera and registers the view as its holder's callback. Android then calls SurfaceCreated, which
 * starts the preview on an open camera, and SurfaceChanged, which applies the preview size and
 * display orientation and, for a video view, prepares the recorder once. CameraService carries the
 * shared state: the camera, the window manager, the chosen Size and the IsPreviewing flag.
 * Recording can start only after that preparation, and StartRecording and StopRecording are paired
 * through a one-permit semaphore.
 */
using System;
using System.IO;

using Android.Content;
using Android.Hardware;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

using ElraTia.Droid.Activities;
using ElraTia.Droid.Extensions;
using ElraTia.Droid.Services;
using ElraTia.Includes.Classes;

using Display = Android.Views.Display;
using Surface = Android.Views.Surface;

namespace ElraTia.Droid.Customs.Views
{
    /// <summary>
    /// Registers events for the SurfaceHolder and has the hardware Camera setup
    /// </summary>
    public class CameraSurfaceView : SurfaceView, ISurfaceHolderCallback, Camera.IPictureCallback
    {
        /// <summary>
        /// Every method reaches the camera through this service, so a camera the service reopens is
        /// picked up on the next call.
        /// </summary>
        private readonly CameraService _cameraService;

        private ISurfaceHolder _holder;
        /// <summary>
        /// Created once per view and prepared only by SetupRecorder; StartRecording and
        /// StopRecording act on this same instance.
        /// </summary>
        private MediaRecorder _recorder;
        /// <summary>
        /// One permit: StartRecording takes it and StopRecording gives it back, so a second start
        /// while recording does nothing.
        /// </summary>
        private Java.Util.Concurrent.Semaphore _lock;

        /// <summary>
        /// Fixed at construction; when false, the recording calls return at once and SurfaceChanged
        /// never prepares the recorder.
        /// </summary>
        private bool _isVideo;

        #region Getters / Setters

        /// <summary>
        /// Set by SetupRecorder after Prepare returns; keeps SurfaceChanged, which runs on every
        /// surface change, from preparing the recorder twice.
        /// </summary>
        public bool MediaRecorderSetup { get; set; }

        public CameraSurfaceView(Context context, CameraService cameraService, bool isVideo) : base(context)
        {
            _isVideo = isVideo;
            _recorder = new MediaRecorder();
            _lock = new Java.Util.Concurrent.Semaphore(1);
            _cameraService = cameraService;

            // A camera the service still holds, say from an earlier view, is released first so
            // OpenCamera can open it again for this view.
            if (_cameraService.Camera != null)
            {
                _cameraService.ReleaseCamera();
            }

            // Looked up once and kept on the service, since every rotation check reads
            // DefaultDisplay from it.
            if (_cameraService.WindowManager == null)
            {
                _cameraService.WindowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            }

            _cameraService.OpenCamera();

            _holder = Holder;
            // From here Android drives SurfaceCreated, SurfaceChanged and SurfaceDestroyed on this
            // view.
            _holder.AddCallback(this);
        }

        public void TakePicture()
        {
            // With null shutter and raw callbacks, only the JPEG callback fires, handing the
            // encoded bytes to OnPictureTaken.
            _cameraService.Camera.TakePicture(null, null, this);
        }

        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
        {
            // A camera the service has released is reopened and its preview restarted here,
            // because SurfaceCreated starts a preview only on an already open camera.
            if (_cameraService.Camera == null)
            {
                _cameraService.OpenCamera();
                _cameraService.Camera.SetPreviewDisplay(holder);
                _cameraService.Camera.StartPreview();
            }

            var parameters = _cameraService.Camera.GetParameters();

            // The preview size is the service's Size, one the camera supports; without one the
            // camera keeps its own.
            if (_cameraService.Size != null)
            {
                parameters.SetPreviewSize(_cameraService.Size.Width, _cameraService.Size.Height);
            }

            this.RequestLayout();

            // Set directly on the camera rather than through the parameters, so the rotation
            // applies even if SetParameters below throws; Rotation0 gives 90 degrees, Rotation90
            // gives 0.
            switch (_cameraService.WindowManager.DefaultDisplay.Rotation)
            {
                case SurfaceOrientation.Rotation0:
                    _cameraService.Camera.SetDisplayOrientation(90);
                    break;
                case SurfaceOrientation.Rotation90:
                    _cameraService.Camera.SetDisplayOrientation(0);
                    break;
                case SurfaceOrientation.Rotation180:
                    _cameraService.Camera.SetDisplayOrientation(270);
                    break;
                case SurfaceOrientation.Rotation270:
                    _cameraService.Camera.SetDisplayOrientation(180);
                    break;
            }

            try
            {
                // The preview size reaches the camera only here; if the camera rejects the
                // parameters, recorder setup is skipped and the exception is only logged.
                _cameraService.Camera.SetParameters(parameters);

                // Prepares the recorder on the first surface change of a video view; later changes
                // skip it once MediaRecorderSetup is true.
                if (_isVideo && !MediaRecorderSetup)
                {
                    SetupRecorder();
                }
            }
            catch (Exception e)
            {
                Log.Error("    Error: {0}", e.Message);
            }

            // Runs after the try block, so it ends up true even when setup failed or SetupRecorder
            // cleared it.
            _cameraService.IsPreviewing = true;
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            try
            {
                if (_cameraService.Camera != null)
                {
                    _cameraService.Camera.SetPreviewDisplay(holder);
                    _cameraService.Camera.StartPreview();
                    // Face detection starts together with the preview once the surface exists; any
                    // failure here is only logged.
                    _cameraService.Camera.StartFaceDetection();
                }
            }
            catch (Exception e)
            {
                Log.Error("    Error: {0}", e.Message);
            }
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            // Only the preview stops; the camera stays open in the service, and the next
            // SurfaceCreated restarts the preview on it.
            _cameraService.Camera?.StopPreview();
        }

        public void OnPictureTaken(byte[] data, Camera camera)
        {
            // With a null buffer nothing is saved and no activity starts.
            if (data != null)
            {
                // The path depends on App.PicturePath and App.FileName being set; WriteAllBytes
                // replaces an existing file of that name.
                File.WriteAllBytes(
                    $"{App.PicturePath}/{App.FileName}.jpg",
                    data
                );
                // Started only after the write returns, so the confirm screen finds the saved
                // file.
                _cameraService.StartNextActivity(typeof(PictureConfirmActivity));
            }
        }

        public void StartRecording()
        {
            if (!_isVideo)
            {
                return;
            }

            // TryAcquire returns at once: while the permit is taken, as during a recording, the
            // call is ignored instead of starting the recorder again.
            if (_lock.TryAcquire())
            {
                _recorder.Start();
            }
        }

        public void StopRecording()
        {
            if (!_isVideo)
            {
                return;
            }

            // The permit comes back only after the recorder has stopped; a Stop that throws leaves
            // it held.
            _recorder.Stop();
            _lock.Release();
        }
        #endregion

        private void SetupRecorder()
        {
            // Finds the front camera's id, through Camera.GetCameraInfo before API 21 and through
            // Camera2's CameraManager from 21 on; the id selects the CamcorderProfile below.
            var id = Build.VERSION.SdkInt.IsLowerThanVersion21()
                             ? GetCameraIdVersion20Down(CameraFacing.Front)
                             : GetCameraIdVersion21Up(Context, Android.Hardware.Camera2.LensFacing.Front);

            // Without a front camera nothing is set up and MediaRecorderSetup stays false, so the
            // next SurfaceChanged tries again.
            if (!id.HasValue)
            {
                return;
            }

            var display = _cameraService.WindowManager.DefaultDisplay;

            // Unlock hands the camera to MediaRecorder, which needs it unlocked before SetCamera.
            // The preview keeps the rotation SurfaceChanged applied.
            _cameraService.Camera.Lock();
            _cameraService.Camera.Unlock();
            _recorder.SetCamera(_cameraService.Camera);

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

            // Both sources must be set before SetProfile, which sets the output format and
            // encoders from the profile.
            _recorder.SetVideoSource(VideoSource.Camera);
            _recorder.SetAudioSource(AudioSource.Mic);
            // Like the picture path, this needs App.VideoPath and App.FileName set.
            _recorder.SetOutputFile($"{App.VideoPath}/{App.FileName}.mp4");

            // The 720p profile is looked up for the front camera's id, not for the camera the
            // service opened.
            var profile = CamcorderProfile.Get(id.Value, CamcorderQuality.Q720p);

            // The profile sets the output format, which must come before any encoder.
            _recorder.SetProfile(profile);
            _recorder.SetVideoEncoder(VideoEncoder.H264);
            _recorder.SetPreviewDisplay(Holder.Surface);
            // The limit is in milliseconds: 90000 ms is 90 seconds of recording.
            _recorder.SetMaxDuration(90000);
            // Prepare comes last; an exception here reaches SurfaceChanged's catch and leaves
            // MediaRecorderSetup false.
            _recorder.Prepare();

            _cameraService.IsPreviewing = false;
            MediaRecorderSetup = true;
        }

        #region Camera Info Methods

        /// <summary>
        /// Returns the index of the first camera whose Facing matches, reusing one CameraInfo for
        /// every query; null when none matches or there are no cameras.
        /// </summary>
        private int? GetCameraIdVersion20Down(CameraFacing facing)
        {
            var info = new Camera.CameraInfo();

            for (var index = 0; index < Camera.NumberOfCameras; index++)
            {
                Camera.GetCameraInfo(index, info);

                if (info.Facing == facing)
                {
                    return index;
                }
            }

            return null;
        }

        /// <summary>
        /// The same lookup through Camera2: returns the first listed camera whose lens facing
        /// equals the requested value, or null.
        /// </summary>
        private int? GetCameraIdVersion21Up(Context context, Android.Hardware.Camera2.LensFacing facing)
        {
            var manager = (Android.Hardware.Camera2.CameraManager)context.GetSystemService(Context.CameraService);
            var cameraIdList = manager.GetCameraIdList();

            foreach (var cameraId in cameraIdList)
            {
                var characteristics = manager.GetCameraCharacteristics(cameraId);

                // The characteristic comes back as a boxed Java Integer and is compared with the
                // enum's numeric value.
                if (((Java.Lang.Integer)characteristics.Get(Android.Hardware.Camera2.CameraCharacteristics.LensFacing)).IntValue() ==
                    (int)facing)
                {
                    // Camera2 ids are strings; int.Parse turns the match into the integer id
                    // CamcorderProfile.Get takes, and throws FormatException for a non-numeric id.
                    return int.Parse(cameraId);
                }
            }

            return null;
        }
        #endregion
    }
}
