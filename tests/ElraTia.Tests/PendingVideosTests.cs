/*
 * Tests the pending videos list against uploads queued in GlobalUploadAsyncTask. It covers pausing
 * and resuming from the server's stored bytes, the Wi-Fi and battery rules for resuming, and the
 * one-upload-at-a-time rule together with swipes that remove rows. PatchDelay is set to hold
 * chunks on the server so an upload is still in progress while the list is read. A row disappears
 * once its upload completes, so a null Row means the upload finished or was removed.
 */
using System;
using System.IO;
using ElraTia.Droid;
using ElraTia.Droid.Clients;
using ElraTia.Droid.Services;
using Xunit;

namespace ElraTia.Tests
{
    public class PendingVideosTests : UploadTest
    {
        public PendingVideosTests(ServerFixture server) : base(server) { }

        [Fact]
        public void PendingList_PausesTheRunningUploadHalfWay_ThenResumesItFromTheServersOffset()
        {
            // A 3 MiB clip (3 << 20 bytes) is large enough for a pause to land part way through.
            File.WriteAllBytes(Root + "/clip.mp4", Clip(3 << 20));
            Run("video " + Root + "/clip.mp4");
            var row = RecordVideo();
            // At 12 s per chunk the upload is still partial when the list opens, about 30 s after
            // Save.
            PatchDelay = TimeSpan.FromSeconds(12);

            // Each step waits 10 s while the upload runs: the list opens about 30 s after Save.
            Run("tap btnSave", "tap btn_activity_thank_you_main_menu");
            var list = Run("tap btnViewPendingVideos");
            row = Row(row.FileName);
            var stored = Path.Combine(Server.UploadsFolder, row.VideoUploadGuid + ".bin");
            var sent = new FileInfo(stored).Length;
            // The bytes on the server lie strictly between 0 and the size, and the shown
            // percentage is their floored ratio. For example, 1048576 of 3145728 bytes gives 33.
            Assert.InRange(sent, 1, row.VideoSize - 1);
            Assert.Equal(Math.Floor(sent * 100.0 / row.VideoSize), row.PercentageUploaded);
            // The stored start date has no kind; it is treated as UTC and shown in local time.
            var start = DateTime.SpecifyKind(row.VideoUploadStartDate.Value, DateTimeKind.Utc).ToLocalTime().ToString();
            Assert.Contains("image \"" + row.FileName + ".jpg\"\n        TvStatus  TextView  \"UploadInProgress\"\n        TvPendingDateCreated  TextView  \"" + start
                + "\"\n        UploadProgress  ProgressBar  progress " + row.PercentageUploaded + "\n        BtnPauseUpload  ImageButton\n", list);

            Assert.Contains("BtnPauseUpload  ImageButton [hidden]\n        BtnPlayUpload  ImageButton\n", Run("tap BtnPauseUpload"));
            // Pausing takes the upload off the queue but keeps its row.
            Assert.Empty(GlobalUploadAsyncTask.CurrentUploads);
            Assert.NotNull(Row(row.FileName));

            // Resumed, held at its next chunk and paused again: the row stays, the chunk is not kept.
            PatchDelay = TimeSpan.FromSeconds(20);
            Run("tap BtnPlayUpload", "tap BtnPauseUpload");
            Assert.NotNull(Row(row.FileName));
            // The server file's length is unchanged: the chunk held during the second run was cut
            // off by the pause and not stored.
            Assert.Equal(sent, new FileInfo(stored).Length);

            PatchDelay = TimeSpan.Zero;
            // With no delay the resumed upload finishes within 3.5 s. The row leaves the list, and
            // the server file equals the local clip byte for byte.
            Assert.Contains("0 rows", Run("tap BtnPlayUpload", "wait 3.5"));
            Assert.Null(Row(row.FileName));
            Assert.Equal(File.ReadAllBytes(Local(row.FileName + ".mp4")), File.ReadAllBytes(stored));
        }

        [Theory]
        [InlineData("mobile", "battery 80", "Please connect to Wifi before resuming upload")]
        [InlineData("wifi", "battery 24", "Please make sure your device is either charging or above 25% before resuming upload")]
        [InlineData("wifi", "battery 24 charging", null)]
        [InlineData("wifi", "battery 25", null)]
        public void Resume_NeedsWifiAndChargingOrAQuarterCharge(string network, string battery, string toast)
        {
            SignIn();
            var row = BuildRow("Ann");

            // Network and battery are set while on the list, so the rules are checked when play is
            // tapped.
            var screen = Run("tap btnViewPendingVideos", network, battery, "tap BtnPlayUpload");

            // A toast means the resume was refused and the row remains. Otherwise the whole clip
            // arrived: 24% is refused unless charging, and 25% passes.
            if (toast != null)
            {
                Assert.Contains("toast \"" + toast + "\"", screen);
                Assert.NotNull(Row(row.FileName));
                return;
            }
            Assert.DoesNotContain("toast", screen);
            Assert.Null(Row(row.FileName));
            Assert.Equal(Clip(), Arrived(row.FileName + ".mp4").Bytes);
        }

        [Fact]
        public void WhileOneRuns_ResumingAnotherOrAQueuedOneToastsBusy_AndSwipesRemoveTheShownRowsUploads()
        {
            SignIn();
            var ann = BuildRow("Ann");
            var bea = BuildRow("Bea");
            // Ann at 50% and Bea at 0% let the "progress 0" check below tell which row survived
            // the swipe.
            ann.PercentageUploaded = 50;
            Gateway.Update(ann, Database.Connection);
            // 30 s per chunk keeps Ann's upload running for the rest of the test.
            PatchDelay = TimeSpan.FromSeconds(30);

            // Ann's upload runs, held at its first chunk; the list refreshes meanwhile.
            Run("tap btnViewPendingVideos", "tap BtnPlayUpload#0");
            Assert.Contains("toast \"Please pause or finish the current upload before beginning another upload\"", Run("tap BtnPlayUpload#1"));
            // Bea's upload queued behind Ann's, as a Save does, still waits for it.
            var beaTask = new UploadVideoAsyncTask(new TusClient(), new DeviceService(), bea, Gateway);
            GlobalUploadAsyncTask.AddUpload(beaTask);
            Assert.Contains("toast \"Please pause or finish the current upload before beginning another upload\"", Run("tap BtnPlayUpload#1"));
            Assert.True(GlobalUploadAsyncTask.IsCurrentlyUploading(ann));

            // Swiping Ann's row away removes both the row and its running upload, leaving only
            // Bea's queued task.
            var list = Run("swipe-row 0 left");
            Assert.Contains("1 rows", list);
            Assert.Contains("progress 0", list);
            Assert.Equal(new[] { beaTask }, GlobalUploadAsyncTask.CurrentUploads);
            Assert.Null(Row(ann.FileName));
            Assert.NotNull(Row(bea.FileName));

            // Swiping the remaining row right removes Bea as well and empties the queue.
            Assert.Contains("0 rows", Run("swipe-row 0 right"));
            Assert.Null(Row(bea.FileName));
            Assert.Empty(GlobalUploadAsyncTask.CurrentUploads);
        }
    }
}
