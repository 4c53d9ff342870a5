using Android.Content;
using Android.Views;
using System;

namespace ElraTia.Droid.Listeners
{
    public delegate void OnSwipeRight();
    public delegate void OnSwipeLeft();
    public delegate void OnSwipeUp();
    public delegate void OnSwipeDown();

    /// <summary>
    /// Passes touch events to a GestureDetector; the GestureListener it is given is what raises the
    /// swipe events.
    /// </summary>
    public class SwipeListener : Java.Lang.Object, View.IOnTouchListener
    {
        GestureDetector _gestureDetector;
        public event OnSwipeRight SwipeRight;
        public event OnSwipeLeft SwipeLeft;
        public event OnSwipeUp SwipeUp;
        public event OnSwipeDown SwipeDown;

        public SwipeListener(Context context)
        {
            _gestureDetector = new GestureDetector(context, new GestureListener(this));
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            return _gestureDetector.OnTouchEvent(e);
        }
    }
}
