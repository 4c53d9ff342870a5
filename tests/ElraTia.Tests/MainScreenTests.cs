/*
 * Checks the main screen after sign-in. An old upload database is rebuilt with the current
 * columns, and the picture and video folders are created. The test also covers the tap and swipe
 * ways to the release screen, the pending list button, fling thresholds, and the overflow menu on
 * each screen. Steps holds command sequences reused by later tests; ToQuestions extends
 * ToBranchCategory.
 */
using System.IO;
using System.Linq;
using Android.Widget;
using ElraTia.Droid;
using ElraTia.Includes.Classes;
using SQLite;
using Xunit;

namespace ElraTia.Tests
{
    /// <summary>Device commands from the main screen to the later screens, as a user goes.</summary>
    static class Steps
    {
        /// <summary>
        /// Accepts the release, allows the camera, takes and confirms the picture with a one-second
        /// wait in between, and ends on the branch category screen.
        /// </summary>
        public static readonly string[] ToBranchCategory =
            { "tap btnArrow", "tap button_Accept", "allow", "tap ringProgressBarView", "wait 1", "tap ib_activity_camera_confirm" };

        /// <summary>
        /// Picks a business line, branch and category, then taps Continue. QuestionsTests drops the
        /// last step here so it can swap the category first.
        /// </summary>
        public static readonly string[] ToQuestions = ToBranchCategory.Concat(new[]
            { "select spinnerBusinessLine Fabrikam", "select spinnerBranch Fabrikam Austin", "select spinnerCategory Day on the Job", "tap btnContinue" }).ToArray();
    }

    public class MainScreenTests : DeviceTest
    {
        public MainScreenTests(ServerFixture server) : base(server) { }

        [Fact]
        public void MainScreen_RebuildsAnOldDatabaseMakesTheFoldersAndOpensTheReleaseAndThePendingList()
        {
            // The app's data folder under the device root. The database made here has only a
            // two-column Upload table and must gain the UserType column after sign-in.
            var data = Root + "/storage/emulated/0/Android/data/com.elratia.droid/files/data";
            Directory.CreateDirectory(data);
            using (var old = new SQLiteConnection(data + "/" + Config.UploadDatabase))
            {
                old.Execute("create table Upload (Id integer primary key, FileName varchar)");
            }

            SignIn();
            Assert.True(Directory.Exists(App.PicturePath) && Directory.Exists(App.VideoPath));
            Assert.Contains(Database.Connection.GetTableInfo("Upload"), c => c.Name == "UserType");

            Assert.Contains("== LikenessReleaseActivity ==", Run("tap btnArrow"));
            Assert.Contains("== LikenessReleaseActivity ==", Run("back", "swipe left mainLayout"));
            Run("back");
            // The button is captured before leaving the screen so its Enabled state can be read
            // while the pending list is on top.
            var pending = Device.View<Button>("btnViewPendingVideos");
            Assert.Contains("== PendingVideosActivity ==", Run("tap btnViewPendingVideos"));
            Assert.False(pending.Enabled);
            Run("back");
            Assert.True(pending.Enabled);
        }

        [Theory]
        [InlineData("90 10")]
        [InlineData("150 2000")]
        public void MainScreen_AShortOrSlowFlingDoesNothing(string pixelsAndMilliseconds)
        {
            SignIn();

            // Each case is "<pixels> <milliseconds>": 90 px in 10 ms is too short and 150 px over
            // 2000 ms is too slow, so the screen stays on MainActivity.
            Assert.StartsWith("== MainActivity ==", Run("swipe left mainLayout " + pixelsAndMilliseconds));
        }

        [Theory]
        [InlineData("amy", "", "btnTermsOfService", "btnPrivacy", "logoutButton")]
        [InlineData("carl", "", "btnTermsOfService", "btnPrivacy", "logoutButton")]
        [InlineData("amy", "tap btnViewPendingVideos", "btnTermsOfService", "btnPrivacy", "logoutButton")]
        [InlineData("amy", "tap btnArrow", "button_termsofservice", "button_privacypolicy", "btnLogout")]
        [InlineData("amy", "branch", "btnTos", "btnPrivacyPolicy", "btnLogout")]
        [InlineData("amy", "questions", "termsOfServiceButton", "privacyPolicyButton", "logoutButton")]
        public void Menu_OpensTermsAndPrivacyAndLogsOutToTheUsersSignIn(string user, string to, string terms, string privacy, string logout)
        {
            // carl signs in on the coworker screen, so his logout returns there instead of to
            // LoginActivity.
            if (user == "carl") Run("wait 2.5", "tap btnCoworkerLogin", "type et_coworker_username carl", "type et_coworker_password secret3", "tap btn_coworker_login");
            else SignIn();
            // Each screen has its own menu ids, supplied by the InlineData. An empty "to" is
            // passed to the device as a command as it stands.
            Run(to == "branch" ? Steps.ToBranchCategory : to == "questions" ? Steps.ToQuestions : new[] { to });

            Assert.Contains("opened " + Config.TERMS_OF_SERVICE_URL, Run("menu " + terms));
            Assert.Contains("opened " + Config.PRIVACY_POLICY_URL, Run("menu " + privacy));
            Assert.Contains(user == "carl" ? "== LoginCoworkerActivity ==" : "== LoginActivity ==", Run("menu " + logout));
            // Logout clears all five session statics checked here: name, token, user type, user id
            // and current file.
            Assert.Equal((null, null, 0, 0L, null), (App.UserName, App.Token, App.UserTypeId, App.UserId, App.FileName));
        }
    }
}
