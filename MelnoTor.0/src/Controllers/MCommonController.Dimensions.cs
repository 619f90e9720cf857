/*
 * Web API GET actions that load quick-add product fields, product units of measure, report links,
 * dimension item lists and cost center details, and that set a task's status. Each action first
 * writes the caller's company, user, role and language into the static SessionManager, from query
 * arguments or a JSON string. Later steps in the same action read some of these back, such as the
 * company index passed to DBHandler. The action then builds a view model, runs SQL or calls a
 * stored procedure, and turns the rows or screen fields into lists of string dictionaries sent
 * back with status 200. Failures come back either as an "ErrorMessage:" string, still with status
 * 200, or as a null response.
 */
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Xml;
namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Returns one dictionary describing the product's quick-add screen: the product GUID under
        /// "guid", plus one entry per visible field keyed by its DBColumnID. This method has no try
        /// block, so a missing JSON key or a bad number goes straight to the Web API pipeline.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoadQuickProductData(string Userarray)
        {
            Dictionary<string, string> maxtime = new Dictionary<string, string>();

            
                // The argument can arrive as a quoted JSON string literal: a value like
                // "{\"UserID\":\"5\"}" becomes {"UserID":"5"} once the escaped quotes are
                // unescaped and the outer quotes are trimmed.
                Userarray = Userarray.Replace(@"\""", @"""");
                Userarray = Userarray.Trim(new char[] { '"' });
                // Every key read below must be present, because the dictionary indexer throws
                // KeyNotFoundException for a missing key.
                var Loginname = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Userarray);
                PACT.COMMON.SessionManager.IsWebApplication = true;
                PACT.COMMON.SessionManager.CompanyIndex = Convert.ToInt32(Loginname["CompanyID"]);
                PACT.COMMON.SessionManager.UserID = Convert.ToInt32(Loginname["UserID"]);
                PACT.COMMON.SessionManager.UserName = Loginname["UserName"];
                PACT.COMMON.SessionManager.RoleID = Convert.ToInt32(Loginname["RoleID"]);
                PACT.COMMON.SessionManager.LanguageID = Convert.ToInt32(Loginname["LangID"]);
                // The language code is fixed to en-US whatever LangID the caller sends.
                PACT.COMMON.SessionManager.LanguageCode = "en-US";
                PACT.COMMON.SessionManager.CompanyName = Convert.ToString(Loginname["CompanyName"]);
                PACT.COMMON.SessionManager.CompanyGUID = Convert.ToString(Loginname["CompanyGUID"]);

                 // Convert.ToInt32 on a non-numeric string throws FormatException, so each of
                 // these keys must hold digits.
                 int ProductID = Convert.ToInt32(Loginname["ProductID"]);
                 int GroupID = Convert.ToInt32(Loginname["GroupID"]);
                int ControlType = Convert.ToInt32(Loginname["ControlType"]);
                int FeatureActionID = Convert.ToInt32(Loginname["FeatureActionID"]);
                // Runs after the identity values are in SessionManager and before the view model
                // is built from them.
                FillSessionMangerPreferences();
                // A positive ProductID opens the screen in edit mode. For example, ProductID 12
                // with GroupID 3 passes "Quick Edit" and 3, while ProductID 0 passes "Quick Add"
                // and 0 as the fourth argument.
                PACT.VIEWMODEL.QuickAddProductViewModel QuickProductViewModle = new PACT.VIEWMODEL.QuickAddProductViewModel(ProductID, GroupID, (ProductID > 0 ? "Quick Edit" : "Quick Add"), (ProductID > 0 ? GroupID : 0), false);
                List<Dictionary<string, string>> outap = new List<Dictionary<string, string>>();
                Dictionary<string, string> d1 = new Dictionary<string, string>();
                d1.Add("guid", QuickProductViewModle.objProduct.GUID);
            // The first type test that matches decides how a field's value is read. Hidden fields,
            // and fields of any type not listed, add nothing. Dictionary.Add throws on a repeated
            // key, so two visible fields sharing a DBColumnID would fail the request.
            for (int i = 0; i < QuickProductViewModle.ScreenObject.QuickAddFields.Count; i++)
            {
                if (QuickProductViewModle.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactVoucherDateData)
                {
                    PactVoucherDateData ctrl = ((PactVoucherDateData)(QuickProductViewModle.ScreenObject.QuickAddFields[i]));
                    if (ctrl.Visible == true)
                    {
                        // Dates go out as day/abbreviated month/four-digit year.
                        // InstalledUICulture supplies the month abbreviation, so it follows the
                        // server's installed UI language rather than the request culture.
                        d1.Add(ctrl.DBColumnID.ToString(), Convert.ToDateTime(ctrl.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture) );
                    }
                }
                else if (QuickProductViewModle.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactExtraFieldDateData)
                {
                    PactExtraFieldDateData ctrl = ((PactExtraFieldDateData)(QuickProductViewModle.ScreenObject.QuickAddFields[i]));
                    if (ctrl.Visible == true)
                    {
                        d1.Add(ctrl.DBColumnID.ToString(), Convert.ToDateTime(ctrl.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture) );                     
                    }
                }
                else if (QuickProductViewModle.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactCodeNameListBoxData)
                {
                    PactCodeNameListBoxData ctrl = ((PactCodeNameListBoxData)(QuickProductViewModle.ScreenObject.QuickAddFields[i]));
                    if (ctrl.Visible == true)
                    {
                        // List boxes send both the stored value and its display text. For column 7
                        // the keys are "7" and "7txt"; for this control type the text comes from
                        // the Name sub-control.
                        d1.Add(ctrl.DBColumnID.ToString(), ctrl.SelectedValue.ToString());
                        d1.Add(ctrl.DBColumnID.ToString() + "txt", ctrl.Name.SelectedValueText.ToString());
                    }
                }
                else if (QuickProductViewModle.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactListBoxData)
                {
                    PactListBoxData ctrl = ((PactListBoxData)(QuickProductViewModle.ScreenObject.QuickAddFields[i]));
                    if (ctrl.Visible == true)
                    {
                        // Same value-plus-text pair as above, but the display text is read
                        // straight from the list box.
                        d1.Add(ctrl.DBColumnID.ToString(), ctrl.SelectedValue.ToString());
                        d1.Add(ctrl.DBColumnID.ToString() + "txt", ctrl.SelectedValueText.ToString());
                    }
                }
                else if (QuickProductViewModle.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactTextBoxData)
                {
                    PactTextBoxData ctrl = ((PactTextBoxData)(QuickProductViewModle.ScreenObject.QuickAddFields[i]));
                    if (ctrl.Visible == true)
                    {
                        // Text, code, selection box and date-time fields all send their Text
                        // property as-is, with no date reformatting.
                        d1.Add(ctrl.DBColumnID.ToString(), ctrl.Text.ToString());
                    }
                }
                else if (QuickProductViewModle.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactCodeData)
                {
                    PactCodeData ctrl = ((PactCodeData)(QuickProductViewModle.ScreenObject.QuickAddFields[i]));
                    if (ctrl.Visible == true)
                    {
                        d1.Add(ctrl.DBColumnID.ToString(), ctrl.Text.ToString());
                    }
                }
                else if (QuickProductViewModle.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactSelectionBoxData)
                {
                    PactSelectionBoxData ctrl = ((PactSelectionBoxData)(QuickProductViewModle.ScreenObject.QuickAddFields[i]));
                    if (ctrl.Visible == true)
                    {
                        d1.Add(ctrl.DBColumnID.ToString(), ctrl.Text.ToString());
                    }
                }
                else if (QuickProductViewModle.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactDateTimeData)
                {
                    PactDateTimeData ctrl = ((PactDateTimeData)(QuickProductViewModle.ScreenObject.QuickAddFields[i]));
                    if (ctrl.Visible == true)
                    {
                        d1.Add(ctrl.DBColumnID.ToString(), ctrl.Text.ToString());
                    }
                }
                else if (QuickProductViewModle.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactComboBoxData)
                {
                    PactComboBoxData ctrl = ((PactComboBoxData)(QuickProductViewModle.ScreenObject.QuickAddFields[i]));
                    if (ctrl.Visible == true)
                    {
                        // Combo boxes send only SelectedValue, with no "txt" companion key.
                        d1.Add(ctrl.DBColumnID.ToString(), ctrl.SelectedValue.ToString());
                    }
                }
            }

                // The single dictionary is wrapped in a list, so the client always receives an
                // array of exactly one element.
                outap.Add(d1);

                return Request.CreateResponse(HttpStatusCode.OK, outap);
            
        }




        /// <summary>
        /// Returns the first table from spCOM_GetProductUOM for the product in the JSON argument.
        /// Unlike LoadQuickProductData, this does not unescape or trim quotes, so the argument must
        /// already be plain JSON.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProductUOM(string Referencearray)
        {



            DataSet dacc = new DataSet();
            try
            {
                List<List<Dictionary<string, string>>> ddd = new List<List<Dictionary<string, string>>>();

                var Loginname = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Referencearray);
                PACT.COMMON.SessionManager.IsWebApplication = true;
                PACT.COMMON.SessionManager.CompanyIndex = Convert.ToInt32(Loginname["CompanyID"]);
                PACT.COMMON.SessionManager.UserID = Convert.ToInt32(Loginname["UserID"]);
                PACT.COMMON.SessionManager.RoleID = Convert.ToInt32(Loginname["RoleID"]);
                PACT.COMMON.SessionManager.LanguageID = Convert.ToInt32(Loginname["LangID"]);

                ArrayList outPut2 = new ArrayList();
                // Values are added in a fixed order (product, user, role, language); keep this
                // order in step with what the procedure receives.
                outPut2.Add(Convert.ToInt32(Loginname["ProductID"]));
                outPut2.Add(PACT.COMMON.SessionManager.UserID);
                outPut2.Add(PACT.COMMON.SessionManager.RoleID);
                outPut2.Add(PACT.COMMON.SessionManager.LanguageID);

                DBHandler ob = new DBHandler();
                dacc = ob.GetData(PACT.COMMON.SessionManager.CompanyIndex, outPut2, "spCOM_GetProductUOM");


                // Both branches return Tables[0]. When the set is null or has no tables, that
                // lookup throws and the catch below reports it as an error message.
                if (dacc != null && dacc.Tables.Count > 0)
                {
                    int OutputCols = dacc.Tables[0].Rows.Count;
                    return Request.CreateResponse(HttpStatusCode.OK, dacc.Tables[0]);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, dacc.Tables[0]);
                }
            }
            catch (Exception ex)
            {
                // Errors still use status 200, so callers must check for the "ErrorMessage:"
                // prefix in the body.
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);

            }

        }



        /// <summary>
        /// Lists the reports linked to a cost center's query definition that open with OpenIn 3 and
        /// that have a definition row for this user. Each entry has ReportID and, when found,
        /// ReportName.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetReportQueryDefn(int CompanyIndex, int CostCenterID, int UserID, int RoleID, int LanguageID)
        {
            try
            {
                List<Dictionary<string, string>> maxtime = new List<Dictionary<string, string>>();
                Dictionary<string, string> Dimension = new Dictionary<string, string>();
                DBHandler dbheadObj = new DBHandler();


                PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                PACT.COMMON.SessionManager.UserID = UserID;
                PACT.COMMON.SessionManager.RoleID = RoleID;
                PACT.COMMON.SessionManager.LanguageID = LanguageID;
                // Reads only the first row whose ReportXML is not empty. The column is aliased, so
                // it is read by position below.
                DataSet ds = new ReportLayout().GetDataSet("Select top 1 isnull(ReportXML,'') DefaultPreferences From ADM_QueryDefn Where CostCenterID=" + CostCenterID + " and ISNULL(ReportXML,'')<>''");
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(ds.Tables[0].Rows[0][0].ToString());
                    // The XPath is relative to the document node, so the root element must be
                    // named XML and its children Row.
                    XmlNodeList nodes = doc.SelectNodes("XML/Row");

                    foreach (XmlNode node in nodes)
                    {
                        // OpenIn is compared as text, so only the exact string "3" matches.
                        if (node.Attributes["OpenIn"] != null && node.Attributes["OpenIn"].Value.ToString() == "3")
                        {

                            Dimension = new Dictionary<string, string>();
                            // The ReportID attribute is converted to int before it is put in the
                            // SQL. A missing or non-numeric attribute throws, and the catch turns
                            // that into an error message. The UserID filter drops reports not
                            // defined for this caller.
                            DataTable dt = new ReportLayout().GetDataTable("Select ReportID From ADM_QueryDefn Where CostCenterID=" + CostCenterID + " and ReportID=" + Convert.ToInt32(node.Attributes["ReportID"].Value.ToString()) + " and UserID=" + UserID + "");
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                Dimension.Add("ReportID", node.Attributes["ReportID"].Value.ToString());
                                // ReportName is added only when ADM_REVENUREPORTS has the report;
                                // otherwise the entry carries ReportID alone.
                                DataTable dt1 = new ReportLayout().GetDataTable("Select ReportName From ADM_REVENUREPORTS Where ReportID=" + Convert.ToInt32(node.Attributes["ReportID"].Value.ToString()) + "");
                                if (dt1 != null && dt1.Rows.Count > 0)
                                {
                                    Dimension.Add("ReportName", dt1.Rows[0][0].ToString());
                                }
                                maxtime.Add(Dimension);
                            }
                        }
                    }
                }
                // An empty list is returned when there is no definition or no row qualifies.
                return Request.CreateResponse(HttpStatusCode.OK, maxtime);

            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);

            }




        }




        /// <summary>
        /// Lists dimension items for a picker, using one of two sources chosen by global
        /// preferences. If project management is on and a dimension number is set, rows come from
        /// that COM_CC table, filtered by user name. Otherwise a CostCenterViewModel is built for
        /// FeatureActionID and its leaf nodes are listed with their parent group.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DimensionData(int CompanyIndex, string Title, int FeatureActionID, string UserName, string pass,int AccMonth, string SearchColName, string Where, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> maxtime = new List<Dictionary<string, string>>();

            DataTable dtDT = new DataTable();
            DataTable nl = new DataTable();
            // Strips escaped and surrounding quotes the same way as LoadQuickProductData; Where is
            // passed through unchanged.
            UserName = UserName.Replace(@"\""", @"""");
            UserName = UserName.Trim(new char[] { '"' });
            pass = pass.Replace(@"\""", @"""");
            pass = pass.Trim(new char[] { '"' });
            Title = Title.Replace(@"\""", @"""");
            Title = Title.Trim(new char[] { '"' });

            SearchColName = SearchColName.Replace(@"\""", @"""");
            SearchColName = SearchColName.Trim(new char[] { '"' });




            PACT.COMMON.SessionManager.UserID = UserID;
            PACT.COMMON.SessionManager.UserName = UserName;
            PACT.COMMON.SessionManager.RoleID = RoleID;
            PACT.COMMON.SessionManager.LanguageID = LanguageID;
            PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
            DataRow Dimensiona;
            DataRow[] foundRows;
            Dictionary<string, string> Dimension;
          


            // -1 means no project dimension is configured; it stays -1 unless the preference loop
            // below finds a usable value.
            int PrefValue = -1;
            try
            {
               // Sorting by Name puts EnableProjectManagement ahead of ProjectManagementDimension,
               // so the dimension value is the row right after the enable flag.
               string sqlct = "select distinct Name,Value from dbo.ADM_GlobalPreferences with(nolock)"
                                        + "\r\n                                        where name in ('EnableProjectManagement','ProjectManagementDimension') order by Name";
                DataSet dscv = GetDataSet(sqlct);

                if (dscv != null && dscv.Tables.Count > 0 && !dscv.Tables[0].Columns.Contains("ErrorMessage"))
                {
                    for (int r = 0; r < dscv.Tables[0].Rows.Count; r++)
                    {
                        // For example, rows (EnableProjectManagement, True) and
                        // (ProjectManagementDimension, 5) set PrefValue to 5. Convert.ToBoolean
                        // accepts only True/False text. Any exception here is swallowed by the
                        // empty catch and leaves PrefValue at -1.
                        if (!string.IsNullOrEmpty(dscv.Tables[0].Rows[r]["Value"].ToString()) && Convert.ToBoolean(dscv.Tables[0].Rows[r]["Value"].ToString()) && (!string.IsNullOrEmpty(dscv.Tables[0].Rows[r + 1]["Value"].ToString())))
                        {
                            PrefValue = Convert.ToInt32(dscv.Tables[0].Rows[r + 1]["Value"].ToString());
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            // Zero or -1 falls through to the cost center view model path.
            if ((PrefValue > 0 ))
            {
                string sqlct = "";

                      // The table name is built from PrefValue, so 5 reads COM_CC5. Only non-group
                      // nodes with lft above 0 and NodeID above 1 are kept, and only those whose
                      // ccAlpha13 contains the user name, with single quotes doubled for the SQL
                      // literal. ccAlpha19 is returned as Percentage, with 0 when null.
                      sqlct = "Select  distinct lft,ParentID,NodeID,Code,isnull(Name,'') Name,isnull(AliasName,'') ItemAliasName, S.Status,isnull(ccAlpha19,0) Percentage"
                               + " FROM COM_CC" + PrefValue  + " C15 WITH(NOLOCK),COM_STATUS S WITH(NOLOCK) "
                               + " where S.StatusID=C15.StatusID and lft>0 And NodeID>1 and IsGroup=0 and isnull(ccAlpha13,'') like '%" + UserName.Replace("'", "''") + "%'  ";
                // "-1" means no extra filter. Any other text is appended directly after the base
                // conditions, so it must begin with its own connector, such as " and ...", to form
                // valid SQL.
                if (Where != "-1")
                {
                    sqlct += Where;
                }

                // Ordering by lft returns the nodes in tree order.
                sqlct += " order by lft";
                nl = new ReportLayout().GetDataTable(sqlct);



                if (nl != null && nl.Rows.Count > 0)
                {
                    // Renames the query columns for the client: NodeID becomes ItemID and Code
                    // becomes ItemCode; the other columns keep their meaning.
                    dtDT.Columns.Add("ItemID");
                    dtDT.Columns.Add("ItemCode");
                    dtDT.Columns.Add("ItemName");
                    dtDT.Columns.Add("ItemAliasName");
                    dtDT.Columns.Add("Status");
                    dtDT.Columns.Add("Percentage");
                    dtDT.Columns.Add("ParentID");
                    for (int i = 0; i < nl.Rows.Count; i++)
                    {
                      Dimensiona = dtDT.NewRow();
                      Dimensiona["ItemID"] = nl.Rows[i]["NodeID"].ToString();
                      Dimensiona["ItemCode"] = Convert.ToString(nl.Rows[i]["Code"]);
                      Dimensiona["ItemName"] = Convert.ToString(nl.Rows[i]["Name"]);
                      Dimensiona["ItemAliasName"] = Convert.ToString(nl.Rows[i]["ItemAliasName"]);
                      Dimensiona["Status"] = nl.Rows[i]["Status"].ToString();
                      Dimensiona["Percentage"] = nl.Rows[i]["Percentage"].ToString();
                      Dimensiona["ParentID"] = nl.Rows[i]["ParentID"].ToString();

                      dtDT.Rows.Add(Dimensiona);                      
                    }

                    // Each row becomes one dictionary keyed by column name, with every value as a
                    // string.
                    for (int row = 0; row < dtDT.Rows.Count; row++)
                    {
                        Dimension = new Dictionary<string, string>();
                        for (int col = 0; col < dtDT.Columns.Count; col++)
                        {
                            Dimension.Add(dtDT.Columns[col].ToString(), dtDT.Rows[row][col].ToString());
                        }
                        maxtime.Add(Dimension);
                    }
                }
            }
            else
            {
                Logger.DebugLog("DimensionData", "DimensionDataStart", FeatureActionID.ToString());
                // UserName is passed alongside pass, so the same password string yields a
                // different result for a different user name.
                String encryptedpass = Util.DecryptString(pass, UserName);
                SetSessionManager(CompanyIndex, UserName, encryptedpass);
                PACT.COMMON.SessionManager.AccountingFromMonth = AccMonth;
                // RoleID is assigned again after SetSessionManager, so the role from the request
                // is the one in effect afterwards.
                PACT.COMMON.SessionManager.RoleID = RoleID;

                // tree[0].Data is the node table every step below reads, both for the item rows
                // and for parent lookups.
                PACT.VIEWMODEL.CostCenterViewModel CostCenterPageViewModle = new PACT.VIEWMODEL.CostCenterViewModel(FeatureActionID, Title);


                dtDT.Columns.Add("GroupID");
                dtDT.Columns.Add("GroupName");
                dtDT.Columns.Add("ItemID");
                dtDT.Columns.Add("ItemCode");
                dtDT.Columns.Add("ItemName");
                dtDT.Columns.Add("AliasName");
                dtDT.Columns.Add("TypeID");
                dtDT.Columns.Add("ItemType");
                dtDT.Columns.Add("StatusID");

                // "-1" means no search. Otherwise the text is wrapped in wildcards with quotes
                // doubled, so "ab" becomes the filter "Code like '%ab%' or Name like '%ab%'". When
                // nothing matches, nl remains the empty table created above and the result is an
                // empty list.
                if (SearchColName != "-1" && CostCenterPageViewModle.tree[0].Data.Rows.Count > 0)
                {
                    SearchColName = "%" + SearchColName.Replace("'", "''") + "%";
                    string yesterday = "Code like '" + SearchColName + "' or Name like '" + SearchColName + "'";
                    foundRows = CostCenterPageViewModle.tree[0].Data.Select(yesterday);
                    if (foundRows.Count() > 0)
                    {
                        nl = foundRows.CopyToDataTable<DataRow>();
                    }
                }
                else
                {
                    nl = CostCenterPageViewModle.tree[0].Data;
                }

                // con true means skip the row. For feature 11 a row is kept when IsGroup reads
                // "0". For other features IsGroup must read True or False, because
                // Convert.ToBoolean on a string rejects "0" and "1", and rows that convert to
                // false are kept.
                bool con = true;
                for (int i = 0; i < nl.Rows.Count; i++)
                {
                    con = true;
                    if (FeatureActionID == 11)
                    {
                        if (nl.Rows[i]["IsGroup"].ToString() == "0")
                        {
                            con = false;
                        }
                    }
                    else if (!Convert.ToBoolean(nl.Rows[i]["IsGroup"].ToString()))
                    {
                        con = false;
                    }

                    if (!con)
                    {
                        Dimensiona = dtDT.NewRow();
                        // ParentID becomes GroupID. For features other than 11, the parent's Code
                        // becomes GroupName, looked up in the full tree table rather than the
                        // search result, so a parent excluded by the search still resolves.
                        Dimensiona["GroupID"] = nl.Rows[i]["ParentID"].ToString();
                        if (FeatureActionID != 11)
                        {
                            foundRows = CostCenterPageViewModle.tree[0].Data.Select("NodeID=" + nl.Rows[i]["ParentID"].ToString());
                            if (foundRows != null && foundRows.Length > 0)
                            {
                                // GroupName stays unset when the parent row is missing or its Code
                                // is null.
                                if ((foundRows[0]["Code"] != null) && (foundRows[0]["Code"] != DBNull.Value))
                                    Dimensiona["GroupName"] = Convert.ToString(foundRows[0]["Code"]);
                            }
                        }
                        Dimensiona["ItemID"] = nl.Rows[i]["NodeID"].ToString();
                        // Feature 11 rows use UnitName for ItemCode, and also for ItemName when
                        // there is no Name column; other features use Code and AliasName.
                        Dimensiona["ItemCode"] = (FeatureActionID == 11 ? Convert.ToString(nl.Rows[i]["UnitName"]) : Convert.ToString(nl.Rows[i]["Code"]));
                        if (nl.Columns.Contains("Name"))
                        {
                            Dimensiona["ItemName"] = Convert.ToString(nl.Rows[i]["Name"]);
                        }
                        else
                        {
                            Dimensiona["ItemName"] = (FeatureActionID == 11 ? Convert.ToString(nl.Rows[i]["UnitName"]) : Convert.ToString(nl.Rows[i]["AliasName"]));                        
                        }
                        Dimensiona["TypeID"] = nl.Rows[i]["TypeID"].ToString();
                        Dimensiona["ItemType"] = "";
                        Dimensiona["StatusID"] = nl.Rows[i]["StatusID"].ToString();

                        dtDT.Rows.Add(Dimensiona);
                    }
                }

           

                Dimension = new Dictionary<string, string>();
                Dimension.Add("Add", CostCenterPageViewModle.tree[0].ButtonAdd.Visible.ToString());
            

                // Rows are flattened into string dictionaries the same way as on the project path.
                for (int row = 0; row < dtDT.Rows.Count; row++)
                {
                    Dimension = new Dictionary<string, string>();
                    for (int col = 0; col < dtDT.Columns.Count; col++)
                    {
                        Dimension.Add(dtDT.Columns[col].ToString(), dtDT.Rows[row][col].ToString());
                    }
                    maxtime.Add(Dimension);
                }
                
                Logger.DebugLog("DimensionData", "DimensionDataEnd", FeatureActionID.ToString());

            }

            // Both paths return a list, which is empty when no row qualified.
            return Request.CreateResponse(HttpStatusCode.OK, maxtime);
        }
        /// <summary>
        /// Calls DBHandler.GetCostCenterDetails and returns three lists in a fixed order: the
        /// node's details, its images (table 2) and its additional rows (table 3). Clients read
        /// them by position.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCostCenterDetails(int CompanyIndex, int CostCenterID, int NodeID, int UserID, int RoleID, int LanguageID, int CallType, int SelectedNode)
        {
            List<Dictionary<string, object>> COSTCENTER = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> IMAGES = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> COSTCENTERAdditional = new List<Dictionary<string, object>>();
            List<List<Dictionary<string, object>>> AllResult = new List<List<Dictionary<string, object>>>();

            try
            {

                PACT.COMMON.Logger.InfoLog("Administration:: Inside GetCostCenterListViewDef");

                // Failures inside this block are logged with their stack trace and return null
                // instead of the error-message reply the outer catch builds.
                try
                {
                    PACT.COMMON.SessionManager.UserID = UserID;
                    PACT.COMMON.SessionManager.RoleID = RoleID;
                    PACT.COMMON.SessionManager.LanguageID = LanguageID;
                    PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                  
                    Dictionary<string, object> foldobject;
                    ArrayList outPut = new ArrayList();
                    ArrayList outPut2 = new ArrayList();
                    // Seven values are added in a fixed order (cost center, node, user, role,
                    // language, call type, selected node) before being handed to the handler.
                    outPut2.Add(CostCenterID);
                    outPut2.Add(NodeID);
                    outPut2.Add(PACT.COMMON.SessionManager.UserID);
                    outPut2.Add(PACT.COMMON.SessionManager.RoleID);
                    outPut2.Add(PACT.COMMON.SessionManager.LanguageID);
                    outPut2.Add(CallType);
                    outPut2.Add(SelectedNode);
                    DBHandler ob = new DBHandler();
                    DataSet dscv = ob.GetCostCenterDetails(PACT.COMMON.SessionManager.CompanyIndex, outPut2);



                    // Only the first row of table 0 is read, so an empty first table throws and
                    // goes to the inner catch.
                    DataTable dtCostCenter = dscv.Tables[0];
                    foldobject = new Dictionary<string, object>();
                    for (int c = 0; c < dtCostCenter.Columns.Count; c++)
                    {
                        // The ParentID column's value is stored under the key "IsGroup", not
                        // "ParentID". For other columns ContainsKey keeps only the first of any
                        // repeated names.
                        if (dtCostCenter.Columns[c].ToString() == "ParentID")
                        {
                            foldobject.Add("IsGroup", Convert.ToString(dtCostCenter.Rows[0][c].ToString()));
                        }
                        else
                            if (!foldobject.ContainsKey(dtCostCenter.Columns[c].ToString()))
                                foldobject.Add(dtCostCenter.Columns[c].ToString(), Convert.ToString(dtCostCenter.Rows[0][c].ToString()));
                    }

                    // The parent group's code and name come from the first row of table 8 when
                    // that table has rows.
                    if (((dscv.Tables.Count > 0) && (dscv.Tables[8].Rows.Count > 0)))
                    {
                        foldobject.Add("GroupCode", dscv.Tables[8].Rows[0]["Code"].ToString());
                        foldobject.Add("GroupName", dscv.Tables[8].Rows[0]["Name"].ToString());
                    }

                    COSTCENTER.Add(foldobject);


                    dtCostCenter = new DataTable();
                    dtCostCenter = dscv.Tables[2];
                    // Each image row becomes its own dictionary. The values are strings even
                    // though the dictionary is typed object.
                    for (int i = 0; i < dtCostCenter.Rows.Count; i++)
                    {
                        foldobject = new Dictionary<string, object>();
                        for (int c = 0; c < dtCostCenter.Columns.Count; c++)
                        {
                            if (!foldobject.ContainsKey(dtCostCenter.Columns[c].ToString()))
                                foldobject.Add(dtCostCenter.Columns[c].ToString(), Convert.ToString(dtCostCenter.Rows[i][c].ToString()));
                        }
                        IMAGES.Add(foldobject);
                    }


                    dtCostCenter = new DataTable();
                    dtCostCenter = dscv.Tables[3];
                    // The additional rows from table 3 are flattened the same way.
                    for (int i = 0; i < dtCostCenter.Rows.Count; i++)
                    {
                        foldobject = new Dictionary<string, object>();
                        for (int c = 0; c < dtCostCenter.Columns.Count; c++)
                        {
                            if (!foldobject.ContainsKey(dtCostCenter.Columns[c].ToString()))
                                foldobject.Add(dtCostCenter.Columns[c].ToString(), Convert.ToString(dtCostCenter.Rows[i][c].ToString()));
                        }
                        COSTCENTERAdditional.Add(foldobject);
                    }

                    AllResult.Add(COSTCENTER);
                    AllResult.Add(IMAGES);
                    AllResult.Add(COSTCENTERAdditional);

                    return Request.CreateResponse(HttpStatusCode.OK, AllResult);
                }
                catch (Exception exc1)
                {
                    PACT.COMMON.Logger.ErrorLog("GetCostCenterDetails:: GetCostCenterDetails" + exc1.StackTrace.ToString());
                    return null;
                }
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);

            }
        }


        /// <summary>
        /// Sends a Start, Stop, Hold or ReOpen status change for a task node to spPRJ_SettaskStatus
        /// and returns the procedure's message. Every outcome of TemplateID and Mode returns that
        /// same message with status 200, so the client must interpret the text.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage SettaskStatus(int CompanyIndex, int CostCenterID, long NodeID, string Mode, string ProgressXml, DateTime dt, int UserID, string UserName, int LangID, int RoleID)
        {


            try
            {
                // Mode, UserName and ProgressXml may arrive quoted; they are unescaped and trimmed
                // like the other actions' string arguments.
                Mode = Mode.Replace(@"\""", @"""");
                Mode = Mode.Trim(new char[] { '"' });

                UserName = UserName.Replace(@"\""", @"""");
                UserName = UserName.Trim(new char[] { '"' });

                ProgressXml = ProgressXml.Replace(@"\""", @"""");
                ProgressXml = ProgressXml.Trim(new char[] { '"' });
                // "-1" means no progress XML; an empty string is sent instead.
                if (ProgressXml == "-1")
                {
                    ProgressXml = "";
                }
                PACT.COMMON.SessionManager.UserID = UserID;
                PACT.COMMON.SessionManager.RoleID = RoleID;
                PACT.COMMON.SessionManager.LanguageID = LangID;
                PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                ArrayList outPut = new ArrayList();

                // Values are added in a fixed order: cost center, node, mode, progress XML, date,
                // role, user, language.
                outPut.Add(CostCenterID);
                outPut.Add(NodeID);
                outPut.Add(Mode);
                outPut.Add(ProgressXml);
                // Without a culture argument, the month abbreviation follows the current thread
                // culture, unlike LoadQuickProductData, which uses InstalledUICulture.
                outPut.Add(dt.ToString("dd/MMM/yyyy"));
                outPut.Add(PACT.COMMON.SessionManager.RoleID);
                outPut.Add(PACT.COMMON.SessionManager.UserID);
                outPut.Add(PACT.COMMON.SessionManager.LanguageID);

                DBHandler ob = new DBHandler();
                long TemplateID;
                MelnoTor._0.Models.General csGen = new MelnoTor._0.Models.General();
                // Set returns the procedure's message text and writes TemplateID through the out
                // parameter.
                string MaxMessage = csGen.Set(PACT.COMMON.SessionManager.CompanyIndex, outPut, "spPRJ_SettaskStatus", out TemplateID);
                if (TemplateID > 0)
                {
                    if (Mode.ToString() == "Start")
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, MaxMessage);
                    }
                    else if (Mode.ToString() == "Stop")
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, MaxMessage);
                    }
                    else if (Mode.ToString() == "Hold")
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, MaxMessage);
                    }
                    else if (Mode.ToString() == "ReOpen")
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, MaxMessage);
                    }
                    else
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, MaxMessage);
                    }
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, MaxMessage);
                }
            }
            catch (Exception exc1)
            {
                // Only the exception message is logged, and the caller receives a null response
                // rather than an error string.
                Logger.ErrorLog("SettaskStatus:: SettaskStatus" + exc1.Message.ToString());
                return null;
            }
        }


    }

}
