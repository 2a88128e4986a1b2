/*
 * Static helpers used around sign-in token expiry. ResetIPPLogin signs the user out, removes
 * stored identity information and clears the cached realm ID. It also clears the internet and
 * app-shell caches unless the "DontClearCacheOnSignout" profile value is 1. The other two methods
 * write an OCD version value to the database through FeaturesBridgeForTokenExpiry, passing the
 * same flag to both the read and the write. Every method catches and logs its own exceptions, so
 * callers never see a failure.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using ROAHelper.Utils;
using ROAHelper.Model;
using SetUp.QIM;
using SetUp.QIM.Utils;
using ManagedCommon.Utils.Tracing;

namespace SetUp.Utils
{
    public class PredictTokenExpiry
    {
        public static void ResetIPPLogin(string strOIIUser)
        {
            try
            {
                IUSHelper.SignOut(new IUSOptions(strOIIUser) { OfferingId = default(OfferingID) });
                QBIdentityManager.Instance.RemoveUserIdentityInformation();

                // Only a profile value of exactly 1 keeps the caches. Any other value clears them.
                bool alsoClearIPCache = FeaturesBridgeForTokenExpiry.GetQBDataPrivateProfileInt("Platform", "DontClearCacheOnSignout") != 1;
                ESIUtility.ClearCachedRealmIDCreatedDuringFeatureOnboarding();

                if (alsoClearIPCache)
                {
                    FeaturesBridgeForTokenExpiry.InternetSetOption(IntPtr.Zero, 42, IntPtr.Zero, 0);
                    FeaturesBridgeForTokenExpiry.AppShellClearCache();
                }
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("Error occured during Reset IPP settings : " + ex.ToString());
            }
        }
        public static void SetHardExpiryAndMigrationFlags()
        {
            try
            {
                // Sets the migration preference before the version is written. The false flag
                // selects the non-payment version value.
                FeaturesBridgeForTokenExpiry.SetDBPrefFlag("MIGRATEDFROMOAUTH1", "true");
                FeaturesBridgeForTokenExpiry.SetVersionToDB(FeaturesBridgeForTokenExpiry.GetOCDVersionValueFromMessageDB(false), false);
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("Error occured during Settings token expiry and migration flags : " + ex.ToString());
            }
        }
        public static void SetPaymentHardExpiryFlag()
        {
            try
            {
                // Same write as in SetHardExpiryAndMigrationFlags, but with true, so the payment
                // version value is read and stored.
                FeaturesBridgeForTokenExpiry.SetVersionToDB(FeaturesBridgeForTokenExpiry.GetOCDVersionValueFromMessageDB(true), true);
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("Error occured during Settings Payment HardExpiry Flag : " + ex.ToString());
            }
        }
    }
}
