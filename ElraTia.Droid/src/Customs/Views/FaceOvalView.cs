/*
 * Draws a dotted white oval outline that fills this view, slightly inset from its clip bounds, on
 * every draw pass.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;

using Color = Android.Graphics.Color;
using View = Android.Views.View;

namespace ElraTia.Droid.Customs.Views
{
    public class FaceOvalView : View
    {
        private readonly Context _context;

        public FaceOvalView(Context context) : base(context)
        {
            _context = context;
        }

        public FaceOvalView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _context = context;
        }

        public FaceOvalView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            _context = context;
        }

        public FaceOvalView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            _context = context;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // A new Paint and Path are built on each OnDraw, so nothing is cached between frames.
            var paint = new Paint
            {
                Color = Color.White,
                AntiAlias = true,
                StrokeWidth = 7,
            };

            // Dashes 1 pixel long with 30-pixel gaps; with round caps and a 7-pixel stroke, each
            // dash shows as a round dot.
            paint.SetPathEffect(new DashPathEffect(new[] { 1f, 30f }, 0));
            paint.SetStyle(Paint.Style.Stroke);
            paint.StrokeCap = Paint.Cap.Round;
            // Alpha 200 of 255 leaves the dots slightly see-through.
            paint.Alpha = 200;

            var path = new Path();
            // With a 400 by 600 clip the oval spans from (3, 1) to (390, 590), which keeps the
            // 7-pixel stroke inside the view.
            var width = canvas.ClipBounds.Width() - 10;
            var height = canvas.ClipBounds.Height() - 10;

            path.AddOval(3, 1, width, height, Path.Direction.Cw);
            canvas.DrawPath(path, paint);
        }
    }
}
