/*
 * Declares P/Invoke entry points into RealmMgmt.DLL that return flags, day counts and a workflow
 * string, and that set a re-login state string. GetWorkFlow is the only managed logic: it turns
 * the ref BSTR out-parameter of GetSourceWorkflow into a return value and never lets an interop
 * exception escape.
 */
using ManagedCommon.Utils.Tracing;
using System;

namespace SetUp.Utils
{
    class OIIREALMMGMT
    {
        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL")]
        public static extern int GetSomeoneElseRemindMeDays();

        /// <summary>
        /// The C# default lets callers omit the argument; the compiler supplies false at each call
        /// site, and it is sent as a 4-byte BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL")]
        public static extern int GetTotalSkipDays(bool status=false);

        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL")]
        public static extern void GetSourceWorkflow([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref String SourceWorkFlow);

        /// <summary>
        /// The I1 marshaling reads only one byte of the return, unlike the other bool externs in
        /// this class, which read a 4-byte BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public static extern bool OnlyLimitedSkipForAdmin();

        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL")]
        public static extern bool IsOIIRealmMgmtEnabled();  

        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool IsRealmReclaimEnabled();

        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool preConditionChecksForRealmReClaim();

        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void CheckAndUpdateQBDTGrant();

        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool isReLoginEnabled();

        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool IsRealmCleanUpEnabled();

        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        
        public static extern void setReLoginState(string reLoginState);

        [System.Runtime.InteropServices.DllImport("RealmMgmt.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool IspreroSkuStateEnabled();

        /// <summary>
        /// If the native call throws, for example because the DLL or export cannot be loaded, the
        /// exception text is logged and the initial empty string is returned. Otherwise the result
        /// is whatever string the native side wrote back through the ref BSTR.
        /// </summary>
        public static String GetWorkFlow()
        {
            String strWorkFlow = "";
            try
            {
                GetSourceWorkflow(ref strWorkFlow);
            }
            catch (Exception e)
            {
                TraceMessage.Error("Error fetching the WorkFlow string-" + e.ToString());
            }
            return strWorkFlow;
        }
    }
}
