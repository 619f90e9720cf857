/*
 * Exposes suspend and report endpoints on the shared common controller. Each endpoint takes an XML
 * request string, runs it through GetRequest and parses it. Each returns status 201 Created with a
 * list holding one dictionary, whose "msg" entry is an XML fragment. The suspend endpoints check
 * an optional shared key and optional user credentials, then resolve the owner's UserID and the
 * voucher's document identity. They call one of two suspension stored procedures, chosen by
 * whether the voucher was found in the inventory or the accounting detail table. The report
 * endpoint loads a stored report definition, substitutes filters, a time interval and date bounds
 * into its SQL text, runs it and serialises the result tables as nested XML.
 */
using MelnoTor._0.Common;
using MelnoTor._0.Models;
using General = MelnoTor._0.Models.General;
using System.Web.Http;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Net;

using System.Configuration;
using Newtonsoft.Json.Linq;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null comes back as null. It adds no surrounding quotes, so callers
        /// write those themselves around the result.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Turns a range written as "low AND high" into two quoted, escaped SQL literals joined by
        /// AND, for use after BETWEEN or NOT BETWEEN. The separator needs whitespace on both sides
        /// and is matched in any case, so "10 and 20" becomes '10' AND '20'. The value must be
        /// non-null, since it is trimmed first.
        /// </summary>
        private static string BuildRangeLiteral(string value)
        {
            string[] parts = Regex.Split(value.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase);
            // Anything other than exactly one separator is rejected: "5" splits into one part and
            // "1 AND 2 AND 3" into three, and both throw a FormatException that GetReport's catch
            // turns into its error output.
            if (parts.Length != 2)
            {
                throw new FormatException("Invalid range value");
            }
            for (int p = 0; p < parts.Length; p++)
            {
                string bound = parts[p].Trim();
                // A bound already wrapped in single quotes is unwrapped and its doubled quotes
                // collapsed, so 'O''Brien' yields O'Brien before re-escaping and is not quoted
                // twice. The length check stops a lone quote character from counting as both the
                // opening and the closing quote.
                if (bound.Length >= 2 && bound.StartsWith("'") && bound.EndsWith("'"))
                {
                    bound = bound.Substring(1, bound.Length - 2).Replace("''", "'");
                }
                // Re-escaping after the unwrap doubles every inner quote exactly once, so both
                // quoted and bare input end up in the same '...' form.
                parts[p] = "'" + EscapeSqlLiteral(bound) + "'";
            }
            return parts[0] + " AND " + parts[1];
        }

        #region Suspend

        /// <summary>
        /// Suspends the document identified by a voucher number. DocRequest goes through GetRequest
        /// and must then parse as XML whose root element is SuspendDocument. Its children
        /// CompanyIndex, Owner, Password, VoucherNo, Remarks and Key supply the inputs, and other
        /// children are ignored. A repeated child overwrites the earlier one. Every outcome,
        /// including errors, is wrapped in a SuspendDocument element inside the msg entry.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SuspendDocument([FromBody]SaveDC sRequest)
        {
            // Each return path adds the msg key to dicTmp exactly once before returning. The early
            // returns leave before the final Add, which keeps the single Add on each path from
            // meeting a duplicate key.
            List<Dictionary<string, string>> lstReturnDictionary = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicTmp = new Dictionary<string, string>();


            StringBuilder sbReturn = new StringBuilder();
            string sRXml = "";

            // The opening tag is written first so that the authentication text and the outcome
            // both land inside it. The early-return paths build their own complete element instead
            // and drop this builder's content.
            sbReturn.Append("<SuspendDocument>");
            try
            {
                sRXml = sRequest.DocRequest;

                // The posted text is passed through GetRequest before LoadXml. A result that is
                // not well-formed XML throws and is reported by the catch below.
                sRXml = GetRequest(sRXml);


                XmlDocument Xd = new XmlDocument();
                Xd.LoadXml(sRXml);
                XmlNodeList nl;


                // Selecting from the document node matches only a root element named
                // SuspendDocument, so any other root gives an empty list and the -1 reply.
                nl = Xd.SelectNodes("SuspendDocument");
                if (nl != null && nl.Count > 0)
                {
                    int iDocID = 0; int iCompanyID = 0;
                    // Owner defaults to Admin when the request omits it, and the user lookup below
                    // maps that name to a fixed account. CompanyIndex, when omitted, leaves
                    // company 0 for every query.
                    string sOwner = "Admin"; string strResult = "";
                    string sVoucherNo = ""; string strRemarks = "";
                    string sPassword = ""; string sKey = "";
                    // A missing isAuthentic setting converts to false and skips the credential
                    // check. A value that is not a boolean string throws, which ends in the error
                    // reply.
                    bool bisAuthentic = Convert.ToBoolean(ConfigurationManager.AppSettings["isAuthentic"]);
                    // Convert.ToString on a string returns it unchanged, so an absent Secretkey
                    // setting stays null and switches the key check off. Any present setting
                    // switches it on; with an empty setting every request fails, because an empty
                    // Key is always refused.
                    string SecretKey = Convert.ToString(ConfigurationManager.AppSettings["Secretkey"]);
                    //Get Filter values from Xml

                    foreach (XmlNode node in nl)
                    {
                        for (int j = 0; j < node.ChildNodes.Count; j++)
                        {
                            if (node.ChildNodes[j].Name == "CompanyIndex")
                            {
                                // Convert.ToInt32 throws on empty or non-numeric text, so a
                                // CompanyIndex element with no number ends in the error reply
                                // rather than defaulting.
                                iCompanyID = Convert.ToInt32(node.ChildNodes[j].InnerText);
                            }
                            else if (node.ChildNodes[j].Name == "Owner")
                            {
                                sOwner = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "Password")
                            {
                                sPassword = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "VoucherNo")
                            {
                                sVoucherNo = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "Remarks")
                            {
                                strRemarks = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "Key")
                            {
                                sKey = node.ChildNodes[j].InnerText;
                            }
                        }
                    }
                    // The comparison is exact and case-sensitive, and an empty Key is refused
                    // before any comparison takes place.
                    if (SecretKey != null)
                    {
                        if (sKey.ToString() == "" || sKey.ToString() != SecretKey.ToString())
                        {
                            dicTmp.Add("msg", "<SuspendDocument>Please check the Authentication key</SuspendDocument>");
                            lstReturnDictionary.Add(dicTmp);
                            // Rejections also use status 201, so callers must read the msg text to
                            // tell that the request failed.
                            return Request.CreateResponse(HttpStatusCode.Created, lstReturnDictionary);
                        }
                    }
                    if (bisAuthentic)
                    {
                        // A failed login is recognised only by the text "Invalid Credentials"
                        // appearing in UserAuthentication's result. Any other result text is kept
                        // as the first content of the reply, ahead of the suspension outcome.
                        string UResult = UserAuthentication(sOwner, sPassword, false);
                        if (UResult.Contains("Invalid Credentials"))
                        {
                            dicTmp.Add("msg", "<SuspendDocument>" + UResult + "</SuspendDocument>");
                            lstReturnDictionary.Add(dicTmp);
                            return Request.CreateResponse(HttpStatusCode.Created, lstReturnDictionary);
                        }
                        else
                        {
                            sbReturn.Append(UResult);
                        }
                    }

                    string strUser = "";
                    // ToUpper makes the match case-insensitive, so admin, Admin and ADMIN all look
                    // up the same fixed account in ADM_UserRoleMap. Any other owner is looked up
                    // under its own name.
                    if (sOwner.ToUpper() == "ADMIN")
                    {
                        strUser = "PactUser";
                    }
                    else
                    {
                        strUser = sOwner;
                    }
                    // Only the first matching row's UserID is used. No matching row means the
                    // owner is unknown, and the reply becomes Wrong Owner without touching the
                    // voucher.
                    DataSet dataset = new General().ExecuteQuery("select * from ADM_UserRoleMap with(nolock) where username='" + EscapeSqlLiteral(strUser) + "'", iCompanyID);

                    if (dataset != null && dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0)
                    {
                        // iRefDetails is always 1 and Manual always empty for these calls.
                        // iRowNumber starts at -1, so the reply falls back to 0 unless the
                        // procedure reports a positive row number.
                        int iRefDetails = 1;
                        int iCostCenterID = 0; int iIsInventory = 1;
                        long iRowNumber = -1; string DocPrefix = "";
                        string DocNuber = "";
                        string Manual = "";
                        int iUserID = Convert.ToInt32(dataset.Tables[0].Rows[0]["UserID"]);
                        // Looks the voucher up in both detail tables and tags each row with
                        // IsInventory 1 for the inventory table or 0 for the accounting table.
                        // Accounting rows with DocID 0 are excluded. UNION also drops duplicate
                        // rows, and only the first row returned is used below.
                        string strJoinQuery = @"SELECT CostCenterID,DocID,DocPrefix,DocNumber,1 IsInventory FROM INV_DocDetails WITH(NOLOCK) WHERE VoucherNo='" + EscapeSqlLiteral(sVoucherNo) + @"'
                                            UNION 
                                            SELECT CostCenterID,DocID,DocPrefix,DocNumber,0 IsInventory FROM ACC_DocDetails WITH(NOLOCK) WHERE VoucherNo='" + EscapeSqlLiteral(sVoucherNo) + @"' AND DocID<>0";
                        DataSet datasetcc = new General().ExecuteQuery(strJoinQuery, iCompanyID);
                        if (datasetcc != null && datasetcc.Tables.Count > 0 && datasetcc.Tables[0].Rows.Count > 0)
                        {
                            // Each column is read through ToString and then parsed, so a NULL
                            // CostCenterID, DocID or IsInventory would throw here and end in the
                            // error reply.
                            iCostCenterID = Convert.ToInt32(datasetcc.Tables[0].Rows[0]["CostCenterID"].ToString());
                            iDocID = Convert.ToInt32(datasetcc.Tables[0].Rows[0]["DocID"].ToString());
                            DocPrefix = datasetcc.Tables[0].Rows[0]["DocPrefix"].ToString();
                            DocNuber = datasetcc.Tables[0].Rows[0]["DocNumber"].ToString();
                            iIsInventory = Convert.ToInt32(datasetcc.Tables[0].Rows[0]["IsInventory"].ToString());
                            ArrayList alParameters = new ArrayList();
                            // The flag picks the stored procedure: 1 goes to
                            // spDOC_SuspendInvDocument and 0 goes to spDOC_SuspendAccDocument.
                            // Both branches add the same nine values in the same order. The list
                            // holds bare values with no names, so reordering them changes what Set
                            // receives in each position.
                            if (iIsInventory == 1)
                            {
                                alParameters.Add(iCostCenterID);
                                alParameters.Add(iDocID);
                                alParameters.Add(DocPrefix);
                                alParameters.Add(DocNuber);
                                alParameters.Add(strRemarks);
                                alParameters.Add(Manual);
                                alParameters.Add(iUserID);
                                alParameters.Add(sOwner);
                                alParameters.Add(iRefDetails);
                                // Set returns text from the procedure and reports a row number
                                // through the out parameter. That number decides below whether the
                                // text is sent back.
                                strResult = new General().Set(iCompanyID, alParameters, "spDOC_SuspendInvDocument", out iRowNumber);
                            }
                            else if (iIsInventory == 0)
                            {
                                alParameters.Add(iCostCenterID);
                                alParameters.Add(iDocID);
                                alParameters.Add(DocPrefix);
                                alParameters.Add(DocNuber);
                                alParameters.Add(strRemarks);
                                alParameters.Add(Manual);
                                alParameters.Add(iUserID);
                                alParameters.Add(sOwner);
                                alParameters.Add(iRefDetails);                                
                                strResult = new General().Set(iCompanyID, alParameters, "spDOC_SuspendAccDocument", out iRowNumber);
                            }


                            // A positive row number echoes the procedure's text. Zero, or the
                            // untouched -1, writes a bare 0 inside the element.
                            if (iRowNumber > 0)
                            {
                                sbReturn.Append(strResult);
                            }
                            else
                            {
                                sbReturn.Append(0);
                            }
                        }
                        else
                        {
                            // No row in either detail table matched the voucher number.
                            sbReturn.Append("Wrong VoucherNo");
                        }
                    }
                    else
                    {
                        sbReturn.Append("Wrong Owner");
                    }

                }
                else
                {
                    // Reached when the parsed XML has no SuspendDocument root.
                    sbReturn.Append("-1");
                }
            }
            catch (Exception ex)
            {
                // When DetailMessage is true, the stack trace is written into the reply without
                // the exception message. Otherwise, including when the setting is absent, the
                // fixed -1 is written. Output appended before the exception stays in front of it.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["DetailMessage"]))
                {
                    sbReturn.Append(ex.StackTrace);
                }
                else
                {
                    sbReturn.Append(-1);
                }
            }
            // The closing tag is added on every path that reaches this point, so the reply is one
            // SuspendDocument element holding any authentication text followed by the outcome.
            sbReturn.Append("</SuspendDocument>");

            dicTmp.Add("msg", sbReturn.ToString());
            lstReturnDictionary.Add(dicTmp);
            return Request.CreateResponse(HttpStatusCode.Created, lstReturnDictionary);
        }

        #region GetSuspendDocument

        /// <summary>
        /// Runs the same suspension as SuspendDocument, including the call to a suspension stored
        /// procedure. It reads the raw request string as a simple parameter of a GET instead of
        /// from a posted body. The XML format, checks and replies are identical, so a change in one
        /// method needs the same change in the other.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SuspendDocumentData(string sRequest)
        {
            List<Dictionary<string, string>> lstReturnDictionary = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicTmp = new Dictionary<string, string>();


            StringBuilder sbReturn = new StringBuilder();
            string sRXml = "";

            sbReturn.Append("<SuspendDocument>");
            try
            {
                // The parameter value goes through GetRequest and LoadXml exactly as DocRequest
                // does in the POST variant, with any parse failure reported by the catch.
                sRXml = sRequest;

                sRXml = GetRequest(sRXml);


                XmlDocument Xd = new XmlDocument();
                Xd.LoadXml(sRXml);
                XmlNodeList nl;


                // As in the POST variant, only a root element named SuspendDocument is processed;
                // any other root gives -1.
                nl = Xd.SelectNodes("SuspendDocument");
                if (nl != null && nl.Count > 0)
                {
                    int iDocID = 0; int iCompanyID = 0;
                    string sOwner = "Admin"; string strResult = "";
                    string sVoucherNo = ""; string strRemarks = "";
                    string sPassword = ""; string sKey = "";
                    bool bisAuthentic = Convert.ToBoolean(ConfigurationManager.AppSettings["isAuthentic"]);
                    string SecretKey = Convert.ToString(ConfigurationManager.AppSettings["Secretkey"]);
                    //Get Filter values from Xml

                    foreach (XmlNode node in nl)
                    {
                        for (int j = 0; j < node.ChildNodes.Count; j++)
                        {
                            if (node.ChildNodes[j].Name == "CompanyIndex")
                            {
                                iCompanyID = Convert.ToInt32(node.ChildNodes[j].InnerText);
                            }
                            else if (node.ChildNodes[j].Name == "Owner")
                            {
                                sOwner = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "Password")
                            {
                                sPassword = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "VoucherNo")
                            {
                                sVoucherNo = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "Remarks")
                            {
                                strRemarks = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "Key")
                            {
                                sKey = node.ChildNodes[j].InnerText;
                            }
                        }
                    }
                    // The same key rule as the POST variant applies: an absent Secretkey setting
                    // disables it, while an empty or mismatched Key returns the fixed rejection
                    // element at once.
                    if (SecretKey != null)
                    {
                        if (sKey.ToString() == "" || sKey.ToString() != SecretKey.ToString())
                        {
                            dicTmp.Add("msg", "<SuspendDocument>Please check the Authentication key</SuspendDocument>");
                            lstReturnDictionary.Add(dicTmp);
                            return Request.CreateResponse(HttpStatusCode.Created, lstReturnDictionary);
                        }
                    }
                    if (bisAuthentic)
                    {
                        string UResult = UserAuthentication(sOwner, sPassword, false);
                        // Failure is again detected only by the "Invalid Credentials" text; any
                        // other result is written ahead of the outcome.
                        if (UResult.Contains("Invalid Credentials"))
                        {
                            dicTmp.Add("msg", "<SuspendDocument>" + UResult + "</SuspendDocument>");
                            lstReturnDictionary.Add(dicTmp);
                            return Request.CreateResponse(HttpStatusCode.Created, lstReturnDictionary);
                        }
                        else
                        {
                            sbReturn.Append(UResult);
                        }
                    }

                    string strUser = "";
                    // Case-insensitive Admin maps to the same fixed account used by the POST
                    // variant.
                    if (sOwner.ToUpper() == "ADMIN")
                    {
                        strUser = "PactUser";
                    }
                    else
                    {
                        strUser = sOwner;
                    }
                    DataSet dataset = new General().ExecuteQuery("select * from ADM_UserRoleMap with(nolock) where username='" + EscapeSqlLiteral(strUser) + "'", iCompanyID);

                    if (dataset != null && dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0)
                    {
                        int iRefDetails = 1;
                        int iCostCenterID = 0; int iIsInventory = 1;
                        long iRowNumber = -1; string DocPrefix = "";
                        string DocNuber = "";
                        string Manual = "";
                        int iUserID = Convert.ToInt32(dataset.Tables[0].Rows[0]["UserID"]);
                        // The voucher is resolved from the same two-table UNION. The inventory or
                        // accounting flag in the first returned row selects the procedure below.
                        string strJoinQuery = @"SELECT CostCenterID,DocID,DocPrefix,DocNumber,1 IsInventory FROM INV_DocDetails WITH(NOLOCK) WHERE VoucherNo='" + EscapeSqlLiteral(sVoucherNo) + @"'
                                            UNION 
                                            SELECT CostCenterID,DocID,DocPrefix,DocNumber,0 IsInventory FROM ACC_DocDetails WITH(NOLOCK) WHERE VoucherNo='" + EscapeSqlLiteral(sVoucherNo) + @"' AND DocID<>0";
                        DataSet datasetcc = new General().ExecuteQuery(strJoinQuery, iCompanyID);
                        if (datasetcc != null && datasetcc.Tables.Count > 0 && datasetcc.Tables[0].Rows.Count > 0)
                        {
                            iCostCenterID = Convert.ToInt32(datasetcc.Tables[0].Rows[0]["CostCenterID"].ToString());
                            iDocID = Convert.ToInt32(datasetcc.Tables[0].Rows[0]["DocID"].ToString());
                            DocPrefix = datasetcc.Tables[0].Rows[0]["DocPrefix"].ToString();
                            DocNuber = datasetcc.Tables[0].Rows[0]["DocNumber"].ToString();
                            iIsInventory = Convert.ToInt32(datasetcc.Tables[0].Rows[0]["IsInventory"].ToString());
                            ArrayList alParameters = new ArrayList();
                            // The nine parameters keep the same order as in SuspendDocument for
                            // both procedures.
                            if (iIsInventory == 1)
                            {
                                alParameters.Add(iCostCenterID);
                                alParameters.Add(iDocID);
                                alParameters.Add(DocPrefix);
                                alParameters.Add(DocNuber);
                                alParameters.Add(strRemarks);
                                alParameters.Add(Manual);
                                alParameters.Add(iUserID);
                                alParameters.Add(sOwner);
                                alParameters.Add(iRefDetails);
                                strResult = new General().Set(iCompanyID, alParameters, "spDOC_SuspendInvDocument", out iRowNumber);
                            }
                            else if (iIsInventory == 0)
                            {
                                alParameters.Add(iCostCenterID);
                                alParameters.Add(iDocID);
                                alParameters.Add(DocPrefix);
                                alParameters.Add(DocNuber);
                                alParameters.Add(strRemarks);
                                alParameters.Add(Manual);
                                alParameters.Add(iUserID);
                                alParameters.Add(sOwner);
                                alParameters.Add(iRefDetails);
                                strResult = new General().Set(iCompanyID, alParameters, "spDOC_SuspendAccDocument", out iRowNumber);
                            }


                            // A positive row number returns the procedure's text; otherwise 0 is
                            // returned.
                            if (iRowNumber > 0)
                            {
                                sbReturn.Append(strResult);
                            }
                            else
                            {
                                sbReturn.Append(0);
                            }
                        }
                        else
                        {
                            sbReturn.Append("Wrong VoucherNo");
                        }
                    }
                    else
                    {
                        sbReturn.Append("Wrong Owner");
                    }

                }
                else
                {
                    sbReturn.Append("-1");
                }
            }
            catch (Exception ex)
            {
                // The error reply follows the same rule as the POST variant: the stack trace when
                // DetailMessage is true, otherwise -1.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["DetailMessage"]))
                {
                    sbReturn.Append(ex.StackTrace);
                }
                else
                {
                    sbReturn.Append(-1);
                }
            }
            sbReturn.Append("</SuspendDocument>");

            dicTmp.Add("msg", sbReturn.ToString());
            lstReturnDictionary.Add(dicTmp);
            return Request.CreateResponse(HttpStatusCode.Created, lstReturnDictionary);
        }

        #endregion

        #endregion

        #region Reports

        /// <summary>
        /// Runs a stored report and returns its rows as XML inside a ReportData element. RptRequest
        /// goes through GetRequest and must parse with a GetReport root. Its children pick the
        /// report by ReportID or ReportName, supply filter values, a time interval and
        /// FROMDATE/TODATE bounds, and carry the same Key and credentials as the suspend calls. The
        /// stored SQL text is edited by string replacement and then executed.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetReport([FromBody]ReportDC rRequest)
        {
            List<Dictionary<string, string>> lstReturnDictionary = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicTmp = new Dictionary<string, string>();


            StringBuilder sbReturn = new StringBuilder();
            bool IsNoRecord = false;
            string sReqXml = "";

            sbReturn.Append("<ReportData>");
            try
            {
                sReqXml = rRequest.RptRequest;

                sReqXml = GetRequest(sReqXml);

                XmlDocument Xd = new XmlDocument();
                Xd.LoadXml(sReqXml);
                XmlNodeList nl;


                // Only a root element named GetReport is accepted; any other root gives -1.
                nl = Xd.SelectNodes("GetReport");
                if (nl != null && nl.Count > 0)
                {
                    // The company starts from the CompanyID app setting and is replaced only if
                    // the request has CompanyIndex. A missing setting converts to 0.
                    int iRptID = 0; int iCompanyID = Convert.ToInt32(ConfigurationManager.AppSettings["CompanyID"]);
                    string FilterXML = ""; string sRptName = "";
                    string sOwner = "Admin"; string sPassword = "";
                    string fromdate = ""; string todate = ""; string sKey = "";
                    // TimeInterval defaults to 0, which is the value the query's interval line
                    // receives when the request omits it.
                    float fTimeInterval = 0;
                    //Get Filter values from Xml
                    bool bisAuthentic = Convert.ToBoolean(ConfigurationManager.AppSettings["isAuthentic"]);
                    string SecretKey = Convert.ToString(ConfigurationManager.AppSettings["Secretkey"]);

                    foreach (XmlNode node in nl)
                    {
                        for (int j = 0; j < node.ChildNodes.Count; j++)
                        {
                            if (node.ChildNodes[j].Name == "Owner")
                            {
                                sOwner = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "Password")
                            {
                                sPassword = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "ReportID")
                            {
                                iRptID = Convert.ToInt32(node.ChildNodes[j].InnerText);
                            }
                            else if (node.ChildNodes[j].Name == "ReportName")
                            {
                                sRptName = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "CompanyIndex")
                            {
                                iCompanyID = Convert.ToInt32(node.ChildNodes[j].InnerText);
                            }
                            else if (node.ChildNodes[j].Name == "Filters")
                            {
                                // Filters is kept as outer XML, wrapper element included, because
                                // it is reparsed later with Filters as the root.
                                FilterXML = node.ChildNodes[j].OuterXml;
                            }
                            else if (node.ChildNodes[j].Name == "TimeInterval")
                            {
                                fTimeInterval = (float)Convert.ToDouble(node.ChildNodes[j].InnerText);
                            }
                            else if (node.ChildNodes[j].Name == "FROMDATE")
                            {
                                fromdate = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "TODATE")
                            {
                                todate = node.ChildNodes[j].InnerText;
                            }
                            else if (node.ChildNodes[j].Name == "Key")
                            {
                                sKey = node.ChildNodes[j].InnerText;
                            }
                        }
                    }  
                    if (SecretKey != null)
                    {
                        if (sKey.ToString() == "" || sKey.ToString() != SecretKey.ToString())
                        {
                            // Rejection messages use a GetReport element, while normal and error
                            // replies use ReportData.
                            dicTmp.Add("msg", "<GetReport>Please check the Authentication key</GetReport>");
                            lstReturnDictionary.Add(dicTmp);
                            return Request.CreateResponse(HttpStatusCode.Created, lstReturnDictionary);
                        }
                    }
                    if (bisAuthentic)
                    {
                        string UResult = UserAuthentication(sOwner, sPassword, false);
                        if (UResult.Contains("Invalid Credentials"))
                        {
                            dicTmp.Add("msg", "<GetReport>"+UResult+"</GetReport>");
                            lstReturnDictionary.Add(dicTmp);
                            return Request.CreateResponse(HttpStatusCode.Created, lstReturnDictionary);
                        }
                        else
                        {
                            sbReturn.Append(UResult);
                        }
                    }
                    //START of Existence of Rosre Call
                    if ((iRptID != 0) || (sRptName != ""))
                    {
                        //Report Definition for RptID or Rrpt name
                        DataSet ds = new General().ExecuteQuery("select * from ADM_DalranoUReports with(nolock) where ReportID=" + iRptID + " or ReportName='" + EscapeSqlLiteral(sRptName) + "'", iCompanyID);
                        // The definition is found by ReportID or ReportName joined with OR. When
                        // only a name is given, a report with ID 0 also matches. Only the first
                        // row is used. When neither ID nor name is sent, nothing runs and the
                        // reply holds only any authentication text.
                        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            // An empty Query column means no report is run, and ReportData comes
                            // back empty apart from any authentication text.
                            string RptQuery = ds.Tables[0].Rows[0]["Query"].ToString();
                            if (RptQuery != "")
                            {

                                // CustomPreferences is handed to RepPreferences to build the
                                // filter entries, and ReportDefnXML supplies each entry's
                                // Condition. With no preferences, the query runs with only the
                                // interval and date substitutions.
                                string RptPreferences = ds.Tables[0].Rows[0]["CustomPreferences"].ToString();
                                string RptDefXML = ds.Tables[0].Rows[0]["ReportDefnXML"].ToString();

                                DataSet dsTmp;
                                #region Parsing The Preferences
                                if (RptPreferences != "")
                                {
                                    string sCondition = "";
                                    // rp is indexed by filter name as rp[name] and by a leading 0
                                    // and an ID as rp[0, id]. Its entries expose Name, Column,
                                    // MapField, CostCenterID, Condition and Value. Filling Value
                                    // here decides which placeholders later receive a clause.
                                    RepPreferences rp = new RepPreferences(RptPreferences);
                                    if (FilterXML != "")
                                    {
                                        XmlDocument xmlreqDoc = new XmlDocument();
                                        xmlreqDoc.LoadXml(FilterXML);
                                        XmlNodeList xmlreqnodes = xmlreqDoc.SelectNodes("Filters");
                                        if (xmlreqnodes != null && xmlreqnodes.Count > 0)
                                        {
                                            foreach (XmlNode xmlfreqnode in xmlreqnodes)
                                            {
                                                for (int j = 0; j < xmlfreqnode.ChildNodes.Count; j++)
                                                {
                                                    // Each child of Filters is matched to an entry by
                                                    // its element name. An entry whose MapField starts
                                                    // with CC_ keeps the whole child element as XML,
                                                    // because its Row list is parsed later. All other
                                                    // entries keep just the text.
                                                    if (rp[xmlfreqnode.ChildNodes[j].Name].MapField != "")
                                                    {
                                                        if (rp[xmlfreqnode.ChildNodes[j].Name].MapField.StartsWith("CC_"))
                                                        {
                                                            rp[xmlfreqnode.ChildNodes[j].Name].Value = xmlfreqnode.ChildNodes[j].OuterXml;
                                                        }
                                                        else
                                                        {
                                                            rp[xmlfreqnode.ChildNodes[j].Name].Value = xmlfreqnode.ChildNodes[j].InnerText;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        rp[xmlfreqnode.ChildNodes[j].Name].Value = xmlfreqnode.ChildNodes[j].InnerText;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (rp != null && rp.lstColumn.Count > 0)
                                    {
                                        #region Build Condition

                                        // Conditions come from the definition's FilterDef nodes.
                                        // The ID text of each node picks an entry through rp[0,
                                        // id], and its Condition text becomes that entry's
                                        // comparison word, such as EQUAL or BETWEEN.
                                        if (RptDefXML != "")
                                        {
                                            XmlDocument xmlNodeDoc = new XmlDocument();
                                            xmlNodeDoc.LoadXml(RptDefXML);
                                            XmlNodeList xmldefnodes = xmlNodeDoc.SelectNodes("EvteTroRpts/Filters/PreDataFetch/FieldFilter/FilterDef");
                                            if (xmldefnodes != null && xmldefnodes.Count > 0)
                                            {
                                                foreach (XmlNode xmlreportnode in xmldefnodes)
                                                {
                                                    for (int j = 0; j < rp.lstColumn.Count; j++)
                                                    {
                                                        rp[0, xmlreportnode.SelectSingleNode("ID").InnerText].Condition = xmlreportnode.SelectSingleNode("Condition").InnerText;
                                                    }
                                                }
                                            }
                                        }

                                        string Combine = "";
                                        string CostCenter = "";
                                        string CCCode = "";
                                        string CCName = "";
                                        string CCID = "";
                                        // Every entry is visited, including those with no value.
                                        // An entry with an empty Value replaces its @Name@
                                        // placeholder with an empty string, which drops that
                                        // filter from the query.
                                        for (int i = 0; i < rp.lstColumn.Count; i++)
                                        {
                                            sCondition = "";
                                            if (rp.lstColumn[i].Value != "")
                                            {
                                                // The clause is built from the entry's Column, while
                                                // Name only locates the placeholder. For Name
                                                // Region, Column R.Code, Condition EQUAL and Value
                                                // North, @Region@ becomes " AND R.Code='North'".
                                                sCondition = " AND " + rp.lstColumn[i].Column;

                                                if (rp.lstColumn[i].MapField != "")
                                                {
                                                    // Entries whose MapField starts with CC_ ignore
                                                    // Condition and always become an IN list of resolved
                                                    // IDs.
                                                    if (rp.lstColumn[i].MapField.StartsWith("CC_"))
                                                    {
                                                        CCID = "";
                                                        CostCenter = rp.lstColumn[i].Value;

                                                        XmlDocument xmlDoc = new XmlDocument();
                                                        xmlDoc.LoadXml(CostCenter);
                                                        // The value is the Filters child saved earlier, so
                                                        // its root element is the entry's Name. Each of its
                                                        // Row children may carry Code and Name elements.
                                                        XmlNodeList xmlnodes = xmlDoc.SelectNodes(rp.lstColumn[i].Name + "/Row");
                                                        if (xmlnodes != null && xmlnodes.Count > 0)
                                                        {
                                                            foreach (XmlNode xmlnode in xmlnodes)
                                                            {
                                                                for (int j = 0; j < xmlnode.ChildNodes.Count; j++)
                                                                {
                                                                    if (xmlnode.ChildNodes[j].Name == "Code")
                                                                    {
                                                                        CCCode = xmlnode.ChildNodes[j].InnerText;
                                                                    }
                                                                    else if (xmlnode.ChildNodes[j].Name == "Name")
                                                                    {
                                                                        CCName = xmlnode.ChildNodes[j].InnerText;
                                                                    }
                                                                }
                                                                // GetID resolves each row's Code and Name within the
                                                                // entry's CostCenterID for this company. Its result
                                                                // is turned into text, and each non-empty result is
                                                                // collected with a trailing comma. CCCode and CCName
                                                                // are cleared after every row, so a row missing one
                                                                // of them does not reuse the previous row's value.
                                                                Combine = GetID(CCCode, CCName, Convert.ToInt32(rp.lstColumn[i].CostCenterID), iCompanyID, "").ToString();
                                                                CCCode = CCName = "";
                                                                if (Combine != "")
                                                                {
                                                                    CCID += Combine + ",";
                                                                }
                                                            }
                                                        }

                                                        if (CCID != "")
                                                        {
                                                            // The trailing comma is trimmed, so IDs 5 and 9 give
                                                            // " AND col IN (5,9) ". If no row resolved to an ID,
                                                            // the whole clause is dropped instead of producing
                                                            // an empty IN list.
                                                            sCondition += " IN (" + CCID.TrimEnd(new char[] { ',' }) + ") ";

                                                        }
                                                        else
                                                        {
                                                            sCondition = "";
                                                        }
                                                    }
                                                    else if (rp.lstColumn[i].Condition.ToUpper() == "EQUAL")
                                                    {
                                                        // The comparison branches compare against a quoted,
                                                        // escaped string literal. Condition is matched
                                                        // case-insensitively through ToUpper.
                                                        sCondition += "='" + EscapeSqlLiteral(rp.lstColumn[i].Value) + "'";
                                                    }
                                                    else if (rp.lstColumn[i].Condition.ToUpper() == "BETWEEN")
                                                    {
                                                        // BETWEEN expects a Value of the form "low AND
                                                        // high". BuildRangeLiteral quotes both bounds, so
                                                        // "10 AND 20" gives " BETWEEN '10' AND '20'", and a
                                                        // malformed range throws into the catch.
                                                        sCondition += " BETWEEN " + BuildRangeLiteral(rp.lstColumn[i].Value) + "";
                                                    }
                                                    else if (rp.lstColumn[i].Condition.ToUpper() == "NOT BETWEEN")
                                                    {
                                                        // NOT BETWEEN uses the same range rule, so "10 AND
                                                        // 20" gives " NOT BETWEEN '10' AND '20'".
                                                        sCondition += " NOT BETWEEN " + BuildRangeLiteral(rp.lstColumn[i].Value) + "";
                                                    }
                                                    else if (rp.lstColumn[i].Condition.ToUpper() == "NOT EQUAL")
                                                    {
                                                        sCondition += "<>'" + EscapeSqlLiteral(rp.lstColumn[i].Value) + "'";
                                                    }
                                                    else if (rp.lstColumn[i].Condition.ToUpper() == "LESSTHAN")
                                                    {
                                                        sCondition += "<'" + EscapeSqlLiteral(rp.lstColumn[i].Value) + "'";
                                                    }
                                                    else if (rp.lstColumn[i].Condition.ToUpper() == "LESSTHAN OR EQUAL")
                                                    {
                                                        sCondition += "<='" + EscapeSqlLiteral(rp.lstColumn[i].Value) + "'";
                                                    }
                                                    else if (rp.lstColumn[i].Condition.ToUpper() == "GREATERTHAN")
                                                    {
                                                        sCondition += ">'" + EscapeSqlLiteral(rp.lstColumn[i].Value) + "'";
                                                    }
                                                    else if (rp.lstColumn[i].Condition.ToUpper() == "GREATERTHAN OR EQUAL")
                                                    {
                                                        sCondition += ">='" + EscapeSqlLiteral(rp.lstColumn[i].Value) + "'";
                                                    }
                                                }

                                            }
                                            // Placeholders are matched literally as @Name@, and
                                            // every occurrence is replaced, so the same filter can
                                            // appear several times in the query.
                                            RptQuery = RptQuery.Replace("@" + rp.lstColumn[i].Name + "@", sCondition);
                                        }
                                        #endregion

                                    }
                                }
                                #endregion

                                // The interval is substituted only where the query contains
                                // exactly this text, spacing included. For TimeInterval 3, the
                                // line becomes "SET @TimeInterval =3".
                                if (RptQuery.Contains("SET @TimeInterval = -10"))
                                {
                                    RptQuery = RptQuery.Replace("SET @TimeInterval = -10", "SET @TimeInterval =" + fTimeInterval.ToString());
                                }
                                if (RptQuery.Contains("@FROMDATE@"))
                                {
                                    // Dates are inserted as quoted, escaped text without any
                                    // format check. An omitted FROMDATE or TODATE becomes the
                                    // empty literal ''.
                                    RptQuery = RptQuery.Replace("@FROMDATE@", "'" + EscapeSqlLiteral(fromdate) + "'");
                                }
                                if (RptQuery.Contains("@TODATE@"))
                                {
                                    RptQuery = RptQuery.Replace("@TODATE@", "'" + EscapeSqlLiteral(todate) + "'");
                                }

                                // The finished text runs in the chosen company. The shape of its
                                // result decides the XML layout: two or more tables give a nested
                                // outer and detail layout, and exactly one table gives a flat
                                // list.
                                dsTmp = new General().ExecuteQuery(RptQuery, iCompanyID);
                                if (dsTmp != null && dsTmp.Tables.Count > 0)
                                {
                                    if (dsTmp.Tables.Count > 1)
                                    {
                                        IsNoRecord = true;
                                        // In the nested layout, the second table drives the outer
                                        // Row elements and the first table supplies the detail
                                        // rows. Tables after the second are ignored, and an empty
                                        // second table writes nothing.
                                        if (dsTmp.Tables[1].Columns.Count > 0 && dsTmp.Tables[1].Rows.Count > 0)
                                        {
                                            //Build Xml: at row count
                                            string sCondition = "";
                                            string[] sSplit = null;

                                            DataTable dtTmp = null;
                                            for (int i = 0; i < dsTmp.Tables[1].Rows.Count; i++)
                                            {
                                                // Starting from 1=1 lets each linking column be
                                                // appended with AND. An outer row with no linking
                                                // columns matches every detail row.
                                                sCondition = "1=1";
                                                sbReturn.Append("<Row>");
                                                for (int j = 0; j < dsTmp.Tables[1].Columns.Count; j++)
                                                {
                                                    sbReturn.Append("<" + ReplaceName(dsTmp.Tables[1].Columns[j].ColumnName) + ">");
                                                    sbReturn.Append(GetValidXml(dsTmp.Tables[1].Rows[i][j].ToString()));
                                                    sbReturn.Append("</" + ReplaceName(dsTmp.Tables[1].Columns[j].ColumnName) + ">");
                                                    // A column links outer and detail rows when its name
                                                    // ends in _ID and the detail table has a column of
                                                    // the same name. For example, Branch_ID 3 makes the
                                                    // DataTable.Select filter "1=1 AND Branch_ID='3'".
                                                    if (dsTmp.Tables[1].Columns[j].ColumnName.EndsWith("_ID") && dsTmp.Tables[0].Columns.Contains(dsTmp.Tables[1].Columns[j].ColumnName))
                                                    {
                                                        sCondition = sCondition + " AND " + dsTmp.Tables[1].Columns[j].ColumnName
                                                            + "='" + dsTmp.Tables[1].Rows[i][j].ToString() + "'";
                                                    }
                                                }

                                                // The count is checked first because CopyToDataTable
                                                // throws on an empty set of rows. An outer row with
                                                // no matching details still gets its Row element
                                                // holding only its own columns.
                                                if (dsTmp.Tables[0].Select(sCondition).Count() > 0)
                                                {
                                                    dtTmp = dsTmp.Tables[0].Select(sCondition).CopyToDataTable();
                                                    if (dtTmp != null && dtTmp.Rows.Count > 0)
                                                    {
                                                        for (int k = 0; k < dtTmp.Rows.Count; k++)
                                                        {
                                                            // Each matching detail row is wrapped in an element
                                                            // named from sRptName through ReplaceName and nested
                                                            // inside the outer Row. sRptName is empty when the
                                                            // report was chosen by ID alone, and it is still
                                                            // used here as given.
                                                            sbReturn.Append("<" + ReplaceName(sRptName) + ">");
                                                            for (int l = 0; l < dtTmp.Columns.Count; l++)
                                                            {
                                                                // A cell containing ~ is split into one element per
                                                                // non-empty piece, all sharing the column's tag. For
                                                                // example, "A~B~" gives two elements holding A and
                                                                // B. Other cells give a single element.
                                                                if (dtTmp.Rows[k][l].ToString().Contains("~"))
                                                                {
                                                                    sSplit = dtTmp.Rows[k][l].ToString().Split(new char[] { '~' });
                                                                    //for tag name
                                                                    for (int m = 0; m < sSplit.Length; m++)
                                                                    {
                                                                        if (!string.IsNullOrEmpty(sSplit[m]))
                                                                        {
                                                                        sbReturn.Append("<" + ReplaceName(dtTmp.Columns[l].ColumnName) + ">");
                                                                        sbReturn.Append(GetValidXml(sSplit[m]));
                                                                        sbReturn.Append("</" + ReplaceName(dtTmp.Columns[l].ColumnName) + ">");
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sbReturn.Append("<" + ReplaceName(dtTmp.Columns[l].ColumnName) + ">");
                                                                    sbReturn.Append(GetValidXml(dtTmp.Rows[k][l].ToString()));
                                                                    sbReturn.Append("</" + ReplaceName(dtTmp.Columns[l].ColumnName) + ">");
                                                                }
                                                            }

                                                            sbReturn.Append("</" + ReplaceName(sRptName) + ">");
                                                        }
                                                    }
                                                }

                                                sbReturn.Append("</Row>");
                                            }
                                        }
                                    }
                                    else if (dsTmp.Tables[0].Columns.Count > 0 && dsTmp.Tables[0].Rows.Count > 0)
                                    {

                                        // The flat layout reverses the wrapper order of the nested
                                        // one: a single report-name element encloses one Row per
                                        // result row, each with one child per column.
                                        sbReturn.Append("<" + ReplaceName(sRptName) + ">");
                                        for (int i = 0; i < dsTmp.Tables[0].Rows.Count; i++)
                                        {
                                            sbReturn.Append("<Row>");
                                            for (int j = 0; j < dsTmp.Tables[0].Columns.Count; j++)
                                            {
                                                sbReturn.Append("<" + ReplaceName(dsTmp.Tables[0].Columns[j].ColumnName) + ">");
                                                sbReturn.Append(GetValidXml(dsTmp.Tables[0].Rows[i][j].ToString()));
                                                sbReturn.Append("</" + ReplaceName(dsTmp.Tables[0].Columns[j].ColumnName) + ">");
                                            }
                                            sbReturn.Append("</Row>");
                                        }
                                        sbReturn.Append("</" + ReplaceName(sRptName) + ">");
                                    }
                                }
                            }
                        }
                    }
                    //END of Existence of Rosre Call
                }
                else
                {
                    // Reached when the root is not GetReport.
                    sbReturn.Append(-1);
                }
            }
            catch (Exception ex)
            {
                // The error rule matches the suspend calls: the stack trace when DetailMessage is
                // true, otherwise -1.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["DetailMessage"]))
                {
                    sbReturn.Append(ex.StackTrace);
                }
                else
                {
                    sbReturn.Append(-1);
                }
            }
            // The element is closed on every path that reaches here. Partial rows written before
            // an exception therefore stay inside ReportData, ahead of the error text.
            sbReturn.Append("</ReportData>");

            dicTmp.Add("msg", sbReturn.ToString());
            lstReturnDictionary.Add(dicTmp);
            return Request.CreateResponse(HttpStatusCode.Created, lstReturnDictionary);
        }




      #endregion
    }
}
