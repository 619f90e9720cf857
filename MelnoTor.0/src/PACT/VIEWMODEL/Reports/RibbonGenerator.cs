/*
 * Reads the current session's ribbon from the database, trims it to the licence, stores the role's
 * actions in the session, and lists the ribbon's distinct tabs. It also fetches the grid list of a
 * cost center tree. GetRibbonView builds its parameters from SessionManager, including a small
 * licence XML for sessions that are not a web application. Its data set is the input GetRibbon
 * expects. Ptree stands alone: it sets IsReportDB on its DBHandler before making the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using PACT.COMMON;

namespace PACT.VIEWMODEL
{
    /// <summary>A ribbon tab (a TabID of ADM_RibbonView).</summary>
    public class TabData
    {
        public long TabID { get; set; }
    }

    public class RibbonGenerator
    {
        /// <summary>
        /// spADM_GetRibbonView (UserID, RoleID, LanguageID, IsWeb, IsMobile, licence XML) as the controllers call it:
        /// Tables[0] the ribbon, with the features the licence leaves out removed (BaseController.CheckLicense);
        /// Tables[2] the role's actions, kept in SessionManager.RoleActions.
        /// </summary>
        public DataSet GetRibbonView()
        {
            ArrayList param = new ArrayList();
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            param.Add(SessionManager.IsWeb ? 1 : 0);
            param.Add(SessionManager.IsMobile ? 1 : 0);
            StringBuilder sbLicense = new StringBuilder();
            // POS is added only when the licence value is "false" in any letter case; a missing
            // key adds nothing.
            if (SessionManager.LicenseSettings.ContainsKey("POS") && SessionManager.LicenseSettings["POS"].ToUpper() == "FALSE")
            {
                sbLicense.Append("<POS>0</POS>");
            }
            // WebCC is added only for web sessions, and only when its value is neither blank nor
            // "0".
            if (SessionManager.IsWeb && SessionManager.LicenseSettings.ContainsKey("WebCC") && SessionManager.LicenseSettings["WebCC"].Trim().Length > 0 && SessionManager.LicenseSettings["WebCC"] != "0")
            {
                sbLicense.Append("<WebCC>").Append(SessionManager.LicenseSettings["WebCC"]).Append("</WebCC>");
            }
            // The root element is added only when something was appended, so a licence with no
            // entries is sent as "". With both set the text is
            // <XML><POS>0</POS><WebCC>value</WebCC></XML>.
            if (sbLicense.Length > 0)
            {
                sbLicense.Insert(0, "<XML>");
                sbLicense.Append("</XML>");
            }
            // Web-application sessions always send an empty licence string, whatever was built
            // above.
            param.Add(SessionManager.IsWebApplication ? string.Empty : sbLicense.ToString());

            DataSet ds = new PACT.DBHandler.DBHandler().GetRibbonView(SessionManager.CompanyIndex, param);
            if (ds != null && ds.Tables.Count > 0)
            {
                // CheckLicense runs before the return, so callers get Tables[0] as CheckLicense
                // left it.
                MelnoTor._0.Controllers.BaseController.CheckLicense(ds.Tables[0]);
                // RoleActions is replaced only when a third table comes back; otherwise the
                // earlier value stays.
                if (ds.Tables.Count > 2)
                {
                    SessionManager.RoleActions = ds.Tables[2];
                }
            }
            return ds;
        }

        /// <summary>The ribbon's tabs in the order they first appear in Tables[0].</summary>
        public ObservableCollection<TabData> GetRibbon(DataSet ds)
        {
            ObservableCollection<TabData> tabs = new ObservableCollection<TabData>();
            // Missing data or a missing TabID column gives an empty collection, not null.
            if (ds == null || ds.Tables.Count == 0 || !ds.Tables[0].Columns.Contains("TabID"))
            {
                return tabs;
            }
            // A null TabID counts as tab 0. Distinct keeps the first time each ID appears, so
            // TabIDs 3, 3, 1, 3 give tabs 3 and 1.
            foreach (long tabID in ds.Tables[0].Rows.Cast<DataRow>().Select(dr => dr["TabID"] == DBNull.Value ? 0 : Convert.ToInt64(dr["TabID"])).Distinct())
            {
                tabs.Add(new TabData { TabID = tabID });
            }
            return tabs;
        }
    }

    public class Ptree
    {
        /// <summary>The list view of a cost center tree: spCOM_GetCostCenterGridViewList (CostCenterID, UserID, RoleID, LanguageID).</summary>
        public DataSet GetCostCenterGridViewList(int CompanyIndex, int CostCenterID, int UserID, bool IsReportDB)
        {
            // The UserID argument is sent, not the session's; role and language come from the
            // session.
            ArrayList param = new ArrayList { CostCenterID, UserID, SessionManager.RoleID, SessionManager.LanguageID };
            PACT.DBHandler.DBHandler dbh = new PACT.DBHandler.DBHandler();
            dbh.IsReportDB = IsReportDB;
            return dbh.GetCostCenterGridViewList(CompanyIndex, param);
        }
    }
}
