// Stand-in for the SSH.Eula.Messaging part of the maker's client library, written from its callers
// in this project. Window messages between programs become files in a mailbox folder per listener
// under the temp folder (SSH.Eula.Messaging\<channel>\<listener id>), so a message sent to a
// channel reaches every listener registered on it in any process of this machine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SSH.Eula.Messaging
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(int param, string text)
        {
            Param = param;
            Text = text;
        }

        public int Param { get; private set; }

        /// <summary>
        /// The text the message carries, null when it has none.
        /// </summary>
        public string Text { get; private set; }
    }

    /// <summary>
    /// Receives the messages sent to one channel. MessageReceived is raised on the thread that
    /// registered the channel when it has a synchronization context (the UI thread), else on a
    /// pool thread.
    /// </summary>
    public class Listener
    {
        private static int _lastNum;
        private readonly string _channel;
        private SynchronizationContext _context;
        private Timer _timer;
        private string _mailbox;

        public Listener(string channel)
        {
            _channel = channel;
        }

        public event EventHandler<MessageEventArgs> MessageReceived;

        public void RegisterChannel()
        {
            var id = Process.GetCurrentProcess().Id * 1000L + Interlocked.Increment(ref _lastNum) % 1000;
            _mailbox = Path.Combine(Utils.GetChannelDir(_channel), id.ToString());
            Directory.CreateDirectory(_mailbox);
            _context = SynchronizationContext.Current;
            _timer = new Timer(state => Poll(), null, 100, 100);
        }

        public void UnRegisterChannel()
        {
            if (_timer == null)
                return;
            _timer.Dispose();
            _timer = null;
            Directory.Delete(_mailbox, true);
        }

        private void Poll()
        {
            string[] files;
            try
            {
                files = Directory.GetFiles(_mailbox, "*.msg").OrderBy(f => f, StringComparer.Ordinal).ToArray();
            }
            catch (IOException)
            {
                return;
            }
            foreach (var file in files)
            {
                var lines = File.ReadAllText(file, Encoding.UTF8).Split(new[] { '\n' }, 2);
                File.Delete(file);
                var args = new MessageEventArgs(int.Parse(lines[0]), lines.Length > 1 ? lines[1] : null);
                if (_context != null)
                    _context.Post(state => OnMessageReceived(args), null);
                else
                    OnMessageReceived(args);
            }
        }

        private void OnMessageReceived(MessageEventArgs args)
        {
            var handler = MessageReceived;
            if (handler != null)
                handler(this, args);
        }
    }

    public static class Utils
    {
        internal static string GetChannelDir(string channel)
        {
            return Path.Combine(Path.GetTempPath(), "SSH.Eula.Messaging", channel);
        }

        /// <summary>
        /// Posts the message to every listener of the channel without waiting for them.
        /// </summary>
        public static void SendToChannel(string channel, string text, int param)
        {
            foreach (var listener in GetListeners(channel))
                Post(listener, param, text);
        }

        /// <summary>
        /// The listeners of the channel whose processes still run; mailboxes of ended processes
        /// are removed.
        /// </summary>
        public static IEnumerable<IntPtr> GetListeners(string channel)
        {
            var dir = GetChannelDir(channel);
            if (!Directory.Exists(dir))
                return new IntPtr[0];
            var listeners = new List<IntPtr>();
            foreach (var mailbox in Directory.GetDirectories(dir))
            {
                long id;
                if (!long.TryParse(Path.GetFileName(mailbox), out id))
                    continue;
                if (IsRunning((int)(id / 1000)))
                    listeners.Add(new IntPtr(id));
                else
                    Directory.Delete(mailbox, true);
            }
            return listeners;
        }

        /// <summary>
        /// Writes the message into the listener's mailbox; the file's path, or null when the
        /// listener is gone.
        /// </summary>
        internal static string Post(IntPtr listener, int param, string text)
        {
            var root = Path.Combine(Path.GetTempPath(), "SSH.Eula.Messaging");
            var mailbox = Directory.Exists(root) ? Directory.GetDirectories(root).Select(channel => Path.Combine(channel, listener.ToString())).FirstOrDefault(Directory.Exists) : null;
            if (mailbox == null)
                return null;
            var name = Path.Combine(mailbox, DateTime.UtcNow.Ticks.ToString("D20") + "-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(name + ".tmp", param + "\n" + text, Encoding.UTF8);
            File.Move(name + ".tmp", name + ".msg");
            return name + ".msg";
        }

        private static bool IsRunning(int processId)
        {
            try
            {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }

    public static class Win32
    {
        public const int WM_COPYDATA = 0x004A;

        public enum SendMessageTimeoutFlags
        {
            SMTO_ABORTIFHUNG = 2
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Delivers the ANSI text of a WM_COPYDATA message to the listener and waits until it is
        /// taken or the timeout passes; result is 1 when it was taken.
        /// </summary>
        public static bool SendMessageTimeout(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT data,
            SendMessageTimeoutFlags flags, uint timeoutMs, out IntPtr result)
        {
            result = IntPtr.Zero;
            if (msg != WM_COPYDATA)
                return false;
            var file = Utils.Post(hWnd, data.dwData.ToInt32(), Marshal.PtrToStringAnsi(data.lpData));
            if (file == null)
                return false;
            var stopwatch = Stopwatch.StartNew();
            while (File.Exists(file) && stopwatch.ElapsedMilliseconds < timeoutMs)
                Thread.Sleep(20);
            result = new IntPtr(File.Exists(file) ? 0 : 1);
            return result != IntPtr.Zero;
        }

        public static bool SendMessageTimeout(IntPtr hWnd, int msg, int wParam, ref COPYDATASTRUCT data,
            SendMessageTimeoutFlags flags, uint timeoutMs, out IntPtr result)
        {
            return SendMessageTimeout(hWnd, msg, new IntPtr(wParam), ref data, flags, timeoutMs, out result);
        }
    }
}
