/*
 * BindingList of Item rows, so bound grids see additions and removals.
 */
using System.ComponentModel;

namespace TallaNix.UI.Folders.FolderView
{
  public class ItemCollection : BindingList<Item>
  {
  } 
}
