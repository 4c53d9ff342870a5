/*
 * Adapter contract told when an item moves between positions or is dismissed.
 */
namespace ElraTia.Droid.Customs.Views.Interfaces
{
    public interface IItemTouchHelperAdapter
    {
        bool OnItemMove(int fromPosition, int toPosition);

        void OnItemDismiss(int position);
    }
}
