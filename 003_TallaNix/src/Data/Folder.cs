/*
 * Represents one node of a folder hierarchy. Each folder knows its parent, keeps a list of
 * children that is created lazily, holds a bindable list of point items, and raises change
 * notifications for Alias and Title. Tag counts are filled lazily: EnsureLocalTags resolves the
 * folder's own items against the model's tag collection, and EnsureBranchTags walks the subtree to
 * roll those counts up into the Total fields. Mark is written by FolderTree's search and read by
 * the tree controller when it draws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using TallaNix.MetaData;
using TallaNix.UI.Folders.Tree;

namespace TallaNix.Data
{
	[DebuggerDisplay("alias={Alias}, title={Title}, id={Id}")]
	public class Folder : INotifyPropertyChanged
	{
		private string _alias;
		private string _title;
		private bool _localTagsGot;
		/// <summary>
		/// Set by EnsureBranchTags on this folder and on every folder its walk reaches; once it is
		/// true, EnsureBranchTags on this folder returns at once.
		/// </summary>
		private bool _branchTagsGot;

		internal Folder(int id, string alias, string title, Folder parent)
		{
			Id = id;
			_alias = alias;
			_title = title;
			Parent = parent;
			Items = new FolderItemCollection();
		}

		public Folder Parent { get; internal set; }
		/// <summary>
		/// Stays null until the first child is added, which is why the enumerators and walkers
		/// check for null.
		/// </summary>
		public List<Folder> Children { get; private set; }

		public FolderItemCollection Items { get; private set; }

		public int Id { get; private set; }
		public int Mark { get; set; }

		public string Alias
		{
			get { return _alias; }
			set
			{
				_alias = value;
				NotifyPropertyChanged("Alias");
			}
		}

		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				NotifyPropertyChanged("Title");
			}
		}

		public string FullName
		{
			get { return GetFullName(); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propName));
		}


		public UiNode UiNode { get; set; }

		public int TotalItemCount { get; internal set; }
		public int StatusCount { get; set; }
		public int AnalogCount { get; set; }
		public int AccumCount { get; set; }
		public int TotalStatusCount { get; set; }
		public int TotalAnalogCount { get; set; }
		public int TotalAccumCount { get; set; }

		private string GetFullName()
		{
			string fullName = Title;
			for (Folder folder = Parent; folder != null; folder = folder.Parent)
			{
				// Each step puts one more ancestor title in front: Title "C" under "B" under "A"
				// gives "A\B\C".
				fullName = folder.Title + "\\" + fullName;
			}
			return fullName;
		}

		public List<Folder> EnsureChildrenCollection()
		{
			return Children ?? (Children = new List<Folder>());
		}

		public void AddChild(Folder child)
		{
			EnsureChildrenCollection().Add(child);
		}

		public FolderItem AddItem(TagType tagType, int channelNum, int rtuNum, int pointNum)
		{
			var item = new FolderItem(tagType, channelNum, rtuNum, pointNum);
			Items.Add(item);
			return item;
		}

		/// <summary>
		/// Yields the subtree depth-first, each folder before its children. includeThis only
		/// affects the root, because the recursive calls use the default.
		/// </summary>
		public IEnumerator<Folder> GetFolderEnumerator(bool includeThis = false)
		{
			if (includeThis) yield return this;
			var children = Children;
			if (children == null) yield break;
			foreach (Folder child in children)
			{
				yield return child;
				IEnumerator<Folder> childEnumerator = child.GetFolderEnumerator();
				while (childEnumerator.MoveNext())
				{
					yield return childEnumerator.Current;
				}
			}
		}

		/// <summary>
		/// Runs beforeChildren on the way down and afterChildren on the way up, so afterChildren
		/// sees a folder only after all its descendants are done. Either action may be null.
		/// </summary>
		public void IterateFolders(Action<Folder> beforeChildren, Action<Folder> afterChildren)
		{
			if (beforeChildren != null) beforeChildren(this);
			if (Children != null)
			{
				foreach (Folder folder in Children) folder.IterateFolders(beforeChildren, afterChildren);
			}
			if (afterChildren != null) afterChildren(this);
		}

		public void EnsureBranchTags()
		{
			if (_branchTagsGot) return;
			// Totals start as the local counts before the walk descends, and each child's finished
			// total is added to its parent on the way up. A folder with 2 status tags whose only
			// child has 3 ends with TotalStatusCount 5.
			IterateFolders(folder =>
			               	{
			               		folder.EnsureLocalTags();
			               		folder.TotalStatusCount = folder.StatusCount;
			               		folder.TotalAnalogCount = folder.AnalogCount;
			               		folder.TotalAccumCount = folder.AccumCount;
			               	}, folder =>
			               	{
			               		folder._branchTagsGot = true;
			               		Folder folderParent = folder.Parent;
			               		if (folderParent == null) return; 
			               		folderParent.TotalStatusCount += folder.TotalStatusCount;
			               		folderParent.TotalAnalogCount += folder.TotalAnalogCount;
			               		folderParent.TotalAccumCount += folder.TotalAccumCount;
			               	});
			_branchTagsGot = true;
		}

		public void EnsureLocalTags()
		{
			// Runs once per folder. The counts below replace StatusCount, AnalogCount and
			// AccumCount rather than adding to them.
			if (_localTagsGot) return;
			TagCollection tagCollection = AppInfrastructure.Instance.Model.TagCollection;
			int statusCount = 0;
			int analogCount = 0;
			int accumCount = 0;
			
			foreach (FolderItem folderItem in Items)
			{
				// Items already marked done are skipped and are not counted.
				if (folderItem.TagDone) continue;
				if (!folderItem.FullTagId.IsNull())
				{
					Tag tag = tagCollection.TryResolve(folderItem.FullTagId);
					if (tag != null)
					{
						folderItem.Tag = tag;
						// Tags of other types are still attached to the item but are counted in
						// none of the three fields.
						switch (tag.TagType)
						{
							case MetaData.TagType.Status:
								statusCount++;
								break;
							case MetaData.TagType.Analog:
								analogCount++;
								break;
							case MetaData.TagType.Accum:
								accumCount++;
								break;
						}
					}
				}
				// An item is marked done even when its id is null or does not resolve, so it is
				// not looked up again.
				folderItem.TagDone = true;
			}
			StatusCount = statusCount;
			AnalogCount = analogCount;
			AccumCount = accumCount;
			_localTagsGot = true;
		}

	}
}
