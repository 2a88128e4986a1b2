/*
 * Wraps calls into the native bridge layer behind one class, so setup code never calls
 * FEATURESBRIDGE (or OIIREALMMGMT, NativeMethods and IPPOperationMgr) directly. Most methods
 * forward a single call. Methods that turn an int status into a bool treat 0 as success, except
 * CreateCompany and SaveCompanyInfo, which need a positive value. Failures are handled in one of
 * three ways: a message box showing the exception, a TraceMessage.Error log entry, or no catch at
 * all so the exception reaches the caller. On failure a method falls back to false, an empty
 * string or null. The only shared state is the static bOIIDuringCreateCompany cache, which changes
 * only when OIIDuringCreateCompany is called with fetch set to true.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using ManagedCommon.Utils.Tracing;
using SetUp.IPPAPIs;

namespace SetUp.Utils
{
    // This represents all the calls made to Native QB By IPPLogin.
    // Strictly make proxy calls from this file.
    class ProxyToQB
    {
        
        public ProxyToQB()
        {

        }

        /// <summary>
        /// Passes the message context through unchanged; there is no try/catch, so any exception
        /// from the bridge reaches the caller.
        /// </summary>
        public string GetOCDableAWSMigrationUrl(string sMsgContext)
        {
            return FEATURESBRIDGE.GetOCDableAWSMigrationUrl(sMsgContext);
        }

        public void accountsWindowClosed()
        {

        }

        /// <summary>
        /// The tracking code is sent as its numeric enum value, so renumbering a TrackingCode
        /// member changes which event the bridge receives.
        /// </summary>
        public void TrackFormObjEvent(Constants.TrackingCode code)
        {
            try
            {

                FEATURESBRIDGE.TrackFormObjEvent((ulong)code);
            }

            catch (Exception ex)
            {
                // Shows the full exception text, stack trace included, in a message box and then
                // returns normally, so callers cannot tell the tracking call failed.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Forwards the event string as given; a failure is shown to the user rather than thrown.
        /// </summary>
        public void TrackLoginSync(string eventString)
        {
            try
            {
                FEATURESBRIDGE.TrackLoginSync(eventString);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// Same pattern as TrackLoginSync, but for the user-selection tracking entry point.
        /// </summary>
        public void TrackUserSelection(string eventString)
        {
            try
            {
                FEATURESBRIDGE.TrackUserSelection(eventString);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// No try/catch, so a failure in the bridge propagates to the caller.
        /// </summary>
        public void getData()
        {
            FEATURESBRIDGE.getData();
        }

        /// <summary>
        /// Returns the bridge's short status as is, with no mapping and no exception handling.
        /// </summary>
        public short GetQPaafStatus()
        {
            return FEATURESBRIDGE.GetQPaafStatus();
        }

        /// <summary>
        /// The public name differs from the bridge call; it forwards to QBSetupChecksReminder, and
        /// errors go to a message box.
        /// </summary>
        public void SetChecksReminder()
        {
            try
            {
                FEATURESBRIDGE.QBSetupChecksReminder();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Maps the import status to a bool: 0 becomes true and any other value false. For example,
        /// a return of 3 gives false.
        /// </summary>
        public bool SaveQBContacts(string strXML)
        {
            // Starting at false means an exception, after its message box, also yields false.
            bool bRetVal = false;
            try
            {
                if (FEATURESBRIDGE.QBImportContacts(strXML) == 0)
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// Uses the same 0-means-success mapping as SaveQBContacts, with the command string passed
        /// to the bridge unchanged.
        /// </summary>
        public bool ExecQBCommand(string cmd)
        {
            bool bRetVal = false;
            try
            {
                if (FEATURESBRIDGE.StartWorksExecuteQBCommand(cmd) == 0)
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// Identical to ExecQBCommand except that it calls the delayed variant of the bridge's
        /// command execution.
        /// </summary>
        public bool ExecQBCommandDelayed(string cmd)
        {
            bool bRetVal = false;
            try
            {
                if (FEATURESBRIDGE.StartWorksExecuteQBCommandDelayed(cmd) == 0)
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// The URL is handed to the bridge unchanged; only a status of 0 counts as success.
        /// </summary>
        public bool LaunchBrowser(string url)
        {
            bool bRetVal = false;
            try
            {
                if (FEATURESBRIDGE.StartWorksLaunchBrowser(url) == 0)
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// Takes no arguments; uses the same 0-means-success mapping and returns false after an
        /// exception.
        /// </summary>
        public bool CustomSalesForm()
        {
            bool bRetVal = false;
            try
            {
                if (FEATURESBRIDGE.StartWorksCustomSalesForm() == 0)
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// Forwards to QBLaunchPadWin; a status of 0 gives true, and any other status or an
        /// exception gives false.
        /// </summary>
        public bool LaunchQBLaunchPad()
        {
            bool bRetVal = false;
            try
            {
                if (FEATURESBRIDGE.QBLaunchPadWin() == 0)
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// Forwards to StartWorksWin with the same status mapping as the other launch methods.
        /// </summary>
        public bool LaunchStartWorksWin()
        {
            bool bRetVal = false;
            try
            {
                if (FEATURESBRIDGE.StartWorksWin() == 0)
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// rbType is passed through without any check or range test; the result maps as in the
        /// other imports, 0 to true.
        /// </summary>
        public bool SaveQBItems(string strXML, int rbType)
        {
            bool bRetVal = false;
            try
            {
                if (FEATURESBRIDGE.QBImportItems(strXML, rbType) == 0)
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            return bRetVal;
        }

        /// <summary>
        /// No try/catch, so exceptions from the bridge propagate to the caller.
        /// </summary>
        public void ShowQBMessageWithLink(string msg)
        {

            FEATURESBRIDGE.ShowQBMessageWithLink(msg);

        }

        /// <summary>
        /// Account import follows the same pattern as contacts and items: 0 maps to true, and
        /// failure or an exception maps to false.
        /// </summary>
        public bool SaveQBAccounts(string strXML)
        {
            bool bRetVal = false;
            try
            {
                if (FEATURESBRIDGE.QBImportAccounts(strXML) == 0)
                {
                    bRetVal = true;
                }
                else
                {
                    bRetVal = false;
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            return bRetVal;
        }

        //Create company api by passing business and industy pref
        public bool CreateCompany(string companyName, string businessInfoxmlString, int[] deselectedCOA, int len, IntPtr hParent)
        {

            // retVal stays 0 if the bridge throws, so after the error dialog the check below
            // returns false.
            int retVal = 0;
            try
            {
                retVal = FEATURESBRIDGE.CreateCompany(companyName, businessInfoxmlString, deselectedCOA, len, hParent);
            }

            catch (Exception)
            {
                MessageBox.Show("Unfortunately QuickBooks encountered an unexpected error while creating this company file. Close and restart QuickBooks and create a new company file again.", "Error creating company file");
            }
            // Only a positive return counts as success. For example, 14 gives true, while 0 or -1
            // gives false.
            if (retVal <= 0)   //If AICreateCompanyFileWithDesc() is returning the length of the file name which should not be zero.
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// These getters forward straight to the bridge with no handling, so a bridge exception
        /// reaches the caller.
        /// </summary>
        public string GetEIN()
        {
            return FEATURESBRIDGE.GetEIN();
        }

        /// <summary>
        /// State, city and zip come from the bridge's legal-address getters, not from any other
        /// address record.
        /// </summary>
        public string GetState()
        {
            return FEATURESBRIDGE.GetLegalState();
        }

        public string GetCity()
        {
            return FEATURESBRIDGE.GetLegalCity();
        }

        public string GetZip()
        {
            return FEATURESBRIDGE.GetLegalZip();
        }

        public string GetCompanyName()
        {
            return FEATURESBRIDGE.GetCompanyName();
        }

        public string GetCompanyFilePath()
        {
            return FEATURESBRIDGE.GetCompanyFilePath();
        }

        // Get company file name from filepath in QBW
        public string GetCompanyFilenameFromDisk()
        {
            // Keeps only the last path segment. For example, "C:\Data\Shop.QBW" gives "Shop.QBW".
            string fileName = System.IO.Path.GetFileName(this.GetCompanyFilePath());
            string fileNameWithoutExtension = "";

            // "Remove" .qbw (result is "fileName")
            string extension = ".qbw";
            // The match ignores case, so ".QBW" and ".qbw" are both stripped. "Shop.QBW" becomes
            // "Shop", while "Shop.bak" is returned unchanged.
            if (fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase)
            )
            {
                fileNameWithoutExtension = fileName.Substring(0, fileName.Length - extension.Length);
            }
            else
            {
                fileNameWithoutExtension = fileName;
            }

            return fileNameWithoutExtension;
        }
        //Save business pref to db

        public bool SaveCompanyInfo(string businessInfoxmlString)
        {
            // Defaults to 0, so an exception leads, after the message box, to a false return.
            int retVal = 0;
            try
            {
                retVal = FEATURESBRIDGE.SaveCompanyInfo(businessInfoxmlString);
            }

            catch (Exception)
            {
                MessageBox.Show("QuickBooks encountered an unexpected error while saving this company file info. You can update the details in Company > My Company section of QuickBooks.", "Error saving company file info");
            }
            // As with CreateCompany, 0 or a negative status means failure and any positive status
            // means success.
            if (retVal <= 0)
            {
                return false;
            }

            return true;
        }

        public string getCompanyInfoFromPref(string prefkey)
        {
            string company = "";
            // The StringBuilder capacity of 500 is the room given to the native call to write the
            // preference value into.
            int bufflen = 500;

            try
            {
                System.Text.StringBuilder buff = new System.Text.StringBuilder(bufflen);
                // The key and the false flag are passed as they stand; the native call fills buff
                // in place.
                NativeMethods.ReadPreferencesFromDB(prefkey, buff,false);
                // An empty buffer leaves company as "", and an exception is only logged, so
                // callers get "" in both cases.
                if (buff.ToString() != string.Empty)
                {
                    company = buff.ToString();
                }
            }

            catch (Exception)
            {
                TraceMessage.Error("getCompanyInfoFromPref: Error getting pref value");

            }
            return company;
        }

        /// <summary>
        /// Forwards the state string as given; errors are shown in a message box.
        /// </summary>
        public void SetCompanyState(string state)
        {
            try
            {
                FEATURESBRIDGE.SetCompanyState(state);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// The ESI status setters forward a single value each and report failures through a message
        /// box instead of throwing.
        /// </summary>
        public void SetPaafStatusFromESI(short paafStatus)
        {
            try
            {
                FEATURESBRIDGE.SetPaafStatusFromESI(paafStatus);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Same pattern as SetPaafStatusFromESI, for the payment-info status value.
        /// </summary>
        public void SetIPNPaymentInfoFromESI(short IPNPaymentInfoStatus)
        {
            try
            {
                FEATURESBRIDGE.SetIPNPaymentInfoFromESI(IPNPaymentInfoStatus);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Forwards the email string unchanged; the bridge decides what to do with it.
        /// </summary>
        public void SetIpnEmail(string ipnEmailId)
        {
            try
            {
                FEATURESBRIDGE.SetIpnEmail(ipnEmailId);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Takes a numeric order ID and calls a different bridge function from SetMerchantOrderID,
        /// which takes a string.
        /// </summary>
        public void SetPaafMerchantOrderID(long orderID)
        {
            try
            {
                FEATURESBRIDGE.SetPaafMerchantOrderID(orderID);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// String form of the order ID setter; a failure is shown to the user, not thrown.
        /// </summary>
        public void SetMerchantOrderID(string orderID)
        {
            try
            {
                FEATURESBRIDGE.SetMerchantOrderID(orderID);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// The service-check methods return the bridge's bool directly with no catch, so exceptions
        /// propagate.
        /// </summary>
        public bool UserHasMAS()
        {
            return FEATURESBRIDGE.UserHasMAS();
        }

        public bool UserHasKeyEnterCheckService()
        {
            return FEATURESBRIDGE.UserHasKeyEnterCheckService();
        }

        public bool UserHasCheckScanService()
        {
            return FEATURESBRIDGE.UserHasCheckScanService();
        }
        /// <summary>
        /// Calls the same bridge function as GetSPAStatus, so both methods return the same value.
        /// </summary>
        public string userSPAStatusStr()
        {
            return FEATURESBRIDGE.GetSPAStatus();
        }

        /// <summary>
        /// Plain pass-throughs for company profile fields, with no exception handling.
        /// </summary>
        public string GetIndustryName()
        {
            return FEATURESBRIDGE.GetIndustryName();
        }

        public string GetLegalAddress()
        {
            return FEATURESBRIDGE.GetLegalAddress();
        }

        public string GetPhoneNumber()
        {
            return FEATURESBRIDGE.GetPhoneNumber();
        }

        public string GetCompanyType()
        {
            return FEATURESBRIDGE.GetCompanyType();
        }

        /// <summary>
        /// The event code is forwarded as an unsigned value; errors go to a message box.
        /// </summary>
        public void PAAFEventTracker(uint eventCode)
        {
            try
            {
                FEATURESBRIDGE.PAAFEventTracker(eventCode);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the bridge's flag directly; exceptions propagate.
        /// </summary>
        public bool IsPaaFEnabled()
        {
            return FEATURESBRIDGE.IsPaaFEnabled();
        }

        public bool IsMASEnable()
        {
            return FEATURESBRIDGE.IsMASEnable();
        }

        // Hide Signin icon when successfully Signed In
        public void HideLoginIconOnSuccessfulSignin()
        {
            FEATURESBRIDGE.HideLoginIconOnSuccessfulSignin();
        }

        /// <summary>
        /// Returns the bridge's answer directly; exceptions propagate.
        /// </summary>
        public bool CanShowIPPWindow()
        {
            return FEATURESBRIDGE.CanShowIPPWindow();
        }
        /// <summary>
        /// Static, and returns false after showing any exception. The method name is kept as
        /// spelled because callers bind to it.
        /// </summary>
        public static bool IsSupportedSKUForEcosysytem()
        {
            try
            {
                return FEATURESBRIDGE.IsSupportedSKUForEcosysytem();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Returns false if the bridge throws, so a failed check reads as "not admin".
        /// </summary>
        public static bool IsAdminUser()
        {
            try
            {
                return FEATURESBRIDGE.IsAdminUser();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return false;

        }
        /// <summary>
        /// Unlike the neighbouring static methods, errors here are only logged, and string.Empty is
        /// returned.
        /// </summary>
        public static string GetFlavor()
        {
            try
            {
                return FEATURESBRIDGE.GetFlavor();
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error in GetFlavor method:" + ex);
            }
            return string.Empty;
        }
        /// <summary>
        /// The file argument goes to the bridge unchanged; false is returned when the bridge says
        /// so or throws.
        /// </summary>
        public bool GetADRContent(string file)
        {
            bool retVal = false;
            try
            {
                retVal = FEATURESBRIDGE.GetADRContent(file);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// retVal starts false, so an exception leaves the result false after the message box.
        /// </summary>
        public bool QuickSetupInitializeMiscFields()
        {
            bool retVal = false;
            try
            {
                retVal = FEATURESBRIDGE.QuickSetupInitializeMiscFields();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// The static status checks below all return false when the bridge throws, after showing
        /// the exception.
        /// </summary>
        public static bool IsDataSyncSetupComplete()
        {
            try
            {
                return FEATURESBRIDGE.IsDataSyncSetupComplete();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return false;
        }

        public static bool IsSampleCompanyFile()
        {
            try
            {
                return FEATURESBRIDGE.IsSampleCompanyFile();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return false;
        }

        public static bool IsSingleLicense()
        {
            try
            {
                return FEATURESBRIDGE.IsSingleLicense();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return false;
        }

        // To get installed user emailId
        public static bool GetInstalledEmailIdFromFile(string LicenseNumber, ref string UserId)
        {
            // result stays false unless the bridge reports success, and UserId is left untouched
            // in that case.
            bool result = false;

            try
            {
                IntPtr keyValuePtr = IntPtr.Zero;
                // The bridge hands back a pointer to a native ANSI string through keyValuePtr.
                result = FEATURESBRIDGE.GetQBInstalledEmailId(LicenseNumber, ref keyValuePtr);
                if (result)
                {
                    // Copies the native string into a managed string before DeleteString is
                    // called, since the pointer is not read after that.
                    UserId = Marshal.PtrToStringAnsi(keyValuePtr);
                    FEATURESBRIDGE.DeleteString(keyValuePtr);
                }
            }

            catch (Exception ex)
            {
                TraceMessage.Error("GetQBInstalledEmailId failed. Error:" + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// The bridge's return value is ignored, so KeyValue is set whether or not a value was
        /// found.
        /// </summary>
        public static void GetQBInfoPrivateProfileString(string KeySection, string KeyName, ref string KeyValue)
        {
            IntPtr keyValuePtr = IntPtr.Zero;
            try
            {
                FEATURESBRIDGE.GetQBInfoPrivateProfileString(KeySection, KeyName, ref keyValuePtr);
                // Marshal.PtrToStringAnsi returns null for IntPtr.Zero, so KeyValue becomes null
                // if the bridge never set the pointer.
                KeyValue = Marshal.PtrToStringAnsi(keyValuePtr);
                FEATURESBRIDGE.DeleteString(keyValuePtr);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Pass-throughs with no exception handling.
        /// </summary>
        public string GetMasterAccountId()
        {
            return FEATURESBRIDGE.GetMasterAccountId();
        }

        public void OpenURLinQBBrowser(string pParam)
        {
            FEATURESBRIDGE.OpenURLinQBBrowser(pParam);
        }

        public string GetSBSSettingsFor(string pParam)
        {
            return FEATURESBRIDGE.GetSBSSettingsFor(pParam);
        }

        public string GetSPAStatus()
        {
            return FEATURESBRIDGE.GetSPAStatus();
        }

        public string GetRealmId()
        {
            string realmId = "";
            try
            {
                // The bridge's realm ID is tried first; the fallback runs only when it is null or
                // empty.
                realmId = FEATURESBRIDGE.GetRealmId();

                // An empty realmId falls back to the older API
                if (string.IsNullOrEmpty(realmId))
                {
                    realmId = IPPOperationMgr.GetRealmToBeUsed();
                }
            }

            catch (Exception ex)
            {
                // On an exception, the method returns whatever realmId held at that point, which
                // is "" if the first call threw.
                TraceMessage.Error("Error in GetRealmId method:" + ex);
            }
            return realmId;
        }

        public void OpenURLinWPFBrowser(string pParam)
        {
            FEATURESBRIDGE.OpenURLinWPFBrowser(pParam);
        }

        /// <summary>
        /// Virtual, so a subclass can replace it. Unlike GetAuthId, it returns null rather than ""
        /// on failure.
        /// </summary>
        public virtual string GetIPPEmail()
        {
            string result = null;
            try
            {
                result = FEATURESBRIDGE.GetIPPEmail();
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error in GetIPPEmail method:" + ex);
            }
            return result;

        }

        /// <summary>
        /// Reads the company file auth ID; errors are logged and "" is returned.
        /// </summary>
        public virtual string GetAuthId()
        {
            string result = "";
            try
            {
                result = FEATURESBRIDGE.GetCompanyFileAuthId();
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error in GetAuthId method:" + ex);
            }
            return result;
        }

        public static void TrackOIIRealmMergeEvent(string actionType, string actionMessage)
        {
            try
            {
                // Inserts both arguments as they stand. For example, ("merge", "done") sends
                // "Feature=OIIRealmMerge, action_type=merge, action_message=done".
                FEATURESBRIDGE.TrackOIIRealmMerge(string.Format("Feature=OIIRealmMerge, action_type={0}, action_message={1}", actionType, actionMessage));
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Tracking::TrackEvent -" + ex);
            }
        }

        /// <summary>
        /// Failures are only logged, so callers are not told whether the email ID was stored.
        /// </summary>
        public static void SetTheAccountEmailID(string emailID)
        {
            try
            {
                FEATURESBRIDGE.SetTheAccountEmailID(emailID);
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error setting the account email ID -" + ex);
            }
        }

        public static string GetTheAdminEmailID()
        {
            string emailID = "";
            try
            {
                // The bridge fills emailID by reference; it stays "" if the bridge does not set it
                // or throws.
                FEATURESBRIDGE.GetTheAdminEmailID(ref emailID);
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error fetching the company email ID -" + ex);
            }
            return emailID;
        }

        /// <summary>
        /// Returns the bridge's user ID, or "" if the call throws.
        /// </summary>
        public static string GetIAMUSERID()
        {
            string sIAMUSERID = "";
            try
            {
                sIAMUSERID = FEATURESBRIDGE.GetIAMUserId();
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error fetching the company email ID -" + ex);
            }
            return sIAMUSERID;
        }

        /// <summary>
        /// Static, so all instances share one cached value. It reads true until a call with fetch
        /// set to true replaces it.
        /// </summary>
        private static bool bOIIDuringCreateCompany = true;
        // Fetch the value from the bridge if fetch argument is true. 
        public bool OIIDuringCreateCompany(bool fetch)
        {
            try
            {
                // With fetch false, no bridge call is made and the cached value is returned. For
                // example, after fetch true stores false, later fetch false calls keep returning
                // false.
                if (fetch)
                {
                    bOIIDuringCreateCompany = FEATURESBRIDGE.OIIDuringCreateCompany();
                }
            }
            catch (Exception ex)
            {
                // If the bridge throws, the previous cached value is kept and returned.
                TraceMessage.Error("Error fetching the status of the OIIDuringCreateCompany value from DCE" + ex);
            }
            return bOIIDuringCreateCompany;
        }

        /// <summary>
        /// Goes through OIIREALMMGMT instead of FEATURESBRIDGE; it logs only the exception message
        /// and returns false on failure.
        /// </summary>
        public bool IspreroSkuStateEnabled()
        {
            bool state = false;
            try
            {
                state = OIIREALMMGMT.IspreroSkuStateEnabled();
            }
            catch (Exception ex)
            {

                TraceMessage.Error("Error fetching the status of the IspreroSkuStateEnabled value from DCE" + ex.Message);
            }

            return state;
        }

        /// <summary>
        /// No catch, so exceptions reach the caller.
        /// </summary>
        public static bool IsGuestUserWorkflowDisabledFromDCE()
        {
            return FEATURESBRIDGE.IsGuestUserWorkflowDisabledFromDCE();
        }

        // Resets the OII realm reclaim date fact to an empty string.
        public static void UpdateCFOIIReclaimFactToEmpty()
        {
            // The fact key is fixed here; callers cannot choose which fact is cleared.
            string factKey = "OII_REALMRECLAIMDATE";
            try
            {
                FEATURESBRIDGE.UpdateCFFactToEmpty(factKey);
            }
            catch (Exception ex)
            {
                TraceMessage.Error("UpdateCFOIIReclaimFactToEmpty:: Exception in IPPLogin UpdateCFOIIReclaimFactToEmpty function -" + ex);
            }
        }
        /// <summary>
        /// Calls the bridge's clearOIILastLoggedInDate; failures are logged, not thrown.
        /// </summary>
        public static void UpdateCFOIIFlagforSignout()
        {
            try
            {
                FEATURESBRIDGE.clearOIILastLoggedInDate();
            }
            catch (Exception ex)
            {
                TraceMessage.Error("UpdateOIIFlagforSignout:: Exception in IPPLogin UpdateOIIFlagforSignout function -" + ex);
            }
        }

        /// <summary>
        /// Returns "" when the bridge throws.
        /// </summary>
        public static String GetMMAUserIdOfRealm()
        {
            String sUserId = "";
            try
            {
                sUserId = FEATURESBRIDGE.GetMMAUserIdOfRealm();
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error in fetching the primary userId -" + ex);
            }
            return sUserId;
        }

        // Adding tracking for runOnceAction
        public static void TrackROAE(string strMessage)
        {
            // The message string is forwarded unchanged; exceptions are logged only.
            try
            {
                FEATURESBRIDGE.TrackROAE(strMessage);
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Tracking::TrackEvent -" + ex);
            }
        }

        public static void CheckAndUpdateQBDTGrant()
        {
            try
            {
                // Goes through OIIREALMMGMT; any exception is logged and swallowed, so the caller
                // cannot tell whether the update ran.
                OIIREALMMGMT.CheckAndUpdateQBDTGrant();
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error in CheckAndUpdateQBDTGrant proxytoqb.cs  -" + ex);
            }
        }
    }
}
