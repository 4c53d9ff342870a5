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

namespace AndroidDevice
{
    public sealed partial class Device
    {
        /// <summary>The sizes the cameras preview and take pictures at.</summary>
        public Android.Util.Size[] CameraSizes { get; set; } =
            { new Android.Util.Size(1920, 1080), new Android.Util.Size(1280, 720), new Android.Util.Size(800, 480), new Android.Util.Size(640, 480) };

        /// <summary>A dim scene: Camera2 exposure asks for flash until a precapture sequence has metered it.</summary>
        public bool DimScene { get; set; }
    }
}

namespace Android.Hardware
{
    public enum CameraFacing { Back = 0, Front = 1 }

    public class Camera : Java.Lang.Object
    {
        Parameters _parameters = new Parameters();
        SurfaceTexture _texture;
        bool _released, _previewing;
        internal bool Locked = true;

        Camera() { }

        public static int NumberOfCameras => 2;

        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo) =>
            cameraInfo.Facing = cameraId == 1 ? CameraFacing.Front : CameraFacing.Back;

        public static Camera Open(int cameraId)
        {
            // Opening an id that is already open succeeds again here, where Android throws while
            // another client holds that camera.
            if (cameraId < 0 || cameraId >= NumberOfCameras) throw new Java.Lang.RuntimeException("Fail to connect to camera service");
            return new Camera();
        }

        public Parameters GetParameters() => _parameters.Copy();

        /// <summary>Refuses a preview or picture size the camera lacks, as a real one does.</summary>
        public void SetParameters(Parameters @params)
        {
            if (!Parameters.Supported(@params.PreviewWidth, @params.PreviewHeight) || !Parameters.Supported(@params.PictureWidth, @params.PictureHeight))
                throw new Java.Lang.RuntimeException("setParameters failed");
            _parameters = @params.Copy();
        }

        public void SetPreviewTexture(SurfaceTexture surfaceTexture) => _texture = surfaceTexture;
        /// <summary>
        /// The holder and the degrees are ignored, where Android shows the preview on the holder's
        /// surface and rotates it.
        /// </summary>
        public void SetPreviewDisplay(ISurfaceHolder holder) { }
        public void SetDisplayOrientation(int degrees) { }

        /// <summary>The preview streams into the texture at the preview size.</summary>
        public void StartPreview()
        {
            _previewing = true;
            _texture?.SetDefaultBufferSize(_parameters.PreviewWidth, _parameters.PreviewHeight);
        }

        public void StopPreview() => _previewing = false;
        public void StartFaceDetection() { }
        public void Lock() => Locked = true;
        public void Unlock() => Locked = false;
        public void Release() => _released = true;

        /// <summary>
        /// Needs a running preview, which stops; the jpeg callback gets the bytes of the picture the
        /// camera sees, on this thread's looper.
        /// </summary>
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
        {
            // Only the jpeg callback runs; shutter and raw are never called, and the bytes ignore
            // the picture size and JpegQuality set in the parameters.
            if (_released) throw new Java.Lang.RuntimeException("Camera is being used after Camera.release() was called");
            if (!_previewing) throw new Java.Lang.RuntimeException("takePicture failed");
            _previewing = false;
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

            public IList<Size> SupportedPreviewSizes => Device.Current.CameraSizes.Select(s => new Size(s.Width, s.Height)).ToList();
            public IList<Size> SupportedPictureSizes => SupportedPreviewSizes;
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

            internal static bool Supported(int width, int height) => Device.Current.CameraSizes.Any(s => s.Width == width && s.Height == height);
        }

        public interface IShutterCallback : IJavaObject { }

        public interface IPictureCallback : IJavaObject
        {
            void OnPictureTaken(byte[] data, Camera camera);
        }
    }
}

namespace Android.Hardware.Camera2
{
    public enum LensFacing { Front = 0, Back = 1 }

    public enum InfoSupportedHardwareLevel { Limited = 0, Full = 1, Legacy = 2 }

