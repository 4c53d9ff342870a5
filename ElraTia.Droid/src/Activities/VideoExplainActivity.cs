/*
 * Shows the questions for the current video category and leads the user to recording. The question
 * list for App.CategoryId is fetched on a worker task, and the result is posted back with
 * RunOnUiThread. With no connection, an alert appears and a loading message is left that a tap
 * retries. Tapping record disables the button, checks runtime permissions and starts
 * VideoActivity; the button is enabled again once that happens or a permission is refused. A right
 * swipe and the Home action both finish the activity, and the menu offers logout, terms and
 * privacy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text.Method;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.App;
using Unity;
using ElraTia.Clients;
using ElraTia.Clients.Interfaces;
using ElraTia.Droid.Enums;
using ElraTia.Droid.Extensions;
using ElraTia.Droid.Helpers;
using ElraTia.Droid.Listeners;
using ElraTia.Droid.Services;
using ElraTia.Dtos;
using ElraTia.Includes.Classes;
using ElraTia.Services.Interfaces;
using Environment = Android.OS.Environment;

namespace ElraTia.Droid.Activities
{
    [Activity(Label = "", Theme = "@style/AppTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class VideoExplainActivity : Activity
    {
        /// <summary>
        /// Rebuilt on every record tap with only the permissions still denied; the rationale
        /// dialog's ok reads it later, so it must not change before the request is sent.
        /// </summary>
        private IList<string> _permissions = new List<string>();
        private IDeviceService _deviceService;
        private IRallaTixWebClient _rallaTixWebClient;

        private TextView _tvQuestions;
        private ImageButton _btnRecord;
        private bool _permissionsGranted;
        private LinearLayout _videoExplainLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();

            SetContentView(Resource.Layout.video_explain);

            ActionBar.SetDisplayHomeAsUpEnabled(true);

            _deviceService = App.Container.Resolve(typeof(DeviceService)) as IDeviceService;
            _rallaTixWebClient = new RallaTixWebClient();

            _tvQuestions = FindViewById<TextView>(Resource.Id.tvQuestions);
            _tvQuestions.Click += QuestionsClicked;

            _btnRecord = FindViewById<ImageButton>(Resource.Id.btnRecord);
            _btnRecord.Click += RecordClicked;

            _videoExplainLayout = FindViewById<LinearLayout>(Resource.Id.videoExplainLayout);

            var swipeListener = new SwipeListener(this);
            // Only a right swipe acts; the other three directions get empty handlers.
            swipeListener.SwipeRight += () => { this.Finish(); };
            swipeListener.SwipeLeft += () => { };
            swipeListener.SwipeUp += () => { };
            swipeListener.SwipeDown += () => { };

            _videoExplainLayout.SetOnTouchListener(swipeListener);

            GetQuestionsForVideoCategory();
            StartRecordButtonAnimation();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.rallaTixMenu, menu);

            var logoutItem = menu.FindItem(Resource.Id.logout);
            // The logout item has a custom action view, so its button's click is sent back through
            // PerformIdentifierAction to reach the logout case in OnOptionsItemSelected.
            logoutItem.ActionView.FindViewById<Button>(Resource.Id.logoutButton).Click += (c, e) =>
            {
                menu.PerformIdentifierAction(logoutItem.ItemId, 0);
            };

            var helpItem = menu.FindItem(Resource.Id.help);
            helpItem.ActionView.FindViewById<Button>(Resource.Id.termsOfServiceButton).Click += (c, e) =>
            {
                MenuHelper.TermsOfService(this);
            };
            helpItem.ActionView.FindViewById<Button>(Resource.Id.privacyPolicyButton).Click += (c, e) =>
            {
                MenuHelper.PrivacyPolicy(this);
            };

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    break;
                case Resource.Id.logout:
                    LogoutHelper.LogOutUser(this);
                    break;
            }

            // Returns true for every item, including ids the switch does not handle.
            return true;
        }

        private void QuestionsClicked(object sender, EventArgs e)
        {
            // Retries only while the loading text is shown, which is what an offline or failed
            // load leaves. Switching to the reloading text first means further taps start no more
            // requests until a result arrives.
            if (_tvQuestions.Text == GetText(Resource.String.loadingQuestionsMessage))
            {
                _tvQuestions.SetText(Resource.String.reloadingQuestionsMessage);
                GetQuestionsForVideoCategory();
            }
        }

        private void RecordClicked(object sender, EventArgs e)
        {
            _btnRecord.Clickable = false;

            RequestPermissions();
        }

        public void GetQuestionsForVideoCategory()
        {
            // Offline: show the alert and put the loading text in place, so a tap on it retries
            // through QuestionsClicked.
            if (!_deviceService.HasConnection(true))
            {
                ShowNoConnectionAlert();
                _tvQuestions.SetText(Resource.String.loadingQuestionsMessage);
            }
            else
            {
                // The request runs off the UI thread; the callback passes the DTO to RunOnUiThread
                // because views may be touched only on the UI thread.
                Task.Run(async () =>
                {
                    await _rallaTixWebClient.GetQuestionsForVideoCategory(Config.RALLATIX_WS_URL, App.CategoryId,
                        (GetQuestionsForVideoCategoryDto getQuestionsForVideoCategoryDto) =>
                        {
                            RunOnUiThread(() =>
                            {
                                DisplayQuestions(getQuestionsForVideoCategoryDto);
                            });
                        });
                });
            }
        }

        /// <summary>
        /// Null Questions counts as a failed load and restores the retryable loading text; an empty
        /// list shows the no-questions message. Otherwise, for example, ["A", "B"] becomes "1.
        /// A.\n\n2. B.\n\n".
        /// </summary>
        public void DisplayQuestions(GetQuestionsForVideoCategoryDto dto)
        {
            if (dto.Questions == null)
            {
                _tvQuestions.SetText(Resource.String.loadingQuestionsMessage);
                return;
            }

            if (dto.Questions.Count == 0)
            {
                _tvQuestions.SetText(Resource.String.noAvailableQuestionsMessage);
                return;
            }

            var text = "";
            var index = 1;
            foreach (string question in dto.Questions)
            {
                text = text + $"{index}. {question}.\n\n";
                index++;
            }

            _tvQuestions.Text = text;

            // Lets the TextView scroll when the numbered list is taller than the view.
            _tvQuestions.MovementMethod = new ScrollingMovementMethod();
        }


        private void StartRecordButtonAnimation()
        {
            var anim = AnimationUtils.LoadAnimation(this, Resource.Animation.shake);
            _btnRecord.StartAnimation(anim);
        }

        private void ShowNoConnectionAlert()
        {
            var noConnection = new AlertDialog.Builder(this);
            noConnection.SetTitle(Resource.String.noConnectionTitle);
            noConnection.SetMessage(Resource.String.noConnectionMessage);
            noConnection.SetCancelable(false);
            noConnection.SetPositiveButton(Resource.String.alertOK, (sender, args) => { });
            noConnection.Create().Show();
        }

        /// <summary>
        /// Collects whichever of camera, audio and phone state are denied. If none are,
        /// VideoActivity starts at once and the button is re-enabled. The rationale dialog appears
        /// only when Android asks for an explanation of camera or audio, not phone state; its ok
        /// then sends the same request. The request code 0 is not checked in
        /// OnRequestPermissionsResult.
        /// </summary>
        private void RequestPermissions()
        {
            // Cleared first so permissions granted since an earlier tap are not requested again.
            _permissions.Clear();

            if (CheckSelfPermission(Android.Manifest.Permission.Camera) == Permission.Denied)
            {
                _permissions.Add(Android.Manifest.Permission.Camera);
            }

            if (CheckSelfPermission(Android.Manifest.Permission.RecordAudio) == Permission.Denied)
            {
                _permissions.Add(Android.Manifest.Permission.RecordAudio);
            }

            if (CheckSelfPermission(Android.Manifest.Permission.ReadPhoneState) == Permission.Denied)
            {
                _permissions.Add(Android.Manifest.Permission.ReadPhoneState);
            }

            if (_permissions.Count == 0)
            {
                StartActivity(new Intent(this, typeof(VideoActivity)));
                _permissionsGranted = true;
                _btnRecord.Clickable = true;
                return;
            }

            // The dialog is non-cancelable, so the request is made only through its ok button, and
            // the record button stays disabled until the result arrives.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.Camera)
                || ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.RecordAudio))
            {
                var permissionAlert = new AlertDialog.Builder(this);
                permissionAlert.SetTitle(Resource.String.warning);
                permissionAlert.SetMessage(Resource.String.permissionWarning);
                permissionAlert.SetCancelable(false);

                permissionAlert.SetNeutralButton("ok", (senderAlert, args) =>
                {
                    ActivityCompat.RequestPermissions(this, _permissions.ToArray(), 0);
                });

                permissionAlert.Create().Show();
            }
            else
            {
                ActivityCompat.RequestPermissions(this, _permissions.ToArray(), 0);
            }
        }

        /// <summary>
        /// Any single denial cancels the start of recording; all permissions must be granted. An
        /// empty result, as on a cancelled request, counts as denied.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            foreach (var r in grantResults.Length > 0 ? grantResults : new[] { Permission.Denied })
            {
                if (r != Permission.Granted)
                {
                    _btnRecord.Clickable = true;
                    Toast.MakeText(this, "Permission denied", ToastLength.Short).Show();

                    return;
                }
            }

            // Reached only when every entry is Granted; the button is re-enabled so it works when
            // the user returns.
            StartActivity(typeof(VideoActivity));
            _btnRecord.Clickable = true;
        }
    }
}
