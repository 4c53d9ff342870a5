/*
 * Compares the running SDK level with named Android levels: Lollipop is API 21, LollipopMr1 22, M
 * 23 and N 24.
 */
using Android.OS;

namespace ElraTia.Droid.Extensions
{
    public static class DeviceExtensions
    {
        /// <summary>
        /// True on API 20 and below; SetupRecorder uses it to choose between the Camera and Camera2
        /// lookups.
        /// </summary>
        public static bool IsLowerThanVersion21(this BuildVersionCodes codes)
        {
            return codes < BuildVersionCodes.Lollipop;
        }

        public static bool IsLowerThanVersion23(this BuildVersionCodes codes)
        {
            return codes < BuildVersionCodes.M;
        }

        public static bool IsLowerThanVersion24(this BuildVersionCodes codes)
        {
            return codes < BuildVersionCodes.N;
        }

        public static bool IsLowerThanVersion22(this BuildVersionCodes codes)
        {
            return codes < BuildVersionCodes.LollipopMr1;
        }
    }
}
