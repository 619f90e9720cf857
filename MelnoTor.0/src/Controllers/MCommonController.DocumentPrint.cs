/*
 * Exposes mobile-facing endpoints for deleting documents, listing print layouts and e-mail/SMS
 * templates, exporting vouchers and payslips to PDF, deleting exported files, queueing
 * notification mails and running lookup queries. Nearly every handler first strips JSON-escaped
 * quotes from its string arguments and copies the caller's user, role, language and company into
 * SessionManager. Only then does it call the data or printing layer, which runs under that
 * identity. Export handlers return a short "folder/file" path, not file bytes, and
 * DeletePrintedFile accepts that same form back. Most failures still answer HTTP 200, with a text
 * starting "ErrorMessage:" or a numeric "resId" code instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using PACT.COMMON;
using PACT.MODEL;
using PACT.VIEWMODEL;
using PACT.VIEWMODEL.Reports;
using System.Configuration;
using PACT.COMMON.PRINT;
using PACT.DBHandler;
using System.Collections.Concurrent;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Thin wrapper over DelDocument that always answers 200 OK. The message is prefixed with
        /// "DeleteMessage:", so the client has to inspect the text to tell success from failure.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteDocument(string Userarray)
        {
            // Exceptions from parsing or from the delete itself are not caught here and propagate
            // out of the action.
            string outMeassgae = DelDocument(Userarray);
            return Request.CreateResponse(HttpStatusCode.OK, "DeleteMessage:" + outMeassgae.ToString());
        }

        /// <summary>
        /// Parses a JSON object of string values, loads the caller's identity into SessionManager
        /// and deletes one document through DBHandler. The return value is the delete call's
        /// message string; the numeric out value is discarded. Any required key missing from the
        /// JSON throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public string DelDocument(string Userarray)
        {
            long outMeassgae = 0;
            // The payload arrives as a quoted, escaped JSON string. For example
            // "\"{\\\"CCID\\\":\\\"5\\\"}\"" becomes {"CCID":"5"} after the replace and trim,
            // which JsonConvert can then parse as a flat dictionary.
            Userarray = Userarray.Replace("\\\"", "\"");
            Userarray = Userarray.Trim('"');
            var dataarray = JsonConvert.DeserializeObject<Dictionary<string, string>>(Userarray);
            dataarray["DocPrefix"] = dataarray["DocPrefix"].Replace("\\\"", "\"");
            dataarray["DocPrefix"] = dataarray["DocPrefix"].Trim('"');
            // "-1" is the client's marker for "no value", so it is turned into an empty prefix
            // before being passed on.
            if (dataarray["DocPrefix"] == "-1")
            {
                dataarray["DocPrefix"] = "";
            }
            dataarray["LockWhere"] = dataarray["LockWhere"].Replace("\\\"", "\"");
            dataarray["LockWhere"] = dataarray["LockWhere"].Trim('"');
            // Same "-1" convention as DocPrefix: an empty LockWhere is sent instead of the marker.
            if (dataarray["LockWhere"] == "-1")
            {
                dataarray["LockWhere"] = "";
            }
            SessionManager.IsWebApplication = true;
            // The keys must match the client's spelling exactly, including "LocatiomID" below;
            // Convert.ToInt32 throws FormatException on non-numeric text.
            SessionManager.CompanyIndex = Convert.ToInt32(dataarray["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(dataarray["UserID"]);
            SessionManager.UserName = dataarray["UserName"];
            SessionManager.RoleID = Convert.ToInt32(dataarray["RoleID"]);
            SessionManager.LocationID = Convert.ToInt32(dataarray["LocatiomID"]);
            SessionManager.DivisionID = Convert.ToInt32(dataarray["DivisionID"]);
            SessionManager.LanguageID = Convert.ToInt32(dataarray["LangID"]);
            SessionManager.Password = dataarray["Password"];
            SessionManager.AccountingDate = Convert.ToDateTime(dataarray["AccountingDate"]);
            SessionManager.AccountingFromMonth = Convert.ToInt32(dataarray["AccountingFromMonth"]);
            SessionManager.AccountingToMonth = Convert.ToInt32(dataarray["AccountingToMonth"]);
            SessionManager.CompanyName = Convert.ToString(dataarray["CompanyName"]);
            SessionManager.CompanyGUID= Convert.ToString(dataarray["CompanyGUID"]);
            DBHandler dbh = new DBHandler();
            // Positional argument list in a fixed order: cost center, prefix, document number, a
            // literal 0, lock condition, then user ID, user name, language and role taken back
            // from SessionManager.
            ArrayList prefValues = new System.Collections.ArrayList();
            prefValues.Add(Convert.ToInt32(dataarray["CCID"]));
            prefValues.Add(Convert.ToString(dataarray["DocPrefix"]));
            prefValues.Add(Convert.ToString(dataarray["DocNo"]) != "" ? Convert.ToString(dataarray["DocNo"]) : "");
            prefValues.Add(0);
            prefValues.Add(Convert.ToString(dataarray["LockWhere"]));
            prefValues.Add(SessionManager.UserID);
            prefValues.Add(SessionManager.UserName);
            prefValues.Add(SessionManager.LanguageID);
            prefValues.Add(SessionManager.RoleID);
            // Convert.ToBoolean accepts "true"/"false" in any case; false routes to the accounting
            // delete and true to the inventory delete. Other text throws FormatException.
            if (!Convert.ToBoolean(dataarray["IsInventory"]))
                return dbh.DeleteAccDocument(SessionManager.CompanyIndex, prefValues, out outMeassgae);
            else
                return dbh.DeleteInvDocument(SessionManager.CompanyIndex, prefValues, out outMeassgae);
        }

        /// <summary>
        /// Lists the print layouts of a cost center as name, layout ID, default flag and the echoed
        /// DocID. The client can then offer a layout choice for that document. An empty first table
        /// gives an empty JSON array.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage PrintConfirmationDocument(int CostCenterID, int DocID, int UserID, int RoleID, int LanguageID, int CompanyIndex)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            // The session identity is set just above so this layout lookup runs as the requesting
            // user.
            DataSet dsRecords = VoucherPrinterBaseClass.GetPrintLayouts(CostCenterID,0);
            List<Dictionary<string, string>> Layout = new List<Dictionary<string, string>>();
            Dictionary<string, string> Navigation;
            for (int i = 0; i < dsRecords.Tables[0].Rows.Count; i++)
            {
                Navigation = new Dictionary<string, string>();
                Navigation.Add("Name", dsRecords.Tables[0].Rows[i]["Name"].ToString());
                Navigation.Add("DocPrintLayoutID", dsRecords.Tables[0].Rows[i]["DocPrintLayoutID"].ToString());
                Navigation.Add("Default", dsRecords.Tables[0].Rows[i]["IsDefault"].ToString());
                Navigation.Add("DocID", DocID.ToString());
                Layout.Add(Navigation);
            }
            return Request.CreateResponse(HttpStatusCode.OK, Layout);
        }

        /// <summary>
        /// Exports one voucher to PDF through VoucherUtil with a chosen layout and returns the file
        /// as "folder/name". A missing layout yields "ErrorMessage:Layout Not Found". Any exception
        /// is logged and returned as "ErrorMessage:" plus its message, still with status 200.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DownloadFile(string UserName, long CostCenterID, string DOCID, long PrintLayoutID, string ExportType, String Type, bool IsInventoryVoucher, int UserID, int RoleID, int LanguageID, int CompanyIndex)
        {
            try
            {
                string filepath = "";
                // Each string argument may arrive wrapped in escaped quotes; they are unwrapped
                // before comparison, so "\"PDF\"" still matches "PDF" below.
                ExportType = ExportType.Replace("\\\"", "\"");
                ExportType = ExportType.Trim('"');
                Type = Type.Replace("\\\"", "\"");
                Type = Type.Trim('"');
                if (Type == "-1")
                {
                    Type = "";
                }
                UserName = UserName.Replace("\\\"", "\"");
                UserName = UserName.Trim('"');
                SessionManager.IsWebApplication = true;
                SessionManager.IsMobile = true;
                Dictionary<string, object> values = new Dictionary<string, object>();
                Logger.DebugLog("ActionResult : DownloadFile Method in Mobile  ");
                string PrintVoucher = "";
                SessionManager.UserName = UserName;
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.CompanyIndex = CompanyIndex;
                // Runs after the identity fields are set, because it fills preferences for the
                // user and company now in SessionManager.
                FillSessionMangerPreferences();
                if (SessionManager.UserName != null)
                {
                    DataSet dsPrintlayout = PrintLayout.GetPrintLayout(Convert.ToInt64(CostCenterID), PrintLayoutID);
                    // Only the first row of the layout query is used; no rows means the layout is
                    // treated as not found.
                    DataRow PrintLayoutRow = dsPrintlayout.Tables[0].Rows.Count > 0 ? dsPrintlayout.Tables[0].Rows[0] : null;
                    if (PrintLayoutRow != null)
                    {
                        Dictionary<string, object> docPreferences = new Dictionary<string, object>();
                        List<VoucherUtil.AttachmentClass> result;
                        string subject;
                        string PrefVal = null;
                        bool OverrideDefaultPref = false;
                        // Only "PDF" triggers an export. For any other ExportType filepath stays
                        // empty, and the path handling below then works on the Attachments folder
                        // alone.
                        if (ExportType == "PDF")
                        {
                            PrintVoucher = VoucherUtil.ExportPDF(SessionManager.CompanyIndex, CostCenterID, IsInventoryVoucher, Convert.ToInt64(DOCID), PrefVal, OverrideDefaultPref, PrintLayoutRow, false, docPreferences, out filepath, out subject, out result, -1, "");
                        }
                    }
                    else
                    {
                        PrintVoucher = "Layout Not Found";
                        return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + PrintVoucher);
                    }
                    // A bare file name with no separator has fewer than two segments, so the
                    // Attachments folder path is put in front of it to guarantee a folder segment
                    // for the step below.
                    if (filepath.Split('\\', '/').Length < 2)
                    {
                        filepath = Path.Combine(HttpContext.Current.Server.MapPath("~/Attachments/"), "") + filepath;
                    }
                    string[] split = filepath.Split('\\', '/');
                    // Keeps only the last two path segments joined by "/". For example
                    // "D:\Out\PDF\inv12.pdf" becomes "PDF/inv12.pdf", which the client uses as a
                    // relative path under the site.
                    filepath = split[split.Length - 2].ToString() + "/" + split[split.Length - 1].ToString();
                    filepath = filepath.Replace("\\\"", "\"");
                    filepath = filepath.Trim('"');
                }
                Logger.DebugLog("ActionResult : DownloadFile Method finished in Mobile");
                return Request.CreateResponse(HttpStatusCode.OK, filepath);

            }
            catch (Exception ex)
            {
                Logger.DebugLog("ActionResult :DownloadFile Method ----------" + ex.Message + " -----" + ex.StackTrace);
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Same contract as DownloadFile, but it prints through
        /// AddEditDocumentViewModel.PrintVoucherMobile into the folder named by the PDFPrintPath
        /// app setting. The returned path is then reduced to "folder/name".
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DownloadPDFFile(string UserName, long CostCenterID, string DOCID, long PrintLayoutID, string ExportType, String Type, bool IsInventoryVoucher, int UserID, int RoleID, int LanguageID, int CompanyIndex)
        {
            try
            {
                string filepath = "";
                ExportType = ExportType.Replace("\\\"", "\"");
                ExportType = ExportType.Trim('"');
                Type = Type.Replace("\\\"", "\"");
                Type = Type.Trim('"');
                if (Type == "-1")
                {
                    Type = "";
                }
                UserName = UserName.Replace("\\\"", "\"");
                UserName = UserName.Trim('"');
                SessionManager.IsWebApplication = true;
                SessionManager.IsMobile = true;
                Dictionary<string, object> values = new Dictionary<string, object>();
                Logger.DebugLog("ActionResult : DownloadFile Method in Mobile  ");
                string PrintVoucher = "";
                SessionManager.UserName = UserName;
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.CompanyIndex = CompanyIndex;
                FillSessionMangerPreferences();
                Logger.DebugLog("DownloadPDF", "DownloadPDF", "");
                // Refreshes list definitions and reloads the session before the view model is
                // built, so the model is created against the requesting user's state.
                RefreshListViewDef();
                GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);
                AddEditDocumentViewModel AddEditViewMode = new AddEditDocumentViewModel(Convert.ToInt32(CostCenterID), "", false, null);
                if (SessionManager.UserName != null)
                {
                    // If PDFPrintPath is absent from configuration, ToString on null throws and
                    // the catch returns it as an ErrorMessage response.
                    string path = ConfigurationManager.AppSettings["PDFPrintPath"].ToString();
                    PrintVoucher = AddEditViewMode.PrintVoucherMobile(false, DOCID, true, null, path, -1, Convert.ToInt32(PrintLayoutID));
                    Logger.DebugLog("DownloadPDF", "DownloadPDFFilePath", PrintVoucher);
                    filepath = PrintVoucher;
                    // Removes the configured print folder from the returned full path so only the
                    // part below it remains.
                    filepath = filepath.Replace(path, "");
                    Logger.DebugLog("DownloadPDF", "DownloadPDFFileName", filepath);
                    // Here the test counts dots rather than separators: "inv12.pdf" splits into 2
                    // parts and gets the Attachments prefix, while a name with two or more dots
                    // such as "a.b.pdf" does not.
                    if (filepath.Split('.').Length < 3)
                    {
                        filepath = Path.Combine(HttpContext.Current.Server.MapPath("~/Attachments/"), "") + filepath;
                    }
                    string[] split = filepath.Split('\\', '/');
                    filepath = split[split.Length - 2].ToString() + "/" + split[split.Length - 1].ToString();
                    filepath = filepath.Replace("\\\"", "\"");
                    filepath = filepath.Trim('"');
                }
                Logger.DebugLog("ActionResult : DownloadFile Method finished in Mobile");
                return Request.CreateResponse(HttpStatusCode.OK, filepath);

            }
            catch (Exception ex)
            {
                Logger.DebugLog("ActionResult :DownloadFile Method ----------" + ex.Message + " -----" + ex.StackTrace);
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Deletes a previously exported file named by a path relative to the web root. Returns "1"
        /// only when the resolved path lies under the Attachments folder and the file exists and
        /// was deleted, otherwise "0".
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeletePrintedFile(string filename)
        {
            String result = "0";
            filename = filename.Replace("\\\"", "\"");
            filename = filename.Trim('"');
            string fullPath = ResolveWebRootPath(filename);
            // A null from ResolveWebRootPath, a path outside Attachments (for example "bin/x.dll"
            // or "Attachments/../web.config"), or a missing file all leave result at "0". The
            // prefix check is case-insensitive.
            if (fullPath != null && fullPath.StartsWith(ResolveWebRootPath("Attachments/"), StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(fullPath))
            {
                System.IO.File.Delete(fullPath);
                result = "1";
            }
            return Request.CreateResponse(HttpStatusCode.OK, result);
        }

        /// <summary>
        /// Turns a path relative to the web root into a normalized absolute path. It returns null
        /// when the result falls outside the root or when any step throws, such as on invalid path
        /// characters.
        /// </summary>
        private static string ResolveWebRootPath(string relativePath)
        {
            try
            {
                string rootPath = Path.GetFullPath(Path.Combine(HttpContext.Current.Server.MapPath("~/"), ""));
                // Adding the trailing separator keeps the prefix test exact: without it a root
                // "C:\site" would also match a sibling "C:\site2\file".
                if (!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    rootPath += Path.DirectorySeparatorChar;
                }
                // GetFullPath collapses "." and ".." segments, so "Attachments/../../x" resolves
                // above the root and fails the StartsWith test, returning null.
                string fullPath = Path.GetFullPath(rootPath + relativePath);
                return fullPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a payslip PDF for one payroll month. It finds the first matching document for the
        /// given employees, picks the default print layout of the payslip cost center and exports
        /// it through VoucherUtil. The response is a "folder/name" path or an "ErrorMessage:" text.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPayslip(int CompanyIndex, string sEmpIDs, DateTime PayrollMonth, string UserName, string Pass, int UserID, int RoleID, int LanguageID)
        {
            try
            {
                Logger.DebugLog("ActionResult : DownloadPayslip started");
                string filepath = "";
                string PrintString = "";
                Dictionary<string, object> values = new Dictionary<string, object>();
                int PrtCostCenterID = 0;
                int PrtDocID = 0;
                int PrintLayoutID = 0;
                UserName = UserName.Replace("\\\"", "\"");
                UserName = UserName.Trim('"');
                SessionManager.IsWebApplication = true;
                SessionManager.IsMobile = true;
                SessionManager.UserName = UserName;
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.CompanyIndex = CompanyIndex;
                // The password arrives encrypted and is decrypted with the user name as the second
                // argument before the session is established with it.
                var PWord = Util.DecryptString(Pass, UserName);
                SetSessionManager(CompanyIndex, UserName, PWord);
                // Assigned again after SetSessionManager so the role passed in the request is the
                // one in effect for the lookups below.
                SessionManager.RoleID = RoleID;
                PrtCostCenterID = 40054;
                // Failures in the two lookups are swallowed, leaving PrtDocID and PrintLayoutID at
                // 0 and continuing to the layout fetch with those values.
                try
                {
                    SessionManager.GetEmpWhere();
                    List<string> empIDList = new List<string>();
                    // Each comma-separated entry is kept only if it parses as a long and is
                    // rewritten from that number, so " 12, x,7" becomes "12,7"; a null list is
                    // treated as empty.
                    foreach (string empID in (sEmpIDs ?? "").Split(','))
                    {
                        long parsedEmpID;
                        if (long.TryParse(empID.Trim(), out parsedEmpID))
                        {
                            empIDList.Add(parsedEmpID.ToString());
                        }
                    }
                    string safeEmpIDs = string.Join(",", empIDList);
                    // The format puts the literal "01" in the day position, so any day of
                    // PayrollMonth maps to the first of that month in the DueDate comparison.
                    string query = @"  SELECT DISTINCT a.DocID DocID
                                    FROM INV_DocDetails a WITH(NOLOCK) 
                                    JOIN COM_DocCCData b WITH(NOLOCK) ON b.INVDOCDETAILSID=a.INVDOCDETAILSID
                                    WHERE a.CostCenterID=40054 and a.StatusID=369 
                                    AND CONVERT(DATETIME,a.DueDate)='" + PayrollMonth.Date.ToString("01/MMM/yyyy") + "' AND b.dcCCNID51 IN(" + safeEmpIDs + ")";
                    PACT.MODEL.ReportLayout layout = new PACT.MODEL.ReportLayout();
                    DataSet ds = layout.GetDataSet(query);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // When several documents match, only the first row's DocID is printed.
                        PrtDocID = Convert.ToInt32(ds.Tables[0].Rows[0]["DocID"]);
                    }
                    // The default layout for the payslip document type is read separately; no
                    // default leaves PrintLayoutID at 0.
                    query = @"  SELECT * FROM ADM_DocPrintLayouts WHERE DocumentID=40054 and IsDefault=1";
                    ds = new PACT.MODEL.ReportLayout().GetDataSet(query);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        PrintLayoutID = Convert.ToInt32(ds.Tables[0].Rows[0]["DocPrintLayoutID"]);
                    }
                }
                catch (Exception ex)
                {

                }
                if (SessionManager.UserName != null)
                {
                    DataSet dsPrintlayout = PrintLayout.GetPrintLayout(Convert.ToInt64(PrtCostCenterID), PrintLayoutID);
                    DataRow PrintLayoutRow = dsPrintlayout.Tables[0].Rows.Count > 0 ? dsPrintlayout.Tables[0].Rows[0] : null;
                    if (PrintLayoutRow != null)
                    {
                        Dictionary<string, object> docPreferences = new Dictionary<string, object>();
                        List<VoucherUtil.AttachmentClass> result;
                        string subject;
                        string PrefVal = null;
                        bool OverrideDefaultPref = false;
                        // The payslip is always exported as an inventory voucher (the third
                        // argument is true).
                        PrintString = VoucherUtil.ExportPDF(SessionManager.CompanyIndex, PrtCostCenterID, true, Convert.ToInt64(PrtDocID), PrefVal, OverrideDefaultPref, PrintLayoutRow, false, docPreferences, out filepath, out subject, out result, -1, "");

                    }
                    else
                    {
                        PrintString = "Layout Not Found";
                        return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + PrintString);
                    }
                    // Same path reduction as in DownloadFile: a bare name gets the Attachments
                    // prefix, then only "folder/name" is returned.
                    if (filepath.Split('\\', '/').Length < 2)
                    {
                        filepath = Path.Combine(HttpContext.Current.Server.MapPath("~/Attachments/"), "") + filepath;
                    }
                    string[] split = filepath.Split('\\', '/');
                    filepath = split[split.Length - 2].ToString() + "/" + split[split.Length - 1].ToString();
                    filepath = filepath.Replace("\\\"", "\"");
                    filepath = filepath.Trim('"');
                }
                Logger.DebugLog("ActionResult : DownloadPayslip finished");
                return Request.CreateResponse(HttpStatusCode.OK, filepath);
            }
            catch (Exception ex)
            {
                Logger.DebugLog("ActionResult :DownloadPayslip Method ----------" + ex.Message + " -----" + ex.StackTrace);
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Lists e-mail/SMS templates for a template ID and parameter, echoing DocID into each
        /// entry so the client can pair a template with its document.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEmailSMS( long DocID, long TemplateID, string Param1, int UserID, int RoleID, int LanguageID, int CompanyIndex)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            DataSet dsRecords = Notifications.GetEmailSMS(6, TemplateID, Param1);
            List<Dictionary<string, string>> Layout = new List<Dictionary<string, string>>();
            Dictionary<string, string> Navigation;
            for (int i = 0; i < dsRecords.Tables[0].Rows.Count; i++)
            {
                Navigation = new Dictionary<string, string>();
                Navigation.Add("TemplateID", dsRecords.Tables[0].Rows[i]["TemplateID"].ToString());
                Navigation.Add("TemplateName", dsRecords.Tables[0].Rows[i]["TemplateName"].ToString());
                Navigation.Add("DocID", DocID.ToString());
                Layout.Add(Navigation);
            }
            return Request.CreateResponse(HttpStatusCode.OK, Layout);
        }

        /// <summary>
        /// Loads a single template and queues it as a notification for the given document,
        /// attaching a PDF. The response always carries resId "1", because the response of SendMail
        /// is not inspected.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage EmailorSmsTemplate(long CostCenterID, string TemplateVal, bool IsEmail, long DocID,int UserID, int RoleID, int LanguageID, int CompanyIndex)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            Dictionary<string, object> values = new Dictionary<string, object>();
            // An empty or null TemplateVal skips the send entirely but still answers resId "1".
            if (!string.IsNullOrEmpty(TemplateVal))
            {
                // The third argument selects the channel, "1" for e-mail and "2" for SMS. A
                // non-numeric TemplateVal makes Convert.ToInt32 throw, and nothing in this method
                // catches it.
                DataSet ds = Notifications.GetEmailSMS(2, Convert.ToInt32(TemplateVal), (IsEmail) ? "1" : "2");

                if (ds.Tables[0].Rows.Count > 0)
                {
                    SendMail(CostCenterID, ds.Tables[0].Rows[0]["To"].ToString(), ds.Tables[0].Rows[0]["CC"].ToString(), ds.Tables[0].Rows[0]["Subject"].ToString(),
                          ds.Tables[0].Rows[0]["Body"].ToString(), "", "PDF", DocID);
                }
            }
            values.Add("resId", "1");
            return Request.CreateResponse(HttpStatusCode.OK, values);
        }

        /// <summary>
        /// Queues a notification event rather than sending mail directly. resId codes: 1 (int) when
        /// queued with the result message, 2 (int) when the SMTP preferences query failed, "99"
        /// when no user is in session, and "999" when an exception occurred.
        /// </summary>
        public HttpResponseMessage SendMail(long CostCenterID,string ToEmail, string CCEmail, string Subject, string Body, string Attachment, string Type, long NodeID)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            try
            {
                if (SessionManager.UserName != null)
                {
                    string query = @"select * from dbo.ADM_GlobalPreferences 
                                    where name in ('SmtpAuthenticateUser','SmtpAuthenticatePassword','SmtpHost','SmtpPort','SmtpUseSSL'
                                    ,'SmtpDisplayName','HostUrl')";
                    DataSet EmailSettings = GetDataSet(query);
                    // A failed query comes back as a table with an "ErrorMessage" column, so that
                    // column's presence is treated as failure.
                    if (EmailSettings != null && EmailSettings.Tables.Count > 0 && !EmailSettings.Tables[0].Columns.Contains("ErrorMessage"))
                    {
                        // Positional list handed to SetNotifEventTemp; the order of entries is
                        // fixed by this code and must be kept.
                        System.Collections.ArrayList prefValues = new System.Collections.ArrayList();
                        prefValues.Add(1);
                        prefValues.Add(CostCenterID);
                        prefValues.Add(NodeID);
                        prefValues.Add(0);
                        prefValues.Add(0);
                        prefValues.Add(1);
                        // Takes the Value of whichever preference row is returned first; the query
                        // has no ORDER BY.
                        prefValues.Add(EmailSettings.Tables[0].Rows[0]["Value"].ToString());
                        prefValues.Add(string.Empty);
                        prefValues.Add(ToEmail);
                        prefValues.Add(CCEmail);
                        prefValues.Add(string.Empty);
                        prefValues.Add(Type);
                        // With no attachment a 0 is queued in that position instead of an empty
                        // string.
                        if (Attachment != "" && Attachment != null)
                        {
                            prefValues.Add(Attachment);
                        }
                        else
                        {
                            prefValues.Add(0);
                        }
                        prefValues.Add(Subject);
                        prefValues.Add(Body);
                        prefValues.Add("");
                        prefValues.Add(null);
                        long outMsg = 0;
                        string result = string.Empty;
                        result = Notifications.SetNotifEventTemp(prefValues, out outMsg);
                        values.Add("resId", 1);
                        values.Add("msg", result);
                        return Request.CreateResponse(HttpStatusCode.OK, values);
                    }
                    else
                    {
                        values.Add("resId", 2);
                        return Request.CreateResponse(HttpStatusCode.OK, values);
                    }
                }
                else
                {
                    values.Add("resId", "99");
                    return Request.CreateResponse(HttpStatusCode.OK, values);
                }
            }
            catch (Exception ex)
            {
                // The exception text is stored in the ASP.NET session under "EX_Message" before
                // the generic "999" code is returned.
                HttpContext.Current.Session["EX_Message"] = ex.Message;
                values.Add("resId", "999");
                return Request.CreateResponse(HttpStatusCode.OK, values);
            }
        }

        /// <summary>
        /// Runs the query text from the JSON payload through DBHandler.GetDataSet and returns the
        /// first row as a single column-name-to-text dictionary inside a list.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCCValues(string CCValuesarryJson)
        {
            string Query = "";
            List<Dictionary<string, string>> lstvalues = new List<Dictionary<string, string>>();
            Dictionary<string, string> values = new Dictionary<string, string>();
            try
            {
                CCValuesarryJson = CCValuesarryJson.Replace("\\\"", "\"");
                CCValuesarryJson = CCValuesarryJson.Trim('"');
                var CCJsonarray = JsonConvert.DeserializeObject<Dictionary<string, string>>(CCValuesarryJson);
                SessionManager.CompanyIndex = Convert.ToInt32(CCJsonarray["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(CCJsonarray["UserID"]);
                SessionManager.LanguageID = Convert.ToInt32(CCJsonarray["LangID"]);
                Query = CCJsonarray["Query"].ToString();
                ArrayList prefValues = new System.Collections.ArrayList();
                prefValues.Add(Query);
                prefValues.Add(SessionManager.UserID);
                prefValues.Add(SessionManager.LanguageID);
                DBHandler dbh = new DBHandler();
                var dtValues = dbh.GetDataSet(SessionManager.CompanyIndex, prefValues);
                if (dtValues != null && dtValues.Tables.Count > 0)
                {
                    DataTable Dtdatatbl = dtValues.Tables[0];
                    for (int k = 0; k < Dtdatatbl.Columns.Count; k++)
                    {
                        // Reads Rows[0], so an empty result table throws and the catch returns the
                        // still-empty list.
                        values.Add(Dtdatatbl.Columns[k].ColumnName, Dtdatatbl.Rows[0][Dtdatatbl.Columns[k].ColumnName].ToString());
                    }
                    lstvalues.Add(values);
                }
                else
                {
                    // When no dataset or no tables come back, the action returns null instead of a
                    // response message.
                    return null;
                }

                return Request.CreateResponse(HttpStatusCode.OK, lstvalues);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, lstvalues);
            }
        }

        /// <summary>
        /// Like GetCCValues, but the payload is parsed without unescaping, the query goes through
        /// DBHandler.GetCCValues and every row is returned. The rows are wrapped in an extra outer
        /// list.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCCValuesXML(string CCValuesXML)
        {
            string Query = "";
            List<Dictionary<string, string>> lstvalues = new List<Dictionary<string, string>>();
            List<List<Dictionary<string, string>>> lstAllvalues = new List<List<Dictionary<string, string>>>();
            Dictionary<string, string> values = new Dictionary<string, string>();
            try
            {
                var ValuesJsonarray = JsonConvert.DeserializeObject<Dictionary<string, string>>(CCValuesXML);
                SessionManager.CompanyIndex = Convert.ToInt32(ValuesJsonarray["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(ValuesJsonarray["UserID"]);
                SessionManager.LanguageID = Convert.ToInt32(ValuesJsonarray["LangID"]);
                Query = ValuesJsonarray["Query"].ToString();
                // The two replaces together turn every quote into a double quote: a='x' and b="y"
                // first becomes a='x' and b='y', then a="x" and b="y".
                Query = Query.Replace("\"", "'");
                Query = Query.Replace("'", "\"");
                ArrayList prefValues = new System.Collections.ArrayList();
                prefValues.Add(Query);
                prefValues.Add(SessionManager.UserID);
                prefValues.Add(SessionManager.LanguageID);
                DBHandler dbh = new DBHandler();
                var dtValues = dbh.GetCCValues(SessionManager.CompanyIndex, prefValues);
                if (dtValues != null && dtValues.Tables.Count > 0)
                {
                    DataTable Dtdatatbl = dtValues.Tables[0];
                    // One dictionary per row, keyed by column name with each value converted to
                    // text.
                    for (int i = 0; i < Dtdatatbl.Rows.Count; i++)
                    {
                        values = new Dictionary<string, string>();
                        for (int k = 0; k < Dtdatatbl.Columns.Count; k++)
                        {
                            values.Add(Dtdatatbl.Columns[k].ColumnName, Dtdatatbl.Rows[i][Dtdatatbl.Columns[k].ColumnName].ToString());
                        }
                        lstvalues.Add(values);
                    }
                }
                else
                {
                    return null;
                }
                lstAllvalues.Add(lstvalues);
                return Request.CreateResponse(HttpStatusCode.OK, lstAllvalues);
            }
            catch (Exception ex)
            {
                // On failure the rows collected before the exception are returned unwrapped,
                // without the outer list used on success.
                return Request.CreateResponse(HttpStatusCode.OK, lstvalues);
            }
        }

    }
}
