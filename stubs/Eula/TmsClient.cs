// Stand-in for the SSH.Eula.TmsClient part of the maker's client library, written from its callers
// in this project. It talks to the stand-in TM server of TmServer.cs instead of a real one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SSH.Eula.TmsClient.HiLevel;
using SSH.Eula.TmsClient.Misc;

namespace SSH.Eula.TmsClient
{
    /// <summary>
    /// The name buffer shared by enumeration calls. The stand-in reads names straight from the
    /// server's data file, so the buffer holds nothing.
    /// </summary>
    public sealed class MarshalHelper : IDisposable
    {
        public MarshalHelper(int size)
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace SSH.Eula.TmsClient.HiLevel
{
    public enum TagType
    {
        Status = 1,
        Analog = 2,
        Accum = 3
    }

    /// <summary>
    /// A point's address: its type, channel, RTU and point number.
    /// </summary>
    public class FullTagId
    {
        public FullTagId(TagType tagType, int part1, int part2, int part3)
        {
            TagType = tagType;
            Part1 = part1;
            Part2 = part2;
            Part3 = part3;
        }

        public TagType TagType { get; private set; }
        public int Part1 { get; private set; }
        public int Part2 { get; private set; }
        public int Part3 { get; private set; }

        /// <summary>
        /// An address without RTU or point number addresses nothing.
        /// </summary>
        public bool IsNull()
        {
            return Part2 == 0 || Part3 == 0;
        }

        internal string Kind
        {
            get { return TagType == TagType.Status ? "status" : TagType == TagType.Analog ? "analog" : "accum"; }
        }

        /// <summary>
        /// The type's system name and the numbers, e.g. "#TC:1:2:3".
        /// </summary>
        public override string ToString()
        {
            var systemName = TagType == TagType.Status ? "#TC" : TagType == TagType.Analog ? "#TT" : "#TI";
            return string.Format("{0}:{1}:{2}:{3}", systemName, Part1, Part2, Part3);
        }
    }

    public static class Fns
    {
        public static string GetChName(int cid, int channel)
        {
            var server = TmServer.Get(cid);
            return server == null ? null : TmServer.Name(TmServer.Child(server.LoadPoints(), "channel", channel));
        }

        public static string GetRtuName(int cid, int channel, int rtu)
        {
            var server = TmServer.Get(cid);
            return server == null ? null : TmServer.Name(TmServer.Child(TmServer.Child(server.LoadPoints(), "channel", channel), "rtu", rtu));
        }

        /// <summary>
        /// Null when the server has no such point.
        /// </summary>
        public static string TryGetTagName(int cid, FullTagId fullTagId)
        {
            var server = TmServer.Get(cid);
            if (server == null)
                return null;
            return TmServer.Name(TmServer.FindPoint(server.LoadPoints(), fullTagId.Kind, fullTagId.Part1, fullTagId.Part2, fullTagId.Part3));
        }
    }
}

namespace SSH.Eula.TmsClient.Wraps
{
    public class ConnectException : Exception
    {
        public ConnectException(string message) : base(message)
        {
        }

        public ConnectException(string message, Exception innerException, bool isUserMessage) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A connection to the first server of the pipe "Server\Tms{Server2\Tms}" that is present.
    /// </summary>
    public class TmsConnection
    {
        public string Pipe { get; set; }

        public int Cid { get; private set; }

