/*
 * Drives the likeness release screen after signing in as amy. It covers the form text and the
 * Accept button, the causes that keep Accept disabled or make it alert, the camera permission's
 * deny and allow paths, and Decline with and without an upload row. Rows are read and written
 * through an UploadGateway on the app's own Database.Connection, so each assertion sees exactly
 * what the app stored during the run.
 */
using System.IO;
using AndroidDevice;
using ElraTia.Droid;
using ElraTia.Enums;
using ElraTia.Gateways;
using Xunit;

namespace ElraTia.Tests
{
    public class LikenessReleaseTests : DeviceTest
    {
        /// <summary>
        /// The connection is passed on each call, so the gateway always works on the
        /// Database.Connection that the base class reset for this test.
        /// </summary>
        private readonly UploadGateway _gateway = new UploadGateway();

        public LikenessReleaseTests(ServerFixture server) : base(server) { }

        [Fact]
        public void LikenessRelease_ShowsTheFormThenAcceptInsertsACreatedRowAndOpensThePictureScreen()
        {
            SignIn();
            // The first arrow tap opens the release screen, and the right swipe on its layout
            // returns to the main screen.
            Assert.Contains("== MainActivity ==", Run("tap btnArrow", "swipe right layoutLikenessRelease"));

            var screen = Run("tap btnArrow");
            Assert.Contains("textview_likenessReleaseForm  TextView  \"LIKENESS RELEASE", screen);
            Assert.Contains("button_Accept  Button  \"Accept\"\n", screen);
            Assert.Contains("permission prompt: android.permission.CAMERA", Run("tap button_Accept"));
            Assert.Contains("== PictureActivity ==", Run("allow"));

            // Accept inserts exactly one row for amy. Its file name is the one the app keeps in
            // App.FileName, and it is stored as Created for an Ambassador.
            var upload = Assert.Single(_gateway.GetUploadsForUser("amy", Database.Connection));
            Assert.Equal((App.FileName, EnumUploadStatus.Created, EnumUserTypeId.Ambassador), (upload.FileName, upload.Status, upload.UserType));
            Assert.False(string.IsNullOrEmpty(upload.FileName));
        }

        [Theory]
        [InlineData("offline", "\"No internet connection. The likeness release form needs a connection before a customer can be recorded.\"")]
        [InlineData("failing", "\"Could not get the likeness release form. Please try again.\"")]
        [InlineData("old", "This version of the app is no longer supported.")]
        public void Accept_StaysDisabledWithoutTheForm(string cause, string shown)
        {
            SignIn();
            // Each cause breaks the form fetch in its own way: no network, the server failing
            // every call, or a version code below the lowest one supported.
            Device.Network = cause == "offline" ? DeviceNetwork.Offline : DeviceNetwork.Wifi;
            RallaTixServer.Server.FailAll = cause == "failing";
            if (cause == "old") App.VersionCode = "0.9";
            string screen;
            // FailAll is shared server state, so it is switched off in finally even if the tap
            // throws; otherwise later tests would see every call fail.
            try { screen = Run("tap btnArrow"); }
            finally { RallaTixServer.Server.FailAll = false; }

            Assert.Contains(shown, screen);
            Assert.Contains("button_Accept  Button  \"Accept\" [disabled]", screen);
            // The unsupported-version case leaves a dialog open, which is dismissed first so the
            // next tap reaches the button.
            if (cause == "old") Run("dialog positive");
            Assert.Contains("ignored: the view is disabled", Run("tap button_Accept"));
        }

        [Theory]
        [InlineData("free-space 1", "There is not enough free space on this device to record a video.")]
        [InlineData("hd off", "The front camera of this device cannot record HD video.")]
        public void Accept_WithoutSpaceOrHd_AlertsAgainOnEachTapAndInsertsNothing(string state, string alert)
        {
            SignIn();
            // The state command runs on the release screen before Accept, for example "free-space
            // 1" or "hd off".
            Run("tap btnArrow", state);

            Assert.Contains(alert, Run("tap button_Accept"));
            // Dismissing the alert and tapping again alerts again. The table stays empty, so both
            // checks run before any row is inserted.
            Assert.Contains(alert, Run("dialog positive", "tap button_Accept"));
            Assert.Equal(0, _gateway.GetRecordCount(Database.Connection));
        }

        [Fact]
        public void Accept_CameraDenied_ToastsThenAcceptAsksAgainWithTheReasonForTheSameRow()
        {
            SignIn();
            Run("tap btnArrow", "tap button_Accept");

            // After a denial the row and App.FileName are kept. The next Accept shows the reason
            // dialog, and its neutral button brings the prompt back.
            Assert.Contains("toast \"Permission denied to read your Camera\"", Run("deny"));
            var fileName = App.FileName;
            Assert.Contains("The camera permission is needed", Run("tap button_Accept"));
            Assert.Contains("== PictureActivity ==", Run("dialog neutral", "allow"));
            // The second Accept goes on with the row the first one made.
            Assert.Equal(fileName, Assert.Single(_gateway.GetUploadsForUser("amy", Database.Connection)).FileName);
            Assert.Equal(fileName, App.FileName);
        }

        [Fact]
        public void Decline_ClosesAtOnceWithoutAnUploadElseAsksThenMarksTheRowDeletedAndRemovesItsFiles()
        {
            SignIn();
            // With no upload yet, Decline goes straight back to the main screen without a dialog.
            Assert.Contains("== MainActivity ==", Run("tap btnArrow", "tap button_Decline"));

            // Accepting and then denying leaves a row and a file name without reaching the picture
            // screen, which gives a row to discard.
            Run("tap btnArrow", "tap button_Accept", "deny");
            var upload = _gateway.GetUpload(App.FileName, Database.Connection);
            // The sizes and the two files are set up by hand so the discard can be seen to zero
            // the sizes and delete both files.
            upload.PictureSize = upload.VideoSize = 3;
            _gateway.Update(upload, Database.Connection);
            string picture = App.PicturePath + "/" + upload.FileName + ".jpg", video = App.VideoPath + "/" + upload.FileName + ".mp4";
            File.WriteAllText(picture, "jpg");
            File.WriteAllText(video, "mp4");

            Assert.Contains("Discard this submission?", Run("tap button_Decline"));
            Assert.Contains("== MainActivity ==", Run("dialog positive"));
            upload = _gateway.GetUpload(upload.FileName, Database.Connection);
            // The row is kept rather than removed: it is flagged deleted, its process status is
            // UploadDeleted and both sizes are zero.
            Assert.Equal((true, EnumProcessStatus.UploadDeleted, 0L, 0L), (upload.IsDeleted, upload.ProcessStatus, upload.PictureSize, upload.VideoSize));
            Assert.False(File.Exists(picture) || File.Exists(video));
            Assert.Null(App.FileName);
        }
    }
}
