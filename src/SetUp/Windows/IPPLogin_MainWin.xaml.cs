/*
 * Runs a setup screen where a user signs in to an existing online account or creates a new one,
 * then moves the host wizard on through the BackScreenNavigation and NextScreenNavigation events.
 * Email entry goes through btnNext_Click to DispatchProcessing, which first pings service health,
 * then looks the user up and opens either the existing-user panel or the new-user panel; Continue
 * calls DispatchProcessing again to log in or register. Network and service failures fall back to
 * a retry-or-skip dialog whose Retry re-enters DispatchProcessing. ManageControlVisibility is the
 * one place that shows, hides and enables controls, and the text and password handlers feed it. An
 * embedded sign-in widget (ROAControl) is a second path whose credentials arrive through
 * SaveOAuth, while Skip and the remind-me combo box cancel the login and record a deferral in
 * loginDeferredFor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SetUp.Windows
{
    /// <summary>
    /// Interaction logic for IPPLogin_MainWin.xaml
    /// </summary>
    public partial class IPPLogin : System.Windows.Controls.UserControl
    {
        #region private variables

        /// <summary>
        /// Company file handed to GetSynUserName by SetUserNameAndDisable; it has to be assigned
        /// before SetDisplayMode is called with a sync-exist mode, since that lookup reads it
        /// straight away (null until set).
        /// </summary>
        public string strCompanyFile;

        /// <summary>
        /// Created in the constructor and used for every usage-tracking string, for help commands
        /// run through ExecQBCommand, and for the OIIDuringCreateCompany check that decides whether
        /// the remind-me combo box or the Skip button is shown.
        /// </summary>
        private SetUp.Utils.ProxyToQB m_ProxyQB;

        /// <summary>
        /// New passwords count as valid only with lengths 6 through 32 inclusive;
        /// ManageNewUCombobox, ManagePasswordMatch, ManageConfirmPwdTextChange and
        /// ManageNewPwdTextChange all compare against these two bounds, while
        /// ShowPasswordRulesError checks only the lower one.
        /// </summary>
        private const int MAXPASSWORDLEN = 32;
        private const int MINPASSWORDLEN = 6;
        /// <summary>
        /// ManagePasswordErrorControls shows the second wrong-password panel once the retry count
        /// is 2 or more, and the first panel below that.
        /// </summary>
        private const int RETRYTHRESHOLD = 2;

#pragma warning disable CS0618
        private SetUp.Utils.Constants.IPPLOGIN_MODE m_mode = SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_NEW_COMPANY;
#pragma warning restore CS0618
        /// <summary>
        /// Backing field for LoginStatus; write through the property so that a successful login
        /// also resets the retry count.
        /// </summary>
        private bool m_bLoginStatus = false;
        /// <summary>
        /// Static, so one count is shared by every instance of this control. Each Continue that
        /// does not take the skip path adds one before logging in; a successful login (LoginStatus
        /// = true) and each user lookup in CheckUserExists set it back to 0.
        /// </summary>
        private static int m_nRetryCount;

        /// <summary>
        /// Singleton instance: login, user lookup, account creation and token saving all go through
        /// the same object that any other caller of IPPinstance sees, so CancelLogin here acts on
        /// that shared object.
        /// </summary>
        SetUp.IPPAPIs.IPPOperationMgr mgrOps = SetUp.IPPAPIs.IPPOperationMgr.IPPinstance;

        private UserFactor m_UserState = UserFactor.USR_UKNOWN;
        /// <summary>
        /// True whenever an email or password field has changed since the last Continue. It starts
        /// true, so the first Continue can never take the skip path in CanSkipLogin.
        /// </summary>
        private bool m_bFrameDirty = true;     

        private bool m_IsNewUser = false;
        /// <summary>
        /// Set only by CheckIPPStatus: NOTREADY just before the health ping and READY if the ping
        /// succeeds. While it is not READY, an unknown user state makes DispatchProcessing ping
        /// instead of looking the user up.
        /// </summary>
        private IPPStates m_IPPCurState = IPPStates.IPP_NOT_CHECKED;
        public static bool OIINonAdminSkip = false;
        private bool _IsSetUpFileForOthersFlow = false;

        /// <summary>
        /// One stopwatch is reused for the timed service calls; each timed method resets and
        /// restarts it first, so only the latest call's ticks and milliseconds are logged.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Prefix put in front of every tracking string this control sends, such as "ESI :
        /// ESISkipStep".
        /// </summary>
        private string CURRENT_TRACKING_WINDOW = "ESI";

        /// <summary>
        /// Which panel the user is on: UNKNOWN until CheckUserExists finds the email (EXIST) or
        /// finds a well-formed email that is not registered (NEW). DispatchProcessing branches on
        /// it, and btnNext_Click sets it back to UNKNOWN.
        /// </summary>
        private enum UserFactor
        {
            USR_UKNOWN = 0,
            USR_NEW = USR_UKNOWN + 1,
            USR_EXIST = USR_NEW + 1
        }

        /// <summary>
        /// Result of the service health ping kept between calls, so that once the service is READY
        /// later unknown-user dispatches go straight to the user lookup.
        /// </summary>
        private enum IPPStates
        {
            IPP_NOT_CHECKED = 0,
            IPP_READY = IPP_NOT_CHECKED + 1,
            IPP_NOTREADY = IPP_READY + 1
        }

        /// <summary>
        /// Every raise of these events in this class passes null for both sender and event args, so
        /// handlers must not rely on either.
        /// </summary>
        public delegate void btn_IPPBack_ScreenChanged(object sender, RoutedEventArgs e);
        public delegate void btn_IPPNext_ScreenChanged(object sender, RoutedEventArgs e);
        #endregion private variables
        #region Public methods
        /// <summary>
        /// Returns the last saved user ID only when it passes the isEmail pattern; a plain user
        /// name or an empty value gives "".
        /// </summary>
        public string GetCurrentEmailid()
        {
            if (!isEmail(last_saved_userid))
            {
                return "";
            }
            else
            {
                return last_saved_userid;

            }
        }
        /// <summary>
        /// Stores the email that UserControl_Loaded prefers as the widget's intended user, so it
        /// has to be called before the control loads to take effect; it also switches to the nudge
        /// mode and hides the blur overlay.
        /// </summary>
        public void SetReminderEmailIDAndMode(string emailID)
        {
            adminEmailID = emailID;
            m_mode = SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_NUDGETO_LOGIN;
            blur_effect.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Unlike GetCurrentEmailid this returns the saved ID without the email format check, and
        /// string.Empty when none has been saved.
        /// </summary>
        public string GetCurrentEmailidOrUserID()
        {
            if (!string.IsNullOrEmpty(last_saved_userid))
            {
                return last_saved_userid;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Forwards to the shared operation manager, so the credentials come from whatever login or
        /// SaveOAuth last stored there.
        /// </summary>
        public Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.OAuthCredentials GetoAuthCredentials()
        {
            return mgrOps.GetoAuthCredentials();
        }


        public string GetFirstName()
        {
            return txt_FirstName.Text;
        }

        public string GetLastName()
        {
            return txt_LastName.Text;
        }
        #endregion Public methods

        #region public properties

        /// <summary>
        /// Setting true also resets the shared retry count to 0, so the wrong-password panels start
        /// over after a success; setting false leaves the count as it is.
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
                if (m_bLoginStatus)
                {
                    UpdateRetryCount(true);
                }
            }
        }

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

        public bool IsNewUser
        {
            get
            {
                return m_IsNewUser;
            }

            set
            {
                m_IsNewUser = value;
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

        public event btn_IPPBack_ScreenChanged BackScreenNavigation;
        public event btn_IPPNext_ScreenChanged NextScreenNavigation;

        /// <summary>
        /// List bound to the remind-me combo box with DisplayMemberPath "ValueString"; it is
        /// replaced whenever the visibility handler binds the box, and the selection handler reads
        /// the Value of the chosen item.
        /// </summary>
        public List<SetUp.Utils.Helper.RemindMeToLogin> objData
        {
            get;
            set;
        }


        #endregion public properties

        #region private methods
        private int GetRetryCount()
        {
            return m_nRetryCount;
        }

        private void UpdateRetryCount(bool bToZero)
        {
            // true resets the count to 0. false adds one; the count has no upper limit, but the
            // checks only compare it against 1 and RETRYTHRESHOLD.
            m_nRetryCount = bToZero ? 0 : m_nRetryCount + 1;
        }
        #endregion 


        /// <summary>
        /// The text and password handlers are attached before SetIAMUserFilledByInstaller runs, so
        /// pre-filling the email fires txt_LoginEmail_TxtChanged, which resets both panels and
        /// marks the frame dirty. DataContext is the control itself so XAML bindings resolve
        /// against its properties.
        /// </summary>
        public IPPLogin()
        {
            m_ProxyQB = new SetUp.Utils.ProxyToQB();
            InitializeComponent();
            this.DataContext = this;

            #region create_login
            txt_LoginEmail.TextChanged += new TextChangedEventHandler(txt_LoginEmail_TxtChanged);
            #endregion

            #region New user controls
            txt_FirstName.TextChanged += new TextChangedEventHandler(txt_FirstName_TxtChanged);
            txt_LastName.TextChanged += new TextChangedEventHandler(txt_LastName_TxtChanged);
            pwd_NewPwd.PasswordChanged += new RoutedEventHandler(pwd_NewPwd_TxtChanged);
            pwd_NewConfirm.PasswordChanged += new RoutedEventHandler(pwd_ConfirmPwd_TxtChanged);
            #endregion

            pwd_extUsrPwd.PasswordChanged += new RoutedEventHandler(pwd_UsrPwd_TxtChanged);

            SetIAMUserFilledByInstaller();
        }


        /// <summary>
        /// Pre-fills the login email from the installer's identity, but only when the visibility
        /// check says the login screen is ready to show; with no stored email the box is left as it
        /// is.
        /// </summary>
        private void SetIAMUserFilledByInstaller()
        {
            try
            {
                IPPVisibilityManager ippVisibilityManager = new IPPVisibilityManager();
                ippVisibilityManager.DoSystemCheck();

                if (ippVisibilityManager.IsReadyToShowIPP())
                {
                    //Setting the email id used by the installer as the login id
                    string QBInstalledEmailId = SetUp.QIM.QBIdentityManager.GetQBInstalledEmailId();
                    // The chained assignment sets the text box first, which raises its TextChanged
                    // handler, and then copies the same value into last_saved_userid.
                    if (!string.IsNullOrEmpty(QBInstalledEmailId))
                        last_saved_userid = txt_LoginEmail.Text = QBInstalledEmailId;
                }
            }
            catch (System.Exception e)
            {
                // Any failure in the check or the lookup is only logged, and the email box keeps
                // whatever it held before.
                ManagedCommon.Utils.Tracing.TraceMessage.Error(e.Message);
            }
        }

        /// <summary>
        /// Used for the setting-up-for-others flow: resets both panels through SET_USR_UNKNOWN,
        /// cancels any login in progress and clears the email, which raises the email TextChanged
        /// handler once more.
        /// </summary>
        private void SetDefaultView()
        {
            ManageControlVisibility(VisibilityF.SET_USR_UNKNOWN);
            mgrOps.CancelLogin();
            txt_LoginEmail.Text = string.Empty;
        }

        /// <summary>
        /// When the control becomes visible this sets up the remind-me combo box or the Skip
        /// button, resets the login and loads the sign-in widget; in the for-others flow it only
        /// resets the view and returns, on hiding as well as showing.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsSetUpFileForOthersFlow)
            {
                SetDefaultView();
                return;
            }

            // NewValue is the boxed new IsVisible value, so its string equals "True" only when the
            // control has just become visible; hiding does nothing here.
            if (e.NewValue.ToString() == bool.TrueString)
            {
                // Deferred to ApplicationIdle, so the check, the binding and the widget load run
                // after pending layout and input work, not inside the visibility change itself.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (ThreadStart)delegate
                {
                    //For External Users (Non OII Admin user), the Remind me button will be hidden
                    if (m_ProxyQB.OIIDuringCreateCompany(true/* Since this is an external user, give a refshed call into the darkside*/))
                    {
                        // Reached only when OIIDuringCreateCompany returns true; when it returns
                        // false the else branch further down hides the combo box and shows Skip
                        // instead.
                        try
                        {
                            SetUp.Utils.Helper helper = new SetUp.Utils.Helper();

                            // The skip-count setting is checked first and wins over the
                            // configuration value: when it is enabled the combo box is hidden and
                            // Skip shown, whatever the list settings say.
                            if (helper.GetIsUserSkipCntEnabled())
                            {
                                /*
                                 * Bug: 260419
                                 * User Skip Count has set to true. We will once again present the Skip button to the user.
                                */
                                cmbbox_RemindMeToLogin.Visibility = Visibility.Hidden;
                                btn_Skip.Visibility = Visibility.Visible;
                            }
                            else if ((cmbbox_RemindMeToLogin.Items.Count == 0) && (cmbbox_RemindMeToLogin.Visibility == Visibility.Visible))
                            {
                                // Runs only while the combo box is empty and visible, so once
                                // items are bound, later visibility changes keep the existing
                                // list. The configuration value picks one of three outcomes: "1"
                                // binds the full drop-down list, "0" hides the box, and a missing
                                // or any other value binds the default list.
                                string ShowCmbBoxOnStartUp = ManagedConfigEngine.ConfigEngine.Instance.GetValue("CompanyfileCreate", SetUp.Utils.Helper.REMINDMELATERDATA, SetUp.Utils.Helper.REMINDMELATERCOMBOBOXENABLED);

                                if (ShowCmbBoxOnStartUp != null && ShowCmbBoxOnStartUp.CompareTo("1") == 0)
                                {
                                    /*
                                    * Bug 332843
                                    * To display dropdown predominantly, ECF parameter should be set as 1
                                    * User will have the flexibility to chose remind me to login option after work product creation because there will not be any service limitations like trial, pro, advanced trial etc.
                                    */
                                    objData = helper.GetListOfDropDown("");

                                    cmbbox_RemindMeToLogin.ItemsSource = objData;
                                    cmbbox_RemindMeToLogin.DisplayMemberPath = "ValueString";
                                    cmbbox_RemindMeToLogin.SelectedItem = true; //To be in sync with the XML file
                                    cmbbox_RemindMeToLogin.SelectedIndex = 0;
                                }
                                else if ((ShowCmbBoxOnStartUp != null) && (ShowCmbBoxOnStartUp.CompareTo("0") == 0))
                                {
                                    /*Bug 334980: 1. In OIAXCT - the ECFOnStartUp is 0, so the dropdown has to be kept hidden in OIAXCT
                                      2. In this case no matter the values present in the XML, the back button has to be repositioned
                                    */
                                    cmbbox_RemindMeToLogin.Visibility = Visibility.Hidden;
                                    // With the combo box hidden, the Back button is given a right
                                    // margin of 70 and a bottom margin of 19 so it takes the space
                                    // the box would have used.
                                    btn_Back.Margin = new Thickness(0, 0, 70, 19);
                                }
                                else
                                {
                                    /*
                                     * Changes for Darkside
                                     * Delay the activation of IPP for this much time (in days)
                                    */
                                    objData = helper.GetDefaultList();

                                    // Also used when the configuration value is null, because the
                                    // "1" and "0" checks both require a non-null string.
                                    cmbbox_RemindMeToLogin.ItemsSource = objData;
                                    cmbbox_RemindMeToLogin.DisplayMemberPath = "ValueString";
                                    cmbbox_RemindMeToLogin.SelectedItem = true; //To be in sync with the XML file
                                    cmbbox_RemindMeToLogin.SelectedIndex = 0;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Any failure while reading settings or binding the list falls back to
                            // the same layout as the skip-count case: combo box hidden, Skip
                            // shown.
                            ManagedCommon.Utils.Tracing.TraceMessage.Error("Exception while binding the RemindmeToLogin combox box, " + ex.ToString());
                            /*
                            Bug: 260419
                            User Skip Count has set to true OR Admin has set a value to delay the IPP activation for long time.
                            We will once again present the Skip button to the user.
                            */
                            cmbbox_RemindMeToLogin.Visibility = Visibility.Hidden;
                            btn_Skip.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        /*
                         Bug 638078 
                         Reset the RemindmeToLoginbox and Skip button values since when there is no internet connectivity, these parameters cannot be retrieved from the Darkside.
                         In this case, we will once again present the Skip button to the user.
                        */
                        cmbbox_RemindMeToLogin.Visibility = Visibility.Hidden;
                        btn_Skip.Visibility = Visibility.Visible;
                    }

                    // Whatever branch ran above, showing the screen discards any previous login
                    // result and cancels a login in progress before the widget loads, so the user
                    // starts signed out.
                    LoginStatus = false;
                    mgrOps.CancelLogin();

                    ROAControl.LoadIUSWidget();
                });
            }
        }

        public bool IsSetUpFileForOthersFlow
        {
            get { return _IsSetUpFileForOthersFlow; }
            set { _IsSetUpFileForOthersFlow = value; }
        }

        /// <summary>
        /// Stores the mode and adjusts the screen for it. The modes here either hide Back, lock the
        /// email box to a known user name, or both; the sync-exist variants take the name from the
        /// company file's sync user, and MODE_CATCH_ALL_STATE_IAMEXIST_NOSYNC takes the current
        /// identity user instead.
        /// </summary>
        public void SetDisplayMode(SetUp.Utils.Constants.IPPLOGIN_MODE mode)
        {
            m_mode = mode;
            switch (mode)
            {
                // Modes not listed below are still stored in m_mode but leave the controls
                // unchanged.
                default:
                    {
                        break;
                    }
                case SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_UPGRADE_STATE_NOIAM_SYNCEXIST:
                    {
                        SetUserNameAndDisable(/*set syncExist */true);
                        break;
                    }
                case SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_NEWSTATE_NOIAM_NOSYNC:
                    {
                        DisableBackBtn(/*disable*/ true);
                        break;
                    }

                case SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_STATE_NOIAM_SYNCEXIST:
                    {
                        DisableBackBtn(/*disable*/ true);
                        SetUserNameAndDisable(/*set syncExist */true);
                        break;
                    }

                case SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_CATCH_ALL_STATE_IAMEXIST_NOSYNC:
                    {
                        DisableBackBtn(/*disable*/ true);
                        SetUserNameAndDisable(/*set syncExist */false);
                        break;
                    }
                case SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_IAMEXIST_SYNCEXIST:
                    {
                        DisableBackBtn(/*disable*/ true);
                        SetUserNameAndDisable(/*set syncExist */true);
                        break;
                    }
                // These three modes leave both the Back button and the email box as they are.
                case SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_UPGRADE_NEWSTATE_NOIAM_NOSYNC:
#pragma warning disable CS0618
                case SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_NEW_COMPANY:
#pragma warning restore CS0618
                case SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_UPGRADE_STATE_IAMEXIST_NOSYNC:
                    {
                        break;
                    }
                case SetUp.Utils.Constants.IPPLOGIN_MODE.MODE_LOGIN_ONLY:
                    {
                        DisableBackBtn(/*disable*/ true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Hidden rather than collapsed, so Back keeps its layout space and the other controls do
        /// not move.
        /// </summary>
        public void DisableBackBtn(bool disable)
        {
            if (disable)
            {
                btn_Back.Visibility = Visibility.Hidden;
            }
            else
            {
                btn_Back.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Fills the email box with the looked-up user name and disables it so the user cannot sign
        /// in as someone else; when the lookup returns an empty string the box stays editable with
        /// its old text.
        /// </summary>
        private void SetUserNameAndDisable(bool syncExist)
        {
            string userName;
            if (syncExist)
            {
                userName = SetUp.IPPAPIs.IPPOperationMgr.GetSynUserName(strCompanyFile);
            }
            else
            {
                userName = SetUp.IPPAPIs.IPPOperationMgr.GetCurrentIAMUser();
            }

            if (!userName.Equals(string.Empty))
            {
                txt_LoginEmail.Text = userName;
                txt_LoginEmail.IsEnabled = false;
            }
        }

        /// <summary>
        /// Forwards the click to the host through BackScreenNavigation; with no subscriber the
        /// click does nothing.
        /// </summary>
        private void btn_Back_Click(object sender, RoutedEventArgs e)
        {
            if (BackScreenNavigation != null)
            {
                BackScreenNavigation(null, null);
            }
        }

        /// <summary>
        /// Skipping is allowed only after a successful login with no edits since the last Continue.
        /// Example: Continue logs in (LoginStatus true, dirty cleared at the end of
        /// btn_Continue_Click); the user returns and presses Continue again without typing, so this
        /// returns true and the screen just moves on.
        /// </summary>
        private bool CanSkipLogin()
        {
            /*
             * Check all login fields are clean and gone thru' atleast one pass of
             * process last time and password works.
             */
            return LoginStatus && !m_bFrameDirty;
        }

        /// <summary>
        /// Times the login call and logs its ticks and milliseconds; assigning the result to
        /// LoginStatus resets the retry count when the login succeeds.
        /// </summary>
        private bool ProcessExistingUser()
        {
            bool bStatus = false;
            stopwatch.Reset();
            stopwatch.Start();
            bStatus = mgrOps.LoginAndGetOAuthTokens(txt_LoginEmail.Text, pwd_extUsrPwd.Password);
            stopwatch.Stop();
            ManagedCommon.Utils.Tracing.TraceMessage.Info("Logging in to IPP Ticks: " + stopwatch.ElapsedTicks.ToString() + " mS: " + stopwatch.ElapsedMilliseconds.ToString());
            LoginStatus = bStatus;
            return bStatus;
        }

        /// <summary>
        /// Runs the step that fits the current UserState and turns failures into UI feedback: a bad
        /// password shows the password error panel, other service errors a message box, and network
        /// or unexpected errors the retry-or-skip dialog, whose result becomes the return value.
        /// IsNewUser is cleared first and set only when account creation succeeds.
        /// </summary>
        private bool DispatchProcessing()
        {
            IsNewUser = false;
            bool bStatus = false;
            this.Cursor = System.Windows.Input.Cursors.Wait;
            try
            {

                switch (UserState)
                {
                    case UserFactor.USR_EXIST:
                        {
                            bStatus = ProcessExistingUser();
                            break;
                        }
                    case UserFactor.USR_NEW:
                        {
                            bStatus = ProcessNewUser();
                            IsNewUser = bStatus;
                            break;
                        }
                    case UserFactor.USR_UKNOWN:
                        {
                            // With the service not yet found ready, this call only pings health
                            // and records the state; the email lookup happens on a later call once
                            // IPPCurrentState is READY. Example: the first Next with state
                            // NOT_CHECKED pings only; once the ping has succeeded, the next call
                            // runs CheckUserExists.
                            if ((IPPStates.IPP_NOT_CHECKED == IPPCurrentState) || (IPPStates.IPP_NOTREADY == IPPCurrentState))
                            {
                                bStatus = CheckIPPStatus();
                            }
                            else
                            {
                                bStatus = CheckUserExists();
                            }
                            break;
                        }
                }
            }
            catch (SetUp.IPPCommonTypes.IPPException ipEx)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                LoginStatus = false;

                // A rejected password shows the wrong-password panel chosen by the retry count,
                // and nothing is tracked as an exception in this case.
                if (ipEx.errorCode == SetUp.IPPCommonTypes.IPPErrorCodes.invalid_login)
                {
                    ManageControlVisibility(VisibilityF.SET_PWD_ERR);
                }
                else
                {
                    string Message = ipEx.Message;
                    if (string.IsNullOrEmpty(Message))
                    {
                        Message = "Unknown Error.";
                    }

                    System.Windows.MessageBox.Show(Message, "Errors found");
                    m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + " : ESIIPPException");

                    ManagedCommon.Utils.Tracing.TraceMessage.Error("An IPPexception thrown, Details: " + ipEx.ToString());
                }
            }
            //449572: Exception thrown if not connected to internet at all.
            catch (System.Net.WebException ex)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                ManagedCommon.Utils.Tracing.TraceMessage.Error("A Web exception thrown, Details: " + ex.ToString());

                // The connectivity check tells a reachable network with a failing service apart
                // from no network at all. In the offline case IsInternetLive has already shown the
                // internet-down dialog, and the result of that dialog's retry is used here.
                if (IsInternetLive())
                {
                    m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + " : ESIIPPException");
                    bStatus = DisplaySkipRetryDialog(false);
                }
                else
                    bStatus = m_bInternetDownRetryStatus;
            }
            catch (System.Exception ex)
            {
                //Bug# 402762: Adding Popup to display "Try Again Later" dialog in case of Procedure Error and Remote procedure call fails
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                ManagedCommon.Utils.Tracing.TraceMessage.Error("Unknown error while trying to connect to IPP, Details: " + ex.ToString());
                // Any other exception offers the same retry-or-skip dialog without the
                // internet-down wording.
                bStatus = DisplaySkipRetryDialog(false);
            }

            // The cursor is put back on every path, including after a dialog's nested retry has
            // returned.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            return bStatus;
        }

        /// <summary>
        /// Host name resolved by IsInternetLive as the connectivity test; any DNS failure counts as
        /// having no connection.
        /// </summary>
        readonly string googleDNS = "www.google.com";
        // What the internet-down dialog's retry gave, when IsInternetLive last found no connection.
        private bool m_bInternetDownRetryStatus = false;
        /// <summary>
        /// Returns true when the host name resolves. On any failure it tracks the outage, shows the
        /// internet-down retry-or-skip dialog straight away, stores that dialog's result in
        /// m_bInternetDownRetryStatus and still returns false, so a caller gets the user's choice
        /// through the field, not through the return value.
        /// </summary>
        public bool IsInternetLive()
        {
            bool result = false;
            try
            {
                System.Net.Dns.GetHostEntry(googleDNS);
                result = true;
            }
            catch
            {
                m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + " : ESIInternetDown");
                // Calling the function with true  as the displayStatus message needs to be modified
                m_bInternetDownRetryStatus = DisplaySkipRetryDialog(true);
            }
            return result;
        }

        /// <summary>
        /// Builds the registration request from the new-user fields, with the login email as the
        /// user ID, and times the call; a successful creation also sets LoginStatus, which resets
        /// the retry count.
        /// </summary>
        private bool ProcessNewUser()
        {
            bool bStatus = false;
            stopwatch.Reset();
            stopwatch.Start();
            SetUp.IPPCommonTypes.RegisterIPPAccountRequest request = new SetUp.IPPCommonTypes.RegisterIPPAccountRequest
            {
                FirstName = txt_FirstName.Text,
                LastName = txt_LastName.Text,
                Password = pwd_NewPwd.Password,
                UserID = txt_LoginEmail.Text
            };

            bStatus = mgrOps.CreateIPPAccount(request);
            LoginStatus = bStatus;
            stopwatch.Stop();
            ManagedCommon.Utils.Tracing.TraceMessage.Info("Logging in to IPP Ticks for creating a new user: " + stopwatch.ElapsedTicks.ToString() + " mS: " + stopwatch.ElapsedMilliseconds.ToString());
            return bStatus;
        }

        /// <summary>
        /// Shows the modal retry-or-skip dialog centred on the window that hosts this control.
        /// Retry runs DispatchProcessing again and returns its result; Skip cancels the login and
        /// moves to the next screen, returning false.
        /// </summary>
        private bool DisplaySkipRetryDialog(bool bInternetDown)
        {
            bool bStatus = false;
            IPPMessages.IPPStatusDisplay errDialog = new IPPMessages.IPPStatusDisplay();
            ManagedCommon.Utils.Tracing.TraceMessage.Info("DisplaySkipRetryDialog");
            errDialog.Owner = System.Windows.Window.GetWindow(this);
            //Indicate whether Internet is down while connecting to IPP
            errDialog.InternetDown = bInternetDown;
            errDialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            System.Nullable<bool> dlgResult = errDialog.ShowDialog();
            // If the dialog closes with a result other than true, nothing is tracked, the screen
            // does not move and the method returns false.
            if (dlgResult == true)
            {
                //Retry or Skip
                if (errDialog.GetUserActon() == IPPMessages.IPPStatusDisplay.UsrAction.ACT_RETRY)
                {
                    m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + " : ESIRetryStep");
                    // Retry re-enters DispatchProcessing, which can show this dialog again on a
                    // new failure, so repeated retries nest on the call stack until one succeeds,
                    // the user skips, or a dialog closes without a result.
                    bStatus = DispatchProcessing();
                }
                else
                {
                    //Track Skip clicked
                    m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + " : ESISkipStep");
                    mgrOps.CancelLogin();
                    MovetoNextScreen();
                }
            }
            return bStatus;
        }

        /// <summary>
        /// Raises NextScreenNavigation when the host has subscribed; with no subscriber the window
        /// holding this control is closed instead.
        /// </summary>
        private void MovetoNextScreen()
        {
            if (NextScreenNavigation != null)
            {
                NextScreenNavigation(null, null);
                ManagedCommon.Utils.Tracing.TraceMessage.Info("ProcessNewUser Skipping ");
            }
            else
            {
                CloseMainWindow();
            }
        }

        /// <summary>
        /// Main action for both panels. Unless CanSkipLogin allows a plain move on, it counts the
        /// attempt, clears the login flag and runs DispatchProcessing; success switches to the
        /// logged-in view and navigates. Nothing starts while the sign-in widget is still loading.
        /// </summary>
        private void btn_Continue_Click(object sender, RoutedEventArgs e)
        {
            //if login in progress, return
            if (((ROAControl.Visibility == Visibility.Visible) && (ROAControl.IUSState == ROAHelper.Utils.IUSWidgetState.Loading)))
            {
                MessageBox.Show("Login in progress. Please wait for operation to finish.", "Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                bool bSkip = CanSkipLogin();
                if (!bSkip)
                {
                    // Counting the attempt before the login means a first wrong password sees a
                    // count of 1 (first error panel) and a second sees 2, which reaches
                    // RETRYTHRESHOLD and shows the second panel.
                    UpdateRetryCount(false);
                    LoginStatus = false;
                    mgrOps.IsStartSyncChecked = false;

                    if (DispatchProcessing())
                    {
                        ManageControlVisibility(VisibilityF.SET_USR_LOGGEDIN);
                        // After a new account is created its password is copied into the
                        // existing-user box, and UserState becomes EXIST on the next line, so a
                        // later Continue logs in as an existing user. Setting the box raises its
                        // PasswordChanged handler and marks the frame dirty, which the assignment
                        // further down clears.
                        pwd_extUsrPwd.Password = (UserFactor.USR_NEW == UserState) ? pwd_NewPwd.Password : pwd_extUsrPwd.Password;
                        /*
                         *  So far done by dispatch method - easy to work with - 
                         *  in event of existing user even for New Password scenario,
                         *  we want this flag to do as normal login.
                        */
                        UserState = UserFactor.USR_EXIST;
                        // The host moves on only if it subscribed; without a subscriber a
                        // successful login just leaves the logged-in view showing.
                        if (NextScreenNavigation != null)
                        {
                            NextScreenNavigation(null, null);
                            ManagedCommon.Utils.Tracing.TraceMessage.Info("NextButton");
                        }
                    }
                }
                else
                {
                    //Safety valve condition
                    if (NextScreenNavigation != null)
                    {
                        NextScreenNavigation(null, null);
                        ManagedCommon.Utils.Tracing.TraceMessage.Info("NextButton");
                    }
                }

                // Cleared after every Continue that did not throw, successful or not, so
                // CanSkipLogin depends on LoginStatus until the next edit sets the flag again.
                m_bFrameDirty = false;
            }
            catch (System.Exception ex)
            {
                // Exceptions that escape DispatchProcessing's own handlers are logged and shown as
                // a generic warning; the finally block still restores the cursor.
                ManagedCommon.Utils.Tracing.TraceMessage.Error("Error occured during login process. btn_Continue_Click. " + ex.ToString());
                SetUp.Utils.ESIUtility.ShowWarningMessage("Error occured during login process.");
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void CloseMainWindow()
        {
            System.Windows.Window parent = System.Windows.Window.GetWindow(this);
            if (parent != null)
            {
                parent.Close();
            }
        }

        /// <summary>
        /// Opens the configured forgot-password page in the browser, tracks it as a reset when at
        /// least one Continue attempt has been counted since the last lookup or success (count of 1
        /// or more), and otherwise as a forgot-password click, then shows the forgot-password
        /// panel.
        /// </summary>
        private void Label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            /*
             * Bug 390211: If user click on another page,
             * handle only the forgot password page. Page is decided by the 4.1.2 WF document
             */
            SendToBrowser(Intuit.IntuitSyncManager.SyncServicesConfig.EnvConfig.Current[Intuit.IntuitSyncManager.SyncServicesConfig.SyncService.IPP_FRGT_PWD_PSTLGN_DEEPLINK_URL].ToString());

            if (GetRetryCount() >= 1)
            {
                m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + " : ESIResetPassword");
            }
            else
            {
                m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + " : ESIForgotPasswordLink");
            }
            ManageControlVisibility(VisibilityF.FORGET_PWD_CLK);
        }
        /// <summary>
        /// Cancels any login in progress and moves on without signing in; unlike OnBtnSkipClick it
        /// leaves loginDeferredFor unchanged.
        /// </summary>
        private void Label_SkipScreen(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mgrOps.CancelLogin();
            m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + " : ESISkipStep");
            MovetoNextScreen();
        }

        /// <summary>
        /// Hands the address to the shell to open; any failure starting the process is logged and
        /// not rethrown.
        /// </summary>
        private void SendToBrowser(string navigateUri)
        {
            try
            {
                Process.Start(new ProcessStartInfo(navigateUri));
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("error occurred while loading browser: " + ex.ToString());
            }
        }

        /// <summary>
        /// Each Next starts the lookup over from an unknown user and clears the invalid-email
        /// markers, then runs DispatchProcessing and ignores its result. If the lookup marked the
        /// email invalid, focus moves to the error label, or else to the learn-more link when only
        /// that is visible.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            /* 
             * Resetting it to false - we are only looking for 
             * user to enter email.
             * Every change in email might not lead to this click.
            */
            UserState = UserFactor.USR_UKNOWN;
            ManageControlVisibility(VisibilityF.CLEAR_INVALID_EMAIL_ENTERED_STATE);
            DispatchProcessing();
            if (label_Invalid_EmailId.Visibility == Visibility.Visible)
            {
                label_Invalid_EmailId.Focus();
            }
            else if (lbl_LearnMoreEmail_InvalidEmailCase.Visibility == Visibility.Visible)
            {
                lbl_LearnMoreEmail_InvalidEmailCase.Focus();
            }
        }

        /// <summary>
        /// Marks the service NOTREADY before pinging, so a ping that throws leaves the state
        /// NOTREADY and the next unknown-user dispatch pings again.
        /// </summary>
        private bool CheckIPPStatus()
        {
            IPPCurrentState = IPPStates.IPP_NOTREADY;
            bool bStatus = mgrOps.PingIPPHealth();
            if (bStatus)
            {
                IPPCurrentState = IPPStates.IPP_READY;
            }
            return bStatus;
        }

        /// <summary>
        /// Resets the retry count, asks the service whether the email is registered and picks the
        /// panel. A miss on something that is not a well-formed email shows the invalid-email view
        /// and leaves UserState UNKNOWN; a miss on a well-formed email opens the new-user panel; a
        /// hit opens the existing-user panel.
        /// </summary>
        private bool CheckUserExists()
        {
            bool bStatus = false;
            ManagedCommon.Utils.Tracing.TraceMessage.Info("CheckUserExists");
            this.Cursor = System.Windows.Input.Cursors.Wait;
            UpdateRetryCount(true);
            stopwatch.Reset();
            stopwatch.Start();
            bStatus = mgrOps.CheckUsrExists(txt_LoginEmail.Text);
            stopwatch.Stop();
            ManagedCommon.Utils.Tracing.TraceMessage.Info("Check email clicked Ticks: " + stopwatch.ElapsedTicks.ToString() + " mS: " + stopwatch.ElapsedMilliseconds.ToString());

            if (!bStatus && !isEmail(txt_LoginEmail.Text))
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Info("User entered an invalid e-mail id.");
                ManageControlVisibility(VisibilityF.INVALID_EMAIL_ENTERED);
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                return bStatus;
            }

            // The return value is false for the new-user case, so callers of this method cannot
            // read a false result as an error on its own.
            UserState = bStatus ? UserFactor.USR_EXIST : UserFactor.USR_NEW;
            if (bStatus)
            {
                ManageControlVisibility(VisibilityF.SET_EXISTINGUSR_VIS);
            }
            else
            {
                ManageControlVisibility(VisibilityF.SET_NEWUSR_VIS);
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            return bStatus;
        }

        /// <summary>
        /// Runs the help command for the email-entry help topic through the proxy; tracking and
        /// help failures are only logged.
        /// </summary>
        private void lblLearnMoreEmail_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Info("LearnMoreEmail_MouseDown");
                m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + " : ESILearnMoreEmail");
                string HAPId = SetUp.Utils.ESIUtility.GetQBHAPId("HAP_NUS_EMAIL_ENTER");
                m_ProxyQB.ExecQBCommand(HAPId);
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("error occurred while loading Help: " + ex.ToString());
            }
        }

        /// <summary>
        /// A non-empty first name asks ManageNewUCombobox to re-check all new-user fields, so it
        /// does not enable the combo box alone; an empty name disables it and re-runs the password
        /// length rule check.
        /// </summary>
        private void txt_FirstName_TxtChanged(object sender, EventArgs e)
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

        private void txt_LastName_TxtChanged(object sender, EventArgs e)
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
        /// Keeps the watermark in step with the box, re-evaluates which follow-on fields are
        /// enabled, and re-checks the match without showing a mismatch error; errors are shown only
        /// on focus loss.
        /// </summary>
        private void pwd_NewPwd_TxtChanged(object sender, RoutedEventArgs e)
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
            ManagePasswordMatch(/*bShowError must be false here*/false);
            m_bFrameDirty = true; //For password change condition
        }

        private void pwd_ConfirmPwd_TxtChanged(object sender, RoutedEventArgs e)
        {
            ManageConfirmPwdTextChange();
            ManagePasswordMatch(/*bShowError must be false here*/false);
            m_bFrameDirty = true; //For password change condition
        }

        /// <summary>
        /// An entered password enables the remind-me combo box for existing users and an empty one
        /// disables it; any change also marks the frame dirty so the next Continue logs in again.
        /// </summary>
        private void pwd_UsrPwd_TxtChanged(object sender, RoutedEventArgs e)
        {
            if (pwd_extUsrPwd.Password != "")
            {
                ManageControlVisibility(VisibilityF.EXT_PWD_READY);
            }
            else
            {
                ManageControlVisibility(VisibilityF.EXT_PWD_NOTREADY);
            }
            m_bFrameDirty = true; //For password change condition
        }

        /// <summary>
        /// Every UI transition that ManageControlVisibility knows; each case there sets only the
        /// controls it names and leaves the others as they were, so the screen depends on the order
        /// of calls.
        /// </summary>
        private enum VisibilityF
        {
            EXT_PWD_READY = 0,
            EXT_PWD_NOTREADY = EXT_PWD_READY + 1,
            NEW_PWD_READY = EXT_PWD_NOTREADY + 1,
            NEW_PWD_NOTREADY = NEW_PWD_READY + 1,
            CONF_PWD_READY = NEW_PWD_NOTREADY + 1,
            CONF_PWD_NOTREADY = CONF_PWD_READY + 1,
            SET_USR_LOGGEDIN = CONF_PWD_NOTREADY + 1,
            SET_NEWUSR_VIS = SET_USR_LOGGEDIN + 1,
            SET_EXISTINGUSR_VIS = SET_NEWUSR_VIS + 1,
            SET_PWD_ERR = SET_EXISTINGUSR_VIS + 1,
            NEW_PWD_NOTMATCH = SET_PWD_ERR + 1,
            NEW_PWD_MATCH = NEW_PWD_NOTMATCH + 1,
            NEW_PWD_WRONGRULE = NEW_PWD_MATCH + 1,
            NEW_PWD_RIGHTRULE = NEW_PWD_WRONGRULE + 1,
            NEWU_REDY_TO_CONTINUE = NEW_PWD_RIGHTRULE + 1,
            NEWU_DO_NOT_CONTINUE = NEWU_REDY_TO_CONTINUE + 1,
            FORGET_PWD_CLK = NEWU_DO_NOT_CONTINUE + 1,
            SET_USR_UNKNOWN = FORGET_PWD_CLK + 1,
            INVALID_EMAIL_ENTERED = SET_USR_UNKNOWN + 1,
            CLEAR_INVALID_EMAIL_ENTERED_STATE = INVALID_EMAIL_ENTERED + 1
        }

        /// <summary>
        /// Central switch for showing, hiding and enabling controls. Because each case changes only
        /// some controls, callers combine cases, such as clearing the invalid-email state before
        /// resetting to unknown.
        /// </summary>
        private void ManageControlVisibility(VisibilityF eVis)
        {
            switch (eVis)
            {
                default:
                    {
                        break;
                    }
                case VisibilityF.EXT_PWD_READY:
                    {
                        cmbbox_RemindMeToLogin.IsEnabled = true;
                        break;
                    }
                case VisibilityF.EXT_PWD_NOTREADY:
                    {
                        cmbbox_RemindMeToLogin.IsEnabled = false;
                        break;
                    }
                case VisibilityF.NEW_PWD_READY:
                    {
                        pwd_NewConfirm.IsEnabled = true;
                        break;
                    }
                case VisibilityF.CONF_PWD_READY:
                    {
                        txt_FirstName.IsEnabled = true;
                        txt_LastName.IsEnabled = true;
                        break;
                    }
                // Disables the combo box; the name boxes are disabled only while both are still
                // empty and the confirm box only while it is empty, so text the user already typed
                // stays editable when the first password becomes too short.
                case VisibilityF.NEW_PWD_NOTREADY:
                    {
                        cmbbox_RemindMeToLogin.IsEnabled = false;
                        if ((txt_FirstName.Text == "") && (txt_LastName.Text == ""))
                        {
                            txt_FirstName.IsEnabled = false;
                            txt_LastName.IsEnabled = false;
                        }

                        if (pwd_NewConfirm.Password == "")
                        {
                            pwd_NewConfirm.IsEnabled = false;
                        }
                        break;
                    }
                case VisibilityF.CONF_PWD_NOTREADY:
                    {
                        cmbbox_RemindMeToLogin.IsEnabled = false;
                        if ((txt_FirstName.Text == "") && (txt_LastName.Text == ""))
                        {
                            txt_FirstName.IsEnabled = false;
                            txt_LastName.IsEnabled = false;
                        }
                        break;
                    }
                case VisibilityF.NEW_PWD_NOTMATCH:
                    {
                        lbl_errorNewPwdNoMatch.Visibility = Visibility.Visible;
                        lbl_forgetPwd.Visibility = Visibility.Hidden;
                        lbl_errorWrongRules.Visibility = Visibility.Hidden;
                        cmbbox_RemindMeToLogin.IsEnabled = false;
                        break;
                    }
                case VisibilityF.NEW_PWD_WRONGRULE:
                    {
                        lbl_errorWrongRules.Visibility = Visibility.Visible;
                        lbl_errorNewPwdNoMatch.Visibility = Visibility.Hidden;
                        break;
                    }
                case VisibilityF.NEW_PWD_MATCH:
                    {
                        lbl_errorNewPwdNoMatch.Visibility = Visibility.Hidden;
                        lbl_errorWrongRules.Visibility = Visibility.Hidden;
                        lbl_forgetPwd.Visibility = Visibility.Hidden;
                        break;
                    }
                case VisibilityF.NEWU_REDY_TO_CONTINUE:
                    {
                        ManageNewUCombobox(true);
                        break;
                    }
                case VisibilityF.NEWU_DO_NOT_CONTINUE:
                    {
                        ManageNewUCombobox(false);
                        ShowPasswordRulesError(true);
                        break;
                    }
                // Hides both panels and clears every password and name box, which raises their
                // change handlers, then disables the combo box and puts focus back on the email
                // box.
                case VisibilityF.SET_USR_UNKNOWN:
                    {
                        cnvs_ExtUsrLogin.Visibility = Visibility.Hidden;
                        cnvs_CreateUsr.Visibility = Visibility.Hidden;
                        pwd_NewPwd.Password = "";
                        pwd_NewConfirm.Password = "";
                        txt_LastName.Text = "";
                        txt_FirstName.Text = "";
                        pwd_extUsrPwd.Password = "";
                        cmbbox_RemindMeToLogin.IsEnabled = false;
                        txt_LoginEmail.Focus();
                        break;
                    }
                // Swaps the normal email label and learn-more link for their invalid-email
                // versions; CLEAR_INVALID_EMAIL_ENTERED_STATE swaps them back and also hides the
                // password border.
                case VisibilityF.INVALID_EMAIL_ENTERED:
                    {
                        label_EmailId.Visibility = Visibility.Hidden;
                        lbl_LearnMoreEmail.Visibility = Visibility.Hidden;
                        label_Invalid_EmailId.Visibility = Visibility.Visible;
                        lbl_LearnMoreEmail_InvalidEmailCase.Visibility = Visibility.Visible;
                        txt_LoginEmail.Focus();
                        break;
                    }
                case VisibilityF.CLEAR_INVALID_EMAIL_ENTERED_STATE:
                    {
                        label_EmailId.Visibility = Visibility.Visible;
                        lbl_LearnMoreEmail.Visibility = Visibility.Visible;
                        label_Invalid_EmailId.Visibility = Visibility.Hidden;
                        lbl_LearnMoreEmail_InvalidEmailCase.Visibility = Visibility.Hidden;
                        borderPwd.Visibility = Visibility.Hidden;
                        break;
                    }
                // Opens the create-account panel with cleared fields. Confirm and both name boxes
                // start disabled and become enabled only as the new password, and then the
                // confirmation, reach a valid length.
                case VisibilityF.SET_NEWUSR_VIS:
                    {
                        cnvs_ExtUsrLogin.Visibility = Visibility.Hidden;
                        cnvs_CreateUsr.Visibility = Visibility.Visible;
                        /*
                         * Forgot password is not relevant here -
                         * first time it has been created -- so we don't have to 
                         * reset esisi/gurus nor server state here.
                        */
                        lbl_forgetPwd.Visibility = Visibility.Hidden;
                        pwd_NewPwd.Password = "";
                        pwd_NewPwd.Focus();
                        pwd_NewConfirm.Password = "";
                        txt_LastName.Text = "";
                        txt_FirstName.Text = "";
                        pwd_NewConfirm.IsEnabled = false;
                        txt_FirstName.IsEnabled = false;
                        txt_LastName.IsEnabled = false;
                        borderPwd.Visibility = Visibility.Visible;
                        cmbbox_RemindMeToLogin.IsEnabled = false;
                        lbl_errorNewPwdNoMatch.Visibility = Visibility.Hidden;
                        lbl_errorWrongRules.Visibility = Visibility.Hidden;
                        ManagedCommon.Utils.Tracing.TraceMessage.Info("SET_NEWUSR_VIS");
                        break;
                    }
                // Shows the existing-user panel in its signed-in state with the combo box enabled
                // and the error and forgot-password panels hidden; it does not clear the password,
                // unlike SET_EXISTINGUSR_VIS.
                case VisibilityF.SET_USR_LOGGEDIN:
                    {
                        cnvs_ExtUsrLogin.Visibility = Visibility.Visible;
                        cnvs_CreateUsr.Visibility = Visibility.Hidden;
                        lbl_forgetPwd.Visibility = Visibility.Visible;
                        cmbbox_RemindMeToLogin.IsEnabled = true;
                        lbl_errorNewPwdNoMatch.Visibility = Visibility.Hidden;
                        lbl_errorWrongRules.Visibility = Visibility.Hidden;
                        borderPwd.Visibility = Visibility.Hidden;
                        ManageForgetPasswordControls(false);
                        ManagePasswordErrorControls(false);
                        ManagedCommon.Utils.Tracing.TraceMessage.Info("SET_USR_LOGGEDIN");
                        break;
                    }
                case VisibilityF.SET_EXISTINGUSR_VIS:
                    {
                        cnvs_ExtUsrLogin.Visibility = Visibility.Visible;
                        cnvs_CreateUsr.Visibility = Visibility.Hidden;
                        lbl_forgetPwd.Visibility = Visibility.Visible;
                        pwd_extUsrPwd.Password = "";
                        pwd_extUsrPwd.Focus();
                        cmbbox_RemindMeToLogin.IsEnabled = false;
                        lbl_errorNewPwdNoMatch.Visibility = Visibility.Hidden;
                        lbl_errorWrongRules.Visibility = Visibility.Hidden;
                        ManageForgetPasswordControls(false);
                        ManagePasswordErrorControls(false);
                        ManagedCommon.Utils.Tracing.TraceMessage.Info("SET_EXISTINGUSR_VIS");
                        break;
                    }
                // The panel shown depends on the retry count at this moment, and each wrong
                // password is also tracked.
                case VisibilityF.SET_PWD_ERR:
                    {
                        ManagePasswordErrorControls(true);
                        m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + ":WRONGPASSWORDENTERED");
                        lbl_forgetPwd.Visibility = Visibility.Hidden;
                        break;
                    }
                case VisibilityF.FORGET_PWD_CLK:
                    {
                        ManageForgetPasswordControls(true);
                        lbl_forgetPwd.Visibility = Visibility.Hidden;
                        break;
                    }
                case VisibilityF.NEW_PWD_RIGHTRULE:
                    {

                        break;
                    }
            }
        }

        /// <summary>
        /// Enables the combo box only when both names are non-blank after trimming and both
        /// passwords are equal with a length from 6 to 32. Example: names filled and both passwords
        /// "abc12" (5 characters) keep it disabled; "abc123" in both enables it.
        /// </summary>
        private void ManageNewUCombobox(bool bShow)
        {
            if (bShow)
            {
                if (txt_FirstName.Text.Trim() == "" || txt_LastName.Text.Trim() == "")
                {
                    cmbbox_RemindMeToLogin.IsEnabled = false;
                }
                else if (pwd_NewConfirm.Password != pwd_NewPwd.Password || pwd_NewConfirm.Password.Length < IPPLogin.MINPASSWORDLEN || pwd_NewConfirm.Password.Length > IPPLogin.MAXPASSWORDLEN)
                {
                    cmbbox_RemindMeToLogin.IsEnabled = false;
                }
                else
                    cmbbox_RemindMeToLogin.IsEnabled = true;
            }

            else
                cmbbox_RemindMeToLogin.IsEnabled = false;

        }
        /// <summary>
        /// Shows the rules error when either password is non-empty but shorter than 6 characters
        /// and returns true only then; the focus-loss handlers skip the match check when it returns
        /// true. Passing false hides the rules error and returns false. Too-long passwords are not
        /// reported here.
        /// </summary>
        private bool ShowPasswordRulesError(bool bShow)
        {
            bool bIfBothPasswordMatchEmpty = false;
            if (bShow)
            {
                if (((pwd_NewConfirm.Password.Length != 0) && (pwd_NewConfirm.Password.Length < IPPLogin.MINPASSWORDLEN)) || ((pwd_NewPwd.Password.Length != 0) && (pwd_NewPwd.Password.Length < IPPLogin.MINPASSWORDLEN)))
                {
                    ManageControlVisibility(VisibilityF.NEW_PWD_WRONGRULE);
                    bIfBothPasswordMatchEmpty = true; //Passwords are not empty
                }
            }
            else
            {
                lbl_errorWrongRules.Visibility = Visibility.Hidden;
                bIfBothPasswordMatchEmpty = false;
            }

            return bIfBothPasswordMatchEmpty;
        }
        /// <summary>
        /// Showing the forgot-password panel hides both wrong-password panels; hiding it leaves
        /// them as they are.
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
        /// <summary>
        /// Shows exactly one of the two wrong-password panels, chosen by the retry count against
        /// RETRYTHRESHOLD, and hides the forgot-password panel; hiding clears both wrong-password
        /// panels only.
        /// </summary>
        private void ManagePasswordErrorControls(bool bShow)
        {
            if (bShow)
            {
                if (GetRetryCount() >= IPPLogin.RETRYTHRESHOLD)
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
                cnvs_Err2PwdWrong.Visibility = Visibility.Hidden;
                cnvs_ErrPwdWrong.Visibility = Visibility.Hidden;
            }
        }

        #region Accessibility
        /// <summary>
        /// Focus is queued at Input priority so it lands after the visibility change completes; the
        /// checks run in order, so with more than one panel visible the second wrong-password label
        /// is focused first.
        /// </summary>
        private void ErrExtPwd_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //Bugfix: 435190: Accessibility - Screen reader is not working when password is incorrect
            if (cnvs_Err2PwdWrong.Visibility == Visibility.Visible)
            {
                lbl_error2ExtPwdWrong.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (ThreadStart)delegate
                {
                    lbl_error2ExtPwdWrong.Focus();
                });
            }
            else if (cnvs_ErrPwdWrong.Visibility == Visibility.Visible)
            {
                lbl_errorExtPwdWrong.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (ThreadStart)delegate
                {
                    lbl_errorExtPwdWrong.Focus();
                });
            }
            else if (cnvs_ErrForget.Visibility == Visibility.Visible)
            {
                lbl_errorForgetPwd.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (ThreadStart)delegate
                {
                    lbl_errorForgetPwd.Focus();
                });
            }
        }

        /// <summary>
        /// Return or Space triggers the link as a click would; the handler is called with null
        /// args, which is why HandleRequestNavigate checks e before marking it handled.
        /// </summary>
        private void HandleKeyEvents(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                HandleRequestNavigate(sender, null);
            }
        }

        private void HandlePrivacyLinkKeyEvents(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                HandleRequestPrivacyNavigate(sender, null);
            }
        }

        /// <summary>
        /// Tracks the help-link click, looks up the help article URL into uri and opens it in the
        /// browser.
        /// </summary>
        private void HandleRequestNavigate(object sender, RoutedEventArgs e)
        {
            m_ProxyQB.TrackFormObjEvent(SetUp.Utils.Constants.TrackingCode.QuickBooksSetupHelpLinkClick);
            string uri = string.Empty;
            ManagedCommon.Utils.QBURLBundleProxy.GetHelpUrl("article000696", ref uri, "");
            this.SendToBrowser(uri);
            ManagedCommon.Utils.Tracing.TraceMessage.Info("Contact link clicked : ");
            if (e != null)
            {
                e.Handled = true;
            }
        }

        private void HandleRequestPrivacyNavigate(object sender, RoutedEventArgs e)
        {
            SetUp.Utils.ESIUtility.HandleRequestUriNavigate(SetUp.Utils.ESIUtility.URL_IPPLOGIN_PRIVACY);
            if (e != null)
            {
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Returns false for null or empty input, and otherwise whether the whole string matches
        /// the pattern; a new Regex is built on every call.
        /// </summary>
        public static bool isEmail(string inputEmail)
        {
            if (inputEmail == null || inputEmail.Length == 0)
                return false;

            string strRegex = @"^([a-zA-Z0-9._%+\-\.]+)@((\[[0-9]{1,3}" +
                  @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))" +
                  @"([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$";

            Regex re = new Regex(strRegex);
            return re.IsMatch(inputEmail);
        }

        /// <summary>
        /// Raised by user typing and by code that sets the email, such as the constructor's
        /// pre-fill and SetUserNameAndDisable. It clears the invalid-email labels, resets both
        /// panels, cancels a finished login and marks the frame dirty, so any email change forces a
        /// fresh lookup and login.
        /// </summary>
        private void txt_LoginEmail_TxtChanged(object sender, EventArgs e)
        {
            //Remove the error message if any - will be triggered only by user.
            ManageControlVisibility(VisibilityF.CLEAR_INVALID_EMAIL_ENTERED_STATE);
            ManageControlVisibility(VisibilityF.SET_USR_UNKNOWN);

            if (LoginStatus)
            {
                mgrOps.CancelLogin();
            }
            m_bFrameDirty = true; //For email address change text....
        }

        /// <summary>
        /// With both passwords non-empty: a mismatch shows an error only when bShowError is true; a
        /// match hides the errors and then allows or blocks continuing by length. With either
        /// empty, errors are hidden. Both length checks then run again to update which follow-on
        /// fields are enabled.
        /// </summary>
        private void ManagePasswordMatch(bool bShowError)
        {
            if ((pwd_NewConfirm.Password.Length > 0) && pwd_NewPwd.Password.Length > 0)
            {
                if (pwd_NewConfirm.Password != pwd_NewPwd.Password)
                {
                    if (bShowError)
                        ManageControlVisibility(VisibilityF.NEW_PWD_NOTMATCH);
                }
                else
                {
                    ManageControlVisibility(VisibilityF.NEW_PWD_MATCH);
                    // Example: matching passwords of 5 characters go to NEWU_DO_NOT_CONTINUE,
                    // which disables the combo box and shows the rules error; matching passwords
                    // of 8 characters go to NEWU_REDY_TO_CONTINUE, which still needs both names
                    // filled.
                    if (pwd_NewConfirm.Password.Length >= IPPLogin.MINPASSWORDLEN && pwd_NewConfirm.Password.Length <= IPPLogin.MAXPASSWORDLEN)
                    {
                        ManageControlVisibility(VisibilityF.NEWU_REDY_TO_CONTINUE);
                    }
                    else
                    {
                        /*
                        Added during 4.1.2 bugfix: If user pre-fill right meterial in to control
                        and times back to do changes, we should be in a state 
                        where we should not allow user to go thru' - 
                        See 4.1.2 WF : ID NS0101 [7] & [8]
                        */
                        ManageControlVisibility(VisibilityF.NEWU_DO_NOT_CONTINUE);
                    }
                }
            }
            else
            {
                /*
                 * In this case, we need to hide the error messages - 
                 * this messages are highlighted when they lost their focus.
                 */
                ManageControlVisibility(VisibilityF.NEW_PWD_MATCH);
            }

            ManageConfirmPwdTextChange();
            ManageNewPwdTextChange();
        }

        /// <summary>
        /// On leaving the new password box, a too-short password shows the rules error; only when
        /// that rule passes is the match checked with errors shown.
        /// </summary>
        private void pwd_NewPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            // Comparing if both the Passwords are entered before hiding error messages about rules
            if (pwd_NewPwd.Password.Length > 0)
            {
                pwd_newuser_watermarktxt.Visibility = Visibility.Hidden;
            }

            if (!ShowPasswordRulesError(true))
            {
                ManagePasswordMatch(true);
            }
        }

        private void pwd_NewConfirm_LostFocus(object sender, RoutedEventArgs e)
        {
            // Comparing if both the Passwords are entered before hiding error messages about rules
            if (!ShowPasswordRulesError(true))
            {
                ManagePasswordMatch(true);
            }
        }

        /// <summary>
        /// A confirmation of 6 to 32 characters enables both name boxes; otherwise the combo box is
        /// disabled and the name boxes too, unless either name already has text.
        /// </summary>
        private void ManageConfirmPwdTextChange()
        {
            if (pwd_NewConfirm.Password.Length >= IPPLogin.MINPASSWORDLEN && pwd_NewConfirm.Password.Length <= IPPLogin.MAXPASSWORDLEN)
            {
                ManageControlVisibility(VisibilityF.CONF_PWD_READY);
            }
            else
            {
                ManageControlVisibility(VisibilityF.CONF_PWD_NOTREADY);
            }
        }

        /// <summary>
        /// A new password of 6 to 32 characters enables the confirm box. Example: typing the sixth
        /// character switches from NEW_PWD_NOTREADY to NEW_PWD_READY; deleting back to five
        /// disables the combo box again, and disables confirm only if it is empty.
        /// </summary>
        private void ManageNewPwdTextChange()
        {
            if (pwd_NewPwd.Password.Length >= IPPLogin.MINPASSWORDLEN && pwd_NewPwd.Password.Length <= IPPLogin.MAXPASSWORDLEN)
            {
                ManageControlVisibility(VisibilityF.NEW_PWD_READY);
            }
            else
            {
                ManageControlVisibility(VisibilityF.NEW_PWD_NOTREADY);
            }
        }

        private void txt_Name_LostFocus(object sender, RoutedEventArgs e)
        {
            // Accomplishing the task of updating UI if Password fields becomes empty after being filled earlier
            ManageConfirmPwdTextChange();
            ManageNewPwdTextChange();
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

        /// <summary>
        /// Selecting the existing text on focus lets the next keystroke replace the whole password.
        /// </summary>
        private void pwd_extUsrPwd_GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(pwd_extUsrPwd.Password))
            {
                pwd_extUsrPwd.SelectAll();
            }
        }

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

        /// <summary>
        /// Return with some text in the email box raises the Next button's Click event and marks
        /// the key handled so it goes no further; an empty box does nothing.
        /// </summary>
        private void OnKeyDownEmailTxtBox(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && txt_LoginEmail.Text.Length > 0)
            {
                //Raise Next Button Click event
                btn_Next.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                e.Handled = true;
            }
        }
        /// <summary>
        /// Focus is queued so the screen reader announces the rules error once it has become
        /// visible.
        /// </summary>
        private void lbl_errorWrongRules_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (lbl_errorWrongRules.Visibility == Visibility.Visible)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        lbl_errorWrongRules.Focus();
                    });
            }
        }
        private void lbl_errorNewPwdNoMatch_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (lbl_errorNewPwdNoMatch.Visibility == Visibility.Visible)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        lbl_errorNewPwdNoMatch.Focus();
                    });
            }
        }

        /// <summary>
        /// Keyboard equivalents for the learn-more, forgot-password and skip labels call the mouse
        /// handlers with null args, which those handlers do not read.
        /// </summary>
        private void lbl_LearnMoreEmail_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                lblLearnMoreEmail_MouseDown(sender, null);
            }
        }
        private void Label_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                Label_MouseDown(sender, null);
            }
        }
        private void Label_SkipScreen_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                Label_SkipScreen(sender, null);
            }
        }

        /// <summary>
        /// Callback that UserControl_Loaded registers on the sign-in widget. It saves the widget's
        /// credentials, sets LoginStatus from the result, records the email as last_saved_userid
        /// and moves to the next screen; on failure it cancels the login and warns the user.
        /// </summary>
        private ROAHelper.IUSStatusCode SaveOAuth(object sender, ROAHelper.Model.OAuthCredentials creds)
        {
            try
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Info("SaveOAuth");
                this.Cursor = System.Windows.Input.Cursors.Wait;
                LoginStatus = mgrOps.SaveOAuth(sender, creds);
                // Recorded before navigating, so GetCurrentEmailid and GetCurrentEmailidOrUserID
                // already return this email when the next screen asks for it.
                last_saved_userid = creds.Email;
                if (NextScreenNavigation != null)
                    NextScreenNavigation(null, null);

            }
            catch (System.Exception ex)
            {
                LoginStatus = false;
                mgrOps.CancelLogin();
                ManagedCommon.Utils.Tracing.TraceMessage.Error("Error occured during login process. SaveOauth. " + ex.ToString());
                SetUp.Utils.ESIUtility.ShowWarningMessage("Error occured during login process. Please retry.");
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            return ROAHelper.IUSStatusCode.LoginRefreshError;
        }

        /// <summary>
        /// Called by the widget when it will not retry: behaves like a Skip click and then forces
        /// the widget into Cancel, even when the skip handler returned early because a load was in
        /// progress.
        /// </summary>
        private void ROANoRetryAction()
        {
            //simulate skip button click
            OnBtnSkipClick(null, null);

            ROAControl.IUSState = ROAHelper.Utils.IUSWidgetState.Cancel;
        }

        /// <summary>
        /// Set by the installer pre-fill and by SaveOAuth; used as the widget's intended user when
        /// no admin email was given.
        /// </summary>
        private string last_saved_userid = String.Empty; 
        private string adminEmailID = String.Empty;

        /// <summary>
        /// Deferral chosen on this screen: -1 until Skip or the combo box sets it; the selection
        /// handler tracks 0 as a "never" choice and shows reminder messages for positive values.
        /// </summary>
        public int loginDeferredFor = -1;

        /// <summary>
        /// Hooks SaveOAuth into the widget and sets its intended user: the admin email from
        /// SetReminderEmailIDAndMode when one was given, otherwise last_saved_userid. The no-retry
        /// callback is attached to the same options object.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ROAControl._cb += SaveOAuth;
            string iusIntentUser = string.Empty;
            if (!string.IsNullOrEmpty(adminEmailID))
            {
                iusIntentUser = adminEmailID;
            }
            else
            {
                iusIntentUser = last_saved_userid;
            }
            ROAControl.IUSOptions = new ROAHelper.Model.IUSOptions(iusIntentUser, false, null);
            ROAControl.IUSOptions.CallbackForNoRetryAction = ROANoRetryAction;
        }
        /// <summary>
        /// Skip is refused while the widget is loading; a widget past Ready is cancelled. The login
        /// is then cleared and the host moves on, after which loginDeferredFor is read from the
        /// helper, so a NextScreenNavigation handler reading it during the event sees the earlier
        /// value.
        /// </summary>
        private void OnBtnSkipClick(object sender, RoutedEventArgs e)
        {
            //Track Skip clicked
            m_ProxyQB.TrackLoginSync(this.CURRENT_TRACKING_WINDOW + " : ESISkipStep");

            //reset widget to initial state
            if (ROAControl.Visibility == Visibility.Visible)
            {
                if (ROAControl.IUSState == ROAHelper.Utils.IUSWidgetState.Loading)
                {
                    MessageBox.Show("Login in progress. Please wait for operation to finish.", "Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (ROAControl.IUSState > ROAHelper.Utils.IUSWidgetState.Ready)
                {
                    // Widget states ordered after Ready are treated as a started sign-in and
                    // cancelled; Ready itself and earlier states are left alone.
                    ROAControl.IUSState = ROAHelper.Utils.IUSWidgetState.Cancel;
                }
            }
            LoginStatus = false;
            mgrOps.CancelLogin();
            if (NextScreenNavigation != null)
            {
                NextScreenNavigation(null, null);
                ManagedCommon.Utils.Tracing.TraceMessage.Info("SkipButton");
            }

            /*
             * Changes for Darkside
             * Delay the activation for this much - Since user has clicked "Skip", we will read value from ECF and delay the IPP login for this much time
            */
            SetUp.Utils.Helper helper = new SetUp.Utils.Helper();
            loginDeferredFor = helper.GetRemindMeDays();
        }

        /**
		 * <summary> cmbbox_RemindMeToLogin_SelectionChanged is a handler for the events that will be 
		 * raised in case of the remindmeToLoginBox has some change in the value <br/></summary>
		 * 
		 * <returns> none</returns>
		*/

        private void cmbbox_RemindMeToLogin_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // The guard returns on null args and on an item whose Value is -1; an empty
                // AddedItems throws here and ends in the catch below, which only logs.
                if ((e == null) || (((SetUp.Utils.Helper.RemindMeToLogin)e.AddedItems[0]).Value == -1))
                    return;

                //reset widget to initial state
                if (ROAControl.Visibility == Visibility.Visible)
                {
                    if (ROAControl.IUSState == ROAHelper.Utils.IUSWidgetState.Loading)
                    {
                        MessageBox.Show("Login in progress. Please wait for operation to finish.", "Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    else if (ROAControl.IUSState > ROAHelper.Utils.IUSWidgetState.Ready)
                    {
                        ROAControl.IUSState = ROAHelper.Utils.IUSWidgetState.Cancel;
                    }
                }
                LoginStatus = false;
                mgrOps.CancelLogin();

                // Stores the selected Value as the deferral; 0 is tracked as a "never" choice, and
                // positive values may show a reminder message before the screen moves on.
                loginDeferredFor = (e == null) ? -1 : ((SetUp.Utils.Helper.RemindMeToLogin)e.AddedItems[0]).Value;
                if (loginDeferredFor > -1)
                {
                    if (loginDeferredFor == 0)
                        m_ProxyQB.TrackUserSelection(this.CURRENT_TRACKING_WINDOW + ":REMINDMENEVERTOLOGIN");
                    else
                    {
                        string trackString = "REMINDMELATERTOLOGIN " + loginDeferredFor.ToString() + " days";
                        string skipDays = SetUp.Utils.Helper.GetTotalSkipDays(true);
                        bool isRedirectToMSLogin = SetUp.Utils.Helper.isRealmManagmentGlobalSwitchOn();
                        // The reminder message is shown only for a positive deferral when the
                        // realm-management switch is on; otherwise the choice goes untracked here
                        // and the screen simply moves on.
                        if (loginDeferredFor > 0 && isRedirectToMSLogin)
                        {

                            string responseString_loginDeferredFor = loginDeferredFor == 1 ? "day" : "days"; 
                            string responseString_totalSkipDays =  skipDays == "1" ? "day" : "days";
                            int totalskipdays_value = 0;
                            // If the skip-days text does not parse, the value stays 0 and the
                            // soft-block message below is used.
                            int.TryParse(skipDays, out totalskipdays_value);
                            String responseString_Message = "We'll remind you again to sign in to your Intuit Account";
                            // Example: a choice of 3 with "10" total skip days gives "3 days" and
                            // "10 days" in the soft-block message; a negative total gives the
                            // shorter reminder without the deadline.
                            if (totalskipdays_value < 0)
                            {
                                // No Soft Block Scenario
                               SetUp.Utils.OIIREALMMGMT.GetSomeoneElseRemindMeDays().ToString();                                
                               responseString_Message = String.Format("\nWe'll remind you in another <Bold> {0} <Bold> {1} to sign in to your Intuit account.", loginDeferredFor, responseString_loginDeferredFor);                               
                               ManagedCommon.Model.CustomMessageBox.ShowOK(Window.GetWindow(this), responseString_Message, "Sign in reminder", MessageBoxButton.OK, MessageBoxImage.Warning, 13, loginDeferredFor.ToString(), skipDays);
                               m_ProxyQB.TrackUserSelection(this.CURRENT_TRACKING_WINDOW + ": With no soft block");
                            }
                            else
                            {
                                responseString_Message = String.Format("We'll remind you in another <Bold> {0} <Bold> {1} to sign in to your\nIntuit account.\n\nNote that you'll have to do this within next <Bold> {2} <Bold> {3} to\ncontinue accessing your company file.", loginDeferredFor.ToString(), responseString_loginDeferredFor, skipDays, responseString_totalSkipDays);
                                ManagedCommon.Model.CustomMessageBox.ShowOK(Window.GetWindow(this), responseString_Message, "Sign in reminder", MessageBoxButton.OK, MessageBoxImage.Warning, 13, loginDeferredFor.ToString(), skipDays);
                                m_ProxyQB.TrackUserSelection(this.CURRENT_TRACKING_WINDOW + ":" + trackString);
                            }
                        }    
                    }



                }
                // Raised for every choice that passes the guard, with or without a message shown.
                if (NextScreenNavigation != null)
                {
                    NextScreenNavigation(null, null);
                }
                // Putting the selection back on the first item raises this handler again; that
                // re-entry stops at the guard only if the first item's Value is -1.
                cmbbox_RemindMeToLogin.SelectedIndex = 0;
                
            }
            catch (System.Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("IPPloginMainWin::cmbbox_RemindMeToLogin_SelectionChanged has thrown error" + ex.ToString());
            }
        }

        private void WhyDoIneedThis_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_ProxyQB.TrackUserSelection(this.CURRENT_TRACKING_WINDOW + ":WHYDOINEEDTHIS");
            string HAPId = SetUp.Utils.ESIUtility.GetQBHAPId("HAP_WHYDOINEEDTHIS");
            m_ProxyQB.ExecQBCommand(HAPId);
        }

        /// <summary>
        /// Keyboard equivalent of the mouse handler, called with null mouse args, which that
        /// handler does not read.
        /// </summary>
        private void WhyDoIneedThis_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e != null) && e.Key == Key.Return || e.Key == Key.Space)
            {
                WhyDoIneedThis_MouseDown(sender, null);
            }
        }
    }
}
