/*
 * Builds the list of "remind me to sign in" choices shown in a drop-down. The constructor fills a
 * fixed default list. GetListOfDropDown reads a JSON array for a workflow from config, or uses the
 * built-in remindmeOptions when the key returns null. GetListRemindMeToLogin deserializes that
 * array and keeps the entries that fit the days left in the skip allowance, which is the total
 * skip days minus noOfDaysUserHasSkipped. The static fields SourceWorkflow and
 * noOfDaysUserHasSkipped are shared by all instances, and the constructor and the list builder
 * read them, so callers should set them first.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace SetUp.Utils
{

    public class Helper
    {
        /// <summary>
        /// Data contract for one JSON element. Days stays a string so the builder can use TryParse
        /// and quietly skip entries that are not numbers.
        /// </summary>
        [System.Runtime.Serialization.DataContractAttribute]
        internal class DropDowndata
        {
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string Description
            {
                get;
                set;
            }
            
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string Days
            {
                get;
                set;
            }
        }

        /// <summary>
        /// The lists built here use -1 for "Sign In Later", 0 for "Never" and a positive value for
        /// a number of days.
        /// </summary>
        public struct RemindMeToLogin
        {
            string Name { get; set; }
            int value { get; set; }
            public RemindMeToLogin(string passedName, int passedID)
            {
                this.Name = passedName;
                this.value = passedID;
            }
            public string ValueString { get { return Name; } }
            public int Value
            {
                get { return value; }
            }

        }

        public class RemindMeToLoginClass
        {
            public List<RemindMeToLogin> listOfObject { get; set; }
        }
        /// <summary>
        /// Built once in the constructor. It is returned by reference from GetDefaultList and from
        /// the GetListOfDropDown fallback, so a caller that changes the returned list changes this
        /// instance's defaults.
        /// </summary>
        List<RemindMeToLogin> objDefaultRemindMeTologin;
        /// <summary>
        /// Replaced with a new list on each GetListOfDropDown call, then filled in place by
        /// GetListRemindMeToLogin.
        /// </summary>
        List<RemindMeToLogin> objDCEListOfRemindMeToLogin;

        public static string DCE_CONFIG_GROUP = "REALMMANAGEMENT";
        public static string REMINDMELATERDATA = "Remindme";
        public static string REMINDMELATERCOMBOBOXENABLED = "Enabled";
        /// <summary>
        /// Static and shared by all instances. The "Never" option is offered only when the
        /// constructor's SourceWorkflow check passes or this is empty.
        /// </summary>
        public static string SourceWorkflow = "";
        /// <summary>
        /// Static skip count. A negative value makes the builder treat the remaining allowance as
        /// 0.
        /// </summary>
        public static int noOfDaysUserHasSkipped = 0;
        public static string totalAllowedDaysToSkip = "TotalAllowedSkipDays";
        /// <summary>
        /// Falls back to "14" when the realm-management call throws. Callers pass the result to
        /// int.Parse.
        /// </summary>
        public static  string GetTotalSkipDays(bool isCompanyFileCreate = false)
        {
            string skip = "14";
            try
            {
                skip = OIIREALMMGMT.GetTotalSkipDays(isCompanyFileCreate).ToString();
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("GetListRemindMeToLogin () is throwing exception because wrong data in DCE" + ex.ToString());

            }
            return skip;
        }
        /// <summary>
        /// For example, a total of 14 with 5 days skipped gives 9. The result can be negative.
        /// </summary>
        public static int getAdminRemainingDaysforSkip()
        {
            return (int.Parse(GetTotalSkipDays(false)) - noOfDaysUserHasSkipped);
        }
        /// <summary>
        /// For example, "7" gives today's date plus 7 days in MM/dd/yyyy form. Zero or a negative
        /// number gives an empty string, and text that is not a number makes Int32.Parse throw.
        /// </summary>
        public static string getRemindMeDate(string frequencyDays)
        {
            int numberOfDays = Int32.Parse(frequencyDays);
            string futureDateString = "";
            if (numberOfDays > 0)
            {
                var d = DateTime.Today;
                d = d.AddDays(numberOfDays);
                futureDateString = d.ToString("MM/dd/yyyy");
            }
            else{
                futureDateString = "";
            }
            return futureDateString;
        }
        public Helper()
        {
            objDefaultRemindMeTologin = new List<RemindMeToLogin>();
            objDefaultRemindMeTologin.Add(new RemindMeToLogin("Sign In Later", -1));
            objDefaultRemindMeTologin.Add(new RemindMeToLogin("In 2 days", 2));
            objDefaultRemindMeTologin.Add(new RemindMeToLogin("In 7 days", 7));
            // Adds "Never" unless both the limited admin skip and the global switch are on, and
            // then only when SourceWorkflow passes the emptiness check.
            if(!OIIREALMMGMT.OnlyLimitedSkipForAdmin() || !isRealmManagmentGlobalSwitchOn())
            {
                if (ManagedConfigEngine.Helper.IsNullOrEmpty(SourceWorkflow))
                {
                    objDefaultRemindMeTologin.Add(new RemindMeToLogin("Never", 0));
                }
            }
        }

        public List<RemindMeToLogin> GetDefaultList()
        {
            return objDefaultRemindMeTologin;
        }

        public bool GetIsUserSkipCntEnabled()
        {
            bool ret = false;
            // Only the exact value "1" enables the count. Any other value, including null, gives
            // false.
            if (ManagedConfigEngine.ConfigEngine.Instance.GetValue("REALMMANAGEMENT", "IsSKipCountEnabled") == "1")
            {
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// When the RemindMeFrequency value is null or empty, this returns DefaultRemindMeDays (7).
        /// A value that is not a number makes Int32.Parse throw.
        /// </summary>
        public int GetRemindMeDays()
        {
            int remindMeDays;
            string frequencyDays = ManagedConfigEngine.ConfigEngine.Instance.GetValue("REALMMANAGEMENT", "OIIFILEOPEN", "RemindMeFrequency");
            if (string.IsNullOrEmpty(frequencyDays))
            {
                remindMeDays = DefaultRemindMeDays;
            }
            else
            {
                remindMeDays = Int32.Parse(frequencyDays);
            }
            return remindMeDays;
        }
        /// <summary>
        /// Returns the defaults when the parsed list is null or empty. If an exception is thrown,
        /// it is logged and the list as built so far is returned.
        /// </summary>
        public List<RemindMeToLogin> GetListOfDropDown(string userworkflow="")
        {
            try
            {
                // Must exist before GetListRemindMeToLogin runs, because that method appends to
                // this field instead of making its own list.
                objDCEListOfRemindMeToLogin = new List<RemindMeToLogin>();
                string data = GetRemindMeListFromDCE(userworkflow);
                objDCEListOfRemindMeToLogin = GetListRemindMeToLogin(data);
                if (objDCEListOfRemindMeToLogin == null || objDCEListOfRemindMeToLogin.Count == 0)
                {
                    return objDefaultRemindMeTologin;
                }
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("GetListOfDropDown () is throwing exception" + ex.ToString());
            }
            
            return objDCEListOfRemindMeToLogin;
        }
        public static bool isRealmManagmentGlobalSwitchOn()
        {
            return OIIREALMMGMT.IsOIIRealmMgmtEnabled();
        }

        private string GetRemindMeListFromDCE(string workflow)
        {
            string data = "";
            try
            {
                
                // An empty workflow is read from the "CompanyfileCreate" key.
                if (string.IsNullOrEmpty(workflow))
                {
                    workflow = "CompanyfileCreate";
                }
                data = ManagedConfigEngine.ConfigEngine.Instance.GetValue(DCE_CONFIG_GROUP, workflow, "Frequency");
                // Only null falls back to the built-in options. An empty string is passed on as it
                // is, and deserializing it then fails.
                if (data == null)
                {
                    
                    data = remindmeOptions;
                }
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("GetListRemindMeToLogin () is throwing exception because wrong data in DCE" + ex.ToString());

            }
            return data;
        }
        /// <summary>
        /// Built-in JSON array in the shape DropDowndata expects, with Days written as strings.
        /// </summary>
        public string remindmeOptions = "[{" + " \"Days\":\"-1\" ,\"Description\":\"Sign In Later\"" + "}," +
                                                "{" + " \"Days\":\"2\" ,\"Description\":\"In 2 Days\"" + "}," +
                                                "{" + " \"Days\":\"7\" ,\"Description\":\"In 7 days\"" + "}]";
        public int DefaultRemindMeDays = 7;
        
        /// <summary>
        /// Appends to objDCEListOfRemindMeToLogin: "Sign In Later" first, then the filtered config
        /// entries, then possibly "Never". Any exception is logged, and the partly built list is
        /// returned.
        /// </summary>
        private List<RemindMeToLogin> GetListRemindMeToLogin(string dataForComboBox)
        {
            try
            {
                if (dataForComboBox != null)
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(DropDowndata[]));
                    MemoryStream mStream = new MemoryStream(Encoding.UTF8.GetBytes(dataForComboBox));
                    // Rewinds the stream so ReadObject starts at the first byte.
                    mStream.Position = 0;
                    DropDowndata[] remindMeData = (DropDowndata[])serializer.ReadObject(mStream);
                    int remindDays = 0;

                    objDCEListOfRemindMeToLogin.Add(new RemindMeToLogin("Sign In Later", -1));

                    // Stays 0 when the skip count is negative, which sends control to the branch
                    // that keeps every positive entry.
                    int RemainingDays = 0;
                    if (noOfDaysUserHasSkipped >= 0)
                    {
                        RemainingDays = Int32.Parse(GetTotalSkipDays()) - noOfDaysUserHasSkipped; 
                    }
                    // For example, a total of 14 with 10 days skipped leaves 4. With entries 2 and
                    // 7, only 2 is kept. When the allowance is used up, every positive entry is
                    // kept.
                    if (RemainingDays > 0)
                    {
                        foreach (var d in remindMeData)
                        {
                            remindDays = -1;
                            if (int.TryParse(d.Days, out remindDays))
                            {
                                if (remindDays > 0 && remindDays <= RemainingDays)
                                {
                                    objDCEListOfRemindMeToLogin.Add(new RemindMeToLogin(d.Description, remindDays));
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var d in remindMeData)
                        {
                            remindDays = -1;
                            if (int.TryParse(d.Days, out remindDays))
                            {
                                if (remindDays > 0)
                                {
                                    objDCEListOfRemindMeToLogin.Add(new RemindMeToLogin(d.Description, remindDays));
                                }
                            }
                        }

                    }
                    
                    // Only "Sign In Later" survived the filter. For example, 1 day left with
                    // options 2 and 7 adds "In 1 Days" with value 1.
                    if (objDCEListOfRemindMeToLogin.Count == 1 && RemainingDays > 0)
                    {
                        string label = "In " + RemainingDays.ToString() + " Days";
                        objDCEListOfRemindMeToLogin.Add(new RemindMeToLogin(label, RemainingDays));
                    }

                }

                bool isRealmManagmentGlobalSwitch = isRealmManagmentGlobalSwitchOn();
                // "Never" is added unless limited admin skip is on. Even then it is added when the
                // global switch is off and SourceWorkflow is empty. This step runs even when the
                // JSON data is null.
                if (!OIIREALMMGMT.OnlyLimitedSkipForAdmin() || (!isRealmManagmentGlobalSwitch && string.IsNullOrEmpty(SourceWorkflow)))
                {
                    objDCEListOfRemindMeToLogin.Add(new RemindMeToLogin("Never", 0));
                }

                
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("GetListRemindMeToLogin () is throwing exception because wrong data in DCE" + ex.ToString());

            }
            return objDCEListOfRemindMeToLogin;
        }
    }
}
