/*
 * A bindable list of folder items, so UI bindings see additions.
 */
using System.ComponentModel;

namespace TallaNix.Data
{
	public class FolderItemCollection : BindingList<FolderItem>
	{
	}
}
