/*
 * Turns one XML request into a saved document through the database's temporary-document
 * procedures, and replies with an XML status string. SetDocumentData unwraps and parses the
 * request, optionally authenticates the owner, resolves the user's role, and loads the document
 * definition and preferences for the given cost center. It then walks the Header, the Body rows
 * and the Footer. Along the way it fills the shared DocDefinition column values, resolves codes
 * and names to ids and validates each row. From these it builds transaction, accounts, bill-wise
 * and payment-term XML for the save procedure. Every path ends in an HTTP 201 response that
 * carries one dictionary whose msg entry holds the reply.
 */
using MelnoTor._0.Common;
using MelnoTor._0.Models;
using General = MelnoTor._0.Models.General;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Xml;


namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// The whole request arrives as the sRequest query value. The reply is always HTTP 201 with
        /// a one-element list holding a dictionary whose msg key is a SetDocument XML string.
        /// Success or failure shows only in that content: a Message holding a document id or detail
        /// text, 0, -1 or a stack trace, or a rejection text. Callers must parse msg rather than
        /// rely on the status code.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage SetDocumentData(string sRequest)
        {
            // dictlist and oDictionary form the reply payload. Every exit, including the early
            // rejections, adds the single msg entry to oDictionary and that dictionary to dictlist
            // once before returning.
            List<Dictionary<string, string>> dictlist = new List<Dictionary<string, string>>();
            Dictionary<string, string> oDictionary = new Dictionary<string, string>();
            // sXml collects the reply body and opens with SetDocument here. Early rejection paths
            // therefore only append their text plus the closing tag, while the normal path appends
            // the closing tag after the try/catch.
            StringBuilder sXml = new StringBuilder();
            string sRespone = "";
            sXml.Append("<SetDocument>");
            try
            {
                // The raw request passes through GetRequest before parsing. Whatever string it
                // returns must be well-formed XML; otherwise LoadXml throws and the catch block
                // builds the error reply.
                sRespone = sRequest;
                sRespone = GetRequest(sRespone);
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(sRespone);
                // SelectNodes with a bare name on the document matches only the root element, so
                // the request root must be named SetDocument. Any other root falls through to the
                // else branch at the end, which replies -1.
                XmlNodeList xNode = xdoc.SelectNodes("SetDocument");
                if (xNode != null && xNode.Count > 0)
                {
                    // These defaults apply when the request omits the matching element. The owner
                    // becomes Admin, Header and Footer become empty elements so they can still be
                    // loaded later, and CostCenterID and CompanyIndex stay 0. Body has no element
                    // default, so a request without Body leaves an empty string that fails to load
                    // once the body is parsed, ending in the catch reply.
                    int costcenterid = 0;
                    int companyindex = 0;
                    int isInventory = 1;
                    string secretkey = Convert.ToString(ConfigurationManager.AppSettings["Secretkey"]); ;
                    string location = "";
                    string divison = "";
                    string username = "Admin";
                    string header = "<Header></Header>";
                    string body = "";
                    string footer = "<Footer></Footer>";
                    string action = "";
                    string reasonid = "";
                    string result = "";
                    string user = "";
                    string key = "";
                    string password = "";
                    // lerror starts at -1. It ends up holding either the definition error number,
                    // a value borrowed by the dcCCNID mandatory check, or the out value of the
                    // final save, and its sign decides the shape of the reply at the end.
                    long lerror = -1;
                    // The AppSettings values are read from configuration on every call. A missing
                    // isAuthentic key converts to false, so authentication is skipped.
                    bool isAuthentic = Convert.ToBoolean(ConfigurationManager.AppSettings["isAuthentic"]);
                    string reqFormat = ConfigurationManager.AppSettings["RequestFormat"];
                    DataTable dt;
                    // Only direct children of the root are read, matched by exact, case-sensitive
                    // element name; unknown elements are ignored and a repeated element overwrites
                    // the earlier one. Header, Body, Footer, Location and Division are kept as
                    // outer XML so each can be reloaded as its own document, while the rest are
                    // taken as inner text. Non-numeric CostCenterID or CompanyIndex text makes
                    // Convert.ToInt32 throw into the catch reply.
                    foreach (XmlNode xN in xNode)
                    {
                        for (int i = 0; i < xN.ChildNodes.Count; i++)
                        {
                            if (xN.ChildNodes[i].Name == "Header")
                                header = xN.ChildNodes[i].OuterXml;
                            else if (xN.ChildNodes[i].Name == "Body")
                                body = xN.ChildNodes[i].OuterXml;
                            else if (xN.ChildNodes[i].Name == "Footer")
                                footer = xN.ChildNodes[i].OuterXml;
                            else if (xN.ChildNodes[i].Name == "Owner")
                                username = xN.ChildNodes[i].InnerText;
                            else if (xN.ChildNodes[i].Name == "Password")
                                password = xN.ChildNodes[i].InnerText;
                            else if (xN.ChildNodes[i].Name == "CostCenterID")
                                costcenterid = Convert.ToInt32(xN.ChildNodes[i].InnerText);
                            else if (xN.ChildNodes[i].Name == "Location")
                                location = xN.ChildNodes[i].OuterXml;
                            else if (xN.ChildNodes[i].Name == "Division")
                                divison = xN.ChildNodes[i].OuterXml;
                            else if (xN.ChildNodes[i].Name == "Action")
                                action = xN.ChildNodes[i].InnerText;
                            else if (xN.ChildNodes[i].Name == "ReviseReason")
                                reasonid = xN.ChildNodes[i].InnerText;
                            else if (xN.ChildNodes[i].Name == "CompanyIndex")
                                companyindex = Convert.ToInt32(xN.ChildNodes[i].InnerText);
                            else if (xN.ChildNodes[i].Name == "Key")
                                key = xN.ChildNodes[i].InnerText;
                        }
                    }
                    // With authentication on, any result containing Invalid Credentials ends the
                    // call at once, with that text wrapped in its own SetDocument element rather
                    // than in sXml. Any other result is kept in sXml, so it precedes the final
                    // Message element in the reply.
                    if (isAuthentic == true)
                    {
                        string authentication = UserAuthentication(username, password, false);
                        if (authentication.Contains("Invalid Credentials"))
                        {
                            oDictionary.Add("msg", "<SetDocument>" + authentication + "</SetDocument>");
                            dictlist.Add(oDictionary);
                            return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                        }
                        else
                            sXml.Append(authentication);
                    }
                    // An owner of Admin, in any letter case, is looked up in the role map under a
                    // fixed account name. The original username is still the value passed to the
                    // definition and save procedures.
                    if (username.ToUpper() == "ADMIN")
                        user = "PactUser";
                    else
                        user = username;
                    // Single quotes in the user name are doubled inside the SQL literal. When no
                    // role map row is found, none of the document work runs and lerror stays -1.
                    // The reply is then an empty Message when DetailMessage is true and a Message
                    // of 0 otherwise.
                    dt = GetDataTable("select * from ADM_UserRoleMap with(nolock) where username='" + user.Replace("'", "''") + "'", companyindex);
                    if (dt != null && dt.Rows.Count > 0)
                    {                        
                        string code = "";
                        string name = "";
                        string sPosGUID = "";
                        int branchid = 0;
                        int deptid = 0;
                        // langId stays 1 for every call; userId and roleId start at 1 but are
                        // replaced from the role map row below.
                        int userId = 1;
                        int roleId = 1;
                        int langId = 1;
                        // Only the first role map row for the user counts; any further rows are
                        // ignored.
                        userId = Convert.ToInt32(dt.Rows[0]["UserID"]);
                        roleId = Convert.ToInt32(dt.Rows[0]["RoleID"]);
                        // Location is reloaded as its own document, and each Location node's Code
                        // and Name children go to GetID with cost center 50002 and the company
                        // index. code and name are cleared after each lookup so one node's values
                        // do not carry into the next. With several nodes, only the last node's id
                        // remains in branchid.
                        if (location != null && location != "")
                        {
                            XmlDocument dsLoc = new XmlDocument();
                            dsLoc.LoadXml(location);
                            XmlNodeList xdocLoc = dsLoc.SelectNodes("Location");
                            if (xdocLoc != null && xdocLoc.Count > 0)
                            {
                                foreach (XmlNode xN in xdocLoc)
                                {
                                    for (int i = 0; i < xN.ChildNodes.Count; i++)
                                    {
                                        if (xN.ChildNodes[i].Name == "Code")
                                            code = xN.ChildNodes[i].InnerText;
                                        else if (xN.ChildNodes[i].Name == "Name")
                                            name = xN.ChildNodes[i].InnerText;
                                    }
                                    branchid = GetID(code, name, 50002, companyindex, "");
                                    code = name = "";
                                }
                            }
                            // When a branch id was found, sPosGUID carries it as a one-row XML
                            // fragment that is later passed to GetProductTypeDetails for every
                            // inventory row. With no branch, it stays empty.
                            if (branchid != 0)
                                sPosGUID = "<XML><Row CostCenterID='50002' NODEID='" + branchid + "' /></XML>";
                        }
                        // Division follows the same pattern as Location but uses cost center 50001
                        // and fills deptid. Both ids are later used as fallbacks for dcCCNID1 and
                        // dcCCNID2 and are passed to the save procedures.
                        if (divison != null && divison != "")
                        {
                            XmlDocument dsDiv = new XmlDocument();
                            dsDiv.LoadXml(divison);
                            XmlNodeList xdocLoc = dsDiv.SelectNodes("Division");
                            if (xdocLoc != null && xdocLoc.Count > 0)
                            {
                                foreach (XmlNode xN in xdocLoc)
                                {
                                    for (int i = 0; i < xN.ChildNodes.Count; i++)
                                    {
                                        if (xN.ChildNodes[i].Name == "Code")
                                            code = xN.ChildNodes[i].InnerText;
                                        else if (xN.ChildNodes[i].Name == "Name")
                                            name = xN.ChildNodes[i].InnerText;
                                    }
                                    deptid = GetID(code, name, 50001, companyindex, "");
                                    code = name = "";
                                }
                            }
                        }
                        // The procedure parameters are positional, so this order must match
                        // spDOC_GetDocumentDefinition: cost center, branch id, department id, an
                        // empty value, user name, user id, role id and language id. A zero branch
                        // or department id is sent as an empty string instead of 0.
                        ArrayList localarray = new ArrayList();
                        localarray.Add(costcenterid);
                        if (branchid == 0)
                            localarray.Add("");
                        else
                            localarray.Add(branchid);
                        if (deptid == 0)
                            localarray.Add("");
                        else
                            localarray.Add(deptid);
                        localarray.Add("");
                        localarray.Add(username);
                        localarray.Add(userId);
                        localarray.Add(roleId);
                        localarray.Add(langId);
                        // The definition comes back as a set of tables addressed by index below.
                        // Table 0 holds the column definitions, table 3 the IsInventory and
                        // DocumentType flags, table 7 the document preferences, and table 14 rows
                        // matched by Name that supply a CurrencyID. A result with only one table
                        // is treated as an error.
                        DataSet defdata = new General().GetDetails(companyindex, localarray, "spDOC_GetDocumentDefinition");
                        if (defdata != null && defdata.Tables.Count > 0)
                        {
                            // With a single table nothing is saved. The ErrorNumber from its first
                            // row flows into the same lerror check at the end that a saved
                            // document id would.
                            if (defdata.Tables.Count == 1)
                                lerror = Convert.ToInt32(defdata.Tables[0].Rows[0]["ErrorNumber"]);
                            else
                            {
                                // exchangeRate is written into every CurrencyID attribute, and
                                // fqty into every ExchangeRate attribute. Foreign-currency amounts
                                // are multiplied by fqty to give base amounts. Both start at 1 and
                                // can be changed by the header currency handling.
                                int exchangeRate = 1;
                                // notxtloop is the 1-based sequence number of the current body
                                // row. It becomes DocSeqNo and also decides whether footer dcNum
                                // account pairs are recorded for the bill-wise totals.
                                int notxtloop = 1;
                                int documentType = 0;
                                int isQtyIgnored = 1;
                                int widgetID = 0;
                                int tempFlag = 0;
                                float fqty = 1;
                                bool isappr = true;
                                bool wfstage = false;
                                bool isauto = false;
                                // Document and due dates default to the current date in
                                // dd/MMM/yyyy, the format every date sent to the procedures uses.
                                // Header DocDate and DueDate replace them later.
                                string dtdate = DateTime.Now.ToString("dd/MMM/yyyy");
                                string dtduedate = DateTime.Now.ToString("dd/MMM/yyyy");
                                string lnarr = "";
                                string sqry = "";
                                string billWiseXml = "";
                                string snum = "";
                                string sref = "";
                                string sNumXml = "";
                                string sXMLAccounts = "";
                                string sXMLExtra = "";
                                // Totalcreditamount sums the foreign-currency amounts of every
                                // Accounts entry built across all rows, and it is the base for
                                // payment-term amounts.
                                double Totalcreditamount = 0;
                                // dt is reused to feed each object in turn: table 0 builds the
                                // definition, table 7 (when present) the document preferences, and
                                // a separate query the global preferences. If table 7 is missing,
                                // dt still holds table 0 and localobjpref is built from it.
                                if (defdata.Tables.Count > 0 && defdata.Tables[0] != null)
                                    dt = defdata.Tables[0];
                                // objdoc holds one ActualValue per definition column and is the
                                // scratch state every later step reads and writes. Here it is
                                // reached by element name, by (0, system column name) or by (local
                                // reference, empty string).
                                DocDefinition objdoc = new DocDefinition(dt);
                                if (defdata.Tables.Count > 7 && defdata.Tables[7] != null)
                                    dt = defdata.Tables[7];
                                DocPreferences localobjpref = new DocPreferences(dt);
                                // Global preferences come from their own query with Name and Value
                                // renamed to PrefName and PrefValue. In this method they are
                                // consulted only for DimensionwiseCurrency.
                                dt = GetDataTable("select Name PrefName,Value PrefValue from ADM_GlobalPreferences with(nolock)", companyindex);
                                DocPreferences objpref = new DocPreferences(dt);
                                // The first row of table 3 gives IsInventory and DocumentType;
                                // without table 3 the document is treated as inventory. For
                                // inventory documents of type 7, 9, 10, 11, 12 or 24, isappr
                                // becomes false, which later moves payment terms from the credit
                                // account to the debit account.
                                if (defdata.Tables.Count > 3)
                                {
                                    isInventory = Convert.ToInt32(defdata.Tables[3].Rows[0]["IsInventory"]);
                                    documentType = Convert.ToInt32(defdata.Tables[3].Rows[0]["DocumentType"]);
                                    if(isInventory == 1)
                                    {
                                        if (documentType == 7 || documentType == 9 || documentType == 10 || documentType == 11 || documentType == 12 || documentType == 24)
                                            isappr = false;
                                    }
                                }
                                // Quantity is marked as counted (isQtyIgnored 0) only for
                                // inventory documents that are not saved on hold and whose
                                // DonotupdateInventory preference exists and is false; otherwise
                                // it stays 1. A product type of 6 later sets it back to 1, and
                                // nothing resets it for the following rows.
                                if (defdata.Tables[7].Rows.Count > 0 && isInventory == 1 && !action.ToUpper().Equals("SAVEONHOLD") && localobjpref["DonotupdateInventory"] != null && !Convert.ToBoolean(localobjpref["DonotupdateInventory"].PrefValue.ToString()))
                                {
                                    isQtyIgnored = 0;
                                }
                                string vstr = "";
                                string dimstr = "";
                                string billNo = "";
                                string eBillstr = "";
                                DataSet myPrefdata = null;
                                DataSet prefdata = null;
                                double totalamtt = 0;
                                // This first pass over the inventory rows only computes totalamtt,
                                // the sum of the rows' Gross values, which footer distribution
                                // needs before any row is written. Every column value set here is
                                // cleared afterwards, so the second pass starts from an empty
                                // definition.
                                if (isInventory == 1)
                                {
                                    XmlDocument Bodydoc = new XmlDocument();
                                    Bodydoc.LoadXml(body);
                                    XmlNodeList bodyNode = Bodydoc.SelectNodes("Body/Row");
                                    if (bodyNode != null && bodyNode.Count > 0)
                                    {
                                        DataSet Ldata = null;
                                        foreach (XmlNode BodyNode in bodyNode)
                                        {
                                            //set default values
                                            objdoc[0, "Gross"].ActualValue = "0";
                                            // Gross and Rate start at 0 for each row so that Gross
                                            // can be derived from Quantity and Rate when the row
                                            // gives none.
                                            objdoc[0, "Rate"].ActualValue = "0";
                                            // Each row element is looked up through the string
                                            // indexer by its element name, and in this pass only
                                            // the Gross, Quantity, Rate and ProductID system
                                            // columns matter. Gross, Quantity and Rate take the
                                            // text as it is. ProductID expects Code and Name
                                            // children, which GetID resolves against the column's
                                            // own cost center.
                                            for (int j = 0; j < BodyNode.ChildNodes.Count; j++)
                                            {
                                                if (objdoc[BodyNode.ChildNodes[j].Name].SysColumnName == "Gross" || objdoc[BodyNode.ChildNodes[j].Name].SysColumnName == "Quantity" || objdoc[BodyNode.ChildNodes[j].Name].SysColumnName == "Rate")
                                                    objdoc[BodyNode.ChildNodes[j].Name].ActualValue = BodyNode.ChildNodes[j].InnerText;
                                                else if ((objdoc[BodyNode.ChildNodes[j].Name].SysColumnName == "ProductID"))
                                                {
                                                    vstr = BodyNode.ChildNodes[j].OuterXml;
                                                    XmlDocument vdsapi = new XmlDocument();
                                                    vdsapi.LoadXml(vstr);
                                                    XmlNodeList xdocapi = vdsapi.SelectNodes(BodyNode.ChildNodes[j].Name);
                                                    if (xdocapi != null && xdocapi.Count > 0)
                                                    {
                                                        foreach (XmlNode xN in xdocapi)
                                                        {
                                                            for (int i = 0; i < xN.ChildNodes.Count; i++)
                                                            {
                                                                if (xN.ChildNodes[i].Name == "Code")
                                                                    code = xN.ChildNodes[i].InnerText;
                                                                else if (xN.ChildNodes[i].Name == "Name")
                                                                    name = xN.ChildNodes[i].InnerText;
                                                            }
                                                            // The GetID result, as text, is written both to the
                                                            // column found by element name and to the column
                                                            // found by its system name, so later code can read
                                                            // it through either indexer.
                                                            dimstr = GetID(code, name, Convert.ToInt32(objdoc[BodyNode.ChildNodes[j].Name].CostCenterID), companyindex, "").ToString();
                                                            code = name = "";
                                                            if (dimstr != "")
                                                            {
                                                                objdoc[BodyNode.ChildNodes[j].Name].ActualValue = dimstr;
                                                                objdoc[0, objdoc[BodyNode.ChildNodes[j].Name].SysColumnName].ActualValue = dimstr;
                                                            }
                                                        }
                                                    }                                                    
                                                }
                                            }                                            
                                            //Defaults from Products
                                            for (int q = 0; q < objdoc.lstColumn.Count; q++)
                                            {
                                                // This handles the four amount and product columns
                                                // that are still empty after the row is read. A
                                                // column with a LocalReference is filled from
                                                // GetLinkReferenceData, keyed by the referenced
                                                // column's actual value or, when that is empty, its
                                                // user default. A column without one takes its own
                                                // UserDefaultValue.
                                                if (objdoc.lstColumn[q].SysColumnName == "Gross" || objdoc.lstColumn[q].SysColumnName == "Quantity" || objdoc.lstColumn[q].SysColumnName == "Rate" || objdoc.lstColumn[q].SysColumnName == "ProductID")
                                                {
                                                    if (objdoc.lstColumn[q].ActualValue == "")
                                                    {
                                                        int m = objdoc.lstColumn[q].LocalReference;
                                                        if (m != 0)
                                                        {
                                                            //get from table
                                                            if ((objdoc[objdoc.lstColumn[q].LocalReference, ""] != null) && (objdoc[objdoc.lstColumn[q].LocalReference, ""].ActualValue != "" || objdoc[objdoc.lstColumn[q].LocalReference, ""].UserDefaultValue != ""))
                                                            {
                                                                // GetLinkReferenceData receives the local reference,
                                                                // the document cost center, the referenced id, the
                                                                // document date, the user and the company. The first
                                                                // returned row is read by this column's system name.
                                                                // A non-numeric referenced value makes
                                                                // Convert.ToInt32 throw into the catch reply.
                                                                Ldata = GetLinkReferenceData(objdoc.lstColumn[q].LocalReference, costcenterid, objdoc[objdoc.lstColumn[q].LocalReference, ""].ActualValue == "" ? Convert.ToInt32(objdoc[objdoc.lstColumn[q].LocalReference, ""].UserDefaultValue) : Convert.ToInt32(objdoc[objdoc.lstColumn[q].LocalReference, ""].ActualValue), dtdate, userId, companyindex);
                                                                if (Ldata != null && Ldata.Tables.Count > 0 && Ldata.Tables[0].Rows.Count > 0)
                                                                {                                                                   
                                                                    objdoc.lstColumn[q].ActualValue = Ldata.Tables[0].Rows[0][objdoc.lstColumn[q].SysColumnName].ToString();
                                                                    objdoc[0, objdoc.lstColumn[q].SysColumnName].ActualValue = Ldata.Tables[0].Rows[0][objdoc.lstColumn[q].SysColumnName].ToString();
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //set defaults
                                                            objdoc.lstColumn[q].ActualValue = objdoc.lstColumn[q].UserDefaultValue;
                                                            // The system-column entry keeps any value it already
                                                            // has and only falls back to its user default when
                                                            // it is empty.
                                                            if (objdoc[0, objdoc.lstColumn[q].SysColumnName].ActualValue != "")
                                                                objdoc[0, objdoc.lstColumn[q].SysColumnName].ActualValue = objdoc[0, objdoc.lstColumn[q].SysColumnName].ActualValue;
                                                            else
                                                                objdoc[0, objdoc.lstColumn[q].SysColumnName].ActualValue = objdoc[0, objdoc.lstColumn[q].SysColumnName].UserDefaultValue;
                                                        }
                                                    }
                                                }
                                            }
                                            // A missing or non-positive Gross is derived as
                                            // Quantity times Rate; for example, Quantity 4 and
                                            // Rate 2.5 give Gross 10, which is then added to
                                            // totalamtt. Empty Quantity or Rate text makes
                                            // Convert.ToDecimal throw.
                                            if (Convert.ToDecimal(objdoc[0, "Gross"].ActualValue) <= 0)
                                            {
                                                objdoc[0, "Gross"].ActualValue = (Convert.ToDecimal(objdoc[0, "Quantity"].ActualValue) * Convert.ToDecimal(objdoc[0, "Rate"].ActualValue)).ToString();
                                            }
                                            totalamtt += Convert.ToDouble(objdoc[0, "Gross"].ActualValue);
                                        }
                                        // All values are wiped after the first pass, and the
                                        // header is read only after this point. Header values
                                        // therefore survive into the second pass, while first-pass
                                        // row values do not.
                                        for (int q = 0; q < objdoc.lstColumn.Count; q++)
                                            objdoc.lstColumn[q].ActualValue = "";
                                    }
                                }
                                // Header children are read in order. DocNo and DocPrefix become
                                // the document number and prefix used to find an existing
                                // document. Every other element is looked up by name in the
                                // definition and handled by its DataType, compared
                                // case-insensitively.
                                XmlDocument dsH = new XmlDocument();
                                dsH.LoadXml(header);
                                XmlNodeList xdocH = dsH.SelectNodes("Header");
                                if (xdocH != null && xdocH.Count > 0)
                                {
                                    foreach (XmlNode xN in xdocH)
                                    {
                                        for (int i = 0; i < xN.ChildNodes.Count; i++)
                                        {
                                            if (xN.ChildNodes[i].Name == "DocNo")
                                                snum = xN.ChildNodes[i].InnerText;
                                            else if (xN.ChildNodes[i].Name == "DocPrefix")
                                                sref = xN.ChildNodes[i].InnerText;
                                            else if (objdoc[xN.ChildNodes[i].Name].DataType.ToUpper() == "INT" || objdoc[xN.ChildNodes[i].Name].DataType.ToUpper() == "FLOAT" || objdoc[xN.ChildNodes[i].Name].DataType.ToUpper() == "TEXT" || objdoc[xN.ChildNodes[i].Name].DataType.ToUpper() == "EDITABLECOMBOBOX" || objdoc[xN.ChildNodes[i].Name].DataType.ToUpper() == "DATE" || objdoc[xN.ChildNodes[i].Name].DataType.ToUpper() == "DATETIME")
                                            {
                                                // A TEXT column tied to a cost center is resolved to
                                                // an id. The text is first tried as a name, and if
                                                // that lookup returns 1 it is tried again as a code.
                                                // Empty text leaves the column unset, while the
                                                // other typed columns simply take non-empty text as
                                                // given.
                                                if (objdoc[xN.ChildNodes[i].Name].DataType.ToUpper() == "TEXT" && objdoc[xN.ChildNodes[i].Name].CostCenterID.ToString() != "0")
                                                {                                                    
                                                    if (xN.ChildNodes[i].InnerText != "")
                                                    {
                                                        dimstr = GetID("", xN.ChildNodes[i].InnerText, Convert.ToInt32(objdoc[xN.ChildNodes[i].Name].CostCenterID), companyindex, "").ToString();
                                                        if (dimstr == "1")
                                                        {
                                                            dimstr = GetID(xN.ChildNodes[i].InnerText, "", Convert.ToInt32(objdoc[xN.ChildNodes[i].Name].CostCenterID), companyindex, "").ToString();
                                                        }
                                                        if (dimstr != "")
                                                        {
                                                            objdoc[xN.ChildNodes[i].Name].ActualValue = dimstr;
                                                            objdoc[0, objdoc[xN.ChildNodes[i].Name].SysColumnName].ActualValue = dimstr;
                                                        }
                                                    }
                                                }
                                                else if (xN.ChildNodes[i].InnerText != "")
                                                    objdoc[xN.ChildNodes[i].Name].ActualValue = xN.ChildNodes[i].InnerText;
                                            }
                                            else if (objdoc[xN.ChildNodes[i].Name].DataType.ToUpper() == "LISTBOX")
                                            {
                                                // A LISTBOX header element carries Code and Name
                                                // children. For the CurrencyID column only the name
                                                // is used, matched against table 14; other list
                                                // columns are resolved with GetID against the
                                                // column's cost center.
                                                vstr = xN.ChildNodes[i].OuterXml;
                                                XmlDocument vds = new XmlDocument();
                                                vds.LoadXml(vstr);
                                                XmlNodeList xdocl = vds.SelectNodes(xN.ChildNodes[i].Name);
                                                if (xdocl != null && xdocl.Count > 0)
                                                {
                                                    foreach (XmlNode xN1 in xdocl)
                                                    {
                                                        for (int j = 0; j < xN1.ChildNodes.Count; j++)
                                                        {
                                                            if (xN1.ChildNodes[j].Name == "Code")
                                                                code = xN1.ChildNodes[j].InnerText;
                                                            else if (xN1.ChildNodes[j].Name == "Name")
                                                                name = xN1.ChildNodes[j].InnerText;
                                                        }
                                                    }
                                                }
                                                if (objdoc[xN.ChildNodes[i].Name].SysColumnName == "CurrencyID")
                                                {
                                                    if (defdata.Tables.Count > 14 && defdata.Tables[14].Rows.Count > 0)
                                                    {
                                                        DataView dv = defdata.Tables[14].DefaultView;
                                                        // The name is quoted with doubled single quotes in
                                                        // the row filter, and the first matching row's
                                                        // CurrencyID is used. RowFilter is set on the
                                                        // table's shared DefaultView, so each currency
                                                        // element filters it again.
                                                        dv.RowFilter = "Name='" + name.Replace("'", "''") + "'";
                                                        if (dv != null && dv.Count > 0)
                                                        {
                                                            objdoc[xN.ChildNodes[i].Name].ActualValue = dv[0].Row["CurrencyID"].ToString();
                                                            objdoc[0, objdoc[xN.ChildNodes[i].Name].SysColumnName].ActualValue = dv[0].Row["CurrencyID"].ToString();
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    dimstr = GetID(code, name, Convert.ToInt32(objdoc[xN.ChildNodes[i].Name].CostCenterID), companyindex, "").ToString();
                                                    if (dimstr != "")
                                                    {
                                                        objdoc[xN.ChildNodes[i].Name].ActualValue = dimstr;
                                                        objdoc[0, objdoc[xN.ChildNodes[i].Name].SysColumnName].ActualValue = dimstr;
                                                        // This applies when the global DimensionwiseCurrency
                                                        // preference names this column's cost center. A
                                                        // second GetID call with the extra ,CurrencyID
                                                        // argument yields the currency id, and TryParse
                                                        // writes it into exchangeRate, leaving 0 if the text
                                                        // is not a number. fqty is reset to 1.
                                                        if (objpref["DimensionwiseCurrency"] != null && objpref["DimensionwiseCurrency"].PrefValue == objdoc[xN.ChildNodes[i].Name].CostCenterID)
                                                        {
                                                            dimstr = GetID(code, name, Convert.ToInt32(objdoc[xN.ChildNodes[i].Name].CostCenterID), companyindex, ",CurrencyID").ToString();
                                                            if (dimstr != "")
                                                            {
                                                                int.TryParse(dimstr, out exchangeRate);
                                                                fqty = 1;
                                                            }
                                                        }
                                                            
                                                    }
                                                    // code and name are cleared only on this branch;
                                                    // after a CurrencyID element they keep their values
                                                    // until the next Code or Name overwrites them.
                                                    code = "";
                                                    name = "";
                                                }
                                            }
                                            
                                        }
                                    }
                                }
                                // Contains on lstColumn checks that the DocDate column exists
                                // before its value is used. The header date must match the
                                // configured DateFormat exactly or ParseExact throws; a valid date
                                // is rewritten as dd/MMM/yyyy.
                                if (objdoc.lstColumn.Contains(objdoc[0, "DocDate"]) && objdoc[0, "DocDate"].ActualValue != "")
                                {
                                    dtdate = objdoc[0, "DocDate"].ActualValue;
                                    DateTime zdate = DateTime.ParseExact(dtdate, ConfigurationManager.AppSettings["DateFormat"], CultureInfo.InvariantCulture);
                                    dtdate = zdate.ToString("dd/MMM/yyyy");
                                }
                                if (objdoc.lstColumn.Contains(objdoc[0, "DueDate"]) && objdoc[0, "DueDate"].ActualValue != "")
                                {
                                    dtduedate = objdoc[0, "DueDate"].ActualValue;
                                    DateTime zdate = DateTime.ParseExact(dtduedate, ConfigurationManager.AppSettings["DateFormat"], CultureInfo.InvariantCulture);
                                    dtduedate = zdate.ToString("dd/MMM/yyyy");
                                }                                
                                // BillNo is taken from the header only when the column exists and
                                // holds text; otherwise an empty bill number is passed to the save
                                // procedure.
                                if (objdoc.lstColumn.Contains(objdoc[0, "BillNo"]) && objdoc[0, "BillNo"].ActualValue != "")
                                    billNo = objdoc[0, "BillNo"].ActualValue;
                                // A currency id above 1 triggers a GetDetails lookup with type 12.
                                // Its first row replaces exchangeRate with the CurrencyID and fqty
                                // with the ExchangeRate, overriding any currency set by the
                                // DimensionwiseCurrency path. For example, an ExchangeRate of 3.75
                                // later turns a foreign amount of 100 into a base Amount of 375.
                                if (objdoc.lstColumn.Contains(objdoc[0, "CurrencyID"]) && objdoc[0, "CurrencyID"].ActualValue != "" && Convert.ToInt32(objdoc[0, "CurrencyID"].ActualValue) > 1)
                                {
                                    DataSet PData = GetDetails(Convert.ToInt32(objdoc[0, "CurrencyID"].ActualValue), 12, companyindex);
                                    if (PData != null && PData.Tables.Count > 0 && PData.Tables[0].Rows.Count > 0)
                                    {
                                        exchangeRate = Convert.ToInt32(PData.Tables[0].Rows[0]["CurrencyID"].ToString());
                                        fqty = (float)Convert.ToDecimal(PData.Tables[0].Rows[0]["ExchangeRate"].ToString());
                                    }
                                }
                                // xnum and xcalcnum are shared by the footer and body dcNum
                                // parsing. They are reset to 0 before each element, so a missing
                                // dcNum or dcCalcNum child counts as 0.
                                float xnum = 0;
                                float xcalcnum = 0;
                                // Each Footer child is reloaded as its own document so its dcNum
                                // and dcCalcNum children can be read. Elements whose name matches
                                // no definition column are read but never stored.
                                XmlDocument dsF = new XmlDocument();
                                dsF.LoadXml(footer);
                                XmlNodeList xdocF = dsF.SelectNodes("Footer");
                                if (xdocF != null && xdocF.Count > 0)
                                {
                                    foreach (XmlNode xN in xdocF)
                                    {
                                        for (int i = 0; i < xN.ChildNodes.Count; i++)
                                        {
                                            eBillstr = xN.ChildNodes[i].OuterXml;
                                            XmlDocument vds = new XmlDocument();
                                            vds.LoadXml(eBillstr);
                                            XmlNodeList xdocl = vds.SelectNodes(xN.ChildNodes[i].Name);
                                            if (xdocl != null && xdocl.Count > 0)
                                            {
                                                foreach (XmlNode xN1 in xdocl)
                                                {
                                                    xnum = xcalcnum = 0;
                                                    for (int j = 0; j < xN1.ChildNodes.Count; j++)
                                                    {
                                                        if (xN1.ChildNodes[j].Name == "dcNum")
                                                            xnum = (float)Convert.ToDecimal(xN1.ChildNodes[j].InnerText);
                                                        else if (xN1.ChildNodes[j].Name == "dcCalcNum")
                                                            xcalcnum = (float)Convert.ToDecimal(xN1.ChildNodes[j].InnerText);
                                                    }
                                                    for (int j = 0; j < objdoc.lstColumn.Count; j++)
                                                    {
                                                        // The footer element is matched to the definition
                                                        // column whose user column name equals the element
                                                        // name and whose system name contains dcNum. Footer
                                                        // values are not cleared per row, so every body row
                                                        // sees them; section 4 columns are later spread over
                                                        // the rows through CalcFooterDistrubution.
                                                        if (objdoc.lstColumn[j].UserColumnName == xN.ChildNodes[i].Name && objdoc.lstColumn[j].SysColumnName.Contains("dcNum"))
                                                        {
                                                            // Numeric values are stored as five tilde-separated
                                                            // parts: the entered value, the calculated value in
                                                            // foreign currency, the currency id, the exchange
                                                            // rate, and the calculated value in base currency.
                                                            // For example, dcNum 10, dcCalcNum 12, currency 2
                                                            // and rate 3 give 10~12~2~3~36. Later code splits on
                                                            // ~ and reads the parts by index.
                                                            objdoc.lstColumn[j].ActualValue = xnum + "~" + xcalcnum + "~" + exchangeRate + "~" + fqty + "~" + (Convert.ToDouble(xcalcnum) * Convert.ToDouble(fqty));
                                                            break;
                                                        }

                                                    }
                                                }
                                            }                                            
                                        }
                                    }
                                }                                
                                // dtaccounts records each posted account pair and amount so that
                                // inventory bill-wise rows can later be totalled per account. The
                                // isDebitUsed and isCreditUsed flags mark rows already counted in
                                // such a total.
                                DataTable dtaccounts = new DataTable();
                                dtaccounts.Columns.Add("DebitAccount",typeof(Int64));
                                dtaccounts.Columns.Add("CreditAccount", typeof(double));
                                dtaccounts.Columns.Add("Amount", typeof(double));
                                dtaccounts.Columns.Add("isDebitUsed", typeof(bool));
                                dtaccounts.Columns.Add("isCreditUsed", typeof(bool));
                                DocPreferencesList localobjpl;
                                // lstTransfer collects the paired dcCCNID and -dcCCNID texts of
                                // transfer columns. For document type 5, it is used to split the
                                // transaction XML into two mirrored halves.
                                List<DocPreferencesList> lstTransfer = new List<DocPreferencesList>();
                                StringBuilder strAccountsXML = new StringBuilder();
                                // The body is parsed again for the real pass. Each Body/Row
                                // produces one Row element in strAccountsXML holding AccountsXML,
                                // Transactions, Numeric, Alpha, CostCenters and EXTRAXML parts, in
                                // that order. Accounting documents wrap all rows in a DocumentXML
                                // element.
                                XmlDocument bodyDoc = new XmlDocument();
                                bodyDoc.LoadXml(body);
                                XmlNodeList bodyNodes = bodyDoc.SelectNodes("Body/Row");
                                if (bodyNodes != null && bodyNodes.Count > 0)
                                {
                                    // These row variables are declared once outside the row loop,
                                    // so each keeps its last value into the next row unless that
                                    // row assigns it again.
                                    DataSet Ldata;
                                    double UOMConversion = 1;
                                    double avgrate = 0;
                                    double prodQty = 1;
                                    double gross = 0;
                                    double billTotal = 0;
                                    double stockvalue = 0;
                                    string billDocNo = "";
                                    DataSet linkdata = null; 
                                    DataSet referncedata = null;
                                    if (isInventory == 0)
                                        strAccountsXML.Append("<DocumentXML>");
                                    foreach (XmlNode bodyNode in bodyNodes)
                                    {
                                        for (int q = 0; q < objdoc.lstColumn.Count; q++)
                                        {
                                            if (objdoc.lstColumn[q].ActualValue == "")
                                            {
                                                int m = objdoc.lstColumn[q].LocalReference;
                                                if (m != 0 && objdoc.lstColumn[q].SectionID == 3)
                                                    objdoc.lstColumn[q].ActualValue = "";
                                            }
                                        }
                                        //set default values
                                        if (isInventory == 1)
                                        {
                                            // Inventory rows start with Gross and Rate at 0 so
                                            // Gross can be recomputed from Quantity and Rate when
                                            // the row gives none.
                                            objdoc[0, "Gross"].ActualValue = "0";
                                            objdoc[0, "Rate"].ActualValue = "0";
                                        }
                                        // Row elements are dispatched by the definition column's
                                        // DataType. A BillWise element is kept whole for the
                                        // bill-wise section, and TEXT, DATE and DATETIME columns
                                        // take the text. INT and FLOAT columns take the text, or 0
                                        // when it is empty, except dcNum columns, which get the
                                        // five-part value string.
                                        for (int j = 0; j < bodyNode.ChildNodes.Count; j++)
                                        {
                                            // billWiseXml keeps the most recent BillWise element
                                            // across rows. For inventory documents it may later be
                                            // replaced by rows built from dtaccounts.
                                            if (bodyNode.ChildNodes[j].Name == "BillWise")
                                                billWiseXml = bodyNode.ChildNodes[j].OuterXml;
                                            else if (objdoc[bodyNode.ChildNodes[j].Name].DataType.ToUpper() == "TEXT" || objdoc[bodyNode.ChildNodes[j].Name].DataType.ToUpper() == "DATE" || objdoc[bodyNode.ChildNodes[j].Name].DataType.ToUpper() == "DATETIME")
                                                objdoc[bodyNode.ChildNodes[j].Name].ActualValue = bodyNode.ChildNodes[j].InnerText;
                                            else if (objdoc[bodyNode.ChildNodes[j].Name].DataType.ToUpper() == "INT" || objdoc[bodyNode.ChildNodes[j].Name].DataType.ToUpper() == "FLOAT")
                                            {
                                                if (!(objdoc[bodyNode.ChildNodes[j].Name].SysColumnName.ToString().Contains("dcNum")))
                                                {
                                                    if (bodyNode.ChildNodes[j].InnerText != "")
                                                        objdoc[bodyNode.ChildNodes[j].Name].ActualValue = bodyNode.ChildNodes[j].InnerText;
                                                    else
                                                        objdoc[bodyNode.ChildNodes[j].Name].ActualValue = "0";
                                                }
                                                else
                                                {
                                                    eBillstr = bodyNode.ChildNodes[j].OuterXml;
                                                    XmlDocument dseBill = new XmlDocument();
                                                    dseBill.LoadXml(eBillstr);
                                                    XmlNodeList xdoceBill = dseBill.SelectNodes(bodyNode.ChildNodes[j].Name);
                                                    if (xdoceBill != null && xdoceBill.Count > 0)
                                                    {
                                                        foreach (XmlNode xN in xdoceBill)
                                                        {
                                                            xnum = xcalcnum = 0;
                                                            // A dcNum element holding plain text and no child
                                                            // elements has a #text child. A bare number such as
                                                            // 15 therefore sets both the entered and the
                                                            // calculated value to 15.
                                                            for (int i = 0; i < xN.ChildNodes.Count; i++)
                                                            {
                                                                if (xN.ChildNodes[i].Name == "dcNum")
                                                                    xnum = (float)Convert.ToDecimal(xN.ChildNodes[i].InnerText);
                                                                else if (xN.ChildNodes[i].Name == "dcCalcNum")
                                                                    xcalcnum = (float)Convert.ToDecimal(xN.ChildNodes[i].InnerText);
                                                                else if (xN.ChildNodes[i].Name == "#text")
                                                                    xnum = xcalcnum = (float)Convert.ToDecimal(xN.ChildNodes[i].InnerText);
                                                            }
                                                            // The body uses the same five-part format as the
                                                            // footer, with the exchangeRate and fqty values
                                                            // current when the row is read.
                                                            objdoc[bodyNode.ChildNodes[j].Name].ActualValue = xnum + "~" + xcalcnum + "~" + exchangeRate + "~" + fqty + "~" + (Convert.ToDouble(xcalcnum) * Convert.ToDouble(fqty));
                                                        }
                                                    }
                                                }
                                            }
                                            else if (objdoc[bodyNode.ChildNodes[j].Name].DataType.ToUpper() == "LISTBOX")
                                            {
                                                // List elements carry Code and Name children that
                                                // GetID resolves to an id. For a column on cost
                                                // center 11, when the row already has a ProductID,
                                                // the lookup gets an extra OR ProductID clause built
                                                // from that id in invariant culture. ProductID must
                                                // therefore appear earlier in the row to take part.
                                                vstr = bodyNode.ChildNodes[j].OuterXml;
                                                XmlDocument vds = new XmlDocument();
                                                vds.LoadXml(vstr);
                                                XmlNodeList xdocl = vds.SelectNodes(bodyNode.ChildNodes[j].Name);
                                                if (xdocl != null && xdocl.Count > 0)
                                                {
                                                    foreach (XmlNode xN1 in xdocl)
                                                    {
                                                        for (int z = 0; z < xN1.ChildNodes.Count; z++)
                                                        {
                                                            if (xN1.ChildNodes[z].Name == "Code")
                                                                code = xN1.ChildNodes[z].InnerText;
                                                            else if (xN1.ChildNodes[z].Name == "Name")
                                                                name = xN1.ChildNodes[z].InnerText;
                                                        }
                                                    }
                                                }
                                                if (objdoc[bodyNode.ChildNodes[j].Name].CostCenterID == "11" && objdoc[0, "ProductID"].ActualValue != "")
                                                {
                                                    long linkedProductId = Convert.ToInt64(objdoc[0, "ProductID"].ActualValue, CultureInfo.InvariantCulture);
                                                    dimstr = GetID(code, name, Convert.ToInt32(objdoc[bodyNode.ChildNodes[j].Name].CostCenterID), companyindex, " OR ProductID=" + linkedProductId.ToString(CultureInfo.InvariantCulture)).ToString();
                                                }
                                                else
                                                {
                                                    dimstr = GetID(code, name, Convert.ToInt32(objdoc[bodyNode.ChildNodes[j].Name].CostCenterID), companyindex, "").ToString();
                                                }
                                                code = name = "";
                                                // As in the header, a resolved id is written to the
                                                // column by element name and to its system-column
                                                // entry.
                                                if (dimstr != "")
                                                {
                                                    objdoc[bodyNode.ChildNodes[j].Name].ActualValue = dimstr;
                                                    objdoc[0, objdoc[bodyNode.ChildNodes[j].Name].SysColumnName].ActualValue = dimstr;
                                                }
                                                    
                                            }                                            
                                        }
                                        // After the row is read, each column still empty is
                                        // filled. A column with a local reference takes its value
                                        // from GetLinkReferenceData, or 0 when the result has no
                                        // row or no such column; any other column takes its user
                                        // default. A default containing Date names another column
                                        // whose value is copied, so a default of DocDate copies
                                        // the document date. Each column has its own try with an
                                        // empty catch, so a failure leaves that column as it is
                                        // and the loop continues.
                                        for (int n = 0; n < objdoc.lstColumn.Count; n++)
                                        {
                                            try
                                            {
                                                if (objdoc.lstColumn[n].ActualValue == "")
                                                {
                                                    int m = objdoc.lstColumn[n].LocalReference;
                                                    if (m != 0)
                                                    {
                                                        if ((objdoc[objdoc.lstColumn[n].LocalReference, ""] != null) && (objdoc[objdoc.lstColumn[n].LocalReference, ""].ActualValue != "" || objdoc[objdoc.lstColumn[n].LocalReference, ""].UserDefaultValue != ""))
                                                        {
                                                            linkdata = GetLinkReferenceData(objdoc.lstColumn[n].LocalReference, costcenterid, objdoc[objdoc.lstColumn[n].LocalReference, ""].ActualValue == "" ? Convert.ToInt32(objdoc[objdoc.lstColumn[n].LocalReference, ""].UserDefaultValue) : Convert.ToInt32(objdoc[objdoc.lstColumn[n].LocalReference, ""].ActualValue), dtdate, userId, companyindex);
                                                            if(linkdata != null && linkdata.Tables.Count >0)
                                                            {
                                                                if (linkdata.Tables[0].Rows.Count > 0 && linkdata.Tables[0].Columns.Contains(objdoc.lstColumn[n].SysColumnName))
                                                                {
                                                                    objdoc.lstColumn[n].ActualValue = linkdata.Tables[0].Rows[0][objdoc.lstColumn[n].SysColumnName].ToString();
                                                                    objdoc[0, objdoc.lstColumn[n].SysColumnName].ActualValue = linkdata.Tables[0].Rows[0][objdoc.lstColumn[n].SysColumnName].ToString();
                                                                }
                                                                else
                                                                {
                                                                    objdoc.lstColumn[n].ActualValue = "0";
                                                                    objdoc[0, objdoc.lstColumn[n].SysColumnName].ActualValue = "0";
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        //set defaults
                                                        if (objdoc[0, objdoc.lstColumn[n].SysColumnName].UserDefaultValue.Contains("Date"))
                                                        {
                                                            objdoc[0, objdoc.lstColumn[n].SysColumnName].ActualValue = objdoc[0, objdoc[0, objdoc.lstColumn[n].SysColumnName].UserDefaultValue].ActualValue;
                                                        }
                                                        else
                                                        {
                                                            objdoc.lstColumn[n].ActualValue = objdoc.lstColumn[n].UserDefaultValue;
                                                        }

                                                        // The system-column entry keeps any value it already
                                                        // holds and otherwise takes its own user default.
                                                        if (objdoc[0, objdoc.lstColumn[n].SysColumnName].ActualValue != "")
                                                            objdoc[0, objdoc.lstColumn[n].SysColumnName].ActualValue = objdoc[0, objdoc.lstColumn[n].SysColumnName].ActualValue;
                                                        else
                                                            objdoc[0, objdoc.lstColumn[n].SysColumnName].ActualValue = objdoc[0, objdoc.lstColumn[n].SysColumnName].UserDefaultValue;
                                                    }
                                                }
                                                
                                                //column level combinations
                                                int col = objdoc.lstColumn[n].CrRefID;
                                                // When a column defines a credit or debit reference,
                                                // GetAccountReferences maps the value of the column
                                                // named by CRSysColumnName or DRSysColumnName to an
                                                // account. A non-zero result becomes the column's
                                                // own CreditAccount or DebitAccount, which takes
                                                // precedence over the document accounts when that
                                                // column's Accounts entry is written. These calls
                                                // also run for columns that were already filled.
                                                if (col != 0)
                                                {
                                                    col = GetAccountReferences(objdoc.lstColumn[n].CrRefID, objdoc.lstColumn[n].CrRefColID, Convert.ToInt32(objdoc[0, objdoc.lstColumn[n].CRSysColumnName].ActualValue), companyindex);
                                                    dimstr = col.ToString();
                                                    if (dimstr != "0")
                                                        objdoc.lstColumn[n].CreditAccount = Convert.ToInt32(dimstr);
                                                }
                                                col = objdoc.lstColumn[n].DrRefID;
                                                if (col != 0)
                                                {
                                                    col = GetAccountReferences(objdoc.lstColumn[n].DrRefID, objdoc.lstColumn[n].DrRefColID, Convert.ToInt32(objdoc[0, objdoc.lstColumn[n].DRSysColumnName].ActualValue), companyindex);
                                                    dimstr = col.ToString();
                                                    if (dimstr != "0")
                                                        objdoc.lstColumn[n].DebitAccount = Convert.ToInt32(dimstr);
                                                }
                                            }
                                            catch { }
                                        }
                                        // Inventory rows get product details from
                                        // GetProductTypeDetails, passing the product id, the
                                        // branch fragment, the cost center, the company, the user,
                                        // the role and the row's unit (0 when empty). The first
                                        // result row sets the unit, the conversion and the average
                                        // rate. The converted quantity is Quantity times
                                        // Conversion, so 3 units with a conversion of 12 give 36.
                                        // Document accounts that are empty or equal to 0 are taken
                                        // from the product.
                                        if (isInventory == 1)
                                        {
                                            Ldata = GetProductTypeDetails(Convert.ToInt32(objdoc[0, "ProductID"].ActualValue), sPosGUID, costcenterid, companyindex, userId, roleId, Convert.ToInt32(objdoc[0, "Unit"].ActualValue == "" ? "0" : objdoc[0, "Unit"].ActualValue));
                                            if (Ldata != null && Ldata.Tables.Count > 0)
                                            {
                                                objdoc[0, "Unit"].ActualValue = Ldata.Tables[0].Rows[0]["uomid"].ToString();
                                                UOMConversion = Convert.ToDouble(Ldata.Tables[0].Rows[0]["Conversion"]);
                                                prodQty = Convert.ToDouble(objdoc[0, "Quantity"].ActualValue) * UOMConversion;
                                                avgrate = Convert.ToDouble(Ldata.Tables[0].Rows[0]["AvgRate"]);
                                                if (Ldata.Tables[0].Rows[0]["ProductTypeID"].ToString() == "6")
                                                    isQtyIgnored = 1;
                                                if (objdoc[0, "CreditAccount"].ActualValue == "" || objdoc[0, "CreditAccount"].ActualValue == "0")
                                                    objdoc[0, "CreditAccount"].ActualValue = Ldata.Tables[0].Rows[0]["CrAccount"].ToString();
                                                if (objdoc[0, "DebitAccount"].ActualValue == "" || objdoc[0, "DebitAccount"].ActualValue == "0")
                                                    objdoc[0, "DebitAccount"].ActualValue = Ldata.Tables[0].Rows[0]["DrAccount"].ToString();
                                            }
                                            if (Convert.ToDecimal(objdoc[0, "Gross"].ActualValue) <= 0)
                                            {
                                                objdoc[0, "Gross"].ActualValue = (Convert.ToDecimal(objdoc[0, "Quantity"].ActualValue) * Convert.ToDecimal(objdoc[0, "Rate"].ActualValue)).ToString();
                                            }
                                            // StockValue and StockValueFC are reset for each row
                                            // before being rebuilt in the Transactions part.
                                            objdoc[0,"StockValue"].ActualValue = "0";
                                            objdoc[0, "StockValueFC"].ActualValue = "0";
                                            // A \x11 character is appended to strAccountsXML ahead
                                            // of each inventory row's XML.
                                            strAccountsXML.Append("\x11");
                                        }
                                        // Each row is checked before any of its XML is written. An
                                        // empty DebitAccount, CreditAccount, AccountID or
                                        // ProductID, or one equal to 1, ends the call with an
                                        // Incorrect Value message naming the column's user name.
                                        // Earlier rows exist only in memory, so nothing is saved.
                                        if (objdoc.lstColumn.Contains(objdoc[0, "DebitAccount"]))
                                        {
                                            if (objdoc[0, "DebitAccount"].ActualValue == "" || objdoc[0, "DebitAccount"].ActualValue == "1")
                                            {
                                                // The rejection text follows anything already in
                                                // sXml, such as the authentication text. The element
                                                // is closed here because the return skips the normal
                                                // closing step.
                                                sXml.Append("Incorrect Value passed for " + objdoc[0, "DebitAccount"].UserColumnName + "</SetDocument>");
                                                oDictionary.Add("msg", sXml.ToString());
                                                dictlist.Add(oDictionary);
                                                return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                            }
                                        }
                                        if (objdoc.lstColumn.Contains(objdoc[0, "CreditAccount"]))
                                        {
                                            if (objdoc[0, "CreditAccount"].ActualValue == "" || objdoc[0, "CreditAccount"].ActualValue == "1")
                                            {
                                                sXml.Append("Incorrect Value passed for " + objdoc[0, "CreditAccount"].UserColumnName + "</SetDocument>");
                                                oDictionary.Add("msg", sXml.ToString());
                                                dictlist.Add(oDictionary);
                                                return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                            }
                                        }
                                        if (objdoc.lstColumn.Contains(objdoc[0, "AccountID"]))
                                        {
                                            if (objdoc[0, "AccountID"].ActualValue == "" || objdoc[0, "AccountID"].ActualValue == "1")
                                            {
                                                sXml.Append("Incorrect Value passed for " + objdoc[0, "AccountID"].UserColumnName + "</SetDocument>");
                                                oDictionary.Add("msg", sXml.ToString());
                                                dictlist.Add(oDictionary);
                                                return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                            }
                                        }
                                        if (objdoc.lstColumn.Contains(objdoc[0, "ProductID"]))
                                        {
                                            if (objdoc[0, "ProductID"].ActualValue == "" || objdoc[0, "ProductID"].ActualValue == "1")
                                            {
                                                sXml.Append("Incorrect Value passed for " + objdoc[0, "ProductID"].UserColumnName + "</SetDocument>");
                                                oDictionary.Add("msg", sXml.ToString());
                                                dictlist.Add(oDictionary);
                                                return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                            }

                                        }
                                        // When the matching DontSaveIf preference is true, a zero
                                        // Quantity, Rate or Gross ends the call with QtyIsZero,
                                        // RateIsZero or ValueIsZero. These preferences are read
                                        // directly, so they must exist in the document preferences
                                        // whenever the column exists.
                                        if (objdoc.lstColumn.Contains(objdoc[0, "Quantity"]) && Convert.ToBoolean(localobjpref["DontSaveIf_QtyIsZero"].PrefValue) && Convert.ToDouble(objdoc[0, "Quantity"].ActualValue) == 0)
                                        {
                                            sXml.Append("QtyIsZero</SetDocument>");
                                            oDictionary.Add("msg", sXml.ToString());
                                            dictlist.Add(oDictionary);
                                            return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                        }
                                        if (objdoc.lstColumn.Contains(objdoc[0, "Rate"]) && Convert.ToBoolean(localobjpref["DontSaveIf_RateZero"].PrefValue) && Convert.ToDouble(objdoc[0, "Rate"].ActualValue) == 0)
                                        {
                                            sXml.Append("RateIsZero</SetDocument>");
                                            oDictionary.Add("msg", sXml.ToString());
                                            dictlist.Add(oDictionary);
                                            return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                        }
                                        if (objdoc.lstColumn.Contains(objdoc[0, "Gross"]) && Convert.ToBoolean(localobjpref["DontSaveIf_ValueZero"].PrefValue) && Convert.ToDouble(objdoc[0, "Gross"].ActualValue) == 0)
                                        {
                                            sXml.Append("ValueIsZero</SetDocument>");
                                            oDictionary.Add("msg", sXml.ToString());
                                            dictlist.Add(oDictionary);
                                            return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                        }
                                        // With the Validation setting on, each mandatory column is
                                        // checked by kind. Amount columns must be non-zero
                                        // numbers, and dcNum values must not be empty, 0, or start
                                        // with 0~. dcAlpha values must not be empty, and dcCCNID
                                        // values must parse to at least 2. The first failing
                                        // column ends the call with its user name followed by is
                                        // Mandatory.
                                        if (Convert.ToBoolean(ConfigurationManager.AppSettings["Validation"]))
                                        {
                                            for (int q = 0; q < objdoc.lstColumn.Count; q++)
                                            {
                                                if (objdoc.lstColumn[q].IsMandatory == 1)
                                                {
                                                    if (objdoc.lstColumn[q].SysColumnName == "Quantity" || objdoc.lstColumn[q].SysColumnName == "Rate" || objdoc.lstColumn[q].SysColumnName == "Gross" || objdoc.lstColumn[q].SysColumnName == "Amount" || objdoc.lstColumn[q].SysColumnName == "DebitAmount" || objdoc.lstColumn[q].SysColumnName == "CreditAmount")
                                                    {
                                                        if (objdoc.lstColumn[q].ActualValue == "" || Convert.ToDouble(objdoc.lstColumn[q].ActualValue) == 0)
                                                        {
                                                            sXml.Append(objdoc.lstColumn[q].UserColumnName + " is Mandatory</SetDocument>");
                                                            oDictionary.Add("msg", sXml.ToString());
                                                            dictlist.Add(oDictionary);
                                                            return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                                        }
                                                    }
                                                    else if (objdoc.lstColumn[q].SysColumnName.ToUpper().Contains("DCNUM"))
                                                    {
                                                        if (objdoc.lstColumn[q].ActualValue == "" || objdoc.lstColumn[q].ActualValue == "0" || objdoc.lstColumn[q].ActualValue.StartsWith("0~"))
                                                        {
                                                            sXml.Append(objdoc.lstColumn[q].UserColumnName + " is Mandatory</SetDocument>");
                                                            oDictionary.Add("msg", sXml.ToString());
                                                            dictlist.Add(oDictionary);
                                                            return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                                        }
                                                    }
                                                    else if (objdoc.lstColumn[q].SysColumnName.ToUpper().Contains("DCALPHA"))
                                                    {
                                                        if (objdoc.lstColumn[q].ActualValue == "")
                                                        {
                                                            sXml.Append(objdoc.lstColumn[q].UserColumnName + " is Mandatory</SetDocument>");
                                                            oDictionary.Add("msg", sXml.ToString());
                                                            dictlist.Add(oDictionary);
                                                            return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                                        }
                                                    }
                                                    else if (objdoc.lstColumn[q].SysColumnName.ToUpper().Contains("DCCCNID"))
                                                    {
                                                        // lerror is borrowed as the parse target here; a
                                                        // non-numeric value parses to 0 and fails the check.
                                                        // The save call later assigns lerror again through
                                                        // its out parameter.
                                                        Int64.TryParse(objdoc.lstColumn[q].ActualValue, out lerror);
                                                        if (lerror < 2)
                                                        {
                                                            sXml.Append(objdoc.lstColumn[q].UserColumnName + " is Mandatory</SetDocument>");
                                                            oDictionary.Add("msg", sXml.ToString());
                                                            dictlist.Add(oDictionary);
                                                            return Request.CreateResponse(HttpStatusCode.Created, dictlist);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        strAccountsXML.Append("<Row>");
                                        DataRow dr = null;
                                        strAccountsXML.Append("<AccountsXML>");
                                        // Accounts entries are built only for inventory documents
                                        // not saved on hold whose DonotupdateAccounts preference
                                        // exists and is false. A Gross column with PostingType 3
                                        // or 4 posts the row's Gross. The column's own accounts
                                        // win when they are non-zero, otherwise the document's
                                        // DebitAccount and CreditAccount are used. Amount is Gross
                                        // times fqty and AmtFc is Gross, so Gross 100 at rate 2
                                        // gives Amount 200 and AmtFc 100.
                                        if (!action.ToUpper().Equals("SAVEONHOLD") && localobjpref["DonotupdateAccounts"] != null && !Convert.ToBoolean(localobjpref["DonotupdateAccounts"].PrefValue) && isInventory == 1)
                                        {
                                            if (objdoc[0, "Gross"].PostingType == 3 || objdoc[0, "Gross"].PostingType == 4)
                                            {
                                                gross = Convert.ToDouble(objdoc[0, "Gross"].ActualValue);
                                                Totalcreditamount += gross;
                                                strAccountsXML.Append("<Accounts DebitAccount=\"" + (objdoc[0, "Gross"].DebitAccount == 0 ? objdoc[0, "DebitAccount"].ActualValue : objdoc[0, "Gross"].DebitAccount.ToString()) + "\" ");
                                                strAccountsXML.Append("CreditAccount=\"" + (objdoc[0, "Gross"].CreditAccount == 0 ? objdoc[0, "CreditAccount"].ActualValue : objdoc[0, "Gross"].CreditAccount.ToString()) + "\"  ");
                                                strAccountsXML.Append("Amount=\"" + (Convert.ToDecimal(gross) * Convert.ToDecimal(fqty)) + "\"  ");
                                                strAccountsXML.Append("AmtFc=\"" + gross + "\"  ");
                                                strAccountsXML.Append("CurrencyID=\"" + exchangeRate + "\"  ");
                                                strAccountsXML.Append("ExchangeRate=\"" + fqty + "\"  ");
                                                strAccountsXML.Append("CommonNarration=\"" + GetValidXml(objdoc[0, "CommonNarration"].ActualValue) + "\"  >");
                                                strAccountsXML.Append("</Accounts>");
                                                dr = dtaccounts.NewRow();
                                                dr["DebitAccount"] = (objdoc[0, "Gross"].DebitAccount == 0 ? objdoc[0, "DebitAccount"].ActualValue : objdoc[0, "Gross"].DebitAccount.ToString());
                                                dr["CreditAccount"] = (objdoc[0, "Gross"].CreditAccount == 0 ? objdoc[0, "CreditAccount"].ActualValue : objdoc[0, "Gross"].CreditAccount.ToString());
                                                dr["Amount"] = gross;
                                                dr["isDebitUsed"] = false;
                                                dr["isCreditUsed"] = false;
                                                dtaccounts.Rows.Add(dr);


                                            }
                                            // Each dcNum1 to dcNum70 column that exists with
                                            // PostingType 3 or 4 posts its calculated amount. A
                                            // positive amount uses the accounts as they are. A
                                            // negative one swaps debit and credit, negates the
                                            // amounts and adds IsNegative=1, so -20 posts 20 in
                                            // the opposite direction.
                                            for (int k = 1; k <= 70; k++)
                                            {
                                                if (objdoc[0, "dcNum" + k] != null)
                                                {
                                                    if (objdoc[0, "dcNum" + k].PostingType == 3 || objdoc[0, "dcNum" + k].PostingType == 4)
                                                    {
                                                        string[] strSPL = objdoc[0, "dcNum" + k].ActualValue.Split('~');
                                                        // A single part means the column never got a
                                                        // five-part value, and an entered part of 0 is
                                                        // skipped as well; neither posts an entry.
                                                        if (strSPL.Length != 1 && strSPL[0] != "0")
                                                        {
                                                            Totalcreditamount += Convert.ToDouble(strSPL[1]);
                                                            strAccountsXML.Append("<Accounts ");
                                                            if (Convert.ToDouble(strSPL[1]) > 0)
                                                            {
                                                                strAccountsXML.Append("DebitAccount=\"" + (objdoc[0, "dcNum" + k].DebitAccount == 0 ? objdoc[0, "DebitAccount"].ActualValue : objdoc[0, "dcNum" + k].DebitAccount.ToString()) + "\" ");
                                                                strAccountsXML.Append("CreditAccount=\"" + (objdoc[0, "dcNum" + k].CreditAccount == 0 ? objdoc[0, "CreditAccount"].ActualValue : objdoc[0, "dcNum" + k].CreditAccount.ToString()) + "\"  ");
                                                                // A dcNum defined in section 4 is a footer value.
                                                                // Its amount goes to CalcFooterDistrubution together
                                                                // with the row Gross and the document total
                                                                // totalamtt to give this row's share. Other dcNum
                                                                // values use their own stored parts: index 4 for
                                                                // Amount and index 1 for AmtFc.
                                                                if (defdata.Tables[0].Select("SysColumnName='dcNum" + k + "' AND SectionID=4").Length != 0)
                                                                {
                                                                    strAccountsXML.Append("Amount=\"" + (CalcFooterDistrubution(Convert.ToDouble(strSPL[1]), Convert.ToDouble(objdoc[0, "Gross"].ActualValue), totalamtt) * Convert.ToDouble(fqty)) + "\"  ");
                                                                    strAccountsXML.Append("AmtFc=\"" + CalcFooterDistrubution(Convert.ToDouble(strSPL[1]), Convert.ToDouble(objdoc[0, "Gross"].ActualValue), totalamtt) + "\"  ");
                                                                }
                                                                else
                                                                {
                                                                    strAccountsXML.Append("Amount=\"" + strSPL[4] + "\"  ");
                                                                    strAccountsXML.Append("AmtFc=\"" + strSPL[1] + "\"  ");

                                                                }
                                                            }
                                                            else
                                                            {
                                                                strAccountsXML.Append("DebitAccount=\"" + (objdoc[0, "dcNum" + k].CreditAccount == 0 ? objdoc[0, "CreditAccount"].ActualValue : objdoc[0, "dcNum" + k].CreditAccount.ToString()) + "\" ");
                                                                strAccountsXML.Append("CreditAccount=\"" + (objdoc[0, "dcNum" + k].DebitAccount == 0 ? objdoc[0, "DebitAccount"].ActualValue : objdoc[0, "dcNum" + k].DebitAccount.ToString()) + "\"  ");
                                                                if (defdata.Tables[0].Select("SysColumnName='dcNum" + k + "' AND SectionID=4").Length != 0)
                                                                {
                                                                    strAccountsXML.Append("Amount=\"" + (CalcFooterDistrubution(Convert.ToDouble(strSPL[1]), Convert.ToDouble(objdoc[0, "Gross"].ActualValue), totalamtt) * Convert.ToDouble(fqty) * -1) + "\"  ");
                                                                    strAccountsXML.Append("AmtFc=\"" + (CalcFooterDistrubution(Convert.ToDouble(strSPL[1]), Convert.ToDouble(objdoc[0, "Gross"].ActualValue), totalamtt) * -1) + "\"  ");
                                                                }
                                                                else
                                                                {
                                                                    strAccountsXML.Append("Amount=\"" + (Convert.ToDouble(strSPL[4]) * -1) + "\"  ");
                                                                    strAccountsXML.Append("AmtFc=\"" + (Convert.ToDouble(strSPL[1]) * -1) + "\"  ");
                                                                }
                                                                strAccountsXML.Append("IsNegative=\"1\"  ");
                                                            }
                                                            // CurrencyID and ExchangeRate for a dcNum entry come
                                                            // from the parts stored with that value, not from
                                                            // the current header values.
                                                            strAccountsXML.Append("CurrencyID=\"" + strSPL[2] + "\"  ");
                                                            strAccountsXML.Append("ExchangeRate=\"" + strSPL[3] + "\"  ");
                                                            strAccountsXML.Append("CommonNarration=\"" + GetValidXml(objdoc[0, "CommonNarration"].ActualValue) + "\"  >");
                                                            strAccountsXML.Append("</Accounts>");
                                                            // The account pair is kept for bill-wise totals when
                                                            // the column has a non-footer definition. Footer
                                                            // columns are kept only on the first row, so a
                                                            // footer amount is recorded once rather than once
                                                            // per row. The recorded amount is the signed,
                                                            // undistributed value from index 1, with the
                                                            // accounts not swapped.
                                                            if (defdata.Tables[0].Select("SysColumnName='dcNum" + k + "' AND SectionID<>4").Length != 0 || notxtloop == 1)
                                                            {
                                                                dr = dtaccounts.NewRow();
                                                                dr["DebitAccount"] = (objdoc[0, "dcNum" + k].DebitAccount == 0 ? objdoc[0, "DebitAccount"].ActualValue : objdoc[0, "dcNum" + k].DebitAccount.ToString());
                                                                dr["CreditAccount"] = (objdoc[0, "dcNum" + k].CreditAccount == 0 ? objdoc[0, "CreditAccount"].ActualValue : objdoc[0, "dcNum" + k].CreditAccount.ToString());
                                                                dr["Amount"] = strSPL[1];
                                                                dr["isDebitUsed"] = false;
                                                                dr["isCreditUsed"] = false;
                                                                dtaccounts.Rows.Add(dr);
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Transactions carries the row's own fields. DocDetailsID
                                        // and LinkedInvDocDetailsID are always sent as 0.
                                        strAccountsXML.Append("</AccountsXML>");
                                        strAccountsXML.Append("<Transactions ");
                                        strAccountsXML.Append("DocSeqNo=\"" + notxtloop + "\"  ");
                                        strAccountsXML.Append("DocDetailsID=\"0\" ");
                                        strAccountsXML.Append("LinkedInvDocDetailsID=\"0\" ");
                                        strAccountsXML.Append("LinkedFieldName=\"\" ");
                                        if (isInventory == 1)
                                        {
                                            strAccountsXML.Append("ProductID=\"" + objdoc[0, "ProductID"].ActualValue + "\" ");
                                            strAccountsXML.Append("IsScheme=\"\" ");
                                            strAccountsXML.Append("Quantity=\"" + objdoc[0, "Quantity"].ActualValue + "\" ");
                                            strAccountsXML.Append("Unit=\"" + objdoc[0, "Unit"].ActualValue + "\" ");
                                            // UOMConversion and avgrate are this row's product
                                            // lookup values, or the previous row's when the lookup
                                            // returned no table.
                                            strAccountsXML.Append("UOMConversion=\"" + UOMConversion + "\" ");
                                            strAccountsXML.Append("UOMConvertedQty=\"" + prodQty + "\" ");
                                            strAccountsXML.Append("Rate=\"" + objdoc[0, "Rate"].ActualValue + "\" ");
                                            strAccountsXML.Append("Gross=\"" + objdoc[0, "Gross"].ActualValue + "\" ");
                                            strAccountsXML.Append("IsQtyIgnored=\"" + isQtyIgnored + "\" ");
                                            strAccountsXML.Append("AverageRate=\"" + avgrate + "\" ");

                                            // StockValueFC starts from Gross when the Gross column
                                            // has PostingType 2 or 4. It then adds each dcNum with
                                            // PostingType 2 or 4 and a non-zero entry, footer ones
                                            // through their distributed share. StockValue is that
                                            // total times fqty; for example, Gross 100 plus a
                                            // dcNum of 10 at rate 2 gives StockValueFC 110 and
                                            // StockValue 220.
                                            if (objdoc[0,"Gross"].PostingType == 2 || objdoc[0, "Gross"].PostingType == 4)
                                            {
                                                objdoc[0, "StockValueFC"].ActualValue = objdoc[0, "Gross"].ActualValue;
                                            }
                                            for (int k = 1; k <= 70; k++)
                                            {
                                                if (objdoc[0, "dcNum" + k] != null)
                                                {
                                                    if (objdoc[0, "dcNum" + k].PostingType == 2 || objdoc[0, "dcNum" + k].PostingType == 4)
                                                    {
                                                        string[] strSPL = objdoc[0, "dcNum" + k].ActualValue.Split('~');
                                                        if (strSPL.Length != 1 && strSPL[0] != "0")
                                                        {
                                                            if (defdata.Tables[0].Select("SysColumnName='dcNum" + k + "' AND SectionID=4").Length != 0)
                                                            {
                                                                objdoc[0, "StockValueFC"].ActualValue = (Convert.ToDecimal(objdoc[0, "StockValueFC"].ActualValue) + Convert.ToDecimal( CalcFooterDistrubution(Convert.ToDouble(strSPL[1]), Convert.ToDouble(objdoc[0, "Gross"].ActualValue), totalamtt))).ToString();
                                                            }
                                                            else
                                                            {
                                                                objdoc[0, "StockValueFC"].ActualValue = (Convert.ToDecimal(objdoc[0, "StockValueFC"].ActualValue) + Convert.ToDecimal(strSPL[1])).ToString();
                                                            }
                                                        }

                                                    }
                                                }
                                            }
                                            objdoc[0,"StockValue"].ActualValue = (Convert.ToDecimal(objdoc[0, "StockValueFC"].ActualValue) * Convert.ToDecimal(fqty)).ToString();
                                            strAccountsXML.Append("StockValue=\"" + objdoc[0, "StockValue"].ActualValue + "\" ");
                                            strAccountsXML.Append("StockValueFC=\"" + objdoc[0, "StockValueFC"].ActualValue + "\" ");
                                            strAccountsXML.Append("RefNO=\"" + objdoc[0, "RefNO"].ActualValue + "\" ");
                                            // BillDate is parsed with the configured DateFormat
                                            // and sent as dd/MMM/yyyy only when the column exists
                                            // and has a value.
                                            if(objdoc.lstColumn.Contains(objdoc[0,"BillDate"]) && objdoc[0, "BillDate"].ActualValue !="")
                                                strAccountsXML.Append("BillDate=\"" + DateTime.ParseExact(objdoc[0, "BillDate"].ActualValue, ConfigurationManager.AppSettings["DateFormat"], CultureInfo.InvariantCulture).ToString("dd/MMM/yyyy") + "\" ");
                                        }
                                        else if (isInventory == 0)
                                        {
                                            // Accounting rows pair the row AccountID with a fixed
                                            // account chosen by document type 16, 17, 28 or 29. A
                                            // positive CreditAmount puts the fixed account on the
                                            // debit side and AccountID on the credit side, and a
                                            // positive DebitAmount does the reverse. Other
                                            // document types get no fixed account attribute.
                                            // Amount is the value times fqty, and AmtFc is the
                                            // value unchanged.
                                            if (objdoc.lstColumn.Contains(objdoc[0, "CreditAmount"]) && Convert.ToDouble(objdoc[0, "CreditAmount"].ActualValue) > 0)
                                            {
                                                if (documentType == 16)
                                                    strAccountsXML.Append("DebitAccount=\"-100\" ");
                                                else if (documentType == 17)
                                                    strAccountsXML.Append("DebitAccount=\"-99\" ");
                                                else if (documentType == 28)
                                                    strAccountsXML.Append("DebitAccount=\"-97\" ");
                                                else if (documentType == 29)
                                                    strAccountsXML.Append("DebitAccount=\"-98\" ");
                                                strAccountsXML.Append("CreditAccount=\"" + objdoc[0, "AccountID"].ActualValue + "\" ");
                                                strAccountsXML.Append("Amount=\"" + (Convert.ToDecimal(objdoc[0, "CreditAmount"].ActualValue) * Convert.ToDecimal(fqty)) + "\" ");
                                                strAccountsXML.Append("AmtFc=\"" + objdoc[0, "CreditAmount"].ActualValue + "\" ");
                                            }
                                            if (objdoc.lstColumn.Contains(objdoc[0, "DebitAmount"]) && Convert.ToDouble(objdoc[0, "DebitAmount"].ActualValue) > 0)
                                            {
                                                strAccountsXML.Append("DebitAccount=\"" + objdoc[0, "AccountID"].ActualValue + "\" ");
                                                if (documentType == 16)
                                                    strAccountsXML.Append("CreditAccount=\"-100\" ");
                                                else if (documentType == 17)
                                                    strAccountsXML.Append("CreditAccount=\"-99\" ");
                                                else if (documentType == 28)
                                                    strAccountsXML.Append("CreditAccount=\"-97\" ");
                                                else if (documentType == 29)
                                                    strAccountsXML.Append("CreditAccount=\"-98\" ");
                                                strAccountsXML.Append("Amount=\"" + (Convert.ToDecimal(objdoc[0, "DebitAmount"].ActualValue) * Convert.ToDecimal(fqty)) + "\" ");
                                                strAccountsXML.Append("AmtFc=\"" + objdoc[0, "DebitAmount"].ActualValue + "\" ");
                                            }
                                            // Cheque fields are sent only when their columns exist
                                            // and hold a value, each passed through GetValidXml
                                            // before being placed in an attribute.
                                            if (objdoc.lstColumn.Contains(objdoc[0, "ChequeMaturityDate"]) && objdoc[0, "ChequeMaturityDate"].ActualValue != "")
                                                strAccountsXML.Append("ChequeMaturityDate=\"" + GetValidXml(objdoc[0, "ChequeMaturityDate"].ActualValue) + "\" ");
                                            if (objdoc.lstColumn.Contains(objdoc[0, "ChequeDate"]) && objdoc[0, "ChequeDate"].ActualValue != "")
                                                strAccountsXML.Append("ChequeDate=\"" + GetValidXml(objdoc[0, "ChequeDate"].ActualValue) + "\" ");
                                            if (objdoc.lstColumn.Contains(objdoc[0, "ChequeNumber"]) && objdoc[0, "ChequeNumber"].ActualValue != "")
                                                strAccountsXML.Append("ChequeNumber=\"" + GetValidXml(objdoc[0, "ChequeNumber"].ActualValue) + "\" ");
                                            if (objdoc.lstColumn.Contains(objdoc[0, "ChequeBankName"]) && objdoc[0, "ChequeBankName"].ActualValue != "")
                                                strAccountsXML.Append("ChequeBankName=\"" + GetValidXml(objdoc[0, "ChequeBankName"].ActualValue) + "\" ");
                                            if (objdoc.lstColumn.Contains(objdoc[0, "ChequeBookNo"]) && objdoc[0, "ChequeBookNo"].ActualValue != "")
                                                strAccountsXML.Append("ChequeBookNo=\"" + GetValidXml(objdoc[0, "ChequeBookNo"].ActualValue) + "\" ");
                                            // Denomination is sent as a fixed text whenever the
                                            // column exists, whatever its value.
                                            if (objdoc.lstColumn.Contains(objdoc[0, "Denomination"]))
                                                strAccountsXML.Append("Denomination=\"Denominations\" ");
                                            if (objdoc.lstColumn.Contains(objdoc[0, "Amount"]))
                                            {
                                                strAccountsXML.Append("Amount=\"" + (Convert.ToDecimal(objdoc[0, "Amount"].ActualValue) * Convert.ToDecimal(fqty)) + "\" ");
                                                strAccountsXML.Append("AmtFc=\"" + objdoc[0, "Amount"].ActualValue + "\" ");
                                            }
                                        }
                                        // LineNarration, currency and rate are written for every
                                        // row, and the document DebitAccount and CreditAccount are
                                        // repeated here when those columns exist.
                                        strAccountsXML.Append("LineNarration=\"" + GetValidXml(objdoc[0, "LineNarration"].ActualValue) + "\" ");
                                        strAccountsXML.Append("CurrencyID=\"" + exchangeRate + "\" ");
                                        strAccountsXML.Append("ExchangeRate=\"" + fqty + "\"  ");
                                        if (objdoc.lstColumn.Contains(objdoc[0, "DebitAccount"]))
                                            strAccountsXML.Append("DebitAccount=\"" + objdoc[0, "DebitAccount"].ActualValue + "\" ");
                                        if (objdoc.lstColumn.Contains(objdoc[0, "CreditAccount"]))
                                            strAccountsXML.Append("CreditAccount=\"" + objdoc[0, "CreditAccount"].ActualValue + "\" ");
                                        if (objdoc.lstColumn.Contains(objdoc[0, "CommonNarration"]) && objdoc[0, "CommonNarration"].ActualValue != "")
                                            strAccountsXML.Append("CommonNarration=\"" + GetValidXml(objdoc[0, "CommonNarration"].ActualValue) + "\" ");
                                        // Document type 5 marks its transactions with VoucherType
                                        // -1; the mirrored copy built after the loop changes it to
                                        // 1.
                                        if (documentType == 5)
                                            strAccountsXML.Append("VoucherType=\"-1\" ");
                                        strAccountsXML.Append("></Transactions>");
                                        // Numeric is a list of assignments, each followed by a
                                        // comma and a space, for every dcNum column in the
                                        // definition. A column never filled writes zeros with the
                                        // current currency and rate. A filled one writes its
                                        // parts, so 10~12~2~3~36 on dcNum3 gives dcNum3=10,
                                        // dcCurrID3=2, dcExchRT3=3, dcCalcNumFC3=12,
                                        // dcCalcNum3=36.
                                        strAccountsXML.Append("<Numeric Query=\"");
                                        for (int k = 1; k <= 70; k++)
                                        {
                                            if (objdoc[0, "dcNum" + k] != null)
                                            {
                                                string[] strSPL = objdoc[0, "dcNum" + k].ActualValue.Split('~');
                                                if (strSPL.Length == 1)
                                                {
                                                    strAccountsXML.Append("dcNum" + k + "=" + 0 + ", ");
                                                    strAccountsXML.Append("dcCurrID" + k + "=" + exchangeRate + ", ");
                                                    strAccountsXML.Append("dcExchRT" + k + "=" + fqty + ", ");
                                                    strAccountsXML.Append("dcCalcNumFC" + k + "=" + 0 + ", ");
                                                    strAccountsXML.Append("dcCalcNum" + k + "=" + 0 + ", ");
                                                }
                                                else
                                                {
                                                    strAccountsXML.Append("dcNum" + k + "=" + strSPL[0] + ", ");
                                                    strAccountsXML.Append("dcCurrID" + k + "=" + strSPL[2] + ", ");
                                                    strAccountsXML.Append("dcExchRT" + k + "=" + strSPL[3] + ", ");
                                                    // Footer dcNum columns write this row's distributed
                                                    // share as dcCalcNumFC, and that share times fqty as
                                                    // dcCalcNum.
                                                    if (defdata.Tables[0].Select("SysColumnName='dcNum" + k + "' AND SectionID=4").Length != 0)
                                                    {
                                                        strAccountsXML.Append("dcCalcNumFC" + k + "=" + CalcFooterDistrubution(Convert.ToDouble(strSPL[1]), Convert.ToDouble(objdoc[0, "Gross"].ActualValue), totalamtt) + ", ");
                                                        strAccountsXML.Append("dcCalcNum" + k + "=" + (CalcFooterDistrubution(Convert.ToDouble(strSPL[1]), Convert.ToDouble(objdoc[0, "Gross"].ActualValue), totalamtt) * Convert.ToDouble(fqty)) + ", ");
                                                    }
                                                    else
                                                    {
                                                        strAccountsXML.Append("dcCalcNumFC" + k + "=" + strSPL[1] + ", ");
                                                        strAccountsXML.Append("dcCalcNum" + k + "=" + strSPL[4] + ", ");
                                                    }
                                                }
                                            }
                                        }

                                        strAccountsXML.Append("\" ></Numeric>");
                                        // Alpha lists dcAlpha1 to dcAlpha200 in the same
                                        // assignment form. Each value passes through GetValidXml,
                                        // and its single quotes are doubled inside the quoted
                                        // literal. Empty values are still written, as two single
                                        // quotes.
                                        strAccountsXML.Append("<Alpha Query=\"");
                                        for (int k = 1; k <= 200; k++)
                                        {
                                            if (objdoc[0, "dcAlpha" + k] != null)
                                            {
                                                strAccountsXML.Append("dcAlpha" + k + "='" + GetValidXml(objdoc[0, "dcAlpha" + k].ActualValue).Replace("'", "''") + "', ");
                                            }
                                        }
                                        strAccountsXML.Append("\" ></Alpha>");
                                        // CostCenters lists each dcCCNID1 to dcCCNID73 column
                                        // whose value is neither empty nor 0. Transfer columns
                                        // also write a -dcCCNID entry from the column of that name
                                        // and record both texts in lstTransfer. When dcCCNID1 or
                                        // dcCCNID2 has no value, the non-zero division or branch
                                        // id found earlier is used.
                                        strAccountsXML.Append("<CostCenters Query=\"");
                                        for (int k = 1; k <= 73; k++)
                                        {
                                            if (objdoc[0, "dcCCNID" + k] != null && (objdoc[0, "dcCCNID" + k].ActualValue != "" && objdoc[0, "dcCCNID" + k].ActualValue != "0"))
                                            {
                                                    strAccountsXML.Append("dcCCNID" + k + "=" + objdoc[0, "dcCCNID" + k].ActualValue + ", ");
                                                    if (objdoc[0, "dcCCNID" + k].IsTransfer == 1)
                                                    {
                                                        strAccountsXML.Append("-dcCCNID" + k + "=" + objdoc[0, "-dcCCNID" + k].ActualValue + ", ");
                                                        localobjpl = new DocPreferencesList();
                                                        localobjpl.PrefName = "dcCCNID" + k + "=" + objdoc[0, "dcCCNID" + k].ActualValue + ", ";
                                                        localobjpl.PrefValue = "-dcCCNID" + k + "=" + objdoc[0, "-dcCCNID" + k].ActualValue + ", "; ;
                                                        lstTransfer.Add(localobjpl);
                                                    }
                                            }
                                            else if (k == 1 || k == 2)
                                            {
                                                if (k == 1 && deptid != 0)
                                                    strAccountsXML.Append("dcCCNID" + k + "=" + deptid + ", ");
                                                else if (k == 2 && branchid != 0)
                                                    strAccountsXML.Append("dcCCNID" + k + "=" + branchid + ", ");
                                            }
                                        }
                                        strAccountsXML.Append("\" ></CostCenters>");
                                        strAccountsXML.Append("<EXTRAXML>");
                                        // For accounting documents, prefdata and myPrefdata hold
                                        // GetDetails type 2 results for the credit side and the
                                        // debit side. They are picked from AccountID and the fixed
                                        // document-type account according to which amount is
                                        // positive. The CreditAccount and DebitAccount columns
                                        // replace them when those columns exist.
                                        if (isInventory == 0)
                                        {
                                            if (objdoc.lstColumn.Contains(objdoc[0, "CreditAmount"]) && Convert.ToDouble(objdoc[0, "CreditAmount"].ActualValue) > 0)
                                            {
                                                prefdata = GetDetails(Convert.ToInt32(objdoc[0, "AccountID"].ActualValue), 2, companyindex);
                                                if (documentType == 16)
                                                    myPrefdata = GetDetails(-100, 2, companyindex);
                                                else if(documentType == 17)
                                                    myPrefdata = GetDetails(-99, 2, companyindex);
                                                else if (documentType == 28)
                                                    myPrefdata = GetDetails(-97, 2, companyindex);
                                                else if (documentType == 29)
                                                    myPrefdata = GetDetails(-98, 2, companyindex);
                                            }
                                            if (objdoc.lstColumn.Contains(objdoc[0, "DebitAmount"]) && Convert.ToDouble(objdoc[0, "DebitAmount"].ActualValue) > 0)
                                            {
                                                if (documentType == 16)
                                                    prefdata = GetDetails(-100, 2, companyindex);
                                                else if (documentType == 17)
                                                    prefdata = GetDetails(-99, 2, companyindex);
                                                else if (documentType == 28)
                                                    prefdata = GetDetails(-97, 2, companyindex);
                                                else if (documentType == 29)
                                                    prefdata = GetDetails(-98, 2, companyindex);
                                                myPrefdata = GetDetails(Convert.ToInt32(objdoc[0, "AccountID"].ActualValue), 2, companyindex);
                                            }
                                            if (objdoc.lstColumn.Contains(objdoc[0, "CreditAccount"]))
                                                prefdata = GetDetails(Convert.ToInt32(objdoc[0, "CreditAccount"].ActualValue), 2, companyindex);
                                            if (objdoc.lstColumn.Contains(objdoc[0, "DebitAccount"]))
                                                myPrefdata = GetDetails(Convert.ToInt32(objdoc[0, "DebitAccount"].ActualValue), 2, companyindex);
                                            // Bill-wise rows are written only when all of these
                                            // hold: DonotupdateAccounts is absent or false, both
                                            // sides were found, and at least one side is
                                            // bill-wise.
                                            if ((localobjpref.lstColumn.Contains(localobjpref["DonotupdateAccounts"])? !Convert.ToBoolean(localobjpref["DonotupdateAccounts"].PrefValue):true) && prefdata != null &&  myPrefdata != null && prefdata.Tables[0].Rows.Count > 0 && myPrefdata.Tables[0].Rows.Count > 0)
                                            {
                                                if (Convert.ToBoolean(prefdata.Tables[0].Rows[0]["IsBillwise"]) || Convert.ToBoolean(myPrefdata.Tables[0].Rows[0]["IsBillwise"]))
                                                {
                                                    strAccountsXML.Append("<BillWise>");
                                                    // Each BillWise/Row from the body gives a DocNo and
                                                    // an Amount. The credit side's attributes carry the
                                                    // negated amount and the debit side's the positive
                                                    // amount, and attributes are appended for each side
                                                    // that is bill-wise.
                                                    if (billWiseXml != "")
                                                    {
                                                        XmlDocument dsBillWise = new XmlDocument();
                                                        dsBillWise.LoadXml(billWiseXml);
                                                        XmlNodeList BillWiseNodes = dsBillWise.SelectNodes("BillWise/Row");
                                                        if (BillWiseNodes != null && BillWiseNodes.Count > 0)
                                                        {
                                                            foreach (XmlNode sXMLNode in BillWiseNodes)
                                                            {
                                                                for (int i = 0; i < sXMLNode.ChildNodes.Count; i++)
                                                                {
                                                                    if (sXMLNode.ChildNodes[i].Name == "DocNo")
                                                                        billDocNo = sXMLNode.ChildNodes[i].InnerText;
                                                                    else if (sXMLNode.ChildNodes[i].Name == "Amount")
                                                                        stockvalue = Convert.ToDouble(sXMLNode.ChildNodes[i].InnerText);
                                                                }
                                                                // billTotal adds up the bill amounts so the part not
                                                                // covered by listed bills can be found afterwards.
                                                                billTotal += stockvalue;
                                                                strAccountsXML.Append("<Row DocSeqNo=\"" + notxtloop + "\" ");
                                                                if (Convert.ToBoolean(prefdata.Tables[0].Rows[0]["IsBillwise"]))
                                                                {
                                                                    strAccountsXML.Append("AccountID=\"" + prefdata.Tables[0].Rows[0]["AccountID"].ToString() + "\"  ");
                                                                    strAccountsXML.Append("AmountFC=\"" + -(stockvalue) + "\" ");
                                                                    strAccountsXML.Append("AdjAmount=\"" + (-Convert.ToDecimal(stockvalue) * Convert.ToDecimal(fqty)) + "\" ");
                                                                }
                                                                if (Convert.ToBoolean(myPrefdata.Tables[0].Rows[0]["IsBillwise"]))
                                                                {
                                                                    strAccountsXML.Append("AccountID=\"" + myPrefdata.Tables[0].Rows[0]["AccountID"].ToString() + "\"  ");
                                                                    strAccountsXML.Append("AmountFC=\"" + (stockvalue) + "\" ");
                                                                    strAccountsXML.Append("AdjAmount=\"" + (Convert.ToDecimal(stockvalue) * Convert.ToDecimal(fqty)) + "\" ");
                                                                }
                                                                strAccountsXML.Append("AdjCurrID=\"" + exchangeRate + "\" ");
                                                                strAccountsXML.Append("AdjExchRT=\"" + fqty + "\" ");
                                                                // A non-empty DocNo is looked up in com_billwise
                                                                // with its single quotes doubled. A match is sent as
                                                                // an adjustment of that existing reference, with its
                                                                // status, sequence and dates; otherwise the row is
                                                                // marked as a new reference.
                                                                referncedata = null;
                                                                if (billDocNo != "")
                                                                    referncedata = new General().ExecuteQuery(" SELECT StatusID RefStatusID,DocNo RefDocNo ,DocSeqNo RefDocSeqNo,"
                                                                           + "REPLACE(CONVERT(VARCHAR(11), convert(datetime,DocDate), 106), ' ', '/') RefDocDate,"
                                                                           + "REPLACE(CONVERT(VARCHAR(11), convert(datetime,DocDueDate), 106), ' ', '/') RefDocDueDate"
                                                                           + " FROM com_billwise WITH(NOLOCK) WHERE DocNo='" + billDocNo.Replace("'", "''") + "'", companyindex);
                                                                if (referncedata != null && referncedata.Tables.Count > 0 && referncedata.Tables[0].Rows.Count > 0)
                                                                {
                                                                    strAccountsXML.Append("IsNewReference=\"" + 0 + "\" ");
                                                                    strAccountsXML.Append("RefDocNo=\"" + referncedata.Tables[0].Rows[0]["RefDocNo"].ToString() + "\" ");
                                                                    strAccountsXML.Append("RefStatusID=\"" + referncedata.Tables[0].Rows[0]["RefStatusID"].ToString() + "\" ");
                                                                    strAccountsXML.Append("RefDocSeqNo=\"" + referncedata.Tables[0].Rows[0]["RefDocSeqNo"].ToString() + "\" ");
                                                                    strAccountsXML.Append("RefDocDate=\"" + referncedata.Tables[0].Rows[0]["RefDocDate"].ToString() + "\" ");
                                                                    strAccountsXML.Append("RefDocDueDate=\"" + referncedata.Tables[0].Rows[0]["RefDocDueDate"].ToString() + "\" ");
                                                                }
                                                                else
                                                                {
                                                                    strAccountsXML.Append("IsNewReference=\"" + 1 + "\" ");
                                                                }
                                                                strAccountsXML.Append("Narration=\"\" ");
                                                                strAccountsXML.Append("IsDocPDC=\"" + 0 + "\" >");
                                                                strAccountsXML.Append("</Row>");
                                                            }
                                                        }
                                                    }
                                                    // The part of the amount not covered by the listed
                                                    // bills becomes one new reference. The last matching
                                                    // assignment wins, so Amount takes precedence over
                                                    // DebitAmount and CreditAmount. For example, an
                                                    // Amount of 500 with bill rows totalling 300 leaves
                                                    // 200, and a zero remainder writes no extra row.
                                                    if (objdoc.lstColumn.Contains(objdoc[0, "CreditAmount"]) && Convert.ToDouble(objdoc[0, "CreditAmount"].ActualValue) > 0)
                                                        stockvalue = Convert.ToDouble(objdoc[0, "CreditAmount"].ActualValue) - billTotal;
                                                    if (objdoc.lstColumn.Contains(objdoc[0, "DebitAmount"]) && Convert.ToDouble(objdoc[0, "DebitAmount"].ActualValue) > 0)
                                                        stockvalue = Convert.ToDouble(objdoc[0, "DebitAmount"].ActualValue) - billTotal;
                                                    if (objdoc.lstColumn.Contains(objdoc[0, "Amount"]))
                                                        stockvalue = Convert.ToDouble(objdoc[0, "Amount"].ActualValue) - billTotal;
                                                    if (stockvalue != 0)
                                                    {
                                                        strAccountsXML.Append("<Row DocSeqNo=\"" + notxtloop + "\" ");
                                                        if (Convert.ToBoolean(prefdata.Tables[0].Rows[0]["IsBillwise"]))
                                                        {
                                                            strAccountsXML.Append("AccountID=\"" + prefdata.Tables[0].Rows[0]["AccountID"].ToString() + "\"  ");
                                                            strAccountsXML.Append("AmountFC=\"" + -(stockvalue) + "\" ");
                                                            strAccountsXML.Append("AdjAmount=\"" + (-Convert.ToDecimal(stockvalue) * Convert.ToDecimal(fqty)) + "\" ");
                                                        }
                                                        if (Convert.ToBoolean(myPrefdata.Tables[0].Rows[0]["IsBillwise"]))
                                                        {
                                                            strAccountsXML.Append("AccountID=\"" + myPrefdata.Tables[0].Rows[0]["AccountID"].ToString() + "\"  ");
                                                            strAccountsXML.Append("AmountFC=\"" + (stockvalue) + "\" ");
                                                            strAccountsXML.Append("AdjAmount=\"" + (Convert.ToDecimal(stockvalue) * Convert.ToDecimal(fqty)) + "\" ");
                                                        }
                                                        strAccountsXML.Append("AdjCurrID=\"" + exchangeRate + "\" ");
                                                        strAccountsXML.Append("AdjExchRT=\"" + fqty + "\" ");
                                                        strAccountsXML.Append("IsNewReference=\"" + 1 + "\" ");
                                                        strAccountsXML.Append("Narration=\"\" ");
                                                        strAccountsXML.Append("IsDocPDC=\"" + 0 + "\" >");
                                                        strAccountsXML.Append("</Row>");
                                                    }
                                                    strAccountsXML.Append("</BillWise>");
                                                }
                                            }
                                        }
                                        strAccountsXML.Append("</EXTRAXML>");
                                        strAccountsXML.Append("</Row>");
                                        // notxtloop advances once per body row, after all of that
                                        // row's XML is written.
                                        notxtloop++;
                                        // Columns with a local reference in section 3 are cleared
                                        // so the next row fetches its own referenced values
                                        // instead of keeping this row's.
                                        for (int k = 0; k < objdoc.lstColumn.Count; k++)
                                        {
                                            int m = objdoc.lstColumn[k].LocalReference;
                                            if (m != 0 && objdoc.lstColumn[k].SectionID == 3)
                                                objdoc.lstColumn[k].ActualValue = "";
                                        }
                                    }
                                    if (isInventory == 0)
                                        strAccountsXML.Append("</DocumentXML>");
                                }
                                sqry = strAccountsXML.ToString();
                                
                                // For document type 5 the transaction XML is doubled. The first
                                // copy has every -dcCCNID entry removed. The second copy has the
                                // plain dcCCNID entries of transfer columns removed, its -dcCCNID
                                // entries renamed to dcCCNID, and VoucherType -1 changed to 1. For
                                // example, dcCCNID3=10 paired with -dcCCNID3=12 leaves dcCCNID3=10
                                // in the first copy and dcCCNID3=12 in the second.
                                if (documentType == 5)
                                {
                                    lnarr = sqry;                       
                                    for(int k = 0; k < lstTransfer.Count; k++)
                                    {
                                        sqry = sqry.Replace(lstTransfer[k].PrefValue, "");
                                        lnarr = lnarr.Replace(lstTransfer[k].PrefName, "");
                                        lnarr = lnarr.Replace(lstTransfer[k].PrefValue, lstTransfer[k].PrefValue.Replace("-",""));
                                    }
                                    if (lnarr.Contains("VoucherType=\"-1\" "))
                                        lnarr = lnarr.Replace("VoucherType=\"-1\" ", "VoucherType=\"1\" ");

                                    sqry = sqry + lnarr;
                                }
                                // strXML is the document-level XML. Its root attributes mark a
                                // save on hold, or a revision carrying the ReviseReason text, and
                                // it always contains an empty ScheduleActivityXml. Action is
                                // compared case-insensitively, and any other action adds no
                                // attribute.
                                StringBuilder strXML = new StringBuilder();
                                strXML.Append("<XML ");
                                if (action.ToUpper().Equals("SAVEONHOLD"))
                                    strXML.Append("status=\"SaveonHold\" ");
                                else if (action.ToUpper().Equals("REVISE"))
                                {
                                    strXML.Append("IsRevision=\"1\" ");
                                    strXML.Append("ReviseReason=\"" + reasonid + "\" ");
                                }
                                strXML.Append(" >");
                                strXML.Append("<ScheduleActivityXml>");
                                strXML.Append("</ScheduleActivityXml>");
                                // For inventory documents not saved on hold and with accounts
                                // enabled, bill-wise rows are built from dtaccounts. Each credit
                                // account is totalled once over its unused rows and, if bill-wise,
                                // sent as one negative new reference; debit accounts follow as
                                // positive references. Two rows crediting the same bill-wise
                                // account with 100 and 20 give one Row with AmountFC -120. The
                                // result replaces billWiseXml, or empties it when no row was
                                // written.
                                if (isInventory == 1 && !action.ToUpper().Equals("SAVEONHOLD"))
                                {
                                    if (localobjpref["DonotupdateAccounts"] != null && !Convert.ToBoolean(localobjpref["DonotupdateAccounts"].PrefValue) && dtaccounts != null && dtaccounts.Rows.Count > 0)
                                    {
                                        StringBuilder bl = new StringBuilder();
                                        double balamnt = 0;
                                        bl.Append("<BillWise>");
                                        for (int i = 0; i < dtaccounts.Rows.Count; i++)
                                        {
                                            // After an account's first encounter, every row
                                            // sharing it is flagged as used, whether or not the
                                            // account is bill-wise, so each account is looked up
                                            // and totalled once.
                                            if (Convert.ToBoolean(dtaccounts.Rows[i]["isCreditUsed"]) == false)
                                            {
                                                prefdata = GetDetails(Convert.ToInt32(dtaccounts.Rows[i]["CreditAccount"].ToString()), 2, companyindex);
                                                if (prefdata != null && prefdata.Tables[0].Rows.Count > 0 && Convert.ToBoolean(prefdata.Tables[0].Rows[0]["IsBillwise"]))
                                                {
                                                    // Compute sums Amount over the rows with this
                                                    // account not yet flagged, which at this point are
                                                    // all rows carrying it.
                                                    balamnt = (double)Convert.ToDecimal(dtaccounts.Compute("Sum(Amount)", "CreditAccount=" + dtaccounts.Rows[i]["CreditAccount"].ToString() + " and isCreditUsed=0"));

                                                    bl.Append("<Row DocSeqNo=\"1\" ");
                                                    bl.Append("AccountID=\"" + dtaccounts.Rows[i]["CreditAccount"].ToString() + "\"  ");
                                                    bl.Append("AmountFC=\"" + -(balamnt) + "\" ");
                                                    bl.Append("AdjAmount=\"" + (-Convert.ToDecimal(balamnt) * Convert.ToDecimal(fqty)) + "\" ");
                                                    bl.Append("AdjCurrID=\"" + exchangeRate + "\" ");
                                                    bl.Append("AdjExchRT=\"" + fqty + "\" ");
                                                    bl.Append("IsNewReference=\"" + 1 + "\" ");
                                                    bl.Append("Narration=\"\" ");
                                                    bl.Append("IsDocPDC=\"" + 0 + "\" >");
                                                    bl.Append("</Row>");
                                                }
                                            }
                                            foreach (DataRow drow in dtaccounts.Rows)
                                            {
                                                if (drow["CreditAccount"].ToString() == dtaccounts.Rows[i]["CreditAccount"].ToString() && Convert.ToBoolean(drow["isCreditUsed"]) == false)
                                                    drow["isCreditUsed"] = true;
                                            }
                                        }
                                        for (int i = 0; i < dtaccounts.Rows.Count; i++)
                                        {
                                            if (Convert.ToBoolean(dtaccounts.Rows[i]["isDebitUsed"]) == false)
                                            {
                                                myPrefdata = GetDetails(Convert.ToInt32(dtaccounts.Rows[i]["DebitAccount"].ToString()), 2, companyindex);
                                                if (myPrefdata != null && myPrefdata.Tables[0].Rows.Count > 0 && Convert.ToBoolean(myPrefdata.Tables[0].Rows[0]["IsBillwise"]))
                                                {
                                                    balamnt = (double)Convert.ToDecimal(dtaccounts.Compute("Sum(Amount)", "DebitAccount=" + dtaccounts.Rows[i]["DebitAccount"].ToString() + " and isDebitUsed=0"));

                                                    bl.Append("<Row DocSeqNo=\"1\" ");
                                                    bl.Append("AccountID=\"" + dtaccounts.Rows[i]["DebitAccount"].ToString() + "\"  ");
                                                    bl.Append("AmountFC=\"" + balamnt + "\" ");
                                                    bl.Append("AdjAmount=\"" + (Convert.ToDecimal(balamnt) * Convert.ToDecimal(fqty))+ "\" ");
                                                    bl.Append("AdjCurrID=\"" + exchangeRate + "\" ");
                                                    bl.Append("AdjExchRT=\"" + fqty + "\" ");
                                                    bl.Append("IsNewReference=\"" + 1 + "\" ");
                                                    bl.Append("Narration=\"\" ");
                                                    bl.Append("IsDocPDC=\"" + 0 + "\" >");
                                                    bl.Append("</Row>");
                                                }
                                            }
                                            foreach (DataRow drow in dtaccounts.Rows)
                                            {
                                                if (drow["DebitAccount"].ToString() == dtaccounts.Rows[i]["DebitAccount"].ToString() && Convert.ToBoolean(drow["isDebitUsed"]) == false)
                                                    drow["isDebitUsed"] = true;
                                            }
                                        }
                                        bl.Append("</BillWise>");
                                        billWiseXml = bl.ToString();
                                        if (billWiseXml.Contains("<BillWise></BillWise>"))
                                            billWiseXml = "";
                                    }

                                    // Payment terms are added when the Enable Payment Terms
                                    // preference is true, so that preference must exist. Details
                                    // of the document CreditAccount and DebitAccount decide the
                                    // side. With isappr true and a bill-wise credit account, the
                                    // terms go on the credit account; with isappr false and a
                                    // bill-wise debit account, they go on the debit account.
                                    if (Convert.ToBoolean(localobjpref["Enable Payment Terms"].PrefValue))
                                    {
                                        prefdata = GetDetails(Convert.ToInt32(objdoc[0, "CreditAccount"].ActualValue), 2, companyindex);
                                        myPrefdata = GetDetails(Convert.ToInt32(objdoc[0, "DebitAccount"].ActualValue), 2, companyindex);
                                        if (prefdata != null && myPrefdata != null && prefdata.Tables[0].Rows.Count > 0 && myPrefdata.Tables[0].Rows.Count > 0)
                                        {
                                            if (isappr && Convert.ToBoolean(prefdata.Tables[0].Rows[0]["IsBillwise"]))
                                            {
                                                strXML.Append("<Paymentterms>");
                                                // Terms come from the profile named by the
                                                // PaymentProfileID setting. Each term Row gets
                                                // Totalcreditamount times its percentage divided by
                                                // 100, so a total of 1000 and a 30 percent term give
                                                // 300.
                                                int ppfid = Convert.ToInt32(ConfigurationManager.AppSettings["PaymentProfileID"]);
                                                DataSet pdrows = new General().ExecuteQuery("select pt.*,pp.ProfileName from Acc_PaymentDiscountTerms pt,Acc_PaymentDiscountProfile pp where pp.ProfileID=pt.ProfileID and pp.ProfileID=" + ppfid, companyindex);
                                                if (pdrows != null && pdrows.Tables.Count > 0)
                                                {
                                                    string basedate = DateTime.Now.ToString("dd/MMM/yyyy");
                                                    string ldate,dtym = DateTime.Now.ToString("dd/MMM/yyyy");
                                                    for (int w = 0; w < pdrows.Tables[0].Rows.Count; w++)
                                                    {
                                                        strXML.Append("<Row ");
                                                        strXML.Append("Percentage=\"" + pdrows.Tables[0].Rows[w]["percentage"] + "\" ");
                                                        strXML.Append("Accountid=\"" + objdoc[0, "CreditAccount"].ActualValue + "\" ");
                                                        strXML.Append("Amount=\"" + Totalcreditamount * Convert.ToDouble(pdrows.Tables[0].Rows[w]["percentage"]) / 100 + "\" ");
                                                        strXML.Append("Days=\"" + pdrows.Tables[0].Rows[w]["Days"] + "\"  ");
                                                        // When BasedOn is 1, the base date is the document
                                                        // date. Otherwise it is the value of the column
                                                        // named by the Paymenttermsbasedon preference when
                                                        // that is non-empty, else the previous term's base
                                                        // date (the current date for the first term). A
                                                        // Period of 1 adds Days as days, any other period
                                                        // adds it as months, so Days 2 gives two days or two
                                                        // months later.
                                                        if (pdrows.Tables[0].Rows[w]["BasedOn"].ToString() == "1")
                                                            basedate = dtdate;
                                                        else if (objdoc[0, localobjpref["Paymenttermsbasedon"].PrefValue].ActualValue != "" && objdoc[0, localobjpref["Paymenttermsbasedon"].PrefValue].ActualValue != null)
                                                            basedate = objdoc[0, localobjpref["Paymenttermsbasedon"].PrefValue].ActualValue;
                                                        if (pdrows.Tables[0].Rows[w]["Period"].ToString() == "1")
                                                        {
                                                            ldate = Convert.ToDateTime(basedate).AddDays(Convert.ToInt32(pdrows.Tables[0].Rows[w]["Days"])).ToString("dd/MMM/yyyy");
                                                            dtym = Convert.ToDateTime(ldate).ToString("dd/MMM/yyyy");

                                                        }
                                                        else
                                                        {
                                                            ldate = Convert.ToDateTime(basedate).AddMonths(Convert.ToInt32(pdrows.Tables[0].Rows[w]["Days"])).ToString("dd/MMM/yyyy");
                                                            dtym = Convert.ToDateTime(ldate).ToString("dd/MMM/yyyy");
                                                        }
                                                        strXML.Append("DueDate=\"" + dtym + "\" ");
                                                        strXML.Append("Period=\"" + pdrows.Tables[0].Rows[w]["Period"] + "\"  ");
                                                        strXML.Append("BasedOn=\"" + pdrows.Tables[0].Rows[w]["BasedOn"] + "\"  ");
                                                        strXML.Append("ProfileId=\"" + pdrows.Tables[0].Rows[w]["ProfileID"] + "\"  ");
                                                        strXML.Append("ProfileName=\"" + pdrows.Tables[0].Rows[w]["ProfileName"] + "\" ");
                                                        strXML.Append("BaseDate=\"" + basedate + "\" ");
                                                        strXML.Append("Remarks=\"" + pdrows.Tables[0].Rows[w]["Remarks"] + "\"  /> ");
                                                    }

                                                }
                                                strXML.Append("</Paymentterms>");
                                            }
                                            else if (!isappr && Convert.ToBoolean(myPrefdata.Tables[0].Rows[0]["IsBillwise"]))
                                            {
                                                // This mirrors the credit-side terms above but names
                                                // the document DebitAccount in each Row; amounts and
                                                // dates are computed the same way.
                                                strXML.Append("<Paymentterms>");
                                                int ppfid = Convert.ToInt32(ConfigurationManager.AppSettings["PaymentProfileID"]);
                                                DataSet pdrows = new General().ExecuteQuery("select pt.*,pp.ProfileName from Acc_PaymentDiscountTerms pt,Acc_PaymentDiscountProfile pp where pp.ProfileID=pt.ProfileID and pp.ProfileID=" + ppfid, companyindex);
                                                if (pdrows != null && pdrows.Tables.Count > 0)
                                                {
                                                    string basedate = DateTime.Now.ToString("dd/MMM/yyyy");
                                                    string ldate, dtym = DateTime.Now.ToString("dd/MMM/yyyy");
                                                    for (int w = 0; w < pdrows.Tables[0].Rows.Count; w++)
                                                    {
                                                        strXML.Append("<Row ");
                                                        strXML.Append("Percentage=\"" + pdrows.Tables[0].Rows[w]["percentage"] + "\" ");
                                                        strXML.Append("Accountid=\"" + objdoc[0, "DebitAccount"].ActualValue + "\" ");
                                                        strXML.Append("Amount=\"" + Totalcreditamount * Convert.ToDouble(pdrows.Tables[0].Rows[w]["percentage"]) / 100 + "\" ");
                                                        strXML.Append("Days=\"" + pdrows.Tables[0].Rows[w]["Days"] + "\"  ");
                                                        if (pdrows.Tables[0].Rows[w]["BasedOn"].ToString() == "1")
                                                            basedate = dtdate;
                                                        else if (objdoc[0, localobjpref["Paymenttermsbasedon"].PrefValue].ActualValue != "" && objdoc[0, localobjpref["Paymenttermsbasedon"].PrefValue].ActualValue != null)
                                                            basedate = objdoc[0, localobjpref["Paymenttermsbasedon"].PrefValue].ActualValue;
                                                        if (pdrows.Tables[0].Rows[w]["Period"].ToString() == "1")
                                                        {
                                                            ldate = Convert.ToDateTime(basedate).AddDays(Convert.ToInt32(pdrows.Tables[0].Rows[w]["Days"])).ToString("dd/MMM/yyyy");
                                                            dtym = Convert.ToDateTime(ldate).ToString("dd/MMM/yyyy");

                                                        }
                                                        else
                                                        {
                                                            ldate = Convert.ToDateTime(basedate).AddMonths(Convert.ToInt32(pdrows.Tables[0].Rows[w]["Days"])).ToString("dd/MMM/yyyy");
                                                            dtym = Convert.ToDateTime(ldate).ToString("dd/MMM/yyyy");
                                                        }
                                                        strXML.Append("DueDate=\"" + dtym + "\" ");
                                                        strXML.Append("Period=\"" + pdrows.Tables[0].Rows[w]["Period"] + "\"  ");
                                                        strXML.Append("BasedOn=\"" + pdrows.Tables[0].Rows[w]["BasedOn"] + "\"  ");
                                                        strXML.Append("ProfileId=\"" + pdrows.Tables[0].Rows[w]["ProfileID"] + "\"  ");
                                                        strXML.Append("ProfileName=\"" + pdrows.Tables[0].Rows[w]["ProfileName"] + "\" ");
                                                        strXML.Append("BaseDate=\"" + basedate + "\" ");
                                                        strXML.Append("Remarks=\"" + pdrows.Tables[0].Rows[w]["Remarks"] + "\"  /> ");
                                                    }

                                                }
                                                strXML.Append("</Paymentterms>");
                                            }
                                        }
                                    }

                                }
                                // vstr is reused to hold the finished document-level XML passed to
                                // the save procedure.
                                strXML.Append("</XML>");
                                vstr = strXML.ToString();

                                //insert
                                int rowno = 0;
                                int docid = 0;
                                string strename = "";
                                DataSet subdata = null;
                                // A document already stored with the same cost center, prefix and
                                // number supplies docid for the save procedure; with no match,
                                // docid stays 0. The prefix and number come from the header
                                // DocPrefix and DocNo and are quoted with doubled single quotes.
                                if (isInventory == 1)
                                {
                                    strename = "SELECT DISTINCT DocID FROM INV_DocDetails WITH(NOLOCK) WHERE CostCenterID=" + costcenterid + " AND DocPrefix='" + sref.Replace("'", "''") + "' AND DocNumber='" + snum.Replace("'", "''") + "'";
                                }
                                else if (isInventory == 0)
                                {
                                    strename = "SELECT DISTINCT DocID FROM ACC_DocDetails WITH(NOLOCK) WHERE CostCenterID=" + costcenterid + " AND DocPrefix='" + sref.Replace("'", "''") + "' AND DocNumber='" + snum.Replace("'", "''") + "'";
                                }
                                subdata = new General().ExecuteQuery(strename, companyindex);
                                if (subdata != null && subdata.Tables.Count > 0 && subdata.Tables[0].Rows.Count > 0)
                                {
                                    docid = Convert.ToInt32(subdata.Tables[0].Rows[0]["DocID"].ToString());
                                }
                                // The first WorkFlowID defined for the cost center and for the
                                // user's role or the user becomes rowno, which is passed as the
                                // workflow id; it is 0 when none exists.
                                strename = @"SELECT DISTINCT WD.WorkFlowID FROM COM_WorkFlow WF WITH(NOLOCK)
                                             LEFT JOIN COM_WorkFlowDef WD WITH(NOLOCK) ON WD.WorkFlowID=WF.WorkFlowID
                                             WHERE WD.CostCenterID=" + costcenterid + " AND (RoleID=" + roleId + " OR UserID=" + userId + ")";
                                subdata = new General().ExecuteQuery(strename, companyindex);
                                if (subdata != null && subdata.Tables.Count > 0 && subdata.Tables[0].Rows.Count > 0)
                                {
                                    rowno = Convert.ToInt32(subdata.Tables[0].Rows[0]["WorkFlowID"].ToString());
                                }
                                // Parameters are positional and must match each procedure. The
                                // inventory call adds the bill-wise XML after the transaction XML
                                // and an extra XML slot after the role id, which the accounting
                                // call lacks. Both calls pass a new GUID, the username, the user
                                // id and the language, and receive their numeric outcome through
                                // lerror.
                                ArrayList localparameters = new ArrayList();
                                if (isInventory == 1)
                                {
                                    localparameters.Add(costcenterid);
                                    localparameters.Add(docid);
                                    localparameters.Add(sref);
                                    localparameters.Add(snum);
                                    localparameters.Add(dtdate);
                                    localparameters.Add(dtduedate);
                                    localparameters.Add(billNo);
                                    localparameters.Add(sqry);
                                    localparameters.Add(billWiseXml);
                                    localparameters.Add(sNumXml);
                                    localparameters.Add(sXMLAccounts);
                                    localparameters.Add(vstr);
                                    localparameters.Add(wfstage);
                                    localparameters.Add(branchid);
                                    localparameters.Add(deptid);
                                    localparameters.Add(rowno);
                                    localparameters.Add(roleId);
                                    localparameters.Add(sXMLExtra);
                                    localparameters.Add(widgetID);
                                    localparameters.Add(tempFlag);
                                    localparameters.Add(Guid.NewGuid().ToString());
                                    localparameters.Add(username);
                                    localparameters.Add(userId);
                                    localparameters.Add(langId);
                                    localparameters.Add(isauto);
                                    // result holds the procedure's text outcome and lerror its
                                    // number; a positive lerror is used as a document id below.
                                    result = new General().Set(companyindex, localparameters, "spDOC_SetTempInvDoc", out lerror);
                                }
                                else if (isInventory == 0)
                                {
                                    localparameters.Add(costcenterid);
                                    localparameters.Add(docid);
                                    localparameters.Add(sref);
                                    localparameters.Add(snum);
                                    localparameters.Add(dtdate);
                                    localparameters.Add(dtduedate);
                                    localparameters.Add(billNo);
                                    localparameters.Add(sqry);
                                    localparameters.Add(sNumXml);
                                    localparameters.Add(sXMLAccounts);
                                    localparameters.Add(vstr);
                                    localparameters.Add(wfstage);
                                    localparameters.Add(branchid);
                                    localparameters.Add(deptid);
                                    localparameters.Add(rowno);
                                    localparameters.Add(roleId);
                                    localparameters.Add(widgetID);
                                    localparameters.Add(tempFlag);
                                    localparameters.Add(Guid.NewGuid().ToString());
                                    localparameters.Add(username);
                                    localparameters.Add(userId);
                                    localparameters.Add(langId);
                                    localparameters.Add(isauto);
                                    result = new General().Set(companyindex, localparameters, "spDOC_SetTempAccDocument", out lerror);
                                }
                            }
                        }
                    }
                    // A positive lerror is used as a DocID. When the Message setting is non-empty,
                    // its text becomes the select list of a query on the inventory or accounting
                    // detail table, and the first column of the first row is returned. Without
                    // such a row, or with Message empty, the procedure's result text is returned.
                    if (lerror > 0)
                    {
                        if (ConfigurationManager.AppSettings["Message"] != "")
                        {
                            DataSet Ldata = null;
                            if (isInventory == 1)
                                Ldata = new General().ExecuteQuery("select " + ConfigurationManager.AppSettings["Message"] + " from INV_DocDetails with(nolock) where DocID='" + lerror + "'", companyindex);
                            else if (isInventory == 0)
                                Ldata = new General().ExecuteQuery("select " + ConfigurationManager.AppSettings["Message"] + " from ACC_DocDetails with(nolock) where DocID='" + lerror + "'", companyindex);
                            if (Ldata != null && Ldata.Tables.Count > 0 && Ldata.Tables[0].Rows.Count > 0)
                            {
                                sXml.Append("<Message>" + Ldata.Tables[0].Rows[0][0] + "</Message>");
                            }
                            else
                            {
                                sXml.Append("<Message>" + result + "</Message>");
                            }
                        }
                        else
                        {
                            sXml.Append("<Message>" + result + "</Message>");
                        }
                    }
                    else
                    {
                        // A zero or negative lerror returns the procedure's result text when
                        // DetailMessage is true, and 0 otherwise.
                        if (Convert.ToBoolean(ConfigurationManager.AppSettings["DetailMessage"]))
                        {
                            sXml.Append("<Message>" + result + "</Message>");
                        }
                        else
                        {
                            sXml.Append("<Message>" + 0 + "</Message>");

                        }

                    }
                }
                else
                {
                    // -1 is returned when the request root is not SetDocument.
                    sXml.Append("<Message>-1</Message>");
                }
            }
            catch (Exception ex)
            {
                // Any exception in the whole flow ends here, including malformed XML, bad numbers
                // or dates, and database errors. The stack trace text is returned when
                // DetailMessage is true, otherwise -1. Text already in sXml, such as the
                // authentication result, stays before this Message.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["DetailMessage"]))
                {
                    sXml.Append("<Message>" + ex.StackTrace + "</Message>");
                }
                else
                {
                    sXml.Append("<Message>-1</Message>");

                }
            }
            // Every path that reaches the end closes the SetDocument element here and returns HTTP
            // 201 with the reply.
            sXml.Append("</SetDocument>");
            oDictionary.Add("msg", sXml.ToString());
            dictlist.Add(oDictionary);
            return Request.CreateResponse(HttpStatusCode.Created, dictlist);
        }
    }

}
