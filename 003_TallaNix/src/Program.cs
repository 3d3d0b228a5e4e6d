/*
 * Starts the application and exits with a message box if the arguments are invalid. AppInstanceKey
 * limits it to one running instance per server and dispatcher pair; a second launch sends a
 * message on that key's channel and quits. Otherwise it installs error handlers, initializes the
 * infrastructure with the options and runs the main form. When the form closes, the infrastructure
 * is disposed first, then the instance service.
 */
using System;
using System.Windows.Forms;
using TallaNix.MetaData;
using SSH.Eula.Util;
using SSH.Eula.Util.Win32;
using SSH.Eula.Messaging;

namespace TallaNix
{
	internal static class Program
	{
		[STAThread]
		static void Main (string[] args)
		{
			WinApi.AttachConsole(-1);
			Console.WriteLine("Redirect output");

			// Prepare has already printed the usage text to the console before returning null.
			var appOptions = CommandLineArgs.Prepare(args);
			if (appOptions == null) {
				MessageBox.Show("Неверные параметры командной строки");
				return;
			}

			AppSingleInstanceService appInstanceService = null;
			try {
				appInstanceService = new AppSingleInstanceService();
				appInstanceService.Initialize(appOptions.AppInstanceKey);
				if (appInstanceService.IsAppInstanceExists()) {
					SSH.Eula.Messaging.Utils.SendToChannel(appOptions.AppInstanceKey, null, 0);
					return;
				}

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
				// CatchException sends UI-thread exceptions to the ThreadException handler; this
				// setting must be made before any form is created.
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

				var appInfr = new AppInfrastructure();
				try {
					appInfr.Initialize(appOptions);
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run(new MainForm());
				}
				finally {
					appInfr.Dispose();
				}
			}
			finally {
				// Stays null if the constructor threw, so the check avoids a second exception in
				// the finally block.
				if (appInstanceService != null)
					appInstanceService.Dispose();
			}
		}

		static void Application_ThreadException (object sender, System.Threading.ThreadExceptionEventArgs args)
		{
			MessageBox.Show(ExceptionFns.ParseException(args.Exception, false), "Thread Exception", MessageBoxButtons.OK, 
				                MessageBoxIcon.Error);
		}

		static void CurrentDomain_UnhandledException (object sender, UnhandledExceptionEventArgs args)
		{
			// ExceptionObject need not be an Exception, so any other object is not shown.
			var ex = args.ExceptionObject as Exception;
			if (ex != null) {
				MessageBox.Show(ExceptionFns.ParseException(ex, true), "Unhandled Exception", MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
			}
		}
	}
}
