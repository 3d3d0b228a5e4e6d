/*
 * Keeps a forest of folders, indexing each added folder by id in AllFolders and placing it under
 * its parent or in TopFolders. Each change calls SetModified on the shared AppInfrastructure
 * instance. New ids come from a counter that starts at MetaData.FolderIDs.HeapBeg, and adding a
 * folder with an explicit id pushes the counter past that id. MarkFolders walks every folder
 * through GetFolderEnumerator to flag matching folders and their ancestors.
 */
using System;
using System.Collections.Generic;

namespace TallaNix.Data {
	public class FolderTree {
		private readonly AppInfrastructure _infr;
		public Dictionary<int,Folder> AllFolders = new Dictionary<int, Folder>();
		public List<Folder> TopFolders = new List<Folder>();
		private int _nextId;
		public FolderTree() { _infr = AppInfrastructure.Instance; _nextId = MetaData.FolderIDs.HeapBeg; }
		public void Clear() { _nextId = MetaData.FolderIDs.HeapBeg; AllFolders.Clear(); TopFolders.Clear(); }

		/// <summary>
		/// The pre-increment makes the first generated id HeapBeg+1.
		/// </summary>
		public Folder AddFolder(string alias, string title, Folder parent) { return AddFolderCore(++_nextId, alias, title, parent); }
		/// <summary>
		/// Keeps generated ids above every explicit one. Loading id 200 sets _nextId to 201, so the
		/// next generated id is 202.
		/// </summary>
		internal Folder AddFolder(int id, string alias, string title, Folder parent) { if (id >= _nextId) _nextId = id+1; return AddFolderCore(id, alias, title, parent); }
		private Folder AddFolderCore(int id, string alias, string title, Folder parent) {
			_infr.SetModified();
			Folder ret = new Folder(id, alias, title, parent);
			// Dictionary.Add throws on a duplicate id, after SetModified has already run.
			AllFolders.Add(ret.Id, ret);
			if (parent != null) { parent.AddChild(ret); } else { TopFolders.Add(ret); }
			return ret;
		}

		public Folder Find(int id) { Folder ret; return AllFolders.TryGetValue(id, out ret) ? ret : null; }
		public bool TryMoveFolder(Folder folder, int newIndex) {
			// newIndex applies to the list after the folder is removed, so it must lie between 0
			// and the remaining count or Insert throws.
			if (newIndex == -1) return false;
			Folder parent = folder.Parent;
			var collection = parent != null ? parent.Children : TopFolders; if (collection == null) return false;
			int oldIndex = collection.IndexOf(folder); if (oldIndex == -1) return false;
			collection.RemoveAt(oldIndex);
			collection.Insert(newIndex, folder);
			_infr.SetModified();
			return true;
		}
		public bool TryChangeParent(Folder folder, Folder newParent, int newIndex = -1) {
			// Moving to the current parent is refused here; TryMoveFolder handles reordering
			// within one parent. Moving under the folder itself or one of its descendants is refused.
			if (ReferenceEquals(folder.Parent, newParent)) return false;
			for (Folder p = newParent; p != null; p = p.Parent) if (ReferenceEquals(p, folder)) return false;
			var oldCollection = folder.Parent != null ? folder.Parent.Children : TopFolders; if (oldCollection == null) return false;
			oldCollection.Remove(folder);
			var coll = newParent != null ? newParent.EnsureChildrenCollection() : TopFolders;
			// A newIndex of -1 appends the folder after its new siblings.
			if (newIndex == -1) newIndex = coll.Count;
			coll.Insert(newIndex, folder);
			// Parent is reassigned only after the old list was found through it.
			folder.Parent = newParent;
			_infr.SetModified();
			return true;
		}

		public void RemoveFolder(Folder folder) {
			Folder parent = folder.Parent;
			var collection = parent != null ? parent.Children : TopFolders;
			collection.Remove(folder);
			// The folder's UI node is also removed so the view matches the tree.
			if (folder.UiNode != null) folder.UiNode.Remove();
			_infr.SetModified();
		}

		public IEnumerator<Folder> GetFolderEnumerator() {
			foreach (Folder top in TopFolders) {
				yield return top;
				IEnumerator<Folder> sub = top.GetFolderEnumerator();
				if (sub == null) continue;
				while (sub.MoveNext()) yield return sub.Current;
			}
		}
		public void MarkFolders(string findText) {
			if (string.IsNullOrEmpty(findText)) {
				UnMarkFolders();
			} else {
				IEnumerator<Folder> e = GetFolderEnumerator(); while (e.MoveNext()) { Folder folder = e.Current;
					if (folder == null) continue;
					int visible = 0;
					// Mark 1 means the title or alias contains the text, ignoring case.
					if (folder.Title != null) { if (folder.Title.IndexOf(findText, StringComparison.OrdinalIgnoreCase) != -1) visible = 1; }
					if (visible == 0 && folder.Alias != null) { if (folder.Alias.IndexOf(findText, StringComparison.OrdinalIgnoreCase) != -1) visible = 1; }
					folder.Mark = visible;
					if (visible == 0) continue;
					// Ancestors of a match get Mark 2. The walk stops at the first ancestor whose
					// Mark is already nonzero, and that ancestor keeps its value.
					for (Folder p = folder.Parent; p != null && p.Mark == 0; p = p.Parent) { p.Mark = 2; }
				}
			}
		}
		public void UnMarkFolders() {
			IEnumerator<Folder> e = GetFolderEnumerator(); while (e.MoveNext()) { Folder s = e.Current;
				if (s == null) continue;
				s.Mark = 0;
			}
		}
	}
}
