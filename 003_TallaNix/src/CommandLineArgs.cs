/*
 * Turns the command-line arguments into a connection target. Prepare runs PrepareCore, which sets
 * the /stru flag from switches and passes the first non-switch argument to ParseConnectionString.
 * That parser sets Server, TmServer, ConnectionString and AppInstanceKey together, or leaves them
 * all null. A null ConnectionString makes Prepare print the usage text and return null.
 */
using System;
using System.IO;

namespace TallaNix
{
	class CommandLineArgs
	{
		internal static CommandLineArgs Prepare (string[] args)
		{
			var result = new CommandLineArgs();
			result.PrepareCore(args);

			// Null here covers three cases: no arguments, no positional argument, or a first
			// positional argument that could not be parsed.
			if (result.ConnectionString == null) {
				ShowHelp();
				return null;
			}

			return result;
		}

		internal string ConnectionString { get; private set; }
		internal string Server { get; private set; }
		internal string TmServer { get; private set; }
		internal bool IsAutoStru { get; private set; }
		internal string AppInstanceKey { get; private set; }

		private void PrepareCore (string[] args)
		{
			if (args == null || args.Length == 0)
				return;
			
			// Numbers the positional arguments; only the first one is used, and any later ones are
			// silently ignored.
			int count = 0;
			for (int i=0; i<args.Length; ++i) {
				string item = args[i].Trim();
				// A leading slash marks a switch. Only a switch beginning with /stru in any letter
				// case has an effect, so /structure sets the flag too, and other switches are
				// skipped.
				if (item.StartsWith("/")) {
					//
					//	Key
					//
					if (item.StartsWith("/stru", StringComparison.InvariantCultureIgnoreCase))
						IsAutoStru = true;
				}
				else {
					//
					//	Param
					//
					switch (++count) {
						case 1:
							ParseConnectionString(item);
							break;
					}
				}
			}
		}

		private void ParseConnectionString (string connectionString)
		{
			string server = null;
			string dispatcher = null;
			//
			//	connectionString has special format:
			//	Server1\Tms{Server2\Tms}
			//
			string[] parts = connectionString.Split(new char[] { '{', '}' }, StringSplitOptions.RemoveEmptyEntries);
			// Empty entries are dropped, so an empty string or "{}" yields no parts and nothing is
			// set.
			if (parts.Length < 1)
				return;
			
			string[] tmServerParts = parts[0].Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
			// For example, "TMS" gives this machine's name and TMS; "srv\TMS" gives srv and TMS;
			// ".\TMS" maps the dot to this machine; "a\b\c" returns with nothing set.
			switch (tmServerParts.Length) {
				case 1 :
					server = Environment.MachineName;
					dispatcher = tmServerParts[0].Trim();
					break;
				case 2 :
					server = tmServerParts[0].Trim();
					if (server == ".")
						server = Environment.MachineName;
					dispatcher = tmServerParts[1].Trim();
					break;
				default :
					return;
			}

			Server = server;
			TmServer = dispatcher;

			string connStr = string.Format("{0}\\{1}", server, dispatcher);
			// Only the first braced part is kept: "srv\TMS{bk\TMS}" rebuilds as "srv\TMS{bk\TMS}",
			// with the server name already resolved.
			if (parts.Length > 1)
				connStr += "{" + parts[1] + "}";

			ConnectionString = connStr;

			// Server srv and dispatcher tms give "TagFolderViewSRVTMS"; upper-casing makes
			// spellings that differ only in case share one key.
			AppInstanceKey = string.Format("TagFolderView{0}{1}", server.ToUpper(), dispatcher.ToUpper());
		}

		private static void ShowHelp ()
		{
			// Element zero is the program path; only its file name without extension is printed.
			string exeName = Environment.GetCommandLineArgs()[0];
			exeName = Path.GetFileNameWithoutExtension(exeName);
			Console.WriteLine();
			Console.WriteLine("Шаблон командной строки: {0} ConnectionString [/stru]", exeName);
			Console.WriteLine(" ConnectionString   Server1\\Tms{Server2\\Tms}");
			Console.WriteLine("                    Tms{Server2\\Tms}");
			Console.WriteLine(" /stru              Автоматически построить ветку структуры Канал, КП");
		}
	}
}
