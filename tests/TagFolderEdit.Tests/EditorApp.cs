/*
 * Starts the editor for one test. It gets a fresh sample server copy from TestServer.Prepare, lets
 * the optional prepare action change that copy, initializes AppInfrastructure from the command
 * line, then shows MainForm and waits until it has loaded. Dispose tears these down in reverse
 * order.
 */
using System;
using TallaNix.Tests;

namespace TallaNix.Editor.Tests
{
    /// <summary>
    /// The editor as Program.Main joins it, on a fresh copy of the sample server that the given
    /// action may change first.
    /// </summary>
    internal sealed class EditorApp : IDisposable
    {
        public readonly string Root;
        public readonly AppInfrastructure Infr;
        public readonly MainForm Form;

        public EditorApp(Action<string> prepare = null, params string[] args)
        {
            Root = TestServer.Prepare();
            // Runs before Initialize, so any file it writes is what the editor loads.
            if (prepare != null)
                prepare(Root);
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
            // Cleared first, so Close does not stop on the unsaved-changes question.
            Infr.IsModified = false;
            Form.Close();
            Form.Dispose();
            Infr.Dispose();
        }
    }
}
