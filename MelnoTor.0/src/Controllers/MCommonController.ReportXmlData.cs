/*
 * Exposes Web API actions for XML report extraction, push notifications, a device security code
 * lookup and user creation. GetReportData parses an XML request and checks an optional secret key
 * and credentials. It then loads a stored report query, replaces its filter placeholders with
 * WHERE fragments built from the request, runs it, and serializes the result tables into an XML
 * string. ToBetweenRange and ToSqlLiteral turn a range filter into quoted BETWEEN operands for
 * that query. GetDeviceSecurityCode and SaveUser set fixed SessionManager values before their
 * queries, and every action wraps its answer in an HttpResponseMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using MelnoTor._0.Models;
using General = MelnoTor._0.Models.General;
using System.Configuration;
using MelnoTor._0.Common;
using System.Collections;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using PACT.MODEL;
using PdfSharp.Xps;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using PACT.COMMON;
using PACT.VIEWMODEL.Reports;
using System.Xml.XPath;
using System.Text.RegularExpressions;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Falls back to an empty string when the ConectionString entry is absent, so building the
        /// controller never throws on a missing connection string.
        /// </summary>
        string sqlconnection = ConfigurationManager.ConnectionStrings["ConectionString"] != null ? ConfigurationManager.ConnectionStrings["ConectionString"].ConnectionString : "";
        PACT.MODEL.Administration objAdministration = new PACT.MODEL.Administration();
        /// <summary>
        /// Request shapes made only of settable properties, so JSON model binding can fill any
        /// subset of them; properties missing from the body keep their defaults: null strings, 0
        /// for numbers and DateTime.MinValue for dtCheckInDate.
        /// </summary>
        public class SaveObject
        {
            public string Userarray { get; set; }
            public string StaticfieldsJson { get; set; }
            public string HeaderfieldsJson { get;set; }
            public string lineitems { get; set; }
            public string Footeritems { get; set; }
            public int DDocID { get; set; }
            public string DVoucherNo { get; set; }
            public string ccguid { get; set; }
            public string guid { get; set; }
            public int IsOfflineDoc { get; set; }
            public string ChkType { get; set; }
            public int EmpCode { get; set; }
            public DateTime dtCheckInDate { get; set; }
            public string ActivityJson { get; set; }
            public string BillWiseXml { get; set; }
            public string test { get; set; }
            public string AttachmentXml { get; set; }
            public string AddressXml { get; set; }
            public string DocumentXml { get; set; }
        }
        public class SaveDimObject
        {
            public string Userarray { get; set; }
            public string QuickAddFieldsDataJson { get; set; }
            public int DDocID { get; set; }
            public string DVoucherNo { get; set; }
            public string ccguid { get; set; }
            public string guid { get; set; }

        }
        public class GetProductTyDetails
        {
            public string Rarray { get; set; }
        }
        public class GetLinkRefDetails
        {
            public string Refarray { get; set; }
        }
        public class clsGetInvBarCodeProductDetails
        {
            public string Invarray { get; set; }
        }
        public class SaveCC
        {
            public string ccRequest { get; set; }
        }
        public class SaveDC
        {
            public string DocRequest { get; set; }
        }
        public class ReportDC
        {
            public string RptRequest { get; set; }
        }
        public class EvalExpression
        {
            public string formula { get; set; }
            public string temp { get; set; }
        }
        public class clsSelectiveLinkData
        {
            public string VNo { get; set; }
            public long DocLinkDefID { get; set; }
            public long NodeID { get; set; }
            public bool isbom { get; set; }
            public int CCID { get; set; }
            public string GridData { get; set; }
            public int CompanyIndex { get; set; }
            public int UserID { get; set; }
            public int LanguageID { get; set; }
            public int RoleID { get; set; }
            public string UserName { get; set; }
            public int LocID { get; set; }
            public int DivID { get; set; }
            public int DrAcc { get; set; }
            public int CrAcc { get; set; }
            public string DimWhere { get; set; } 
            public int DocID { get; set; }
            public string LinkDataArray { get; set; }
            public string ovDate { get; set; }
            public string DocPrefix { get; set; }
            public string DocNo { get; set; }
            public string DocAction { get; set; }
        }
        public class clsSchemesData
        {
            public int CCID { get; set; }
            public string GridData { get; set; }
            public int CompanyIndex { get; set; }
            public int UserID { get; set; }
            public int LanguageID { get; set; }
            public int RoleID { get; set; }
            public string UserName { get; set; }
            public int LocID { get; set; }
            public int DivID { get; set; }
            public int DrAcc { get; set; }
            public int CrAcc { get; set; }
            public string DimWhere { get; set; } 
            public int DocID { get; set; }
            public string DocPrefix { get; set; }
            public string DocNo { get; set; }
            public string BindingPath { get; set; }
        }
        public class SaveCRMCustomer
        {
            public string CRMCustarray { get; set; }
        }
        public class clsStockAvailableProducts
        {
            public string Productlist { get; set; }
        }
        public class clsGetProductRateQty
        {
            public int CMPID { get; set; }
            public string PC { get; set; }
            public string PNM { get; set; }
            public int FLAG { get; set; }
        }
        public class clsResetpassword
        {
            public int CMPID { get; set; }
            public int UID { get; set; }
            public string UNM { get; set; }
            public string PWD { get; set; }
            public int LID { get; set; }
            public string USRNM { get; set; }
        }
        /// <summary>
        /// Expects a GetReport root with optional children Owner, Password, ReportID, ReportName,
        /// CompanyIndex, Filters, TimeInterval, FROMDATE, TODATE and Key; other children are
        /// ignored. The reply always has status Created, whether it carries report XML, a
        /// rejection, -1 or a stack trace.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetReportData(string rRequest)
        {
            // Every reply, early rejections included, is a one-element list holding a dictionary
            // whose single "msg" key carries an XML string.
            List<Dictionary<string, string>> lstJsonMessages = new List<Dictionary<string, string>>();
            Dictionary<string, string> msgList = new Dictionary<string, string>();
            StringBuilder sbXML = new StringBuilder();
            bool IsGetTables = false;
            string KEY = "";
            // The opening tag is written first so that authentication XML, report rows, a stack
            // trace or -1 all land inside ReportData. Early rejections return before the closing
            // tag is added and do not use this builder.
            sbXML.Append("<ReportData>");
            try
            {
                KEY = rRequest;
                // The string returned by GetRequest must be well-formed XML; LoadXml throws
                // otherwise, and the catch below turns that into -1 or a stack trace.
                KEY = GetRequest(KEY);
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(KEY);
                // SelectNodes with a bare name on the document matches only a root element called
                // GetReport. Any other root leaves the list empty, and the reply is ReportData
                // containing -1.
                XmlNodeList xNodes = xDoc.SelectNodes("GetReport");
                if (xNodes != null && xNodes.Count > 0)
                {
                    int ReportID = 0;
                    // CompanyIndex defaults to the CompanyID app setting and is overridden by a
                    // CompanyIndex child. Convert.ToInt32 of a missing setting yields 0.
                    int CompanyIndex = Convert.ToInt32(ConfigurationManager.AppSettings["CompanyID"]);
                    string strFilters = "";
                    string strReportName = "";
                    // Owner defaults to Admin, and Password to an empty string, when the request
                    // omits them; both matter only when isAuthentic is on.
                    string strOwner = "Admin";
                    string strPassword = "";
                    string Key = "";
                    string fromDate = "";
                    string toDate = "";
                    float TimeInterval = 0;
                    // Convert.ToBoolean of a missing setting yields false, so credentials are
                    // checked only when isAuthentic is explicitly true. A missing Secretkey leaves
                    // Key1 null, which skips the key check below.
                    bool isAuthentic = Convert.ToBoolean(ConfigurationManager.AppSettings["isAuthentic"]);
                    string Key1 =  Convert.ToString(ConfigurationManager.AppSettings["Secretkey"]);
 
                    foreach (XmlNode xNode in xNodes)
                    {
                        // Children are matched by exact, case-sensitive element name, and a
                        // repeated name keeps the last occurrence. Filters keeps its OuterXml so
                        // it can be reparsed later with its own root. A non-numeric ReportID,
                        // CompanyIndex or TimeInterval throws and ends in the catch.
                        for (int iX = 0; iX < xNode.ChildNodes.Count; iX++)
                        {
                            if (xNode.ChildNodes[iX].Name == "Owner")
                            {
                                strOwner = xNode.ChildNodes[iX].InnerText;
                            }
                            else if (xNode.ChildNodes[iX].Name == "Password")
                            {
                                strPassword = xNode.ChildNodes[iX].InnerText;
                            }
                            else if (xNode.ChildNodes[iX].Name == "ReportID")
                            {
                                ReportID = Convert.ToInt32(xNode.ChildNodes[iX].InnerText);
                            }
                            else if (xNode.ChildNodes[iX].Name == "ReportName")
                            {
                                strReportName = xNode.ChildNodes[iX].InnerText;
                            }
                            else if (xNode.ChildNodes[iX].Name == "CompanyIndex")
                            {
                                CompanyIndex = Convert.ToInt32(xNode.ChildNodes[iX].InnerText);
                            }
                            else if (xNode.ChildNodes[iX].Name == "Filters")
                            {
                                strFilters = xNode.ChildNodes[iX].OuterXml;
                            }
                            else if (xNode.ChildNodes[iX].Name == "TimeInterval")
                            {
                                TimeInterval = (float)Convert.ToDouble(xNode.ChildNodes[iX].InnerText);
                            }
                            else if (xNode.ChildNodes[iX].Name == "FROMDATE")
                            {
                                fromDate = xNode.ChildNodes[iX].InnerText;
                            }
                            else if (xNode.ChildNodes[iX].Name == "TODATE")
                            {
                                toDate = xNode.ChildNodes[iX].InnerText;
                            }
                            else if (xNode.ChildNodes[iX].Name == "Key")
                            {
                                Key = xNode.ChildNodes[iX].InnerText;
                            }
                        }
                    }

                    // When a Secretkey is configured, the request's Key must equal it exactly, and
                    // a missing or empty Key is rejected. That rejection is a bare GetReport
                    // element and is not wrapped in ReportData.
                    if (Key1 != null)
                    {
                        if (Key.ToString() == "" || Key.ToString() != Key1.ToString())
                        {
                            msgList.Add("msg", "<GetReport>Please check the Authentication key</GetReport>");
                            lstJsonMessages.Add(msgList);
                            return Request.CreateResponse(HttpStatusCode.Created, lstJsonMessages);
                        }
                    }

                    if (isAuthentic)
                    {
                        // The string from UserAuthentication is tested only for the text Invalid
                        // Credentials. Any other string counts as success and is copied into the
                        // reply ahead of the report data.
                        string strAuthXml = UserAuthentication(strOwner, strPassword, false);
                        if (strAuthXml.Contains("Invalid Credentials"))
                        {
                            msgList.Add("msg", "<GetReport>" + strAuthXml + "</GetReport>");
                            lstJsonMessages.Add(msgList);
                            return Request.CreateResponse(HttpStatusCode.Created, lstJsonMessages);
                        }
                        sbXML.Append(strAuthXml);
                    }

                    // A report is looked up only when an ID or a name was given. Otherwise the
                    // reply is an empty ReportData, holding at most the authentication XML.
                    if (ReportID != 0 || strReportName != "")
                    {
                        General objGeneral = new General();
                        // The lookup matches either the ID or the name, and only the first
                        // returned row is used. When both are given and match different reports,
                        // whichever row comes back first wins. Single quotes in the name are
                        // doubled before it is embedded.
                        DataSet ds = objGeneral.ExecuteQuery("select * from ADM_DalranoUReports with(nolock) where ReportID=" + ReportID + " or ReportName='" + strReportName.Replace("'", "''") + "'", CompanyIndex);
                        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            string strRptQuery = ds.Tables[0].Rows[0]["Query"].ToString();
                            // An empty Query column leaves the reply with no report content.
                            if (strRptQuery != "")
                            {
                                string strCustParm = ds.Tables[0].Rows[0]["CustomPreferences"].ToString();
                                string strRptDefXml = ds.Tables[0].Rows[0]["ReportDefnXML"].ToString();
                                // Filter substitution runs only when the report has
                                // CustomPreferences. Without them, the query runs with its @Name@
                                // placeholders left as they are.
                                if (strCustParm != "")
                                {
                                    RepPreferences objRptPref = new RepPreferences(strCustParm);
                                    // Each child of Filters is routed to the preference entry with
                                    // the same element name. An entry mapped to a CC_ field stores
                                    // the whole element (OuterXml) so that its Row children can be
                                    // read later; any other entry stores only the text.
                                    if (strFilters != "")
                                    {
                                        XmlDocument xDocRP = new XmlDocument();
                                        xDocRP.LoadXml(strFilters);
                                        XmlNodeList xNodesRP = xDocRP.SelectNodes("Filters");
                                        if (xNodesRP != null && xNodesRP.Count > 0)
                                        {
                                            foreach (XmlNode xNodeRP in xNodesRP)
                                            {
                                                for (int iX = 0; iX < xNodeRP.ChildNodes.Count; iX++)
                                                {
                                                    if (objRptPref[xNodeRP.ChildNodes[iX].Name].MapField != "")
                                                    {
                                                        if (objRptPref[xNodeRP.ChildNodes[iX].Name].MapField.StartsWith("CC_"))
                                                        {
                                                            objRptPref[xNodeRP.ChildNodes[iX].Name].Value = xNodeRP.ChildNodes[iX].OuterXml;
                                                        }
                                                        else
                                                        {
                                                            objRptPref[xNodeRP.ChildNodes[iX].Name].Value = xNodeRP.ChildNodes[iX].InnerText;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        objRptPref[xNodeRP.ChildNodes[iX].Name].Value = xNodeRP.ChildNodes[iX].InnerText;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Conditions are applied and placeholders replaced only when
                                    // the preferences define at least one column.
                                    if (objRptPref != null && objRptPref.lstColumn.Count > 0)
                                    {
                                        if (strRptDefXml != "")
                                        {
                                            XmlDocument xDocRD = new XmlDocument();
                                            xDocRD.LoadXml(strRptDefXml);
                                            // Conditions come from the report definition's
                                            // PreDataFetch FilterDef nodes. The Condition text of
                                            // each node is written onto the preference entry
                                            // addressed by that node's ID. A FilterDef missing ID
                                            // or Condition makes SelectSingleNode return null, and
                                            // the access throws.
                                            XmlNodeList xNodesRD = xDocRD.SelectNodes("EvteTroRpts/Filters/PreDataFetch/FieldFilter/FilterDef");
                                            if (xNodesRD != null && xNodesRD.Count > 0)
                                            {
                                                foreach (XmlNode xNodeRD in xNodesRD)
                                                {
                                                    for (int iX = 0; iX < objRptPref.lstColumn.Count; iX++)
                                                    {
                                                        objRptPref[0, xNodeRD.SelectSingleNode("ID").InnerText].Condition = xNodeRD.SelectSingleNode("Condition").InnerText;
                                                    }
                                                }
                                            }
                                        }
                                        // Builds one WHERE fragment per preference column and puts
                                        // it in place of that column's @Name@ placeholder. Columns
                                        // without a value get an empty fragment, so their
                                        // placeholder simply vanishes. For example, Column
                                        // a.Status with Condition EQUAL and Value O'K gives " AND
                                        // a.Status='O''K'" in place of @Status@.
                                        for (int iX = 0; iX < objRptPref.lstColumn.Count; iX++)
                                        {
                                            string strOdWhere = "";
                                            if (objRptPref.lstColumn[iX].Value != "")
                                            {
                                                strOdWhere = " AND " + objRptPref.lstColumn[iX].Column;
                                                if (objRptPref.lstColumn[iX].MapField != "")
                                                {
                                                    if (objRptPref.lstColumn[iX].MapField.StartsWith("CC_"))
                                                    {
                                                        // For CC_ mappings, the stored Value is XML whose
                                                        // root is named after the column, with Row children
                                                        // carrying Code and Name. Each row is resolved to an
                                                        // ID through GetID, using the column's CostCenterID
                                                        // and the request's company.
                                                        string CCWS = "", CCWSN = "", CCID = "";
                                                        string CCIDS = "";
                                                        XmlDocument xDocCFr = new XmlDocument();
                                                        xDocCFr.LoadXml(objRptPref.lstColumn[iX].Value);
                                                        // The XPath uses the column Name as the root, so the
                                                        // Filters child must have been named exactly like
                                                        // the preference column for any Row to be found.
                                                        XmlNodeList xNodesCFr = xDocCFr.SelectNodes(objRptPref.lstColumn[iX].Name + "/Row");
                                                        if (xNodesCFr != null && xNodesCFr.Count > 0)
                                                        {
                                                            foreach (XmlNode xNodeCFr in xNodesCFr)
                                                            {
                                                                for (int iY = 0; iY < xNodeCFr.ChildNodes.Count; iY++)
                                                                {
                                                                    if (xNodeCFr.ChildNodes[iY].Name == "Code")
                                                                    {
                                                                        CCWS = xNodeCFr.ChildNodes[iY].InnerText;
                                                                    }
                                                                    else if (xNodeCFr.ChildNodes[iY].Name == "Name")
                                                                    {
                                                                        CCWSN = xNodeCFr.ChildNodes[iY].InnerText;
                                                                    }
                                                                }
                                                                CCID = GetID(CCWS, CCWSN, Convert.ToInt32(objRptPref.lstColumn[iX].CostCenterID), CompanyIndex, "").ToString();
                                                                // Code and name are cleared after each row so that a
                                                                // row lacking Code or Name does not reuse the
                                                                // previous row's values.
                                                                CCWS = CCWSN = "";
                                                                if (CCID != "")
                                                                {
                                                                    CCIDS += CCID + ",";
                                                                }
                                                            }
                                                        }
                                                        // Resolved IDs are joined into an IN list: IDs 5 and
                                                        // 9 give " AND col IN (5,9) ". If no row resolved to
                                                        // an ID, the whole fragment is cleared instead of
                                                        // emitting an empty IN list.
                                                        if (CCIDS != "")
                                                        {
                                                            strOdWhere += " IN (" + CCIDS.TrimEnd(',') + ") ";
                                                        }
                                                        else
                                                        {
                                                            strOdWhere = "";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Conditions are compared after upper-casing, so
                                                        // "equal" and "Equal" both select this branch. Every
                                                        // literal is wrapped in single quotes with embedded
                                                        // quotes doubled.
                                                        if (objRptPref.lstColumn[iX].Condition.ToUpper() == "EQUAL")
                                                        {
                                                            strOdWhere += "='" + objRptPref.lstColumn[iX].Value.Replace("'", "''") + "'";
                                                        }
                                                        else if (objRptPref.lstColumn[iX].Condition.ToUpper() == "BETWEEN")
                                                        {
                                                            // A BETWEEN value must be two operands joined by
                                                            // AND. ToBetweenRange quotes each side, and any
                                                            // other shape throws.
                                                            strOdWhere += " BETWEEN " + ToBetweenRange(objRptPref.lstColumn[iX].Value);
                                                        }
                                                        else if (objRptPref.lstColumn[iX].Condition.ToUpper() == "NOT BETWEEN")
                                                        {
                                                            strOdWhere += " NOT BETWEEN " + ToBetweenRange(objRptPref.lstColumn[iX].Value);
                                                        }
                                                        else if (objRptPref.lstColumn[iX].Condition.ToUpper() == "NOT EQUAL")
                                                        {
                                                            strOdWhere += "<>'" + objRptPref.lstColumn[iX].Value.Replace("'", "''") + "'";
                                                        }
                                                        else if (objRptPref.lstColumn[iX].Condition.ToUpper() == "LESSTHAN")
                                                        {
                                                            strOdWhere += "<'" + objRptPref.lstColumn[iX].Value.Replace("'", "''") + "'";
                                                        }
                                                        else if (objRptPref.lstColumn[iX].Condition.ToUpper() == "LESSTHAN OR EQUAL")
                                                        {
                                                            strOdWhere += "<='" + objRptPref.lstColumn[iX].Value.Replace("'", "''") + "'";
                                                        }
                                                        else if (objRptPref.lstColumn[iX].Condition.ToUpper() == "GREATERTHAN")
                                                        {
                                                            strOdWhere += ">'" + objRptPref.lstColumn[iX].Value.Replace("'", "''") + "'";
                                                        }
                                                        else if (objRptPref.lstColumn[iX].Condition.ToUpper() == "GREATERTHAN OR EQUAL")
                                                        {
                                                            strOdWhere += ">='" + objRptPref.lstColumn[iX].Value.Replace("'", "''") + "'";
                                                        }
                                                    }
                                                }
                                            }
                                            // The replacement runs for every column, even one with
                                            // no value. The placeholder is the column Name wrapped
                                            // in @, while the fragment uses the Column expression.
                                            strRptQuery = strRptQuery.Replace("@" + objRptPref.lstColumn[iX].Name + "@", strOdWhere);
                                        }
                                    }
                                }

                                // Only this exact text, spacing included, is rewritten. The
                                // request's TimeInterval replaces -10, or 0 when the request
                                // omitted it.
                                if (strRptQuery.Contains("SET @TimeInterval = -10"))
                                {
                                    strRptQuery = strRptQuery.Replace("SET @TimeInterval = -10", "SET @TimeInterval =" + TimeInterval.ToString());
                                }

                                // Dates are inserted as quoted text with quotes doubled. An
                                // omitted date becomes '' in the query.
                                if (strRptQuery.Contains("@FROMDATE@"))
                                {
                                    strRptQuery = strRptQuery.Replace("@FROMDATE@", "'" + fromDate.Replace("'", "''") + "'");
                                }

                                if (strRptQuery.Contains("@TODATE@"))
                                {
                                    strRptQuery = strRptQuery.Replace("@TODATE@", "'" + toDate.Replace("'", "''") + "'");
                                }

                                // Runs the fully substituted query against the company chosen
                                // above.
                                DataSet dsRPT = objGeneral.ExecuteQuery(strRptQuery, CompanyIndex);
                                if (dsRPT != null && dsRPT.Tables.Count > 0)
                                {
                                    // With two or more result tables, table 1 acts as a header
                                    // list and table 0 supplies the detail rows. Tables after the
                                    // second are not read.
                                    if (dsRPT.Tables.Count > 1)
                                    {
                                        IsGetTables = true;
                                        if (dsRPT.Tables[1].Columns.Count > 0 && dsRPT.Tables[1].Rows.Count > 0)
                                        {
                                            string rOWString = "";
                                            string[] rValues = null;
                                            DataTable dtSelRec = null;
                                            // Each header row is emitted as a Row element with
                                            // every header column. Then the detail rows that match
                                            // this header on shared columns ending in _ID are
                                            // collected. A header with Doc_ID=7, when table 0 also
                                            // has Doc_ID, gives the filter 1=1 AND Doc_ID='7'. If
                                            // no such shared column exists, 1=1 selects every
                                            // detail row.
                                            for (int iX = 0; iX < dsRPT.Tables[1].Rows.Count; iX++)
                                            {
                                                rOWString = "1=1";
                                                sbXML.Append("<Row>");
                                                for (int iY = 0; iY < dsRPT.Tables[1].Columns.Count; iY++)
                                                {
                                                    sbXML.Append("<" + ReplaceName(dsRPT.Tables[1].Columns[iY].ColumnName) + ">");
                                                    sbXML.Append(GetValidXml(dsRPT.Tables[1].Rows[iX][iY].ToString()));
                                                    sbXML.Append("</" + ReplaceName(dsRPT.Tables[1].Columns[iY].ColumnName) + ">");
                                                    if (dsRPT.Tables[1].Columns[iY].ColumnName.EndsWith("_ID") && dsRPT.Tables[0].Columns.Contains(dsRPT.Tables[1].Columns[iY].ColumnName))
                                                    {
                                                        rOWString += " AND " + dsRPT.Tables[1].Columns[iY].ColumnName + "='" + dsRPT.Tables[1].Rows[iX][iY].ToString() + "'";
                                                    }
                                                }

                                                // CopyToDataTable throws on an empty row set, so the
                                                // count check has to come before it.
                                                if (dsRPT.Tables[0].Select(rOWString).Count() > 0)
                                                {
                                                    dtSelRec = dsRPT.Tables[0].Select(rOWString).CopyToDataTable();
                                                    if (dtSelRec != null && dtSelRec.Rows.Count > 0)
                                                    {
                                                        for (int iY = 0; iY < dtSelRec.Rows.Count; iY++)
                                                        {
                                                            // Each matching detail row becomes an element named
                                                            // after ReportName, nested inside the header's Row.
                                                            sbXML.Append("<" + ReplaceName(strReportName) + ">");
                                                            for (int iZ = 0; iZ < dtSelRec.Columns.Count; iZ++)
                                                            {
                                                                // A cell containing ~ is split, and each non-empty
                                                                // piece becomes its own repeated element: "a~~b"
                                                                // gives <Col>a</Col><Col>b</Col>. A cell without ~
                                                                // becomes one element, even when it is empty.
                                                                if (dtSelRec.Rows[iY][iZ].ToString().Contains("~"))
                                                                {
                                                                    rValues = dtSelRec.Rows[iY][iZ].ToString().Split('~');
                                                                    for (int iA = 0; iA < rValues.Length; iA++)
                                                                    {
                                                                        if (!string.IsNullOrEmpty(rValues[iA]))
                                                                        {
                                                                            sbXML.Append("<" + ReplaceName(dtSelRec.Columns[iZ].ColumnName) + ">");
                                                                            sbXML.Append(GetValidXml(rValues[iA]));
                                                                            sbXML.Append("</" + ReplaceName(dtSelRec.Columns[iZ].ColumnName) + ">");
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sbXML.Append("<" + ReplaceName(dtSelRec.Columns[iZ].ColumnName) + ">");
                                                                    sbXML.Append(GetValidXml(dtSelRec.Rows[iY][iZ].ToString()));
                                                                    sbXML.Append("</" + ReplaceName(dtSelRec.Columns[iZ].ColumnName) + ">");
                                                                }
                                                            }
                                                            sbXML.Append("</" + ReplaceName(strReportName) + ">");
                                                        }
                                                    }
                                                }
                                                // Row is closed whether or not any detail rows
                                                // matched, so a header with no details still appears
                                                // with its own columns.
                                                sbXML.Append("</Row>");
                                            }
                                        }
                                    }
                                    else if (dsRPT.Tables[0].Columns.Count > 0 && dsRPT.Tables[0].Rows.Count > 0)
                                    {
                                        // With one result table, all rows go inside a single
                                        // element named after ReportName, each row as a Row with
                                        // one child per column. An empty table adds nothing.
                                        sbXML.Append("<" + ReplaceName(strReportName) + ">");
                                        for (int iX = 0; iX < dsRPT.Tables[0].Rows.Count; iX++)
                                        {
                                            sbXML.Append("<Row>");
                                            for (int iY = 0; iY < dsRPT.Tables[0].Columns.Count; iY++)
                                            {
                                                sbXML.Append("<" + ReplaceName(dsRPT.Tables[0].Columns[iY].ColumnName) + ">");
                                                sbXML.Append(GetValidXml(dsRPT.Tables[0].Rows[iX][iY].ToString()));
                                                sbXML.Append("</" + ReplaceName(dsRPT.Tables[0].Columns[iY].ColumnName) + ">");
                                            }
                                            sbXML.Append("</Row>");
                                        }
                                        sbXML.Append("</" + ReplaceName(strReportName) + ">");
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // -1 marks a request whose root element is not GetReport.
                    sbXML.Append(-1);
                }
            }
            catch (Exception ex)
            {
                // A missing DetailMessage setting reads as false. Content already appended before
                // the failure stays in the reply, followed by the stack trace or -1.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["DetailMessage"]))
                {
                    sbXML.Append(ex.StackTrace);
                }
                else
                {
                    sbXML.Append(-1);
                }
            }
            sbXML.Append("</ReportData>");
            msgList.Add("msg", sbXML.ToString());
            lstJsonMessages.Add(msgList);
            return Request.CreateResponse(HttpStatusCode.Created, lstJsonMessages);
        }

        /// <summary>
        /// Splits a range value on the word AND surrounded by whitespace, ignoring case, and turns
        /// both sides into quoted literals. Exactly two parts are required: "1 and 5" yields "'1'
        /// AND '5'". A value of "5" or "1 AND 2 AND 3" throws FormatException, which the catch in
        /// GetReportData turns into -1 or a stack trace.
        /// </summary>
        private static string ToBetweenRange(string value)
        {
            string[] parts = Regex.Split(value.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase);
            if (parts.Length != 2)
            {
                throw new FormatException("Invalid range value");
            }
            return ToSqlLiteral(parts[0]) + " AND " + ToSqlLiteral(parts[1]);
        }

        /// <summary>
        /// Trims the operand and strips one pair of enclosing single quotes, undoing the doubled
        /// quotes inside them. It then doubles every quote again and wraps the result. 'a''b'
        /// becomes a'b and then 'a''b'; unquoted x'y becomes 'x''y'. A lone ' is too short to strip
        /// and becomes ''''.
        /// </summary>
        private static string ToSqlLiteral(string operand)
        {
            string text = operand.Trim();
            if (text.Length >= 2 && text.StartsWith("'") && text.EndsWith("'"))
            {
                text = text.Substring(1, text.Length - 2).Replace("''", "'");
            }
            return "'" + text.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Copies the body's notification and data fields into a push payload addressed to a topic
        /// and posts it synchronously to the push service. The reply is plain text, with the
        /// service's response body on success.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SendNotifications([FromBody]clsMain objNotification)
        {
            try
            {
                Logger.DebugLog("SendNotifications", "Start", "");
                string servcerkey = objNotification.Serverkey;
                // The server key is logged only as **** or empty text, so the key itself does not
                // reach the debug log here.
                Logger.DebugLog("SendNotifications", "servcerkey", string.IsNullOrEmpty(servcerkey) ? "" : "****");
                clsNotificationJson objPushNotification = new clsNotificationJson();
                objPushNotification.notification = new clsNotification { notifTitle = objNotification.NotifTitle, notifMsg = objNotification.NotifMsg };
                objPushNotification.data = new clsData { dataTitle = objNotification.DataTitle, dataMsg = objNotification.DataMsg };
                // The target is written as /topics/ followed by DeviceID, so DeviceID is used as a
                // topic name.
                objPushNotification.to = "/topics/" + objNotification.DeviceID;
                Logger.DebugLog("SendNotifications", "to", "/topics/" + objNotification.DeviceID);

                var client = new HttpClient();
                // PushServiceAddress overrides the built-in default. Under standard URI
                // resolution, a base address without a trailing slash has its last segment
                // replaced by the relative path "send?" instead of extended by it.
                string bAddress = System.Configuration.ConfigurationManager.AppSettings["PushServiceAddress"] ?? "https://fcm.googleapis.com/fcm/";
                client.BaseAddress = new Uri(bAddress);
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // TryAddWithoutValidation passes the key unchanged as the whole Authorization
                // value, so the caller must supply any scheme prefix the service expects.
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", servcerkey);
                var pushNotification = new StringContent(JsonConvert.SerializeObject(objPushNotification), Encoding.UTF8, "application/json");
                string PostName = "send?";
                Logger.DebugLog("SendNotifications", "PostMethodNameStart", PostName);
                // Wait blocks the request thread until the post completes, and a transport failure
                // surfaces as an exception caught below.
                System.Threading.Tasks.Task<HttpResponseMessage> response = client.PostAsync(PostName, pushNotification);
                response.Wait();
                HttpResponseMessage result1 = response.Result;
                Logger.DebugLog("SendNotifications", "PostMethodNameEnd", PostName);
                // A non-success status still answers 200 OK, with a fixed failure message and
                // without the service's status or body.
                if (result1.IsSuccessStatusCode)
                {
                    Logger.DebugLog("SendNotifications", "PostMethodResultMsg", result1.Content.ReadAsStringAsync().Result.ToString());
                    Logger.DebugLog("SendNotifications", "End", "");
                    return Request.CreateResponse(HttpStatusCode.OK, "Notification sent successfully - MsgID : " + result1.Content.ReadAsStringAsync().Result.ToString());
                }
                return Request.CreateResponse(HttpStatusCode.OK, "Unable to send notification");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, without its stack trace, before the method
                // falls through.
                Logger.ErrorLog("SendNotifications Error: " + ex.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Always answers 200 OK with a one-row SecurityCode table. The code is empty whenever the
        /// preference, the dimension row or the alias gives nothing usable, or any step throws.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDeviceSecurityCode(int CompanyIndex)
        {
            DataTable dtresult = new DataTable("SecurityCode");
            dtresult.Columns.Add("SecurityCode");
            DataRow dr = dtresult.NewRow();
            // Session values are set before any query runs: user 1 and language 1 are fixed, and
            // the company comes from the query string.
            SessionManager.UserID = 1;
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.LanguageID = 1;
            int count, MobileSecurityDimensionIndex = 0;
            try
            {
                string SQl = "select isnull(value,'') value from ADM_GlobalPreferences where name in ('MobileDeviceDimension')"; ;
                DataSet ds = GetDataSet(SQl);
                // A result with no tables throws when Tables[0] is read, and the catch answers
                // with an empty code.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    if (Convert.ToString(ds.Tables[0].Rows[0]["value"]) != "")
                    {
                        // The preference value must be an integer, or Convert.ToInt32 throws. It
                        // becomes the numeric suffix of the COM_CC table that is queried, and the
                        // non-group node 1 of that table supplies the alias.
                        MobileSecurityDimensionIndex = Convert.ToInt32(ds.Tables[0].Rows[0]["value"]);
                        ReportLayout objReport = new ReportLayout();
                        DataSet ds1 = objReport.GetDataSet("SELECT ISNULL(ALIASNAME,'') SecurityCode from COM_CC" + MobileSecurityDimensionIndex + " WHERE ISGROUP=0 AND NODEID=1");
                        if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                        {
                             // The alias counts as unset when its lower-cased text contains
                             // "dimension - " plus the index minus 50000. Index 50006 gives count
                             // 6, so the alias "Dimension - 6" yields an empty code, while any
                             // other alias is returned unchanged.
                             count = MobileSecurityDimensionIndex - 50000;
                             if (!(Convert.ToString(ds1.Tables[0].Rows[0]["SecurityCode"]).ToLower().Contains("dimension - " + count.ToString())))
                             {
                                dr["SecurityCode"] = Convert.ToString(ds1.Tables[0].Rows[0]["SecurityCode"]);
                             }
                             else
                             {
                                dr["SecurityCode"] = "";
                             }                            
                        }
                        else
                        {
                            dr["SecurityCode"] = "";
                        }
                    }
                    else
                    {
                        dr["SecurityCode"] = "";
                    }
                }
                else
                {
                    dr["SecurityCode"] = "";
                }
                dtresult.Rows.Add(dr);
            }
            catch (Exception)
            {
                dr["SecurityCode"] = "";
                dtresult.Rows.Add(dr);
            }
            return Request.CreateResponse(HttpStatusCode.OK, dtresult);
        }
        /// <summary>
        /// Creates a user through spADM_SetUser for the role named in RNM. It answers Created with
        /// Msg and Type, where Type is the procedure's return value, -100 when the role is unknown
        /// or -350 on an exception.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveUser([FromBody]CostCenter CObj)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            int RoleId = 0;
            try
            {
                // Session values are fixed to admin user 1 and language 1 for the request's
                // company before any query. UserName is reused below as a procedure parameter.
                SessionManager.CompanyIndex = CObj.CID;
                SessionManager.UserID = 1;
                SessionManager.LanguageID = 1;
                SessionManager.UserName = "admin";
                // Single quotes in the role name are doubled, and the first matching role is used.
                // RoleId stays 0 when nothing matches, which leads to the -100 reply.
                string SQl = "select RoleID from ADM_PRoles where Name='" + Convert.ToString(CObj.RNM).Replace("'", "''") + "'";
                DataSet ds = GetDataSet(SQl);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    RoleId = Convert.ToInt32(ds.Tables[0].Rows[0]["RoleID"]);
                }
                if (RoleId > 0)
                {
                    // spADM_SetUser takes positional parameters, so the order and count of these
                    // Add calls must match the procedure's parameter list. Inserting or removing
                    // one shifts every later value into the wrong slot.
                    System.Collections.ArrayList alParameters = new System.Collections.ArrayList();
                    alParameters.Add(0);
                    alParameters.Add(RoleId);
                    // Spaces are removed from the user name and password. The cleaned user name is
                    // also the second argument to EncryptString, so the stored password depends on
                    // both cleaned strings. A null UNM or PWD throws here and ends in the -350
                    // reply.
                    alParameters.Add(CObj.UNM.Replace(" ", ""));
                    alParameters.Add(Util.EncryptString(CObj.PWD.Replace(" ", ""), CObj.UNM.Replace(" ", "")));
                    alParameters.Add(1);
                    alParameters.Add(1);

                    // Only Description is taken from the request, with quotes doubled. The other
                    // contact fields are sent empty, and the assignment list ends with a trailing
                    // comma.
                    string CC = "FirstName='',MiddleName='',LastName='',Address1='',Address2='',Address3='',City='',State='',Zip='',Country='',Phone1='',Phone2='',Fax='',Website='',Description='" + Convert.ToString(CObj.DESCP).Replace("'", "''") + "',Email1='',Email1Password='',Email2='',Email2Password='',";
                    alParameters.Add(CC);
                    alParameters.Add(CObj.CID.ToString());

                    string arry = "<XML></XML>";
                    alParameters.Add(arry);

                    // A fixed list of CostCenterId and FeatureTypeID pairs, sent unchanged for
                    // every user created through this action.
                    string arry1 = "<XML><Row  CostCenterId=\"3\" FeatureTypeID=\"1\"/><Row  CostCenterId=\"3\" FeatureTypeID=\"2\"/><Row  CostCenterId=\"3\" FeatureTypeID=\"3\"/><Row  CostCenterId=\"3\" FeatureTypeID=\"4\"/><Row  CostCenterId=\"3\" FeatureTypeID=\"5\"/><Row  CostCenterId=\"3\" FeatureTypeID=\"6\"/><Row  CostCenterId=\"3\" FeatureTypeID=\"7\"/><Row  CostCenterId=\"3\" FeatureTypeID=\"8\"/><Row  CostCenterId=\"3\" FeatureTypeID=\"9\"/><Row  CostCenterId=\"3\" FeatureTypeID=\"10\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"1\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"2\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"3\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"4\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"5\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"6\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"7\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"8\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"9\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"10\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"11\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"12\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"13\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"14\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"15\"/><Row  CostCenterId=\"2\" FeatureTypeID=\"16\"/></XML>";
                    alParameters.Add(arry1);
                    alParameters.Add("");
                    alParameters.Add(0);
                    alParameters.Add("");
                    alParameters.Add("");
                    alParameters.Add("");
                    alParameters.Add("");

                    // Location comes from the request, and the GUID below is newly generated on
                    // each call.
                    alParameters.Add(CObj.LOCID);
                    alParameters.Add(0);
                    alParameters.Add("admin");
                    alParameters.Add(Guid.NewGuid().ToString());
                    alParameters.Add(SessionManager.UserName);
                    alParameters.Add(1);
                    alParameters.Add(1);
                    alParameters.Add(1);

                    long retval;
                    General objGen = new General();
                    // Success is judged only by retval being greater than 0. Type echoes retval in
                    // both outcomes, so the caller can see the procedure's code.
                    string Result = objGen.Set(SessionManager.CompanyIndex, alParameters, "spADM_SetUser", out retval);

                    if (retval > 0)
                    {
                        dict.Add("Msg", "User Saved Successfully");
                        dict.Add("Type", retval.ToString());
                    }
                    else
                    {
                        dict.Add("Msg", "Unable to add the user");
                        dict.Add("Type", retval.ToString());
                    }
                }
                else
                {
                    dict.Add("Msg", "No Role exists, Please check the rolename");
                    dict.Add("Type", "-100");
                }
                return Request.CreateResponse(HttpStatusCode.Created, dict);
            }
            catch (Exception)
            {
                // Any exception, including a failed role lookup or a failed procedure call,
                // answers Created with the fixed -350 code and no error detail.
                dict.Add("Msg", "Error while saving.Try again");
                dict.Add("Type", "-350");
                return Request.CreateResponse(HttpStatusCode.Created, dict);
            }
        }
    }
}
