/*
 * Web API controller for cost-center, login, ribbon, screen, product and ad-hoc query endpoints.
 * Each action copies the request's user, role and language into SessionManager or into an
 * ArrayList of positional parameters. It then calls a PACT model or DBHandler method scoped by
 * SessionManager.CompanyIndex and wraps the returned DataSet in an HttpResponseMessage. Several
 * actions write to the instance fields ds and ret instead of locals, so those values persist for
 * the lifetime of the controller instance. Most actions turn exceptions into 500 responses, while
 * "nothing found" cases return 200 with a string prefixed "ErrorMessage:" or "Message:" that
 * callers must inspect.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Microsoft.SqlServer.Server;
using System.Net.Http.Headers;
using MelnoTor._0.Auth;
using MelnoTor._0.Models;
using MelnoTor._0.Models.Login;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters;
using PACT.VIEWMODEL;
using PACT.DBHandler;
using Newtonsoft.Json.Serialization;
using PACT.MODEL;
using PACT.COMMON;

namespace MelnoTor._0.Controllers
{
    [JwtAuthentication]
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Result slot shared by GetCopyNodeDetails, GetCostCenterDetails, Login and
        /// GetReferenceData. GetScreenInfo, GetCostCenterGridViewList, GetCostCenterSummary and the
        /// product actions declare a local ds that shadows it, so their assignments never touch
        /// this field.
        /// </summary>
        private DataSet ds { get; set; }
        /// <summary>
        /// Holds the numeric result of the save calls and the out value of GetClientUserDetails in
        /// Login; SaveCostCenter may overwrite it with -66 before it reaches GetResponse.
        /// </summary>
        private Int64 ret;

        #region Get Request
        /// <summary>
        /// Returns what CostCenter.GetCopyNodeDetails produces for node iParentID within cost
        /// center CCID. The session user, role and language are assigned first, so they are already
        /// set when the model is called.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCopyNodeDetails(int UserID, int RoleID, int LangID, Int64 CCID, Int64 iParentID)
        {
            try
            {
                Logger.InfoLog("CommonController:: Exiting GetCopyNodeDetails");
                SessionManager.UserID = UserID; SessionManager.RoleID = RoleID; SessionManager.LanguageID = LangID;
                // This is a static call, unlike GetCostCenterDetails, which builds a CostCenter
                // instance; the result lands in the shared ds field.
                ds = PACT.MODEL.CostCenter.GetCopyNodeDetails(CCID, iParentID);

            }
            catch (Exception ex)
            {
                Logger.InfoLog("CommonController:: Exiting Exception");
                // Only the inner exception is placed in the 500 response; the outer exception's
                // own message is not included.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            // Reached only on success, because the catch block returns early.
            return GetDataSetResponse(ds, objAdministration);
        }
        /// <summary>
        /// Loads cost-center details through a CostCenter instance whose CostCenterID, NodeID and
        /// SelectedNode are taken from the query string before GetCostCenterDetails(CallType) runs;
        /// CallType is passed through unchanged.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCostCenterDetails(int UserID, int RoleID, int LangID, int CallType, Int64 CCID, Int64 CCNodeID, Int64 SelectedNode)
        {
            // Created before the try block so the final GetDataSetResponse receives the same
            // instance that produced ds.
            PACT.MODEL.CostCenter objCC = new PACT.MODEL.CostCenter();
            try
            {
                Logger.InfoLog("CommonController:: Exiting GetCostCenterDetails ");
                SessionManager.UserID = UserID; SessionManager.RoleID = RoleID; SessionManager.LanguageID = LangID;
                objCC.CostCenterID = CCID; objCC.NodeID = CCNodeID; objCC.SelectedNode = SelectedNode;
                ds = objCC.GetCostCenterDetails(CallType);
            }
            catch (Exception ex)
            {
                Logger.InfoLog("CommonController::   Exception GetCostCenterDetails");
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return GetDataSetResponse(ds, objCC);
        }
        /// <summary>
        /// Saves the posted CostCenter through SaveCostCenterQuick. Unlike the read actions, it
        /// also puts UserName and CompanyGUID into SessionManager before saving. The model's
        /// message comes back through the out parameter M and its numeric result goes into the
        /// shared ret field; both are handed to GetResponse.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveCostCenterQuick([FromBody] PACT.MODEL.CostCenter obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            String M = string.Empty;
            try
            {
                Logger.InfoLog("CommonController:: Exiting SaveCostCenterQuick ");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LangID;
                SessionManager.UserName = UserName;
                SessionManager.CompanyGUID = CompanyGUID;
                ret = obj.SaveCostCenterQuick(out M);
            }
            catch (System.Exception ex)
            {
                Logger.InfoLog("CommonController::   Exception SaveCostCenterQuick");
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return GetResponse(M, ret);
        }

        /// <summary>
        /// Full save path for a posted CostCenter, with the same session setup as
        /// SaveCostCenterQuick plus one extra rule on the result.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveCostCenter([FromBody] PACT.MODEL.CostCenter obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            String M = string.Empty;
            try
            {
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LangID;
                SessionManager.UserName = UserName;
                SessionManager.CompanyGUID = CompanyGUID;

                ret = obj.SaveCostCenter(out M);


                // When the message returned by the save equals the CompanyGUID sent by the caller,
                // ret is replaced by -66 whatever the save returned. For example, ret 12 with M
                // equal to CompanyGUID reaches GetResponse as -66.
                if (M == CompanyGUID)
                    ret = -66;

            }
            catch (Exception ex)
            {
                Logger.InfoLog("CommonController::   Exception SaveCostCenter");
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return GetResponse(M, ret);
        }
        #endregion Get Request
        #region Login
        /// <summary>
        /// Checks a user name and password against GetClientUserDetails. Flag 0 validates the
        /// credentials and, on success, returns the first table. Flag 1 looks the user up by name
        /// only and returns the second table. Any other Flag is refused. Every outcome, failures
        /// included, is an HTTP 200, with failures sent as strings beginning "ErrorMessage:". There
        /// is no try/catch here, so exceptions propagate out of the action.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage Login(string uname, string Password, int Flag)
        {

            MelnoTor._0.Models.Login.LoginModel login = new LoginModel();
            // Undoes client-side quoting: each backslash-quote pair becomes a plain quote, then
            // quotes at either end are trimmed. For example, the text \"bob\" becomes "bob" and
            // then bob.
            uname = uname.Replace("\\\"", "\"");
            uname = uname.Trim(new char[] { '\"' });
            // The password gets the same unquoting, so a password that really begins or ends with
            // a quote character loses it before the comparison.
            Password = Password.Replace("\\\"", "\"");
            Password = Password.Trim(new char[] { '\"' });

            login.UserName = uname.ToString();
            login.PassWord = Password.ToString();
            string DBName = string.Empty;

            if (Flag == 0)
            {
                Logger.DebugLog("Login", "Login", "Login");
                // The lookup runs only when the new LoginModel's CompanyIndex is below 1. It
                // queries with company index 0 and the unquoted user name, and its out value lands
                // in ret.
                if (login.CompanyIndex < 1)
                {
                    ds = objAdministration.GetClientUserDetails(0, uname, out ret);
                }

                

                Logger.DebugLog("Login", "Administration", "Administration");
                // A first table that has an ErrorMessage column counts the same as no match and
                // ends in "Invalid Credentials".
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage"))
                {

                    // The stored password from the first row is decoded by Decrypt and compared
                    // with the unquoted password using exact, case-sensitive string equality. The
                    // status check runs only after the password matches.
                    if (Decrypt(ds.Tables[0].Rows[0]) != Password)
                        return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + "Password is Incorrect");
                    // Only the exact text Active passes; any other Status value, including a
                    // differently cased one, is refused.
                    if (ds.Tables[0].Rows[0]["Status"].ToString() != "Active")
                    {
                        return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + "Username is inactive. Please contact your administrator");
                    }

                    // On success, the whole first table is serialized back to the caller.
                    return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
                }
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + "Invalid Credentials");
            }
            else if (Flag == 1)
            {
                // Flag 1 repeats the lookup unconditionally, without the CompanyIndex test used by
                // Flag 0.
                ds = objAdministration.GetClientUserDetails(0, uname, out ret);

                // Flag 1 needs a second table with at least one row; the first table is not
                // examined.
                if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[1]);
                }
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + "No Company Details.");
            }
            else
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + "Invalid Credentials.");
        }
        /// <summary>
        /// Works out the plain password from a user row. Without an IsPassEncr column, the stored
        /// Password is returned as is. With the column present, a true flag decrypts using the
        /// row's UserName as the key. If the result still equals the stored text, DecryptString is
        /// tried again with an empty key. For example, with IsPassEncr false and Password X, the
        /// first branch is skipped, X equals X, and the value returned is DecryptString(X, "").
        /// </summary>
        public string Decrypt(DataRow dr)
        {
            string Decryptedpass = dr["Password"].ToString();
            if (dr.Table.Columns.Contains("IsPassEncr"))
            {
                // Convert.ToBoolean throws on a DBNull flag, and Login has no catch around this
                // call.
                if (Convert.ToBoolean(dr["IsPassEncr"]))
                {
                    Decryptedpass = Util.DecryptString(dr["Password"].ToString(), dr["UserName"].ToString());
                }
                if (Decryptedpass == dr["Password"].ToString())
                {
                    Decryptedpass = Util.DecryptString(dr["Password"].ToString(), "");
                }

            }
            return Decryptedpass;
        }

        #endregion Login
        #region Admin Ribon
        /// <summary>
        /// Builds ribbon data for SessionManager.CompanyIndex through
        /// AdminRepository.RibbonViewWeb. The DataSet is returned directly with CreateResponse,
        /// unlike the mobile variant, which goes through GetDataSetResponse.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetRibbonViewWeb(int UserID, int RoleID, int LangID, int IsOffLine)
        {
            DataSet dsRibon = new DataSet();
            try
            {
                // Written through ErrorLog even on the normal path.
                PACT.COMMON.Logger.ErrorLog("RibbonGenerator:: GetRibbonViewWeb");
                AdminRepository objRep = new AdminRepository();
                dsRibon = objRep.RibbonViewWeb(SessionManager.CompanyIndex, UserID, RoleID, LangID, IsOffLine);

            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("RibbonGenerator:: GetRibbonViewWeb" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return Request.CreateResponse(HttpStatusCode.OK, dsRibon);
        }
        /// <summary>
        /// Makes the same repository call as the web variant, also scoped by
        /// SessionManager.CompanyIndex. The result is shaped by GetDataSetResponse with
        /// objAdministration instead of being returned raw.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetRibbonViewMobile(int CompanyIndex, int UserID, int RoleID, int LangID, int IsOffLine)
        {
            DataSet dsRibon = new DataSet();
            try
            {
                AdminRepository objRep = new AdminRepository();
                dsRibon = objRep.RibbonViewWeb(SessionManager.CompanyIndex, UserID, RoleID, LangID, IsOffLine);

            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("RibbonGenerator:: GetRibbonViewWeb" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return GetDataSetResponse(dsRibon,objAdministration);
        }
        #endregion Admin Ribon
        /// <summary>
        /// Returns grid rows for one cost center. SessionManager is filled first because the
        /// parameter list is built by reading those values back, giving the positional order
        /// CostCenterID, UserID, RoleID, LanguageID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCostCenterGridViewList(int UserID, int RoleID, int LanguageID, int CostCenterID, bool IsReportDB = false)
        {
            DataSet ds = new DataSet();
            try
            {
                SessionManager.UserID = UserID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.RoleID = RoleID;

                // IsWeb is set to true here and in GetCostCenterSummary; this controller never
                // resets it.
                SessionManager.IsWeb = true;

                ArrayList alParams = new ArrayList();

                alParams.Add(CostCenterID);
                alParams.Add(SessionManager.UserID);
                alParams.Add(SessionManager.RoleID);
                alParams.Add(SessionManager.LanguageID);

                DBHandler dbh = new DBHandler();
                // IsReportDB defaults to false when the query omits it, and is copied onto this
                // DBHandler instance before the call.
                dbh.IsReportDB = IsReportDB;
                ds = dbh.GetCostCenterGridViewList(SessionManager.CompanyIndex, alParams);
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("RibbonGenerator:: GetRibbonView" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            // Passes null where other actions pass a model object.
            return GetDataSetResponse(ds, null);
        }
        /// <summary>
        /// Takes thirteen values packed into one JSON-encoded string and unpacks them by position.
        /// They are forwarded, together with the session user, language and role, as a sixteen-item
        /// parameter list to DBHandler.GetCostCenterSummary. The result is wrapped in DataSetJson
        /// rather than passed to GetDataSetResponse.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCostCenterSummary(int sp, int UserID, int RoleID, int LanguageID, string strData,bool IsReportDB = false)
        {
            DataSet ds = new DataSet();
            try
            {
                PACT.COMMON.Logger.ErrorLog("GetCostCenterSummary:: GetCostCenterSummary");
                // strData is a JSON string literal, so it is deserialized to a plain string first;
                // TypeNameHandling.None means $type metadata is not honoured.
                string json = JsonConvert.DeserializeObject<string>(strData, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None,
                    TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple,
                    NullValueHandling = NullValueHandling.Ignore,
                    ObjectCreationHandling = ObjectCreationHandling.Auto,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });
                // Regex.Split treats the separator as a regular-expression pattern. At least
                // thirteen fields are expected; fewer make the indexing below throw
                // IndexOutOfRangeException, which ends in a 500. Extra fields are ignored.
                string[] strArrData = Regex.Split(json, "፷9u");
                int screenMode = Convert.ToInt32(strArrData[0]);
                long companyId = Convert.ToInt64(strArrData[1]);
                long glid = Convert.ToInt64(strArrData[2]);
                // Every @ in the first reference is turned into # before it is sent.
                string fRef = strArrData[3].ToString().Replace("@", "#");
                string bRef = strArrData[4].ToString();
                string function = strArrData[5].ToString();
                long mode = Convert.ToInt64(strArrData[6]);
                // Convert.ToDateTime parses with the current culture, and like the numeric
                // conversions above, a value it cannot parse throws and ends in a 500.
                DateTime dt = Convert.ToDateTime(strArrData[7]);
                var rdt = strArrData[8].ToString();
                var searchCriteria = strArrData[9].ToString();
                int CCIDselected = Convert.ToInt32(strArrData[10]);
                long ProductID = Convert.ToInt64(strArrData[11]);
                bool ShowALL = Convert.ToBoolean(strArrData[12]);

                SessionManager.UserID = UserID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.RoleID = RoleID;

                SessionManager.IsWeb = true;

                ArrayList alParams = new ArrayList();

                alParams.Add(screenMode);
                alParams.Add(companyId);
                alParams.Add(glid);
                alParams.Add(fRef);
                alParams.Add(bRef);
                alParams.Add(function);
                alParams.Add(mode);
                // A date with a year of 1900 or earlier, such as DateTime.MinValue with year 1, is
                // replaced by DateTime.Today.
                if (dt.Year > 1900)
                    alParams.Add(dt);
                else
                    alParams.Add(DateTime.Today);
                // An empty ninth field is sent as null rather than an empty string; a non-empty
                // one stays a string and is not parsed as a date.
                if (rdt != "")
                    alParams.Add(rdt);
                else
                    alParams.Add(null);
                // From here the session values are interleaved, with UserID and LanguageID before
                // CCIDselected and RoleID last; the list is positional, so this order must be
                // kept.
                alParams.Add(searchCriteria);
                alParams.Add(SessionManager.UserID);
                alParams.Add(SessionManager.LanguageID);
                alParams.Add(CCIDselected);
                alParams.Add(ProductID);
                alParams.Add(ShowALL);
                alParams.Add(SessionManager.RoleID);

                DBHandler dbh = new DBHandler();

                ds = dbh.GetCostCenterSummary(SessionManager.CompanyIndex, alParams);
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("RibbonGenerator:: GetRibbonView" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            // The local ds, not the shared field, is wrapped.
            return Request.CreateResponse(HttpStatusCode.OK, new DataSetJson(ds));
        }
        /// <summary>
        /// param is a JSON array deserialized into an ArrayList and forwarded unchanged, so the
        /// client supplies the positional parameters; Json.NET produces integers as Int64 rather
        /// than int. The result goes into the shared ds field.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetReferenceData(string param)
        {
            try
            {
                PACT.COMMON.Logger.ErrorLog("GetReferenceData:: GetReferenceData");
                ArrayList alParams = JsonConvert.DeserializeObject<ArrayList>(param);

                PACT.DBHandler.DBHandler objRep = new PACT.DBHandler.DBHandler();
                ds = objRep.GetReferenceData(SessionManager.CompanyIndex, alParams);

            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("RibbonGenerator:: GetRibbonView" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return GetDataSetResponse(ds, objAdministration);
        }
        /// <summary>
        /// Returns screen-definition rows for a cost center through GetCostCenterScreenDetails,
        /// with special handling for CostCenterID 4 and 170.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetScreenInfo(int UserID, int RoleID, int LanguageID, int CostCenterID)
        {
            DataSet ds = null;
            try
            {
                PACT.COMMON.Logger.ErrorLog("GetScreenInfo:: GetScreenInfo");
                DBHandler objRep = new PACT.DBHandler.DBHandler();
                ArrayList param = new ArrayList();

                param.Add(CostCenterID); param.Add(UserID); param.Add(RoleID); param.Add(LanguageID);
                // For cost center 4, the session company index travels as a fifth parameter and
                // the call itself uses company index 0; every other id sends four parameters under
                // the session company index. For example, CostCenterID 4 with CompanyIndex 7 calls
                // GetCostCenterScreenDetails(0, [4, user, role, lang, 7]).
                if (CostCenterID == 4)
                    param.Add(PACT.COMMON.SessionManager.CompanyIndex);
                int comIndex = PACT.COMMON.SessionManager.CompanyIndex;
                if (CostCenterID == 4)
                    comIndex = 0;
                ds = objRep.GetCostCenterScreenDetails(comIndex, param);
                // For cost center 170, the screen rows of cost center 39 are fetched under the
                // session company and merged into the first table of the result.
                if (CostCenterID == 170)
                {
                    ArrayList param1 = new ArrayList();

                    param1.Add(39);  param1.Add(UserID); param1.Add(RoleID); param1.Add(LanguageID);
                    DBHandler objRep1 = new PACT.DBHandler.DBHandler();
                    DataSet ds2 = objRep1.GetCostCenterScreenDetails(PACT.COMMON.SessionManager.CompanyIndex, param1);

                    // Each row from the cost-center 39 table becomes a new row in the 170 table. A
                    // column is copied only when both tables have it and its name does not contain
                    // ctrltype in any casing, so those columns keep the target table's default
                    // values from NewRow.
                    foreach (DataRow dr in ds2.Tables[0].Rows)
                    {
                        DataRow dr1 = ds.Tables[0].NewRow();
                        foreach (DataColumn dc in ds2.Tables[0].Columns)
                        {
                            if (!dc.ColumnName.ToLower().ToString().Contains("ctrltype") && dr1.Table.Columns.Contains(dc.ColumnName))
                                dr1[dc.ColumnName] = dr[dc.ColumnName];
                        }
                        // The copied row is added only when both columns exist, CostCenterColName
                        // is not linkcostcenterdetail (case-insensitive) and IsColumnInUse is
                        // true; other rows are discarded. Convert.ToBoolean throws on DBNull,
                        // which leads to the 500 path.
                        if (dr1.Table.Columns.Contains("CostCenterColName") && dr1.Table.Columns.Contains("IsColumnInUse"))
                        if (dr1["CostCenterColName"].ToString().ToLower() != "linkcostcenterdetail" && Convert.ToBoolean(dr1["IsColumnInUse"]))
                        {
                            ds.Tables[0].Rows.Add(dr1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("GetScreenInfo:: GetScreenInfo" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
            return GetDataSetResponse(ds, objAdministration);
        }
        /// <summary>
        /// Looks up type details for one product by sending DBHandler.GetProductTypeDetails a
        /// fixed-order list of 26 positional values that mixes caller flags with constants. Success
        /// needs at least two tables and a row in the first; otherwise a 200 with a "Message:"
        /// string is returned. Exceptions return a 500 carrying the stack-trace text.
        /// </summary>
        public HttpResponseMessage GetProductTypeDetails(int UserID, int RoleID, int LanguageID, int CostCenterID, long ProductID, System.DateTime date, long UOMID, int costCenterid, string ccwhere, bool CalcAvg, bool PWLastPRate, bool LastPCost, bool LastPRate, bool QOH, bool BalQOH, bool HOLDQTY, bool CommittedQTY, bool RESERVEQTY)
        {
            PACT.COMMON.Logger.InfoLog("Product:: Inside GetProductTypeDetails");
            try
            {
                ArrayList param = new ArrayList();
                param.Add(ProductID);
                param.Add(string.Empty);
                param.Add(UOMID);
                // A null, empty or whitespace-only ccwhere is replaced by the empty XML document
                // <XML></XML>.
                if (string.IsNullOrWhiteSpace(ccwhere))
                    param.Add("<XML></XML>");
                else
                    param.Add(ccwhere);
                param.Add(costCenterid);
                // The MMM month abbreviation comes from the current culture.
                param.Add(date.ToString("dd/MMM/yyyy"));
                param.Add(0);
                param.Add(1);
                param.Add(CalcAvg);
                param.Add(0);
                param.Add(UserID);
                param.Add(RoleID);
                param.Add(LanguageID);
                param.Add(false);
                param.Add(PWLastPRate);
                param.Add(LastPCost);
                param.Add(LastPRate);
                param.Add(QOH);
                param.Add(BalQOH);
                param.Add(HOLDQTY);
                param.Add(CommittedQTY);
                param.Add(RESERVEQTY);
                param.Add(false);
                param.Add(false);
                param.Add(false);
                param.Add(0);
                DBHandler objRep = new PACT.DBHandler.DBHandler();
                DataSet ds = objRep.GetProductTypeDetails(PACT.COMMON.SessionManager.CompanyIndex, param);
                PACT.COMMON.Logger.InfoLog("Product:: Success: DBH.GetProductTypeDetails " + ProductID.ToString());
                if (ds.Tables.Count > 1 && ds.Tables[0].Rows.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ds);
                }
                return Request.CreateResponse(HttpStatusCode.OK, "Message:" + "No ProductTypeDetails Found.");
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("GetProductTypeDetails:: GetProductTypeDetails" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Fetches product rows for the ProductIDs string through GetpDOCProductDetails, using
        /// twelve positional values and today's date in the same dd/MMM/yyyy form. The success test
        /// matches GetProductTypeDetails, but the empty case replies "ErrorMessage:No ScreenInfo.".
        /// </summary>
        public HttpResponseMessage GetProductDetails(int UserID, int RoleID, int LanguageID, string ProductIDs,string cc)
        {

            try
            {
                PACT.COMMON.Logger.InfoLog("Product:: Inside GetProductTypeDetails");
                ArrayList param = new ArrayList();
                param.Add(ProductIDs);
                param.Add(1);
                param.Add(cc);
                param.Add(0);
                param.Add(DateTime.Now.ToString("dd/MMM/yyyy"));
                param.Add(0);
                param.Add(0);
                param.Add(false);
                param.Add(0);
                param.Add(0);
                param.Add(UserID);
                param.Add(LanguageID);

                DBHandler objRep = new PACT.DBHandler.DBHandler();
                DataSet ds = objRep.GetpDOCProductDetails(PACT.COMMON.SessionManager.CompanyIndex, param);
                PACT.COMMON.Logger.InfoLog("Product:: Success: DBH.GetProductTypeDetails " + ProductIDs.ToString());
                if (ds.Tables.Count > 1 && ds.Tables[0].Rows.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ds);
                }
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + "No ScreenInfo.");
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("GetProductDetails:: GetProductDetails" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Records a task status change by sending nine positional values to
        /// DBHandler.SettaskStatus, which returns a message and receives NID by ref. The response
        /// always reports IsStattus true with that message; only an exception changes the outcome
        /// to a 500.
        /// </summary>
        public HttpResponseMessage SettaskStatus(int UserID, int RoleID, int LanguageID, int Costcenterid, string UserName, long NodeID, string Mode, string ProgressXml, System.DateTime dt, long NID)
        {
            try
            {
                ResponseObj objresponse = null;
                ArrayList param = new ArrayList();
                param.Add(Costcenterid); param.Add(NodeID);
                param.Add(Mode); param.Add(ProgressXml);
                param.Add(dt.ToString("dd/MMM/yyyy"));
                param.Add(UserName);
                param.Add(RoleID); param.Add(UserID);
                param.Add(LanguageID);
                DBHandler objRep = new PACT.DBHandler.DBHandler();
                // Because NID is passed by ref, RetValue shows its value after the call, which is
                // the incoming value if the handler leaves it alone.
                string ret = objRep.SettaskStatus(PACT.COMMON.SessionManager.CompanyIndex, param, ref NID);
                objresponse = new ResponseObj() { IsStattus = true, MessageText = ret, RetValue = Convert.ToString(NID) };

                PACT.COMMON.Logger.InfoLog("SettaskStatus:: Success: DBH.SettaskStatus " + objresponse.MessageText);
                return Request.CreateResponse(HttpStatusCode.OK, objresponse);
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("GetProductDetails:: GetProductDetails" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }
        /// <summary>
        /// Reads ShelfLife for one product with an inline SQL statement run through
        /// DBHandler.GetDataSet. ProductID is parsed to long first and the parsed number, not the
        /// raw text, is concatenated, so input that fails to parse queries product 0.
        /// </summary>
        public HttpResponseMessage GetProductShelfLife(int UserID, int RoleID, int LanguageID, string ProductID)
        {

            try
            {
                ResponseObj objresponse = null;
                PACT.COMMON.Logger.InfoLog("Product:: Inside GetProductShelfLife");
                long productId;
                long.TryParse(ProductID, out productId);
                ArrayList param = new ArrayList();
                param.Add("select ShelfLife from INV_Product WITH(NOLOCK) where ProductID=" + productId);
                param.Add(UserID);
                param.Add(LanguageID);
                PACT.DBHandler.DBHandler db = new PACT.DBHandler.DBHandler();
                DataSet _ds = db.GetDataSet(PACT.COMMON.SessionManager.CompanyIndex, param);

                // A response object is built only when a row exists with a non-empty ShelfLife,
                // and DBNull converts to an empty string here. Otherwise objresponse stays null
                // and the 200 response has a null body.
                if (_ds != null && _ds.Tables.Count > 0 && _ds.Tables[0].Rows.Count > 0 && _ds.Tables[0].Columns.Contains("ShelfLife") && _ds.Tables[0].Rows[0]["ShelfLife"].ToString() != "")
                {
                    objresponse = new ResponseObj() { IsStattus = true, RetValue = _ds.Tables[0].Rows[0]["ShelfLife"].ToString() };
                }
                return Request.CreateResponse(HttpStatusCode.OK, objresponse);
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("GetProductShelfLife:: GetProductShelfLife" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }
        /// <summary>
        /// Sends the Products string, the formatted date, two constants, the user and the language
        /// to GetReconcileAvgRate. It uses the same two-table success test and "No ScreenInfo."
        /// reply as GetProductDetails.
        /// </summary>
        public HttpResponseMessage GetReconcileAvgRate(int UserID, int RoleID, int LanguageID, string Products, System.DateTime date)
        {
            PACT.COMMON.Logger.InfoLog("GetReconcileAvgRate:: Inside GetReconcileAvgRate");
            try
            {
                ArrayList param = new ArrayList();
                param.Add(Products);
                param.Add(date.ToString("dd/MMM/yyyy"));
                param.Add(0);
                param.Add(false);
                param.Add(UserID);
                param.Add(LanguageID);
                PACT.DBHandler.DBHandler objRep = new PACT.DBHandler.DBHandler();
                DataSet ds = objRep.GetReconcileAvgRate(PACT.COMMON.SessionManager.CompanyIndex, param);
                PACT.COMMON.Logger.InfoLog("GetReconcileAvgRate:: Success: DBH.GetReconcileAvgRate ");
                if (ds.Tables.Count > 1 && ds.Tables[0].Rows.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ds);
                }
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + "No ScreenInfo.");
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("GetReconcileAvgRate:: GetReconcileAvgRate" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }
        /// <summary>
        /// Fetches reference data for a linked column through the same DBHandler.GetReferenceData
        /// used by GetReferenceData, but with an eight-value list built here. A NodeId of zero or
        /// less skips the database entirely, which leaves ds null and returns the "No ScreenInfo."
        /// reply.
        /// </summary>
        public HttpResponseMessage GetLinkReferenceData(int LanguageID, Int64 CostCenterColId, int ccid, Int64 NodeId)
        {
            try
            {

                DataSet ds = null;
                PACT.COMMON.Logger.InfoLog("VoucherGenerator:: Inside GetLinkReferenceData");
                if (NodeId > 0)
                {

                    PACT.DBHandler.DBHandler objRep = new PACT.DBHandler.DBHandler();
                    ArrayList param = new ArrayList();
                    param.Add(CostCenterColId);
                    param.Add(ccid);
                    param.Add(NodeId);
                    param.Add(DateTime.Now.ToString("dd/MMM/yyyy"));
                    param.Add(0);
                    param.Add("<XML></XML>");
                    param.Add("");
                    param.Add(LanguageID);
                    ds = objRep.GetReferenceData(PACT.COMMON.SessionManager.CompanyIndex, param);
                    PACT.COMMON.Logger.InfoLog("VoucherGenerator:: Exiting GetLinkReferenceData");
                }
                if (ds != null && ds.Tables.Count > 1 && ds.Tables[0].Rows.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ds);
                }
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + "No ScreenInfo.");
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("VoucherGenerator:: GetLinkReferenceData" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }
        /// <summary>
        /// Resolves QueryCode and one argument to SQL text with GetQuery, passing null for p2 and
        /// p3, then runs it through DBHandler.GetDataSet with UserID and LangID. Any DataSet with
        /// at least one table, even an empty one, counts as success.
        /// </summary>
        public HttpResponseMessage GetDataSet( int UserID,int LangID,string QueryCode, string p1 )
        {
            try
            {
                string query = GetQuery(QueryCode, p1, null, null);

                ArrayList alParams = new ArrayList();
                alParams.Add(query);
                alParams.Add(UserID);
                alParams.Add(LangID);
                DBHandler objRep = new PACT.DBHandler.DBHandler();
                DataSet ds = objRep.GetDataSet(SessionManager.CompanyIndex, alParams);

                if (ds.Tables.Count > 0)
                {
                    return GetDataSetResponse(ds, null);
                }
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + "No DataTable.");
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("VoucherGenerator:: GetLinkReferenceData" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }
        /// <summary>
        /// Same as the overload above, except that p2 and p3 come from the request.
        /// </summary>
        public HttpResponseMessage GetDataSet(int UserID, int LangID, string QueryCode, string p1, string p2, string p3)
        {
            try
            {
                string query = GetQuery(QueryCode, p1, p2, p3);

                ArrayList alParams = new ArrayList();
                alParams.Add(query);
                alParams.Add(UserID);
                alParams.Add(LangID);
                DBHandler objRep = new PACT.DBHandler.DBHandler();
                DataSet ds = objRep.GetDataSet(SessionManager.CompanyIndex, alParams);

                if (ds.Tables.Count > 0)
                {
                    return GetDataSetResponse(ds, null);
                }
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + "No DataTable.");
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("VoucherGenerator:: GetLinkReferenceData" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }
        /// <summary>
        /// Runs the stored procedure named by spName, with parameters taken from the JSON array in
        /// param. There is no try/catch here, so malformed JSON or a database error goes to Web
        /// API's own exception handling instead of the 500 response built in the other actions.
        /// </summary>
        public HttpResponseMessage GetDataSet_SP(string param, string spName)
        {
            
            DBHandler objRep = new PACT.DBHandler.DBHandler();
             ArrayList alParams = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = objRep.GetData(SessionManager.CompanyIndex, alParams, spName);

                return GetDataSetResponse(ds, null);

        }
    }
}
