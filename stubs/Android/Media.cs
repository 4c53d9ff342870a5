// Stand-in for the Android platform (Mono.Android bindings): Android.Media (recorder, player,
// camcorder profiles, image reader, thumbnails) and Android.Provider. The clips are the device's MP4.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidDevice;
using MetadataExtractor.Formats.QuickTime;

namespace Android.Provider
{
    public enum ThumbnailKind { FullScreenKind = 2 }
}

namespace Android.Media.Session
{
    /// <summary>Present because the app imports the namespace; nothing calls it.</summary>
    public sealed class MediaSession : Java.Lang.Object { }
}

namespace Android.Media
{
    public enum VideoSource { Camera = 1 }

    public enum AudioSource { Mic = 1 }

    public enum VideoEncoder { H264 = 2 }

    public enum Stream { Music = 3 }

    public enum CamcorderQuality { Q720p = 5 }

    public class CamcorderProfile : Java.Lang.Object
    {

        /// <summary>The front camera ("1") has a 720p profile only when the device says so.</summary>
        public static bool HasProfile(int cameraId, CamcorderQuality quality) =>
            cameraId != 1 || quality != CamcorderQuality.Q720p || Device.Current.Hd;

        public static CamcorderProfile Get(int cameraId, CamcorderQuality quality) =>
            HasProfile(cameraId, quality) ? new CamcorderProfile() : null;
    }

    /// <summary>
    /// Keeps Android's order: the sources before the profile; Prepare needs the profile and an output
    /// file; Start needs Prepare and a camera unlocked for it; Stop needs Start.
    /// </summary>
    public class MediaRecorder : Java.Lang.Object
    {
        Android.Hardware.Camera _camera;
        string _output;
        bool _sources, _profile, _prepared, _recording;

        public void SetCamera(Android.Hardware.Camera c) => _camera = c;
        public void SetOrientationHint(int degrees) { }
        public void SetVideoSource(VideoSource videoSource) => Source();
        public void SetAudioSource(AudioSource audioSource) => Source();
        public void SetVideoEncoder(VideoEncoder videoEncoder) { }
        public void SetPreviewDisplay(Surface sv) { }
        /// <summary>
        /// Ignored like the encoder and preview settings: Android stops recording once this
        /// duration is reached, while here recording runs until Stop.
        /// </summary>
        public void SetMaxDuration(int maxDurationMs) { }
        public void SetOutputFile(string path) => _output = path;

        public void SetProfile(CamcorderProfile profile)
        {
            if (!_sources) throw new Java.Lang.IllegalStateException("setOutputFormat called in an invalid state");
            // A null profile only leaves the recorder unable to Prepare; Android's setProfile
            // throws a NullPointerException on null.
            _profile = profile != null;
        }

        public void Prepare()
        {
            if (_output == null || !_profile) throw new Java.Lang.IllegalStateException("prepare failed: no output file or format");
            _prepared = true;
        }

        public void Start()
        {
            if (!_prepared || _recording) throw new Java.Lang.IllegalStateException("start called in an invalid state");
            if (_camera != null && _camera.Locked) throw new Java.Lang.RuntimeException("start failed.");
            _recording = true;
        }

        /// <summary>Writes the clip the camera saw to the output file.</summary>
        public void Stop()
        {
            if (!_recording) throw new Java.Lang.IllegalStateException("stop called in an invalid state");
            _recording = _prepared = false;
            System.IO.File.WriteAllBytes(_output, Device.Current.VideoBytes());
        }

        /// <summary>
        /// Only clears the running state, so the recorder can be prepared and started again;
        /// Android forbids any use after release.
        /// </summary>
        public void Release() => _recording = _prepared = false;

        void Source()
        {
            if (_profile) throw new Java.Lang.IllegalStateException("setVideoSource called in an invalid state");
            _sources = true;
        }
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetLegacyStreamType(Stream streamType) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    /// <summary>Plays a clip for its length (read from the MP4); Completion follows on the creating thread's looper.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        readonly Handler _handler = new Handler();
        string _path;
        bool _prepared;
        int _position, _run;
        long _startedAt;

        public event EventHandler Completion;

        public bool IsPlaying { get; private set; }
        public int Duration { get; private set; } = -1;

        /// <summary>A prepared player for the clip, or null when it cannot be read.</summary>
        public static MediaPlayer Create(Context context, Android.Net.Uri uri)
        {
            var player = new MediaPlayer();
            player.SetDataSource(context, uri);
            return player.Load() ? player : null;
        }

