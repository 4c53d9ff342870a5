/*
 * Acts as the ambassador's home screen. On creation it hides the navigation bar and makes sure the
 * picture and video folders are set in the static App paths. It also creates the upload database
 * when the file is missing or lacks the user-type column, then starts the arrow's fade animation.
 * The arrow button and a left swipe both open LikenessReleaseActivity, and the pending-videos
 * button opens PendingVideosActivity. The shared _canClick flag allows only one of these
 * navigations until OnResume sets it again. The options menu routes its action-view buttons to
 * logout, terms and privacy handling.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using AndroidX.Core.App;
using Java.IO;
using Unity;
using ElraTia.Droid.Extensions;
using ElraTia.Droid.Helpers;
using ElraTia.Droid.Listeners;
using ElraTia.Droid.Services;
using ElraTia.Droid.Services.Interfaces;
using Android;
using Android.Graphics;
using Android.Webkit;
using Java.Lang;
using ElraTia.Gateways;
using ElraTia.Gateways.Interfaces;
using ElraTia.Includes.Classes;
using ElraTia.Services.Interfaces;
using Exception = System.Exception;
using ElraTia.Enums;
using ElraTia.Models;
using Environment = Android.OS.Environment;
using Android.Views.Animations;
using ApplicationInfo = Android.Content.PM.ApplicationInfo;
using Build = Android.OS.Build;
using PackageInfo = Android.Content.PM.PackageInfo;
using Microsoft.AppCenter.Analytics;

namespace ElraTia.Droid.Activities
{
    // This activity is the home page for ambassador users.
    [Activity(Label = "", Theme = "@style/AppTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Landscape)]
    public class MainActivity : Activity, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        #region Private Variables and Events

        // Services
        private IAndroidDeviceService _deviceService;
        /// <summary>
        /// Resolved by its concrete type in OnCreate and used only to check or create the upload
        /// database schema.
        /// </summary>
        private IUploadGateway _uploadGateway;
        
        private ImageButton _btnArrow;
        private Button _btnViewPendingVideos;
        /// <summary>
        /// Set false by whichever navigation fires first and set true again in OnCreate and
        /// OnResume, so each visit to this screen allows one navigation.
        /// </summary>
        private bool _canClick;
        private LinearLayout _mainLayout;
        #endregion

        #region Public Methods
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();
            SetContentView(Resource.Layout.activity_main);
            _canClick = true;

            _deviceService = App.Container.Resolve(typeof(AndroidDeviceService)) as AndroidDeviceService;
            _uploadGateway = App.Container.Resolve(typeof(UploadGateway)) as UploadGateway;

            // Directories are created only while the App paths are still null, so a later creation
            // of this activity reuses the stored paths.
            if (App.PicturePath == null)
            {
                App.PicturePath = _deviceService.CreateDirectory(Environment.DirectoryPictures, this);
            }

            if (App.VideoPath == null)
            {
                App.VideoPath = _deviceService.CreateDirectory(Environment.DirectoryMovies, this);
            }

            // Builds the upload database location from the data directory and
            // Config.UploadDatabase. It is stored in App.DatabasePath after the check below, and
            // PendingVideosActivity tests that path to decide whether to query.
            string path = _deviceService.CreateDirectory(Environment.DataDirectory.AbsolutePath, this) + "/" + Config.UploadDatabase;

            // Assigned before the Database path and connection are first read in the check below.
            Database.Context = this;
            // The schema is created when the file is absent or when HasUserTypeColumn reports the
            // column missing. The || short-circuits, so the column check only runs when the file
            // exists.
            if (!System.IO.File.Exists(Database.Path) || !_uploadGateway.HasUserTypeColumn(Database.Connection))
            {
                _uploadGateway.CreateDatabase(Database.Connection);
            }

            App.DatabasePath = path;


            _btnArrow = FindViewById<ImageButton>(Resource.Id.btnArrow);
            _btnArrow.Click += ArrowButtonClicked;

            _btnViewPendingVideos = FindViewById<Button>(Resource.Id.btnViewPendingVideos);
            _btnViewPendingVideos.Click += ViewPendingVideosButtonClicked;

            _mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);

            // Swipes are detected on the main layout, and only a left swipe is handled.
            var swipeListener = new SwipeListener(this);

            swipeListener.SwipeLeft +=
                new OnSwipeLeft(() => { OnSwipe(); });

            _mainLayout.SetOnTouchListener(swipeListener);

            StartArrowButtonAnimation();
        }
        // After the activity resumes allow clicks again and reset the pending videos button
        protected override void OnResume()
        {
            base.OnResume();
            _canClick = true;

            _btnViewPendingVideos.Enabled = true;
            _btnViewPendingVideos.SetTextColor(Android.Graphics.Color.White);
        }
        // The little options menu with the log out button
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.option_menu, menu);
            var logoutItem = menu.FindItem(Resource.Id.logoutItem);

            // The logout item uses a custom action view, so its button click is forwarded with
            // PerformIdentifierAction, which arrives in OnOptionsItemSelected as logoutItem.
            var logoutItemLayout = logoutItem.ActionView.FindViewById<Button>(Resource.Id.logoutButton);

            logoutItemLayout.Click += (v, e) =>
            {
                menu.PerformIdentifierAction(logoutItem.ItemId, 0);
            };

            var menuTerms = menu.FindItem(Resource.Id.menuTermsOfService);

            // The terms and privacy buttons sit in the action view of the terms item and call
            // MenuHelper directly instead of going through OnOptionsItemSelected.
            var menuTermsLayout = menuTerms.ActionView.FindViewById<Button>(Resource.Id.btnTermsOfService);
            var menuPrivacyLayout = menuTerms.ActionView.FindViewById<Button>(Resource.Id.btnPrivacy);

            menuTermsLayout.Click += (v, e) =>
            {
                MenuHelper.TermsOfService(this);
            };
            menuPrivacyLayout.Click += (v, e) =>
            {
                MenuHelper.PrivacyPolicy(this);
            };

            return true;
        }
        // Defines what the buttons are on the menu must do 
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.logoutItem:
                    LogoutHelper.LogOutUser(this);
                    break;
            }
            // Returns true for every item, so any selection counts as handled, including ids not
            // in the switch.
            return true;
        }


        #region Handlers
        // Switch to the likeness release activity
        private void ArrowButtonClicked(object sender, System.EventArgs eventArgs)
        {
            if (_canClick)
            {
                // Cleared before StartActivity, so a second tap before the new activity covers
                // this one is ignored.
                _canClick = false;
                StartActivity(typeof(LikenessReleaseActivity));
            }
        }
        // Switch to the activity that displays the pending upload videos
        private void ViewPendingVideosButtonClicked(object sender, System.EventArgs eventArgs)
        {
            if (_canClick)
            {
                Analytics.TrackEvent("View Pending Videos Button Clicked");
                _canClick = false;
                // The button is also disabled and tinted light blue; OnResume restores it to
                // enabled and white.
                _btnViewPendingVideos.Enabled = false;
                _btnViewPendingVideos.SetTextColor(Color.Rgb(135, 206, 250));
                StartActivity(typeof(PendingVideosActivity));
            }
        }
        #endregion

        #endregion
        #region Private Methods

        private void StartArrowButtonAnimation()
        {
            // Loads the fade animation resource and starts it once on the arrow when the activity
            // is created.
            var animation = AnimationUtils.LoadAnimation(this, Resource.Animation.fade);
            _btnArrow.StartAnimation(animation);
        }

        private void OnSwipe()
        {
            // The swipe path takes the same _canClick guard the arrow button uses.
            if (_canClick)
            {
                _canClick = false;
                StartActivity(typeof(LikenessReleaseActivity));
            }
        }
        #endregion
    }
}
