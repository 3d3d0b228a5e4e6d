/*
 * Starts a single-instance Windows Forms application keyed by the server and tm names taken from
 * the command line. Main parses the arguments and exits if another instance already holds the same
 * key. Otherwise it installs UI-thread and app-domain exception handlers, initializes the app
 * infrastructure and runs the main form. As it unwinds, it disposes the infrastructure first and
 * the instance service last. CommandLineArgs normalizes the connection string and derives the
 * instance key; when no connection string results, usage is printed to the console and Main shows
 * a message box.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using SSH.Eula.Messaging;
using SSH.Eula.Util.Win32;
using SSH.Eula.Util;

namespace TallaNix
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Passes -1 to attach to the console of the parent process, so Console output such as
            // the usage text can appear where the program was launched.
            WinApi.AttachConsole(-1);
            Console.WriteLine("Redirect output");

            var cmdArgs = CommandLineArgs.Prepare(args);
            // Prepare has already printed usage when it returns null.
            if (cmdArgs == null)
            {
                MessageBox.Show("Неверные параметры командной строки");
                return;
            }

            AppSingleInstanceService appSiService = null;
            try
            {
                appSiService = new AppSingleInstanceService();
                appSiService.Initialize(cmdArgs.AppInstanceKey);
                // Another instance with the same key is running, so a message is sent on the
                // channel named by that key and this process exits without showing any UI.
                if (appSiService.IsAppInstanceExists())
                {
                    SSH.Eula.Messaging.Utils.SendToChannel(cmdArgs.AppInstanceKey, null, 0);
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.ThreadException += Application_ThreadException;
                // CatchException routes UI-thread exceptions to the ThreadException handler
                // instead of ending the process; this mode must be set before any window is
                // created.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                var appInfr = new AppInfrastructure();
                try
                {
                    appInfr.Initialize(cmdArgs);
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new MainForm());
                }
                finally
                {
                    // Runs after the main form closes or if initialization throws, and before the
                    // outer finally releases the instance service.
                    appInfr.Dispose();
                }
            }
            finally
            {
                if (appSiService != null) 
                    appSiService.Dispose();
            }
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs args)
        {
            MessageBox.Show(
                ExceptionFns.ParseException(args.Exception, false),
                "Thread Exception",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject is typed as object and may not be an Exception; in that case nothing
            // is shown.
            var ex = args.ExceptionObject as Exception;
            if (ex != null)
            {
                MessageBox.Show(
                    ExceptionFns.ParseException(ex, true),
                    "Unhandled Exception",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    class CommandLineArgs
    {
        /// <summary>
        /// Returns null, after printing usage, whenever parsing leaves ConnectionString unset: no
        /// arguments, only switches, or a first argument of the wrong form.
        /// </summary>
        internal static CommandLineArgs Prepare(string[] args)
        {
            var a = new CommandLineArgs();
            a.PrepareCore(args);
            if (a.ConnectionString == null)
            {
                ShowHelp();
                return null;
            }
            return a;
        }

        internal string ConnectionString { get; private set; }
        internal string Server { get; private set; }
        internal string TmServer { get; private set; }
        internal bool IsAutoStru { get; private set; }
		internal string AppInstanceKey { get; private set; }

        private void PrepareCore(string[] args)
        {
            if (args == null || args.Length == 0) 
                return;
            
            // Counts non-switch arguments; only the first is parsed as the connection string, and
            // later ones are ignored.
            var argNum = 0;
            foreach (var arg in args)
            {
                var a = arg.Trim();
                // Arguments starting with a slash are switches; any that starts with /stru, in any
                // letter case, sets IsAutoStru, and other switches are ignored.
                if (a.StartsWith("/"))
                {
                    if (a.StartsWith("/stru", StringComparison.InvariantCultureIgnoreCase))
                        IsAutoStru = true;
                }
                else if (++argNum == 1) ParseConnectionString(a);
            }
        }

        private void ParseConnectionString(string connectionString)
        {
            var service = default(string);
            var tm = default(string);

            // Splitting on braces makes parts[0] the server and tm, and parts[1] an optional
            // second pair kept as written; later parts are dropped. "Srv1\Tms{Srv2\Tms}" yields
            // "Srv1\Tms" and "Srv2\Tms".
            var parts = connectionString.Split(new[] {'{', '}'}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 1) return;
            var serverTm = parts[0];

            var serverTms = serverTm.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // One segment means the tm alone on the local machine; two mean server and tm, where
            // "." also means the local machine; any other count leaves ConnectionString null.
            switch (serverTms.Length)
            {
                case 1:
                    service = Environment.MachineName;
                    tm = serverTms[0].Trim();
                    break;
                case 2:
                    service = serverTms[0].Trim();
                    if (service == ".") service = Environment.MachineName;
                    tm = serverTms[1].Trim();
                    break;
                default:
                    return;
            }
            Server = service;
            TmServer = tm;

            var cs = string.Format("{0}\\{1}", service, tm);
            if (parts.Length > 1) cs += "{" + parts[1] + "}";
            ConnectionString = cs;

            // Upper-casing makes instance detection ignore letter case in the server and tm names.
            AppInstanceKey = string.Format("TagFolderEdit{0}{1}", service.ToUpper(), tm.ToUpper());
        }

        private static void ShowHelp()
        {
            // Element 0 of GetCommandLineArgs is the program path; only its file name without the
            // extension is shown.
            var s = Environment.GetCommandLineArgs()[0];
            s = System.IO.Path.GetFileNameWithoutExtension(s);
            Console.WriteLine();
            Console.WriteLine("Шаблон командной строки: {0} ConnectionString", s);
            Console.WriteLine(" ConnectionString   Server1\\Tms{Server2\\Tms}");
            Console.WriteLine("                    Tms{Server2\\Tms}");
        }
    }
}