        public void SetDataSource(Context context, Android.Net.Uri uri) => _path = uri.ToString();
        public void SetDisplay(ISurfaceHolder sh) { }
        public void SetAudioAttributes(AudioAttributes attributes) { }
        public void SetScreenOnWhilePlaying(bool screenOn) { }

        public void PrepareAsync()
        {
            if (_path == null) throw new Java.Lang.IllegalStateException("prepareAsync called in state 1");
            // Loads on the handler's looper without raising any prepared or error callback; the
            // player just becomes startable once the load succeeds.
            _handler.Post(() => Load());
        }

        public void Start()
        {
            // Starting before a successful load is silently ignored, where Android moves the
            // player to its error state.
            if (!_prepared || IsPlaying) return;
            if (_position >= Duration) _position = 0;
            IsPlaying = true;
            _startedAt = SystemClock.UptimeMillis();
            var run = ++_run;
            _handler.PostDelayed(() =>
            {
                if (run != _run) return;
                IsPlaying = false;
                _position = Duration;
                Completion?.Invoke(this, EventArgs.Empty);
            }, Duration - _position);
        }

        public void Pause()
        {
            if (!IsPlaying) return;
            _run++;
            IsPlaying = false;
            _position += (int)(SystemClock.UptimeMillis() - _startedAt);
        }

        public void Release()
        {
            _run++;
            IsPlaying = _prepared = false;
        }

        bool Load()
        {
            Duration = DurationMillis(_path);
            _prepared = Duration >= 0;
            return _prepared;
        }

        /// <summary>The clip's length as MetadataExtractor reads its movie header; -1 for a missing file or no MP4.</summary>
        internal static int DurationMillis(string path)
        {
            if (!System.IO.File.Exists(path)) return -1;
            using (var file = System.IO.File.OpenRead(path))
                return QuickTimeMetadataReader.ReadMetadata(file).OfType<QuickTimeMovieHeaderDirectory>().FirstOrDefault()
                    ?.GetObject(QuickTimeMovieHeaderDirectory.TagDuration) is TimeSpan length ? (int)length.TotalMilliseconds : -1;
        }

        public interface IOnPreparedListener : IJavaObject
        {
            void OnPrepared(MediaPlayer mp);
        }
    }

    public class ImageReader : Java.Lang.Object
    {
        readonly Queue<Image> _images = new Queue<Image>();
        IOnImageAvailableListener _listener;
        Handler _handler;

        ImageReader() { Surface = new Surface { Reader = this }; }

        public Surface Surface { get; }

        /// <summary>
        /// Size, format and maxImages are ignored, so the queue grows without bound; Android
        /// refuses to acquire more than maxImages images at once.
        /// </summary>
        public static ImageReader NewInstance(int width, int height, [GeneratedEnum] ImageFormatType format, int maxImages) => new ImageReader();

        public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Handler handler)
        {
            _listener = listener;
            _handler = handler ?? new Handler();
        }

        public Image AcquireNextImage()
        {
            lock (_images) return _images.Count > 0 ? _images.Dequeue() : null;
        }

        public void Close() { lock (_images) _images.Clear(); }

        internal void Deliver(byte[] jpeg)
        {
            lock (_images) _images.Enqueue(new Image(jpeg));
            var listener = _listener;
            if (listener != null) _handler.Post(() => listener.OnImageAvailable(this));
        }

        public interface IOnImageAvailableListener : IJavaObject
        {
            void OnImageAvailable(ImageReader reader);
        }
    }

    public class Image : Java.Lang.Object
    {
        readonly byte[] _bytes;
        internal Image(byte[] bytes) { _bytes = bytes; }

        public Plane[] GetPlanes() => new[] { new Plane(_bytes) };
        public void Close() { }

        public class Plane : Java.Lang.Object
        {
            internal Plane(byte[] bytes) { Buffer = Java.Nio.ByteBuffer.Wrap(bytes); }
            public Java.Nio.ByteBuffer Buffer { get; }
        }
    }

    public class ThumbnailUtils : Java.Lang.Object
    {
        /// <summary>
        /// Passes the video file itself to BitmapFactory.DecodeFile, where Android extracts a frame
        /// from the video.
        /// </summary>
        public static Bitmap CreateVideoThumbnail(string filePath, Android.Provider.ThumbnailKind kind) =>
            MediaPlayer.DurationMillis(filePath) >= 0 ? BitmapFactory.DecodeFile(filePath) : null;
    }
}
