/*
 * Decides which cloud realm a company file is tied to, runs the realm creation or reuse work on a
 * BackgroundWorker, and records the outcome, alongside a set of small WPF, enum and validation
 * helpers. updatePaymentsRealmtoCore chooses one of three paths: reuse the realm that belongs to
 * the payments email, reuse a legacy realm kept in user preferences during cleanup, or neither. It
 * passes that choice to UpdateCompanyDataToCloudAsync, which packs an IUSWriterConfiguration for
 * UpdateCompanyDataToCloudInternal on the worker thread. The completion handler updateCompanyFile
 * stores a returned realm ID in the static fields cachedRealmId and realmIDWrittenToDB, updates
 * preferences and flags, and may start a second worker that checks secondary CACI status and then
 * asks the user whether to request access. Callers read that shared state through GetTheRealmID
 * and the one-shot checkIfRealmisWrittenSuccessfully, so both report a realm only after the
 * completion handler has run.
 */
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using ManagedCommon.Utils.Tracing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using ManagedConfigEngine;
using System.Reflection;
using SetUp.QIM;
using IUSIntegrator;

namespace SetUp.Utils
{
    /// <summary>
    /// Every member is static, so the realm state below is shared by all callers in the process.
    /// </summary>
    public class ESIUtility
    {
        /// <summary>
        /// Tag passed to checkifRealmMergeisEnabled in updatePaymentsRealmtoCore. Payments realm
        /// reuse is only considered when that call reports the tag as enabled.
        /// </summary>
        public const string TAG_IS_RM_MYCOMPANY_ENABLED = "IsRealmMergeMyCompanyEnabled";
       public static string URL_IPPLOGIN_PRIVACY = "http://privacy.example/privacy/";
        /// <summary>
        /// Set to true by updateCompanyFile once the worker returns a non-empty realm ID.
        /// checkIfRealmisWrittenSuccessfully reads it and resets it, so each write is reported at
        /// most once.
        /// </summary>
        public static bool realmIDWrittenToDB = false;
        
        /// <summary>
        /// Holds the last realm ID returned by the worker and recorded in updateCompanyFile. It
        /// stays empty until then and is set back to empty by
        /// ClearCachedRealmIDCreatedDuringFeatureOnboarding.
        /// </summary>
        public static string cachedRealmId = string.Empty; // valid during feature on boarding

        /// <summary>
        /// Request for Secondary Caci related functions start here
        /// <summary>


        private static void CheckStatusForSecondaryCACI(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // DoWork handler started by CallforTheRequestForCACI, with the realm ID as its
            // argument. It runs off the calling thread, so it only gathers credentials and calls
            // the service, and leaves every dialog to ShowMessageForSecondaryCACI. Any early
            // return or caught exception leaves e.Result null. The completion handler's cast of
            // that null to the enum then throws and is logged by its own catch, so no prompt
            // appears.
            try
            {
                string realmID = e.Argument as string;
                EISIntegration.EISData eisData = EISIntegration.EISData.GetEISDataInstance();
                // An OAuth2 header is built for the current IAM user, and only its Authorization
                // entry is handed to the object returned by GetEISDataInstance.
                System.Net.WebHeaderCollection oauth2Header = ROAHelper.Utils.IUSHelper.GetOAuth2Header(new ROAHelper.Model.IUSOptions(QBIdentityManager.Instance.GetCurrentIAMUser(), false, null));
                eisData.SetOAuth2(oauth2Header["Authorization"]);
                string authId = QBIdentityManager.Instance.GetUserAuthID();
                // Validation needs the user auth ID, so without it the service is never called.
                if (string.IsNullOrEmpty(authId))
                {
                    TraceMessage.Error("QIM: Failed to get user data");
                    return;
                }
                eisData.SetAuthID(authId);
                // Hyphens are stripped from the license key before it is paired with the realm ID.
                // For example, "1234-5678-9012" becomes "123456789012".
                eisData.SetCACIInfo(DataSyncUtils.QBInformation.GetLicenseKey().Replace("-", ""), realmID);
                // The validation outcome is boxed into e.Result as a CACIREQUESTSTATE, and
                // ShowMessageForSecondaryCACI switches on it.
                e.Result = eisData.SecondaryCACIValidate();
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Request for secondary CACI: is thrwoing exception in CheckStatusForSecondaryCACI()" + ex.Message);
            }
        }

