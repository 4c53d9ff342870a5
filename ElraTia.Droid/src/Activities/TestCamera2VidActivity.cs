/*
 * Test screen for recording video with VideoServiceCamera1. The service is initialised with this
 * activity, the texture view and the device service. On each resume it starts the service's
 * background thread and then either opens the camera and starts the preview at once, when the
 * texture already exists, or hands that job to a VideoSurfaceTextureListener. The ring button
 * toggles recording, and _recording tracks which call comes next.
 */
using System;
using Android.App;
using Android.Views;
using ElraTia.Droid.Customs.Views;
using ElraTia.Droid.Listeners;
using ElraTia.Droid.Services;
using ElraTia.Droid.Services.Interfaces;
using Unity;

namespace ElraTia.Droid.Activities
{
    [Activity(Label = "", Theme = "@style/CameraPreview", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TestCamera2VidActivity : Activity
    {
        private IVideoService _videoService;
        private IAndroidDeviceService _androidDeviceService;
        private RingProgressBarView _progressButton;
        /// <summary>
        /// False on creation and flipped after every tap. Resuming does not reset it, so the next
        /// tap follows on from the last one.
        /// </summary>
        private bool _recording;
        private TextureView _view;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.Hide();
            SetContentView(Resource.Layout.testCamera2Vid);

            _videoService = App.Container.Resolve(typeof(VideoServiceCamera1)) as VideoServiceCamera1;
            _androidDeviceService = App.Container.Resolve(typeof(AndroidDeviceService)) as AndroidDeviceService;

            _view = FindViewById<TextureView>(Resource.Id.videoView);
            _videoService.Init(this, this, _view, _androidDeviceService);

            _progressButton = FindViewById<RingProgressBarView>(Resource.Id.rpbvDefinedVideo);
            _progressButton.FillCircle = true;
            _progressButton.Click += ProgressButtonOnClick;
        }

        protected override void OnResume()
        {
            base.OnResume();
            _videoService.StartBackgroundThread();

            // When the surface already exists, the camera opens at the view's current size. The
            // early return skips installing the listener.
            if (_view.IsAvailable)
            {
                _videoService.OpenCamera(_view.Width, _view.Height);
                _videoService.StartPreview();
                _progressButton.FillCircle = true;
                return;
            }

            // Otherwise the camera work is left to a VideoSurfaceTextureListener wrapped around
            // the same service.
            _view.SurfaceTextureListener = new VideoSurfaceTextureListener(_videoService);
        }

        private void ProgressButtonOnClick(object sender, EventArgs e)
        {
            if (_recording)
            {
                _videoService.StopRecording();
            }
            else
            {
                _progressButton.Start();
                _videoService.StartRecording();
            }

            // Flipped after either branch, so taps alternate: the first (false) starts recording
            // and sets true, the second stops it and sets false.
            _recording = !_recording;
        }
    }
}
