using System.Collections.Generic;
using System.Diagnostics;
using TallaNix.UI.Folders.Tree;

namespace TallaNix.Data
{
	/// <summary>
	/// A folder of the configuration: title, alias, subfolders and items. Every change marks the
	/// model modified, as FolderTree does.
	/// </summary>
	[DebuggerDisplay("alias={Alias}, title={Title}, id={Id}")]
	public class Folder
	{
		private string _alias;
		private string _title;

		internal Folder(int id, string alias, string title, Folder parent)
		{
			Id = id;
			_alias = alias;
			_title = title;
			Parent = parent;
			Items = new FolderItemCollection();
		}

		public int Id { get; private set; }
		public Folder Parent { get; internal set; }
		public List<Folder> Children { get; private set; }
		public FolderItemCollection Items { get; private set; }
		public int Mark { get; set; }
		public UiNode UiNode { get; set; }

		public string Alias
		{
			get { return _alias; }
			set
			{
				_alias = value;
				AppInfrastructure.Instance.SetModified();
			}
		}

		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				AppInfrastructure.Instance.SetModified();
			}
		}

		public List<Folder> EnsureChildrenCollection()
		{
			return Children ?? (Children = new List<Folder>());
		}

		public void AddChild(Folder child)
		{
			EnsureChildrenCollection().Add(child);
		}

		/// <summary>
		/// Pre-order over the descendants, without this folder.
		/// </summary>
		public IEnumerator<Folder> GetFolderEnumerator()
		{
			if (Children == null) yield break;
			foreach (Folder child in Children)
			{
				yield return child;
				IEnumerator<Folder> childEnumerator = child.GetFolderEnumerator();
				while (childEnumerator.MoveNext()) yield return childEnumerator.Current;
			}
		}

		/// <summary>
		/// A point already in the folder is not added twice; an item without a point is always
		/// added, so its alias is kept.
		/// </summary>
		public bool TryAddItem(Tag tag, string alias)
		{
			if (tag != null)
			{
				foreach (FolderItem item in Items)
				{
					if (ReferenceEquals(item.Tag, tag)) return false;
				}
			}
			Items.Add(new FolderItem(tag, alias));
			AppInfrastructure.Instance.SetModified();
			return true;
		}

		public void RemoveItem(FolderItem item)
		{
			Items.Remove(item);
			AppInfrastructure.Instance.SetModified();
		}

		public void ChangeTagOfItem(FolderItem item, Tag tag)
		{
			item.Tag = tag;
			AppInfrastructure.Instance.SetModified();
		}
	}
}
