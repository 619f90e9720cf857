/*
 * Serves account and approval data over HTTP GET as lists of string dictionaries. Every action
 * sets SessionManager values from its arguments, or from fixed values, before it runs any query.
 * DetailApprovalData loads a configured report through ReportViewModel and returns its column
 * header styles plus the rows for one voucher. The three account actions build SQL over
 * ACC_Accounts and run it through ReportLayout. They then reshape the non-group rows into the same
 * eleven-column table and flatten each row into a dictionary. ChartOfAccounts and
 * GetAccountDetails read coordinate columns named in global preferences, while GetAccountList
 * returns fixed placeholders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Net.Http;
using System.Web.Http.ExceptionHandling;
using PACT.COMMON;
using System.Security.Cryptography;
using System.Data;
using System.Text.RegularExpressions;
using PACT.MODEL;
using PACT.VIEWMODEL;
using System.Configuration;
using System.Net;
using PACT.VIEWMODEL.Common;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Returns a two-element list: first one dictionary of header style values per report
        /// column, then the report rows whose first cell equals VoucherNo. The report is found by
        /// the name in the UnApprovedDocDetails app setting. If no report row matches, ReportID
        /// stays 0 and is passed on as is.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DetailApprovalData(int CompanyIndex, string VoucherNo, int UserID, string UserName, DateTime AccDate, int AccMonth, int LocID)
        {
            List<List<Dictionary<string, string>>> lstresp = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> lstcol = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> lstrow = new List<Dictionary<string, string>>();
            // Query-string text may arrive JSON-quoted: a backslash-quote pair becomes a plain
            // quote, then quotes at either end are trimmed, so "V-01" with its quotes becomes
            // V-01.
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim('"');

            VoucherNo = VoucherNo.Replace("\\\"", "\"");
            VoucherNo = VoucherNo.Trim('"');

            // Session state is filled from the request before the user-detail, ribbon and report
            // calls below, so those calls can read this company, user, location and accounting
            // period.
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.LocationID = LocID;
            SessionManager.AccountingDate = AccDate;
            SessionManager.AccountingFromMonth = AccMonth;
            GetUserDetails_StoreToSession();
            Dictionary<string, string> data;
            DataSet ribobboncolor = new RibbonGenerator().GetRibbonView();
            new RibbonGenerator().GetRibbon(ribobboncolor);
            var ribboncolor = new RibbonGenerator();
            ObservableCollection<TabData> tabids = ribboncolor.GetRibbon(ribobboncolor);
            // The ribbon table is stored in the session only when the view returned at least one
            // row; otherwise any earlier RibbonData value is left as it was.
            if (ribobboncolor != null && ribobboncolor.Tables.Count > 0 && ribobboncolor.Tables[0].Rows.Count > 0)
            {
                HttpContext.Current.Session["RibbonData"] = ribobboncolor.Tables[0];
            }

            string fieldchoosers = "<XML><XML>";

            DataSet fieldsets = new DataSet();
            // A missing UnApprovedDocDetails setting makes ToString throw; when several reports
            // share the name, only the first row's ReportID is used.
            DataSet reportData = new ReportLayout().GetDataSet("select * from adm_revenureports with (nolock) where reportname='" + ConfigurationManager.AppSettings["UnApprovedDocDetails"].ToString() + "'");


            long ReportID = 0;
            if (reportData != null && reportData.Tables.Count > 0 && reportData.Tables[0].Rows.Count > 0)
            {
                ReportID = Convert.ToInt64(reportData.Tables[0].Rows[0]["ReportID"].ToString());
            }
            fieldsets = GetReport(0, ReportID);

            // fieldchoosers starts as "<XML><XML>" and is passed by reference, so whatever
            // FilterXMLTags writes into it from fieldsets is the field list handed to
            // ReportViewModel.
            FilterXMLTags(string.Empty, ref fieldchoosers, fieldsets);





            eReportViewType reportViewType = eReportViewType.Form;
            var viewModel = new ReportViewModel(ReportID, reportViewType, null, null, fieldchoosers, null);


            // Each column's header appearance becomes CSS-like values. A header with IsBold true
            // and IsItalics false gives Bold=bold and Italic=normal; the underline flag maps to
            // underline or none, and visibility to visible or hidden.
            for (int i = 0; i < viewModel.ReportColumns.Count; i++)
            {



                data = new Dictionary<string, string>();
                data.Add("backgroundColor", viewModel.ReportColumns[i].HeaderAppearance.BackColor);
                data.Add("fontfamily", viewModel.ReportColumns[i].HeaderAppearance.FontFamilyName);
                data.Add("FontSize", Convert.ToString(viewModel.ReportColumns[i].HeaderAppearance.FontSize));
                data.Add("color", viewModel.ReportColumns[i].HeaderAppearance.ForeColor);
                data.Add("Bold", viewModel.ReportColumns[i].HeaderAppearance.IsBold == true ? "bold" : "normal");
                data.Add("Italic", viewModel.ReportColumns[i].HeaderAppearance.IsItalics == true ? "italic" : "normal");
                data.Add("Underline", viewModel.ReportColumns[i].HeaderAppearance.IsUnderline == true ? "underline" : "none");
                data.Add("Visible", viewModel.ReportColumns[i].HeaderAppearance.IsVisible == true ? "visible" : "hidden");
                data.Add("HeaderText", viewModel.ReportColumns[i].HeaderText);
                lstcol.Add(data);
            }

            // Columns go in at index 0 and rows at index 1, so the response body is [columns,
            // rows].
            lstresp.Add(lstcol);

            for (int i = 0; i < viewModel.Data.Count; i++)
            {
                data = new Dictionary<string, string>();
                // Rows are kept only when the first report column is titled VoucherNo, Voucher No
                // or Doc No and the row's first cell equals VoucherNo exactly. Under any other
                // first column, the row list stays empty.
                if (viewModel.ReportColumns[0].HeaderText == "VoucherNo" || viewModel.ReportColumns[0].HeaderText == "Voucher No" || viewModel.ReportColumns[0].HeaderText == "Doc No")
                {
                        if (viewModel.Data[i].Cells[0].Text == VoucherNo)
                        {
                            for (int j = 0; j < viewModel.ReportColumns.Count; j++)
                            {
                                // Keys are header texts trimmed at both ends, so two columns whose
                                // trimmed titles match would make Add throw an ArgumentException.
                                data.Add(viewModel.ReportColumns[j].HeaderText.Trim(), viewModel.Data[i].Cells[j].Text);
                            }

                            lstrow.Add(data);
                        }
                }
            }

            lstresp.Add(lstrow);
            return Request.CreateResponse(HttpStatusCode.OK, lstresp);
        }

        /// <summary>
        /// Method to get Account List
        /// </summary>
        /// <param name="CompanyIndex"></param>
        /// <param name="AccountTypeID"></param>
        /// <returns>list of account master</returns>
        [HttpGet]
        public HttpResponseMessage GetAccountList(int CompanyIndex, string AccountTypeID)
        {
            // Lists the leaf accounts whose type is in AccountTypeID, with the parent's
            // AccountCode as GroupName. Longitude and latitude are fixed at 0 and -1, and an empty
            // list is returned when nothing matches.
            List<Dictionary<string, string>> lstrow = new List<Dictionary<string, string>>();
            // User, role and language ids are fixed at 1 and the user name at admin; only
            // CompanyIndex comes from the caller.
            SessionManager.UserID = 1;
            SessionManager.UserName = "admin";
            SessionManager.RoleID = 1;
            SessionManager.LanguageID = 1;
            SessionManager.CompanyIndex = CompanyIndex;
            Dictionary<string, string> data;
            string strMainQuery = "";
            // AccountTypeID is placed straight after IN, so it must be a parenthesised list such
            // as (1,2,4). All characters except digits, commas, parentheses, whitespace and
            // hyphens are removed, so (1,2;x) becomes (1,2), and null becomes an empty string.
            AccountTypeID = Regex.Replace(AccountTypeID ?? "", @"[^0-9,()\s\-]", "");

            // Status and type names come from language 1 resources. The status joins are LEFT
            // JOINs, so an account with no status keeps a null Status. The type joins are inner,
            // so an account whose type has no resource row is dropped.
            strMainQuery = @"Select A.AccountCode,A.AccountName,A.DebitDays,A.DebitLimit,S.ResourceData as Status,AT.ResourceData as AccountType,A.StatusID,A.Depth,A.IsGroup,A.ParentID,A.AccountID as NodeID,A.AccountTypeID as TypeID,A.IsBillwise 
                                                                        FROM ACC_Accounts A WITH(NOLOCK) 
                                                                        LEFT JOIN COM_Status SS WITH(NOLOCK) ON A.StatusID=SS.StatusID    
		                                                                LEFT JOIN COM_LanguageResources S WITH(NOLOCK) ON S.ResourceID=SS.ResourceID AND S.LanguageID=1 
		                                                                JOIN ACC_AccountTypes AA WITH(NOLOCK) ON A.AccountTypeID=AA.AccountTypeID AND AA.AccountTypeID IN " + AccountTypeID + @"     
                                                                        JOIN COM_LanguageResources AT WITH(NOLOCK) ON AT.ResourceID=AA.ResourceID AND AT.LanguageID=1 ";

            strMainQuery += " where a.lft>0 order by  A.lft ";


            DataTable dt = new ReportLayout().GetDataTable(strMainQuery);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataTable dtac = new DataTable();
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("GroupID");
                dt2.Columns.Add("GroupName");
                dt2.Columns.Add("ItemID");
                dt2.Columns.Add("ItemCode");
                dt2.Columns.Add("ItemName");
                dt2.Columns.Add("TypeID");
                dt2.Columns.Add("ItemType");
                dt2.Columns.Add("StatusID");
                dt2.Columns.Add("IsBillwise");
                dt2.Columns.Add("AccountLongitude");
                dt2.Columns.Add("AccountLatitude");

                // dtac is a copy of dt, and the parent lookup below searches dt, so a leaf gets a
                // group name only when its parent account is also in the result.
                dtac = dt.Copy();
                for (int i = 0; i < dtac.Rows.Count; i++)
                {
                    // Convert.ToBoolean parses the IsGroup text, which is True or False for a bit
                    // value. Group rows are skipped, and a null IsGroup (empty text) would throw a
                    // FormatException.
                    if (!Convert.ToBoolean(dtac.Rows[i]["IsGroup"].ToString())) //Item
                    {
                        DataRow dr2 = dt2.NewRow();
                        dr2["GroupID"] = dtac.Rows[i]["ParentID"].ToString();
                        // For parent 12 the filter is NodeID=12. GroupName takes that row's
                        // AccountCode and stays empty when the parent is absent or its code is
                        // null.
                        var g1 = dt.Select("NodeID=" + dtac.Rows[i]["ParentID"].ToString());
                        if (g1 != null && g1.Length > 0 && g1[0]["AccountCode"] != null && g1[0]["AccountCode"] != DBNull.Value)
                        {
                            dr2["GroupName"] = Convert.ToString(g1[0]["AccountCode"]);
                        }
                        dr2["ItemID"] = dtac.Rows[i]["NodeID"].ToString();
                        dr2["ItemCode"] = Convert.ToString(dtac.Rows[i]["AccountCode"]);
                        dr2["ItemName"] = Convert.ToString(dtac.Rows[i]["AccountName"]);
                        dr2["TypeID"] = dtac.Rows[i]["TypeID"].ToString();
                        if (dtac.Columns.Contains("AccountType"))
                        {
                            dr2["ItemType"] = dtac.Rows[i]["AccountType"].ToString();
                        }
                        else
                        {
                            dr2["ItemType"] = "";
                        }
                        dr2["StatusID"] = dtac.Rows[i]["StatusID"].ToString();
                        dr2["IsBillwise"] = dtac.Rows[i]["IsBillwise"].ToString();
                        // No coordinate columns are queried here, so every row carries the
                        // placeholders 0 and -1.
                        dr2["AccountLongitude"] = "0";
                        dr2["AccountLatitude"] = "-1";
                        dt2.Rows.Add(dr2);
                    }
                }


                // Each dt2 row becomes a dictionary keyed by the eleven column names, with every
                // value as a string and DBNull as an empty string.
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    data = new Dictionary<string, string>();
                    for (int j = 0; j < dt2.Columns.Count; j++)
                    {
                        data.Add(dt2.Columns[j].ToString(), dt2.Rows[i][j].ToString());
                    }
                    lstrow.Add(data);
                }

            }

            return Request.CreateResponse(HttpStatusCode.OK, lstrow);
        }

        /// <summary>
        /// Method to get Account List for Charts Of Accounts
        /// </summary>
        /// <param name="CompanyIndex"></param>
        /// <param name="Title"></param>
        /// <param name="FeatureActionID"></param>
        /// <param name="UserName"></param>
        /// <param name="pass"></param>
        /// <param name="AccMonth"></param>
        /// <param name="SearchColName"></param>
        /// <param name="Where"></param>
        /// <param name="UserID"></param>
        /// <param name="RoleID"></param>
        /// <param name="LanguageID"></param>
        /// <returns>list of account master</returns>
        [HttpGet]
        public HttpResponseMessage ChartOfAccounts(int CompanyIndex, string Title, int FeatureActionID, string UserName, string pass, int AccMonth, string SearchColName, string Where, int UserID, int RoleID, int LanguageID)
        {

            // Returns the leaf accounts as flat rows, with the parent's name as GroupName and
            // coordinates read from the columns named in global preferences. A value of "-1" in
            // Where or SearchColName means not given.
            List<Dictionary<string, string>> lstrow = new List<Dictionary<string, string>>();
            // Each string argument is unquoted the same way: escaped quotes become plain quotes
            // and outer quotes are trimmed.
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim('"');

            pass = pass.Replace("\\\"", "\"");
            pass = pass.Trim('"');

            Title = Title.Replace("\\\"", "\"");
            Title = Title.Trim('"');

            Where = Where.Replace("\\\"", "\"");
            Where = Where.Trim('"');

            SearchColName = SearchColName.Replace("\\\"", "\"");
            SearchColName = SearchColName.Trim('"');

            string onlygroup = "";
            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            Dictionary<string, string> data;
            // The password arrives encrypted and is decrypted with the already unquoted UserName
            // as key; SetSessionManager receives the plain value.
            string Password = Util.DecryptString(pass, UserName);
            SetSessionManager(CompanyIndex, UserName, Password);
            SessionManager.AccountingFromMonth = AccMonth;
            // RoleID is set again after SetSessionManager, so the session holds the request's role
            // from here on, whatever SetSessionManager wrote.
            SessionManager.RoleID = RoleID;

            // The first row of the cost-center list for id 2 may carry a SearchFilter. It is used
            // only when it contains a. in any case, because it is appended to the type join of the
            // A-aliased second select, so a.StatusID=1 becomes " AND a.StatusID=1".
            DataSet cctable = new Ptree().GetCostCenterGridViewList(SessionManager.CompanyIndex, 2, SessionManager.UserID, false);
            if (cctable != null && cctable.Tables.Count > 0 && cctable.Tables[0].Rows.Count > 0)
            {
                if (cctable.Tables[0].Columns.Contains("SearchFilter"))
                {
                    string strfilter = cctable.Tables[0].Rows[0]["SearchFilter"].ToString();
                    if (strfilter.ToLower().Contains("a."))
                    {
                        onlygroup = " AND " + cctable.Tables[0].Rows[0]["SearchFilter"].ToString();
                    }
                }
            }

            // Rows are ordered by Name, so MobLatitude comes before MobLongitude. The first
            // non-empty value goes to cal2 (latitude), later ones go to cal1 (longitude), and each
            // is added as an X. column. Values acAlpha5 and acAlpha6 give
            // ",X.acAlpha5,X.acAlpha6", cal2=acAlpha5 and cal1=acAlpha6.
            string selqry = @"select distinct Name,Value from dbo.ADM_GlobalPreferences with(nolock)
                                        where name in ('MobLatitude','MobLongitude') order by Name";
            DataSet calnames = GetDataSet(selqry);
            string calnamescase = "";
            string cal1 = "";
            string cal2 = "";
            // When the result carries an ErrorMessage column, no coordinate columns are added and
            // both names stay empty, so rows fall back to 0 and -1.
            if (calnames != null && calnames.Tables.Count > 0 && !calnames.Tables[0].Columns.Contains("ErrorMessage"))
            {
                if (calnames.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < calnames.Tables[0].Rows.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(calnames.Tables[0].Rows[i]["Value"].ToString()))
                        {
                            // If MobLatitude's value is empty, the MobLongitude value is the first
                            // non-empty one and lands in cal2, leaving cal1 empty.
                            if (calnamescase == "")
                            {
                                calnamescase = ",X." + calnames.Tables[0].Rows[i]["Value"].ToString();
                                cal2 = calnames.Tables[0].Rows[i]["Value"].ToString();
                            }
                            else
                            {

                                calnamescase = calnamescase + @",X." + calnames.Tables[0].Rows[i]["Value"].ToString();
                                cal1 = calnames.Tables[0].Rows[i]["Value"].ToString();
                            }
                        }
                    }
                }
                else
                {
                    // With no preference rows at all, acAlpha1 serves as latitude and acAlpha2 as
                    // longitude.
                    calnamescase = ",X.acAlpha1,X.acAlpha2";
                    cal2 = "acAlpha1";
                    cal1 = "acAlpha2";
                }
            }


            string strMainQuery = "";




            // The chart is the UNION of two selects. The first takes accounts of types 1, 2, 3, 4
            // and 10 with AccountID above 0. The second takes accounts of any type, narrowed only
            // by onlygroup. UNION also drops rows that both parts return identically.
            strMainQuery = @"  Select A.lft,A.AccountCode,A.AccountName,A.DebitDays,A.DebitLimit,S.ResourceData as Status,AT.ResourceData as AccountType,A.StatusID,A.Depth,A.IsGroup,A.ParentID,A.AccountID as NodeID,A.AccountTypeID as TypeID,A.IsBillwise " + calnamescase + @"
                                                                        FROM ACC_Accounts A WITH(NOLOCK) LEFT JOIN ACC_AccountsExtended X with(nolock) ON A.AccountID=X.AccountID 
                                                                        left JOIN COM_CCCCData ACM WITH(NOLOCK) ON ACM.NodeID=A.AccountID AND ACM.CostCenterID=2
                                                                        LEFT JOIN COM_Status SS WITH(NOLOCK) ON A.StatusID=SS.StatusID    
		                                                                LEFT JOIN COM_LanguageResources S WITH(NOLOCK) ON S.ResourceID=SS.ResourceID AND S.LanguageID=1 
		                                                                JOIN ACC_AccountTypes AA WITH(NOLOCK) ON A.AccountTypeID=AA.AccountTypeID and AA.AccountTypeID IN (1,2,3,4,10) and A.AccountID>0   
                                                                        JOIN COM_LanguageResources AT WITH(NOLOCK) ON AT.ResourceID=AA.ResourceID AND AT.LanguageID=1 ";



            strMainQuery += " Union Select A.lft,A.AccountCode,A.AccountName,A.DebitDays,A.DebitLimit,S.ResourceData as Status,AT.ResourceData as AccountType,A.StatusID,A.Depth,A.IsGroup,A.ParentID,A.AccountID as NodeID,A.AccountTypeID as TypeID,A.IsBillwise " + calnamescase + @"
                                                                        FROM ACC_Accounts A WITH(NOLOCK) LEFT JOIN ACC_AccountsExtended X with(nolock) ON A.AccountID=X.AccountID  
                                                                        left JOIN COM_CCCCData ACM WITH(NOLOCK) ON ACM.NodeID=A.AccountID AND ACM.CostCenterID=2
                                                                        LEFT JOIN COM_Status SS WITH(NOLOCK) ON A.StatusID=SS.StatusID    
		                                                                LEFT JOIN COM_LanguageResources S WITH(NOLOCK) ON S.ResourceID=SS.ResourceID AND S.LanguageID=1 
		                                                                JOIN ACC_AccountTypes AA WITH(NOLOCK) ON A.AccountTypeID=AA.AccountTypeID  " + onlygroup + @"                
                                                                        JOIN COM_LanguageResources AT WITH(NOLOCK) ON AT.ResourceID=AA.ResourceID AND AT.LanguageID=1 ";

            // Where is appended after the second select's joins and before its WHERE clause, so it
            // has to be join text.
            if (Where != "-1")
            {
                strMainQuery += Where;
            }

            // This WHERE clause belongs to the second select only; the ORDER BY sorts the whole
            // union.
            strMainQuery += " where a.lft>0  order by  A.lft ";


            DataTable dt = new ReportLayout().GetDataTable(strMainQuery);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataTable dtac = new DataTable();
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("GroupID");
                dt2.Columns.Add("GroupName");
                dt2.Columns.Add("ItemID");
                dt2.Columns.Add("ItemCode");
                dt2.Columns.Add("ItemName");
                dt2.Columns.Add("TypeID");
                dt2.Columns.Add("ItemType");
                dt2.Columns.Add("StatusID");
                dt2.Columns.Add("IsBillwise");
                dt2.Columns.Add("AccountLongitude");
                dt2.Columns.Add("AccountLatitude");
                // Quotes in the search text are doubled and the text is wrapped in %, so O'Neil
                // gives AccountCode like '%O''Neil%' or AccountName like '%O''Neil%' on the
                // fetched rows. With no match, dtac stays a new empty table and the result is an
                // empty list.
                if (SearchColName != "-1" && dt.Rows.Count > 0)
                {
                    SearchColName = "%" + SearchColName.Replace("'", "''") + "%";
                    string filterCriteria = "AccountCode like '" + SearchColName + "' or AccountName like '" + SearchColName + "'";
                    DataRow[] filteredResults = dt.Select(filterCriteria);
                    if (filteredResults.Count() > 0)
                    {
                        dtac = filteredResults.CopyToDataTable();
                    }
                }
                else
                {
                    dtac = dt.Copy();
                }
                for (int i = 0; i < dtac.Rows.Count; i++)
                {
                    // A search can match group rows, but only leaves are output. Their parent is
                    // looked up in the full dt, not the filtered dtac, so a matching leaf still
                    // gets its group's name.
                    if (!Convert.ToBoolean(dtac.Rows[i]["IsGroup"].ToString())) //Item
                    {
                        DataRow dr2 = dt2.NewRow();
                        dr2["GroupID"] = dtac.Rows[i]["ParentID"].ToString();
                        // Here GroupName is the parent's AccountName, not its AccountCode as in
                        // GetAccountList.
                        var g1 = dt.Select("NodeID=" + dtac.Rows[i]["ParentID"].ToString());
                        if (g1 != null && g1.Length > 0 && g1[0]["AccountName"] != null && g1[0]["AccountName"] != DBNull.Value)
                        {
                            dr2["GroupName"] = Convert.ToString(g1[0]["AccountName"]);
                        }
                        dr2["ItemID"] = dtac.Rows[i]["NodeID"].ToString();
                        dr2["ItemCode"] = Convert.ToString(dtac.Rows[i]["AccountCode"]);
                        dr2["ItemName"] = Convert.ToString(dtac.Rows[i]["AccountName"]);
                        dr2["TypeID"] = dtac.Rows[i]["TypeID"].ToString();
                        if (dtac.Columns.Contains("AccountType"))
                        {
                            dr2["ItemType"] = dtac.Rows[i]["AccountType"].ToString();
                        }
                        else
                        {
                            dr2["ItemType"] = "";
                        }
                        dr2["StatusID"] = dtac.Rows[i]["StatusID"].ToString();
                        dr2["IsBillwise"] = dtac.Rows[i]["IsBillwise"].ToString();
                        // The extended columns appear in dt without the X. prefix. When no column
                        // name was found, the placeholders 0 and -1 are used.
                        dr2["AccountLongitude"] = (cal1 != "") ? dtac.Rows[i][cal1].ToString() : "0";
                        dr2["AccountLatitude"] = (cal2 != "") ? dtac.Rows[i][cal2].ToString() : "-1";
                        dt2.Rows.Add(dr2);
                    }
                }



                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    data = new Dictionary<string, string>();
                    for (int j = 0; j < dt2.Columns.Count; j++)
                    {
                        data.Add(dt2.Columns[j].ToString(), dt2.Rows[i][j].ToString());
                    }
                    lstrow.Add(data);
                }

            }
            return Request.CreateResponse(HttpStatusCode.OK, lstrow);
        }

        /// <summary>
        /// Method to get Account Details
        /// </summary>
        /// <param name="CompanyIndex"></param>
        /// <param name="AccID"></param>
        /// <param name="UserID"></param>
        /// <param name="RoleID"></param>
        /// <param name="LanguageID"></param>
        /// <returns>list of account detail</returns>
        [HttpGet]
        public HttpResponseMessage GetAccountDetails(int CompanyIndex, int AccID, int UserID, int RoleID, int LanguageID)
        {
            // Returns account AccID in the same row shape as ChartOfAccounts, with coordinates
            // from the preference columns. A group account or an unknown id yields an empty list.
            List<Dictionary<string, string>> lstrow = new List<Dictionary<string, string>>();
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.RoleID = RoleID;
            Dictionary<string, string> data;

            // Coordinate column names are chosen as in ChartOfAccounts: latitude from the first
            // non-empty value, longitude from the next, and acAlpha1 and acAlpha2 when there are
            // no rows.
            string selqry = @"select distinct Name,Value from dbo.ADM_GlobalPreferences with(nolock)
                                        where name in ('MobLatitude','MobLongitude') order by Name";
            DataSet calnames = GetDataSet(selqry);
            string calnamescase = "";
            string cal1 = "";
            string cal2 = "";
            if (calnames != null && calnames.Tables.Count > 0 && !calnames.Tables[0].Columns.Contains("ErrorMessage"))
            {
                if (calnames.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < calnames.Tables[0].Rows.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(calnames.Tables[0].Rows[i]["Value"].ToString()))
                        {
                            if (calnamescase == "")
                            {
                                calnamescase = ",X." + calnames.Tables[0].Rows[i]["Value"].ToString();
                                cal2 = calnames.Tables[0].Rows[i]["Value"].ToString();
                            }
                            else
                            {

                                calnamescase = calnamescase + @",X." + calnames.Tables[0].Rows[i]["Value"].ToString();
                                cal1 = calnames.Tables[0].Rows[i]["Value"].ToString();
                            }
                        }
                    }
                }
                else
                {
                    calnamescase = ",X.acAlpha1,X.acAlpha2";
                    cal2 = "acAlpha1";
                    cal1 = "acAlpha2";
                }
            }


            string strMainQuery = "";




            // AccID is an int placed in the type join, so the result holds only that account's
            // rows. The LEFT JOIN to COM_CCCCData repeats the account once per matching row there.
            strMainQuery = @" Select A.lft,A.AccountCode,A.AccountName,A.DebitDays,A.DebitLimit,S.ResourceData as Status,AT.ResourceData as AccountType,A.StatusID,A.Depth,A.IsGroup,A.ParentID,A.AccountID as NodeID,A.AccountTypeID as TypeID,A.IsBillwise " + calnamescase + @"
                                                                        FROM ACC_Accounts A WITH(NOLOCK) LEFT JOIN ACC_AccountsExtended X with(nolock) ON A.AccountID=X.AccountID  
                                                                        left JOIN COM_CCCCData ACM WITH(NOLOCK) ON ACM.NodeID=A.AccountID AND ACM.CostCenterID=2 
                                                                        LEFT JOIN COM_Status SS WITH(NOLOCK) ON A.StatusID=SS.StatusID    
		                                                                LEFT JOIN COM_LanguageResources S WITH(NOLOCK) ON S.ResourceID=SS.ResourceID AND S.LanguageID=1 
		                                                                JOIN ACC_AccountTypes AA WITH(NOLOCK) ON A.AccountTypeID=AA.AccountTypeID AND A.AccountID=" + AccID + @"    
                                                                        JOIN COM_LanguageResources AT WITH(NOLOCK) ON AT.ResourceID=AA.ResourceID AND AT.LanguageID=1 ";

            strMainQuery += " where a.lft>0  order by  A.lft ";


            DataTable dt = new ReportLayout().GetDataTable(strMainQuery);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataTable dtac = new DataTable();
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("GroupID");
                dt2.Columns.Add("GroupName");
                dt2.Columns.Add("ItemID");
                dt2.Columns.Add("ItemCode");
                dt2.Columns.Add("ItemName");
                dt2.Columns.Add("TypeID");
                dt2.Columns.Add("ItemType");
                dt2.Columns.Add("StatusID");
                dt2.Columns.Add("IsBillwise");
                dt2.Columns.Add("AccountLongitude");
                dt2.Columns.Add("AccountLatitude");
                dtac = dt.Copy();
                for (int i = 0; i < dtac.Rows.Count; i++)
                {
                    if (!Convert.ToBoolean(dtac.Rows[i]["IsGroup"].ToString())) //Item
                    {
                        DataRow dr2 = dt2.NewRow();
                        dr2["GroupID"] = dtac.Rows[i]["ParentID"].ToString();
                        // GroupName is filled only when the parent row is in dt, which here holds
                        // AccID rows alone.
                        var g1 = dt.Select("NodeID=" + dtac.Rows[i]["ParentID"].ToString());
                        if (g1 != null && g1.Length > 0 && g1[0]["AccountCode"] != null && g1[0]["AccountCode"] != DBNull.Value)
                        {
                            dr2["GroupName"] = Convert.ToString(g1[0]["AccountCode"]);
                        }
                        dr2["ItemID"] = dtac.Rows[i]["NodeID"].ToString();
                        dr2["ItemCode"] = Convert.ToString(dtac.Rows[i]["AccountCode"]);
                        dr2["ItemName"] = Convert.ToString(dtac.Rows[i]["AccountName"]);
                        dr2["TypeID"] = dtac.Rows[i]["TypeID"].ToString();
                        if (dtac.Columns.Contains("AccountType"))
                        {
                            dr2["ItemType"] = dtac.Rows[i]["AccountType"].ToString();
                        }
                        else
                        {
                            dr2["ItemType"] = "";
                        }
                        dr2["StatusID"] = dtac.Rows[i]["StatusID"].ToString();
                        dr2["IsBillwise"] = dtac.Rows[i]["IsBillwise"].ToString();
                        dr2["AccountLongitude"] = (cal1 != "") ? dtac.Rows[i][cal1].ToString() : "0";
                        dr2["AccountLatitude"] = (cal2 != "") ? dtac.Rows[i][cal2].ToString() : "-1";
                        dt2.Rows.Add(dr2);
                    }
                }



                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    data = new Dictionary<string, string>();
                    for (int j = 0; j < dt2.Columns.Count; j++)
                    {
                        data.Add(dt2.Columns[j].ToString(), dt2.Rows[i][j].ToString());
                    }
                    lstrow.Add(data);
                }

            }
            // Responds 200 with the list even when it is empty.
            return Request.CreateResponse(HttpStatusCode.OK, lstrow);
        }


    }
}
