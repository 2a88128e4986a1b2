/*
 * Decides whether the IAM/sync feature may be shown. Each check in IPPVisibilityManager queries a
 * product or configuration source and stores the result in a protected flag. On failure, it also
 * records an error code in the static IPPVisibilityManagerErrCodes, whose message text can be read
 * back later. DoSystemCheck runs the checks, and IsReadyToShowIPP then combines the stored flags;
 * the upgrade and catch-all subclasses change that combination, and IPPVisibilityMgrFactory picks
 * the subclass by mode. Because the flags are set only by the checks, DoSystemCheck must run
 * before IsReadyToShowIPP.
 */
using EcoSystemConfiguration;
using ManagedCommon.Utils.Tracing;
using SetUp.IPPAPIs;
using SetUp.Utils;
using System;

namespace SetUp.Windows
{
    public class IPPVisibilityManagerErrCodes
    {
        public enum ErrorId
        {
            UnknownError,
            ININotReady,
            IPPNotReady,
            SkuNotsupported,
            CountryNotReady,
            SampleCompanyFileNotSupported,
            NotSingleLicence,
            DisabledFromConfig
        }

        private struct Error
        {
            public IPPVisibilityManagerErrCodes.ErrorId id;
            public string str;
        }


        /// <summary>
        /// Indexed by (int)ErrorId, so the entries must stay in the same order as the enum. If an
        /// enum value is appended without a matching entry, SetLastError falls back to UnknownError
        /// for it.
        /// </summary>
        private static Error[] m_ErrorDetails = new Error[] {
                                                     new Error(){id = ErrorId.UnknownError,                  str="Unknown Error. Please check log files for more details."},
                                                     new Error(){id = ErrorId.ININotReady,                   str="This functionality is disabled through INI file."},
                                                     new Error(){id = ErrorId.IPPNotReady,                   str="IPP service is down. Please try later."},
                                                     new Error(){id = ErrorId.SkuNotsupported,               str="This feature is not supported for this SKU."},
                                                     new Error(){id = ErrorId.CountryNotReady,               str="This feature is not supported for this country."},
                                                     new Error(){id = ErrorId.SampleCompanyFileNotSupported, str="This feature is not supported for sample company files."},
                                                     new Error(){id = ErrorId.NotSingleLicence,              str="This feature is not supported for multi licence flavor of Quickbooks."},
                                                     new Error(){id = ErrorId.DisabledFromConfig,              str="This feature is suppressed from configuration file."}

                                                      };

        /// <summary>
        /// Shared by all callers and overwritten by each failure, so it holds only the most recent
        /// one. Before any failure it is UnknownError, the enum's zero value.
        /// </summary>
        private static ErrorId m_lastErrId;

        public static void SetLastError(ErrorId errId)
        {
            
            // Ids past the end of the table are replaced with UnknownError, which keeps the lookup
            // below in range.
            if(m_ErrorDetails.Length> (int)errId )
                m_lastErrId = errId;
            else
                m_lastErrId = ErrorId.UnknownError;
            
            TraceMessage.Error(m_ErrorDetails[(int)m_lastErrId].str);
        }

        public static string GetLastError()
        {
          return m_ErrorDetails[(int)m_lastErrId].str;
        }
    }

    public interface IIPPVisibilityManagerInterface
    {
        
        bool DoSystemCheck();
        bool IsReadyToShowIPP();
        bool IsNotSampleCompanyFile();
    }

    public class IPPVisibilityManager : IIPPVisibilityManagerInterface
    {
        /// <summary>
        /// Flags start false, except SKU and config support, which start true. A check that never
        /// ran therefore counts as passed for those two and as failed for the others.
        /// </summary>
        protected bool _bIPPReady;
        protected bool _bINIReady;
        protected bool _bskuReady = true;
        protected bool _bCountryReady;
        protected bool _bIsNotSampleCompanyFile;
        protected bool _bIsSingleSeat;
        protected bool _bIsESISupportedFromConfigFile = true;

        ProxyToQB m_ProxyToQB;
        public IPPVisibilityManager()
        {
            m_ProxyToQB = new ProxyToQB();
        }

        public bool DoSystemCheck()
        {
            ManagedCommon.Utils.Tracing.TraceMessage.Info("DoSystemCheck called");
            // Short-circuits: if the country check fails, the INI, SKU, single-seat and config
            // checks never run, and their flags keep their initial values.
            return (DoCountryCheck() && DoINICheck() && DoSKUCheck() && DoSingleSeatCheck() && DoConfigCheck());
        }

        bool DoConfigCheck()
        {
            _bIsESISupportedFromConfigFile = EcoSystemConfiguration.QBEcoSystemConfiguration.Instance().EcoSystemEnableInESI; 
            TraceMessage.Info("DoConfigCheck :" + _bIsESISupportedFromConfigFile.ToString());
            if (!_bIsESISupportedFromConfigFile)
            {
                IPPVisibilityManagerErrCodes.SetLastError(IPPVisibilityManagerErrCodes.ErrorId.DisabledFromConfig);
            }
            return _bIsESISupportedFromConfigFile;
        }

        bool DoINICheck()
        {
            _bINIReady = m_ProxyToQB.CanShowIPPWindow();
            TraceMessage.Info("DoINICheck" + _bINIReady.ToString());
            if (!_bINIReady)
            {   
                IPPVisibilityManagerErrCodes.SetLastError(IPPVisibilityManagerErrCodes.ErrorId.ININotReady);
            }

            return _bINIReady;
        }

        bool DoSKUCheck()
        {
            _bskuReady =  ProxyToQB.IsSupportedSKUForEcosysytem();
            TraceMessage.Info("DoSKUCheck" + _bskuReady.ToString());
            if (!_bskuReady)
            {
                IPPVisibilityManagerErrCodes.SetLastError(IPPVisibilityManagerErrCodes.ErrorId.SkuNotsupported);
            }
            return _bskuReady;
        }

