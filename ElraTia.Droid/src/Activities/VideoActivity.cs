/*
 * Records the video for the upload named by App.FileName. On creation it marks that row
 * RecordingVideo, binds VideoServiceCamera1 to the texture view, and wires the ring button, the
 * back button, a right swipe and a call-state listener. Each resume refills the ring, shows the
 * hint and back button, clears _recording, stops any timer and opens the camera, either at once or
 * through a surface listener. A tap starts recording with a 90-second timer; a second tap or the
 * timer stops it and opens VideoConfirmActivity. Taps within one second of the last accepted tap
 * are ignored.
 */
using System;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using Unity;
using ElraTia.Droid.Customs.Views;
using ElraTia.Droid.Listeners;
using ElraTia.Droid.Services;
using ElraTia.Droid.Services.Interfaces;
using ElraTia.Enums;
using ElraTia.Gateways;
using ElraTia.Droid.Extensions;

namespace ElraTia.Droid.Activities
{
    [Activity(Label = "", Theme = "@style/CameraPreview", ScreenOrientation = ScreenOrientation.Portrait)]
    public class VideoActivity : Activity
    {
        private UploadGateway _uploadGateway;
        private RingProgressBarView _ringProgressBarView;
        private ImageButton _btnBack;
        private FrameLayout _videoFrameLayout;
        private TextView _videoToast;

        /// <summary>
        /// True from a start tap until a stop tap or the next resume. The right-swipe handler
        /// checks it so the screen cannot close mid-recording.
        /// </summary>
        private bool _recording;
        private Timer _timer;
        private IVideoService _videoService;
        private IAndroidDeviceService _androidDeviceService;
        private TextureView _videoTexture;
        private CallStateListener _listener;
        /// <summary>
        /// ElapsedRealtime in milliseconds of the last accepted tap. It starts at 0, so the first
        /// tap passes because the clock already reads far more than 1000.
        /// </summary>
        private long _recordLastClickTime;
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            Analytics.TrackEvent("Video Activity");
            ActionBar.Hide();
            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();
            SetupWindowFeatures();
            SetContentView(Resource.Layout.activity_video);

            _uploadGateway = App.Container.Resolve(typeof(UploadGateway)) as UploadGateway;
            _videoService = App.Container.Resolve(typeof(VideoServiceCamera1)) as VideoServiceCamera1;
            _androidDeviceService = App.Container.Resolve(typeof(AndroidDeviceService)) as AndroidDeviceService;

            Analytics.TrackEvent("Getting Video from Database and updating process status to RecordingVideo.");
            // Used without a null check, so the upload row for App.FileName must already exist.
            var upload = _uploadGateway.GetUpload(App.FileName, Database.Connection);
            upload.ProcessStatus = EnumProcessStatus.RecordingVideo;
            _uploadGateway.Update(upload, Database.Connection);


            _videoTexture = FindViewById<TextureView>(Resource.Id.svideoTextureView);
            _videoFrameLayout = FindViewById<FrameLayout>(Resource.Id.videoFrameLayout);
            var swipeListener = new SwipeListener(this);
            // A right swipe leaves only while idle. The other three directions get empty handlers.
            swipeListener.SwipeRight += () =>
            {
                if (!_recording)
                {
                    Finish();
                }
            };
            swipeListener.SwipeLeft += () => { };
            swipeListener.SwipeUp += () => { };
            swipeListener.SwipeDown += () => { };

            _videoFrameLayout.SetOnTouchListener(swipeListener);

            _videoService.Init(this, this, _videoTexture, _androidDeviceService);
            _ringProgressBarView = FindViewById<RingProgressBarView>(Resource.Id.rpbvDefinedRecord);
            _ringProgressBarView.Click += RingProgressBarClicked;
            _btnBack = FindViewById<ImageButton>(Resource.Id.btn_activity_video_back);
            _btnBack.Click += BackClicked;

            _videoToast = FindViewById<TextView>(Resource.Id.tv_videoToast);

