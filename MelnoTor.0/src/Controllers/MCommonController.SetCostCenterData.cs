/*
 * Takes an XML save request, optionally checks the sender's credentials, and turns the request
 * into one stored-procedure call picked by the CostCenterID element: 2 goes to spACC_SetAccount, 3
 * to spINV_SetProduct, 7 to spADM_SetUser, and 50000 through 50050 to spCOM_SetCostCenter. The
 * screen definition returned by spCOM_GetCostCenterScreenDetails is loaded into a DimDefinition1,
 * and the request's CostCenter fields are copied into its columns. Text values such as statuses,
 * types and currencies are swapped for ids taken from that definition's extra tables, and empty
 * values take column defaults. Optional TabItems add contact, address, note and assignment XML,
 * built the same way from further screen definitions. Every reply is an HTTP 201 list holding one
 * dictionary whose msg entry carries a status-prefixed message, wrapped in SetCostCenter tags
 * except when credentials are rejected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Web.Http;
using System.Linq;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net;
using System.Globalization;

using MelnoTor._0.Common;
using MelnoTor._0.Models;
using General = MelnoTor._0.Models.General;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Handles one POST whose sRequest holds the whole XML request. Control runs in a fixed
        /// order: parse the header elements, set the session values, authenticate, resolve the user
        /// and role, load the screen definition, fill and normalise the master columns, build the
        /// tab-item XML, then call one stored procedure. Every failure inside the try block is
        /// caught and reported as text inside the reply rather than as an HTTP error, so callers
        /// must read the msg text to tell success from failure.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage SetCostCenterData(string sRequest)
        {
            // The reply body is a list holding a single dictionary whose only key is msg; both
            // return statements build it in this shape.
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> result = new Dictionary<string, string>();
            // nResult gathers the whole reply text; the authentication text, the status line and
            // any error message are appended to it in that order.
            StringBuilder nResult = new StringBuilder();
            string nListresult = "";
            // The opening tag goes in before the try block, and the closing tag is appended after
            // the catch, so every path that reaches the final return produces a balanced
            // SetCostCenter element.
            nResult.Append("<SetCostCenter>");
            try
            {
                string req = sRequest;
                // The raw parameter passes through GetRequest first, and only its result is parsed
                // as XML.
                req = GetRequest(req);

                System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
                // Malformed XML makes LoadXml throw, which lands in the catch block and becomes a
                // "-1 - " message.
                xd.LoadXml(req);
                // Selecting SetCostCenter from the document node can match only the root element,
                // so this list holds one node when the root has that name and none otherwise.
                System.Xml.XmlNodeList xnl = xd.SelectNodes("SetCostCenter");
                if (xnl != null && xnl.Count > 0)
                {
                    System.Xml.XmlNode xn;
                    // These start as zero or empty and keep those values when their element is
                    // absent; a missing CostCenterID leaves module 0, which matches none of the
                    // later branches.
                    int nModuleID = 0;
                    int nCompanyID = 0;
                    string sUser = "";
                    int nUserID = 0;
                    Int32 nRoleID = 0;
                    string sAttachments = "";
                    string sXml = "", sTabItems = "";
                    string sKey = "";
                    string sPassword = "";

                    // The outer loop runs at most once, because the list holds only the root
                    // element.
                    for (int i = 0; i < xnl.Count; i++)
                    {
                        xn = xnl[i];
                        // Children are matched by exact, case-sensitive element name; unknown
                        // elements are ignored, and a repeated element overwrites the earlier one,
                        // so the last occurrence wins.
                        for (int m = 0; m < xn.ChildNodes.Count; m++)
                        {
                            if (xn.ChildNodes[m].Name == "CostCenter")
                            {
                                // The whole CostCenter element, tags included, is kept as text and
                                // parsed again later as its own document.
                                sXml = xn.ChildNodes[m].OuterXml;
                            }
                            else if (xn.ChildNodes[m].Name == "Owner")
                            {
                                sUser = xn.ChildNodes[m].InnerText;
                            }
                            else if (xn.ChildNodes[m].Name == "Password")
                            {
                                // The password is kept only for the authentication call below.
                                sPassword = xn.ChildNodes[m].InnerText;
                            }
                            else if (xn.ChildNodes[m].Name == "CostCenterID")
                            {
                                // Convert.ToInt32 throws FormatException on empty or non-numeric
                                // text, which ends the request through the catch block.
                                nModuleID = Convert.ToInt32(xn.ChildNodes[m].InnerText);
                            }
                            else if (xn.ChildNodes[m].Name == "CompanyIndex")
                            {
                                // CompanyIndex and CompanyID both write nCompanyID, so whichever
                                // of the two appears later in the request decides the company.
                                nCompanyID = Convert.ToInt32(xn.ChildNodes[m].InnerText);
                            }
                            else if (xn.ChildNodes[m].Name == "TabItems")
                            {
                                // TabItems is kept as outer XML and handled only after the master
                                // columns are filled.
                                sTabItems = xn.ChildNodes[m].OuterXml;
                            }
                            else if (xn.ChildNodes[m].Name == "Key")
                            {
                                sKey = xn.ChildNodes[m].InnerText;
                            }
                            else if (xn.ChildNodes[m].Name == "Attachments")
                            {
                                // Attachments is read as one comma-separated string of file paths
                                // and is used only in the product branch.
                                sAttachments = Convert.ToString(xn.ChildNodes[m].InnerText);
                            }
                            else if (xn.ChildNodes[m].Name == "CompanyID")
                            {
                                nCompanyID = Convert.ToInt32(xn.ChildNodes[m].InnerText);
                            }
                        }
                    }
                    // The session values are set before any query runs, with user and language
                    // fixed at 1 whatever the request says.
                    PACT.COMMON.SessionManager.CompanyIndex = nCompanyID;
                    PACT.COMMON.SessionManager.UserID = 1;
                    PACT.COMMON.SessionManager.LanguageID = 1;
                    // A missing isAuthentic setting gives a null string, which Convert.ToBoolean
                    // turns into false, so authentication is skipped unless the setting is present
                    // and true.
                    Boolean isUser = Convert.ToBoolean(ConfigurationManager.AppSettings["isAuthentic"]);

                    if (isUser)
                    {
                        // UserAuthentication returns text, and only the marker checked on the next
                        // line tells a rejection from a success.
                        string nUser = UserAuthentication(sUser, sPassword, false);
                        // A rejection returns at once with its text wrapped in SetDocument tags
                        // instead of SetCostCenter, and nothing else in the method runs.
                        if (nUser.Contains("Invalid Credentials"))
                        {
                            result.Add("msg", "<SetDocument>" + nUser + "</SetDocument>");
                            list.Add(result);
                            return this.Request.CreateResponse(HttpStatusCode.Created, list);
                        }
                        else
                        {
                            // On success the authentication text becomes the first part of the
                            // reply, ahead of the status line.
                            nResult.Append(nUser);
                        }
                    }

                    string sUserName = "";
                    // The owner name "admin", in any letter case, is looked up as PactUser in the
                    // role map; every other name is looked up as sent.
                    if (sUser.ToUpper() == "ADMIN")
                        sUserName = "PactUser";
                    else
                        sUserName = sUser;
                    // Single quotes in the name are doubled before it goes into the query text, so
                    // a name such as O'Neil becomes O''Neil inside the literal.
                    System.Data.DataSet dsUserRoleMap = new General().ExecuteQuery("select * from ADM_UserRoleMap with(nolock) where username='" + sUserName.Replace("'", "''") + "'", nCompanyID);
                    // A null result or one with no tables skips all processing, so the reply then
                    // holds only the tags and any authentication text.
                    if (dsUserRoleMap != null && dsUserRoleMap.Tables.Count > 0)
                    {
                        int nServiceAction = 1;
                        long nRetVal = -1;
                        // Only the first matching row is used; a user name with no row leaves the
                        // table empty, so Rows[0] throws and the catch block reports it.
                        nUserID = Convert.ToInt32(dsUserRoleMap.Tables[0].Rows[0]["UserID"]);
                        nRoleID = Convert.ToInt32(dsUserRoleMap.Tables[0].Rows[0]["RoleID"]);

                        // The screen-details procedure receives module id, user id and service
                        // action in this order; the same three-value shape is rebuilt later for
                        // the contact and address definitions.
                        ArrayList aList = new ArrayList();
                        aList.Add(Convert.ToInt32(nModuleID));
                        aList.Add(Convert.ToInt32(nUserID));
                        aList.Add(Convert.ToInt32(nServiceAction));
                        System.Data.DataSet dsScreenData = new MelnoTor._0.Models.General().GetDetails(nCompanyID, aList, "spCOM_GetCostCenterScreenDetails");
                        if (dsScreenData != null && dsScreenData.Tables.Count > 0)
                        {
                            // A single returned table carries only an ErrorNumber; in that case
                            // nothing is appended to the reply, so it holds just the tags and any
                            // authentication text.
                            if (dsScreenData.Tables.Count == 1)
                            {
                                nRetVal = Convert.ToInt32(dsScreenData.Tables[0].Rows[0]["ErrorNumber"]);
                            }
                            else
                            {
                                // Most of these locals keep their starting values through the
                                // method and are passed to the stored procedures as they are; only
                                // the NodeID, IsGroup and tab-item strings get new values below.
                                int nAccountID = 0;
                                int nAccountTypeID = 0;
                                int nAccountGroup = 0;
                                int nPrefixLength = 0;
                                int nCredit = 0;
                                int nDebit = 0;
                                int nAnchorTypeID = 0;
                                int nDocAccountID = 0;
                                int nSegLength = 0;
                                int nLogLocationNodeID = 0;
                                float nCreditLimit = 0;
                                float nDebitLimit = 0;
                                float nPacking = 0;
                                bool isIsIntegrationNode = false;
                                bool isEmployee = false;
                                bool isIsGroup = false;
                                bool isSync = false;
                                string sOptions = "";
                                string sContact = "";
                                string sContactCode = "";
                                string tableName = "";
                                string fieldName = "";
                                string sAddr = "";
                                string sNote = "";
                                string sAssignment = "";
                                string sSequenceNo = "";
                                string sDescription = "";
                                string sActionXml = "";
                                System.Data.DataTable dTable = null;
                                // Table 0 of the screen data defines the columns; the later tables
                                // of the same set serve as the text-to-id lookups used in the
                                // column loop.
                                if (dsScreenData.Tables.Count > 0 && dsScreenData.Tables[0] != null)
                                {
                                    dTable = dsScreenData.Tables[0];
                                }
                                // objMst holds one entry per screen column, and each entry's
                                // ActualValue is the slot that the request values, lookups and
                                // defaults all write into.
                                Common.DimDefinition1 objMst = new Common.DimDefinition1(dTable);
                                System.Xml.XmlDocument xdDetails = new System.Xml.XmlDocument();
                                // An absent CostCenter element leaves sXml empty, and LoadXml then
                                // throws, which ends the request through the catch block.
                                xdDetails.LoadXml(sXml);
                                // As with the header, selecting from the document node matches
                                // only the root, so this loop body runs once for a CostCenter
                                // root.
                                System.Xml.XmlNodeList xnlDetails = xdDetails.SelectNodes("CostCenter");
                                string sLookupID = "";
                                string sCode = "";
                                string sName = "";

                                // Master rows
                                if (xnlDetails != null && xnlDetails.Count > 0)
                                {
                                    foreach (System.Xml.XmlNode xnDetails in xnlDetails)
                                    {
                                        for (int k = 0; k < xnDetails.ChildNodes.Count; k++)
                                        {
                                            // For modules above 50000, NodeID and IsGroup are read
                                            // into separate locals and skipped for column filling,
                                            // because they are passed to spCOM_SetCostCenter on
                                            // their own.
                                            if (nModuleID > 50000 && xnDetails.ChildNodes[k].Name == "NodeID")
                                            {
                                                nLogLocationNodeID = Convert.ToInt32(xnDetails.ChildNodes[k].InnerText);
                                                continue;
                                            }
                                            else if (nModuleID > 50000 && xnDetails.ChildNodes[k].Name == "IsGroup")
                                            {
                                                // The text is converted to a short and then to bool,
                                                // so "0" gives false and any other number gives
                                                // true, while text such as "true" throws.
                                                isIsGroup = Convert.ToBoolean(Convert.ToInt16(xnDetails.ChildNodes[k].InnerText));
                                                continue;
                                            }

                                            // Elements whose name matches no screen column are
                                            // skipped by the null check; listbox columns get their
                                            // value through a code and name lookup instead of the
                                            // raw text.
                                            if (objMst[xnDetails.ChildNodes[k].Name] != null && objMst[xnDetails.ChildNodes[k].Name].UserColumnType.ToUpper() == "LISTBOX")
                                            {
                                                // Non-bit listboxes expect child Code and Name
                                                // elements; bit listboxes fall through to the else
                                                // branch and take the element text directly.
                                                if (objMst[xnDetails.ChildNodes[k].Name].ColumnDataType.ToUpper() != "BIT")
                                                {
                                                    // The single element is parsed as its own document,
                                                    // so selecting by its own name returns just that
                                                    // element, whose children are then scanned.
                                                    xdDetails.LoadXml(xnDetails.ChildNodes[k].OuterXml);
                                                    System.Xml.XmlNodeList xnlValDetails = xdDetails.SelectNodes(xnDetails.ChildNodes[k].Name);
                                                    if (xnlValDetails != null && xnlValDetails.Count > 0)
                                                    {
                                                        foreach (System.Xml.XmlNode xnValDetails in xnlValDetails)
                                                        {
                                                            // If Code or Name appears more than once, the last
                                                            // one read is the one passed to GetID.
                                                            for (int l = 0; l < xnValDetails.ChildNodes.Count; l++)
                                                            {
                                                                if (xnValDetails.ChildNodes[l].Name == "Code")
                                                                {
                                                                    sCode = xnValDetails.ChildNodes[l].InnerText;
                                                                }
                                                                else if (xnValDetails.ChildNodes[l].Name == "Name")
                                                                {
                                                                    sName = xnValDetails.ChildNodes[l].InnerText;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // GetID resolves the code and name inside the target
                                                    // named by the column's CostCenterID, and the result
                                                    // replaces the text in the column.
                                                    sLookupID = GetID(sCode, sName, Convert.ToInt32(objMst[xnDetails.ChildNodes[k].Name].CostCenterID), nCompanyID, "").ToString();
                                                    // Clearing the pair here keeps one listbox's code
                                                    // and name from leaking into the next listbox that
                                                    // lacks them.
                                                    sCode = sName = "";
                                                    if (sLookupID != "")
                                                    {
                                                        objMst[xnDetails.ChildNodes[k].Name].ActualValue = sLookupID;
                                                    }
                                                }
                                                else
                                                {
                                                    // Empty text leaves the column untouched so the
                                                    // default handling in the column loop can still fill
                                                    // it.
                                                    if (xnDetails.ChildNodes[k].InnerText != "")
                                                    {
                                                        objMst[xnDetails.ChildNodes[k].Name].ActualValue = xnDetails.ChildNodes[k].InnerText;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Plain columns take the element text only when it
                                                // is non-empty and the column exists in the
                                                // definition.
                                                if (xnDetails.ChildNodes[k].InnerText != "" && objMst[xnDetails.ChildNodes[k].Name] != null)
                                                {
                                                    objMst[xnDetails.ChildNodes[k].Name].ActualValue = xnDetails.ChildNodes[k].InnerText;
                                                }
                                            }
                                        }
                                    }
                                }

                                // nUOMID starts at 1 and is replaced only when an existing product
                                // is found; it is passed to spINV_SetProduct only for an existing
                                // product.
                                int nProductID = 0, nUOMID = 1;
                                string sProGUID = "", sProAttachments = "", sTemp = "";
                                StringBuilder sbProUOMXML = new StringBuilder(), sbUOM = new StringBuilder();
                                string sSelectSql = "";
                                System.Data.DataView dv = null;
                                StringBuilder sbMst = new StringBuilder(), sbAlpha = new StringBuilder(), sbNumeric = new StringBuilder();
                                string moduleX = "";
                                #region "Product"
                                // The product branch looks for an existing product by code first,
                                // so a request with a known code updates that product's id, GUID
                                // and units rather than creating new ones.
                                if (nModuleID == 3)
                                {
                                    // The ?? guards a null ProductCode value, and the quote
                                    // doubling keeps the code inside its SQL literal.
                                    sSelectSql = "select ProductID,GUID,UOMID,isnull(BarcodeID,'') Barcode from INV_Product WITH(NOLOCK) where ProductCode='" + (objMst[0, "ProductCode"].ActualValue ?? "").Replace("'", "''") + "'";
                                    System.Data.DataSet dsProduct = GetDataSet(sSelectSql, "ProductCheck");
                                    if (dsProduct != null && dsProduct.Tables.Count > 0)
                                    {
                                        if (dsProduct.Tables[0].Rows.Count > 0)
                                        {
                                            nProductID = Convert.ToInt32(dsProduct.Tables[0].Rows[0]["ProductID"].ToString());
                                            sProGUID = Convert.ToString(dsProduct.Tables[0].Rows[0]["GUID"].ToString());
                                            // The query returns 2 when the product has more than
                                            // one unit row and 1 otherwise; for example three rows
                                            // give 2, while zero or one row give 1.
                                            sSelectSql = "if((select count(*) from com_uom with(nolock) where productid=" + nProductID + ")>1)  " +
                                                           @"
                                                           begin   
                                                            select 2 as UOM
                                                           end  
                                                           else
                                                           begin
                                                             select 1 as UOM
                                                           end";
                                            System.Data.DataSet dsUOMCheck = GetDataSet(sSelectSql, "UOMCheck");
                                            // When the check returns nothing, or returns 1, nUOMID
                                            // falls back to the UOMID stored on the product row.
                                            if (dsUOMCheck != null && dsUOMCheck.Tables.Count > 0 && dsUOMCheck.Tables[0].Rows.Count > 0)
                                            {
                                                if (dsUOMCheck.Tables[0].Rows[0]["UOM"].ToString() == "2")
                                                {
                                                    // With several units the product's unit id is set to
                                                    // -399 and the full unit list is sent as XML
                                                    // instead.
                                                    nUOMID = -399;
                                                    sSelectSql = "select * from com_uom with(nolock) where productid=" + nProductID + "  ";
                                                    System.Data.DataSet dsProductUOM = GetDataSet(sSelectSql, "ProductUOM");
                                                    if (dsProductUOM != null && dsProductUOM.Tables.Count > 0 && dsProductUOM.Tables[0].Rows.Count > 0)
                                                    {
                                                        sbProUOMXML.Append("<Data>");
                                                        // Each unit row becomes one Row element marked
                                                        // UPDATE, with Conversion fixed at 1 and the stored
                                                        // conversion carried in ConversionUnit.
                                                        for (int ii = 0; ii < dsProductUOM.Tables[0].Rows.Count; ii++)
                                                        {
                                                            sbProUOMXML.Append("<Row ");
                                                            sbProUOMXML.Append("UnitName=\"" + dsProductUOM.Tables[0].Rows[ii]["UnitName"].ToString() + "\" ");
                                                            sbProUOMXML.Append("UnitiD=\"" + dsProductUOM.Tables[0].Rows[ii]["UOMID"].ToString() + "\" ");
                                                            sbProUOMXML.Append("Action=\"UPDATE\" ");
                                                            sbProUOMXML.Append("BaseID=\"" + dsProductUOM.Tables[0].Rows[ii]["BaseID"].ToString() + "\" ");
                                                            sbProUOMXML.Append("BaseName=\"" + dsProductUOM.Tables[0].Rows[ii]["BaseName"].ToString() + "\" ");
                                                            sbProUOMXML.Append("Conversion=\"1\" ");
                                                            sbProUOMXML.Append("ConversionUnit=\"" + dsProductUOM.Tables[0].Rows[ii]["Conversion"].ToString() + "\" ");
                                                            sbProUOMXML.Append("/>");
                                                        }
                                                        sbProUOMXML.Append("</Data>");
                                                        // sbUOM describes only the base unit taken from the
                                                        // first unit row, again with Conversion fixed at 1.
                                                        sbUOM.Append("<Data>");
                                                        sbUOM.Append("<Row ");
                                                        sbUOM.Append("BaseID=\"" + dsProductUOM.Tables[0].Rows[0]["BaseID"].ToString() + "\" ");
                                                        sbUOM.Append("BaseName=\"" + dsProductUOM.Tables[0].Rows[0]["BaseName"].ToString() + "\" ");
                                                        sbUOM.Append("Conversion=\"1\" ");
                                                        sbUOM.Append("/>");
                                                        sbUOM.Append("</Data>");
                                                    }
                                                }
                                                else
                                                    nUOMID = Convert.ToInt32(dsProduct.Tables[0].Rows[0]["UOMID"].ToString());
                                            }
                                            else
                                                nUOMID = Convert.ToInt32(dsProduct.Tables[0].Rows[0]["UOMID"].ToString());
                                        }
                                    }

                                    string sFileName = "", sFileData = "", extension = "", sActualFileName = "";
                                    bool hasProductImage = false;

                                    // Attachments is split on commas, and each part is handled on
                                    // its own, so "a/x.png,b/y.jpg" gives two candidate files.
                                    if (!string.IsNullOrEmpty(sAttachments))
                                    {
                                        string[] sFileParts = sAttachments.Split(',');
                                        if (sFileParts.Length > 0)
                                        {
                                            for (int aa = 0; aa < sFileParts.Length; aa++)
                                            {
                                                sActualFileName = extension = "";
                                                // The file name is the text after the last slash and
                                                // the extension the text after the last dot, so
                                                // "img/shoe.front.jpg" yields "shoe.front.jpg" and
                                                // "jpg"; a name with no dot gets an empty extension.
                                                string[] sName1 = sFileParts[aa].Split('/');
                                                if (sName1.Length != 0)
                                                    sActualFileName = sName1[sName1.Length - 1];
                                                string[] sExt1 = sActualFileName.Split('.');
                                                if (sExt1.Length > 1)
                                                    extension = sExt1[sExt1.Length - 1];

                                                // Only an existing product is checked for an already
                                                // stored file, matched on the full path text from
                                                // the request; for a new product every part goes on
                                                // to the upload step.
                                                if (nProductID > 0)
                                                {
                                                    hasProductImage = false;
                                                    sSelectSql = "select FileID from COM_Files WITH(NOLOCK) where FeatureID=3 " +
                                                                 "AND FeaturePK=" + nProductID + " and ActualFileName='" + sFileParts[aa].Replace("'", "''") + "'";
                                                    System.Data.DataSet dsImageCheck = GetDataSet(sSelectSql, "ProductImageCheck");
                                                    if (dsImageCheck != null && dsImageCheck.Tables.Count > 0)
                                                    {
                                                        if (dsImageCheck.Tables[0].Rows.Count > 0)
                                                        {
                                                            hasProductImage = true;
                                                        }
                                                    }
                                                }

                                                if (!hasProductImage)
                                                {
                                                    // Only the text before the first dot of the returned
                                                    // name is kept and used as the attachment GUID.
                                                    sFileName = GetImageFileName(nCompanyID, sFileParts[aa]);
                                                    sFileName = sFileName.Split('.')[0];
                                                    // A result of "-1" or an empty name skips the part,
                                                    // so no Row is written for it.
                                                    if (sFileName != "-1" && sFileName != "")
                                                    {
                                                        // Only the first listed part is marked as the
                                                        // default image; if that part is skipped or already
                                                        // stored, no part in this request gets the default
                                                        // flag.
                                                        if (aa == 0)
                                                        {
                                                            // FilePath joins the CCFileUploadsPath setting with
                                                            // the path exactly as sent in the request.
                                                            sFileData += "<Row Action='NEW' AttachmentID='0'  FilePath ='" + ConfigurationManager.AppSettings["CCFileUploadsPath"].ToString() + sFileParts[aa] + "' ActualFileName ='" + sFileParts[aa] + "' FileExtension ='" + extension + "' FileDescription ='" + sFileParts[aa] + "' IsProductImage='True' IsDefaultImage = '1' AllowInPrint = '0' GUID = '" + sFileName + "' LocationID ='0'  DivisionID = '0' />";
                                                        }
                                                        else
                                                        {
                                                            sFileData += "<Row Action='NEW' AttachmentID='0'  FilePath ='" + ConfigurationManager.AppSettings["CCFileUploadsPath"].ToString() + sFileParts[aa] + "' ActualFileName ='" + sFileParts[aa] + "' FileExtension ='" + extension + "' FileDescription ='" + sFileParts[aa] + "' IsProductImage='True' IsDefaultImage = '0' AllowInPrint = '0' GUID = '" + sFileName + "' LocationID ='0'  DivisionID = '0' />";
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The attachments XML is built only when at least one Row was
                                    // written; otherwise sProAttachments stays empty.
                                    if (sFileData != "")
                                    {
                                        sProAttachments = "<AttachmentsXML>";
                                        sProAttachments += sFileData;
                                        sProAttachments += "</AttachmentsXML>";
                                    }
                                }
                                #endregion
                                // Columns are normalised one at a time in the definition's order,
                                // and each pass also appends that column to the SQL fragment
                                // builders, so a value changed by a later column is not reflected
                                // in fragments already written.
                                for (int i = 0; i < objMst.lstColumn.Count; i++)
                                {
                                    #region "other" nModuleID
                                    if (nModuleID == 2)
                                    {
                                        if (objMst.lstColumn[i].SysColumnName == "AccountID")
                                        {
                                            // An empty AccountID becomes "0" so that the
                                            // Convert.ToInt64 at the procedure call has a number
                                            // to parse.
                                            if (objMst.lstColumn[i].ActualValue == "")
                                            {
                                                objMst.lstColumn[i].ActualValue = "0";
                                            }
                                        }
                                        else if (objMst.lstColumn[i].SysColumnName == "AccountTypeID")
                                        {
                                            // Table 4 maps account type text to an id; for example
                                            // a row with AccountType "Bank" turns the text Bank
                                            // into that row's AccountTypeID.
                                            if (dsScreenData.Tables.Count > 4 && dsScreenData.Tables[4].Rows.Count > 0)
                                            {
                                                dv = dsScreenData.Tables[4].DefaultView;
                                                dv.RowFilter = "AccountType='" + objMst.lstColumn[i].ActualValue + "'";
                                                if (dv != null && dv.Count > 0)
                                                {
                                                    objMst.lstColumn[i].ActualValue = dv[0].Row["AccountTypeID"].ToString();
                                                    // Account types 6 and 7 also force IsBillwise to
                                                    // "1", whatever the request sent for it.
                                                    if ((objMst.lstColumn[i].ActualValue == "6") || (objMst.lstColumn[i].ActualValue == "7"))
                                                    {
                                                        objMst[0, "IsBillwise"].ActualValue = "1";
                                                    }
                                                }
                                                else
                                                {
                                                    // Unmatched type text falls back to the column's
                                                    // default, or to "1" when there is none.
                                                    if (objMst.lstColumn[i].UserDefaultValue != "")
                                                        objMst.lstColumn[i].ActualValue = objMst.lstColumn[i].UserDefaultValue;
                                                    else
                                                        objMst.lstColumn[i].ActualValue = "1";
                                                }

                                            }
                                        }
                                        else if (objMst.lstColumn[i].SysColumnName == "AccountGroup")
                                        {
                                            // The empty check runs first, so Convert.ToInt64 is
                                            // never called on an empty string; a group of zero or
                                            // below is treated as missing and defaulted.
                                            if (objMst.lstColumn[i].ActualValue == "" || Convert.ToInt64(objMst.lstColumn[i].ActualValue) < 1)
                                            {
                                                if (objMst.lstColumn[i].UserDefaultValue != "")
                                                    objMst.lstColumn[i].ActualValue = objMst.lstColumn[i].UserDefaultValue;
                                                else
                                                    objMst.lstColumn[i].ActualValue = "1";
                                            }
                                        }
                                    }
                                    else if (nModuleID == 3)
                                    {
                                        if (objMst.lstColumn[i].SysColumnName == "ProductID")
                                        {
                                            if (objMst.lstColumn[i].ActualValue == "")
                                            {
                                                // An empty ProductID becomes "0" so the later
                                                // conversion at the procedure call succeeds.
                                                objMst.lstColumn[i].ActualValue = "0";
                                            }
                                        }
                                        else if (objMst.lstColumn[i].SysColumnName == "ProductTypeID")
                                        {
                                            // Table 4 also holds product types, matched on the
                                            // ProductType column.
                                            if (dsScreenData.Tables.Count > 4 && dsScreenData.Tables[4].Rows.Count > 0)
                                            {
                                                dv = dsScreenData.Tables[4].DefaultView;
                                                dv.RowFilter = "ProductType='" + objMst.lstColumn[i].ActualValue + "'";
                                                if (dv != null && dv.Count > 0)
                                                {
                                                    objMst.lstColumn[i].ActualValue = dv[0].Row["ProductTypeID"].ToString();
                                                }
                                                else
                                                {
                                                    if (objMst.lstColumn[i].UserDefaultValue != "")
                                                        objMst.lstColumn[i].ActualValue = objMst.lstColumn[i].UserDefaultValue;
                                                    else
                                                        objMst.lstColumn[i].ActualValue = "1";

                                                }
                                            }
                                        }
                                        else if (objMst.lstColumn[i].SysColumnName == "ValuationID")
                                        {
                                            // For products, table 6 maps valuation method text to
                                            // ValuationID, with the same default fallback as the
                                            // types.
                                            if (dsScreenData.Tables.Count > 6 && dsScreenData.Tables[6].Rows.Count > 0)
                                            {
                                                dv = dsScreenData.Tables[6].DefaultView;
                                                dv.RowFilter = "ValuationMethod='" + objMst.lstColumn[i].ActualValue + "'";
                                                if (dv != null && dv.Count > 0)
                                                {
                                                    objMst.lstColumn[i].ActualValue = dv[0].Row["ValuationID"].ToString();
                                                }
                                                else
                                                {
                                                    if (objMst.lstColumn[i].UserDefaultValue != "")
                                                        objMst.lstColumn[i].ActualValue = objMst.lstColumn[i].UserDefaultValue;
                                                    else
                                                        objMst.lstColumn[i].ActualValue = "1";

                                                }
                                            }
                                        }
                                        else if (objMst.lstColumn[i].SysColumnName == "ProductGroup")
                                        {
                                            // An empty or non-positive product group is replaced
                                            // by the column default or "1".
                                            if (objMst.lstColumn[i].ActualValue == "" || Convert.ToInt64(objMst.lstColumn[i].ActualValue) < 1)
                                            {
                                                if (objMst.lstColumn[i].UserDefaultValue != "")
                                                    objMst.lstColumn[i].ActualValue = objMst.lstColumn[i].UserDefaultValue;
                                                else
                                                    objMst.lstColumn[i].ActualValue = "1";
                                            }
                                        }
                                        else if (objMst.lstColumn[i].SysColumnName == "UOMID" && objMst.lstColumn[i].ActualValue != "")
                                        {
                                            // Unit text is passed to GetID as both code and name,
                                            // and the id found replaces the text.
                                            sLookupID = GetID(objMst.lstColumn[i].ActualValue, objMst.lstColumn[i].ActualValue, Convert.ToInt32(objMst.lstColumn[i].CostCenterID), nCompanyID, "").ToString();
                                            if (sLookupID != "")
                                            {
                                                objMst.lstColumn[i].ActualValue = sLookupID;
                                            }
                                        }
                                    }
                                    else if (nModuleID > 50000)
                                    {
                                        if (objMst.lstColumn[i].SysColumnName == "IsGroup")
                                        {
                                            // For modules above 50000 an IsGroup column that is
                                            // empty or below 1 is set to the default, or to "1".
                                            if (objMst.lstColumn[i].ActualValue == "" || Convert.ToInt64(objMst.lstColumn[i].ActualValue) < 1)
                                            {
                                                if (objMst.lstColumn[i].UserDefaultValue != "")
                                                    objMst.lstColumn[i].ActualValue = objMst.lstColumn[i].UserDefaultValue;
                                                else
                                                    objMst.lstColumn[i].ActualValue = "1";
                                            }
                                        }
                                    }
                                    #endregion
                                    if (objMst.lstColumn[i].SysColumnName == "StatusID")
                                    {
                                        // Table 3 maps status text to StatusID; module 7 matches
                                        // on ActualStatus and every other module on Status.
                                        if (dsScreenData.Tables.Count > 3 && dsScreenData.Tables[3].Rows.Count > 0)
                                        {
                                            dv = dsScreenData.Tables[3].DefaultView;
                                            if (nModuleID == 7)
                                                dv.RowFilter = "ActualStatus='" + objMst.lstColumn[i].ActualValue + "'";
                                            else
                                                dv.RowFilter = "Status='" + objMst.lstColumn[i].ActualValue + "'";
                                            if (dv != null && dv.Count > 0)
                                            {
                                                objMst.lstColumn[i].ActualValue = dv[0].Row["StatusID"].ToString();
                                            }
                                            else
                                            {
                                                // Only module 7 gets "1" when no status matches;
                                                // other modules keep the unmatched text, and a
                                                // non-numeric status then fails at the
                                                // Convert.ToInt32 before the procedure call.
                                                if (nModuleID == 7)
                                                    objMst.lstColumn[i].ActualValue = "1";
                                            }
                                        }
                                    }
                                    else if (objMst.lstColumn[i].SysColumnName == "Currency")
                                    {
                                        // Currency text is matched on the Name column of table 6
                                        // and replaced by its CurrencyID, or defaulted when
                                        // unmatched.
                                        if (dsScreenData.Tables.Count > 6 && dsScreenData.Tables[6].Rows.Count > 0)
                                        {
                                            dv = dsScreenData.Tables[6].DefaultView;
                                            dv.RowFilter = "Name='" + objMst.lstColumn[i].ActualValue + "'";
                                            if (dv != null && dv.Count > 0)
                                            {
                                                objMst.lstColumn[i].ActualValue = dv[0].Row["CurrencyID"].ToString();
                                            }
                                            else
                                            {
                                                if (objMst.lstColumn[i].UserDefaultValue != "")
                                                    objMst.lstColumn[i].ActualValue = objMst.lstColumn[i].UserDefaultValue;
                                                else
                                                    objMst.lstColumn[i].ActualValue = "1";
                                            }
                                        }
                                    }

                                    // This generic fill runs after the specific lookups; an empty
                                    // column takes its default, or "0" when its data type is INT,
                                    // FLOAT or BIT, and any other type stays empty.
                                    if (objMst.lstColumn[i].ActualValue == "")
                                    {
                                        if (objMst.lstColumn[i].UserDefaultValue != "")
                                            objMst.lstColumn[i].ActualValue = objMst.lstColumn[i].UserDefaultValue;
                                        else if (objMst.lstColumn[i].ColumnDataType.ToUpper() == "INT" || objMst.lstColumn[i].ColumnDataType.ToUpper() == "FLOAT" || objMst.lstColumn[i].ColumnDataType.ToUpper() == "BIT")
                                            objMst.lstColumn[i].ActualValue = "0";
                                    }

                                    // Every column whose name contains Alpha is written as a
                                    // Unicode literal with a trailing comma, empty values
                                    // included, for example Alpha1=N'Red',.
                                    if (objMst.lstColumn[i].SysColumnName.Contains("Alpha"))
                                    {
                                        sbAlpha.Append(objMst.lstColumn[i].SysColumnName + "=N'" + EscapeSqlText(objMst.lstColumn[i].ActualValue) + "',");
                                    }

                                    // Columns whose name contains CCNID are written only when
                                    // non-empty, quoted as text.
                                    if (objMst.lstColumn[i].SysColumnName.Contains("CCNID") && objMst.lstColumn[i].ActualValue != "")
                                    {
                                        sbNumeric.Append(objMst.lstColumn[i].SysColumnName + "='" + EscapeSqlText(objMst.lstColumn[i].ActualValue) + "',");
                                    }

                                    if (nModuleID == 3)
                                    {
                                        // For products, Packing and SerialNumber go into the
                                        // static-field list as Unicode text literals.
                                        if (objMst.lstColumn[i].SysColumnName == "Packing" || objMst.lstColumn[i].SysColumnName == "SerialNumber")
                                        {
                                            sbMst.Append(objMst.lstColumn[i].SysColumnName + "=N'" + EscapeSqlText(objMst.lstColumn[i].ActualValue) + "',");
                                        }
                                        // These product fields go into the static-field list only
                                        // when non-empty; FormatSqlValue writes numbers bare and
                                        // anything else as a quoted string.
                                        if ((objMst.lstColumn[i].SysColumnName.Contains("AccountID") || objMst.lstColumn[i].SysColumnName.Contains("PurchaseRate")
                                                || objMst.lstColumn[i].SysColumnName.Contains("SellingRate") || objMst.lstColumn[i].SysColumnName.Contains("Reorder")
                                                || objMst.lstColumn[i].SysColumnName.Contains("Tolerance") || objMst.lstColumn[i].SysColumnName == "ValuationID" || objMst.lstColumn[i].SysColumnName == "CurrencyID"
                                                || objMst.lstColumn[i].SysColumnName == "Length" || objMst.lstColumn[i].SysColumnName == "Width" || objMst.lstColumn[i].SysColumnName == "Height"
                                                || objMst.lstColumn[i].SysColumnName == "Volume" || objMst.lstColumn[i].SysColumnName == "Weight" || objMst.lstColumn[i].SysColumnName == "Wastage"
                                                || objMst.lstColumn[i].SysColumnName == "PreexpiryDays" || objMst.lstColumn[i].SysColumnName == "CreditDays" || objMst.lstColumn[i].SysColumnName == "KitSize")
                                                && objMst.lstColumn[i].ActualValue != "")
                                        {
                                            // An existing product keeps its stored SellingRate,
                                            // because the rate from the request is left out of the
                                            // static fields.
                                            if (nProductID > 0 && objMst.lstColumn[i].SysColumnName == "SellingRate")
                                                sTemp = "";
                                            else
                                                sbMst.Append(objMst.lstColumn[i].SysColumnName + "=" + FormatSqlValue(objMst.lstColumn[i].ActualValue) + ",");
                                        }
                                    }
                                    if (nModuleID == 7)
                                    {
                                        if (objMst.lstColumn[i].SysColumnName == "RoleID" && objMst.lstColumn[i].ActualValue == "")
                                        {
                                            // An empty RoleID is resolved through GetID with
                                            // target 6 and empty code and name.
                                            objMst.lstColumn[i].ActualValue = GetID("", objMst.lstColumn[i].ActualValue, 6, nCompanyID, "").ToString();
                                        }

                                        // For module 7, every column with a user column type
                                        // except StatusID and those named like ConfirmPassword is
                                        // written to sbMst as a quoted value.
                                        if (objMst.lstColumn[i].UserColumnType != "" && objMst.lstColumn[i].SysColumnName != "StatusID" && !objMst.lstColumn[i].SysColumnName.Contains("ConfirmPassword"))
                                            sbMst.Append(objMst.lstColumn[i].SysColumnName + "='" + EscapeSqlText(objMst.lstColumn[i].ActualValue) + "',");
                                    }
                                }

                                // Contacts, addresses, notes and assignments are built only when
                                // the request carried a TabItems element.
                                if (sTabItems != "")
                                {
                                    System.Xml.XmlDocument xd1 = new System.Xml.XmlDocument();
                                    xd1.LoadXml(sTabItems);
                                    // Only direct children of the TabItems root are inspected;
                                    // each recognised name keeps its whole element as XML for the
                                    // sections below.
                                    if (xd1.ChildNodes.Count > 0 && xd1.ChildNodes[0].ChildNodes.Count > 0)
                                    {
                                        for (int j = 0; j < xd1.ChildNodes[0].ChildNodes.Count; j++)
                                        {
                                            if (xd1.ChildNodes[0].ChildNodes[j].Name == "Contacts")
                                            {
                                                sContact = xd1.ChildNodes[0].ChildNodes[j].OuterXml;
                                            }
                                            else if (xd1.ChildNodes[0].ChildNodes[j].Name == "Address")
                                            {
                                                sAddr = xd1.ChildNodes[0].ChildNodes[j].OuterXml;
                                            }
                                            else if (xd1.ChildNodes[0].ChildNodes[j].Name == "Notes")
                                            {
                                                sNote = xd1.ChildNodes[0].ChildNodes[j].OuterXml;
                                            }
                                            else if (xd1.ChildNodes[0].ChildNodes[j].Name == "Assign")
                                            {
                                                sAssignment = xd1.ChildNodes[0].ChildNodes[j].OuterXml;
                                            }
                                        }
                                    }

                                    #region "Contact"
                                    // The contact section replaces sContact's raw XML with a Data
                                    // document of NEW rows, but only when the definition loads
                                    // with more than one table.
                                    if (sContact != null && sContact != "")
                                    {
                                        xd1.LoadXml(sContact);
                                        System.Xml.XmlNodeList xnlContact = xd1.SelectNodes("Contacts/Row");
                                        if (xnlContact != null && xnlContact.Count > 0)
                                        {
                                            aList = new ArrayList();
                                            // The screen-details procedure is called again with 65
                                            // as the module id, and its table 0 defines the
                                            // contact columns.
                                            aList.Add(Convert.ToInt32(65));
                                            aList.Add(Convert.ToInt32(nUserID));
                                            aList.Add(Convert.ToInt32(nServiceAction));
                                            // dsScreenData is replaced here, so code after this
                                            // point reads the contact definition, not the master
                                            // one.
                                            dsScreenData = new MelnoTor._0.Models.General().GetDetails(nCompanyID, aList, "spCOM_GetCostCenterScreenDetails");
                                            if (dsScreenData != null && dsScreenData.Tables.Count > 0)
                                            {
                                                if (dsScreenData.Tables.Count == 1)
                                                {
                                                    // An error table stores its number in nRetVal and
                                                    // leaves sContact holding the raw Contacts XML from
                                                    // the request.
                                                    nRetVal = Convert.ToInt32(dsScreenData.Tables[0].Rows[0]["ErrorNumber"]);
                                                }
                                                else
                                                {
                                                    if (dsScreenData.Tables.Count > 0 && dsScreenData.Tables[0] != null)
                                                    {
                                                        dTable = dsScreenData.Tables[0];
                                                    }
                                                    Common.DimDefinition1 objContacts = new Common.DimDefinition1(dTable);
                                                    StringBuilder sbTemp = new StringBuilder();
                                                    sbTemp.Append("<Data>");
                                                    foreach (System.Xml.XmlNode xnMst in xnlContact)
                                                    {
                                                        // Every column is cleared before each Row is read,
                                                        // so one contact's values never carry into the next.
                                                        for (int j = 0; j < objContacts.lstColumn.Count; j++)
                                                        {
                                                            objContacts.lstColumn[j].ActualValue = "";
                                                        }
                                                        for (int k = 0; k < xnMst.ChildNodes.Count; k++)
                                                        {
                                                            // Unlike the master fields, contact listboxes are
                                                            // always resolved through Code and Name, with no
                                                            // bit-type check.
                                                            if (objContacts[xnMst.ChildNodes[k].Name] != null && objContacts[xnMst.ChildNodes[k].Name].UserColumnType.ToUpper() == "LISTBOX")
                                                            {
                                                                xdDetails.LoadXml(xnMst.ChildNodes[k].OuterXml);
                                                                System.Xml.XmlNodeList xnlValDetails = xdDetails.SelectNodes(xnMst.ChildNodes[k].Name);
                                                                if (xnlValDetails != null && xnlValDetails.Count > 0)
                                                                {
                                                                    foreach (System.Xml.XmlNode xnValDetails in xnlValDetails)
                                                                    {
                                                                        for (int l = 0; l < xnValDetails.ChildNodes.Count; l++)
                                                                        {
                                                                            if (xnValDetails.ChildNodes[l].Name == "Code")
                                                                            {
                                                                                sCode = xnValDetails.ChildNodes[l].InnerText;
                                                                            }
                                                                            else if (xnValDetails.ChildNodes[l].Name == "Name")
                                                                            {
                                                                                sName = xnValDetails.ChildNodes[l].InnerText;
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                sLookupID = GetID(sCode, sName, Convert.ToInt32(objContacts[xnMst.ChildNodes[k].Name].CostCenterID), nCompanyID, "").ToString();
                                                                sCode = sName = "";
                                                                if (sLookupID != "")
                                                                {
                                                                    objContacts[xnMst.ChildNodes[k].Name].ActualValue = sLookupID;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (xnMst.ChildNodes[k].InnerText != "" && objContacts[xnMst.ChildNodes[k].Name] != null)
                                                                {
                                                                    objContacts[xnMst.ChildNodes[k].Name].ActualValue = xnMst.ChildNodes[k].InnerText;
                                                                }
                                                            }
                                                        }

                                                        for (int l = 0; l < objContacts.lstColumn.Count; l++)
                                                        {
                                                            // Contact status text is mapped through table 3; an
                                                            // empty result ends as "403".
                                                            if (objContacts.lstColumn[l].SysColumnName == "StatusID")
                                                            {
                                                                if (dsScreenData.Tables.Count > 3 && dsScreenData.Tables[3].Rows.Count > 0)
                                                                {
                                                                    dv = dsScreenData.Tables[3].DefaultView;
                                                                    dv.RowFilter = "Status='" + objContacts.lstColumn[l].ActualValue + "'";
                                                                    if (dv != null && dv.Count > 0)
                                                                    {
                                                                        objContacts.lstColumn[l].ActualValue = dv[0].Row["StatusID"].ToString();
                                                                    }
                                                                }
                                                                if (objContacts.lstColumn[l].ActualValue == "")
                                                                {
                                                                    objContacts.lstColumn[l].ActualValue = "403";
                                                                }
                                                            }
                                                            else if (objContacts.lstColumn[l].SysColumnName == "ContactTypeID")
                                                            {
                                                                // Contact type text is mapped through table 7, and
                                                                // an empty result becomes "1".
                                                                if (dsScreenData.Tables.Count > 7 && dsScreenData.Tables[7].Rows.Count > 0)
                                                                {
                                                                    dv = dsScreenData.Tables[7].DefaultView;
                                                                    dv.RowFilter = "ContactType='" + objContacts.lstColumn[l].ActualValue + "'";
                                                                    if (dv != null && dv.Count > 0)
                                                                    {
                                                                        objContacts.lstColumn[l].ActualValue = dv[0].Row["ContactTypeID"].ToString();
                                                                    }
                                                                }
                                                                if (objContacts.lstColumn[l].ActualValue == "")
                                                                {
                                                                    objContacts.lstColumn[l].ActualValue = "1";
                                                                }
                                                            }
                                                            else if (objContacts.lstColumn[l].ActualValue == "" && objContacts.lstColumn[l].UserDefaultValue != "")
                                                            {
                                                                // Remaining empty columns take their user default
                                                                // when one is set.
                                                                objContacts.lstColumn[l].ActualValue = objContacts.lstColumn[l].UserDefaultValue;
                                                            }
                                                        }

                                                        sbTemp.Append("<Row ");
                                                        sbTemp.Append("Action=\"NEW\" ");
                                                        sbTemp.Append("ContactID=\"\" ");
                                                        // The contact type id goes into the AddressTypeID
                                                        // attribute, and the ContactTypeID column is kept
                                                        // out of StaticFields.
                                                        sbTemp.Append("AddressTypeID=\"" + objContacts[0, "ContactTypeID"].ActualValue + "\" ");
                                                        sbTemp.Append("StaticFields =\"");
                                                        // StaticFields lists every non-empty column as
                                                        // Name=N'value', with single quotes doubled by
                                                        // EscapeSqlText.
                                                        for (int l = 0; l < objContacts.lstColumn.Count; l++)
                                                        {
                                                            if (objContacts.lstColumn[l].SysColumnName != "ContactTypeID" && objContacts.lstColumn[l].ActualValue != "")
                                                            {
                                                                sbTemp.Append(objContacts.lstColumn[l].SysColumnName + "=N'" + EscapeSqlText(objContacts.lstColumn[l].ActualValue) + "',");
                                                            }
                                                        }
                                                        // Trimming the whole buffer removes only the
                                                        // trailing comma, because the buffer begins with
                                                        // "<Data>"; for example ...Phone1=N'55', becomes
                                                        // ...Phone1=N'55' before the attribute is closed.
                                                        sContact = sbTemp.ToString().Trim(',');
                                                        sbTemp.Clear();
                                                        sbTemp.Append(sContact);
                                                        sbTemp.Append("\" ");
                                                        sbTemp.Append("ExtraTextFields=\"\" ");
                                                        sbTemp.Append("CCFields =\"\" ");
                                                        sbTemp.Append(" />");
                                                    }
                                                    // The Data document is closed once after all rows
                                                    // and replaces sContact.
                                                    sbTemp.Append("</Data>");
                                                    sContact = sbTemp.ToString();
                                                }
                                            }
                                        }
                                    }
                                    #endregion
                                    #region "Address"
                                    // The address section follows the contact pattern, using the
                                    // definition returned for module id 110 and writing AddressID
                                    // rows.
                                    if (sAddr != null && sAddr != "")
                                    {
                                        xd1.LoadXml(sAddr);
                                        System.Xml.XmlNodeList xnlAddr = xd1.SelectNodes("Address/Row");
                                        if (xnlAddr != null && xnlAddr.Count > 0)
                                        {
                                            aList = new ArrayList();
                                            aList.Add(Convert.ToInt32(110));
                                            aList.Add(Convert.ToInt32(nUserID));
                                            aList.Add(Convert.ToInt32(nServiceAction));
                                            // dsScreenData is replaced again, this time by the
                                            // address definition.
                                            dsScreenData = new MelnoTor._0.Models.General().GetDetails(nCompanyID, aList, "spCOM_GetCostCenterScreenDetails");
                                            if (dsScreenData != null && dsScreenData.Tables.Count > 0)
                                            {
                                                if (dsScreenData.Tables.Count == 1)
                                                {
                                                    // As with contacts, an error table sets nRetVal and
                                                    // leaves sAddr as the raw Address XML.
                                                    nRetVal = Convert.ToInt32(dsScreenData.Tables[0].Rows[0]["ErrorNumber"]);
                                                }
                                                else
                                                {
                                                    if (dsScreenData.Tables.Count > 0 && dsScreenData.Tables[0] != null)
                                                    {
                                                        dTable = dsScreenData.Tables[0];
                                                    }
                                                    Common.DimDefinition1 objAdrs = new Common.DimDefinition1(dTable);
                                                    StringBuilder sbTemp = new StringBuilder();
                                                    sbTemp.Append("<Data>");
                                                    foreach (System.Xml.XmlNode xnMst in xnlAddr)
                                                    {
                                                        // Columns are cleared per address row so values from
                                                        // one address do not leak into the next.
                                                        for (int j = 0; j < objAdrs.lstColumn.Count; j++)
                                                        {
                                                            objAdrs.lstColumn[j].ActualValue = "";
                                                        }
                                                        for (int k = 0; k < xnMst.ChildNodes.Count; k++)
                                                        {
                                                            if (objAdrs[xnMst.ChildNodes[k].Name] != null && objAdrs[xnMst.ChildNodes[k].Name].UserColumnType.ToUpper() == "LISTBOX")
                                                            {
                                                                xdDetails.LoadXml(xnMst.ChildNodes[k].OuterXml);
                                                                System.Xml.XmlNodeList xnlValDetails = xdDetails.SelectNodes(xnMst.ChildNodes[k].Name);
                                                                if (xnlValDetails != null && xnlValDetails.Count > 0)
                                                                {
                                                                    foreach (System.Xml.XmlNode xnValDetails in xnlValDetails)
                                                                    {
                                                                        for (int l = 0; l < xnValDetails.ChildNodes.Count; l++)
                                                                        {
                                                                            if (xnValDetails.ChildNodes[l].Name == "Code")
                                                                            {
                                                                                sCode = xnValDetails.ChildNodes[l].InnerText;
                                                                            }
                                                                            else if (xnValDetails.ChildNodes[l].Name == "Name")
                                                                            {
                                                                                sName = xnValDetails.ChildNodes[l].InnerText;
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                sLookupID = GetID(sCode, sName, Convert.ToInt32(objAdrs[xnMst.ChildNodes[k].Name].CostCenterID), nCompanyID, "").ToString();
                                                                sCode = sName = "";
                                                                if (sLookupID != "")
                                                                {
                                                                    objAdrs[xnMst.ChildNodes[k].Name].ActualValue = sLookupID;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (xnMst.ChildNodes[k].InnerText != "" && objAdrs[xnMst.ChildNodes[k].Name] != null)
                                                                {
                                                                    objAdrs[xnMst.ChildNodes[k].Name].ActualValue = xnMst.ChildNodes[k].InnerText;
                                                                }
                                                            }
                                                        }

                                                        for (int l = 0; l < objAdrs.lstColumn.Count; l++)
                                                        {
                                                            if (objAdrs.lstColumn[l].SysColumnName == "AddressTypeID")
                                                            {
                                                                // Address type text maps to fixed ids: Address or
                                                                // empty to 1, Billing 2, Shipping 3, Present 4,
                                                                // Permanent 5 and Contact 6; any other text is kept
                                                                // as sent.
                                                                if (objAdrs.lstColumn[l].ActualValue == "Address" || objAdrs.lstColumn[l].ActualValue == "")
                                                                {
                                                                    objAdrs.lstColumn[l].ActualValue = "1";
                                                                }
                                                                else if (objAdrs.lstColumn[l].ActualValue == "Billing")
                                                                {
                                                                    objAdrs.lstColumn[l].ActualValue = "2";
                                                                }
                                                                else if (objAdrs.lstColumn[l].ActualValue == "Shipping")
                                                                {
                                                                    objAdrs.lstColumn[l].ActualValue = "3";
                                                                }
                                                                else if (objAdrs.lstColumn[l].ActualValue == "Present")
                                                                {
                                                                    objAdrs.lstColumn[l].ActualValue = "4";
                                                                }
                                                                else if (objAdrs.lstColumn[l].ActualValue == "Permanent")
                                                                {
                                                                    objAdrs.lstColumn[l].ActualValue = "5";
                                                                }
                                                                else if (objAdrs.lstColumn[l].ActualValue == "Contact")
                                                                {
                                                                    objAdrs.lstColumn[l].ActualValue = "6";
                                                                }
                                                            }
                                                            else if (objAdrs.lstColumn[l].ActualValue == "" && objAdrs.lstColumn[l].UserDefaultValue != "")
                                                            {
                                                                objAdrs.lstColumn[l].ActualValue = objAdrs.lstColumn[l].UserDefaultValue;
                                                            }
                                                        }

                                                        sbTemp.Append("<Row ");
                                                        sbTemp.Append("Action=\"NEW\" ");
                                                        sbTemp.Append("AddressID=\"\" ");
                                                        // The mapped type id goes into its own attribute,
                                                        // and the AddressTypeID column is kept out of
                                                        // StaticFields.
                                                        sbTemp.Append("AddressTypeID=\"" + objAdrs[0, "AddressTypeID"].ActualValue + "\" ");
                                                        sbTemp.Append("StaticFields =\"");
                                                        for (int l = 0; l < objAdrs.lstColumn.Count; l++)
                                                        {
                                                            if (objAdrs.lstColumn[l].SysColumnName != "AddressTypeID" && objAdrs.lstColumn[l].ActualValue != "")
                                                            {
                                                                sbTemp.Append(objAdrs.lstColumn[l].SysColumnName + "=N'" + EscapeSqlText(objAdrs.lstColumn[l].ActualValue) + "',");
                                                            }
                                                        }
                                                        // The trailing comma of the last static field is
                                                        // trimmed, as in the contact rows.
                                                        sAddr = sbTemp.ToString().Trim(',');
                                                        sbTemp.Clear();
                                                        sbTemp.Append(sAddr);
                                                        sbTemp.Append("\" ");
                                                        sbTemp.Append("ExtraTextFields=\"\" ");
                                                        sbTemp.Append("CCFields =\"\" ");
                                                        sbTemp.Append(" />");
                                                    }
                                                    sbTemp.Append("</Data>");
                                                    sAddr = sbTemp.ToString();
                                                }
                                            }
                                        }
                                    }
                                    #endregion
                                    #region "Notes"
                                    if (sNote != null && sNote != "")
                                    {
                                        xd1.LoadXml(sNote);
                                        // sNote is cleared before parsing, so a Notes element with
                                        // no Note children ends as an empty string rather than the
                                        // raw XML.
                                        sNote = "";
                                        System.Xml.XmlNodeList xnlNotes = xd1.SelectNodes("Notes/Note");
                                        if (xnlNotes != null && xnlNotes.Count > 0)
                                        {
                                            StringBuilder sbNotes = new StringBuilder();
                                            sbNotes.Append("<NotesXML>");
                                            foreach (System.Xml.XmlNode xnNote in xnlNotes)
                                            {
                                                sbNotes.Append("<Row ");
                                                sbNotes.Append("Action=\"NEW\" ");
                                                sbNotes.Append("NoteID=\"0\" ");
                                                // Each Note's text passes through GetValidXml before
                                                // being placed in the Note attribute.
                                                sbNotes.Append("Note=\"" + GetValidXml(xnNote.InnerText) + "\" ");
                                                sbNotes.Append(" />");
                                            }
                                            sbNotes.Append("</NotesXML>");
                                            sNote = sbNotes.ToString();
                                        }
                                    }
                                    #endregion
                                    #region"Assign"
                                    if (sAssignment != null && sAssignment != "")
                                    {
                                        xd1.LoadXml(sAssignment);
                                        // sAssignment is cleared first, so an Assign element with
                                        // no DimensionData children ends as an empty string.
                                        sAssignment = "";
                                        System.Xml.XmlNodeList xnlAssign = xd1.SelectNodes("Assign/DimensionData");
                                        if (xnlAssign != null && xnlAssign.Count > 0)
                                        {
                                            StringBuilder sbAssign = new StringBuilder();
                                            sbAssign.Append("<XML>");
                                            // nCostCenterId is set only when a Dimension child is
                                            // found, so a DimensionData without one reuses the id
                                            // found for the previous entry.
                                            int nCostCenterId = 0;
                                            foreach (System.Xml.XmlNode xnAssign in xnlAssign)
                                            {
                                                for (int j = 0; j < xnAssign.ChildNodes.Count; j++)
                                                {
                                                    if (xnAssign.ChildNodes[j].Name == "Dimension")
                                                    {
                                                        // The Dimension text is resolved through GetID with
                                                        // target 5, using the text as both code and name,
                                                        // and only the first Dimension child is used.
                                                        nCostCenterId = GetID(xnAssign.ChildNodes[j].InnerText, xnAssign.ChildNodes[j].InnerText, 5, nCompanyID, "");
                                                        break;
                                                    }
                                                }

                                                // Only ids above 1 produce assignment rows; an id of
                                                // 0 or 1 skips the whole DimensionData entry.
                                                if (nCostCenterId > 1)
                                                {
                                                    for (int j = 0; j < xnAssign.ChildNodes.Count; j++)
                                                    {
                                                        if (xnAssign.ChildNodes[j].Name == "Data")
                                                        {
                                                            // Each Data element is parsed on its own so that its
                                                            // Code and Name children can be read.
                                                            xd1.LoadXml(xnAssign.ChildNodes[j].OuterXml);
                                                            System.Xml.XmlNodeList xnlAssignData = xd1.SelectNodes(xnAssign.ChildNodes[j].Name);
                                                            if (xnlAssignData != null && xnlAssignData.Count > 0)
                                                            {
                                                                foreach (System.Xml.XmlNode xnAssignData in xnlAssignData)
                                                                {
                                                                    for (int l = 0; l < xnAssignData.ChildNodes.Count; l++)
                                                                    {
                                                                        if (xnAssignData.ChildNodes[l].Name == "Code")
                                                                        {
                                                                            sCode = xnAssignData.ChildNodes[l].InnerText;
                                                                        }
                                                                        else if (xnAssignData.ChildNodes[l].Name == "Name")
                                                                        {
                                                                            sName = xnAssignData.ChildNodes[l].InnerText;
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            // The node is looked up inside the dimension found
                                                            // above, and each Data element yields one Row
                                                            // pairing CostCenterId with NodeID.
                                                            sLookupID = GetID(sCode, sName, nCostCenterId, nCompanyID, "").ToString();
                                                            sCode = sName = "";
                                                            if (sLookupID != "")
                                                            {
                                                                sbAssign.Append("<Row ");
                                                                sbAssign.Append("CostCenterId=\"" + nCostCenterId + "\" ");
                                                                sbAssign.Append("NodeID=\"" + sLookupID + "\" ");
                                                                sbAssign.Append(" />");
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // The XML element is closed even when no rows were
                                            // written, leaving "<XML></XML>".
                                            sbAssign.Append("</XML>");
                                            sAssignment = sbAssign.ToString();
                                        }
                                    }
                                    #endregion

                                }

                                string sRetValue = string.Empty;
                                // oList carries the procedure values with no names, so the order
                                // in which they are added is what the call receives; keep each
                                // sequence intact when editing a branch.
                                ArrayList oList = new ArrayList();

                                if (nModuleID == 2)
                                {
                                    #region "Set Account Code"
                                    int nRetAccountID = 0;
                                    string sRetAccountGUID = "";
                                    // sGUId becomes the record GUID only when no account with this
                                    // code exists.
                                    string nGUID = Convert.ToString(Guid.NewGuid());
                                    string sGUId = nGUID.ToString();
                                    moduleX = GetTableName(nModuleID);
                                    // The account table name comes from GetTableName, and a match
                                    // on AccountCode switches the save to that existing account's
                                    // id and GUID.
                                    sSelectSql = "select AccountID,GUID from " + moduleX + " WITH(NOLOCK) where AccountCode='" + (objMst[0, "AccountCode"].ActualValue ?? "").Replace("'", "''") + "'";
                                    System.Data.DataSet dsAccountIDCheck = GetDataSet(sSelectSql, "AccountIDCheck");
                                    if (dsAccountIDCheck != null && dsAccountIDCheck.Tables.Count > 0)
                                    {
                                        if (dsAccountIDCheck.Tables[0].Rows.Count > 0)
                                        {
                                            nRetAccountID = Convert.ToInt32(dsAccountIDCheck.Tables[0].Rows[0]["AccountID"].ToString());
                                            sRetAccountGUID = Convert.ToString(dsAccountIDCheck.Tables[0].Rows[0]["GUID"].ToString());
                                        }
                                    }
                                    // An existing account's id wins; otherwise the AccountID
                                    // column is used, which the column loop set to "0" when empty.
                                    oList.Add((nRetAccountID == 0 ? Convert.ToInt64(objMst[0, "AccountID"].ActualValue) : nRetAccountID));
                                    oList.Add(objMst[0, "AccountCode"].ActualValue);
                                    oList.Add(objMst[0, "AccountName"].ActualValue);
                                    oList.Add(objMst[0, "AliasName"].ActualValue);
                                    // These Convert calls rely on the column loop having filled
                                    // empty numeric columns with a default or "0"; text left in
                                    // any of them throws here and is reported as "-1 - " plus the
                                    // message.
                                    oList.Add(Convert.ToInt32(objMst[0, "AccountTypeID"].ActualValue));
                                    oList.Add(Convert.ToInt32(objMst[0, "StatusID"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "AccountGroup"].ActualValue));
                                    oList.Add(Convert.ToBoolean(Convert.ToInt32(objMst[0, "IsGroup"].ActualValue)));
                                    oList.Add(Convert.ToInt32(objMst[0, "CreditDays"].ActualValue));
                                    oList.Add(Convert.ToDouble(objMst[0, "CreditLimit"].ActualValue));
                                    oList.Add(Convert.ToInt32(objMst[0, "DebitDays"].ActualValue));
                                    oList.Add(Convert.ToDouble(objMst[0, "DebitLimit"].ActualValue));
                                    oList.Add(Convert.ToInt32(objMst[0, "Currency"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "PurchaseAccount"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "SalesAccount"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "COGSAccountID"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "ClosingStockAccountID"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "PDCReceivableAccount"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "PDCPayableAccount"].ActualValue));
                                    oList.Add(Convert.ToBoolean(Convert.ToInt32(objMst[0, "IsBillwise"].ActualValue)));
                                    oList.Add(Convert.ToInt32(objMst[0, "PaymentTerms"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "LetterofCredit"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "TrustReceipt"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "TrustReceiptAccount"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "MarginAccount"].ActualValue));
                                    // A fresh GUID is generated on every call for this slot,
                                    // separate from the record GUID that follows.
                                    oList.Add(Convert.ToString(Guid.NewGuid()));
                                    oList.Add((nRetAccountID == 0 ? sGUId : sRetAccountGUID.ToString()));
                                    oList.Add("");
                                    oList.Add(sUser);
                                    oList.Add(sbAlpha.ToString());
                                    oList.Add(sbNumeric.ToString());
                                    oList.Add(sOptions);
                                    oList.Add(sContact);
                                    oList.Add(sContactCode);
                                    oList.Add(sNote);
                                    oList.Add(sAddr);
                                    oList.Add(sAssignment);
                                    oList.Add(nAccountID);
                                    oList.Add(nRoleID);
                                    oList.Add(nUserID);
                                    oList.Add(nServiceAction);
                                    oList.Add(nAccountTypeID);
                                    oList.Add(nAccountGroup);
                                    oList.Add(nPrefixLength);
                                    oList.Add(nCredit);
                                    oList.Add(nDebit);
                                    oList.Add(nAnchorTypeID);
                                    oList.Add(isSync);
                                    oList.Add(nDocAccountID);
                                    oList.Add(nCreditLimit);
                                    oList.Add(nDebitLimit);
                                    oList.Add(nPacking);
                                    oList.Add(sActionXml);
                                    oList.Add(nSegLength);
                                    oList.Add(tableName);
                                    oList.Add(fieldName);
                                    oList.Add(sSequenceNo);
                                    oList.Add(isIsIntegrationNode);
                                    oList.Add(Convert.ToInt64(objMst[0, "GroupSeqNoLength"].ActualValue));
                                    oList.Add(sDescription);
                                    oList.Add(isEmployee);
                                    // Set returns the message text and writes the procedure's
                                    // result into nRetVal, which picks the status prefix below.
                                    sRetValue = new MelnoTor._0.Models.General().Set(nCompanyID, oList, "spACC_SetAccount", out nRetVal);
                                    #endregion
                                }
                                else if (nModuleID == 3)
                                {
                                    #region "Set Product Code"
                                    // An existing product's id wins over the ProductID column,
                                    // which was set to "0" when empty.
                                    oList.Add((nProductID == 0 ? Convert.ToInt64(objMst[0, "ProductID"].ActualValue) : nProductID));
                                    oList.Add(objMst[0, "ProductCode"].ActualValue);
                                    oList.Add(objMst[0, "ProductName"].ActualValue);
                                    // An empty alias is replaced by the product name.
                                    oList.Add((string.IsNullOrEmpty(objMst[0, "AliasName"].ActualValue) ? objMst[0, "ProductName"].ActualValue : objMst[0, "AliasName"].ActualValue));
                                    oList.Add(Convert.ToInt32(objMst[0, "ProductTypeID"].ActualValue));
                                    oList.Add(Convert.ToInt32(objMst[0, "StatusID"].ActualValue));
                                    // A new product uses the unit id resolved from the UOMID
                                    // column, while an existing one uses nUOMID: either its stored
                                    // unit or -399 when it has several units.
                                    oList.Add((nProductID == 0 ? Convert.ToInt32(objMst[0, "UOMID"].ActualValue) : nUOMID));
                                    oList.Add(objMst[0, "BarcodeID"].ActualValue);
                                    oList.Add(objMst[0, "Description"].ActualValue);
                                    oList.Add(Convert.ToInt64(objMst[0, "ProductGroup"].ActualValue));
                                    oList.Add(Convert.ToBoolean(Convert.ToInt32(objMst[0, "IsGroup"].ActualValue)));
                                    oList.Add(sbAlpha.ToString());//alpha
                                    oList.Add(sbNumeric.ToString());//User defined Num
                                    oList.Add(sAddr);
                                    oList.Add(sContact);//pro contacts
                                    oList.Add(sNote);
                                    oList.Add(sProAttachments);
                                    oList.Add(sAddr);
                                    oList.Add(sAddr);
                                    oList.Add(sAddr);
                                    oList.Add(sAddr);
                                    oList.Add((sAddr != null) ? sAddr : "");
                                    oList.Add("");
                                    oList.Add(nAccountTypeID);
                                    oList.Add(sAddr);
                                    oList.Add(sAddr);
                                    oList.Add(sAddr);
                                    oList.Add(isIsIntegrationNode);
                                    oList.Add(sAddr);
                                    oList.Add(sAssignment);
                                    oList.Add(sAddr);
                                    // The multi-unit XML is sent only when the product has more
                                    // than one unit row; otherwise the address string fills this
                                    // slot.
                                    if (sbProUOMXML.ToString() != "")
                                    {
                                        oList.Add(sbProUOMXML.ToString());//base Unit XML
                                    }
                                    else
                                    {
                                        oList.Add(sAddr);
                                    }
                                    if (sbUOM.ToString() != "")
                                    {
                                        oList.Add(sbUOM.ToString());//unit XML
                                    }
                                    else
                                    {
                                        oList.Add(sAddr);
                                    }
                                    oList.Add(sActionXml);
                                    oList.Add(nSegLength);
                                    oList.Add(isEmployee);
                                    // The static-field list is trimmed of its trailing comma only
                                    // here, in the product branch.
                                    oList.Add(sbMst.ToString().TrimEnd(','));//StaticFields
                                    oList.Add(sAddr);
                                    oList.Add(fieldName);
                                    oList.Add(sSequenceNo);
                                    oList.Add(isSync);
                                    oList.Add(Guid.NewGuid().ToString());
                                    // An existing product keeps its stored GUID, while a new one
                                    // gets a generated GUID.
                                    oList.Add((nProductID == 0 ? Guid.NewGuid().ToString() : sProGUID));
                                    oList.Add(sUser);
                                    oList.Add(nAccountID);
                                    oList.Add(nRoleID);
                                    oList.Add(nUserID);
                                    oList.Add(nServiceAction);
                                    sRetValue = new MelnoTor._0.Models.General().Set(nCompanyID, oList, "spINV_SetProduct", out nRetVal);
                                    #endregion
                                }
                                else if (nModuleID == 7)
                                {
                                    #region "Set User"
                                    // The user branch always passes 0 as its first value, whatever
                                    // the request contains.
                                    oList.Add(0);
                                    oList.Add(Convert.ToInt32(objMst[0, "RoleID"].ActualValue));
                                    oList.Add(objMst[0, "UserName"].ActualValue);
                                    oList.Add(objMst[0, "Password"].ActualValue);
                                    oList.Add(Convert.ToInt32(objMst[0, "StatusID"].ActualValue));
                                    oList.Add(nServiceAction);
                                    // sbMst is passed here with its trailing comma still in place.
                                    oList.Add(sbMst.ToString());
                                    oList.Add(nCompanyID);
                                    oList.Add(sContact);
                                    oList.Add(sNote);
                                    oList.Add(sAddr);
                                    oList.Add(1);
                                    oList.Add(tableName);
                                    oList.Add(sContactCode);
                                    oList.Add(fieldName);
                                    oList.Add(sSequenceNo);
                                    oList.Add(nAccountTypeID);
                                    oList.Add(nAccountGroup);
                                    oList.Add(Guid.NewGuid().ToString());
                                    oList.Add(Guid.NewGuid().ToString());
                                    oList.Add(sUser);
                                    oList.Add(nUserID);
                                    oList.Add(nRoleID);
                                    oList.Add(nServiceAction);
                                    sRetValue = new MelnoTor._0.Models.General().Set(nCompanyID, oList, "spADM_SetUser", out nRetVal);
                                    #endregion
                                }
                                else if (nModuleID >= 50000 && nModuleID <= 50050)
                                {
                                    #region "Other-Set"
                                    // The other-dimension branch runs only for module ids 50000
                                    // through 50050; above 50050 no procedure is called, so the
                                    // reply reports the unchanged nRetVal.
                                    int nNodeID = 0;
                                    string sNodeGUID = "";
                                    moduleX = GetTableName(nModuleID);
                                    // The dimension table is found by module id, and an existing
                                    // node with the same Code supplies the id and GUID.
                                    sSelectSql = "select NodeID,GUID from " + moduleX + " WITH(NOLOCK) where Code='" + (objMst[0, "Code"].ActualValue ?? "").Replace("'", "''") + "'";
                                    System.Data.DataSet dsCostCenterNodeIDCheck = GetDataSet(sSelectSql, "CostCenterNodeIDCheck");
                                    if (dsCostCenterNodeIDCheck != null && dsCostCenterNodeIDCheck.Tables.Count > 0)
                                    {
                                        if (dsCostCenterNodeIDCheck.Tables[0].Rows.Count > 0)
                                        {
                                            nNodeID = Convert.ToInt32(dsCostCenterNodeIDCheck.Tables[0].Rows[0]["NodeID"].ToString());
                                            sNodeGUID = Convert.ToString(dsCostCenterNodeIDCheck.Tables[0].Rows[0]["GUID"].ToString());
                                        }
                                    }
                                    // With no existing node, the NodeID element read from the
                                    // request is used, and it stays 0 when that element was
                                    // absent.
                                    oList.Add((nNodeID == 0 ? nLogLocationNodeID : nNodeID));
                                    // IsGroup is passed twice: once as the column value converted
                                    // to a number, and once as the bool read from the IsGroup
                                    // element.
                                    oList.Add(Convert.ToInt64(objMst[0, "IsGroup"].ActualValue));
                                    oList.Add(isIsGroup);
                                    oList.Add(objMst[0, "Code"].ActualValue);
                                    oList.Add(objMst[0, "Name"].ActualValue);
                                    oList.Add(objMst[0, "AliasName"].ActualValue);
                                    oList.Add(Convert.ToInt64(objMst[0, "PurchaseAccount"].ActualValue));
                                    oList.Add(Convert.ToInt64(objMst[0, "SalesAccount"].ActualValue));
                                    oList.Add(Convert.ToDouble(objMst[0, "CreditLimit"].ActualValue));
                                    oList.Add(Convert.ToInt32(objMst[0, "CreditDays"].ActualValue));
                                    oList.Add(Convert.ToDouble(objMst[0, "DebitLimit"].ActualValue));
                                    oList.Add(Convert.ToInt32(objMst[0, "DebitDays"].ActualValue));
                                    oList.Add(Convert.ToInt32(objMst[0, "StatusID"].ActualValue));
                                    oList.Add(sbAlpha.ToString());
                                    oList.Add(sbNumeric.ToString());
                                    oList.Add(sContact);
                                    oList.Add(sAddr);
                                    oList.Add(sContactCode);
                                    oList.Add(sNote);
                                    oList.Add(sOptions);
                                    oList.Add(sAssignment);
                                    oList.Add(nModuleID);
                                    oList.Add(Guid.NewGuid().ToString());
                                    // A new node gets a generated GUID, while an existing node
                                    // keeps its stored one.
                                    oList.Add((sNodeGUID == "") ? Guid.NewGuid().ToString() : sNodeGUID);
                                    oList.Add(sUser);
                                    oList.Add(nAccountID);
                                    oList.Add(nRoleID);
                                    oList.Add(nUserID);
                                    oList.Add(nServiceAction);
                                    oList.Add(sActionXml);
                                    oList.Add(nSegLength);
                                    oList.Add(Convert.ToInt64(objMst[0, "GroupSeqNoLength"].ActualValue));
                                    oList.Add(tableName);
                                    oList.Add(sDescription);
                                    oList.Add(fieldName);
                                    oList.Add(sSequenceNo);
                                    oList.Add(isEmployee);
                                    oList.Add(isSync);
                                    sRetValue = new MelnoTor._0.Models.General().Set(nCompanyID, oList, "spCOM_SetCostCenter", out nRetVal);
                                    #endregion
                                }

                                // Any positive nRetVal counts as success; if no procedure ran it
                                // keeps its starting -1, or an ErrorNumber from a tab-item
                                // definition, giving "0 - " followed by an empty message.
                                if (nRetVal > 0)
                                {
                                    nResult.Append("1 - " + sRetValue);
                                }
                                else
                                {
                                    nResult.Append("0 - " + sRetValue);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A root element not named SetCostCenter gets this fixed message.
                    nResult.Append("-1 - Please check the request");
                }
            }
            catch (Exception ex)
            {
                // When DetailMessage is true the reply holds only the stack trace, with no "-1 - "
                // prefix; otherwise it holds the prefix and the exception message.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["DetailMessage"]))
                {
                    nResult.Append(ex.StackTrace);
                }
                else
                {
                    nResult.Append("-1 - " + ex.Message);
                }
            }
            // Text already appended before an exception, such as authentication output, stays
            // ahead of the error in the final reply.
            nResult.Append("</SetCostCenter>");
            nListresult = nResult.ToString();
            result.Add("msg", nListresult);
            list.Add(result);
            // Success and failure both return 201 Created; the outcome is carried only by the msg
            // text.
            return this.Request.CreateResponse(HttpStatusCode.Created, list);
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling each single quote, so "O'Neil"
        /// becomes "O''Neil" and null becomes an empty string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        private static string FormatSqlValue(string value)
        {
            decimal number;
            // Text that parses as a decimal under invariant culture is returned trimmed and
            // unquoted, so " 12.50 " gives 12.50 and "1e3" is kept as 1e3; thousands separators
            // are not allowed, so "1,000" fails the parse.
            if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return value.Trim();
            // Everything else, null included, is escaped and wrapped in single quotes, so null
            // becomes '' and "N/A" becomes 'N/A'.
            return "'" + EscapeSqlText(value) + "'";
        }
    }
}
