// Stand-in for the SSH.Eula.Util part of the maker's client library, written from its callers in
// this project: exception texts, console lines, events, a two-step worker and XML helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;

namespace SSH.Eula.Util
{
    public class GeneralException : Exception
    {
        public GeneralException(string message) : base(message)
        {
        }
    }

    public static class ExceptionFns
    {
        /// <summary>
        /// The messages of the exception and of each inner one, one per line; the stack trace of
        /// the outer exception follows when asked for.
        /// </summary>
        public static string ParseException(this Exception exception, bool withStackTrace)
        {
            var sb = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
                sb.AppendLine(e.Message);
            if (withStackTrace && exception != null)
                sb.AppendLine().Append(exception.StackTrace);
            return sb.ToString();
        }
    }

    public static class ConsoleFns
    {
        /// <summary>
        /// Lines that are not forced are left out.
        /// </summary>
        public static void WriteLineWithTime(string text, bool forceOut)
        {
            if (forceOut)
                Console.WriteLine("{0:HH:mm:ss.fff} {1}", DateTime.Now, text);
        }

        /// <summary>
        /// As WriteLineWithTime, with the managed id of the calling thread.
        /// </summary>
        public static void WriteLineWithTime2(string text, bool forceOut)
        {
            if (forceOut)
                Console.WriteLine("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, text);
        }
    }
}

namespace SSH.Eula.Util.Events
{
    /// <summary>
    /// Listeners are called in the order they were added; a thread-safe manager locks around
    /// adding and raising.
    /// </summary>
    public class EventManager<T1, T2>
    {
        private readonly bool _threadSafe;
        private readonly List<Action<T1, T2>> _listeners = new List<Action<T1, T2>>();

        public EventManager(bool threadSafe)
        {
            _threadSafe = threadSafe;
        }

        public void AddListener(Action<T1, T2> listener)
        {
            if (_threadSafe)
                lock (_listeners) _listeners.Add(listener);
            else
                _listeners.Add(listener);
        }

        public void Raise(T1 arg1, T2 arg2)
        {
            Action<T1, T2>[] listeners;
            if (_threadSafe)
                lock (_listeners) listeners = _listeners.ToArray();
            else
                listeners = _listeners.ToArray();
            foreach (var listener in listeners)
                listener(arg1, arg2);
        }
    }
}

namespace SSH.Eula.Util.Async
{
    /// <summary>
    /// Runs the first action on a worker thread and then the second on the same thread. When the
    /// first throws, the second is skipped and the exception is raised again on the thread that
    /// called Start, if it has a synchronization context, so the UI reports it.
    /// </summary>
    public class Invoker1X<T>
    {
        private readonly Action<T> _first;
        private readonly Action<T> _second;

        public Invoker1X(Action<T> first, Action<T> second)
        {
            _first = first;
            _second = second;
        }

        public void Start(T arg)
        {
            var context = SynchronizationContext.Current;
            var thread = new Thread(() =>
            {
                try
                {
                    _first(arg);
                }
                catch (Exception e)
                {
                    if (context == null)
                        throw;
                    context.Post(state => { throw new GeneralException(e.ParseException(false)); }, null);
                    return;
                }
                _second(arg);
            }) { IsBackground = true, Name = "Invoker1X" };
            thread.Start();
        }
    }
}

namespace SSH.Eula.Util.Xml
{
    public static class XmlFns
    {
        public static int ToInt(string text, int defaultValue)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Converts with the invariant culture unless a provider is given.
        /// </summary>
        public static object ChangeType(object value, Type type, IFormatProvider provider)
        {
            return Convert.ChangeType(value, type, provider ?? CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The attribute's value as the default's type: booleans as "1"/"0", enums as their
        /// numbers. A missing or empty attribute gives the default.
        /// </summary>
        public static T ReadAttribute<T>(this XmlNode node, string name, T defaultValue)
        {
            var attribute = node.Attributes == null ? null : node.Attributes[name];
            if (attribute == null || string.IsNullOrEmpty(attribute.Value))
                return defaultValue;
            var text = attribute.Value;
            if (typeof(T) == typeof(bool))
                return (T)(object)(text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase));
            if (typeof(T).IsEnum)
                return (T)Enum.ToObject(typeof(T), int.Parse(text, CultureInfo.InvariantCulture));
            return (T)ChangeType(text, typeof(T), null);
        }
    }
}

namespace SSH.Eula.Util.Win32
{
    /// <summary>
    /// Window and console calls of Windows. Outside Windows there is no parent console to attach
    /// and no window manager call to make, so these do nothing and report that.
    /// </summary>
    public static class WinApi
    {
        public static bool AttachConsole(int processId)
        {
            return false;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            return false;
        }
    }
}
