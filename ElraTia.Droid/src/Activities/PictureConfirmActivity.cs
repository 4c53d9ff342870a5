/*
 * Shows the JPEG just taken, stored at App.PicturePath/App.FileName.jpg, and lets the user keep it
 * or discard it. Each choice is recorded on the upload row looked up by App.FileName. Opening the
 * screen marks that row ReviewingPicture. Saving stores the file length, sets the row to Confirmed
 * and moves on to BranchCategoryActivity. Discarding, from the trash button or the back key, goes
 * through a dialog that cannot be cancelled; its positive button deletes the file, resets the row
 * to Started with size 0 and finishes. The _canClick flag keeps a second tap from starting a
 * second save or dialog.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using Unity;
using ElraTia.Enums;
using ElraTia.Gateways;
using ElraTia.Droid.Extensions;

namespace ElraTia.Droid.Activities
{
    [Activity(Label = "", Theme = "@style/CameraPreview", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PictureConfirmActivity : Activity
    {
        private UploadGateway _uploadGateway;
        private LinearLayout _layoutPictureConfirm;
        private ImageView _ivPictureConfirm;
        private ImageButton _btnSave;
        private ImageButton _btnTrash;
        /// <summary>
        /// Cleared by the first accepted tap on either button. It is set true again only in
        /// OnCreate, in OnResume and by the dialog's negative button.
        /// </summary>
        private Boolean _canClick;

        private FrameLayout _pictureConfirmFrameLayout;
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.Hide();
            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();
            SetContentView(Resource.Layout.activity_picture_confirm);
            _canClick = true;

            Analytics.TrackEvent("Updating process status to ReviewingPicture",
                new System.Collections.Generic.Dictionary<string, string> {
            { "FileName", App.FileName }
                });

            _uploadGateway = App.Container.Resolve(typeof(UploadGateway)) as UploadGateway;
            // The result is used without a null check, so a row for App.FileName must already
            // exist when this screen opens.
            var upload = _uploadGateway.GetUpload(App.FileName, Database.Connection);
            upload.ProcessStatus = EnumProcessStatus.ReviewingPicture;
            _uploadGateway.Update(upload, Database.Connection);

            _layoutPictureConfirm = FindViewById<LinearLayout>(Resource.Id.layout_activity_camera_buttons);
            _layoutPictureConfirm.SetBackgroundColor(Color.White);
            // Alpha runs from 0 to 255, so 125 gives a roughly half-transparent white strip over
            // the picture.
            _layoutPictureConfirm.Background.Alpha = 125;

            _ivPictureConfirm = FindViewById<ImageView>(Resource.Id.camera_image_test);
            // The save and delete paths build this same path, so all three must stay in step.
            // DecodeFile returns null for a missing or unreadable file, which leaves the image
            // view blank.
            var imgBitmap = BitmapFactory.DecodeFile(App.PicturePath + "/" + App.FileName + ".jpg");
            _ivPictureConfirm.SetImageBitmap(imgBitmap);

            _btnSave = FindViewById<ImageButton>(Resource.Id.ib_activity_camera_confirm);
            _btnSave.Click += SavePictureButtonClicked;

            _btnTrash = FindViewById<ImageButton>(Resource.Id.ib_activity_camera_trash);
            _btnTrash.Click += TrashPictureButtonClicked;
        }

        protected override void OnResume()
        {
            base.OnResume();
            _canClick = true;
        }

        /// <summary>
        /// Back does not leave directly; it opens the same discard dialog as the trash button,
        /// without checking or clearing _canClick.
        /// </summary>
        public override void OnBackPressed()
        {
            ShowPictureDeletionAlert();
        }

        private void SavePictureButtonClicked(object sender, EventArgs e)
        {
            if (_canClick)
            {
                // Cleared before any work so a double tap cannot confirm twice or start
                // BranchCategoryActivity twice. It stays false until OnResume runs again.
                _canClick = false;
                Analytics.TrackEvent("Confirming Picture",
                    new System.Collections.Generic.Dictionary<string, string> {
                { "FileName", App.FileName }
                    });

                // FileInfo.Length throws if the file is missing. For a 2,345,678-byte JPEG,
                // PictureSize becomes 2345678.
                var pictureInfo = new FileInfo(App.PicturePath + "/" + App.FileName + ".jpg");

                var upload = _uploadGateway.GetUpload(App.FileName, Database.Connection);
                upload.PictureSize = pictureInfo.Length;
                upload.ProcessStatus = EnumProcessStatus.Confirmed;
                _uploadGateway.Update(upload, Database.Connection);

                // This activity is not finished. Coming back from the next screen lands here, and
                // OnResume re-enables the buttons.
                StartActivity(typeof(BranchCategoryActivity));
            }
        }

        private void TrashPictureButtonClicked(object sender, EventArgs e)
        {
            if (_canClick)
            {
                _canClick = false;
                ShowPictureDeletionAlert();
            }
        }
         
        private void ShowPictureDeletionAlert()
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(Resource.String.camera_error_title);
            builder.SetMessage(Resource.String.camera_error_message);
            // With no cancel, the only ways out are the two buttons: one finishes the activity,
            // the other re-arms _canClick.
            builder.SetCancelable(false);

            builder.SetPositiveButton(Resource.String.camera_error_positive_button_label,
                                      delegate
                                      {
                                          Analytics.TrackEvent("Deleting Picture from the local storage",
                                              new System.Collections.Generic.Dictionary<string, string> {
                                                  { "FileName", App.FileName } });

                                          // File.Delete does not throw when the file is already
                                          // gone, so the row is still reset.
                                          File.Delete(App.PicturePath + "/" + App.FileName + ".jpg");

                                          var upload = _uploadGateway.GetUpload(App.FileName, Database.Connection);
                                          upload.PictureSize = 0;
                                          // Size 0 and Started put the row back to its state
                                          // before a picture existed. Finish then returns to the
                                          // activity that opened this one.
                                          upload.ProcessStatus = EnumProcessStatus.Started;
                                          _uploadGateway.Update(upload, Database.Connection);
                                          Finish();
                                      });

            builder.SetNegativeButton(Resource.String.camera_error_negative_button_label,
                                      delegate { _canClick = true; });

            builder.Create().Show();
        }
    }
}
