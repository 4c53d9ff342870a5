using Android.App;

namespace ElraTia.Droid.Services
{
    /// <summary>
    /// Alerts shared by several screens.
    /// </summary>
    public static class AlertService
    {
        /// <summary>
        /// Shown when the web service refuses this app version; the user has to update before
        /// signing in or recording again.
        /// </summary>
        public static void ShowAppVersionAlert(Activity activity)
        {
            var alert = new AlertDialog.Builder(activity);
            alert.SetTitle(Resource.String.app_name);
            alert.SetMessage("This version of the app is no longer supported. Please update the app to continue.");
            alert.SetCancelable(false);
            // The button only closes the alert.
            alert.SetPositiveButton(Resource.String.OK, (senderAlert, args) => { });
            alert.Create().Show();
        }
    }
}
