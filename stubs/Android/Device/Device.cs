// Stand-in for the Android platform: the device. It starts the app from its manifest and its
// [Application] and launcher activity, runs one UI thread with a message queue, keeps the activity
// back stack and drives the lifecycle, and holds the state the system services report.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Activity = Android.App.Activity;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace AndroidDevice
{
    public enum DeviceNetwork { Wifi, Mobile, Offline }

    public sealed partial class Device
    {
        const long QuietMillis = 200;
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        /// <summary>
        /// Only these three count as runtime permissions here, so any other declared permission is
        /// granted at start. Android grants only normal permissions at install and asks at run time
        /// for all dangerous ones, such as storage or location.
        /// </summary>
        static readonly string[] Dangerous = { Android.Manifest.Permission.Camera, Android.Manifest.Permission.RecordAudio, Android.Manifest.Permission.ReadPhoneState };
        static readonly object StartLock = new object();
        static int _http;
        static long _lastBackground;

        readonly Assembly _app;
        readonly Handler _main;
        readonly string _appTheme;
        readonly HashSet<string> _declared = new HashSet<string>(), _granted = new HashSet<string>(), _denied = new HashSet<string>();
        readonly List<string> _toasts = new List<string>(), _opened = new List<string>();
        readonly List<KeyValuePair<int, Notification>> _notified = new List<KeyValuePair<int, Notification>>();
        int _tasks;
        bool _layoutPending, _drawPending, _inLayout, _stopped;
        PermissionRequest _prompt;

        internal readonly List<Activity> Stack = new List<Activity>();
        internal readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        internal readonly HashSet<string> Channels = new HashSet<string>();
        internal readonly List<PhoneStateListener> CallListeners = new List<PhoneStateListener>();

        /// <summary>HttpClient requests in flight count as background work that will post back.</summary>
        static Device()
        {
            ActivitySource.AddActivityListener(new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.AllData,
                ActivityStarted = activity => Interlocked.Increment(ref _http),
                ActivityStopped = activity =>
                {
                    Interlocked.Decrement(ref _http);
                    _lastBackground = SystemClock.UptimeMillis();
                }
            });
        }

        Device(Assembly app, string root, string picture, string video)
        {
            _app = app;
            Root = System.IO.Path.GetFullPath(root);
            PictureFile = picture;
            VideoFile = video;
            Directory.CreateDirectory(Root + "/storage/emulated/0");
            var dir = System.IO.Path.GetDirectoryName(app.Location);
            var manifestFile = new[] { "AndroidManifest.xml", "Properties/AndroidManifest.xml" }.Select(f => System.IO.Path.Combine(dir, f)).FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("No AndroidManifest.xml beside " + app.Location);
            var manifest = XDocument.Load(manifestFile).Root;
            Package = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(AndroidNs + "versionName");
            _appTheme = (string)manifest.Element("application")?.Attribute(AndroidNs + "theme");
            foreach (var permission in manifest.Elements("uses-permission").Select(p => (string)p.Attribute(AndroidNs + "name")))
            {
                _declared.Add(permission);
                if (!Dangerous.Contains(permission)) _granted.Add(permission);
            }
            Resources = new DeviceResources(app, System.IO.Path.Combine(dir, "Resources"));
            MainLooper = new Looper();
            _main = new Handler(MainLooper);
        }

        public static Device Current { get; private set; }

        public string Root { get; }
        public string Package { get; }
        public string VersionName { get; }
        public Exception CrashError { get; private set; }

        // What the device is set to; the system services report it.
        public DeviceNetwork Network { get; set; } = DeviceNetwork.Wifi;
        public int BatteryLevel { get; set; } = 80;
        public bool Charging { get; set; }
        public long? FreeSpaceMb { get; set; }
        public InfoSupportedHardwareLevel CameraLevel { get; set; } = InfoSupportedHardwareLevel.Legacy;
        public bool Hd { get; set; } = true;
        public string PictureFile { get; set; }
        public string VideoFile { get; set; }
        public int SdkInt { get; set; } = 28;
        public string Model { get; set; } = "Stand-in Tablet";

        internal Looper MainLooper { get; }
        internal Application Application { get; private set; }
        internal DeviceResources Resources { get; }
        internal Activity Top => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;

        /// <summary>
        /// Starts the app afresh: ends any earlier run, reads the manifest beside the app's assembly,
        /// creates the [Application] class, calls its OnCreate and starts the launcher activity.
        /// The app's own statics stay as the earlier run left them.
        /// </summary>
        public static Device Start(Assembly app, string root, string picture = null, string video = null)
        {
            lock (StartLock)
            {
                Current?.Stop();
                // Each start makes a new device, so granted permissions, channels and
                // notifications reset as after a fresh install, while on Android grants and
                // channels survive an app restart.
                var device = new Device(app, root, picture, video);
                Current = device;
                var thread = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new LooperContext(device._main));
                    device.MainLooper.Loop();
                }) { IsBackground = true, Name = "main" };
                thread.Start();
                device.Post(device.Boot);
                return device;
            }
        }

        public void Stop()
        {
            _stopped = true;
            MainLooper.Quit();
        }

        void Boot()
        {
            var type = _app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            Application = type == null ? new Application() : (Application)Activator.CreateInstance(type,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
            Application.OnCreate();
            var launcher = _app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher != null) Launch(new Intent(Application, launcher));
        }

        internal void Post(Action action) => _main.Post(action);

        /// <summary>An uncaught exception ends the app, as Android's process death does.</summary>
        internal void Crash(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            lock (StartLock)
            {
                if (CrashError != null || _stopped) return;
                CrashError = e;
            }
            Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: " + e);
            MainLooper.Quit();
        }

        internal void TaskStarted() => Interlocked.Increment(ref _tasks);

        internal void TaskEnded()
        {
            Interlocked.Decrement(ref _tasks);
            _lastBackground = SystemClock.UptimeMillis();
        }

        /// <summary>
        /// Waits until the UI queue is idle and the app's background work (AsyncTasks, HTTP
        /// requests, queued pool work) is done and has had time to post back. Timers
        /// (Task.Delay) are not waited for.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout) => WaitIdle(timeout, BusyWorkers());

        /// <summary>Pool threads busy beyond those busy before (e.g. a Task.Run the app started) count as work.</summary>
        bool WaitIdle(TimeSpan timeout, int busyBefore)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < timeout)
            {
                if (MainLooper.IsQuiet(QuietMillis) && Volatile.Read(ref _tasks) == 0 && Volatile.Read(ref _http) == 0
                    && ThreadPool.PendingWorkItemCount == 0 && BusyWorkers() <= busyBefore
                    && SystemClock.UptimeMillis() - Volatile.Read(ref _lastBackground) >= QuietMillis)
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        static int BusyWorkers()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var free, out _);
            return max - free;
        }

        #region Activities

        /// <summary>
        /// The launch runs later on the UI thread. An ActivityNotFoundException thrown by Launch
        /// therefore never reaches the StartActivity caller, while Android's startActivity throws
        /// it at once.
        /// </summary>
        internal void StartActivity(Intent intent) => Post(() => Launch(intent));

        internal void Finish(Activity activity) => Post(() =>
        {
            if (!Stack.Contains(activity)) return;
            var wasTop = activity == Top;
            Destroy(activity);
            var top = Top;
            if (!wasTop || top == null) return;
            if (top.Stopped)
            {
                top.Stopped = false;
                top.PerformRestart();
            }
            Resume(top);
        });

        /// <summary>
        /// ActionView opens the browser; otherwise the activity is created and resumed over the
        /// one below, which pauses, then stops (or, with NoHistory, ends). ClearTop first ends the
        /// existing instance and everything above it.
        /// </summary>
        void Launch(Intent intent)
        {
            if (intent.Action == Intent.ActionView)
            {
                lock (_opened) _opened.Add(intent.Data?.ToString());
                return;
            }
            var type = intent.Component ?? throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + " }");
            var info = type.GetCustomAttribute<ActivityAttribute>()
                ?? throw new ActivityNotFoundException("Unable to find explicit activity class " + type.FullName + "; have you declared this activity?");
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                var index = Stack.FindLastIndex(a => a.GetType() == type);
                while (index >= 0 && Stack.Count > index) Destroy(Top);
            }
            var below = Top;
            if (below != null) Pause(below);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Info = info;
            activity.ActionBar = Resources.HasActionBar(info.Theme ?? _appTheme) ? new ActionBar() : null;
            Stack.Add(activity);
            activity.PerformCreate();
            if (!activity.IsFinishing) Resume(activity);
            if (below == null || !Stack.Contains(below)) return;
            if (below.Info.NoHistory) Destroy(below);
            else Stop(below);
        }

        void Resume(Activity activity)
        {
            activity.PerformResume();
            activity.Resumed = true;
            Layout(activity);
            if (activity.Menu == null)
            {
                activity.Menu = new Menu(activity);
                activity.OnCreateOptionsMenu(activity.Menu);
            }
            activity.OnWindowFocusChanged(true);
        }

        void Pause(Activity activity)
        {
            if (!activity.Resumed) return;
            activity.OnWindowFocusChanged(false);
            activity.PerformPause();
            activity.Resumed = false;
        }

        /// <summary>A stopped activity's surfaces go away; they come back at its next resume.</summary>
        void Stop(Activity activity)
        {
            Pause(activity);
            if (activity.Stopped) return;
            activity.Stopped = true;
            foreach (var view in Tree(activity.Window.DecorView).ToList())
            {
                if (view is TextureView texture && texture.SurfaceTexture != null)
                {
                    var surface = texture.SurfaceTexture;
                    texture.SurfaceTexture = null;
                    texture.SurfaceTextureListener?.OnSurfaceTextureDestroyed(surface);
                }
                if (view is SurfaceView surfaceView && surfaceView.Holder is SurfaceHolder holder && holder.Created)
                {
                    holder.Created = false;
                    foreach (var callback in holder.Callbacks.ToList()) callback.SurfaceDestroyed(holder);
                }
            }
        }

        void Destroy(Activity activity)
        {
            Stop(activity);
            activity.IsFinishing = true;
            Stack.Remove(activity);
            Dialogs.RemoveAll(d => d.Owner == activity);
            if (_prompt?.Activity == activity) _prompt = null;
            activity.PerformDestroy();
        }

        internal static bool IsPortrait(Activity activity) => activity.Info?.ScreenOrientation == ScreenOrientation.Portrait;

        #endregion

        #region Layout and drawing

        internal void ScheduleLayout()
        {
            lock (Stack)
            {
                if (_layoutPending || _inLayout) return;
                _layoutPending = true;
            }
            Post(() =>
            {
                lock (Stack) _layoutPending = false;
                var top = Top;
                if (top != null && top.Resumed) Layout(top);
            });
        }

        /// <summary>
        /// Sizes the views (dp as px on an 800x1280 screen), binds list rows, makes texture views
        /// available and creates surfaces, then draws. Layout requests made meanwhile are dropped.
        /// </summary>
        void Layout(Activity activity)
        {
            _inLayout = true;
            try
            {
                var portrait = IsPortrait(activity);
                // Any orientation other than Portrait, Unspecified included, lays out as 1280 by
                // 800 landscape, while Android uses the device's current orientation for those.
                Measure(activity.Window.DecorView, portrait ? 800 : 1280, portrait ? 1280 : 800);
                foreach (var view in Tree(activity.Window.DecorView).ToList())
                {
                    if (view is TextureView texture)
                    {
                        if (texture.SurfaceTexture == null)
                        {
                            texture.SurfaceTexture = new SurfaceTexture();
                            texture.SurfaceTextureListener?.OnSurfaceTextureAvailable(texture.SurfaceTexture, texture.Width, texture.Height);
                        }
                        else if (texture.SurfaceWidth != texture.Width || texture.SurfaceHeight != texture.Height)
                            texture.SurfaceTextureListener?.OnSurfaceTextureSizeChanged(texture.SurfaceTexture, texture.Width, texture.Height);
                        texture.SurfaceWidth = texture.Width;
                        texture.SurfaceHeight = texture.Height;
                    }
                    if (view is SurfaceView surfaceView && surfaceView.Holder is SurfaceHolder holder && !holder.Created)
                    {
                        holder.Created = true;
                        foreach (var callback in holder.Callbacks.ToList())
                        {
                            callback.SurfaceCreated(holder);
                            callback.SurfaceChanged(holder, Format.Rgba8888, view.Width, view.Height);
                        }
                    }
                    view.Dirty = true;
                }
            }
            finally { _inLayout = false; }
            ScheduleDraw();
        }

        static void Measure(View view, int width, int height)
        {
            var p = view.LayoutParameters;
            // Content is never measured, unlike in Android's measure pass. Views without layout
            // params fill their parent, a wrap-content leaf is at most 200 by 60, and a
            // wrap-content group fills its parent. Every child also gets the parent's full size as
            // its bound, whatever its siblings take.
            view.Width = Size(p?.Width ?? -1, width, view is ViewGroup ? width : Math.Min(width, 200));
            view.Height = Size(p?.Height ?? -1, height, view is ViewGroup ? height : Math.Min(height, 60));
            if (view is RecyclerView list) list.BindRows();
            if (view is ViewGroup group)
                foreach (var child in group.Children.ToList()) Measure(child, view.Width, view.Height);
        }

        static int Size(int spec, int parent, int wrap) =>
            spec == ViewGroup.LayoutParams.MatchParent ? parent : spec == ViewGroup.LayoutParams.WrapContent ? wrap : spec;

        internal void ScheduleDraw()
        {
            lock (Stack)
            {
                if (_drawPending) return;
                _drawPending = true;
            }
            Post(() =>
            {
                lock (Stack) _drawPending = false;
                if (Top != null) Draw(Top.Window.DecorView);
            });
        }

        static void Draw(View view)
        {
            if (view.Visibility != ViewStates.Visible) return;
            if (view.Dirty)
            {
                view.Dirty = false;
                view.PerformDraw(new Canvas(view.Width, view.Height));
            }
            if (view is ViewGroup group)
                foreach (var child in group.Children.ToList()) Draw(child);
        }

        internal static IEnumerable<View> Tree(View view)
        {
            yield return view;
            if (view is ViewGroup group)
                foreach (var child in group.Children.ToList())
                    foreach (var v in Tree(child)) yield return v;
        }

        #endregion

        #region Dialogs, toasts, notifications, permissions

        /// <summary>The dialog takes the window's focus from its activity while it shows.</summary>
        internal void ShowDialog(AlertDialog dialog)
        {
            // A dialog whose activity is no longer on the stack is silently dropped here, while
            // Android throws a BadTokenException when showing over a finished activity.
            if (!Stack.Contains(dialog.Owner) || Dialogs.Contains(dialog)) return;
            var first = Dialogs.All(d => d.Owner != dialog.Owner);
            Dialogs.Add(dialog);
            if (first && dialog.Owner == Top) dialog.Owner.OnWindowFocusChanged(false);
        }

        internal void DismissDialog(AlertDialog dialog)
        {
            if (!Dialogs.Remove(dialog)) return;
            if (dialog.Owner == Top && Dialogs.All(d => d.Owner != dialog.Owner)) dialog.Owner.OnWindowFocusChanged(true);
        }

        internal void ShowToast(string text)
        {
            lock (_toasts) _toasts.Add(text);
        }

        /// <summary>From Android 8 a notification whose channel was never created is dropped.</summary>
        internal void Notify(int id, Notification notification)
        {
            lock (_notified)
            {
                if (SdkInt >= 26 && !Channels.Contains(notification.ChannelId))
                {
                    Android.Util.Log.Error("NotificationService", "No Channel found for pkg=" + Package + ", channelId=" + notification.ChannelId);
                    return;
                }
                _notified.Add(new KeyValuePair<int, Notification>(id, notification));
            }
        }

        internal Permission CheckPermission(string permission) => _granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        internal bool ShouldShowRationale(string permission) => _denied.Contains(permission) && !_granted.Contains(permission);

        /// <summary>
        /// Undeclared permissions are refused at once; the rest, if not yet granted, are put to the
        /// user in a prompt that pauses the activity until it is answered.
        /// </summary>
        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Post(() =>
        {
            if (!Stack.Contains(activity)) return;
            var request = new PermissionRequest(this, activity, permissions, requestCode);
            if (request.Asked.Length == 0)
            {
                Answer(request, true);
                return;
            }
            _prompt = request;
            Pause(activity);
        });

        /// <summary>Allows or denies the asked permissions; null cancels the request, which then answers with empty arrays.</summary>
        void Answer(PermissionRequest request, bool? allow)
        {
            // There is no "don't ask again" state in this stub, so a denied permission can always
            // be asked again and its rationale stays true. Android lets the user block further
            // prompts, after which requests are refused at once and the rationale is false.
            if (allow != null) foreach (var permission in request.Asked) (allow.Value ? _granted : _denied).Add(permission);
            if (_prompt == request) _prompt = null;
            var permissions = allow == null ? Array.Empty<string>() : request.Permissions;
            request.Activity.OnRequestPermissionsResult(request.Code, permissions, permissions.Select(CheckPermission).ToArray());
            if (request.Activity == Top && !request.Activity.Resumed) Resume(request.Activity);
        }

        sealed class PermissionRequest
        {
            internal PermissionRequest(Device device, Activity activity, string[] permissions, int code)
            {
                Activity = activity;
                Permissions = permissions;
                Code = code;
                Asked = permissions.Where(p => device._declared.Contains(p) && !device._granted.Contains(p)).Distinct().ToArray();
            }

            internal Activity Activity { get; }
            internal string[] Permissions { get; }
            internal int Code { get; }
            internal string[] Asked { get; }
        }

        #endregion

        internal Java.Lang.Object GetSystemService(string name, Context context)
        {
            switch (name)
            {
                case Context.WindowService: return new WindowManager(context as Activity ?? Top);
                case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
                case Context.WifiService: return new Android.Net.Wifi.WifiManager();
                case Context.BatteryService: return new BatteryManager();
                case Context.CameraService: return new CameraManager();
                case Context.TelephonyService: return new TelephonyManager();
                case Context.NotificationService: return new NotificationManager();
                default: return null;
            }
        }

        internal byte[] PictureBytes() => PictureFile != null ? File.ReadAllBytes(PictureFile) : Assets.Jpeg;

        internal byte[] VideoBytes() => VideoFile != null ? File.ReadAllBytes(VideoFile) : Assets.Mp4(5);
    }
}