        /// <summary>
        /// Not part of DoSystemCheck. An exception sets the flag false and is logged, but unlike a
        /// false ping result it records no error code.
        /// </summary>
        public virtual bool DoIPPCheck()
        {
            try
            {
                _bIPPReady = true;
                _bIPPReady = IPPOperationMgr.IPPinstance.PingIPPHealth();
                if (!_bIPPReady)
                {
                     IPPVisibilityManagerErrCodes.SetLastError(IPPVisibilityManagerErrCodes.ErrorId.IPPNotReady);
                }
            }
            catch(Exception ex)
            {
                _bIPPReady = false;
                TraceMessage.Error("error occured in PingIPPHealth event" + ex.ToString()); 
            }
            return _bIPPReady;
        }

        public virtual bool DoSingleSeatCheck()
        {
            _bIsSingleSeat = ProxyToQB.IsSingleLicense();
            TraceMessage.Info("DoSingleSeatCheck :" + _bIsSingleSeat.ToString());
            if (!_bIsSingleSeat)
            {
                IPPVisibilityManagerErrCodes.SetLastError(IPPVisibilityManagerErrCodes.ErrorId.NotSingleLicence);
            }
            return _bIsSingleSeat;
        }

        public virtual bool IsReadyToShowIPP()
        {
            // All five stored flags must be true; none of the checks is rerun here.
            return _bCountryReady && _bINIReady && _bskuReady && _bIsSingleSeat && _bIsESISupportedFromConfigFile;
        }

        public virtual bool IsNotSampleCompanyFile()
        {
            _bIsNotSampleCompanyFile = !ProxyToQB.IsSampleCompanyFile();
            if (!_bIsNotSampleCompanyFile)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("It is a Sample company file ");
                IPPVisibilityManagerErrCodes.SetLastError(IPPVisibilityManagerErrCodes.ErrorId.SampleCompanyFileNotSupported);
            }
            return _bIsNotSampleCompanyFile;
        }

        public static bool IsIAMMandatory()
        {
            // IsIAMMandatory2 is the same test without the admin requirement.
            return (ProxyToQB.IsAdminUser() && ProxyToQB.IsSupportedSKUForEcosysytem() && ProxyToQB.IsSingleLicense());
        }

        public static bool IsIAMMandatory2()
        {
            return (ProxyToQB.IsSupportedSKUForEcosysytem() && ProxyToQB.IsSingleLicense());
        }

        /// <summary>
        /// Records CountryNotReady when the check fails, as the other checks record theirs.
        /// </summary>
        public bool DoCountryCheck()
        {
            // Ready is the negation of IsCountryCAUK, so a true result from that call blocks the
            // feature.
            ManagedCommon.Utils.ProxyToQb ProxyToQBCountryCheck = new ManagedCommon.Utils.ProxyToQb();
            _bCountryReady = !ProxyToQBCountryCheck.IsCountryCAUK();
             TraceMessage.Info("DoCountryCheck" + _bCountryReady.ToString());
            if (!_bCountryReady)
            {
                IPPVisibilityManagerErrCodes.SetLastError(IPPVisibilityManagerErrCodes.ErrorId.CountryNotReady);
            }
            return _bCountryReady;
        }
    }

    /// <summary>
    /// Used for catch-all (non-upgrade) mode. Only the country flag and a fresh sample-file check
    /// decide the result; the INI, SKU, single-seat and config flags are ignored here.
    /// </summary>
    public class IPPVisibilityManagerCatchAll : IPPVisibilityManager
    {

        public override bool IsReadyToShowIPP()
        {
            bool retVal = (_bCountryReady  && IsNotSampleCompanyFile());
            if (!retVal)
            {
                TraceMessage.Error("IPPVisibilityManagerCatchAll IsReadyToShowIPP");
                // When the country flag is false, && skips the sample check, and the
                // CountryNotReady message recorded by DoCountryCheck is shown. Otherwise, a
                // failing sample check has just recorded SampleCompanyFileNotSupported.
                ESIUtility.ShowWarningMessage(IPPVisibilityManagerErrCodes.GetLastError());
            }
            return retVal;
        }
    }

    public class IPPVisibilityManagerUpgrade : IPPVisibilityManager
    {
        /// <summary>
        /// Upgrade mode needs the upgrade switch in the ecosystem configuration, plus the country,
        /// INI, SKU and single-seat flags and a non-sample file. The ESI flag set by DoConfigCheck
        /// is not consulted here.
        /// </summary>
        public override bool IsReadyToShowIPP()
        {
            return (QBEcoSystemConfiguration.Instance().EcoSystemEnableInUpgrade && 
                _bCountryReady && _bINIReady && _bskuReady && _bIsSingleSeat && IsNotSampleCompanyFile());
        }
    }
    

    
    public class IPPVisibilityMgrFactory
    {
        /// <summary>
        /// Private constructor, so the class is used only through the static Instance method.
        /// </summary>
        IPPVisibilityMgrFactory() {}
        /// <summary>
        /// Returns a new manager on every call: true selects IPPVisibilityManagerUpgrade, and false
        /// selects IPPVisibilityManagerCatchAll.
        /// </summary>
        public static IIPPVisibilityManagerInterface Instance(bool upgrade)
        {   
            if (upgrade)
            {
                TraceMessage.Info("IPPVisibilityManagerUpgrade called");
                return new IPPVisibilityManagerUpgrade();
            }
            TraceMessage.Info("IPPVisibilityManagerCatchAll called");
            return new IPPVisibilityManagerCatchAll();
        }
    }
}
