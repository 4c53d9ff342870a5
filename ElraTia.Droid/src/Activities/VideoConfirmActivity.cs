/*
 * Lets the user review a just-recorded video, then either queue it for upload or delete it.
 * OnCreate embeds a PlaybackSurfaceView and writes the file's size onto the upload record found by
 * App.FileName. It then builds an UploadVideoAsyncTask from services resolved out of
 * App.Container. The button handlers share three flags: _canClick blocks repeated taps, while
 * _isPlaying and _isPauseVisible drive the pause overlay, and finished playback re-enables taps.
 * Save hands the task to GlobalUploadAsyncTask and opens ThankYouActivity. Trash and the back key
 * both lead to a confirmation dialog that deletes the file and resets the record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using Unity;
using ElraTia.Droid.Clients;
using ElraTia.Droid.Customs.Views;
using ElraTia.Droid.Extensions;
using ElraTia.Droid.Services;
using ElraTia.Gateways;
using ElraTia.Models;
using ElraTia.Services.Interfaces;

namespace ElraTia.Droid.Activities
{
    [Activity(Label = "", Theme = "@style/CameraPreview", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class VideoConfirmActivity : Activity
    {
        private FrameLayout _videoFrameLayout;
        private PlaybackSurfaceView _playbackView;

        private FrameLayout _frameLayoutVideoConfirm;
        private FrameLayout _frameLayoutPause;
        private ImageButton _btnSave;
        private ImageButton _btnTrash;
        private ImageButton _btnVideoPlay;
        private ImageButton _btnVideoPause;

        /// <summary>
        /// Flipped on each frame tap during playback; the delayed hide in VideoFrameLayoutClicked
        /// changes only the overlay's visibility, not this flag.
        /// </summary>
        private bool _isPauseVisible;
        private bool _isPlaying;
        /// <summary>
        /// Tap guard cleared when an action starts; set back by OnResume, a dialog's ok or cancel
        /// button, any tap on the video frame, or finished playback.
        /// </summary>
        private bool _canClick;

        private TusClient _client;
        private Upload _upload;
        private UploadVideoAsyncTask _uploadVideoTask;
        private DeviceService _deviceService;
        private UploadGateway _uploadGateway;

        public static IList<UploadVideoAsyncTask> _list;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();

            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();

            SetContentView(Resource.Layout.video_confirm);
            FindViews();
            HandleEvents();

            _playbackView = new PlaybackSurfaceView(this, _frameLayoutVideoConfirm);

            _videoFrameLayout.AddView(_playbackView);

            Analytics.TrackEvent("Updating VideoSize", new Dictionary<string, string>
            {
                {"FileName", App.FileName }
            });

            // Measures App.VideoPath/App.FileName.mp4 and stores its byte length on the upload
            // record before the task is built. FileInfo.Length throws FileNotFoundException if the
            // file is absent.
            _uploadGateway = App.Container.Resolve(typeof(UploadGateway)) as UploadGateway;
            _upload = _uploadGateway.GetUpload(App.FileName, Database.Connection);
            _upload.VideoSize = new FileInfo(App.VideoPath + "/" + App.FileName + ".mp4").Length;
            _uploadGateway.Update(_upload, Database.Connection);

            _deviceService = App.Container.Resolve(typeof(DeviceService)) as DeviceService;
            _client = App.Container.Resolve(typeof(TusClient)) as TusClient;
            // Built on each creation of the activity and handed to GlobalUploadAsyncTask only in
            // SaveVideoButtonClicked.
            _uploadVideoTask = new UploadVideoAsyncTask(_client, _deviceService, _upload, _uploadGateway);
        }

        private void HandleEvents()
        {
            _videoFrameLayout.Click += VideoFrameLayoutClicked;
            _btnVideoPlay.Click += PlayVideoButtonClicked;
            _btnSave.Click += SaveVideoButtonClicked;
            _btnTrash.Click += TrashVideoButtonClicked;
            _btnVideoPause.Click += PauseVideoButtonClicked;
        }

        private void FindViews()
        {
            _videoFrameLayout = FindViewById<FrameLayout>(Resource.Id.videoFrameLayout);
            _frameLayoutVideoConfirm = FindViewById<FrameLayout>(Resource.Id.frameLayoutVideoConfirm);
            _frameLayoutVideoConfirm.SetBackgroundColor(Color.White);
            // Alpha 125 out of 255 leaves the white overlay roughly half transparent over the
            // video.
            _frameLayoutVideoConfirm.Background.Alpha = 125;

            _btnVideoPlay = FindViewById<ImageButton>(Resource.Id.btnVideoPlay);
            _btnSave = FindViewById<ImageButton>(Resource.Id.btnSave);
            _btnTrash = FindViewById<ImageButton>(Resource.Id.btnTrash);

            _frameLayoutPause = FindViewById<FrameLayout>(Resource.Id.frameLayoutPause);
            // Starts hidden; only a tap on the video frame during playback shows it.
            _frameLayoutPause.Visibility = ViewStates.Invisible;
            _btnVideoPause = FindViewById<ImageButton>(Resource.Id.btnVideoPause);
        }

        /// <summary>
        /// Each return to the foreground resets the guard and playback flags and shows the confirm
        /// overlay again, so the buttons work after coming back from another activity.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            _canClick = true;
            _isPauseVisible = false;
            _isPlaying = false;

            _frameLayoutVideoConfirm.Visibility = ViewStates.Visible;
            _frameLayoutPause.Visibility = ViewStates.Invisible;
        }

        public override void OnBackPressed()
        {
            // Back never leaves directly: it asks about deletion like the trash button, but
            // without checking or clearing _canClick.
            ShowVideoDeletionAlert();
        }

        private void SaveVideoButtonClicked(object sender, EventArgs e)
        {
            // Play leaves _canClick false; once playback has finished, taps are re-enabled here
            // before the guard is checked.
            if (_playbackView.PlayerCompleted)
            {
                _canClick = true;
                _isPlaying = false;
            }

            if (_canClick)
            {
                _canClick = false;

                // When DeviceService.CanUpload refuses, nothing is queued, and the guard comes
                // back only when the dialog's ok is pressed.
                if (!_deviceService.CanUpload())
                {
                    Analytics.TrackEvent("User is not connected to Wifi. Upload is not started");

                    var wifiAlert = new AlertDialog.Builder(this);
                    wifiAlert.SetTitle(Resource.String.warning);
                    wifiAlert.SetMessage(Resource.String.noWifiConnection);
                    wifiAlert.SetCancelable(false);

                    wifiAlert.SetNeutralButton("ok", (senderAlert, args) =>
                    {
                        _canClick = true;
                    });

                    wifiAlert.Create().Show();
                    return;
                }

                Analytics.TrackEvent("Uploading Video Started", new Dictionary<string, string>
                {
                    {"Video Path", App.VideoPath + "/" + App.FileName + ".mp4"}
                });

                // Queues the prepared task; the guard stays false, so another Save tap does
                // nothing until OnResume or a frame tap sets it again.
                GlobalUploadAsyncTask.AddUpload(_uploadVideoTask);

                StartActivity(new Intent(this, typeof(ThankYouActivity)));
            }
        }

        private void TrashVideoButtonClicked(object sender, EventArgs e)
        {
            if (_playbackView.PlayerCompleted)
            {
                _canClick = true;
                _isPlaying = false;
            }

            if (_canClick)
            {
                _canClick = false;
                ShowVideoDeletionAlert();
            }
        }

        private void PlayVideoButtonClicked(object sender, EventArgs e)
        {
            if (_playbackView.PlayerCompleted)
            {
                _canClick = true;
                _isPlaying = false;
            }

            if (_canClick)
            {
                _canClick = false;

                _frameLayoutVideoConfirm.Visibility = ViewStates.Invisible;

                _playbackView.PlayVideo();
                _isPlaying = true;
                _isPauseVisible = false;
            }
        }

        /// <summary>
        /// The pause button lives in the overlay that only a frame tap shows, and that tap sets
        /// _canClick, so the guard normally passes. It stays true afterwards, so Play can be tapped
        /// next.
        /// </summary>
        private void PauseVideoButtonClicked(object sender, EventArgs e)
        {
            if (_canClick)
            {
                _frameLayoutPause.Visibility = ViewStates.Invisible;

                _playbackView.PauseVideo();
                _frameLayoutVideoConfirm.Visibility = ViewStates.Visible;
                _frameLayoutVideoConfirm.RequestLayout();

                _isPlaying = false;
            }
        }

        private void VideoFrameLayoutClicked(object sender, EventArgs e)
        {
            if (_playbackView.PlayerCompleted)
            {
                _isPlaying = false;
            }

            // Every frame tap re-enables the other buttons, whether or not playback is running.
            _canClick = true;

            if (_isPlaying)
            {
                if (_isPauseVisible)
                {
                    _frameLayoutPause.Visibility = ViewStates.Invisible;
                }
                else
                {
                    _frameLayoutPause.Visibility = ViewStates.Visible;
                    _frameLayoutPause.RequestLayout();

                    // Hides the overlay after 3000 ms but leaves _isPauseVisible true; the next
                    // tap then only flips the flag back, and the tap after that shows the overlay
                    // again.
                    new Handler().PostDelayed(() =>
                    {
                        _frameLayoutPause.Visibility = ViewStates.Invisible;
                    }, 3000);
                }

                _isPauseVisible = !_isPauseVisible;
            }
        }

        /// <summary>
        /// Non-cancelable dialog. Confirming deletes the mp4, re-reads the upload record, sets
        /// VideoSize to 0 and ProcessStatus to Unknown, saves it and finishes the activity;
        /// cancelling only restores the tap guard.
        /// </summary>
        private void ShowVideoDeletionAlert()
        {
            var deleteVideoAlert = new AlertDialog.Builder(this);
            deleteVideoAlert.SetTitle(Resource.String.deleteVideoTitle);
            deleteVideoAlert.SetMessage(Resource.String.deleteVideo);
            deleteVideoAlert.SetCancelable(false);

            deleteVideoAlert.SetPositiveButton(Resource.String.deleteVideoYesButton, (senderAlert, args) =>
            {
                Analytics.TrackEvent("Deleting Video", new Dictionary<string, string>
                {
                    {"Video Path", App.VideoPath + "/" + App.FileName + ".mp4" }
                });

                // File.Delete does not throw when the file is already gone, so a repeated confirm
                // still reaches the record update.
                File.Delete(App.VideoPath + "/" + App.FileName + ".mp4");
                var upload = _uploadGateway.GetUpload(App.FileName, Database.Connection);
                upload.VideoSize = 0;
                upload.ProcessStatus = ElraTia.Enums.EnumProcessStatus.Unknown;
                _uploadGateway.Update(upload, Database.Connection);

                Finish();
            });

            deleteVideoAlert.SetNegativeButton(Resource.String.cancel, (senderAlert, args) =>
            {
                _canClick = true;
            });

            deleteVideoAlert.Create().Show();
        }
    }
}
