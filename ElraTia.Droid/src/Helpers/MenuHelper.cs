/*
 * Opens the configured privacy policy or terms of service address in whatever app handles
 * ACTION_VIEW for it.
 */
using Android.Content;
using Android.Net;

using ElraTia.Includes.Classes;

namespace ElraTia.Droid.Helpers
{
    public static class MenuHelper
    {
        public static void PrivacyPolicy(Context context)
        {
            var intent = new Intent(Intent.ActionView, Uri.Parse(Config.PRIVACY_POLICY_URL));

            // Throws ActivityNotFoundException when no installed app can view the address.
            context.StartActivity(intent);
        }

        public static void TermsOfService(Context context)
        {
            var intent = new Intent(Intent.ActionView, Uri.Parse(Config.TERMS_OF_SERVICE_URL));

            context.StartActivity(intent);
        }
    }
}