        public void EnsureConnected()
        {
            if (TmServer.Get(Cid) != null)
                return;
            Close();
            foreach (var part in (Pipe ?? "").Split(new[] { '{', '}' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var names = part.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (names.Length != 2)
                    continue;
                var server = TmServer.TryFind(names[0].Trim(), names[1].Trim());
                if (server == null)
                    continue;
                Cid = TmServer.Register(server);
                return;
            }
            throw new ConnectException(string.Format("Сервер {0} не найден ({1})", Pipe, TmServer.RootVariable));
        }

        public void Close()
        {
            if (Cid != 0)
                TmServer.Unregister(Cid);
            Cid = 0;
        }
    }

    public enum TmObjectType : ushort
    {
        Channel = 1,
        Rtu = 2,
        OneStatus = 3,
        OneAnalog = 4,
        OneAccum = 5,
        TM_OBJ_TYPE_CHN = Channel,
        TM_OBJ_TYPE_STN = Rtu,
        TM_OBJ_TYPE_IND = OneStatus,
        TM_OBJ_TYPE_AIN = OneAnalog,
        TM_OBJ_TYPE_AKM = OneAccum
    }

    public static class Tmconn
    {
        /// <summary>
        /// The file share handle of a connection: nonzero only while it is connected.
        /// </summary>
        public static uint tmcGetCfsHandle(int cid)
        {
            return TmServer.Get(cid) != null ? (uint)cid : 0u;
        }

        /// <summary>
        /// Numbers of the objects of one type: channels from number <paramref name="channel"/> on,
        /// the RTUs of a channel from number <paramref name="rtu"/> on, or the points of an RTU from
        /// number <paramref name="point"/> on. Null when there are none.
        /// </summary>
        public static void EnumTags(MarshalHelper mh, int cid, TmObjectType type, out short[] ids, short channel = 0, short rtu = 0, short point = 0)
        {
            ids = null;
            var server = TmServer.Get(cid);
            if (server == null)
                return;
            var root = server.LoadPoints();
            IEnumerable<XElement> found;
            switch (type)
            {
                case TmObjectType.Channel:
                    found = TmServer.Children(root, "channel", channel);
                    break;
                case TmObjectType.Rtu:
                    found = TmServer.Children(TmServer.Child(root, "channel", channel), "rtu", rtu);
                    break;
                default:
                    found = TmServer.Children(TmServer.Child(TmServer.Child(root, "channel", channel), "rtu", rtu), KindOf(type), point);
                    break;
            }
            var list = found.Select(e => (short)TmServer.Num(e)).ToArray();
            if (list.Length > 0)
                ids = list;
        }

        public static string GetObjectName(int cid, ushort type, short channel, short rtu, short point)
        {
            var server = TmServer.Get(cid);
            if (server == null)
                return null;
            return TmServer.Name(TmServer.FindPoint(server.LoadPoints(), KindOf((TmObjectType)type), channel, rtu, point)) ?? "";
        }

        private static string KindOf(TmObjectType type)
        {
            return type == TmObjectType.OneStatus ? "status" : type == TmObjectType.OneAnalog ? "analog" : "accum";
        }
    }

    [Flags]
    public enum TagFlags : short
    {
        UNRELIABLE1 = 0x0001,
        UNRELIABLE2 = 0x0002,
        MANUALLYSET = 0x0008
    }

    /// <summary>
    /// A point address for the value queries.
    /// </summary>
    public struct TAdrTm
    {
        public short Ch;
        public short RTU;
        public short Point;
    }

    /// <summary>
    /// Measured (remote) and received (local) times, as Unix seconds and milliseconds.
    /// </summary>
    public struct TCommonPoint
    {
        public uint tm_remote_ut;
        public ushort tm_remote_ms;
        public uint tm_local_ut;
        public ushort tm_local_ms;
    }

    public struct TStatusPoint
    {
        public short Flags;
        public short Status;
    }

    public struct TAnalogPointRaw
    {
        public short Flags;
        public float asFloat;
        internal string Unit;
        internal int Precision;

        public void GetFormat(out string unit, out int precision, out int queryFlag)
        {
            unit = Unit;
            precision = Precision;
            queryFlag = 0;
        }
    }

    public struct TAccumPointRaw
    {
        public short Flags;
        public double Value;
        internal string Unit;
        internal int Precision;

        public void GetFormat(out string unit, out int precision, out int queryFlag)
        {
            unit = Unit;
            precision = Precision;
            queryFlag = 0;
        }
    }

    public class TmPointValue<TExt>
    {
        public TCommonPoint Common;
        public TExt Ext;
    }

    /// <summary>
    /// Values of the requested points, one entry per address in request order. A point the
    /// server lacks comes back with flags -1.
    /// </summary>
    public abstract class QueryValuesHelper<TExt> : IDisposable
    {
        private List<TmPointValue<TExt>> _values;
        private int _index;

        protected abstract string Kind { get; }

        protected abstract TExt Read(XElement point);

        /// <summary>
        /// False when the connection is gone or the server's data cannot be read.
        /// </summary>
        public bool Open(int cid, int queryFlags, TAdrTm[] addresses)
        {
            var server = TmServer.Get(cid);
            if (server == null)
                return false;
            XElement root;
            try
            {
                root = server.LoadPoints();
            }
            catch (Exception e) when (e is IOException || e is XmlException)
            {
                return false;
            }
            _values = new List<TmPointValue<TExt>>();
            foreach (var address in addresses)
            {
                var point = TmServer.FindPoint(root, Kind, address.Ch, address.RTU, address.Point);
                var value = new TmPointValue<TExt> { Ext = Read(point) };
                if (point != null)
                {
                    SetTime(TmServer.Time(point, "measured"), out value.Common.tm_remote_ut, out value.Common.tm_remote_ms);
                    SetTime(TmServer.Time(point, "received"), out value.Common.tm_local_ut, out value.Common.tm_local_ms);
                }
                _values.Add(value);
            }
            _index = -1;
            return true;
        }

        public bool MoveNext()
        {
            return _values != null && ++_index < _values.Count;
        }

        public TmPointValue<TExt> Current
        {
            get { return _values[_index]; }
        }

        protected static short Flags(XElement point)
        {
            return point == null ? (short)-1 : (short)((int?)point.Attribute("flags") ?? 0);
        }

        private static void SetTime(DateTime? time, out uint unixTime, out ushort milliseconds)
        {
            unixTime = 0;
            milliseconds = 0;
            if (time == null)
                return;
            var offset = new DateTimeOffset(time.Value);
            unixTime = (uint)offset.ToUnixTimeSeconds();
            milliseconds = (ushort)offset.Millisecond;
        }

        public void Dispose()
        {
            _values = null;
        }
    }

    public class QueryStatusValuesHelper : QueryValuesHelper<TStatusPoint>
    {
        protected override string Kind
        {
            get { return "status"; }
        }

        protected override TStatusPoint Read(XElement point)
        {
            return new TStatusPoint { Flags = Flags(point), Status = point == null ? (short)0 : (short)TmServer.Number(point, "value") };
        }
    }

    public class QueryAnalogValuesHelper : QueryValuesHelper<TAnalogPointRaw>
    {
        protected override string Kind
        {
            get { return "analog"; }
        }

        protected override TAnalogPointRaw Read(XElement point)
        {
            if (point == null)
                return new TAnalogPointRaw { Flags = -1 };
            return new TAnalogPointRaw
            {
                Flags = Flags(point),
                asFloat = (float)TmServer.Number(point, "value"),
                Unit = (string)point.Attribute("unit"),
                Precision = (int)TmServer.Number(point, "precision")
            };
        }
    }

    public class QueryAccumValuesHelper : QueryValuesHelper<TAccumPointRaw>
    {
        protected override string Kind
        {
            get { return "accum"; }
        }

        protected override TAccumPointRaw Read(XElement point)
        {
            if (point == null)
                return new TAccumPointRaw { Flags = -1 };
            return new TAccumPointRaw
            {
                Flags = Flags(point),
                Value = TmServer.Number(point, "value"),
                Unit = (string)point.Attribute("unit"),
                Precision = (int)TmServer.Number(point, "precision")
            };
        }
    }
}

namespace SSH.Eula.TmsClient.Misc
{
    public struct DOMAIN_INFO_S
    {
        public byte[] AccountDomainSid;
    }

