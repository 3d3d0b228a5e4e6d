/*
 * Starts the viewer for one test on a fresh sample server copy. AppInfrastructure is initialized
 * from the command line, with SAMPLE\TMS1 as the default, and MainForm is then shown and awaited
 * until loaded. Dispose closes the form before disposing the infrastructure.
 */
using System;
using TallaNix.Tests;

namespace TallaNix.Viewer.Tests
{
    /// <summary>
    /// The viewer as Program.Main joins it, on a fresh copy of the sample server.
    /// </summary>
    internal sealed class ViewerApp : IDisposable
    {
        public readonly string Root;
        public readonly AppInfrastructure Infr;
        public readonly MainForm Form;

        public ViewerApp(params string[] args)
        {
            Root = TestServer.Prepare();
            Infr = new AppInfrastructure();
            Infr.Initialize(CommandLineArgs.Prepare(args.Length == 0 ? new[] { @"SAMPLE\TMS1" } : args));
            Form = new MainForm();
            Form.Show();
            Ui.WaitFor(() => Infr.MainFormLoaded);
        }

        public UI.Folders.Tree.Controller Tree
        {
            get { return Infr.FolderTreeController; }
        }

        public UI.Folders.FolderView.Controller Folders
        {
            get { return Tree.FolderViewController; }
        }

        public void Dispose()
        {
            // No modified flag is cleared here before closing.
            Form.Close();
            Form.Dispose();
            Infr.Dispose();
        }
    }
}
