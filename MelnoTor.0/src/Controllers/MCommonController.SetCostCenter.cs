/*
 * Handles a POST request that carries an XML document, reads one SetCostCenter element, and saves
 * a single account, product, user or dimension record. The record type comes from the CostCenterID
 * value, and each type is saved through its own stored procedure called via General().Set. The
 * request's fields are copied onto a DimDefinition1 built from the screen definition returned by
 * spCOM_GetCostCenterScreenDetails. Display names are then turned into IDs through DataView
 * filters, GetID and the definition's default values. Contact, address, note and group-assignment
 * tab items are rewritten into the XML strings the save procedures take as parameters. Every
 * outcome, including errors, is collected in one StringBuilder and returned as a single msg entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.Http;
using MelnoTor._0.Common;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Configuration;
using MelnoTor._0.Models;
using General = MelnoTor._0.Models.General;
using System.Text;
using System.Xml;
using System.Net.Mail;
using PACT.COMMON;
using System.Net.Http.Headers;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using PACT.VIEWMODEL.Base;
using PACT.VIEWMODEL.Reports;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// The response is always HTTP 201 Created, on success and on failure alike. Callers must
        /// read the msg text to learn the outcome. It starts with "1 - " when the save procedure
        /// reports a positive return value, "0 - " otherwise, and "-1 - " for a malformed request
        /// or a caught exception. All of it is wrapped in a SetCostCenter element.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetCostCenter([FromBody] SaveCC sRequest)
        {
            // The response body is a list holding exactly one dictionary, keyed "msg". Both return
            // statements in the method build it this way.
            List<Dictionary<string, string>> dic = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicResponse = new Dictionary<string, string>();
            // Accumulates every message for the caller in order: the authentication text (if any),
            // then the save result or the error. It is wrapped between the opening tag added next
            // and the closing tag added after the try/catch.
            StringBuilder result = new StringBuilder();
            string response = "";

            // The opening tag is appended before the try block and the closing tag after the catch
            // block. This means an exception still produces a well-formed SetCostCenter element.
            // Only the early return for invalid credentials skips both tags.
            result.Append("<SetCostCenter>");
            try
            {
                // If the body could not be bound and sRequest is null, this dereference throws.
                // The catch block then reports the exception message (or stack trace) inside the
                // response.
                string sRequestXml = sRequest.ccRequest;
                // The raw ccRequest text goes through GetRequest before parsing, so LoadXml below
                // sees GetRequest's output, not the posted string.
                sRequestXml = GetRequest(sRequestXml);
                XmlDocument xRequest = new XmlDocument();
                // Malformed XML makes LoadXml throw. That is caught below and reported as "-1 - "
                // followed by the parser message.
                xRequest.LoadXml(sRequestXml);

                //get node
                XmlNodeList xnodeCostCenterList = xRequest.SelectNodes("SetCostCenter");
                // SelectNodes("SetCostCenter") matches only a root element with that exact name.
                // Any other root yields an empty list and the "-1 - Please check the request"
                // reply.
                if (xnodeCostCenterList != null && xnodeCostCenterList.Count > 0)
                {
                    #region Assign Parameters

                    int iCostCenterID = 0;
                    int CompanyIndex = 0;
                    string sCostCenter = "";
                    string User = "";
                    string sTabItems = "";
                    string sPass = "";
                    // Convert.ToBoolean on a missing appSettings entry (null) returns false. So
                    // authentication is skipped unless isAuthentic is present and set to true.
                    bool isAuthentic = Convert.ToBoolean(ConfigurationManager.AppSettings["isAuthentic"]);
                    string Key = "";
                    string Attachments = "";

                    // Every direct child of SetCostCenter is matched by exact, case-sensitive
                    // element name; unknown elements are ignored. If an element repeats, the later
                    // one overwrites the earlier value.
                    foreach (XmlNode xnode in xnodeCostCenterList)
                    {
                        for (int iNode = 0; iNode < xnode.ChildNodes.Count; iNode++)
                        {
                            // CostCenter is kept as raw OuterXml and parsed again later, once the
                            // field definitions for the chosen cost center have been loaded.
                            if (xnode.ChildNodes[iNode].Name == "CostCenter")
                            {
                                //take all Cost center definitions values
                                sCostCenter = xnode.ChildNodes[iNode].OuterXml;
                            }
                            else if (xnode.ChildNodes[iNode].Name == "Owner")
                            {
                                User = xnode.ChildNodes[iNode].InnerText;
                            }
                            else if (xnode.ChildNodes[iNode].Name == "Password")
                            {
                                sPass = xnode.ChildNodes[iNode].InnerText;
                            }
                            else if (xnode.ChildNodes[iNode].Name == "CostCenterID")
                            {
                                //take CC ID
                                iCostCenterID = Convert.ToInt32(xnode.ChildNodes[iNode].InnerText);
                            }
                            else if (xnode.ChildNodes[iNode].Name == "CompanyIndex")
                            {
                                // CompanyIndex and CompanyID both write the same variable.
                                // Whichever of the two comes later in the request decides the
                                // company used for every query below.
                                CompanyIndex = Convert.ToInt32(xnode.ChildNodes[iNode].InnerText);
                            }

                            else if (xnode.ChildNodes[iNode].Name == "TabItems")
                            {
                                // TabItems is kept whole and is only parsed in the Tabs region,
                                // after the main fields have been resolved.
                                sTabItems = xnode.ChildNodes[iNode].OuterXml;

                            }
                            else if (xnode.ChildNodes[iNode].Name == "Key")
                            {
                                Key = xnode.ChildNodes[iNode].InnerText;
                            }
                            else if (xnode.ChildNodes[iNode].Name == "Attachments")
                            {
                                // Attachments is a comma-separated list of file paths. It is used
                                // only when CostCenterID is 3, in the attachments region of the
                                // product branch.
                                Attachments = Convert.ToString(xnode.ChildNodes[iNode].InnerText);

                            }
                            else if (xnode.ChildNodes[iNode].Name == "CompanyID")
                            {
                                CompanyIndex = Convert.ToInt32(xnode.ChildNodes[iNode].InnerText);
                            }

                        }
                    }
                    // These shared session values are written before authentication and before any
                    // database call that follows. The user and language values are fixed at 1 no
                    // matter who signs in.
                    SessionManager.CompanyIndex = CompanyIndex;
                    SessionManager.UserID = 1;
                    SessionManager.LanguageID = 1;
                    #endregion Assign Parameters

                    //user authentication if set in web.config
                    if (isAuthentic)
                    {
                        // UserAuthentication returns a text result. Only a result containing
                        // "Invalid Credentials" stops the request; any other text is appended to
                        // the reply and processing goes on.
                        string sValidation = UserAuthentication(User, sPass, false);
                        if (sValidation.Contains("Invalid Credentials"))
                        {
                            // This early reply wraps the message in a SetDocument element and
                            // never reaches the closing SetCostCenter tag. It still returns 201
                            // Created.
                            dicResponse.Add("msg", "<SetDocument>" + sValidation + "</SetDocument>");
                            dic.Add(dicResponse);
                            return Request.CreateResponse(HttpStatusCode.Created, dic);
                        }
                        else
                        {
                            // A successful validation message becomes the first part of the reply,
                            // ahead of the save result.
                            result.Append(sValidation);
                        }
                    }

                    string webuser = "";
                    // The comparison is case-insensitive through ToUpper. For example, "admin" or
                    // "Admin" is looked up in ADM_UserRoleMap as ServiceUser, while any other
                    // owner name is looked up as given.
                    if (User.ToUpper() == "ADMIN")
                    {
                        webuser = "ServiceUser";
                    }
                    else
                    {
                        webuser = User;
                    }
                    // Single quotes in the user name are doubled before the name is embedded in
                    // the SQL literal. For example, it's becomes it''s.
                    DataSet dsUserID = new General().ExecuteQuery(" select * from ADM_UserRoleMap with(nolock) where username='" + webuser.Replace("'", "''") + "'", CompanyIndex);

                    // Only the table count is checked here. If the role map returns a table with
                    // no rows, Rows[0] below throws, and the catch block reports it as "-1 - "
                    // with the exception message.
                    if (dsUserID != null && dsUserID.Tables.Count > 0)
                    {
                        int RoleID = 1;
                        int UserID = 1;
                        int LangID = 1;

                        // Starts at -1 so that a cost center with no matching save branch ends
                        // with "0 - " and an empty result string. Only General().Set or an error
                        // row can change it.
                        long iReturnValue = -1;
                        // UserID and RoleID come from the mapped user's row and replace the
                        // defaults of 1. LangID stays 1 and is passed to every later call.
                        UserID = Convert.ToInt32(dsUserID.Tables[0].Rows[0]["UserID"]);
                        RoleID = Convert.ToInt32(dsUserID.Tables[0].Rows[0]["RoleID"]);
                    
                    #region Get Details of Dimension
                    // These are the positional arguments for spCOM_GetCostCenterScreenDetails, in
                    // order: the cost center ID from the request, the mapped user ID and the
                    // language ID. The same pattern is repeated for contacts and addresses with a
                    // different first value.
                    ArrayList CDList = new ArrayList();
                    CDList.Add(iCostCenterID);
                    CDList.Add(UserID);
                    CDList.Add(LangID);

                    DataSet dsCC = new General().GetDetails(CompanyIndex, CDList, "spCOM_GetCostCenterScreenDetails");
                    if (dsCC != null && dsCC.Tables.Count > 0)
                    {
                        // A single result table is treated as an error row. Its ErrorNumber
                        // becomes iReturnValue and nothing further is appended, so the reply holds
                        // only the tags and any authentication text.
                        if (dsCC.Tables.Count == 1)
                        {
                            iReturnValue = Convert.ToInt32(dsCC.Tables[0].Rows[0]["ErrorNumber"]);
                        }
                        else
                        {
                            // These locals keep their initial zero, false or empty values for the
                            // rest of the method. They are passed as-is into the Set parameter
                            // lists below, where their position in the list matters.
                            int emailcol = 0;
                            int phonecol = 0;
                            int faxcol = 0;
                            int contactnamecol = 0;
                            int designationcol = 0;
                            int citycol = 0;
                            int state = 0;
                            int country = 0;
                            int zipcol = 0;
                            int productid = 0;
                            float PreDays = 0;
                            float Length1 = 0;
                            float Width1 = 0;
                            bool isbillwise = false;
                            bool isinventory = false;
                            bool isbom = false;
                            bool ismultiuom = false;
                            string ProductSize = "";
                            string ProductColor = "";
                            string AccountersID = "";

                            //xml
                            string sKeyVaue = "";
                            string sFileNames = "";
                            string sContactFields = "";

                            string sAddress = "";
                            string sContact = "";
                            string sNote = "";
                            string sExtraFields = "";
                            string Groups = "";

                            // Table 0 of the screen details holds the column definitions. The
                            // later tables are read by index as lookup lists: 3 for statuses, 4
                            // for types and 6 for valuations or currencies.
                            DataTable dtCCDef = null;
                            if (dsCC.Tables.Count > 0 && dsCC.Tables[0] != null)
                            {
                                dtCCDef = dsCC.Tables[0];
                            }

                            // objCCDef holds one entry per defined column. Each entry's
                            // ActualValue collects the value to save, starting from the request
                            // and then adjusted by lookups and defaults. The indexer by element
                            // name returns null for names that are not defined columns.
                            DimDefinition1 objCCDef = new DimDefinition1(dtCCDef);

                            #region 11.1. XML
                            // The saved CostCenter fragment is reparsed on its own. Its direct
                            // children are matched against column names rather than against fixed
                            // element names.
                            XmlDocument xRequest1 = new XmlDocument();
                            xRequest1.LoadXml(sCostCenter);
                            XmlNodeList xnodeList = xRequest1.SelectNodes("CostCenter");
                            // sNodeid receives the GetID result for each list-box lookup and is
                            // reused for every such lookup in this method.
                            string sNodeid = "";

                            string lname = "";
                            string lcode = "";

                             string sMenuID = "";

                            if (xnodeList != null && xnodeList.Count > 0)
                            {
                                foreach (XmlNode nodeChild in xnodeList)
                                {
                                    for (int i = 0; i < nodeChild.ChildNodes.Count; i++)
                                    {
                                        // For dimensions above 50000, the NodeID element is
                                        // consumed here as productid. That value becomes the node
                                        // ID sent to spCOM_SetCostCenter when no node with the
                                        // same Code already exists.
                                        if (iCostCenterID > 50000 && nodeChild.ChildNodes[i].Name == "NodeID")
                                        {
                                            productid = Convert.ToInt32(nodeChild.ChildNodes[i].InnerText);
                                        }
                                        else if (iCostCenterID > 50000 && nodeChild.ChildNodes[i].Name == "IsGroup")
                                        {
                                            // The text is converted to a 16-bit integer and then
                                            // to a boolean. "0" gives false, any other number
                                            // gives true, and non-numeric text throws. Because
                                            // this branch catches IsGroup, that element is not
                                            // copied into the IsGroup column.
                                            isinventory = Convert.ToBoolean(Convert.ToInt16(nodeChild.ChildNodes[i].InnerText));
                                        }
                                        else if (objCCDef[nodeChild.ChildNodes[i].Name] != null && (objCCDef[nodeChild.ChildNodes[i].Name].UserColumnType.ToUpper() == "LISTBOX"))
                                        {
                                            // A BIT-typed list box takes the element text
                                            // directly. Other list boxes go through the Code/Name
                                            // lookup below.
                                            if (objCCDef[nodeChild.ChildNodes[i].Name].ColumnDataType.ToUpper() != "BIT")
                                            {

                                                #region get list details
                                                // Reloading the shared document with just this
                                                // element lets SelectNodes find it by its own name
                                                // as the root. Only the last Code and last Name
                                                // child found are kept.
                                                xRequest1.LoadXml(nodeChild.ChildNodes[i].OuterXml);
                                                XmlNodeList nodeListExField = xRequest1.SelectNodes(nodeChild.ChildNodes[i].Name);
                                                if (nodeListExField != null && nodeListExField.Count > 0)
                                                {
                                                    foreach (XmlNode node1 in nodeListExField)
                                                    {
                                                        for (int ii = 0; ii < node1.ChildNodes.Count; ii++)
                                                        {
                                                            if (node1.ChildNodes[ii].Name == "Code")
                                                            {
                                                                lcode = node1.ChildNodes[ii].InnerText;
                                                            }
                                                            else if (node1.ChildNodes[ii].Name == "Name")
                                                            {
                                                                lname = node1.ChildNodes[ii].InnerText;
                                                            }
                                                        }
                                                    }
                                                }

                                                // GetID resolves the code/name pair inside the cost
                                                // center named by the column's CostCenterID. Its
                                                // integer result is turned into text and stored as
                                                // the column's ActualValue.
                                                sNodeid = GetID(lcode, lname, Convert.ToInt32(objCCDef[nodeChild.ChildNodes[i].Name].CostCenterID), CompanyIndex, "").ToString();
                                                // Both are cleared so the next list-box element
                                                // cannot reuse this element's code or name.
                                                lcode = lname = "";
                                                #endregion get list details
                                                if (sNodeid != "")
                                                {
                                                    objCCDef[nodeChild.ChildNodes[i].Name].ActualValue = sNodeid;
                                                }
                                            }
                                            else if (nodeChild.ChildNodes[i].InnerText != "")
                                            {
                                                objCCDef[nodeChild.ChildNodes[i].Name].ActualValue = nodeChild.ChildNodes[i].InnerText;
                                            }
                                        }
                                        else
                                        {
                                            // Any other element sets its column only if it has
                                            // text and its name matches a defined column. Empty
                                            // elements leave the column for the defaults below,
                                            // and unknown names are dropped.
                                            if (nodeChild.ChildNodes[i].InnerText != "" && objCCDef[nodeChild.ChildNodes[i].Name] != null)
                                            {
                                                objCCDef[nodeChild.ChildNodes[i].Name].ActualValue = nodeChild.ChildNodes[i].InnerText;
                                            }

                                        }
                                    }
                                }
                            }


                            #endregion XML

                            #region 11.2 Condition


                            // iProductID stays 0 when no product with this code exists, which
                            // makes the product branch treat the save as new. iUOMID starts at 1
                            // and is replaced from the existing product's data.
                            int iProductID = 0, iUOMID = 1;
                            string pguid = "";
                            string sAttachmentsXml = "";
                            StringBuilder sUOM = new StringBuilder();
                            StringBuilder UOMID = new StringBuilder();
                            if (iCostCenterID == 3)
                            {
                                // Existing products are found by ProductCode, with quotes doubled.
                                // A null ActualValue is treated as an empty code.
                                string sProductID = " select ProductID,GUID,UOMID,isnull(BarcodeID,'') Barcode from INV_Product WITH(NOLOCK) where ProductCode='" + (objCCDef[0, "ProductCode"].ActualValue ?? "").Replace("'", "''") + "'";
                                DataSet dsProductID = GetDataSet(sProductID, "ProductCheck");
                                if (dsProductID != null && dsProductID.Tables.Count > 0 && dsProductID.Tables[0].Rows.Count > 0)
                                {
                                    iProductID = Convert.ToInt32(dsProductID.Tables[0].Rows[0]["ProductID"].ToString());
                                    pguid = Convert.ToString(dsProductID.Tables[0].Rows[0]["GUID"].ToString());

                                    // The query returns UOM 2 when the product has more than one
                                    // com_uom row and 1 otherwise. That decides whether the unit
                                    // list is rebuilt below.
                                    sProductID = "if((select count(*) from com_uom with(nolock) where productid=" + iProductID + ")>1)  " +
                                                           " begin   " +
                                                           " select 2 as UOM " +
                                                           " end  " +
                                                           " else " +
                                                           " begin " +
                                                           "  select 1 as UOM " +
                                                           " end";

                                    DataSet dsUOM = GetDataSet(sProductID, "UOMCheck");
                                    if (dsUOM != null && dsUOM.Tables.Count > 0 && dsUOM.Tables[0].Rows.Count > 0)
                                    {
                                        if (dsUOM.Tables[0].Rows[0]["UOM"].ToString() == "2")
                                        {
                                            // With several units, iUOMID is set to -399, and both
                                            // unit XML strings are built from the product's
                                            // com_uom rows.
                                            iUOMID = -399;
                                            sProductID = "select * from com_uom with(nolock) where productid=" + iProductID + "  ";

                                            DataSet dsPrdtUOM = GetDataSet(sProductID, "ProductUOM");

                                            if (dsPrdtUOM != null && dsPrdtUOM.Tables.Count > 0 && dsPrdtUOM.Tables[0].Rows.Count > 0)
                                            {
                                                // sUOM gets one Row per com_uom row, each marked
                                                // Action UPDATE. Conversion is fixed at "1", and the
                                                // table's Conversion value goes into ConversionUnit.
                                                sUOM.Append("<Data>");
                                                for (int j = 0; j < dsPrdtUOM.Tables[0].Rows.Count; j++)
                                                {
                                                    sUOM.Append("<Row ");
                                                    sUOM.Append("UnitName=\"" + dsPrdtUOM.Tables[0].Rows[j]["UnitName"].ToString() + "\" ");
                                                    sUOM.Append("UnitiD=\"" + dsPrdtUOM.Tables[0].Rows[j]["UOMID"].ToString() + "\" ");
                                                    sUOM.Append("Action=\"UPDATE\" ");
                                                    sUOM.Append("BaseID=\"" + dsPrdtUOM.Tables[0].Rows[j]["BaseID"].ToString() + "\" ");
                                                    sUOM.Append("BaseName=\"" + dsPrdtUOM.Tables[0].Rows[j]["BaseName"].ToString() + "\" ");
                                                    sUOM.Append("Conversion=\"1\" ");
                                                    sUOM.Append("ConversionUnit=\"" + dsPrdtUOM.Tables[0].Rows[j]["Conversion"].ToString() + "\" ");
                                                    sUOM.Append("/>");
                                                }
                                                sUOM.Append("</Data>");

                                                // UOMID holds a single row taken from the first
                                                // com_uom row's base unit.
                                                UOMID.Append("<Data>");
                                                UOMID.Append("<Row ");
                                                UOMID.Append("BaseID=\"" + dsPrdtUOM.Tables[0].Rows[0]["BaseID"].ToString() + "\" ");
                                                UOMID.Append("BaseName=\"" + dsPrdtUOM.Tables[0].Rows[0]["BaseName"].ToString() + "\" ");
                                                UOMID.Append("Conversion=\"1\" ");

                                                UOMID.Append("/>");
                                                UOMID.Append("</Data>");
                                            }
                                        }
                                        else
                                        {
                                            // A product with a single unit keeps the UOMID stored
                                            // on its INV_Product row.
                                            iUOMID = Convert.ToInt32(dsProductID.Tables[0].Rows[0]["UOMID"].ToString());
                                        }
                                    }
                                    else
                                    {
                                        // If the UOM check returns nothing, the product's stored
                                        // UOMID is also used.
                                        iUOMID = Convert.ToInt32(dsProductID.Tables[0].Rows[0]["UOMID"].ToString());
                                    }
                                }

                                #region Attachments Infromation

                                string strPath = "";
                                string guid = "";
                                string FName = "";
                                string Extension = "";

                                bool isImageExists = false;

                                // Attachments are processed only here, inside the product branch.
                                // For other cost centers the Attachments element has no effect.
                                if (!string.IsNullOrEmpty(Attachments))
                                {
                                    string[] separatingStrings = Attachments.Split(',');
                                    if (separatingStrings.Length != 0)
                                    {
                                        for (int i = 0; i < separatingStrings.Length; i++)
                                        {
                                            FName = Extension = "";
                                            // The file name is the part after the last slash, and
                                            // the extension is the part after the first dot. For
                                            // example, "img/photo.jpg" gives FName "photo.jpg" and
                                            // Extension "jpg", while "a.b.png" gives Extension
                                            // "b".
                                            string[] words1 = separatingStrings[i].Split('/');
                                            if (words1.Length != 0)
                                            {
                                                FName = words1[words1.Length - 1];
                                            }
                                            string[] words2 = FName.Split('.');
                                            if (words2.Length > 1)
                                            {
                                                Extension = words2[1];
                                            }
                                            #region Form the Product Image XML

                                            // Only an existing product is checked for a file
                                            // already stored under the same ActualFileName. A new
                                            // product treats every listed file as new.
                                            if (iProductID > 0)
                                            {
                                                isImageExists = false;
                                                sProductID = " select FileID from COM_Files WITH(NOLOCK) where FeatureID=3 AND FeaturePK=" + iProductID + " and ActualFileName='" + separatingStrings[i].Replace("'", "''") + "'";
                                                DataSet dsFName = GetDataSet(sProductID, "ProductImageCheck");
                                                if (dsFName != null && dsFName.Tables.Count > 0 && dsFName.Tables[0].Rows.Count > 0)
                                                {
                                                    isImageExists = true;
                                                }
                                            }
                                            if (!isImageExists)
                                            {
                                                // Whatever GetImageFileName returns is cut at its
                                                // first dot. A result of "-1" or empty skips the
                                                // file.
                                                guid = GetImageFileName(CompanyIndex, separatingStrings[i]);
                                                guid = guid.Split('.')[0];
                                                if (guid != "-1" && guid != "")
                                                {
                                                    // The default-image flag follows the position in the
                                                    // Attachments list, not the first row actually
                                                    // written. If the first file already exists or is
                                                    // skipped, no written row gets IsDefaultImage 1.
                                                    if (i == 0)
                                                    {
                                                        // FilePath is the CCFileUploadsPath setting joined
                                                        // with the path as given. If that setting is
                                                        // missing, ToString throws and the catch block
                                                        // reports it.
                                                        strPath += "<Row Action='NEW' AttachmentID='0'  FilePath ='" + ConfigurationManager.AppSettings["CCFileUploadsPath"].ToString() + separatingStrings[i] + "' ActualFileName ='" + separatingStrings[i] + "' FileExtension ='" + Extension + "' FileDescription ='" + separatingStrings[i] + "' IsProductImage='True' IsDefaultImage = '1' AllowInPrint = '0' GUID = '" + guid + "' LocationID ='0'  DivisionID = '0' />";
                                                    }
                                                    else
                                                    {
                                                        strPath += "<Row Action='NEW' AttachmentID='0'  FilePath ='" + ConfigurationManager.AppSettings["CCFileUploadsPath"].ToString() + separatingStrings[i] + "' ActualFileName ='" + separatingStrings[i] + "' FileExtension ='" + Extension + "' FileDescription ='" + separatingStrings[i] + "' IsProductImage='True' IsDefaultImage = '0' AllowInPrint = '0' GUID = '" + guid + "' LocationID ='0'  DivisionID = '0' />";
                                                    }
                                                }
                                            }
                                            #endregion
                                        }
                                    }
                                }
                                #endregion

                                // Attachment rows are wrapped only when at least one was produced.
                                // Otherwise sAttachmentsXml stays empty.
                                if (strPath != "")
                                {
                                    sAttachmentsXml = "<AttachmentsXML>";
                                    sAttachmentsXml += strPath;
                                    sAttachmentsXml += "</AttachmentsXML>";
                                }

                            }
                            #endregion 11.2 Condition

                            #region 11.3 Condition
                            string pCodeName = "";
                            DataView dView = null;

                            #region Segment Values
                            // SegmentValues collects product or user field assignments.
                            // Alpsegmentvalues collects Alpha columns, and segmentvalues collects
                            // CCNID columns. Each entry has the form Column=value followed by a
                            // comma.
                            StringBuilder SegmentValues = new StringBuilder();
                            StringBuilder Alpsegmentvalues = new StringBuilder();
                            StringBuilder segmentvalues = new StringBuilder();
                            #endregion Segment Values

                            // For each column, the steps run in this order: cost-center-specific
                            // conversions, the StatusID and Currency lookups, the generic default,
                            // and finally the fragment building. Because the fragments are built
                            // last, they always contain the final value.
                            for (int i = 0; i < objCCDef.lstColumn.Count; i++)
                            {
                                ///set the default values
                                if (iCostCenterID == 2)
                                {
                                    if (objCCDef.lstColumn[i].SysColumnName == "AccountID")
                                    {
                                        // An empty AccountID becomes "0". The account branch later
                                        // uses this value only when no existing account matches
                                        // the AccountCode.
                                        if (objCCDef.lstColumn[i].ActualValue == "")
                                        {
                                            objCCDef.lstColumn[i].ActualValue = "0";
                                        }
                                    }
                                    else if (objCCDef.lstColumn[i].SysColumnName == "AccountTypeID")
                                    {
                                        // Account types are matched by name in table 4, and the
                                        // text is replaced with the AccountTypeID. This runs only
                                        // when table 4 exists and has rows; otherwise the value
                                        // stays as sent.
                                        if (dsCC.Tables.Count > 4 && dsCC.Tables[4].Rows.Count > 0)
                                        {
                                            dView = dsCC.Tables[4].DefaultView;
                                            dView.RowFilter = "AccountType='" + objCCDef.lstColumn[i].ActualValue + "'";
                                            if (dView != null && dView.Count > 0)
                                            {
                                                objCCDef.lstColumn[i].ActualValue = dView[0].Row["AccountTypeID"].ToString();
                                                // Account type IDs 6 and 7 force the IsBillwise
                                                // column to "1", whatever the request said.
                                                if (objCCDef.lstColumn[i].ActualValue == "6" || objCCDef.lstColumn[i].ActualValue == "7")
                                                {
                                                    objCCDef[0, "IsBillwise"].ActualValue = "1";
                                                }
                                            }
                                            else if (objCCDef.lstColumn[i].UserDefaultValue != "")
                                            {
                                                objCCDef.lstColumn[i].ActualValue = objCCDef.lstColumn[i].UserDefaultValue;
                                            }
                                            else
                                            {
                                                objCCDef.lstColumn[i].ActualValue = "1";
                                            }

                                        }
                                    }
                                    else if (objCCDef.lstColumn[i].SysColumnName == "AccountGroup")
                                    {
                                        // The empty check runs first, so Convert.ToInt64 never
                                        // sees "". A non-numeric group value throws. A value of 0
                                        // or less is replaced by the user default or by "1".
                                        if (objCCDef.lstColumn[i].ActualValue == "" || Convert.ToInt64(objCCDef.lstColumn[i].ActualValue) < 1)
                                        {
                                            if (objCCDef.lstColumn[i].UserDefaultValue != "")
                                            {
                                                objCCDef.lstColumn[i].ActualValue = objCCDef.lstColumn[i].UserDefaultValue;
                                            }
                                            else
                                            {
                                                objCCDef.lstColumn[i].ActualValue = "1";
                                            }
                                        }
                                    }
                                }
                                else if (iCostCenterID == 3)
                                {
                                    if (objCCDef.lstColumn[i].SysColumnName == "ProductID")
                                    {
                                        if (objCCDef.lstColumn[i].ActualValue == "")
                                        {
                                            objCCDef.lstColumn[i].ActualValue = "0";
                                        }
                                    }
                                    else if (objCCDef.lstColumn[i].SysColumnName == "ProductTypeID")
                                    {
                                        if (dsCC.Tables.Count > 4 && dsCC.Tables[4].Rows.Count > 0)
                                        {
                                            dView = dsCC.Tables[4].DefaultView;
                                            // Product types are matched by name in table 4. The
                                            // fallback is the column's user default, then "1".
                                            dView.RowFilter = "ProductType='" + objCCDef.lstColumn[i].ActualValue + "'";
                                            if (dView != null && dView.Count > 0)
                                            {
                                                objCCDef.lstColumn[i].ActualValue = dView[0].Row["ProductTypeID"].ToString();
                                            }
                                            else if (objCCDef.lstColumn[i].UserDefaultValue != "")
                                            {
                                                objCCDef.lstColumn[i].ActualValue = objCCDef.lstColumn[i].UserDefaultValue;
                                            }
                                            else
                                            {
                                                objCCDef.lstColumn[i].ActualValue = "1";
                                            }
                                        }
                                    }
                                    else if (objCCDef.lstColumn[i].SysColumnName == "ValuationID")
                                    {
                                        if (dsCC.Tables.Count > 6 && dsCC.Tables[6].Rows.Count > 0)
                                        {
                                            dView = dsCC.Tables[6].DefaultView;
                                            // Valuation methods are matched by name in table 6 and
                                            // replaced with ValuationID. This follows the same
                                            // fallback chain as the product type.
                                            dView.RowFilter = "ValuationMethod='" + objCCDef.lstColumn[i].ActualValue + "'";
                                            if (dView != null && dView.Count > 0)
                                            {
                                                objCCDef.lstColumn[i].ActualValue = dView[0].Row["ValuationID"].ToString();
                                            }
                                            else if (objCCDef.lstColumn[i].UserDefaultValue != "")
                                            {
                                                objCCDef.lstColumn[i].ActualValue = objCCDef.lstColumn[i].UserDefaultValue;
                                            }
                                            else
                                            {
                                                objCCDef.lstColumn[i].ActualValue = "1";
                                            }
                                        }
                                    }
                                    else if (objCCDef.lstColumn[i].SysColumnName == "ProductGroup")
                                    {
                                        if (objCCDef.lstColumn[i].ActualValue == "" || Convert.ToInt64(objCCDef.lstColumn[i].ActualValue) < 1)
                                        {
                                            if (objCCDef.lstColumn[i].UserDefaultValue != "")
                                            {
                                                objCCDef.lstColumn[i].ActualValue = objCCDef.lstColumn[i].UserDefaultValue;
                                            }
                                            else
                                            {
                                                objCCDef.lstColumn[i].ActualValue = "1";
                                            }
                                        }
                                    }
                                    else if (objCCDef.lstColumn[i].SysColumnName == "UOMID" && objCCDef.lstColumn[i].ActualValue != "")
                                    {
                                        // The unit text is sent as both code and name to GetID,
                                        // under the column's own cost center, and the resolved ID
                                        // replaces the text.
                                        sNodeid = GetID(objCCDef.lstColumn[i].ActualValue, objCCDef.lstColumn[i].ActualValue, Convert.ToInt32(objCCDef.lstColumn[i].CostCenterID), CompanyIndex, "").ToString();
                                        if (sNodeid != "")
                                        {
                                            objCCDef.lstColumn[i].ActualValue = sNodeid;
                                        }
                                    }
                                }
                                else
                                {
                                    // For dimensions above 50000, IsGroup is not set from the
                                    // request, because it was diverted into isinventory above. So
                                    // this column ends up with its user default or "1" unless it
                                    // already held a positive value.
                                    if (iCostCenterID > 50000 && objCCDef.lstColumn[i].SysColumnName == "IsGroup")
                                    {
                                        if (objCCDef.lstColumn[i].ActualValue == "" || Convert.ToInt64(objCCDef.lstColumn[i].ActualValue) < 1)
                                        {
                                            if (objCCDef.lstColumn[i].UserDefaultValue != "")
                                            {
                                                objCCDef.lstColumn[i].ActualValue = objCCDef.lstColumn[i].UserDefaultValue;
                                            }
                                            else
                                            {
                                                objCCDef.lstColumn[i].ActualValue = "1";
                                            }
                                        }
                                    }
                                }

                                if (objCCDef.lstColumn[i].SysColumnName == "StatusID")
                                {
                                    if (dsCC.Tables.Count > 3 && dsCC.Tables[3].Rows.Count > 0)
                                    {
                                        dView = dsCC.Tables[3].DefaultView;
                                        // Users (cost center 7) match status by the ActualStatus
                                        // column and fall back to "1" when nothing matches. Other
                                        // cost centers match on Status and keep the unmatched
                                        // text.
                                        if (iCostCenterID == 7)
                                            dView.RowFilter = "ActualStatus='" + objCCDef.lstColumn[i].ActualValue + "'";
                                        else
                                            dView.RowFilter = "Status='" + objCCDef.lstColumn[i].ActualValue + "'";
                                        if (dView != null && dView.Count > 0)
                                        {
                                            objCCDef.lstColumn[i].ActualValue = dView[0].Row["StatusID"].ToString();
                                        }
                                        else if (iCostCenterID == 7)
                                            objCCDef.lstColumn[i].ActualValue = "1";
                                    }
                                }
                                else if (objCCDef.lstColumn[i].SysColumnName == "Currency")
                                {
                                    if (dsCC.Tables.Count > 6 && dsCC.Tables[6].Rows.Count > 0)
                                    {
                                        dView = dsCC.Tables[6].DefaultView;
                                        // The currency name is looked up in table 6 and replaced
                                        // with CurrencyID, falling back to the user default or
                                        // "1". This runs for every cost center whose definition
                                        // has a Currency column.
                                        dView.RowFilter = "Name='" + objCCDef.lstColumn[i].ActualValue + "'";
                                        if (dView != null && dView.Count > 0)
                                        {
                                            objCCDef.lstColumn[i].ActualValue = dView[0].Row["CurrencyID"].ToString();
                                        }
                                        else if (objCCDef.lstColumn[i].UserDefaultValue != "")
                                        {
                                            objCCDef.lstColumn[i].ActualValue = objCCDef.lstColumn[i].UserDefaultValue;
                                        }
                                        else
                                        {
                                            objCCDef.lstColumn[i].ActualValue = "1";
                                        }
                                    }
                                }
                                // This is the last chance for an empty value. The user default is
                                // used, or "0" for INT, FLOAT and BIT columns. Other column types
                                // may stay empty and are later passed through as empty strings.
                                if (objCCDef.lstColumn[i].ActualValue == "")
                                {
                                    if (objCCDef.lstColumn[i].UserDefaultValue != "")
                                    {
                                        objCCDef.lstColumn[i].ActualValue = objCCDef.lstColumn[i].UserDefaultValue;
                                    }
                                    else if (objCCDef.lstColumn[i].ColumnDataType.ToUpper() == "INT" || objCCDef.lstColumn[i].ColumnDataType.ToUpper() == "FLOAT" || objCCDef.lstColumn[i].ColumnDataType.ToUpper() == "BIT")
                                    {
                                        objCCDef.lstColumn[i].ActualValue = "0";
                                    }
                                }

                                #region Form the Xml

                                #region Alpha Column
                                if (objCCDef.lstColumn[i].SysColumnName.Contains("Alpha"))
                                {
                                    // Alpha values go in as N-prefixed literals with quotes
                                    // doubled. For example, Alpha1 holding it's gives
                                    // "Alpha1=N'it''s',". Empty Alpha values are still included.
                                    Alpsegmentvalues.Append(objCCDef.lstColumn[i].SysColumnName + "=N'" + (objCCDef.lstColumn[i].ActualValue ?? "").Replace("'", "''") + "',");
                                }
                                #endregion Alpha Column

                                #region Dimension Column
                                if (objCCDef.lstColumn[i].SysColumnName.Contains("CCNID") && objCCDef.lstColumn[i].ActualValue != "")
                                {
                                    // CCNID columns are added only when they have a value, as
                                    // plain quoted literals without the N prefix.
                                    segmentvalues.Append(objCCDef.lstColumn[i].SysColumnName + "='" + (objCCDef.lstColumn[i].ActualValue ?? "").Replace("'", "''") + "',");

                                }
                                #endregion Dimension Column

                                #region Product Column
                                if (iCostCenterID == 3)
                                {
                                    // Packing and SerialNumber are the only text fields added to
                                    // the product string, as N-prefixed literals.
                                    if (objCCDef.lstColumn[i].SysColumnName == "Packing" || objCCDef.lstColumn[i].SysColumnName == "SerialNumber")
                                    {
                                        SegmentValues.Append(objCCDef.lstColumn[i].SysColumnName + "=N'" + (objCCDef.lstColumn[i].ActualValue ?? "").Replace("'", "''") + "',");
                                    }

                                    // The Contains checks also match longer names, so any column
                                    // whose name includes AccountID, PurchaseRate, SellingRate,
                                    // Reorder or Tolerance qualifies. The other names must match
                                    // exactly. Empty values are skipped.
                                    if ((objCCDef.lstColumn[i].SysColumnName.Contains("AccountID")
                                    || objCCDef.lstColumn[i].SysColumnName.Contains("PurchaseRate")
                                    || objCCDef.lstColumn[i].SysColumnName.Contains("SellingRate")
                                    || objCCDef.lstColumn[i].SysColumnName.Contains("Reorder")
                                    || objCCDef.lstColumn[i].SysColumnName.Contains("Tolerance")
                                    || objCCDef.lstColumn[i].SysColumnName == "ValuationID"
                                    || objCCDef.lstColumn[i].SysColumnName == "CurrencyID"
                                    || objCCDef.lstColumn[i].SysColumnName == "Length"
                                    || objCCDef.lstColumn[i].SysColumnName == "Width"
                                    || objCCDef.lstColumn[i].SysColumnName == "Height"
                                    || objCCDef.lstColumn[i].SysColumnName == "Volume"
                                    || objCCDef.lstColumn[i].SysColumnName == "Weight"
                                    || objCCDef.lstColumn[i].SysColumnName == "Wastage"
                                    || objCCDef.lstColumn[i].SysColumnName == "PreexpiryDays"
                                    || objCCDef.lstColumn[i].SysColumnName == "CreditDays"
                                    || objCCDef.lstColumn[i].SysColumnName == "KitSize")
                                    && !string.IsNullOrEmpty(objCCDef.lstColumn[i].ActualValue)
                                    )
                                    {
                                        // For an existing product, SellingRate is left out of the
                                        // field string, so a save does not send the selling rate
                                        // through this list.
                                        if (iProductID > 0 && objCCDef.lstColumn[i].SysColumnName == "SellingRate")
                                        {
                                            pCodeName = "";
                                        }
                                        else
                                        {
                                            // Numeric fields are written unquoted after
                                            // FormatSqlNumber normalizes them. For example, "1e3"
                                            // becomes "1000". Text that cannot be parsed as a
                                            // decimal throws and ends the request in the catch
                                            // block.
                                            SegmentValues.Append(objCCDef.lstColumn[i].SysColumnName + "=" + FormatSqlNumber(objCCDef.lstColumn[i].ActualValue) + ",");
                                        }
                                    }
                                }
                                #endregion Product Column

                                #region User Column
                                if (iCostCenterID == 7)
                                {
                                    if (objCCDef.lstColumn[i].SysColumnName == "RoleID")
                                    {
                                        if (objCCDef.lstColumn[i].ActualValue == "")
                                        {
                                            // An empty role is resolved by calling GetID with an
                                            // empty code and empty name under cost center 6. Its
                                            // result replaces the empty value.
                                            objCCDef.lstColumn[i].ActualValue = GetID("", objCCDef.lstColumn[i].ActualValue, 6, CompanyIndex, "").ToString();
                                        }
                                    }
                                    // Users send every column that has a user column type, except
                                    // StatusID and any ConfirmPassword column. StatusID is passed
                                    // separately to spADM_SetUser.
                                    if (objCCDef.lstColumn[i].UserColumnType != "" && objCCDef.lstColumn[i].SysColumnName != "StatusID" && !objCCDef.lstColumn[i].SysColumnName.Contains("ConfirmPassword"))
                                    {
                                        SegmentValues.Append(objCCDef.lstColumn[i].SysColumnName + "='" + (objCCDef.lstColumn[i].ActualValue ?? "").Replace("'", "''") + "',");
                                    }
                                }
                                #endregion User Column
                                #endregion Form the Xml
                            }




                            #region Tabs
                            // Tab items apply to every cost center. Sections that are missing stay
                            // empty, and contacts and addresses keep their raw XML if their
                            // definitions cannot be loaded.
                            if (sTabItems != "")
                            {
                                XmlDocument tabItemsXml = new XmlDocument();
                                tabItemsXml.LoadXml(sTabItems);
                                // ChildNodes[0] is the TabItems element itself, since sTabItems
                                // was stored as its OuterXml. Its children are the individual
                                // tabs.
                                if (tabItemsXml.ChildNodes.Count > 0 && tabItemsXml.ChildNodes[0].ChildNodes.Count > 0)
                                {
                                    for (int i = 0; i < tabItemsXml.ChildNodes[0].ChildNodes.Count; i++)
                                    {
                                        // Only Contacts, Address, Notes and Assign are recognised.
                                        // If a tab name repeats, the last occurrence wins.
                                        if (tabItemsXml.ChildNodes[0].ChildNodes[i].Name == "Contacts")
                                        {
                                            sContact = tabItemsXml.ChildNodes[0].ChildNodes[i].OuterXml;
                                        }
                                        else if (tabItemsXml.ChildNodes[0].ChildNodes[i].Name == "Address")
                                        {
                                            sAddress = tabItemsXml.ChildNodes[0].ChildNodes[i].OuterXml;
                                        }
                                        else if (tabItemsXml.ChildNodes[0].ChildNodes[i].Name == "Notes")
                                        {
                                            sNote = tabItemsXml.ChildNodes[0].ChildNodes[i].OuterXml;
                                        }
                                        else if (tabItemsXml.ChildNodes[0].ChildNodes[i].Name == "Assign")
                                        {
                                            Groups = tabItemsXml.ChildNodes[0].ChildNodes[i].OuterXml;
                                        }
                                    }
                                    #region Contact
                                    xRequest1 = new XmlDocument();
                                    if (sContact != null && sContact != "")
                                    {
                                        xRequest1.LoadXml(sContact);
                                        XmlNodeList nodeListContacts = xRequest1.SelectNodes("Contacts/Row");
                                        if (nodeListContacts != null && nodeListContacts.Count > 0)
                                        {
                                            CDList = new ArrayList();
                                            // Contact columns come from the screen definition for
                                            // cost center 65, loaded with the same user and
                                            // language as the main record.
                                            CDList.Add(65);
                                            CDList.Add(UserID);
                                            CDList.Add(LangID);

                                            dsCC = new General().GetDetails(CompanyIndex, CDList, "spCOM_GetCostCenterScreenDetails");
                                            if (dsCC != null && dsCC.Tables.Count > 0)
                                            {
                                                // If that call returns a single error table, its
                                                // ErrorNumber is stored, and sContact keeps the raw
                                                // Contacts XML from the request. A later Set call
                                                // overwrites iReturnValue.
                                                if (dsCC.Tables.Count == 1)
                                                {
                                                    iReturnValue = Convert.ToInt32(dsCC.Tables[0].Rows[0]["ErrorNumber"]);
                                                }
                                                else
                                                {
                                                    #region Form Xml
                                                    if (dsCC.Tables.Count > 0 && dsCC.Tables[0] != null)
                                                    {
                                                        dtCCDef = dsCC.Tables[0];
                                                    }

                                                    // One definition object is reused for every contact
                                                    // row, so its values are cleared at the start of
                                                    // each row.
                                                    DimDefinition1 objContactDef = new DimDefinition1(dtCCDef);
                                                    sContact = "";
                                                    StringBuilder sContactT = new StringBuilder();
                                                    sContactT.Append("<Data>");
                                                    foreach (XmlNode nodeChild in nodeListContacts)
                                                    {
                                                        for (int i = 0; i < objContactDef.lstColumn.Count; i++)
                                                        {
                                                            // Clearing prevents fields from one Row element
                                                            // leaking into the next when the next row omits
                                                            // them.
                                                            objContactDef.lstColumn[i].ActualValue = "";
                                                        }
                                                        for (int i = 0; i < nodeChild.ChildNodes.Count; i++)
                                                        {
                                                            if (objContactDef[nodeChild.ChildNodes[i].Name] != null && (objContactDef[nodeChild.ChildNodes[i].Name].UserColumnType.ToUpper() == "LISTBOX"))
                                                            {

                                                                #region get list details
                                                                // List-box lookups for contacts reload the original
                                                                // request document, which is no longer needed at
                                                                // this point.
                                                                xRequest.LoadXml(nodeChild.ChildNodes[i].OuterXml);
                                                                XmlNodeList nodeListExField = xRequest.SelectNodes(nodeChild.ChildNodes[i].Name);
                                                                if (nodeListExField != null && nodeListExField.Count > 0)
                                                                {
                                                                    foreach (XmlNode node1 in nodeListExField)
                                                                    {
                                                                        for (int ii = 0; ii < node1.ChildNodes.Count; ii++)
                                                                        {
                                                                            if (node1.ChildNodes[ii].Name == "Code")
                                                                            {
                                                                                lcode = node1.ChildNodes[ii].InnerText;
                                                                            }
                                                                            else if (node1.ChildNodes[ii].Name == "Name")
                                                                            {
                                                                                lname = node1.ChildNodes[ii].InnerText;
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                sNodeid = GetID(lcode, lname, Convert.ToInt32(objContactDef[nodeChild.ChildNodes[i].Name].CostCenterID), CompanyIndex, "").ToString();
                                                                lcode = lname = "";
                                                                #endregion get list details
                                                                if (sNodeid != "")
                                                                {
                                                                    objContactDef[nodeChild.ChildNodes[i].Name].ActualValue = sNodeid;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (nodeChild.ChildNodes[i].InnerText != "" && objContactDef[nodeChild.ChildNodes[i].Name] != null)
                                                                {
                                                                    objContactDef[nodeChild.ChildNodes[i].Name].ActualValue = nodeChild.ChildNodes[i].InnerText;
                                                                }

                                                            }
                                                        }

                                                        // Status is looked up by name in table 3, and
                                                        // contact type by name in table 7. An unmatched or
                                                        // empty status becomes "403", and an empty contact
                                                        // type becomes "1". Any other empty column takes its
                                                        // user default.
                                                        for (int i = 0; i < objContactDef.lstColumn.Count; i++)
                                                        {
                                                            if (objContactDef.lstColumn[i].SysColumnName == "StatusID")
                                                            {
                                                                if (dsCC.Tables.Count > 3 && dsCC.Tables[3].Rows.Count > 0)
                                                                {
                                                                    dView = dsCC.Tables[3].DefaultView;
                                                                    dView.RowFilter = "Status='" + objContactDef.lstColumn[i].ActualValue + "'";
                                                                    if (dView != null && dView.Count > 0)
                                                                    {
                                                                        objContactDef.lstColumn[i].ActualValue = dView[0].Row["StatusID"].ToString();
                                                                    }
                                                                }
                                                                if (objContactDef.lstColumn[i].ActualValue == "")
                                                                {
                                                                    objContactDef.lstColumn[i].ActualValue = "403";
                                                                }
                                                            }
                                                            else if (objContactDef.lstColumn[i].SysColumnName == "ContactTypeID")
                                                            {
                                                                if (dsCC.Tables.Count > 7 && dsCC.Tables[7].Rows.Count > 0)
                                                                {
                                                                    dView = dsCC.Tables[7].DefaultView;
                                                                    dView.RowFilter = "ContactType='" + objContactDef.lstColumn[i].ActualValue + "'";
                                                                    if (dView != null && dView.Count > 0)
                                                                    {
                                                                        objContactDef.lstColumn[i].ActualValue = dView[0].Row["ContactTypeID"].ToString();
                                                                    }
                                                                }
                                                                if (objContactDef.lstColumn[i].ActualValue == "")
                                                                {
                                                                    objContactDef.lstColumn[i].ActualValue = "1";
                                                                }
                                                            }
                                                            else if (objContactDef.lstColumn[i].ActualValue == "" && objContactDef.lstColumn[i].UserDefaultValue != "")
                                                            {
                                                                objContactDef.lstColumn[i].ActualValue = objContactDef.lstColumn[i].UserDefaultValue;
                                                            }
                                                        }

                                                        // Each contact row is marked NEW with an empty
                                                        // ContactID. Its StaticFields attribute holds a
                                                        // comma-separated list of Column=N'value' pairs;
                                                        // ExtraTextFields and CCFields are left empty.
                                                        sContactT.Append("<Row ");
                                                        sContactT.Append("Action=\"NEW\" ");
                                                        sContactT.Append("ContactID=\"\" ");
                                                        // The contact's type is written into the
                                                        // AddressTypeID attribute, and ContactTypeID is left
                                                        // out of StaticFields.
                                                        sContactT.Append("AddressTypeID=\"" + objContactDef[0, "ContactTypeID"].ActualValue + "\" ");
                                                        sContactT.Append("StaticFields =\"");
                                                        for (int i = 0; i < objContactDef.lstColumn.Count; i++)
                                                        {
                                                            if (objContactDef.lstColumn[i].SysColumnName != "ContactTypeID")
                                                            {
                                                                if (objContactDef.lstColumn[i].ActualValue != "")
                                                                {
                                                                    // Quotes are doubled first, then GetValidXml is
                                                                    // applied so the value can sit inside the attribute.
                                                                    // For example, it's becomes N'it''s' before that
                                                                    // step.
                                                                    sContactT.Append(objContactDef.lstColumn[i].SysColumnName + "=N'" + GetValidXml(objContactDef.lstColumn[i].ActualValue.Replace("'", "''")) + "',");
                                                                }
                                                            }
                                                        }
                                                        // Trimming the whole buffer removes only the comma
                                                        // after the last field, because everything earlier
                                                        // ends in other characters. Then the buffer is
                                                        // rebuilt to close the attribute. For example,
                                                        // "...Phone=N'1'," becomes "...Phone=N'1'".
                                                        sContact = sContactT.ToString().Trim(',');
                                                        sContactT.Clear();
                                                        sContactT.Append(sContact);
                                                        sContactT.Append("\" ");
                                                        sContactT.Append("ExtraTextFields=\"\" ");
                                                        sContactT.Append("CCFields =\"\" ");
                                                        sContactT.Append(" />");


                                                    }
                                                    sContactT.Append("</Data>");
                                                    // After the loop, sContact holds the Data element
                                                    // with one Row per contact, replacing the raw
                                                    // request XML.
                                                    sContact = sContactT.ToString();
                                                    #endregion Form Xml
                                                }
                                            }
                                        }
                                    }
                                    #endregion Contact

                                    #region Address
                                    // Address rows follow the same steps as contacts but use the
                                    // cost center 110 definition and map type names instead of
                                    // looking them up in a table.
                                    if (sAddress != null && sAddress != "")
                                    {
                                        xRequest1.LoadXml(sAddress);
                                        XmlNodeList nodeListContacts = xRequest1.SelectNodes("Address/Row");
                                        if (nodeListContacts != null && nodeListContacts.Count > 0)
                                        {
                                            CDList = new ArrayList();
                                            CDList.Add(110);
                                            CDList.Add(UserID);
                                            CDList.Add(LangID);

                                            dsCC = new General().GetDetails(CompanyIndex, CDList, "spCOM_GetCostCenterScreenDetails");
                                            if (dsCC != null && dsCC.Tables.Count > 0)
                                            {
                                                if (dsCC.Tables.Count == 1)
                                                {
                                                    iReturnValue = Convert.ToInt32(dsCC.Tables[0].Rows[0]["ErrorNumber"]);
                                                }
                                                else
                                                {
                                                    #region Form Xml
                                                    if (dsCC.Tables.Count > 0 && dsCC.Tables[0] != null)
                                                    {
                                                        dtCCDef = dsCC.Tables[0];
                                                    }

                                                    DimDefinition1 objAddressDef = new DimDefinition1(dtCCDef);
                                                    sAddress = "";
                                                    StringBuilder sContactT = new StringBuilder();
                                                    sContactT.Append("<Data>");
                                                    foreach (XmlNode nodeChild in nodeListContacts)
                                                    {
                                                        for (int i = 0; i < objAddressDef.lstColumn.Count; i++)
                                                        {
                                                            objAddressDef.lstColumn[i].ActualValue = "";
                                                        }
                                                        for (int i = 0; i < nodeChild.ChildNodes.Count; i++)
                                                        {
                                                            if (objAddressDef[nodeChild.ChildNodes[i].Name] != null && (objAddressDef[nodeChild.ChildNodes[i].Name].UserColumnType.ToUpper() == "LISTBOX"))
                                                            {

                                                                #region get list details
                                                                xRequest.LoadXml(nodeChild.ChildNodes[i].OuterXml);
                                                                XmlNodeList nodeListExField = xRequest.SelectNodes(nodeChild.ChildNodes[i].Name);
                                                                if (nodeListExField != null && nodeListExField.Count > 0)
                                                                {
                                                                    foreach (XmlNode node1 in nodeListExField)
                                                                    {
                                                                        for (int ii = 0; ii < node1.ChildNodes.Count; ii++)
                                                                        {
                                                                            if (node1.ChildNodes[ii].Name == "Code")
                                                                            {
                                                                                lcode = node1.ChildNodes[ii].InnerText;
                                                                            }
                                                                            else if (node1.ChildNodes[ii].Name == "Name")
                                                                            {
                                                                                lname = node1.ChildNodes[ii].InnerText;
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                sNodeid = GetID(lcode, lname, Convert.ToInt32(objAddressDef[nodeChild.ChildNodes[i].Name].CostCenterID), CompanyIndex, "").ToString();
                                                                lcode = lname = "";
                                                                #endregion get list details
                                                                if (sNodeid != "")
                                                                {
                                                                    objAddressDef[nodeChild.ChildNodes[i].Name].ActualValue = sNodeid;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (nodeChild.ChildNodes[i].InnerText != "" && objAddressDef[nodeChild.ChildNodes[i].Name] != null)
                                                                {
                                                                    objAddressDef[nodeChild.ChildNodes[i].Name].ActualValue = nodeChild.ChildNodes[i].InnerText;
                                                                }

                                                            }
                                                        }

                                                        for (int i = 0; i < objAddressDef.lstColumn.Count; i++)
                                                        {
                                                            if (objAddressDef.lstColumn[i].SysColumnName == "AddressTypeID")
                                                            {
                                                                // Address type names map to fixed IDs: Address or
                                                                // empty gives 1, Billing 2, Shipping 3, Present 4,
                                                                // Permanent 5 and Contact 6. Any other text is left
                                                                // unchanged.
                                                                if (objAddressDef.lstColumn[i].ActualValue == "Address" || objAddressDef.lstColumn[i].ActualValue == "")
                                                                {
                                                                    objAddressDef.lstColumn[i].ActualValue = "1";
                                                                }
                                                                else if (objAddressDef.lstColumn[i].ActualValue == "Billing")
                                                                {
                                                                    objAddressDef.lstColumn[i].ActualValue = "2";
                                                                }
                                                                else if (objAddressDef.lstColumn[i].ActualValue == "Shipping")
                                                                {
                                                                    objAddressDef.lstColumn[i].ActualValue = "3";
                                                                }
                                                                else if (objAddressDef.lstColumn[i].ActualValue == "Present")
                                                                {
                                                                    objAddressDef.lstColumn[i].ActualValue = "4";
                                                                }
                                                                else if (objAddressDef.lstColumn[i].ActualValue == "Permanent")
                                                                {
                                                                    objAddressDef.lstColumn[i].ActualValue = "5";
                                                                }
                                                                else if (objAddressDef.lstColumn[i].ActualValue == "Contact")
                                                                {
                                                                    objAddressDef.lstColumn[i].ActualValue = "6";
                                                                }
                                                            }
                                                            else if (objAddressDef.lstColumn[i].ActualValue == "" && objAddressDef.lstColumn[i].UserDefaultValue != "")
                                                            {
                                                                objAddressDef.lstColumn[i].ActualValue = objAddressDef.lstColumn[i].UserDefaultValue;
                                                            }
                                                        }

                                                        sContactT.Append("<Row ");
                                                        sContactT.Append("Action=\"NEW\" ");
                                                        sContactT.Append("AddressID=\"\" ");
                                                        // AddressTypeID goes into its own attribute and is
                                                        // left out of StaticFields. The fields list is
                                                        // closed with the same trailing-comma trim used for
                                                        // contacts.
                                                        sContactT.Append("AddressTypeID=\"" + objAddressDef[0, "AddressTypeID"].ActualValue + "\" ");
                                                        sContactT.Append("StaticFields =\"");
                                                        for (int i = 0; i < objAddressDef.lstColumn.Count; i++)
                                                        {
                                                            if (objAddressDef.lstColumn[i].SysColumnName != "AddressTypeID")
                                                            {
                                                                if (objAddressDef.lstColumn[i].ActualValue != "")
                                                                {
                                                                    sContactT.Append(objAddressDef.lstColumn[i].SysColumnName + "=N'" + GetValidXml(objAddressDef.lstColumn[i].ActualValue.Replace("'", "''")) + "',");
                                                                }
                                                            }
                                                        }
                                                        sAddress = sContactT.ToString().Trim(',');
                                                        sContactT.Clear();
                                                        sContactT.Append(sAddress);
                                                        sContactT.Append("\" ");
                                                        sContactT.Append("ExtraTextFields=\"\" ");
                                                        sContactT.Append("CCFields =\"\" ");
                                                        sContactT.Append(" />");


                                                    }
                                                    sContactT.Append("</Data>");
                                                    sAddress = sContactT.ToString();
                                                    #endregion Form Xml
                                                }
                                            }
                                        }
                                    }
                                    #endregion Address

                                    #region Notes
                                    xRequest1 = new XmlDocument();
                                    if (sNote != null && sNote != "")
                                    {
                                        xRequest1.LoadXml(sNote);
                                        // sNote is cleared before parsing. A Notes tab with no
                                        // Note children therefore sends an empty string, not the
                                        // raw XML.
                                        sNote = "";
                                        XmlNodeList nodeListNotes = xRequest1.SelectNodes("Notes/Note");
                                        if (nodeListNotes != null && nodeListNotes.Count > 0)
                                        {
                                            StringBuilder sNoteT = new StringBuilder();
                                            sNoteT.Append("<NotesXML>");
                                            foreach (XmlNode nodeChild in nodeListNotes)
                                            {

                                                sNoteT.Append("<Row ");
                                                sNoteT.Append("Action=\"NEW\" ");
                                                sNoteT.Append("NoteID=\"0\" ");
                                                // Each Note element becomes one NEW row with NoteID
                                                // 0. Its whole inner text is passed through
                                                // GetValidXml.
                                                sNoteT.Append("Note=\"" + GetValidXml(nodeChild.InnerText) + "\" ");
                                                sNoteT.Append(" />");
                                            }
                                            sNoteT.Append("</NotesXML>");
                                            sNote = sNoteT.ToString();
                                        }
                                    }
                                    #endregion Notes

                                    #region Assignment
                                    xRequest1 = new XmlDocument();
                                    if (Groups != null && Groups != "")
                                    {
                                        xRequest1.LoadXml(Groups);
                                        // As with notes, an Assign tab without DimensionData rows
                                        // sends an empty string.
                                        Groups = "";
                                        XmlNodeList nodeListNotes = xRequest1.SelectNodes("Assign/DimensionData");
                                        if (nodeListNotes != null && nodeListNotes.Count > 0)
                                        {
                                            StringBuilder sGroups = new StringBuilder();
                                            sGroups.Append("<XML>");
                                            int DimensionID = 0;
                                            foreach (XmlNode nodeChild2 in nodeListNotes)
                                            {
                                                for (int j = 0; j < nodeChild2.ChildNodes.Count; j++)
                                                {
                                                    if (nodeChild2.ChildNodes[j].Name == "Dimension")
                                                    {
                                                        // The first Dimension child of each DimensionData is
                                                        // resolved through GetID under cost center 5, using
                                                        // the same text as code and name.
                                                        DimensionID = GetID(nodeChild2.ChildNodes[j].InnerText, nodeChild2.ChildNodes[j].InnerText, 5, CompanyIndex, "");
                                                        break;
                                                    }
                                                }
                                                // Rows are added only when the dimension resolves to
                                                // an ID above 1. A DimensionData with an unresolved
                                                // dimension contributes nothing.
                                                if (DimensionID > 1)
                                                {
                                                    for (int j = 0; j < nodeChild2.ChildNodes.Count; j++)
                                                    {
                                                        if (nodeChild2.ChildNodes[j].Name == "Data")
                                                        {
                                                            // Each Data child is reloaded on its own to read its
                                                            // Code and Name. One Row is produced per Data
                                                            // element, using its last Code and Name.
                                                            xRequest1.LoadXml(nodeChild2.ChildNodes[j].OuterXml);
                                                            XmlNodeList nodeListExField = xRequest1.SelectNodes(nodeChild2.ChildNodes[j].Name);
                                                            if (nodeListExField != null && nodeListExField.Count > 0)
                                                            {
                                                                foreach (XmlNode node1 in nodeListExField)
                                                                {
                                                                    for (int ii = 0; ii < node1.ChildNodes.Count; ii++)
                                                                    {
                                                                        if (node1.ChildNodes[ii].Name == "Code")
                                                                        {
                                                                            lcode = node1.ChildNodes[ii].InnerText;
                                                                        }
                                                                        else if (node1.ChildNodes[ii].Name == "Name")
                                                                        {
                                                                            lname = node1.ChildNodes[ii].InnerText;
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            sNodeid = GetID(lcode, lname, DimensionID, CompanyIndex, "").ToString();
                                                            lcode = lname = "";
                                                            if (sNodeid != "")
                                                            {
                                                                // Each group row pairs the resolved dimension with
                                                                // the node found in it.
                                                                sGroups.Append("<Row ");
                                                                sGroups.Append("CostCenterId=\"" + DimensionID + "\" ");
                                                                sGroups.Append("NodeID=\"" + sNodeid + "\" ");
                                                                sGroups.Append(" />");
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            sGroups.Append("</XML>");
                                            Groups = sGroups.ToString();
                                        }
                                    }
                                    #endregion Assignment
                                }
                            }
                            #endregion Tabs
                            string sReturnString = string.Empty;
                            // Parameters are positional. Each branch adds them in the order its
                            // procedure receives them from General().Set, so inserting or moving
                            // one entry shifts every later argument.
                            ArrayList SPParams = new ArrayList();
                            if (iCostCenterID == 2)
                            {
                                #region Account
                                long AccountID = 0;
                                string accGuid = "";

                                // An existing account is found by AccountCode in the table
                                // returned by GetTableName for cost center 2. Quotes are doubled,
                                // and a null code counts as empty.
                                string tableName = GetTableName(iCostCenterID);
                                string sCCNID_GUID = " select AccountID,GUID from "+ tableName +" WITH(NOLOCK) where AccountCode='" + (objCCDef[0, "AccountCode"].ActualValue ?? "").Replace("'", "''") + "'";
                                DataSet dsCCNID_GUID = GetDataSet(sCCNID_GUID, "AccountIDCheck");
                                if (dsCCNID_GUID != null && dsCCNID_GUID.Tables.Count > 0 && dsCCNID_GUID.Tables[0].Rows.Count > 0)
                                {
                                    AccountID = Convert.ToInt32(dsCCNID_GUID.Tables[0].Rows[0]["AccountID"].ToString());
                                    accGuid = Convert.ToString(dsCCNID_GUID.Tables[0].Rows[0]["GUID"].ToString());
                                }

                                // A matching account's ID takes priority. Otherwise the AccountID
                                // column is used, which the column loop set to "0" when empty.
                                SPParams.Add(AccountID == 0 ? Convert.ToInt64(objCCDef[0, "AccountID"].ActualValue) : AccountID);
                                SPParams.Add(objCCDef[0, "AccountCode"].ActualValue);
                                SPParams.Add(objCCDef[0, "AccountName"].ActualValue);
                                SPParams.Add(objCCDef[0, "AliasName"].ActualValue);
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "AccountTypeID"].ActualValue));
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "StatusID"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "AccountGroup"].ActualValue));
                                // Flags arrive as numeric text. "1" becomes true and "0" becomes
                                // false; non-numeric text throws.
                                SPParams.Add(Convert.ToBoolean(Convert.ToInt32(objCCDef[0, "IsGroup"].ActualValue)));
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "CreditDays"].ActualValue));
                                SPParams.Add(Convert.ToDouble(objCCDef[0, "CreditLimit"].ActualValue));
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "DebitDays"].ActualValue));
                                SPParams.Add(Convert.ToDouble(objCCDef[0, "DebitLimit"].ActualValue));
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "Currency"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "PurchaseAccount"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "SalesAccount"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "COGSAccountID"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "ClosingStockAccountID"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "PDCReceivableAccount"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "PDCPayableAccount"].ActualValue));
                                SPParams.Add(Convert.ToBoolean(Convert.ToInt32(objCCDef[0, "IsBillwise"].ActualValue)));
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "PaymentTerms"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "LetterofCredit"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "TrustReceipt"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "TrustReceiptAccount"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "MarginAccount"].ActualValue));
                                // The first GUID is always new. The second is the existing
                                // account's GUID when one was found, or another new GUID for a new
                                // account.
                                SPParams.Add(Guid.NewGuid().ToString());
                                SPParams.Add(AccountID == 0 ? Guid.NewGuid().ToString() : accGuid.ToString());
                                SPParams.Add("");
                                SPParams.Add(User);//User name
                                // Alpha and CCNID strings are passed exactly as built, with the
                                // comma after their last entry.
                                SPParams.Add(Alpsegmentvalues.ToString());
                                SPParams.Add(segmentvalues.ToString());
                                SPParams.Add(sKeyVaue);
                                SPParams.Add(sContact);
                                SPParams.Add(sExtraFields);
                                SPParams.Add(sNote);
                                SPParams.Add(sAddress);
                                SPParams.Add(Groups);
                                SPParams.Add(emailcol);
                                SPParams.Add(RoleID);
                                SPParams.Add(UserID);//UserID
                                SPParams.Add(LangID);//LangID
                                SPParams.Add(contactnamecol);
                                SPParams.Add(designationcol);
                                SPParams.Add(phonecol);
                                SPParams.Add(faxcol);
                                SPParams.Add(citycol);
                                SPParams.Add(state);
                                SPParams.Add(ismultiuom);
                                SPParams.Add(country);
                                SPParams.Add(PreDays);
                                SPParams.Add(Length1);
                                SPParams.Add(Width1);
                                SPParams.Add(AccountersID);
                                SPParams.Add(zipcol);
                                SPParams.Add(sContactFields);
                                SPParams.Add(ProductSize);
                                SPParams.Add(ProductColor);
                                SPParams.Add(isbillwise);
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "GroupSeqNoLength"].ActualValue));
                                SPParams.Add(sFileNames);

                                SPParams.Add(isbom);
                                                                
                                // Set returns the procedure's message and reports its numeric
                                // result through iReturnValue. That number decides the "1 - " or
                                // "0 - " prefix below.
                                sReturnString = new General().Set((int)CompanyIndex, SPParams, "spACC_SetAccount", out iReturnValue);
                                #endregion
                            }
                            else if (iCostCenterID == 3)
                            {
                                //Product
                                
                                SPParams.Add(iProductID == 0 ? Convert.ToInt64(objCCDef[0, "ProductID"].ActualValue) : iProductID);
                                SPParams.Add(objCCDef[0, "ProductCode"].ActualValue);
                                SPParams.Add(objCCDef[0, "ProductName"].ActualValue);
                                // An empty or missing alias falls back to the product name.
                                SPParams.Add(string.IsNullOrEmpty(objCCDef[0, "AliasName"].ActualValue) ? objCCDef[0, "ProductName"].ActualValue : objCCDef[0, "AliasName"].ActualValue);
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "ProductTypeID"].ActualValue));
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "StatusID"].ActualValue));
                                // A new product uses the UOMID column, already resolved through
                                // GetID. An existing one uses the unit found earlier, which is
                                // -399 when it has several units.
                                SPParams.Add(iProductID == 0 ? Convert.ToInt32(objCCDef[0, "UOMID"].ActualValue) : iUOMID);
                                SPParams.Add(objCCDef[0, "BarcodeID"].ActualValue);
                                SPParams.Add(objCCDef[0, "Description"].ActualValue);
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "ProductGroup"].ActualValue));
                                SPParams.Add(Convert.ToBoolean(Convert.ToInt32(objCCDef[0, "IsGroup"].ActualValue)));
                                SPParams.Add(Alpsegmentvalues.ToString());
                                SPParams.Add(segmentvalues.ToString());
                                SPParams.Add(sAddress);
                                SPParams.Add(sContact);
                                SPParams.Add(sNote);
                                // Attachment rows are sent only for products. The string is empty
                                // when nothing new was found.
                                SPParams.Add(sAttachmentsXml);
                                SPParams.Add(sExtraFields);
                                SPParams.Add(sExtraFields);
                                SPParams.Add(sExtraFields);
                                SPParams.Add(sExtraFields);
                                SPParams.Add(sExtraFields != null ? sExtraFields : "");
                                SPParams.Add(sMenuID);
                                SPParams.Add(contactnamecol);
                                SPParams.Add(sExtraFields);
                                SPParams.Add(sExtraFields);
                                SPParams.Add(sExtraFields);
                                SPParams.Add(isbillwise);
                                SPParams.Add(sExtraFields);
                                SPParams.Add(Groups);
                                SPParams.Add(sExtraFields);
                                //XMLDATA
                                if (sUOM.ToString() != "")
                                {
                                    SPParams.Add(sUOM.ToString());
                                }
                                else
                                {
                                    SPParams.Add(sExtraFields);
                                }
                                if (UOMID.ToString() != "")
                                {
                                    SPParams.Add(UOMID.ToString());
                                }
                                else
                                {
                                    SPParams.Add(sExtraFields);
                                }
                                SPParams.Add(AccountersID);
                                SPParams.Add(zipcol);
                                SPParams.Add(isbom);
                                // Only the product field string has its trailing comma removed
                                // before it is passed.
                                SPParams.Add(SegmentValues.ToString().TrimEnd(','));
                                SPParams.Add(sExtraFields);
                                SPParams.Add(ProductSize);
                                SPParams.Add(ProductColor);
                                SPParams.Add(isinventory);
                                SPParams.Add(Guid.NewGuid().ToString());
                                // The second GUID keeps the existing product's GUID, or is new for
                                // a new product.
                                SPParams.Add(iProductID == 0 ? Guid.NewGuid().ToString() : pguid);
                                SPParams.Add(User);//User name
                                SPParams.Add(emailcol);
                                SPParams.Add(RoleID);
                                SPParams.Add(UserID);//UserID
                                SPParams.Add(LangID);//LangID

                                sReturnString = new General().Set((int)CompanyIndex, SPParams, "spINV_SetProduct", out iReturnValue);
                            }
                            else if (iCostCenterID == 7)
                            {
                                // A user is always saved with 0 in the first position, whatever
                                // the request holds.
                                SPParams.Add(0);
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "RoleID"].ActualValue));
                                SPParams.Add(objCCDef[0, "UserName"].ActualValue);
                                SPParams.Add(objCCDef[0, "Password"].ActualValue);
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "StatusID"].ActualValue));
                                SPParams.Add(LangID);
                                // The user's field string is passed untrimmed, with its comma
                                // after the last entry.
                                SPParams.Add(SegmentValues.ToString());
                                SPParams.Add(CompanyIndex);
                                SPParams.Add(sContact);
                                SPParams.Add(sNote);
                                SPParams.Add(sAddress);
                                SPParams.Add(1);
                                SPParams.Add(sFileNames);
                                SPParams.Add(sKeyVaue);
                                SPParams.Add(ProductSize);
                                SPParams.Add(ProductColor);
                                SPParams.Add(emailcol);
                                SPParams.Add(phonecol);
                                SPParams.Add(Guid.NewGuid().ToString());
                                SPParams.Add(Guid.NewGuid().ToString());
                                SPParams.Add(User);
                                SPParams.Add(UserID);
                                SPParams.Add(RoleID);
                                SPParams.Add(LangID);
                                // Both GUIDs for a user are newly generated on every call.
                                sReturnString = new General().Set((int)CompanyIndex, SPParams, "spADM_SetUser", out iReturnValue);

                            }
                            else if (iCostCenterID >= 50000 && iCostCenterID <= 50050)
                            {
                                // This branch covers cost centers 50000 through 50050. Requests
                                // with other IDs, apart from 2, 3 and 7, reach no Set call and
                                // return "0 - " with no message.
                                int NodeID = 0;
                                string guid = "";

                                string tableName = GetTableName(iCostCenterID);
                                // An existing node is found by Code in the table returned by
                                // GetTableName for this cost center.
                                string sCCNID_GUID = " select NodeID,GUID from "+ tableName +" WITH(NOLOCK) where Code='" + (objCCDef[0, "Code"].ActualValue ?? "").Replace("'", "''") + "'";
                                DataSet dsCCNID_GUID = GetDataSet(sCCNID_GUID, "CostCenterNodeIDCheck");
                                if (dsCCNID_GUID != null && dsCCNID_GUID.Tables.Count > 0 && dsCCNID_GUID.Tables[0].Rows.Count > 0)
                                {
                                    NodeID = Convert.ToInt32(dsCCNID_GUID.Tables[0].Rows[0]["NodeID"].ToString());
                                    guid = Convert.ToString(dsCCNID_GUID.Tables[0].Rows[0]["GUID"].ToString());
                                }

                                // A new node uses the NodeID element from the request. That
                                // element was read only when the ID is above 50000, so cost center
                                // 50000 sends 0 here.
                                SPParams.Add(NodeID == 0 ? productid : NodeID);
                                // IsGroup is sent as a number, not a boolean as in the account and
                                // product branches.
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "IsGroup"].ActualValue));
                                SPParams.Add(isinventory);
                                SPParams.Add(objCCDef[0, "Code"].ActualValue);
                                SPParams.Add(objCCDef[0, "Name"].ActualValue);
                                SPParams.Add(objCCDef[0, "AliasName"].ActualValue);
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "PurchaseAccount"].ActualValue));
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "SalesAccount"].ActualValue));
                                SPParams.Add(Convert.ToDouble(objCCDef[0, "CreditLimit"].ActualValue));
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "CreditDays"].ActualValue));
                                SPParams.Add(Convert.ToDouble(objCCDef[0, "DebitLimit"].ActualValue));
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "DebitDays"].ActualValue));
                                SPParams.Add(Convert.ToInt32(objCCDef[0, "StatusID"].ActualValue));
                                SPParams.Add(Alpsegmentvalues.ToString());
                                SPParams.Add(segmentvalues.ToString());
                                SPParams.Add(sContact);
                                SPParams.Add(sAddress);
                                SPParams.Add(sExtraFields);
                                SPParams.Add(sNote);
                                SPParams.Add(sMenuID);
                                SPParams.Add(Groups);
                                SPParams.Add(iCostCenterID);
                                SPParams.Add(Guid.NewGuid().ToString());
                                // An existing node keeps its GUID; a new node gets a newly
                                // generated one.
                                SPParams.Add(guid == "" ? Guid.NewGuid().ToString() : guid);
                                SPParams.Add(User);//User name
                                SPParams.Add(emailcol);
                                SPParams.Add(RoleID);
                                SPParams.Add(UserID);//UserID
                                SPParams.Add(LangID);//LangID

                                SPParams.Add(AccountersID);
                                SPParams.Add(zipcol);
                                SPParams.Add(Convert.ToInt64(objCCDef[0, "GroupSeqNoLength"].ActualValue));
                                
                                SPParams.Add(sKeyVaue);
                                SPParams.Add(sFileNames);
                                SPParams.Add(ProductSize);
                                SPParams.Add(ProductColor);
                                SPParams.Add(isbom);
                                SPParams.Add(ismultiuom);

                                sReturnString = new General().Set((int)CompanyIndex, SPParams, "spCOM_SetCostCenter", out iReturnValue);
                            }
                            #endregion 11.3 Condition
                            // Any positive procedure result counts as success. Zero, negative
                            // values and the untouched initial -1 all produce the "0 - " prefix.
                            if (iReturnValue > 0)
                            {
                                result.Append("1 - " + sReturnString);
                            }
                            else
                            {
                                result.Append("0 - " + sReturnString);
                            }
                        }
                    }
                    #endregion Get Details of Dimension
                }
                }
                else
                {
                    // This is reached only when the root element is not SetCostCenter.
                    result.Append("-1 - Please check the request");
                }
            }
            catch (Exception ex)
            {
                // When DetailMessage is true, only the stack trace is appended, without the
                // exception message or a "-1 - " prefix. A missing setting reads as false.
                if (Convert.ToBoolean(ConfigurationManager.AppSettings["DetailMessage"]))
                {
                    result.Append(ex.StackTrace);
                }
                else
                {
                    result.Append("-1 - " + ex.Message);
                }

            }
            // The closing tag is appended on every path except the invalid-credentials return, so
            // the msg text is always a complete SetCostCenter element.
            result.Append("</SetCostCenter>");
            response = result.ToString();
            dicResponse.Add("msg", response);
            dic.Add(dicResponse);
            return Request.CreateResponse(HttpStatusCode.Created, dic);

        }

        /// <summary>
        /// Turns numeric text into a single invariant form before it is placed unquoted in the
        /// product field string.
        /// </summary>
        private static string FormatSqlNumber(string value)
        {
            // Null and empty values are returned unchanged. Callers only pass non-empty values,
            // because the product branch checks IsNullOrEmpty first.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Parsing uses the invariant culture, so "." is the decimal separator.
            // NumberStyles.Float accepts signs, decimals and exponents but not thousands
            // separators. For example, "1e3" gives "1000", "-2.5" stays "-2.5", and "1,000" throws
            // FormatException.
            return decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
