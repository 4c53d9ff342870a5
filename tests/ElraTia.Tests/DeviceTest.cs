using System;
using System.IO;
using System.Reflection;
using ElraTia.Droid;
using AndroidDevice;
using Xunit;

namespace ElraTia.Tests
{
    /// <summary>
    /// Base of the tests that drive the app on the device stand-in against the web-service
    /// stand-in: a fresh app run on a new device folder for each test.
    /// </summary>
    public abstract class DeviceTest : IClassFixture<ServerFixture>, IDisposable
    {
        protected readonly ServerFixture Server;
        protected readonly Device Device;
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "elratia-device-" + Guid.NewGuid().ToString("N"));

        protected DeviceTest(ServerFixture server)
        {
            Server = server;
            ResetSession();
            Device = Device.Start(typeof(ElraTia.Droid.Activities.SplashActivity).Assembly, Root);
            Device.WaitIdle(TimeSpan.FromSeconds(5));
        }

        /// <summary>Runs one device command and returns the screen after it.</summary>
        protected string Run(string command) => Device.Run(command);

        /// <summary>Runs commands in order and returns the last screen.</summary>
        protected string Run(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
            {
                screen = Device.Run(command);
            }
            return screen;
        }

        /// <summary>From the app's start: past the splash, signed in as the ambassador amy.</summary>
        protected string SignIn(string user = "amy", string password = "secret1")
        {
            return Run("wait 2.5", "type etUsername " + user, "type etPassword " + password, "tap btnLogin", "wait");
        }

        /// <summary>A new run starts as a new process would: the app's statics are cleared.</summary>
        static void ResetSession()
        {
            App.UserName = null; App.UserId = 0; App.UserTypeId = 0; App.Token = null; App.FileName = null;
            App.PicturePath = null; App.VideoPath = null; App.DatabasePath = null;
            var database = typeof(Database);
            (database.GetField("_connection", Private)?.GetValue(null) as IDisposable)?.Dispose();
            database.GetField("_connection", Private).SetValue(null, null);
            database.GetField("_path", Private).SetValue(null, null);
            GlobalUploadAsyncTask.CurrentUploads.Clear();
            typeof(GlobalUploadAsyncTask).GetField("_currentlyRunningTask", Private).SetValue(null, null);
        }

        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

        public void Dispose()
        {
            Device.Stop();
            Assert.Null(Device.CrashError);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
