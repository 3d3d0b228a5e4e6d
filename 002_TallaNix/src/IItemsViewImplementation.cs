/*
 * Contract for item views that expose a DevExpress GridView and reset their state.
 */
using DevExpress.XtraGrid.Views.Grid;

namespace TallaNix
{
    public interface IItemsViewImplementation
    {
        GridView GridView { get; }

        void ResetCurrentItemLocal();

        void ResetForm();
    }
}
