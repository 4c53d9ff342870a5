/*
 * Checks how a row's picture and clip travel to the web-service server and what the app shows and
 * stores meanwhile. A row enters either by recording through the screens or by direct insertion
 * with its files on disk. Arrival is judged from the server's uploads folder and from the
 * notifications printed on screen. PatchDelay slows the server's PATCH replies so a test can look
 * at an upload in progress, while FailAll and AbsoluteLocation change how the server answers.
 * Disposal cancels running uploads and clears the delay so nothing carries into the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Android.OS;
using AndroidDevice;
using ElraTia.Droid;
using ElraTia.Droid.Clients;
using ElraTia.Droid.Services;
using ElraTia.Enums;
using ElraTia.Gateways;
using ElraTia.Includes.Classes;
using ElraTia.Models;
using Xunit;

namespace ElraTia.Tests
{
    /// <summary>
    /// Base of the upload tests: the video confirm screen reached through the screens, rows built
    /// directly for the rule tests, and the uploads that reached the web-service stand-in.
    /// </summary>
    public abstract class UploadTest : DeviceTest, IDisposable
    {
        protected readonly UploadGateway Gateway = new UploadGateway();

        protected UploadTest(ServerFixture server) : base(server) { }

        /// <summary>
        /// Write-only setter for the server's static PATCH delay, which every test using the server
        /// shares.
        /// </summary>
        protected static TimeSpan PatchDelay { set => RallaTixServer.Server.PatchDelay = value; }

        /// <summary>
        /// Returns the stored row, or null once its upload has finished and the row has been
        /// removed.
        /// </summary>
        protected Upload Row(string fileName) => Gateway.GetUpload(fileName, Database.Connection);

        /// <summary>
        /// .jpg files live in the picture folder and anything else in the video folder.
        /// </summary>
        protected static string Local(string file) => (file.EndsWith(".jpg") ? App.PicturePath : App.VideoPath) + "/" + file;

        /// <summary>From the app's start: release accepted, picture and clip taken, branch Northwind Seattle, category 11.</summary>
        protected Upload RecordVideo()
        {
            SignIn();
            // The 1.2 s wait before the final record tap passes the first second of recording,
            // during which a stop tap is ignored.
            Run("swipe left mainLayout", "tap button_Accept", "allow", "tap ringProgressBarView", "tap ib_activity_camera_confirm",
                "select spinnerBusinessLine Northwind Partners", "select spinnerBranch Northwind Seattle",
                "select spinnerCategory Customer Testimonial", "tap btnContinue", "tap btnRecord", "allow", "tap rpbvDefinedRecord", "wait 1.2");
            Assert.Contains("VideoConfirmActivity", Run("tap rpbvDefinedRecord"));
            // App.FileName names the row the recording created.
            return Row(App.FileName);
        }

        /// <summary>A 5 s clip, padded with a free box to at least this many bytes.</summary>
        protected static byte[] Clip(int size = 0)
        {
            var clip = CameraTest.MovieHeader(5000);
            // A free box needs an 8-byte header: the 4-byte size, reversed here into big-endian
            // order, followed by "free". A pad under 8 therefore leaves the clip as is. Example:
            // size 3 << 20 with an n-byte clip gives pad 3,145,728 − n, so the result is exactly
            // 3,145,728 bytes.
            var pad = Math.Max(0, size - clip.Length);
            return pad < 8 ? clip : clip.Concat(BitConverter.GetBytes(pad).Reverse()).Concat("free"u8.ToArray()).Concat(new byte[pad - 8]).ToArray();
        }

        /// <summary>A row as Save leaves it, with its picture and clip (rule tests only).</summary>
        protected Upload BuildRow(string firstName)
        {
            // Status Created, user type Ambassador, category 11 and branch 101, with VideoSize the
            // length of the unpadded clip written below.
            var row = new Upload { UserId = App.UserId, UserName = App.UserName, UserType = EnumUserTypeId.Ambassador, FirstName = firstName, LastName = "Archer",
                FileName = Guid.NewGuid().ToString("N"), Created = DateTime.UtcNow, VideoSize = Clip().Length, Status = EnumUploadStatus.Created, VideoTypeId = 11, BranchId = 101 };
            File.WriteAllBytes(Local(row.FileName + ".jpg"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Local(row.FileName + ".mp4"), Clip());
            Gateway.Insert(row, Database.Connection);
            return row;
        }

        /// <summary>The one complete upload of that file at the stand-in: its bytes, metadata, OS header and user.</summary>
        protected (byte[] Bytes, Dictionary<string, string> Metadata) Arrived(string file)
        {
            // Each upload at the server is a .json record next to a .bin of received bytes. An
            // upload is complete when the .bin holds its declared Length. Single throws unless
            // exactly one complete upload carries this filename, so a missing or duplicate upload
            // fails the test.
            return Directory.GetFiles(Server.UploadsFolder, "*.json").Select(json =>
            {
                var upload = JsonDocument.Parse(File.ReadAllText(json)).RootElement;
                var metadata = upload.GetProperty("Metadata").Deserialize<Dictionary<string, string>>();
                // The OS and user name come from the record, not the metadata. Folding them in
                // lets one dictionary comparison check everything.
                metadata["OperatingSystem"] = upload.GetProperty("OperatingSystem").GetString();
                metadata["Username"] = upload.GetProperty("Username").GetString();
                var bytes = File.ReadAllBytes(Path.ChangeExtension(json, ".bin"));
                return (Bytes: bytes, Metadata: metadata, Complete: bytes.Length == upload.GetProperty("Length").GetInt64());
            }).Where(u => u.Complete && u.Metadata["filename"] == file).Select(u => (u.Bytes, u.Metadata)).Single();
        }

        /// <summary>"First picture" or "First video" for each upload notification on the screen, in order.</summary>
        protected static IEnumerable<string> Notified(string screen) =>
            Regex.Matches(screen, "notification 0 \"Good News!!\": \"(\\w+) Archer, your (\\w+) from").Select(m => m.Groups[1].Value + " " + m.Groups[2].Value);

        void IDisposable.Dispose()
        {
            // Running uploads are cancelled first so none keeps writing after the test ends.
            foreach (var task in GlobalUploadAsyncTask.CurrentUploads.ToList()) task._client.Cancel();
            PatchDelay = TimeSpan.Zero;
            // Runs the inherited Dispose once the uploads are stopped.
            Dispose();
        }
    }

    public class UploadTests : UploadTest
    {
        public UploadTests(ServerFixture server) : base(server) { }

        [Fact]
        public void SaveWithWifi_OpensThankYouWhileThePictureThenTheVideoGoOutWithTheirMetadata_ThenTheRowLeaves()
        {
            var row = RecordVideo();
            // A 12 s PATCH delay keeps the upload in progress while the Thank You screen and the
            // row status are checked.
            PatchDelay = TimeSpan.FromSeconds(12);

            var saved = Run("tap btnSave");
            Assert.Contains("ThankYouActivity", saved);
            Assert.True(GlobalUploadAsyncTask.IsCurrentlyUploading(row));
            Assert.Equal(EnumUploadStatus.UploadInProgress, Row(row.FileName).Status);

            PatchDelay = TimeSpan.Zero;
            // Clearing the delay lets the upload finish, and the picture's notice must come before
            // the video's.
            Assert.Equal(new[] { "Amy picture", "Amy video" }, Notified(saved + Run("wait")));
            Assert.Null(Row(row.FileName));
            // VideoLength is "0:00" for the picture and "00:05" for the clip.
            foreach (var (file, type, length) in new[] { (row.FileName + ".jpg", "image/jpeg", "0:00"), (row.FileName + ".mp4", "video/mp4", "00:05") })
            {
                var arrived = Arrived(file);
                Assert.Equal(File.ReadAllBytes(Local(file)), arrived.Bytes);
                Assert.Equal(new Dictionary<string, string>
                {
                    ["filename"] = file, ["FirstName"] = row.FirstName, ["LastName"] = row.LastName, ["Content-Type"] = type,
                    ["Content-Length"] = arrived.Bytes.Length.ToString(), ["IpAddress"] = "10.0.2.15", ["UserId"] = row.UserId.ToString(),
                    ["VideoTypeId"] = row.VideoTypeId.ToString(), ["UserTypeId"] = "1", ["BranchId"] = row.BranchId.ToString(),
                    ["VideoLength"] = length, ["OperatingSystem"] = "0", ["Username"] = "amy"
                }, arrived.Metadata);
            }
        }

        [Fact]
        public void Queue_ASecondTaskWaitsForTheFirst_ThenTheUsersNextIncompleteUploadStarts_NoUploadQueuedTwice()
        {
            SignIn();
            var rows = new[] { BuildRow("Ann"), BuildRow("Bea"), BuildRow("Cy") };
            // Only the first two rows get tasks, so Cy's row is left for the queue to find.
            var tasks = rows.Take(2).Select(row => new UploadVideoAsyncTask(new TusClient(), new DeviceService(), row, Gateway)).ToList();
            // A 1 s delay keeps Ann's upload running while the queue is inspected.
            PatchDelay = TimeSpan.FromSeconds(1);

            tasks.ForEach(GlobalUploadAsyncTask.AddUpload);
            // A second task for Ann's row, which is already queued, must not be added.
            GlobalUploadAsyncTask.AddUpload(new UploadVideoAsyncTask(new TusClient(), new DeviceService(), rows[0], Gateway));

            // Only Ann's task runs, and Bea's waits as Pending.
            Assert.Equal(new[] { true, false, false }, rows.Select(GlobalUploadAsyncTask.IsCurrentlyUploading));
            Assert.Equal(tasks, GlobalUploadAsyncTask.CurrentUploads);
            Assert.Equal(AsyncTask.Status.Pending, tasks[1].GetStatus());
            // After Bea, Cy's incomplete row is started even though no task was added for it.
            Assert.Equal(new[] { "Ann picture", "Ann video", "Bea picture", "Bea video", "Cy picture", "Cy video" }, Notified(Run("wait")));
            Assert.All(rows, row => Assert.Null(Row(row.FileName)));
            Assert.Empty(GlobalUploadAsyncTask.CurrentUploads);
        }

        [Fact]
        public void AServerGivingFullUploadUrls_GetsTheBytesAtThem()
        {
            SignIn();
            var row = BuildRow("Ann");
            // With AbsoluteLocation the server answers with full upload URLs, and the bytes must
            // still reach them.
            RallaTixServer.Server.AbsoluteLocation = true;
            // The pending-videos play button uploads the row. The flag is cleared in finally so
            // other tests get the default replies.
            try { Run("tap btnViewPendingVideos", "tap BtnPlayUpload"); }
            finally { RallaTixServer.Server.AbsoluteLocation = false; }

            Assert.Null(Row(row.FileName));
            Assert.Equal(Clip(), Arrived(row.FileName + ".mp4").Bytes);
        }

        [Fact]
        public void AStoredVideoUploadTheServerFailsHalfWay_StaysPendingWithoutTheDoneNotice()
        {
            SignIn();
            var row = BuildRow("Ann");
            var clip = new FileInfo(Local(row.FileName + ".mp4"));
            // The clip is padded to 3 MiB so it spans several 1 MiB chunks.
            File.WriteAllBytes(clip.FullName, Clip(3 << 20));
            // The video upload is registered first and its id stored as VideoUploadGuid, so the
            // task continues an upload the server knows.
            var url = new TusClient().Create(Config.RALLATIX_WS_RESUMABLE_UPLOAD_URL, clip, "1001", "1", "Ann", "Archer", "", "11", "101", "00:05", App.Token, "0");
            row.VideoUploadGuid = url.Substring(url.LastIndexOf('/') + 1);
            Gateway.Update(row, Database.Connection);
            var client = new TusClient();
            // The server fails from the clip's second chunk on.
            client.Uploading += (sent, total) => RallaTixServer.Server.FailAll = total > 1 << 20;

            string screen;
            // FailAll is cleared in finally so the failures stop with this test.
            try { GlobalUploadAsyncTask.AddUpload(new UploadVideoAsyncTask(client, new DeviceService(), row, Gateway)); screen = Run("wait"); }
            finally { RallaTixServer.Server.FailAll = false; }

            // Only the picture's notice appears, and the row stays UploadInProgress.
            Assert.Equal(new[] { "Ann picture" }, Notified(screen));
            Assert.Equal(EnumUploadStatus.UploadInProgress, Row(row.FileName).Status);
        }

        [Fact]
        public void StoredUploadsTheServerDoesNotKnow_AreSentAgainUnderNewGuids()
        {
            SignIn();
            var row = BuildRow("Ann");
            // Both ids are random guids the server never issued.
            row.PictureUploadGuid = Guid.NewGuid().ToString("N");
            row.VideoUploadGuid = Guid.NewGuid().ToString("N");
            Gateway.Update(row, Database.Connection);

            Run("tap btnViewPendingVideos", "tap BtnPlayUpload");

            // Both files still arrive whole under new uploads, and the row is removed.
            Assert.Null(Row(row.FileName));
            foreach (var file in new[] { row.FileName + ".jpg", row.FileName + ".mp4" })
            {
                Assert.Equal(File.ReadAllBytes(Local(file)), Arrived(file).Bytes);
            }
        }
    }
}
