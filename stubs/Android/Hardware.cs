// Stand-in for the Android platform (Mono.Android bindings): Android.Hardware — the legacy Camera
// and Camera2. The device has a back camera ("0") and a front one ("1"); they see the device's picture.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidDevice;

namespace Android.Hardware
{
    public enum CameraFacing { Back = 0, Front = 1 }

    public class Camera : Java.Lang.Object
    {
        static readonly int[][] Sizes = { new[] { 1920, 1080 }, new[] { 1280, 720 }, new[] { 640, 480 } };
        Parameters _parameters = new Parameters();
        bool _released;

        Camera() { }

        public static int NumberOfCameras => 2;

        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo) =>
            cameraInfo.Facing = cameraId == 1 ? CameraFacing.Front : CameraFacing.Back;

        public static Camera Open(int cameraId)
        {
            if (cameraId < 0 || cameraId >= NumberOfCameras) throw new Java.Lang.RuntimeException("Fail to connect to camera service");
            return new Camera();
        }

        public Parameters GetParameters() => _parameters.Copy();

        /// <summary>Refuses a preview or picture size the camera lacks, as a real one does.</summary>
        public void SetParameters(Parameters @params)
        {
            if (!@params.SupportedPreviewSizes.Any(s => s.Width == @params.PreviewWidth && s.Height == @params.PreviewHeight)
                || !@params.SupportedPictureSizes.Any(s => s.Width == @params.PictureWidth && s.Height == @params.PictureHeight))
                throw new Java.Lang.RuntimeException("setParameters failed");
            _parameters = @params.Copy();
        }

        public void SetPreviewTexture(SurfaceTexture surfaceTexture) { }
        public void SetPreviewDisplay(ISurfaceHolder holder) { }
        public void SetDisplayOrientation(int degrees) { }
        public void StartPreview() { }
        public void StopPreview() { }
        public void StartFaceDetection() { }
        public void Lock() { }
        public void Unlock() { }
        public void Release() => _released = true;

        /// <summary>The jpeg callback gets the bytes of the picture the camera sees, on this thread's looper.</summary>
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
        {
            if (_released) throw new Java.Lang.RuntimeException("Camera is being used after Camera.release() was called");
            var bytes = Device.Current.PictureBytes();
            new Handler().Post(() => jpeg?.OnPictureTaken(bytes, this));
        }

        public class CameraInfo : Java.Lang.Object
        {
            public CameraFacing Facing { get; set; }
        }

        public class Size : Java.Lang.Object
        {
            internal Size(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class Parameters : Java.Lang.Object
        {
            internal int PreviewWidth = 1280, PreviewHeight = 720, PictureWidth = 1920, PictureHeight = 1080;

            public IList<Size> SupportedPreviewSizes => Sizes.Select(s => new Size(s[0], s[1])).ToList();
            public IList<Size> SupportedPictureSizes => Sizes.Select(s => new Size(s[0], s[1])).ToList();
            public int JpegQuality { get; set; } = 85;

            public void SetPreviewSize(int width, int height)
            {
                PreviewWidth = width;
                PreviewHeight = height;
            }

            public void SetPictureSize(int width, int height)
            {
                PictureWidth = width;
                PictureHeight = height;
            }

            internal Parameters Copy() => (Parameters)MemberwiseClone();
        }

        public interface IShutterCallback : IJavaObject
        {
            void OnShutter();
        }

        public interface IPictureCallback : IJavaObject
        {
            void OnPictureTaken(byte[] data, Camera camera);
        }
    }
}

namespace Android.Hardware.Camera2
{
    public enum LensFacing { Front = 0, Back = 1 }

    public enum InfoSupportedHardwareLevel { Limited = 0, Full = 1, Legacy = 2, Level3 = 3 }

    public enum CameraError { InUse = 1, MaxCamerasInUse = 2, Disabled = 3, Device = 4, Service = 5 }

    public enum CameraTemplate { Preview = 1, StillCapture = 2, Record = 3 }

    public enum ControlAFMode { Off = 0, Auto = 1, ContinuousPicture = 4 }

    public enum ControlAFTrigger { Idle = 0, Start = 1, Cancel = 2 }

    public enum ControlAEMode { Off = 0, On = 1, OnAutoFlash = 2 }

    public enum ControlAEPrecaptureTrigger { Idle = 0, Start = 1 }

    public class CameraManager : Java.Lang.Object
    {
        internal CameraManager() { }

        public string[] GetCameraIdList() => new[] { "0", "1" };

        public CameraCharacteristics GetCameraCharacteristics(string cameraId) => new CameraCharacteristics(cameraId);

        /// <summary>The device opens at once: OnOpened follows on the handler's looper.</summary>
        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
        {
            if (!GetCameraIdList().Contains(cameraId)) throw new ArgumentException("Unknown camera " + cameraId);
            var camera = new CameraDevice(cameraId);
            (handler ?? new Handler()).Post(() => callback.OnOpened(camera));
        }
    }

    public class CameraCharacteristics : Java.Lang.Object
    {
        readonly string _id;
        internal CameraCharacteristics(string id) { _id = id; }

