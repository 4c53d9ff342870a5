/*
 * Closing screen after a submission, offering logout or a return to MainActivity. The back key is
 * disabled, so the user leaves only through the two buttons or the options items: Home finishes,
 * and the logout item uses the same helper as the logout button.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using ElraTia.Droid.Helpers;
using ElraTia.Droid.Extensions;

namespace ElraTia.Droid.Activities
{
    [Activity(Label = "", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ThankYouActivity : Activity
    {
        /// <summary>
        /// Both buttons are looked up in FindViews, which must run before HandleEvents attaches the
        /// click handlers.
        /// </summary>
        private Button _logout, _mainMenu;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigationSimple();
            SetContentView(Resource.Layout.activity_thank_you);
            FindViews();
            HandleEvents();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    break;
                case Resource.Id.action_logout:
                    LogoutHelper.LogOutUser(this);
                    break;
            }

            // Returns true for every item, including unmatched ones, so the base class never
            // handles a menu item here.
            return true;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Empty, so the system back key does nothing on this screen.
        /// </summary>
        public override void OnBackPressed() { }

        private void HandleEvents()
        {
            _logout.Click += (sender, args) =>
            {
                LogoutHelper.LogOutUser(this);
            };

            _mainMenu.Click += (sender, args) =>
            {
                Analytics.TrackEvent("Back to Main Menu");
                // The saved submission is no longer pending: the next release's Decline must not
                // discard it.
                App.FileName = null;
                var intent = new Intent(this, typeof(MainActivity));
                // With ClearTop, an existing MainActivity in the task is brought forward and every
                // activity above it, this one included, is removed rather than stacking another
                // copy.
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
            };
        }

        private void FindViews()
        {
            _logout = FindViewById<Button>(Resource.Id.btn_activity_thank_you_logout);
            _mainMenu = FindViewById<Button>(Resource.Id.btn_activity_thank_you_main_menu);

        }
    }
}
