/*
 * Orders Android Size objects by width times height through the Java comparator interface.
 */
using Java.Lang;
using Java.Util;

namespace ElraTia.Droid.Customs.Comparators
{
    public class CompareSizesByArea : Java.Lang.Object, IComparator
    {
        public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
        {
            // We cast here to ensure the multiplications won't overflow
            var lhsSize = (Android.Util.Size)lhs;
            var rhsSize = (Android.Util.Size)rhs;
            // Signum reduces the area difference to -1, 0 or 1, e.g. 640x480 against 320x240 gives
            // 1.
            return Long.Signum((long)lhsSize.Width * lhsSize.Height - (long)rhsSize.Width * rhsSize.Height);
        }
    }

}
