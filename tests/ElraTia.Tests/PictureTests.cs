/*
 * CameraTest gives the device camera a small JPEG and a one-second MP4 written into the test
 * folder. It provides the steps from sign-in to the picture and video screens, plus the current
 * row and file paths derived from App.FileName. PictureTests checks the legacy and Camera2 capture
 * paths chosen by hardware level, the preview size picked from the camera's sizes, the confirm
 * screen's delete and save, and a separate Camera2 test screen. Every capture is judged by
 * comparing the saved file with the JPEG the camera was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Hardware.Camera2;
using Android.Util;
using ElraTia.Droid;
using ElraTia.Enums;
using ElraTia.Gateways;
using ElraTia.Models;
using Xunit;

namespace ElraTia.Tests
{
    /// <summary>
    /// A device whose camera sees a small JPEG and a one-second MP4 made for the test, and the way
    /// from the app's start to the picture and video screens.
    /// </summary>
    public abstract class CameraTest : DeviceTest
    {
        /// <summary>
        /// Fixed JPEG bytes for the camera; a saved picture must equal them exactly.
        /// </summary>
        protected readonly byte[] Jpeg = Convert.FromBase64String(
            "/9j//gAOdGVzdCBwaWN0dXJl/9sAQwABAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEB/8AACwgAAQABAQERAP/EABQAAQAAAAAAAAAAAAAAAAAAAAD/xAAUEAEAAAAAAAAAAAAAAAAAAAAA/9oACAEBAAAAPwA//9k=");
        /// <summary>
        /// A clip header with a 1000 ms length.
        /// </summary>
        protected readonly byte[] Mp4 = MovieHeader(1000);

        protected CameraTest(ServerFixture server) : base(server)
        {
            // Both files sit under Root, which the base Dispose deletes.
            Device.PictureFile = Root + "/seen.jpg";
            Device.VideoFile = Root + "/seen.mp4";
            File.WriteAllBytes(Device.PictureFile, Jpeg);
            File.WriteAllBytes(Device.VideoFile, Mp4);
        }

        /// <summary>
        /// Computed on every read from App.FileName, so they follow the current upload. Row queries
        /// the table each time and shows the latest stored status.
        /// </summary>
        protected string Picture => App.PicturePath + "/" + App.FileName + ".jpg";
        protected string Clip => App.VideoPath + "/" + App.FileName + ".mp4";
        protected Upload Row => new UploadGateway().GetUpload(App.FileName, Database.Connection);

        /// <summary>Signed in, the release accepted and the camera allowed: the picture screen.</summary>
        protected string ToPicture()
        {
            SignIn();
            return Run("tap btnArrow", "tap button_Accept", "allow");
        }

        /// <summary>The picture taken and saved, a category chosen, the three permissions allowed: the video screen.</summary>
        protected string ToVideo()
        {
            ToPicture();
            return Run("tap ringProgressBarView", "tap ib_activity_camera_confirm", "select spinnerBusinessLine Fabrikam",
                "select spinnerBranch Fabrikam Austin", "select spinnerCategory Day on the Job", "tap btnContinue", "tap btnRecord", "allow");
        }

        /// <summary>An MP4 of a file-type box and a movie header (mvhd) giving the clip's length.</summary>
        internal static byte[] MovieHeader(int millis)
        {
            var bytes = new List<byte>();
            // BitConverter gives host byte order, and reversing it yields big-endian on a
            // little-endian host, which is the order MP4 box fields use.
            void Int(int v) => bytes.AddRange(BitConverter.GetBytes(v).Reverse());
            // Each char becomes one byte, so tags must be ASCII.
            void Tag(string t) => bytes.AddRange(t.Select(c => (byte)c));
            // The ftyp box takes 16 bytes: a 4-byte size, 8 tag bytes and one 4-byte int.
            Int(16); Tag("ftypisom"); Int(0);
            // moov is 116 bytes: an 8-byte header plus a 108-byte mvhd. The mvhd is 8 header bytes
            // plus the 25 ints below at 4 bytes each.
            Int(116); Tag("moov"); Int(108); Tag("mvhd");
            foreach (var v in new[] { 0, 0, 0, 1000, millis, 0x10000, 0x1000000, 0, 0, 0x10000, 0, 0, 0, 0x10000, 0, 0, 0, 0x40000000, 0, 0, 0, 0, 0, 0, 2 }) Int(v);
            return bytes.ToArray();
        }
    }

    public class PictureTests : CameraTest
    {
        public PictureTests(ServerFixture server) : base(server) { }

        [Fact]
        public void LegacyPicture_PreviewsThenTheRingSavesTheCamerasJpegAndOpensTheConfirmScreen()
        {
            // Limited hardware takes the legacy path, previewing at 800x480 on a 1280x800 view.
            Device.CameraLevel = InfoSupportedHardwareLevel.Limited;

            Assert.Contains("pictureTextureView  TextureView  available 1280x800  preview 800x480", ToPicture());
            Assert.Equal(EnumProcessStatus.TakingPicture, Row.ProcessStatus);

            Assert.Contains("== PictureConfirmActivity ==", Run("tap ringProgressBarView"));
            Assert.Equal(Jpeg, File.ReadAllBytes(Picture));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Camera2Picture_RunsTheFocusAndExposureSequenceThenSavesTheJpeg(bool dimScene)
        {
            // Full hardware takes the Camera2 path. With and without a dim scene, the result must
            // be the same JPEG.
            Device.CameraLevel = InfoSupportedHardwareLevel.Full;
            Device.DimScene = dimScene;

            Assert.Contains("pictureTextureView  TextureView  available 1280x800  preview 1920x1080", ToPicture());

            Assert.Contains("== PictureConfirmActivity ==", Run("tap ringProgressBarView"));
            Assert.Equal(Jpeg, File.ReadAllBytes(Picture));
        }

        [Fact]
        public void PictureConfirm_ShowsThePictureTrashDeletesItSaveStoresItsSize()
        {
            ToPicture();
            var screen = Run("tap ringProgressBarView");
            Assert.Contains("image \"" + App.FileName + ".jpg\"", screen);

            // Back asks before deleting, and the negative button keeps the picture.
            Assert.Contains("dialog \"Delete picture\"", Run("back"));
            Assert.Contains("== PictureConfirmActivity ==", Run("dialog negative"));
            Assert.True(File.Exists(Picture));
            Run("tap ib_activity_camera_trash");
            Assert.Contains("== PictureActivity ==", Run("dialog positive"));
            Assert.False(File.Exists(Picture));
            // Trash sets the size back to 0 and the process status back to Started.
            Assert.Equal((0, EnumProcessStatus.Started), (Row.PictureSize, Row.ProcessStatus));

            Run("tap ringProgressBarView");
            Assert.Contains("== BranchCategoryActivity ==", Run("tap ib_activity_camera_confirm"));
            // Confirm stores the JPEG's byte length and the Confirmed status.
            Assert.Equal((Jpeg.Length, EnumProcessStatus.Confirmed), (Row.PictureSize, Row.ProcessStatus));
        }

        [Fact]
        public void Camera2TestScreen_PreviewsAndTakesThePictureThroughPictureService()
        {
            ToPicture();

            // Opened on top of the picture screen; the same JPEG arrives through a different view
            // and ring.
            Assert.Contains("view  Camera2TextureView  available 800x1280  preview 1920x1080", Run("start TestCamera2Activity"));
            Assert.Contains("== PictureConfirmActivity ==", Run("tap rpbvDefined"));
            Assert.Equal(Jpeg, File.ReadAllBytes(Picture));
        }

        [Theory]
        [InlineData("1280x800 1280x720", "1280x800  preview 1280x800")]
        [InlineData("1920x1080 1280x720 800x480", "1280x800  preview 800x480")]
        [InlineData("1920x1080 1280x720 640x480", "1280x720  preview 1280x720")]
        public void LegacyPreview_TakesTheViewsSizeElseItsShapeElseTheNearestHeight(string cameraSizes, string shown)
        {
            // Turns "1920x1080 1280x720" into the Size array the camera reports.
            Device.CameraSizes = cameraSizes.Split(' ').Select(s => s.Split('x').Select(int.Parse).ToArray()).Select(s => new Size(s[0], s[1])).ToArray();

            Assert.Contains("pictureTextureView  TextureView  available " + shown, ToPicture());
            Assert.Contains("== PictureConfirmActivity ==", Run("tap ringProgressBarView"));
        }
    }
}
