/*
 * Sets up and runs the editor's link to one server: Initialize connects to it, decides whether the
 * server counts as local, takes the edit grab on conf_folders.xml and prepares the local replica
 * folders. OnMainFormLoad then loads the Model and the tags controller and starts a timer that
 * turns idle time into UiTick events. Reload, Save, EnsureReplicaFile and WriteServerFile move
 * conf_folders.xml between the server and its local replica. SendMessageToOik tells window
 * listeners about a save, and Dispose releases the timer, the controllers, the connection and the
 * grab. The static Instance and InModelLoading are shared with the rest of the program.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TallaNix.Data;
using TallaNix.Forms;
using TallaNix.UI.Folders.Tree;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Grid;
using SSH.Eula.TmsClient.Misc;
using SSH.Eula.TmsClient.Wraps;
using SSH.Eula.Util.Async;
using SSH.Eula.Util.Events;

namespace TallaNix
{
    public class AppInfrastructure : IDisposable
    {
        public const string OutMessageChannelName = "OikConfiguration";

        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// True from Reload until DoReloadFinally. While it is set, a second Reload call returns
        /// without doing anything.
        /// </summary>
        private bool _inOperation;
        private bool _disposed;
        private Model _model;
        private MainForm _mainForm;
        /// <summary>
        /// Handle from tmcGetCfsHandle that every CfShare file and grab call here uses. Initialize
        /// throws if it is zero.
        /// </summary>
        private uint _cfsConnid;
        /// <summary>
        /// Identifies this session's grab. Dispose passes the same string to EditGrabOff, so it
        /// must not change after Initialize sets it.
        /// </summary>
        private string _grabClient;
        private CommandLineArgs _commandLineArgs;
        private TagsFormController _tagsFormController;
        private System.Windows.Forms.Timer _shortTimer;
        private TmsConnection _tmsConnection;
        private string _currentUserString;
        /// <summary>
        /// Set by Application.Idle and cleared by each timer tick. UiTick is raised only when the
        /// application went idle since the last tick.
        /// </summary>
        private bool _orderTick;

        protected static readonly object LockThis = 0;

        /// <summary>
        /// Points to the most recently constructed instance.
        /// </summary>
        public static AppInfrastructure Instance { get; private set; }

        /// <summary>
        /// While true, SetModified is ignored, so filling the model during a load or reload does
        /// not mark it as changed.
        /// </summary>
        public static bool InModelLoading { get; set; }

        internal CommandLineArgs CommandLineArgs
        {
            get { return _commandLineArgs; }
        }

        public bool InOperation
        {
            get { return _inOperation; }
        }

        public bool NeedReconnect { get; set; }

        public ServerType ServerType { get; private set; }

        public string ServerIdentity { get; private set; }

        public string TmsName { get; private set; }

        public bool MessagesDisabled { get; set; }

        public bool IsTest001 { get; set; }

        public bool IsEmergencyEdit { get; set; }

        public GridMultiSelectMode GridMultiSelectMode { get; set; }

        public EditorShowMode GridEditorShowMode { get; set; }

        public bool IsModified { get; set; }

        public Model Model
        {
            get { return _model; }
        }

        public MainForm MainForm
        {
            get { return _mainForm; }
        }

        public bool MainFormLoaded { get; set; }

        public TagsFormController TagsFormController
        {
            get { return _tagsFormController; }
        }

        public Controller FolderTreeController { get; private set; }

        public string BinDir { get; private set; }

        public string IfaceDataPath { get; private set; }

        public string GetSettingsPath()
        {
            return Path.Combine(IfaceDataPath, "Settings");
        }

        public string GetReplicaServerPath()
        {
            // For example, a ServerIdentity of S1 gives IfaceDataPath\Servers\S1.
            return Path.Combine(IfaceDataPath, string.Format("Servers\\{0}", ServerIdentity));
        }

        public string GetReplicaTmsPath()
        {
            // For example, S1 and a TmsName of T1 give IfaceDataPath\Servers\S1\TM_SERVER\T1. This
            // is the last folder that EnsureInitialDirectories creates.
            return Path.Combine(IfaceDataPath, string.Format("Servers\\{0}\\TM_SERVER\\{1}", ServerIdentity, TmsName));
        }

        public string GetReplicaTmsPath(string relativePath)
        {
            return Path.Combine(GetReplicaTmsPath(), relativePath);
        }

        /// <summary>
        /// The same folder as seen on the server. EnsureReplicaFile pairs it with
        /// GetReplicaTmsPath.
        /// </summary>
        public string GetServerRelativeTmsPath()
        {
            return string.Format("TM_SERVER\\{0}", TmsName);
        }

        public string GetServerRelativeTmsPath(string relativePath)
        {
            return Path.Combine(GetServerRelativeTmsPath(), relativePath);
        }

        public string CurrentUserString
        {
            get
            {
                if (_currentUserString == null)
                {
                    _currentUserString = CfShare.GetUserName();
                    if (string.IsNullOrEmpty(_currentUserString))
                        _currentUserString = !string.IsNullOrEmpty(Environment.UserDomainName)
                            ? string.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName)
                            : Environment.UserName;
                }
                return _currentUserString;
            }
        }

        public event EventHandler UiTick;

        public EventManager<object, object> CompositionUpdate { get; private set; }

        public EventManager<object, object> SettingsChanged { get; private set; }

        public event EventHandler Reset;

        public event EventHandler Close;

        public AppInfrastructure()
        {
            // Set first so that code run during later setup can already reach this object through
            // Instance.
            Instance = this;
            CompositionUpdate = new EventManager<object, object>(true);
            SettingsChanged = new EventManager<object, object>(false);
            IsTest001 = true;
            GridMultiSelectMode = GridMultiSelectMode.RowSelect;
            GridEditorShowMode = EditorShowMode.Click;
        }

        internal void SetModified()
        {
            if (InModelLoading)
                return;
            IsModified = true;
        }

        internal void Initialize(CommandLineArgs commandLineArgs)
        {
            _commandLineArgs = commandLineArgs;
            Utils.ConsoleWriteLine("Initialize beg", true);
            BinDir = AppDomain.CurrentDomain.BaseDirectory;
            string commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            IfaceDataPath = Path.Combine(commonData, "InterfaceSSH");
            ServerType = ServerType.Remote;
            ServerIdentity = commandLineArgs.Server;
            TmsName = commandLineArgs.TmServer;

            TmsConnection connection = new TmsConnection();
            connection.Pipe = commandLineArgs.ConnectionString;
            _tmsConnection = connection;
            // Forces the first GetTmsConnection call to connect. The CFS handle request two lines
            // below depends on that.
            NeedReconnect = true;

            _cfsConnid = Tmconn.tmcGetCfsHandle(GetTmsConnection().Cid);
            if (_cfsConnid == 0u)
                throw new Exception(string.Format("Нет соединения с сервером {0}", _commandLineArgs.ConnectionString));

            uint connectionType = CfShare.cfsGetConnectionType(_cfsConnid);
            // A connection type of 2 makes the server local at once. For any other type, it is
            // local only when both domain lookups succeed and the account-domain SIDs match byte
            // for byte; otherwise it stays Remote.
            if (connectionType == 2u)
            {
                ServerType = ServerType.Local;
            }
            else
            {
                DOMAIN_INFO_S serverDomain;
                DOMAIN_INFO_S localDomain;
                if (CfShare.TryGetDomainInfo(_cfsConnid, out serverDomain))
                {
                    if (CfShare.TryGetLocalDomainInfo(out localDomain))
                    {
                        if (serverDomain.AccountDomainSid.SequenceEqual(localDomain.AccountDomainSid))
                            ServerType = ServerType.Local;
                    }
                }
            }

            string userName = CfShare.GetUserName();
            if (string.IsNullOrEmpty(userName))
                userName = Environment.UserName;
            string machineName = Environment.MachineName;
            // For example: "user <HOST, 14:05:09 01.02.2024>". The timestamp makes the string
            // differ between sessions from the same user and machine.
            _grabClient = string.Format("{0} <{1}, {2}>", userName, machineName, DateTime.Now.ToString("HH:mm:ss dd.MM.yyyy"));

            IList<string> grabbers;
            // If the grab is refused, the current grabbers are shown in a list. Initialize still
            // carries on.
            if (!CfShare.TryEditGrab(ServerIdentity, GetGrabTarget(), _grabClient, out grabbers))
            {
                MessageBoxUtils.ShowList((IList)grabbers, "");
            }

            // Directories must exist before EnsureInitialFiles copies conf_folders.xml into the
            // deepest one.
            EnsureInitialDirectories();
            EnsureInitialFiles();

            // The timer is created here but started only by DoLoad. Ticks come every 1.5 s.
            _shortTimer = new System.Windows.Forms.Timer { Interval = 1500 };
            _shortTimer.Tick += OnShortTick;
        }

        private string GetGrabTarget()
        {
            return string.Format("TM_SERVER\\{0}\\conf_folders.xml", TmsName);
        }

        private void EnsureInitialDirectories()
        {
            // Win32 CreateDirectory makes only one level at a time. The chain is therefore built
            // from the outside in: root, Settings, Servers, server, TM_SERVER, TMS name.
            Win32.CreateDirectory(IfaceDataPath, CfShare.cfsSAEO());
            string path = Path.Combine(IfaceDataPath, "Settings");
            Win32.CreateDirectory(path, CfShare.cfsSAEO());
            path = Path.Combine(IfaceDataPath, "Servers");
            Win32.CreateDirectory(path, CfShare.cfsSAEO());
            path = Path.Combine(path, ServerIdentity);
            Win32.CreateDirectory(path, CfShare.cfsSAEO());
            path = Path.Combine(path, "TM_SERVER");
            Win32.CreateDirectory(path, CfShare.cfsSAEO());
            path = Path.Combine(path, TmsName);
            Win32.CreateDirectory(path, CfShare.cfsSAEO());
        }

        private void EnsureInitialFiles()
        {
            bool fileNotFound;
            EnsureReplicaFile(GetServerRelativeTmsPath("conf_folders.xml"), GetReplicaTmsPath("conf_folders.xml"), out fileNotFound);
        }

        public TmsConnection GetTmsConnection()
        {
            // Connects lazily. Once EnsureTmsConnection succeeds, later calls return the same
            // connection without checking it, until NeedReconnect is set again.
            if (NeedReconnect)
                EnsureTmsConnection();
            return _tmsConnection;
        }

        public TmsConnection EnsureTmsConnection()
        {
            try
            {
                _tmsConnection.EnsureConnected();
            }
            catch (Exception ex)
            {
                // Any failure to connect is wrapped in one exception that names the connection
                // string. NeedReconnect stays true, so the next call tries again.
                throw new Exception(string.Format("Нет соединения с сервером {0}", _commandLineArgs.ConnectionString), ex);
            }
            NeedReconnect = false;
            return _tmsConnection;
        }

        public void OnMainFormLoad(MainForm mainForm)
        {
            _mainForm = mainForm;
            // The closing handler is attached before loading, so a form closed during DoLoad
            // already gets the unsaved-changes prompt.
            IsEmergencyEdit = false;
            _mainForm.FormClosing += OnMainFormClosing;
            DoLoad();
        }

        /// <summary>
        /// Unsaved changes are saved, dropped or keep the form open, as the user answers.
        /// </summary>
        private void OnMainFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (!IsModified)
                return;
            // Answering No falls through without saving and lets the form close.
            switch (System.Windows.Forms.MessageBox.Show("Сохранить изменения?", _mainForm.Text, System.Windows.Forms.MessageBoxButtons.YesNoCancel))
            {
                case System.Windows.Forms.DialogResult.Yes:
                    Save();
                    break;
                case System.Windows.Forms.DialogResult.Cancel:
                    e.Cancel = true;
                    break;
            }
        }

        /// <summary>
        /// Writes conf_folders.xml to the server and tells the OIK listeners.
        /// </summary>
        internal void Save()
        {
            // IsModified is cleared only after Serialize returns. If Serialize throws, the flag
            // stays set and no message is sent.
            _model.Serialize();
            IsModified = false;
            SendMessageToOik();
        }

        private void DoLoad()
        {
            // The flag is held across Initialize and Load so that their changes do not count as
            // user edits.
            InModelLoading = true;
            Utils.ConsoleWriteLine("LoadModel beg", true);
            _model = new Model();
            _model.Initialize();
            _model.Load();
            Utils.ConsoleWriteLine("LoadModel end", true);
            InModelLoading = false;
            _tagsFormController = new TagsFormController();
            _tagsFormController.Initialize();
            // From here on, Idle and the timer together drive UiTick.
            System.Windows.Forms.Application.Idle += OnIdle;
            _shortTimer.Start();
        }

        private void OnShortTick(object sender, EventArgs e)
        {
            // If the application was never idle during the last 1.5 s, the tick is skipped. This
            // gives at most one UiTick per tick, and none while the UI is busy.
            if (!_orderTick)
                return;
            _orderTick = false;
            EventHandler handler = UiTick;
            if (handler != null)
                handler(sender, e);
        }

        private void OnIdle(object sender, EventArgs args)
        {
            _orderTick = true;
        }

        public void Reload(bool full)
        {
            // Reentry guard. The timer is stopped and the wait layout shown until DoReloadFinally
            // undoes both.
            if (_inOperation)
                return;
            _inOperation = true;
            _shortTimer.Stop();
            _mainForm.ApplyWaitLayout();
            // Listeners are reset before the model is reloaded, so none of them work with stale
            // data.
            OnReset();
            Invoker1X<bool> invoker = new Invoker1X<bool>(DoReloadNonUI, DoReloadUI);
            invoker.Start(full);
        }

        /// <summary>
        /// Ends every reload, whether it succeeded or not: it clears the guard and the load flag,
        /// drops the modified state and restores the timer and the main layout.
        /// </summary>
        private void DoReloadFinally()
        {
            _inOperation = false;
            InModelLoading = false;
            IsModified = false;
            _shortTimer.Start();
            _mainForm.ApplyMainLayout();
        }

        private void DoReloadNonUI(bool full)
        {
            try
            {
                // The replica is refreshed from the server before the model rereads it.
                EnsureInitialFiles();
                InModelLoading = true;
                _model.Reload();
            }
            catch (Exception)
            {
                // On failure, the UI state is restored on the main form's thread first, and then
                // the exception is passed on.
                MainForm.Invoke(new Action(DoReloadFinally));
                throw;
            }
        }

        private void DoReloadUI(bool full)
        {
            // Runs the finishing step on the main form's thread, since it changes the layout and
            // the timer.
            ControlFns.Invoke<bool>(MainForm, DoReloadUIImpl, full);
        }

        private void DoReloadUIImpl(bool full)
        {
            DoReloadFinally();
        }

        private void OnReset()
        {
            // The tags controller is reset before the Reset subscribers.
            _tagsFormController.Reset();
            EventHandler handler = Reset;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }

        internal void OnClose()
        {
            EventHandler handler = Close;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }

        internal Controller EnsureFolderTreeController()
        {
            // The controller and its view are made only once. BuildIfNot then runs on every call.
            if (FolderTreeController == null)
            {
                Controller controller = FolderTreeController = new Controller();
                controller.CreateView();
                controller.Initialize(_mainForm);
                // Auto-import runs here because ImportTagStru uses FolderTreeController, which
                // exists only from this point.
                if (_commandLineArgs.IsAutoStru)
                    ImportTagStru();
            }
            FolderTreeController.BuildIfNot();
            return FolderTreeController;
        }

        public void GoToFolder(Folder folder)
        {
            if (folder == null)
                return;
            // Expects EnsureFolderTreeController to have run already, since FolderTreeController
            // is still null before that.
            FolderTreeController.Seek(folder);
        }

        public void ImportTagStru()
        {
            FolderTree folderTree = _model.FolderTree;
            // Builds a tree: the root, then one folder per channel, then one folder per RTU with
            // its status, analog and accum tags. Null tag collections are skipped.
            Folder rootFolder = folderTree.AddFolder(null, "Структура", null);
            foreach (Channel channel in _model.ChannelCollection.Values)
            {
                Folder channelFolder = folderTree.AddFolder(null, string.Format("Канал {0} {1}", channel.Num, channel.ChannelName), rootFolder);
                foreach (Rtu rtu in channel.RtuCollection.Values)
                {
                    Folder rtuFolder = folderTree.AddFolder(null, string.Format("КП {0} {1}", rtu.Num, rtu.RtuName), channelFolder);
                    if (rtu.StatusCollection != null)
                    {
                        foreach (Tag tag in rtu.StatusCollection.Values)
                            rtuFolder.TryAddItem(tag, null);
                    }
                    if (rtu.AnalogCollection != null)
                    {
                        foreach (Tag tag in rtu.AnalogCollection.Values)
                            rtuFolder.TryAddItem(tag, null);
                    }
                    if (rtu.AccumCollection != null)
                    {
                        foreach (Tag tag in rtu.AccumCollection.Values)
                            rtuFolder.TryAddItem(tag, null);
                    }
                }
            }
            // Moves the new root to position 0 before its branch is added to the controller's view
            // at index 0.
            folderTree.TryMoveFolder(rootFolder, 0);
            FolderTreeController.AddBranch(null, rootFolder, 0);
            // Set directly, not through SetModified, so the import counts as a change even while
            // InModelLoading is true.
            IsModified = true;
        }

        internal void EnsureReplicaFile(string serverFilePath, string localFilePath, out bool fileNotFound)
        {
            Win32.FILETIME serverTime;
            // If the server file is missing, the local copy is deleted too. If the lookup fails
            // for another reason, the local copy is kept.
            if (!CfShare.TryGetFileTime(_cfsConnid, serverFilePath, out serverTime, out fileNotFound))
            {
                if (fileNotFound)
                    File.Delete(localFilePath);
            }
            else
            {
                // Both times go through SetToDosTime before they are compared. A missing local
                // file has a 1601 write time, so it never matches and is always downloaded.
                serverTime.SetToDosTime();
                Win32.FILETIME localTime = (Win32.FILETIME)File.GetLastWriteTime(localFilePath).ToFileTime();
                localTime.SetToDosTime();
                if (localTime.CompareTo(serverTime) == 0)
                    return;
                if (!CfShare.TryGetFile(_cfsConnid, serverFilePath, localFilePath, 2000u))
                    throw new Exception("ERROR CfShare.TryGetFile");
                // The local write time is stamped with the server's time. The next call then finds
                // them equal and skips the download.
                DateTime writeTime = DateTime.FromFileTime((long)serverTime);
                File.SetLastWriteTime(localFilePath, writeTime);
            }
        }

        internal void WriteServerFile(string serverFilePath, string localFilePath, bool updateLocalFileTime)
        {
            uint errorCode;
            string errorText;
            if (!CfShare.TryPutFile(_cfsConnid, serverFilePath, localFilePath, 2000u, out errorCode, out errorText))
            {
                throw new SSH.Eula.Util.GeneralException(string.Format(
                    "CfShare.TryPutFile {0}" + Environment.NewLine + "error {1}" + Environment.NewLine + "{2}",
                    serverFilePath, errorCode, errorText));
            }
            // When true, the local copy gets the server's stored time, so the next
            // EnsureReplicaFile does not download the same content again. If getting that time
            // fails, this step is silently skipped.
            if (updateLocalFileTime)
            {
                Win32.FILETIME serverTime;
                if (CfShare.TryGetFileTime(_cfsConnid, serverFilePath, out serverTime))
                {
                    serverTime.SetToDosTime();
                    DateTime writeTime = DateTime.FromFileTime((long)serverTime);
                    File.SetLastWriteTime(localFilePath, writeTime);
                }
            }
        }

        internal void SendMessageToOik()
        {
            // The message has the form "OikConfiguration:server:tmserver" and is sent as an ANSI
            // string with a terminating null, which the +1 in cbData counts.
            string message = string.Format("{0}:{1}:{2}", OutMessageChannelName, _commandLineArgs.Server, _commandLineArgs.TmServer);
            IntPtr messagePtr = Marshal.StringToCoTaskMemAnsi(message);
            try
            {
                SSH.Eula.Messaging.Win32.COPYDATASTRUCT copyData = new SSH.Eula.Messaging.Win32.COPYDATASTRUCT
                {
                    dwData = IntPtr.Zero,
                    cbData = message.Length + 1,
                    lpData = messagePtr
                };
                IntPtr result;
                foreach (IntPtr listener in SSH.Eula.Messaging.Utils.GetListeners(OutMessageChannelName))
                {
                    // Each listener gets up to 1000 ms. Hung windows are skipped, and the result
                    // is ignored.
                    SSH.Eula.Messaging.Win32.SendMessageTimeout(listener, WM_COPYDATA, 0, ref copyData,
                        SSH.Eula.Messaging.Win32.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000u, out result);
                }
            }
            finally
            {
                // Freed only after every synchronous send has returned, so no listener reads freed
                // memory.
                Marshal.FreeCoTaskMem(messagePtr);
            }
        }

        public void Dispose()
        {
            // Disposing twice does nothing.
            if (_disposed)
                return;
            _disposed = true;
            System.Windows.Forms.Application.Idle -= OnIdle;
            if (_shortTimer != null)
                _shortTimer.Dispose();
            if (FolderTreeController != null)
                FolderTreeController.Dispose();
            if (_tagsFormController != null)
                _tagsFormController.Dispose();
            if (_tmsConnection != null)
                _tmsConnection.Close();
            // Releases the grab taken in Initialize, using the same server, target and client
            // string.
            if (_grabClient != null)
                CfShare.EditGrabOff(ServerIdentity, GetGrabTarget(), _grabClient);
        }
    }
}
