/*
 * Holds application-wide state for a desktop client of a server connection: it reads command-line
 * arguments, opens and re-checks the server connection, keeps local copies of server files under a
 * common-application-data folder, and loads and saves user grid settings. Initialize must run
 * first, since it sets the paths, the file-share handle and the two timers, and OnMainFormLoad
 * then builds the model and starts the timers. A short timer raises UiTick at most once per idle
 * period, and a long timer marks the connection for a recheck that the next GetTmsConnection
 * performs. Reload passes file replication and the model reload to an Invoker1X, with the model
 * step marshalled to the main form and guarded by InOperation. Dispose saves settings and releases
 * the timers, the folder tree and the connection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TallaNix.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using SSH.Eula.TmsClient;
using SSH.Eula.TmsClient.Misc;
using SSH.Eula.TmsClient.Wraps;
using SSH.Eula.Util;
using SSH.Eula.Util.Async;
using SSH.Eula.Util.Events;
using SSH.Eula.Util.Xml;
using System.Runtime.InteropServices;

namespace TallaNix
{
    public class AppInfrastructure
    {
        /// <summary>
        /// The constructor stores itself here, so a later construction replaces the instance seen
        /// by every static caller.
        /// </summary>
        public static AppInfrastructure Instance { get; private set; }

        /// <summary>
        /// Used both as the prefix of the outgoing message and as the listener name that
        /// SendMessageToOik looks up.
        /// </summary>
        public const string OutMessageChannelName = "OikConfiguration";

        /// <summary>
        /// Set true while DoLoad builds the model and while DoReloadUIImpl reloads it, then set
        /// back to false.
        /// </summary>
        public static bool InModelLoading { get; set; }

        public AppInfrastructure()
        {
            Instance = this;
            CompositionUpdate = new EventManager<object, object>(true);
            SettingsChanged = new EventManager<object, object>(false);
            UserSettingsChanged = new EventManager<object, object>(false);

            // Both flags start true, and nothing in this class clears them.
            IsTest001 = true;
            IsDebug = true;

            GridMultiSelectMode = GridMultiSelectMode.RowSelect;
            GridEditorShowMode = EditorShowMode.Click;

            UserSettings = new UserSettings();
            ExportSettings = new ExportSettings();
        }

        #region fields

        /// <summary>
        /// Set by Reload and cleared by DoReloadFinally; while it is true, further Reload calls
        /// return at once.
        /// </summary>
        private bool _inOperation;

        private bool _disposed;

        private Model _model;

        private MainForm _mainForm;

        /// <summary>
        /// File-share handle taken once in Initialize from the connection id and passed to every
        /// server file time, get and put call; zero makes Initialize throw.
        /// </summary>
        private uint _cfsConnid;

        private CommandLineArgs _commandLineArgs;

        /// <summary>
        /// Both are WinForms timers created in Initialize and started only in DoLoad.
        /// </summary>
        private Timer _shortTimer, _longTimer;

        private TmsConnection _tmsConnection;

        /// <summary>
        /// Filled lazily by CurrentUserString; null means not yet resolved.
        /// </summary>
        private string _currentUserString;

        #endregion fields

        #region properties

        internal CommandLineArgs CommandLineArgs
        {
            get { return _commandLineArgs; }
        }

        public bool InOperation
        {
            get { return _inOperation; }
        }

        /// <summary>
        /// для _longTimer
        /// </summary>
        public bool NeedReconnect { get; set; }

        /// <summary>
        /// Starts as Remote in Initialize and becomes Local when the connection is local IPC or the
        /// server account domain SID equals the local one.
        /// </summary>
        public ServerType ServerType { get; private set; }

        public string ServerIdentity { get; private set; }

        public string TmsName { get; private set; }

        public string ConnectionString { get; private set; }

        /// <summary>
        /// Каталог запуска приложения
        /// </summary>
        public string BinDir { get; private set; }

        /// <summary>
        /// Файлы итерфейса
        /// </summary>
        public string IfaceDataPath { get; private set; }

        public string GetSettingsPath()
        {
            return System.IO.Path.Combine(IfaceDataPath, @"Settings");
        }

        public string GetReplicaServerPath()
        {
            return System.IO.Path.Combine(IfaceDataPath, string.Format(@"Servers\{0}", ServerIdentity));
        }

        /// <summary>
        /// For example, with ServerIdentity "srv" and TmsName "tm1" this gives
        /// IfaceDataPath\Servers\srv\TM_SERVER\tm1, the same folder chain EnsureInitialDirectories
        /// creates.
        /// </summary>
        public string GetReplicaTmsPath()
        {
            return System.IO.Path.Combine(IfaceDataPath, string.Format(@"Servers\{0}\TM_SERVER\{1}", ServerIdentity, TmsName));
        }

        public string GetReplicaTmsPath(string relativePath)
        {
            return System.IO.Path.Combine(GetReplicaTmsPath(), relativePath);
        }

        /// <summary>
        /// Gives the same tail, TM_SERVER\TmsName, relative to the server side, so
        /// EnsureReplicaFile pairs GetServerRelativeTmsPath(x) with GetReplicaTmsPath(x) for one
        /// file.
        /// </summary>
        public string GetServerRelativeTmsPath()
        {
            return string.Format(@"TM_SERVER\{0}", TmsName);
        }

        public string GetServerRelativeTmsPath(string relativePath)
        {
            return System.IO.Path.Combine(GetServerRelativeTmsPath(), relativePath);
        }

        public bool MessagesDisabled { get; set; }

        public bool IsTest001 { get; set; }

        public bool IsDebug { get; set; }

        public bool IsEmergencyEdit { get; set; }

        public GridMultiSelectMode GridMultiSelectMode { get; set; }

        public EditorShowMode GridEditorShowMode { get; set; }

        public UserSettings UserSettings { get; private set; }

        public ExportSettings ExportSettings { get; private set; }

        internal bool IsAutoStru { get; private set; }

        public Model Model
        {
            get { return _model; }
        }

        public MainForm MainForm
        {
            get { return _mainForm; }
        }

        public bool MainFormLoaded { get; set; }

        public UI.Folders.Tree.Controller FolderTreeController { get; private set; }

        public string CurrentUserString
        {
            get
            {
                if (_currentUserString == null)
                {
                    _currentUserString = CfShare.GetUserName();

                    if (string.IsNullOrEmpty(_currentUserString))
                        _currentUserString = !string.IsNullOrEmpty(System.Environment.UserDomainName)
                            ? string.Format(@"{0}\{1}", System.Environment.UserDomainName, System.Environment.UserName)
                            : System.Environment.UserName;
                }

                return _currentUserString;
            }
        }

        #endregion properties

        /// <summary>
        /// Raised by OnShortTick only when the application has been idle since the previous raise.
        /// </summary>
        public event EventHandler UiTick;

        public EventManager<object, object> CompositionUpdate { get; private set; }

        public EventManager<object, object> SettingsChanged { get; private set; }

        public EventManager<object, object> UserSettingsChanged { get; private set; }

        /// <summary>
        /// Raised with a null sender at the start of the UI-side reload, before the model is
        /// reloaded.
        /// </summary>
        public event EventHandler Reset;

        public event EventHandler Close;

        #region helper methods

        /// <summary>
        /// Must run before OnMainFormLoad, Reload or any replica call, because it sets the paths,
        /// the file-share handle and the timers they use; it throws when no connection can be made.
        /// </summary>
        internal void Initialize(CommandLineArgs commandLineArgs)
        {
            _commandLineArgs = commandLineArgs;

            Utils.ConsoleWriteLine("Initialize beg", true);

            BinDir = AppDomain.CurrentDomain.BaseDirectory;

            var specialPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            IfaceDataPath = System.IO.Path.Combine(specialPath, "InterfaceSSH");

            ServerType = ServerType.Remote;
            ServerIdentity = commandLineArgs.Server;
            TmsName = commandLineArgs.TmServer;
            IsAutoStru = commandLineArgs.IsAutoStru;

            // The connection is only configured here; setting NeedReconnect makes the
            // GetTmsConnection call below open it through EnsureTmsConnection.
            _tmsConnection = new TmsConnection
                                 {
                                     Pipe = commandLineArgs.ConnectionString
                                 };

            NeedReconnect = true;

            _cfsConnid = Tmconn.tmcGetCfsHandle(GetTmsConnection().Cid);
            if (_cfsConnid == 0)
                throw new Exception(string.Format("Нет соединения с сервером {0}", _commandLineArgs.ConnectionString));

            var cfsConnectionType = CfShare.cfsGetConnectionType(_cfsConnid);
            if (cfsConnectionType == 2) // CFS_CONNECTION_LOCAL_IPC
                ServerType = ServerType.Local;
            else
            {
                DOMAIN_INFO_S accountDomainInfo;
                DOMAIN_INFO_S localAccountDomainInfo;
                // The server counts as local only when both domain queries succeed and their
                // account domain SIDs match element by element; if either query fails, ServerType
                // stays Remote.
                if (CfShare.TryGetDomainInfo(_cfsConnid, out accountDomainInfo))
                {
                    if (CfShare.TryGetLocalDomainInfo(out localAccountDomainInfo))
                    {
                        if (Enumerable.SequenceEqual(accountDomainInfo.AccountDomainSid,
                                                         localAccountDomainInfo.AccountDomainSid))
                            ServerType = ServerType.Local;
                    }
                }
            }

            // The folders must exist before the replica file is copied into them and before
            // settings are read from the Settings folder.
            EnsureInitialDirectories();
            EnsureInitialFiles(true);

            LoadUserSettings();

            // The short timer fires every 1.5 seconds and the long one every 90 seconds; both tick
            // on the UI thread.
            _shortTimer = new Timer { Interval = 1500 };
            _shortTimer.Tick += OnShortTick;

            _longTimer = new Timer { Interval = 90 * 1000 };
            _longTimer.Tick += OnLongTick;
        }

        private void EnsureInitialDirectories()
        {
            // Each level is created in turn from the base folder down to
            // Servers\ServerIdentity\TM_SERVER\TmsName with security attributes from CfShare;
            // return values are ignored, so an existing folder does not stop the chain.
            Win32.CreateDirectory(IfaceDataPath, CfShare.cfsSAEO());

            var path = System.IO.Path.Combine(IfaceDataPath, @"Settings");
            Win32.CreateDirectory(path, CfShare.cfsSAEO());

            path = System.IO.Path.Combine(IfaceDataPath, @"Servers");
            Win32.CreateDirectory(path, CfShare.cfsSAEO());

            path = System.IO.Path.Combine(path, ServerIdentity);
            Win32.CreateDirectory(path, CfShare.cfsSAEO());

            path = System.IO.Path.Combine(path, @"TM_SERVER");
            Win32.CreateDirectory(path, CfShare.cfsSAEO());

            path = System.IO.Path.Combine(path, TmsName);
            Win32.CreateDirectory(path, CfShare.cfsSAEO());
        }

        private void EnsureInitialFiles(bool full)
        {
            bool fileNotFound;
            // The not-found flag is discarded here; when the server file is missing,
            // EnsureReplicaFile has already deleted the local copy.
            EnsureReplicaFile(GetServerRelativeTmsPath("conf_folders.xml"), GetReplicaTmsPath("conf_folders.xml"), out fileNotFound);
        }

        /// <summary>
        /// Checks the connection only while NeedReconnect is set, which Initialize does once and
        /// the long timer does every 90 seconds; otherwise it returns the stored connection without
        /// checking.
        /// </summary>
        public TmsConnection GetTmsConnection()
        {
            if (NeedReconnect) EnsureTmsConnection();
            return _tmsConnection;
        }

        /// <summary>
        /// Any failure is wrapped in a ConnectException naming the connection string; NeedReconnect
        /// stays true on failure, so the next GetTmsConnection tries again.
        /// </summary>
        public TmsConnection EnsureTmsConnection()
        {
            var success = false;

            try
            {
                _tmsConnection.EnsureConnected();
                success = true;
            }
            catch (Exception e)
            {
                throw new ConnectException(string.Format("Нет соединения с сервером {0}", _commandLineArgs.ConnectionString), e, true);
            }
            finally
            {
                if (success) NeedReconnect = false;
            }

            return _tmsConnection;
        }

        #endregion helper methods

        /// <summary>
        /// Stores the form used later for Invoke during reloads and for folder tree setup, then
        /// builds the model.
        /// </summary>
        public void OnMainFormLoad(MainForm mainForm)
        {
            _mainForm = mainForm;

            IsEmergencyEdit = false;

            DoLoad();
        }

        /// <summary>
        /// The model is initialized before it is loaded, and the idle handler and timers start only
        /// afterwards, so UiTick is not raised before the model exists.
        /// </summary>
        private void DoLoad()
        {
            InModelLoading = true;

            _model = new Model();
            _model.Initialize();
            _model.Load();

            Utils.ConsoleWriteLine("LoadModel end", true);

            InModelLoading = false;

            Application.Idle += OnIdle;

            _shortTimer.Start();
            _longTimer.Start();
        }

        /// <summary>
        /// Example: Idle sets the flag, the next 1.5-second tick raises UiTick and clears it, and
        /// further ticks do nothing until the application goes idle again.
        /// </summary>
        private void OnShortTick(object sender, EventArgs e)
        {
            if (!_orderTick)
                return;

            _orderTick = false;

            if(UiTick != null) UiTick(sender, e);
        }

        private void OnIdle(object sender, EventArgs args)
        {
            _orderTick = true;
        }

        /// <summary>
        /// Only marks the connection; the actual check happens on the next GetTmsConnection.
        /// </summary>
        private void OnLongTick(object sender, EventArgs e)
        {
            NeedReconnect = true;
        }

        /// <summary>
        /// Returns at once while a reload is running; both timers stop so no UiTick or reconnect
        /// mark occurs until DoReloadFinally restarts them.
        /// </summary>
        public void Reload(bool full)
        {
            if (_inOperation)
                return;

            _inOperation = true;
            _shortTimer.Stop();
            _longTimer.Stop();

            var invoker = new Invoker1X<bool>(DoReloadNonUI, DoReloadUI);
            invoker.Start(full);
        }

        /// <summary>
        /// Starts WinForms timers, so it is run on the main form's thread, which is why the non-UI
        /// step invokes it through MainForm.
        /// </summary>
        private void DoReloadFinally()
        {
            _inOperation = false;
            _shortTimer.Start();
            _longTimer.Start();
        }

        /// <summary>
        /// On failure, the finishing step is invoked on the main form before the exception is
        /// rethrown, so a failed file refresh does not leave InOperation set and the timers
        /// stopped.
        /// </summary>
        private void DoReloadNonUI(bool full)
        {
            try
            {
                EnsureInitialFiles(full);
            }
            catch (Exception)
            {
                MainForm.Invoke(new Action(DoReloadFinally));
                throw;
            }
        }

        private void DoReloadUI(bool full)
        {
            ControlFns.Invoke(MainForm, DoReloadUIImpl, full);
        }

        /// <summary>
        /// Reset subscribers are told before the model reloads, and the finally block clears
        /// InModelLoading and restarts the timers whether or not the reload throws.
        /// </summary>
        private void DoReloadUIImpl(bool full)
        {
            try
            {
                OnReset();

                InModelLoading = true;
                _model.Reload();
            }
            finally
            {
                InModelLoading = false;
                DoReloadFinally();
            }
        }

        private void OnReset()
        {
            if (Reset != null)
                Reset(null, EventArgs.Empty);
        }

        internal void OnClose()
        {
            if (Close != null)
                Close(null, EventArgs.Empty);
        }

        /// <summary>
        /// Set by OnIdle and consumed by OnShortTick.
        /// </summary>
        private bool _orderTick;

        /// <summary>
        /// The controller is created, given a view and initialized with the main form only once, so
        /// the main form must be loaded first; BuildIfNot runs on every call.
        /// </summary>
        internal UI.Folders.Tree.Controller EnsureFolderTreeController()
        {
            if (FolderTreeController == null)
            {
                FolderTreeController = new UI.Folders.Tree.Controller();
                FolderTreeController.CreateView();

                FolderTreeController.Initialize(_mainForm);
            }

            FolderTreeController.BuildIfNot();
            return FolderTreeController;
        }

        /// <summary>
        /// Relies on EnsureFolderTreeController having already created the controller.
        /// </summary>
        public void GoToFolder(Folder folder)
        {
            if (folder == null)
                return;

            FolderTreeController.Seek(folder);
        }

        #region file replicas

        /// <summary>
        /// Reads the server file time; if that fails because the file is missing, the local copy is
        /// deleted, and other failures leave it alone. Both times are reduced to DOS precision and
        /// equal values skip the copy. For a missing local file, File.GetLastWriteTime returns a
        /// 1601 date, so the times differ and the file is downloaded.
        /// </summary>
        internal void EnsureReplicaFile(string serverFilePath, string localFilePath, out bool fileNotFound)
        {
            Win32.FILETIME serverFileTime;
            var gotServerTime = CfShare.TryGetFileTime(_cfsConnid, serverFilePath, out serverFileTime, out fileNotFound);

            if (!gotServerTime)
            {
                if (fileNotFound)
                    File.Delete(localFilePath);

                return;
            }

            serverFileTime.SetToDosTime();
            var localFileTime = (Win32.FILETIME)File.GetLastWriteTime(localFilePath).ToFileTime();

            localFileTime.SetToDosTime();

            if (localFileTime.CompareTo(serverFileTime) == 0)
                return;

            // A failed download throws, leaving the local write time unchanged.
            if (!CfShare.TryGetFile(_cfsConnid, serverFilePath, localFilePath, 2000))
                throw new Exception("ERROR CfShare.TryGetFile");

            // Stamping the local copy with the server time makes the next comparison equal, so an
            // unchanged file is not fetched again.
            var dateTime = DateTime.FromFileTime((long)serverFileTime);
            File.SetLastWriteTime(localFilePath, dateTime);
        }

        /// <summary>
        /// Uploads the local file and throws a GeneralException with the path, status and error
        /// text on failure. With updateLocalFileTime, it reads the server time back and stamps the
        /// local file, so EnsureReplicaFile later sees matching times; if that read fails, the
        /// local time is left as is.
        /// </summary>
        internal void WriteServerFile(string serverFilePath, string localFilePath, bool updateLocalFileTime)
        {
            uint status;
            string errorText;
            if (!CfShare.TryPutFile(_cfsConnid, serverFilePath, localFilePath, 2000, out status, out errorText))
            {
                throw new GeneralException(string.Format("CfShare.TryPutFile {0}" + Environment.NewLine +
                                                         "error {1}" + Environment.NewLine +
                                                         "{2}", serverFilePath, status, errorText));
            }

            if (updateLocalFileTime)
            {
                Win32.FILETIME serverFileTime;
                if (CfShare.TryGetFileTime(_cfsConnid, serverFilePath, out serverFileTime))
                {
                    serverFileTime.SetToDosTime();
                    var dateTime = DateTime.FromFileTime((long)serverFileTime);
                    File.SetLastWriteTime(localFilePath, dateTime);
                }
            }
        }

        #endregion
        #region SendMessageToOik

        internal void SendMessageToOik()
        {
            // With server "srv" and TM server "tm1" the text is "OikConfiguration:srv:tm1", copied
            // into ANSI memory below.
            var message = string.Format("{0}:{1}:{2}", OutMessageChannelName, _commandLineArgs.Server, _commandLineArgs.TmServer);

            var dataPtr = Marshal.StringToCoTaskMemAnsi(message);
            try
            {
                // cbData counts one extra byte for the terminating zero that the ANSI copy adds.
                var copyDataStruct = new SSH.Eula.Messaging.Win32.COPYDATASTRUCT
                                         {
                                             dwData = IntPtr.Zero,
                                             cbData = message.Length + 1,
                                             lpData = dataPtr
                                         };

                // Each listener window gets a WM_COPYDATA with a 1000 ms timeout that gives up on
                // hung windows; results are ignored, and the buffer is freed only after every
                // send.
                foreach (var hWnd in SSH.Eula.Messaging.Utils.GetListeners(OutMessageChannelName))
                {
                    IntPtr result;
                    SSH.Eula.Messaging.Win32.SendMessageTimeout(hWnd, SSH.Eula.Messaging.Win32.WM_COPYDATA, IntPtr.Zero,
                                              ref copyDataStruct, SSH.Eula.Messaging.Win32.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out result);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(dataPtr);
            }
        }

        #endregion

        #region UserSettings

        private void LoadUserSettings()
        {
            // A missing file leaves the defaults from the constructor in place; a file with no
            // root element throws.
            var filepath = System.IO.Path.Combine(GetSettingsPath(), "TagFolderView.xml");
            if (!File.Exists(filepath))
                return;

            XmlDocument xmlDoc;
            using (var fileStream = File.OpenRead(filepath))
            {
                // With no resolver, no external entities or DTDs are fetched while the file is
                // loaded.
                xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.Load(fileStream);
                fileStream.Close();
            }

            var documentElement = xmlDoc.DocumentElement;
            if (documentElement == null)
                throw new Exception(string.Format("{0} unknown file format", filepath));

            // Each attribute falls back to the given default when absent, and Proceed runs only
            // after all the main grid values are set.
            UserSettings.UserType = (UserType)documentElement.ReadAttribute("UserType", (byte)0);

            var mainGridElement = documentElement.SelectSingleNode("mainGrid");
            if (mainGridElement != null)
            {
                UserSettings.MainGridSettings.UpdateTimeVisibility = mainGridElement.ReadAttribute("UpdateTimeVisibility", true);
                UserSettings.MainGridSettings.ChangeTimeVisibility = mainGridElement.ReadAttribute("ChangeTimeVisibility", true);
                UserSettings.MainGridSettings.TimeFormatMajorPart = mainGridElement.ReadAttribute("TimeFormatMajorPart", TimeFormatMajorPart.Year);
                UserSettings.MainGridSettings.ShowMillisec = mainGridElement.ReadAttribute("ShowMillisec", true);
                UserSettings.MainGridSettings.Proceed();
            }
        }

        internal void SaveUserSettings()
        {
            // Writes the same attribute names LoadUserSettings reads, with booleans as "1" or "0"
            // and enums as invariant integers, replacing the whole file.
            var filepath = System.IO.Path.Combine(GetSettingsPath(), "TagFolderView.xml");

            var xmlSettings = new XmlWriterSettings { Indent = true };

            var xmlWriter = XmlWriter.Create(filepath, xmlSettings);

            try
            {
                xmlWriter.WriteStartElement("root");

                xmlWriter.WriteAttributeString("UserType", ((int)UserSettings.UserType).ToString(CultureInfo.InvariantCulture));

                xmlWriter.WriteStartElement("mainGrid");
                xmlWriter.WriteAttributeString("UpdateTimeVisibility", UserSettings.MainGridSettings.UpdateTimeVisibility ? "1" : "0");
                xmlWriter.WriteAttributeString("ChangeTimeVisibility", UserSettings.MainGridSettings.ChangeTimeVisibility ? "1" : "0");
                xmlWriter.WriteAttributeString("TimeFormatMajorPart", ((int)UserSettings.MainGridSettings.TimeFormatMajorPart).ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("ShowMillisec", UserSettings.MainGridSettings.ShowMillisec ? "1" : "0");
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();//root
            }
            finally
            {
                xmlWriter.Close();
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// A second call does nothing; settings are saved before the idle handler is removed and
        /// the timers, folder tree and connection are released.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            SaveUserSettings();

            Application.Idle -= OnIdle;

            if (_shortTimer != null)
                _shortTimer.Dispose();

            if (_longTimer != null)
                _longTimer.Dispose();

            if (FolderTreeController != null)
                FolderTreeController.Dispose();

            if (_tmsConnection != null)
                _tmsConnection.Close();
        }

        #endregion
    }
}
