/*
 * Drives a WPF sign-in step that finds or creates an IPP account for an email, optionally starts
 * company sync, and in the upgrade modes starts merchant onboarding for the company. The email
 * check, the login and account creation all run through DispatchProcessing, which picks its step
 * from UserState and IPPCurrentState and turns failures into error views or a skip/retry dialog.
 * btn_Continue_Click then either raises NextScreenNavigation or runs StartSync, PaaF onboarding
 * and a cloud update itself before closing the window. An embedded IUS widget offers a second
 * path: UserControl_Loaded registers SaveOAuth, which stores the returned credentials and reports
 * through UpgradeCallback. Callers set the mode with SetDisplayMode or SetRemindMeLoginMode, and
 * set strCompanyFile, before Continue is used.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Text.RegularExpressions;
using IPPMessages;
using DataSyncUtils;
using SyncServicesConfig = Intuit.IntuitSyncManager.SyncServicesConfig;
using ManagedCommon.Utils.Tracing;
using SetUp.IPPAPIs;
using SetUp.IPPCommonTypes;
using CDM = OnBoardingServiceAccess.CDM;
using OnBoardingServiceAccess.Consumer;
using SetUp.QIM;
using SetUp.Utils;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Diagnostics;
using ROAHelper;

namespace SetUp.Windows
{
    /// <summary>
    /// Interaction logic for ipploginmainwinupgrade.xaml
    /// </summary>
    public partial class IPPLoginUpgrade : UserControl
    {
        /// <summary>
        /// Raised with a null sender and null arguments when Back is clicked, so listeners must not
        /// read either one.
        /// </summary>
        public delegate void btn_IPPBack_ScreenChanged(object sender, RoutedEventArgs e);
        public event btn_IPPBack_ScreenChanged BackScreenNavigation;

        /// <summary>
        /// Raised, again with null sender and arguments, after a successful Continue or a skip.
        /// When nobody subscribes, the control finishes the flow itself: btn_Continue_Click runs
        /// StartSync and closes the window, and MovetoNextScreen closes it.
        /// </summary>
        public delegate void btn_IPPNext_ScreenChanged(object sender, RoutedEventArgs e);
        public event btn_IPPNext_ScreenChanged NextScreenNavigation;

        /// <summary>
        /// Set by LoadOnBoardingServiceAccessConsumerObject through reflection and used only by
        /// FindAndCreateMerchantAccount. It stays null if the assembly cannot be loaded, and in
        /// that case no merchant order is created.
        /// </summary>
        private IOnBoardingServiceAccessConsumer _onBoardingServiceAccessCons = null;

        #region Ownership types
        /// <summary>
        /// Ownership names written into BusinessInfo.OwnershipType; GetMappedCompanyType is the
        /// only place that picks among them.
        /// </summary>
        private const string OWNERSHIPTYPE_SOLEPROPRIETORSHIP = "Sole Proprietorship";
        private const string OWNERSHIPTYPE_PARTNERSHIP        = "Partnership";
        private const string OWNERSHIPTYPE_LLC                = "Limited Liability Corp";
        private const string OWNERSHIPTYPE_CORPORATION        = "Corporation";
        private const string OWNERSHIPTYPE_NONPROFIT          = "Non-Profit Organization";
        #endregion

        #region Qb Company types
        /// <summary>
        /// Company type texts that the switch in GetMappedCompanyType compares, exactly and
        /// case-sensitively, against what m_ProxyQB.GetCompanyType returns. A text that differs in
        /// any character falls to the default.
        /// </summary>
        private const string CompanyType_SoleProprietor = "Sole Proprietorship";
        private const string CompanyType_PartnershiporLLP = "Partnership or LLP";
        private const string CompanyType_LLCSingleMemberForm1040 = "Single-Member LLC (Form-1040)";
        private const string CompanyType_LLCMultiMemberForm1065 = "Multi-Member LLC (Form-1065)";
        private const string CompanyType_Corporation = "Corporation";
        private const string CompanyType_SCorporation = "S Corporation";
        private const string CompanyType_NonProfit = "Non-Profit";
        private const string CompanyType_Other = "Other / None";
        #endregion

        #region Locale
        /// <summary>
        /// Locale stamped on every merchant order built in CallServiceForMerchantOrder.
        /// </summary>
        private const string LOCALEENUS = "en-US";
        #endregion

        /// <summary>
        /// Returns the email box text only when isEmail accepts it and an empty string otherwise.
        /// Callers such as CallServiceForMerchantOrder therefore never get a malformed address, but
        /// they can get an empty one.
        /// </summary>
        public string GetCurrentEmailid()
        {
            //DYNAMIC CAPTURE OF EMAIL
            if (isEmail(txt_LoginEmail.Text) == false)
            {
                return "";
            }
            else
            {
                return txt_LoginEmail.Text;
            }
        }
        public string GetFirstName()
        {
            return txt_FirstName.Text;
        }
        public string GetLastName()
        {
            return txt_LastName.Text;
        }
        /// <summary>
        /// Company file path set by the caller. StartSync calls Equals on it once sync is chosen,
        /// so it must be non-null by then; SetUserNameAndDisable passes it to look up the sync
        /// user.
        /// </summary>
        public string strCompanyFile;
        /// <summary>
        /// Realm id copied from mgrOps in UpgradeToPaaf. While it is empty, the merchant order is
        /// built without a realm id, and the completion handler passes the new order's realm to
        /// QBInformation instead.
        /// </summary>
        private string realmIdForUpgradeCompany = string.Empty;
        /// <summary>
        /// The process-wide IPPOperationMgr instance, shared with other code; the constructor calls
        /// its ResetIPPOpsMgr before any change handler is attached.
        /// </summary>
        private IPPOperationMgr mgrOps = IPPOperationMgr.IPPinstance;
        private ProxyToQB m_ProxyQB;
        /// <summary>
        /// Password length bounds, inclusive on both ends: 6 to 32 characters pass, while 5 or 33
        /// fail.
        /// </summary>
        const int MAXPASSWORDLEN = 32;
        const int MINPASSWORDLEN = 6;
        /// <summary>
        /// Failed Continue count at which ManagePasswordErrorControls switches to the second
        /// wrong-password canvas.
        /// </summary>
        const int RETRYTHRESHOLD = 2;

        /// <summary>
        /// Chooses the layout in SetDisplayMode and which follow-up work btn_Continue_Click and
        /// SaveOAuth do. The constructor starts it at MODE_NEW_COMPANY.
        /// </summary>
        private Constants.IPPLOGIN_MODE m_mode;
        private bool m_bLoginStatus;
        /// <summary>
        /// Static, so every instance in the process shares one count. btn_Continue_Click adds one
        /// before each login attempt, and a successful login or CheckUserExists resets it to zero.
        /// </summary>
        private static int m_nRetryCount;

        /// <summary>
        /// Flag values handed to SetPaafStatusFromESI to mark the company as boarded or not
        /// boarded.
        /// </summary>
        const short PAAFBOARDED = 1;
        const short PAAFNOTBOARDED = 0;

        /// <summary>
        /// True whenever the email, a password or a sync checkbox has changed since the last
        /// Continue. It starts true so the first Continue always logs in, and CanSkipLogin needs it
        /// false.
        /// </summary>
        private bool m_bFrameDirty = true;

        const string DEFAULTOWNERFIRSTNAME = "John";
        const string DEFAULTOWNERLASTNAME = "Smith";
        const string ATTACHUSERTYPEVALUE = "Upgrador";
        /// <summary>
        /// Set by SetRemindMeLoginMode. It makes the cloud update send the REMINDMENUDGEUSER flag
        /// and lets the IUS widget fall back to the admin email.
        /// </summary>
        private bool IsNudgeUser = false;
        /// <summary>
        /// When true and an intent user is known, the IUS widget is told to open its sign-up page.
        /// </summary>
        public bool IsSignUpflow = false;
        /// <summary>
        /// Read by SaveOAuth to decide whether to push the payments realm to core; set through
        /// CanRealmMgmtCreateRealm.
        /// </summary>
        public bool RMCanCreateRealmID = true;

        /// <summary>
        /// Setting true also zeroes the retry count, so a successful login clears the
        /// wrong-password escalation for the next attempt. Setting false leaves the count alone.
        /// </summary>
        public bool LoginStatus
        {
            get
            {
                return m_bLoginStatus;
            }
            set
            {
                m_bLoginStatus = value;
                if (m_bLoginStatus == true)
                    UpdateRetryCount(true);
            }
        }
        private int GetRetryCount()
        {
            return m_nRetryCount;
        }
        /// <summary>
        /// Passing true zeroes the shared counter and false adds one. There is no upper bound; the
        /// counter is read only in comparisons against 1 and RETRYTHRESHOLD.
        /// </summary>
        private void UpdateRetryCount(bool bToZero)
        {
            if (bToZero)
                m_nRetryCount = 0;
            else
                m_nRetryCount++;

        }

        /// <summary>
        /// One stopwatch reused by ProcessExistingUser, ProcessNewUser and CheckUserExists. Each
        /// resets it before timing, so only the latest call's duration is kept.
        /// </summary>
        Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Host name that IsInternetLive resolves to tell a general network outage apart from an
        /// IPP service error.
        /// </summary>
        string googleDNS = "www.google.com";
        // What the internet-down dialog's retry gave, when IsInternetLive last found no connection.
        private bool m_bInternetDownRetryStatus = false;

        #region User-control naviagation helpers
        /// <summary>
        /// IPP_NOT_CHECKED until CheckIPPStatus runs, then IPP_READY or IPP_NOTREADY depending on
        /// the health ping.
        /// </summary>
        enum IPPStates { IPP_NOT_CHECKED, IPP_READY, IPP_NOTREADY };

        /// <summary>
        /// USR_UKNOWN until CheckUserExists runs, then USR_NEW or USR_EXIST; btnNext_Click puts it
        /// back to USR_UKNOWN. DispatchProcessing chooses its step from this value.
        /// </summary>
        enum UserFactor { USR_UKNOWN, USR_NEW, USR_EXIST }
        UserFactor m_UserState ;
        IPPStates m_IPPCurState;

        private UserFactor UserState
        {
            get
            {
                return m_UserState;
            }
            set
            {
                m_UserState = value;
            }
        }
        private IPPStates IPPCurrentState
        {
            get
            {
                return m_IPPCurState;
            }
            set
            {
                m_IPPCurState = value;
            }
        }

        #endregion

        /// <summary>
        /// Prefix on every TrackLoginSync event name, for example "UPGRADE : ESISkipStep".
        /// SetDisplayMode resets it to UPGRADE, and the catch-all modes change it to CATCH_ALL.
        /// </summary>
        string CURRENT_TRACKING_WINDOW = "UPGRADE";

        #region DataMembers
        private string m_EmailId = "";
        private bool _IsSetUpFileForOthersFlow;
        /// <summary>
        /// Read from the sync services config once, when the control is constructed;
        /// lblLearnMore_MouseDown opens this address.
        /// </summary>
        private readonly string LEARN_SYNC_LINK = SyncServicesConfig.EnvConfig.Current[SyncServicesConfig.SyncService.RUN_IPP_PAAFv3].ToString();
        private string currentEmailId = string.Empty;
        /// <summary>
        /// Signature of UpgradeCallback, through which SaveOAuth reports the outcome of a widget
        /// login.
        /// </summary>
        public delegate void callBackForIppUpgrade(RoaStatus _status);
        #endregion

        #region CallEvents
        /// <summary>
        /// The ProxyToQB and the mode are set before InitializeComponent, and the change handlers
        /// are attached after it, because the named controls exist only once InitializeComponent
        /// has run.
        /// </summary>
        public IPPLoginUpgrade()
        {
            UserState = IPPLoginUpgrade.UserFactor.USR_UKNOWN;
            m_ProxyQB = new ProxyToQB();
            m_mode = Constants.IPPLOGIN_MODE.MODE_NEW_COMPANY;
            this.InitializeComponent();
            IPPOperationMgr.IPPinstance.ResetIPPOpsMgr();

            //DYNAMIC CAPTURE OF EMAIL
            txt_LoginEmail.TextChanged += new TextChangedEventHandler(txt_LoginEmail_TxtChanged);
            txt_FirstName.TextChanged += new TextChangedEventHandler(txt_FirstName_TxtChanged);
            txt_LastName.TextChanged += new TextChangedEventHandler(txt_LastName_TxtChanged);
            pwd_NewPwd.PasswordChanged+=new RoutedEventHandler(pwd_NewPwd_TxtChanged);
            pwd_NewConfirm.PasswordChanged+=new RoutedEventHandler(pwd_ConfirmPwd_TxtChanged);
            pwd_extUsrPwd.PasswordChanged +=new RoutedEventHandler(pwd_UsrPwd_TxtChanged);
        }

        /// <summary>
        /// Returns to the email-only view, cancels any login held by the shared manager and empties
        /// the email box. Clearing the text also runs txt_LoginEmail_TxtChanged.
        /// </summary>
        private void SetDefaultView()
        {
            ManageControlVisibility(VisibilityF.SET_USR_UNKNOWN);
            mgrOps.CancelLogin();
            txt_LoginEmail.Text = string.Empty;
        }

        public System.Windows.Controls.WebBrowser GetBrowserObject()
        {
            return ROAControl.EmbBrowser;
        }

        public CefSharp.Wpf.ChromiumWebBrowser GetCefBrowserObject()
        {
            return ROAControl.EmbBrowserCef;
        }

        /// <summary>
        /// When the control is used to set up a file for someone else, every visibility change,
        /// whether shown or hidden, just resets the view. Otherwise, on becoming visible, the focus
        /// and state checks are queued at ApplicationIdle priority, so they run after pending
        /// layout and rendering work.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsSetUpFileForOthersFlow)
            {
                SetDefaultView();
                return;
            }
            // NewValue is the boxed bool, so its text equals bool.TrueString exactly when the
            // control has become visible.
            if (e.NewValue.ToString() == bool.TrueString)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() =>
                {
                    txt_LoginEmail.Focus();
                    // Puts the caret after the last character of any prefilled email.
                    txt_LoginEmail.SelectionStart = txt_LoginEmail.Text.Length;
                    if (UserState == UserFactor.USR_UKNOWN)
                    {
                        ManageControlVisibility(VisibilityF.SET_USR_UNKNOWN);
                        // Only the IPP health ping runs here. The user-existence check waits for
                        // the Next button, because DispatchProcessing picks CheckIPPStatus while
                        // the service is not yet known to be ready.
                        if (IPPCurrentState == IPPStates.IPP_NOT_CHECKED || IPPCurrentState == IPPStates.IPP_NOTREADY)
                        {
                            DispatchProcessing();
                        }
                    }
                }));
            }
        }

        public bool IsSetUpFileForOthersFlow
        {
            get
            {
                return _IsSetUpFileForOthersFlow;
            }
            set
            {
                _IsSetUpFileForOthersFlow = value;
            }
        }

        string sourcetracking = "";
        /// <summary>
        /// Switches to the catch-all mode without calling SetDisplayMode and marks the user as a
        /// nudge user. It also stores the source tag for SaveOAuth, which computes its own tag only
        /// when this one is empty.
        /// </summary>
        public void SetRemindMeLoginMode(string strSourceFlow = "")
        {
            //Why we need this mode is several OII Scenarios tracked under same window "IPPLOGINMAIN" with just email id
            //so to differentiate that we needed unique tracking code
            this.m_mode = Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_NEWSTATE_NOIAM_NOSYNC;
            IsNudgeUser = true;
            // An empty or null source becomes SIGNIN_SRC_UNKNOWN, so sourcetracking is never empty
            // after this call.
            sourcetracking = (string.IsNullOrEmpty(strSourceFlow) == false) ? strSourceFlow : "SIGNIN_SRC_UNKNOWN";
        }

        /// <summary>
        /// Stores the mode, resets the tracking prefix and hides the help image and text for every
        /// mode, then adjusts the layout for each mode. MODE_UPGRADE_STATE_IAMEXIST_NOSYNC,
        /// MODE_NEW_COMPANY and unknown modes get only these common steps.
        /// </summary>
        public void SetDisplayMode(Constants.IPPLOGIN_MODE mode)
        {
            m_mode = mode;
            CURRENT_TRACKING_WINDOW = "UPGRADE";
            ImageHelp.Visibility = Visibility.Hidden;
            txtHelp.Visibility = Visibility.Hidden;
            txtHelpPrivacy.Margin = new Thickness(14, 0, 0, 22);
            switch (mode)
            {
                case Constants.IPPLOGIN_MODE.MODE_UPGRADE_NEWSTATE_NOIAM_NOSYNC:
                    PsdLayer.Visibility = Visibility.Hidden;
                    TextBlockQBPaymentsDisclosureCreate.Visibility = Visibility.Visible;
                    TextBlockQBPaymentsDisclosureExisting.Visibility = Visibility.Visible;
                    // When a realm id exists, the synced user's email is filled in and locked and
                    // sync is forced on. Otherwise the installer's email is offered and the sync
                    // options are hidden and unchecked.
                    if (!string.IsNullOrEmpty(FEATURESBRIDGE.GetRealmId()))
                    {
                        this.SetUserNameAndDisable(syncExist: true);
                    }
                    else
                    {
                        this.SetIAMUserFilledByInstaller();
                        DisableSyncifSyncIsNotset();
                    }
                    break;

                case Constants.IPPLOGIN_MODE.MODE_UPGRADE_STATE_IAMEXIST_NOSYNC:
                    break;

                case Constants.IPPLOGIN_MODE.MODE_UPGRADE_STATE_NOIAM_SYNCEXIST:
                    PsdLayer.Visibility = Visibility.Hidden;
                    SetUserNameAndDisable(syncExist: true);
                    TextBlockQBPaymentsDisclosureCreate.Visibility = Visibility.Visible;
                    TextBlockQBPaymentsDisclosureExisting.Visibility = Visibility.Visible;
                    break;

                case Constants.IPPLOGIN_MODE.MODE_NEW_COMPANY:
                    break;

                // Login without the sync offer: the back button, the sync checkboxes and the
                // agreement and learn-more labels are hidden. Both checkboxes are unchecked, so
                // StartSync takes its opt-out branch.
                case Constants.IPPLOGIN_MODE.MODE_LOGIN_ONLY:
                    PsdLayer.Visibility = Visibility.Hidden;
                    {
                        DisableBackBtn(true);
                        lbl_LearnMore.Visibility = chk_ShallSync_extusr.Visibility = chk_ShallSync_newusr.Visibility = lbl_UsrAgreement.Visibility = Visibility.Hidden;
                        chk_ShallSync_newusr.IsChecked = chk_ShallSync_extusr.IsChecked = false;
                        lbl_UsrAgreement.Visibility=lbl_UsrAgreement_Copy.Visibility= Visibility.Hidden;
                        lbl_LearnMore.Visibility = lblLearnMore_Copy.Visibility = Visibility.Hidden;
                        lbl_UsrAgreement.Visibility = Visibility.Hidden;
                    }
                   
                    break;

                // The catch-all modes share SetUpCatchAllView and tag their tracking as CATCH_ALL.
                // They differ in where the email comes from and in whether sync stays offered.
                case Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_NEWSTATE_NOIAM_NOSYNC:
                    SetUpCatchAllView();
                    this.CURRENT_TRACKING_WINDOW = "CATCH_ALL";
                    if (!string.IsNullOrEmpty(FEATURESBRIDGE.GetRealmId()))
                    {
                        this.SetUserNameAndDisable(syncExist: true);
                    }
                    else
                    {
                        this.SetIAMUserFilledByInstaller();
                        DisableSyncifSyncIsNotset();
                    }
                    break;

                case Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_STATE_IAMEXIST_NOSYNC:
                    SetUpCatchAllView();
                    // Passing false reads the current IAM user rather than the sync user and
                    // leaves the sync checkboxes enabled, just before DisableSyncifSyncIsNotset
                    // hides and unchecks them.
                    SetUserNameAndDisable(false);
                    CURRENT_TRACKING_WINDOW = "CATCH_ALL";
                    DisableSyncifSyncIsNotset();
                    break;

                case Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_STATE_NOIAM_SYNCEXIST:
                    SetUpCatchAllView();
                    PsdLayer.Visibility = Visibility.Hidden;
                    SetUserNameAndDisable(true);
                    this.CURRENT_TRACKING_WINDOW = "CATCH_ALL";
                    break;

                // Both the account and the sync already exist, so sync is shown checked and
                // locked. IsAlreadySynced is true in this mode, which keeps StartSync from
                // creating the company again.
                case Constants.IPPLOGIN_MODE.MODE_IAMEXIST_SYNCEXIST:
                    PsdLayer.Visibility = Visibility.Hidden;
                    chk_ShallSync_newusr.IsChecked = chk_ShallSync_extusr.IsChecked = true;
                    chk_ShallSync_extusr.IsEnabled = chk_ShallSync_newusr.IsEnabled = false;
                    SetUserNameAndDisable(true);
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Hides and unchecks both sync checkboxes along with their labels and borders. With both
        /// unchecked, IsStartSyncEnabled returns false and StartSync only records the opt-out.
        /// </summary>
        private void DisableSyncifSyncIsNotset()
        {
            chk_ShallSync_newusr.Visibility = chk_ShallSync_extusr.Visibility = Visibility.Hidden;
            chk_ShallSync_newusr.IsChecked = chk_ShallSync_extusr.IsChecked = false;
            lbl_UsrAgreement.Visibility=lbl_UsrAgreement_Copy.Visibility= Visibility.Hidden;
            lbl_LearnMore.Visibility =lblLearnMore_Copy.Visibility= Visibility.Hidden;
            lbl_UsrAgreement.Visibility = Visibility.Hidden;
            borderSync.Visibility = borderSync_ExtUser.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Changes the window title and heading only when the control already sits in a window.
        /// Before it is attached, GetWindow returns null and both texts stay as they are.
        /// </summary>
        private void SetUpCatchAllView()
        {
            PsdLayer.Visibility = Visibility.Hidden;
            var ParentWindow = System.Windows.Window.GetWindow(this);
            if (ParentWindow != null)
            {
                ParentWindow.Title = "Finish Setup";
                lbl_Title2.Content = "Almost done. Enter your email address to complete your setup.";
                lbl_Title2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides rather than collapses the button, so the layout keeps its space.
        /// </summary>
        public void DisableBackBtn(bool disable)
        {
            if (disable == true)
            {
                btn_Back.Visibility = Visibility.Hidden;
            }
            else
            {
                btn_Back.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Reads the new-user checkbox only while UserState is USR_NEW; for unknown and existing
        /// users it reads the existing-user checkbox. btn_Continue_Click copies the new-user choice
        /// across before switching to USR_EXIST.
        /// </summary>
        private bool IsStartSyncEnabled()
        {
            bool syncOption = false;
            if (UserState == UserFactor.USR_NEW)
                syncOption = chk_ShallSync_newusr.IsChecked.Value;
            else
                syncOption = chk_ShallSync_extusr.IsChecked.Value;

            return syncOption;
        }

        /// <summary>
        /// Passing true takes the sync user name stored for strCompanyFile, and false takes the
        /// current IAM user. An empty result changes nothing. Otherwise the email box is filled and
        /// disabled, which also fires txt_LoginEmail_TxtChanged and marks the frame dirty.
        /// </summary>
        private void SetUserNameAndDisable(bool syncExist)
        {
            string currentIAMUser = string.Empty;
            if (syncExist==true)
            {
                currentIAMUser = IPPOperationMgr.GetSynUserName(strCompanyFile);
            }
            else
            {
                currentIAMUser = IPPOperationMgr.GetCurrentIAMUser();
            }

            if (currentIAMUser.Equals(string.Empty) == false)
            {
                txt_LoginEmail.Text = currentIAMUser;
                txt_LoginEmail.IsEnabled = false;
                if (syncExist == true)
                {
                    chk_ShallSync_extusr.IsEnabled = chk_ShallSync_newusr.IsEnabled = false;
                    chk_ShallSync_newusr.IsChecked = chk_ShallSync_extusr.IsChecked = true;
                }
            }
        }


        /// <summary>
        /// Creates the IPP company for the current company name, and starts its setup, only when
        /// sync is chosen, a company file is set and the mode is not one of the already-synced
        /// ones. In every other case it returns true, so an opted-out or already-present sync still
        /// counts as success for the caller.
        /// </summary>
        private bool StartSync()
        {
            bool bSuccess = false;

            if (IsStartSyncEnabled() && strCompanyFile.Equals(string.Empty) == false && IsAlreadySynced() == false)
            {
                m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESIOptforSync");
                bSuccess = mgrOps.CreateIPPCompany(QBInformation.GetCurrentCompanyName(), bSample: false);
                //After all the conditions are met here, initiate the sync now.
                if (bSuccess)
                    mgrOps.StartSetupForCompanyFileAtNow();
            }
            else
            {
                if (IsStartSyncEnabled() == false)
                {
                    m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESIOptOutforSync");
                }
                bSuccess = true;
            }
            return bSuccess;

        }

        /// <summary>
        /// True for the three modes that start with a sync already in place. StartSync and the
        /// IsStartSyncChecked flag rely on it to avoid creating the company a second time.
        /// </summary>
        private bool IsAlreadySynced()
        {
            return ((m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_STATE_NOIAM_SYNCEXIST) || (m_mode == Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_STATE_NOIAM_SYNCEXIST) || (m_mode == Constants.IPPLOGIN_MODE.MODE_IAMEXIST_SYNCEXIST));
        }
        private void btn_Back_Click(object sender, RoutedEventArgs e)
        {
            if (BackScreenNavigation != null)
            {
                BackScreenNavigation(null, null);
            }
        }
        
        /// <summary>
        /// Login may be skipped only after a successful login with nothing edited since. For
        /// example, if login succeeds but StartSync fails, a second Continue with no edits goes
        /// straight to StartSync.
        /// </summary>
        private bool CanSkipLogin()
        {            
            return (LoginStatus && (m_bFrameDirty == false));
        }

        /// <summary>
        /// Exchanges the email and password for OAuth tokens through the shared manager and records
        /// the outcome in LoginStatus. Exceptions are not caught here; DispatchProcessing turns an
        /// invalid_login IPPException into the password error view.
        /// </summary>
        private bool ProcessExistingUser()
        {
            bool bSuccess = false;

            stopwatch.Reset();
            stopwatch.Start();

            bSuccess = mgrOps.LoginAndGetOAuthTokens(txt_LoginEmail.Text, pwd_extUsrPwd.Password);

            stopwatch.Stop();

            TraceMessage.Info("Logging in to IPP Ticks: " + stopwatch.ElapsedTicks + " mS: " + stopwatch.ElapsedMilliseconds);
            
            LoginStatus = bSuccess;

            return bSuccess;
        }

        /// <summary>
        /// Runs one step chosen from UserState: log in an existing user, create a new account, or,
        /// for an unknown user, either ping IPP or check whether the email exists. Failures become
        /// UI: a wrong password shows the error canvas, other IPP errors show a message box, and
        /// network or other errors open the skip/retry dialog, whose retry calls back into this
        /// method.
        /// </summary>
        private bool DispatchProcessing()
        {
            bool bSuccess = false;
            // Set to Wait for the blocking call. Each catch puts it back to Arrow before any
            // dialog opens, and the last line resets it on the normal path.
            this.Cursor = Cursors.Wait;
            try
            {
                switch (UserState)
                {
                    case UserFactor.USR_EXIST:
                        bSuccess = ProcessExistingUser();
                        break;
                    case UserFactor.USR_NEW:
                        bSuccess = ProcessNewUser();
                        break;
                    case UserFactor.USR_UKNOWN:
                        if (IPPCurrentState == IPPStates.IPP_NOT_CHECKED || IPPCurrentState == IPPStates.IPP_NOTREADY)
                            bSuccess = CheckIPPStatus();
                        else
                            bSuccess = CheckUserExists();
                        break;
                    default:
                        break;
                }

            }
            catch (IPPException exc)
            {
                this.Cursor = Cursors.Arrow; 
                LoginStatus = false;
                // Only invalid_login is shown inline. Any other IPP error gets a message box with
                // its text, or "Unknown Error." when the text is empty, plus a tracking event and
                // a trace.
                if (exc.errorCode == IPPErrorCodes.invalid_login)
                {

                    ManageControlVisibility(VisibilityF.SET_PWD_ERR);

                }
                else
                {
                    string strMsg = exc.Message;

                    if (string.IsNullOrEmpty(strMsg))
                        strMsg = "Unknown Error.";

                    MessageBox.Show(strMsg, "Errors found");

                    m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESIIPPException");
                    TraceMessage.Error("An IPPexception thrown, Details: " + exc.ToString());
                }
            }
            catch (WebException webExc)
            {
                this.Cursor = Cursors.Arrow;
                TraceMessage.Error("A Web exception thrown, Details: " + webExc.ToString());
                // When the host name does not resolve, IsInternetLive shows its own internet-down
                // dialog and returns false. No second dialog appears here, and the method reports
                // what that dialog's retry gave.
                if (IsInternetLive())
                {
                    m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESIIPPException");
                    bSuccess = DisplaySkipRetryDialog(false);
                }
                else
                    bSuccess = m_bInternetDownRetryStatus;
            }
            catch (Exception exc)
            {
                this.Cursor = Cursors.Arrow;
                TraceMessage.Error("Unknown error while trying to connect to IPP, Details: " + exc.ToString());
                bSuccess = DisplaySkipRetryDialog(false);
            }

            this.Cursor = Cursors.Arrow;
            return bSuccess;
        }

        /// <summary>
        /// Any exception from resolving googleDNS counts as no connection. In that case the
        /// internet-down dialog runs before this returns false, so a retry inside that dialog has
        /// already re-run DispatchProcessing by the time the caller reads
        /// m_bInternetDownRetryStatus.
        /// </summary>
        private bool IsInternetLive()
        {
            bool bResult = false;
            try
            {
                Dns.GetHostEntry(googleDNS);
                bResult = true;
            }
            catch
            {
                m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESIInternetDown");
                m_bInternetDownRetryStatus = DisplaySkipRetryDialog(true);
            }
            return bResult;

        }

        /// <summary>
        /// Builds a registration request from the name fields, the new password and the email,
        /// creates the account through the shared manager and records success in LoginStatus. Like
        /// the existing-user path, it leaves exceptions to DispatchProcessing.
        /// </summary>
        private bool ProcessNewUser()
        {
            bool bSuccess = false;

            stopwatch.Reset();
            stopwatch.Start();

            RegisterIPPAccountRequest req = new RegisterIPPAccountRequest();
            req.FirstName = txt_FirstName.Text;
            req.LastName = txt_LastName.Text;
            req.Password = pwd_NewPwd.Password;
            req.UserID = txt_LoginEmail.Text;
            
            bSuccess = mgrOps.CreateIPPAccount(req);
            LoginStatus = bSuccess;

            stopwatch.Stop();

            TraceMessage.Info("Logging in to IPP Ticks for creating a new user: " + stopwatch.ElapsedTicks + " mS: " + stopwatch.ElapsedMilliseconds);

            return bSuccess;
        }

        /// <summary>
        /// Shows the modal skip/retry dialog over this control's window. Retry re-runs
        /// DispatchProcessing and returns its result. Skip cancels the login, moves on and returns
        /// false, and closing the dialog any other way also returns false.
        /// </summary>
        private bool DisplaySkipRetryDialog(bool bInternetDown)
        {
            bool bSuccess = false;

            IPPStatusDisplay ipStatus = new IPPMessages.IPPStatusDisplay();
            TraceMessage.Info("DisplaySkipRetryDialog");
            ipStatus.Owner = Window.GetWindow(this);
            ipStatus.InternetDown = bInternetDown;
            ipStatus.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (true == ipStatus.ShowDialog())
            {
                if (ipStatus.GetUserActon() == IPPStatusDisplay.UsrAction.ACT_RETRY)
                {
                    m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESIRetryStep");
                    return DispatchProcessing();
                }
                else
                {
                    m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESISkipStep");
                    mgrOps.CancelLogin();
                    MovetoNextScreen();
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// When a listener exists, the next screen is requested; otherwise the hosting window is
        /// closed, which ends the flow.
        /// </summary>
        private void MovetoNextScreen()
        {
            if (NextScreenNavigation != null)
            {
                NextScreenNavigation(null, null);
                TraceMessage.Info("ProcessNewUser Skipping ");
            }
            else
            {
                CloseMainWindow();
            }
        }

        /// <summary>
        /// Main Continue handler. Unless CanSkipLogin allows a skip, it raises the retry count,
        /// clears the login state and lets DispatchProcessing log in or create the account. On
        /// success the view switches to the logged-in layout and the user becomes USR_EXIST. From
        /// there, a NextScreenNavigation listener takes over, or this handler itself runs
        /// StartSync, optional PaaF onboarding and the cloud update, then closes the window. Any
        /// exception ends in a warning message.
        /// </summary>
        private void btn_Continue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CanSkipLogin() == false)
                {
                    UpdateRetryCount(false);
                    LoginStatus = false;
                    // Cleared first so that a failed attempt leaves no stale sync request in the
                    // shared manager; it is set again only after a successful login.
                    mgrOps.IsStartSyncChecked = false;
                    if (DispatchProcessing())
                    {
                        ManageControlVisibility(VisibilityF.SET_USR_LOGGEDIN);

                        // After a new account is created, its password is copied into the
                        // existing-user box. That is the box ProcessExistingUser reads once
                        // UserState is USR_EXIST.
                        pwd_extUsrPwd.Password =(UserState== UserFactor.USR_NEW)? pwd_NewPwd.Password : pwd_extUsrPwd.Password;
                        // The new-user sync choice must be copied before UserState becomes
                        // USR_EXIST. From then on, IsStartSyncEnabled reads only
                        // chk_ShallSync_extusr.
                        if (UserState != UserFactor.USR_EXIST)
                        {
                            chk_ShallSync_extusr.IsChecked = chk_ShallSync_newusr.IsChecked.Value;
                        }
                        
                        UserState = UserFactor.USR_EXIST;
                        // Tells the shared manager whether sync is wanted. The flag is never set
                        // for modes that already have a sync.
                        mgrOps.IsStartSyncChecked = IsStartSyncEnabled() && !IsAlreadySynced() ;
                        if (NextScreenNavigation != null)
                        {
                            NextScreenNavigation(null, null);
                            TraceMessage.Info("NextButton");

                        }
                        else
                        {
                            // Without a listener the control finishes the flow itself. The dialog
                            // result is set to true before the window is closed at the end.
                            if (StartSync())
                            {
                                var ParentWindow = System.Windows.Window.GetWindow(this);
                                if (ParentWindow != null)
                                    ParentWindow.DialogResult = true;

                                // PaaF onboarding runs only for the two upgrade modes that have no
                                // IAM account, and only when the proxy reports PaaF as enabled.
                                if (m_ProxyQB.IsPaaFEnabled())
                                {
                                    if (m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_NEWSTATE_NOIAM_NOSYNC ||
                                        m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_STATE_NOIAM_SYNCEXIST)
                                    {
                                        UpgradeToPaaf();

                                    }
                                }

                                // The cloud update runs for the catch-all and upgrade modes that
                                // have no IAM account; nudge users also send the REMINDMENUDGEUSER
                                // flag.
                                if (m_mode == Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_NEWSTATE_NOIAM_NOSYNC ||
                                    m_mode == Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_STATE_NOIAM_SYNCEXIST ||
                                    m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_NEWSTATE_NOIAM_NOSYNC ||
                                    m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_STATE_NOIAM_SYNCEXIST)
                                {
                                    if (IsNudgeUser)
                                    {
                                        //Sending the REMINDMENUDGEUSER flag so that the nudge user is recognized after signing in
                                        ESIUtility.UpdateCompanyDataToCloudAsync(true, null, null, "REMINDMENUDGEUSER");
                                    }
                                    else
                                    {
                                        ESIUtility.UpdateCompanyDataToCloudAsync(true, null, null, null);
                                    }
                                }
                                CloseMainWindow();
                            }
                            else
                                ESIUtility.ShowWarningMessage("Failed to proccess the request.");
                        }
                    }
                }
                else
                {
                    //Start sync
                    if (StartSync())
                    {
                        // Reached only from the skip-login branch. The window result, PaaF
                        // onboarding and cloud update follow the same rules as in the branch
                        // above, but no navigation event is raised.
                        var ParentWindow = System.Windows.Window.GetWindow(this);
                        if (ParentWindow != null)
                            ParentWindow.DialogResult = true;
                        if (m_ProxyQB.IsPaaFEnabled())
                        {
                            if (m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_NEWSTATE_NOIAM_NOSYNC ||
                                m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_STATE_NOIAM_SYNCEXIST)
                            {
                                UpgradeToPaaf();

                            }
                        }

                        if (m_mode == Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_NEWSTATE_NOIAM_NOSYNC ||
                                    m_mode == Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_STATE_NOIAM_SYNCEXIST ||
                                    m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_NEWSTATE_NOIAM_NOSYNC ||
                                    m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_STATE_NOIAM_SYNCEXIST)
                        {
                            ESIUtility.UpdateCompanyDataToCloudAsync(true, null, null, IsNudgeUser ? "REMINDMENUDGEUSER" : null);
                        }
                        CloseMainWindow();
                    }
                    else
                        ESIUtility.ShowWarningMessage("Failed to proccess the request.");

                }
                // Cleared last, after every step above that can raise a change handler that sets
                // it, so an unedited second Continue can use CanSkipLogin. It is cleared even when
                // login failed, but CanSkipLogin still needs LoginStatus to be true.
                m_bFrameDirty = false;

            }
            catch (Exception exc)
            {
                TraceMessage.Error("Error occured during sync process. btn_Continue_Click. " + exc.ToString());
                ESIUtility.ShowWarningMessage("Error occured during sync process.");
            }
        }

        /// <summary>
        /// Closes the hosting window if there is one; when the control is not inside a window,
        /// nothing happens.
        /// </summary>
        private void CloseMainWindow()
        {
            Window ParentWindow = System.Windows.Window.GetWindow(this);
            if (ParentWindow != null)
                ParentWindow.Close();
        }

        /// <summary>
        /// Starts onboarding only on a supported SKU, with OAuth tokens present and no MAS account.
        /// The boarded flag is set before the background order runs, and the order's completion
        /// handler sets it to not boarded unless an order is accepted.
        /// </summary>
        private void UpgradeToPaaf()
        {
            if (ProxyToQB.IsSupportedSKUForEcosysytem() && (QBIdentityManager.Instance.GetOauthTokens() != null) && (m_ProxyQB.UserHasMAS() == false))
            {
                m_ProxyQB.SetPaafStatusFromESI(PAAFBOARDED);
                try
                {
                    if (mgrOps != null)
                    {
                        // Copied into a field before CallServiceForMerchantOrder, because both
                        // that method and the background call read realmIdForUpgradeCompany.
                        if (!string.IsNullOrEmpty(mgrOps.IppRealmId))
                            realmIdForUpgradeCompany = mgrOps.IppRealmId;
                    }
                }
                catch (Exception exc)
                {
                    TraceMessage.Error(exc.ToString());
                }
                CallServiceForMerchantOrder();
            }
        }

        #endregion

        /// <summary>
        /// Opens the forgot-password page. The click is logged as a reset when at least one
        /// Continue has been counted since the retry count was last zeroed, and as a first
        /// forgot-password click otherwise. The forgot-password canvas is then shown.
        /// </summary>
        private void Label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string linkToLaunch =SyncServicesConfig.EnvConfig.Current[SyncServicesConfig.SyncService.FORGOT_PASS_SITE].ToString();
            SendToBrowser(linkToLaunch);
            if (GetRetryCount() >= 1)
                m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESIResetPassword");
            else
                m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESIForgotPasswordLink");

            ManageControlVisibility(VisibilityF.FORGET_PWD_CLK);
        }

        /// <summary>
        /// Skip link: cancels any login and moves on, exactly as the skip choice of the retry
        /// dialog does.
        /// </summary>
        private void Label_SkipScreen(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mgrOps.CancelLogin();
            m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESISkipStep");
            MovetoNextScreen();
        }

        /// <summary>
        /// Hands the address to the shell through Process.Start. A failure is only traced, so the
        /// user sees nothing.
        /// </summary>
        private void SendToBrowser(string strNavigateURI)
        {
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(strNavigateURI));
            }
            catch (Exception exc)
            {
                TraceMessage.Error("error occurred while loading browser: " + exc.ToString());
            }
        }

        /// <summary>
        /// Resets the user state and hides the invalid-email label before the check. While IPP is
        /// not known to be ready, this click only runs the health ping, and a second click is
        /// needed to check the email.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            UserState = UserFactor.USR_UKNOWN;

            ManageControlVisibility(VisibilityF.CLEAR_INVALID_EMAIL_ENTERED_STATE);
            DispatchProcessing();
        }

        /// <summary>
        /// The state is set to IPP_NOTREADY before the ping. If PingIPPHealth throws, the state
        /// therefore stays not ready, and the next dispatch pings again.
        /// </summary>
        private bool CheckIPPStatus()
        {
            IPPCurrentState = IPPStates.IPP_NOTREADY;
            bool bIPPReady = mgrOps.PingIPPHealth();
            if (bIPPReady)
                IPPCurrentState = IPPStates.IPP_READY;
            return bIPPReady;
        }


        /// <summary>
        /// Zeroes the retry count, asks the shared manager whether the email has an account, and
        /// sets UserState and the visible canvas from the answer. It returns false both for a new
        /// user and for a malformed email; only a malformed email leaves UserState at USR_UKNOWN.
        /// </summary>
        private bool CheckUserExists()
        {
            bool bUserExists = false;

            TraceMessage.Info("CheckUserExists");
            this.Cursor = Cursors.Wait;
            UpdateRetryCount(true);

            stopwatch.Reset();
            stopwatch.Start();

            bUserExists = mgrOps.CheckUsrExists(txt_LoginEmail.Text);

            stopwatch.Stop();

            TraceMessage.Info("Check email clicked Ticks: " + stopwatch.ElapsedTicks + " mS: " + stopwatch.ElapsedMilliseconds);

            // try to validate the e-mail id if bUserExists is false
            // some internet service provider redirects to their "page not available" page 
            // for invalid e-mail id
            if (bUserExists == false)
            {
                // The format is checked only when no account was found, so an address the service
                // recognises is accepted even if isEmail would reject it.
                if (isEmail(txt_LoginEmail.Text) == false)
                {
                    TraceMessage.Info("User entered an invalid e-mail id.");
                    ManageControlVisibility(VisibilityF.INVALID_EMAIL_ENTERED);
                    this.Cursor = Cursors.Arrow;
                    return bUserExists;
                }
            }

            if (bUserExists == true)
            {
                UserState = UserFactor.USR_EXIST;
                ManageControlVisibility(VisibilityF.SET_EXISTINGUSR_VIS);
            }
            else
            {
                UserState = UserFactor.USR_NEW;
                ManageControlVisibility(VisibilityF.SET_NEWUSR_VIS);
            }
            this.Cursor = Cursors.Arrow;
            return bUserExists;
        }

        #region NewUiEvents
        /// <summary>
        /// Opens the help topic whose id ESIUtility returns for HAP_NUS_EMAIL_ENTER, through the QB
        /// command proxy. Errors are only traced.
        /// </summary>
        private void lblLearnMoreEmail_MouseDown(object sender, MouseButtonEventArgs e)
        {           
            try
            {
                TraceMessage.Info("LearnMoreEmail_MouseDown");
                m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESILearnMoreEmail");
                string HAPid = ESIUtility.GetQBHAPId("HAP_NUS_EMAIL_ENTER");
                m_ProxyQB.ExecQBCommand(HAPid);

            }
            catch (Exception exc)
            {
                TraceMessage.Error("error occurred while loading Help: " + exc.ToString());
            }
        }

        /// <summary>
        /// Opens LEARN_SYNC_LINK in the internal modal browser, then records the click. An
        /// exception from the browser also skips the tracking event.
        /// </summary>
        private void lblLearnMore_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TraceMessage.Info("LearnMore_MouseDown");
                FEATURESBRIDGE.StartWorksLaunchBrowserModal(LEARN_SYNC_LINK);
                m_ProxyQB.TrackLoginSync(CURRENT_TRACKING_WINDOW + " : ESILearnMoreClicked");
            }

            catch (Exception exc)
            {
                TraceMessage.Error("error occurred while loading internal web browser: " + exc.ToString());
            }           
        }
        /// <summary>
        /// Each name change re-evaluates the Continue button. An empty first name also runs the
        /// password rules check through NEWU_DO_NOT_CONTINUE.
        /// </summary>
        void txt_FirstName_TxtChanged(object sender, EventArgs e)
        {
            if (txt_FirstName.Text != "")
            {
                ManageControlVisibility(VisibilityF.NEWU_REDY_TO_CONTINUE);
            }
            else
            {
                ManageControlVisibility(VisibilityF.NEWU_DO_NOT_CONTINUE);
            }
        }

        void txt_LastName_TxtChanged(object sender, EventArgs e)
        {
            if (txt_LastName.Text != "")
            {
                ManageControlVisibility(VisibilityF.NEWU_REDY_TO_CONTINUE);
            }
            else
            {
                ManageControlVisibility(VisibilityF.NEWU_DO_NOT_CONTINUE);
            }
        }

        /// <summary>
        /// Toggles the watermark and enables or disables the dependent fields through
        /// ManageNewPwdTextChange. It then re-checks the match without showing mismatch errors
        /// while the user types, and marks the frame dirty so the next Continue logs in again.
        /// </summary>
        void pwd_NewPwd_TxtChanged(object sender, RoutedEventArgs e)
        {
            if (pwd_NewPwd.Password.Length > 0)
            {
                pwd_newuser_watermarktxt.Visibility = Visibility.Hidden;
            }
            else
            {
                pwd_newuser_watermarktxt.Visibility = Visibility.Visible;
            }
            ManageNewPwdTextChange();
            ManagePasswordMatch(false);
            m_bFrameDirty = true;
        }

        void pwd_ConfirmPwd_TxtChanged(object sender, RoutedEventArgs e)
        {
            ManageConfirmPwdTextChange();
            ManagePasswordMatch(false);
            m_bFrameDirty = true;
        }

        /// <summary>
        /// Any non-empty password enables Continue for an existing user; the length rules apply
        /// only to new accounts.
        /// </summary>
        void pwd_UsrPwd_TxtChanged(object sender, RoutedEventArgs e)
        {
            if (pwd_extUsrPwd.Password != "")
            {
                ManageControlVisibility(VisibilityF.EXT_PWD_READY);
            }
            else
            {
                ManageControlVisibility(VisibilityF.EXT_PWD_NOTREADY);
            }
            m_bFrameDirty = true;
        }
        /// <summary>
        /// Actions understood by ManageControlVisibility. A value that has no case there leaves the
        /// controls as they are.
        /// </summary>
        enum VisibilityF { EXT_PWD_READY, EXT_PWD_NOTREADY, NEW_PWD_READY, NEW_PWD_NOTREADY, CONF_PWD_READY, CONF_PWD_NOTREADY, SET_USR_LOGGEDIN, SET_NEWUSR_VIS, SET_EXISTINGUSR_VIS, SET_PWD_ERR, NEW_PWD_NOTMATCH, NEW_PWD_MATCH, NEW_PWD_WRONGRULE, NEW_PWD_RIGHTRULE, NEWU_REDY_TO_CONTINUE, NEWU_DO_NOT_CONTINUE, FORGET_PWD_CLK, SET_USR_UNKNOWN, INVALID_EMAIL_ENTERED, CLEAR_INVALID_EMAIL_ENTERED_STATE };

        /// <summary>
        /// Applies one named change to the controls. Several cases call helpers that call this
        /// method again; for example, NEWU_DO_NOT_CONTINUE goes through ShowPasswordRulesError to
        /// NEW_PWD_WRONGRULE.
        /// </summary>
        private void ManageControlVisibility(VisibilityF eVis)
        {
            switch (eVis)
            {
                case VisibilityF.EXT_PWD_READY:
                    btn_Continue.IsEnabled = true;
                    break;

                case VisibilityF.EXT_PWD_NOTREADY:
                    btn_Continue.IsEnabled = false;
                    break;

                case VisibilityF.NEW_PWD_READY:
                    pwd_NewConfirm.IsEnabled = true;
                    break;
                case VisibilityF.CONF_PWD_READY:
                    txt_FirstName.IsEnabled = true;
                    txt_LastName.IsEnabled = true;
                    chk_ShallSync_newusr.IsEnabled = true;
                    lbl_UsrAgreement_Copy.Foreground = new SolidColorBrush(Colors.DarkSlateGray);
                    break;

                // The name fields are disabled only while both are still empty, so names already
                // typed stay editable if a password is later shortened.
                case VisibilityF.NEW_PWD_NOTREADY:
                    btn_Continue.IsEnabled = false;
                    if ((txt_FirstName.Text == "") && (txt_LastName.Text == ""))
                    {
                        txt_FirstName.IsEnabled = false;
                        txt_LastName.IsEnabled = false;
                        chk_ShallSync_newusr.IsEnabled = false;
                        lbl_UsrAgreement_Copy.Foreground = new SolidColorBrush(Colors.LightGray);
                    }
                    // The confirm box is disabled only while it is empty, so text already in it
                    // can still be corrected.
                    if (pwd_NewConfirm.Password == "")
                    {
                        pwd_NewConfirm.IsEnabled = false;
                    }
                    break;
                case VisibilityF.CONF_PWD_NOTREADY:
                    btn_Continue.IsEnabled = false;
                    if ((txt_FirstName.Text == "") && (txt_LastName.Text == ""))
                    {
                        txt_FirstName.IsEnabled = false;
                        txt_LastName.IsEnabled = false;
                        chk_ShallSync_newusr.IsEnabled = false;
                        lbl_UsrAgreement_Copy.Foreground = new SolidColorBrush(Colors.LightGray);
                    }
                    break;
                case VisibilityF.NEW_PWD_NOTMATCH:
                    lbl_errorNewPwdNoMatch.Visibility = Visibility.Visible;
                    lbl_forgetPwd.Visibility = Visibility.Hidden;
                    lbl_errorWrongRules.Visibility = Visibility.Hidden;
                    btn_Continue.IsEnabled = false;
                    break;
                case VisibilityF.NEW_PWD_WRONGRULE:
                    lbl_errorWrongRules.Visibility = Visibility.Visible;
                    lbl_errorNewPwdNoMatch.Visibility = Visibility.Hidden;
                    break;
                case VisibilityF.NEW_PWD_MATCH:
                    lbl_errorNewPwdNoMatch.Visibility = Visibility.Hidden;
                    lbl_errorWrongRules.Visibility = Visibility.Hidden;
                    lbl_forgetPwd.Visibility = Visibility.Hidden;
                    break;

                case VisibilityF.NEWU_REDY_TO_CONTINUE:
                    ManageNewUContinueButton(true);
                    break;

                case VisibilityF.NEWU_DO_NOT_CONTINUE:
                    ManageNewUContinueButton(false);
                    ShowPasswordRulesError(true);
                    break;

                // Returns to the email-only view and clears every password and name field, so
                // nothing typed for one email carries over to another.
                case VisibilityF.SET_USR_UNKNOWN:
                    cnvs_ExtUsrLogin.Visibility = Visibility.Hidden;
                    cnvs_CreateUsr.Visibility = Visibility.Hidden;
                    pwd_NewPwd.Password = "";
                    pwd_NewConfirm.Password = "";
                    txt_LastName.Text = "";
                    txt_FirstName.Text = "";
                    pwd_extUsrPwd.Password = "";
                    btn_Continue.IsEnabled = false;
                    txt_LoginEmail.Focus();
                    break;
                case VisibilityF.INVALID_EMAIL_ENTERED:
                    label_EmailId.Visibility = Visibility.Hidden;
                    label_Invalid_EmailId.Visibility = Visibility.Visible;
                    txt_LoginEmail.Focus();
                    break;
                case VisibilityF.CLEAR_INVALID_EMAIL_ENTERED_STATE:
                    label_EmailId.Visibility = Visibility.Visible;
                    label_Invalid_EmailId.Visibility = Visibility.Hidden;
                    break;
                // A fresh new-user form where only the new-password box is enabled. The confirm
                // box, the names and the sync checkbox open up as ManageNewPwdTextChange and
                // ManageConfirmPwdTextChange see valid lengths.
                case VisibilityF.SET_NEWUSR_VIS:
                    cnvs_ExtUsrLogin.Visibility = Visibility.Hidden;
                    cnvs_CreateUsr.Visibility = Visibility.Visible;
                    lbl_forgetPwd.Visibility = Visibility.Hidden;
                    pwd_NewPwd.Password = "";
                    pwd_NewPwd.Focus();
                    pwd_NewConfirm.Password = "";
                    txt_LastName.Text = "";
                    txt_FirstName.Text = "";
                    pwd_NewConfirm.IsEnabled = false;
                    txt_FirstName.IsEnabled = false;
                    txt_LastName.IsEnabled = false;
                    chk_ShallSync_newusr.IsEnabled = false;
                    lbl_UsrAgreement_Copy.Foreground = new SolidColorBrush(Colors.LightGray);
                    btn_Continue.IsEnabled = false;
                    lbl_errorNewPwdNoMatch.Visibility = Visibility.Hidden;
                    lbl_errorWrongRules.Visibility = Visibility.Hidden;

                    TraceMessage.Info("SET_NEWUSR_VIS");
                    break;

                // Shown after a successful login: the existing-user canvas with Continue enabled,
                // so the next click can skip login if nothing changes.
                case VisibilityF.SET_USR_LOGGEDIN:
                    cnvs_ExtUsrLogin.Visibility = Visibility.Visible;
                    cnvs_CreateUsr.Visibility = Visibility.Hidden;
                    lbl_forgetPwd.Visibility = Visibility.Visible;
                    btn_Continue.IsEnabled = true;
                    lbl_errorNewPwdNoMatch.Visibility = Visibility.Hidden;
                    lbl_errorWrongRules.Visibility = Visibility.Hidden;
                    ManageForgetPasswordControls(false);
                    ManagePasswordErrorControls(false);
                    TraceMessage.Info("SET_USR_LOGGEDIN");
                    break;

                // Unlike SET_USR_LOGGEDIN, this clears the password and keeps Continue disabled
                // until pwd_UsrPwd_TxtChanged sees text.
                case VisibilityF.SET_EXISTINGUSR_VIS:
                    cnvs_ExtUsrLogin.Visibility = Visibility.Visible;
                    cnvs_CreateUsr.Visibility = Visibility.Hidden;
                    lbl_forgetPwd.Visibility = Visibility.Visible;
                    pwd_extUsrPwd.Password = "";
                    pwd_extUsrPwd.Focus();
                    btn_Continue.IsEnabled = false;
                    lbl_errorNewPwdNoMatch.Visibility = Visibility.Hidden;
                    lbl_errorWrongRules.Visibility = Visibility.Hidden;
                    ManageForgetPasswordControls(false);
                    ManagePasswordErrorControls(false);
                    TraceMessage.Info("SET_EXISTINGUSR_VIS");
                    break;

                case VisibilityF.SET_PWD_ERR:
                    ManagePasswordErrorControls(true);
                    lbl_forgetPwd.Visibility = Visibility.Hidden;
                    break;

                case VisibilityF.FORGET_PWD_CLK:
                    ManageForgetPasswordControls(true);
                    lbl_forgetPwd.Visibility = Visibility.Hidden;
                    break;

            }
        }
        #endregion
        /// <summary>
        /// Stores whether SaveOAuth may push the payments realm to core after a widget login; the
        /// argument defaults to true.
        /// </summary>
        public void CanRealmMgmtCreateRealm(bool CanUserCreateRealm = true)
        {
            RMCanCreateRealmID = CanUserCreateRealm;
        }
        #region IUSForm

        public event callBackForIppUpgrade UpgradeCallback;
        /// <summary>
        /// Callback from the IUS widget once it has OAuth credentials. The first block saves them
        /// and sets LoginStatus; if that fails, it cancels the login, reports OII_GENERAL_EXCEPTION
        /// and shows a warning, and processing continues with LoginStatus false. The second block
        /// does mode-specific realm work and then reports a final status, so a failed save is
        /// followed by a second report. The widget always gets OKForWidget back.
        /// </summary>
        private ROAHelper.IUSStatusCode SaveOAuth(Object sender, ROAHelper.Model.OAuthCredentials creds)
        {
            try
            {
                LoginStatus = mgrOps.SaveOAuth(sender, creds);
            }
            catch (Exception ex)
            {
                LoginStatus = false;
                mgrOps.CancelLogin();
                if (UpgradeCallback != null)
                {
                    UpgradeCallback(RoaStatus.OII_GENERAL_EXCEPTION);
                }
                TraceMessage.Error("Error occured during SaveOAuth. " + ex.ToString());
                ESIUtility.ShowWarningMessage("Error occured during login process. Please retry.");
            }

            try
            {
                // These are the same four no-IAM modes that get the cloud update in
                // btn_Continue_Click; any other mode only reports success or failure.
                if (m_mode == Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_NEWSTATE_NOIAM_NOSYNC ||
                        m_mode == Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_STATE_NOIAM_SYNCEXIST ||
                        m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_NEWSTATE_NOIAM_NOSYNC ||
                        m_mode == Constants.IPPLOGIN_MODE.MODE_UPGRADE_STATE_NOIAM_SYNCEXIST)
                {
                    // The grant check runs whenever a realm id exists, whether or not the login
                    // succeeded.
                    if (!string.IsNullOrEmpty(FEATURESBRIDGE.GetRealmId()))
                    {
                        ProxyToQB.CheckAndUpdateQBDTGrant();
                    }

                    if (LoginStatus)
                    {
                        if (OIIREALMMGMT.IsOIIRealmMgmtEnabled() || OIIREALMMGMT.IsRealmReclaimEnabled())
                        {
                            TraceMessage.Info("Update OII logged in date for MMA and Non-MMA ");
                            ESIUtility.updateOIILastLoginDate();
                        }
                        if (OIIREALMMGMT.IsRealmReclaimEnabled())
                        {
                            TraceMessage.Info("RealmReclaimFlowEnabled and updating further OII Track flags ");
                            ESIUtility.updateRealmReclaimFlowFacts();
                        }
                        if (OIIREALMMGMT.isReLoginEnabled())
                        {
                            OIIREALMMGMT.setReLoginState("2");
                        }
                    }

                    if (RMCanCreateRealmID)
                    {
                        ProxyToQB.TrackOIIRealmMergeEvent("MyCompanySignIn", "UpdatePaymentsRealmtoCore Triggered");

                        // A tag from SetRemindMeLoginMode wins; otherwise Helper.SourceWorkflow is
                        // used, then the OII workflow, then SIGNIN_SRC_UNKNOWN. The result is kept
                        // in the field, so later calls reuse it.
                        if(string.IsNullOrEmpty(sourcetracking))
                        {
                            string strWorkFlow = OIIREALMMGMT.GetWorkFlow();
                            if (!string.IsNullOrEmpty(Helper.SourceWorkflow))
                            {
                                sourcetracking = Helper.SourceWorkflow;
                            }
                            else
                            {
                                sourcetracking = !string.IsNullOrEmpty(strWorkFlow) ? strWorkFlow : "SIGNIN_SRC_UNKNOWN";
                            }
                        }

                        ESIUtility.updatePaymentsRealmtoCore(sourcetracking);

                        // Admin users get OII_ROA_REALM_CREATE_STARTED even when LoginStatus is
                        // false, while non-admins get the plain login result.
                        if (ProxyToQB.IsAdminUser())
                        {
                            UpgradeCallback?.Invoke(RoaStatus.OII_ROA_REALM_CREATE_STARTED);
                        }
                        else
                        {
                            if (LoginStatus)
                            {
                                UpgradeCallback?.Invoke(RoaStatus.OII_LOGIN_SUCCESSFUL);
                            }
                            else
                            {
                                UpgradeCallback?.Invoke(RoaStatus.OII_LOGIN_UNSUCCESSFUL);
                            }
                        }
                    }
                    else
                    {
                        if (LoginStatus)
                        {
                            TraceMessage.Info("Login is successfull and starting the callback");
                            UpgradeCallback?.Invoke(RoaStatus.OII_LOGIN_SUCCESSFUL);
                        }
                        else
                        {
                            TraceMessage.Info("Login is unsuccessfull and starting the callback");
                            UpgradeCallback?.Invoke(RoaStatus.OII_LOGIN_UNSUCCESSFUL);
                        }


                    }
                }
                else
                {
                    if (LoginStatus)
                    {
                        UpgradeCallback?.Invoke(RoaStatus.OII_LOGIN_SUCCESSFUL);
                    }
                    else
                    {
                        UpgradeCallback?.Invoke(RoaStatus.OII_LOGIN_UNSUCCESSFUL);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Info("Exception in SaveOAuth, Starting the callback for exception.");
                UpgradeCallback?.Invoke(RoaStatus.OII_GENERAL_EXCEPTION);
                TraceMessage.Error(ex.Message);
            }
            return ROAHelper.IUSStatusCode.OKForWidget;
        }

        /// <summary>
        /// Hooks SaveOAuth into the widget and loads it with an intent user. That user is the
        /// realm's MMA user id if there is one. Otherwise, during company creation or for a nudge
        /// user, it is the typed email, or the admin email when the box is empty, and in all other
        /// cases the typed email. The boolean passed alongside is the negation of
        /// txt_LoginEmail.IsEnabled, except that it stays false when the MMA id or the admin email
        /// is used.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ROAControl._cb += new ROAHelper.Utils.IUSHelper.DelegateLoginSuccessful(SaveOAuth);
            string iusIntentUser = txt_LoginEmail.Text;
            bool userIdEnabled = false;
            string strMMAUserId = ProxyToQB.GetMMAUserIdOfRealm();
            if (!string.IsNullOrEmpty(strMMAUserId))
            {
                iusIntentUser = strMMAUserId;
            }
            else if (FEATURESBRIDGE.OIIDuringCreateCompany() || IsNudgeUser)
            {
                if (string.IsNullOrEmpty(iusIntentUser))
                {
                    iusIntentUser = ProxyToQB.GetTheAdminEmailID();
                }
                else
                {
                    userIdEnabled = !txt_LoginEmail.IsEnabled;
                }
            }
            else
            {
                userIdEnabled = !txt_LoginEmail.IsEnabled;
            }

            ROAControl.IUSOptions = new ROAHelper.Model.IUSOptions(iusIntentUser, userIdEnabled);
            // The sign-up page is requested only when there is an intent user and the sign-up flow
            // flag is set.
            if (!string.IsNullOrEmpty(iusIntentUser) && IsSignUpflow == true)
            {
                ROAControl.IUSOptions.OpenSignUpURL = true;
            }
            ROAControl.LoadIUSWidget();
        }
        #endregion


        #region Constants

        /// <summary>
        /// Passing true enables Continue only when both names are non-blank after trimming and the
        /// two passwords match with 6 to 32 characters; matching 5-character passwords, for
        /// example, keep it disabled. Passing false always disables it.
        /// </summary>
        private void ManageNewUContinueButton(bool bShow)
        {
            if (bShow)
            {
                if ( (txt_FirstName.Text.Trim() != "")
                    && (txt_LastName.Text.Trim() != "")
                    && (pwd_NewConfirm.Password == pwd_NewPwd.Password)
                    && (pwd_NewConfirm.Password.Length >= MINPASSWORDLEN)
                    && (pwd_NewConfirm.Password.Length <= MAXPASSWORDLEN))
                {
                    btn_Continue.IsEnabled = true;
                }
                else
                {
                    btn_Continue.IsEnabled = false;
                }
            }
            else
            {
                btn_Continue.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows the rules error and returns true when either password box holds 1 to 5 characters.
        /// Empty boxes and overlong ones do not count, so a 40-character password returns false
        /// here and is caught by the length checks elsewhere. Passing false hides the label and
        /// returns false.
        /// </summary>
        private bool ShowPasswordRulesError(bool bShow)
        {
            bool bResult = false;
            if (bShow)
            {
                if (((pwd_NewConfirm.Password.Length != 0) && (pwd_NewConfirm.Password.Length < MINPASSWORDLEN))
                    || ((pwd_NewPwd.Password.Length != 0) && (pwd_NewPwd.Password.Length < MINPASSWORDLEN)))
                {
                    ManageControlVisibility(VisibilityF.NEW_PWD_WRONGRULE);
                    bResult = true;
                }
            }
            else
            {
                lbl_errorWrongRules.Visibility = Visibility.Hidden;
                bResult = false;
            }
            return bResult;
        }
        /// <summary>
        /// Showing the forgot-password canvas hides both wrong-password canvases, so only one
        /// message shows at a time. Hiding touches only its own canvas.
        /// </summary>
        private void ManageForgetPasswordControls(bool bShow)
        {
            if (bShow)
            {
                cnvs_ErrForget.Visibility = Visibility.Visible;
                cnvs_Err2PwdWrong.Visibility = Visibility.Hidden;
                cnvs_ErrPwdWrong.Visibility = Visibility.Hidden;

            }
            else
            {
                cnvs_ErrForget.Visibility = Visibility.Hidden;
            }
        }

        private void ManagePasswordErrorControls(bool bShow)
        {
            if (bShow)
            {
                // Worked example with RETRYTHRESHOLD = 2: the first failed Continue raises the
                // count to 1 and shows cnvs_ErrPwdWrong. The second raises it to 2 and shows
                // cnvs_Err2PwdWrong, which adds the skip link. This relies on btn_Continue_Click
                // incrementing the count before DispatchProcessing raises the invalid-login error.
                if (GetRetryCount() >= RETRYTHRESHOLD)
                {
                    cnvs_Err2PwdWrong.Visibility = Visibility.Visible;
                    cnvs_ErrPwdWrong.Visibility = Visibility.Hidden;
                    cnvs_ErrForget.Visibility = Visibility.Hidden;
                }
                else
                {
                    cnvs_Err2PwdWrong.Visibility = Visibility.Hidden;
                    cnvs_ErrPwdWrong.Visibility = Visibility.Visible;
                    cnvs_ErrForget.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Hiding leaves cnvs_ErrForget alone; that canvas is handled by
                // ManageForgetPasswordControls.
                cnvs_Err2PwdWrong.Visibility = Visibility.Hidden;
                cnvs_ErrPwdWrong.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region Helpers


        /// <summary>
        /// Help link: records the click, asks the URL bundle for the help address of article000696
        /// and opens it through SendToBrowser. Marking the event handled stops further routing.
        /// </summary>
        private void HandleRequestNavigate(object sender, RoutedEventArgs e)
        {
            m_ProxyQB.TrackFormObjEvent(Constants.TrackingCode.QuickBooksSetupHelpLinkClick);

            string strHelpUrl = string.Empty;
            ManagedCommon.Utils.QBURLBundleProxy.GetHelpUrl("article000696", ref strHelpUrl, "");
            SendToBrowser(strHelpUrl);
            TraceMessage.Info("Contact link clicked : ");
            e.Handled = true;
        }

        private void HandleRequestPrivacyNavigate(object sender, RoutedEventArgs e)
        {
            ESIUtility.HandleRequestUriNavigate(ESIUtility.URL_IPPLOGIN_PRIVACY);
            e.Handled = true;
        }
        /// <summary>
        /// Null and empty input return false before the pattern is built. The pattern accepts a
        /// local part of letters, digits and ._%+-, then an @, then either bracketed numeric groups
        /// or one or more labels each ending in a dot. It ends with two or more letters or one to
        /// three digits, plus an optional closing bracket. A string with no dot after the @ fails,
        /// because at least one label ending in a dot is required.
        /// </summary>
        public static bool isEmail(string inputEmail)
        {
            if (inputEmail == null || inputEmail.Length == 0)
            {
                return false;
            }
            string strRegex = @"^([a-zA-Z0-9._%+\-\.]+)@((\[[0-9]{1,3}" +
                  @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))" +
                  @"([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$";
            Regex re = new Regex(strRegex);

            return re.IsMatch(inputEmail);
        }
        /// <summary>
        /// Any edit to the email returns to the email-only view, which clears the passwords and
        /// names. A login that already succeeded is cancelled in the shared manager, and the frame
        /// is marked dirty so the next Continue logs in again.
        /// </summary>
        private void txt_LoginEmail_TxtChanged(object sender, EventArgs e)
        {
            ManageControlVisibility(VisibilityF.CLEAR_INVALID_EMAIL_ENTERED_STATE);
            // DYNAMIC CAPTURE OF EMAIL
            ManageControlVisibility(VisibilityF.SET_USR_UNKNOWN);
            //Adding the LoginStatus check, otherwise the cc will get hung and will not respond after user clicks skip
            if ((LoginStatus == true))
            {
                this.mgrOps.CancelLogin();
            }
            m_bFrameDirty = true;
        }

        /// <summary>
        /// Compares the two new-password boxes only when both have text. A mismatch is shown only
        /// when bShowError is true, which only the lost-focus handlers pass, so typing does not
        /// flash the error. A match hides the errors and then enables or disables Continue by
        /// length. The closing calls re-run the per-box length checks, and either one disables
        /// Continue if its box is out of range.
        /// </summary>
        private void ManagePasswordMatch(bool bShowError)
        {

            if ((pwd_NewConfirm.Password.Length > 0) && (pwd_NewPwd.Password.Length > 0))
            {
                if (pwd_NewConfirm.Password != pwd_NewPwd.Password)
                {
                    if (bShowError)
                        ManageControlVisibility(VisibilityF.NEW_PWD_NOTMATCH);
                }
                else
                {
                    ManageControlVisibility(VisibilityF.NEW_PWD_MATCH);
                    if ((pwd_NewConfirm.Password.Length >= MINPASSWORDLEN) && (pwd_NewConfirm.Password.Length <= MAXPASSWORDLEN))
                    {
                        ManageControlVisibility(VisibilityF.NEWU_REDY_TO_CONTINUE);
                    }
                    else
                    {
                        ManageControlVisibility(VisibilityF.NEWU_DO_NOT_CONTINUE);
                    }
                }
            }
            else
            {
                ManageControlVisibility(VisibilityF.NEW_PWD_MATCH);
            }
            ManageConfirmPwdTextChange();
            ManageNewPwdTextChange();
        }

        /// <summary>
        /// Rules are checked before the match. A 4-character password, for example, shows the rules
        /// error and skips the match check, so only one error shows at a time.
        /// </summary>
        private void pwd_NewPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (pwd_NewPwd.Password.Length > 0)
            {
                pwd_newuser_watermarktxt.Visibility = Visibility.Hidden;
            }

            if (ShowPasswordRulesError(true) == false)
            {
                ManagePasswordMatch(true);
            }
        }

        private void pwd_NewConfirm_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ShowPasswordRulesError(true) == false)
            {
                ManagePasswordMatch(true);
            }
        }
        /// <summary>
        /// A confirm box holding 6 to 32 characters enables the name fields and the new-user sync
        /// checkbox; otherwise Continue is disabled.
        /// </summary>
        private void ManageConfirmPwdTextChange()
        {
            //if both fine
            if (pwd_NewConfirm.Password.Length >= MINPASSWORDLEN && pwd_NewConfirm.Password.Length <= MAXPASSWORDLEN)
            {
                ManageControlVisibility(VisibilityF.CONF_PWD_READY);
            }
            else
                ManageControlVisibility(VisibilityF.CONF_PWD_NOTREADY);

        }
        /// <summary>
        /// A new-password box holding 6 to 32 characters enables the confirm box. Because of this
        /// chain, the new password, then the confirmation, then the names must be filled in that
        /// order.
        /// </summary>
        private void ManageNewPwdTextChange()
        {
            //if both fine
            if (pwd_NewPwd.Password.Length >= MINPASSWORDLEN && pwd_NewPwd.Password.Length <= MAXPASSWORDLEN)
            {
                ManageControlVisibility(VisibilityF.NEW_PWD_READY);
            }
            else
                ManageControlVisibility(VisibilityF.NEW_PWD_NOTREADY);
        }

        /// <summary>
        /// Re-runs both length checks, so Continue stays disabled if either password is out of
        /// range when a name field loses focus.
        /// </summary>
        private void txt_Name_LostFocus(object sender, RoutedEventArgs e)
        {
            ManageConfirmPwdTextChange();
            ManageNewPwdTextChange();

        }

        /// <summary>
        /// Changing a sync choice marks the frame dirty. The next Continue then logs in again and
        /// recomputes IsStartSyncChecked instead of skipping login.
        /// </summary>
        private void chk_ShallSync_Copy_Click(object sender, RoutedEventArgs e)
        {
            m_bFrameDirty = true;
        }

        private void chk_ShallSync_Click(object sender, RoutedEventArgs e)
        {
            m_bFrameDirty = true;
        }

        private void OnEmailWaterMarkMouseDown(object sender, MouseButtonEventArgs e)
        {
            txt_LoginEmail.Focus();
        }

        private void OnFirstNameWaterMarkMouseDown(object sender, MouseButtonEventArgs e)
        {
            txt_FirstName.Focus();
        }

        private void OnLastNameWaterMarkMouseDown(object sender, MouseButtonEventArgs e)
        {
            txt_LastName.Focus();
        }

        private void OnPwdWaterMarkMouseDown(object sender, MouseButtonEventArgs e)
        {
            pwd_NewPwd.Focus();
        }

        private void pwd_extUsrPwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }
       
        /// <summary>
        /// Selects an existing password on focus, so typing replaces it instead of appending to it.
        /// </summary>
        private void pwd_NewPwd_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(pwd_NewPwd.Password))
            {
                pwd_NewPwd.SelectAll();
            }
        }

        private void pwd_NewConfirm_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(pwd_NewConfirm.Password))
            {
                pwd_NewConfirm.SelectAll();
            }
        }

        private void pwd_extUsrPwd_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(pwd_extUsrPwd.Password))
            {
                pwd_extUsrPwd.SelectAll();
            }
        }

        /// <summary>
        /// Enter, when the box has text, raises Click on the Next button and so runs the same check
        /// as a mouse click. The key is marked handled so it goes no further.
        /// </summary>
        private void OnKeyDownEmailTxtBox(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && txt_LoginEmail.Text.Length > 0)
            {
                btn_Next.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        #region OII
        /// <summary>
        /// Prefills the email with the address recorded at install time, when there is one; the
        /// assignment runs txt_LoginEmail_TxtChanged. Errors are traced, and the box is left
        /// unchanged.
        /// </summary>
        private void SetIAMUserFilledByInstaller()
        {
            try
            {
                string user = QBIdentityManager.GetQBInstalledEmailId();

                if (!string.IsNullOrEmpty(user))
                {
                    this.txt_LoginEmail.Text = user;
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Error(ex.Message);
            }
        }
        #endregion

        public void SetSignUpworkflow(bool IsSignupWorkflow)
        {
            IsSignUpflow = IsSignupWorkflow;
        }

        /// <summary>
        /// Reloads the widget with a fresh intent user, chosen as in UserControl_Loaded but without
        /// the MMA lookup. A guest user id, when given and a realm id exists, replaces the intent
        /// user. The widget state is set back to Initializing before the load, and SaveOAuth is not
        /// registered again here.
        /// </summary>
        public void ReloadIUSWidget(string guestUserIDForRFA="")
        {
            string iusIntentUser = txt_LoginEmail.Text;
            bool userIdEnabled = false;
           
            if (FEATURESBRIDGE.OIIDuringCreateCompany()|| IsNudgeUser)
            {
                if (string.IsNullOrEmpty(iusIntentUser))
                {
                    iusIntentUser = ProxyToQB.GetTheAdminEmailID();
                }
                else
                {
                    userIdEnabled = !txt_LoginEmail.IsEnabled;
                }
            }
            else
            {
                userIdEnabled = !txt_LoginEmail.IsEnabled;
            }

            if (string.IsNullOrEmpty(guestUserIDForRFA)==false && string.IsNullOrEmpty(FEATURESBRIDGE.GetRealmId())==false)
                iusIntentUser = guestUserIDForRFA;

            ROAControl.IUSOptions = new ROAHelper.Model.IUSOptions(iusIntentUser, userIdEnabled);
            if (!string.IsNullOrEmpty(iusIntentUser) && IsSignUpflow == true)
            {
                ROAControl.IUSOptions.OpenSignUpURL = true;
            }
            ROAControl.IUSState = ROAHelper.Utils.IUSWidgetState.Initializing;
            ROAControl.LoadIUSWidget();
        }
        #endregion

        #region Additional APIs

        /// <summary>
        /// Disposes the widget control; the host calls this when its window closes.
        /// </summary>
        public void window_Closing()
        {
            ROAControl.Dispose();
        }
        #endregion

        #region On Boarding Service
        /// <summary>
        /// Builds a merchant order on the UI thread from company data, the email box and the name
        /// fields, then runs the service call on a BackgroundWorker. currentEmailId and
        /// realmIdForUpgradeCompany are set before RunWorkerAsync, because
        /// FindAndCreateMerchantAccount reads them on the worker thread. The completion handler
        /// then records whether the company was boarded.
        /// </summary>
        private void CallServiceForMerchantOrder()
        {
            CDM.MerchantOrder companyMerchantOrder = new CDM.MerchantOrder();
            var ownerFirstName = string.Empty;
            var ownerLastName = string.Empty;
            //create an object for MerchantOrder for this company and then pass that as input param to below function 
            CDM.MerchantOrder merchantOrderToBeCreated = new CDM.MerchantOrder();
            if (!string.IsNullOrEmpty(realmIdForUpgradeCompany))
            {
                merchantOrderToBeCreated.RealmId = realmIdForUpgradeCompany;
            }
            currentEmailId = GetCurrentEmailid();
            ownerFirstName = GetFirstName();
            // The owner's first name falls back from the text box to the identity manager and then
            // to DEFAULTOWNERFIRSTNAME; an empty box with an empty identity name gives the
            // default. The last name follows the same chain.
            if (string.IsNullOrEmpty(ownerFirstName))
            {
                ownerFirstName = QBIdentityManager.Instance.GetFirstName();
            }
            if (string.IsNullOrEmpty(ownerFirstName))
            {
                ownerFirstName = DEFAULTOWNERFIRSTNAME;
            }
            ownerLastName = GetLastName();
            if (string.IsNullOrEmpty(ownerLastName))
            {
                ownerLastName = QBIdentityManager.Instance.GetLastName();
            }
            if (string.IsNullOrEmpty(ownerLastName))
            {
                ownerLastName = DEFAULTOWNERLASTNAME;
            }
            merchantOrderToBeCreated.AttachUserTypeSpecified = true;
            merchantOrderToBeCreated.AttachUserType = CDM.AttachUserType.Upgrador;
            merchantOrderToBeCreated.ApplicationChannel = CDM.ApplicationChannelTypeEnum.QBDESKTOP;
            merchantOrderToBeCreated.Locale = LOCALEENUS;
            merchantOrderToBeCreated.BusinessInfo = new CDM.BusinessInfo();
            // The company name fills both the DBA and the legal name.
            merchantOrderToBeCreated.BusinessInfo.DBA = new string(QBInformation.GetCurrentCompanyName().ToCharArray());
            merchantOrderToBeCreated.BusinessInfo.LegalName = new string(QBInformation.GetCurrentCompanyName().ToCharArray());
            string industryName = m_ProxyQB.GetIndustryName();
            if (!string.IsNullOrEmpty(industryName))
            {
                merchantOrderToBeCreated.BusinessInfo.IndustryName = new string(industryName.ToCharArray());
            }
            string qbCompanyType = m_ProxyQB.GetCompanyType();
            string mappedOwnershipType = string.Empty;
            if (!string.IsNullOrEmpty(qbCompanyType))
            {
                mappedOwnershipType = GetMappedCompanyType(qbCompanyType);
                merchantOrderToBeCreated.BusinessInfo.OwnershipType = mappedOwnershipType;
            }
            //add Physical address as ##^##^##^##^##
            merchantOrderToBeCreated.BusinessInfo.BusinessAddress = new CDM.PhysicalAddress();
            string physicalAddress = m_ProxyQB.GetLegalAddress();
            if (!string.IsNullOrEmpty(physicalAddress))
            {
                string[] splittedString = physicalAddress.Split('^');
                if (splittedString.Length == 5)
                {
                    if (!string.IsNullOrEmpty(splittedString[0]))
                    {
                        merchantOrderToBeCreated.BusinessInfo.BusinessAddress.Line1 = new string(splittedString[0].ToCharArray());
                    }
                    if (!string.IsNullOrEmpty(splittedString[1]))
                    {
                        merchantOrderToBeCreated.BusinessInfo.BusinessAddress.Line2 = new string(splittedString[1].ToCharArray());
                    }
                    if (!string.IsNullOrEmpty(splittedString[2]))
                    {
                        merchantOrderToBeCreated.BusinessInfo.BusinessAddress.City = new string(splittedString[2].ToCharArray());
                    }
                    if (!string.IsNullOrEmpty(splittedString[3]))
                    {
                        merchantOrderToBeCreated.BusinessInfo.BusinessAddress.CountrySubDivisionCode = new string(splittedString[3].ToCharArray());
                    }
                    if (!string.IsNullOrEmpty(splittedString[4]))
                    {
                        merchantOrderToBeCreated.BusinessInfo.BusinessAddress.PostalCode = new string(splittedString[4].ToCharArray());
                    }
                }
            }
            merchantOrderToBeCreated.BusinessInfo.BusinessEmail = new CDM.EmailAddress();
            // GetCurrentEmailid is called again here, and it yields an empty address when the
            // email box does not pass isEmail.
            merchantOrderToBeCreated.BusinessInfo.BusinessEmail.Address = new string(GetCurrentEmailid().ToCharArray());
            merchantOrderToBeCreated.BusinessInfo.BusinessPhone = new CDM.TelephoneNumber();
            string phoneNumber = m_ProxyQB.GetPhoneNumber();
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                merchantOrderToBeCreated.BusinessInfo.BusinessPhone.FreeFormNumber = new string( phoneNumber.ToCharArray());
            }
            //fill in BO
            merchantOrderToBeCreated.BusinessInfo.BusinessOwner = new List<CDM.BusinessOwner>();
            CDM.BusinessOwner businessOwner = new CDM.BusinessOwner();
            businessOwner.FirstName = ownerFirstName;
            businessOwner.LastName = ownerLastName;
            merchantOrderToBeCreated.BusinessInfo.BusinessOwner.Add(businessOwner);
            string autoLoginToken = string.Empty;
            //Offload the Service call to background thread
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += delegate (object s, DoWorkEventArgs args)
            {
                companyMerchantOrder = FindAndCreateMerchantAccount(merchantOrderToBeCreated, out autoLoginToken);
            };
            // RunWorkerCompleted is raised through the synchronization context captured by
            // RunWorkerAsync, so under the WPF dispatcher this handler runs on the UI thread.
            backgroundWorker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
            {
                ProxyToQB qbProxy = new ProxyToQB();
                // The company counts as boarded only for an order with status ACCEPT and a
                // non-empty Id. If DoWork threw, companyMerchantOrder still holds the order
                // created at the top of the method, and it is judged by the same test.
                if ((companyMerchantOrder != null) && (companyMerchantOrder.Status == CDM.DecisionEnum.ACCEPT) && (string.IsNullOrEmpty(companyMerchantOrder.Id) == false) && companyMerchantOrder.Id != "")
                {
                    qbProxy.SetPaafStatusFromESI(PAAFBOARDED);
                    short bIPNPaymentEnabled = 1;
                    qbProxy.SetIPNPaymentInfoFromESI(bIPNPaymentEnabled);
                    m_ProxyQB.SetIpnEmail(companyMerchantOrder.BusinessInfo.BusinessEmail.Address);
                    //Save the AutoLoginToken obtained above in IPP
                    try
                    {
                        // Stores the auto-login token: GetCredentialsAccess returns an index in
                        // nValue, and that index is used to turn auto-login on and to set the
                        // token as the default credentials. Any failure here is ignored, and the
                        // merchant order id is still saved below.
                        var tmAuthInfo = new NAAUTHTOOLLib.AuthInfo();
                        tmAuthInfo.RootID = companyMerchantOrder.RealmId;
                        var objAccessCredentials = new NAAUTHTOOLLib.AccessCredentials();
                        int nValue;
                        NAAUTHTOOLLib.CredentialsInfo credentialAccess = objAccessCredentials.GetCredentialsAccess(out nValue);
                        credentialAccess.set_AutoLoginStatus(nValue, true);
                        credentialAccess[nValue] = true;
                        credentialAccess.set_DefaultCredentials(nValue, autoLoginToken);
                    }
                    catch (Exception)
                    {
                    }
                    qbProxy.SetMerchantOrderID(companyMerchantOrder.Id);
                    // The new order's realm is set for setup only when no realm id was known
                    // before the order was placed.
                    if (string.IsNullOrEmpty(realmIdForUpgradeCompany) == true)
                    {
                        QBInformation.SetRealmToBeUsedForSetup(companyMerchantOrder.RealmId);
                    }
                    m_ProxyQB.PAAFEventTracker(PAAFEvents.PAAFUpgraderBoarded);
                }
                else
                {
                    qbProxy.SetPaafStatusFromESI(PAAFNOTBOARDED);
                    m_ProxyQB.PAAFEventTracker(PAAFEvents.PAAFUpgraderNotBoarded);
                }
            };
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Creates a merchant order only when the consumer loads, Recommend approves the realm and
        /// email, and findAccounts returns a non-null empty list. Each nested call has its own
        /// empty catch, so any failure ends the method with the order created at the top. If
        /// CreateMerchantOrder returns null, null is returned and no token is fetched.
        /// autoLoginToken stays empty unless an order was created.
        /// </summary>
        private OnBoardingServiceAccess.CDM.MerchantOrder FindAndCreateMerchantAccount(OnBoardingServiceAccess.CDM.MerchantOrder merchantOrderToBeCreated, out string autoLoginToken)
        {
            CDM.MerchantOrder newMerchantOrder = new CDM.MerchantOrder();
            autoLoginToken = string.Empty;
            try
            {
                // The consumer is loaded again on every call; a failed load leaves the field as it
                // was.
                LoadOnBoardingServiceAccessConsumerObject();

                if (_onBoardingServiceAccessCons != null)
                {
                    try
                    {
                        //Call Recommend. Provide RealmId and User email id. Output will be a bool.
                        if (_onBoardingServiceAccessCons.Recommend(realmIdForUpgradeCompany, currentEmailId))
                        {
                            try
                            {
                                //This API might also throw exception
                                List<CDM.MasterAccount> searchAccountResult = _onBoardingServiceAccessCons.findAccounts();
                                // Any account already found means no new order is created, and the
                                // method returns its initial order.
                                if (searchAccountResult != null && searchAccountResult.Count == 0)
                                {
                                    //found no merchant order that matches base on the given search params. Create a new merchant order.
                                    try
                                    {
                                        newMerchantOrder = _onBoardingServiceAccessCons.CreateMerchantOrder(merchantOrderToBeCreated);
                                        if (newMerchantOrder != null)
                                        {
                                            autoLoginToken = _onBoardingServiceAccessCons.GetAutoLogin(newMerchantOrder.RealmId);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return newMerchantOrder;
        }
        /// <summary>
        /// Loads OnBoardingServiceAccessImpl.dll from the folder of the executing assembly, finds
        /// the consumer type by name and invokes its GetInstanceForNewCompany through reflection,
        /// keeping the result as the consumer interface. Any failure, such as a missing file or
        /// type, is traced, and the field keeps its previous value.
        /// </summary>
        private void LoadOnBoardingServiceAccessConsumerObject()
        {
            try
            {
                string ownerDLLPath = Assembly.GetExecutingAssembly().Location;
                TraceMessage.Info("IPP dll location - " + ownerDLLPath);
                string ownerDLLDirectory = Directory.GetParent(ownerDLLPath).FullName;
                Assembly onBoardingImplAssembly = Assembly.LoadFrom(Path.Combine(
                    ownerDLLDirectory, "OnBoardingServiceAccessImpl.dll"));

                TraceMessage.Info("PaaF onboarding service access dll location - " + onBoardingImplAssembly.Location);

                var consumerImplType = onBoardingImplAssembly.GetType("OnBoardingServiceAccess.Consumer.OnBoardingServiceAccessConsumerImpl");
                object consumerImplObject = consumerImplType.GetMethod("GetInstanceForNewCompany").Invoke(new object(), new object[] { });
                if (consumerImplObject != null)
                {
                    _onBoardingServiceAccessCons = (IOnBoardingServiceAccessConsumer)consumerImplObject;
                }
            }
            catch (Exception e)
            {
                TraceMessage.Error("Unable to load OnBoardingServiceAccessImpl.dll -  " + e.ToString());
            }
        }

        /// <summary>
        /// Maps a company type text to an ownership name. Both LLC forms give Limited Liability
        /// Corp and both corporation forms give Corporation, while Other / None and any
        /// unrecognised text give Sole Proprietorship. Empty types never reach here, because the
        /// caller skips them.
        /// </summary>
        private string GetMappedCompanyType(string originalCompanyType)
        {
            string mappedOwnershipType = string.Empty;
            switch (originalCompanyType)
            {
                case CompanyType_SoleProprietor:
                    mappedOwnershipType = OWNERSHIPTYPE_SOLEPROPRIETORSHIP;
                    break;
                case CompanyType_PartnershiporLLP:
                    mappedOwnershipType = OWNERSHIPTYPE_PARTNERSHIP;
                    break;
                case CompanyType_LLCSingleMemberForm1040:
                    mappedOwnershipType = OWNERSHIPTYPE_LLC;
                    break;
                case CompanyType_LLCMultiMemberForm1065:
                    mappedOwnershipType = OWNERSHIPTYPE_LLC;
                    break;
                case CompanyType_Corporation:
                    mappedOwnershipType = OWNERSHIPTYPE_CORPORATION;
                    break;
                case CompanyType_SCorporation:
                    mappedOwnershipType = OWNERSHIPTYPE_CORPORATION;
                    break;
                case CompanyType_NonProfit:
                    mappedOwnershipType = OWNERSHIPTYPE_NONPROFIT;
                    break;
                case CompanyType_Other:
                    //mapping this to Sole proprietor
                    mappedOwnershipType = OWNERSHIPTYPE_SOLEPROPRIETORSHIP;
                    break;
                default:
                    mappedOwnershipType = OWNERSHIPTYPE_SOLEPROPRIETORSHIP;
                    break;
            }
            return mappedOwnershipType;
        }

        #endregion

    }
}
