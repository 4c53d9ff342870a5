/*
 * Turns touches on a view into four swipe events. OnTouch forwards each MotionEvent to a
 * GestureDetector. The detector's nested listener measures each fling and raises SwipeRight,
 * SwipeLeft, SwipeDown or SwipeUp on the outer object, where subscribers attach.
 */
using System;
using Android;
using Android.Content;
using Android.Views;
using Math = System.Math;

namespace ElraTia.Droid.Listeners
{
    public class SwipeListener : Java.Lang.Object, View.IOnTouchListener
    {
        private GestureDetector _gestureDetector;

        public SwipeListener(Context context)
        {
            _gestureDetector = new GestureDetector(context, new GestureListener(this));
        }

        public event OnSwipeRight SwipeRight;
        public event OnSwipeDown SwipeDown;
        public event OnSwipeLeft SwipeLeft;
        public event OnSwipeUp SwipeUp;

        public bool OnTouch(View v, MotionEvent e)
        {
            return _gestureDetector.OnTouchEvent(e);
        }

        private class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly SwipeListener _swipeListener;
            /// <summary>
            /// Both thresholds are static, so every listener shares them. A fling counts only if it
            /// travels more than 100 pixels and moves faster than 100 along its dominant axis.
            /// </summary>
            private static int _swipeThreshold = 100;
            private static int _swipeVelocityThreshold = 100;

            public GestureListener(SwipeListener swipeListener)
            {
                _swipeListener = swipeListener;
            }

            /// <summary>
            /// Returning true marks the down event as handled through OnTouch, so the view keeps
            /// delivering the rest of the gesture and a fling can be detected.
            /// </summary>
            public override bool OnDown(MotionEvent e)
            {
                return true;
            }

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                var result = false;
                // The system may hand in no first event; then there is no fling to read.
                if (e1 == null)
                {
                    return result;
                }
                try
                {
                    var diffY = e2.GetY() - e1.GetY();
                    var diffX = e2.GetX() - e1.GetX();
                    // The larger displacement picks the axis. For example, dx 150 and dy -40 is
                    // horizontal, and because 150 exceeds 100, SwipeRight fires if the horizontal
                    // velocity also exceeds 100. Equal displacements go to the vertical branch.
                    if (Math.Abs(diffX) > Math.Abs(diffY))
                    {
                        if (Math.Abs(diffX) > _swipeThreshold && Math.Abs(velocityX) > _swipeVelocityThreshold)
                        {
                            if (diffX > 0)
                            {
                                // Right swipe
                                _swipeListener.SwipeRight?.Invoke();
                            }
                            else
                            {
                                // Left swipe
                                _swipeListener.SwipeLeft?.Invoke();
                            }
                            result = true;
                        }
                    }
                    else if (Math.Abs(diffY) > _swipeThreshold && Math.Abs(velocityY) > _swipeVelocityThreshold)
                    {
                        // Screen Y grows downward, so a positive difference means a downward
                        // swipe.
                        if (diffY > 0)
                        {
                            // Down swipe
                            _swipeListener.SwipeDown?.Invoke();
                        }
                        else
                        {
                            // Up swipe
                            _swipeListener.SwipeUp?.Invoke();
                        }
                        result = true;
                    }
                }
                catch (Java.Lang.Exception)
                {
                }
                // True only when a swipe event was raised. A short or slow fling returns false.
                return result;
            }
        }
    }
    public delegate void OnSwipeRight();

    public delegate void OnSwipeDown();

    public delegate void OnSwipeLeft();

    public delegate void OnSwipeUp();
}
