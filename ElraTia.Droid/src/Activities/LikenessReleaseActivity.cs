/*
 * Shows a likeness release text fetched from the web service and, once the user accepts, records a
 * pending upload row and moves on to the picture screen when camera permission is held. OnCreate
 * resolves services, wires the buttons and a swipe listener, and starts the fetch on a worker
 * thread. The fetch callback returns to the UI thread in ProcessLikenessReleaseForm, which enables
 * Accept only when form text arrived. Accept and Decline share the _canClick flag, so a tap is
 * handled once until an alert button, a denied permission or OnResume sets it back. App.FileName
 * links the row Accept inserts to a later Decline, which deletes that row's media and marks it
 * deleted.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Unity;
using ElraTia.Clients;
using ElraTia.Clients.Interfaces;
using ElraTia.Droid.Extensions;
using ElraTia.Droid.Helpers;
using ElraTia.Droid.Listeners;
using ElraTia.Droid.Services;
using ElraTia.Droid.Services.Interfaces;
using ElraTia.Dtos;
using ElraTia.Enums;
using ElraTia.Gateways;
using ElraTia.Gateways.Interfaces;
using ElraTia.Includes.Classes;
using ElraTia.Models;
using ElraTia.Services.Interfaces;
using Android.Graphics;
using AlertDialog = Android.App.AlertDialog;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElraTia.Droid.Activities
{
	[Activity(Label = "", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/AppTheme")]
	public class LikenessReleaseActivity : Activity
	{
		private IUploadGateway _uploadGateway;
		private IDeviceService _deviceService;
		private IAndroidDeviceService _androidDeviceService;
		private IRallaTixWebClient _rallaTixWebClient;
		private Button _btnAccept;
		private Button _btnDecline;
		private TextView _tvLikenessReleaseForm;
		private ProgressBar _progressBar;
		RelativeLayout _layout;

		/// <summary>
		/// Single-tap guard for Accept and Decline: each handler sets it false on entry. Only
		/// OnResume, the alert buttons and a permission denial set it true again.
		/// </summary>
		private bool _canClick;
		/// <summary>
		/// Holds the permissions still needed; RequestPermissions clears and rebuilds it on every
		/// call.
		/// </summary>
		IList<string> _permissions = new List<string>();
		private bool _permissionsGranted;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			Analytics.TrackEvent(nameof(LikenessReleaseActivity));

			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.activity_likeness_release);

			ActionBar.SetDisplayHomeAsUpEnabled(true);

			Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();

			_canClick = true;

			// Each service is resolved by concrete type and cast with "as", so a resolution of
			// another type leaves the field null rather than throwing.
			this._deviceService = App.Container.Resolve(typeof(DeviceService)) as DeviceService;
			this._uploadGateway = App.Container.Resolve(typeof(UploadGateway)) as UploadGateway;
			this._androidDeviceService = App.Container.Resolve(typeof(AndroidDeviceService)) as AndroidDeviceService;
			this._rallaTixWebClient = new RallaTixWebClient();
			this._btnAccept = FindViewById<Button>(Resource.Id.button_Accept);
			this._btnDecline = FindViewById<Button>(Resource.Id.button_Decline);
			this._tvLikenessReleaseForm = FindViewById<TextView>(Resource.Id.textview_likenessReleaseForm);

			// Accept stays disabled until ProcessLikenessReleaseForm receives form text, so the
			// user cannot agree to a form that was never displayed.
			this._btnAccept.Enabled = false;
			this._btnAccept.Click += AcceptButtonClicked;
			this._btnDecline.Click += DeclineButtonClicked;

			this._progressBar = new ProgressBar(this);
			this._progressBar.IndeterminateDrawable.SetColorFilter(Color.Gray, PorterDuff.Mode.SrcIn);
			// The spinner is sized at 300 by 300 pixels and centred over the layout.
			var _params = new RelativeLayout.LayoutParams(300, 300);
			_params.AddRule(LayoutRules.CenterInParent);
			this._layout = FindViewById<RelativeLayout>(Resource.Id.layoutLikenessRelease);
			this._layout.AddView(_progressBar, _params);

			// Swiping right closes the screen like the back arrow; the other directions are
			// registered as no-ops.
			var swipeListener = new SwipeListener(this);
			swipeListener.SwipeRight += () => Finish();
			swipeListener.SwipeLeft += () => { };
			swipeListener.SwipeUp += () => { };
			swipeListener.SwipeDown += () => { };
			_layout.SetOnTouchListener(swipeListener);

			// Offline, no fetch is started and the progress bar is hidden; only a message is
			// shown.
			if (_deviceService.HasConnection(true))
			{
				_progressBar.Visibility = ViewStates.Visible;

				// Get the LikenessReleaseForm template
				Task.Run(async() =>
				{
					// The callback runs off the UI thread, so the view update is posted with
					// RunOnUiThread.
					await _rallaTixWebClient.GetLikenessReleaseForm(Config.RALLATIX_WS_URL, (likenessReleaseFormDto) =>
					{
						Analytics.TrackEvent("Fetched LikenessReleaseForm");
						RunOnUiThread(() => this.ProcessLikenessReleaseForm(likenessReleaseFormDto));
					});
				});
			}
			else
			{
				this._progressBar.Visibility = ViewStates.Gone;
				this._tvLikenessReleaseForm.SetText(Resource.String.No_Internet_Record_Offline, TextView.BufferType.Normal);
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			this._canClick = true;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			this.MenuInflater.Inflate(Resource.Menu.activity_main_actions, menu);

			var logoutItem = menu.FindItem(Resource.Id.action_logout);
			logoutItem.ActionView.FindViewById<Button>(Resource.Id.btnLogout).Click += (s, arg) =>
			{
				menu.PerformIdentifierAction(logoutItem.ItemId, 0);
			};

			// Created reference for menu button for terms of service
			var termsOfServiceItem = menu.FindItem(Resource.Id.action_termsofservice);
			// Logic on what happens on click after connection to the specific layout
			termsOfServiceItem.ActionView.FindViewById<Button>(Resource.Id.button_termsofservice).Click += (s, arg) =>
			{
				MenuHelper.TermsOfService(this);
			};

			termsOfServiceItem.ActionView.FindViewById<Button>(Resource.Id.button_privacypolicy).Click += (s, arg) =>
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

				case Resource.Id.action_logout:
					LogoutHelper.LogOutUser(this);
					break;
			}

			return true;
		}

		/// <summary>
		/// Processes the fetch of the Likeness Release Form.
		/// It sets the text for the Likeness Release Form.
		/// </summary>
		/// <param name="dto">LikenessReleaseForm Dto.</param>
		private void ProcessLikenessReleaseForm(LikenessReleaseFormDto dto)
		{
			this._progressBar.Visibility = ViewStates.Gone;

			// The failure flags are checked before the version flag, so a failed call shows the
			// error text whatever the version flag says. If no branch matches, for example when
			// there are no flags and the form is null, the layout's text stays and Accept remains
			// disabled.
			if (dto.WSConnectionFailed || dto.WSThrewException)
			{
				this._tvLikenessReleaseForm.SetText(Resource.String.Could_Not_Get_Release_Form, TextView.BufferType.Normal);
			}
			else if (dto.AppVersionNotSupported)
			{
				AlertService.ShowAppVersionAlert(this);
			}
			else if (dto.LikenessReleaseForm != null)
			{
				this._tvLikenessReleaseForm.SetText(dto.LikenessReleaseForm, TextView.BufferType.Normal);
				// Lets a long form scroll inside the TextView itself.
				this._tvLikenessReleaseForm.MovementMethod = new Android.Text.Method.ScrollingMovementMethod();
				this._btnAccept.Enabled = true;
			}
		}

		/// <summary>
		/// Accept button click handler.
		/// Creates a new upload and requests the camera permission.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event Arguments.</param>
		private void AcceptButtonClicked(object sender, EventArgs e)
		{
			if (this._canClick)
			{
				this._canClick = false;

				// Each early return leaves _canClick false; the alert's OK button sets it true
				// again.
				if (!this._deviceService.HasSpace())
				{
					DisplaySpaceAlert();
					return;
				}
				if(!this._androidDeviceService.CanRecordHdVideo(this))
				{
					DisplayHdAlert();
					return;
				}
				
				// The row an earlier Accept made (the camera then denied) stays this submission's.
				if (App.UserName != null && App.FileName != null)
				{
					RequestPermissions();
					return;
				}
				// With no App.UserName nothing happens and _canClick stays false until OnResume
				// runs.
				if (App.UserName != null)
				{
					// The new row starts as Created, with a process status saying it is not yet on
					// the server, and is stamped in UTC.
					var upload = new Upload()
					{
						FileName = _deviceService.CreateFileName(),
						UserName = App.UserName,
						UserId = App.UserId,
						UserType = (EnumUserTypeId)App.UserTypeId,
						FirstName = App.FirstName,
						LastName = App.LastName,
						Created = DateTime.UtcNow,
						Status = EnumUploadStatus.Created,
						ProcessStatus = EnumProcessStatus.UploadDoesNotExistInRallaTix,
						IsDeleted = false,
					};
					// App.FileName is set before the insert so that Decline and a repeated Accept
					// find this same row.
					App.FileName = upload.FileName;
					_uploadGateway.Insert(upload, Database.Connection);
					RequestPermissions();
				}
			}
		}

		/// <summary>
		/// Warns that the device cannot record HD video. The dialog is not cancelable, so only OK
		/// dismisses it and restores clicks.
		/// </summary>
		private void DisplayHdAlert()
		{
			var alert = new AlertDialog.Builder(this);
			alert.SetTitle(Resource.String.app_name);
			alert.SetMessage(Resource.String.Email_HdAlert);
			alert.SetCancelable(false);
			alert.SetPositiveButton(Resource.String.OK, (senderAlert, args) =>
			{
				this._canClick = true;
			});
			alert.Create().Show();
		}

		/// <summary>
		/// Decline button click handler.
		/// If filename is not null, display the decline cancel alert.
		/// Otherwise, simply close the activity.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Events arguments.</param>
		private void DeclineButtonClicked(object sender, EventArgs e)
		{
			if (this._canClick)
			{
				this._canClick = false;
				// A pending file name means a row may exist, so the user must confirm the discard.
				// With no file name there is nothing to undo, and the screen simply closes.
				if (App.FileName != null)
				{
					DisplayDeclineCancelAlert();
				}
				else
				{
					Finish();
				}
			}
		}

		private void DisplaySpaceAlert()
		{
			var alert = new AlertDialog.Builder(this);
			alert.SetTitle(Resource.String.app_name);
			alert.SetMessage(Resource.String.No_Space);
			alert.SetCancelable(false);
			alert.SetPositiveButton(Resource.String.OK, (senderAlert, args) =>
			{
				this._canClick = true;
			});
			alert.Create().Show();
		}

		/// <summary>
		/// Displays alert to cancel the decline.
		/// </summary>
		private void DisplayDeclineCancelAlert()
		{
			var alert = new AlertDialog.Builder(this);
			alert.SetTitle(Resource.String.app_name);
			alert.SetMessage(Resource.String.Submission_Decline_Cancel);
			alert.SetCancelable(false);
			// Discard soft-deletes the row by flagging it deleted and zeroing both sizes. It
			// removes the video and picture files when present, then clears App.FileName so the
			// next Accept creates a fresh row.
			alert.SetPositiveButton(Resource.String.Discard, (senderAlert, args) =>
			{
				var upload = this._uploadGateway.GetUpload(App.FileName, Database.Connection);
				// If the row is not found, the file name is still cleared and the screen still
				// closes.
				if (upload != null)
				{
					upload.ProcessStatus = EnumProcessStatus.UploadDeleted;
					upload.IsDeleted = true;
					upload.PictureSize = 0L;
					upload.VideoSize = 0L;

					// Paths are built with a "/" separator between folder and file name, plus a
					// fixed .mp4 or .jpg extension.
					var videoExists = System.IO.File.Exists(App.VideoPath + "/" + upload.FileName + ".mp4");
					if (videoExists)
					{
						System.IO.File.Delete(App.VideoPath + "/" + upload.FileName + ".mp4");
					}
					var pictureExists = System.IO.File.Exists(App.PicturePath + "/" + upload.FileName + ".jpg");
					if (pictureExists)
					{
						System.IO.File.Delete(App.PicturePath + "/" + upload.FileName + ".jpg");
					}
					_uploadGateway.Update(upload, Database.Connection);
				}
				App.FileName = null;
				Finish();
			});
			alert.SetNegativeButton(Resource.String.Cancel, (senderAlert, args) =>
			{
				this._canClick = true;
			});
			alert.Create().Show();
		}

		/// <summary>
		/// Only the camera permission is checked. When it is already granted, PictureActivity
		/// starts at once. Otherwise a rationale dialog or the system prompt is shown, and the
		/// answer arrives in OnRequestPermissionsResult, which does not read the request code, so
		/// codes 2 and 0 behave alike.
		/// </summary>
		private void RequestPermissions()
		{
			_permissions.Clear();
			if (CheckSelfPermission(Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
			{
				_permissions.Add(Android.Manifest.Permission.Camera);
			}

			if (_permissions.Count > 0)
			{
				if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.Camera))
				{
					var alert = new AlertDialog.Builder(this);
					alert.SetTitle(Resource.String.app_name);
					alert.SetMessage(Resource.String.accept_Permissions_Message);
					alert.SetCancelable(false);
					alert.SetNeutralButton("ok", (senderAlert, args) =>
					{
						// This call has two arguments, so it is the platform
						// Activity.RequestPermissions overload, not a recursive call to this
						// method.
						RequestPermissions(_permissions.ToArray(), 2);
					});
					alert.Create().Show();
				}
				else
				{
					ActivityCompat
						 .RequestPermissions(this, _permissions.ToArray(), 0);
				}
			}
			else
			{
				StartActivity(new Intent(this, typeof(PictureActivity)));
				this._permissionsGranted = true;
			}
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
			 Android.Content.PM.Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			// Only the first result is read; it is the camera, because that is the only permission
			// ever requested. On a grant _canClick stays false until OnResume runs on return.
			if(grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
			{
				StartActivity(new Intent(this, typeof(PictureActivity)));
			}
			else
			{
				// A denial re-enables clicks so the user can tap Accept again; the existing
				// App.FileName sends that tap straight back here.
				Toast.MakeText(this, "Permission denied to read your Camera", ToastLength.Short).Show();
				this._canClick = true;
			}
		}
	}
}
