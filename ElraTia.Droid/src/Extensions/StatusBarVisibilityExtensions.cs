/*
 * Builds fixed SystemUiFlags combinations, cast to StatusBarVisibility, for assigning to a
 * window's DecorView.SystemUiVisibility. The result never depends on the receiver, so each call
 * yields the same flags whatever the current value.
 */
using Android.Views;

namespace ElraTia.Droid.Extensions
{
    public static class StatusBarVisibilityExtensions
    {
        public static StatusBarVisibility HideNavigation(this StatusBarVisibility status)
        {
            // Hides the status and navigation bars and lays content out as if both were absent;
            // ImmersiveSticky lets a swipe show the bars briefly before they hide again.
            return (StatusBarVisibility) (SystemUiFlags.Fullscreen |
                                          SystemUiFlags.LayoutFullscreen |
                                          SystemUiFlags.LayoutStable |
                                          SystemUiFlags.HideNavigation |
                                          SystemUiFlags.ImmersiveSticky |
                                          SystemUiFlags.LayoutHideNavigation |
                                          SystemUiFlags.HideNavigation);
        }

        public static StatusBarVisibility HideNavigationSimple(this StatusBarVisibility status)
        {
            // Hides both bars sticky-immersively but without the Layout flags, so content is not
            // laid out as if the bars were absent.
            return (StatusBarVisibility) (SystemUiFlags.ImmersiveSticky |
                                          SystemUiFlags.Fullscreen |
                                          SystemUiFlags.HideNavigation);
        }

        public static StatusBarVisibility ShowNavigation(this StatusBarVisibility status)
        {
            // Keeps only the Layout flags, so the bars become visible while content stays laid out
            // behind them.
            return  (StatusBarVisibility) (SystemUiFlags.LayoutFullscreen |
                                                 SystemUiFlags.LayoutStable |
                                                 SystemUiFlags.LayoutHideNavigation);
        }
    }
}
