using System;
using System.Runtime.InteropServices;

namespace SetUp.QIM.Utils
{
    /// <summary>
    /// Static P/Invoke surface for the token-expiry and sign-out calls into FeaturesBridge.DLL,
    /// plus the WinINet call that ends the browser sessions.
    /// </summary>
    class FeaturesBridgeForTokenExpiry
    {
        [DllImport("FeaturesBridge.DLL")]
        public static extern int GetQBDataPrivateProfileInt(string section, string key);

        [DllImport("FeaturesBridge.DLL")]
        public static extern void AppShellClearCache();

        [DllImport("FeaturesBridge.DLL")]
        public static extern void SetDBPrefFlag(string prefName, string prefValue);

        [DllImport("FeaturesBridge.DLL")]
        public static extern string GetOCDVersionValueFromMessageDB(bool isPayment);

        [DllImport("FeaturesBridge.DLL")]
        public static extern void SetVersionToDB(string version, bool isPayment);

        [DllImport("wininet.dll")]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
    }
}
