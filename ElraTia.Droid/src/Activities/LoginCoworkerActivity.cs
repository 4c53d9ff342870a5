/*
 * Signs in a coworker against the web service and, on success, fills the shared App session fields
 * and opens MainActivity. Login validates the trimmed input, checks connectivity, then calls the
 * web client on a worker thread; the callback is posted to ProcessLogin on the UI thread. Both
 * login buttons are disabled while a request is pending and re-enabled on every path that does not
 * start the request, and at the end of ProcessLogin. An ImmersiveHandler and a visibility listener
 * keep the navigation bar hidden.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Unity;
using ElraTia.Clients;
using ElraTia.Clients.Interfaces;
using ElraTia.Droid.Extensions;
using ElraTia.Droid.Handlers;
using ElraTia.Droid.Helpers;
using ElraTia.Droid.Listeners;
using ElraTia.Droid.Services;
using ElraTia.Dtos;
using ElraTia.Includes.Classes;
using ElraTia.Services.Interfaces;
using Android.Views;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ElraTia.Droid.Activities
{
   [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape, Theme = "@style/AppTheme")]
   public class LoginCoworkerActivity : Activity
   {
		private EditText _etCoworkerPassword;
		private EditText _etCoworkerUsername;
		private TextView _tvCoworkerLoginErrorMessage;
		private Button _btnCoworkerLogin;
		private Button _btnCoworkerPrivacy;
		private Button _btnCoworkerTermsOfService;
		private Button _btnAmbassadorLogin;
		/// <summary>
		/// Posts the delayed hide of the navigation bar; DelayedHide and OnWindowFocusChanged use
		/// message what 0.
		/// </summary>
		private ImmersiveHandler _handler;
		private IUserService _userService;
		private IUserWebClient _userWebClient;
		private IDeviceService _deviceService;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.activity_login_coworker);

			this._userService = App.Container.Resolve<IUserService>();
			this._userWebClient = new UserWebClient();
			this._deviceService = App.Container.Resolve(typeof(DeviceService)) as DeviceService;

			this.FindViews();
			this._btnCoworkerLogin.Click += this.CoworkerLoginClicked;
			this._btnCoworkerPrivacy.Click += this.CoworkerPrivacyClicked;
			this._btnCoworkerTermsOfService.Click += this.CoworkerTermsOfServiceClicked;
			this._btnAmbassadorLogin.Click += this.AmbassadorLoginClicked;

			// The handler hides the navigation bar after focus changes; the listener hides it
			// again whenever the system shows it.
			this._handler = new ImmersiveHandler(this.Window, false);
			this.Window.DecorView.SetOnSystemUiVisibilityChangeListener(new SystemUiVisibilityChangeListener(this.Window, false));
		}

		/// <summary>
		/// Losing focus cancels a pending hide, for example while a dialog is on top. Regaining
		/// focus schedules a hide 300 ms later.
		/// </summary>
		public override void OnWindowFocusChanged(bool hasFocus)
		{
			if (!hasFocus)
			{
				this._handler.RemoveMessages(0);
			}
			else
			{
				this.DelayedHide(300);
			}
			base.OnWindowFocusChanged(hasFocus);
		}

		protected override void OnResume()
		{
			base.OnResume();
			this.Window.DecorView.SystemUiVisibility = this.Window.DecorView.SystemUiVisibility.HideNavigation();
		}

		/// <summary>
		/// Removing before sending keeps at most one hide message pending, so repeated focus
		/// changes only restart the delay.
		/// </summary>
		private void DelayedHide(int delayMilliseconds)
		{
			this._handler.RemoveMessages(0);
			this._handler.SendEmptyMessageDelayed(0, delayMilliseconds);
		}

		private void AmbassadorLoginClicked(object sender, EventArgs e)
		{
			this.StartActivity(typeof(LoginActivity));
		}

		private void CoworkerTermsOfServiceClicked(object sender, EventArgs e)
		{
			MenuHelper.TermsOfService(this);
		}

		private void CoworkerPrivacyClicked(object sender, EventArgs e)
		{
			MenuHelper.PrivacyPolicy(this);
		}


		private void CoworkerLoginClicked(object sender, EventArgs e)
		{
			this.Login();
		}

		private void Login()
		{
			this._btnCoworkerLogin.SetText(Resource.String.Login_Button_Text_Thinking);
			this._btnCoworkerLogin.Enabled = false;
			this._btnAmbassadorLogin.Enabled = false;

			var username = this._etCoworkerUsername.Text.Trim();
			var password = this._etCoworkerPassword.Text.Trim();
			// The tuple's Item1 says whether the input is valid and Item2 holds the message, which
			// is displayed whatever Item1 is.
			var validationResult = this._userService.ValidateLogin(username, password);

			this._tvCoworkerLoginErrorMessage.SetText(validationResult.Item2, TextView.BufferType.Normal);

			if (!validationResult.Item1)
			{
				this._btnCoworkerLogin.SetText(Resource.String.Login_Button_Text);
				this._btnCoworkerLogin.Enabled = true;
				this._btnAmbassadorLogin.Enabled = true;
				return;
			}

			// The connectivity check follows validation, so invalid input is reported even while
			// offline.
			if (!this._deviceService.HasConnection(true))
			{
				this._tvCoworkerLoginErrorMessage.SetText(Resource.String.No_Internet);
				this._btnCoworkerLogin.Enabled = true;
				this._btnAmbassadorLogin.Enabled = true;
				this._btnCoworkerLogin.SetText(Resource.String.Login_Button_Text);
				return;
			}

			// The network call runs off the UI thread; ProcessLogin touches views, so it is posted
			// back with RunOnUiThread.
			Task.Run(async () =>
			{
				await this._userWebClient.CoworkerLogin(Config.RALLATIX_WS_URL, username, password, (loginDto) => RunOnUiThread(() => this.ProcessLogin(loginDto)));
			});
		}

		private void ProcessLogin(CoworkerLoginDto dto)
		{
			Analytics.TrackEvent("Processing Login");
         // Clears any message left by validation before showing this attempt's outcome.
         this._tvCoworkerLoginErrorMessage.SetText("", TextView.BufferType.Normal);

			if (dto.WSConnectionFailed || dto.WSThrewException)
			{
				this._tvCoworkerLoginErrorMessage.SetText(Resource.String.Could_Not_Login);
			}
			else if (dto.AppVersionNotSupported)
			{
				AlertService.ShowAppVersionAlert(this);
			}
			else if (!dto.HasError)
			{
				App.FullName = dto.Fullname;
				App.FirstName = dto.FirstName;
				App.LastName = dto.LastName;
				App.UserId = (int)dto.UserId;
				App.Email = dto.Email;
				App.UserName = dto.Username;
				App.Token = dto.Token;
				// Marks the session as a coworker; LikenessReleaseActivity copies this value into
				// each new upload's UserType.
				App.UserTypeId = (int)ElraTia.Enums.EnumUserTypeId.Coworker;
				// Ties later App Center analytics and crash reports to this user id and user name.
				AppCenter.SetUserId(dto.UserId.ToString());
				var properties = new CustomProperties();
				properties.Set("UserName", dto.Username);
				AppCenter.SetCustomProperties(properties);

				 // The credentials are cleared so the fields are empty when the user returns to
				 // this screen.
				 this._etCoworkerUsername.Text = null;
				 this._etCoworkerPassword.Text = null;

				 Analytics.TrackEvent("Login Success");

				this.StartActivity(typeof(MainActivity));
			}
			else
			{
				this._tvCoworkerLoginErrorMessage.SetText(Resource.String.Err_Invalid_Username_Password);
			}

			// Reached on every branch, success included, so the buttons are usable again if the
			// user comes back.
			this._btnCoworkerLogin.SetText(Resource.String.Login_Button_Text);
			this._btnCoworkerLogin.Enabled = true;
			this._btnAmbassadorLogin.Enabled = true;
		}
		
		private void FindViews()
		{
			this._etCoworkerPassword = FindViewById<EditText>(Resource.Id.et_coworker_password);
			this._etCoworkerUsername = FindViewById<EditText>(Resource.Id.et_coworker_username);
			this._tvCoworkerLoginErrorMessage = FindViewById<TextView>(Resource.Id.tv_cw_login_error_message);
			this._btnCoworkerLogin = FindViewById<Button>(Resource.Id.btn_coworker_login);
			this._btnCoworkerPrivacy = FindViewById<Button>(Resource.Id.button_cw_privacypolicy);
			this._btnCoworkerTermsOfService = FindViewById<Button>(Resource.Id.button_cw_termsofservice);
			this._btnAmbassadorLogin = FindViewById<Button>(Resource.Id.btn_ambassador_login);
		}
	}
}
