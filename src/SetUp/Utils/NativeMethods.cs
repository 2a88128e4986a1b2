/*
 * Declares two P/Invoke entry points into QBONLI32.DLL, a writer and a reader for named preference
 * values. Both pass the name as an ANSI string plus a bool flag, sent as a 4-byte BOOL.
 */
using System;
using System.Text;

namespace SetUp.Utils
{
    class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("QBONLI32.DLL")]
        public static extern void WritePreferencesToDB([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] String prefName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] String prefValue, bool bEncrypt);

        /// <summary>
        /// prefValue is an in/out buffer with no accompanying size, so callers must set the
        /// StringBuilder's capacity large enough for the value before the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("QBONLI32.DLL")]
        public static extern void ReadPreferencesFromDB([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] String prefName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] StringBuilder prefValue, bool bEncrypt);
    }
}
