/*
 * Test screen that wires a camera preview to the picture service. The service, resolved from the
 * container, is given this activity and the Camera2TextureView, takes over the view's
 * surface-texture callbacks, and captures a still on each tap of the ring button. OnResume starts
 * the service's background thread before calling the base method.
 */
using System;
using Android.App;
using Android.Util;
using Android.Views;
using ElraTia.Droid.Customs.Views;
using ElraTia.Droid.Services;
using ElraTia.Droid.Services.Interfaces;
using Unity;

namespace ElraTia.Droid.Activities
{
    [Activity(Label = "", Theme = "@style/CameraPreview", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TestCamera2Activity : Activity
    {
        private IPictureService _cameraService;
        private RingProgressBarView _progressButton;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.Hide();
            SetContentView(Resource.Layout.testCamera2);

            // Resolved by the concrete PictureService type but used through IPictureService. The
            // as cast yields null if the container returns anything else.
            _cameraService = App.Container.Resolve(typeof(PictureService)) as IPictureService;
            _cameraService.Activity = this;

            Camera2TextureView cameraView = FindViewById<Camera2TextureView>(Resource.Id.view);
            _cameraService.Init(this, cameraView);
            _cameraService.CameraTexture = cameraView;

            _progressButton = FindViewById<RingProgressBarView>(Resource.Id.rpbvDefined);
            _progressButton.FillCircle = true;
            _progressButton.Click += ProgressButtonOnClick;
            // Assigned after Init and CameraTexture, so surface callbacks reach a service that
            // already holds this view.
            cameraView.SurfaceTextureListener = _cameraService.SurfaceTextureListener;
        }

        private void ProgressButtonOnClick(object sender, EventArgs e)
        {
            // Every tap asks for a capture; nothing here spaces out repeated taps.
            _cameraService.TakePicture();
        }

        protected override void OnResume()
        {
            _cameraService.StartBackgroundThread();
            base.OnResume();
        }
    }
}
