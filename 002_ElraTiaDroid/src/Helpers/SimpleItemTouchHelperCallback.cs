using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using ElraTia.Droid.Customs.Views.Interfaces;
using ElraTia.Gateways.Interfaces;
using ElraTia.Models;

namespace ElraTia.Droid.Helpers
{
    /// <summary>
    /// Swipe-to-remove for the pending uploads list: a row swiped left or right has its upload
    /// removed (cancelled when running, then deleted) and leaves the list. Rows cannot be dragged.
    /// </summary>
    public class SimpleItemTouchHelperCallback : ItemTouchHelper.Callback
    {
        private readonly IItemTouchHelperAdapter _adapter;
        private readonly IUploadGateway _uploadGateway;
        private IList<Upload> _uploads;

        public SimpleItemTouchHelperCallback(IItemTouchHelperAdapter adapter, IUploadGateway uploadGateway, IList<Upload> uploads)
        {
            _adapter = adapter;
            _uploadGateway = uploadGateway;
            _uploads = uploads;
        }

        public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            return MakeMovementFlags(0, ItemTouchHelper.Left | ItemTouchHelper.Right);
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            return _adapter.OnItemMove(viewHolder.LayoutPosition, target.LayoutPosition);
        }

        /// <summary>
        /// The screen swaps in a fresh list every few seconds, so the list given at creation goes
        /// stale; the swiped row's upload is read from the screen's own query instead.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            var position = viewHolder.LayoutPosition;
            _uploads = _uploadGateway.GetIncompleteUploadsForUser(App.UserName, Database.Connection);

            // A row whose upload already left the database only leaves the list.
            if (position < _uploads.Count)
            {
                GlobalUploadAsyncTask.RemoveUpload(_uploads[position]);
            }
            _adapter.OnItemDismiss(position);
        }
    }
}
