// Stand-in for the TM server itself, which is not rebuilt. Each server is a folder under the root
// that the environment variable TMS_STANDIN_ROOT names:
//   <root>\<Server>\<Tms>.xml      the points of the TM server <Tms>: channels, RTUs and their
//                                  status, analog and accum points, read afresh at each query
//   <root>\<Server>\TM_SERVER\...  the server's file share (conf_folders.xml and the like)
//   <root>\<Server>\grabs.txt      the edit locks held on the share, one "target<TAB>client" a line
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SSH.Eula.TmsClient
{
    internal sealed class TmServer
    {
        public const string RootVariable = "TMS_STANDIN_ROOT";

        private static readonly Dictionary<int, TmServer> Connections = new Dictionary<int, TmServer>();
        private static int _lastCid;

        private TmServer(string serverName, string tms, string dir)
        {
            ServerName = serverName;
            Tms = tms;
            Dir = dir;
        }

        public string ServerName { get; private set; }
        public string Tms { get; private set; }
        public string Dir { get; private set; }

        public string PointsFile
        {
            get { return Path.Combine(Dir, Tms + ".xml"); }
        }

        /// <summary>
        /// The server's folder under the root, or null when the root is not set.
        /// </summary>
        public static string GetServerDir(string serverName)
        {
            var root = Environment.GetEnvironmentVariable(RootVariable);
            return string.IsNullOrEmpty(root) ? null : Path.Combine(root, serverName);
        }

        /// <summary>
        /// The server is present when its points file for the TM server exists.
        /// </summary>
        public static TmServer TryFind(string serverName, string tms)
        {
            var dir = GetServerDir(serverName);
            if (dir == null)
                return null;
            var server = new TmServer(serverName, tms, dir);
            return File.Exists(server.PointsFile) ? server : null;
        }

        public static int Register(TmServer server)
        {
            lock (Connections)
            {
                Connections[++_lastCid] = server;
                return _lastCid;
            }
        }

        public static void Unregister(int cid)
        {
            lock (Connections) Connections.Remove(cid);
        }

        /// <summary>
        /// The server behind a connection id, or null for an unknown id or a server that is gone.
        /// </summary>
        public static TmServer Get(long cid)
        {
            TmServer server;
            lock (Connections)
            {
                if (cid <= 0 || cid > int.MaxValue || !Connections.TryGetValue((int)cid, out server))
                    return null;
            }
            return File.Exists(server.PointsFile) ? server : null;
        }

        public string SharePath(string relativePath)
        {
            return Path.Combine(Dir, relativePath.Replace('\\', Path.DirectorySeparatorChar));
        }

        public XElement LoadPoints()
        {
            return XDocument.Load(PointsFile).Root;
        }

        public static IEnumerable<XElement> Children(XElement parent, string name, int minNum)
        {
            return parent == null ? Enumerable.Empty<XElement>() : parent.Elements(name).Where(e => Num(e) >= minNum);
        }

        public static XElement Child(XElement parent, string name, int num)
        {
            return parent == null ? null : parent.Elements(name).FirstOrDefault(e => Num(e) == num);
        }

        public static XElement FindPoint(XElement root, string kind, int channel, int rtu, int point)
        {
            return Child(Child(Child(root, "channel", channel), "rtu", rtu), kind, point);
        }

        public static int Num(XElement element)
        {
            return (int?)element.Attribute("num") ?? 0;
        }

        public static string Name(XElement element)
        {
            return element == null ? null : (string)element.Attribute("name") ?? "";
        }

        public static double Number(XElement element, string attribute)
        {
            var text = (string)element.Attribute(attribute);
            return text == null ? 0 : double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A time attribute such as "2026-12-14 10:15:30.250", local time.
        /// </summary>
        public static DateTime? Time(XElement element, string attribute)
        {
            var text = (string)element.Attribute(attribute);
            return text == null ? (DateTime?)null : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        }
    }
}
