/*
 * A Handler that, for any message it receives, puts the window's DecorView back into hidden-bar
 * mode using either the simple or the full flag set.
 */
using Android.OS;
using Android.Views;

using ElraTia.Droid.Extensions;

namespace ElraTia.Droid.Handlers
{
    public class ImmersiveHandler : Handler
    {
        private readonly Window _window;
        private readonly bool _useSimple;

        public ImmersiveHandler(Window window, bool useSimple)
        {
            _window = window;
            _useSimple = useSimple;
        }

        public override void HandleMessage(Message msg)
        {
            // The message's contents are ignored; only its arrival matters.
            _window.DecorView.SystemUiVisibility = _useSimple
                ? _window.DecorView.SystemUiVisibility.HideNavigationSimple()
                : _window.DecorView.SystemUiVisibility.HideNavigation();
        }
    }
}
