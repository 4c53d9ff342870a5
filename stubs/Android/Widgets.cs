// Stand-in for the Android platform (Mono.Android bindings): Android.Widget and Android.Text.Method —
// text views, buttons, images, progress bars, layouts, spinners with array adapters, toasts.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Text.Method
{
    /// <summary>
    /// Imitates Android widgets on the stub view tree; the movement method here has no members and
    /// no effect, unlike Android's scrolling text.
    /// </summary>
    public interface IMovementMethod : IJavaObject { }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod { }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0 }

    public enum SpinnerMode { }

    public enum LayoutRules { CenterInParent = 13 }

    public class TextView : View
    {
        string _text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public string Hint { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public void SetText(int resid) => Text = Context.GetString(resid);
        public void SetText(int resid, BufferType type) => Text = Context.GetString(resid);
        public void SetText(string text, BufferType type) => Text = text;
        /// <summary>
        /// Ignores the colour, unlike Android, which redraws the text in it.
        /// </summary>
        public void SetTextColor(Color color) { }

        public enum BufferType { Normal = 0 }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal Bitmap Bitmap;

        public void SetImageBitmap(Bitmap bm) => Bitmap = bm;
        /// <summary>
        /// Clears the image instead of loading the resource as Android does.
        /// </summary>
        public void SetImageResource(int resId) => Bitmap = null;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable IndeterminateDrawable { get; set; } = new ColorDrawable(Color.Gray);
        public int Progress { get; set; }

        /// <summary>
        /// No clamping here, whereas Android limits progress to the bar's minimum and maximum.
        /// </summary>
        public void SetProgress(int progress, bool animate) => Progress = progress;
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            /// <summary>
            /// Adds no rule here; Android would position the child by it.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public interface ISpinnerAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>
    /// As on Android, a new adapter or selection is reported through ItemSelected at the next
    /// layout (the UI queue), once per change of the selected position.
    /// </summary>
    public class Spinner : ViewGroup
    {
        ISpinnerAdapter _adapter;
        int _selected = -1, _reported = -1;

        public Spinner(Context context) : base(context) { Clickable = true; }
        public Spinner(Context context, IAttributeSet attrs) : this(context) { }
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr, SpinnerMode mode) : this(context) { }
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes, SpinnerMode mode) : this(context) { }
        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes, SpinnerMode mode, Android.Content.Res.Resources.Theme popupTheme) : this(context) { }
        public Spinner(Context context, SpinnerMode mode) : this(context) { }
        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(null) { }

        public event EventHandler ItemSelected;

        public ISpinnerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _reported = -1;
                SetSelection(value != null && value.Count > 0 ? 0 : -1);
            }
        }

        public virtual int SelectedItemPosition => _selected;

        public Java.Lang.Object SelectedItem =>
            _adapter != null && _adapter.Count > 0 && SelectedItemPosition >= 0 ? _adapter.GetItem(SelectedItemPosition) : null;

        public void SetSelection(int position)
        {
            _selected = position;
            AndroidDevice.Device.Current.Post(ReportSelection);
        }

        /// <summary>Opens the list of items; the device shows it and picks from it.</summary>
        public override bool PerformClick()
        {
            base.PerformClick();
            return _adapter != null;
        }

        void ReportSelection()
        {
            if (_selected == _reported) return;
            _reported = _selected;
            if (_selected >= 0) ItemSelected?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ArrayAdapter : Java.Lang.Object, ISpinnerAdapter
    {
        readonly List<Java.Lang.Object> _items = new List<Java.Lang.Object>();
        readonly int _resource;

        public ArrayAdapter(Context context, int resource)
        {
            Context = context;
            _resource = resource;
        }

        public Context Context { get; }

        public virtual int Count => _items.Count;

        public virtual Java.Lang.Object GetItem(int position) => _items[position];

        public void Add(Java.Lang.Object @object) => _items.Add(@object);

        public void AddAll(ICollection collection)
        {
            foreach (var item in collection) _items.Add(item as Java.Lang.Object ?? item?.ToString());
        }

        /// <summary>
        /// Ignored here, whereas Android uses this layout for the open list's items.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        /// <summary>Inflates the item layout, a TextView, showing the item's text.</summary>
        public virtual View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(_resource, parent, false);
            ((TextView)view).Text = GetItem(position)?.ToString();
            return view;
        }
    }

    public class Toast : Java.Lang.Object
    {
        string _text;

        /// <summary>
        /// The context and duration are ignored; Android shows the toast for the given length.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show() => AndroidDevice.Device.Current.ShowToast(_text);
    }
}
