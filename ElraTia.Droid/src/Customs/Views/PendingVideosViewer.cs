/*
 * Holds the views of one pending-upload row, looked up once per holder so binding needs no
 * FindViewById calls, and forwards clicks on either upload button to a position callback.
 */
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using ElraTia.Droid.Customs.Views.Interfaces;

namespace ElraTia.Droid.Customs.Views
{
    public class PendingVideosViewer : RecyclerView.ViewHolder
    {
        public ImageView Image { get; private set; }
        public TextView DateUploaded { get; private set; }
        public TextView UploadStatus { get; private set; }
        public ImageButton BtnUploadPause { get; private set; }
        public ProgressBar UploadProgressBar { get; private set; }
        public ImageButton BtnUploadPlay { get; private set; }
        public ConstraintLayout ViewBackground { get; private set; }
        public ConstraintLayout ViewForeground { get; private set; }

        public PendingVideosViewer(Android.Views.View itemView, Action<int> listener) : base(itemView)
        {
            Image = itemView.FindViewById<ImageView>(Resource.Id.IvPendingVideoThumbnail);
            DateUploaded = itemView.FindViewById<TextView>(Resource.Id.TvPendingDateCreated);
            UploadStatus = itemView.FindViewById<TextView>(Resource.Id.TvStatus);
            BtnUploadPause = itemView.FindViewById<ImageButton>(Resource.Id.BtnPauseUpload);
            BtnUploadPlay = itemView.FindViewById<ImageButton>(Resource.Id.BtnPlayUpload);
            UploadProgressBar = itemView.FindViewById<ProgressBar>(Resource.Id.UploadProgress);
            ViewForeground = itemView.FindViewById<ConstraintLayout>(Resource.Id.view_foreground);

            // LayoutPosition is read when the click happens, not at construction, so a recycled
            // holder reports the row it shows now; both buttons pass the same position, so the
            // callback cannot tell pause from play.
            BtnUploadPause.Click += (sender, e) => listener(LayoutPosition);
            BtnUploadPlay.Click += (sender, e) => listener(LayoutPosition);
        }

        /// <summary>
        /// Returns the same bar as UploadProgressBar.
        /// </summary>
        public ProgressBar GetProgressBar()
        {
            return UploadProgressBar;
        }
    }
}
