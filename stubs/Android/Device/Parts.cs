// Stand-in for the Android platform: the device's own parts behind the bindings' interfaces —
// menus, surface holders, XML attribute sets, the window manager, the UI thread's
// SynchronizationContext, and the default picture and clip its cameras see.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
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

    sealed class XmlAttributes : Java.Lang.Object, IAttributeSet
    {
        readonly XElement _element;
        internal XmlAttributes(XElement element) { _element = element; }

        public int AttributeCount => _element.Attributes().Count();

        public string GetAttributeValue(string namespaceURI, string name) =>
            _element.Attribute(XName.Get(name, namespaceURI ?? ""))?.Value;
    }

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

    static class Mp4
    {
        /// <summary>The movie header's duration in milliseconds; -1 for a missing or unreadable file.</summary>
        internal static int DurationMillis(string path)
        {
            if (path == null || !File.Exists(path)) return -1;
            using (var file = File.OpenRead(path)) return Walk(file, 0, file.Length, "moov");
        }

        static int Walk(Stream file, long start, long end, string wanted)
        {
            var header = new byte[32];
            for (var pos = start; pos + 8 <= end;)
            {
                file.Position = pos;
                if (file.Read(header, 0, 8) < 8) return -1;
                long size = Int(header, 0), headerSize = 8;
                var type = new string(header.Skip(4).Take(4).Select(b => (char)b).ToArray());
                if (size == 1 && file.Read(header, 8, 8) == 8)
                {
                    size = Int(header, 8) << 32 | Int(header, 12);
                    headerSize = 16;
                }
                else if (size == 0) size = end - pos;
                if (size < headerSize) return -1;
                if (type == wanted && wanted == "moov") return Walk(file, pos + headerSize, pos + size, "mvhd");
                if (type == wanted)
                {
                    if (file.Read(header, 0, 32) < 32) return -1;
                    var v1 = header[0] == 1;
                    var timescale = Int(header, v1 ? 20 : 12);
                    var duration = v1 ? Int(header, 24) << 32 | Int(header, 28) : Int(header, 16);
                    return timescale > 0 ? (int)(duration * 1000 / timescale) : -1;
                }
                pos += size;
            }
            return -1;
        }

        static long Int(byte[] b, int i) => (long)b[i] << 24 | (long)b[i + 1] << 16 | (long)b[i + 2] << 8 | b[i + 3];
    }
}
