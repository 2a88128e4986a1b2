using System;
using System.Windows;
using System.Windows.Interop;
using SetUp.Utils;

namespace SetUp.Windows
{
    /// <summary>
    /// The window that hosts the upgrade and catch-all sign-in control for IPPLoginSyncMgr.
    /// </summary>
    public class IPPLoginUpgradeHostWin : Window
    {
        /// <summary>
        /// Shows the control modally in the given mode, owned by hParent. Returns true only when the
        /// control ended the window with DialogResult true.
        /// </summary>
        public bool Execute(string strCompanyFile, IntPtr hParent, Constants.IPPLOGIN_MODE mode)
        {
            IPPLoginUpgrade ippLogin = new IPPLoginUpgrade();
            ippLogin.strCompanyFile = strCompanyFile;
            // In the window first, so the catch-all modes can set its title.
            Content = ippLogin;
            ippLogin.SetDisplayMode(mode);
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            new WindowInteropHelper(this).Owner = hParent;
            Closing += (sender, e) => ippLogin.window_Closing();
            return ShowDialog() == true;
        }
    }
}
