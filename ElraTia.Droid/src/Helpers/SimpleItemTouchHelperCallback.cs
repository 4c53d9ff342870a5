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
        private readonly IList<Upload> _uploads;

        public SimpleItemTouchHelperCallback(IItemTouchHelperAdapter adapter, IUploadGateway uploadGateway, IList<Upload> uploads)
        {
            _adapter = adapter;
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
        /// The list given at creation is the one the adapter shows (refreshes are copied into it),
        /// so the swiped row's position names its upload.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
        {
            GlobalUploadAsyncTask.RemoveUpload(_uploads[viewHolder.LayoutPosition]);
            _adapter.OnItemDismiss(viewHolder.LayoutPosition);
        }
    }
}
