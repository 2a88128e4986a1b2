// The host's part, as short as it goes: sign in (or create the account), create the online
// company and start its sync, then sign out. Run it against the stand-ins (see README).
using System;
using SetUp.IPPAPIs;
using SetUp.IPPCommonTypes;
using SetUp.QIM;
using SetUp.Utils;

class Program
{
    static int Main(string[] args)
    {
        // Fewer than three arguments print the usage and exit with 2, which sets it apart from 1
        // for a failed run and 0 for success.
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: HostExample.exe EMAIL PASSWORD COMPANY [FIRSTNAME LASTNAME]");
            return 2;
        }
        string email = args[0], password = args[1], company = args[2];
        try
        {
            IPPOperationMgr ipp = IPPOperationMgr.IPPinstance;
            ipp.PingIPPHealth();
            if (ipp.CheckUsrExists(email))
            {
                ipp.LoginAndGetOAuthTokens(email, password);
            }
            else
            {
                // A new account takes the optional fourth and fifth arguments as first and last
                // name, with an empty string where one is missing, so four arguments give an empty
                // last name.
                ipp.CreateIPPAccount(new RegisterIPPAccountRequest
                {
                    UserID = email,
                    Password = password,
                    FirstName = args.Length > 3 ? args[3] : "",
                    LastName = args.Length > 4 ? args[4] : ""
                });
                Console.WriteLine("Created the account " + email);
            }
            QBIdentityManager qim = QBIdentityManager.Instance;
            Console.WriteLine("Signed in: {0} ({1} {2})", qim.GetCurrentIAMUser(), qim.GetFirstName(), qim.GetLastName());

            ipp.CreateIPPCompany(company, false);
            // The flag is set before the start call below, and that call runs only after the
            // company has been created.
            ipp.IsStartSyncChecked = true;
            ipp.StartSetupForCompanyFileAtNow();
            Console.WriteLine("Realm: " + ipp.IppRealmId);

            // Reached only when every step above returned without throwing; any exception skips
            // the sign-out and falls through to exit code 1.
            PredictTokenExpiry.ResetIPPLogin(email);
            Console.WriteLine("Signed out");
            return 0;
        }
        catch (IPPException ex)
        {
            // This handler has to come before the general Exception handler, since C# rejects a
            // catch clause that an earlier one already covers.
            Console.Error.WriteLine("Error {0}: {1}", ex.errorCode, ex.Message);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("Error: " + ex.Message);
        }
        return 1;
    }
}