        /// <summary>
        /// Creates the access request and reports the outcome in an info dialog.
        /// ShowMessageForSecondaryCACI calls it after the user agrees. Exceptions are logged, not
        /// rethrown.
        /// </summary>
        public static void RequestForCACI()
        {
            try
            {
                EISIntegration.EISData eisData = EISIntegration.EISData.GetEISDataInstance();
                string iamEmailAddress = QBIdentityManager.Instance.GetIAMUserEmailID();
                string maskedEmailAddress = string.Format("{0}****{1}", iamEmailAddress[0], iamEmailAddress.Substring(iamEmailAddress.IndexOf('@') - 1));

                FEATURESBRIDGE.TrackUserSelection("SECONDARYCACI: REQUESTED from the CAN owner" + eisData.GetPrimaryCACIEmailID() + "admin emailId " + maskedEmailAddress);
                // Only RESPONSE_SENT and RESPONSE_STAMPED are treated as success. Every other
                // state falls to the default branch and its generic message.
                EISIntegration.CACIREQUESTSTATE result = eisData.SecondaryCACICreateRequest();
                switch (result)
                {
                    case EISIntegration.CACIREQUESTSTATE.RESPONSE_SENT:
                        FEATURESBRIDGE.QBInfoMessage("Request Access", "Request for access to Account Maintenance Sucessfully sent to admin (" + eisData.GetPrimaryCACIEmailID() + ").");

                        FEATURESBRIDGE.TrackUserSelection("SECONDARYCACI: EMAIL_SENT RESPONSE for admin email id " + maskedEmailAddress);
                        TraceMessage.Info("Request for secondary CACI: Request sucessfully sent for secondary CACI");
                        break;
                    case EISIntegration.CACIREQUESTSTATE.RESPONSE_STAMPED:
                       FEATURESBRIDGE.QBInfoMessage("Request Access", "You have been added as part of account maintenance for this version of QuickBooks.");

                        FEATURESBRIDGE.TrackUserSelection("SECONDARYCACI: STAMPED RESPONSE for admin email id " + maskedEmailAddress);
                        TraceMessage.Info("you have been added as part of account maintainance for this version of QuickBooks.");
                        break;
                    default:
                        FEATURESBRIDGE.QBInfoMessage("Request Access", "There was some problem. Please ask your admin to invite you.");
                        TraceMessage.Error("There was some problem. Please ask your admin to invite you");
                        break;
                }
            }
            catch (Exception e)
            {
                TraceMessage.Error("Request for secondary CACI: is thrwoing exception in RequestForCACI()" + e.Message);
            }
        }

