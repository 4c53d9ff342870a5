// Stand-in for the Android platform (Mono.Android bindings): Android.Graphics and its Drawables.
// The device renders text only, so drawing calls are counted, not painted.
using System;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb) { _argb = argb; }

        public static Color Transparent => new Color(0);
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Gray => new Color(unchecked((int)0xFF888888));

        public static Color Rgb(int red, int green, int blue) => new Color(unchecked((int)0xFF000000) | red << 16 | green << 8 | blue);

        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public enum Format { Rgba8888 = 1 }

    public enum ImageFormatType { Jpeg = 256 }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public int CenterX() => (Left + Right) >> 1;
        public int CenterY() => (Top + Bottom) >> 1;
        public float ExactCenterX() => (Left + Right) * 0.5f;
        public float ExactCenterY() => (Top + Bottom) * 0.5f;
    }

    public class Canvas : Java.Lang.Object
    {
        internal Canvas(int width, int height) { ClipBounds = new Rect(0, 0, width, height); }

        public Rect ClipBounds { get; }

        /// <summary>
        /// Draws nothing; Android's Canvas would paint the path with the paint.
        /// </summary>
        public void DrawPath(Path path, Paint paint) { }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public bool AntiAlias { get; set; }
        public float StrokeWidth { get; set; }
        public int Alpha { get; set; } = 255;
        public Cap StrokeCap { get; set; }

        public void SetStyle(Style style) { }
        public PathEffect SetPathEffect(PathEffect effect) => effect;

        public enum Style { Fill, Stroke }
        public enum Cap { Butt, Round }
    }

    public class Path : Java.Lang.Object
    {
        public void AddOval(float left, float top, float right, float bottom, Direction dir) { }
        public void AddArc(float left, float top, float right, float bottom, float startAngle, float sweepAngle) { }
        public void AddCircle(float x, float y, float radius, Direction dir) { }
        public void LineTo(float x, float y) { }
        public void Close() { }

        public enum Direction { Cw }
    }

    public class PathEffect : Java.Lang.Object { }

    public class DashPathEffect : PathEffect
    {
        public DashPathEffect(float[] intervals, float phase) { }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { SrcIn = 5 }
    }

    public class SurfaceTexture : Java.Lang.Object
    {
        internal SurfaceTexture() { }
        internal int BufferWidth, BufferHeight;

        public void SetDefaultBufferSize(int width, int height)
        {
            BufferWidth = width;
            BufferHeight = height;
        }
    }

    /// <summary>Transforms change no pixels here; the calls only succeed.</summary>
    public class Matrix : Java.Lang.Object
    {
        public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf) => true;
        public bool PostScale(float sx, float sy, float px, float py) => true;
        public bool PostRotate(float degrees, float px, float py) => true;

        public enum ScaleToFit { Fill }
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float CenterX() => (Left + Right) * 0.5f;
        public float CenterY() => (Top + Bottom) * 0.5f;

        public void Offset(float dx, float dy)
        {
            Left += dx;
            Right += dx;
            Top += dy;
            Bottom += dy;
        }
    }

    /// <summary>A decoded image: the file it came from.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(string path) { Path = path; }
        internal string Path;
    }

    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>
        /// Any existing file counts as decoded, so a file that is not an image still gives a
        /// Bitmap, where Android returns null.
        /// </summary>
        public static Bitmap DecodeFile(string pathName) => System.IO.File.Exists(pathName) ? new Bitmap(pathName) : null;
        /// <summary>
        /// The options are ignored, so InSampleSize shrinks nothing.
        /// </summary>
        public static Bitmap DecodeFile(string pathName, Options opts) => DecodeFile(pathName);

        public class Options : Java.Lang.Object
        {
            public int InSampleSize { get; set; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int Alpha { get; set; } = 255;

        /// <summary>
        /// Does nothing; Android would tint the drawable with the colour.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }
}
