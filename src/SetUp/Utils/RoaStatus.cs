using System.Linq;

//for all the interfaces
using NAAUTHTOOLLib;

namespace SetUp.Utils
{
    /// <summary>
    /// The values are implicit, 0 to 11 in declaration order, matching the trailing numbers.
    /// Inserting a member shifts every later value, which matters wherever these are stored or
    /// compared as integers.
    /// </summary>
    public enum RoaStatus
    {
        OII_LOGIN_SUCCESSFUL,                       // 0 Onboarding was successful.
        OII_LOGIN_UNSUCCESSFUL,                     // 1 Onboarding was unsuccessful due to a 401 status returned from the p-r-e-r-o-a endpoint.
        OII_EXCEPTION_PREROA_SERVER,                // 2 Onboarding was unsuccessful due to a non-401 exception (e.g. HTTP 5XX, connectivity failure) thrown by the client during outreach to the p-r-e-r-o-a endpoint.
        OII_GENERAL_EXCEPTION,                      // 3 Onboarding was unsuccessful due to a non-HTTP exception wrapped with a PreROAException thrown by the client during outreach to the p-r-e-r-o-a endpoint.
        OII_ROA_SOMEONEELSE_SELECTED,               // 4 someone deleted OAuth window
        OII_ROA_CANCEL_ClICKED,                     // 5 user has clicked on Close "i love my QBO app"
        OII_ROA_ADMIN_EMAILID_IS_EMPTY,             // 6 admin email id is empty
        OII_ROA_REALM_CREATE_STARTED,               // 7
        OII_ROA_UNKNOWN_STATUS,                     // 8
        OII_ROA_POSTPONED,                          // 9 use has opted for post pone
        OII_ROA_GUEST_EMAILID_IS_EMPTY,             //10 gues email id is empty       
        OII_RFA_COMPLETE_CLOSE_WINDOW               //11
    }
    
    // ROA IPP Download Status
    public struct stXML
    {
        public string m_strData;
        public uint m_nSize;
    }
}
