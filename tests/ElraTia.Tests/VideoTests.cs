/*
 * Drives the video screen, its confirm screen and the test recording screen with Run commands. It
 * checks the clip file, the row's video size and process status, and which screen follows each
 * input. Each test reaches the camera through ToVideo or ToPicture. Any written clip must equal
 * the Mp4 bytes exactly.
 */
using System.IO;
using System.Reflection;
using System.Timers;
using Android.Widget;
using AndroidDevice;
using ElraTia.Droid.Activities;
using ElraTia.Droid.Customs.Views;
using ElraTia.Enums;
using Xunit;

namespace ElraTia.Tests
{
    public class VideoTests : CameraTest
    {
        public VideoTests(ServerFixture server) : base(server) { }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RecordVideo_TheRingStartsThenATapOrTheTimerStopsWritingTheClip(bool byTimer)
        {
            // The texture view reports a 1920x1080 surface and preview, and the row is marked as
            // recording.
            Assert.Contains("svideoTextureView  TextureView  available 1920x1080  preview 1920x1080", ToVideo());
            Assert.Equal(EnumProcessStatus.RecordingVideo, Row.ProcessStatus);

            // After 1.1 s the ring has advanced, but no clip exists until recording stops.
            Run("tap rpbvDefinedRecord", "wait 1.1");
            Assert.True(Device.View<RingProgressBarView>("rpbvDefinedRecord").Progress > 0);
            Assert.False(File.Exists(Clip));
            // The private _timer is read by reflection from the current activity, and the 0.5 s
            // wait below gives it time to fire.
            if (byTimer)
            {
                // The 90-second timer, brought forward to a tenth of a second.
                ((Timer)typeof(VideoActivity).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Device.Activity)).Interval = 100;
            }

            // Either way recording stops, the confirm screen opens and the clip is written.
            Assert.Contains("== VideoConfirmActivity ==", Run(byTimer ? "wait 0.5" : "tap rpbvDefinedRecord"));
            Assert.Equal(Mp4, File.ReadAllBytes(Clip));
        }

        [Fact]
        public void VideoConfirm_StoresTheSizePlaysAndPausesWantsWifiToSaveAndAsksBeforeDeleting()
        {
            ToVideo();
            // The 1.1 s wait passes the first second, so the second tap stops recording.
            Run("tap rpbvDefinedRecord", "wait 1.1", "tap rpbvDefinedRecord");
            Assert.Equal(Mp4.Length, Row.VideoSize);
            // The player is videoFrameLayout's first child.
            var player = (PlaybackSurfaceView)Device.View<FrameLayout>("videoFrameLayout").GetChildAt(0);

            // Play hides the confirm overlay, and a tap on the video shows the pause overlay.
            Assert.Contains("frameLayoutVideoConfirm  FrameLayout [hidden]", Run("tap btnVideoPlay"));
            Assert.Contains("frameLayoutPause  FrameLayout\n", Run("tap videoFrameLayout"));
            // Pausing brings the overlay back with playback unfinished, while playing another 1.2
            // s completes it.
            Assert.Contains("frameLayoutVideoConfirm  FrameLayout\n", Run("tap btnVideoPause", "wait 1.2"));
            Assert.False(player.PlayerCompleted);
            Run("tap btnVideoPlay", "wait 1.2");
            Assert.True(player.PlayerCompleted);
            Assert.Contains("frameLayoutVideoConfirm  FrameLayout\n", Device.Screen);

            // On mobile data, Save raises a Warning dialog.
            Device.Network = DeviceNetwork.Mobile;
            Assert.Contains("dialog \"Warning\"", Run("tap btnSave"));
            // Neutral closes the warning, and Back then asks whether to delete the video.
            Assert.Contains("dialog \"Delete video\"", Run("dialog neutral", "back"));
            // Negative keeps the clip. Trash asks again, and positive deletes the clip, returns to
            // recording and resets the row's size and status.
            Run("dialog negative", "tap btnTrash");
            Assert.True(File.Exists(Clip));
            Assert.Contains("== VideoActivity ==", Run("dialog positive"));
            Assert.False(File.Exists(Clip));
            Assert.Equal((0L, EnumProcessStatus.Unknown), (Row.VideoSize, Row.ProcessStatus));
        }

        [Fact]
        public void VideoTestScreen_TapsStartAndStopARecording()
        {
            ToPicture();

            // On the test screen the first tap starts recording without writing a file. The second
            // tap stops it and writes the clip, staying on the same screen.
            Run("start TestCamera2VidActivity", "tap rpbvDefinedVideo");
            Assert.False(File.Exists(Clip));
            Assert.Contains("== TestCamera2VidActivity ==", Run("tap rpbvDefinedVideo"));
            Assert.Equal(Mp4, File.ReadAllBytes(Clip));
        }

        /// <summary>While recording, a tap within a second of the start and a right swipe are ignored and a call stops it; else a call does nothing and the swipe leaves.</summary>
        [Theory]
        [InlineData(true, "tap rpbvDefinedRecord", "VideoActivity", false)]
        [InlineData(true, "swipe right videoFrameLayout", "VideoActivity", false)]
        [InlineData(true, "ring", "VideoConfirmActivity", true)]
        [InlineData(false, "ring", "VideoActivity", false)]
        [InlineData(false, "swipe right videoFrameLayout", "VideoExplainActivity", false)]
        public void VideoScreen_TakesInputAsTheRecordingAllows(bool recording, string command, string screen, bool clipWritten)
        {
            ToVideo();
            // In recording cases the command follows the start tap at once, inside the first
            // second.
            if (recording) Run("tap rpbvDefinedRecord");

            // The screen header and the clip's presence show how the input was taken.
            Assert.Contains("== " + screen + " ==", Run(command));
            Assert.Equal(clipWritten, File.Exists(Clip));
        }
    }
}