    public enum CameraError { }

    public enum CameraTemplate { Preview = 1, StillCapture = 2 }

    public enum ControlAFMode { ContinuousPicture = 4 }

    public enum ControlAFTrigger { Start = 1, Cancel = 2 }

    public enum ControlAEPrecaptureTrigger { Idle = 0, Start = 1 }

    public class CameraManager : Java.Lang.Object
    {
        internal CameraManager() { }

        public string[] GetCameraIdList() => new[] { "0", "1" };

        public CameraCharacteristics GetCameraCharacteristics(string cameraId) => new CameraCharacteristics(cameraId);

        /// <summary>The device opens at once: OnOpened follows on the handler's looper.</summary>
        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
        {
            // An unknown id throws a .NET ArgumentException, where Android throws
            // IllegalArgumentException, and no camera permission is checked.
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

        /// <summary>
        /// The template is ignored: the request starts empty, where Android fills it with the
        /// template's default settings.
        /// </summary>
        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) => new CaptureRequest.Builder();

        /// <summary>The session is configured at once: OnConfigured follows on the handler's looper.</summary>
        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
        {
            // The outputs are not checked and OnConfigureFailed is never called.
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
        CaptureRequest _repeating;
        CaptureCallback _repeatingListener;
        Handler _repeatingHandler;
        bool _focusLocked, _metered;

        internal CameraCaptureSession(CameraDevice device) { Device = device; }

        public CameraDevice Device { get; }

        /// <summary>The repeating request answers a frame after each capture, as the preview runs between them.</summary>
        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            _repeating = request;
            _repeatingListener = listener;
            _repeatingHandler = handler;
            // This and Capture always return 0, where Android returns a new sequence id for each
            // submission.
            return 0;
        }

        public void StopRepeating() => _repeating = null;
        public void AbortCaptures() { }
        public void Close() => _repeating = null;

        public int Capture(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            Frame(request, listener, handler);
            (handler ?? new Handler()).Post(() =>
            {
                if (_repeating != null) Frame(_repeating, _repeatingListener, _repeatingHandler);
            });
            return 0;
        }

        /// <summary>
        /// One frame: focus locks on the AF start trigger (else passive-focused) until a cancel;
        /// exposure reports precapture on its trigger, flash-required in a dim scene not yet
        /// metered, else converged. A request aimed at an ImageReader gives it the picture.
        /// </summary>
        void Frame(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            var af = request.Get(CaptureRequest.ControlAfTrigger) is Java.Lang.Integer a ? a.IntValue() : 0;
            var precapture = request.Get(CaptureRequest.ControlAePrecaptureTrigger) is Java.Lang.Integer p && p.IntValue() == (int)ControlAEPrecaptureTrigger.Start;
            if (af == (int)ControlAFTrigger.Cancel) _focusLocked = _metered = false;
            _focusLocked |= af == (int)ControlAFTrigger.Start;
            _metered |= precapture;
            // OnCaptureProgressed is never called, and the result holds only the AF and AE states.
            var result = new TotalCaptureResult();
            result.Values[CaptureResult.ControlAfState] = _focusLocked ? 4 : 2;
            result.Values[CaptureResult.ControlAeState] = precapture ? 5 : global::AndroidDevice.Device.Current.DimScene && !_metered ? 4 : 2;
            foreach (var surface in request.Targets.Where(s => s.Reader != null))
                surface.Reader.Deliver(global::AndroidDevice.Device.Current.PictureBytes());
            (handler ?? new Handler()).Post(() => listener?.OnCaptureCompleted(this, request, result));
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

        /// <summary>
        /// Every format and class gets the same size list, the device's CameraSizes.
        /// </summary>
        public Android.Util.Size[] GetOutputSizes(int format) => AndroidDevice.Device.Current.CameraSizes;

        public Android.Util.Size[] GetOutputSizes(Java.Lang.Class klass) => GetOutputSizes(0);
    }
}
