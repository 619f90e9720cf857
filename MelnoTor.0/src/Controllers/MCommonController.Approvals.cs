/*
 * Serves a mobile client two HTTP GET endpoints for documents that are awaiting approval.
 * ApprovalsData copies the caller's company, user, location and accounting period into the shared
 * SessionManager statics, then refreshes the user's details. It finds a report by the name in the
 * UnApprovedDoc app setting, loads its definition through GetReport, builds filter XML with
 * FilterXMLTags, and returns a header list plus a row list from ReportViewModel; where a voucher
 * lookup succeeds, it adds document keys to the row. SaveUnApprovedDocument parses a JSON list of
 * vouchers and sets an approve or reject status on each one through AddEditDocumentViewModel. Both
 * endpoints must fill SessionManager before any report or document code runs, because that code
 * reads user, role, language and company from SessionManager.
 */
using PACT.VIEWMODEL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using Newtonsoft.Json;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Xml;

namespace MelnoTor._0.Controllers{
    public partial class MCommonController : ApiController{

        /// <summary>
        /// Returns a two-element list: first one style descriptor per report column, then one
        /// dictionary per report row keyed by the same header texts. String arguments may arrive
        /// JSON-quoted and are unwrapped before use.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ApprovalsData(int CompanyIndex,  int UserID,string UserName,DateTime AccDate, int AccMonth,int LocID)
        {
            Administration objAdministration = new Administration();
         
            // Data always ends up holding exactly two lists, lstHeader followed by lstdata, which
            // is the shape the client reads.
            List<List<Dictionary<string, string>>> Data = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> lstHeader = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> lstdata = new List<Dictionary<string, string>>();
            // Removes JSON-style quoting from the user name. An incoming value of \"abc\" first
            // becomes "abc", and Trim then strips the outer quotes to leave abc.
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim('"');
            // These statics must be set before GetUserDetails_StoreToSession, which queries the
            // user by CompanyIndex and UserName. They must also be set before GetReport and
            // FilterXMLTags, which read the company, user, role, language and AccountingDate.
            PACT.COMMON.SessionManager.CompanyIndex =CompanyIndex;
            PACT.COMMON.SessionManager.UserID = UserID;
            PACT.COMMON.SessionManager.UserName = UserName;
            PACT.COMMON.SessionManager.LocationID = LocID;
            PACT.COMMON.SessionManager.AccountingDate = AccDate;
            PACT.COMMON.SessionManager.AccountingFromMonth = AccMonth;
         
          
            // When a matching user row is found, this replaces UserID with the database value and
            // sets RoleID, LanguageID and the email. RoleID and LanguageID are set only here, so
            // GetReport depends on this call having run first.
            GetUserDetails_StoreToSession();


            Dictionary<string, string> itemData;
            // Loads the ribbon view dataset. When its first table has rows, that table is cached
            // in the session under RibbonData.
            DataSet ds = new RibbonGenerator().GetRibbonView();
            new RibbonGenerator().GetRibbon(ds);
            ObservableCollection<TabData> ribbon = new RibbonGenerator().GetRibbon(ds);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                HttpContext.Current.Session["RibbonData"] = ds.Tables[0];
                }
            
                // xml starts as an empty XML root and is passed by ref to FilterXMLTags. That
                // method only replaces it when the report row has a non-empty ReportDefnXML;
                // otherwise ReportViewModel receives the empty root.
                string FilterXML = string.Empty;
                string xml = "<XML></XML>";

                DataSet dt1 = new DataSet();
                // Looks the report up by the name in the UnApprovedDoc app setting, doubling any
                // single quotes so the name fits inside the SQL string literal.
                DataSet rptDT = new ReportLayout().GetDataSet("select * from adm_revenureports with (nolock) where reportname='" + System.Configuration.ConfigurationManager.AppSettings["UnApprovedDoc"].ToString().Replace("'", "''") + "'");
                long reportId = 0;
                if (rptDT != null && rptDT.Tables.Count > 0 && rptDT.Tables[0].Rows.Count > 0)
                {
                    // If no report row matches, reportId stays 0 and GetReport is still called
                    // with 0.
                    reportId = Convert.ToInt64(rptDT.Tables[0].Rows[0]["ReportID"].ToString());
                }
                dt1 = new DataSet();

                // GetReport returns null on any exception. FilterXMLTags then leaves xml
                // unchanged, because it checks for a null dataset.
                dt1 = GetReport(0, reportId);
                FilterXMLTags(string.Empty, ref xml, dt1);

                eReportViewType viewType = eReportViewType.Mobile;

