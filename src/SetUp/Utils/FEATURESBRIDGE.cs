/*
 * Declares static P/Invoke entry points that let managed setup code call native exports. Most are
 * in FeaturesBridge.DLL, two are in qbmas32.dll, and the Win32 profile-string functions come from
 * kernel32. Each method is a bare extern with no managed body, so what a caller gets depends on
 * how the .NET interop marshaler converts the declared types: who frees returned strings, how
 * bools are widened, and how arrays and refs are passed. The class holds no fields and imposes no
 * call order of its own.
 */
using ManagedCommon.Utils.Tracing;
using ROAHelper.Utils;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SetUp.Utils
{
    /// <summary>
    /// Declarations without a CallingConvention use the DllImport default, Winapi, which is stdcall
    /// on 32-bit Windows, while others say Cdecl. Each must match how the native export was built,
    /// because on x86 a mismatch leaves the stack unbalanced after the call. CharSet is never set,
    /// so string parameters are marshaled as ANSI.
    /// </summary>
    class FEATURESBRIDGE
    {
        /// <summary>
        /// A plain string return makes the marshaler read the native pointer as an ANSI string and
        /// then free it with CoTaskMemFree, so the export must hand back memory from
        /// CoTaskMemAlloc. The same holds for each string-returning declaration in this class that
        /// has no return MarshalAs.
        /// </summary>
        [DllImport("FeaturesBridge.DLL")]
        public static extern string GetOCDableAWSMigrationUrl(string sMsgContext);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern void getData();

        /// <summary>
        /// The date crosses as free text, so its format is an agreement with the native export that
        /// nothing on the managed side checks.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("FeaturesBridge.dll")]
        public static extern void updateOII_REALMRECLAIMREMINDMEDATE(String datePassesAsString);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern int QBImportAccounts(string strXML);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern int QBImportContacts(string strXML);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern int QBImportItems(string strXML, int rbType);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern int StartWorksExecuteQBCommand(string cmd);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern int StartWorksExecuteQBCommandDelayed(string cmd);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern int StartWorksLaunchBrowser(string url);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern int StartWorksLaunchBrowserModal(string url);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern int StartWorksWin();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern int QBLaunchPadWin();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern void QBSetupChecksReminder();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern int StartWorksCustomSalesForm();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern void TrackFormObjEvent(UInt64 code);

        /// <summary>
        /// The int array is blittable, so the marshaler pins it and passes a pointer to its first
        /// element. The native side gets no length from that pointer, which is why len travels
        /// separately and must not exceed the array's element count. hParent is an IntPtr handed
        /// through unchanged.
        /// </summary>
        [DllImport("FeaturesBridge.DLL")]
        public static extern int CreateCompany(string companyName, string businessInfoxmlString, int[] deselectedCOA, int len, IntPtr hParent);

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrackOAuth2Info(string infoString);

        /// <summary>
        /// executionStatus is passed by ref, so the native side receives the address of the
        /// caller's value, and any change it makes is seen by the caller after the call, alongside
        /// the bool result.
        /// </summary>
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsUserMMAAndSuperAdminOfRealm(ref RealmUserExecutionStatus executionStatus);
        [DllImport("FeaturesBridge.DLL")]
        public static extern string GetRealmIdBeUsedforSetUpbackup();

        [DllImport("FeaturesBridge.DLL")]
        public static extern string GetLicenseNumber();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetCompanyName();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetCompanyFilePath();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetEIN();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetLegalState();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetLegalZip();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetLegalCity();

        [DllImport("FeaturesBridge.DLL")]
        public static extern int SaveCompanyInfo(string businessInfoxmlString);

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UpdateCFOIIFlag_RealmReClaimDate();

        /// <summary>
        /// realmCreateWorkflow is sent as a 4-byte BOOL, 1 for true and 0 for false.
        /// </summary>
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UpdateCFOIIFlag_LastLoggedInDate(bool realmCreateWorkflow);

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetCompanyState(string state);
        
        /// <summary>
        /// Status values cross as 16-bit integers, the same width that GetQPaafStatus returns.
        /// </summary>
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPaafStatusFromESI(Int16 paafStatus);

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetIPNPaymentInfoFromESI(Int16 IPNPaymentInfoStatus);
        
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetIpnEmail(string ipnEmailId);

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPaafMerchantOrderID(Int64 orderID);

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMerchantOrderID(string orderID);
        
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 GetQPaafStatus();

        /// <summary>
        /// A bool return with no MarshalAs is read as a 4-byte Win32 BOOL, where any nonzero value
        /// means true. This applies to every bool-returning extern here except IsPaaFEnabled, which
        /// reads a single byte.
        /// </summary>
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool UserHasMAS();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetIndustryName();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetLegalAddress();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetPhoneNumber();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetCompanyType();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PAAFEventTracker(UInt32 eventCode);

        /// <summary>
        /// With I1 marshaling only one byte of the return value is examined, so the export must
        /// return a one-byte bool. A 4-byte BOOL of 0x100 would read as false here.
        /// </summary>
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        public static extern bool IsPaaFEnabled();
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool UserHasKeyEnterCheckService();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetIAMUserId();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool UserHasCheckScanService();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string userSPAStatusStr();

        [DllImport("FeaturesBridge.DLL")]
        public static extern bool IsMASEnable();

        [DllImport("FeaturesBridge.DLL")]
        public static extern void HideLoginIconOnSuccessfulSignin();
        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool QBConfirmMessage(string title, string message);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool QBInfoMessage(string title, string message);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern String GetMMAUserIdOfRealm();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern bool GetADRContent(string file);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern bool QuickSetupInitializeMiscFields();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern void TrackUserSelection(String code); 

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern void TrackLoginSync(String code);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern bool CanShowIPPWindow();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern bool IsSupportedSKUForEcosysytem();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern bool IsAdminUser();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern string GetFlavor();


        [DllImport("FeaturesBridge.DLL")]
        public static extern String GetCompanyFileName();


        [DllImport("FeaturesBridge.DLL")]
        public static extern bool IsDataSyncSetupComplete();

        [DllImport("FeaturesBridge.DLL")]
        public static extern bool IsSampleCompanyFile();

        [DllImport("FeaturesBridge.DLL")]
        public static extern bool IsSingleLicense();

        [DllImport("FeaturesBridge.DLL")]
        public static extern void UploadTemplatesAfterSync(string realmId);

        /// <summary>
        /// Takes the raw pointer rather than a string, so the marshaler performs no conversion. It
        /// accepts the same IntPtr form that GetQBInstalledEmailId and
        /// GetQBInfoPrivateProfileString write into their ref parameters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern bool DeleteString(System.IntPtr ptrString);

        /// <summary>
        /// The result pointer comes back through ref IntPtr, so the marshaler neither converts nor
        /// frees what it points to. The caller must read the string from that address itself and
        /// release it in whatever way the native side requires.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern bool GetQBInstalledEmailId(string LicenseNumber, ref System.IntPtr ptrUserId);

        /// <summary>
        /// Uses the same raw out-pointer pattern as GetQBInstalledEmailId but returns nothing, so
        /// the pointer written back is the only result.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern void GetQBInfoPrivateProfileString(string KeySection, string KeyName, ref System.IntPtr ptrlpKeyValue);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern bool IsSecondaryAccountToBeUsed();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern string  GetMasterAccountId();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern void OpenURLinQBBrowser(string pParam);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern String GetSBSSettingsFor(string pParam);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern string GetSPAStatus();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern string GetRealmId();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern string GetSyncPreFillUserName();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern void ShowQBMessageWithLink(string msg);

        [DllImport("FeaturesBridge.DLL")]
        public static extern void OpenURLinWPFBrowser(string pParam);

        [DllImport("FeaturesBridge.DLL")]
        public static extern bool checkifRealmMergeisEnabled(string featurename);

        /// <summary>
        /// The explicit LPStr matches the default ANSI conversion, so the native side receives a
        /// null-terminated single-byte copy that is valid only for the duration of the call.
        /// </summary>
        [DllImport("FeaturesBridge.DLL")]
        public static extern void TrackOIIRealmMerge([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string infoString);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern bool IsUserMMAOfRealm(string pParam);
        
        [DllImport("FeaturesBridge.DLL")]
        public static extern void SetTheAccountEmailID(string emailID);

        /// <summary>
        /// The ref BStr parameter sends the caller's string in as a BSTR. After the call, whatever
        /// BSTR the native side left in that slot is converted back into the caller's variable,
        /// overwriting it. GetTheAdminEmailID and ReadUserDBPreferences follow the same pattern.
        /// </summary>
        [DllImport("FeaturesBridge.DLL")]
        public static extern void GetTheAccountEmailID([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string accountName);

        [DllImport("FeaturesBridge.DLL")]
        public static extern void GetTheAdminEmailID([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string adminEmailID);

        [DllImport("FeaturesBridge.DLL")]
        public static extern bool OIIDuringCreateCompany();

        [DllImport("FeaturesBridge.DLL")]
        public static extern bool checkIfCoreOrPayrollGrantExits(string pParam);
        /// <summary>
        /// A BStr return is converted and then released with SysFreeString, so this qbmas32.dll
        /// export must return a BSTR from the SysAllocString family rather than a plain char
        /// pointer. GetCompanyFileAuthId below works the same way.
        /// </summary>
        [DllImport("qbmas32.dll",  CallingConvention = CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public static extern String GetIPPEmail();

        [DllImport("qbmas32.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public static extern string GetCompanyFileAuthId();
        
        [DllImport("FeaturesBridge.DLL")]
        public static extern bool UpdateSourceforOIISign(string pParam);

        [DllImport("FeaturesBridge.DLL")]
        public static extern bool UpdateCFOIIFlag_RealmCreatedDetails();

        [DllImport("FeaturesBridge.DLL")]
        public static extern bool CheckIdentityManagerOAuthTokensExist();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UpdateCFFactToEmpty(string cfPrefName);

        [DllImport("FeaturesBridge.DLL")]
        public static extern bool clearOIILastLoggedInDate();

        [DllImport("FeaturesBridge.DLL")]
        public static extern void WriteUserPreferencesToDB(string PrefName, string PrefValue);

        [DllImport("FeaturesBridge.DLL")]
        public static extern void ReadUserDBPreferences(string PrefName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string PrefValue);

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL")]
        public static extern void SendRealmDatatoUMS();

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetCFPreferenceValues(string prefName, string prefValue);

        [DllImport("FeaturesBridge.DLL")]
        public static extern string GetCFPreferenceValues(string prefName);
        
        /// <summary>
        /// Win32 profile API from kernel32, returning nonzero on success and zero on failure.
        /// Because CharSet is ANSI and ExactSpelling is off, the runtime binds to the A export. A
        /// null key removes the whole section, and a null value removes the key.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int WritePrivateProfileString(string section, string key, string value, string filePath);

        /// <summary>
        /// Copies the value into retVal and returns the count of characters copied, excluding the
        /// terminating null; def is copied when the key is missing. size must not exceed retVal's
        /// capacity, and a value that does not fit is truncated. For example, with size 256 and a
        /// 300-character value, 255 characters come back and 255 is returned.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetQBDataFolder();

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void TrackESDScreenEventsMsg([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string eventString);
      

        [System.Runtime.InteropServices.DllImport("FeaturesBridge.DLL", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool IsGuestUserWorkflowDisabledFromDCE();


        [DllImport("FeaturesBridge.DLL")]
        public static extern void TrackROAE([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string infoString);

        /// <summary>
        /// Uses the same ref pattern as IsUserMMAAndSuperAdminOfRealm, with the realm passed in
        /// explicitly. Unlike that declaration, it uses the default calling convention rather than
        /// Cdecl.
        /// </summary>
        [DllImport("FeaturesBridge.DLL")]
        public static extern bool IsUserMMAAndSuperAdminOfInputRealm(ref RealmUserExecutionStatus executionStatus ,string inputrealm);

    }
}
