/*
 * Shows a camera preview and takes one picture for the upload named by App.FileName. On creation
 * it marks that upload's status as TakingPicture. It then picks the legacy Camera path or the
 * Camera2 service, depending on whether the device's camera is reported as legacy or limited. Only
 * one of the two service fields is set, and the lifecycle and capture methods branch on _isLegacy.
 * OnResume opens the camera at once if the texture is ready and otherwise installs a surface
 * listener, and OnPause closes it. On the legacy path, tapping the ring delivers JPEG bytes to
 * OnPictureTaken, which writes them under App.PicturePath.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Views;

using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Hardware;
using AndroidX.Core.App;
using Unity;
using ElraTia.Droid.Customs.Views;
using ElraTia.Droid.Extensions;
using ElraTia.Droid.Listeners;
using ElraTia.Droid.Services;
using ElraTia.Droid.Services.Interfaces;
using ElraTia.Enums;
using ElraTia.Gateways;
using Build = Android.OS.Build;
using Camera = Android.Hardware.Camera;
using ElraTia.Includes.Classes;
using Microsoft.AppCenter.Analytics;

namespace ElraTia.Droid.Activities

{
    [Activity(Label = "", Theme = "@style/CameraPreview", MainLauncher = false, ScreenOrientation = ScreenOrientation.Landscape)]
    // Camera view for taking pictures.
    public class PictureActivity : Activity, ActivityCompat.IOnRequestPermissionsResultCallback, Camera.IPictureCallback
    {
        #region Private Variables and Events

        // Services
        private UploadGateway _uploadGateway;
        /// <summary>
        /// Camera2 service, assigned only when the camera is not legacy. OnResume uses ?. only for
        /// StartBackgroundThread; the other calls rely on the _isLegacy branch.
        /// </summary>
        private IPictureService _pictureCamera2;
        /// <summary>
        /// Legacy Camera service, assigned only when _isLegacy is true.
        /// </summary>
        private PictureServiceCamera1 _pictureCamera1;
        private IAndroidDeviceService _androidService;
        // Customs
        private FaceOvalView _faceOvalView;
        private RingProgressBarView _ringProgressBarView;
        private ImageButton _btnBack;
        private TextureView _pictureTextureView;
        
        // Bools
        private bool _isLegacy;
        private bool _onResumeJustRan;
        private FrameLayout _pictureFrameLayout;
        
        #endregion
        #region Public Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Analytics.TrackEvent("Picture Activity");
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();
            SetContentView(Resource.Layout.activity_picture);

            FindViews();
            HandleEvents();

            _androidService = App.Container.Resolve(typeof(AndroidDeviceService)) as AndroidDeviceService;
            _uploadGateway = App.Container.Resolve(typeof(UploadGateway)) as UploadGateway;
            DetermineLegacyAndroid();

            Analytics.TrackEvent("Getting Picture from Database and updating process status to TakingPicture.");
            // App.FileName must already name a stored upload; its row is fetched and set to
            // TakingPicture before the camera is opened.
            var upload = _uploadGateway.GetUpload(App.FileName, Database.Connection);

            upload.ProcessStatus = EnumProcessStatus.TakingPicture;
            _uploadGateway.Update(upload, Database.Connection);
        }

        // Starts the camera process
        protected override void OnResume()
        {
            base.OnResume();
            _ringProgressBarView.Clickable = true;
            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();
            // Started before the camera is opened below and stopped in OnPause. The ?. skips it on
            // the legacy path, where _pictureCamera2 is never assigned.
            _pictureCamera2?.StartBackgroundThread();
            _onResumeJustRan = true;

            // If the texture's surface already exists, as when resuming after OnPause, the camera
            // opens now at the texture's size. Otherwise the matching surface-texture listener is
            // given the same service.
            if (_pictureTextureView.IsAvailable)
            {
                if (_isLegacy)
                {
                    _pictureCamera1.OpenCamera(_pictureTextureView.Width, _pictureTextureView.Height);
                    _pictureCamera1.StartPreview();
                }
                else
                {
                    _pictureCamera2.OpenCamera(_pictureTextureView.Width, _pictureTextureView.Height);
                }
            }
            else
            {
                if (_isLegacy)
                {
                    _pictureTextureView.SurfaceTextureListener =
                        new PictureCamera1SurfaceTextureListener(_pictureCamera1);
                }
                else
                {
                    _pictureTextureView.SurfaceTextureListener = new Camera2SurfaceTextureListener(_pictureCamera2);
                }
            }

            // Resets the ring to filled with progress 360, the same state OnRestart sets.
            _ringProgressBarView.FillCircle = true;
            _ringProgressBarView.Progress = 360;

        }

        // Pauses the camera
        protected override void OnPause()
        {
            // Re-enables the ring, so a capture interrupted by leaving the screen does not leave
            // it unclickable.
            _ringProgressBarView.Clickable = true;
            if (_isLegacy)
            {
                _pictureCamera1.CloseCamera();
            }
            else
            {
                // The camera is closed before its background thread is stopped, the reverse of
                // OnResume's order.
                _pictureCamera2.CloseCamera();
                _pictureCamera2.StopBackgroundThread();
            }

            base.OnPause();
        }

        protected override void OnRestart()
        {
            // OnRestart is followed by OnStart and OnResume, so the camera closed here is opened
            // again in OnResume.
            base.OnRestart();
            _ringProgressBarView.Clickable = true;
            _ringProgressBarView.FillCircle = true;
            _ringProgressBarView.Progress = 360;
            if (_isLegacy)
            {
                _pictureCamera1.CloseCamera();
            }
            else
            {
                _pictureCamera2.CloseCamera();
            }
        }

        #region Handlers

        // Invoked when the capture button is clicked
        private void RingProgressBarClicked(object sender, System.EventArgs eventArgs)
        {
            // Disabled first so a second tap cannot request another capture; OnResume, OnPause,
            // OnRestart and Back re-enable it.
            _ringProgressBarView.Clickable = false;
            Analytics.TrackEvent("Picture Button Clicked");
            if (_isLegacy)
            {
                // Only the JPEG callback is given (shutter and raw are null), so the image bytes
                // arrive in OnPictureTaken on this activity.
                _pictureCamera1.GetCamera().TakePicture(null, null, this);
            }
            else
            {
                _pictureCamera2.TakePicture();
            }
        }
        // Invoked when back is clicked
        private void BackClicked(object sender, System.EventArgs eventArgs)
        {
            _ringProgressBarView.Clickable = true;
            Finish();
        }

        #endregion
        #endregion
        #region Private Methods

        private void FindViews()
        {
            _faceOvalView = FindViewById<FaceOvalView>(Resource.Id.faceOvalView);
            _pictureTextureView = FindViewById<TextureView>(Resource.Id.pictureTextureView);
            _ringProgressBarView = FindViewById<RingProgressBarView>(Resource.Id.ringProgressBarView);
            _pictureFrameLayout = FindViewById<FrameLayout>(Resource.Id.pictureFrameLayout);
            _ringProgressBarView.FillCircle = true;
            _btnBack = FindViewById<ImageButton>(Resource.Id.btnBack);

            // Only a right swipe acts, finishing like Back does; the left, up and down handlers
            // are registered but empty.
            var swipeListener = new SwipeListener(this);

            swipeListener.SwipeRight +=
                new OnSwipeRight(() => { Finish(); });
            swipeListener.SwipeLeft +=
                new OnSwipeLeft(() => { });
            swipeListener.SwipeUp +=
                new OnSwipeUp(() => { });
            swipeListener.SwipeDown +=
                new OnSwipeDown(() => { });

            _pictureFrameLayout.SetOnTouchListener(swipeListener);
        }

        private void HandleEvents()
        {
            _ringProgressBarView.Click += RingProgressBarClicked;
            _ringProgressBarView.Clickable = true;
            _btnBack.Click += BackClicked;
        }

        // Checks to see what camera is on the device. 
        private void DetermineLegacyAndroid()
        {
            // cameraId is nullable and read with .Value, so this step needs the device service to
            // find a camera id.
            var cameraId = _androidService.GetCameraId(this);
            _isLegacy = _androidService.IsLegacyOrLimited(cameraId.Value, this);

            if (_isLegacy)
            {
                _pictureCamera1 = new PictureServiceCamera1();
                _pictureCamera1.Init(this, _pictureTextureView);
            }
            else
            {
                // Unlike the legacy service, which is created with new, the Camera2 service comes
                // from the container and also receives the texture through CameraTexture as well
                // as Init.
                _pictureCamera2 = App.Container.Resolve(typeof(PictureService)) as PictureService;
                _pictureCamera2.Init(this, _pictureTextureView);
                _pictureCamera2.CameraTexture = _pictureTextureView;
            }



        }

        #endregion
        // Takes the picture and Saves it to the picture path.
        public void OnPictureTaken(byte[] data, Camera camera)
        {
            // Null data writes no file and starts nothing, leaving the ring disabled until the
            // activity resumes or Back is pressed.
            if (data != null)
            {
                Analytics.TrackEvent("Saving picture to local storage.", new Dictionary<string, string> { { "FileName", App.FileName } });
                // The path is PicturePath, a slash, then FileName with ".jpg", so /x/Pictures and
                // abc give /x/Pictures/abc.jpg. WriteAllBytes overwrites any existing file with
                // that name.
                System.IO.File.WriteAllBytes(App.PicturePath + "/" + App.FileName + ".jpg", data);
                _pictureCamera1.StartNextActivity();
            }
        }
    }
}
