/*
 * View-holder contract with parameterless hooks for an item being selected and cleared.
 */
namespace ElraTia.Droid.Customs.Views.Interfaces
{
    public interface IItemTouchHelperViewHolder
    {
        void OnItemSelected();
        void OnItemClear();
    }
}
