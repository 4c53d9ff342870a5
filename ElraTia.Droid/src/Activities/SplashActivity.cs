/*
 * Launcher screen that waits two seconds off the UI thread, then opens LoginActivity. NoHistory
 * keeps it off the back stack, and the empty OnBackPressed stops the back key from closing it
 * during the wait.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using ElraTia.Droid.Extensions;

namespace ElraTia.Droid.Activities
{
    [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/AppTheme.Launcher", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SplashActivity : Activity
    {
        private bool _startupStarted;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.DecorView.SystemUiVisibility = Window.DecorView.SystemUiVisibility.HideNavigation();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Runs on a pool thread, so the wait doesn't block the UI; it runs once, however
            // often the splash resumes.
            if (!_startupStarted)
            {
                _startupStarted = true;
                new Task(() => { SimulateStartup(); }).Start();
            }
        }

        private async void SimulateStartup()
        {
            // The delay is the whole startup: nothing is loaded. After 2000 ms the login screen
            // opens.
            await Task.Delay(2000);
            // The intent is built from the application context but started by this activity.
            // NoHistory drops the splash once login covers it.
            StartActivity(new Intent(Android.App.Application.Context, typeof(LoginActivity)));
        }

        public override void OnBackPressed() { }
    }
}
