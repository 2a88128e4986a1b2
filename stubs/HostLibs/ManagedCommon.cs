// Stand-in for the host program's common managed library (tracing, configuration, environment,
// HTTP checks, country check, help links, custom message box): the members SetUp calls, answering
// from the host state file (HostStubs.HostState) and the setting SERVICES_URL.
using System;
using System.Linq;
using System.Net;
using System.Windows;
using HostStubs;

namespace ManagedCommon.Utils.Tracing
{
    /// <summary>Writes one line per message to stderr.</summary>
    public static class TraceMessage
    {
        public static void Error(string message) { Write("ERROR", message); }
        public static void Warning(string message) { Write("WARN", message); }
        public static void Info(string message) { Write("INFO", message); }
        public static void Debug(string message) { Write("DEBUG", message); }

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine("[" + level + "] " + message);
        }
    }
}

namespace ManagedCommon.Utils
{
    /// <summary>The host's country check: the state key IsCountryCAUK.</summary>
    public class ProxyToQb
    {
        public bool IsCountryCAUK()
        {
            return HostState.GetBool("IsCountryCAUK");
        }
    }

    /// <summary>Help links: the help topic under SERVICES_URL.</summary>
    public static class QBURLBundleProxy
    {
        public static void GetHelpUrl(string helpId, ref string url, string context)
        {
            url = HostState.ServicesUrl + "help/" + Uri.EscapeDataString(helpId);
        }
    }

    /// <summary>The configuration switches that SetUp reads: state keys "dce.&lt;member&gt;".</summary>
    public static class ConfigReader
    {
        public static bool IsCreateAnAccountLinkDisabledfromDCE()
        {
            return HostState.GetBool("dce.IsCreateAnAccountLinkDisabledfromDCE");
        }
    }

    public class NetworkException : Exception
    {
        public NetworkException(string message, Exception inner = null) : base(message, inner) { }

        public static NetworkException CreateUnexpectedContentException(string content, Exception inner)
        {
            return new NetworkException("Unexpected content in the response: " + content, inner);
        }
    }

    /// <summary>Checks that a response is what the caller can parse.</summary>
    public static class HttpUtilities
    {
        public static void ValidateResponseContentTypeIsJsonUtf8(WebHeaderCollection headers)
        {
            string type = headers == null ? null : headers[HttpResponseHeader.ContentType];
            string[] parts = (type ?? "").ToLowerInvariant().Split(';').Select(p => p.Trim().Replace(" ", "")).ToArray();
            if (parts[0] != "application/json" || !parts.Contains("charset=utf-8"))
                throw new NetworkException("Unexpected content type: " + type);
        }

        public static void ValidateResponseContent(WebHeaderCollection headers, byte[] data)
        {
            if (data == null || data.Length == 0)
                throw new NetworkException("Empty response");
            string length = headers == null ? null : headers[HttpResponseHeader.ContentLength];
            if (!string.IsNullOrEmpty(length) && long.Parse(length) != data.Length)
                throw new NetworkException("Content length " + length + " does not match the " + data.Length + " bytes received");
        }
    }
}

namespace ManagedCommon.QBEnvironment
{
    /// <summary>Service base addresses: SERVICES_URL followed by the key.</summary>
    public class QBEnvironment
    {
        public static QBEnvironment CreateQBEnvironment()
        {
            return new QBEnvironment();
        }

        public string ReadBaseURLForKey(string key)
        {
            return HostState.ServicesUrl + key;
        }
    }
}

namespace ManagedCommon.Model
{
    /// <summary>Plain WPF dialog: a message box with the reminder text.</summary>
    public static class CustomMessageBox
    {
        public static MessageBoxResult ShowOK(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage image, int fontSize, string deferredFor, string skipDays)
        {
            return owner == null ? MessageBox.Show(message, caption, button, image) : MessageBox.Show(owner, message, caption, button, image);
        }
    }
}

namespace ManagedConfigEngine
{
    /// <summary>The configuration engine: state keys "config.&lt;group&gt;.&lt;key&gt;[.&lt;subkey&gt;]", null when absent.</summary>
    public class ConfigEngine
    {
        public static ConfigEngine Instance { get; } = new ConfigEngine();

        public string GetValue(string group, string key)
        {
            return HostState.Get("config." + group + "." + key);
        }

        public string GetValue(string group, string key, string subKey)
        {
            return HostState.Get("config." + group + "." + key + "." + subKey);
        }
    }

    public static class Helper
    {
        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}

namespace EcoSystemConfiguration
{
    /// <summary>The ecosystem switches: state keys "dce.&lt;member&gt;", off when absent.</summary>
    public class QBEcoSystemConfiguration
    {
        public static QBEcoSystemConfiguration Instance()
        {
            return new QBEcoSystemConfiguration();
        }

        public bool EcoSystemEnableInESI { get { return HostState.GetBool("dce.EcoSystemEnableInESI"); } }
        public bool EcoSystemEnableInUpgrade { get { return HostState.GetBool("dce.EcoSystemEnableInUpgrade"); } }
    }
}