                // Builds the report's columns and rows for the Mobile view type, using the filter
                // XML assembled above.
                var model = new ReportViewModel(reportId, viewType, null, null, xml, null);
                // Each header dictionary carries CSS-like values the client can apply directly:
                // bold/normal, italic/normal, underline/none and visible/hidden, plus header text,
                // width and height.
                for (int i = 0; i < model.ReportColumns.Count; i++)
                {
                    itemData = new Dictionary<string, string>();
                    itemData.Add("backgroundColor", model.ReportColumns[i].HeaderAppearance.BackColor);
                    itemData.Add("fontfamily", model.ReportColumns[i].HeaderAppearance.FontFamilyName);
                    itemData.Add("FontSize", Convert.ToString(model.ReportColumns[i].HeaderAppearance.FontSize));
                    itemData.Add("color", model.ReportColumns[i].HeaderAppearance.ForeColor);
                    itemData.Add("Bold", model.ReportColumns[i].HeaderAppearance.IsBold ? "bold" : "normal");
                    itemData.Add("Italic", model.ReportColumns[i].HeaderAppearance.IsItalics ? "italic" : "normal");
                    itemData.Add("Underline", model.ReportColumns[i].HeaderAppearance.IsUnderline ? "underline" : "none");
                    itemData.Add("Visible", model.ReportColumns[i].HeaderAppearance.IsVisible ? "visible" : "hidden");
                    itemData.Add("HeaderText", model.ReportColumns[i].HeaderText);
                    itemData.Add("Width", model.ReportColumns[i].width.ToString());
                    itemData.Add("Height", model.ReportColumns[i].HeaderHeight.ToString());
                    // DAL is the data alignment. Column types float and int, compared
                    // case-insensitively, align right. Every other type, including date and a null
                    // type, aligns left.
                    if (model.ReportColumns[i].DataAppearance.ColumnType != null)
                    {
                        if (model.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "float" || model.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "int")
                        {
                            itemData.Add("DAL", "right");
                        }
                        else
                        {
                            if (model.ReportColumns[i].DataAppearance.ColumnType != null && model.ReportColumns[i].DataAppearance.ColumnType.ToLower() == "date")
                            {
                                itemData.Add("DAL", "left");
                            }
                            else
                            {
                                itemData.Add("DAL", "left");
                            }
                        }
                    }
                    else
                    {
                        itemData.Add("DAL", "left");
                           
                    }
                    // Header texts become the keys of the row dictionaries, so a text already used
                    // by an earlier column gets "1" appended. For example, a second "Amount"
                    // column becomes "Amount1". The check compares against the column's original
                    // text and stops at the first match.
                    try
                    {
                        if (lstHeader.Count > 0)
                        {
                            for (int j = 0; j < lstHeader.Count; j++)
                            {
                                if (lstHeader[j]["HeaderText"] == itemData["HeaderText"])
                                {
                                    itemData["HeaderText"] = model.ReportColumns[i].HeaderText.ToString() + "1";
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    lstHeader.Add(itemData);
                }

                Data.Add(lstHeader);
            // Each data row becomes a dictionary keyed by the trimmed header text from lstHeader,
            // in column order, so the client can pair each row value with its header. Cells must
            // have at least as many entries as ReportColumns.
            for (int i = 0; i < model.Data.Count; i++)
                {
                    itemData = new Dictionary<string, string>();
                    for (int ColumnNo = 0; ColumnNo < model.ReportColumns.Count; ColumnNo++)
                    {
                    itemData[lstHeader[ColumnNo]["HeaderText"].Trim()] = model.Data[i].Cells[ColumnNo].Text;
                    }
                    // Looks for a voucher-number column named VoucherNo, Voucher No or Doc No. The
                    // break sits inside the total-label check, so the search stops at the first
                    // such column whose cell is not a total row label.
                    for (int ColumnNo = 0; ColumnNo < model.ReportColumns.Count; ColumnNo++)
                    {
                        if (model.ReportColumns[ColumnNo].HeaderText == "VoucherNo" || model.ReportColumns[ColumnNo].HeaderText == "Voucher No" || model.ReportColumns[ColumnNo].HeaderText == "Doc No")
                        {
                            // The cell text is lowercased before comparison, so rows labelled
                            // "Report Total" or "Sub Total" are skipped and no document lookup is
                            // made for them.
                            if (model.Data[i].Cells[ColumnNo].Text.ToLower() != "report total" && model.Data[i].Cells[ColumnNo].Text.ToLower() != "reporttotal"
                                && model.Data[i].Cells[ColumnNo].Text.ToLower() != "sub total" && model.Data[i].Cells[ColumnNo].Text.ToLower() != "Sub Total :: " && model.Data[i].Cells[ColumnNo].Text.ToLower() != "Sub Total ::")
                            {
                                // Joins document details to the ribbon view on cost center ID
                                // equal to feature ID and takes the first match. Quotes in the
                                // voucher are doubled to fit the SQL literal.
                                DataSet dsDocID = new ReportLayout().GetDataSet("Select top 1 ID.DocPrefix,ID.DocNumber, DT.FeatureID,DT.ScreenName,DT.TabID from Inv_DocDetails ID with(nolock), Adm_RibbonView DT with(nolock)\r\n                                                where ID.CostCenterID=DT.FeatureID and ID.VoucherNo='" + model.Data[i].Cells[ColumnNo].Text.Replace("'", "''") + "' ");
                                // If nothing matches, the row is returned without CostCenterID,
                                // CostCenterName, DocPrefix, DocNo and TabID. The client can use
                                // these keys, when present, to open the source document.
                                if (dsDocID != null && dsDocID.Tables.Count > 0 && dsDocID.Tables[0].Rows.Count > 0)
                                {
                                    itemData.Add("CostCenterID", dsDocID.Tables[0].Rows[0]["FeatureID"].ToString());
                                    itemData.Add("CostCenterName", dsDocID.Tables[0].Rows[0]["ScreenName"].ToString());
                                    itemData.Add("DocPrefix", dsDocID.Tables[0].Rows[0]["DocPrefix"].ToString());
                                    itemData.Add("DocNo", dsDocID.Tables[0].Rows[0]["DocNumber"].ToString());
                                itemData.Add("TabID", dsDocID.Tables[0].Rows[0]["TabID"].ToString());
                                }
                                break;
                            }
                        }
                    }
                    lstdata.Add(itemData);

                }
                // The response body is [headers, rows], serialized by the formatter configured for
                // Web API.
                Data.Add(lstdata);
            return Request.CreateResponse(HttpStatusCode.OK, Data);


        }
        /// <summary>
        /// Depends on SessionManager.LocationID being set first, as ApprovalsData does. The
        /// location is passed as text together with the fixed value 371.
        /// </summary>
        public DataTable GetUnApprovedDocuments()
        {
            DataTable dt = Document.GetUnApprovedDocuments(SessionManager.LocationID.ToString(), 371);
            return dt;
        }
        /// <summary>
        /// The ArrayList order (type, report ID, user, role, language) is passed to
        /// DBHandler.GetReport positionally along with the company index, so the order must be
        /// kept. Any exception is logged with its stack trace and returns null.
        /// </summary>
        public DataSet GetReport(int Type, long ReportID)
        {
            Logger.InfoLog("ReportLayout:: Inside GetReport");
            try
            {
                ArrayList arrList = new ArrayList();
                arrList.Add(Type);
                arrList.Add(ReportID);
                arrList.Add(SessionManager.UserID);
                arrList.Add(SessionManager.RoleID);
                arrList.Add(SessionManager.LanguageID);
                DBHandler dbobj = new DBHandler();
                DataSet ds = dbobj.GetReport(SessionManager.CompanyIndex, arrList);
                return ds;
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("ReportLayout:: GetReport" + ex.StackTrace.ToString());
                return null;
            }

        }
       /// <summary>
       /// Builds the same Filters/PreDataFetch block as the first half of FilterXMLTags: a default
       /// date range, default preferences and tree filters, but no field filters. FilterXML is
       /// replaced only when the first table has a row with non-empty ReportDefnXML.
       /// </summary>
       private static void UnapprovalFilterXMLTags(string VoucherNo, ref string FilterXML, DataSet ds)
        {
            string ReportDefnXML = string.Empty;
            string DefaultPrefs = string.Empty;

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        ReportDefnXML = ds.Tables[0].Rows[0]["ReportDefnXML"].ToString();
                        DefaultPrefs = ds.Tables[0].Rows[0]["DefaultPreferences"].ToString();

                        var Doc = new XmlDocument();
                        XmlNodeList ReportSubTotalNL = null;
                        if (ReportDefnXML != "" && ReportDefnXML != null)
                        {
                            // FilterXML is replaced outright, not appended to. The default range
                            // runs from the session accounting date to the current date, each
                            // written as day, abbreviated month, comma, year.
                            FilterXML = " <Filters>    <PreDataFetch>";
                            FilterXML = FilterXML + "<DefaultFromVal>" + SessionManager.AccountingDate.ToString("dd MMM, yyyy") + "</DefaultFromVal>" + "<DefaultToVal>" + DateTime.Now.ToString("dd MMM, yyyy") + "</DefaultToVal>";
                            if (DefaultPrefs != "")
                            {
                                // DefaultPreferences must be well-formed XML, since LoadXml throws
                                // otherwise and nothing here catches it. The inner markup of its
                                // XML root is copied into the filter text verbatim.
                                Doc.LoadXml(DefaultPrefs);
                                XmlNodeList DeafultFilter = Doc.SelectNodes("/XML");
                                foreach (XmlNode Filter in DeafultFilter)
                                {
                                    FilterXML += Filter.InnerXml;
                                }
                            }

                            Doc = new XmlDocument();
                            Doc.LoadXml(ReportDefnXML);
                            ReportSubTotalNL = Doc.SelectNodes("/EvteTroRpts");
                            FilterXML += " <TreeFilters>";
                            // Each tree FilterDef becomes a TreeFilter carrying CCID, CCName and
                            // DefaultValues. A child whose name does not appear in the node's
                            // inner markup stays an empty string.
                            if (Doc.DocumentElement.SelectNodes("Filters/PreDataFetch/TreeFilter/FilterDef").Count > 0)
                            {
                                foreach (XmlNode ReportFilterNode in Doc.DocumentElement.SelectNodes("Filters/PreDataFetch/TreeFilter/FilterDef"))
                                {
                                    string CCID = string.Empty; string DefaultValues = string.Empty;
                                    string CCName = string.Empty;
                                    if (ReportFilterNode.InnerXml.Contains("CCID"))
                                    {
                                        CCID = ReportFilterNode.SelectSingleNode("CCID").InnerText;
                                    }
                                    if (ReportFilterNode.InnerXml.Contains("DefaultValues"))
                                    {
                                        DefaultValues = ReportFilterNode.SelectSingleNode("DefaultValues").InnerText;
                                    }
                                    if (ReportFilterNode.InnerXml.Contains("CCName"))
                                    {
                                        CCName = ReportFilterNode.SelectSingleNode("CCName").InnerText;
                                    }
                                    FilterXML = FilterXML + "  <TreeFilter>" +
                                                   "    <CCID>" + CCID + "</CCID>" +
                                                   "    <CCName>" + CCName + "</CCName>" +
                                                   "    <DefaultValues>" + DefaultValues + "</DefaultValues>" +
                                                   "  </TreeFilter>";
                                }
                            }
                            FilterXML += "</TreeFilters>";
                            FilterXML = FilterXML + "</PreDataFetch></Filters>";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the full filter XML from the first row's ReportDefnXML and DefaultPreferences: a
        /// default date range, the preference markup, tree filters, then field filters whose
        /// defaults depend on each column's data type. If ds is null or the definition is empty,
        /// FilterXML keeps the value passed in.
        /// </summary>
        private static void FilterXMLTags(string VoucherNo, ref string FilterXML, DataSet ds)
        {
            string ReportDefnXML = string.Empty;
            string DefaultPrefs = string.Empty;
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        ReportDefnXML = ds.Tables[0].Rows[0]["ReportDefnXML"].ToString();
                        DefaultPrefs = ds.Tables[0].Rows[0]["DefaultPreferences"].ToString();
                    }
                }
                var Doc = new XmlDocument();
                XmlNodeList ReportSubTotalNL = null;
                if (ReportDefnXML != "" && ReportDefnXML != null)
                {
                    // Replaces any incoming FilterXML. The range runs from
                    // SessionManager.AccountingDate to the current date, in day, abbreviated
                    // month, comma, year form.
                    FilterXML = " <Filters>    <PreDataFetch>";
                    FilterXML = FilterXML + "<DefaultFromVal>" + SessionManager.AccountingDate.ToString("dd MMM, yyyy") + "</DefaultFromVal>" + "<DefaultToVal>" + DateTime.Now.ToString("dd MMM, yyyy") + "</DefaultToVal>";
                    if (DefaultPrefs != "")
                    {
                        // The preference markup under the XML root is appended as-is. A malformed
                        // DefaultPreferences string makes LoadXml throw to the caller.
                        Doc.LoadXml(DefaultPrefs);
                        XmlNodeList DeafultFilter = Doc.SelectNodes("/XML");
                        foreach (XmlNode Filter in DeafultFilter)
                        {
                            FilterXML += Filter.InnerXml;
                        }
                    }

                    Doc = new XmlDocument();
                    Doc.LoadXml(ReportDefnXML);
                    ReportSubTotalNL = Doc.SelectNodes("/EvteTroRpts");
                    FilterXML += " <TreeFilters>";
                    // Tree filters are copied with CCID, CCName and DefaultValues. A child name
                    // not found in the node's inner markup leaves that value empty.
                    if (Doc.DocumentElement.SelectNodes("Filters/PreDataFetch/TreeFilter/FilterDef").Count > 0)
                    {
                        foreach (XmlNode ReportFilterNode in Doc.DocumentElement.SelectNodes("Filters/PreDataFetch/TreeFilter/FilterDef"))
                        {
                            string CCID = string.Empty; string DefaultValues = string.Empty;
                            string CCName = string.Empty;
                            if (ReportFilterNode.InnerXml.Contains("CCID"))
                            {
                                CCID = ReportFilterNode.SelectSingleNode("CCID").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("DefaultValues"))
                            {
                                DefaultValues = ReportFilterNode.SelectSingleNode("DefaultValues").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("CCName"))
                            {
                                CCName = ReportFilterNode.SelectSingleNode("CCName").InnerText;
                            }
                            FilterXML = FilterXML + "  <TreeFilter>" +
                                           "    <CCID>" + CCID + "</CCID>" +
                                           "    <CCName>" + CCName + "</CCName>" +
                                           "    <DefaultValues>" + DefaultValues + "</DefaultValues>" +
                                           "  </TreeFilter>";
                        }
                    }
                    FilterXML += "</TreeFilters>";
                    FilterXML = FilterXML + " <FieldFilters>";
                    // Each field FilterDef contributes CCID, CCColID, TableAlias, SelectedField
                    // and Condition, followed by default values chosen by the column type looked
                    // up below.
                    if (Doc.DocumentElement.SelectNodes("Filters/PreDataFetch/FieldFilter/FilterDef").Count > 0)
                    {
                        foreach (XmlNode ReportFilterNode in Doc.DocumentElement.SelectNodes("Filters/PreDataFetch/FieldFilter/FilterDef"))
                        {
                            string CCID = string.Empty, CCColID = string.Empty, Condition = string.Empty, DefaultValues = string.Empty, Caption = string.Empty;
                            string DefaultFromVal = string.Empty, DefaultToVal = string.Empty, TableAlias = string.Empty, SelectedField = string.Empty;
                            string DefaultFromDateVal = string.Empty;
                            if (ReportFilterNode.InnerXml.Contains("CCID"))
                            {
                                CCID = ReportFilterNode.SelectSingleNode("CCID").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("CCColID"))
                            {
                                CCColID = ReportFilterNode.SelectSingleNode("CCColID").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("Caption"))
                            {
                                Caption = ReportFilterNode.SelectSingleNode("Caption").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("Condition"))
                            {
                                Condition = ReportFilterNode.SelectSingleNode("Condition").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("DefaultValues"))
                            {
                                DefaultValues = ReportFilterNode.SelectSingleNode("DefaultValues").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("DefaultFromVal"))
                            {
                                DefaultFromVal = ReportFilterNode.SelectSingleNode("DefaultFromVal").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("DefaultToVal"))
                            {
                                DefaultToVal = ReportFilterNode.SelectSingleNode("DefaultToVal").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("TableAlias"))
                            {
                                TableAlias = ReportFilterNode.SelectSingleNode("TableAlias").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("SelectedField"))
                            {
                                SelectedField = ReportFilterNode.SelectSingleNode("SelectedField").InnerText;
                            }
                            if (ReportFilterNode.InnerXml.Contains("DefaultFromDateVal"))
                            {
                                DefaultFromDateVal = ReportFilterNode.SelectSingleNode("DefaultFromDateVal").InnerText;
                            }
                            FilterXML = FilterXML + "   <FieldFilter>" +
                                    "    <CCID>" + CCID + "</CCID>" +
                                    "    <CCColID>" + CCColID + "</CCColID>" +
                                   "   <TableAlias>" + TableAlias + "</TableAlias>" +
                                    " <SelectedField>" + SelectedField + "</SelectedField>" +
                                       "  <Condition>" + Condition + "</Condition> ";
                            string ColumnDataType = string.Empty;
                            DataSet dtCompency = new DataSet();
                            long selFieldId;
                            // A positive numeric SelectedField takes priority for the type lookup.
                            // TryParse yields 0 for non-numeric text, so a SelectedField of "abc"
                            // falls back to querying by the parsed CCID and CCColID pair.
                            long.TryParse(SelectedField, out selFieldId);
                            if (selFieldId > 0)
                            {
                                dtCompency = new ReportLayout().GetDataSet("select * from ADM_CostCenterDef with (nolock) where CostCenterColID=" + selFieldId);
                            }
                            else
                            {
                                long ccId, ccColId;
                                long.TryParse(CCID, out ccId);
                                long.TryParse(CCColID, out ccColId);
                                dtCompency = new ReportLayout().GetDataSet("select * from ADM_CostCenterDef with (nolock) where CostCenterID=" + ccId + " and CostCenterColID=" + ccColId);
                            }
                            // ColumnDataType stays empty when no definition row is found, which
                            // sends the filter down the non-date branch below.
                            if (dtCompency != null)
                            {
                                if (dtCompency.Tables.Count > 0)
                                {
                                    if (dtCompency.Tables[0].Rows.Count > 0)
                                    {
                                        ColumnDataType = dtCompency.Tables[0].Rows[0]["ColumnDataType"].ToString();
                                    }
                                }

                            }

                            var defaultFromValue = new DateTime();
                            var defaultToValue = new DateTime();
                            // When a voucher number is supplied, it becomes the DefaultFromVal of
                            // every field filter. ApprovalsData passes an empty string, so it
                            // always takes the type-based branch.
                            if (VoucherNo != "")
                            {
                                FilterXML = FilterXML + "<DefaultFromVal>" + VoucherNo + "</DefaultFromVal>";
                                FilterXML = FilterXML + "<DefaultToVal>" + DefaultToVal + "</DefaultToVal>";
                                FilterXML = FilterXML + "<DefaultFromDateVal>" + DefaultFromDateVal + "</DefaultFromDateVal>";
                            }
                            else
                            {
                                // Only DATE columns get computed defaults. For Between and
                                // NotBetween, both keywords are resolved to dates.
                                if (ColumnDataType.ToUpper() == "DATE")
                                {
                                    if (Condition == "Between" || Condition == "NotBetween")
                                    {
                                        defaultFromValue = AddEditFilterViewModel.GetDateFromKeyWord(DefaultFromVal);
                                        defaultToValue = AddEditFilterViewModel.GetDateFromKeyWord(DefaultToVal);
                                        // A keyword that resolves to DateTime.MinValue is replaced
                                        // with the current time. Both bounds are then written in
                                        // dd/MMM/yyyy form.
                                        if (defaultFromValue == DateTime.MinValue)
                                        {
                                            defaultFromValue = DateTime.Now;
                                        }
                                        if (defaultToValue == DateTime.MinValue)
                                        {
                                            defaultToValue = DateTime.Now;
                                        }


                                       FilterXML = FilterXML + "<DefaultFromVal>" + defaultFromValue.ToString("dd/MMM/yyyy") + "</DefaultFromVal>";
                                        FilterXML = FilterXML + "<DefaultToVal>" + defaultToValue.ToString("dd/MMM/yyyy") + "</DefaultToVal>";
                                        FilterXML = FilterXML + "<DefaultFromDateVal>" + DefaultFromDateVal + "</DefaultFromDateVal>";
                                    }
                                    else if (Condition == "FUTURE" || Condition == "PAST")
                                    {
                                        FilterXML = FilterXML + "<DefaultFromVal>" + DefaultFromVal + "</DefaultFromVal>";
                                        FilterXML = FilterXML + "<DefaultFromDateVal>" + DefaultFromDateVal + "</DefaultFromDateVal>";
                                    }
                                    else
                                    {
                                        // Any other date condition copies the stored from, to and
                                        // from-date values unchanged.
                                        FilterXML = FilterXML + "<DefaultFromVal>" + DefaultFromVal + "</DefaultFromVal>";
                                        FilterXML = FilterXML + "<DefaultToVal>" + DefaultToVal + "</DefaultToVal>";
                                        FilterXML = FilterXML + "<DefaultFromDateVal>" + DefaultFromDateVal + "</DefaultFromDateVal>";
                                    }

                                }
                                else
                                {
                                    // Every non-date type, whether it appears in this list or not,
                                    // writes the stored from, to and from-date values unchanged.
                                    if (ColumnDataType.ToUpper() == "FLOAT" || ColumnDataType.ToUpper() == "STRING" || ColumnDataType.ToUpper() == "INT")
                                    {
                                        FilterXML = FilterXML + "<DefaultFromVal>" + DefaultFromVal + "</DefaultFromVal>";
                                        FilterXML = FilterXML + "<DefaultToVal>" + DefaultToVal + "</DefaultToVal>";
                                        FilterXML = FilterXML + "<DefaultFromDateVal>" + DefaultFromDateVal + "</DefaultFromDateVal>";
                                    }
                                    else
                                    {
                                        FilterXML = FilterXML + "<DefaultFromVal>" + DefaultFromVal + "</DefaultFromVal>";
                                        FilterXML = FilterXML + "<DefaultToVal>" + DefaultToVal + "</DefaultToVal>";
                                        FilterXML = FilterXML + "<DefaultFromDateVal>" + DefaultFromDateVal + "</DefaultFromDateVal>";
                                    }
                                }
                            }
                            // Each FieldFilter is closed here after its defaults are appended,
                            // then the field, PreDataFetch and Filters elements are closed in that
                            // order.
                            FilterXML = FilterXML + "</FieldFilter>";
                        }
                    }
                    FilterXML = FilterXML + "</FieldFilters>";
                    FilterXML = FilterXML + "</PreDataFetch></Filters>";
                }
            }
        }

        /// <summary>
        /// Sets IsMobile to 2 in the session and loads the user's details by CompanyIndex and
        /// UserName, so both must be set in SessionManager first. On success it copies UserID,
        /// RoleID, DefaultLanguage and Email1 into SessionManager and UserID into the session.
        /// </summary>
        public void GetUserDetails_StoreToSession()
        {
            Administration objAdministration = new Administration();
            HttpContext.Current.Session["IsMobile"] = 2;
            long userid;
            DataSet ds = objAdministration.GetClientUserDetails(PACT.COMMON.SessionManager.CompanyIndex, PACT.COMMON.SessionManager.UserName,
               out userid);
            // InvComp is set to false only when a first table with rows and no ErrorMessage column
            // comes back. A null dataset, an error table or an empty result sets it to true and
            // leaves SessionManager unchanged.
            if (ds != null && ds.Tables.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage") && ds.Tables[0].Rows.Count > 0)
            {
                // A workflow role stored in the session overrides the database role unless its
                // text is "Skip". RoleName_workflow is then read without a null check, so it must
                // be present as well.
                if (HttpContext.Current.Session["RoleId_workflow"] != null && HttpContext.Current.Session["RoleId_workflow"].ToString() != "Skip")
                {
                    // The override is written into the result row before the values are copied, so
                    // SessionManager.RoleID picks up the workflow role.
                    ds.Tables[0].Rows[0]["RoleID"] = Convert.ToInt32(HttpContext.Current.Session["RoleId_workflow"].ToString());
                    ds.Tables[0].Rows[0]["Name"] = HttpContext.Current.Session["RoleName_workflow"].ToString();
                }
                PACT.COMMON.SessionManager.UserID = Convert.ToInt32(ds.Tables[0].Rows[0]["UserID"].ToString());
                PACT.COMMON.SessionManager.RoleID = Convert.ToInt32(ds.Tables[0].Rows[0]["RoleID"].ToString());
                PACT.COMMON.SessionManager.LanguageID = Convert.ToInt32(ds.Tables[0].Rows[0]["DefaultLanguage"].ToString());
                PACT.COMMON.SessionManager.UserEmail = ds.Tables[0].Rows[0]["Email1"].ToString();
                HttpContext.Current.Session["UserId"] = ds.Tables[0].Rows[0]["UserID"].ToString();

                // Called only after the user, role and language have been stored.
                LoginViewModel.RefreshListViewDef();
   
                HttpContext.Current.Session["InvComp"] = false;
            }
            else
            {
                HttpContext.Current.Session["InvComp"] =true;
            }
        }
        /// <summary>
        /// Approves or rejects every voucher listed in strDocument. The response type is "1" for a
        /// saved message, "-1" when the message contains "Please contact administrator", "2" when
        /// no rows were parsed, and "-999" on any exception. HTTP status is always OK, so callers
        /// must read type.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage SaveUnApprovedDocument(int CompanyIndex, string strDocument, string Comment, string Status, int UserID, string UserName, int LangID, int RoleID)
        {
          
            Dictionary<string, string> retVal = new Dictionary<string, string>();
            try
            {
                PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                PACT.COMMON.SessionManager.UserID = UserID;
                PACT.COMMON.SessionManager.LanguageID = LangID;
                PACT.COMMON.SessionManager.RoleID = RoleID;
                // strDocument arrives as quoted JSON objects without brackets. It is unescaped,
                // trimmed and wrapped in [ ] so it parses as an array; for example,
                // \"{"VoucherNo":"X1"}\" becomes [{"VoucherNo":"X1"}].
                strDocument = strDocument.Replace("\\\"", "\"");
                strDocument = strDocument.Trim('"');
                strDocument = "[" + strDocument + "]";
                UserName = UserName.Replace("\\\"", "\"");
                UserName = UserName.Trim('"');
                Status = Status.Replace("\\\"", "\"");
                Status = Status.Trim('"');
                Comment = Comment.Replace("\\\"", "\"");
                Comment = Comment.Trim('"');

                // The client sends "-1" to mean no comment, and it is turned into an empty string.
                if (Comment.ToString() == "-1")
                {
                    Comment = "";
                }
                PACT.COMMON.SessionManager.UserName = UserName;                
                DataTable dt = new DataTable();
                // The JSON must be an array of flat objects, each of which becomes a row. Every
                // row needs a VoucherNo column, or the lookup below throws and the response type
                // becomes "-999".
                dt = JsonConvert.DeserializeObject<DataTable>(strDocument, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
                string docNumber = string.Empty;
                if (dt  != null &&  dt.Rows.Count > 0  )
                {
                    DataSet ds = new DataSet();
            for (int i = 0; i < dt.Rows.Count; i++)
                    {
                     docNumber = dt.Rows[i]["VoucherNo"].ToString();
                        long DocID = 0;
                        // The last table of the returned set lists the cost center, prefix and
                        // number entries processed for this voucher.
                        ds = new ReportLayout().GetDocumentDetailsByVoucherNo(docNumber, out DocID);
                        string msg = string.Empty;
                     // Only exactly "Approve" or "Reject" is acted on. Any other status returns an
                     // OK response whose result object has no type or msg.
                     if (Status.ToString()== "Approve" || Status.ToString() == "Reject")
                        {
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[ds.Tables.Count - 1].Rows.Count > 0)
                            {
                                for (int j = 0; j < ds.Tables[ds.Tables.Count - 1].Rows.Count; j++)
                                {
                                    int CCID = Convert.ToInt32(ds.Tables[ds.Tables.Count - 1].Rows[j]["CostCenterId"].ToString());
                                    // Session preferences are refreshed before each view model is
                                    // built, using the user, role, language and company set from
                                    // the request.
                                    FillSessionMangerPreferences();
                                    GetSessionManger(PACT.COMMON.SessionManager.UserID, PACT.COMMON.SessionManager.RoleID, PACT.COMMON.SessionManager.LanguageID, PACT.COMMON.SessionManager.CompanyIndex);
                                    var vm = new AddEditDocumentViewModel(CCID, "", true, null);
                                    // The prefix and number from the details row identify the
                                    // document in the view model. If FillDocumentPrefix leaves the
                                    // prefix combo without a selection, the prefix is assigned
                                    // again.
                                    vm.ScreenObject.DocPrefix.ComboBox.SelectedValue = ds.Tables[ds.Tables.Count - 1].Rows[j]["DocPrefix"].ToString();
                                    vm.ScreenObject.DocPrefix.TextBox.Text = ds.Tables[ds.Tables.Count - 1].Rows[j]["DocNumber"].ToString();
                                    vm.OnDocPrefixChanged("lostFocus");
                                    vm.ScreenObject.FillDocumentPrefix(true);
                                    if (vm.ScreenObject.DocPrefix.ComboBox.SelectedValue == null)
                                    {
                                        vm.ScreenObject.DocPrefix.ComboBox.SelectedValue = ds.Tables[ds.Tables.Count - 1].Rows[j]["DocPrefix"].ToString();
                                    }
                                    // The workflow value from GetWorkFlow is passed to SaveStatus,
                                    // with the comment placed in Remarks first. Approve passes 369
                                    // and Reject passes 372.
                                    int WorkFlowList = vm.GetWorkFlow(false);
                                    vm.Remarks.Text = Comment;
                                    if (Status == "Approve")
                                    {
                                        vm.SaveStatus(369, WorkFlowList, "", true);
                                    }
                                    else { vm.SaveStatus(372, WorkFlowList, "", true); }
                                    // msg keeps only the last detail row's DisplayMessage, and
                                    // retVal is overwritten for each voucher, so the response
                                    // reflects the last document processed.
                                    msg = vm.DisplayMessage;


                                }
                                // A message containing "Please contact administrator" is reported
                                // as failure "-1". Any other message, including an empty one, is
                                // reported as "1".
                                if (msg.Contains("Please contact administrator"))
                                {
                                    retVal["type"] = "-1";
                                }
                                else
                                {
                                    retVal["type"] = "1";
                                }
                                retVal["msg"] = msg;
                            }
                        }
                    }
                }
                else
                {
                    // An empty or null table after parsing returns type "2" with "Error while "
                    // plus the status, for example "Error while Approve".
                    retVal.Add("type", "2");
                    retVal.Add("msg", "Error while " + Status.ToString());
                }
                return Request.CreateResponse(HttpStatusCode.OK,retVal);
            }
            catch (Exception ex)
            {
                // Any exception sets type to "-999" while keeping any values already written for
                // an earlier voucher, and the response still uses HTTP OK.
                retVal["type"] = "-999";
                return Request.CreateResponse(HttpStatusCode.OK, retVal);
            }

        }

    }
}
