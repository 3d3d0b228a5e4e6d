/*
 * Holds the whole folder hierarchy: TopFolders lists the roots in display order, and AllFolders
 * indexes folders by id for Find. AddFolder creates a folder and hooks it under its parent or
 * among the roots. Search marking and item totals are computed by walking the tree, with each
 * parent visited before its children.
 */
using System;
using System.Collections.Generic;

namespace TallaNix.Data
{
	public class FolderTree
	{
		/// <summary>
		/// Only folders with a non-negative id are stored here, so Find cannot return a folder
		/// created with a negative id.
		/// </summary>
		public Dictionary<int, Folder> AllFolders = new Dictionary<int, Folder>();
		public List<Folder> TopFolders = new List<Folder>();

		public FolderTree()
		{
		}

		public void Clear()
		{
			AllFolders.Clear();
			TopFolders.Clear();
		}

		internal Folder AddFolder(int id, string alias, string title, Folder parent)
		{
			return AddFolderCore(id, alias, title, parent);
		}

		private Folder AddFolderCore(int id, string alias, string title, Folder parent)
		{
			Folder folder = new Folder(id, alias, title, parent);
			// Dictionary.Add throws on a duplicate id, and it does so before the folder is linked
			// into the tree.
			if(id >= 0) AllFolders.Add(folder.Id, folder);
			if (parent != null)
			{
				parent.AddChild(folder);
			}
			else
			{
				TopFolders.Add(folder);
			}
			return folder;
		}

		public Folder Find(int id)
		{
			Folder folder;
			return AllFolders.TryGetValue(id, out folder) ? folder : null;
		}

		/// <summary>
		/// newIndex is the position after the folder has been taken out: in [A, B, C], moving A to
		/// 2 gives [B, C, A]. Returns false for -1, or when the folder is not among its siblings.
		/// </summary>
		public bool TryMoveFolder(Folder folder, int newIndex)
		{
			if (newIndex == -1) return false;
			Folder parent = folder.Parent;
			var siblingFolders = parent != null ? parent.Children : TopFolders;
			if (siblingFolders == null)  return false;
			int oldIndex = siblingFolders.IndexOf(folder);
			if (oldIndex == -1) return false;
			siblingFolders.RemoveAt(oldIndex);
			siblingFolders.Insert(newIndex, folder);
			return true;
		}

		public IEnumerator<Folder> GetFolderEnumerator()
		{
			foreach (Folder folder in TopFolders)
			{
				yield return folder;
				IEnumerator<Folder> childEnumerator = folder.GetFolderEnumerator();
				while (childEnumerator.MoveNext())
				{
					yield return childEnumerator.Current;
				}
			}
		}


		public void IterateFolders(Action<Folder> beforeChildren, Action<Folder> afterChildren)
		{
			if (TopFolders != null)
			{
				foreach (Folder folder in TopFolders) folder.IterateFolders(beforeChildren, afterChildren);
			}
		}

		public void MarkFolders(string findText)
		{
			if (string.IsNullOrEmpty(findText))
			{
				UnMarkFolders();
				return;
			}
			IEnumerator<Folder> enumerator = GetFolderEnumerator();
			while (enumerator.MoveNext())
			{
				Folder folder = enumerator.Current;
				if (folder == null) continue;
				int mark = 0;
				if (folder.Title != null)
				{
					if (folder.Title.IndexOf(findText, StringComparison.OrdinalIgnoreCase) != -1) mark = 1;
				}
				if (mark == 0 && folder.Alias != null)
				{
					if (folder.Alias.IndexOf(findText, StringComparison.OrdinalIgnoreCase) != -1) mark = 1;
				}
				folder.Mark = mark;
				if (mark == 0) continue;
				// Ancestors of a match get 2, up to the first ancestor that is already marked.
				// Because parents are enumerated first, each ancestor's own result is already set.
				// With A > B > C and only C matching, C gets 1 and B and A get 2.
				for (Folder parent = folder.Parent; parent != null && parent.Mark == 0; parent = parent.Parent)
				{
					parent.Mark = 2;
				}
			}
		}
		
		public void UnMarkFolders()
		{
			IEnumerator<Folder> enumerator = GetFolderEnumerator();
			while (enumerator.MoveNext())
			{
				Folder folder = enumerator.Current;
				if (folder == null) continue;
				folder.Mark = 0;
			}
		}
		
		public void CalculateItems()
		{
			IterateFolders(folder => { folder.TotalItemCount = folder.Items.Count; }, folder =>
			{
			                              	Folder parent = folder.Parent;
			                              	if (parent == null) return;
			                              	parent.TotalItemCount += folder.TotalItemCount;
			                              });
		}

	}
}
