/*
 * Draws a pie-shaped progress wedge inside a thin circle and can advance it on a timer. Progress
 * is the wedge's sweep in degrees from 12 o'clock, running clockwise, and setting it redraws the
 * view. Start runs a timer that adds one degree every 250 ms on the UI thread until the sweep
 * passes 360, then sets it back to 0 and stops, so a full turn takes 90 seconds. Reset and
 * FillCircle each override a single draw.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using System.Threading;
using System.Timers;
using Color = Android.Graphics.Color;
using Path = Android.Graphics.Path;

namespace ElraTia.Droid.Customs.Views
{
    public class RingProgressBarView : View
    {
        /// <summary>
        /// Reset and FillCircle are one-shot: OnDraw clears whichever it honours, and Reset wins if
        /// both are set.
        /// </summary>
        public bool Reset { get; set; }
        public bool FillCircle { get; set; }
        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                SetProgress(value);
            }
        }

        private Context _context;
        private int _progress;
        private System.Timers.Timer _timer;

        public RingProgressBarView(Context context) : base(context)
        {
            _context = context;
            Initialize();
        }

        public RingProgressBarView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _context = context;
            Initialize();
        }

        public RingProgressBarView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            _context = context;
            Initialize();
        }

        private void Initialize()
        {
            
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            var endAngle = Progress;
            var paint = new Paint();

            // Reset paints a full transparent sweep, so only the outline ring shows for that
            // frame.
            if (Reset)
            {
                endAngle = 360;
                paint.Color = Color.Transparent;
                Reset = false;
            }
            else if (FillCircle)
            {
                endAngle = 360;
                paint.Color = new Color(Context.GetColor(Resource.Color.colorCircleOutline));
                FillCircle = false;
            }
            else
            {
                endAngle = Progress;
                paint.Color = new Color(Context.GetColor(Resource.Color.colorCircleOutline));
            }

            paint.AntiAlias = true;
            paint.SetStyle(Android.Graphics.Paint.Style.Fill);
            var path = new Path();
            // The oval is inset 17.5 px from each edge; angle 270 is the top in Android's
            // clockwise degrees.
            path.AddArc(canvas.ClipBounds.Left + 17.5f, canvas.ClipBounds.Top + 17.5f, canvas.ClipBounds.Right - 17.5f, canvas.ClipBounds.Bottom - 17.5f, 270, endAngle);
            // The line to the centre and the close turn the arc into a filled wedge.
            path.LineTo(canvas.ClipBounds.CenterX(), canvas.ClipBounds.CenterY());
            path.Close();
            canvas.DrawPath(path, paint);

            Paint ringHolder = new Paint();
            ringHolder.Color = new Color(Context.GetColor(Resource.Color.colorCircleInside));
            ringHolder.AntiAlias = true;
            ringHolder.StrokeWidth = 5f;
            ringHolder.SetStyle(Android.Graphics.Paint.Style.Stroke);

            Android.Graphics.Path innerPath = new Android.Graphics.Path();
            // The radius uses integer division: a 200 px wide view gives (200 - 10) / 2 = 95.
            innerPath.AddCircle(canvas.ClipBounds.ExactCenterX(), canvas.ClipBounds.ExactCenterY(), (canvas.ClipBounds.Width() - 10) / 2, Android.Graphics.Path.Direction.Cw);
            canvas.DrawPath(innerPath, ringHolder);

        }

        private void SetProgress(int toProgress)
        {
            _progress = toProgress;
            Invalidate();
        }

        public void Start()
        {
            // A running timer makes Start a no-op, and progress is not zeroed here.
            if (_timer != null)
                return;

            Reset = true;
            Invalidate();

            _timer = new System.Timers.Timer();
            _timer.Interval = 250;
            _timer.Elapsed += UpdateProgress;
            _timer.Start();
        }

        private void UpdateProgress(object sender, ElapsedEventArgs e)
        {
            (_context as Android.App.Activity).RunOnUiThread(() => {
                // 360 is drawn for one tick, and the next tick resets to 0 and stops.
                if (Progress + 1 > 360)
                {
                    Progress = 0;
                    Stop();
                }
                else
                    Progress++;
            });
        }

        public void Stop()
        {
            if (_timer == null)
                return;

            // Clearing _timer makes a second Stop return early and lets Start create a new timer.
            _timer.Stop();
            _timer.Dispose();
            _timer = null;
        }
    }
}
