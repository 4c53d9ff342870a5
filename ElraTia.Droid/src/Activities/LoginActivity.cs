/*
 * Signs in an ambassador user. OnCreate resolves the services, binds the form views and wires the
 * buttons. The login button runs Login, which checks the trimmed fields locally, then checks
 * connectivity, then posts the credentials on a background task. The web client's callback is sent
 * back to the UI thread into ProcessLogin, which sorts the result into connection failure,
 * unsupported app version, success or bad credentials. On success the user's details are copied
 * into the static App fields and MainActivity is started. An immersive handler and a visibility
 * listener keep the navigation bar hidden.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Views;
using System.Threading.Tasks;
using Unity;
using ElraTia.Clients;
using ElraTia.Clients.Interfaces;
using ElraTia.Dtos;
using ElraTia.Droid.Extensions;
using ElraTia.Droid.Handlers;
using ElraTia.Droid.Helpers;
using ElraTia.Droid.Listeners;
using ElraTia.Droid.Services;
using ElraTia.Includes.Classes;
using ElraTia.Services.Interfaces;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;

namespace ElraTia.Droid.Activities
{
    // This activity will handle the login for users with a user type of 1.
    [Activity(Theme = "@style/AppTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Landscape)]
    public class LoginActivity : Activity
    {
        #region Private Variables

        /// <summary>
        /// Resolved from the App container in OnCreate; its ValidateLogin returns a tuple whose
        /// first item says whether the form passed and whose second item is the text to display.
        /// </summary>
        private IUserService _userService;
        private IUserWebClient _userWebClient;
        private IDeviceService _deviceService;

        private EditText _etUsername;
        private EditText _etPassword;
        private TextView _tvLoginErrorMessage;
        private Button _btnLogin;
        private Button _btnPrivacy;
        private Button _btnTermsOfService;
        private Button _btnCoworkerLogin;
        // Handler is needed for the immersive handler that handles the phone's navigation bar
        private ImmersiveHandler _handler;

        #endregion

        #region Public Methods
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_login);

            _userService = App.Container.Resolve<IUserService>();
            _userWebClient = new UserWebClient();
            // Resolved by its concrete type and cast with as, so HasConnection in Login depends on
            // the container returning a DeviceService; any other type would leave the field null.
            _deviceService = App.Container.Resolve(typeof(DeviceService)) as DeviceService;

            _etUsername = FindViewById<EditText>(Resource.Id.etUsername);
            _etPassword = FindViewById<EditText>(Resource.Id.etPassword);
            _tvLoginErrorMessage = FindViewById<TextView>(Resource.Id.tvLoginErrorMessage);
            _btnLogin = FindViewById<Button>(Resource.Id.btnLogin);
            _btnPrivacy = FindViewById<Button>(Resource.Id.btnPrivacy);
            _btnTermsOfService = FindViewById<Button>(Resource.Id.btnTermsOfService);
            _btnCoworkerLogin = FindViewById<Button>(Resource.Id.btnCoworkerLogin);

            _btnLogin.Click += LoginButtonClicked;
            _btnPrivacy.Click += BtnPrivacyOnClick;
            _btnTermsOfService.Click += BtnTermsOfServiceOnClick;
            _btnCoworkerLogin.Click += BtnCoworkerLoginOnClick;

            // The handler hides the navigation bar after focus changes; the listener hides it again
            // whenever the system shows it.
            _handler = new ImmersiveHandler(Window, false);
            Window.DecorView.SetOnSystemUiVisibilityChangeListener(new SystemUiVisibilityChangeListener(Window, false));
        }

        // This needs to be overriden in order for the immersive handler to work properly.
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            // Losing focus cancels a pending hide message (code 0) so it does not fire while the
            // window lacks focus; regaining focus queues a hide 300 ms later through DelayedHide.
            if(!hasFocus)
            {
                _handler.RemoveMessages(0);
            }
            else
            {
                DelayedHide(300);
            }

            base.OnWindowFocusChanged(hasFocus);
        }
        // Used to keep the phone's navigation buttons hidden.
        protected override void OnResume()
        {
            base.OnResume();
            // Reapplies the hide flag to the current flags each time the activity returns to the
            // foreground, since returning from another activity can bring the bar back.
            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigation();
        }

        // Used to send data to the server for login
        private void LoginButtonClicked(object sender, System.EventArgs eventArgs)
        {
            Login();
        }

        private void BtnCoworkerLoginOnClick(object sender, System.EventArgs e)
        {
            StartActivity(typeof(LoginCoworkerActivity));
        }

        private void Login()
        {
            // Both login buttons are disabled before any check, so a second tap cannot start a
            // parallel login; the early returns below and ProcessLogin re-enable them.
            _btnLogin.SetText(Resource.String.loggingIn);
            _btnLogin.Enabled = false;
            _btnCoworkerLogin.Enabled = false;
            // Trimming applies to the password too, so "  pass " is validated and sent as "pass".
            var username = _etUsername.Text.Trim();
            var password = _etPassword.Text.Trim();

            var validation = _userService.ValidateLogin(username, password);
            // The message is shown whether or not validation passed, so a passing result's text
            // still replaces any earlier error.
            _tvLoginErrorMessage.SetText(validation.Item2, TextView.BufferType.Normal);
            if (!validation.Item1)
            {
                _btnLogin.SetText(Resource.String.login);
                _btnLogin.Enabled = true;
                _btnCoworkerLogin.Enabled = true;
                return;
            }

            // Only reached after local validation passes, so an empty form reports the validation
            // message rather than the connection error.
            if (!_deviceService.HasConnection(true))
            {
                _tvLoginErrorMessage.SetText(Resource.String.noConnectionError);
                _btnLogin.Enabled = true;
                _btnCoworkerLogin.Enabled = true;
                _btnLogin.SetText(Resource.String.login);
                return;
            }

            // The web call runs on a thread-pool task so the UI thread is not blocked, and Login
            // returns at once with the buttons still disabled. The callback uses RunOnUiThread
            // because ProcessLogin touches views.
            Task.Run(async () => await _userWebClient.AmbassadorLogin(Config.AMBASSADOR_WS_URL, username,
                password,
                loginDto => RunOnUiThread(() => ProcessLogin(loginDto))));
        }
        
        // After data is sent for log it, then get the respond and validated it.
        private void ProcessLogin(LoginDto loginDto)
        {
            Analytics.TrackEvent("Processing Login");
            // Clears the error first, so a success or a version alert leaves no stale message from
            // the previous attempt.
            _tvLoginErrorMessage.SetText("", TextView.BufferType.Normal);
            // Branches are checked in order: transport failures win over the version flag, and the
            // version flag wins over Success. A result with both WSThrewException and Success set
            // therefore shows the connection error.
            if (loginDto.WSConnectionFailed || loginDto.WSThrewException)
            {
                _tvLoginErrorMessage.SetText(Resource.String.connectToWebServiceFailed);
            }
            else if(loginDto.AppVersionNotSupported)
            {
                AlertService.ShowAppVersionAlert(this);
            }
            else if (loginDto.Success)
            {
                // set app success
                App.FullName = loginDto.Fullname;
                App.FirstName = loginDto.FirstName;
                App.LastName = loginDto.LastName;
                App.UserId = loginDto.UserId;
                App.Email = loginDto.Email;
                App.UserName = loginDto.Username;
                App.Token = loginDto.Token;
                // The user type is fixed to Ambassador rather than taken from the result, because
                // this screen only calls AmbassadorLogin.
                App.UserTypeId = (int)ElraTia.Enums.EnumUserTypeId.Ambassador;

                // Tags later analytics with the user's id and username.
                AppCenter.SetUserId(loginDto.UserId.ToString());
                AppCenter.SetCustomProperties(new CustomProperties().Set("UserName", loginDto.Username));

                // The activity is not finished, so clearing the fields means going back from
                // MainActivity shows an empty form.
                _etUsername.Text = null;
                _etPassword.Text = null;
                Analytics.TrackEvent("Login Success");
                StartActivity(typeof(MainActivity));
            }
            else
            {
                _tvLoginErrorMessage.SetText(Resource.String.badUsernamePassword);
            }

            // Reached by every branch, including success, so the buttons are usable again if the
            // user comes back to this screen.
            _btnLogin.SetText(Resource.String.login);
            _btnLogin.Enabled = true;
            _btnCoworkerLogin.Enabled = true;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Cancels any queued hide before queuing a new one, so at most one message with code 0 is
        /// pending; two focus gains 100 ms apart give a single hide 300 ms after the second.
        /// </summary>
        private void DelayedHide(int delayMilliseconds)
        {
            _handler.RemoveMessages(0);
            _handler.SendEmptyMessageDelayed(0, delayMilliseconds);
        }
        // When the button is clicked show the user the terms of service.
        private void BtnTermsOfServiceOnClick(object sender, System.EventArgs e)
        {
            MenuHelper.TermsOfService(this);
        }
        // When the button is clicked show the user the privacy policy.
        private void BtnPrivacyOnClick(object sender, System.EventArgs e)
        {
            MenuHelper.PrivacyPolicy(this);
        }
        #endregion
    }
}
