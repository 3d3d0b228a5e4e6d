/*
 * Declares a contract exposing a DevExpress grid view plus two reset operations.
 */
using DevExpress.XtraGrid.Views.Grid;

namespace TallaNix
{
	public interface IItemsViewImplementation
	{
		GridView GridView { get; }

		void ResetCurrentItemLocal ();
		void ResetForm ();
	}
}
