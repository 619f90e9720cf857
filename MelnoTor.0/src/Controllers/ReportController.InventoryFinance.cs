/*
 * Exposes report, dashboard, bank-reconciliation, tax-service and PDF-export endpoints over HTTP,
 * all behind JWT authentication. Most actions turn a JSON array into an ArrayList, either from the
 * query string or from a RequestObj body. They pass it with the session's company index to the
 * matching DBHandler method and wrap the result with GetDataSetResponse or GetResponse. The export
 * actions first copy the caller's identity from the request into SessionManager and call
 * SetSessionManager to load user, location and preference state. They then fetch a print layout,
 * run the exporter and return the file name taken from the exported path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Security;
using Newtonsoft.Json;
using MelnoTor._0.Auth;
using MelnoTor._0.Models;
using PACT.COMMON;
using PACT.COMMON.PRINT;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.VIEWMODEL.Base;
using static System.Boolean;
using static System.String;
using Task = System.Threading.Tasks.Task;

namespace MelnoTor._0.Controllers
{
    [JwtAuthentication]
    public partial class ReportController : BaseController
    {
        #region INV
        [HttpGet]
        public HttpResponseMessage GetProductionReport(string param, int isReportDB)
        {
            // The query string carries the filter values as a JSON array; its order must match
            // what DBHandler.GetProductionReport reads by position.
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            // Only the value 1 routes the query to the reporting database; 0, 2 or any other
            // number keeps it on the default database.
            var _dbh = new DBHandler
            {
                IsReportDB = isReportDB == 1 ? true : false
            };
            var dsList = _dbh.GetProductionReport(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        /// <summary>
        /// Follows the same pattern as GetProductionReport: parse the JSON array, choose the
        /// database from isReportDB, then return the DataSet from GetAuditData.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAuditData(string param, int isReportDB)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler
            {
                IsReportDB = isReportDB == 1 ? true : false
            };
            var dsList = _dbh.GetAuditData(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        /// <summary>
        /// Same pattern as the other inventory reports, backed by DBHandler.RPT_LOBFIFO.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLOBFIFO(string param, int isReportDB)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler
            {
                IsReportDB = isReportDB == 1 ? true : false
            };
            var dsList = _dbh.RPT_LOBFIFO(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        /// <summary>
        /// Same pattern as the other inventory reports, backed by DBHandler.RPT_PLTemplate.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage RPT_PLTemplate(string param, int isReportDB)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler
            {
                IsReportDB = isReportDB == 1 ? true : false
            };
            var dsList = _dbh.RPT_PLTemplate(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        /// <summary>
        /// Same pattern as the other inventory reports, backed by DBHandler.GetBudgetUtilized.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBudgetUtilized(string param, int isReportDB)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler
            {
                IsReportDB = isReportDB == 1 ? true : false
            };
            var dsList = _dbh.GetBudgetUtilized(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        /// <summary>
        /// Same pattern as the other inventory reports, backed by DBHandler.GetStockOpeingClosing.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetStockOpeingClosing(string param, int isReportDB)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler
            {
                IsReportDB = isReportDB == 1 ? true : false
            };
            var dsList = _dbh.GetStockOpeingClosing(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        #endregion

        #region FIN
        /// <summary>
        /// Unlike the GET reports, this takes its arguments in the POST body. isReportDB travels
        /// inside RequestObj, and the arguments come from getObjArray.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetComperativeStmt([FromBody]RequestObj obj)
        {
            var _dbh = new DBHandler
            {
                IsReportDB = obj.isReportDB == 1 ? true : false
            };
            var dsList = _dbh.GetComperativeStmt(SessionManager.CompanyIndex, obj.getObjArray());
            return GetDataSetResponse(dsList);
        }
        /// <summary>
        /// This action never sets IsReportDB, so the workflow query always uses DBHandler's default
        /// database.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetComperativeWorkflow(string param)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler();
            var dsList = _dbh.GetComperativeWorkflow(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        #endregion


        /// <summary>
        /// Dashboard and widget endpoints use a plain DBHandler with no report-database switch.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDashBoard(string param)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler();
            var dsList = _dbh.GetDashBoard(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        [HttpGet]
        public HttpResponseMessage Widgets(string param)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler();
            long ID;
            // Widgets also returns an ID through an out parameter; this action drops it and
            // returns only the DataSet.
            var dsList = _dbh.Widgets(SessionManager.CompanyIndex, obj, out ID);
            return GetDataSetResponse(dsList);
        }
        [HttpGet]
        public HttpResponseMessage GetWidgetHRM(string param)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler();
            var dsList = _dbh.GetWidgetHRM(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        /// <summary>
        /// Returns the data from PreProcessQuery and the replaceIndex it produces, both through
        /// GetResponse.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage PreProcessQuery([FromBody]RequestObj obj)
        {
            long replaceIndex = 0;
            var _dbh = new DBHandler();
            var data = _dbh.PreProcessQuery(SessionManager.CompanyIndex, obj.getObjArray(), out replaceIndex);
            return GetResponse(data, replaceIndex);
        }

        #region RPT
        /// <summary>
        /// Report endpoints in this region follow the same parse-call-wrap pattern against the
        /// default database.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDalranoUReport(string param)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler();
            var dsList = _dbh.GetDalranoUReport(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        [HttpGet]
        public HttpResponseMessage RPT_BatchAgeing(string param)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler();
            var dsList = _dbh.RPT_BatchAgeing(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        /// <summary>
        /// Saves the report defaults and returns the resulting DataSet together with the
        /// replaceIndex that the DBHandler call produces.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetReportDefaultProperties([FromBody]RequestObj obj)
        {
            try
            {
                long replaceIndex = 0;
                var _dbh = new DBHandler();
                var dsList = _dbh.SetReportDefaultProperties(SessionManager.CompanyIndex, obj.getObjArray(), out replaceIndex);
                return GetDataSetResponse(dsList, replaceIndex);
            }
            catch (Exception ex)
            {
                // A failure still answers with HTTP 200. The client has to detect the error from
                // the "ErrorMessage:" prefix on the returned string.
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }
        /// <summary>
        /// Loads the vouchers for bank reconciliation, filtered by the positional values in the
        /// JSON array.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBRSVouchers(string param)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler();

            var dsList = _dbh.GetBRSVouchers(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        [HttpGet]
        public HttpResponseMessage ListOfQuotations(string param)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler();
            var dsList = _dbh.ListOfQuotations(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }
        /// <summary>
        /// Returns the layout data used to show the bank reconciliation screen.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBRSLayout(string param)
        {
            ArrayList obj = JsonConvert.DeserializeObject<ArrayList>(param);
            var _dbh = new DBHandler();
            var dsList = _dbh.GetBRSLayout(SessionManager.CompanyIndex, obj);
            return GetDataSetResponse(dsList);
        }

        /// <summary>
        /// Saves bank reconciliation vouchers. Unlike the other POST actions, it reads its array by
        /// deserializing the JSON string in obj.p1 rather than calling getObjArray.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetBRSVouchers([FromBody]RequestObj obj)
        {
            try
            {
                Logger.InfoLog("ReportLayout:: Inside SetBRSVouchers");
                ArrayList objArr = JsonConvert.DeserializeObject<ArrayList>(obj.p1);

                long replaceIndex = 0;
                var _dbh = new DBHandler();
                var data = _dbh.SetBRSVouchers(SessionManager.CompanyIndex, objArr, out replaceIndex);
                return GetResponse(data, replaceIndex);
            }
            catch (Exception ex)
            {
                // Only the stack trace goes to the log, not the exception message, and the action
                // then returns null instead of a response object.
                Logger.ErrorLog("ReportLayout:: SetBRSVouchers" + ex.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Saves the report workflow and returns the data and replaceIndex from SetRptWorkflow
        /// through GetResponse.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetRptWorkflow([FromBody]RequestObj obj)
        {
            long replaceIndex = 0;
            var _dbh = new DBHandler();
            var data = _dbh.SetRptWorkflow(SessionManager.CompanyIndex, obj.getObjArray(), out replaceIndex);
            return GetResponse(data, replaceIndex);
        }
        #endregion

        #region VoucherExport_PDF
        [HttpPost]
        public HttpResponseMessage VoucherExport_PDF([FromBody] RequestObj req)
        {
            string ErrorMsg = Empty;
            string FN = Empty;
            string FileName = Empty;

            // Values are read by position: 0 is the document ID, 2 is a string passed straight to
            // the exporter, 4 is the preview flag and 5 is the layout ID. The array must have at
            // least six elements, or indexing throws.
            ArrayList obj = req.getObjArray();
            long DocID = Convert.ToInt64(obj[0]);
            bool inline = Convert.ToBoolean(obj[1]);
            string tmpStr = Convert.ToString(obj[2]);
            int LayoutID = Convert.ToInt32(obj[5]);
            bool IsPreview = Convert.ToBoolean(obj[4]);

            // The identity fields must be set from the request before the layout lookup and the
            // exporter run, because both read SessionManager.
            SessionManager.IsWebApplication = true;
            SessionManager.IsMobile = true;
            SessionManager.RoleID = req.RoleID;
            SessionManager.UserID = req.UserID;
            SessionManager.LanguageID = req.LangID;
            SessionManager.UserName = req.UserName;
            // The layout lookup takes the document ID and layout ID from the request. Only the
            // first row of the first table is used; an empty table leaves DocPrintLayout null.
            DataSet LayoutDS = PrintLayout.GetPrintLayout(Convert.ToInt64(DocID), LayoutID);
            DataRow DocPrintLayout = (LayoutDS.Tables[0].Rows.Count > 0) ? LayoutDS.Tables[0].Rows[0] : null;

            VoucherPrinter printVoucher = null;

            // This call passes an empty string as the user name and req.UserName in the password
            // slot. The user lookup inside SetSessionManager therefore runs with an empty name.
            SetSessionManager(SessionManager.CompanyIndex, "", req.UserName);
            if (DocPrintLayout != null)
            {
                // The exporter runs against the company's account cost center from Util, not the
                // DocID from the request. Its Begin call returns the full path of the written
                // file.
                VoucherExport_PDF VE = new VoucherExport_PDF(SessionManager.CompanyIndex, Util.AccountCostCenterID, true, tmpStr, DocPrintLayout, null);
                FN = VE.Begin(false);
                ErrorMsg = VE.ErrorMessage;
                FileName = VE.ExportFileName;

                // The path must contain at least one backslash. Otherwise s.Length - 2 is negative
                // and indexing throws, and this action has no catch.
                string[] s = FN.Split('\\');

                // Keeps the last folder and the file name, joined with a forward slash. For
                // example, C:\Export\Voucher\a.pdf becomes Voucher/a.pdf.
                FN= s[s.Length - 2].ToString() + "/" + s[s.Length - 1].ToString();
                var fileName = string.Format(s[s.Length - 1].ToString());

                // Only the bare file name and any exporter error message are sent back, as JSON
                // properties ErrorMsg and fileName.
                return Request.CreateResponse(HttpStatusCode.OK, new { ErrorMsg, fileName });
            }

            // When no layout row was found, the reply holds only ErrorMsg, which is still empty at
            // this point.
            return Request.CreateResponse(HttpStatusCode.OK, new { ErrorMsg });
        }
        #endregion



        #region PaySlip generate
        [HttpPost]
        public HttpResponseMessage GST_POSTData([FromBody] RequestObj req)
        {
            // The first seven array elements are passed as strings, so the array needs at least
            // seven non-null entries or ToString throws.
            ArrayList obj = req.getObjArray();
            SessionManager.RoleID = req.RoleID;
            SessionManager.UserID = req.UserID;
            SessionManager.LanguageID = req.LangID;
            SessionManager.UserName = req.UserName;
            GSPClassAPI gspapi = new GSPClassAPI();
            // The JSON body for the tax-service call comes from req.p1, separate from the seven
            // positional arguments.
            var apiRes = gspapi.POSTData(obj[0].ToString(), obj[1].ToString(), obj[2].ToString(), obj[3].ToString(), obj[4].ToString(), obj[5].ToString(), obj[6].ToString(), req.p1);
            return Request.CreateResponse(HttpStatusCode.OK, new { apiRes });
        }

        /// <summary>
        /// Identical to GST_POSTData except that it calls PUTData on the tax-service client.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GST_PUTData([FromBody] RequestObj req)
        {
            ArrayList obj = req.getObjArray();
            SessionManager.RoleID = req.RoleID;
            SessionManager.UserID = req.UserID;
            SessionManager.LanguageID = req.LangID;
            SessionManager.UserName = req.UserName;
            GSPClassAPI gspapi = new GSPClassAPI();
            var apiRes = gspapi.PUTData(obj[0].ToString(), obj[1].ToString(), obj[2].ToString(), obj[3].ToString(), obj[4].ToString(), obj[5].ToString(), obj[6].ToString(), req.p1);
            return Request.CreateResponse(HttpStatusCode.OK, new { apiRes });
        }
        /// <summary>
        /// Same positional arguments as the POST and PUT actions, but no request body is forwarded
        /// to the GET call.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GST_GetData([FromBody] RequestObj req)
        {
            ArrayList obj = req.getObjArray();
            SessionManager.RoleID = req.RoleID;
            SessionManager.UserID = req.UserID;
            SessionManager.LanguageID = req.LangID;
            SessionManager.UserName = req.UserName;
            GSPClassAPI gspapi = new GSPClassAPI();
            var apiRes = gspapi.GetData(obj[0].ToString(), obj[1].ToString(), obj[2].ToString(), obj[3].ToString(), obj[4].ToString(), obj[5].ToString(), obj[6].ToString());
            return Request.CreateResponse(HttpStatusCode.OK, new { apiRes });
        }
        [HttpPost]
        public HttpResponseMessage GetPayslip([FromBody] RequestObj req)
        {
            try
            {
                Logger.DebugLog("ActionResult : DownloadPayslip started");
                string location;
                DateTime fromdate;
                string errormessage = string.Empty, multiselect = "";
                // Positions used: 0 is the document ID, 2 is a comma-separated location list, 4 is
                // the preview flag, 5 is the layout ID, 6 is the payroll month date and 7 is a
                // string handed to DecryptString. Position 3 is not read.
                ArrayList obj = req.getObjArray();
                long DocID = Convert.ToInt64(obj[0]);
                bool inline = Convert.ToBoolean(obj[1]);
                location = Convert.ToString(obj[2]);
                bool IsPreview = Convert.ToBoolean(obj[4]);
                location = Convert.ToString(obj[2]);
                int LayoutID = Convert.ToInt32(obj[5]);
                fromdate = Convert.ToDateTime(obj[6]);
                multiselect = Convert.ToString(obj[7]);

                String FileName = "";
                string FN = "";
                Dictionary<string, object> FormValueDictionary = new Dictionary<String, Object>();
                int PLNID = 0;

                SessionManager.IsWebApplication = true;
                SessionManager.IsMobile = true;
                SessionManager.RoleID = req.RoleID;
                SessionManager.UserID = req.UserID;
                SessionManager.LanguageID = req.LangID;
                SessionManager.UserName = req.UserName;

                // Despite its name, errormessage holds the cleaned user name. This step turns
                // escaped quotes into plain quotes, and the Trim below removes any surrounding
                // quote characters.
                errormessage = req.UserName.Replace (@"\""", @"""");

                errormessage = errormessage.Trim('"');
                // The value returned by DecryptString goes into SetSessionManager's password
                // parameter, with the cleaned user name as the lookup name.
                var SSO_UN = Util.DecryptString(multiselect, errormessage);               
                SetSessionManager(SessionManager.CompanyIndex, errormessage, SSO_UN);
                // DocID from the request is replaced by the company's account cost center ID, so
                // the layout lookup below uses that value.
                DocID = Util.AccountCostCenterID;
                try
                {
                    SessionManager.GetEmpWhere();
                    // Keeps only whole-number tokens from the comma-separated list, with an
                    // optional leading minus, trimmed and joined by commas. For example, " 3, x,-5
                    // " becomes "3,-5". A null or empty list yields an empty string, which leaves
                    // IN() empty, so the query fails and the inner catch ignores it.
                    string locationIDs = string.Join(",", (location ?? "").Split(',').Select(l => l.Trim()).Where(l => Regex.IsMatch(l, @"^-?\d+$")));
                    // Finds the first posted document for the month in the given locations. The
                    // cost center and status values are fixed literals in the SQL.
                    string SQL = "  SELECT DISTINCT a.DocID DocID"
+ "                                    FROM INV_DocDetails a WITH(NOLOCK) "
+ "                                    JOIN COM_DocCCData b WITH(NOLOCK) ON b.INVDOCDETAILSID=a.INVDOCDETAILSID"
+ "                                    WHERE a.CostCenterID=40054 and a.StatusID=369 "
+ "                                    AND CONVERT(DATETIME,a.DueDate)='" + fromdate.Date.ToString("01/MMM/yyyy") + "' AND b.dcCCNID51 IN(" + locationIDs + ")";

                    // If several documents match, only the first row's DocID is used, and the
                    // DISTINCT query sets no order.
                    DataSet ds = new ReportLayout().GetDataSet(SQL);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        PLNID = Convert.ToInt32(ds.Tables[0].Rows[0]["DocID"]);
                    }
                    // Replaces the request's layout ID with the default print layout for the same
                    // document type, if one exists.
                    SQL = "  SELECT * FROM ADM_DocPrintLayouts WHERE DocumentID=40054 and IsDefault=1";
                    ds = new ReportLayout().GetDataSet(SQL);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        LayoutID = Convert.ToInt32(ds.Tables[0].Rows[0]["DocPrintLayoutID"]);
                    }
                }
                catch (Exception ex)
                {

                }
              
                // SessionManager.UserName was set from the request above, but SetSessionManager
                // may have overwritten it. When it ends up null, the action returns the
                // still-empty FN.
                if (SessionManager.UserName != null)
                {
                    DataSet LayoutDS = PrintLayout.GetPrintLayout(Convert.ToInt64(DocID), LayoutID);
                    DataRow DocPrintLayout = (LayoutDS.Tables[0].Rows.Count > 0) ? LayoutDS.Tables[0].Rows[0] : null;
                    if (DocPrintLayout != null)
                    {
                        List<VoucherUtil.AttachmentClass> attachmentList = null;
                        String VoucherNo;
                        Dictionary<string, object> DynamicKeyValues = new Dictionary<string, object>();
                        string SerialNos = null;
                        bool Cancel = false;
                        // Exports the PDF for the payroll document found above (PLNID). The
                        // exporter returns a result name and sends the full file path out through
                        // FN.
                        FileName = VoucherUtil.ExportPDF(SessionManager.CompanyIndex, DocID,true, Convert.ToInt64(PLNID), SerialNos, Cancel, DocPrintLayout, false, DynamicKeyValues, out FN, out VoucherNo, out attachmentList, LayoutID);
                    }
                    else
                    {
                        // A missing layout is reported as an HTTP 200 string with the
                        // "ErrorMessage:" prefix, the same convention the outer catch uses.
                        FileName = "Layout Not Found";
                        return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:"+ FileName);
                    }
                    // FN needs at least one backslash here too. A failure throws into the outer
                    // catch and returns an "ErrorMessage:" string.
                    string[] s = FN.Split('\\');

                    FN = s[s.Length - 2].ToString() + "/" + s[s.Length - 1].ToString();
                    var fileName = string.Format(s[s.Length - 1].ToString());

                    // The response carries the exporter's returned FileName and the bare file
                    // name, as JSON properties FileName and fileName.
                    return Request.CreateResponse(HttpStatusCode.OK, new { FileName, fileName });
                }
                else
                {
                    Logger.DebugLog("ActionResult : DownloadPayslip finished");
                    return Request.CreateResponse(HttpStatusCode.OK, FN);
                }
               

            }
            catch (Exception ex)
            {
                // Every failure, including errors parsing the array, is logged and returned as
                // HTTP 200 with the exception message.
                Logger.DebugLog("ActionResult :DownloadPayslip Method ----------" + ex.Message + " -----" + ex.StackTrace);
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:"+ex.Message);
            }
        }
        #endregion
        #region setsessionmanager
        /// <summary>
        /// Loads the user's account state into SessionManager in two steps. The first step is a
        /// lookup with company index 0 that checks the user is active and sets basic identity and
        /// license-based limits. When CompanyIndex is positive, a second lookup in the company
        /// fills in the user and role IDs, locations, divisions and preferences.
        /// </summary>
        public void SetSessionManager(int CompanyIndex, string UserName, string pass)
        {
            try
            {
                var admservice = new PACT.MODEL.Administration();
                long ID;
                // The first lookup passes 0 as the company index. The user's details are accepted
                // only when a row comes back, there is no ErrorMessage column, and Status is
                // exactly "Active".
                DataSet ds = admservice.GetClientUserDetails(0, UserName, out ID);
                if (ds != null && ds.Tables.Count > 0 &&
                    ds.Tables[0].Rows.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage") && ds.Tables[0].Rows[0]["Status"].ToString() == "Active")
                {
                    SessionManager.UserName = UserName;
                    SessionManager.Password = pass;
                    // Location and division names are cleared here and may be set again in the
                    // company step below.
                    SessionManager.LocationName = string.Empty;
                    SessionManager.DivisionName = string.Empty;
                    SessionManager.LanguageID = 1;
                    SessionManager.LanguageCode = "en-US";


                    // Trims the user's company list to the licensed maximum, but only when there
                    // is more than one company row and the setting parses to a positive number.
                    if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 1)
                    {
                        //Max Accounts At Login
                        if (SessionManager.LicenseSettings.ContainsKey("MaxCompanies"))
                        {
                            int MaxCompanies;
                            Int32.TryParse(SessionManager.LicenseSettings["MaxCompanies"], out MaxCompanies);
                            if (MaxCompanies > 0)
                            {
                                // Rows are removed from the end down to the limit. For example,
                                // with 5 rows and MaxCompanies 3, indices 4 and 3 are removed and
                                // 3 rows remain.
                                for (int i = ds.Tables[1].Rows.Count - 1; i >= MaxCompanies; i--)
                                {
                                    ds.Tables[1].Rows.RemoveAt(i);
                                }
                            }
                        }
                    }

                    // Only the user named exactly "admin" gets user ID 1. Everyone else starts at
                    // 0 until the company lookup fills in the real IDs.
                    if (ds.Tables[0].Rows[0]["UserName"].ToString() == "admin")
                    {
                        SessionManager.UserID = 1;
                    }
                    else
                    {
                        SessionManager.UserID = 0; // UserID and RoleID will set from Company Database 
                    }

                    //WEB SESSIONS
                    if (SessionManager.LicenseSettings.ContainsKey("MaxWebSessions"))
                    {
                        int MaxWebSessions;
                        Int32.TryParse(SessionManager.LicenseSettings["MaxWebSessions"], out MaxWebSessions);
                        // Records this web session against the user only if the license sets a
                        // positive limit and the session ID is in AppUserSessesIDs but not yet in
                        // UserSessesIDs. Admin (user ID 1) is never recorded. This step needs an
                        // active HttpContext session.
                        if (MaxWebSessions > 0 && SessionManager.AppUserSessesIDs.Contains(HttpContext.Current.Session.SessionID) && !SessionManager.UserSessesIDs.ContainsKey(HttpContext.Current.Session.SessionID) && SessionManager.UserID != 1)
                        {
                            SessionManager.UserSessesIDs.Add(HttpContext.Current.Session.SessionID, SessionManager.UserName);
                        }
                    }
                }

                // This branch runs even when the first check failed, for example for an inactive
                // user, as long as CompanyIndex is positive.
                if (CompanyIndex > 0)
                {
                    // The second lookup uses SessionManager.CompanyIndex, not the CompanyIndex
                    // parameter, so both should hold the same value when this is called.
                    ds = admservice.GetClientUserDetails(SessionManager.CompanyIndex, UserName, out ID);
                    SessionManager.Preferences = new Dictionary<string, string>();
                    var _nfh = new NotificationHandler(SessionManager.CompanyIndex);
                    // Preferences are rebuilt from the company's global preferences. When a DBText
                    // key repeats, the first value read is kept.
                    DataSet ds2 = _nfh.GetGlobalPreferences();
                    SessionManager.Preferences.Clear();
                    if (ds2.Tables.Count > 0)
                    {
                        for (int i = 0; i < ds2.Tables[0].Rows.Count; i++)
                        {
                            if (!(SessionManager.Preferences.ContainsKey(ds2.Tables[0].Rows[i]["DBText"].ToString())))
                                SessionManager.Preferences.Add(ds2.Tables[0].Rows[i]["DBText"].ToString(), ds2.Tables[0].Rows[i]["Value"].ToString());
                        }
                    }
                    // The company result needs at least four tables. Table 0 holds the user row
                    // and table 3 holds the user's location nodes.
                    if (ds != null && ds.Tables.Count > 3 && !(ds.Tables[0].Columns.Contains("ErrorMessage")))
                    {
                        SessionManager.UserID = Convert.ToInt32(ds.Tables[0].Rows[0]["UserID"]);
                        SessionManager.RoleID = Convert.ToInt32(ds.Tables[0].Rows[0]["RoleID"]);
                        SessionManager.UserEmail = ds.Tables[0].Rows[0]["Email1"].ToString();
                        // Exactly 6 tables puts locations and divisions at indices 4 and 5. More
                        // than 6 shifts them to 5 and 6. With only 4 or 5 tables, neither is set.
                        if (ds.Tables.Count == 6)
                        {
                            SessionManager.Locations = ds.Tables[4];
                            SessionManager.Divisions = ds.Tables[5];

                            //get location dimension
                            if (ds.Tables[3].Rows.Count == 1)
                            {
                                SessionManager.LocationID = Convert.ToInt64(ds.Tables[3].Rows[0]["NodeID"].ToString());
                                SessionManager.LocationName = ds.Tables[3].Rows[0]["Name"].ToString();
                                SessionManager.LocationWhere = SessionManager.LocationID.ToString();
                            }
                            else
                            {
                                string nids = "";
                                for (int k = 0; k < ds.Tables[3].Rows.Count; k++)
                                {
                                    nids += ds.Tables[3].Rows[k]["NodeID"].ToString();
                                    if (k < ds.Tables[3].Rows.Count - 1)
                                        nids += ",";
                                }
                                SessionManager.LocationWhere = nids;

                            }
                        }
                        else if (ds.Tables.Count > 6)
                        {
                            SessionManager.Locations = ds.Tables[5];
                            SessionManager.Divisions = ds.Tables[6];

                            //get location dimension
                            if (ds.Tables[3].Rows.Count == 1)
                            {
                                SessionManager.LocationID = Convert.ToInt64(ds.Tables[3].Rows[0]["NodeID"].ToString());
                                SessionManager.LocationName = ds.Tables[3].Rows[0]["Name"].ToString();
                                SessionManager.LocationWhere = SessionManager.LocationID.ToString();
                            }
                            else
                            {
                                string nids = "";
                                for (int k = 0; k < ds.Tables[3].Rows.Count; k++)
                                {
                                    nids += ds.Tables[3].Rows[k]["NodeID"].ToString();
                                    if (k < ds.Tables[3].Rows.Count - 1)
                                        nids += ",";
                                }
                                SessionManager.LocationWhere = nids;

                            }

                        }

                        // The preference indexer throws if EnableLocationWise or
                        // EnableDivisionWise is missing. The global preferences must contain both
                        // keys for this branch to work.
                        if (ds.Tables[3].Columns.Count > 3)
                        {
                            // Location-wise mode wins whenever EnableLocationWise is "True",
                            // whatever the division flag says. Division-wise mode applies only
                            // when the location flag is exactly "False".
                            if ((SessionManager.Preferences["EnableLocationWise"] == "True" && SessionManager.Preferences["EnableDivisionWise"] == "False")
                                || (SessionManager.Preferences["EnableDivisionWise"] == "True" && SessionManager.Preferences["EnableLocationWise"] == "True"))
                            {
                                SessionManager.LocationName = "location";
                            }
                            else if (SessionManager.Preferences["EnableDivisionWise"] == "True" && SessionManager.Preferences["EnableLocationWise"] == "False")
                            {
                                SessionManager.DivisionName = "Division";
                            }
                        }
                        else
                        {
                            // The company index is saved to the session only when table 3 has
                            // three or fewer columns.
                            SessionManager.CompanyIndex = CompanyIndex;
                        }
                    }

                }
            }
            catch (Exception E)
            {
                // Rethrows the exception unchanged with its original stack trace, so the calling
                // action's catch decides the response.
                throw;
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds an OAuth-style token response. The field names match the JSON property names, so
    /// Newtonsoft.Json can fill them by name without attributes.
    /// </summary>
    internal class GSPAuthorization
    {
        public string access_token;
        public string token_type;
        /// <summary>
        /// The token lifetime as a whole number, as received in the JSON response.
        /// </summary>
        public int expires_in;
        public string scope;
        public string jti;
    }
}
