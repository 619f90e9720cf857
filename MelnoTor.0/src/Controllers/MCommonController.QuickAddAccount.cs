using System;
using System.Collections;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Data;
using System.Collections.Generic;
using System.Text;
using PACT.VIEWMODEL;
using PACT.COMMON;
using Newtonsoft.Json;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Every path answers with status 200, including failures, so callers must read the body.
        /// The body is a DataTable, one of the strings "true-Name", "false-Name", "true-Code",
        /// "false-Code" or "True", or an "ErrorMessage:" text.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDocumentDefDetails(int CompanyIndex ,int CostCenterID, int ParentID, int UserID, int RoleID, int LanguageID, int Flag)
        {
            try
            {
                // nds holds the screen definition and ds holds the quick-add settings. dv is a
                // view over nds.Tables[0] and stays null when nds is null.
                DataSet ds = null;
                DataSet nds = null;
                DataView dv = null;
                PACT.DBHandler.DBHandler dHandler = new PACT.DBHandler.DBHandler();
                ArrayList proParam = new ArrayList();
                // SessionManager values are static and are assigned before the parameter list
                // reads them back.
                SessionManager.UserID = UserID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.RoleID = RoleID;
                SessionManager.CompanyIndex = CompanyIndex;

                // Parameter order is CostCenterID, UserID, RoleID, LanguageID. Only cost center 4
                // gets the company index as a fifth parameter.
                proParam.Add(CostCenterID);
                proParam.Add(SessionManager.UserID);
                proParam.Add(SessionManager.RoleID);
                proParam.Add(SessionManager.LanguageID);
                if (CostCenterID == 4)
                {
                    proParam.Add(SessionManager.CompanyIndex);
                }
                // For cost center 4 the company index travels inside proParam, and the first
                // argument becomes 0. For example, CompanyIndex 7 with CostCenterID 4 calls
                // GetCostCenterScreenDetails(0, [4, user, role, language, 7]).
                int comindex = SessionManager.CompanyIndex;
                if (CostCenterID == 4)
                {
                    comindex = 0;
                }
                nds = dHandler.GetCostCenterScreenDetails(comindex , proParam);


                // When nds is null this block is skipped. The later Flag branches then dereference
                // null dv or nds and end in the catch block.
                if (nds != null)
                {
                    // The first statement lists this cost center's quick-add columns sorted by
                    // QuickAddOrder. CostCenterID is an int, so only digits enter the text.
                    string Sql = "SELECT CostCenterColID,QuickAddOrder FROM ADM_CostCenterDef with(nolock) WHERE CostCenterID=" + CostCenterID + " AND ShowInQuickAdd=1  ORDER BY QuickAddOrder";

                    // A second statement is appended to the same batch, reading cost center 144
                    // rows whose LocalReference is this cost center. Only ds.Tables[0] is read
                    // below.
                    Sql = Sql + " SELECT CostCenterColID,SysColumnName FROM ADM_CostCenterDef with(nolock) WHERE CostCenterID=144 and LocalReference=" + CostCenterID + " AND ShowInQuickAdd=1";

                    ds = new PACT.MODEL.ReportLayout().GetDataSet(Sql);

                    // Edits made through dv change nds.Tables[0] itself, so Flag 14 later returns
                    // the edited rows.
                    dv = nds.Tables[0].AsDataView();
                    // Visibility is recalculated only for cost centers 2, 3 and anything above
                    // 50000. For other cost centers, IsVisible keeps the value the handler
                    // returned.
                    if (CostCenterID == 2 || CostCenterID == 3 || CostCenterID > 50000)
                    {
                        if (CostCenterID == 3)
                        {
                            // For cost center 3, rows for column 104 are removed from the
                            // underlying table before the visibility pass. Select returns a
                            // separate array, so removing rows while looping over it is allowed.
                            var Value = dv.Table.Select("CostCenterColID=104");
                            foreach (DataRow dr in Value)
                            {
                                dv.Table.Rows.Remove(dr);
                            }
                        }

                        // Each remaining row is marked visible only if its column appears in the
                        // quick-add list, and RowNo takes the first match's QuickAddOrder. For
                        // example, column 210 with QuickAddOrder 3 gets IsVisible true and RowNo
                        // 3. A column not in the list gets IsVisible false and keeps its old
                        // RowNo.
                        foreach (DataRowView drv in dv)
                        {
                            DataRow[] r = ds.Tables[0].Select("CostCenterColID=" + drv["CostCenterColID"].ToString());
                            if (r.Length > 0)
                            {
                                drv["IsVisible"] = true;
                                drv["RowNo"] = r[0]["QuickAddOrder"];
                            }
                            else
                            {
                                drv["IsVisible"] = false;
                            }
                        }
                    }
                }

                // tbl starts empty, so an unknown Flag returns an empty table. So does a Flag 8
                // request that fails its checks.
                DataTable tbl = new DataTable();
                DataTable tblCode = new DataTable();
                if (Flag == 1)
                {
                    // The filter is cleared first and then set to IsVisible=1, so ToTable copies
                    // only the visible rows, in view order.
                    dv.RowFilter = "";
                    dv.RowFilter = "IsVisible=1";
                    tbl = dv.ToTable();
                }
                else if (Flag == 3)
                {
                    // Flags 3, 4 and 13 return the table with that index from the handler's result
                    // unchanged.
                    tbl = nds.Tables[3];
                }
                else if (Flag == 4)
                {
                    tbl = nds.Tables[4];
                }
                else if (Flag == 8)
                {
                    // Flag 8 needs more than eight tables. Cost center 3 takes its code settings
                    // from table 15; every other cost center uses table 8.
                    if (nds != null && nds.Tables.Count > 8)
                    {
                        if (CostCenterID == 3)
                            tblCode = nds.Tables[15];
                        else
                            tblCode = nds.Tables[8];
                        // Without the IsParentCodeInherited column, or with no rows, the Flag 8
                        // branch falls through and returns the empty tbl.
                        if (tblCode.Columns.Contains("IsParentCodeInherited") && tblCode.Rows.Count > 0)
                        {
                            // At most the first two group-code rows are removed, so the later
                            // selects see only non-group rows.
                            var Value = tblCode.Select("IsGroupCode=1");
                            if (Value.Length > 0)
                            {
                                tblCode.Rows.Remove(Value[0]);
                            }
                            if (Value.Length > 1)
                            {
                                tblCode.Rows.Remove(Value[1]);
                            }
                            // The name row is preferred when it is enabled. Otherwise the code
                            // falls back to the rows with IsName=0, and only the first row found
                            // is used after that.
                            Value = tblCode.Select("IsName=1 and IsEnable=1");
                            if (Value.Length == 0)
                            {
                                Value = tblCode.Select("IsName=0");
                            }
                            if (Value.Length > 0)
                            {
                                // Only an enabled row asks GetCodeData for the next number. A
                                // disabled row returns "True" at once.
                                if (Convert.ToBoolean(Value[0]["IsEnable"]))
                                {
                                    string IsAutoGen = "";
                                    DataRow dr = new PACT.MODEL.Administration().GetCodeData(CostCenterID, ParentID, "", Convert.ToBoolean(Value[0]["IsName"]), false);
                                    // When the returned row has a positive ExceedsLimit, the
                                    // answer is the "false-" form straight away and Number is not
                                    // read.
                                    if(dr != null && dr.Table.Columns.Contains("ExceedsLimit") && Convert.ToInt32(dr["ExceedsLimit"]) > 0)
                                    {
                                        // Value[0] is already known to be enabled here, so this
                                        // test depends only on IsName.
                                        if (Convert.ToBoolean(Value[0]["IsName"]) && Convert.ToBoolean(Value[0]["IsEnable"]))
                                        {
                                            IsAutoGen = "false-Name";
                                        }
                                        else
                                        {
                                            IsAutoGen = "false-Code";
                                        }
                                        return Request.CreateResponse(HttpStatusCode.OK, IsAutoGen.ToString());
                                    }
                                    // nex stays 0 when dr is null or Number is not numeric. Only a
                                    // Number of exactly 1 gives a "true-" answer. For example,
                                    // Number "1" on a name row gives "true-Name", and Number "25"
                                    // on a code row gives "false-Code".
                                    long nex;
                                    long.TryParse(dr != null ? dr["Number"].ToString() : "", out nex);
                                    if (Convert.ToBoolean(Value[0]["IsName"]) && Convert.ToBoolean(Value[0]["IsEnable"]))
                                    {
                                        IsAutoGen = nex == 1 ? "true-Name" : "false-Name";
                                    }
                                    else
                                    {
                                        IsAutoGen = nex == 1 ? "true-Code" : "false-Code";
                                    }
                                    return Request.CreateResponse(HttpStatusCode.OK, IsAutoGen.ToString());
                                }
                                else
                                {
                                    return Request.CreateResponse(HttpStatusCode.OK, "True");
                                }
                            }
                            else
                            {
                                // When neither select found a row, the answer is "True", the same
                                // as for a disabled row.
                                return Request.CreateResponse(HttpStatusCode.OK, "True");
                            }
                        }
                    }
                }
                else if (Flag == 13)
                {
                    tbl = nds.Tables[13];
                }
                else if (Flag == 14)
                {
                    tbl = nds.Tables[0];
                }


                return Request.CreateResponse(HttpStatusCode.OK, tbl);


            }
            catch (Exception ex)
            {
                // Exceptions are turned into a 200 response whose text starts with
                // "ErrorMessage:".
                string input = "ErrorMessage:" + ex.Message;
                return Request.CreateResponse(HttpStatusCode.OK, input);
            }
        }
        /// <summary>
        /// The method has no try block. A null SaveObject field, a missing dictionary key or an
        /// unparsable number throws out of the action instead of producing a message.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage QuickSaveAccount([FromBody] SaveObject so)
        {
            // The response body is a list that holds one list, which holds one dictionary with the
            // keys "msg" and "type".
            List<List<Dictionary<string, string>>> resultArray = new List<List<Dictionary<string, string>>>();
            Dictionary<string, string> pars = new Dictionary<string, string>();
            string Users = so.Userarray;
            // Each posted string has its escaped quotes turned back into plain quotes and its
            // outer quotes trimmed, so JSON that was serialized twice becomes an object again. For
            // example, "{\"A\":\"1\"}" wrapped in quotes becomes {"A":"1"}.
            Users = Users.Replace("\\\"", "\"");
            Users = Users.Trim('"');
            string Headerfields = so.HeaderfieldsJson;
            Headerfields = Headerfields.Replace("\\\"", "\"");
            Headerfields = Headerfields.Trim('"');
            string Staticfields = so.StaticfieldsJson;
            Staticfields = Staticfields.Replace("\\\"", "\"");
            Staticfields = Staticfields.Trim('"');
            string Attachment = so.AttachmentXml;
            Attachment = Attachment.Replace("\\\"", "\"");
            Attachment = Attachment.Trim('"');

            // dictUsers must hold every key read below, or a KeyNotFoundException is thrown.
            // Attachment is not parsed here; it is later embedded as raw XML text.
            Dictionary<string, string> dictUsers = JsonConvert.DeserializeObject<Dictionary<string, string>>(Users);
            Dictionary<string, string> dictHeader = JsonConvert.DeserializeObject<Dictionary<string, string>>(Headerfields);
            Dictionary<string, string> dictStatic = JsonConvert.DeserializeObject<Dictionary<string, string>>(Staticfields);
            // These assignments must come before FillSessionMangerPreferences and the view-model
            // constructor, which run after them. LanguageCode is always set to en-US.
            PACT.COMMON.SessionManager.IsWebApplication = true;
            PACT.COMMON.SessionManager.CompanyIndex = Convert.ToInt32(dictUsers["CompanyID"]);
            PACT.COMMON.SessionManager.UserID = Convert.ToInt32(dictUsers["UserID"]);
            PACT.COMMON.SessionManager.UserName = dictUsers["UserName"];
            PACT.COMMON.SessionManager.RoleID = Convert.ToInt32(dictUsers["RoleID"]);
            PACT.COMMON.SessionManager.LanguageID = Convert.ToInt32(dictUsers["LangID"]);
            PACT.COMMON.SessionManager.LanguageCode = "en-US";
            PACT.COMMON.SessionManager.CompanyName = Convert.ToString(dictUsers["CompanyName"]);
            PACT.COMMON.SessionManager.CompanyGUID = Convert.ToString(dictUsers["CompanyGUID"]);

            int AccountID = Convert.ToInt32(dictUsers["AccountID"]);
            int AccountTypeID = Convert.ToInt32(dictUsers["AccounttypeID"]);
            int GroupID = Convert.ToInt32(dictUsers["GroupID"]);
            int ControlType = Convert.ToInt32(dictUsers["ControlType"]);
            int featureactionid = Convert.ToInt32(dictUsers["FeatureActionID"]);
            string guid = dictUsers["GUID"];
            FillSessionMangerPreferences();
            // Location and division are set only for positive ids. Zero or a negative id leaves
            // whatever value SessionManager already holds.
            if (Convert.ToInt32(dictUsers["LocID"]) > 0)
            {
                PACT.COMMON.SessionManager.LocationID = Convert.ToInt32(dictUsers["LocID"]);
            }
            if (Convert.ToInt32(dictUsers["DivID"]) > 0)
            {
                PACT.COMMON.SessionManager.DivisionID = Convert.ToInt32(dictUsers["DivID"]);
            }
            // The second argument is the account itself when editing and the group when adding.
            // For example, AccountID 0 with GroupID 12 passes 12, while AccountID 40 passes 40.
            PACT.VIEWMODEL.QuickAddAccountScreenViewModel so1 = new PACT.VIEWMODEL.QuickAddAccountScreenViewModel(AccountID, AccountID > 0 ? AccountID : GroupID, GroupID, false, AccountTypeID, ControlType);

            // Each quick-add field is matched against the type tests in order, and the first match
            // wins. Values are looked up in dictHeader by the field's DBColumnID as a string.
            for (int i = 0; i < so1.ScreenObject.QuickAddFields.Count; i++)
            {
                if (so1.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactCodeData)
                {
                    PACT.COMMON.PactCodeData pcd = (PACT.COMMON.PactCodeData)so1.ScreenObject.QuickAddFields[i];
                    if (pcd.Visible)
                    {
                        if (dictHeader.ContainsKey(pcd.DBColumnID.ToString()))
                        {
                            // A code the view model already holds in AccountCode takes priority
                            // over the posted code.
                            if (!string.IsNullOrEmpty(so1.AccountCode.Text))
                            {
                                pcd.Text = so1.AccountCode.Text;
                            }
                            else
                            {
                                pcd.Text = dictHeader[pcd.DBColumnID.ToString()];
                            }
                        }
                    }
                }
                else if (so1.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactTextBoxData)
                {
                    // Text boxes are filled even when they are not visible; every other branch
                    // here checks Visible first.
                    PactTextBoxData pcd = (PactTextBoxData)so1.ScreenObject.QuickAddFields[i];
                    if (dictHeader.ContainsKey(pcd.DBColumnID.ToString()))
                    {
                        pcd.Text = dictHeader[pcd.DBColumnID.ToString()];
                    }
                }
                else if (so1.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactExtraFieldDateData)
                {
                    PactExtraFieldDateData pcd = (PactExtraFieldDateData)so1.ScreenObject.QuickAddFields[i];
                    if (pcd.Visible)
                    {
                        if (dictHeader.ContainsKey(pcd.DBColumnID.ToString()))
                        {
                            // A posted 1900-01-01 date counts as no date and leaves the control's
                            // date as it was. A value that is empty or not a date throws here.
                            DateTime defaultDate = Convert.ToDateTime(dictHeader[pcd.DBColumnID.ToString()]);
                            if (defaultDate.Date != new DateTime(1900, 1, 1))
                            {
                                pcd.Date = Convert.ToDateTime(dictHeader[pcd.DBColumnID.ToString()]);

                            }
                        }
                    }
                }
                else if (so1.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactListBoxData)
                {
                    PACT.COMMON.PactListBoxData pcd = (PACT.COMMON.PactListBoxData)so1.ScreenObject.QuickAddFields[i];
                    if (pcd.Visible)
                    {
                        if (dictHeader.ContainsKey(pcd.DBColumnID.ToString()))
                        {
                            // An empty value leaves the selection as it was. Any other value must
                            // parse as Int64.
                            if (!string.IsNullOrEmpty(dictHeader[pcd.DBColumnID.ToString()]))
                            {
                                pcd.SelectedValue = Convert.ToInt64(dictHeader[pcd.DBColumnID.ToString()]);
                            }
                        }
                    }
                }
                else if (so1.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactCodeNameListBoxData)
                {
                    PACT.COMMON.PactCodeNameListBoxData pcd = (PACT.COMMON.PactCodeNameListBoxData)so1.ScreenObject.QuickAddFields[i];
                    if (pcd.Visible)
                    {
                        if (dictHeader.ContainsKey(pcd.DBColumnID.ToString()))
                        {
                            if (!string.IsNullOrEmpty(dictHeader[pcd.DBColumnID.ToString()]))
                            {
                                pcd.SelectedValue = Convert.ToInt64(dictHeader[pcd.DBColumnID.ToString()]);
                            }
                        }
                    }
                }
                else if (so1.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactSelectionBoxData)
                {
                    PACT.COMMON.PactSelectionBoxData pcd = (PACT.COMMON.PactSelectionBoxData)so1.ScreenObject.QuickAddFields[i];
                    if (pcd.Visible)
                    {
                        if (dictHeader.ContainsKey(pcd.DBColumnID.ToString()))
                        {
                            pcd.Text = dictHeader[pcd.DBColumnID.ToString()];
                        }
                    }
                }
                else if (so1.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactDateTimeData)
                {
                    PACT.COMMON.PactDateTimeData pcd = (PACT.COMMON.PactDateTimeData)so1.ScreenObject.QuickAddFields[i];
                    if (pcd.Visible)
                    {
                        if (dictHeader.ContainsKey(pcd.DBColumnID.ToString()))
                        {
                            pcd.Text = dictHeader[pcd.DBColumnID.ToString()];
                        }
                    }
                }
                else if (so1.ScreenObject.QuickAddFields[i] is PACT.COMMON.PactComboBoxData)
                {
                    PACT.COMMON.PactComboBoxData pcd = (PACT.COMMON.PactComboBoxData)so1.ScreenObject.QuickAddFields[i];
                    if (pcd.Visible)
                    {
                        if (dictHeader.ContainsKey(pcd.DBColumnID.ToString()))
                        {
                            // Combo boxes take the posted string as is, with no numeric
                            // conversion.
                            pcd.SelectedValue = dictHeader[pcd.DBColumnID.ToString()];
                        }
                    }
                }
            }

            StringBuilder StrXML = new StringBuilder();
            PACT.DBHandler.DBHandler dHandler = new PACT.DBHandler.DBHandler();
            ArrayList proParam = new ArrayList();
            // This reads the account's dated history rows for cost centers above 50000, oldest
            // first. AccountID is an int, so only digits enter the query.
            string HistQ = @" SELECT H.HistoryID,H.HistoryCCID CCID,H.HistoryNodeID,convert(datetime,FromDate) FromDate,convert(datetime,ToDate) ToDate,H.Remarks
	                                    from COM_HistoryDetails H with(nolock) 
	                                    where H.CostCenterID=2 and H.NodeID=" + AccountID + @" and H.HistoryCCID>50000
	                                    order by FromDate,H.HistoryID";
            proParam.Add(HistQ);
            proParam.Add(PACT.COMMON.SessionManager.UserID);
            proParam.Add(PACT.COMMON.SessionManager.LanguageID);
            // The history result is loaded once and shared by every history field in the loop
            // below.
            DataSet nds = dHandler.GetDataSet(PACT.COMMON.SessionManager.CompanyIndex, proParam);
            foreach (PACT.COMMON.PactControlData pd in so1.ScreenObject.StaticFields)
            {


                if (pd is PACT.COMMON.PactListBoxData)
                {
                    // Only list boxes bound to CCNID columns or to COM_CCCCDATA, and outside
                    // section -144, are filled here from dictStatic keyed by DBColumnName. Each of
                    // them then skips the history check. Any other list box falls through to the
                    // history test.
                    if (pd.DBColumnName.ToUpper().StartsWith("CCNID") || pd.SysTableName.ToUpper() == "COM_CCCCDATA")
                    {
                        if (pd.SectionID != "-144")
                        {
                            PACT.COMMON.PactListBoxData pld = (PACT.COMMON.PactListBoxData)pd;
                            if (pld.Visible)
                            {
                                if (dictStatic.ContainsKey(pld.DBColumnName.ToString()))
                                {
                                    if (!string.IsNullOrEmpty(dictStatic[pld.DBColumnName.ToString()]))
                                    {
                                        pld.SelectedValue = Convert.ToInt64(dictStatic[pld.DBColumnName.ToString()]);
                                    }
                                }
                            }
                            continue;
                        }
                    }
                }
                if (pd is PACT.COMMON.PactHistoryData)
                {
                    PACT.COMMON.PactHistoryData pld = (PACT.COMMON.PactHistoryData)pd;
                    if (pld.Visible)
                    {
                        if (dictStatic.ContainsKey(pld.DBColumnName.ToString()))
                        {
                            if (!string.IsNullOrEmpty(dictStatic[pld.DBColumnName.ToString()]))
                            {
                                pld.SelectedValue = Convert.ToInt64(dictStatic[pld.DBColumnName.ToString()]);
                                // StrXML is reset for each history field, so one field's rows
                                // never reach another field's XML.
                                StrXML = new StringBuilder();
                                if (nds != null && nds.Tables.Count > 0 && nds.Tables[0].Columns.Contains("HistoryID"))
                                {
                                    if (nds.Tables[0].Rows.Count > 0)
                                    {
                                        for (int j = 0; j < nds.Tables[0].Rows.Count; j++)
                                        {
                                            // Only history rows of this field's cost center are
                                            // used. Rows of other cost centers are ignored.
                                            if (pld.CCID == Convert.ToInt64(nds.Tables[0].Rows[j]["CCID"].ToString()))
                                            {
                                                // A changed node closes the existing row with
                                                // yesterday as its ToDate and adds a new row with ID
                                                // 0 starting today. For example, stored node 5 with
                                                // posted node 7 yields the old row ending yesterday
                                                // plus a new row for node 7 from today.
                                                if (pld.SelectedValue != Convert.ToInt64(nds.Tables[0].Rows[j]["HistoryNodeID"].ToString()))
                                                {
                                                    StrXML.Append("<Row ");
                                                    StrXML.Append("ID=\"" + nds.Tables[0].Rows[j]["HistoryID"].ToString() + "\" ");
                                                    StrXML.Append("CCID=\"" + nds.Tables[0].Rows[j]["CCID"].ToString() + "\" ");
                                                    StrXML.Append("NodeID=\"" + nds.Tables[0].Rows[j]["HistoryNodeID"].ToString() + "\" ");
                                                    // All dates are written in dd/MMM/yyyy form. Remarks
                                                    // go through GetValidXml before being placed inside
                                                    // the attribute quotes.
                                                    StrXML.Append("FromDate=\"" + Convert.ToDateTime(nds.Tables[0].Rows[j]["FromDate"].ToString()).ToString("dd/MMM/yyyy") + "\" ");
                                                    StrXML.Append("ToDate=\"" + Convert.ToDateTime(DateTime.Now.Date).AddDays(-1).ToString("dd/MMM/yyyy") + "\" ");
                                                    StrXML.Append("Remarks=\"" + GetValidXml(nds.Tables[0].Rows[j]["Remarks"].ToString()) + "\" ");
                                                    StrXML.Append("Modified=\"1\" ");
                                                    StrXML.Append(" />");

                                                    StrXML.Append("<Row ");
                                                    StrXML.Append("ID=\"0\" ");
                                                    StrXML.Append("CCID=\"" + nds.Tables[0].Rows[j]["CCID"].ToString() + "\" ");
                                                    StrXML.Append("NodeID=\"" + pld.SelectedValue + "\" ");
                                                    StrXML.Append("FromDate=\"" + Convert.ToDateTime(DateTime.Now.Date).ToString("dd/MMM/yyyy") + "\" ");
                                                    StrXML.Append("Remarks=\"" + GetValidXml(nds.Tables[0].Rows[j]["Remarks"].ToString()) + "\" ");
                                                    StrXML.Append("Modified=\"1\" ");
                                                    StrXML.Append(" />");
                                                }
                                                else
                                                {
                                                    // An unchanged node re-sends its row with its stored
                                                    // dates, and includes ToDate only when one is
                                                    // stored.
                                                    StrXML.Append("<Row ");
                                                    StrXML.Append("ID=\"" + nds.Tables[0].Rows[j]["HistoryID"].ToString() + "\" ");
                                                    StrXML.Append("CCID=\"" + nds.Tables[0].Rows[j]["CCID"].ToString() + "\" ");
                                                    StrXML.Append("NodeID=\"" + nds.Tables[0].Rows[j]["HistoryNodeID"].ToString() + "\" ");
                                                    StrXML.Append("FromDate=\"" + Convert.ToDateTime(nds.Tables[0].Rows[j]["FromDate"].ToString()).ToString("dd/MMM/yyyy") + "\" ");
                                                    if (Convert.ToString(nds.Tables[0].Rows[j]["ToDate"]) != null && Convert.ToString(nds.Tables[0].Rows[j]["ToDate"]) != "")
                                                    {
                                                        StrXML.Append("ToDate=\"" + Convert.ToDateTime(nds.Tables[0].Rows[j]["ToDate"].ToString()).ToString("dd/MMM/yyyy") + "\" ");
                                                    }
                                                    StrXML.Append("Remarks=\"" + GetValidXml(nds.Tables[0].Rows[j]["Remarks"].ToString()) + "\" ");
                                                    StrXML.Append("Modified=\"1\" ");
                                                    StrXML.Append(" />");
                                                }

                                            }
                                        }
                                        // XML is assigned only when some row matched this cost
                                        // center. Otherwise pld.XML keeps its previous value.
                                        if (nds.Tables[0].Rows.Count > 0 && StrXML.ToString() != "")
                                        {
                                            pld.XML = "<XML>" + StrXML.ToString() + "</XML>";
                                        }
                                    }
                                    else
                                    {
                                        // With no history rows at all, a single new row with ID 0
                                        // starting today and empty remarks is sent for the
                                        // selected node.
                                        StrXML.Append("<Row ");
                                        StrXML.Append("ID=\"0\" ");
                                        StrXML.Append("CCID=\"" + pld.CCID + "\" ");
                                        StrXML.Append("NodeID=\"" + pld.SelectedValue + "\" ");
                                        StrXML.Append("FromDate=\"" + Convert.ToDateTime(DateTime.Now.Date).ToString("dd/MMM/yyyy") + "\" ");
                                        StrXML.Append("Remarks=\"\" ");
                                        StrXML.Append("Modified=\"1\" ");
                                        StrXML.Append(" />");
                                        pld.XML = "<XML>" + StrXML.ToString() + "</XML>";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // When editing, the account id and posted GUID are placed on the view model before
            // saving. A new account keeps the values its constructor set.
            if (AccountID > 0)
            {
                so1.AccountID = AccountID;
                so1.obj.GUID = guid;
            }
            // The outcome of the save is read afterwards from DisplayMessage and RetValue.
            so1.SaveMethod("Save");
            List<Dictionary<string, string>> saveArray = new List<Dictionary<string, string>>();
            pars.Add("msg", so1.DisplayMessage);
            // A save counts as successful when the message contains "Saved". Attachments are
            // processed only then, and only when the posted attachment text is not "-1".
            if (so1.DisplayMessage.Contains("Saved"))
            {
                if (Attachment != "-1")
                {
                    // For a new account, the id to link attachments to comes from RetValue.
                    AccountID = AccountID > 0 ? AccountID : Convert.ToInt32(so1.RetValue);
                    // Single quotes in the user name are doubled so it fits inside the SQL string
                    // literal.
                    string safeUserName = (PACT.COMMON.SessionManager.UserName ?? "").Replace("'", "''");
                    // The batch inserts NEW rows, updates MODIFY rows and deletes DELETE rows from
                    // the posted AttachmentsXML. Updates and deletes are limited to feature 2 and
                    // this account. Single quotes in the XML text are doubled so it stays inside
                    // the literal.
                    string fileQString = @" 
                                       DECLARE @XML XML,@Dt float
                                       SET @Dt=convert(float,getdate())
                                       SET @XML='" + Convert.ToString(Attachment).Replace("'", "''") + @"'
      
                                       INSERT INTO COM_Files(FilePath,ActualFileName,RelativeFileName,      
                                       FileExtension,FileDescription,IsProductImage,AllowInPrint,FeatureID,FeaturePK,      
                                       GUID,CreatedBy,CreatedDate,RowSeqNo,ColName,IsDefaultImage)      
                                       SELECT X.value('@FilePath','NVARCHAR(500)'),X.value('@ActualFileName','NVARCHAR(50)'),X.value('@RelativeFileName','NVARCHAR(50)'),      
                                       X.value('@FileExtension','NVARCHAR(50)'),X.value('@FileDescription','NVARCHAR(500)'),X.value('@IsProductImage','bit'),X.value('@AllowInPrint','bit'),2," + AccountID + @",      
                                       X.value('@GUID','NVARCHAR(50)'),'" + safeUserName + @"',@Dt,X.value('@RowSeqNo','int'),X.value('@ColName','NVARCHAR(100)'),X.value('@IsDefaultImage','smallint')      
                                       FROM @XML.nodes('/AttachmentsXML/Row') as Data(X)        
                                       WHERE X.value('@Action','NVARCHAR(10)')='NEW'      
      
                                       --If Action is MODIFY then update Attachments      
                                       UPDATE COM_Files      
                                       SET FilePath=X.value('@FilePath','NVARCHAR(500)'),      
                                        ActualFileName=X.value('@ActualFileName','NVARCHAR(50)'),      
                                        RelativeFileName=X.value('@RelativeFileName','NVARCHAR(50)'),      
                                        FileExtension=X.value('@FileExtension','NVARCHAR(50)'),      
                                        FileDescription=X.value('@FileDescription','NVARCHAR(500)'),      
                                        IsProductImage=X.value('@IsProductImage','bit'),
                                        AllowInPrint=X.value('@AllowInPrint','bit'),
	                                        IsDefaultImage=X.value('@IsDefaultImage','smallint'),
                                        GUID=X.value('@GUID','NVARCHAR(50)'),      
                                        ModifiedBy='" + safeUserName + @"',      
                                        ModifiedDate=@Dt
                                       FROM COM_Files C       
                                       INNER JOIN @XML.nodes('/AttachmentsXML/Row') as Data(X)        
                                       ON convert(bigint,X.value('@AttachmentID','bigint'))=C.FileID      
                                       WHERE X.value('@Action','NVARCHAR(500)')='MODIFY' AND C.FeatureID=2 AND C.FeaturePK=" + AccountID + @"      
      
                                       --If Action is DELETE then delete Attachments      
                                       DELETE FROM COM_Files      
                                       WHERE FileID IN(SELECT X.value('@AttachmentID','bigint')      
                                        FROM @XML.nodes('/AttachmentsXML/Row') as Data(X)      
                                        WHERE X.value('@Action','NVARCHAR(10)')='DELETE') AND FeatureID=2 AND FeaturePK=" + AccountID + "   ";


                    // The full SQL text is logged before it runs.
                    PACT.COMMON.Logger.DebugLog("SaveAccountImage", fileQString);
                    DataSet fds = GetDataSet(fileQString, "SaveAccountImage");
                    // A result containing any table is treated as a failure, and the attachment
                    // note is appended to the message.
                    if (fds != null && fds.Tables.Count > 0)
                    {
                        so1.DisplayMessage = so1.DisplayMessage + ", but unable to add attachments";
                    }
                }
            }

            // "type" carries RetValue as text. The reply uses status 201 even when the message
            // reports that nothing was saved.
            pars.Add("type", so1.RetValue.ToString());
            saveArray.Add(pars);
            resultArray.Add(saveArray);
            return Request.CreateResponse(HttpStatusCode.Created, resultArray);
        }
    


    }

    
}
