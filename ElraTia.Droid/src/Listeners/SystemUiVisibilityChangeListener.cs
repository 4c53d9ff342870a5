/*
 * Whenever the system UI visibility changes, for instance when a swipe shows the bars, puts the
 * window straight back into hidden-bar mode with the simple or the full flag set.
 */
using Android.Views;

using ElraTia.Droid.Extensions;

namespace ElraTia.Droid.Listeners
{
    /// <summary>
    /// Handles the System's Ui Visibility Changes
    /// </summary>
    public class SystemUiVisibilityChangeListener : Java.Lang.Object, View.IOnSystemUiVisibilityChangeListener
    {
        private readonly Window _window;
        private readonly bool _useSimple;

        public SystemUiVisibilityChangeListener(Window window, bool useSimple)
        {
            _window = window;
            _useSimple = useSimple;
        }

        public void OnSystemUiVisibilityChange(StatusBarVisibility visibility)
        {
            // The reported visibility is ignored; the hide flags are applied on every change, as
            // ImmersiveHandler does.
            _window.DecorView.SystemUiVisibility = _useSimple
               ? _window.DecorView.SystemUiVisibility.HideNavigationSimple()
               : _window.DecorView.SystemUiVisibility.HideNavigation();
        }
    }
}
