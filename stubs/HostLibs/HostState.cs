// Stand-in support: the host program's key=value state file, shared by the managed stand-ins and
// the native ones in stubs/qbhost. A getter answers the last line of its key; a setter rewrites
// that line (or appends it); a log call appends a "log=" line so a run can be read back. Readers
// and writers hold flock on "<file>.lock", as the native stand-in does, so a rewrite on one thread
// never drops or half-shows a write from another.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace HostStubs
{
    public static class HostState
    {
        private static readonly object Sync = new object();

        [DllImport("libc")]
        private static extern int flock(int fd, int operation);

        private static T Locked<T>(string file, bool exclusive, Func<T> body)
        {
            lock (Sync)
            {
                using (var lockFile = new FileStream(file + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    flock(lockFile.SafeFileHandle.DangerousGetHandle().ToInt32(), exclusive ? 2 : 1);   // LOCK_EX : LOCK_SH
                    return body();
                }
            }
        }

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
            string file = path ?? StatePath;
            return Locked(file, false, () =>
            {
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
            });
        }

        public static bool GetBool(string key)
        {
            string value = Get(key);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A null value removes the key.</summary>
        public static void Set(string key, string value, string path = null)
        {
            string file = path ?? StatePath;
            Locked(file, true, () =>
            {
                List<string> lines = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
                lines.RemoveAll(l => l.StartsWith(key + "="));
                if (value != null)
                    lines.Add(key + "=" + value);
                File.WriteAllLines(file, lines);
                return 0;
            });
        }

        public static void Log(string text)
        {
            string file = StatePath;
            Locked(file, true, () =>
            {
                File.AppendAllText(file, "log=" + text + Environment.NewLine);
                return 0;
            });
        }
    }
}