    public static class UnixDateTime
    {
        public static DateTime ToDateTime(uint unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).LocalDateTime;
        }
    }

    public static class Win32
    {
        /// <summary>
        /// The security attributes are those of CfShare.cfsSAEO; outside Windows the folder gets
        /// the process defaults.
        /// </summary>
        public static bool CreateDirectory(string path, IntPtr securityAttributes)
        {
            // This stub never uses the security attributes, gives true even when the folder
            // already exists, and throws on failure instead of giving false, unlike the Windows
            // CreateDirectory call, which fails with false on an existing folder.
            Directory.CreateDirectory(path);
            return true;
        }

        /// <summary>
        /// A file time in 100 ns ticks since 1601.
        /// </summary>
        public struct FILETIME : IComparable<FILETIME>
        {
            private long _value;

            public static explicit operator FILETIME(long value)
            {
                return new FILETIME { _value = value };
            }

            public static explicit operator long(FILETIME time)
            {
                return time._value;
            }

            /// <summary>
            /// Cuts the time to the 2-second resolution of DOS times.
            /// </summary>
            public void SetToDosTime()
            {
                if (_value <= 0)
                    return;
                var time = DateTime.FromFileTime(_value);
                _value = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second - time.Second % 2, DateTimeKind.Local).ToFileTime();
            }

            public int CompareTo(FILETIME other)
            {
                return _value.CompareTo(other._value);
            }
        }
    }

    /// <summary>
    /// The server's file share: paths are relative to the share, such as
    /// "TM_SERVER\TMS1\conf_folders.xml".
    /// </summary>
    public static class CfShare
    {
        private const uint ConnectionLocalIpc = 2;
        private const uint ConnectionRemote = 1;

