/*
 * Shows the tags of one folder, or of its whole branch, in a DevExpress grid and refreshes their
 * values from a background thread. CreateView must run before Initialize, because Initialize
 * configures the grid through _view and builds the columns before ApplyColumnsVisibility reads
 * them. ChangeFolder stops polling and rebuilds the item list together with three sets of parallel
 * arrays, one per tag type. It then starts a thread that repeatedly queries the values by address,
 * writes them into the matching Item objects, and marshals progress and grid refreshes to the UI
 * thread through MainForm.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;

using TallaNix.Data;
using TallaNix.MetaData;
using TallaNix.UI.Folders.FolderView;

using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Menu;

using SSH.Eula.Util;
using SSH.Eula.TmsClient.Misc;
using SSH.Eula.TmsClient.Wraps;

namespace TallaNix.UI.Folders.FolderView {
	/// <summary>
	/// Each tag type keeps an Item array and an address array aligned by index: the value queried
	/// for address k is written to item k of the same type.
	/// </summary>
	public class Controller : IContentController, IItemsViewImplementation {

		/// <summary>
		/// Target time between the starts of two poll cycles. If a cycle took 400 ms, MainCycle
		/// sleeps the remaining 1100 ms before the next one.
		/// </summary>
		private const double MAINCYCLE_IntervalInMs = 1500;

		/// <summary>
		/// Captured once in the constructor. It supplies the settings, the reset and close events,
		/// the TMS connections and the MainForm used to reach the UI thread.
		/// </summary>
		private readonly AppInfrastructure _infr;

		private View _view;
		private Folder _folder;
		/// <summary>
		/// Set by ChangeFolder; decides whether PopulateItems uses the branch totals or the local
		/// counts.
		/// </summary>
		private bool _includeSubFolders;

		public View View { get { return _view; } }
		public Folder Folder { get { return _folder; } }
		Control IContentController.View { get { return _view; } }

		// ---

		internal bool LockEvents { get { return _lockEvents; } }

		/// <summary>
		/// Starts true, so events count as locked until the first ChangeFolder completes.
		/// ChangeFolder sets it true while rebuilding and clears it in its finally block.
		/// </summary>
		private bool _lockEvents = true;

		// -- Items --

		private bool _inLoading = true;

		private bool _inSelection;

		/// <summary>
		/// Null while no folder is shown; replaced as a whole by PopulateItems on every folder
		/// change.
		/// </summary>
		private ItemCollection _items;

		// -- view poll thread --

		private System.Threading.Thread _thread;

		/// <summary>
		/// Volatile because the UI thread sets it in StopPollThread while the poll thread reads it
		/// between query steps.
		/// </summary>
		private volatile bool _stopRequested;

		// -- fast access structures --

		private int _statusCount;
		/// <summary>
		/// Sizes of the arrays below. PopulateItems sets them, and the Update methods use them to
		/// skip a type that has no tags.
		/// </summary>
		private int _analogCount;
		private int _accumCount;

		/// <summary>
		/// Reallocated only when the matching count is above zero. With a zero count the old arrays
		/// remain, but the Update method returns before touching them.
		/// </summary>
		private Item[] _statusItems;
		private TAdrTm[] _statusTagIdArray;
		private Item[] _analogItems;
		private TAdrTm[] _analogTagIdArray;
		private Item[] _accumItems;
		private TAdrTm[] _accumTagIdArray;

		// -- infrastructure --

		public Controller() {
			// The instance is used by Initialize and the poll thread, so it must exist before
			// either runs.
			_infr = AppInfrastructure.Instance;
		}

		// -- initialize view --

		public void CreateView() {
			// The field is assigned before the view receives its controller, so the view can
			// already reach this controller's View property.
			var v = new View();
			SetView(v);

			v.SetController(this);
		}

		private void SetView(View view) {
			_view = view;
		}

		/// <summary>
		/// Must follow CreateView, since every step dereferences _view.
		/// </summary>
		public void Initialize() {
			_view.Initialize();

			// grid

			var grid = _view.gridControl;
			var view = (GridView)grid.MainView;
			// Rows come only from the folder's items; columns are added explicitly in BuildColumns
			// rather than generated from Item properties.
			view.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
			view.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;
			view.OptionsBehavior.AutoPopulateColumns = false;
			view.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.Click;

			// ApplyGlobalSettings replaces this selection mode and the editor mode with the values
			// held by the infrastructure.
			view.OptionsSelection.MultiSelect = true;
			view.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;

			view.OptionsView.ShowGroupPanel = false;
			view.OptionsView.ColumnAutoWidth = true;
			view.OptionsCustomization.AllowColumnMoving = false;
			view.OptionsCustomization.AllowQuickHideColumns = false;
			view.OptionsDetail.EnableMasterViewMode = false;
			view.OptionsHint.ShowColumnHeaderHints = true;

			// The popup handler trims the column-header menu; the mouse handler builds the row
			// context menu.
			view.PopupMenuShowing += gridView_PopupMenuShowing;
			view.MouseDown += gridView_MouseDown;

			// common layout

			ApplyGlobalSettings();

			// ---

			_view.itemsBindingSource.CurrentChanged += itemsBindingSource_CurrentChanged;

			// The listener arguments are ignored. A settings change re-applies the grid modes, and
			// a user-settings change re-applies column visibility and redraws the rows.
			_infr.SettingsChanged.AddListener((x1, x2) => ApplyGlobalSettings());
			_infr.UserSettingsChanged.AddListener((x1, x2) => ApplyUserSettings());
			// Reset and Close both stop polling and drop the folder, so no query runs against a
			// connection being reset or closed.
			_infr.Reset += OnReset;
			_infr.Close += OnClose;

			BuildColumns();
			ApplyColumnsVisibility();
		}

		/// <summary>
		/// Removes the column best-fit command from header menus; every other menu type is left as
		/// it is.
		/// </summary>
		private void gridView_PopupMenuShowing(object sender, DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventArgs e) {
			if (e.MenuType != GridMenuType.Column)
				return;

			var menu = e.Menu as DevExpress.XtraGrid.Menu.GridViewColumnMenu;
			if (menu == null)
				return;

			foreach (DevExpress.Utils.Menu.DXMenuItem item in menu.Items) {
				if (!Object.Equals(item.Tag, DevExpress.XtraGrid.Localization.GridStringId.MenuColumnBestFit))	// ~CMD_BestFit
					continue;

				// The loop breaks right after removing the item, because continuing a foreach over
				// a collection that has just been modified would fail on the next step.
				menu.Items.Remove(item);
				break;
			}
		}

		private void ApplyGlobalSettings() {
			var gridView = (GridView)_view.gridControl.MainView;
			gridView.OptionsSelection.MultiSelectMode = _infr.GridMultiSelectMode;
			gridView.OptionsBehavior.EditorShowMode = _infr.GridEditorShowMode;
		}

		/// <summary>
		/// Column visibility depends on the user type and grid settings; the reset makes the grid
		/// redraw the rows with the new layout.
		/// </summary>
		private void ApplyUserSettings() {
			ApplyColumnsVisibility();
			_view.itemsBindingSource.ResetBindings(false);
		}

		private void OnReset(object sender, EventArgs e) {
			StopPollThread();

			_folder = null;
		}

		private void OnClose(object sender, EventArgs e) {
			StopPollThread();

			_folder = null;
		}

		/// <summary>
		/// Keeps the mode currently chosen in the checkbox.
		/// </summary>
		internal void ChangeFolder(Folder folder) {
			ChangeFolder(folder, _view.includeSubCheckEdit.Checked);
		}

		/// <summary>
		/// Polling stops before the arrays are replaced, so the thread never writes into arrays
		/// that are being rebuilt. The finally block unlocks events even if population throws.
		/// </summary>
		internal void ChangeFolder(Folder folder, bool includeSubFolders) {
			_lockEvents = true;
			try {
				StopPollThread();
				SetProgressAndError(0, false);

				_includeSubFolders = includeSubFolders;
				_folder = folder;
				_items = null;

				WriteCommonControls();

				// Binding to the type gives an empty list that still has the item schema, so the
				// columns stay bound.
				if (folder == null) _view.itemsBindingSource.DataSource = typeof(ItemCollection);
				else {
					// Set before population; polling starts only when at least one item exists.
					_infr.NeedReconnect = true;

					PopulateItems();
					_view.itemsBindingSource.DataSource = _items;
					if (_items.Count > 0)
						StartPollThread();
				}

				// Written back so the checkbox shows the mode actually used, including when the
				// caller passed an explicit flag.
				_view.includeSubCheckEdit.Checked = _includeSubFolders;
				_view.gridControl.DataSource = _view.itemsBindingSource;

				// Selects the first row or nothing. The CurrItem setter ignores null, so the
				// explicit OnCurrItemChanged call still runs for an empty folder.
				CurrItem = _items != null && _items.Count > 0 ? _items[0] : null;
				OnCurrItemChanged();
			} finally {
				_lockEvents = false;
			}
		}

		// -- вспомогательное -------------------

		private void PopulateItems() {
			// count
			if (_includeSubFolders) {
				// The tags are ensured before the counts are read. Each count must equal the
				// number of items of that type that CollectItems will visit; a larger count leaves
				// empty trailing slots, and a smaller one overruns the arrays.
				_folder.EnsureBranchTags();
				_statusCount = _folder.TotalStatusCount;
				_analogCount = _folder.TotalAnalogCount;
				_accumCount = _folder.TotalAccumCount;
			} else {
				_folder.EnsureLocalTags();
				_statusCount = _folder.StatusCount;
				_analogCount = _folder.AnalogCount;
				_accumCount = _folder.AccumCount;
			}

			// create
			var list = new ItemCollection();

			if (_statusCount > 0) {
				_statusItems = new Item[_statusCount];
				_statusTagIdArray = new TAdrTm[_statusCount];
			}

			if (_analogCount > 0) {
				_analogItems = new Item[_analogCount];
				_analogTagIdArray = new TAdrTm[_analogCount];
			}

			if (_accumCount > 0) {
				_accumItems = new Item[_accumCount];
				_accumTagIdArray = new TAdrTm[_accumCount];
			}

			// The indices are passed by ref, so items of subfolders continue after the parent's
			// items in the same arrays.
			int statusNum = 0, analogNum = 0, accumNum = 0;
			CollectItems(_folder, list, ref statusNum, ref analogNum, ref accumNum);

			if (_includeSubFolders) {
				IEnumerator<Folder> fe = _folder.GetFolderEnumerator(false);
				while (fe.MoveNext())
					CollectItems(fe.Current, list, ref statusNum, ref analogNum, ref accumNum);
			}

			_items = list;
		}

		/// <summary>
		/// Every folder item becomes a grid row, including items with no tag or another tag type.
		/// Only Status, Analog and Accum tags also enter the fast-access arrays at the next free
		/// index of their type.
		/// </summary>
		private void CollectItems(Folder folder, ItemCollection items, ref int statusNum, ref int analogNum, ref int accumNum) {
			foreach (FolderItem fItem in folder.Items) {
				Tag tag = fItem.Tag;
				Item item = new Item(this, fItem);
				items.Add(item);

				// prepare fast access structures
				if (tag != null) {
					switch (tag.TagType) {
						case TagType.Status: {
							_statusItems[statusNum] = item;
							// The casts to short run unchecked and keep only the low 16 bits of
							// channel, RTU and point numbers.
							_statusTagIdArray[statusNum].Ch = (short)fItem.ChannelNum;
							_statusTagIdArray[statusNum].RTU = (short)fItem.RtuNum;
							_statusTagIdArray[statusNum].Point = (short)fItem.PointNum;
							statusNum++;
							break;
						}
						case TagType.Analog: {
							_analogItems[analogNum] = item;
							_analogTagIdArray[analogNum].Ch = (short)fItem.ChannelNum;
							_analogTagIdArray[analogNum].RTU = (short)fItem.RtuNum;
							_analogTagIdArray[analogNum].Point = (short)fItem.PointNum;
							analogNum++;
							break;
						}
						case TagType.Accum: {
							_accumItems[accumNum] = item;
							_accumTagIdArray[accumNum].Ch = (short)fItem.ChannelNum;
							_accumTagIdArray[accumNum].RTU = (short)fItem.RtuNum;
							_accumTagIdArray[accumNum].Point = (short)fItem.PointNum;
							accumNum++;
							break;
						}
					}
				}
			}
		}

		// ---

		public Item CurrItem {
			// The setter does nothing if the value is already current or is null. An item missing
			// from the binding source is ignored, because IndexOf returns -1.
			get { return _view.itemsBindingSource.Current as Item; }
			set {
				Item oldCurrItem = _view.itemsBindingSource.Current as Item;
				if (Object.ReferenceEquals(value, oldCurrItem))
					return;

				if (value == null) {
				} else {
					int index = _view.itemsBindingSource.IndexOf(value);
					if (index >= 0)
						_view.itemsBindingSource.Position = index;
				}
			}
		}

		private void itemsBindingSource_CurrentChanged(object sender, EventArgs e) {
			OnCurrItemChanged();
		}

		internal void OnCurrItemChanged() {
		}


		// --- IItemsViewImplementation ---

		DevExpress.XtraGrid.Views.Grid.GridView IItemsViewImplementation.GridView { get { return _view.gridView1; } }

		/// <summary>
		/// Redraws all rows from the current item values without rebuilding the list.
		/// </summary>
		void IItemsViewImplementation.ResetForm() { ResetItems(); }

		// ---

		internal void WriteCommonControls() {
			_view.WriteCommonControls();
		}

		/// <summary>
		/// Redraws the current row, then runs the same handling as a change of current item.
		/// </summary>
		internal void ResetCurrentItemFull() {
			ResetCurrentItemLocal();
			OnCurrItemChanged();
		}

		public void ResetCurrentItemLocal() {
			_view.itemsBindingSource.ResetCurrentItem();
		}

		internal void ResetItems() {
			_view.itemsBindingSource.ResetBindings(false);
		}

		// ---

		internal GridColumn TagIdColumn;
		internal GridColumn TagTypeColumn;
		internal GridColumn ObjectNameColumn;
		internal GridColumn ValueStringColumn;
		internal GridColumn UnitColumn;
		internal GridColumn FlagsStringColumn;
		internal GridColumn UpdateTimeStringColumn;
		internal GridColumn ChangeTimeStringColumn;

		/// <summary>
		/// Makes BuildColumns idempotent, so the columns are created once and later calls keep the
		/// existing column fields.
		/// </summary>
		private bool _columnsBuilt;

		/// <summary>
		/// Each field name binds a column to the Item property of that name. The widths are
		/// proportions, since ColumnAutoWidth stretches the columns to fill the grid.
		/// </summary>
		private void BuildColumns() {
			if (_columnsBuilt) return;
			_columnsBuilt = true;

			var grid = _view.gridControl;
			var view = (GridView)grid.MainView;
			view.Columns.Clear();

			GridColumn C;

			TagIdColumn = C = view.Columns.AddVisible("FullTagId");
			C.OptionsColumn.ReadOnly = true;
			C.Name = "FullTagId";
			C.Caption = "К:КП:Об";
			C.Width = 110;

			TagTypeColumn = C = view.Columns.AddVisible("TagTypeString");
			C.OptionsColumn.ReadOnly = true;
			C.Name = "TagTypeString";
			C.Caption = "Тип";
			C.Width = 20;
			C.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

			ObjectNameColumn = C = view.Columns.AddVisible("ObjectName");
			C.OptionsColumn.ReadOnly = true;
			C.Name = "ObjectName";
			C.Caption = "Наименование объекта";
			C.Width = 150;
			C.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

			// Right alignment lines up the numeric values.
			ValueStringColumn = C = view.Columns.AddVisible("ValueString");
			C.OptionsColumn.ReadOnly = true;
			C.Name = "ValueString";
			C.Caption = "Значение";
			C.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			C.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

			UnitColumn = C = view.Columns.AddVisible("Unit");
			C.OptionsColumn.ReadOnly = true;
			C.Name = "Unit";
			C.Caption = "Единица изм.";
			C.Width = 30;
			C.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			C.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;

			FlagsStringColumn = C = view.Columns.AddVisible("FlagsString");
			C.OptionsColumn.ReadOnly = true;
			C.Name = "FlagsString";
			C.Caption = "Флаги";
			C.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

			UpdateTimeStringColumn = C = view.Columns.AddVisible("UpdateTimeString");
			C.OptionsColumn.ReadOnly = true;
			C.Name = "UpdateTimeString";
			C.Caption = "Измерено";
			C.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			C.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

			ChangeTimeStringColumn = C = view.Columns.AddVisible("ChangeTimeString");
			C.OptionsColumn.ReadOnly = true;
			C.Name = "ChangeTimeString";
			C.Caption = "Принято";
			C.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			C.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
		}

		/// <summary>
		/// Support users see the tag address as the first column; all other users see the tag type
		/// first. The two time columns get a large index that places them after the others, or -1
		/// to hide them.
		/// </summary>
		private void ApplyColumnsVisibility() {
			UserSettings userSettings = _infr.UserSettings;
			if (userSettings.UserType == UserType.Support) {
				TagIdColumn.Visible = true;
				TagIdColumn.VisibleIndex = 0;

				TagTypeColumn.Visible = false;
			} else {
				TagIdColumn.Visible = false;

				TagTypeColumn.Visible = true;
				TagTypeColumn.VisibleIndex = 0;
			}

			UpdateTimeStringColumn.VisibleIndex = userSettings.MainGridSettings.UpdateTimeVisibility ? 100 : -1;
			ChangeTimeStringColumn.VisibleIndex = userSettings.MainGridSettings.ChangeTimeVisibility ? 100 : -1;
		}

		private void gridView_MouseDown(object sender, MouseEventArgs e)
		{
			// Only a right click opens the context menu.
			if (e.Button != MouseButtons.Right)
				return;

			var grid = _view.gridControl;
			var view = (GridView)grid.MainView;

			int selectedRowsCount = view.SelectedRowsCount;

			GridHitInfo hi = view.CalcHitInfo(new Point(e.X, e.Y));
			int rowHandle = hi.RowHandle;
			// Off a data row, the handle does not match a row, so item is null and the column
			// helper receives null.
			Item item = view.GetRow(rowHandle) as Item;
			GridViewMenu menu = CreateMenu(hi, item, selectedRowsCount);

			if (menu == null || menu.Items.Count == 0)
				return;

			// A single selection follows the clicked row. An existing multi-row selection is kept,
			// so the menu acts on all selected rows.
			view.FocusedRowHandle = rowHandle;
			if (selectedRowsCount <= 1) {
				view.ClearSelection();
				view.SelectRow(rowHandle);
			}
			menu.Show(hi.HitPoint);
		}

		/// <summary>
		/// A column whose Tag holds a helper can supply its own menu. Otherwise, or if the helper
		/// returns null, a plain grid menu is used, so the result is never null.
		/// </summary>
		private GridViewMenu CreateMenu(GridHitInfo hi, Item item, int selectedRowsCount) {
			var grid = _view.gridControl;
			GridView gridView = (GridView)grid.MainView;

			int rowHandle = hi.RowHandle;

			GridColumn column = hi.Column;
			Sevices.GridColumnHelperBase columnHelper = column != null ? column.Tag as Sevices.GridColumnHelperBase : null;

			// ---

			GridViewMenu resultMenu = null;

			if (columnHelper != null) {
				resultMenu = columnHelper.TryCreateMenu(item, rowHandle);
			}

			resultMenu = resultMenu ?? new GridViewMenu(gridView);
			resultMenu.Init(hi);

			return resultMenu;
		}

		// ---

		private void StartPollThread() {
			// The stop flag is cleared before Start, so the new thread does not exit at once
			// because of an earlier stop.
			_thread = new System.Threading.Thread(StartHandler) {
				Name = "ValuesPoll",
				Priority = System.Threading.ThreadPriority.Normal
			};

			_stopRequested = false;
			_thread.Start();
		}

		/// <summary>
		/// Sets the flag, aborts the thread, and waits at most 500 ms for it. The reference is
		/// dropped even if the thread has not ended by then.
		/// </summary>
		private void StopPollThread() {
			if (_thread == null)
				return;

			_stopRequested = true;
			if (_thread.IsAlive) {
				_thread.Abort();
				_thread.Join(500);
			}

			_thread = null;
		}

		/// <summary>
		/// ResetAbort ends the thread quietly after Abort. Any other exception ends polling and is
		/// shown in a message box raised from this thread.
		/// </summary>
		private void StartHandler() {
			try {
				MainCycle();
			} catch (System.Threading.ThreadAbortException) {
				Thread.ResetAbort();
			} catch (Exception x) {
				MessageBox.Show(x.ParseException(false), "Фоновый процесс остановлен!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Holds the start time of the last cycle. It is not cleared when a new thread starts, so
		/// that thread's first cycle waits out the remainder of the previous interval.
		/// </summary>
		private DateTime? _lastCycleBeginDt;

		private void MainCycle() {
			while (true) {
				if (_stopRequested)
					return;

				// conditionally sleep
				if (_lastCycleBeginDt.HasValue) {
					TimeSpan span = DateTime.Now.Subtract(_lastCycleBeginDt.Value);
					// Convert.ToInt32 rounds: a span of 1234.6 ms leaves 265.4, so the thread
					// sleeps 265 ms. A span longer than the interval gives zero or less, and no
					// sleep.
					int toSleepMs = Convert.ToInt32(MAINCYCLE_IntervalInMs - span.TotalMilliseconds);
					if (toSleepMs > 0) {
						Thread.Sleep(toSleepMs);

						if (_stopRequested)
							return;
					}
				}

				_lastCycleBeginDt = DateTime.Now;

				// Invoke blocks until the UI thread has updated the progress bar, so the steps 10,
				// 30, 70 and 100 appear in order.
				this.UIInvoke(SetProgress, 10);

				// query values
				bool error = false;
				try {
					Update_TS();
					if (_stopRequested) return;	// после прерванного запроса нельзя работать дальше
					this.UIInvoke(SetProgress, 30);

					Update_TIT();
					if (_stopRequested) return;
					this.UIInvoke(SetProgress, 70);

					Update_TII();
					if (_stopRequested) return;
					this.UIInvoke(SetProgress, 100);
				} catch (ConnectException) {
					error = true;
				}

				// The grid refresh is queued without waiting, while the progress reset and error
				// state are applied synchronously.
				UIBeginInvoke(OnUpdateValues);
				this.UIInvoke(SetProgressAndError, 0, error);
			}
		}

		/// <summary>
		/// Every UI access from the poll thread goes through these helpers, which marshal the call
		/// onto MainForm's thread.
		/// </summary>
		protected void UIBeginInvoke(System.Action action) {
			_infr.MainForm.BeginInvoke(action);
		}

		protected void UIInvoke<T>(System.Action<T> func, T arg) {
			_infr.MainForm.Invoke(func, arg);
		}

		protected void UIInvoke<T1, T2>(System.Action<T1, T2> func, T1 arg1, T2 arg2) {
			_infr.MainForm.Invoke(func, arg1, arg2);
		}

		private void OnUpdateValues() {
			_view.itemsBindingSource.ResetBindings(false);
		}
		
		private void SetProgress(int percent) {
			_view.progressBarControl.Position = percent;
		}

		private void SetProgressAndError(int percent, bool error) {
			_view.progressBarControl.Position = percent;
			_view.errorLabelControl.Visible = error;
		}

		/// <summary>
		/// Opens with the current connection and retries once with an ensured connection. If both
		/// attempts fail, the items keep their previous values.
		/// </summary>
		private void Update_TS() {
			short cnt = (short)_statusCount;
			if (cnt == 0)
				return;

			using (var helper = new QueryStatusValuesHelper()) {
				if (!helper.Open(_infr.GetTmsConnection().Cid, 0, _statusTagIdArray)) 
					if (!helper.Open(_infr.EnsureTmsConnection().Cid, 0, _statusTagIdArray))
						return;

				int i = 0;
				// Results are read in the order of the address array, and i indexes the status
				// items in that same order.
				while (helper.MoveNext()) {
					var item = _statusItems[i];

					var p = helper.Current;
					TCommonPoint common = p.Common;
					TStatusPoint ext = p.Ext;

					// flags
					{
						short flags = ext.Flags;
						bool hdw, manu, manual;
						bool ok = ParseFlags(flags, out hdw, out manu, out manual);

						item.IsError = !ok;
						item.IsUnreliableHdw = hdw;
						item.IsUnreliableManu = manu;
						item.IsManuallySet = manual;

						// value
						{
							int val = ext.Status;
							item.TagValue = val;

							// With flags 0 the value is shown as a word; with flags 2048, or when
							// the flags are -1, the number itself is shown, for example "1".
							bool safetyMode = ok && (flags & 2048) == 0;
							if (safetyMode)
								item.ValueString = (val == 0 ? "ОТКЛ" : "ВКЛ");
							else
								item.ValueString = val.ToString();
						}
					}

					// dates
					item.RemoteTime = common.tm_remote_ut != 0 ? UnixDateTime.ToDateTime(common.tm_remote_ut).AddMilliseconds(common.tm_remote_ms) : new DateTime(0);
					// A zero seconds field gives DateTime with zero ticks instead of the Unix
					// epoch; otherwise the milliseconds are added to the converted seconds.
					item.LocalTime = common.tm_local_ut != 0 ? UnixDateTime.ToDateTime(common.tm_local_ut).AddMilliseconds(common.tm_local_ms) : new DateTime(0);

					++i;
				}
			}
		}

		/// <summary>
		/// Uses the same open, retry and order rules as Update_TS, applied to the analog arrays.
		/// </summary>
		private void Update_TIT() {
			short cnt = (short)_analogCount;
			if (cnt == 0)
				return;

			using (var helper = new QueryAnalogValuesHelper()) {
				if (!helper.Open(_infr.GetTmsConnection().Cid, 0, _analogTagIdArray))
					if (!helper.Open(_infr.EnsureTmsConnection().Cid, 0, _analogTagIdArray))
						return;

				int i = 0;
				while (helper.MoveNext()) {
					var item = _analogItems[i];

					var p = helper.Current;
					TCommonPoint common = p.Common;
					TAnalogPointRaw ext = p.Ext;

					// flags
					{
						short flags = ext.Flags;
						bool hdw, manu, manual;
						bool ok = ParseFlags(flags, out hdw, out manu, out manual);

						item.IsError = !ok;
						item.IsUnreliableHdw = hdw;
						item.IsUnreliableManu = manu;
						item.IsManuallySet = manual;

						// value
						{
							double val = ext.asFloat;

							string unit;
							int prec, queryFlag;
							ext.GetFormat(out unit, out prec, out queryFlag);

							// Precision is clamped to 0..6 before building the format string. A
							// reported 9 becomes 6, so 1234.5678 formats as "1,234.567800" under a
							// culture using comma grouping.
							if (prec < 0) prec = 0;
							else if (prec > 6) prec = 6;

							item.Unit = unit;
							item.Precision = prec;
							item.TagValue = val;
							item.ValueString = val.ToString("N" + prec.ToString());
						}
					}

					// dates
					item.RemoteTime = common.tm_remote_ut != 0 ? UnixDateTime.ToDateTime(common.tm_remote_ut).AddMilliseconds(common.tm_remote_ms) : new DateTime(0);
					item.LocalTime = common.tm_local_ut != 0 ? UnixDateTime.ToDateTime(common.tm_local_ut).AddMilliseconds(common.tm_local_ms) : new DateTime(0);

					++i;
				}
			}
		}

		/// <summary>
		/// Uses the same rules as Update_TIT, but takes the value from ext.Value and works on the
		/// accum arrays.
		/// </summary>
		private void Update_TII() {
			short cnt = (short)_accumCount;
			if (cnt == 0)
				return;

			using (var helper = new QueryAccumValuesHelper()) {
				if (!helper.Open(_infr.GetTmsConnection().Cid, 0, _accumTagIdArray))
					if (!helper.Open(_infr.EnsureTmsConnection().Cid, 0, _accumTagIdArray))
						return;

				int i = 0;
				while (helper.MoveNext()) {
					var item = _accumItems[i];

					var p = helper.Current;
					TCommonPoint common = p.Common;
					TAccumPointRaw ext = p.Ext;

					// flags
					{
						short flags = ext.Flags;
						bool hdw, manu, manual;
						bool ok = ParseFlags(flags, out hdw, out manu, out manual);

						item.IsError = !ok;
						item.IsUnreliableHdw = hdw;
						item.IsUnreliableManu = manu;
						item.IsManuallySet = manual;

						// value
						{
							double val = ext.Value;

							string unit;
							int prec, queryFlag;
							ext.GetFormat(out unit, out prec, out queryFlag);

							if (prec < 0) prec = 0;
							else if (prec > 6) prec = 6;

							item.Unit = unit;
							item.Precision = prec;
							item.TagValue = val;
							item.ValueString = val.ToString("N" + prec.ToString());
						}
					}

					// dates
					item.RemoteTime = common.tm_remote_ut != 0 ? UnixDateTime.ToDateTime(common.tm_remote_ut).AddMilliseconds(common.tm_remote_ms) : new DateTime(0);
					item.LocalTime = common.tm_local_ut != 0 ? UnixDateTime.ToDateTime(common.tm_local_ut).AddMilliseconds(common.tm_local_ms) : new DateTime(0);

					++i;
				}
			}
		}

		/// <summary>
		/// A flags value of -1 means no valid data: it returns false with every output false.
		/// Because -1 has all 16 bits set, it would otherwise report every flag as present.
		/// </summary>
		private static bool ParseFlags(short pFlags, out bool isUnreliableHdw, out bool isUnreliableManu, out bool isManuallySet) {
			isUnreliableHdw = false;
			isUnreliableManu = false;
			isManuallySet = false;

			if (pFlags == -1)
				return false;

			TagFlags flags = (TagFlags)pFlags;
			isUnreliableHdw = (flags & TagFlags.UNRELIABLE1) != 0;
			isUnreliableManu = (flags & TagFlags.UNRELIABLE2) != 0;
			isManuallySet = (flags & TagFlags.MANUALLYSET) != 0;

			return true;
		}

		// ---

		public void Dispose() {
			// Disposing the controller stops the poll thread.
			StopPollThread();
		}
	}
}
