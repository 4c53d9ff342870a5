// Stand-in for the Android platform (Mono.Android bindings): Android.App, Android.Content and the
// framework's Manifest and Resource constants. Contexts hand their work to the device.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidDevice;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
        }
    }

    /// <summary>The framework's own resource ids that the app names.</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332;
        }

        public sealed class Layout
        {
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string WindowService = "window";
        public const string CameraService = "camera";
        public const string TelephonyService = "phone";
        public const string NotificationService = "notification";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string BatteryService = "batterymanager";

        internal readonly Device Device = AndroidDevice.Device.Current;

        public string PackageName => Device.Package;
        public PackageManager PackageManager => new PackageManager(Device);

        public Java.Lang.Object GetSystemService(string name) => Device.GetSystemService(name, this);

        public abstract void StartActivity(Intent intent);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public string GetString(int resId) => Device.Resources.GetString(resId);
        public string GetText(int resId) => GetString(resId);
        public int GetColor(int id) => Device.Resources.GetColor(id);

        public Permission CheckSelfPermission(string permission) => Device.CheckPermission(permission);

        /// <summary>The app's folder on the shared storage, created when missing.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory.Path + "/Android/data/" + PackageName + "/files/" + type);
            System.IO.Directory.CreateDirectory(dir.Path);
            return dir;
        }

        /// <summary>
        /// Gives only the primary folder here, while Android returns one entry per shared storage
        /// volume.
        /// </summary>
        public Java.IO.File[] GetExternalFilesDirs(string type) => new[] { GetExternalFilesDir(type) };
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        internal Type Component;

        public Intent SetClass(Context packageContext, Type type)
        {
            Component = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }

    public class DialogClickEventArgs : EventArgs { }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    public enum PackageInfoFlags { }

    public class PackageManager : Java.Lang.Object
    {
        readonly Device _device;
        internal PackageManager(Device device) { _device = device; }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { VersionName = _device.VersionName };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object { }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class Theme : Java.Lang.Object { }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    public class Application : Context
    {
        public Application() { }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>The running app's Application object.</summary>
        public static Context Context => Device.Current?.Application;

        public virtual void OnCreate() { }

        /// <summary>Outside an activity a start needs NewTask, as on Android 9.</summary>
        public override void StartActivity(Intent intent)
        {
            // An intent with an action passes without NewTask in this stub, while Android 9
            // demands the flag for those intents too.
            if (intent.Action == null && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            Device.StartActivity(intent);
        }
    }

    public class Activity : Context
    {
        public Activity() { Window = new Window(this); }

        public Intent Intent { get; set; }
        public Window Window { get; }
        public ActionBar ActionBar { get; internal set; }
        public MenuInflater MenuInflater => new MenuInflater(this);
        public bool IsFinishing { get; internal set; }
        internal ActivityAttribute Info;
        internal AndroidDevice.Menu Menu;
        internal bool Resumed, Stopped;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        // The device drives the lifecycle through these.
        internal void PerformCreate() => OnCreate(null);
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformDestroy() => OnDestroy();

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(this).Inflate(layoutResID, null));
        public void SetContentView(View view) => Window.SetContent(view);

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public override void StartActivity(Intent intent) => Device.StartActivity(intent);

        public virtual void Finish()
        {
            IsFinishing = true;
            Device.Finish(this);
        }

        public void RunOnUiThread(Action action)
        {
            if (Device.MainLooper.IsCurrentThread) action();
            else Device.Post(action);
        }

        public void RequestPermissions(string[] permissions, int requestCode) =>
            Device.RequestPermissions(this, permissions, requestCode);
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar() { }

        internal bool IsShowing = true, HomeAsUp;

        public void Hide() => IsShowing = false;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal Activity Owner;
        internal string Title, Message;
        internal bool Cancelable = true;
        internal readonly string[] Buttons = new string[3];
        internal readonly EventHandler<DialogClickEventArgs>[] Handlers = new EventHandler<DialogClickEventArgs>[3];

        public void Show() => Owner.Device.ShowDialog(this);

        /// <summary>Buttons are kept at 0 positive, 1 negative, 2 neutral.</summary>
        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog = new AlertDialog();

            /// <summary>
            /// A context that isn't an Activity throws InvalidCastException here, while
            /// AlertDialog.Builder accepts any Context.
            /// </summary>
            public Builder(Context context) { _dialog.Owner = (Activity)context; }

            public Builder SetTitle(int titleId) { _dialog.Title = _dialog.Owner.GetString(titleId); return this; }
            public Builder SetMessage(int messageId) => SetMessage(_dialog.Owner.GetString(messageId));
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { _dialog.Cancelable = cancelable; return this; }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(0, _dialog.Owner.GetString(textId), handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(1, _dialog.Owner.GetString(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(2, text, handler);

            public AlertDialog Create() => _dialog;

            Builder SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons[which] = text;
                _dialog.Handlers[which] = handler;
                return this;
            }
        }
    }

    public enum NotificationImportance { Default = 3 }

    public enum NotificationPriority { High = 1 }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text, ChannelId;
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name and importance are dropped in this stub, while Android keeps both on the
        /// channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public string Id { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }

        public void CreateNotificationChannel(NotificationChannel channel) => AndroidDevice.Device.Current.Channels.Add(channel.Id);
        public void Notify(int id, Notification notification) => AndroidDevice.Device.Current.Notify(id, notification);
    }
}
