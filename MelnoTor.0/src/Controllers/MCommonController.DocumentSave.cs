/*
 * Saves one document posted by a client and reports the outcome. The request carries user context,
 * static and header field JSON, line items, footer rows, attachments, activities and bill-wise
 * XML. The method cleans and parses each value and copies the user dictionary into SessionManager
 * before it builds an AddEditDocumentViewModel for the cost center. It then pushes the values into
 * the header controls, custom tab fields, line grid and footer grid, optionally runs a warning
 * pass, and calls either the inventory save or the accounting save. The reply is either a
 * bill-wise popup payload or a single status dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.SessionState;
using System.Xml;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.VIEWMODEL;
using MelnoTor._0.Models;

using PACT.VIEWMODEL.Reports;
using Newtonsoft.Json;
using PACT.VIEWMODEL.Base;
using PdfSharp.Pdf;
using PdfSharp.Xps;
using System.Globalization;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {

        /// <summary>
        /// Every reply uses status 201, including duplicate-number rejections, warnings and failed
        /// saves. The client learns the outcome from the "type" value in the first dictionary of
        /// the first inner list. The body is a list of lists of string dictionaries. Normally there
        /// is one inner list holding one dictionary. The bill-wise popup path instead returns
        /// separate lists for accounts, totals, pending bills and new references.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage SaveDocument([FromBody]SaveObject so)
        {

            Logger.DebugLog("SaveDocument", "Start", "");
            // These hold the raw request strings. Most of them are cleaned of escaped quotes below
            // and then parsed as JSON or XML.
            string strUser, strStatic, strHeader, strLine, strFooter;
            string strActivityJson = "", strBillWiseXml = "";
            string strSiteXml = "";
            string strApproveRemarks = "";
            int DDocID = 0;
            int IsOfflineDoc = 0;
            // Defaults to 1 when the user dictionary has no DeviceNodeID. Only values above 1
            // cause every line to be tagged with the device node.
            int deviceNodeID = 1;
            // vr is the outer response list that every early return and the final status reply
            // fill. dt holds the parsed footer rows and stays empty when the footer text contains
            // "NoData", which makes the footer mapping loop do nothing.
            var vr = new List<List<Dictionary<string, string>>>();
            var dt = new List<Dictionary<string, string>>();

            string DVoucherNo = "";
            string ccguid_d = "";
            string guid = "";
            // Each string read from the request here goes through Replace, Trim, Contains,
            // ToString or JSON parsing before any save happens. A null in any of them therefore
            // throws before a document is touched. AddressXml and AttachmentXml are the only ones
            // checked for null or empty first.
            strUser = so.Userarray;
            

            strStatic = so.StaticfieldsJson;
            strHeader = so.HeaderfieldsJson;
            strLine = so.lineitems;
            strFooter = so.Footeritems;
            DDocID = so.DDocID;

            DVoucherNo = so.DVoucherNo;
            ccguid_d = so.ccguid;
            guid = so.guid;
            IsOfflineDoc = so.IsOfflineDoc;
            strActivityJson = so.ActivityJson;
            strBillWiseXml = so.BillWiseXml;
            
            // Values can arrive JSON-encoded a second time, with inner quotes escaped and the
            // whole text wrapped in quotes. Replace turns each backslash-quote pair into a plain
            // quote, and Trim then strips every leading and trailing quote character. Example: the
            // text "{\"UserID\":\"5\"}" with its outer quotes becomes {"UserID":"5"}. A value that
            // itself legitimately ends with a quote also loses that quote.
            strUser = strUser.Replace("\\\"", "\"");
            strUser = strUser.Trim(new char[] { '"' });

            strBillWiseXml = strBillWiseXml.Replace("\\\"", "\"");
            strBillWiseXml = strBillWiseXml.Trim(new char[] { '"' });

            strStatic = strStatic.Replace("\\\"", "\"");
            strStatic = strStatic.Trim(new char[] { '"' });


            strHeader = strHeader.Replace("\\\"", "\"");
            strHeader = strHeader.Trim(new char[] { '"' });

            ccguid_d = ccguid_d.Replace("\\\"", "\"");
            ccguid_d = ccguid_d.Trim(new char[] { '"' });


            guid = guid.Replace("\\\"", "\"");
            guid = guid.Trim(new char[] { '"' });

            DVoucherNo = DVoucherNo.Replace("\\\"", "\"");
            DVoucherNo = DVoucherNo.Trim(new char[] { '"' });

            // "-1" is the client's marker for "no voucher number" and becomes an empty string. The
            // voucher number is used only when an existing document is being saved (DDocID above
            // zero).
            if (DVoucherNo.ToString() == "-1")
                DVoucherNo = "";
            // The regex replaces the value of any "Password" property with *** in the logged copy
            // only. strUser keeps the real value, which is stored in SessionManager.Password
            // below. The other payloads are logged in full.
            Logger.DebugLog("SaveDocument", "Userarray", System.Text.RegularExpressions.Regex.Replace(strUser, "\"Password\"\\s*:\\s*\"[^\"]*\"", "\"Password\":\"***\""));
            Logger.DebugLog("SaveDocument", "StaticfieldsJson", strStatic);
            Logger.DebugLog("SaveDocument", "HeaderfieldsJson", strHeader);
            Logger.DebugLog("SaveDocument", "lineitems", strLine);
            Logger.DebugLog("SaveDocument", "Footeritems", strFooter);
            Logger.DebugLog("SaveDocument", "DDocID", DDocID.ToString());
            Logger.DebugLog("SaveDocument", "DVoucherNo", DVoucherNo);
            Logger.DebugLog("SaveDocument", "ccguid", ccguid_d);
            Logger.DebugLog("SaveDocument", "guid", guid);
            Logger.DebugLog("SaveDocument", "IsOfflineDoc", IsOfflineDoc.ToString());
            Logger.DebugLog("SaveDocument", "ActivityJson", strActivityJson);
            Logger.DebugLog("SaveDocument", "BillWiseXml", strBillWiseXml);
            Logger.DebugLog("SaveDocument", "Userarray", "Start");
            // The user, static and header payloads must be flat JSON objects. Newtonsoft converts
            // numbers and booleans to strings, but a nested object or array as a value makes
            // DeserializeObject throw. Nothing catches that exception, so malformed input ends the
            // request before the session is touched.
            var dictUser = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(strUser);

            Logger.DebugLog("SaveDocument", "Userarray", "End");
            Logger.DebugLog("SaveDocument", "staticData", "Start");

            var staticData = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(strStatic);
            Logger.DebugLog("SaveDocument", "staticData", "End");
            Logger.DebugLog("SaveDocument", "HeaderData", "Start");
            var headerData = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(strHeader);
            Logger.DebugLog("SaveDocument", "HeaderData", "End");

            // Line items are a JSON array with one object per grid line, keyed by grid column
            // name. Line i of this array is later copied into grid row i, so the array order
            // decides the row order.
            var lineData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(strLine);
            // The test is a substring check. Any footer text containing "NoData" anywhere is
            // skipped instead of parsed.
            if (!strFooter.Contains("NoData"))
            {
                dt = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(strFooter);
            }

            // SessionManager is filled before the preferences are reloaded and before the view
            // model is built, and those later steps read the company, user, role and language from
            // it. Every key read with the indexer must be present in the user dictionary,
            // otherwise KeyNotFoundException ends the request. The location comes from the key
            // "LocatiomID" exactly as spelled, so the client must send that key.
            SessionManager.IsWebApplication = true;

            SessionManager.CompanyIndex = Convert.ToInt32(dictUser["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(dictUser["UserID"]);
            SessionManager.UserName = dictUser["UserName"];
            SessionManager.RoleID = Convert.ToInt32(dictUser["RoleID"]);
            // The location and division are parsed as 32-bit integers and then widened to long. A
            // value above the int range throws OverflowException even though the target holds a
            // long.
            SessionManager.LocationID = (long)Convert.ToInt32(dictUser["LocatiomID"]);
            SessionManager.DivisionID = (long)Convert.ToInt32(dictUser["DivisionID"]);
            SessionManager.LanguageID = Convert.ToInt32(dictUser["LangID"]);
            SessionManager.Password = dictUser["Password"];
            SessionManager.LanguageCode = "en-US";
            // Convert.ToDateTime parses with the server's current culture, so the client's date
            // text must match that culture's date order.
            SessionManager.AccountingDate = Convert.ToDateTime(dictUser["AccountingDate"]);
            SessionManager.AccountingFromMonth = Convert.ToInt32(dictUser["AccountingFromMonth"]);
            SessionManager.AccountingToMonth = Convert.ToInt32(dictUser["AccountingToMonth"]);
            SessionManager.CompanyName = Convert.ToString(dictUser["CompanyName"]);
            SessionManager.CompanyGUID = Convert.ToString(dictUser["CompanyGUID"]);
            // CCID picks the document definition for the view model, the activity fields, the
            // mobile-dimension lookup and the duplicate-number check. The CCID value 40090 also
            // switches on prefix generation and a different save call.
            int CCID = Convert.ToInt32(dictUser["CCID"]);
            if (dictUser.ContainsKey("DeviceNodeID"))
            {
                deviceNodeID = Convert.ToInt32(dictUser["DeviceNodeID"]);
            }
            // The preferences are emptied so that FillSessionMangerPreferences starts from an
            // empty collection and no earlier entry survives the reload.
            try
            {
                if (SessionManager.Preferences.Count > 0)
                {
                    SessionManager.Preferences.Clear();
                }
            }
            catch (Exception ex)
            {
                SessionManager.Preferences.Clear();
            }
            // These three calls run after the SessionManager fields are set. GetSessionManger
            // receives the user, role, language and company that were just read from the request.
            FillSessionMangerPreferences();
            RefreshListViewDef();
            GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);
            bool isEdit = false;
            Logger.DebugLog("AddEditDocumentViewModel", "AddEditDocumentViewModel", "Start");
            // The view model is always created in add mode (isEdit false). Saving an existing
            // document is signalled only through ScreenObject.DocID, VoucherNo and guid further
            // down. When an existing document is saved by any user whose name is not "admin"
            // (compared case-insensitively), the Save button is made visible.
            AddEditDocumentViewModel addViewModel = new AddEditDocumentViewModel(CCID, "", isEdit);
            if (DDocID > 0 && Convert.ToString(dictUser["UserName"]).ToLower().ToString() != "admin")
            {
                addViewModel.ButtonSave.Visible = true;
            }
            // AddressXml, approval remarks, the approval date and the attachments are applied
            // inside one try block. Any exception, such as malformed XML or a missing attribute,
            // is swallowed and the save continues with whatever was set before the failure.
            // Attachments parsed before a bad row stay in the list, while later rows and steps are
            // skipped.
            try
            {
                // strApproveRemarks carries the AddressXml value here. A null or empty value
                // becomes the "-1" marker so the following Replace and Trim never run on null.
                // "-1" then means "leave APIAddressXML unset".
                strApproveRemarks = !string.IsNullOrEmpty(so.AddressXml) ? so.AddressXml : "-1";
                strApproveRemarks = strApproveRemarks.Replace("\\\"", "\"");
                strApproveRemarks = strApproveRemarks.Trim(new char[] { '"' });
                if (!string.IsNullOrEmpty(strApproveRemarks) && strApproveRemarks.ToString() != "-1")
                {
                    addViewModel.APIAddressXML = strApproveRemarks;
                }
                // ApproveRemarks is optional. It gets the same quote cleaning as the other values,
                // and "-1" maps to an empty remark.
                if (dictUser.ContainsKey("ApproveRemarks"))
                {
                    dictUser["ApproveRemarks"] = dictUser["ApproveRemarks"].Replace("\\\"", "\"");
                    dictUser["ApproveRemarks"] = dictUser["ApproveRemarks"].Trim(new char[] { '"' });
                    if (dictUser["ApproveRemarks"] == "-1")
                        dictUser["ApproveRemarks"] = "";
                    addViewModel.Remarks.Text = dictUser["ApproveRemarks"];
                }
                // The approval or rejection date is today's date with the time set to midnight. It
                // is formatted as dd/MMM/yyyy and parsed back with Convert.ToDateTime, so the
                // current culture must accept the abbreviated month name in that text.
                DateTime d = System.DateTime.Now;
                d = Convert.ToDateTime(d.Date);
                String newfromShort = d.ToString("dd/MMM/yyyy");
                addViewModel.AppRejDate.Date = Convert.ToDateTime(newfromShort);

                // The attachment XML must have an AttachmentsXML root with Row children. Each Row
                // needs the attributes AttachmentID, FilePath, ActualFileName, RelativeFileName,
                // FileExtension, FileDescription and GUID. A missing attribute gives a null node
                // and throws, and AttachmentID must parse as Int64. Parsed rows are appended to
                // the attachment list that the view model already holds.
                strSiteXml = !string.IsNullOrEmpty(so.AttachmentXml) ? so.AttachmentXml : "-1";
                strSiteXml = strSiteXml.Replace("\\\"", "\"");
                strSiteXml = strSiteXml.Trim(new char[] { '"' });
                if (!string.IsNullOrEmpty(strSiteXml) && strSiteXml.ToString() != "-1")
                {
                    XmlDocument _xmlDoc = new XmlDocument();
                    _xmlDoc.LoadXml(strSiteXml);

                    AddAttachmentViewModel Att = new AddAttachmentViewModel();
                    XmlNodeList Textnodelist = _xmlDoc.SelectNodes("/AttachmentsXML/Row");
                    foreach (XmlNode node in Textnodelist)
                    {
                        // A new object is created for each row so that list entries do not share
                        // state. The instance created before the loop is never added to the list.
                        Att = new AddAttachmentViewModel();
                        Att.AttachmentID = Convert.ToInt64(node.Attributes["AttachmentID"].Value);
                        Att.FilePath = node.Attributes["FilePath"].Value;
                        Att.ActualFileName = node.Attributes["ActualFileName"].Value;
                        Att.RelativeFileName = node.Attributes["RelativeFileName"].Value;
                        Att.FileExtension = node.Attributes["FileExtension"].Value;
                        Att.FileDescription = node.Attributes["FileDescription"].Value;
                        Att.guid = node.Attributes["GUID"].Value;
                        Att.AllowInPrintVisible = false;
                        Att.isfrmProduct = false;
                        addViewModel.ViewAttachments.AttachmentsList.Add(Att);
                    }


                }
            }
            catch (System.Exception ex)
            {

            }

            Logger.DebugLog("AddEditDocumentViewModel", "AddEditDocumentViewModel", "End");
            // Cost center 40090 turns on prefix generation here. The same CCID also selects a
            // separate SaveInventoryDocument call with fixed arguments further down.
            if (CCID == 40090)
            {
                addViewModel.GenratePrefix = true;
            }

            // "-1" means "no activities". Otherwise the custom activity fields for CCID are loaded
            // first, because ActivityDocXml needs them to turn the JSON into a DataTable. The
            // table becomes the activity grid, and the filled ViewActivities replaces the one on
            // the document view model. A null ActivityJson throws at this ToString call.
            if (strActivityJson.ToString() != "-1")
            {
                ObservableCollection<PactControlData> Fields = new ObservableCollection<PactControlData>();
                ActivitiesViewModel actModel = new ActivitiesViewModel();
                actModel.LoadCustomFields(CCID);
                Fields = actModel.Fields;
                ViewActivitiesViewModel viewAct = new ViewActivitiesViewModel();
                viewAct.CostCenterID = CCID;

                viewAct.ActivitisActualData();
                DataTable dt1 = ActivityDocXml(viewAct, strActivityJson.ToString(), Fields);
                viewAct.ActivityGridData = dt1;
                actModel.ViewActivities = viewAct;
                addViewModel.ViewActivities = actModel.ViewActivities;
            }

            // A DocID of 0 saves a new document. The voucher number and guid sent by the client
            // are applied only when DocID is above zero, so for a new document they are ignored.
            // The cost center guid is always applied.
            addViewModel.ScreenObject.DocID = DDocID;
            addViewModel.ScreenObject.CCguid = ccguid_d;
            if (DDocID > 0)
            {
                addViewModel.ScreenObject.VoucherNo = DVoucherNo;
                addViewModel.ScreenObject.guid = guid;
            }
            // An "id" entry typed Int64 is put into both column-type maps first. The loops below
            // add a type only for names not already present, so this entry overrides the actual
            // DataType of any id column in the grids.
            if (!addViewModel.ScreenObject.GridColumnType.ContainsKey("id"))
            {
                addViewModel.ScreenObject.GridColumnType.Add("id", "Int64");
            }
            if (!addViewModel.ScreenObject.footerGridColumnType.ContainsKey("id"))
            {
                addViewModel.ScreenObject.footerGridColumnType.Add("id", "Int64");
            }
            // The "BillWise" action means the client is sending bill-wise allocations. The XML is
            // handed to the view model, and a placeholder "BillWise" entry is added to
            // IgnoreOnSave.
            if (dictUser["Action"] == "BillWise")
            {
                Logger.DebugLog("AddEditDocumentViewModelBillWise", "AddEditDocumentViewModelBillWise", strBillWiseXml);
                addViewModel.BillWiseXML = strBillWiseXml;
                addViewModel.IgnoreOnSave.Add("BillWise", "");
            }
            // For inventory documents whose screen preference Alwaysnewreference is true, the
            // bill-wise XML is applied whatever the action is. The "-1" no-data marker becomes an
            // empty string. The indexer assignment sets the placeholder whether or not the
            // BillWise branch above already added it. A preference value that Convert.ToBoolean
            // cannot read throws here, outside any try.
            if (!string.IsNullOrEmpty(strBillWiseXml) && addViewModel.ScreenObject.IsInventory && addViewModel.ScreenObject.Preferences.ContainsKey("Alwaysnewreference") && Convert.ToBoolean(addViewModel.ScreenObject.Preferences["Alwaysnewreference"]))
            {
                Logger.DebugLog("AddEditDocumentViewModelAlwaysnewreferenceBillwise", "AddEditDocumentViewModelAlwaysnewreferenceBillwise", strBillWiseXml);
                if (strBillWiseXml != "-1")
                {
                    addViewModel.BillWiseXML = strBillWiseXml;
                }
                else
                {
                    addViewModel.BillWiseXML = "";
                }
                addViewModel.IgnoreOnSave["BillWise"] = "";
            }

            // The MobileDeviceDimension preference holds a cost center id. Subtracting 50000 gives
            // the suffix of the matching grid column. Example: a preference of 50012 gives
            // "dcCCNID12". When the preference is absent, mobileDimensionColumn stays empty. Any
            // error in this block is only logged, and the save goes on without the extra column.
            string mobileDimensionColumn = "";
            Logger.DebugLog("AddEditDocumentViewModel", "MobileDeviceDimension", "Start");
            try
            {
                if (SessionManager.Preferences.ContainsKey("MobileDeviceDimension"))
                {
                    mobileDimensionColumn = "dcCCNID" + Convert.ToString(Convert.ToInt32(SessionManager.Preferences["MobileDeviceDimension"]) - 50000);
                    // The column is created only when the grid lacks it. Adm_CostCenterDef is
                    // asked for the definition of a column with that system name in this cost
                    // center. If no row comes back, nothing is added.
                    if (!addViewModel.ScreenObject.GridData.Columns.Contains(mobileDimensionColumn))
                    {
                        DataSet dimensionDs = new ReportLayout().GetDataSet("Select CostCenterColID from Adm_CostCenterDef with(nolock) where CostCenterID=" + CCID + " and SysColumnName ='" + mobileDimensionColumn + "'");
                        if (dimensionDs != null && dimensionDs.Tables.Count > 0 && dimensionDs.Tables[0].Rows.Count > 0)
                        {
                            // A text column and a "_Key" column of type long are added in pairs. A
                            // list-box DgColumn is then registered, with its display and value
                            // members pointing at them and its ID taken from the first row's
                            // CostCenterColID.
                            addViewModel.ScreenObject.GridData.Columns.Add(mobileDimensionColumn, typeof(string));
                            addViewModel.ScreenObject.GridData.Columns.Add(mobileDimensionColumn + "_Key", typeof(long));
                            DgColumn dimensionColumn = new DgColumn();
                            dimensionColumn.ID = Convert.ToString(dimensionDs.Tables[0].Rows[0][0]);
                            dimensionColumn.Header = "MobileDeviceDimension";
                            dimensionColumn.TypeID = 1;
                            dimensionColumn.DisplayMember = mobileDimensionColumn.ToString();
                            dimensionColumn.ValueMember = mobileDimensionColumn.ToString() + "_Key";
                            dimensionColumn.CostCenterID = Convert.ToInt32(SessionManager.Preferences["MobileDeviceDimension"]);
                            dimensionColumn.DataType = "LISTBOX";
                            dimensionColumn.IsColumnUserDefined = true;
                            if (!addViewModel.ScreenObject.ColumnSource.Contains(dimensionColumn))
                            {
                                addViewModel.ScreenObject.ColumnSource.Add(dimensionColumn);
                            }
                            // The "_Key" type is registered early only when a device node above 1
                            // will be written. Otherwise the loop below registers it from the
                            // column's DataType.Name, which for typeof(long) is also "Int64".
                            if (deviceNodeID > 1 && !addViewModel.ScreenObject.GridColumnType.ContainsKey(mobileDimensionColumn.ToString() + "_Key"))
                            {
                                addViewModel.ScreenObject.GridColumnType.Add(mobileDimensionColumn.ToString() + "_Key", "Int64");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.DebugLog("AddEditDocumentViewModel", "MapMobileDeviceDimension " + ex, "");
            }
            Logger.DebugLog("AddEditDocumentViewModel", "MobileDeviceDimension", "End");

            // Any grid column still without an entry in GridColumnType is typed by its
            // DataType.Name, for example "Double", "Int64", "String" or "DateTime". The line-copy
            // switch below handles only those four names. A column typed, say, "Decimal" or
            // "Boolean" therefore gets no value from the line items.
            for (int i = 0; i < addViewModel.ScreenObject.GridData.Columns.Count; i++)
            {
                if (!addViewModel.ScreenObject.GridColumnType.ContainsKey(addViewModel.ScreenObject.GridData.Columns[i].ColumnName))
                {
                    addViewModel.ScreenObject.GridColumnType.Add(addViewModel.ScreenObject.GridData.Columns[i].ColumnName, addViewModel.ScreenObject.GridData.Columns[i].DataType.Name);
                }
            }
            // The same name-to-type registration is done for the footer grid, so the footer copy
            // switch can look up each footer column.
            for (int i = 0; i < addViewModel.ScreenObject.FooterGridData.Columns.Count; i++)
            {
                if (!addViewModel.ScreenObject.footerGridColumnType.ContainsKey(addViewModel.ScreenObject.FooterGridData.Columns[i].ColumnName))
                {
                    addViewModel.ScreenObject.footerGridColumnType.Add(addViewModel.ScreenObject.FooterGridData.Columns[i].ColumnName, addViewModel.ScreenObject.FooterGridData.Columns[i].DataType.Name);
                }
            }

            Logger.DebugLog("SaveDocument", "StaticFieldsMapping", "Start");
            // Static fields are matched to staticData by DBColumnID as a string key, except
            // currency fields, which are matched by DBColumnName. The is-tests run in order and
            // the first match wins. Keys missing from staticData leave the control unchanged.
            for (int i = 0; i < addViewModel.ScreenObject.HeaderFields.Count; i++)
            {
                if (addViewModel.ScreenObject.HeaderFields[i] is PactVoucherDateData)
                {
                    PactVoucherDateData documentDate = (PactVoucherDateData)addViewModel.ScreenObject.HeaderFields[i];
                    // The voucher date sets both the control and addViewModel.DocumentDate, so the
                    // document date used for saving follows the static payload.
                    if (staticData.ContainsKey(documentDate.DBColumnID.ToString()))
                    {
                        documentDate.Date = Convert.ToDateTime(staticData[documentDate.DBColumnID.ToString()]);
                        addViewModel.DocumentDate = Convert.ToDateTime(staticData[documentDate.DBColumnID.ToString()]); ;
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactExtraFieldDateData)
                {
                    PactExtraFieldDateData C_dt = (PactExtraFieldDateData)addViewModel.ScreenObject.HeaderFields[i];
                    if (staticData.ContainsKey(C_dt.DBColumnID.ToString()))
                    {
                        // A date of 01/01/1900 counts as blank and leaves the control unchanged.
                        // The value is formatted with the invariant culture and a date-only
                        // pattern, so any time part is ignored. Example: "1900-01-01 10:00" still
                        // counts as blank.
                        DateTime fieldDate = Convert.ToDateTime(staticData[C_dt.DBColumnID.ToString()]);
                        if (fieldDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) != "01/01/1900")
                        {
                            C_dt.Date = Convert.ToDateTime(staticData[C_dt.DBColumnID.ToString()]);
                        }
                    }

                    // continue skips the remaining type tests for this field. This is equivalent
                    // to falling through, because the other branches are all else-ifs.
                    continue;
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactListBoxData)
                {
                    // Empty values leave the list box untouched. If DBColumnName contains "to" in
                    // any letter case and a key "<id>to" exists, that key's value is used instead.
                    // Example: DBColumnID 12 with DBColumnName "ToAccount" reads "12to" when it is
                    // present. The value must parse as Int64, and the raw text is also stored as
                    // Text.
                    PactListBoxData C_frm = (PactListBoxData)addViewModel.ScreenObject.HeaderFields[i];
                    if (staticData.ContainsKey(C_frm.DBColumnID.ToString()))
                    {
                        if (!string.IsNullOrEmpty(staticData[C_frm.DBColumnID.ToString()]))
                        {
                            if (C_frm.DBColumnName != null && C_frm.DBColumnName.ToLower().Contains("to") && staticData.ContainsKey(C_frm.DBColumnID.ToString() + "to"))
                            {
                                C_frm.SelectedValue = Convert.ToInt64(staticData[C_frm.DBColumnID.ToString() + "to"]);
                                C_frm.Text = staticData[C_frm.DBColumnID.ToString() + "to"];
                            }
                            else
                            {
                                C_frm.SelectedValue = Convert.ToInt64(staticData[C_frm.DBColumnID.ToString()]);
                                C_frm.Text = staticData[C_frm.DBColumnID.ToString()];
                            }
                        }
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                {
                    // For code-name list boxes, a non-empty "<id>to" value takes priority without
                    // any check of the column name. continue then skips the plain-key branch.
                    // Without a usable "to" value the plain DBColumnID key is read and parsed as
                    // Int64.
                    PactCodeNameListBoxData C_frm = (PactCodeNameListBoxData)addViewModel.ScreenObject.HeaderFields[i];
                    if (staticData.ContainsKey(C_frm.DBColumnID.ToString() + "to"))
                    {
                        if (!string.IsNullOrEmpty(staticData[C_frm.DBColumnID.ToString() + "to"]))
                        {
                            C_frm.SelectedValue = Convert.ToInt64(staticData[C_frm.DBColumnID.ToString() + "to"]);
                            continue;
                        }
                    }
                    if (staticData.ContainsKey(C_frm.DBColumnID.ToString()))
                    {
                        if (!string.IsNullOrEmpty(staticData[C_frm.DBColumnID.ToString()]))
                        {
                            if (C_frm.DBColumnName != null && C_frm.DBColumnName.ToLower().Contains("to") && staticData.ContainsKey(C_frm.DBColumnID.ToString() + "to"))
                            {
                                C_frm.SelectedValue = Convert.ToInt64(staticData[C_frm.DBColumnID.ToString() + "to"]);
                            }
                            else
                            {
                                C_frm.SelectedValue = Convert.ToInt64(staticData[C_frm.DBColumnID.ToString()]);
                            }
                        }
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactTextBoxData)
                {
                    PactTextBoxData C_txt = (PactTextBoxData)addViewModel.ScreenObject.HeaderFields[i];
                    if (staticData.ContainsKey(C_txt.DBColumnID.ToString()))
                    {

                        C_txt.Text = staticData[C_txt.DBColumnID.ToString()];
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactCurrencyData)
                {
                    // When the currency key is present, an "ExchangeRate" key must also be present
                    // in staticData, otherwise KeyNotFoundException ends the request. The currency
                    // value is assigned as a string, not parsed.
                    PactCurrencyData ec = (PactCurrencyData)addViewModel.ScreenObject.HeaderFields[i];
                    if (staticData.ContainsKey(ec.DBColumnName.ToString()))
                    {
                        ec.Currency.SelectedValue = staticData[ec.DBColumnName.ToString()];
                        ec.ExchangeRate.Text = staticData["ExchangeRate"];
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactComboBoxData)
                {
                    PactComboBoxData pc = (PactComboBoxData)addViewModel.ScreenObject.HeaderFields[i];
                    if (staticData.ContainsKey(pc.DBColumnID.ToString()))
                    {
                        pc.SelectedValue = staticData[pc.DBColumnID.ToString()];
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactSelectionBoxData)
                {
                    PactSelectionBoxData psb = (PactSelectionBoxData)addViewModel.ScreenObject.HeaderFields[i];
                    if (staticData.ContainsKey(psb.DBColumnID.ToString()))
                    {
                        psb.Text = staticData[psb.DBColumnID.ToString()];
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactComboTextData)
                {
                    PactComboTextData ctd = (PactComboTextData)addViewModel.ScreenObject.HeaderFields[i];
                    // The document-number field carries the number under its DBColumnID key and
                    // the prefix under "<id>txt". Both keys must be present when the number key
                    // is. The prefix also selects the value of the document's DocPrefix combo box.
                    if (staticData.ContainsKey(ctd.DBColumnID.ToString()))
                    {
                        ctd.TextBox.Text = staticData[ctd.DBColumnID.ToString()];
                        addViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue = staticData[ctd.DBColumnID.ToString() + "txt"];
                        if (IsOfflineDoc > 0) //added for preventing duplicate record issue in mobile
                        {
                            try
                            {
                                // The code number is fetched for CCID plus prefix. A further
                                // lookup runs only when the sent number is at most that current
                                // number. Example: current 120 with sent 118 triggers the lookup,
                                // while sent 121 skips it. Non-numeric numbers throw into the
                                // empty catch, and the save goes on.
                                ArrayList paramenters = new ArrayList();

                                paramenters.Add(Convert.ToInt32(dictUser["CCID"]));
                                paramenters.Add(staticData[ctd.DBColumnID.ToString() + "txt"].ToString());
                                paramenters.Add(SessionManager.UserID);
                                paramenters.Add(SessionManager.LanguageID);
                                DBHandler dbHandler = new DBHandler();
                                DataSet Ds = new DataSet();
                                Ds = dbHandler.GetCurrentCodeNumber(SessionManager.CompanyIndex, paramenters);
                                if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[0].Rows.Count > 0 && !string.IsNullOrEmpty(Ds.Tables[0].Rows[0]["CurrentCodeNumber"].ToString()))
                                {
                                    if (Convert.ToInt32(staticData[ctd.DBColumnID.ToString()]) <= Convert.ToInt32(Ds.Tables[0].Rows[0]["CurrentCodeNumber"].ToString()))
                                    {
                                        ReportLayout Mobile1 = new ReportLayout();
                                        // Single quotes in the prefix and number are doubled
                                        // before they are embedded in the SQL text. If a DocID
                                        // above zero comes back for the same cost center, prefix
                                        // and number, the method returns at once with type "-999".
                                        // Nothing is saved in that case, and the header mapping
                                        // stops at this field.
                                        DataSet Ds2 = Mobile1.GetDataSet("Select DocID from Inv_DocDetails with(nolock) where CostCenterID=" + Convert.ToInt32(dictUser["CCID"]) + " and DocPrefix='" + staticData[ctd.DBColumnID.ToString() + "txt"].ToString().Replace("'", "''") + "' and DocNumber='" + Convert.ToString(staticData[ctd.DBColumnID.ToString()]).Replace("'", "''") + "'");
                                        if (Ds2 != null && Ds2.Tables.Count > 0 && Ds2.Tables[0].Rows.Count > 0 && Convert.ToInt32(Ds2.Tables[0].Rows[0]["DocID"].ToString()) > 0)
                                        {
                                            var vr11 = new List<Dictionary<string, string>>();
                                            var vl11 = new Dictionary<string, string>();
                                            vl11.Add("msg", "Save Error, Record already exist with the docno : " + staticData[ctd.DBColumnID.ToString()]);
                                            vl11.Add("type", "-999");
                                            vr11.Add(vl11);
                                            vr.Add(vr11);
                                            var resposeReal = Request.CreateResponse(HttpStatusCode.Created, vr);
                                            return resposeReal;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
            }
            Logger.DebugLog("SaveDocument", "StaticFieldsMapping", "End");
            Logger.DebugLog("SaveDocument", "HeaderFieldsMapping", "Start");
            // Custom tab fields are matched to headerData by DBColumnID and follow the same
            // list-box rules as the static fields. Unlike the static mapping, extra-field dates
            // here do not treat 01/01/1900 as blank. Only the types tested here receive values,
            // and other field types are left as built.
            for (int i = 0; i < addViewModel.ScreenObject.CustomTab.Pages.Count; i++)
            {
                for (int j = 0; j < addViewModel.ScreenObject.CustomTab.Pages[i].Fields.Count; j++)
                {
                    if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactTextBoxData)
                    {
                        PactTextBoxData C_text = (PactTextBoxData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (headerData.ContainsKey(C_text.DBColumnID.ToString()))
                        {
                            C_text.Text = headerData[C_text.DBColumnID.ToString()];
                        }
                    }
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactListBoxData)
                    {
                        PactListBoxData C_frm = (PactListBoxData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (headerData.ContainsKey(C_frm.DBColumnID.ToString()))
                        {
                            if (!string.IsNullOrEmpty(headerData[C_frm.DBColumnID.ToString()]))
                            {
                                if (C_frm.DBColumnName != null && C_frm.DBColumnName.ToLower().Contains("to") && headerData.ContainsKey(C_frm.DBColumnID.ToString() + "to"))
                                {
                                    C_frm.SelectedValue = Convert.ToInt64(headerData[C_frm.DBColumnID.ToString() + "to"]);
                                    C_frm.Text = headerData[C_frm.DBColumnID.ToString() + "to"];
                                }
                                else
                                {
                                    C_frm.SelectedValue = Convert.ToInt64(headerData[C_frm.DBColumnID.ToString()]);
                                    C_frm.Text = headerData[C_frm.DBColumnID.ToString()];
                                }
                            }
                        }
                    }
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactCodeNameListBoxData)
                    {
                        PactCodeNameListBoxData C_frm = (PactCodeNameListBoxData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (headerData.ContainsKey(C_frm.DBColumnID.ToString() + "to"))
                        {
                            if (!string.IsNullOrEmpty(headerData[C_frm.DBColumnID.ToString() + "to"]))
                            {
                                C_frm.SelectedValue = Convert.ToInt64(headerData[C_frm.DBColumnID.ToString() + "to"]);
                                continue;
                            }
                        }
                        if (headerData.ContainsKey(C_frm.DBColumnID.ToString()))
                        {
                            if (!string.IsNullOrEmpty(headerData[C_frm.DBColumnID.ToString()]))
                            {
                                if (C_frm.DBColumnName != null && C_frm.DBColumnName.ToLower().Contains("to") && headerData.ContainsKey(C_frm.DBColumnID.ToString() + "to"))
                                {
                                    C_frm.SelectedValue = Convert.ToInt64(headerData[C_frm.DBColumnID.ToString() + "to"]);
                                }
                                else
                                {
                                    C_frm.SelectedValue = Convert.ToInt64(headerData[C_frm.DBColumnID.ToString()]);
                                }
                            }
                        }
                    }
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactExtraFieldDateData)
                    {
                        PactExtraFieldDateData C_dt = (PactExtraFieldDateData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (headerData.ContainsKey(C_dt.DBColumnID.ToString()))
                        {
                            C_dt.Date = Convert.ToDateTime(headerData[C_dt.DBColumnID.ToString()]);
                        }
                    }
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactSelectionBoxData)
                    {
                        PactSelectionBoxData C_txt = (PactSelectionBoxData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (headerData.ContainsKey(C_txt.DBColumnID.ToString()))
                        {
                            C_txt.Text = headerData[C_txt.DBColumnID.ToString()];
                        }                        
                    }
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactDateTimeData)
                    {
                        // Time-only fields get the fixed date 1/1/1900 prefixed, so a value like
                        // "14:30" becomes that time on a constant base date. continue keeps the
                        // plain date parse below from running on the same text.
                        PactDateTimeData C_dt = (PactDateTimeData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (C_dt.ShowTimePicker)
                        {
                            if (headerData.ContainsKey(C_dt.DBColumnID.ToString()))
                            {
                                C_dt.Date = Convert.ToDateTime("1/1/1900 " + headerData[C_dt.DBColumnID.ToString()]);
                                continue;
                            }
                        }
                        if (headerData.ContainsKey(C_dt.DBColumnID.ToString()))
                        {
                            C_dt.Date = Convert.ToDateTime(headerData[C_dt.DBColumnID.ToString()]);
                        }
                    }
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactComboBoxData)
                    {
                        PactComboBoxData C_frm = (PactComboBoxData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (headerData.ContainsKey(C_frm.DBColumnID.ToString()))
                        {
                            C_frm.SelectedValue = headerData[C_frm.DBColumnID.ToString()];
                        }
                    }
                }
            }
            Logger.DebugLog("SaveDocument", "HeaderFieldsMapping", "End");
            Logger.DebugLog("SaveDocument", "LineitemsFieldsMapping", "Start");
            // The grid grows until it has at least as many rows as line items. New rows get
            // DocSeqNo = current row count + 1 before being added. Example: 2 existing rows and 5
            // lines add rows numbered 3, 4 and 5, each with DocDetailsID 0. The grid never
            // shrinks, so extra existing rows keep their values. The grid must have DocSeqNo and
            // DocDetailsID columns.
            if (Convert.ToInt32(addViewModel.ScreenObject.GridData.Rows.Count) < Convert.ToInt32(lineData.Count))
            {
                for (int i = Convert.ToInt32(lineData.Count) - Convert.ToInt32(addViewModel.ScreenObject.GridData.Rows.Count), j = 0; j < i; j++)
                {
                    DataRow dr = addViewModel.ScreenObject.GridData.NewRow();
                    dr["DocSeqNo"] = addViewModel.ScreenObject.GridData.Rows.Count + 1;
                    dr["DocDetailsID"] = 0;
                    addViewModel.ScreenObject.GridData.Rows.Add(dr);
                }
            }
            // For existing documents the sequence numbers are refreshed after rows are added and
            // before line values are copied in.
            if (DDocID > 0)
            {
                addViewModel.ScreenObject.UpdateSequence();
            }
            // Every line is tagged with the device node under the dimension's "_Key" column,
            // overwriting any value the client sent. Because the column was registered as Int64,
            // the copy loop stores it as a long.
            if (deviceNodeID > 1)
            {
                for (int j = 0; j < lineData.Count; j++)
                {
                    if (lineData[j].ContainsKey(mobileDimensionColumn.ToString() + "_Key"))
                    {
                        lineData[j][mobileDimensionColumn.ToString() + "_Key"] = deviceNodeID.ToString();
                    }
                    else
                    {
                        lineData[j].Add(mobileDimensionColumn.ToString() + "_Key", deviceNodeID.ToString());
                    }
                }
            }
            // Line i is copied into grid row i for each column present both in the line dictionary
            // and in the grid with a handled type. For Double and Int64 an empty string becomes 0.
            // For DateTime an empty string leaves the cell as it was. Strings are copied as they
            // are. Numbers and dates are parsed with the current culture, and a value that cannot
            // be parsed throws, since there is no try here.
            for (int i = 0; i < lineData.Count; i++)
            {
                for (int j = 0; j < addViewModel.ScreenObject.GridData.Columns.Count; j++)
                {
                    if (lineData[i].ContainsKey(addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()))
                    {
                        if (addViewModel.ScreenObject.GridData.Columns.Contains(addViewModel.ScreenObject.GridData.Columns[j].ColumnName))
                        {
                            if (addViewModel.ScreenObject.GridColumnType.ContainsKey(addViewModel.ScreenObject.GridData.Columns[j].ColumnName))
                            {
                                switch (addViewModel.ScreenObject.GridColumnType[addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()])
                                {
                                    case "Double":
                                        addViewModel.ScreenObject.GridData.Rows[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] = lineData[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] == "" ? 0.00 : Convert.ToDouble(lineData[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName]);
                                        try
                                        {
                                            // For dcNum columns the same number is also written
                                            // into the column named "dcCalc" plus this column's
                                            // name. If that write throws, the catch keeps the main
                                            // value already stored.
                                            if (addViewModel.ScreenObject.GridData.Columns[j].ColumnName.Contains("dcNum"))
                                            {
                                                for (int k = 0; k < addViewModel.ScreenObject.GridData.Columns.Count; k++)
                                                {
                                                    if (addViewModel.ScreenObject.GridData.Columns.Contains("dcCalc" + addViewModel.ScreenObject.GridData.Columns[k].ColumnName))
                                                    {
                                                        addViewModel.ScreenObject.GridData.Rows[i][("dcCalc" + addViewModel.ScreenObject.GridData.Columns[j].ColumnName)] = (lineData[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] == "" ? 0.00 : Convert.ToDouble(lineData[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName]));
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {

                                        }
                                        break;
                                    case "DateTime":
                                        if (lineData[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()] != "")
                                        {
                                            addViewModel.ScreenObject.GridData.Rows[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] = Convert.ToDateTime(lineData[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                        }
                                        break;
                                    case "Int64":
                                        addViewModel.ScreenObject.GridData.Rows[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] = lineData[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()] == "" ? 0 : Convert.ToInt64(lineData[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                        break;
                                    case "String":
                                        addViewModel.ScreenObject.GridData.Rows[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] = Convert.ToString(lineData[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            Logger.DebugLog("SaveDocument", "LineitemsFieldsMapping", "End");
            Logger.DebugLog("SaveDocument", "FooteritemsFieldsMapping", "Start");
            // Footer values are written only into the last footer row, when the loop index equals
            // Rows.Count - 1. With one footer row only the first footer entry is used, and with
            // none nothing is written. Key presence is checked on the first footer entry. Empty
            // numbers become 0, and empty dates leave the cell unchanged.
            for (int i = 0; i < dt.Count; i++)
            {
                for (int j = 0; j < addViewModel.ScreenObject.FooterGridData.Columns.Count; j++)
                {
                    if (dt[0].ContainsKey(addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()))
                    {
                        if (addViewModel.ScreenObject.FooterGridData.Columns.Contains(addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName))
                        {
                            if (addViewModel.ScreenObject.footerGridColumnType.ContainsKey(addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName))
                            {
                                switch (addViewModel.ScreenObject.footerGridColumnType[addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()])
                                {
                                    case "Double":
                                        if (addViewModel.ScreenObject.FooterGridData.Rows.Count - 1 == i)
                                        {
                                            addViewModel.ScreenObject.FooterGridData.Rows[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName] = dt[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName] == "" ? 0 : Convert.ToDouble(dt[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName]);
                                        }
                                        break;
                                    case "DateTime":
                                        if (addViewModel.ScreenObject.FooterGridData.Rows.Count - 1 == i)
                                        {
                                            if (dt[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()] != "")
                                            {
                                                addViewModel.ScreenObject.FooterGridData.Rows[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName] = Convert.ToDateTime(dt[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()]);
                                            }
                                        }
                                        break;
                                    case "Int64":
                                        if (addViewModel.ScreenObject.FooterGridData.Rows.Count - 1 == i)
                                        {
                                            addViewModel.ScreenObject.FooterGridData.Rows[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName] = dt[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()] == "" ? 0 : Convert.ToInt64(dt[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()]);
                                        }
                                        break;
                                    case "String":
                                        if (addViewModel.ScreenObject.FooterGridData.Rows.Count - 1 == i)
                                        {
                                            addViewModel.ScreenObject.FooterGridData.Rows[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName] = Convert.ToString(dt[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()]);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            Logger.DebugLog("SaveDocument", "FooteritemsFieldsMapping", "End");

            var vr1 = new List<Dictionary<string, string>>();
            // The warning pass runs only when WarnonSave is "-1". It ends in a reply with type
            // "-1", SavedDocID "0" and an empty voucher number, and no save call runs. Any other
            // WarnonSave value skips the pass.
            if (dictUser.ContainsKey("WarnonSave") && !string.IsNullOrEmpty(dictUser["WarnonSave"]) && Convert.ToString(dictUser["WarnonSave"]) == "-1")
            {
                Logger.DebugLog("SaveInventoryDocument", "ValidateDataonSave", "Start");
                string warningMsg = "";
                string oldValue = "";
                // The name column checked depends on the voucher kind: ProductName for inventory,
                // AccountName otherwise. A DBNull cell is not null, but Convert.ToString turns it
                // into "", so rows without a name are skipped.
                for (int i = 0; i < addViewModel.ScreenObject.GridData.Rows.Count; i++)
                {
                    oldValue = "";
                    if (addViewModel.IsInventoryVoucher)
                    {
                        if (addViewModel.ScreenObject.GridData.Columns.Contains("ProductName"))
                        {
                            if (addViewModel.ScreenObject.GridData.Rows[i]["ProductName"] != null)
                            {
                                oldValue = Convert.ToString(addViewModel.ScreenObject.GridData.Rows[i]["ProductName"]);
                            }
                        }
                    }
                    else
                    {
                        if (addViewModel.ScreenObject.GridData.Columns.Contains("AccountName"))
                        {
                            if (addViewModel.ScreenObject.GridData.Rows[i]["AccountName"] != null)
                            {
                                oldValue = Convert.ToString(addViewModel.ScreenObject.GridData.Rows[i]["AccountName"]);
                            }
                        }
                    }
                    if (oldValue != "")
                    {
                        for (int j = 0; j < addViewModel.ScreenObject.ColumnSource.Count; j++)
                        {
                            // A true result from ValidateDataonSave returns only if it also left a
                            // non-empty tempWarningMsg preference. The first such row and column
                            // produce the reply, and later rows are not checked.
                            if (addViewModel.ValidateDataonSave(addViewModel.ScreenObject.ColumnSource[j], addViewModel.ScreenObject.GridData.Rows[i]))
                            {
                                vr1 = new List<Dictionary<string, string>>();
                                var vl11 = new Dictionary<string, string>();
                                if (addViewModel.ScreenObject.Preferences.ContainsKey("tempWarningMsg") && !string.IsNullOrEmpty(addViewModel.ScreenObject.Preferences["tempWarningMsg"]))
                                {
                                    vl11.Add("msg", "Warning: " + Convert.ToString(addViewModel.ScreenObject.Preferences["tempWarningMsg"]));
                                    vl11.Add("type", "-1");
                                    vl11.Add("SavedDocID", "0");
                                    vl11.Add("SavedStatusID", "0");
                                    vl11.Add("SavedVoucherNo", "");
                                    vr1.Add(vl11);
                                    vr.Add(vr1);
                                    return Request.CreateResponse(HttpStatusCode.Created, vr);
                                }
                            }

                        }
                    }
                }
                // Each text-like control with an expression is evaluated against fldDict. A result
                // of "1" with Action 3 or 4 records that control's message. Errors in one
                // expression are ignored and the loop moves on to the next control.
                foreach (PactControlData control in addViewModel.ScreenObject._TextFields)
                {
                    if (control is PactTextBoxData || control is PactComboBoxData || control is PactListBoxData || control is PactHistoryData || control is PactSelectionBoxData || control is PactExtraFieldDateData)
                    {
                        try
                        {
                            if (control.Expression != null && control.Expression != "")
                            {
                                object objDict = addViewModel.fldDict;
                                object result = (object)(eval.EvaluateExpression(control.Expression, ref objDict)).ToString();
                                if (result.ToString() == "1")
                                {
                                    if (control.Action == 1 || control.Action == 3 || control.Action == 4)
                                    {
                                        if (control.Action == 3 || control.Action == 4)
                                        {
                                            warningMsg = control.Message;
                                        }
                                    }

                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }


                // Header fields are evaluated only when their label is non-empty and is a key of
                // fldDict. A later match overwrites the message recorded by the text-field loop.
                foreach (var item in addViewModel.ScreenObject.HeaderFields)
                {
                    if (item is PactControlData)
                    {
                        if (!string.IsNullOrEmpty(((PactControlData)item).Lbl) && addViewModel.fldDict.ContainsKey(((PactControlData)item).Lbl))
                        {
                            try
                            {
                                if (((PactControlData)item).Expression != null && ((PactControlData)item).Expression != "")
                                {
                                    object objDict = addViewModel.fldDict;
                                    object result = (object)(eval.EvaluateExpression(((PactControlData)item).Expression, ref objDict)).ToString();
                                    if (result.ToString() == "1")
                                    {
                                        if (((PactControlData)item).Action == 1 || ((PactControlData)item).Action == 3 || ((PactControlData)item).Action == 4)
                                        {
                                            if (((PactControlData)item).Action == 3 || ((PactControlData)item).Action == 4)
                                            {
                                                warningMsg = ((PactControlData)item).Message;
                                            }
                                        }

                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }

                }
                // Cost-center fields also need their label in fldDict. Only list-box, code-name
                // list-box and history controls are evaluated.
                foreach (PactControlData control in addViewModel.ScreenObject._CCFields)
                {
                    if (addViewModel.fldDict.ContainsKey(control.Lbl))
                    {

                        if (control is PactListBoxData || control is PactCodeNameListBoxData || control is PactHistoryData)
                        {
                            try
                            {
                                if (control.Expression != null && control.Expression != "")
                                {
                                    object objDict = addViewModel.fldDict;
                                    object result = (object)(eval.EvaluateExpression(control.Expression, ref objDict)).ToString();
                                    if (result.ToString() == "1")
                                    {
                                        if (control.Action == 1 || control.Action == 3 || control.Action == 4)
                                        {
                                            if (control.Action == 3 || control.Action == 4)
                                            {
                                                warningMsg = control.Message;
                                            }
                                        }

                                    }
                                }
                            }
                            catch
                            {

                            }
                        }

                    }

                }
                // warningMsg holds the message of the last control whose condition matched, across
                // all three loops. Any non-empty message stops the save and is returned to the
                // client.
                if (warningMsg != "")
                {
                    vr1 = new List<Dictionary<string, string>>();
                    var vl11 = new Dictionary<string, string>();
                    vl11.Add("msg", "Warning: " + warningMsg);
                    vl11.Add("type", "-1");
                    vl11.Add("SavedDocID", "0");
                    vl11.Add("SavedStatusID", "0");
                    vl11.Add("SavedVoucherNo", "");
                    vr1.Add(vl11);
                    vr.Add(vr1);
                    return Request.CreateResponse(HttpStatusCode.Created, vr);
                }
                Logger.DebugLog("SaveInventoryDocument", "ValidateDataonSave", "End");
            }
            // Inventory documents for CCID 40090 are saved with a fixed argument set. Other
            // inventory documents and all accounting documents pass the Action value from the user
            // dictionary. The outcome is read afterwards from the view model's DialogResult,
            // IgnoreOnSave, RetValue, DisplayMessage, DocID, StatusID and VoucherNo.
            if (addViewModel.IsInventoryVoucher)
            {
                if (CCID == 40090)
                {
                    addViewModel.SaveInventoryDocument("Save", true, true, null, false, false);
                }
                else
                {
                    Logger.DebugLog("SaveInventoryDocument", "SaveInventoryDocument", "Start");
                 
                    addViewModel.SaveInventoryDocument(Convert.ToString(dictUser["Action"]));
                    Logger.DebugLog("SaveInventoryDocument", "SaveInventoryDocument", "End");
                }
            }
            else
            {
                addViewModel.SaveAccountingDocument(Convert.ToString(dictUser["Action"]));
            }
            Logger.DebugLog("SaveDocument", "End", "");

            try
            {
                // This only logs how the save left IgnoreOnSave. A failure here is ignored and
                // does not change the reply.
                Logger.DebugLog("BillwisepopupCount", "BillwisepopupCount", addViewModel.IgnoreOnSave.Count.ToString());
                if (addViewModel.IgnoreOnSave.ContainsKey("ACTION"))
                {
                    Logger.DebugLog("BillwisepopupAction", "BillwisepopupAction", addViewModel.IgnoreOnSave["ACTION"].ToString());
                }
            }
            catch (Exception ex)
            {
            }

            // This branch runs when the save did not complete and IgnoreOnSave's ACTION entry is
            // "BillWise", meaning the client must fill the bill-wise popup. The "BillWise" entry
            // must by then hold a BillWiseViewModel, since any other value makes the cast throw.
            if (!addViewModel.DialogResult && addViewModel.IgnoreOnSave.Count > 0 && addViewModel.IgnoreOnSave.ContainsKey("ACTION") && addViewModel.IgnoreOnSave["ACTION"] == (object)"BillWise")
            {
                BillWiseViewModel obj = (BillWiseViewModel)addViewModel.IgnoreOnSave["BillWise"];
                var ReturnListValue = new List<List<Dictionary<string, string>>>();
                var DetailsList = new List<Dictionary<string, string>>();
                var ColumnsFalseList = new List<Dictionary<string, string>>();
                var GridValues = new List<Dictionary<string, string>>();
                var NewReferenceDetailsValues = new List<Dictionary<string, string>>();
                DateTime dt1 = new DateTime();
                string value1 = "";
                Logger.DebugLog("AddEditDocumentViewModelBillWise", "AddEditDocumentViewModelBillWise1", "columnsdef");
                // The first list holds one dictionary per account in the popup, with its Value,
                // Name and Status.
                for (int i = 0; i < obj.Accounts.Items.Count; i++)
                {
                    Dictionary<string, string> valuesforBW = new Dictionary<string, string>();
                    valuesforBW.Add("Value", obj.Accounts.Items[i].Value);
                    valuesforBW.Add("Name", obj.Accounts.Items[i].Name);
                    valuesforBW.Add("Status", obj.Accounts.Items[i].Status.ToString());
                    DetailsList.Add(valuesforBW);
                }
                ReturnListValue.Add(DetailsList);
                Logger.DebugLog("AddEditDocumentViewModelBillWise", "AddEditDocumentViewModelBillWise1", "valuesmaptocolumns");
                // The second list holds one dictionary: the message "BillWisepopup" and the new
                // reference, amount to adjust and adjusted amount. Each amount is sent as "0" when
                // its text is empty.
                Dictionary<string, string> value = new Dictionary<string, string>();
                value.Add("msg", "BillWisepopup");
                value.Add("NewReference", !string.IsNullOrEmpty(obj.NewReference.Text) ? obj.NewReference.Text : "0");
                value.Add("AmtToAdjust", !string.IsNullOrEmpty(obj.AmtToAdjust.Text) ? obj.AmtToAdjust.Text : "0");
                value.Add("AdjustAmt", !string.IsNullOrEmpty(obj.AdjustAmt.Text) ? obj.AdjustAmt.Text : "0");
                GridValues.Add(value);
                ReturnListValue.Add(GridValues);
                
                try {
                    Logger.DebugLog("AddEditDocumentViewModelBillWise", "AddEditDocumentViewModelBillWise1", "DocDate_Key");
                    // The third list holds at most the first 220 pending-bill rows. Only the date
                    // columns and the listed amount, number and status columns are sent, and other
                    // columns are left out. If anything in this block throws, the list is not
                    // added at all, and the new-reference list then moves up to third place.
                    for (int i = 0; i < obj.GridData.Rows.Count; i++)
                    {
                        if (i < 220)
                        {
                            Dictionary<string, string> valuesforBW = new Dictionary<string, string>();
                            for (int j = 0; j < obj.GridData.Columns.Count; j++)
                            {
                                if (obj.GridData.Columns[j].ColumnName.ToString() == "DocDate" || obj.GridData.Columns[j].ColumnName.ToString() == "DocDate_Key" || obj.GridData.Columns[j].ColumnName.ToString() == "DueDate" || obj.GridData.Columns[j].ColumnName.ToString() == "DueDate_Key")
                                {
                                    // A DBNull date becomes 01/01/1900. For a "_Key" column the
                                    // value is read from the column without that suffix, for
                                    // example DocDate for DocDate_Key. Text is first parsed as
                                    // dd/MM/yyyy and otherwise by Convert.ToDateTime. The result
                                    // is sent through dt1.ToString(), which uses the current
                                    // culture's general format including the time.
                                    if (obj.GridData.Rows[i][obj.GridData.Columns[j].ColumnName] == System.DBNull.Value)
                                    {
                                        try
                                        {
                                            value1 = "01/01/1900";
                                            dt1 = DateTime.ParseExact(value1, "dd/MM/yyyy", System.Globalization.CultureInfo.InstalledUICulture);
                                        }
                                        catch (System.Exception e)
                                        {
                                            value1 = "01/Jan/1900";
                                            dt1 = Convert.ToDateTime(value1);

                                        }

                                    }
                                    else
                                    {
                                        try
                                        {
                                            value1 = obj.GridData.Rows[i][obj.GridData.Columns[j].ColumnName.Replace("_Key", "")].ToString();
                                            dt1 = DateTime.ParseExact(value1, "dd/MM/yyyy", System.Globalization.CultureInfo.InstalledUICulture);
                                        }
                                        catch (System.Exception e)
                                        {
                                            value1 = obj.GridData.Rows[i][obj.GridData.Columns[j].ColumnName.Replace("_Key", "")].ToString();
                                            DateTime parsedDate = Convert.ToDateTime(value1);
                                            value1 = parsedDate.ToString("dd/MMM/yyyy");
                                            dt1 = Convert.ToDateTime(value1);
                                        }
                                    }
                                    valuesforBW.Add(obj.GridData.Columns[j].ColumnName, dt1.ToString());
                                }
                                
                                else if (obj.GridData.Columns[j].ColumnName.ToString() == "DocNo" || obj.GridData.Columns[j].ColumnName.ToString() == "Docnumber" || obj.GridData.Columns[j].ColumnName.ToString() == "AmountPaid" || obj.GridData.Columns[j].ColumnName.ToString() == "Amount" || obj.GridData.Columns[j].ColumnName.ToString() == "Paid" || obj.GridData.Columns[j].ColumnName.ToString() == "StatusID" || obj.GridData.Columns[j].ColumnName.ToString() == "AmountFC" || obj.GridData.Columns[j].ColumnName.ToString() == "ExchgRate" || obj.GridData.Columns[j].ColumnName.ToString() == "AdjExchRT")
                                {
                                    valuesforBW.Add(obj.GridData.Columns[j].ColumnName, obj.GridData.Rows[i][obj.GridData.Columns[j].ColumnName].ToString());
                                }
                            }
                            ColumnsFalseList.Add(valuesforBW);
                        }
                    }
                    ReturnListValue.Add(ColumnsFalseList);
                } catch (Exception ex) {

                }
                Logger.DebugLog("AddEditDocumentViewModelBillWise", "AddEditDocumentViewModelBillWise1", "NewReferenceDetails");
                // The fourth list holds every new-reference row, with no row cap. Empty or
                // unparseable dates become 01/01/1900. Unlike the pending-bill list, dates here
                // are sent as dd/MMM/yyyy.
                for (int i = 0; i < obj.NewReferenceDetails.Rows.Count;i++)
                {
                    Dictionary<string, string> valuesforBW = new Dictionary<string, string>();
                    for (int j=0;j< obj.NewReferenceDetails.Columns.Count; j++)
                    {
                        if (obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "DocDate" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "DocDate_Key" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "DueDate" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "DueDate_Key")
                        {
                            if (obj.NewReferenceDetails.Rows[i][obj.NewReferenceDetails.Columns[j].ColumnName].ToString() == "")
                            {
                                try
                                {
                                value1 = "1900/01/01";
                                dt1 = Convert.ToDateTime(value1);
                                }
                                catch (Exception exp)
                                {
                                    value1 = "01/Jan/1900";
                                    dt1 = Convert.ToDateTime(value1);
                                }
                            }
                            else
                            {
                                try
                                {
                                    dt1 = Convert.ToDateTime(obj.NewReferenceDetails.Rows[i][obj.NewReferenceDetails.Columns[j].ColumnName]);
                                }
                                catch (Exception exp)
                                {
                                    value1 = "01/Jan/1900";
                                    dt1 = Convert.ToDateTime(value1);
                                }
                            }
                            valuesforBW.Add(obj.NewReferenceDetails.Columns[j].ColumnName, dt1.ToString("dd/MMM/yyyy"));
                        }

                        else if (obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "DocNo" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "Docnumber" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "AmountPaid" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "Amount" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "Paid" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "StatusID" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "AmountFC" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "ExchgRate" || obj.NewReferenceDetails.Columns[j].ColumnName.ToString() == "AdjExchRT")
                        {
                            valuesforBW.Add(obj.NewReferenceDetails.Columns[j].ColumnName, obj.NewReferenceDetails.Rows[i][obj.NewReferenceDetails.Columns[j].ColumnName].ToString());
                        }
                    }
                    NewReferenceDetailsValues.Add(valuesforBW);
                }
                ReturnListValue.Add(NewReferenceDetailsValues);
                // The Location header is set to the request URI with the whole serialized popup
                // payload appended. The body carries the same lists.
                var respose = Request.CreateResponse(HttpStatusCode.Created, ReturnListValue);
                respose.Headers.Location = new Uri(Request.RequestUri + Newtonsoft.Json.JsonConvert.SerializeObject(ReturnListValue, new Newtonsoft.Json.JsonSerializerSettings()));
                return respose;
            }

            var vr2 = new List<Dictionary<string, string>>();
            var vl2 = new Dictionary<string, string>();
            // A RetValue of "0" with no DisplayMessage counts as a failed save. Its message is the
            // tempWarningMsg preference when one is set, else "Error While Saving". In every other
            // case the view model's DisplayMessage is sent.
            if (addViewModel.RetValue.ToString() == "0" && string.IsNullOrEmpty(addViewModel.DisplayMessage))
            {
                if (addViewModel.ScreenObject.Preferences.ContainsKey("tempWarningMsg") && !string.IsNullOrEmpty(addViewModel.ScreenObject.Preferences["tempWarningMsg"]))
                {
                    vl2.Add("msg", Convert.ToString(addViewModel.ScreenObject.Preferences["tempWarningMsg"]));
                }
                else
                {
                    vl2.Add("msg", "Error While Saving");
                }
            }
            else
            {
                vl2.Add("msg", addViewModel.DisplayMessage);
            }
            // type is RetValue as text, and the saved DocID, StatusID and voucher number come from
            // the view model after the save. A null voucher number is sent as an empty string.
            vl2.Add("type", addViewModel.RetValue.ToString());
            vl2.Add("SavedDocID", addViewModel.DocID.ToString());
            vl2.Add("SavedStatusID", addViewModel.StatusID.ToString());
            vl2.Add("SavedVoucherNo", addViewModel.ScreenObject.VoucherNo==null?"": addViewModel.ScreenObject.VoucherNo.ToString());
            vr2.Add(vl2);
            vr.Add(vr2);
            return Request.CreateResponse(HttpStatusCode.Created, vr);
        }
    }
}
