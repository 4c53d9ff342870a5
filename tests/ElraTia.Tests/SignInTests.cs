/*
 * Drives the two sign-in screens with Run commands against the server started by ServerFixture,
 * then checks the session, the screen and the fields. Each test first waits 2.5 s to get past the
 * splash. Refusals come from changing the device network, the server's FailAll flag, the app
 * version or the ambassador service URL. The server flag and the URL are put back in finally
 * blocks, so later tests see a working service.
 */
using System.IO;
using Android.Widget;
using AndroidDevice;
using ElraTia.Droid;
using ElraTia.Includes.Classes;
using Xunit;

namespace ElraTia.Tests
{
    public class SignInTests : DeviceTest
    {
        public SignInTests(ServerFixture server) : base(server) { }

        [Fact]
        public void AmbassadorSignIn_FillsTheSessionAsType1AndOpensTheMainScreenOverTheUploadDatabaseWithTheFieldsCleared()
        {
            Run("wait 2.5");
            // The views are fetched before signing in so their text can still be read after
            // MainActivity replaces the screen.
            var username = Device.View<EditText>("etUsername");
            var password = Device.View<EditText>("etPassword");

            // amy/secret1 is an ambassador at the server, so the session must hold her record with
            // user type 1.
            Assert.Contains("== MainActivity ==", Run("type etUsername amy", "type etPassword secret1", "tap btnLogin", "wait"));
            Assert.Equal(("amy", 1001L, 1, "Amy Archer"), (App.UserName, App.UserId, App.UserTypeId, App.FullName));
            Assert.NotNull(App.Token);
            // Concatenating both texts checks both fields at once: a character left in either one
            // makes the result non-empty.
            Assert.Equal("", username.Text + password.Text);
            // The session points at the upload database, and that file must exist on disk after
            // sign-in.
            Assert.Equal(Database.Path, App.DatabasePath);
            Assert.True(File.Exists(App.DatabasePath));
        }

        [Fact]
        public void CoworkerSignIn_IsReachedAndLeftByTheSwitchButtonsAndSignsInAsType3()
        {
            // btnCoworkerLogin and btn_ambassador_login switch between the two sign-in screens
            // without signing in.
            Assert.Contains("== LoginCoworkerActivity ==", Run("wait 2.5", "tap btnCoworkerLogin"));
            Assert.Contains("== LoginActivity ==", Run("tap btn_ambassador_login"));

            Run("tap btnCoworkerLogin");
            var username = Device.View<EditText>("et_coworker_username");
            // carl/secret3 is the coworker account, which signs in as user type 3.
            var screen = Run("type et_coworker_username carl", "type et_coworker_password secret3", "tap btn_coworker_login", "wait");

            Assert.Contains("== MainActivity ==", screen);
            Assert.Equal(("carl", 3001L, 3, "Carl Carter"), (App.UserName, App.UserId, App.UserTypeId, App.FullName));
            Assert.Equal("", username.Text);
        }

        [Theory]
        [InlineData(false, "empty", "\"Please enter a username and password.\"")]
        [InlineData(false, "offline", "\"No internet connection. Please connect and try again.\"")]
        [InlineData(false, "wrong", "\"Wrong username or password.\"")]
        [InlineData(false, "failing", "\"Could not reach the sign-in service. Please try again.\"")]
        [InlineData(false, "unreachable", "\"Could not reach the sign-in service. Please try again.\"")]
        [InlineData(false, "old", "This version of the app is no longer supported.")]
        [InlineData(true, "empty", "\"Please enter a username and password.\"")]
        [InlineData(true, "offline", "\"No internet connection. Please connect and try again.\"")]
        [InlineData(true, "wrong", "\"Wrong username or password.\"")]
        [InlineData(true, "failing", "\"Could not reach the sign-in service. Please try again.\"")]
        [InlineData(true, "old", "This version of the app is no longer supported.")]
        public void SignIn_Refused_StaysWithTheReasonAndUsableButtons(bool coworker, string cause, string reason)
        {
            // The first two entries are a field id followed by its text. The password text is
            // appended below: "bad" for the "wrong" case, otherwise the account's real password.
            var ids = coworker ? new[] { "et_coworker_username carl", "et_coworker_password ", "btn_coworker_login" } : new[] { "etUsername amy", "etPassword ", "btnLogin" };
            // Coworker cases move to their own screen, while "screen" just prints the current one.
            Run("wait 2.5", coworker ? "tap btnCoworkerLogin" : "screen");
            // The "empty" case leaves both fields blank.
            if (cause != "empty")
            {
                Run("type " + ids[0], "type " + ids[1] + (cause == "wrong" ? "bad" : coworker ? "secret3" : "secret1"));
            }
            // Only "offline" cuts the network; every other case signs in over Wi-Fi.
            Device.Network = cause == "offline" ? DeviceNetwork.Offline : DeviceNetwork.Wifi;
            RallaTixServer.Server.FailAll = cause == "failing";
            if (cause == "old") App.VersionCode = "0.9";
            // The URL is saved so it can be restored. In the "unreachable" case the ambassador
            // service is pointed at a loopback port with no listener.
            var url = Config.AMBASSADOR_WS_URL;
            if (cause == "unreachable") System.Environment.SetEnvironmentVariable("AMBASSADOR_WS_URL", ServerFixture.ClosedUrl + "/api/v2");
            string screen;
            // The finally block resets FailAll and the URL even if Run throws, so one case cannot
            // break the tests after it.
            try { screen = Run("tap " + ids[2], "wait"); }
            finally { RallaTixServer.Server.FailAll = false; System.Environment.SetEnvironmentVariable("AMBASSADOR_WS_URL", url); }

            // The user stays on the screen they used, sees the reason, can still press every
            // control and has no token.
            Assert.Contains(coworker ? "== LoginCoworkerActivity ==" : "== LoginActivity ==", screen);
            Assert.Contains(reason, screen);
            Assert.DoesNotContain("[disabled]", screen);
            Assert.Null(App.Token);
        }

        [Fact]
        public void TermsAndPrivacy_OpenTheConfigUrlsFromBothSignInScreens()
        {
            Run("wait 2.5");
            // Each link tap is reported on screen as "opened" followed by the Config URL.
            Assert.Contains("opened " + Config.TERMS_OF_SERVICE_URL, Run("tap btnTermsOfService"));
            Assert.Contains("opened " + Config.PRIVACY_POLICY_URL, Run("tap btnPrivacy"));

            // The coworker screen has its own pair of buttons for the same two URLs.
            Run("tap btnCoworkerLogin");
            Assert.Contains("opened " + Config.TERMS_OF_SERVICE_URL, Run("tap button_cw_termsofservice"));
            Assert.Contains("opened " + Config.PRIVACY_POLICY_URL, Run("tap button_cw_privacypolicy"));
        }
    }
}
