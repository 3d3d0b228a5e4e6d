using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TallaNix.Tests
{
    /// <summary>
    /// A fresh copy of the stand-in TM server's sample data (server SAMPLE, TM server TMS1), with
    /// TMS_STANDIN_ROOT pointing at it.
    /// </summary>
    public static class TestServer
    {
        public static string Prepare()
        {
            var root = Path.Combine(Path.GetTempPath(), "tallanix-tests", Guid.NewGuid().ToString("N"));
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TmServer");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(root, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Environment.SetEnvironmentVariable("TMS_STANDIN_ROOT", root);
            return root;
        }

        public static string PointsFile(string root)
        {
            return Path.Combine(root, "SAMPLE", "TMS1.xml");
        }

        public static string FoldersFile(string root)
        {
            return Path.Combine(root, "SAMPLE", "TM_SERVER", "TMS1", "conf_folders.xml");
        }
    }

    /// <summary>
    /// Message pumping, modal dialogs and private members for driving the programs' windows.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Pumps the message loop until the condition holds; false on timeout.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 8000)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Runs the action on the first dialog whose type name is given (MessageBoxForm for a
        /// message box) once it shows, from within its modal loop.
        /// </summary>
        public static void OnDialog(string typeName, Action<Form> action)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
                if (form == null)
                    return;
                timer.Dispose();
                action(form);
            };
            timer.Start();
        }

        /// <summary>
        /// Answers the next message box; its text goes to the given action first.
        /// </summary>
        public static void AnswerMessageBox(DialogResult result, Action<string> text = null)
        {
            OnDialog("MessageBoxForm", form =>
            {
                if (text != null)
                    text(string.Join("\n", form.Controls.Cast<Control>().Select(c => c.Text).Concat(new[] { Get<string>(form, "msgbox_text") })));
                form.DialogResult = result;
            });
        }

        /// <summary>
        /// Runs Program.Main of the program that holds the given type with the given command line.
        /// </summary>
        public static void RunMain(Type programType, params string[] args)
        {
            programType.Assembly.GetType("TallaNix.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
        }

        /// <summary>
        /// The context menu that is open, found in Mono's list of tool strips.
        /// </summary>
        public static ContextMenuStrip OpenMenu()
        {
            var strips = (System.Collections.Generic.List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return strips.Select(r => r.Target).OfType<ContextMenuStrip>().Last(s => s.Visible);
        }

        public static T Get<T>(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static T Prop<T>(object target, string name)
        {
            return (T)target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                if (method != null)
                    return method.Invoke(target, args);
            }
            throw new MissingMethodException(target.GetType().Name, name);
        }
    }
}
