// Stand-in support: the host program's key=value state file, shared by the managed stand-ins and
// the native ones in stubs/qbhost. A getter answers the last line of its key; a setter rewrites
// that line (or appends it); a log call appends a "log=" line so a run can be read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HostStubs
{
    public static class HostState
    {
        private static readonly object Sync = new object();

        /// <summary>The setting HOST_STATE_FILE, default host.state in the working folder.</summary>
        public static string StatePath
        {
            get { return Environment.GetEnvironmentVariable("HOST_STATE_FILE") ?? "host.state"; }
        }

        /// <summary>The setting SERVICES_URL, default http://127.0.0.1:8765/, always ending in '/'.</summary>
        public static string ServicesUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("SERVICES_URL");
                url = string.IsNullOrEmpty(url) ? "http://127.0.0.1:8765/" : url;
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        public static string Get(string key, string path = null)
        {
            lock (Sync)
            {
                string file = path ?? StatePath;
                if (!File.Exists(file))
                    return null;
                string value = null;
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && line.Substring(0, eq) == key)
                        value = line.Substring(eq + 1);
                }
                return value;
            }
        }

        public static bool GetBool(string key)
        {
            string value = Get(key);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A null value removes the key.</summary>
        public static void Set(string key, string value, string path = null)
        {
            lock (Sync)
            {
                string file = path ?? StatePath;
                List<string> lines = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
                lines.RemoveAll(l => l.StartsWith(key + "="));
                if (value != null)
                    lines.Add(key + "=" + value);
                File.WriteAllLines(file, lines);
            }
        }

        public static void Log(string text)
        {
            lock (Sync)
            {
                File.AppendAllText(StatePath, "log=" + text + Environment.NewLine);
            }
        }
    }
}