        /// <summary>
        /// Starts the status check on a background worker only when OAuth tokens are available. The
        /// config object is used here solely for that null check. Without tokens the method returns
        /// with no dialog and no log entry.
        /// </summary>
        private static void CallforTheRequestForCACI(string realmID)
        {
            try
            {
                IUSWriterConfiguration config = new IUSWriterConfiguration();
                config.oauth = QBIdentityManager.Instance.GetOauthTokens();

                if (config.oauth != null)
                {
                    // DoWork runs CheckStatusForSecondaryCACI off the calling thread.
                    // RunWorkerCompleted runs ShowMessageForSecondaryCACI, which BackgroundWorker
                    // raises through the synchronization context captured at RunWorkerAsync. When
                    // started from the UI thread, the dialogs therefore run on the UI thread.
                    System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
                    backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(CheckStatusForSecondaryCACI);
                    backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(ShowMessageForSecondaryCACI);
                    backgroundWorker.RunWorkerAsync(realmID);
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Error("CallforTheRequestForCACI is throwing exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// This method Checks if the request from new user to be added to the admin company file should be sent. If yes, then makes a web call to send the request else does nothing
        /// </summary>
        private static void ShowMessageForSecondaryCACI(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Unboxing throws here when DoWork left the result null. ACTIVE only sends
                // telemetry. EXPIREDPENDING and NOT_FOUND show the "not registered" prompt.
                // PROVISIONALPENDING shows the "already invited" prompt. NO_PRIMARYRESPONSE only
                // tracks and traces. For each prompt, yes leads to RequestForCACI and no leads to
                // RespondDoNotRequestMessage.
                EISIntegration.CACIREQUESTSTATE result = (EISIntegration.CACIREQUESTSTATE)e.Result;
                EISIntegration.EISData eisData = EISIntegration.EISData.GetEISDataInstance();
                string iamEmailAddress = QBIdentityManager.Instance.GetIAMUserEmailID();
                // Uses the same masking as RequestForCACI. If it throws, no branch runs. The
                // masked address is appended to each event text with no separator.
                string maskedEmailAddress = string.Format("{0}****{1}", iamEmailAddress[0], iamEmailAddress.Substring(iamEmailAddress.IndexOf('@') - 1));
                switch (result)
                {
                    case EISIntegration.CACIREQUESTSTATE.ACTIVE:
                        FEATURESBRIDGE.TrackOIIRealmMerge("SECONDARYCACI: ACTIVE RESPONSE" + maskedEmailAddress);
                        break;
                    case EISIntegration.CACIREQUESTSTATE.EXPIREDPENDING:
                        // In this branch the prompt is shown before the telemetry event, so the
                        // event is sent only after the user answers. The other prompting branches
                        // track first.
                        bool userResponse = ShowRequestMessage();

                        FEATURESBRIDGE.TrackOIIRealmMerge("SECONDARYCACI: EXPIRED RESPONSE" + maskedEmailAddress);
                        if (userResponse == true)
                        {
                            RequestForCACI();
                        }
                        else
                        {
                            RespondDoNotRequestMessage();
                        }
                        break;
                    case EISIntegration.CACIREQUESTSTATE.PROVISIONALPENDING:
                        FEATURESBRIDGE.TrackOIIRealmMerge("SECONDARYCACI: PROVISIONAL RESPONSE" + maskedEmailAddress);

                        // The dialog shows the full, unmasked email, while telemetry uses only the
                        // masked form.
                        bool userResult = FEATURESBRIDGE.QBConfirmMessage("Request Access", "It looks like your email (" + QBIdentityManager.Instance.GetIAMUserEmailID() + "), has already been invited to this quickbooks version for <b> account maintenance</b> <br> <br>" +
                            " Do you want to join the account with admin (" + eisData.GetPrimaryCACIEmailID() + ")?");

                        if (userResult == true)
                        {
                            RequestForCACI();
                        }
                        else
                        {
                            RespondDoNotRequestMessage();
                        }
                        break;
                    case EISIntegration.CACIREQUESTSTATE.NOT_FOUND:
                        FEATURESBRIDGE.TrackOIIRealmMerge("SECONDARYCACI: NOT FOUND" + maskedEmailAddress);

                        if (ShowRequestMessage() == true)
                        {
                            RequestForCACI();
                        }
                        else
                        {
                            RespondDoNotRequestMessage();
                        }
                        break;
                    case EISIntegration.CACIREQUESTSTATE.NO_PRIMARYRESPONSE:
                        FEATURESBRIDGE.TrackOIIRealmMerge("SECONDARYCACI: NO PRIMARY RESPONSE" + maskedEmailAddress);

                        // No prompt is shown when there is no primary to send a request to.
                        TraceMessage.Info("Request for secondary CACI: No primary caci found");
                        break;
                    default:
                        TraceMessage.Error("Request for secondary CACI: default block.");
                        break;
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Error("ShowMessageForSecondaryCACI: is throwing exception" + ex.Message);
            }
        }
        /// <summary>
        /// Request for Secondary Caci related functions ends here
        /// <summary>

        /*************** UTILITY FUNCTIONS ***********************/
        /// <summary>
        /// String value of input enum
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string stringValueOf(Enum value)
        {
            // Looks up the enum field named by value.ToString() and returns the text of its first
            // DescriptionAttribute, or the name when it has none. A member Blue marked
            // [Description("Sky blue")] gives "Sky blue", and an unmarked Red gives "Red". The
            // value must be a single named member. A combined flag or an undefined number has no
            // field of that name, so GetField returns null and the call throws
            // NullReferenceException.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// retruns the enum value for given enum type and String
        /// </summary>
        /// <param name="value"></param>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static object enumValueOf(string value, Type enumType)
        {
            // Reverses stringValueOf by comparing the input with each member's description, or its
            // name when it has no description. The comparison uses ordinal, case-sensitive string
            // Equals.
            object objResult = new Object();
            string[] names = Enum.GetNames(enumType);
            // The loop does not stop at the first match, so when two members share a description,
            // the later one in GetNames order wins. When nothing matches, the caller gets the
            // plain object created above rather than null or an exception, so check the result's
            // type before casting.
            foreach (string name in names)
            {
                if (stringValueOf((Enum)Enum.Parse(enumType, name)).Equals(value))
                {
                    objResult = Enum.Parse(enumType, name);
                }
            }
            return objResult;
        }

        /// <summary>
        /// Return a List of Description from Enum
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static Array EnumToList(Type enumType)
        {
            // Applies the same description-or-name rule to every value, in the order
            // Enum.GetValues returns them. The strings are returned as a string array typed as
            // Array.
            Array arrayList = Enum.GetValues(enumType);
            var array = new List<string>(arrayList.Length);
            // Any exception is swallowed, and the caller gets whatever descriptions were collected
            // before the failure, possibly none.
            try
            {
                foreach (Enum value in arrayList)
                {
                    DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
                    if (attributes.Length > 0)
                    {
                        array.Add(attributes[0].Description);
                    }
                    else
                    {
                        array.Add(value.ToString());
                    }

                }
            }
            catch (Exception)
            {
            }
            return array.ToArray();
        }
        /// <summary>
        /// Depth-first, pre-order search for the first element whose runtime type equals type
        /// exactly and whose Name equals name. Subclasses of type do not match. The starting
        /// element itself is tested first, so it can be the result.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type, string name)
        {
            if (element == null)
            {
                return null;
            }

            if (element.GetType() == type)
            {
                FrameworkElement frameworkElement = element as FrameworkElement;
                if (frameworkElement != null && frameworkElement.Name == name)
                    return frameworkElement;
            }
            Visual foundElement = null;
            // ApplyTemplate runs before the children are counted so that template parts are
            // already in the visual tree. An element whose template has not been applied yet would
            // report none of them.
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            // The first match ends the loop. A child that is not a Visual becomes null through the
            // as cast and returns null at once.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foundElement = GetDescendantByType(VisualTreeHelper.GetChild(element, i) as Visual, type, name);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }

        public static string UTF8ByteArrayToString(byte[] characters)
        {

            // A default UTF8Encoding replaces invalid byte sequences with U+FFFD instead of
            // throwing. A null array throws ArgumentNullException.
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters);
        }

        public static string GetQBHAPId(string strHAPID)
        {
            // The ID is inserted with Replace rather than string.Format, so braces inside it are
            // copied literally. An ID of "1234" yields "...?hapid=1234&action=show...".
            string helpCommandFormat = "qbw:qbhelp?hapid={0}&action=show&scope=topicAndContext&mode=default";
            return helpCommandFormat.Replace("{0}", strHAPID);
        }

        /// <summary>
        /// KeyUp handler meant for a TextBox; any other sender makes the cast throw
        /// InvalidCastException. Ctrl is tested with a bit mask, so Ctrl+Shift+V also pastes and
        /// Ctrl+Shift+C also copies.
        /// </summary>
        public static void UserControlKeyUpEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                ((TextBox)sender).Paste();
            }
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                ((TextBox)sender).Copy();
            }
            // Right arrow moves the caret one position forward. Left arrow moves it back only when
            // it is above 0, because WPF rejects a negative SelectionStart with
            // ArgumentOutOfRangeException.
            if (e.Key == Key.Right)
            {
                ((TextBox)sender).SelectionStart = ((TextBox)sender).SelectionStart + 1;
            }
            if (e.Key == Key.Left)
            {
                if (((TextBox)sender).SelectionStart > 0)
                {
                    ((TextBox)sender).SelectionStart = ((TextBox)sender).SelectionStart - 1;
                }
            }
        }
        /// <summary>
        /// Shows a modal OK box captioned "Warning" with the warning icon and blocks the caller
        /// until it is dismissed.
        /// </summary>
        public static void ShowWarningMessage(string msgBoxText)
        {
            string caption = "Warning";
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Warning;
            MessageBox.Show(msgBoxText, caption, button, icon);
        }
        /// <summary>
        /// The pattern is not anchored, so it matches anywhere in the input unless it contains ^
        /// and $. For example, "\d+" accepts "ab1". There is no timeout, and a null input or
        /// pattern throws ArgumentNullException.
        /// </summary>
        public static bool ValidatePattern(string inputText, string regex)
        {
            return Regex.IsMatch(inputText, regex);
        }
        public static bool IsMailAddressValid(string MailAddress)
        {
            try
            {
                return Regex.IsMatch(MailAddress, @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" + @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(1000));
            }
            catch
            {
                return false;
            }
        }
        public static bool ValidatePattern(string inputText, string regex, bool showmessage, string warningmsg)
        {
            // Uses the unanchored overload above. The warning dialog appears only when the match
            // fails and showmessage is true, and the match result is returned in every case.
            bool result = ValidatePattern(inputText, regex);
            if (!result & showmessage)
            {
                ShowWarningMessage(warningmsg);
            }
            return result;
        }

        public static void HandleRequestUriNavigate(string navigateUri)
        {
            try
            {
                // Hands the URI to the operating system to open. A failure to launch is logged
                // rather than thrown. The info trace below is written whether or not the launch
                // succeeded.
                Process.Start(new ProcessStartInfo(navigateUri));
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("error occurred while loading browser: " + ex.ToString());
            }
            ManagedCommon.Utils.Tracing.TraceMessage.Info("Privacy link clicked : ");
        }

        static public bool checkifPaymentsandCoreUserNameAreSame()
        {
            bool status = false;
            try
            {
                string curUser = QBIdentityManager.Instance.GetCurrentIAMUser();
                string paymentsemail = FEATURESBRIDGE.GetIPPEmail();
                if (string.Compare(curUser.ToLower(), paymentsemail.ToLower()) == 0)
                {
                    ProxyToQB.TrackOIIRealmMergeEvent("checkifPaymentsandCoreUserNameAreSame", "TRUE");
                    status = true;
                    TraceMessage.Info("checkifPaymentsandCoreUserNameAreSame: " + status.ToString());
                    return status;
                }
            }
            catch (Exception e)
            {
                TraceMessage.Error("error occurred in checkifPaymentsandCoreUserNameAreSame " + e.ToString());
            }
            TraceMessage.Info("checkifPaymentsandCoreUserNameAreSame: " + status.ToString());
            ProxyToQB.TrackOIIRealmMergeEvent("checkifPaymentsandCoreUserNameAreSame", status.ToString());
            return status;

        }

        static public bool checkifPaymentsRealmCanbeReused(string pmtRealm)
        {
            // True comes only from the early return, which needs four conditions: matching user
            // names, an admin user, the user being MMA and super admin of pmtRealm, and no core or
            // payroll grant on it. This local is never changed, so every other path returns false.
            bool status = false;
            try
            {
                TraceMessage.Debug("Checking if Payments Realm can be reused");
                if (checkifPaymentsandCoreUserNameAreSame())
                {
                    bool isAdminUser = ProxyToQB.IsAdminUser();
                    string telemetryStr = "";
                    if (true == isAdminUser)
                    {
                        // Initial value for the status that the next call receives by ref; it is
                        // not read again in this method.
                        ROAHelper.Utils.RealmUserExecutionStatus isUserMMAStatus = ROAHelper.Utils.RealmUserExecutionStatus.NotConfiguredSuccessfully;
                        bool isUserMMAOfRealm = FEATURESBRIDGE.IsUserMMAAndSuperAdminOfInputRealm(ref isUserMMAStatus, pmtRealm);
                        bool coreOrPayrollGrantExists = FEATURESBRIDGE.checkIfCoreOrPayrollGrantExits(pmtRealm);
                        if (isUserMMAOfRealm && !coreOrPayrollGrantExists)
                        {
                            TraceMessage.Info("Payments Realm can be reused");
                            ProxyToQB.TrackOIIRealmMergeEvent("checkifPaymentsRealmCanbeReused", "TRUE");
                            return true;
                        }
                        // Telemetry records each check's outcome, for example "isAdminUser=True,
                        // IsUserMMAOfRealm=False, checkIfCoreOrPayrollGrantExits=True". The
                        // non-admin branch leaves the last two blank because those checks are
                        // never made.
                        telemetryStr = string.Format("Feature=OIIRealmMerge, isAdminUser={0}, IsUserMMAOfRealm={1}, checkIfCoreOrPayrollGrantExits={2}", isAdminUser.ToString(), isUserMMAOfRealm.ToString(), coreOrPayrollGrantExists.ToString());
                    }
                    else
                    {
                        telemetryStr = string.Format("Feature=OIIRealmMerge, isAdminUser={0}, IsUserMMAOfRealm={1}, checkIfCoreOrPayrollGrantExits={2}", isAdminUser.ToString(), "", "");
                    }
                    ProxyToQB.TrackOIIRealmMergeEvent("checkifPaymentsRealmCanbeReused", telemetryStr);

                }
                // Reached by every path that does not return true or throw, including when the
                // names matched but a later check failed. In that case this event is sent in
                // addition to the one above.
                ProxyToQB.TrackOIIRealmMergeEvent("checkifPaymentsandCoreUserNameAreSame", "FALSE");
            }
            catch (Exception e)
            {
                TraceMessage.Error("error occurred in checkifPaymentsandCoreUserNameAreSame " + e.ToString());
            }
            TraceMessage.Info("checkifPaymentsRealmCanbeReused: " + status.ToString());
            return status;
        }

        static public bool checkIfRealmisWrittenSuccessfully()
        {
            // One-shot read. The first call after updateCompanyFile sets the flag returns true and
            // clears it, and later calls return false until the next recorded realm. No lock
            // guards this read-and-reset.
            if (true == realmIDWrittenToDB)
            {
                realmIDWrittenToDB = false;
                return true;
            }
            return false;
        }

        public static string GetTheRealmID()
        {
            return cachedRealmId;
        }

        public static void ClearCachedRealmIDCreatedDuringFeatureOnboarding()
        {
            cachedRealmId = "";
        }

        public static bool checkifRealmCanbeReUsedIncaseOfMMA(string realmID)
        {
            string isCoreMergeFlowTriggered = string.Empty;
            FEATURESBRIDGE.ReadUserDBPreferences("OII_REALM_CLEANUP_STATE", ref isCoreMergeFlowTriggered);
            // Three gates come first: the cleanup state preference must be exactly "1", the user
            // must be an admin, and realmID must be non-empty. Because && short-circuits, the MMA
            // and super admin check runs only when all three hold. The method returns true only
            // when that check also passes.
            if (isCoreMergeFlowTriggered.CompareTo("1")==0 && true == ROAHelper.Utils.ProxyToQb.IsAdminUser() && false == ManagedConfigEngine.Helper.IsNullOrEmpty(realmID))
            {
                ROAHelper.Utils.RealmUserExecutionStatus isUserMMAStatus = ROAHelper.Utils.RealmUserExecutionStatus.NotConfiguredSuccessfully;
                bool isUserMMAOfRealm = FEATURESBRIDGE.IsUserMMAAndSuperAdminOfInputRealm(ref isUserMMAStatus, realmID);
                if (isUserMMAOfRealm)
                {
                    return true;
                }
            }
            return false;
        }

        public static void checkIfLegacyRealmCanBeReUsed(ref bool canRealmBeReUsed, ref string realmID)
        {            
            // Both outputs are reset first, so the caller sees false and an empty ID on every path
            // that does not find a reusable realm.
            canRealmBeReUsed = false;
            realmID = string.Empty;
            string legacyCoreRealmID = string.Empty;
            FEATURESBRIDGE.ReadUserDBPreferences("SysinfoNGCoreCompanyIDBackup", ref legacyCoreRealmID);

            // The core backup ID takes precedence, and the other backup preference is read only
            // when the core one is empty. A non-empty core ID that fails the check ends the search
            // without trying the other.
            if (!ManagedConfigEngine.Helper.IsNullOrEmpty(legacyCoreRealmID)) 
            {
                if (checkifRealmCanbeReUsedIncaseOfMMA(legacyCoreRealmID))
                {
                    canRealmBeReUsed = true;
                    realmID = legacyCoreRealmID;
                    return;
                }
            }
            else
            {
                string legacyPPSRealmID = string.Empty;
                FEATURESBRIDGE.ReadUserDBPreferences("RealmToBeUsedForSetupBackupforCleanUp", ref legacyPPSRealmID);

                if (!ManagedConfigEngine.Helper.IsNullOrEmpty(legacyPPSRealmID))
                {
                    if (checkifRealmCanbeReUsedIncaseOfMMA(legacyPPSRealmID))
                    {
                        canRealmBeReUsed = true;
                        realmID = legacyPPSRealmID;
                        return;
                    }
                }
            }
        }

        static public void updateOIILastLoginDate()
        {
            try
            {
                // Passes false here, while updateCompanyFile passes true after it records a new
                // realm. Failures are only logged.
                FEATURESBRIDGE.UpdateCFOIIFlag_LastLoggedInDate(false);
                TraceMessage.Info("realmManagment:Updated the last login date");

            }
            catch (Exception ex)
            {
                TraceMessage.Error("realmManagment:" + ex.Message);
            }
        }

        static public void updateRealmReclaimFlowFacts()
        {
            try
            {

                // The reclaim date is written only when a realm ID exists and OIIREALMMGMT's
                // preconditions pass. An empty realm is only traced.
                string realmID = FEATURESBRIDGE.GetRealmId();
                if (false == string.IsNullOrEmpty(realmID))
                {
                    if ( OIIREALMMGMT.preConditionChecksForRealmReClaim() )
                    {
                        FEATURESBRIDGE.UpdateCFOIIFlag_RealmReClaimDate();
                    }
                }
                else if (string.IsNullOrEmpty(realmID))
                {
                    TraceMessage.Info("updateRealmReclaimFlowFacts: realm is empty");
                }
               
              

            }
            catch (Exception ex)
            {
                TraceMessage.Error("updateRealmReclaimFlowFacts:" + ex.Message);
            }
        }

        static public void updatePaymentsRealmtoCore(string OIISignSRC="")
        {
            string coreRealmID = FEATURESBRIDGE.GetCompanyFileAuthId(); //Core Company File Realm ID
            
            bool status = false;
            string realmID = string.Empty;
            string realmCleanUpStatus = string.Empty;

            bool isUpgradepathForCore = false;
            // Payments realm reuse is checked only when realm merge is enabled for the tag and the
            // company file has an auth ID. Otherwise status stays false.
            if (FEATURESBRIDGE.checkifRealmMergeisEnabled(TAG_IS_RM_MYCOMPANY_ENABLED) &&
                false == string.IsNullOrEmpty(coreRealmID))
            {
                status = checkifPaymentsRealmCanbeReused(coreRealmID);
            }
            // The legacy path is evaluated regardless of status and resolved by priority below.
            // checkIfLegacyRealmCanBeReUsed reads this same preference again through
            // checkifRealmCanbeReUsedIncaseOfMMA.
            FEATURESBRIDGE.ReadUserDBPreferences("OII_REALM_CLEANUP_STATE", ref realmCleanUpStatus);
            if (realmCleanUpStatus.CompareTo("1") == 0)
            {
                bool canRealmBeReUsed = false;
                checkIfLegacyRealmCanBeReUsed(ref canRealmBeReUsed, ref realmID);
                if (!ManagedConfigEngine.Helper.IsNullOrEmpty(realmID) & canRealmBeReUsed) {
                    isUpgradepathForCore = true;
                }
            }
            TraceMessage.Info("updatePaymentsRealmtoCore: " + status.ToString());
            // Priority order. Reusing coreRealmID wins, with the caller's source. Next comes the
            // legacy realm, with source "OIIREALMCLEANUP", which updateCompanyFile recognises when
            // it sets the cleanup state to "2". Otherwise no input realm is passed, and the worker
            // decides between syncing the IPP realm and creating one. The default OIISignSRC of ""
            // is not null, so it still replaces the source downstream.
            if (status == true)
            {                
                UpdateCompanyDataToCloudAsync(true, null, coreRealmID, OIISignSRC);
            }
            else if (isUpgradepathForCore == true)
            {
                if (realmID != null) { 
                UpdateCompanyDataToCloudAsync(true, null, realmID, "OIIREALMCLEANUP");
                }
            }
            else
            {
                UpdateCompanyDataToCloudAsync(true, null, null, OIISignSRC);
            }
        }


        /// <summary>
        /// Builds the configuration on the caller's thread, then hands it to a worker. A non-null
        /// OIISignInSrc always decides the source because it is applied last. Otherwise the source
        /// is "COMPANYFILECREATE" when rm is given, and null when it is not. For example, rm given
        /// with null OIISignInSrc yields "COMPANYFILECREATE", while rm given with "X" yields "X".
        /// </summary>
        public static void UpdateCompanyDataToCloudAsync(bool upgradeOrCatchAllFlow, IRealm rm, string inputRealm=null, string OIISignInSrc=null)
        {
            try
            {
                IUSWriterConfiguration config = new IUSWriterConfiguration();
                config.oauth = QBIdentityManager.Instance.GetOauthTokens();
                config.iusClass = IUSIntegratorClass.CreateIUSIntegrator(upgradeOrCatchAllFlow);
                SetUp.IPPAPIs.IPPOperationMgr ipp = SetUp.IPPAPIs.IPPOperationMgr.IPPinstance;
                config.srcforOIISignIn = OIISignInSrc;
                // The IPP realm ID is copied when an IPP instance exists. The worker gives it
                // priority over both an input realm and realm creation.
                if (ipp != null) {
                    config.realmId = ipp.IppRealmId;
                }
                if (rm != null) {
                    config.irm = rm;
                    config.srcforOIISignIn = "COMPANYFILECREATE";
                    TraceMessage.Info("IUS Update:  ESI Creationflow");
                  }else
                {
                    config.irm = null;
                    TraceMessage.Info("IUS Update: CatchAll/Upgrade flow");
                }
                // A non-null inputRealm replaces any supplied rm with company info read from the
                // file, which the worker then stamps with this realm. If that read returns null,
                // the worker's assignment throws and is caught there, producing no result. Any
                // failure before RunWorkerAsync is logged below, and no worker starts.
                if (inputRealm != null)
                {
                    TraceMessage.Info("Input Realm:  Realm Re-usage flow");
                    ProxyToQB.TrackOIIRealmMergeEvent("UpdateCompanyDataToCloudAsync", "InputRealmTriggered");
                    config.irm = config.iusClass.ReadCompanyInfo(false);
                    config.inputRealmID = inputRealm;                    
                }
                if(OIISignInSrc != null)
                {
                    config.srcforOIISignIn = OIISignInSrc;
                }
                // updateCompanyFile receives whatever UpdateCompanyDataToCloudInternal left in
                // e.Result.
                System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
                backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(UpdateCompanyDataToCloudInternal);
                backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(updateCompanyFile);
                backgroundWorker.RunWorkerAsync(config);
            }
            catch (Exception e)
            {
                TraceMessage.Error(e.Message);
            }
        }

        private static void updateCompanyFile(object sender, RunWorkerCompletedEventArgs e)
        {
            // Acts only on a non-empty realm ID. The IPP sync path returns empty strings, and the
            // other paths may set no result at all; in both cases nothing below runs, including
            // setting realmIDWrittenToDB.
            ResultData retValues = e.Result as ResultData;
            string telemetryStr = "";
            if (retValues != null && !(string.IsNullOrEmpty(retValues.realmID)))
            {
                // The realm is stored for setup, sent to telemetry and cached for GetTheRealmID
                // before the company-file flags and the sign-in source are updated.
                DataSyncUtils.QBInformation.SetRealmToBeUsedForSetup(retValues.realmID);
                TraceMessage.Info("Update the realm To be used with realm id : " + retValues.realmID);
                telemetryStr = "CoreRealmDetails: " + retValues.realmID + " Source:" + retValues.SourceOfCreation;
                ProxyToQB.TrackOIIRealmMergeEvent("updateCompanyFile", telemetryStr);
                cachedRealmId = retValues.realmID;

                FEATURESBRIDGE.UpdateCFOIIFlag_RealmCreatedDetails();
                FEATURESBRIDGE.UpdateCFOIIFlag_LastLoggedInDate(true);
                
                if (!string.IsNullOrEmpty(retValues.SourceOfCreation))
                {
                    FEATURESBRIDGE.UpdateSourceforOIISign(retValues.SourceOfCreation);
                }
                // The realm cleanup flow ends by writing "2" for the cleanup state, while the
                // checks in this class test only for "1".
                if (retValues.SourceOfCreation == "OIIREALMCLEANUP")
                {
                    FEATURESBRIDGE.WriteUserPreferencesToDB("OII_REALM_CLEANUP_STATE", "2"); //AFTER CORE MERGE COMPLETE, RESET THE FLAG TO 2.
                }

                // The CACI request is on by default: a missing key or any value other than "0"
                // enables it. It is then limited to the CREATECOMPANY source unless
                // ISENABLEDFORALLFLOWS is exactly "1". For example, with both keys absent and
                // source "OIIREALMCLEANUP", no request starts.
                string requestForCACIKey = ManagedConfigEngine.ConfigEngine.Instance.GetValue("REQUESTFORCACI", "ENABLED");
                
                if (requestForCACIKey == null || requestForCACIKey.CompareTo("0") != 0)
                {
                    string requestForCACIForOtherFlows = ManagedConfigEngine.ConfigEngine.Instance.GetValue("REQUESTFORCACI", "ISENABLEDFORALLFLOWS");
                    bool requestForCACIKeyForOtherFlows = ( requestForCACIForOtherFlows != null && requestForCACIForOtherFlows.CompareTo("1") == 0 );

                    if (retValues.SourceOfCreation == "CREATECOMPANY" || requestForCACIKeyForOtherFlows)
                    {
                        TraceMessage.Info("Request for caci: starting the thread for request CACI ");
                        //Making a Webcall in this thread if this user has no access to admin's realm.  
                        CallforTheRequestForCACI(retValues.realmID);
                    }
                }

                // Set after any CACI worker is started, whether or not a request was made.
                realmIDWrittenToDB = true;
                //use this opportunity to send data to UMS backend
                if (OIIREALMMGMT.IsRealmCleanUpEnabled())
                {
                    string realmCleanUpStatus = "";
                    FEATURESBRIDGE.ReadUserDBPreferences("OII_REALM_CLEANUP_STATE", ref realmCleanUpStatus);
                    if (realmCleanUpStatus == "1")
                    {
                        FEATURESBRIDGE.SendRealmDatatoUMS();
                    }
                }
            }
        }

        private static void UpdateCompanyDataToCloudInternal(object sender, DoWorkEventArgs e)
        {
           
            // Runs on the worker thread. Without OAuth tokens nothing is done and no result is
            // set, so the completion handler ignores the run.
            TraceMessage.Info("IUS Update : Starting Realm update/Creation thread");
            IUSWriterConfiguration config = e.Argument as IUSWriterConfiguration;
            if (config.oauth != null)
            {

                try
                {
                    System.Net.WebHeaderCollection webHeaderCollection = ROAHelper.Utils.IUSHelper.GetOAuth2Header(new ROAHelper.Model.IUSOptions(QBIdentityManager.Instance.GetCurrentIAMUser(), false, null));
                    config.iusClass.setOAuth2Headers(webHeaderCollection);
                    bool isAdminUser = FEATURESBRIDGE.IsAdminUser();
                    
                    // When this config value is "1", every user is treated as an admin for realm
                    // creation.
                    string nonAdminCanCreateRealm = ManagedConfigEngine.ConfigEngine.Instance.GetValue("CompanyfileCreate", "NonAdminCanCreateRealm");
                    if (nonAdminCanCreateRealm != null && nonAdminCanCreateRealm.CompareTo("1") == 0)
                    {
                        isAdminUser = true;
                    }
                   
                    // The order of the branches decides the flow. An IPP realm comes first and is
                    // only synced, and its empty result means nothing is recorded. Next is the
                    // input realm, then creation from the file's company info when no IRealm was
                    // supplied, then creation for the supplied IRealm. A non-admin user with
                    // neither an IPP realm nor an input realm gets no work and no result.
                    if (false == string.IsNullOrEmpty(config.realmId))
                    {
                        config.iusClass.SyncDataToCloud(config.realmId, config.irm);
                        e.Result = new ResultData(string.Empty, string.Empty);
                    }                  
                    else if (false == string.IsNullOrEmpty(config.inputRealmID))
                    {
                        TraceMessage.Info("Input Realm: Sync cloud with Grant and Update CF with Realm");
                        config.irm.realmId = config.inputRealmID;
                        // The result is assigned before ResetGrants and UpdateCompanyInfo, so the
                        // realm still reaches the completion handler if either of them throws.
                        e.Result = new ResultData(config.irm.realmId, config.srcforOIISignIn);
                        config.iusClass.ResetGrants();
                        config.iusClass.UpdateCompanyInfo(ref config.irm);
                        ProxyToQB.TrackOIIRealmMergeEvent("UpdateCompanyDataToCloudInternal", "InputRealmSyncCloudwithGrant");
                    }
                    else if (  config.irm == null && ( true == isAdminUser ) )
                    {
                        // A realm is created only when the file has no realm ID yet. If it already
                        // has one, or the read returns null, no result is set.
                        IRealm tmprm = config.iusClass.ReadCompanyInfo(false);
                        if (tmprm != null)
                        {
                            if (true == string.IsNullOrEmpty(tmprm.realmId))
                            {
                                config.iusClass.CreateRealm(ref tmprm);
                                e.Result = new ResultData(tmprm.realmId, config.srcforOIISignIn);
                                config.iusClass.UpdateCompanyInfo(ref tmprm);
                            }
                        }

                    }
                  
                    else if (true == isAdminUser)    //regular flow
                    {
                        // irm goes by ref so that CreateRealm can fill realmId before it is copied
                        // into the result.
                        config.iusClass.CreateRealm(ref config.irm);
                        e.Result = new ResultData(config.irm.realmId, config.srcforOIISignIn);
                        config.iusClass.UpdateCompanyInfo(ref config.irm);
                    }
                }
                catch (IUSIntegratorException ex)
                {
                    TraceMessage.Error("In method UpdateCompanyDataToCloudInternal: IUSIntegrator Exception caught: " + ex.StatusDescription);
                }
                catch (Exception ex)
                {
                    TraceMessage.Error("In method UpdateCompanyDataToCloudInternal: Exception: " + ex.Message);
                }
            }
            TraceMessage.Info("IUS Update : End of Realm update/Creation thread");
        }
        /// <summary>
        /// Carries state from UpdateCompanyDataToCloudAsync to the worker. realmId is the IPP realm
        /// to sync, inputRealmID is a realm to reuse, and srcforOIISignIn is returned as
        /// SourceOfCreation. irm is a field, which lets it be passed by ref to CreateRealm and
        /// UpdateCompanyInfo.
        /// </summary>
        public class IUSWriterConfiguration
        {
            public IUSIntegratorClass iusClass;
            public OAuthCredentials oauth;
            public string realmId;
            public string inputRealmID;
            public IRealm irm;
            public string srcforOIISignIn;
        }

        /// <summary>
        /// Worker result read by updateCompanyFile. An empty realmID means nothing is recorded, and
        /// SourceOfCreation drives the cleanup state, the sign-in source and the CACI request gate.
        /// </summary>
        internal class ResultData
        {
            public string realmID;
            public string SourceOfCreation;

            public ResultData(string passedRealmID, string passedSourceOfCreation)
            {
                realmID = passedRealmID;
                SourceOfCreation = passedSourceOfCreation;
            }
        }


        /// <summary>
        /// Used for EXPIREDPENDING and NOT_FOUND, and returns the user's yes or no. The text
        /// carries &lt;b&gt; and &lt;br&gt; markup passed as-is to QBConfirmMessage.
        /// </summary>
        private static bool ShowRequestMessage()
        {
            string msgBoxText = "";
            EISIntegration.EISData eisData = EISIntegration.EISData.GetEISDataInstance();
            msgBoxText = "It looks like your email (" + QBIdentityManager.Instance.GetIAMUserEmailID() + "), is not registered with this quickbooks version for <b> account maintenance.</b> <br> <br>" +
                   " Do you want to send an access request to the admin (" + eisData.GetPrimaryCACIEmailID() + ")?";
            return FEATURESBRIDGE.QBConfirmMessage("Request Access", msgBoxText);
        }

        /// <summary>
        /// Tells the user how to get invited later and tracks the refusal. The event text appends
        /// the primary's email with no separator.
        /// </summary>
        private static void RespondDoNotRequestMessage()
        {
            string msgBoxText = "";
            EISIntegration.EISData eisData = EISIntegration.EISData.GetEISDataInstance();

            msgBoxText = "It looks like you don't want to raise an access request at the moment. If you decide to do so in future, "
                + "you can ask your admin to go to  (<a href=\"qbks2://qbw:qbbrowser?modal=yes&center=yes&HideURL=yes&url=https://accounts.example\">accounts.example</a>) "
                + "and send you an invite with Account Maintenance access.<br><br>";
            FEATURESBRIDGE.QBInfoMessage("Request access later", msgBoxText);
            TraceMessage.Info("Request for secondary CACI: User did not consent");

            FEATURESBRIDGE.TrackUserSelection("SECONDARYCACI: DONOTREQUEST from the CAN owner" + eisData.GetPrimaryCACIEmailID());
        }
    }
}
