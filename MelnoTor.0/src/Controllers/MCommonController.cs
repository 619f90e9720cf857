/*
 * Loads and refreshes the static per-session state held in SessionManager for a signed-in user,
 * and wraps the database layer for queries and stored procedures. SetSessionManager checks the
 * user's stored details first. On a positive company index it then fills preferences, user and
 * role IDs, and location and division scopes. GetSessionManger assigns the IDs directly and loads
 * the ribbon view, whose first table CheckLicense prunes against LicenseSettings. The query
 * helpers read UserID, LanguageID and CompanyIndex from SessionManager, so those must be set
 * first. InitVariables retypes a VoucherGenerator's grid and data columns and rebuilds its field
 * lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Http;

using ExpnParseEval;

using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.VIEWMODEL;
using System.Net.Http;
using Newtonsoft.Json;
using System.Web.Security;
using MelnoTor._0.Models;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {

        /// <summary>
        /// Public expression evaluator, created new with each controller instance.
        /// </summary>
        public ExpnParseEval.ExpnParseEval eval = new ExpnParseEval.ExpnParseEval();

        /// <summary>
        /// Public entry point that hands the argument list and stored procedure name to the private
        /// Get and returns its DataSet unchanged.
        /// </summary>
        public DataSet GetData(int CompanyIndex, System.Collections.ArrayList Param, string SpName)
        {
            return Get(CompanyIndex, Param, SpName);
        }
        /// <summary>
        /// Creates a General object and lets it run the procedure for the given company. Any
        /// exception is caught, and the empty DataSet made beforehand is returned. Callers
        /// therefore never get null, but they should check Tables.Count before reading Tables[0].
        /// </summary>
        private DataSet Get(int CompanyIndex, System.Collections.ArrayList Param, string SpName)
        {
            DataSet ds = new DataSet();
            try
            {
                General t = new General();
                // The flag is set before the call, so Get runs with offline mode turned off.
                t.IsOffline = false;
                ds = t.Get(CompanyIndex, Param, SpName);
                return ds;
            }
            catch (Exception ex)
            {

                // This is the DataSet created before the try block, so on failure the caller
                // receives a set with no tables rather than an exception.
                return ds;

            }
        }
        /// <summary>
        /// Packs the query text, UserID and LanguageID into the list in that order. DBHandler
        /// receives them by position together with CompanyIndex, so the order must not change. All
        /// three session values must be set before this is called.
        /// </summary>
        public System.Data.DataSet GetDataSet(string Query)
        {
            System.Collections.ArrayList Params = new System.Collections.ArrayList();
            Params.Add(Query);
            Params.Add(PACT.COMMON.SessionManager.UserID);
            Params.Add(PACT.COMMON.SessionManager.LanguageID);
            PACT.DBHandler.DBHandler objDBAccess = new PACT.DBHandler.DBHandler();
            System.Data.DataSet ds = objDBAccess.GetDataSet(PACT.COMMON.SessionManager.CompanyIndex, Params);
            return ds;
        }
        /// <summary>
        /// Same as the single-argument overload, except that it first writes the query to the debug
        /// log under the Method label.
        /// </summary>
        public System.Data.DataSet GetDataSet(string Query, string Method)
        {
            System.Collections.ArrayList Params = new System.Collections.ArrayList();
            Params.Add(Query);
            Params.Add(PACT.COMMON.SessionManager.UserID);
            Params.Add(PACT.COMMON.SessionManager.LanguageID);
            PACT.DBHandler.DBHandler objDBAccess = new PACT.DBHandler.DBHandler();
            // The query is logged before it runs, so it shows in the log even when GetDataSet then
            // throws.
            PACT.COMMON.Logger.DebugLog(Method, ":: Query: " + Query, string.Empty);
            System.Data.DataSet ds = objDBAccess.GetDataSet(PACT.COMMON.SessionManager.CompanyIndex, Params);
            return ds;
        }
        /// <summary>
        /// Stores the four IDs in SessionManager, then builds the ribbon-view argument list: user,
        /// role, language, a web flag, a mobile flag and a license XML string. It prunes the first
        /// returned table with CheckLicense and keeps table 2 as RoleActions. Any exception is
        /// caught and the method returns normally. IDs assigned before the failure stay in the
        /// session.
        /// </summary>
        public void GetSessionManger(int UserID, int RoleID, int LanguageID, int CompanyIndex)
        {
            try
            {
                System.Data.DataSet ds = null;
                PACT.COMMON.SessionManager.UserID = UserID;
                PACT.COMMON.SessionManager.RoleID = RoleID;
                PACT.COMMON.SessionManager.LanguageID = LanguageID;
                PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                PACT.COMMON.Logger.InfoLog("RibbonGenerator:: Inside GetRibbonView");
                System.Collections.ArrayList Params = new System.Collections.ArrayList();
                Params.Add(PACT.COMMON.SessionManager.UserID);
                Params.Add(PACT.COMMON.SessionManager.RoleID);
                Params.Add(PACT.COMMON.SessionManager.LanguageID);
                // The web and mobile booleans are sent as the integers 1 or 0, in the fourth and
                // fifth positions.
                if (PACT.COMMON.SessionManager.IsWeb)
                {
                    Params.Add(1);
                }
                else
                {
                    Params.Add(0);
                }
                if (PACT.COMMON.SessionManager.IsMobile)
                {
                    Params.Add(1);
                }
                else
                {
                    Params.Add(0);
                }

                // Builds the license fragment. For example, POS set to "false" on a web session
                // with WebCC "3" yields "<XML><POS>0</POS><WebCC>3</WebCC></XML>". The POS test
                // ignores case because the value is upper-cased before comparison.
                System.Text.StringBuilder sbLicense = new System.Text.StringBuilder();
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("POS") && (PACT.COMMON.SessionManager.LicenseSettings["POS"].ToUpper() == "FALSE"))
                {
                    sbLicense.Append("<POS>0</POS>");
                }
                if ((PACT.COMMON.SessionManager.IsMobile && PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("TabMobileCC")) && (PACT.COMMON.SessionManager.LicenseSettings["TabMobileCC"].Trim().Length > 0 && PACT.COMMON.SessionManager.LicenseSettings["TabMobileCC"] != "0"))
                {
                    sbLicense.Append("");
                }
                // WebCC is added only for web sessions where the key exists and its trimmed value
                // is non-empty and not "0".
                if ((PACT.COMMON.SessionManager.IsWeb && PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("WebCC")) && (PACT.COMMON.SessionManager.LicenseSettings["WebCC"].Trim().Length > 0 && PACT.COMMON.SessionManager.LicenseSettings["WebCC"] != "0"))
                {
                    sbLicense.Append("<WebCC>").Append(PACT.COMMON.SessionManager.LicenseSettings["WebCC"]).Append("</WebCC>");
                }
                // The XML wrapper is added only when some element was appended. Otherwise an empty
                // string is passed.
                if (sbLicense.Length > 0)
                {
                    sbLicense.Insert(0, "<XML>");
                    sbLicense.Append("</XML>");
                }
                // A web application always sends an empty string in the sixth position, whatever
                // fragment was built above.
                if (PACT.COMMON.SessionManager.IsWebApplication)
                {
                    Params.Add(string.Empty);
                }
                else
                {
                    Params.Add(sbLicense.ToString());
                }
                PACT.DBHandler.DBHandler objDBAccess = new PACT.DBHandler.DBHandler();
                ds = objDBAccess.GetRibbonView(PACT.COMMON.SessionManager.CompanyIndex, Params);
                // CheckLicense removes rows from ds.Tables[0] in place. The result must have at
                // least three tables, because table 2 is read next.
                CheckLicense(ds.Tables[0]);
                PACT.COMMON.SessionManager.RoleActions = ds.Tables[2];            
            }
            catch (System.Exception exc)
            {

            }
        }

        /// <summary>
        /// Looks up the user with company index 0. The user counts as authenticated only when a row
        /// comes back with no ErrorMessage column, Status exactly "Active", and a decrypted
        /// password equal to pass. Otherwise no session field is touched and the method returns
        /// without error. Once authenticated and given a positive CompanyIndex, it runs a second,
        /// company-specific lookup that sets IDs, preferences and location and division scope. Any
        /// exception is logged and rethrown.
        /// </summary>
        public void SetSessionManager(int CompanyIndex, string UserName, string pass)
        {
            try
            {
                PACT.MODEL.Administration objAdmin = new PACT.MODEL.Administration();
                long _LocationID;
                System.Data.DataSet ds = objAdmin.GetClientUserDetails(0, UserName, out _LocationID);
                bool isAuthenticated = false;

                // The conditions are evaluated left to right and stop at the first false one. The
                // null, table-count and row-count tests therefore guard the Rows[0] accesses that
                // follow. The Status comparison is case-sensitive.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && (!ds.Tables[0].Columns.Contains("ErrorMessage")) && ds.Tables[0].Rows[0]["Status"].ToString() == "Active" && AddUsersViewModel.Decrypt(ds.Tables[0].Rows[0]) == pass)
                {
                    isAuthenticated = true;
                    PACT.COMMON.SessionManager.UserName = UserName;
                    PACT.COMMON.SessionManager.Password = pass;
                    PACT.COMMON.SessionManager.LocationName = string.Empty;
                    PACT.COMMON.SessionManager.DivisionName = string.Empty;
                    // Language is always reset to ID 1 with code "en-US" on authentication.
                    PACT.COMMON.SessionManager.LanguageID = 1;
                    PACT.COMMON.SessionManager.LanguageCode = "en-US";

                    // Trims the company table to the licensed maximum. For example, 5 rows with
                    // MaxCompanies "3" removes index 4 and then index 3, leaving 3 rows. A
                    // non-numeric or zero value parses to 0, and no rows are removed.
                    if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 1 && PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("MaxCompanies"))
                    {
                        int maxCmp = 0;
                        int.TryParse(PACT.COMMON.SessionManager.LicenseSettings["MaxCompanies"], out maxCmp);
                        if (maxCmp > 0)
                        {
                            // Removing from the highest index down keeps the indices of the rows
                            // not yet visited unchanged.
                            for (int i = ds.Tables[1].Rows.Count - 1; i >= maxCmp; i--)
                            {
                                ds.Tables[1].Rows.RemoveAt(i);
                            }
                        }
                    }

                    // Provisional ID: 1 only when the stored UserName is exactly "admin",
                    // otherwise 0. The company-specific lookup below replaces it when that lookup
                    // succeeds.
                    if (ds.Tables[0].Rows[0]["UserName"].ToString()=="admin")
                    {
                        PACT.COMMON.SessionManager.UserID = 1;
                    }
                    else
                    {
                        PACT.COMMON.SessionManager.UserID = 0;
                    }

                    // The session is recorded only when MaxWebSessions parses above 0 and the
                    // current session ID is already in AppUserSessesIDs. It must also be absent
                    // from UserSessesIDs, and the user ID must not be 1. This reads
                    // HttpContext.Current.Session, so it needs a request with session state.
                    if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("MaxWebSessions"))
                    {
                        int maxsession = 0;
                        int.TryParse(PACT.COMMON.SessionManager.LicenseSettings["MaxWebSessions"], out maxsession);
                        if (maxsession > 0)
                        {
                            // The ContainsKey test keeps one session ID from being added to
                            // UserSessesIDs twice.
                            if (PACT.COMMON.SessionManager.AppUserSessesIDs.Contains(System.Web.HttpContext.Current.Session.SessionID) && PACT.COMMON.SessionManager.UserSessesIDs.ContainsKey(System.Web.HttpContext.Current.Session.SessionID) == false && PACT.COMMON.SessionManager.UserID != 1)
                            {
                                PACT.COMMON.SessionManager.UserSessesIDs.Add(System.Web.HttpContext.Current.Session.SessionID, PACT.COMMON.SessionManager.UserName);
                            }
                        }
                    }
                }

                // The second phase runs only for an authenticated user with a positive company
                // index. Index 0 stops after the checks above.
                if (isAuthenticated && CompanyIndex > 0)
                {
                    PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                    // The earlier result is replaced by the company-specific one. Below, table 0
                    // supplies UserID, RoleID and Email1, table 3 the user's locations, table 5
                    // Locations and table 6 Divisions.
                    ds = objAdmin.GetClientUserDetails(CompanyIndex, UserName, out _LocationID);
                    // Global Prefernces
                    PACT.COMMON.SessionManager.Preferences = new Dictionary<string, string>();
                    // Preferences are rebuilt from scratch for the chosen company, so values from
                    // an earlier company do not carry over.
                    NotificationHandler _notificationHandler = new NotificationHandler(PACT.COMMON.SessionManager.CompanyIndex);
                    System.Data.DataSet dsPref = _notificationHandler.GetGlobalPreferences();
                    PACT.COMMON.SessionManager.Preferences.Clear();
                    if (dsPref.Tables.Count > 0)
                    {
                        for (int i = 0; i < dsPref.Tables[0].Rows.Count; i++)
                        {
                            // When DBText repeats, the first row's Value is kept and later
                            // duplicates are skipped.
                            if (PACT.COMMON.SessionManager.Preferences.ContainsKey(dsPref.Tables[0].Rows[i]["DBText"].ToString()) == false)
                            {
                                PACT.COMMON.SessionManager.Preferences.Add(dsPref.Tables[0].Rows[i]["DBText"].ToString(), dsPref.Tables[0].Rows[i]["Value"].ToString());
                            }

                        }
                    }
                    // Needs more than three tables. With four or five tables only UserID, RoleID
                    // and UserEmail are set. Exactly six also sets Locations, and more than six
                    // also sets Divisions.
                    if (ds != null && ds.Tables.Count > 3 && !ds.Tables[0].Columns.Contains("ErrorMessage"))
                    {
                        PACT.COMMON.SessionManager.UserID = Convert.ToInt32(ds.Tables[0].Rows[0]["UserID"]);
                        PACT.COMMON.SessionManager.RoleID = Convert.ToInt32(ds.Tables[0].Rows[0]["RoleID"]);
                        PACT.COMMON.SessionManager.UserEmail = ds.Tables[0].Rows[0]["Email1"].ToString();
                        if (ds.Tables.Count == 6)
                        {
                            PACT.COMMON.SessionManager.Locations = ds.Tables[5];
                            // A single location row sets LocationID, LocationName and
                            // LocationWhere from that row. Otherwise LocationWhere is a
                            // comma-joined list, so NodeIDs 4, 7 and 9 give "4,7,9". Zero rows
                            // give "" and leave LocationID as it was.
                            if (ds.Tables[3].Rows.Count == 1)
                            {
                                PACT.COMMON.SessionManager.LocationID = Convert.ToInt64(ds.Tables[3].Rows[0]["NodeID"].ToString());
                                PACT.COMMON.SessionManager.LocationName = ds.Tables[3].Rows[0]["Name"].ToString();

                                PACT.COMMON.SessionManager.LocationWhere = PACT.COMMON.SessionManager.LocationID.ToString();
                            }
                            else
                            {
                                string strID = "";
                                for (int i = 0; i < ds.Tables[3].Rows.Count; i++)
                                {
                                    strID += ds.Tables[3].Rows[i]["NodeID"].ToString();
                                    // The comma is added after every ID except the last, so the
                                    // list has no trailing separator.
                                    if (i < ds.Tables[3].Rows.Count - 1)
                                    {
                                        strID += ",";
                                    }
                                }
                                PACT.COMMON.SessionManager.LocationWhere = strID;
                            }
                        }
                        else if (ds.Tables.Count > 6)
                        {
                            // Same as the six-table case, except Divisions is also taken from
                            // table 6.
                            PACT.COMMON.SessionManager.Locations = ds.Tables[5];
                            PACT.COMMON.SessionManager.Divisions = ds.Tables[6];
                            if (ds.Tables[3].Rows.Count == 1)
                            {
                                PACT.COMMON.SessionManager.LocationID = Convert.ToInt64(ds.Tables[3].Rows[0]["NodeID"].ToString());
                                PACT.COMMON.SessionManager.LocationName = ds.Tables[3].Rows[0]["Name"].ToString();
                                PACT.COMMON.SessionManager.LocationWhere = PACT.COMMON.SessionManager.LocationID.ToString();
                            }
                            else
                            {
                                string strID = "";
                                for (int i = 0; i < ds.Tables[3].Rows.Count; i++)
                                {
                                    strID += ds.Tables[3].Rows[i]["NodeID"].ToString();
                                    if (i < ds.Tables[3].Rows.Count - 1)
                                    {
                                        strID += ",";
                                    }
                                }
                                PACT.COMMON.SessionManager.LocationWhere = strID;
                            }
                        }
                        // Preferences is indexed directly here, so EnableLocationWise and
                        // EnableDivisionWise must both exist. A missing key throws
                        // KeyNotFoundException, which the outer catch logs and rethrows. The
                        // values are compared case-sensitively with "True" and "False".
                        if (ds.Tables[3].Columns.Count > 3)
                        {
                            // Location-wise on with division-wise either on or off takes this
                            // branch. It overwrites LocationName with "location", replacing any
                            // name taken from table 3. Division details are filled only when
                            // division-wise is also "True".
                            if ((PACT.COMMON.SessionManager.Preferences["EnableLocationWise"] == "True" && PACT.COMMON.SessionManager.Preferences["EnableDivisionWise"] == "False") || (PACT.COMMON.SessionManager.Preferences["EnableDivisionWise"] == "True" && PACT.COMMON.SessionManager.Preferences["EnableLocationWise"] == "True"))
                            {
                                PACT.COMMON.SessionManager.LocationName = "location";
                                if (PACT.COMMON.SessionManager.Preferences["EnableDivisionWise"] == "True")
                                {
                                    PACT.COMMON.SessionManager.DivisionName = "Division";
                                    // One division row sets DivisionID, DivisionName and
                                    // DivisionWhere from it. The test on the table count avoids
                                    // reading a table 6 that is not there.
                                    if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count == 1)
                                    {
                                        PACT.COMMON.SessionManager.DivisionID = Convert.ToInt64(ds.Tables[6].Rows[0]["NodeID"].ToString());
                                        PACT.COMMON.SessionManager.DivisionName = ds.Tables[6].Rows[0]["Division"].ToString();
                                        PACT.COMMON.SessionManager.DivisionWhere = ds.Tables[6].Rows[0]["NodeID"].ToString();
                                    }
                                    // With several divisions, the ID and name come from the first
                                    // row and DivisionWhere lists every NodeID. For example, rows
                                    // 2 and 5 give "2,5".
                                    if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 1)
                                    {
                                        PACT.COMMON.SessionManager.DivisionID = Convert.ToInt64(ds.Tables[6].Rows[0]["NodeID"].ToString());
                                        PACT.COMMON.SessionManager.DivisionName = Convert.ToString(ds.Tables[6].Rows[0]["Division"].ToString());
                                        PACT.COMMON.SessionManager.DivisionWhere = "";
                                        for (int j = 0; j < ds.Tables[6].Rows.Count; j++)
                                        {
                                            PACT.COMMON.SessionManager.DivisionWhere += ds.Tables[6].Rows[j]["NodeID"].ToString();
                                            if (j < ds.Tables[6].Rows.Count - 1)
                                            {
                                                PACT.COMMON.SessionManager.DivisionWhere += ",";
                                            }
                                        }
                                    }
                                }
                            }
                            else if (PACT.COMMON.SessionManager.Preferences["EnableDivisionWise"] == "True" && PACT.COMMON.SessionManager.Preferences["EnableLocationWise"] == "False")
                            {
                                PACT.COMMON.SessionManager.DivisionName = "Division";
                                if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count == 1)
                                {
                                    PACT.COMMON.SessionManager.DivisionID = Convert.ToInt64(ds.Tables[6].Rows[0]["NodeID"].ToString());
                                    PACT.COMMON.SessionManager.DivisionName = ds.Tables[6].Rows[0]["Division"].ToString();
                                    PACT.COMMON.SessionManager.DivisionWhere = ds.Tables[6].Rows[0]["NodeID"].ToString();
                                }
                                if (ds.Tables.Count > 6 && ds.Tables[6].Rows.Count > 1)
                                {
                                    PACT.COMMON.SessionManager.DivisionID = Convert.ToInt64(ds.Tables[6].Rows[0]["NodeID"].ToString());
                                    PACT.COMMON.SessionManager.DivisionName = Convert.ToString(ds.Tables[6].Rows[0]["Division"].ToString());
                                    PACT.COMMON.SessionManager.DivisionWhere = "";
                                    for (int j = 0; j < ds.Tables[6].Rows.Count; j++)
                                    {
                                        PACT.COMMON.SessionManager.DivisionWhere += ds.Tables[6].Rows[j]["NodeID"].ToString();
                                        if (j < ds.Tables[6].Rows.Count - 1)
                                        {
                                            PACT.COMMON.SessionManager.DivisionWhere += ",";
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When table 3 has three or fewer columns, only CompanyIndex is
                            // assigned again, to the value it already received above.
                            PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                        }

                    }
                }
            }
            catch (System.Exception exc)
            {
                // The bare throw rethrows the same exception with its original stack trace after
                // logging it.
                PACT.COMMON.Logger.DebugLog("SetSessionManager", exc.ToString(), string.Empty);
                throw;
            }
        }


        /// <summary>
        /// Reloads the list-view definitions into SessionManager.ListViewDef, or null when no table
        /// comes back. It then empties the list-view and landing-page caches so their entries are
        /// built again from the new definitions. If the load throws, the exception is caught and
        /// the caches are left as they were.
        /// </summary>
        public void RefreshListViewDef()
        {
            try
            {
                PACT.MODEL.Administration obj = new PACT.MODEL.Administration();
                System.Data.DataSet ds = obj.GetAllListViewsDef();
                if (ds != null && ds.Tables.Count > 0)
                {
                    SessionManager.ListViewDef = ds.Tables[0];
                }
                else
                {
                    SessionManager.ListViewDef = null;
                }
                // Both caches are null-checked because they may not have been created yet in this
                // session.
                if (SessionManager.ListViewCache != null)
                {
                    SessionManager.ListViewCache.Clear();
                }
                if (SessionManager.LandingPageCache != null)
                {
                    SessionManager.LandingPageCache.Clear();
                }

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Removes rows from dt in place according to LicenseSettings. A key counts as disabled
        /// only when present and equal to "false" in any letter case. A missing key or any other
        /// value keeps the rows. With a FeatureActionID column, each disabled key removes its
        /// listed IDs; for example, Budget "False" removes every row with FeatureActionID 6194.
        /// With a DocumentType column, the same is done by document type. A table with neither
        /// column is returned unchanged.
        /// </summary>
        public static void CheckLicense(DataTable dt)
        {
            DataRow[] drs;
            if (dt.Columns.Contains("FeatureActionID"))
            {
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("MRP") && PACT.COMMON.SessionManager.LicenseSettings["MRP"].ToUpper() == "FALSE")
                {
                    // 4568,4576
                    drs = dt.Select("FeatureActionID=4568 or FeatureActionID=4576");
                    // Select returns a separate array, so rows can be removed while looping over
                    // it. Looping over dt.Rows directly while removing would throw.
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("POS") && PACT.COMMON.SessionManager.LicenseSettings["POS"].ToUpper() == "FALSE")
                {
                    // 4699
                    drs = dt.Select("FeatureActionID=4699");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("Budget") && PACT.COMMON.SessionManager.LicenseSettings["Budget"].ToUpper() == "FALSE")
                {
                    // 6194
                    drs = dt.Select("FeatureActionID=6194");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("AssetManagement") && PACT.COMMON.SessionManager.LicenseSettings["AssetManagement"].ToUpper() == "FALSE")
                {
                    // 4752,4872,6337,6379,6384,3085
                    drs = dt.Select("FeatureActionID in (4752,4872,6337,6379,6384,3085)");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("ChequeDiscounting") && PACT.COMMON.SessionManager.LicenseSettings["ChequeDiscounting"].ToUpper() == "FALSE")
                {
                    // 3763
                    drs = dt.Select("FeatureActionID=3763");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("ChequeBookManagement") && PACT.COMMON.SessionManager.LicenseSettings["ChequeBookManagement"].ToUpper() == "FALSE")
                {
                    // 2869,
                    drs = dt.Select("FeatureActionID=2869");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("LCTR") && PACT.COMMON.SessionManager.LicenseSettings["LCTR"].ToUpper() == "FALSE")
                {
                    // 2872,2873
                    drs = dt.Select("FeatureActionID=2872 or FeatureActionID=2873");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("Batches") && PACT.COMMON.SessionManager.LicenseSettings["Batches"].ToUpper() == "FALSE")
                {
                    // 133
                    drs = dt.Select("FeatureActionID=133");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("Barcode") && PACT.COMMON.SessionManager.LicenseSettings["Barcode"].ToUpper() == "FALSE")
                {
                    // 3755
                    drs = dt.Select("FeatureActionID=3755");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("ReOrderManagement") && PACT.COMMON.SessionManager.LicenseSettings["ReOrderManagement"].ToUpper() == "FALSE")
                {
                    // 35,
                    drs = dt.Select("FeatureActionID=35");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("PaymentTerms") && PACT.COMMON.SessionManager.LicenseSettings["PaymentTerms"].ToUpper() == "FALSE")
                {
                    // 3756
                    drs = dt.Select("FeatureActionID=3756");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("DiscountTerms") && PACT.COMMON.SessionManager.LicenseSettings["DiscountTerms"].ToUpper() == "FALSE")
                {
                    // 3757
                    drs = dt.Select("FeatureActionID=3757");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("Schemes") && PACT.COMMON.SessionManager.LicenseSettings["Schemes"].ToUpper() == "FALSE")
                {
                    // 2874
                    drs = dt.Select("FeatureActionID=2874");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("DimensionMapping") && PACT.COMMON.SessionManager.LicenseSettings["DimensionMapping"].ToUpper() == "FALSE")
                {
                    // 151
                    drs = dt.Select("FeatureActionID=151");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("TemporaryProduct") && PACT.COMMON.SessionManager.LicenseSettings["TemporaryProduct"].ToUpper() == "FALSE")
                {
                    // 1888
                    drs = dt.Select("FeatureActionID=1888");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("HirePurchase") && PACT.COMMON.SessionManager.LicenseSettings["HirePurchase"].ToUpper() == "FALSE")
                {
                    // 140
                    drs = dt.Select("FeatureActionID=140");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                // A web application whose Web key is "false" loses every row, not just selected
                // features.
                if (PACT.COMMON.SessionManager.IsWebApplication && PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("Web") && PACT.COMMON.SessionManager.LicenseSettings["Web"].ToUpper() == "FALSE")
                {
                    // Removing from the last index down keeps the remaining indices valid. For 3
                    // rows this calls RemoveAt(2), RemoveAt(1) and then RemoveAt(0).
                    for (int i = dt.Rows.Count - 1; i >= 0; i--)
                    {
                        dt.Rows.RemoveAt(i);
                    }
                }
                // Same full clear for a mobile session whose TabMobile key is "false".
                if (PACT.COMMON.SessionManager.IsMobile && PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("TabMobile") && PACT.COMMON.SessionManager.LicenseSettings["TabMobile"].ToUpper() == "FALSE")
                {
                    for (int i = dt.Rows.Count - 1; i >= 0; i--)
                    {
                        dt.Rows.RemoveAt(i);
                    }
                }
            }
            // This check does not depend on the FeatureActionID block, so a table with both
            // columns goes through both passes.
            if (dt.Columns.Contains("DocumentType"))
            {
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("DeliveryNoteReturn") && PACT.COMMON.SessionManager.LicenseSettings["DeliveryNoteReturn"].ToUpper() == "FALSE")
                {
                    // 6
                    drs = dt.Select("DocumentType=6");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("PhysicalStockTaking") && PACT.COMMON.SessionManager.LicenseSettings["PhysicalStockTaking"].ToUpper() == "FALSE")
                {
                    // 31
                    drs = dt.Select("DocumentType=31");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("PhysicalStockPosting") && PACT.COMMON.SessionManager.LicenseSettings["PhysicalStockPosting"].ToUpper() == "FALSE")
                {
                    // 32
                    drs = dt.Select("DocumentType=32");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("PurchaseRequisition") && PACT.COMMON.SessionManager.LicenseSettings["PurchaseRequisition"].ToUpper() == "FALSE")
                {

                    // 25
                    drs = dt.Select("DocumentType=25");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("PurchaseEnquiry") && PACT.COMMON.SessionManager.LicenseSettings["PurchaseEnquiry"].ToUpper() == "FALSE")
                {


                    // 26
                    drs = dt.Select("DocumentType=26");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("PurchaseQuotation") && PACT.COMMON.SessionManager.LicenseSettings["PurchaseQuotation"].ToUpper() == "FALSE")
                {
                    // 27
                    drs = dt.Select("DocumentType=27");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
                if (PACT.COMMON.SessionManager.LicenseSettings.ContainsKey("GoodsReceivedReturn") && PACT.COMMON.SessionManager.LicenseSettings["GoodsReceivedReturn"].ToUpper() == "FALSE")
                {
                    // 10
                    drs = dt.Select("DocumentType=10");
                    foreach (DataRow dr in drs)
                    {
                        dt.Rows.Remove(dr);
                    }
                }
            }
        }
        /// <summary>
        /// Adds the global preferences for the current CompanyIndex to the existing Preferences
        /// dictionary without clearing it. Keys already present keep their current values.
        /// Preferences must already exist; any exception, including one from a null dictionary, is
        /// caught and the method returns with nothing more loaded.
        /// </summary>
        public void FillSessionMangerPreferences()
        {
            try
            {
                // CompanyIndex must be set in SessionManager before this call, because the handler
                // is built from it.
                NotificationHandler _notificationHandler = new NotificationHandler(PACT.COMMON.SessionManager.CompanyIndex);
                System.Data.DataSet dsPref = _notificationHandler.GetGlobalPreferences();
                if (dsPref != null && dsPref.Tables.Count > 0)
                {
                    for (int i = 0; i < dsPref.Tables[0].Rows.Count; i++)
                    {
                        if (PACT.COMMON.SessionManager.Preferences.ContainsKey(dsPref.Tables[0].Rows[i]["DBText"].ToString()) == false)
                        {
                            PACT.COMMON.SessionManager.Preferences.Add(dsPref.Tables[0].Rows[i]["DBText"].ToString(), dsPref.Tables[0].Rows[i]["Value"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            { }

        }

        /// <summary>
        /// Attaches onAddRow to the grid's new-row event, then retypes the configured columns of
        /// GridData and of Data.Tables[0]. Each retype adds a "&lt;name&gt;_1" column of the target
        /// type, copies converted non-empty values, drops the original and renames the copy. It
        /// then clears and refills the four field lists from header fields and custom tab pages.
        /// Finally it binds footer combo data.
        /// </summary>
        public static void InitVariables(VoucherGenerator ScreenObject)
        {
            // Each call adds another subscription to TableNewRow.
            ScreenObject.GridData.TableNewRow += new DataTableNewRowEventHandler(ScreenObject.onAddRow);
            foreach (KeyValuePair<string, string> columntype in ScreenObject.GridColumnType)
            {
                // Entries in GridColumnType whose column is not in GridData are skipped.
                if (ScreenObject.GridData.Columns.Contains(columntype.Key))
                {
                    string columnname = columntype.Key;
                    string colType = columntype.Value;
                    DataColumn columnToBeAdded;
                    // "String" and "DateTime" both map to string, "Double" maps to double, and any
                    // other type name maps to Int64.
                    if (colType == "String")
                    {
                        columnToBeAdded = new DataColumn(columntype.Key + "_1", typeof(String));
                    }
                    else if (colType == "Double")
                    {
                        columnToBeAdded = new DataColumn(columntype.Key + "_1", typeof(double));
                    }
                    else if (colType == "DateTime")
                    {
                        columnToBeAdded = new DataColumn(columntype.Key + "_1", typeof(String));
                    }
                    else
                    {
                        columnToBeAdded = new DataColumn(columntype.Key + "_1", typeof(Int64));
                    }
                    ScreenObject.GridData.Columns.Add(columnToBeAdded);
                    foreach (DataRow Row in ScreenObject.GridData.Rows)
                    {
                        // Values whose text is empty, including DBNull, which prints as "", are
                        // not copied, so the new column holds DBNull there. A value such as "42"
                        // under Int64 becomes 42, while "abc" would throw FormatException from
                        // ChangeType.
                        if (Row[columnname].ToString() != "")
                        {
                            if (colType == "String")
                            {
                                Row[columnname + "_1"] = Convert.ChangeType(Row[columnname], typeof(String));
                            }
                            else if (colType == "Double")
                            {
                                Row[columnname + "_1"] = Convert.ChangeType(Row[columnname], typeof(double));
                            }
                            else if (colType == "DateTime")
                            {
                                Row[columnname + "_1"] = Convert.ChangeType(Row[columnname], typeof(String));
                            }
                            else
                            {
                                Row[columnname + "_1"] = Convert.ChangeType(Row[columnname], typeof(Int64));
                            }

                        }
                    }
                    // Remove Old Column & Rename New Column
                    ScreenObject.GridData.Columns.Remove(columnname);
                    // The rename comes after the old column is removed because two columns cannot
                    // share a name. The renamed column is now the last in the table's column
                    // order.
                    columnToBeAdded.ColumnName = columnname;
                }
            }

            foreach (KeyValuePair<string, Type> columntype in ScreenObject.DataTableColumnType)
            {
                // Only the first table of Data is retyped, and only for names it actually
                // contains.
                if (ScreenObject.Data.Tables[0].Columns.Contains(columntype.Key))
                {
                    string columnname = columntype.Key;
                    DataColumn columnToBeAdded;

                    Type colType = ScreenObject.DataTableColumnType[columnname];
                    // Here the target Type comes straight from DataTableColumnType instead of from
                    // a type-name string.
                    columnToBeAdded = new DataColumn(columntype.Key + "_1", colType);

                    //Added new Column
                    ScreenObject.Data.Tables[0].Columns.Add(columnToBeAdded);
                    foreach (DataRow Row in ScreenObject.Data.Tables[0].Rows)
                    {
                        if (Row[columnname].ToString() != "")
                        {
                            Row[columnname + "_1"] = Convert.ChangeType(Row[columnname], colType);

                        }
                    }
                    // Remove Old Column & Rename New Column
                    ScreenObject.Data.Tables[0].Columns.Remove(columnname);
                    columnToBeAdded.ColumnName = columnname;
                }
            }

            // The four lists are cleared before refilling, so repeated calls do not build up
            // duplicate entries.
            ScreenObject._StaticFields.Clear();
            ScreenObject._TextFields.Clear();
            ScreenObject._CCFields.Clear();
            ScreenObject._numericFields.Clear();


            foreach (var field in ScreenObject.HeaderFields)
            {
                // Only PactControlData items are passed to FillControlFields; other field kinds
                // are left out.
                if (field is PACT.COMMON.PactControlData)
                {
                    FillControlFields(ScreenObject, (PACT.COMMON.PactControlData)field);
                }
            }
            // Custom tab pages are processed in index order, after all header fields.
            for (int counter = 0; counter < ScreenObject.CustomTab.Pages.Count; counter++)
            {
                var fields = ScreenObject.CustomTab.Pages[counter].Fields;
                foreach (var field in fields)
                {
                    if (field is PACT.COMMON.PactControlData)
                    {
                        FillControlFields(ScreenObject, (PACT.COMMON.PactControlData)field);
                    }
                }
            }
            // A null or empty footer source is skipped. Fields without a ComboDataTable keep
            // whatever ComboData they already had.
            if ((ScreenObject.FooterColumnSource) != null && ScreenObject.FooterColumnSource.Count > 0)
            {
                foreach (var fld in ScreenObject.FooterColumnSource)
                {
                    if (fld.ComboDataTable != null)
                    {
                        // ComboData is set to the table's DefaultView, so it reflects that table's
                        // rows.
                        fld.ComboData = fld.ComboDataTable.DefaultView;
                    }
                }
            }
        }


    }
}
