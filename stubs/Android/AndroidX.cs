// Stand-in for the Android platform's AndroidX bindings: Core (ActivityCompat, NotificationCompat),
// RecyclerView with ItemTouchHelper, and ConstraintLayout. The device binds the rows and swipes them.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.Core.App
{
    public class ActivityCompat : Java.Lang.Object
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);

        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
            activity.Device.ShouldShowRationale(permission);

        public interface IOnRequestPermissionsResultCallback : IJavaObject
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults);
        }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }

            /// <summary>
            /// The icon, priority and auto-cancel setters keep nothing in this stub, while
            /// NotificationCompat.Builder stores them on the notification it builds.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetPriority(int pri) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetChannelId(string channelId) { _notification.ChannelId = channelId; return this; }
            public Notification Build() => _notification;
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>Every item gets a row: the device binds them all at layout and again on a Notify call.</summary>
    public class RecyclerView : ViewGroup
    {
        Adapter _adapter;
        LayoutManager _layout;
        internal readonly List<ViewHolder> Rows = new List<ViewHolder>();
        internal ItemTouchHelper TouchHelper;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetLayoutManager(LayoutManager layout)
        {
            _layout = layout;
            RequestLayout();
        }

        public void SetAdapter(Adapter adapter)
        {
            if (_adapter != null) _adapter.Owner = null;
            _adapter = adapter;
            adapter.Owner = this;
            Rows.Clear();
            RemoveAllViews();
            RequestLayout();
        }

        /// <summary>Creates holders for new rows, drops extra ones, and binds each row to its item.</summary>
        internal void BindRows()
        {
            if (_adapter == null || _layout == null) return;
            var count = _adapter.ItemCount;
            while (Rows.Count > count) Rows.RemoveAt(Rows.Count - 1);
            while (Rows.Count < count) Rows.Add(_adapter.OnCreateViewHolder(this, 0));
            RemoveAllViews();
            for (var i = 0; i < count; i++)
            {
                Rows[i].LayoutPosition = i;
                AddView(Rows[i].ItemView);
                _adapter.OnBindViewHolder(Rows[i], i);
            }
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Owner;

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged() => Owner?.RequestLayout();
            /// <summary>
            /// Every row is rebound here, while RecyclerView updates only the affected positions
            /// and animates the removal.
            /// </summary>
            public void NotifyItemRemoved(int position) => Owner?.RequestLayout();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }
            public int LayoutPosition { get; internal set; } = -1;
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class ItemTouchHelper : Java.Lang.Object
    {
        public const int Up = 1, Down = 2, Left = 4, Right = 8, Start = 16, End = 32;

        public ItemTouchHelper(Callback callback) { ItemTouchCallback = callback; }

        internal Callback ItemTouchCallback { get; }

        public void AttachToRecyclerView(RecyclerView recyclerView) => recyclerView.TouchHelper = this;

        public abstract class Callback : Java.Lang.Object
        {
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public virtual bool IsItemViewSwipeEnabled => true;

            /// <summary>Drag directions in bits 16-23, swipe in 8-15, idle in 0-7.</summary>
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) =>
                (swipeFlags | dragFlags) | swipeFlags << 8 | dragFlags << 16;
        }
    }
}