        public static string GetUserName()
        {
            return Environment.UserName;
        }

        public static uint cfsGetConnectionType(uint connectionId)
        {
            var server = TmServer.Get(connectionId);
            return server != null && IsThisMachine(server.ServerName) ? ConnectionLocalIpc : ConnectionRemote;
        }

        public static bool TryGetDomainInfo(uint connectionId, out DOMAIN_INFO_S domainInfo)
        {
            var server = TmServer.Get(connectionId);
            domainInfo = server == null ? default(DOMAIN_INFO_S) : DomainOf(server.ServerName);
            return server != null;
        }

        public static bool TryGetLocalDomainInfo(out DOMAIN_INFO_S domainInfo)
        {
            domainInfo = DomainOf(Environment.MachineName);
            return true;
        }

        /// <summary>
        /// Security attributes for new folders: the defaults.
        /// </summary>
        public static IntPtr cfsSAEO()
        {
            return IntPtr.Zero;
        }

        public static bool TryGetFileTime(uint connectionId, string serverPath, out Win32.FILETIME fileTime, out bool fileNotFound)
        {
            fileTime = default(Win32.FILETIME);
            fileNotFound = false;
            var server = TmServer.Get(connectionId);
            if (server == null)
                return false;
            var path = server.SharePath(serverPath);
            fileNotFound = !File.Exists(path);
            if (fileNotFound)
                return false;
            fileTime = (Win32.FILETIME)File.GetLastWriteTime(path).ToFileTime();
            return true;
        }

        public static bool TryGetFileTime(uint connectionId, string serverPath, out Win32.FILETIME fileTime)
        {
            bool fileNotFound;
            return TryGetFileTime(connectionId, serverPath, out fileTime, out fileNotFound);
        }

        public static bool TryGetFile(uint connectionId, string serverPath, string localPath, uint timeoutMs)
        {
            var server = TmServer.Get(connectionId);
            if (server == null)
                return false;
            try
            {
                File.Copy(server.SharePath(serverPath), localPath, true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static bool TryPutFile(uint connectionId, string serverPath, string localPath, uint timeoutMs, out uint status, out string errorText)
        {
            status = 0;
            errorText = null;
            var server = TmServer.Get(connectionId);
            try
            {
                if (server == null)
                    throw new IOException("Нет соединения с сервером");
                var path = server.SharePath(serverPath);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(localPath, path, true);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                status = 1;
                errorText = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Takes the edit lock on a share file for the client. When other clients hold it, nothing
        /// is taken and their names are given.
        /// </summary>
        public static bool TryEditGrab(string serverName, string target, string client, out IList<string> grabbers)
        {
            grabbers = new List<string>();
            var file = GetGrabsFile(serverName);
            if (file == null || !Directory.Exists(Path.GetDirectoryName(file)))
                return false;
            var grabs = ReadGrabs(file);
            foreach (var grab in grabs)
            {
                if (grab[0] == target && grab[1] != client)
                    grabbers.Add(grab[1]);
            }
            if (grabbers.Count > 0)
                return false;
            if (!grabs.Any(grab => grab[0] == target && grab[1] == client))
                File.AppendAllText(file, target + "\t" + client + "\n");
            return true;
        }

        public static void EditGrabOff(string serverName, string target, string client)
        {
            var file = GetGrabsFile(serverName);
            if (file == null || !File.Exists(file))
                return;
            var kept = ReadGrabs(file).Where(grab => grab[0] != target || grab[1] != client).Select(grab => grab[0] + "\t" + grab[1] + "\n");
            File.WriteAllText(file, string.Concat(kept));
        }

        private static string GetGrabsFile(string serverName)
        {
            var dir = TmServer.GetServerDir(serverName);
            return dir == null ? null : Path.Combine(dir, "grabs.txt");
        }

        private static List<string[]> ReadGrabs(string file)
        {
            if (!File.Exists(file))
                return new List<string[]>();
            return File.ReadAllLines(file, Encoding.UTF8).Select(line => line.Split('\t')).Where(grab => grab.Length == 2).ToList();
        }

        private static bool IsThisMachine(string serverName)
        {
            return string.Equals(serverName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        private static DOMAIN_INFO_S DomainOf(string machineName)
        {
            return new DOMAIN_INFO_S { AccountDomainSid = Encoding.UTF8.GetBytes(machineName.ToUpperInvariant()) };
        }
    }
}
