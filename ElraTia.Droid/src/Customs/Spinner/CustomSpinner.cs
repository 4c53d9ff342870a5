/*
 * Extends Spinner with a switch that blocks opening and with a selection that is remapped while
 * the popup opens. While CanClick is false, PerformClick does nothing and returns false; otherwise
 * it sets a flag around the base call, and during that call SelectedItemPosition reports 0 instead
 * of ListCount. ListCount is set from outside; paired with CustomArrayAdapter, which hides its
 * last item, that index is the hidden hint, so code reading the position during the click never
 * sees it.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace ElraTia.Droid.Customs.Spinner
{
    public class CustomSpinner : Android.Widget.Spinner
    {
        /// <summary>
        /// Compared against the selected index only while PerformClick runs.
        /// </summary>
        public int ListCount;
        private bool _isPerformingClick = false;
        public bool CanClick = true;

        protected CustomSpinner(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public CustomSpinner(Context context) : base(context)
        {
        }

        public CustomSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public CustomSpinner(Context context, IAttributeSet attrs, int defStyleAttr, SpinnerMode mode) : base(context, attrs, defStyleAttr, mode)
        {
        }

        public CustomSpinner(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes, SpinnerMode mode) : base(context, attrs, defStyleAttr, defStyleRes, mode)
        {
        }

        public CustomSpinner(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes, SpinnerMode mode, Android.Content.Res.Resources.Theme popupTheme) : base(context, attrs, defStyleAttr, defStyleRes, mode, popupTheme)
        {
        }

        public CustomSpinner(Context context, SpinnerMode mode) : base(context, mode)
        {
        }

        public override int SelectedItemPosition
        {
            get
            {
                if (_isPerformingClick && base.SelectedItemPosition == ListCount)
                {
                    return 0;
                }
                return base.SelectedItemPosition;
            }
        }

        public override bool PerformClick()
        {
            if (!CanClick)
                return false;
            // The flag is cleared right after, so outside the click the real position is returned.
            _isPerformingClick = true;
            bool check = base.PerformClick();
            _isPerformingClick = false;
            return check;
        }
    }
}