            // The listener receives this activity and the video service.
            _listener = new CallStateListener(this, _videoService);
            var manager = GetSystemService(TelephonyService) as TelephonyManager;
            // Registers with the telephony service for call-state changes only.
            manager.Listen(_listener, PhoneStateListenerFlags.CallState);
            base.OnCreate(savedInstanceState);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            // On coming back from a stopped state, for example from VideoConfirmActivity, the ring
            // is refilled and the camera closed. OnResume, which follows, reopens it.
            _ringProgressBarView.FillCircle = true;
            // Same value OnResume sets. A recording start resets Progress to 0.
            _ringProgressBarView.Progress = 360;
            _videoService.CloseCamera();
        }

        protected override void OnResume()
        {
            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();
            base.OnResume();

            _ringProgressBarView.FillCircle = true;
            _ringProgressBarView.Progress = 360;

            _ringProgressBarView.Invalidate();
            _videoToast.Visibility = ViewStates.Visible;
            _btnBack.Visibility = ViewStates.Visible;

            // We can't make assumptions here that the camera texture is already,
            // available because our only dependency was that we have the code ready.
            if (_videoTexture.IsAvailable)
            {
                // Add code to tell the service the correct size of the TextureView,
                // so it can figure out a nice size for the preview stream.
                _videoService.OpenCamera(_videoTexture.Width, _videoTexture.Height);
            }
            else
            {
                // The surface does not exist yet, so opening the camera is left to this listener.
                _videoTexture.SurfaceTextureListener =
                    new VideoSurfaceTextureListener(_videoService);
            }

            // Clears state left by a timer stop, since TimerOnElapsed does not reset _recording.
            // The ?. covers _timer being null before the first recording.
            _recording = false;
            _timer?.Stop();
        }

        private void RingProgressBarClicked(object sender, EventArgs eventArgs)
        {
            Analytics.TrackEvent("Video Button Clicked");

            // The analytics event above fires even for ignored taps. Example: a tap accepted at
            // 5000 ms, then taps at 5600 (600 < 1000, ignored) and 6200 (1200, accepted).
            if (SystemClock.ElapsedRealtime() - _recordLastClickTime < 1000)
            {
                return;
            }

            _recordLastClickTime = SystemClock.ElapsedRealtime();


            // Hidden on every accepted tap, start or stop. OnResume shows them again.
            _videoToast.Visibility = ViewStates.Invisible;
            _btnBack.Visibility = ViewStates.Invisible;

            if (_recording)
            {
                Analytics.TrackEvent("Stop Recording Video");
                _ringProgressBarView.Stop();
                _videoService.StopRecording();
                _timer.Stop();
                _recording = false;
                // Opened without Finish, so this activity stays underneath. OnRestart and OnResume
                // prepare it for a retake.
                StartActivity(typeof(VideoConfirmActivity));
                return;
            }

            Analytics.TrackEvent("Start Recording Video");
            // 90000 ms caps a recording at 90 seconds. A new Timer is made for each start.
            _timer = new Timer(90000);
            _timer.Elapsed += TimerOnElapsed;
            _videoService.StartRecording();
            _ringProgressBarView.Reset = true;
            _ringProgressBarView.Progress = 0;
            _ringProgressBarView.Invalidate();


            // The timer starts after StartRecording, so the 90 seconds count from the service
            // call.
            _timer.Start();
            _ringProgressBarView.Start();
            _recording = true;
        }

        private void SetupWindowFeatures()
        {
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            Window.AddFlags(WindowManagerFlags.Fullscreen);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn); // Keep the screen on during the registration
        }

        /// <summary>
        /// System.Timers raises Elapsed on a pool thread, so the stop is handed to the UI thread.
        /// Unlike the tap path, it leaves _recording true until the next resume.
        /// </summary>
        private void TimerOnElapsed(Object sender, ElapsedEventArgs elapsedEventArgs)
        {
            RunOnUiThread(() =>
            {
                _ringProgressBarView.Stop();
                _videoService.StopRecording();
                // System.Timers.Timer repeats by default, so without this Stop it would fire again
                // every 90 seconds.
                _timer.Stop();
                StartActivity(typeof(VideoConfirmActivity));
            });
        }

        private void BackClicked(Object sender, EventArgs eventArgs)
        {
            // The back button is hidden once a tap is accepted, so it is normally pressed only
            // before recording.
            Finish();
        }
    }
}