        public static Key LensFacing { get; } = new Key();
        public static Key InfoSupportedHardwareLevel { get; } = new Key();
        public static Key ScalerStreamConfigurationMap { get; } = new Key();
        public static Key SensorOrientation { get; } = new Key();

        /// <summary>The back camera is FULL; the front camera has the device's level.</summary>
        public Java.Lang.Object Get(Key key)
        {
            var front = _id == "1";
            if (key == LensFacing) return (int)(front ? global::Android.Hardware.Camera2.LensFacing.Front : global::Android.Hardware.Camera2.LensFacing.Back);
            if (key == InfoSupportedHardwareLevel) return (int)(front ? Device.Current.CameraLevel : global::Android.Hardware.Camera2.InfoSupportedHardwareLevel.Full);
            if (key == SensorOrientation) return front ? 270 : 90;
            if (key == ScalerStreamConfigurationMap) return new Params.StreamConfigurationMap();
            return null;
        }

        public sealed class Key : Java.Lang.Object { }
    }

    public class CameraDevice : Java.Lang.Object
    {
        internal CameraDevice(string id) { Id = id; }

        public string Id { get; }

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) => new CaptureRequest.Builder();

        /// <summary>The session is configured at once: OnConfigured follows on the handler's looper.</summary>
        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
        {
            var session = new CameraCaptureSession(this);
            (handler ?? new Handler()).Post(() => callback.OnConfigured(session));
        }

        public void Close() { }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);
            public abstract void OnDisconnected(CameraDevice camera);
            public abstract void OnError(CameraDevice camera, [GeneratedEnum] CameraError error);
        }
    }

    public class CameraCaptureSession : Java.Lang.Object
    {
        internal CameraCaptureSession(CameraDevice device) { Device = device; }

        public CameraDevice Device { get; }

        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler) => 0;
        public void StopRepeating() { }
        public void AbortCaptures() { }
        public void Close() { }

        /// <summary>
        /// Answers one request: focus locks when it carries the AF start trigger and exposure is
        /// converged; a request aimed at an ImageReader's surface gives that reader the picture.
        /// </summary>
        public int Capture(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            var result = new TotalCaptureResult();
            result.Values[CaptureResult.ControlAfState] = request.Get(CaptureRequest.ControlAfTrigger) is Java.Lang.Integer t && t.IntValue() == (int)ControlAFTrigger.Start ? 4 : 0;
            result.Values[CaptureResult.ControlAeState] = 2;
            var post = handler ?? new Handler();
            foreach (var surface in request.Targets.Where(s => s.Reader != null))
                surface.Reader.Deliver(global::AndroidDevice.Device.Current.PictureBytes());
            post.Post(() => listener?.OnCaptureCompleted(this, request, result));
            return 0;
        }

        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);
            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        public abstract class CaptureCallback : Java.Lang.Object
        {
            public virtual void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result) { }
            public virtual void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult) { }
        }
    }

    public class CaptureRequest : Java.Lang.Object
    {
        internal readonly Dictionary<Key, Java.Lang.Object> Values = new Dictionary<Key, Java.Lang.Object>();
        internal readonly List<Surface> Targets = new List<Surface>();

        public static Key ControlAfMode { get; } = new Key();
        public static Key ControlAfTrigger { get; } = new Key();
        public static Key ControlAeMode { get; } = new Key();
        public static Key ControlAePrecaptureTrigger { get; } = new Key();
        public static Key JpegOrientation { get; } = new Key();

        public Java.Lang.Object Get(Key key) => Values.TryGetValue(key, out var value) ? value : null;

        public sealed class Key : Java.Lang.Object { }

        public class Builder : Java.Lang.Object
        {
            readonly CaptureRequest _request = new CaptureRequest();

            public void AddTarget(Surface outputTarget) => _request.Targets.Add(outputTarget);
            public void Set(Key key, Java.Lang.Object value) => _request.Values[key] = value;

            public CaptureRequest Build()
            {
                var request = new CaptureRequest();
                foreach (var pair in _request.Values) request.Values[pair.Key] = pair.Value;
                request.Targets.AddRange(_request.Targets);
                return request;
            }
        }
    }

    public class CaptureResult : Java.Lang.Object
    {
        internal readonly Dictionary<Key, Java.Lang.Object> Values = new Dictionary<Key, Java.Lang.Object>();

        public static Key ControlAfState { get; } = new Key();
        public static Key ControlAeState { get; } = new Key();

        public Java.Lang.Object Get(Key key) => Values.TryGetValue(key, out var value) ? value : null;

        public sealed class Key : Java.Lang.Object { }
    }

    public class TotalCaptureResult : CaptureResult
    {
        internal TotalCaptureResult() { }
    }
}

namespace Android.Hardware.Camera2.Params
{
    public sealed class StreamConfigurationMap : Java.Lang.Object
    {
        internal StreamConfigurationMap() { }

        public Android.Util.Size[] GetOutputSizes(int format) =>
            new[] { new Android.Util.Size(1920, 1080), new Android.Util.Size(1280, 720), new Android.Util.Size(640, 480) };

        public Android.Util.Size[] GetOutputSizes(Java.Lang.Class klass) => GetOutputSizes(0);
    }
}
