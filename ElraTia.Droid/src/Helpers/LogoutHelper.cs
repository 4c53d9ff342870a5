/*
 * Records a logout event, clears the session values kept on App, and opens a login screen chosen
 * by the user type that was signed in.
 */
using Android.Content;
using Microsoft.AppCenter.Analytics;

using ElraTia.Droid.Activities;

namespace ElraTia.Droid.Helpers
{
    public class LogoutHelper
    {
        public static void LogOutUser(Context context)
        {
            Analytics.TrackEvent("Log Out User");

            // Read before UserTypeId is reset to 0 below; afterwards the type could no longer be
            // told apart.
            var isMember = App.UserTypeId == (int)ElraTia.Enums.EnumUserTypeId.Ambassador;

            App.BranchId = 0;
            App.CategoryId = 0;
            App.UserId = 0;
            App.UserTypeId = 0;
            App.DatabasePath = null;
            App.Email = null;
            App.FileName = null;
            App.FirstName = null;
            App.LastName = null;
            App.FullName = null;
            App.PicturePath = null;
            App.Token = null;
            App.UserName = null;
            App.VideoPath = null;

            // Ambassadors go to LoginActivity; every other type, including 0, goes to
            // LoginCoworkerActivity.
            var activity = isMember ? typeof(LoginActivity) : typeof(LoginCoworkerActivity);
            var intent = new Intent(context, activity);
            // If the login activity is already in the task, the activities above it are finished
            // and it comes to the front.
            intent.AddFlags(ActivityFlags.ClearTop);

            context.StartActivity(intent);
        }
    }
}
