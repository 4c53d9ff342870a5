/*
 * Shows a still-picture preview from the front camera on a TextureView, using the older Camera
 * API. Init must run first to supply the context and view. OpenCamera then releases any earlier
 * camera, opens the front lens and stores the requested size. StartPreview uses that size for the
 * preview and picture dimensions, rotates the display and starts streaming to the view's texture.
 * If the device rejects that size, a nearby supported size is used instead, and the view may be
 * resized to match. StartNextActivity launches PictureConfirmActivity.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Hardware.Camera2;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ElraTia.Droid.Activities;
using ElraTia.Droid.Services.Interfaces;
using Camera = Android.Hardware.Camera;

namespace ElraTia.Droid.Services
{
    public class PictureServiceCamera1 : Java.Lang.Object, IPictureServiceCamera1
    {
        #region Public Methods

        public void Init(Context context, global::Android.Views.TextureView textureView)
        {
            _context = context;
            _textureView = textureView;
        }

        public void TakePicture()
        {
            
        }

        public Camera GetCamera() { return _camera; }

        /// <summary>
        /// The application context has no activity task of its own, so NewTask is needed for
        /// StartActivity to accept the intent.
        /// </summary>
        public void StartNextActivity()
        {
            var intent = new Intent();
            intent.SetClass(Android.App.Application.Context, typeof(PictureConfirmActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public void OpenCamera(int width, int height)
        {
            // Closing first means reopening never leaves an earlier camera held. If no front lens
            // exists, _camera stays null but the size is still stored.
            CloseCamera();
            var cameraId = GetCameraId(LensFacing.Front);
            if(cameraId != null)
                _camera = Camera.Open(cameraId.Value);
            _width = width;
            _height = height;
        }

        public void CloseCamera()
        {
            if (_camera == null)
                return;
            _camera.Release();
            _camera = null;
        }

        public void StartPreview()
        {
            var parameters = _camera.GetParameters();
            parameters.SetPreviewSize(_width, _height);
            parameters.SetPictureSize(_width, _height);
            parameters.JpegQuality = 100;
            _camera.SetPreviewTexture(_textureView.SurfaceTexture);
            // The current display rotation decides how far the preview is turned. Rotations 0, 90,
            // 180 and 270 map to preview orientations 90, 0, 270 and 180.
            _windowManager = _context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            var rotation = _windowManager.DefaultDisplay.Rotation;
            switch (rotation)
            {
                case SurfaceOrientation.Rotation0: // Portrait mode
                    _camera.SetDisplayOrientation(90);
                    break;
                case SurfaceOrientation.Rotation90: // Landscape mode (left edge at top)
                    _camera.SetDisplayOrientation(0);
                    break;
                case SurfaceOrientation.Rotation180: // Aply Reverse Protrait 
                    _camera.SetDisplayOrientation(270);
                    break;
                case SurfaceOrientation.Rotation270: // Landscape mode (right edge at top)
                    _camera.SetDisplayOrientation(180);
                    break;

            }
            try
            {
                // If the device rejects the requested sizes, SetParameters throws, and the catch
                // retries with sizes chosen from the device's supported lists.
                _camera.SetParameters(parameters);
            }
            catch (Java.Lang.Exception ex)
            {
                var pictureSize = GetOptimalSize(parameters.SupportedPictureSizes);
                var previewSize = GetOptimalSize(parameters.SupportedPreviewSizes);
                var layoutParameters = _textureView.LayoutParameters;
                // The layout changes only when the aspect ratios differ by more than 0.1, and only
                // on sides that differ. For example, a 1080x1920 request (0.5625) against a
                // 1280x720 preview (1.78) sets the view to 1280 wide and 720 high.
                if (Math.Abs((double)previewSize.Width / previewSize.Height - (double)_width / _height) > 0.1)
                {
                    if (_width != previewSize.Width)
                        layoutParameters.Width = previewSize.Width;
                    if (_height != previewSize.Height)
                        layoutParameters.Height = previewSize.Height;
                    _textureView.LayoutParameters = layoutParameters;
                }
                parameters.SetPreviewSize(previewSize.Width, previewSize.Height);
                parameters.SetPictureSize(pictureSize.Width, pictureSize.Height);
                _camera.SetParameters(parameters);
            }
            _camera.StartPreview();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Prefers sizes whose width/height ratio is within 0.1 of _width/_height, and among them
        /// the one whose height is closest to _height. If none passes the ratio test, the closest
        /// height overall wins. Because the comparison is strict, ties keep the earlier entry. For
        /// example, a 1080x1920 target with sizes 1920x1080 and 720x1280 returns 720x1280. A null
        /// list returns null.
        /// </summary>
        Camera.Size GetOptimalSize(IList<Camera.Size> sizes)
        {
            var aspectRatio = (double)(_width) / _height;
            if (sizes == null) return null;
            Camera.Size optimalSize = null;
            var minDiff = double.MaxValue;

            var targetHeight = _height;

            // Try to find size with same as device aspect ratio
            foreach (var size in sizes)
            {
                if (Math.Abs((double)size.Width / size.Height - aspectRatio) > 0.1)
                    continue;
                if (Math.Abs(size.Height - targetHeight) < minDiff)
                {
                    optimalSize = size;
                    minDiff = Math.Abs(size.Height - targetHeight);
                }
            }

            // If failed to find, make it based off of height ratio
            if (optimalSize == null)
            {
                minDiff = double.MaxValue;
                foreach (var size in sizes)
                {
                    if (Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = Math.Abs(size.Height - targetHeight);
                    }
                }
            }

            return optimalSize;
        }

        /// <summary>
        /// Walks the Camera2 camera ids and returns the first whose lens facing matches, parsed to
        /// an int for Camera.Open. Returns null if no id matches.
        /// </summary>
        private int? GetCameraId(LensFacing facing)
        {
            var cameraManager = (CameraManager)_context.GetSystemService(Context.CameraService);

            foreach (var cameraId in cameraManager.GetCameraIdList())
            {
                var valueRaw = (int)cameraManager.GetCameraCharacteristics(cameraId).Get(CameraCharacteristics.LensFacing);
                if (valueRaw == (int)facing)
                {
                    return int.Parse(cameraId);
                }
            }
            return null;
        }


        #endregion

        #region Properties

        /// <summary>
        /// Init sets the context and view, OpenCamera sets the camera and size, and StartPreview
        /// caches the window manager.
        /// </summary>
        Camera _camera;
        TextureView _textureView;
        Context _context;
        int _width;
        int _height;
        private IWindowManager _windowManager;

        #endregion
    }
}
