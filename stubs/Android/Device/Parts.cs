// Stand-in for the Android platform: the device's own parts behind the bindings' interfaces —
// menus, surface holders, XML attribute sets, the window manager, the UI thread's
// SynchronizationContext, and the default picture and clip its cameras see.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;

namespace AndroidDevice
{
    public sealed class Menu : Java.Lang.Object, IMenu
    {
        readonly Activity _activity;
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        internal Menu(Activity activity) { _activity = activity; }

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        public bool PerformIdentifierAction(int id, MenuPerformFlags flags)
        {
            var item = FindItem(id);
            return item != null && _activity.OnOptionsItemSelected(item);
        }
    }

    public sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(int itemId, string title, View actionView)
        {
            ItemId = itemId;
            Title = title;
            ActionView = actionView;
        }

        public int ItemId { get; }
        public View ActionView { get; }
        internal string Title { get; }
    }

    sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
    {
        internal readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback>();
        internal bool Created;

        public Surface Surface { get; } = new Surface();

        public void AddCallback(ISurfaceHolderCallback callback) => Callbacks.Add(callback);
    }

    sealed class XmlAttributes : Java.Lang.Object, IAttributeSet { }

    /// <summary>Portrait shows at rotation 0, landscape at 90, as on a phone-shaped display.</summary>
    sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        readonly Activity _activity;
        internal WindowManager(Activity activity) { _activity = activity; }

        public Display DefaultDisplay => new Display(_activity != null && Device.IsPortrait(_activity) ? SurfaceOrientation.Rotation0 : SurfaceOrientation.Rotation90);
    }

    /// <summary>Continuations of awaits made on the UI thread come back to its queue, as with Xamarin.</summary>
    sealed class LooperContext : SynchronizationContext
    {
        readonly Handler _handler;
        internal LooperContext(Handler handler) { _handler = handler; }

        public override void Post(SendOrPostCallback d, object state) => _handler.Post(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    static class Assets
    {
        /// <summary>A 1x1 grey baseline JPEG.</summary>
        internal static readonly byte[] Jpeg = Convert.FromBase64String(
            "/9j/2wBDAAEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQH/wAALCAABAAEBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAAA/AD//2Q==");

        /// <summary>An MP4 holding only its movie header (ftyp, moov/mvhd) with the given length.</summary>
        internal static byte[] Mp4(int seconds)
        {
            var bytes = new List<byte>();
            void Int(long v) => bytes.AddRange(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
            void Tag(string t) => bytes.AddRange(t.Select(c => (byte)c));
            Int(20); Tag("ftyp"); Tag("isom"); Int(0x200); Tag("isom");
            Int(116); Tag("moov"); Int(108); Tag("mvhd");
            Int(0); Int(0); Int(0); Int(1000); Int(seconds * 1000L); Int(0x10000);
            bytes.AddRange(new byte[] { 1, 0 }); bytes.AddRange(new byte[10]);
            foreach (var m in new long[] { 0x10000, 0, 0, 0, 0x10000, 0, 0, 0, 0x40000000 }) Int(m);
            bytes.AddRange(new byte[24]); Int(2);
            return bytes.ToArray();
        }
    }
}
