/*
 * Turns user, role, ribbon and dimension-assignment data from the database into DataTables and
 * DataSets. Each public method first copies its ids onto SessionManager. It then does one of three
 * things: reshapes an Administration result by copying every value as a string into a new table,
 * runs an inline SQL query through ReportLayout.GetDataSet, or asks DBHandler or RibbonGenerator
 * for a ribbon DataSet. Values written to SessionManager outlive the call, so later calls see the
 * UserID, CompanyIndex, IsWeb and IsMobile left by earlier ones. Preferences and RoleActions build
 * their database parameters from those values.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Data;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.VIEWMODEL;
using PACT.COMMON;
using MelnoTor._0.Controllers;

namespace MelnoTor._0.Models
{
    public class AdminRepository
    {
        DataSet ds;
        /// <summary>
        /// Receives the out return code of GetClientUserDetails in UserCompanyDetails and
        /// UserRoleDetails.
        /// </summary>
        long ret;
        Administration objAdministration = new Administration();
        DBHandler DBH = new DBHandler();
        /// <summary>
        /// Builds one output row per user record from table 0 of GetClientUserDetails. Each row
        /// also gets employee fields, looked up through the first row's UserName, and the filtered
        /// employee sequence numbers.
        /// </summary>
        public DataTable UserCompanyDetails(int CompanyIndex, string UserName)
        {
            // Undoes escaped quotes. A raw value \"abc\" becomes "abc" after the Replace and abc
            // after the Trim, so the lookup receives the bare name.
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim(new char[] { '"' });
            var ds = objAdministration.GetClientUserDetails(CompanyIndex, UserName, out ret);
            DataTable DT = new DataTable("UserCompanyDetails");
            DataRow DR;
            string Code = "";
            // The output schema mirrors table 0 column for column, and every column is a string
            // column because no type is given.
            for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
            {
                DT.Columns.Add(ds.Tables[0].Columns[i].ColumnName.ToString());
            }
            // EmpSeqNos is always added. The four employee columns below are added only when the
            // first row has a non-empty UserName.
            DT.Columns.Add("EmpSeqNos");
            if (ds != null && ds.Tables[0].Rows.Count > 0 && !string.IsNullOrEmpty(ds.Tables[0].Rows[0]["UserName"].ToString()))
            {
                // Code is taken from row 0 only, so every output row gets the same employee
                // lookup.
                Code = Convert.ToString(ds.Tables[0].Rows[0]["UserName"].ToString());
                if (!string.IsNullOrEmpty(Code))
                {
                    DT.Columns.Add("EmpCode");
                    DT.Columns.Add("EmpName");
                    DT.Columns.Add("Attachments");
                    DT.Columns.Add("RptManager");
                }

            }
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DR = DT.NewRow();
                for (int k = 0; k < ds.Tables[0].Columns.Count; k++)
                {
                    // The empid column (compared case-insensitively) is not copied. It is filled
                    // from the employee record's NodeID further down, or stays null when that
                    // lookup finds nothing.
                    if (ds.Tables[0].Columns[k].ColumnName.ToLower().ToString() != "empid")
                        DR[ds.Tables[0].Columns[k].ColumnName] = ds.Tables[0].Rows[i][k].ToString();
                }
                if (!string.IsNullOrEmpty(Code))
                {
                    // Failures in the employee lookup are swallowed. The row is still added with
                    // the copied user values, and the employee columns are left null.
                    try
                    {
                        //Assign UserID to session so that can query records based on the user's access
                        SessionManager.UserID = Convert.ToInt32(ds.Tables[0].Rows[0]["UserID"].ToString());
                        SessionManager.CompanyIndex = CompanyIndex;
                        ReportLayout rep = new ReportLayout();
                        // Finds the employee node whose Code equals the UserName, with single
                        // quotes doubled for the SQL literal. FOR XML PATH builds Attachments as a
                        // comma-joined list of FileID~GUID~FileExtension~IsDefaultImage entries,
                        // and STUFF drops the leading comma. RptManager falls back to 0 when null.
                        DataSet ds5 = rep.GetDataSet("SELECT C51.NodeID NodeID, C51.Code Code, C51.Name Name," +
                                                    "ISNULL((STUFF((SELECT  ',' + CONVERT(NVARCHAR(100),F.FileID)+'~'+ CONVERT(NVARCHAR(200),F.GUID)+'~'+ CONVERT(NVARCHAR(5),F.FileExtension)+'~'+ CONVERT(NVARCHAR(5),F.IsDefaultImage)\r\n" +
                                                    "                                                                        FROM COM_FILES F WHERE F.FEATUREID=50051 AND F.FEATUREPK=C51.NodeID FOR XML PATH('')),1,1,'')),'') Attachments,ISNULL(C51.RPTMANAGER,0) RptManager\r\n" +
                                                    "                                                                        FROM COM_CC50051 C51 where  C51.Code='" + Code.Replace("'", "''") + "'");
                        // Only the first matching employee row is used.
                        if (ds5 != null && ds5.Tables.Count > 0 && ds5.Tables[0].Rows.Count > 0)
                        {
                            DR["EmpID"] = Convert.ToInt32(ds5.Tables[0].Rows[0]["NodeID"].ToString());
                            DR["EmpCode"] = Convert.ToString(ds5.Tables[0].Rows[0]["Code"].ToString());
                            DR["EmpName"] = Convert.ToString(ds5.Tables[0].Rows[0]["Name"].ToString());
                            DR["Attachments"] = Convert.ToString(ds5.Tables[0].Rows[0]["Attachments"].ToString());
                            DR["RptManager"] = Convert.ToString(ds5.Tables[0].Rows[0]["RptManager"].ToString());//Check for Reporting Manager
                        }
                    }
                    catch (Exception ex)
                    { }
                }
                // GetEmpWhere runs once per output row. EmpSeqNos becomes an empty string when it
                // yields nothing or throws.
                try
                {
                    SessionManager.GetEmpWhere();
                    if (!string.IsNullOrEmpty(SessionManager.sEmpFilteredEmpSeqNos))
                    {
                        DR["EmpSeqNos"] = Convert.ToString(SessionManager.sEmpFilteredEmpSeqNos);
                    }
                    else
                    {
                        DR["EmpSeqNos"] = "";
                    }
                }
                catch (Exception ex)
                {
                    DR["EmpSeqNos"] = "";
                }

                DT.Rows.Add(DR);
            }
            return DT;
        }
        /// <summary>
        /// Copies table 4 of the same GetClientUserDetails call, with every value converted to
        /// string, after the same UserName quote cleanup as UserCompanyDetails.
        /// </summary>
        public DataTable UserRoleDetails(int CompanyIndex, string UserName, int Flag)
        {
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim(new char[] { '"' });
            var ds = objAdministration.GetClientUserDetails(CompanyIndex, UserName, out ret);
            DataTable DT = new DataTable("UserRoleDetails");
            DataRow DR;
            for (int i = 0; i < ds.Tables[4].Columns.Count; i++)
            {
                DT.Columns.Add(ds.Tables[4].Columns[i].ColumnName.ToString());
            }
            for (int i = 0; i < ds.Tables[4].Rows.Count; i++)
            {
                DR = DT.NewRow();
                for (int k = 0; k < ds.Tables[4].Columns.Count; k++)
                {
                    DR[ds.Tables[4].Columns[k].ColumnName] = ds.Tables[4].Rows[i][k].ToString();
                }
                DT.Rows.Add(DR);
            }
            return DT;
        }
        /// <summary>
        /// Copies table 1 of GetUsersDet, with all values as strings, after applying the same quote
        /// cleanup to UserID.
        /// </summary>
        public DataTable UsersDet(int CompanyIndex, string UserID)
        {
            UserID = UserID.Replace("\\\"", "\"");
            UserID = UserID.Trim(new char[] { '"' });
            var ds = objAdministration.GetUsersDet(CompanyIndex, UserID);
            DataTable DT = new DataTable("UserDetails");
            DataRow DR;
            for (int i = 0; i < ds.Tables[1].Columns.Count; i++)
            {
                DT.Columns.Add(ds.Tables[1].Columns[i].ColumnName.ToString());
            }
            for (int i = 0; i < ds.Tables[1].Rows.Count; i++)
            {
                DR = DT.NewRow();
                for (int k = 0; k < ds.Tables[1].Columns.Count; k++)
                {
                    DR[ds.Tables[1].Columns[k].ColumnName] = ds.Tables[1].Rows[i][k].ToString();
                }
                DT.Rows.Add(DR);
            }
            return DT;
        }
        /// <summary>
        /// Returns the non-group nodes (IsGroup=0, NodeID&gt;0) of the chosen dimension that are
        /// linked to the user, ordered by Name. Exceptions are rethrown with their original stack.
        /// </summary>
        public DataTable AssignDimensionDetails(int CompanyIndex, int CostCenterID, int UserID)
        {
            try
            {
                //Assign UserID to session so that can query records based on the user's access
                SessionManager.UserID = UserID;
                SessionManager.CompanyIndex = CompanyIndex;
                string DimTable = "";
                // CostCenterID picks the table. Values 50003 to 50008 map to the named tables, and
                // any value from 50009 up maps to Com_CC plus the id; for example, 50012 gives
                // Com_CC50012. Any other value leaves DimTable empty.
                if (CostCenterID == 50003)
                {
                    DimTable = "COM_Branch";
                }
                else if (CostCenterID == 50004)
                {
                    DimTable = "COM_Department";
                }
                else if (CostCenterID == 50005)
                {
                    DimTable = "COM_Salesman";
                }
                else if (CostCenterID == 50006)
                {
                    DimTable = "COM_Category";
                }
                else if (CostCenterID == 50007)
                {
                    DimTable = "COM_Area";
                }
                else if (CostCenterID == 50008)
                {
                    DimTable = "COM_Teritory";
                }
                else if (CostCenterID >= 50009)
                {
                    DimTable = "Com_CC" + CostCenterID.ToString();
                }
                ReportLayout rep = new ReportLayout();
                // A node is returned if any of three tests holds. First, a salesman whose lft..rgt
                // range encloses the node's lft is mapped to the user (CCMU with
                // ParentCostCenterID 7 and ParentNodeID = UserID). Second, the node was created by
                // the user's ADM_USERS UserName. Third, the node is directly mapped to the user
                // through CCMUU. DISTINCT removes duplicates produced by the joins.
                DataSet ds = rep.GetDataSet(@"
                       SELECT distinct a.NodeID,a.Name,a.Code from " + DimTable + @" a WITH(NOLOCK) LEFT JOIN COM_CCCCData CC ON CC.COSTCENTERID=50005 AND CC.NODEID= a.NodeID 
	                   LEFT JOIN COM_CostCenterCostCenterMap CCMUU with(nolock) on CCMUU.ParentCostCenterID = " + CostCenterID + @"
			                and A.NodeID =CCMUU.ParentNodeID and CCMUU.CostCenterID=7 and CCMUU.NodeID= " + UserID + @"
  	                   LEFT JOIN COM_Salesman CMI ON a.lft between  CMI.lft and CMI.rgt LEFT JOIN COM_CostCenterCostCenterMap CCMU on   CMI.NodeID=CCMU.NodeID 
  			                and CCMU.CostCenterID= " + CostCenterID + @" WHERE  a.IsGroup=0  AND  (CCMU.ParentCostCenterID=7 
  			                and CCMU.ParentNodeID= " + UserID + @" or A.CreatedBy=(SELECT USERNAME FROM ADM_USERS WITH(NOLOCK) WHERE USERID= " + UserID + @") or A.NodeID =CCMUU.ParentNodeID) 
  			                and  lower(a.Name) >=N'' and a.NodeID>0 ORDER BY a.Name
                        ");
                return ds.Tables[0];
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns only nodes directly mapped to the user: map rows with ParentCostCenterID 7,
        /// ParentNodeID = UserID and CostCenterID = the requested dimension, highest NodeID first.
        /// Exceptions are rethrown.
        /// </summary>
        public DataTable AssignDimensionDetailsPopUp(int CompanyIndex, int CostCenterID, int UserID)
        {
            try
            {
                //Assign UserID to session so that can query records based on the user's access
                SessionManager.UserID = UserID;
                SessionManager.CompanyIndex = CompanyIndex;
                string DimTable = "";
                // Uses the same id-to-table mapping as AssignDimensionDetails, plus 50001 for
                // COM_Division.
                if (CostCenterID == 50001)
                {
                    DimTable = "COM_Division";
                }
                else if (CostCenterID == 50003)
                {
                    DimTable = "COM_Branch";
                }
                else if (CostCenterID == 50004)
                {
                    DimTable = "COM_Department";
                }
                else if (CostCenterID == 50005)
                {
                    DimTable = "COM_Salesman";
                }
                else if (CostCenterID == 50006)
                {
                    DimTable = "COM_Category";
                }
                else if (CostCenterID == 50007)
                {
                    DimTable = "COM_Area";
                }
                else if (CostCenterID == 50008)
                {
                    DimTable = "COM_Teritory";
                }
                else if (CostCenterID >= 50009)
                {
                    DimTable = "Com_CC" + CostCenterID.ToString();
                }
                ReportLayout rep = new ReportLayout();
                DataSet ds = rep.GetDataSet(@"
                       SELECT distinct a.NodeID,a.Name,a.Code from " + DimTable + @" a WITH(NOLOCK) 
	                        JOIN COM_CostCenterCostCenterMap CCMUU with(nolock) on CCMUU.ParentCostCenterID =7 and CCMUU.ParentNodeID=" + UserID + @"
			                and A.NodeID =CCMUU.NodeID and CCMUU.CostCenterID= " + CostCenterID + @" and a.NodeID>0 ORDER BY a.NodeID desc
                        ");
                return ds.Tables[0];
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Works in two steps. It finds the salesman node mapped to the user, then returns the
        /// dimension nodes that the map lists as parents of that salesman. It returns an empty
        /// table when the user has no salesman mapping or when any step throws.
        /// </summary>
        public DataTable AssignDimensionDetailsofSalesman(int CompanyIndex, int CostCenterID, int UsrID)
        {
            DataSet ds = null;
            try
            {
                //Assign UserID to session so that can query records based on the user's access
                SessionManager.UserID = UsrID;
                SessionManager.CompanyIndex = CompanyIndex;
                string DimTable = "";
                if (CostCenterID == 50001)
                {
                    DimTable = "COM_Division";
                }
                else if (CostCenterID == 50003)
                {
                    DimTable = "COM_Branch";
                }
                else if (CostCenterID == 50004)
                {
                    DimTable = "COM_Department";
                }
                else if (CostCenterID == 50005)
                {
                    DimTable = "COM_Salesman";
                }
                else if (CostCenterID == 50006)
                {
                    DimTable = "COM_Category";
                }
                else if (CostCenterID == 50007)
                {
                    DimTable = "COM_Area";
                }
                else if (CostCenterID == 50008)
                {
                    DimTable = "COM_Teritory";
                }
                else if (CostCenterID >= 50009)
                {
                    DimTable = "Com_CC" + CostCenterID.ToString();
                }
                ReportLayout rep1 = new ReportLayout();
                // Salesman mappings (CostCenterId 50005, the id the chain above maps to
                // COM_Salesman) are sorted by NodeID descending. Rows[0] is therefore the highest
                // mapped salesman NodeID, and any other mappings are ignored.
                DataSet ds1 = rep1.GetDataSet(@"
                            SELECT distinct NodeID from COM_CostCenterCostCenterMap with(nolock) where ParentCostCenterID =7 and ParentNodeID =" + UsrID + @"
			                and CostCenterId=50005 and NodeID>0 ORDER BY NodeID desc
                        ");
                if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                {
                    ReportLayout rep = new ReportLayout();
                    // Here the dimension node is the parent and the salesman is the child, the
                    // reverse of the user-to-salesman mapping read in the first query.
                    ds = rep.GetDataSet(@"
                       SELECT distinct a.NodeID,a.Name,a.Code from " + DimTable + @" a WITH(NOLOCK) 
	                        JOIN COM_CostCenterCostCenterMap CCMUU with(nolock) on  CCMUU.ParentNodeID=a.NodeID and CCMUU.ParentCostCenterID =" +
                        CostCenterID + @" and CCMUU.CostCenterID=50005
			                and CCMUU.NodeID =" + Convert.ToInt32(ds1.Tables[0].Rows[0]["NodeID"]) +
                          @"  and a.NodeID>0 ORDER BY a.NodeID desc
                        ");
                }
            }
            catch (Exception ex)
            {
            }
            // ds stays null when the salesman lookup finds nothing or a query throws, and that
            // case yields a new empty table.
            return ds == null ? new DataTable() : ds.Tables[0];
        }
        /// <summary>
        /// Returns every distinct (CostCenterID, NodeID) pair mapped under the user with
        /// ParentCostCenterID 7, ordered by CostCenterID.
        /// </summary>
        public DataTable UserAssignDimensionValues(int CompanyIndex, int CostCenterID, int UID)
        {
            DataSet ds = null;
            try
            {
                //Assign UserID to session so that can query records based on the user's access
                SessionManager.UserID = UID;
                SessionManager.CompanyIndex = CompanyIndex;
                string DimTable = "";
                if (CostCenterID == 50003)
                {
                    DimTable = "COM_Branch";
                }
                else if (CostCenterID == 50004)
                {
                    DimTable = "COM_Department";
                }
                else if (CostCenterID == 50005)
                {
                    DimTable = "COM_Salesman";
                }
                else if (CostCenterID == 50006)
                {
                    DimTable = "COM_Category";
                }
                else if (CostCenterID == 50007)
                {
                    DimTable = "COM_Area";
                }
                else if (CostCenterID == 50008)
                {
                    DimTable = "COM_Teritory";
                }
                else if (CostCenterID >= 50009)
                {
                    DimTable = "Com_CC" + CostCenterID.ToString();
                }
                ReportLayout rep = new ReportLayout();
                ds = rep.GetDataSet(@"
                      
                            SELECT distinct CostCenterID,NodeID from COM_CostCenterCostCenterMap with(nolock) where ParentCostCenterID =7 and ParentNodeID =" + UID + @"
			                and NodeID>0 ORDER BY CostCenterID
                        ");
            }
            catch (Exception ex)
            {
            }
            return ds.Tables[0];
        }

        #region"Preferences.."
        /// <summary>
        /// Stores the ids on SessionManager and builds the positional parameter list for
        /// DBHandler.GetRibbonView. It passes table 0 of the result to BaseController.CheckLicense
        /// and returns table 1.
        /// </summary>
        public DataTable Preferences(int UserID, int RoleID, int LanguageID, int CompanyIndex)
        {
            DataSet ds = null;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            Logger.InfoLog("RibbonGenerator:: Inside GetRibbonView");
            // Parameter order matters: UserID, RoleID, LanguageID, the web flag (1/0), the mobile
            // flag (1/0), then the license XML string.
            System.Collections.ArrayList param1 = new System.Collections.ArrayList();
            param1.Add(SessionManager.UserID);
            param1.Add(SessionManager.RoleID);
            param1.Add(SessionManager.LanguageID);

            if (SessionManager.IsWeb)
            {
                param1.Add(1);
            }
            else
            {
                param1.Add(0);
            }
            if (SessionManager.IsMobile)
            {
                param1.Add(1);
            }
            else
            {
                param1.Add(0);
            }
            // Example: POS set to false plus, on web, WebCC 3 gives
            // <XML><POS>0</POS><WebCC>3</WebCC></XML>. When nothing is appended, the parameter is
            // an empty string rather than an empty XML wrapper.
            System.Text.StringBuilder sbLicense = new System.Text.StringBuilder();
            // ToUpper makes the check case-insensitive, so both False and FALSE switch POS off.
            if (SessionManager.LicenseSettings.ContainsKey("POS") && SessionManager.LicenseSettings["POS"].ToUpper() == "FALSE")
            {
                sbLicense.Append("<POS>0</POS>");
            }
            if (SessionManager.IsMobile && SessionManager.LicenseSettings.ContainsKey("TabMobileCC") &&
                     SessionManager.LicenseSettings["TabMobileCC"].Trim().Length > 0 && SessionManager.LicenseSettings["TabMobileCC"] != "0")
            {
                sbLicense.Append("");
            }
            if (SessionManager.IsWeb && SessionManager.LicenseSettings.ContainsKey("WebCC") &&
                SessionManager.LicenseSettings["WebCC"].Trim().Length > 0 && SessionManager.LicenseSettings["WebCC"] != "0")
            {
                sbLicense.Append("<WebCC>").Append(SessionManager.LicenseSettings["WebCC"]).Append("</WebCC>");
            }
            if (sbLicense.Length > 0)
            {
                sbLicense.Insert(0, "<XML>");
                sbLicense.Append("</XML>");
            }
            // Web applications always send an empty license string, and the XML built above is not
            // passed.
            if (SessionManager.IsWebApplication)
            {
                param1.Add("");
            }
            else
            {
                param1.Add(sbLicense.ToString());
            }

            try
            {
                DBHandler DBH = new DBHandler();
                ds = DBH.GetRibbonView(SessionManager.CompanyIndex, param1);
                // If GetRibbonView or CheckLicense throws, the catch logs the stack trace and
                // returns table 0 instead of table 1.
                BaseController.CheckLicense(ds.Tables[0]);

                Logger.InfoLog("RibbonGenerator:: Success: GetRibbonView");
                return ds.Tables[1];
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("RibbonGenerator:: GetRibbonView" + ex.StackTrace.ToString());
                return ds.Tables[0];
            }
        }
        #endregion"Preferences.."

        #region"Mobile.."

        /// <summary>
        /// Returns the mobile ribbon rows, optionally only those marked for offline use. On any
        /// exception it logs and returns an empty DataTable.
        /// </summary>
        public DataTable RibbonView(int CompanyIndex, int UserID, int RoleID, int LangID,int IsOffLine)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            try
            {
                SessionManager.UserID = UserID;
                SessionManager.LanguageID = LangID;
                SessionManager.RoleID = RoleID;
                SessionManager.CompanyIndex = CompanyIndex;
                // IsMobile stays true on SessionManager after this call. Later Preferences or
                // RoleActions calls therefore send mobile flag 1 until RibbonViewWeb sets it back
                // to false.
                SessionManager.IsMobile = true;

                RibbonGenerator rg = new RibbonGenerator();
                ds = rg.GetRibbonView();
                if (IsOffLine == 1)
                {
                    DataView dv = ds.Tables[0].AsDataView();
                    // Isnull turns a null IsOffLine into '0', so only rows with IsOffLine of 1 or
                    // more survive. For example, from rows with 0, null and 2, only the 2 is kept.
                    dv.RowFilter = "Isnull(IsOffLine,'0')>=1";
                    dt = dv.ToTable();
                }
                else
                {
                    dt = ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("RibbonGenerator:: GetRibbonView" + ex.StackTrace.ToString());
            }
            return dt;
        }
        #endregion"Mobile.."

        #region"Web.."

        /// <summary>
        /// Sets IsWeb and clears IsMobile before generating, then returns the whole ribbon DataSet.
        /// If generation throws, it returns an empty DataSet.
        /// </summary>
        public DataSet RibbonViewWeb(int CompanyIndex, int UserID, int RoleID, int LangID,int IsOffLine)
        {
            DataSet ds = new DataSet();
            try
            {
                SessionManager.UserID = UserID;
                SessionManager.LanguageID = LangID;
                SessionManager.RoleID = RoleID;
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.IsWeb = true;
                SessionManager.IsMobile = false;

                RibbonGenerator rg = new RibbonGenerator();
                ds = rg.GetRibbonView();
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("RibbonGenerator:: GetRibbonView" + ex.StackTrace.ToString());
            }
            return ds;
        }
        #endregion


        #region"Web Registering"
        /// <summary>
        /// Builds the same GetRibbonView parameters as Preferences, then returns the rows of table
        /// 2 whose FeatureID matches. There is no catch, so database and license errors reach the
        /// caller.
        /// </summary>
        public DataTable RoleActions(int CompanyIndex, int FeatureID, int UserID, int RoleID, int LanguageID)
        {
            DataSet ds = null;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            Logger.InfoLog("RibbonGenerator:: Inside GetRibbonView");
            System.Collections.ArrayList param1 = new System.Collections.ArrayList();
            param1.Add(SessionManager.UserID);
            param1.Add(SessionManager.RoleID);
            param1.Add(SessionManager.LanguageID);

            if (SessionManager.IsWeb)
            {
                param1.Add(1);
            }
            else
            {
                param1.Add(0);
            }
            if (SessionManager.IsMobile)
            {
                param1.Add(1);
            }
            else
            {
                param1.Add(0);
            }
            System.Text.StringBuilder sbLicense = new System.Text.StringBuilder();
            if (SessionManager.LicenseSettings.ContainsKey("POS") && SessionManager.LicenseSettings["POS"].ToUpper() == "FALSE")
            {
                sbLicense.Append("<POS>0</POS>");
            }
            if (SessionManager.IsMobile && SessionManager.LicenseSettings.ContainsKey("TabMobileCC") &&
                     SessionManager.LicenseSettings["TabMobileCC"].Trim().Length > 0 && SessionManager.LicenseSettings["TabMobileCC"] != "0")
            {
                sbLicense.Append("");
            }
            if (SessionManager.IsWeb && SessionManager.LicenseSettings.ContainsKey("WebCC") &&
                SessionManager.LicenseSettings["WebCC"].Trim().Length > 0 && SessionManager.LicenseSettings["WebCC"] != "0")
            {
                sbLicense.Append("<WebCC>").Append(SessionManager.LicenseSettings["WebCC"]).Append("</WebCC>");
            }
            if (sbLicense.Length > 0)
            {
                sbLicense.Insert(0, "<XML>");
                sbLicense.Append("</XML>");
            }
            if (SessionManager.IsWebApplication)
            {
                param1.Add("");
            }
            else
            {
                param1.Add(sbLicense.ToString());
            }
            DBHandler DBH = new DBHandler();
            ds = DBH.GetRibbonView(SessionManager.CompanyIndex, param1);
                    BaseController.CheckLicense(ds.Tables[0]);
            DataView dv = ds.Tables[2].AsDataView();
            // For example, FeatureID 12 produces the row filter FeatureID='12'.
            dv.RowFilter = "FeatureID='" + Convert.ToInt32(FeatureID) + "'";
            return dv.ToTable();

        }


        #endregion
    }
}
