/*
 * Takes an XML document-save request, turns its coded values into database IDs, and calls a stored
 * procedure to save either an inventory document or an accounting document. The DocRequest string
 * is split into Header, Body, Footer and control fields. The definition returned by
 * spDOC_GetDocumentDefinition (DD) then acts as shared mutable state: each column's ActualValue is
 * filled from the XML, from linked references or from defaults, and is read back as rows are
 * emitted. For inventory documents the body is walked twice. The first pass only totals line
 * Gross; after all values are cleared, the header and footer are read and a second pass writes one
 * <Row> per line. Extra document XML is then added and spDOC_SetTempInvDoc or
 * spDOC_SetTempAccDocument is called. Every outcome, including exceptions and validation failures,
 * returns HTTP 201 with a one-dictionary list whose "msg" entry is a <SetDocument> string.
 */
using Microsoft.CSharp;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using MelnoTor._0.Common;
using MelnoTor._0.Models;
using General = MelnoTor._0.Models.General;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Web.Http;
using System.Xml;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        //Web API method to save values sent as part of body
        [HttpPost]
        public HttpResponseMessage SetDocument([FromBody] SaveDC sRequest)
        {
            // The response payload is always this list holding this single dictionary. Every exit
            // path adds exactly one "msg" entry and returns. Adding a second "msg" before
            // returning would make Dictionary.Add throw.
            List<Dictionary<string, string>> lstCCResult = new List<Dictionary<string, string>>();
            Dictionary<string, string> strResult = new Dictionary<string, string>();
            // Collects the whole reply text. It opens with <SetDocument> just below. Later steps
            // append the authentication result, a validation error or a <Message> element. The
            // closing tag is added either by an early-return branch or after the try/catch.
            StringBuilder strBuilderResult = new StringBuilder();

            // Holds the request text. The value GetRequest returns, not the posted string itself,
            // is what gets parsed as XML below.
            string DocRequest = "";
            strBuilderResult.Append("<SetDocument>");
            try
            {
                // A null sRequest makes this line throw, and the catch block turns that into a -1
                // or stack-trace message.
                DocRequest = sRequest.DocRequest;

                DocRequest = GetRequest(DocRequest);

                XmlDocument xmlRequest = new XmlDocument();
                // LoadXml throws on malformed input, which also ends in the catch block rather
                // than in a validation message.
                xmlRequest.LoadXml(DocRequest);
                // SelectNodes on the document node only matches the root element, so the request
                // must have <SetDocument> as its root. Any other root leaves the list empty and
                // the reply becomes <Message>-1</Message>.
                XmlNodeList xnSSS = xmlRequest.SelectNodes("SetDocument");
                if (xnSSS != null && xnSSS.Count > 0)
                {
                    // These are the defaults used when the request omits the matching element:
                    // cost center 0, company index 0 and owner "Admin". IsInventory starts at 1
                    // and is replaced later by the definition's value.
                    int CostCenterID = 0;
                    int CompanyIndex = 0;
                    int IsInventory = 1;
                    string DIV = Convert.ToString(ConfigurationManager.AppSettings["Secretkey"]);
                    string LocationCode = "";
                    string DivisionCode = "";
                    string Owner = "Admin";
                    // Header and Footer default to empty elements, so their later LoadXml calls
                    // still succeed when the request leaves them out. Body has no such default:
                    // without a Body element the empty string reaches LoadXml, and the request
                    // ends in the catch block.
                    string Header = "<Header></Header>";
                    string Body = "";
                    string Footer = "<Footer></Footer>";
                    string Action = "";
                    string DocResult = "";
                    string userName = "";
                    string pword = "";
                    string Key = "";
                    string RevisedReason = "";

                    // ID is the result ID and starts at -1. It is set from the definition call's
                    // error number or from the save procedure's out parameter. The final message
                    // step branches on whether it is above zero.
                    long ID = -1;

                    // Convert.ToBoolean of a missing setting yields false, so the credential check
                    // runs only when isAuthentic is configured as true.
                    bool isAuthentic = Convert.ToBoolean(ConfigurationManager.AppSettings["isAuthentic"]);
                    string RequestFormat = ConfigurationManager.AppSettings["RequestFormat"];
                    // Each direct child of the root is matched by exact, case-sensitive element
                    // name. Unrecognised children are ignored, and a repeated child overwrites the
                    // earlier value because the later assignment wins.
                    foreach (XmlNode xn in xnSSS)
                    {
                        for (int i = 0; i < xn.ChildNodes.Count; i++)
                        {
                            if (xn.ChildNodes[i].Name == "Header")
                            {
                                // Header, Body and Footer keep their OuterXml so that each can be
                                // reloaded later as its own XmlDocument and queried from its own
                                // root element name.
                                Header = xn.ChildNodes[i].OuterXml;
                            }
                            else if (xn.ChildNodes[i].Name == "Body")
                            {
                                Body = xn.ChildNodes[i].OuterXml;
                            }
                            else if (xn.ChildNodes[i].Name == "Footer")
                            {
                                Footer = xn.ChildNodes[i].OuterXml;
                            }
                            else if (xn.ChildNodes[i].Name == "Owner")
                            {
                                // Owner and Password are read as plain text for the optional
                                // credential check. Owner is also sent to both stored procedures
                                // as the acting user name.
                                Owner = xn.ChildNodes[i].InnerText;
                            }
                            else if (xn.ChildNodes[i].Name == "Password")
                            {
                                pword = xn.ChildNodes[i].InnerText;
                            }
                            else if (xn.ChildNodes[i].Name == "CostCenterID")
                            {
                                // CostCenterID and CompanyIndex go through Convert.ToInt32, so a
                                // non-numeric value throws and ends in the catch block.
                                // CostCenterID selects the document definition, and CompanyIndex
                                // is passed to every data call that follows.
                                CostCenterID = Convert.ToInt32(xn.ChildNodes[i].InnerText);
                            }
                            else if (xn.ChildNodes[i].Name == "Location")
                            {
                                // Location and Division keep their OuterXml because each is parsed
                                // again for its Code and Name children before being turned into an
                                // ID.
                                LocationCode = xn.ChildNodes[i].OuterXml;
                            }
                            else if (xn.ChildNodes[i].Name == "Division")
                            {
                                DivisionCode = xn.ChildNodes[i].OuterXml;
                            }
                            else if (xn.ChildNodes[i].Name == "Action")
                            {
                                // Action is compared case-insensitively later. SAVEONHOLD keeps
                                // quantities ignored, skips account postings and generated
                                // bill-wise rows, and marks the save as on hold. REVISE adds
                                // revision attributes with ReviseReason. Any other value saves
                                // normally.
                                Action = xn.ChildNodes[i].InnerText;
                            }
                            else if (xn.ChildNodes[i].Name == "ReviseReason")
                            {
                                RevisedReason = xn.ChildNodes[i].InnerText;
                            }
                            else if (xn.ChildNodes[i].Name == "CompanyIndex")
                            {
                                CompanyIndex = Convert.ToInt32(xn.ChildNodes[i].InnerText);
                            }
                            else if (xn.ChildNodes[i].Name == "Key")
                            {
                                Key = xn.ChildNodes[i].InnerText;
                            }
                        }
                    }
                    // When the check is on, a failed login stops the request before any lookup or
                    // save happens.
                    if (isAuthentic)
                    {
                        // Only a result containing "Invalid Credentials" stops the request. Any
                        // other text returned by UserAuthentication is copied into the reply right
                        // after the opening tag.
                        string OwnerId = UserAuthentication(Owner, pword, false);
                        if (OwnerId.Contains("Invalid Credentials"))
                        {
                            // This early reply builds its own wrapper instead of using
                            // strBuilderResult, so the failure text appears with no <Message>
                            // element.
                            strResult.Add("msg", String.Concat("<SetDocument>", OwnerId, "</SetDocument>"));
                            lstCCResult.Add(strResult);
                            return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                        }
                        else
                        {
                            strBuilderResult.Append(OwnerId);
                        }
                    }
                    // The role lookup uses a fixed user name when the owner is Admin in any letter
                    // case, and the owner text otherwise. For example, "admin" and "ADMIN" map to
                    // the fixed name, while "clerk1" is looked up as "clerk1".
                    if (Owner.ToUpper() == "ADMIN")
                    {
                        userName = "PactUser";
                    }
                    else
                    {
                        userName = Owner;
                    }
                    // Single quotes in the name are doubled so the name stays one SQL string
                    // literal. The first matching row supplies UserID and RoleID.
                    string RoleQry = "select * from ADM_UserRoleMap with(nolock) where username='" + userName.Replace("'", "''") + "'";
                    DataTable dt = GetDataTable(RoleQry, CompanyIndex);
                    // With no role mapping nothing is built or saved. ID stays -1, and the reply
                    // carries only the final message step's result.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        string LocCode = "";
                        string LocName = "";
                        string LocationXml = "";
                        int LocID = 0;
                        int DivID = 0;
                        // CultureID stays 1 for every call below. UserID and RoleID start at 1 but
                        // are always replaced from the first role row.
                        int UserID = 1;
                        int RoleID = 1;
                        int CultureID = 1;
                        UserID = Convert.ToInt32(dt.Rows[0]["UserID"]);
                        RoleID = Convert.ToInt32(dt.Rows[0]["RoleID"]);
                        // The Location element is reloaded on its own and its Code and Name
                        // children are read. GetID is then asked for the node under cost center
                        // 50002. LocID stays 0 when no Location was sent.
                        if (LocationCode != null && LocationCode != "")
                        {
                            XmlDocument xmlLocation = new XmlDocument();
                            xmlLocation.LoadXml(LocationCode);
                            XmlNodeList xmlLocationList = xmlLocation.SelectNodes("Location");
                            if (xmlLocationList != null && xmlLocationList.Count > 0)
                            {
                                foreach (XmlNode xnLocation in xmlLocationList)
                                {
                                    for (int i = 0; i < xnLocation.ChildNodes.Count; i++)
                                    {
                                        if (xnLocation.ChildNodes[i].Name == "Code")
                                        {
                                            LocCode = xnLocation.ChildNodes[i].InnerText;
                                        }
                                        else if (xnLocation.ChildNodes[i].Name == "Name")
                                        {
                                            LocName = xnLocation.ChildNodes[i].InnerText;
                                        }
                                    }
                                    // Each Location entry overwrites LocID, so with repeated
                                    // entries the last one wins.
                                    LocID = GetID(LocCode, LocName, 50002, CompanyIndex, "");
                                    // Code and Name are cleared after each lookup so the next
                                    // entry cannot inherit them. The same two variables are reused
                                    // below for division, product, dimension and list-box parsing.
                                    LocCode = LocName = "";

                                }
                            }

                            // LocationXml is built only for a resolved location and is passed to
                            // GetProductTypeDetails for each inventory line. With LocID 0 it stays
                            // empty.
                            if (LocID != 0)
                                LocationXml = "<XML><Row CostCenterID='50002' NODEID='" + LocID + "' /></XML>";

                        }
                        // Division is resolved the same way as Location but against cost center
                        // 50001. The resulting DivID also fills dcCCNID1 when a row sets no value
                        // for it.
                        if (DivisionCode != null && DivisionCode != "")
                        {
                            XmlDocument xmlDivision = new XmlDocument();
                            xmlDivision.LoadXml(DivisionCode);
                            XmlNodeList xmlDivisionList = xmlDivision.SelectNodes("Division");
                            if (xmlDivisionList != null && xmlDivisionList.Count > 0)
                            {
                                foreach (XmlNode xnDivision in xmlDivisionList)
                                {
                                    for (int i = 0; i < xnDivision.ChildNodes.Count; i++)
                                    {
                                        if (xnDivision.ChildNodes[i].Name == "Code")
                                        {
                                            LocCode = xnDivision.ChildNodes[i].InnerText;
                                        }
                                        else if (xnDivision.ChildNodes[i].Name == "Name")
                                        {
                                            LocName = xnDivision.ChildNodes[i].InnerText;
                                        }
                                    }
                                    // As with location, the last Division entry decides DivID, and
                                    // 0 means no division was resolved.
                                    DivID = GetID(LocCode, LocName, 50001, CompanyIndex, "");
                                    LocCode = LocName = "";

                                }
                            }

                        }

                        // These are the arguments for spDOC_GetDocumentDefinition, in positional
                        // order: cost center, location ID, division ID, an empty value, owner,
                        // user, role and culture.
                        ArrayList ExecuteParams = new ArrayList();
                        ExecuteParams.Add(CostCenterID);
                        // A zero location or division ID is sent as an empty string rather than as
                        // 0.
                        if (LocID == 0)
                            ExecuteParams.Add("");
                        else
                            ExecuteParams.Add(LocID);
                        if (DivID == 0)
                            ExecuteParams.Add("");
                        else
                            ExecuteParams.Add(DivID);
                        ExecuteParams.Add("");
                        ExecuteParams.Add(Owner);
                        ExecuteParams.Add(UserID);
                        ExecuteParams.Add(RoleID);
                        ExecuteParams.Add(CultureID);

                        // The returned DataSet is read by table position throughout. Table 0 is
                        // the column definition (also queried by SysColumnName and SectionID),
                        // table 3 holds the document type row, table 7 the document preferences,
                        // and table 14 the currency list used by the CurrencyID list box.
                        DataSet ds = new General().GetDetails(CompanyIndex, ExecuteParams, "spDOC_GetDocumentDefinition");
                        if (ds != null && ds.Tables.Count > 0)
                        {
                            // A single table means the procedure answered with an error row
                            // instead of a definition. Its ErrorNumber becomes ID, and nothing is
                            // built or saved.
                            if (ds.Tables.Count == 1)
                            {

                                ID = Convert.ToInt32(ds.Tables[0].Rows[0]["ErrorNumber"]);

                            }
                            else
                            {
                                // This is per-request state shared by all body rows. qty and
                                // qtyAdjType are always sent as 0. qtyIgnore starts at 1, meaning
                                // quantities are ignored, until the preferences say otherwise.
                                // DocSeqNo numbers the emitted rows from 1.
                                int qty = 0;
                                int DocType1 = 0;
                                int qtyIgnore = 1;
                                int qtyAdjType = 0;

                                int DocSeqNo = 1;

                                // The exchange rate stays 1 unless a currency lookup changes it.
                                // It is a Single, so amounts multiplied by it pick up
                                // single-precision rounding before being converted to decimal or
                                // double.
                                Single ExhRate = 1;
                                bool IsLineWiseBills = true;

                                // DonotTriggerOnCCMap is never changed here and is always sent as
                                // false.
                                bool DonotTriggerOnCCMap = false;

                                DateTime dtmValue;
                                // Document and due dates default to today in dd/MMM/yyyy form.
                                // They are replaced by DocDate and DueDate from the header when
                                // those are present.
                                string UserDate = DateTime.Now.ToString("dd/MMM/yyyy");
                                string UserDueDate = DateTime.Now.ToString("dd/MMM/yyyy");


                                string voucherno = "";
                                string billno = "";
                                string accountxml = "";
                                string billwise = "";
                                string costcenterxml = "";
                                string extacxml = "";
                                string XML = "";
                                string refNo = "";
                                string docprefix = "";

                                // dPrevReferenceAmount is the sum of line Gross from the first
                                // body pass and is the base used when footer amounts are spread
                                // over lines. dVoucheramt sums posted amounts across all rows and
                                // feeds the payment-term amounts.
                                double dPrevReferenceAmount = 0;
                                double dVoucheramt = 0;
                                double Amt = 0;

                                DataSet linkExecuteParams = null;
                                DataSet DebitAccountDetails = null;
                                DataSet CreditAccountDetails = null;

                                DocDefinition DD = null;
                                DocPreferences DocumentPreference = null;
                                DocPreferences GlobalPreference = null;
                                // DD wraps the column definition table and is the shared state of
                                // the whole build. Header, body, footer and link steps all write
                                // ActualValue on its columns, and the emit steps read them back.
                                if (ds.Tables.Count > 0 && ds.Tables[0] != null)
                                    dt = ds.Tables[0];
                                DD = new DocDefinition(dt);

                                if (ds.Tables.Count > 7 && ds.Tables[7] != null)
                                    dt = ds.Tables[7];
                                // Document preferences come from table 7. Both preference sets are
                                // looked up by preference name, and their PrefValue strings are
                                // converted where needed.
                                DocumentPreference = new DocPreferences(dt);

                                // Global preferences are read from ADM_GlobalPreferences. Only
                                // DimensionwiseCurrency is used here, to decide which dimension
                                // also carries the document currency.
                                string preferenceQuery = "select Name PrefName,Value PrefValue from ADM_GlobalPreferences with(nolock)";
                                DataTable dtGlobalPreference;
                                dtGlobalPreference = GetDataTable(preferenceQuery, CompanyIndex);

                                GlobalPreference = new DocPreferences(dtGlobalPreference);

                                #region Converted Currency exchange rate 
                                // CurrencyID defaults to 1. It is replaced by a dimension-wise
                                // currency or by the header currency lookup, and is then written
                                // into every amount string and row.
                                int CurrencyID = 1;

                                #endregion


                                // IsInventory and DocumentType come from the first row of table 3.
                                // If that table is missing, the inventory default of 1 stays in
                                // place.
                                if (ds.Tables.Count > 3)
                                {
                                    IsInventory = Convert.ToInt32(ds.Tables[3].Rows[0]["IsInventory"]);
                                    DocType1 = Convert.ToInt32(ds.Tables[3].Rows[0]["DocumentType"]);


                                    if (IsInventory == 1)
                                    {
                                        // For inventory documents of types 7, 9, 10, 11, 12 and
                                        // 24, IsLineWiseBills becomes false. This flag later
                                        // decides which account payment terms are generated for.
                                        if (DocType1 == 7 || DocType1 == 9 || DocType1 == 10 || DocType1 == 11 || DocType1 == 12 || DocType1 == 24)
                                        {
                                            IsLineWiseBills = false;
                                        }
                                    }

                                }
                                // Quantities are counted (qtyIgnore 0) only when all of these
                                // hold: table 7 has rows, the document is inventory, the action is
                                // not SAVEONHOLD, and DonotupdateInventory exists and is false.
                                // Otherwise they stay ignored.
                                if (ds.Tables[7].Rows.Count > 0 && IsInventory == 1)
                                {
                                    if (!Action.ToUpper().Equals("SAVEONHOLD"))
                                    {
                                        if (DocumentPreference["DonotupdateInventory"] != null)
                                        {
                                            if (!Convert.ToBoolean(DocumentPreference["DonotupdateInventory"].PrefValue.ToString()))
                                                qtyIgnore = 0;
                                        }
                                    }
                                }
                                #region Body

                                string invallxml = "";
                                string NodeID = "";
                                // This first body pass runs for inventory only. It resolves
                                // products, quantity, rate and linked values for each row just to
                                // add up line Gross into dPrevReferenceAmount, then clears every
                                // ActualValue so the real pass starts from empty values.
                                if (IsInventory == 1)
                                {
                                    XmlDocument xmlProductBody = new XmlDocument();
                                    xmlProductBody.LoadXml(Body);
                                    XmlNodeList ProductXml = xmlProductBody.SelectNodes("Body/Row");
                                    if (ProductXml != null && ProductXml.Count > 0)
                                    {
                                        foreach (XmlNode xmlBodyRow in ProductXml)
                                        {
                                            // Gross and Rate are reset to "0" for each row, so a
                                            // row that omits them does not reuse the previous
                                            // row's figures.
                                            DD[0, "Gross"].ActualValue = "0";
                                            DD[0, "Rate"].ActualValue = "0";
                                            for (int i = 0; i < xmlBodyRow.ChildNodes.Count; i++)
                                            {
                                                // Only Gross, Quantity and Rate text and the
                                                // ProductID element matter in this pass. Other body
                                                // elements are read only in the second pass.
                                                if (DD[xmlBodyRow.ChildNodes[i].Name].SysColumnName == "Gross" || DD[xmlBodyRow.ChildNodes[i].Name].SysColumnName == "Quantity" || DD[xmlBodyRow.ChildNodes[i].Name].SysColumnName == "Rate")
                                                {
                                                    DD[xmlBodyRow.ChildNodes[i].Name].ActualValue = xmlBodyRow.ChildNodes[i].InnerText;
                                                }
                                                else if (DD[xmlBodyRow.ChildNodes[i].Name].SysColumnName == "ProductID")
                                                {
                                                    // The product element is reloaded alone and its Code
                                                    // and Name are resolved with GetID against the
                                                    // column's own CostCenterID.
                                                    invallxml = xmlBodyRow.ChildNodes[i].OuterXml;
                                                    XmlDocument xmlBodyCC = new XmlDocument();
                                                    xmlBodyCC.LoadXml(invallxml);
                                                    XmlNodeList ByXmlCC = xmlBodyCC.SelectNodes(xmlBodyRow.ChildNodes[i].Name);
                                                    if (ByXmlCC != null && ByXmlCC.Count > 0)
                                                    {
                                                        foreach (XmlNode xmlByCC in ByXmlCC)
                                                        {

                                                            for (int j = 0; j < xmlByCC.ChildNodes.Count; j++)
                                                            {
                                                                if (xmlByCC.ChildNodes[j].Name == "Code")
                                                                {
                                                                    LocCode = xmlByCC.ChildNodes[j].InnerText;
                                                                }
                                                                else if (xmlByCC.ChildNodes[j].Name == "Name")
                                                                {
                                                                    LocName = xmlByCC.ChildNodes[j].InnerText;
                                                                }
                                                            }
                                                            NodeID = GetID(LocCode, LocName, Convert.ToInt32(DD[xmlBodyRow.ChildNodes[i].Name].CostCenterID), CompanyIndex, "").ToString();
                                                            LocCode = LocName = "";
                                                            // The resolved ID is stored both on the element's
                                                            // column and on the column looked up by its system
                                                            // name, which is where later steps read ProductID.
                                                            if (NodeID != "")
                                                            {
                                                                DD[xmlBodyRow.ChildNodes[i].Name].ActualValue = NodeID;
                                                                DD[0, DD[xmlBodyRow.ChildNodes[i].Name].SysColumnName].ActualValue = NodeID;
                                                            }

                                                        }
                                                    }
                                                }

                                            }
                                            #region Link Validation Products

                                            // Quantity, Rate, Gross and ProductID that are still
                                            // empty after parsing are filled by linking. A column
                                            // with a LocalReference takes its value from
                                            // GetLinkReferenceData, provided the referenced column
                                            // has a value or default. A column without one uses
                                            // its UserDefaultValue.
                                            for (int j = 0; j < DD.lstColumn.Count; j++)
                                            {
                                                if (DD.lstColumn[j].SysColumnName == "Gross" || DD.lstColumn[j].SysColumnName == "Quantity" || DD.lstColumn[j].SysColumnName == "Rate" || DD.lstColumn[j].SysColumnName == "ProductID")
                                                {

                                                    if (DD.lstColumn[j].ActualValue == "")
                                                    {
                                                        if (DD.lstColumn[j].LocalReference.ToString() != "0")
                                                        {
                                                            if (DD[DD.lstColumn[j].LocalReference, ""] != null && (DD[DD.lstColumn[j].LocalReference, ""].ActualValue.ToString() != "" || DD[DD.lstColumn[j].LocalReference, ""].UserDefaultValue.ToString() != ""))
                                                            {
                                                                // The referenced column's ActualValue is preferred,
                                                                // falling back to its UserDefaultValue, and either
                                                                // must be an integer or Convert.ToInt32 throws.
                                                                // UserDate is still today's date at this point
                                                                // because the header has not been read yet.
                                                                linkExecuteParams = GetLinkReferenceData(DD.lstColumn[j].LocalReference, CostCenterID, DD[DD.lstColumn[j].LocalReference, ""].ActualValue.ToString() == "" ? Convert.ToInt32(DD[DD.lstColumn[j].LocalReference, ""].UserDefaultValue) : Convert.ToInt32(DD[DD.lstColumn[j].LocalReference, ""].ActualValue), UserDate, UserID, CompanyIndex);

                                                                if (linkExecuteParams != null && linkExecuteParams.Tables.Count > 0 && linkExecuteParams.Tables[0].Rows.Count > 0)
                                                                {
                                                                    // The first link row's column with the same system
                                                                    // name supplies the value. If the link returns no
                                                                    // rows, the column stays empty.
                                                                    DD.lstColumn[j].ActualValue = linkExecuteParams.Tables[0].Rows[0][DD.lstColumn[j].SysColumnName].ToString();
                                                                    DD[0, DD.lstColumn[j].SysColumnName].ActualValue = linkExecuteParams.Tables[0].Rows[0][DD.lstColumn[j].SysColumnName].ToString();
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {

                                                            // For unlinked columns, a value already on the
                                                            // system-named column is kept, and only an empty one
                                                            // takes that column's default.
                                                            DD.lstColumn[j].ActualValue = DD.lstColumn[j].UserDefaultValue;
                                                            if (DD[0, DD.lstColumn[j].SysColumnName].ActualValue != "")
                                                            {
                                                                DD[0, DD.lstColumn[j].SysColumnName].ActualValue = DD[0, DD.lstColumn[j].SysColumnName].ActualValue;
                                                            }
                                                            else
                                                            {
                                                                DD[0, DD.lstColumn[j].SysColumnName].ActualValue = DD[0, DD.lstColumn[j].SysColumnName].UserDefaultValue;
                                                            }

                                                        }

                                                    }
                                                }
                                            }

                                            #endregion


                                            // A row without a positive Gross gets Quantity times
                                            // Rate. For example, Quantity 3 and Rate 12.5 give
                                            // Gross 37.5. Both must be numeric strings or
                                            // Convert.ToDecimal throws.
                                            if (Convert.ToDecimal(DD[0, "Gross"].ActualValue) <= 0)
                                            {
                                                DD[0, "Gross"].ActualValue = (Convert.ToDecimal(DD[0, "Quantity"].ActualValue) * Convert.ToDecimal(DD[0, "Rate"].ActualValue)).ToString();
                                            }
                                            // Row Gross values are summed. With rows of 37.5 and
                                            // 62.5 the total is 100, which later becomes the base
                                            // when footer amounts are distributed.
                                            dPrevReferenceAmount = dPrevReferenceAmount + Convert.ToDouble(DD[0, "Gross"].ActualValue);

                                        }
                                        // All values are wiped after the first pass, so product
                                        // IDs and amounts from the last row do not leak into the
                                        // header parse or the second pass.
                                        for (int i = 0; i < DD.lstColumn.Count; i++)
                                        {
                                            DD.lstColumn[i].ActualValue = "";
                                        }
                                    }
                                }
                                #endregion

                                #region Header
                                // Header children are matched either by the fixed names DocNo and
                                // DocPrefix, or through the definition column returned for the
                                // element name. That column's DataType selects how the value is
                                // read.
                                XmlDocument xmlHeader = new XmlDocument();
                                xmlHeader.LoadXml(Header);
                                XmlNodeList HDXml = xmlHeader.SelectNodes("Header");
                                if (HDXml != null && HDXml.Count > 0)
                                {
                                    foreach (XmlNode xmlHDRow in HDXml)
                                    {
                                        for (int i = 0; i < xmlHDRow.ChildNodes.Count; i++)
                                        {
                                            // DocNo and DocPrefix are kept outside the definition.
                                            // They are used both to find an existing document and
                                            // as the saved number and prefix.
                                            if (xmlHDRow.ChildNodes[i].Name == "DocNo")
                                            {
                                                voucherno = xmlHDRow.ChildNodes[i].InnerText;
                                            }
                                            else if (xmlHDRow.ChildNodes[i].Name == "DocPrefix")
                                            {
                                                docprefix = xmlHDRow.ChildNodes[i].InnerText;
                                            }
                                            else if (DD[xmlHDRow.ChildNodes[i].Name].DataType.ToUpper() == "INT" || DD[xmlHDRow.ChildNodes[i].Name].DataType.ToUpper() == "FLOAT" || DD[xmlHDRow.ChildNodes[i].Name].DataType.ToUpper() == "TEXT" || DD[xmlHDRow.ChildNodes[i].Name].DataType.ToUpper() == "EDITABLECOMBOBOX" || DD[xmlHDRow.ChildNodes[i].Name].DataType.ToUpper() == "DATE" || DD[xmlHDRow.ChildNodes[i].Name].DataType.ToUpper() == "DATETIME")
                                            {
                                                if (DD[xmlHDRow.ChildNodes[i].Name].DataType.ToUpper() == "TEXT" && DD[xmlHDRow.ChildNodes[i].Name].CostCenterID.ToString() != "0")
                                                {

                                                    if (xmlHDRow.ChildNodes[i].InnerText != "")
                                                    {
                                                        // A TEXT column tied to a cost center is first
                                                        // resolved as a name. When that returns 1, the value
                                                        // treated below as an invalid account or product,
                                                        // the same text is retried as a code.
                                                        NodeID = GetID("", xmlHDRow.ChildNodes[i].InnerText, Convert.ToInt32(DD[xmlHDRow.ChildNodes[i].Name].CostCenterID), CompanyIndex, "").ToString();
                                                        if (NodeID == "1")
                                                        {
                                                            NodeID = GetID(xmlHDRow.ChildNodes[i].InnerText, "", Convert.ToInt32(DD[xmlHDRow.ChildNodes[i].Name].CostCenterID), CompanyIndex, "").ToString();
                                                        }
                                                        if (NodeID != "")
                                                        {
                                                            // Like list boxes, the ID goes both to the element's
                                                            // column and to the column with its system name.
                                                            DD[xmlHDRow.ChildNodes[i].Name].ActualValue = NodeID;
                                                            DD[0, DD[xmlHDRow.ChildNodes[i].Name].SysColumnName].ActualValue = NodeID;
                                                        }
                                                    }
                                                }
                                                else if (xmlHDRow.ChildNodes[i].InnerText != "")
                                                {
                                                    DD[xmlHDRow.ChildNodes[i].Name].ActualValue = xmlHDRow.ChildNodes[i].InnerText;
                                                }

                                            }
                                            else if (DD[xmlHDRow.ChildNodes[i].Name].DataType.ToUpper() == "LISTBOX")
                                            {
                                                // List-box values are sent as an element with Code
                                                // and Name children. The element is reloaded alone
                                                // and both children are read before resolving.
                                                invallxml = xmlHDRow.ChildNodes[i].OuterXml;
                                                XmlDocument xmlHDDim = new XmlDocument();
                                                xmlHDDim.LoadXml(invallxml);
                                                XmlNodeList HDDimXml = xmlHDDim.SelectNodes(xmlHDRow.ChildNodes[i].Name);
                                                if (HDDimXml != null && HDDimXml.Count > 0)
                                                {
                                                    foreach (XmlNode xmlHDDimRow in HDDimXml)
                                                    {
                                                        for (int j = 0; j < xmlHDDimRow.ChildNodes.Count; j++)
                                                        {
                                                            if (xmlHDDimRow.ChildNodes[j].Name == "Code")
                                                            {
                                                                LocCode = xmlHDDimRow.ChildNodes[j].InnerText;
                                                            }
                                                            else if (xmlHDDimRow.ChildNodes[j].Name == "Name")
                                                            {
                                                                LocName = xmlHDDimRow.ChildNodes[j].InnerText;
                                                            }
                                                        }
                                                    }

                                                }
                                                // The CurrencyID list box is resolved by Name only,
                                                // through a row filter on table 14. Without a match
                                                // the column stays unchanged. Its value is picked up
                                                // by the exchange-rate lookup that follows the
                                                // header.
                                                if (DD[xmlHDRow.ChildNodes[i].Name].SysColumnName == "CurrencyID")
                                                {
                                                    if (ds.Tables.Count > 14 && ds.Tables[14].Rows.Count > 0)
                                                    {
                                                        DataView dv = ds.Tables[14].DefaultView;

                                                        dv.RowFilter = "Name='" + LocName + "'";
                                                        if (dv != null && dv.Count > 0)
                                                        {
                                                            DD[xmlHDRow.ChildNodes[i].Name].ActualValue = dv[0].Row["CurrencyID"].ToString();
                                                            DD[0, DD[xmlHDRow.ChildNodes[i].Name].SysColumnName].ActualValue = dv[0].Row["CurrencyID"].ToString();

                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Other list boxes go through GetID with code and
                                                    // name against the column's CostCenterID. The
                                                    // resolved ID is written to both the element's
                                                    // column and the system-named column.
                                                    NodeID = GetID(LocCode, LocName, Convert.ToInt32(DD[xmlHDRow.ChildNodes[i].Name].CostCenterID), CompanyIndex, "").ToString();
                                                    if (NodeID != "")
                                                    {
                                                        DD[xmlHDRow.ChildNodes[i].Name].ActualValue = NodeID;
                                                        DD[0, DD[xmlHDRow.ChildNodes[i].Name].SysColumnName].ActualValue = NodeID;
                                                        // When the global DimensionwiseCurrency preference
                                                        // equals this column's CostCenterID, a second GetID
                                                        // call with the extra ",CurrencyID" argument returns
                                                        // the currency tied to that dimension node.
                                                        if (GlobalPreference["DimensionwiseCurrency"] != null && GlobalPreference["DimensionwiseCurrency"].PrefValue == DD[xmlHDRow.ChildNodes[i].Name].CostCenterID)
                                                        {
                                                            NodeID = GetID(LocCode, LocName, Convert.ToInt32(DD[xmlHDRow.ChildNodes[i].Name].CostCenterID), CompanyIndex, ",CurrencyID").ToString();
                                                            if (NodeID != "")
                                                            {
                                                                // An unparsable currency result sets CurrencyID to
                                                                // 0. The rate is reset to 1 here and changes only if
                                                                // a header currency above 1 is looked up afterwards.
                                                                int.TryParse(NodeID, out CurrencyID);
                                                                ExhRate = 1;
                                                            }
                                                        }

                                                    }
                                                    LocCode = LocName = "";
                                                }

                                            }
                                        }
                                    }
                                }

                                #region Converted CurrenccyExchangeRate
                                // DocDate and DueDate are applied only when the definition has the
                                // column and a value was given. Each is parsed with the DateFormat
                                // app setting and rewritten as dd/MMM/yyyy. A value that does not
                                // match the format throws into the catch block.
                                if (DD.lstColumn.Contains(DD[0, "DocDate"]) && DD[0, "DocDate"].ActualValue != "")
                                {
                                    UserDate = DD[0, "DocDate"].ActualValue;
                                    dtmValue = DateTime.ParseExact(UserDate, ConfigurationManager.AppSettings["DateFormat"], System.Globalization.CultureInfo.InvariantCulture);
                                    UserDate = dtmValue.ToString("dd/MMM/yyyy");
                                }
                                if (DD.lstColumn.Contains(DD[0, "DueDate"]) && DD[0, "DueDate"].ActualValue != "")
                                {
                                    UserDueDate = DD[0, "DueDate"].ActualValue;
                                    dtmValue = DateTime.ParseExact(UserDueDate, ConfigurationManager.AppSettings["DateFormat"], System.Globalization.CultureInfo.InvariantCulture);
                                    UserDueDate = dtmValue.ToString("dd/MMM/yyyy");
                                }
                                // BillNo is taken from the header column of that system name, when
                                // present, and is sent to the save procedure.
                                if (DD.lstColumn.Contains(DD[0, "BillNo"]) && DD[0, "BillNo"].ActualValue != "")
                                {
                                    billno = DD[0, "BillNo"].ActualValue;
                                }
                                // A header currency above 1 is looked up with GetDetails(id, 12,
                                // ...). Its first row supplies the CurrencyID and ExchangeRate
                                // used for every amount after this point. Currency 1, or none,
                                // keeps the current values.
                                if (DD.lstColumn.Contains(DD[0, "CurrencyID"]) && DD[0, "CurrencyID"].ActualValue != "" && Convert.ToInt32(DD[0, "CurrencyID"].ActualValue) > 1)
                                {
                                    DataSet ds1 = GetDetails(Convert.ToInt32(DD[0, "CurrencyID"].ActualValue), 12, CompanyIndex);
                                    if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                                    {

                                        CurrencyID = Convert.ToInt32(ds1.Tables[0].Rows[0]["CurrencyID"].ToString());
                                        ExhRate = (Single)Convert.ToDecimal(ds1.Tables[0].Rows[0]["ExchangeRate"].ToString());
                                    }
                                }
                                #endregion

                                // Footer values are read before the body rows so that they reach
                                // every row's Numeric and Accounts output. Each footer child is an
                                // element named like a definition column and holds dcNum and
                                // dcCalcNum children.
                                Single dTempValue = 0;
                                Single dTempCalcValue = 0;
                                XmlDocument xmlFooter = new XmlDocument();
                                xmlFooter.LoadXml(Footer);
                                XmlNodeList FTXml = xmlFooter.SelectNodes("Footer");
                                if (FTXml != null && FTXml.Count > 0)
                                {
                                    foreach (XmlNode xmlFTRow in FTXml)
                                    {
                                        for (int i = 0; i < xmlFTRow.ChildNodes.Count; i++)
                                        {
                                            invallxml = xmlFTRow.ChildNodes[i].OuterXml;
                                            XmlDocument xmlFTBase = new XmlDocument();
                                            xmlFTBase.LoadXml(invallxml);
                                            XmlNodeList FTBase = xmlFTBase.SelectNodes(xmlFTRow.ChildNodes[i].Name);
                                            if (FTBase != null && FTBase.Count > 0)
                                            {
                                                foreach (XmlNode xmlFTRows in FTBase)
                                                {
                                                    for (int j = 0; j < xmlFTRows.ChildNodes.Count; j++)
                                                    {
                                                        if (xmlFTRows.ChildNodes[j].Name == "dcNum")
                                                        {
                                                            // Values are parsed as decimal and narrowed to
                                                            // Single. dTempValue and dTempCalcValue are shared
                                                            // with the body parse below and keep their last
                                                            // values when a child is missing.
                                                            dTempValue = (Single)Convert.ToDecimal(xmlFTRows.ChildNodes[j].InnerText);
                                                        }
                                                        else if (xmlFTRows.ChildNodes[j].Name == "dcCalcNum")
                                                        {
                                                            dTempCalcValue = (Single)Convert.ToDecimal(xmlFTRows.ChildNodes[j].InnerText);
                                                        }

                                                    }
                                                    // The first column whose UserColumnName equals the
                                                    // footer element name and whose system name contains
                                                    // dcNum receives a five-part value:
                                                    // entered~calculated~currency~rate~calculated×rate.
                                                    // For example, 10 and 10 with currency 2 and rate
                                                    // 3.5 become "10~10~2~3.5~35".
                                                    for (int j = 0; j < DD.lstColumn.Count; j++)
                                                    {
                                                        if (DD.lstColumn[j].UserColumnName == xmlFTRow.ChildNodes[i].Name)
                                                        {
                                                            if (DD.lstColumn[j].SysColumnName.Contains("dcNum"))
                                                            {
                                                                DD.lstColumn[j].ActualValue = dTempValue + "~" + dTempCalcValue + "~" + CurrencyID + "~" + ExhRate + "~" + (Convert.ToDouble(dTempCalcValue) * Convert.ToDouble(ExhRate));
                                                                break;
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }

                                #endregion



                                // dtRunningJVAccounts collects every posted debit account, credit
                                // account and amount from all rows. After the loop, bill-wise rows
                                // are generated per account from it. The two flags mark rows
                                // already folded into a summed row.
                                DataTable dtRunningJVAccounts = new DataTable();
                                dtRunningJVAccounts.Columns.Add("DebitAccount", typeof(Int64));
                                dtRunningJVAccounts.Columns.Add("CreditAccount", typeof(double));
                                dtRunningJVAccounts.Columns.Add("Amount", typeof(double));
                                dtRunningJVAccounts.Columns.Add("isDebitUsed", typeof(bool));
                                dtRunningJVAccounts.Columns.Add("isCreditUsed", typeof(bool));
                                // lstReplaceAccounts records pairs for transfer cost centers: the
                                // original dcCCNID assignment text and its negated counterpart.
                                // They are used to build the mirrored voucher for DocumentType 5.
                                List<DocPreferencesList> lstReplaceAccounts = new List<DocPreferencesList>();
                                StringBuilder DocumentXML = new StringBuilder();

                                XmlDocument xmlBody = new XmlDocument();
                                // The Body is parsed again for the second pass. Body/Row selects
                                // each Row child of the Body root.
                                xmlBody.LoadXml(Body);
                                XmlNodeList ByXml = xmlBody.SelectNodes("Body/Row");

                                if (ByXml != null && ByXml.Count > 0)
                                {

                                    // These per-row figures are shared across the loop: the
                                    // conversion and converted quantity from the product unit, the
                                    // average rate, and the running bill-wise total and current
                                    // bill amount.
                                    double dQuantity = 1;
                                    double dConversion = 1;
                                    double dAvgRate = 0;
                                    double dDebitAccountTotal = 0;
                                    double dCurrAmount = 0;
                                    string BillNo = "";
                                    DataSet D1 = null;
                                    if (IsInventory == 0)
                                    {
                                        DocumentXML.Append("<DocumentXML>");
                                    }
                                    foreach (XmlNode xmlBodyRow in ByXml)
                                    {
                                        foreach (DocDefinitionList DC in DD.lstColumn)
                                        {
                                            if (DC.ActualValue == "")
                                            {
                                                if (DC.LocalReference.ToString() != "0")
                                                {
                                                    if (DC.SectionID == 3)
                                                        DC.ActualValue = "";
                                                }
                                            }
                                        }
                                        // Inventory rows start with Gross and Rate at "0", so a
                                        // missing Gross is recomputed from Quantity and Rate
                                        // below.
                                        if (IsInventory == 1)
                                        {
                                            DD[0, "Gross"].ActualValue = "0";
                                            DD[0, "Rate"].ActualValue = "0";
                                        }
                                        for (int i = 0; i < xmlBodyRow.ChildNodes.Count; i++)
                                        {
                                            // A BillWise child is kept whole. It is used only when
                                            // EXTRAXML is written for an accounting document.
                                            if (xmlBodyRow.ChildNodes[i].Name == "BillWise")
                                            {
                                                billwise = xmlBodyRow.ChildNodes[i].OuterXml;
                                            }
                                            else if (DD[xmlBodyRow.ChildNodes[i].Name].DataType.ToUpper() == "TEXT" || DD[xmlBodyRow.ChildNodes[i].Name].DataType.ToUpper() == "DATE" || DD[xmlBodyRow.ChildNodes[i].Name].DataType.ToUpper() == "DATETIME")
                                            {
                                                DD[xmlBodyRow.ChildNodes[i].Name].ActualValue = xmlBodyRow.ChildNodes[i].InnerText;
                                            }
                                            else if (DD[xmlBodyRow.ChildNodes[i].Name].DataType.ToUpper() == "INT" || DD[xmlBodyRow.ChildNodes[i].Name].DataType.ToUpper() == "FLOAT")
                                            {
                                                // INT and FLOAT columns that are not dcNum fields
                                                // store the text, or "0" when it is empty. This
                                                // keeps later numeric conversions of Quantity, Rate
                                                // and amounts from failing on an empty string.
                                                if (DD[xmlBodyRow.ChildNodes[i].Name].SysColumnName.ToString().Contains("dcNum") == false)
                                                {
                                                    if (xmlBodyRow.ChildNodes[i].InnerText != "")
                                                    {
                                                        DD[xmlBodyRow.ChildNodes[i].Name].ActualValue = xmlBodyRow.ChildNodes[i].InnerText;
                                                    }
                                                    else
                                                    {
                                                        DD[xmlBodyRow.ChildNodes[i].Name].ActualValue = "0";
                                                    }
                                                }
                                                else
                                                {
                                                    // dcNum fields accept either dcNum and dcCalcNum
                                                    // child elements or plain text. Plain text arrives
                                                    // as a #text child and sets both numbers.
                                                    invallxml = xmlBodyRow.ChildNodes[i].OuterXml;
                                                    XmlDocument xmlBodyBaseValue = new XmlDocument();
                                                    xmlBodyBaseValue.LoadXml(invallxml);
                                                    XmlNodeList BaseValueXml = xmlBodyBaseValue.SelectNodes(xmlBodyRow.ChildNodes[i].Name);
                                                    if (BaseValueXml != null && BaseValueXml.Count > 0)
                                                    {
                                                        foreach (XmlNode xmlBaseValue in BaseValueXml)
                                                        {
                                                            for (int j = 0; j < xmlBaseValue.ChildNodes.Count; j++)
                                                            {
                                                                if (xmlBaseValue.ChildNodes[j].Name == "dcNum")
                                                                {
                                                                    dTempValue = (Single)Convert.ToDecimal(xmlBaseValue.ChildNodes[j].InnerText);
                                                                }
                                                                else if (xmlBaseValue.ChildNodes[j].Name == "dcCalcNum")
                                                                {
                                                                    dTempCalcValue = (Single)Convert.ToDecimal(xmlBaseValue.ChildNodes[j].InnerText);
                                                                }
                                                                else if (xmlBaseValue.ChildNodes[j].Name == "#text")
                                                                {
                                                                    dTempValue = dTempCalcValue = (Single)Convert.ToDecimal(xmlBaseValue.ChildNodes[j].InnerText);
                                                                }

                                                            }
                                                            // An element whose text is 12, under currency 1 and
                                                            // rate 1, is stored as "12~12~1~1~12". The currency
                                                            // and rate captured here travel with the value into
                                                            // the Accounts and Numeric output.
                                                            DD[xmlBodyRow.ChildNodes[i].Name].ActualValue = dTempValue + "~" + dTempCalcValue + "~" + CurrencyID + "~" + ExhRate + "~" + (Convert.ToDouble(dTempCalcValue) * Convert.ToDouble(ExhRate));
                                                        }
                                                    }
                                                }
                                            }
                                            else if (DD[xmlBodyRow.ChildNodes[i].Name].DataType.ToUpper() == "LISTBOX")
                                            {
                                                invallxml = xmlBodyRow.ChildNodes[i].OuterXml;
                                                XmlDocument xmlBodyCC = new XmlDocument();
                                                xmlBodyCC.LoadXml(invallxml);
                                                XmlNodeList ByXmlCC = xmlBodyCC.SelectNodes(xmlBodyRow.ChildNodes[i].Name);
                                                if (ByXmlCC != null && ByXmlCC.Count > 0)
                                                {
                                                    foreach (XmlNode xmlByCC in ByXmlCC)
                                                    {
                                                        for (int j = 0; j < xmlByCC.ChildNodes.Count; j++)
                                                        {
                                                            if (xmlByCC.ChildNodes[j].Name == "Code")
                                                            {
                                                                LocCode = xmlByCC.ChildNodes[j].InnerText;
                                                            }
                                                            else if (xmlByCC.ChildNodes[j].Name == "Name")
                                                            {
                                                                LocName = xmlByCC.ChildNodes[j].InnerText;
                                                            }
                                                        }
                                                    }

                                                }
                                                // Columns of cost center 11 get an extra " OR
                                                // ProductID=<id>" condition in GetID when the
                                                // ProductID column already holds a value at this
                                                // point.
                                                if (DD[xmlBodyRow.ChildNodes[i].Name].CostCenterID == "11" && DD[0, "ProductID"].ActualValue != "")
                                                    NodeID = GetID(LocCode, LocName, Convert.ToInt32(DD[xmlBodyRow.ChildNodes[i].Name].CostCenterID), CompanyIndex, " OR ProductID=" + DD[0, "ProductID"].ActualValue).ToString();
                                                else
                                                    NodeID = GetID(LocCode, LocName, Convert.ToInt32(DD[xmlBodyRow.ChildNodes[i].Name].CostCenterID), CompanyIndex, "").ToString();
                                                LocCode = LocName = "";

                                                if (NodeID != "")
                                                {
                                                    // A resolved ID goes to the element's column and to
                                                    // the system-named column, which the emit steps
                                                    // read.
                                                    DD[xmlBodyRow.ChildNodes[i].Name].ActualValue = NodeID;
                                                    DD[0, DD[xmlBodyRow.ChildNodes[i].Name].SysColumnName].ActualValue = NodeID;
                                                }
                                            }
                                        }
                                        #region Link Validation Body
                                        // The second link pass fills every column that is still
                                        // empty. Linked columns use GetLinkReferenceData, and
                                        // unlinked ones use defaults. It also resolves per-column
                                        // posting accounts.
                                        for (int j = 0; j < DD.lstColumn.Count; j++)
                                        {
                                            // Each column is handled inside its own try block with
                                            // an empty catch. A failing lookup or conversion
                                            // leaves that column as it is, and the loop moves on.
                                            try
                                            {
                                                if (DD.lstColumn[j].ActualValue == "")
                                                {
                                                    if (DD.lstColumn[j].LocalReference.ToString() != "0")
                                                    {
                                                        if (DD[DD.lstColumn[j].LocalReference, ""] != null && (DD[DD.lstColumn[j].LocalReference, ""].ActualValue.ToString() != "" || DD[DD.lstColumn[j].LocalReference, ""].UserDefaultValue.ToString() != ""))
                                                        {
                                                            linkExecuteParams = GetLinkReferenceData(DD.lstColumn[j].LocalReference, CostCenterID, DD[DD.lstColumn[j].LocalReference, ""].ActualValue.ToString() == "" ? Convert.ToInt32(DD[DD.lstColumn[j].LocalReference, ""].UserDefaultValue) : Convert.ToInt32(DD[DD.lstColumn[j].LocalReference, ""].ActualValue), UserDate, UserID, CompanyIndex);
                                                            if (linkExecuteParams != null && linkExecuteParams.Tables.Count > 0)
                                                            {
                                                                if (linkExecuteParams.Tables[0].Rows.Count > 0 && linkExecuteParams.Tables[0].Columns.Contains(DD.lstColumn[j].SysColumnName))
                                                                {
                                                                    DD.lstColumn[j].ActualValue = linkExecuteParams.Tables[0].Rows[0][DD.lstColumn[j].SysColumnName].ToString();
                                                                    DD[0, DD.lstColumn[j].SysColumnName].ActualValue = linkExecuteParams.Tables[0].Rows[0][DD.lstColumn[j].SysColumnName].ToString();

                                                                }
                                                                else
                                                                {
                                                                    // When the link result lacks a column with this
                                                                    // system name, the column is set to "0" rather than
                                                                    // left empty.
                                                                    DD.lstColumn[j].ActualValue = "0";
                                                                    DD[0, DD.lstColumn[j].SysColumnName].ActualValue = "0";

                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Unlinked empty columns take their default. A
                                                        // default containing "Date" is treated as the system
                                                        // name of another column whose value is copied, so a
                                                        // default of "DocDate" copies the document date.
                                                        if (DD[0, DD.lstColumn[j].SysColumnName].UserDefaultValue.Contains("Date"))
                                                            DD[0, DD.lstColumn[j].SysColumnName].ActualValue = DD[0, DD[0, DD.lstColumn[j].SysColumnName].UserDefaultValue].ActualValue;
                                                        else
                                                            DD.lstColumn[j].ActualValue = DD.lstColumn[j].UserDefaultValue;

                                                        if (DD[0, DD.lstColumn[j].SysColumnName].ActualValue != "")
                                                        {
                                                            DD[0, DD.lstColumn[j].SysColumnName].ActualValue = DD[0, DD.lstColumn[j].SysColumnName].ActualValue;
                                                        }
                                                        else
                                                        {
                                                            // A system-named column that is still empty after
                                                            // this falls back to its own UserDefaultValue.
                                                            DD[0, DD.lstColumn[j].SysColumnName].ActualValue = DD[0, DD.lstColumn[j].SysColumnName].UserDefaultValue;
                                                        }
                                                    }
                                                }
                                                // Columns with a credit or debit reference get their
                                                // own account from GetAccountReferences. The lookup
                                                // is keyed on the value of the column named by
                                                // CRSysColumnName or DRSysColumnName. A result of 0
                                                // leaves the account unchanged.
                                                if (DD.lstColumn[j].CrRefID.ToString() != "0")
                                                {
                                                    NodeID = GetAccountReferences(DD.lstColumn[j].CrRefID, DD.lstColumn[j].CrRefColID, Convert.ToInt32(DD[0, DD.lstColumn[j].CRSysColumnName].ActualValue), CompanyIndex).ToString();
                                                    if (NodeID != "0")
                                                    {
                                                        DD.lstColumn[j].CreditAccount = Convert.ToInt32(NodeID);
                                                    }

                                                }

                                                if (DD.lstColumn[j].DrRefID.ToString() != "0")
                                                {
                                                    NodeID = GetAccountReferences(DD.lstColumn[j].DrRefID, DD.lstColumn[j].DrRefColID, Convert.ToInt32(DD[0, DD.lstColumn[j].DRSysColumnName].ActualValue), CompanyIndex).ToString();
                                                    if (NodeID != "0")
                                                    {
                                                        // These per-column accounts take precedence over the
                                                        // document-level DebitAccount and CreditAccount when
                                                        // accounting entries are written below.
                                                        DD.lstColumn[j].DebitAccount = Convert.ToInt32(NodeID);
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                        #endregion

                                        if (IsInventory == 1)
                                        {
                                            // GetProductTypeDetails receives the product, the
                                            // location XML, the unit (0 when empty) and the user
                                            // context. A missing or non-numeric ProductID makes
                                            // the conversion throw into the catch block.
                                            DataSet DSAutoCal = GetProductTypeDetails(Convert.ToInt32(DD[0, "ProductID"].ActualValue), LocationXml, CostCenterID, CompanyIndex, UserID, RoleID, Convert.ToInt32(DD[0, "Unit"].ActualValue == "" ? "0" : DD[0, "Unit"].ActualValue));

                                            if (DSAutoCal != null && DSAutoCal.Tables.Count > 0)
                                            {

                                                // The first result row supplies the unit ID, the
                                                // conversion factor and the average rate.
                                                DD[0, "Unit"].ActualValue = DSAutoCal.Tables[0].Rows[0]["uomid"].ToString();
                                                dConversion = Convert.ToDouble(DSAutoCal.Tables[0].Rows[0]["Conversion"]);
                                                // The converted quantity is Quantity times the unit
                                                // conversion. For example, 5 at conversion 12 gives
                                                // 60, sent as UOMConvertedQty.
                                                dQuantity = Convert.ToDouble(DD[0, "Quantity"].ActualValue) * dConversion;
                                                dAvgRate = Convert.ToDouble(DSAutoCal.Tables[0].Rows[0]["AvgRate"]);


                                                // Product type 6 forces quantities to be ignored,
                                                // whatever the preference said.
                                                if (DSAutoCal.Tables[0].Rows[0]["ProductTypeID"].ToString() == "6")
                                                {
                                                    qtyIgnore = 1;
                                                }

                                                // Product default accounts fill DebitAccount or
                                                // CreditAccount only when that column is empty or
                                                // "0". Values from the request or from links are
                                                // kept.
                                                if (DD[0, "CreditAccount"].ActualValue == "" || DD[0, "CreditAccount"].ActualValue == "0")
                                                {
                                                    DD[0, "CreditAccount"].ActualValue = DSAutoCal.Tables[0].Rows[0]["CrAccount"].ToString();
                                                }
                                                if (DD[0, "DebitAccount"].ActualValue == "" || DD[0, "DebitAccount"].ActualValue == "0")
                                                {
                                                    DD[0, "DebitAccount"].ActualValue = DSAutoCal.Tables[0].Rows[0]["DrAccount"].ToString();
                                                }
                                            }

                                            // Gross is recomputed after linking and unit handling,
                                            // in case it is still zero.
                                            if (Convert.ToDecimal(DD[0, "Gross"].ActualValue) <= 0)
                                            {
                                                DD[0, "Gross"].ActualValue = (Convert.ToDecimal(DD[0, "Quantity"].ActualValue) * Convert.ToDecimal(DD[0, "Rate"].ActualValue)).ToString();
                                            }

                                            // StockValue and StockValueFC are cleared here and
                                            // recomputed when the Transactions element is written.
                                            DD[0, "StockValue"].ActualValue = "0";
                                            DD[0, "StockValueFC"].ActualValue = "0";

                                            DocumentXML.Append("\u0011");
                                        }

                                        #region Validations
                                        // A row is rejected before its XML is written when an
                                        // account or product column present in the definition is
                                        // empty or "1". The reply names the column by its
                                        // UserColumnName and nothing is saved.
                                        if (DD.lstColumn.Contains(DD[0, "DebitAccount"]))
                                        {
                                            if (DD[0, "DebitAccount"].ActualValue == "" || DD[0, "DebitAccount"].ActualValue == "1")

                                            {
                                                strBuilderResult.Append("Incorrect Value passed for " + DD[0, "DebitAccount"].UserColumnName + "</SetDocument>");
                                                strResult.Add("msg", strBuilderResult.ToString());
                                                lstCCResult.Add(strResult);

                                                return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                                            }
                                        }
                                        if (DD.lstColumn.Contains(DD[0, "CreditAccount"]))
                                        {
                                            if (DD[0, "CreditAccount"].ActualValue == "" || DD[0, "CreditAccount"].ActualValue == "1")

                                            {
                                                strBuilderResult.Append("Incorrect Value passed for " + DD[0, "CreditAccount"].UserColumnName + "</SetDocument>");
                                                strResult.Add("msg", strBuilderResult.ToString());
                                                lstCCResult.Add(strResult);

                                                return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                                            }
                                        }
                                        if (DD.lstColumn.Contains(DD[0, "AccountID"]))
                                        {
                                            if (DD[0, "AccountID"].ActualValue == "" || DD[0, "AccountID"].ActualValue == "1")

                                            {
                                                strBuilderResult.Append("Incorrect Value passed for " + DD[0, "AccountID"].UserColumnName + "</SetDocument>");
                                                strResult.Add("msg", strBuilderResult.ToString());
                                                lstCCResult.Add(strResult);

                                                return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                                            }
                                        }
                                        if (DD.lstColumn.Contains(DD[0, "ProductID"]))
                                        {
                                            if (DD[0, "ProductID"].ActualValue == "" || DD[0, "ProductID"].ActualValue == "1")

                                            {
                                                strBuilderResult.Append("Incorrect Value passed for " + DD[0, "ProductID"].UserColumnName + "</SetDocument>");
                                                strResult.Add("msg", strBuilderResult.ToString());
                                                lstCCResult.Add(strResult);

                                                return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                                            }
                                        }
                                        if (DD.lstColumn.Contains(DD[0, "Quantity"]))
                                        {
                                            // The zero-value checks depend on document preferences
                                            // that are read without a null check. The definition
                                            // therefore has to carry DontSaveIf_QtyIsZero,
                                            // DontSaveIf_RateZero and DontSaveIf_ValueZero
                                            // whenever Quantity, Rate or Gross exist.
                                            if (Convert.ToBoolean(DocumentPreference["DontSaveIf_QtyIsZero"].PrefValue) && Convert.ToDouble(DD[0, "Quantity"].ActualValue) == 0)
                                            {
                                                strBuilderResult.Append("QtyIsZero</SetDocument>");
                                                strResult.Add("msg", strBuilderResult.ToString());
                                                lstCCResult.Add(strResult);

                                                return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                                            }

                                        }
                                        if (DD.lstColumn.Contains(DD[0, "Rate"]))
                                        {
                                            if (Convert.ToBoolean(DocumentPreference["DontSaveIf_RateZero"].PrefValue) && Convert.ToDouble(DD[0, "Rate"].ActualValue) == 0)
                                            {
                                                strBuilderResult.Append("RateIsZero</SetDocument>");
                                                strResult.Add("msg", strBuilderResult.ToString());
                                                lstCCResult.Add(strResult);

                                                return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                                            }
                                        }
                                        if (DD.lstColumn.Contains(DD[0, "Gross"]))
                                        {
                                            if (Convert.ToBoolean(DocumentPreference["DontSaveIf_ValueZero"].PrefValue) && Convert.ToDouble(DD[0, "Gross"].ActualValue) == 0)
                                            {
                                                strBuilderResult.Append("ValueIsZero</SetDocument>");
                                                strResult.Add("msg", strBuilderResult.ToString());
                                                lstCCResult.Add(strResult);

                                                return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                                            }

                                        }
                                        // Mandatory columns are checked only when the Validation
                                        // app setting is true. The first mandatory column that
                                        // fails stops the request, and its UserColumnName is
                                        // reported.
                                        if (Convert.ToBoolean(ConfigurationManager.AppSettings["Validation"]))
                                        {
                                            for (int j = 0; j < DD.lstColumn.Count; j++)
                                            {
                                                if (DD.lstColumn[j].IsMandatory == 1)
                                                {
                                                    if (DD.lstColumn[j].SysColumnName == "Quantity" || DD.lstColumn[j].SysColumnName == "Rate" || DD.lstColumn[j].SysColumnName == "Gross" || DD.lstColumn[j].SysColumnName == "Amount" || DD.lstColumn[j].SysColumnName == "DebitAmount" || DD.lstColumn[j].SysColumnName == "CreditAmount")
                                                    {
                                                        // Amount-like columns fail on an empty value or 0. A
                                                        // non-numeric value throws into the catch block
                                                        // instead.
                                                        if (DD.lstColumn[j].ActualValue == "" || Convert.ToDouble(DD.lstColumn[j].ActualValue) == 0)
                                                        {
                                                            strBuilderResult.Append(DD.lstColumn[j].UserColumnName + " is Mandatory</SetDocument>");
                                                            strResult.Add("msg", strBuilderResult.ToString());
                                                            lstCCResult.Add(strResult);

                                                            return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);

                                                        }
                                                    }
                                                    else if (DD.lstColumn[j].SysColumnName.ToUpper().Contains("DCNUM"))
                                                    {
                                                        // dcNum fields fail when empty, "0", or carrying an
                                                        // entered value of 0, that is, a stored string
                                                        // starting with "0~".
                                                        if (DD.lstColumn[j].ActualValue == "" || DD.lstColumn[j].ActualValue == "0" || DD.lstColumn[j].ActualValue.StartsWith("0~"))
                                                        {
                                                            strBuilderResult.Append(DD.lstColumn[j].UserColumnName + " is Mandatory</SetDocument>");
                                                            strResult.Add("msg", strBuilderResult.ToString());
                                                            lstCCResult.Add(strResult);

                                                            return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                                                        }
                                                    }
                                                    else if (DD.lstColumn[j].SysColumnName.ToUpper().Contains("DCALPHA"))
                                                    {
                                                        if (DD.lstColumn[j].ActualValue == "")
                                                        {
                                                            strBuilderResult.Append(DD.lstColumn[j].UserColumnName + " is Mandatory</SetDocument>");
                                                            strResult.Add("msg", strBuilderResult.ToString());
                                                            lstCCResult.Add(strResult);

                                                            return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                                                        }
                                                    }
                                                    else if (DD.lstColumn[j].SysColumnName.ToUpper().Contains("DCCCNID"))
                                                    {
                                                        // ID is reused here to hold the parsed cost-center
                                                        // ID, and an unparsable value gives 0 and fails.
                                                        // Values below 2 are rejected. The save procedure's
                                                        // out parameter later overwrites ID.
                                                        long.TryParse(DD.lstColumn[j].ActualValue, out ID);
                                                        if (ID < 2)
                                                        {
                                                            strBuilderResult.Append(DD.lstColumn[j].UserColumnName + " is Mandatory</SetDocument>");
                                                            strResult.Add("msg", strBuilderResult.ToString());
                                                            lstCCResult.Add(strResult);

                                                            return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
                                                        }
                                                    }
                                                }
                                            }
                                        }


                                        #endregion

                                        // Each body row becomes one <Row> holding AccountsXML,
                                        // Transactions, Numeric, Alpha, CostCenters and EXTRAXML,
                                        // in that order.
                                        DocumentXML.Append("<Row>");

                                        #region Accounting Interface
                                        DataRow drJVRow = null;

                                        DocumentXML.Append("<AccountsXML>");

                                        // Accounting entries are generated only for inventory
                                        // documents that are not on hold and whose
                                        // DonotupdateAccounts preference exists and is false.
                                        // Otherwise AccountsXML stays empty.
                                        if (!Action.ToUpper().Equals("SAVEONHOLD") && DocumentPreference["DonotupdateAccounts"] != null && !Convert.ToBoolean(DocumentPreference["DonotupdateAccounts"].PrefValue) && IsInventory == 1)
                                        {
                                            string strAccount = "";
                                            if (DD[0, "Gross"].PostingType == 3 || DD[0, "Gross"].PostingType == 4)
                                            {
                                                Amt = Convert.ToDouble(DD[0, "Gross"].ActualValue);
                                                dVoucheramt = dVoucheramt + Amt;

                                                // Gross is posted when its PostingType is 3 or 4.
                                                // The column's own account is used when set, else
                                                // the document account. For example, Gross 100 at
                                                // rate 3.5 gives Amount 350 and AmtFc 100.
                                                strAccount = "<Accounts DebitAccount=\"" + (DD[0, "Gross"].DebitAccount == 0 ? DD[0, "DebitAccount"].ActualValue : DD[0, "Gross"].DebitAccount.ToString()) + "\" ";
                                                strAccount += "CreditAccount=\"" + (DD[0, "Gross"].CreditAccount == 0 ? DD[0, "CreditAccount"].ActualValue : DD[0, "Gross"].CreditAccount.ToString()) + "\"  ";
                                                strAccount += "Amount=\"" + (Convert.ToDecimal(Amt) * Convert.ToDecimal(ExhRate)) + "\"  ";
                                                strAccount += "AmtFc=\"" + Amt + "\"  ";
                                                strAccount += "CurrencyID=\"" + CurrencyID + "\"  ";
                                                strAccount += "ExchangeRate=\"" + ExhRate + "\"  ";
                                                strAccount += "CommonNarration=\"" + GetValidXml(DD[0, "CommonNarration"].ActualValue) + "\"  >";
                                                strAccount += "</Accounts>";
                                                DocumentXML.Append(strAccount);
                                                #region Transfer Running JV & SalesBill Math
                                                // The same posting is recorded in
                                                // dtRunningJVAccounts with the foreign-currency
                                                // amount, for the bill-wise summary built after all
                                                // rows.
                                                drJVRow = dtRunningJVAccounts.NewRow();
                                                drJVRow["DebitAccount"] = (DD[0, "Gross"].DebitAccount == 0 ? DD[0, "DebitAccount"].ActualValue : DD[0, "Gross"].DebitAccount.ToString());
                                                drJVRow["CreditAccount"] = (DD[0, "Gross"].CreditAccount == 0 ? DD[0, "CreditAccount"].ActualValue : DD[0, "Gross"].CreditAccount.ToString());
                                                drJVRow["Amount"] = Amt;
                                                drJVRow["isDebitUsed"] = false;
                                                drJVRow["isCreditUsed"] = false;
                                                dtRunningJVAccounts.Rows.Add(drJVRow);

                                                #endregion
                                            }


                                            // dcNum1 to dcNum70 with PostingType 3 or 4 are posted
                                            // too. A value without "~" was never set from XML and
                                            // is skipped, as is an entered value of "0".
                                            for (int k = 1; k <= 70; k++)
                                            {
                                                if (DD[0, "dcNum" + k] != null)
                                                {
                                                    if (DD[0, "dcNum" + k].PostingType == 3 || DD[0, "dcNum" + k].PostingType == 4)
                                                    {
                                                        string[] strArr = DD[0, "dcNum" + k.ToString()].ActualValue.Split('~');
                                                        if (strArr.Length != 1)
                                                        {
                                                            if (strArr[0] != "0")
                                                            {
                                                                // dVoucheramt adds the calculated amount with its
                                                                // sign, so negative charges reduce the total used by
                                                                // payment terms.
                                                                dVoucheramt = dVoucheramt + Convert.ToDouble(strArr[1]);
                                                                strAccount = "<Accounts ";
                                                                if (Convert.ToDouble(strArr[1]) > 0)
                                                                {
                                                                    strAccount += "DebitAccount=\"" + (DD[0, "dcNum" + k].DebitAccount == 0 ? DD[0, "DebitAccount"].ActualValue : DD[0, "dcNum" + k].DebitAccount.ToString()) + "\" ";
                                                                    strAccount += "CreditAccount=\"" + (DD[0, "dcNum" + k].CreditAccount == 0 ? DD[0, "CreditAccount"].ActualValue : DD[0, "dcNum" + k].CreditAccount.ToString()) + "\"  ";
                                                                    // Columns marked SectionID 4 in table 0 are not
                                                                    // posted at their full amount.
                                                                    // CalcFooterDistrubution receives the amount, this
                                                                    // line's Gross and the first-pass total, and its
                                                                    // result is posted instead.
                                                                    if (ds.Tables[0].Select("SysColumnName='dcNum" + k + "' AND SectionID=4").Length > 0)
                                                                    {
                                                                        strAccount += "Amount=\"" + ((CalcFooterDistrubution(Convert.ToDouble(strArr[1]), Convert.ToDouble(DD[0, "Gross"].ActualValue), dPrevReferenceAmount)) * Convert.ToDouble(ExhRate)) + "\"  ";
                                                                        strAccount += "AmtFc=\"" + (CalcFooterDistrubution(Convert.ToDouble(strArr[1]), Convert.ToDouble(DD[0, "Gross"].ActualValue), dPrevReferenceAmount)) + "\"  ";
                                                                    }
                                                                    else
                                                                    {
                                                                        // Other columns post the converted fifth part as
                                                                        // Amount and the calculated foreign figure as AmtFc.
                                                                        strAccount += "Amount=\"" + strArr[4] + "\"  ";
                                                                        strAccount += "AmtFc=\"" + strArr[1] + "\"  ";
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // A negative calculated amount swaps the debit and
                                                                    // credit accounts, flips the amounts to positive and
                                                                    // marks the entry IsNegative. For example, -20 is
                                                                    // posted as 20 with the credit-side account in
                                                                    // DebitAccount.
                                                                    strAccount += "DebitAccount=\"" + (DD[0, "dcNum" + k].CreditAccount == 0 ? DD[0, "CreditAccount"].ActualValue : DD[0, "dcNum" + k].CreditAccount.ToString()) + "\" ";
                                                                    strAccount += "CreditAccount=\"" + (DD[0, "dcNum" + k].DebitAccount == 0 ? DD[0, "DebitAccount"].ActualValue : DD[0, "dcNum" + k].DebitAccount.ToString()) + "\"  ";

                                                                    if (ds.Tables[0].Select("SysColumnName='dcNum" + k + "' AND SectionID=4").Length > 0)
                                                                    {
                                                                        strAccount += "Amount=\"" + (CalcFooterDistrubution(Convert.ToDouble(strArr[1]), Convert.ToDouble(DD[0, "Gross"].ActualValue), dPrevReferenceAmount) * Convert.ToDouble(ExhRate) * -1) + "\"  ";
                                                                        strAccount += "AmtFc=\"" + (CalcFooterDistrubution(Convert.ToDouble(strArr[1]), Convert.ToDouble(DD[0, "Gross"].ActualValue), dPrevReferenceAmount) * -1) + "\"  ";
                                                                    }
                                                                    else
                                                                    {
                                                                        strAccount += "Amount=\"" + (Convert.ToDouble(strArr[4]) * -1) + "\"  ";
                                                                        strAccount += "AmtFc=\"" + (Convert.ToDouble(strArr[1]) * -1) + "\"  ";
                                                                    }
                                                                    strAccount += "IsNegative=\"1\"  ";
                                                                }

                                                                // Currency and rate come from the stored value's
                                                                // third and fourth parts rather than from the
                                                                // current document values, so each field keeps the
                                                                // currency it was captured with.
                                                                strAccount += "CurrencyID=\"" + strArr[2] + "\"  ";
                                                                strAccount += "ExchangeRate=\"" + strArr[3] + "\"  ";
                                                                strAccount += "CommonNarration=\"" + GetValidXml(DD[0, "CommonNarration"].ActualValue) + "\"  >";
                                                                strAccount += "</Accounts>";
                                                                DocumentXML.Append(strAccount);
                                                                // Columns outside SectionID 4 add to the running
                                                                // table on every row. SectionID 4 columns add only
                                                                // on the first row (DocSeqNo 1), with their full
                                                                // undistributed amount, so each such amount is
                                                                // summed once.
                                                                if (ds.Tables[0].Select("SysColumnName='dcNum" + k + "' AND SectionID<>4").Length > 0 || DocSeqNo == 1)
                                                                {
                                                                    #region Transfer Running JV & SalesBill Math
                                                                    drJVRow = dtRunningJVAccounts.NewRow();
                                                                    drJVRow["DebitAccount"] = (DD[0, "dcNum" + k].DebitAccount == 0 ? DD[0, "DebitAccount"].ActualValue : DD[0, "dcNum" + k].DebitAccount.ToString());
                                                                    drJVRow["CreditAccount"] = (DD[0, "dcNum" + k].CreditAccount == 0 ? DD[0, "CreditAccount"].ActualValue : DD[0, "dcNum" + k].CreditAccount.ToString());
                                                                    drJVRow["Amount"] = strArr[1];
                                                                    drJVRow["isDebitUsed"] = false;
                                                                    drJVRow["isCreditUsed"] = false;
                                                                    dtRunningJVAccounts.Rows.Add(drJVRow);
                                                                    #endregion
                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }

                                        DocumentXML.Append("</AccountsXML>");
                                        #endregion

                                        // The Transactions element starts with the sequence number
                                        // and zero or empty link fields. It then gets inventory or
                                        // accounting attributes depending on the document kind.
                                        DocumentXML.Append("<Transactions ");
                                        DocumentXML.Append("DocSeqNo=\"" + DocSeqNo + "\"  ");
                                        DocumentXML.Append("DocDetailsID=\"0\" ");
                                        DocumentXML.Append("LinkedInvDocDetailsID=\"0\" ");
                                        DocumentXML.Append("LinkedFieldName=\"\" ");
                                        if (IsInventory == 1)
                                        {
                                            DocumentXML.Append("ProductID=\"" + DD[0, "ProductID"].ActualValue + "\" ");
                                            DocumentXML.Append("IsScheme=\"\" ");
                                            DocumentXML.Append("Quantity=\"" + DD[0, "Quantity"].ActualValue + "\" ");
                                            DocumentXML.Append("Unit=\"" + DD[0, "Unit"].ActualValue + "\" ");
                                            DocumentXML.Append("UOMConversion=\"" + dConversion + "\" ");
                                            DocumentXML.Append("UOMConvertedQty=\"" + dQuantity + "\" ");
                                            DocumentXML.Append("Rate=\"" + DD[0, "Rate"].ActualValue + "\" ");

                                            DocumentXML.Append("Gross=\"" + DD[0, "Gross"].ActualValue + "\" ");
                                            // IsQtyIgnored carries the qtyIgnore decided from
                                            // preferences and product type. AverageRate comes from
                                            // the product lookup, and is 0 when none was returned.
                                            DocumentXML.Append("IsQtyIgnored=\"" + qtyIgnore + "\" ");
                                            DocumentXML.Append("AverageRate=\"" + dAvgRate + "\" ");
                                            // StockValueFC starts from Gross when Gross has
                                            // PostingType 2 or 4, and is otherwise the "0" set
                                            // earlier. dcNum fields with PostingType 2 or 4 are
                                            // then added.
                                            if (DD[0, "Gross"].PostingType == 2 || DD[0, "Gross"].PostingType == 4)
                                            {
                                                DD[0, "StockValueFC"].ActualValue = DD[0, "Gross"].ActualValue;


                                            }

                                            for (int k = 1; k <= 70; k++)
                                            {
                                                if (DD[0, "dcNum" + k] != null)
                                                {
                                                    if (DD[0, "dcNum" + k].PostingType == 2 || DD[0, "dcNum" + k].PostingType == 4)
                                                    {
                                                        string[] strArr = DD[0, "dcNum" + k.ToString()].ActualValue.Split('~');
                                                        if (strArr.Length != 1)
                                                        {
                                                            if (strArr[0] != "0")

                                                            {
                                                                if (ds.Tables[0].Select("SysColumnName='dcNum" + k + "' AND SectionID=4").Length > 0)
                                                                {
                                                                    // SectionID 4 charges add this line's distributed
                                                                    // share. Others add their full calculated amount.
                                                                    DD[0, "StockValueFC"].ActualValue = (Convert.ToDecimal(DD[0, "StockValueFC"].ActualValue) + Convert.ToDecimal(CalcFooterDistrubution(Convert.ToDouble(strArr[1]), Convert.ToDouble(DD[0, "Gross"].ActualValue), dPrevReferenceAmount))).ToString();
                                                                }
                                                                else
                                                                {
                                                                    DD[0, "StockValueFC"].ActualValue = (Convert.ToDecimal(DD[0, "StockValueFC"].ActualValue) + Convert.ToDecimal(strArr[1])).ToString();
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // StockValue is StockValueFC times the rate. Gross 100
                                            // plus a charge of 10 gives 110 in foreign currency,
                                            // and 385 at rate 3.5.
                                            DD[0, "StockValue"].ActualValue = (Convert.ToDecimal(DD[0, "StockValueFC"].ActualValue) * Convert.ToDecimal(ExhRate)).ToString();
                                            DocumentXML.Append("StockValue=\"" + DD[0, "StockValue"].ActualValue + "\" ");
                                            DocumentXML.Append("StockValueFC=\"" + DD[0, "StockValueFC"].ActualValue + "\" ");
                                            DocumentXML.Append("RefNO=\"" + DD[0, "RefNO"].ActualValue + "\" ");

                                            // BillDate, when present, is parsed with the
                                            // DateFormat setting and written as dd/MMM/yyyy. An
                                            // unmatched format throws into the catch block.
                                            if (DD.lstColumn.Contains(DD[0, "BillDate"]) && DD[0, "BillDate"].ActualValue != "")
                                            {
                                                DocumentXML.Append("BillDate=\"");
                                                dtmValue = DateTime.ParseExact(DD[0, "BillDate"].ActualValue, ConfigurationManager.AppSettings["DateFormat"], System.Globalization.CultureInfo.InvariantCulture);
                                                DocumentXML.Append(dtmValue.ToString("dd/MMM/yyyy") + "\" ");
                                            }
                                        }
                                        else if (IsInventory == 0)
                                        {
                                            // For accounting rows, a positive CreditAmount credits
                                            // AccountID and debits a fixed negative account chosen
                                            // by DocumentType 16, 17, 28 or 29. Other types write
                                            // no DebitAccount here.
                                            if (DD.lstColumn.Contains(DD[0, "CreditAmount"]))
                                            {
                                                if (Convert.ToDouble(DD[0, "CreditAmount"].ActualValue) > 0)
                                                {
                                                    if (DocType1 == 16)
                                                    {
                                                        DocumentXML.Append("DebitAccount=\"-100\" ");
                                                    }
                                                    else if (DocType1 == 17)
                                                    {
                                                        DocumentXML.Append("DebitAccount=\"-99\" ");
                                                    }
                                                    else if (DocType1 == 28)
                                                    {
                                                        DocumentXML.Append("DebitAccount=\"-97\" ");
                                                    }
                                                    else if (DocType1 == 29)
                                                    {
                                                        DocumentXML.Append("DebitAccount=\"-98\" ");
                                                    }

                                                    DocumentXML.Append("CreditAccount=\"" + DD[0, "AccountID"].ActualValue + "\" ");
                                                    // Amount is converted by the rate and AmtFc is the
                                                    // entered figure. For example, 250 at rate 3.5 gives
                                                    // 875 and 250.
                                                    DocumentXML.Append("Amount=\"" + (Convert.ToDecimal(DD[0, "CreditAmount"].ActualValue) * Convert.ToDecimal(ExhRate)) + "\" ");
                                                    DocumentXML.Append("AmtFc=\"" + DD[0, "CreditAmount"].ActualValue + "\" ");

                                                }
                                            }

                                            // A positive DebitAmount mirrors this: AccountID is
                                            // debited and the fixed account for the document type
                                            // is credited.
                                            if (DD.lstColumn.Contains(DD[0, "DebitAmount"]))
                                            {
                                                if (Convert.ToDouble(DD[0, "DebitAmount"].ActualValue) > 0)
                                                {
                                                    DocumentXML.Append("DebitAccount=\"" + DD[0, "AccountID"].ActualValue + "\" ");
                                                    if (DocType1 == 16)
                                                    {
                                                        DocumentXML.Append("CreditAccount=\"-100\" ");
                                                    }
                                                    else if (DocType1 == 17)
                                                    {
                                                        DocumentXML.Append("CreditAccount=\"-99\" ");
                                                    }
                                                    else if (DocType1 == 28)
                                                    {
                                                        DocumentXML.Append("CreditAccount=\"-97\" ");
                                                    }
                                                    else if (DocType1 == 29)
                                                    {
                                                        DocumentXML.Append("CreditAccount=\"-98\" ");
                                                    }
                                                    DocumentXML.Append("Amount=\"" + (Convert.ToDecimal(DD[0, "DebitAmount"].ActualValue) * Convert.ToDecimal(ExhRate)) + "\" ");
                                                    DocumentXML.Append("AmtFc=\"" + DD[0, "DebitAmount"].ActualValue + "\" ");

                                                }
                                            }



                                            //VoucherList Columns
                                            if (DD.lstColumn.Contains(DD[0, "ChequeMaturityDate"]))
                                            {
                                                // Cheque fields are written only when present and
                                                // non-empty, each escaped with GetValidXml so that
                                                // quotes or markup cannot break the attribute.
                                                if (DD[0, "ChequeMaturityDate"].ActualValue != "")
                                                {
                                                    DocumentXML.Append("ChequeMaturityDate=\"" + GetValidXml(DD[0, "ChequeMaturityDate"].ActualValue) + "\" ");
                                                }
                                            }
                                            if (DD.lstColumn.Contains(DD[0, "ChequeDate"]))
                                            {
                                                if (DD[0, "ChequeDate"].ActualValue != "")
                                                {
                                                    DocumentXML.Append("ChequeDate=\"" + GetValidXml(DD[0, "ChequeDate"].ActualValue) + "\" ");
                                                }
                                            }
                                            if (DD.lstColumn.Contains(DD[0, "ChequeNumber"]))
                                            {
                                                if (DD[0, "ChequeNumber"].ActualValue != "")
                                                {
                                                    DocumentXML.Append("ChequeNumber=\"" + GetValidXml(DD[0, "ChequeNumber"].ActualValue) + "\" ");
                                                }
                                            }
                                            if (DD.lstColumn.Contains(DD[0, "ChequeBankName"]))
                                            {
                                                if (DD[0, "ChequeBankName"].ActualValue != "")
                                                {
                                                    DocumentXML.Append("ChequeBankName=\"" + GetValidXml(DD[0, "ChequeBankName"].ActualValue) + "\" ");
                                                }
                                            }

                                            if (DD.lstColumn.Contains(DD[0, "ChequeBookNo"]))
                                            {
                                                if (DD[0, "ChequeBookNo"].ActualValue != "")
                                                {
                                                    DocumentXML.Append("ChequeBookNo=\"" + GetValidXml(DD[0, "ChequeBookNo"].ActualValue) + "\" ");
                                                }
                                            }

                                            // Denomination is written as fixed text whenever the
                                            // column exists, whatever its value.
                                            if (DD.lstColumn.Contains(DD[0, "Denomination"]))
                                            {
                                                DocumentXML.Append("Denomination=\"Denominations\" ");
                                            }



                                            // Amount, when the definition has it, is written
                                            // converted by the rate, with the entered figure as
                                            // AmtFc.
                                            if (DD.lstColumn.Contains(DD[0, "Amount"]))
                                            {

                                                DocumentXML.Append("Amount=\"" + (Convert.ToDecimal(DD[0, "Amount"].ActualValue) * Convert.ToDecimal(ExhRate)) + "\" ");
                                                DocumentXML.Append("AmtFc=\"" + DD[0, "Amount"].ActualValue + "\" ");
                                            }
                                        }

                                        // Narration is always written, escaped. CurrencyID and
                                        // ExchangeRate are the document-level values at this
                                        // point.
                                        DocumentXML.Append("LineNarration=\"" + GetValidXml(DD[0, "LineNarration"].ActualValue) + "\" ");
                                        DocumentXML.Append("CurrencyID=\"" + CurrencyID + "\" ");
                                        DocumentXML.Append("ExchangeRate=\"" + ExhRate + "\"  ");
                                        if (DD.lstColumn.Contains(DD[0, "DebitAccount"]))
                                        {
                                            DocumentXML.Append("DebitAccount=\"" + DD[0, "DebitAccount"].ActualValue + "\" ");
                                        }
                                        if (DD.lstColumn.Contains(DD[0, "CreditAccount"]))
                                        {
                                            DocumentXML.Append("CreditAccount=\"" + DD[0, "CreditAccount"].ActualValue + "\" ");
                                        }
                                        if (DD.lstColumn.Contains(DD[0, "CommonNarration"]) && DD[0, "CommonNarration"].ActualValue != "")
                                        {
                                            DocumentXML.Append("CommonNarration=\"" + GetValidXml(DD[0, "CommonNarration"].ActualValue) + "\" ");
                                        }
                                        // DocumentType 5 rows are marked VoucherType -1. The swap
                                        // step after the loop turns this into 1 in the mirrored
                                        // copy.
                                        if (DocType1 == 5)
                                        {
                                            DocumentXML.Append("VoucherType=\"-1\" ");
                                        }

                                        DocumentXML.Append("></Transactions>");
                                        #region Numeric
                                        // Numeric is one attribute holding a comma-separated
                                        // assignment list for every dcNum column in the
                                        // definition. An unset column is written as zeros with the
                                        // document currency and rate.
                                        DocumentXML.Append("<Numeric Query=\"");
                                        for (int k = 1; k <= 70; k++)
                                        {
                                            if (DD[0, "dcNum" + k] != null)
                                            {
                                                string[] dcNum = DD[0, "dcNum" + k].ActualValue.Split('~');
                                                if (dcNum.Length == 1)
                                                {
                                                    DocumentXML.Append("dcNum" + k + "" + "=" + 0 + ", ");
                                                    DocumentXML.Append("dcCurrID" + k + "" + "=" + CurrencyID + ", ");
                                                    DocumentXML.Append("dcExchRT" + k + "" + "=" + ExhRate + ", ");
                                                    DocumentXML.Append("dcCalcNumFC" + k + "" + "=" + 0 + ", ");
                                                    DocumentXML.Append("dcCalcNum" + k + "" + "=" + 0 + ", ");
                                                }
                                                else
                                                {
                                                    // A set value uses its stored parts. For example,
                                                    // "10~10~2~3.5~35" gives dcNum=10, dcCurrID=2,
                                                    // dcExchRT=3.5, dcCalcNumFC=10 and dcCalcNum=35.
                                                    DocumentXML.Append("dcNum" + k + "" + "=" + dcNum[0] + ", ");
                                                    DocumentXML.Append("dcCurrID" + k + "" + "=" + dcNum[2] + ", ");
                                                    DocumentXML.Append("dcExchRT" + k + "" + "=" + dcNum[3] + ", ");
                                                    // SectionID 4 columns write this line's distributed
                                                    // share in foreign currency, and that share times
                                                    // the document rate, instead of the stored figures.
                                                    if (ds.Tables[0].Select("SysColumnName='dcNum" + k + "' AND SectionID=4").Length > 0)
                                                    {
                                                        DocumentXML.Append("dcCalcNumFC" + k + "" + "=" + (CalcFooterDistrubution(Convert.ToDouble(dcNum[1]), Convert.ToDouble(DD[0, "Gross"].ActualValue), dPrevReferenceAmount)) + ", ");
                                                        DocumentXML.Append("dcCalcNum" + k + "" + "=" + (CalcFooterDistrubution(Convert.ToDouble(dcNum[1]), Convert.ToDouble(DD[0, "Gross"].ActualValue), dPrevReferenceAmount)) * Convert.ToDouble(ExhRate) + ", ");
                                                    }
                                                    else
                                                    {
                                                        DocumentXML.Append("dcCalcNumFC" + k + "" + "=" + dcNum[1] + ", ");
                                                        DocumentXML.Append("dcCalcNum" + k + "" + "=" + dcNum[4] + ", ");
                                                    }
                                                }
                                            }


                                        }
                                        DocumentXML.Append("\" ></Numeric>");
                                        #endregion
                                        #region Alpha
                                        // Alpha covers dcAlpha1 to dcAlpha200. Each value is
                                        // XML-escaped with GetValidXml, then its single quotes are
                                        // doubled so it stays one quoted SQL literal inside the
                                        // query text.
                                        DocumentXML.Append("<Alpha Query=\"");
                                        for (int k = 1; k <= 200; k++)
                                        {
                                            if (DD[0, "dcAlpha" + k] != null)
                                            {
                                                DocumentXML.Append("dcAlpha" + k + "" + "='" + GetValidXml(DD[0, "dcAlpha" + k].ActualValue).Replace("'", "''") + "', ");
                                            }
                                        }
                                        DocumentXML.Append("\" ></Alpha>");
                                        #endregion
                                        #region CostCenters
                                        // CostCenters lists those of dcCCNID1 to dcCCNID73 that
                                        // hold a nonzero ID, as comma-separated assignments.
                                        DocumentXML.Append("<CostCenters Query=\"");

                                        for (int k = 1; k <= 73; k++)
                                        {
                                            if (DD[0, "dcCCNID" + k] != null && DD[0, "dcCCNID" + k].ActualValue != "" && DD[0, "dcCCNID" + k].ActualValue != "0")
                                            {
                                                DocumentXML.Append("dcCCNID" + k + "" + "=" + DD[0, "dcCCNID" + k].ActualValue + ", ");
                                                // For transfer columns, the negated name -dcCCNIDk
                                                // is also written with its own value, and the pair
                                                // is recorded for the DocumentType 5 swap.
                                                if (DD[0, "dcCCNID" + k].IsTransfer == 1)
                                                {
                                                    DocumentXML.Append("-dcCCNID" + k + "" + "=" + DD[0, "-dcCCNID" + k].ActualValue + ", ");
                                                    lstReplaceAccounts.Add(new DocPreferencesList { PrefName = "dcCCNID" + k + "" + "=" + DD[0, "dcCCNID" + k].ActualValue + ", ", PrefValue = "-dcCCNID" + k + "" + "=" + DD[0, "-dcCCNID" + k].ActualValue + ", " });
                                                }
                                            }
                                            else if (k == 1 || k == 2)
                                            {
                                                if (k == 1 && DivID != 0)
                                                {
                                                    DocumentXML.Append("dcCCNID" + k + "" + "=" + DivID + ", ");
                                                }
                                                else if (k == 2 && LocID != 0)
                                                {
                                                    DocumentXML.Append("dcCCNID" + k + "" + "=" + LocID + ", ");
                                                }
                                            }
                                        }
                                        DocumentXML.Append("\" ></CostCenters>");


                                        #endregion


                                        #region ExternalData
                                        // EXTRAXML is filled only for accounting documents.
                                        // Inventory rows get an empty element here, and their
                                        // bill-wise data is generated after the loop.
                                        DocumentXML.Append("<EXTRAXML>");

                                        if (IsInventory == 0)
                                        {
                                            if (DD.lstColumn.Contains(DD[0, "CreditAmount"]))
                                            {
                                                if (Convert.ToDouble(DD[0, "CreditAmount"].ActualValue) > 0)
                                                {

                                                    // Both sides are looked up with GetDetails(id, 2,
                                                    // ...). With CreditAmount, AccountID gives the
                                                    // debit-side details and the fixed account the
                                                    // credit side; with DebitAmount it is the reverse.
                                                    DebitAccountDetails = GetDetails(Convert.ToInt32(DD[0, "AccountID"].ActualValue), 2, CompanyIndex);
                                                    if (DocType1 == 16)
                                                    {
                                                        CreditAccountDetails = GetDetails(-100, 2, CompanyIndex);
                                                    }
                                                    else if (DocType1 == 17)
                                                    {
                                                        CreditAccountDetails = GetDetails(-99, 2, CompanyIndex);
                                                    }
                                                    else if (DocType1 == 28)
                                                    {
                                                        CreditAccountDetails = GetDetails(-97, 2, CompanyIndex);
                                                    }
                                                    else if (DocType1 == 29)
                                                    {
                                                        CreditAccountDetails = GetDetails(-98, 2, CompanyIndex);
                                                    }

                                                }
                                            }

                                            if (DD.lstColumn.Contains(DD[0, "DebitAmount"]))
                                            {
                                                if (Convert.ToDouble(DD[0, "DebitAmount"].ActualValue) > 0)
                                                {
                                                    if (DocType1 == 16)
                                                    {
                                                        DebitAccountDetails = GetDetails(-100, 2, CompanyIndex);
                                                    }
                                                    else if (DocType1 == 17)
                                                    {
                                                        DebitAccountDetails = GetDetails(-99, 2, CompanyIndex);
                                                    }
                                                    else if (DocType1 == 28)
                                                    {
                                                        DebitAccountDetails = GetDetails(-97, 2, CompanyIndex);
                                                    }
                                                    else if (DocType1 == 29)
                                                    {
                                                        DebitAccountDetails = GetDetails(-98, 2, CompanyIndex);
                                                    }
                                                    CreditAccountDetails = GetDetails(Convert.ToInt32(DD[0, "AccountID"].ActualValue), 2, CompanyIndex);
                                                }
                                            }

                                            // If the definition has CreditAccount or DebitAccount
                                            // columns, those lookups replace the ones above.
                                            // CreditAccount fills the debit-side details and
                                            // DebitAccount the credit side.
                                            if (DD.lstColumn.Contains(DD[0, "CreditAccount"]))
                                            {
                                                DebitAccountDetails = GetDetails(Convert.ToInt32(DD[0, "CreditAccount"].ActualValue), 2, CompanyIndex);
                                            }
                                            if (DD.lstColumn.Contains(DD[0, "DebitAccount"]))
                                            {
                                                CreditAccountDetails = GetDetails(Convert.ToInt32(DD[0, "DebitAccount"].ActualValue), 2, CompanyIndex);
                                            }

                                            // Bill-wise data is written only when all of these
                                            // hold: accounts are not suppressed (a missing
                                            // DonotupdateAccounts preference counts as not
                                            // suppressed), both account details were found, and at
                                            // least one of the two accounts is bill-wise.
                                            if ((DocumentPreference.lstColumn.Contains(DocumentPreference["DonotupdateAccounts"]) ? (!Convert.ToBoolean(DocumentPreference["DonotupdateAccounts"].PrefValue)) : true) && DebitAccountDetails != null && CreditAccountDetails != null && DebitAccountDetails.Tables[0].Rows.Count > 0 && CreditAccountDetails.Tables[0].Rows.Count > 0)
                                            {
                                                if (Convert.ToBoolean(DebitAccountDetails.Tables[0].Rows[0]["IsBillwise"]) || Convert.ToBoolean(CreditAccountDetails.Tables[0].Rows[0]["IsBillwise"]))
                                                {
                                                    DocumentXML.Append("<BillWise>");
                                                    if (billwise != "")
                                                    {
                                                        XmlDocument xmlBodyBW = new XmlDocument();
                                                        xmlBodyBW.LoadXml(billwise);
                                                        XmlNodeList BillWiseXml = xmlBodyBW.SelectNodes("BillWise/Row");
                                                        if (BillWiseXml != null && BillWiseXml.Count > 0)
                                                        {
                                                            // Each BillWise/Row gives a DocNo and an Amount. The
                                                            // amount is written as an adjustment: negative for
                                                            // the debit-side account and positive for the
                                                            // credit-side account, each converted by the rate.
                                                            foreach (XmlNode xmlBWRow in BillWiseXml)
                                                            {
                                                                for (int i = 0; i < xmlBWRow.ChildNodes.Count; i++)
                                                                {
                                                                    if (xmlBWRow.ChildNodes[i].Name == "DocNo")
                                                                    {
                                                                        BillNo = xmlBWRow.ChildNodes[i].InnerText;
                                                                    }
                                                                    else if (xmlBWRow.ChildNodes[i].Name == "Amount")
                                                                    {
                                                                        dCurrAmount = Convert.ToDouble(xmlBWRow.ChildNodes[i].InnerText);
                                                                    }
                                                                }
                                                                // The running bill total is what gets subtracted
                                                                // from the line amount to find the uncovered
                                                                // remainder below.
                                                                dDebitAccountTotal += dCurrAmount;

                                                                #region BillWise
                                                                DocumentXML.Append("<Row DocSeqNo=\"" + DocSeqNo + "\" ");
                                                                if (Convert.ToBoolean(DebitAccountDetails.Tables[0].Rows[0]["IsBillwise"]))
                                                                {
                                                                    DocumentXML.Append("AccountID=\"" + DebitAccountDetails.Tables[0].Rows[0]["AccountID"].ToString() + "\"  ");
                                                                    DocumentXML.Append("AmountFC=\"" + (-dCurrAmount) + "\" ");
                                                                    DocumentXML.Append("AdjAmount=\"" + (-Convert.ToDecimal(dCurrAmount) * Convert.ToDecimal(ExhRate)) + "\" ");
                                                                }
                                                                if (Convert.ToBoolean(CreditAccountDetails.Tables[0].Rows[0]["IsBillwise"]))
                                                                {
                                                                    DocumentXML.Append("AccountID=\"" + CreditAccountDetails.Tables[0].Rows[0]["AccountID"].ToString() + "\"  ");
                                                                    DocumentXML.Append("AmountFC=\"" + dCurrAmount + "\" ");
                                                                    DocumentXML.Append("AdjAmount=\"" + (Convert.ToDecimal(dCurrAmount) * Convert.ToDecimal(ExhRate)) + "\" ");
                                                                }
                                                                DocumentXML.Append("AdjCurrID=\"" + CurrencyID + "\" ");
                                                                DocumentXML.Append("AdjExchRT=\"" + ExhRate + "\" ");

                                                                D1 = null;
                                                                // A DocNo found in com_billwise turns the row into
                                                                // an adjustment of that existing reference, copying
                                                                // its number, status, sequence and dates. Otherwise
                                                                // the row opens a new reference. Quotes in the
                                                                // number are doubled for the SQL literal.
                                                                if (BillNo != "")
                                                                {
                                                                    D1 = new MelnoTor._0.Models.General().ExecuteQuery(" SELECT StatusID RefStatusID,DocNo RefDocNo ,DocSeqNo RefDocSeqNo,REPLACE(CONVERT(VARCHAR(11), convert(datetime,DocDate), 106), ' ', '/') RefDocDate,REPLACE(CONVERT(VARCHAR(11), convert(datetime,DocDueDate), 106), ' ', '/') RefDocDueDate FROM com_billwise WITH(NOLOCK) WHERE DocNo='" + BillNo.Replace("'", "''") + "'", CompanyIndex);
                                                                }
                                                                if (D1 != null && D1.Tables.Count > 0 && D1.Tables[0].Rows.Count > 0)
                                                                {
                                                                    DocumentXML.Append("IsNewReference=\"" + 0 + "\" ");
                                                                    DocumentXML.Append("RefDocNo=\"" + D1.Tables[0].Rows[0]["RefDocNo"].ToString() + "\" ");
                                                                    DocumentXML.Append("RefStatusID=\"" + D1.Tables[0].Rows[0]["RefStatusID"].ToString() + "\" ");
                                                                    DocumentXML.Append("RefDocSeqNo=\"" + D1.Tables[0].Rows[0]["RefDocSeqNo"].ToString() + "\" ");
                                                                    DocumentXML.Append("RefDocDate=\"" + D1.Tables[0].Rows[0]["RefDocDate"].ToString() + "\" ");
                                                                    DocumentXML.Append("RefDocDueDate=\"" + D1.Tables[0].Rows[0]["RefDocDueDate"].ToString() + "\" ");
                                                                }
                                                                else
                                                                {
                                                                    DocumentXML.Append("IsNewReference=\"" + 1 + "\" ");
                                                                }
                                                                DocumentXML.Append("Narration=\"\" ");
                                                                DocumentXML.Append("IsDocPDC=\"" + 0 + "\" >");

                                                                DocumentXML.Append("</Row>");
                                                                #endregion
                                                            }

                                                        }
                                                    }
                                                    // Whatever the bill rows did not cover becomes one
                                                    // new reference: the row's CreditAmount, DebitAmount
                                                    // or Amount (the last present wins) minus the bill
                                                    // total.
                                                    if (DD.lstColumn.Contains(DD[0, "CreditAmount"]))
                                                    {
                                                        if (Convert.ToDouble(DD[0, "CreditAmount"].ActualValue) > 0)
                                                        {
                                                            dCurrAmount = Convert.ToDouble(DD[0, "CreditAmount"].ActualValue) - dDebitAccountTotal;
                                                        }
                                                    }
                                                    if (DD.lstColumn.Contains(DD[0, "DebitAmount"]))
                                                    {
                                                        if (Convert.ToDouble(DD[0, "DebitAmount"].ActualValue) > 0)
                                                        {
                                                            dCurrAmount = Convert.ToDouble(DD[0, "DebitAmount"].ActualValue) - dDebitAccountTotal;
                                                        }
                                                    }
                                                    if (DD.lstColumn.Contains(DD[0, "Amount"]))
                                                    {

                                                        dCurrAmount = Convert.ToDouble(DD[0, "Amount"].ActualValue) - dDebitAccountTotal;
                                                    }

                                                    // For example, an amount of 1000 with bills of 600
                                                    // leaves a new-reference row of 400. A zero
                                                    // remainder writes no row.
                                                    if (dCurrAmount != 0)
                                                    {
                                                        DocumentXML.Append("<Row DocSeqNo=\"" + DocSeqNo + "\" ");
                                                        if (Convert.ToBoolean(DebitAccountDetails.Tables[0].Rows[0]["IsBillwise"]))
                                                        {
                                                            DocumentXML.Append("AccountID=\"" + DebitAccountDetails.Tables[0].Rows[0]["AccountID"].ToString() + "\"  ");
                                                            DocumentXML.Append("AmountFC=\"" + (-dCurrAmount) + "\" ");
                                                            DocumentXML.Append("AdjAmount=\"" + (-Convert.ToDecimal(dCurrAmount) * Convert.ToDecimal(ExhRate)) + "\" ");
                                                        }
                                                        if (Convert.ToBoolean(CreditAccountDetails.Tables[0].Rows[0]["IsBillwise"]))
                                                        {
                                                            DocumentXML.Append("AccountID=\"" + CreditAccountDetails.Tables[0].Rows[0]["AccountID"].ToString() + "\"  ");
                                                            DocumentXML.Append("AmountFC=\"" + dCurrAmount + "\" ");
                                                            DocumentXML.Append("AdjAmount=\"" + (Convert.ToDecimal(dCurrAmount) * Convert.ToDecimal(ExhRate)) + "\" ");
                                                        }
                                                        DocumentXML.Append("AdjCurrID=\"" + CurrencyID + "\" ");
                                                        DocumentXML.Append("AdjExchRT=\"" + ExhRate + "\" ");
                                                        DocumentXML.Append("IsNewReference=\"" + 1 + "\" ");
                                                        DocumentXML.Append("Narration=\"\" ");
                                                        DocumentXML.Append("IsDocPDC=\"" + 0 + "\" >");

                                                        DocumentXML.Append("</Row>");
                                                    }
                                                    DocumentXML.Append("</BillWise>");
                                                }
                                            }


                                        }

                                        DocumentXML.Append("</EXTRAXML>");
                                        DocumentXML.Append("</Row>");
                                        #endregion

                                        // DocSeqNo advances once per body row, so rows are
                                        // numbered 1, 2, 3 in request order.
                                        DocSeqNo++;

                                        // Linked columns of SectionID 3 are cleared after each
                                        // row, so the next row derives them again from its own
                                        // referenced values.
                                        for (int i = 0; i < DD.lstColumn.Count; i++)
                                        {
                                            if (DD.lstColumn[i].LocalReference.ToString() != "0")
                                            {
                                                if (DD.lstColumn[i].SectionID == 3)
                                                    DD.lstColumn[i].ActualValue = "";
                                            }
                                        }
                                    }

                                    if (IsInventory == 0)
                                    {
                                        DocumentXML.Append("</DocumentXML>");
                                    }
                                }
                                // DocumentType 5 saves the built XML twice. The original keeps the
                                // plain transfer entries and drops the negated ones. The appended
                                // copy drops the plain entries, strips the minus signs from the
                                // negated ones, and has VoucherType -1 turned into 1.
                                XML = DocumentXML.ToString();
                                if (DocType1 == 5)
                                {

                                    string SwapQry = "";
                                    SwapQry = XML;
                                    for (int i = 0; i < lstReplaceAccounts.Count; i++)
                                    {
                                        // For example, with entries "dcCCNID3=5, " and
                                        // "-dcCCNID3=7, ", the original keeps dcCCNID3=5 and the
                                        // copy carries dcCCNID3=7.
                                        XML = XML.Replace(lstReplaceAccounts[i].PrefValue, "");
                                        SwapQry = SwapQry.Replace(lstReplaceAccounts[i].PrefName, "");
                                        SwapQry = SwapQry.Replace(lstReplaceAccounts[i].PrefValue, lstReplaceAccounts[i].PrefValue.Replace("-", ""));
                                    }
                                    if (SwapQry.Contains("VoucherType=\"-1\" "))
                                    {
                                        SwapQry = SwapQry.Replace("VoucherType=\"-1\" ", "VoucherType=\"1\" ");
                                    }
                                    XML = XML + SwapQry;
                                }
                                // The extra XML carries document-level flags: status SaveonHold
                                // for that action, or IsRevision with the revise reason for
                                // REVISE. An empty schedule-activity element follows.
                                StringBuilder xmlColumns = new StringBuilder();
                                xmlColumns.Append("<XML ");
                                if (Action.ToUpper().Equals("SAVEONHOLD"))
                                {
                                    xmlColumns.Append("status=\"SaveonHold\" ");
                                }
                                else if (Action.ToUpper().Equals("REVISE"))
                                {
                                    xmlColumns.Append("IsRevision=\"1\" ");
                                    xmlColumns.Append("ReviseReason=\"" + RevisedReason + "\" ");
                                }
                                xmlColumns.Append(" >");
                                xmlColumns.Append("<ScheduleActivityXml>");
                                xmlColumns.Append("</ScheduleActivityXml>");
                                // For inventory documents that are not on hold, summed bill-wise
                                // rows and payment terms are generated from the postings collected
                                // across all rows.
                                if (IsInventory == 1 && !Action.ToUpper().Equals("SAVEONHOLD"))
                                {
                                    #region GenerateVoucher

                                    // This step needs DonotupdateAccounts to be present and false,
                                    // plus at least one collected posting.
                                    if (DocumentPreference["DonotupdateAccounts"] != null && !Convert.ToBoolean(DocumentPreference["DonotupdateAccounts"].PrefValue) && dtRunningJVAccounts != null && dtRunningJVAccounts.Rows.Count > 0)
                                    {
                                        StringBuilder strGenPostXML = new StringBuilder();
                                        double dVoucherAmt = 0;


                                        strGenPostXML.Append("<BillWise>");
                                        // For each row whose credit account is not yet used, a
                                        // bill-wise account gets one row holding the negated sum
                                        // of all its unused amounts. All rows with that account
                                        // are then marked used, bill-wise or not, so each account
                                        // is summed once.
                                        for (int i = 0; i < dtRunningJVAccounts.Rows.Count; i++)
                                        {
                                            if (!Convert.ToBoolean(dtRunningJVAccounts.Rows[i]["isCreditUsed"]))
                                            {

                                                DebitAccountDetails = GetDetails(Convert.ToInt32(dtRunningJVAccounts.Rows[i]["CreditAccount"].ToString()), 2, CompanyIndex);
                                                if (DebitAccountDetails != null && DebitAccountDetails.Tables[0].Rows.Count > 0 && Convert.ToBoolean(DebitAccountDetails.Tables[0].Rows[0]["IsBillwise"]))
                                                {

                                                    // For example, postings (debit 10, credit 20, 100)
                                                    // and (debit 11, credit 20, 50) give one row for
                                                    // account 20 with AmountFC -150. The filter value
                                                    // isCreditUsed=0 matches the false flag.
                                                    dVoucherAmt = (double)Convert.ToDecimal(dtRunningJVAccounts.Compute("Sum(Amount)", "CreditAccount=" + dtRunningJVAccounts.Rows[i]["CreditAccount"].ToString() + " and isCreditUsed=0"));
                                                    strGenPostXML.Append("<Row DocSeqNo=\"" + 1 + "\" ");
                                                    strGenPostXML.Append("AccountID=\"" + dtRunningJVAccounts.Rows[i]["CreditAccount"].ToString() + "\"  ");
                                                    strGenPostXML.Append("AmountFC=\"" + (-dVoucherAmt) + "\" ");
                                                    strGenPostXML.Append("AdjAmount=\"" + (-Convert.ToDecimal(dVoucherAmt) * Convert.ToDecimal(ExhRate)) + "\" ");

                                                    strGenPostXML.Append("AdjCurrID=\"" + CurrencyID + "\" ");
                                                    strGenPostXML.Append("AdjExchRT=\"" + ExhRate + "\" ");
                                                    strGenPostXML.Append("IsNewReference=\"" + 1 + "\" ");
                                                    strGenPostXML.Append("Narration=\"\" ");
                                                    strGenPostXML.Append("IsDocPDC=\"" + 0 + "\" >");


                                                    strGenPostXML.Append("</Row>");

                                                }

                                            }

                                            foreach (DataRow dr in dtRunningJVAccounts.Rows)
                                            {
                                                if ((dr["CreditAccount"].ToString() == dtRunningJVAccounts.Rows[i]["CreditAccount"].ToString()) && (Convert.ToBoolean(dr["isCreditUsed"]) == false))
                                                {
                                                    dr["isCreditUsed"] = true;
                                                }
                                            }
                                        }
                                        // The debit side mirrors this with positive amounts. In
                                        // the example, accounts 10 and 11 get rows of 100 and 50
                                        // when they are bill-wise.
                                        for (int i = 0; i < dtRunningJVAccounts.Rows.Count; i++)
                                        {
                                            if (!Convert.ToBoolean(dtRunningJVAccounts.Rows[i]["isDebitUsed"]))
                                            {
                                                CreditAccountDetails = GetDetails(Convert.ToInt32(dtRunningJVAccounts.Rows[i]["DebitAccount"].ToString()), 2, CompanyIndex);
                                                if (CreditAccountDetails != null && CreditAccountDetails.Tables[0].Rows.Count > 0 && Convert.ToBoolean(CreditAccountDetails.Tables[0].Rows[0]["IsBillwise"]))
                                                {
                                                    dVoucherAmt = (double)Convert.ToDecimal(dtRunningJVAccounts.Compute("Sum(Amount)", "DebitAccount=" + dtRunningJVAccounts.Rows[i]["DebitAccount"].ToString() + " and isDebitUsed=0"));
                                                    strGenPostXML.Append("<Row DocSeqNo=\"" + 1 + "\" ");
                                                    strGenPostXML.Append("AccountID=\"" + dtRunningJVAccounts.Rows[i]["DebitAccount"].ToString() + "\"  ");
                                                    strGenPostXML.Append("AmountFC=\"" + dVoucherAmt + "\" ");
                                                    strGenPostXML.Append("AdjAmount=\"" + (Convert.ToDecimal(dVoucherAmt) * Convert.ToDecimal(ExhRate)) + "\" ");

                                                    strGenPostXML.Append("AdjCurrID=\"" + CurrencyID + "\" ");
                                                    strGenPostXML.Append("AdjExchRT=\"" + ExhRate + "\" ");
                                                    strGenPostXML.Append("IsNewReference=\"" + 1 + "\" ");
                                                    strGenPostXML.Append("Narration=\"\" ");
                                                    strGenPostXML.Append("IsDocPDC=\"" + 0 + "\" >");


                                                    strGenPostXML.Append("</Row>");
                                                }
                                            }
                                            foreach (DataRow dr in dtRunningJVAccounts.Rows)
                                            {
                                                if ((dr["DebitAccount"].ToString() == dtRunningJVAccounts.Rows[i]["DebitAccount"].ToString()) && (Convert.ToBoolean(dr["isDebitUsed"]) == false))
                                                {
                                                    dr["isDebitUsed"] = true;
                                                }
                                            }
                                        }

                                        strGenPostXML.Append("</BillWise>");
                                        // The generated text replaces any earlier billwise value.
                                        // When no account was bill-wise only the empty wrapper
                                        // remains, and billwise becomes empty.
                                        billwise = strGenPostXML.ToString();

                                        if (billwise.Contains("<BillWise></BillWise>"))
                                        {
                                            billwise = "";
                                        }
                                    }
                                    #endregion
                                    #region Payment terms
                                    // Payment terms are written only when the Enable Payment Terms
                                    // preference exists and is true and both document accounts
                                    // resolve.
                                    if (DocumentPreference["Enable Payment Terms"] != null && Convert.ToBoolean(DocumentPreference["Enable Payment Terms"].PrefValue))
                                    {
                                        DebitAccountDetails = GetDetails(Convert.ToInt32(DD[0, "CreditAccount"].ActualValue), 2, CompanyIndex);
                                        CreditAccountDetails = GetDetails(Convert.ToInt32(DD[0, "DebitAccount"].ActualValue), 2, CompanyIndex);
                                        if (DebitAccountDetails != null && CreditAccountDetails != null && DebitAccountDetails.Tables[0].Rows.Count > 0 && CreditAccountDetails.Tables[0].Rows.Count > 0)
                                        {
                                            // With line-wise bills, the account in CreditAccount
                                            // must be bill-wise and receives the terms. Otherwise
                                            // the branch below keys them to DebitAccount.
                                            if (IsLineWiseBills && Convert.ToBoolean(DebitAccountDetails.Tables[0].Rows[0]["IsBillwise"]))
                                            {


                                                xmlColumns.Append("<Paymentterms>");
                                                int profileid = Convert.ToInt32(ConfigurationManager.AppSettings["PaymentProfileID"]);
                                                // Terms come from the profile named by the
                                                // PaymentProfileID app setting, with one Row per
                                                // term.
                                                DataSet Paymentterms = new MelnoTor._0.Models.General().ExecuteQuery("select pt.*,pp.ProfileName from Acc_PaymentDiscountTerms pt,Acc_PaymentDiscountProfile pp where pp.ProfileID=pt.ProfileID and pp.ProfileID=" + profileid, CompanyIndex);
                                                if (Paymentterms != null && Paymentterms.Tables.Count > 0)
                                                {
                                                    string profileBaseDate = DateTime.Now.ToString("dd/MMM/yyyy");
                                                    string profileUserdueDate = DateTime.Now.ToString("dd/MMM/yyyy");
                                                    for (int tproficnt = 0; tproficnt < Paymentterms.Tables[0].Rows.Count; tproficnt++)
                                                    {
                                                        xmlColumns.Append("<Row ");
                                                        xmlColumns.Append("Percentage=\"" + Paymentterms.Tables[0].Rows[tproficnt]["percentage"] + "\" ");
                                                        xmlColumns.Append("Accountid=\"" + DD[0, "CreditAccount"].ActualValue + "\" ");
                                                        // Each term's amount is the voucher total times its
                                                        // percentage over 100. For example, a total of 1000
                                                        // at 30 percent gives 300.
                                                        xmlColumns.Append("Amount=\"" + (dVoucheramt * Convert.ToDouble(Paymentterms.Tables[0].Rows[tproficnt]["percentage"])) / 100 + "\" ");
                                                        xmlColumns.Append("Days=\"" + Paymentterms.Tables[0].Rows[tproficnt]["Days"] + "\"  ");
                                                        // BasedOn 1 starts from the document date. Otherwise
                                                        // the base is the column named by the
                                                        // Paymenttermsbasedon preference when it has a
                                                        // value, else the previous base date, which starts
                                                        // as today.
                                                        if (Paymentterms.Tables[0].Rows[tproficnt]["BasedOn"].ToString() == "1")
                                                        {
                                                            profileBaseDate = UserDate;
                                                        }
                                                        else if (DD[0, DocumentPreference["Paymenttermsbasedon"].PrefValue].ActualValue != "" && DD[0, DocumentPreference["Paymenttermsbasedon"].PrefValue].ActualValue != null)
                                                        {
                                                            profileBaseDate = DD[0, DocumentPreference["Paymenttermsbasedon"].PrefValue].ActualValue;
                                                        }

                                                        // Period 1 adds Days as days, and any other period
                                                        // adds them as months. The due date is written as
                                                        // dd/MMM/yyyy.
                                                        if (Paymentterms.Tables[0].Rows[tproficnt]["Period"].ToString() == "1")
                                                        {
                                                            dtmValue = Convert.ToDateTime(profileBaseDate);
                                                            dtmValue = dtmValue.AddDays(Convert.ToInt32(Paymentterms.Tables[0].Rows[tproficnt]["Days"]));
                                                            profileUserdueDate = dtmValue.ToString("dd/MMM/yyyy");
                                                        }
                                                        else
                                                        {
                                                            dtmValue = Convert.ToDateTime(profileBaseDate);
                                                            dtmValue = dtmValue.AddMonths(Convert.ToInt32(Paymentterms.Tables[0].Rows[tproficnt]["Days"]));
                                                            profileUserdueDate = dtmValue.ToString("dd/MMM/yyyy");
                                                        }
                                                        xmlColumns.Append("DueDate=\"" + profileUserdueDate + "\" ");

                                                        xmlColumns.Append("Period=\"" + Paymentterms.Tables[0].Rows[tproficnt]["Period"] + "\"  ");
                                                        xmlColumns.Append("BasedOn=\"" + Paymentterms.Tables[0].Rows[tproficnt]["BasedOn"] + "\"  ");
                                                        xmlColumns.Append("ProfileId=\"" + Paymentterms.Tables[0].Rows[tproficnt]["ProfileID"] + "\"  ");
                                                        xmlColumns.Append("ProfileName=\"" + Paymentterms.Tables[0].Rows[tproficnt]["ProfileName"] + "\" ");

                                                        xmlColumns.Append("BaseDate=\"" + profileBaseDate + "\" ");
                                                        xmlColumns.Append("Remarks=\"" + Paymentterms.Tables[0].Rows[tproficnt]["Remarks"] + "\"  /> ");
                                                    }
                                                }
                                                xmlColumns.Append("</Paymentterms>");
                                            }
                                            else if (!IsLineWiseBills && Convert.ToBoolean(CreditAccountDetails.Tables[0].Rows[0]["IsBillwise"]))
                                            {
                                                xmlColumns.Append("<Paymentterms>");
                                                int profileid = Convert.ToInt32(ConfigurationManager.AppSettings["PaymentProfileID"]);
                                                DataSet Paymentterms = new MelnoTor._0.Models.General().ExecuteQuery("select pt.*,pp.ProfileName from Acc_PaymentDiscountTerms pt,Acc_PaymentDiscountProfile pp where pp.ProfileID=pt.ProfileID and pp.ProfileID=" + profileid, CompanyIndex);
                                                if (Paymentterms != null && Paymentterms.Tables.Count > 0)
                                                {
                                                    string profileBaseDate = DateTime.Now.ToString("dd/MMM/yyyy");
                                                    string profileUserdueDate = DateTime.Now.ToString("dd/MMM/yyyy");
                                                    for (int tproficnt = 0; tproficnt < Paymentterms.Tables[0].Rows.Count; tproficnt++)
                                                    {
                                                        xmlColumns.Append("<Row ");
                                                        xmlColumns.Append("Percentage=\"" + Paymentterms.Tables[0].Rows[tproficnt]["percentage"] + "\" ");
                                                        xmlColumns.Append("Accountid=\"" + DD[0, "DebitAccount"].ActualValue + "\" ");
                                                        xmlColumns.Append("Amount=\"" + (dVoucheramt * Convert.ToDouble(Paymentterms.Tables[0].Rows[tproficnt]["percentage"])) / 100 + "\" ");
                                                        xmlColumns.Append("Days=\"" + Paymentterms.Tables[0].Rows[tproficnt]["Days"] + "\"  ");
                                                        if (Paymentterms.Tables[0].Rows[tproficnt]["BasedOn"].ToString() == "1")
                                                        {
                                                            profileBaseDate = UserDate;
                                                        }
                                                        else if (DD[0, DocumentPreference["Paymenttermsbasedon"].PrefValue].ActualValue != "" && DD[0, DocumentPreference["Paymenttermsbasedon"].PrefValue].ActualValue != null)
                                                        {
                                                            profileBaseDate = DD[0, DocumentPreference["Paymenttermsbasedon"].PrefValue].ActualValue;
                                                        }

                                                        if (Paymentterms.Tables[0].Rows[tproficnt]["Period"].ToString() == "1")
                                                        {
                                                            dtmValue = Convert.ToDateTime(profileBaseDate);
                                                            dtmValue = dtmValue.AddDays(Convert.ToInt32(Paymentterms.Tables[0].Rows[tproficnt]["Days"]));
                                                            profileUserdueDate = dtmValue.ToString("dd/MMM/yyyy");
                                                        }
                                                        else
                                                        {
                                                            dtmValue = Convert.ToDateTime(profileBaseDate);
                                                            dtmValue = dtmValue.AddMonths(Convert.ToInt32(Paymentterms.Tables[0].Rows[tproficnt]["Days"]));
                                                            profileUserdueDate = dtmValue.ToString("dd/MMM/yyyy");
                                                        }
                                                        xmlColumns.Append("DueDate=\"" + profileUserdueDate + "\" ");

                                                        xmlColumns.Append("Period=\"" + Paymentterms.Tables[0].Rows[tproficnt]["Period"] + "\"  ");
                                                        xmlColumns.Append("BasedOn=\"" + Paymentterms.Tables[0].Rows[tproficnt]["BasedOn"] + "\"  ");
                                                        xmlColumns.Append("ProfileId=\"" + Paymentterms.Tables[0].Rows[tproficnt]["ProfileID"] + "\"  ");
                                                        xmlColumns.Append("ProfileName=\"" + Paymentterms.Tables[0].Rows[tproficnt]["ProfileName"] + "\" ");

                                                        xmlColumns.Append("BaseDate=\"" + profileBaseDate + "\" ");
                                                        xmlColumns.Append("Remarks=\"" + Paymentterms.Tables[0].Rows[tproficnt]["Remarks"] + "\"  /> ");
                                                    }
                                                }
                                                xmlColumns.Append("</Paymentterms>");
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                xmlColumns.Append("</XML>");
                                extacxml = xmlColumns.ToString();
                                // iRecordID and iUID default to 0, meaning no existing document
                                // and no workflow.
                                int iRecordID = 0;
                                int iUID = 0;
                                string tempQry = "";
                                DataSet dsTemp = null;

                                // An existing document with the same cost center, prefix and
                                // number supplies its DocID, so the save procedure receives that
                                // ID instead of 0. The prefix and number are quote-doubled.
                                if (IsInventory == 1)
                                {
                                    tempQry = "SELECT DISTINCT DocID FROM INV_DocDetails WITH(NOLOCK) WHERE CostCenterID=" + CostCenterID + " AND DocPrefix='" + docprefix.Replace("'", "''") + "' AND DocNumber='" + voucherno.Replace("'", "''") + "'";
                                }
                                else if (IsInventory == 0)
                                {
                                    tempQry = "SELECT DISTINCT DocID FROM ACC_DocDetails WITH(NOLOCK) WHERE CostCenterID=" + CostCenterID + " AND DocPrefix='" + docprefix.Replace("'", "''") + "' AND DocNumber='" + voucherno.Replace("'", "''") + "'";
                                }

                                dsTemp = new MelnoTor._0.Models.General().ExecuteQuery(tempQry, CompanyIndex);
                                if (dsTemp != null && dsTemp.Tables.Count > 0 && dsTemp.Tables[0].Rows.Count > 0)
                                {
                                    iRecordID = Convert.ToInt32(dsTemp.Tables[0].Rows[0]["DocID"].ToString());
                                }
                                // The first workflow defined for this cost center that matches the
                                // role or the user becomes iUID.
                                tempQry = @"SELECT DISTINCT WD.WorkFlowID FROM COM_WorkFlow WF WITH(NOLOCK)
                                             LEFT JOIN COM_WorkFlowDef WD WITH(NOLOCK) ON WD.WorkFlowID=WF.WorkFlowID
                                             WHERE WD.CostCenterID=" + CostCenterID + " AND (RoleID=" + RoleID + " OR UserID=" + UserID + ")";
                                dsTemp = new MelnoTor._0.Models.General().ExecuteQuery(tempQry, CompanyIndex);
                                if (dsTemp != null && dsTemp.Tables.Count > 0 && dsTemp.Tables[0].Rows.Count > 0)
                                {
                                    iUID = Convert.ToInt32(dsTemp.Tables[0].Rows[0]["WorkFlowID"].ToString());
                                }

                                // The argument list carries no names, so its order is what pairs
                                // each value with its parameter. The inventory list also carries
                                // billwise and refNo. A new GUID is generated for each call.
                                ArrayList exec = new ArrayList();
                                if (IsInventory == 1)
                                {
                                    exec.Add(CostCenterID);
                                    exec.Add(iRecordID);
                                    exec.Add(docprefix);
                                    exec.Add(voucherno);
                                    exec.Add(UserDate);
                                    exec.Add(UserDueDate);
                                    exec.Add(billno);
                                    exec.Add(XML);
                                    exec.Add(billwise);
                                    exec.Add(accountxml);
                                    exec.Add(costcenterxml);
                                    exec.Add(extacxml);
                                    exec.Add(false); //@DocBinaryXml
                                    exec.Add(LocID);
                                    exec.Add(DivID);
                                    exec.Add(iUID);
                                    exec.Add(RoleID);
                                    exec.Add(refNo);
                                    exec.Add(qty);
                                    exec.Add(qtyAdjType);
                                    exec.Add(System.Guid.NewGuid().ToString());
                                    exec.Add(Owner);
                                    exec.Add(UserID);
                                    exec.Add(CultureID);
                                    exec.Add(DonotTriggerOnCCMap);
                                    // General.Set returns the result text in DocResult and the
                                    // document ID through ID.
                                    DocResult = new General().Set(CompanyIndex, exec, "spDOC_SetTempInvDoc", out ID);
                                }
                                else if (IsInventory == 0)
                                {

                                    exec.Add(CostCenterID); //@CostCenterID
                                    exec.Add(iRecordID); //@DocumentID				
                                    exec.Add(docprefix); //@DocPrefix
                                    exec.Add(voucherno); //@DocNumber
                                    exec.Add(UserDate); //@DocDate
                                    exec.Add(UserDueDate); //@DueDate
                                    exec.Add(billno); //@BillNo
                                    exec.Add(XML);
                                    exec.Add(accountxml); //@AccountsXML
                                    exec.Add(costcenterxml); //@CostCenterXML
                                    exec.Add(extacxml); //@ExtraXML
                                    exec.Add(false); //@DocBinaryXml
                                    exec.Add(LocID); //@LocationID
                                    exec.Add(DivID); // @DivisionID
                                    exec.Add(iUID); // @WID
                                    exec.Add(RoleID); //@RoleID
                                    exec.Add(qty);
                                    exec.Add(qtyAdjType);
                                    exec.Add(System.Guid.NewGuid().ToString());
                                    exec.Add(Owner);
                                    exec.Add(UserID);
                                    exec.Add(CultureID);
                                    exec.Add(DonotTriggerOnCCMap);
                                    DocResult = new General().Set(CompanyIndex, exec, "spDOC_SetTempAccDocument", out ID);
                                }
                            }
                        }
                    }

                    // A positive ID reports either the columns named by the Message app setting,
                    // read from the saved document's detail rows, or DocResult when that lookup
                    // returns nothing or the setting is empty.
                    if (ID > 0)
                    {
                        if (ConfigurationManager.AppSettings["Message"] != "")
                        {
                            DataSet getValidation = null;
                            if (IsInventory == 1)
                            {
                                getValidation = new MelnoTor._0.Models.General().ExecuteQuery("select " + ConfigurationManager.AppSettings["Message"] + " from INV_DocDetails with(nolock) where DocID='" + ID + "'", CompanyIndex);
                            }
                            else if (IsInventory == 0)
                            {
                                getValidation = new MelnoTor._0.Models.General().ExecuteQuery("select " + ConfigurationManager.AppSettings["Message"] + " from ACC_DocDetails with(nolock) where DocID='" + ID + "'", CompanyIndex);
                            }
                            if (getValidation != null && getValidation.Tables.Count > 0 && getValidation.Tables[0].Rows.Count > 0)
                            {
                                strBuilderResult.Append("<Message>" + getValidation.Tables[0].Rows[0][0].ToString() + "</Message>");
                            }
                            else
                            {
                                strBuilderResult.Append("<Message>" + DocResult + "</Message>");
                            }

                        }
                        else
                        {
                            strBuilderResult.Append("<Message>" + DocResult + "</Message>");
                        }
                    }
                    else
                    {
                        // Otherwise the result text is shown only when DetailMessage is true, and
                        // the message is 0 if not.
                        if (Convert.ToBoolean(ConfigurationManager.AppSettings["DetailMessage"]))
                            strBuilderResult.Append("<Message>" + DocResult + "</Message>");
                        else
                            strBuilderResult.Append("<Message>" + 0 + "</Message>");
                    }

                }
                else
                {
                    strBuilderResult.Append("<Message>-1</Message>");
                }
            }
            catch (Exception e)
            {
                // Any exception during parsing, lookup or saving ends here. With DetailMessage
                // true the stack trace is returned, otherwise -1. The response is still sent with
                // status Created.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["DetailMessage"]))
                    strBuilderResult.Append("<Message>" + e.StackTrace + "</Message>");
                else
                    strBuilderResult.Append("<Message>" + -1 + "</Message>");
            }
            // The closing tag and the single "msg" entry are added here for the normal and
            // exception paths. The early returns above have already added their own.
            strBuilderResult.Append("</SetDocument>");
            strResult.Add("msg", strBuilderResult.ToString());
            lstCCResult.Add(strResult);
            return Request.CreateResponse(HttpStatusCode.Created, lstCCResult);
        }

    }
}
