/*
 * Feeds pending uploads into a RecyclerView and lets a swipe helper remove them. Each row holder
 * gets its pause and play handlers once, at creation; they look up the upload by the holder's
 * current LayoutPosition, flip the two buttons, pause or resume it through GlobalUploadAsyncTask,
 * then rebind every row. Binding rebuilds a row from the Upload alone (thumbnail, local start
 * time, status, visible button and progress), so recycled rows carry nothing over. The list is
 * shared state: NotifyMyDataSetChanged refills it in place and OnItemDismiss deletes from it.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using ElraTia.Droid.Customs.Views.Interfaces;
using ElraTia.Gateways.Interfaces;
using ElraTia.Models;

namespace ElraTia.Droid.Customs.Views
{
    public class PendingVideosTableAdapter : RecyclerView.Adapter, IItemTouchHelperAdapter
    {
        private IList<Upload> _pendingVideosList;
        private IUploadGateway _uploadGateway;
        private event EventHandler<int> _pauseBtnClick;

        public PendingVideosTableAdapter(IList<Upload> uploads, IUploadGateway uploadGateway)
        {
            _pendingVideosList = uploads;
            _uploadGateway = uploadGateway;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PendingVideoRow, parent, false);
            PendingVideosViewer vh = new PendingVideosViewer(view, OnClick);

            // Handlers are attached here rather than in OnBindViewHolder so a recycled holder
            // never stacks extra subscriptions.
            vh.BtnUploadPause.Click += (o, e) =>
            {
                Analytics.TrackEvent("Upload Paused");

                vh.BtnUploadPause.Visibility = ViewStates.Invisible;
                vh.BtnUploadPlay.Visibility = ViewStates.Visible;

                GlobalUploadAsyncTask.PauseUpload(_pendingVideosList[vh.LayoutPosition]);

                // The full rebind makes every row recompute its buttons from IsCurrentlyUploading,
                // which overrides the toggle above if the two disagree.
                NotifyDataSetChanged();

            };

            vh.BtnUploadPlay.Click += (o, e) =>
            {
                Analytics.TrackEvent("Upload Resumed");

                vh.BtnUploadPause.Visibility = ViewStates.Visible;
                vh.BtnUploadPlay.Visibility = ViewStates.Invisible;

                GlobalUploadAsyncTask.ResumeUpload(_pendingVideosList[vh.LayoutPosition]);

                NotifyDataSetChanged();
            };
            
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewer = holder as PendingVideosViewer;
            viewer.Image.SetImageResource(_pendingVideosList[position].Id);

            // InSampleSize 2 halves both dimensions, e.g. a 1920x1080 JPEG decodes as 960x540, a
            // quarter of the pixels.
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InSampleSize = 2;
            Bitmap picture = BitmapFactory.DecodeFile(App.PicturePath + "/" + _pendingVideosList[position].FileName + ".jpg", options);
            viewer.Image.SetImageBitmap(picture);

            // A missing start date leaves the text empty instead of showing a default time.
            viewer.DateUploaded.Text = _pendingVideosList[position].VideoUploadStartDate.HasValue ? TimeZone.CurrentTimeZone.ToLocalTime(_pendingVideosList[position].VideoUploadStartDate.Value).ToString() : null;
            viewer.UploadStatus.Text = _pendingVideosList[position].Status.ToString();

            // Visibility is set in both branches so a recycled row never keeps the buttons of the
            // upload it showed before.
            if (GlobalUploadAsyncTask.IsCurrentlyUploading(_pendingVideosList[position]))
            {
                viewer.BtnUploadPause.Visibility = ViewStates.Visible;
                viewer.BtnUploadPlay.Visibility = ViewStates.Invisible;
            }
            else
            {
                viewer.BtnUploadPause.Visibility = ViewStates.Invisible;
                viewer.BtnUploadPlay.Visibility = ViewStates.Visible;
            }

            // Progress is set when above zero and cleared otherwise, so a recycled row never keeps
            // the bar value of the upload it showed before.
            if(_pendingVideosList[position].PercentageUploaded > 0)
            {
                var progressBar = viewer.GetProgressBar();

                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    // The cast truncates, e.g. 42.9 percent shows 42; API 24 and above animate the
                    // change.
                    progressBar.SetProgress((int)_pendingVideosList[position].PercentageUploaded, true);
                }
                else
                {
                    progressBar.Progress = (int)_pendingVideosList[position].PercentageUploaded;
                }
            }
            else
            {
                viewer.GetProgressBar().Progress = 0;
            }


        }

        public override int ItemCount => _pendingVideosList.Count;

        private void OnClick(int position)
        {
            _pauseBtnClick?.Invoke(this, position);
        }

        public void NotifyMyDataSetChanged(IList<Upload> uploads)
        {
            // Refilled in place: the swipe callback holds this same list.
            _pendingVideosList.Clear();
            foreach (var upload in uploads) _pendingVideosList.Add(upload);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Moves are refused, so rows keep their order.
        /// </summary>
        public bool OnItemMove(int fromPosition, int toPosition)
        {
            return false;
        }

        public void OnItemDismiss(int position)
        {
            // NotifyItemRemoved after the list edit lets RecyclerView animate just that row
            // instead of rebinding all of them.
            _pendingVideosList.Remove(_pendingVideosList[position]);
            NotifyItemRemoved(position);
        }
    }
}
