// Stand-in for the Android platform (Mono.Android bindings): Android.Views — the view tree, window,
// menus, touch and gestures, texture and surface views. The device lays out, draws and taps them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    /// <summary>
    /// Imitates Android's view tree, window, touch and surface types for the AndroidDevice host;
    /// many members keep a value or do nothing instead of acting as on Android.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum StatusBarVisibility { Visible = 0 }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0, HideNavigation = 2, Fullscreen = 4, LayoutStable = 0x100, LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400, ImmersiveSticky = 0x1000
    }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400 }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    public enum MenuPerformFlags { None = 0 }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message, System.Exception cause) : base(message, cause) { }
    }

    public class View : Java.Lang.Object
    {
        EventHandler _click;
        ViewStates _visibility;
        StatusBarVisibility _systemUi;
        ViewGroup.LayoutParams _layoutParameters;

        public View(Context context) { Context = context; }
        /// <summary>
        /// The attribute set and styles are ignored here, unlike Android, which reads the view's
        /// XML attributes from them.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public Drawable Background { get; set; }
        public Drawable Foreground { get; set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        /// <summary>
        /// Equal to Height here; on Android Bottom is the view's bottom edge in its parent, its top
        /// plus its height.
        /// </summary>
        public int Bottom => Height;
        internal ViewGroup Parent;
        internal IOnTouchListener TouchListener;
        internal IOnSystemUiVisibilityChangeListener SystemUiListener;
        internal Animation Animation;
        internal bool Dirty = true;
        internal bool HasClick => _click != null;

        public ViewStates Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                Invalidate();
            }
        }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get => _layoutParameters;
            set
            {
                _layoutParameters = value;
                RequestLayout();
            }
        }

        /// <summary>A change reaches the listener on the UI queue, as the system reports it.</summary>
        public StatusBarVisibility SystemUiVisibility
        {
            get => _systemUi;
            set
            {
                if (_systemUi == value) return;
                _systemUi = value;
                var listener = SystemUiListener;
                if (listener != null) AndroidDevice.Device.Current.Post(() => listener.OnSystemUiVisibilityChange(value));
            }
        }

        /// <summary>Adding a click handler makes the view clickable, as setOnClickListener does.</summary>
        public event EventHandler Click
        {
            add
            {
                Clickable = true;
                _click += value;
            }
            remove => _click -= value;
        }

        public virtual bool PerformClick()
        {
            if (_click == null) return false;
            _click(this, EventArgs.Empty);
            return true;
        }

        public void SetOnTouchListener(IOnTouchListener l) => TouchListener = l;
        public void SetOnSystemUiVisibilityChangeListener(IOnSystemUiVisibilityChangeListener l) => SystemUiListener = l;

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void StartAnimation(Animation animation) => Animation = animation;
        /// <summary>
        /// Does nothing here, whereas Android scrolls the view's content to the given offset.
        /// </summary>
        public void ScrollTo(int x, int y) { }

        /// <summary>Asks for OnDraw on the UI queue; safe from any thread.</summary>
        public void Invalidate()
        {
            Dirty = true;
            AndroidDevice.Device.Current?.ScheduleDraw();
        }

        public void PostInvalidate() => Invalidate();

        public void RequestLayout() => AndroidDevice.Device.Current?.ScheduleLayout();

        protected virtual void OnDraw(Canvas canvas) { }
        internal void PerformDraw(Canvas canvas) => OnDraw(canvas);

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnSystemUiVisibilityChangeListener : IJavaObject
        {
            void OnSystemUiVisibilityChange(StatusBarVisibility visibility);
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => Children.Count;

        /// <summary>
        /// A negative index throws here, whereas Android's getChildAt returns null for any index
        /// out of range.
        /// </summary>
        public View GetChildAt(int index) => index < Children.Count ? Children[index] : null;

        public void AddView(View child) => AddView(child, child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent));

        /// <summary>
        /// No check for a child that already has a parent, which Android rejects with an
        /// IllegalStateException.
        /// </summary>
        public void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            child.Parent = this;
            Children.Add(child);
        }

        internal void RemoveAllViews()
        {
            foreach (var child in Children) child.Parent = null;
            Children.Clear();
        }

        internal override View Find(int id)
        {
            if (Id == id) return this;
            foreach (var child in Children)
            {
                var found = child.Find(id);
                if (found != null) return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context) { DecorView = new Android.Widget.FrameLayout(context); }

        public View DecorView { get; }
        internal WindowManagerFlags Flags;

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        internal void SetContent(View view)
        {
            var decor = (ViewGroup)DecorView;
            decor.RemoveAllViews();
            decor.AddView(view);
            AndroidDevice.Device.Current.ScheduleLayout();
        }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        internal Display(SurfaceOrientation rotation) { Rotation = rotation; }
        public SurfaceOrientation Rotation { get; }
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem FindItem(int id);
        bool PerformIdentifierAction(int id, [GeneratedEnum] MenuPerformFlags flags);
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        View ActionView { get; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Android.App.Activity _activity;
        internal MenuInflater(Android.App.Activity activity) { _activity = activity; }

        public void Inflate(int menuRes, IMenu menu) => _activity.Device.Resources.InflateMenu(menuRes, (AndroidDevice.Menu)menu, _activity);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context _context;
        LayoutInflater(Context context) { _context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = _context.Device.Resources.Inflate(resource, _context);
            if (root != null && attachToRoot) root.AddView(view);
            return attachToRoot && root != null ? root : view;
        }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float _x, _y;

        internal MotionEvent(MotionEventActions action, float x, float y, long eventTime)
        {
            Action = action;
            _x = x;
            _y = y;
            EventTime = eventTime;
        }

        public MotionEventActions Action { get; }
        public long EventTime { get; }
        public float GetX() => _x;
        public float GetY() => _y;
    }

    /// <summary>Reports a fling when a touch ends faster than the minimum fling speed.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        /// <summary>
        /// Fixed pixel thresholds here, whereas Android scales touch slop and fling speed to the
        /// display density; velocity is the straight line from down to up, so a 100 px move in 200
        /// ms gives 500 px per second.
        /// </summary>
        const float TouchSlop = 8, MinimumFlingVelocity = 50;
        readonly IOnGestureListener _listener;
        MotionEvent _down;

        public GestureDetector(Context context, IOnGestureListener listener) { _listener = listener; }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _down = e;
                    return _listener.OnDown(e);
                case MotionEventActions.Up when _down != null:
                    var down = _down;
                    _down = null;
                    float dx = e.GetX() - down.GetX(), dy = e.GetY() - down.GetY();
                    if (Math.Abs(dx) <= TouchSlop && Math.Abs(dy) <= TouchSlop) return false;
                    var seconds = Math.Max(1, e.EventTime - down.EventTime) / 1000f;
                    float vx = dx / seconds, vy = dy / seconds;
                    return (Math.Abs(vx) > MinimumFlingVelocity || Math.Abs(vy) > MinimumFlingVelocity) && _listener.OnFling(down, e, vx, vy);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only two of the callbacks of Android's OnGestureListener; scroll, long-press, show-press
        /// and single-tap-up are never reported.
        /// </summary>
        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
        }
    }

    public class TextureView : View
    {
        public TextureView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }
        public SurfaceTexture SurfaceTexture { get; internal set; }
        public bool IsAvailable => SurfaceTexture != null;
        internal int SurfaceWidth, SurfaceHeight;

        /// <summary>
        /// Ignores the matrix, whereas Android applies it to the texture's image.
        /// </summary>
        public void SetTransform(Matrix transform) { }

        public interface ISurfaceTextureListener : IJavaObject
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }

    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { Holder = new AndroidDevice.SurfaceHolder(); }

        public ISurfaceHolder Holder { get; }
    }

    public interface ISurfaceHolder : IJavaObject
    {
        Surface Surface { get; }
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback : IJavaObject
    {
        void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public class Surface : Java.Lang.Object
    {
        /// <summary>
        /// The texture is ignored here, whereas Android binds the surface to it.
        /// </summary>
        public Surface(SurfaceTexture surfaceTexture) { }
        internal Surface() { }
        internal Android.Media.ImageReader Reader;
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        internal string Name;
    }

    public class AnimationUtils : Java.Lang.Object
    {
        /// <summary>
        /// Keeps only the resource name; no animation runs, unlike Android, where StartAnimation
        /// animates the view.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) =>
            new Animation { Name = context.Device.Resources.Name(id) };
    }
}
