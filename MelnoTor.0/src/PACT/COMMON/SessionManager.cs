using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PACT.COMMON
{
    /// <summary>
    /// The signed-in context that the actions set and read (user, company, role, language,
    /// location/division, accounting dates, preferences, licence settings and caches).
    /// </summary>
    public class SessionManager
    {
        private static Dictionary<string, string> _Preferences = new Dictionary<string, string>();
        private static Dictionary<string, string> _LicenseSettings = new Dictionary<string, string>();

        public static int CompanyIndex { get; set; }
        public static string CompanyName { get; set; }
        public static string CompanyGUID { get; set; }
        public static int UserID { get; set; }
        public static string UserName { get; set; }
        public static string Password { get; set; }
        public static string UserEmail { get; set; }
        public static int RoleID { get; set; }
        public static int LanguageID { get; set; }
        public static string LanguageCode { get; set; }

        public static bool IsWeb { get; set; }
        public static bool IsWebApplication { get; set; }
        public static bool IsMobile { get; set; }

        public static long LocationID { get; set; }
        public static string LocationName { get; set; }
        public static string LocationWhere { get; set; }
        public static DataTable Locations { get; set; }
        public static long DivisionID { get; set; }
        public static string DivisionName { get; set; }
        public static string DivisionWhere { get; set; }
        public static DataTable Divisions { get; set; }

        public static DateTime AccountingDate { get; set; }
        public static int AccountingFromMonth { get; set; }
        public static int AccountingToMonth { get; set; }
        public static DateTime ReportsFromDate { get; set; }
        public static DateTime PayrollMonth { get; set; }

        // Comma separated employee NodeIDs (COM_CC50051) the user may see; set by GetEmpWhere.
        public static string sEmpFilteredEmpSeqNos { get; set; }

        public static bool IsExportPDFWithPrintOption { get; set; }
        public static string sXpsPrinterName { get; set; }

        // Table 0 of the list view definitions (GetAllListViewsDef) and the caches built from it.
        public static DataTable ListViewDef { get; set; }
        public static Dictionary<string, object> ListViewCache { get; set; } = new Dictionary<string, object>();
        public static Dictionary<string, object> LandingPageCache { get; set; } = new Dictionary<string, object>();

        // Web sessions counted against the licence: session ID -> user name, and the sessions of the application.
        public static Dictionary<string, string> UserSessesIDs { get; set; } = new Dictionary<string, string>();
        public static List<string> AppUserSessesIDs { get; set; } = new List<string>();

        // Table 2 of GetRibbonView: the feature actions assigned to the role (FeatureID, FeatureActionID, Name).
        public static DataTable RoleActions { get; set; }

        public static Dictionary<string, string> Preferences
        {
            get { return _Preferences; }
            set { _Preferences = value ?? new Dictionary<string, string>(); }
        }

        public static Dictionary<string, string> LicenseSettings
        {
            get { return _LicenseSettings; }
            set { _LicenseSettings = value ?? new Dictionary<string, string>(); }
        }

        /// <summary>
        /// True when the role holds the named action of the feature in RoleActions.
        /// </summary>
        public static bool IsActionAssigned(int FeatureID, string ActionName)
        {
            DataTable dt = RoleActions;
            if (dt == null || string.IsNullOrEmpty(ActionName) || !dt.Columns.Contains("FeatureID"))
                return false;
            string nameColumn = dt.Columns.Contains("Name") ? "Name" : (dt.Columns.Contains("ActionName") ? "ActionName" : null);
            if (nameColumn == null)
                return false;
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["FeatureID"].ToString() == FeatureID.ToString()
                    && string.Equals(dr[nameColumn].ToString().Trim(), ActionName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills sEmpFilteredEmpSeqNos with the employees the signed-in user may see: the user's own
        /// employee record and the employees reporting to it. Empty for the admin (no filter) or when
        /// the user has no employee record.
        /// </summary>
        public static void GetEmpWhere()
        {
            sEmpFilteredEmpSeqNos = string.Empty;
            if (UserID == 1 || string.IsNullOrEmpty(UserName))
                return;
            try
            {
                DataSet ds = Util.GetDataSet(CompanyIndex,
                    @"SELECT DISTINCT E.NodeID FROM COM_CC50051 E WITH(NOLOCK)
                      WHERE E.IsGroup=0 AND (E.LoginUserID=@UserName
                      OR E.RptManager IN (SELECT M.NodeID FROM COM_CC50051 M WITH(NOLOCK) WHERE M.IsGroup=0 AND M.LoginUserID=@UserName))
                      ORDER BY E.NodeID",
                    new SqlParameter("@UserName", UserName));
                if (ds.Tables.Count > 0)
                {
                    List<string> ids = new List<string>();
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        ids.Add(dr["NodeID"].ToString());
                    }
                    sEmpFilteredEmpSeqNos = string.Join(",", ids);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("SessionManager:: GetEmpWhere", ex);
            }
        }
    }
}
