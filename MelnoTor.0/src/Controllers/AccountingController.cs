/*
 * Exposes HTTP endpoints for chart-of-accounts and fixed-asset operations. Each endpoint packs
 * request values into an ArrayList or a model object and hands it to the DBHandler data layer or
 * the Accounts model. Account endpoints first copy the caller's user, role and language IDs from
 * the query string into SessionManager and then call the model. Asset endpoints take a JSON array
 * from a query parameter or a RequestObj body and pass it on positionally, so the order of values
 * is the contract with the data layer. Results go back through the base controller's GetResponse
 * (message plus numeric ID) or GetDataSetResponse (DataSet). GetQuery builds nested-set SQL over
 * lft/rgt columns, which GetDataSet then executes.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Xml.Serialization;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.MODEL.Data;
using Newtonsoft.Json;

namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// Applied at class level, so every action below passes through the JwtAuthentication filter.
    /// The actions still receive UserID, RoleID and LangID as query parameters and copy them into
    /// SessionManager themselves.
    /// </summary>
    [MelnoTor._0.Auth.JwtAuthentication]
    public class AccountingController : BaseController
    {
        /// <summary>
        /// Shared data-layer instance. Only ChangeAccount uses it; every other action that talks to
        /// the data layer declares a local DBHandler that hides this field.
        /// </summary>
        private PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
        /// <summary>
        /// Written by GetAccountDetails, GetCopyAccountDetails and GetAccount. Other actions
        /// declare a local DataSet of the same name instead.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// Receives the numeric output of MoveCommon, DeleteAccount and ChangeAccount, which is
        /// then passed to GetResponse. The asset actions and SetAssetClass-style actions declare a
        /// local ret instead.
        /// </summary>
        private long ret;

        #region accounting
        /// <summary>
        /// Puts AccountID on a fresh Accounts model and fills the session values before calling
        /// GetAccountDetails. That call takes no arguments, so the ID must already be set on the
        /// model. The model itself is passed to GetDataSetResponse next to the DataSet.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAccountDetails(int UserID, int RoleID, int LangID, long AccountID)
        {
            Accounts A = new Accounts();
            A.AccountID = AccountID;
            SessionManager.UserID = UserID; SessionManager.RoleID = RoleID; SessionManager.LanguageID = LangID;
            ds = A.GetAccountDetails();
            return GetDataSetResponse(ds, A);
        }

        /// <summary>
        /// Same flow as GetAccountDetails, except the ID is also passed explicitly to
        /// GetCopyAccountDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCopyAccountDetails(int UserID, int RoleID, int LangID, long AccountID)
        {
            Accounts A = new Accounts();
            A.AccountID = AccountID;
            SessionManager.UserID = UserID; SessionManager.RoleID = RoleID; SessionManager.LanguageID = LangID;
            ds = A.GetCopyAccountDetails(AccountID);
            return GetDataSetResponse(ds, A);
        }

        /// <summary>
        /// Returns the account type as a bare integer in a 200 response. Unlike the other account
        /// reads, only UserID and LanguageID are set in SessionManager here; RoleID is not touched.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAccountType(long AccountID, int UserID, int LangID)
        {
            Accounts A = new Accounts();
            A.AccountID = AccountID;
            SessionManager.UserID = UserID; SessionManager.LanguageID = LangID;
            int AccountType = A.GetAccountType(AccountID);
            return Request.CreateResponse(HttpStatusCode.OK, AccountType);
        }

        /// <summary>
        /// The posted Accounts body saves itself. SaveAccount returns a message string and, through
        /// the out parameter, the account ID, and both go to GetResponse. CompanyGUID and UserName
        /// are placed in the session only by the two save actions.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveAccount([FromBody]Accounts obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID; SessionManager.RoleID = RoleID; SessionManager.LanguageID = LangID; SessionManager.CompanyGUID = CompanyGUID; SessionManager.UserName = UserName;
            long AccountID;

            string Errmsg = obj.SaveAccount(out AccountID);
            return GetResponse(Errmsg, AccountID);
        }

        /// <summary>
        /// Same contract as SaveAccount, but routed to the model's SaveAccountQuick.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveAccountQuick([FromBody]Accounts obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID; SessionManager.RoleID = RoleID; SessionManager.LanguageID = LangID; SessionManager.CompanyGUID = CompanyGUID; SessionManager.UserName = UserName;
            long AccountID;

            string Errmsg = obj.SaveAccountQuick(out AccountID);
            return GetResponse(Errmsg, AccountID);
        }

        /// <summary>
        /// Takes no request input. It sends four fixed values to DBH.GetAccountDetails with company
        /// index 1 rather than SessionManager.CompanyIndex, so the result does not depend on the
        /// caller.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAccount()
        {
            ArrayList parameters = new ArrayList();
            parameters.Add(52);
            parameters.Add(1);
            parameters.Add(1);
            parameters.Add(1);
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();

            ds = DBH.GetAccountDetails(1, parameters);

            return GetDataSetResponse(ds, null);
        }
        #endregion

        /// <summary>
        /// Builds a SQL batch that lists ID, Name and IsGroup for rows at or under one or more
        /// groups. The table and columns are whatever ReportLayout.GetTableColumns maps
        /// CostCenterID to. It relies on nested-set lft/rgt columns, where a node's descendants
        /// have lft and rgt inside its own range.
        /// </summary>
        private string GetQuery(string GroupID, long CostCenterID)
        {
            string Tablename, PKColumnID, PKColumnName;
            string strQuery = string.Empty;
            ReportLayout.GetTableColumns(CostCenterID, out Tablename, out PKColumnID, out PKColumnName);

            // Keeps only the comma-separated tokens that parse as a long after trimming, so " 5,
            // abc ,7" becomes "5,7". Only those parsed tokens, joined by commas, are placed into
            // the query text.
            GroupID = string.Join(",", GroupID.Split(',').Select(s => s.Trim()).Where(s => { long n; return long.TryParse(s, out n); }));

            // A comma after filtering means at least two IDs remain, which selects the multi-group
            // form. A single ID such as "5" takes the variable-based form below.
            if (GroupID.Contains(','))
            {
                // The NOLOCK table hint makes SQL Server read without shared locks, so rows from
                // uncommitted transactions can appear in the result.
                strQuery = "select A." + PKColumnID + " ID,A." + PKColumnName + " Name,A.IsGroup from " + Tablename + " A with(nolock)";
                // For these four cost center IDs, the IDs are matched directly against A. Only the
                // listed rows themselves come back, with no expansion to their descendants.
                if (CostCenterID == 95 || CostCenterID == 103 || CostCenterID == 104 || CostCenterID == 129)
                {
                    strQuery += " where A.";
                }
                else
                {
                    // Self-join: each row A whose lft falls between a listed parent P's lft and
                    // rgt is returned, which covers P itself and every descendant of P. With
                    // parents 5 and 7, the result spans both subtrees.
                    strQuery += " inner join " + Tablename + " P with(nolock) on A.lft between P.lft and P.rgt where P.";
                }

                // In a nested set a child's lft is greater than its parent's, so descending lft
                // lists children before their parents.
                strQuery += PKColumnID + " IN (" + GroupID + ") order by A.lft desc";
            }
            else
            {
                // Single-ID form: reads that row's lft and rgt into variables, then returns every
                // row whose range lies inside it, the group itself included. The declare, the
                // assignment and the select sit in one string because T-SQL variables live only
                // for the batch that declares them.
                strQuery = "declare @lft bigint,@rgt bigint\r\nselect @lft=lft,@rgt=rgt from " + Tablename + " WITH(NOLOCK) where " + PKColumnID + " IN (" + GroupID + ")\r\nselect " + PKColumnID + " ID," + PKColumnName + " Name,IsGroup from " + Tablename + " with(nolock) where lft >= @lft AND rgt <= @rgt order by lft desc";
            }

            return strQuery;
        }
        /// <summary>
        /// Runs the SQL from GetQuery through DBH.GetDataSet, with the query text first and the
        /// user and language IDs after it. GetQuery runs before the try, so an error inside it is
        /// not caught here. Errors from the database call are logged with their stack trace, and
        /// the action then returns null.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDataSet(string strGroupID, long CostCenterID,int UserID, int LangID)
        {
            string strQuery = GetQuery(strGroupID,CostCenterID);

            Logger.InfoLog("ReportLayout:: GetDataSet START");
            try
            {
                ArrayList parameters = new ArrayList();
                parameters.Add(strQuery);
                parameters.Add(UserID);
                parameters.Add(LangID);
                DBHandler DBH = new DBHandler();
                DataSet ds = DBH.GetDataSet(SessionManager.CompanyIndex, parameters);

                Logger.InfoLog("ReportLayout:: GetDataSet END");
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("ReportLayout:: GetReportLayout" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Picks the data-layer move by CostCenterID: 2 goes to MoveAccount, 3 to MoveProduct and
        /// 50051 to MoveCostCenter. Accountid is passed through as the raw string. Any other
        /// CostCenterID calls nothing, leaves Msg empty and leaves the ret field unchanged, yet the
        /// success line is still logged.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage MoveCommon(string Accountid, long TargetAccountID,long CostCenterID, int RoleID, int LangID)
        {
            string Msg = "";
            Logger.InfoLog("MoveCostCenter:: MoveCostCenter START");
            ArrayList parameters = new ArrayList();
            parameters.Add(Accountid);
            parameters.Add(TargetAccountID);
            parameters.Add(RoleID);
            parameters.Add(LangID);
            DBHandler DBH = new DBHandler();

            if (CostCenterID == 2)
            { Msg = DBH.MoveAccount(SessionManager.CompanyIndex, parameters, ref ret); }
            if (CostCenterID == 3)
            { Msg = DBH.MoveProduct(SessionManager.CompanyIndex, parameters, ref ret); }
            // Only the MoveCostCenter path puts CostCenterID at the front of the list. Its
            // parameters are therefore CostCenterID, Accountid, TargetAccountID, RoleID, LangID,
            // one longer than the other two paths.
            if (CostCenterID == 50051)
            { parameters.Insert(0, CostCenterID); Msg = DBH.MoveCostCenter(SessionManager.CompanyIndex, parameters, ref ret); }

            Logger.InfoLog("Move Costcenter:: Success: DBH.CostCenterID " + CostCenterID);

            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// Sets the session values, then has the Accounts model delete by the given ID. The
        /// returned message and the ret value written through the out parameter go to GetResponse,
        /// and the success line is logged whatever message comes back.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteAccount(long AccountID, int UserID, int RoleID, int LangID)
        {
            Accounts a = new Accounts();
            SessionManager.UserID = UserID; SessionManager.RoleID = RoleID; SessionManager.LanguageID = LangID;
            string Msg = a.DeleteAccount(AccountID, out ret);

            Logger.InfoLog("Account:: Success: DBH.DeleteAccount " + AccountID);

            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// param is a JSON array deserialized into an ArrayList and handed to the data layer
        /// unchanged, so its element order must match what DBH.CheckDuplicateName expects. The
        /// result text and the AccountID it outputs are returned through GetResponse.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CheckDuplicateName(string param)
        {
            ArrayList parms = JsonConvert.DeserializeObject<ArrayList>(param);

            Logger.InfoLog("Account:: Entering CheckDuplicateName");
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            long AccountID = 0;
            string Result = DBH.CheckDuplicateName(SessionManager.CompanyIndex, parms, out AccountID);

            Logger.InfoLog("Account:: Success: DBH.CheckDuplicateName " + parms);

            return GetResponse(Result, AccountID);
        }

        /// <summary>
        /// The asset reads in this file share one shape: deserialize the JSON array in param, pass
        /// it positionally with SessionManager.CompanyIndex to the matching DBHandler method, and
        /// return the DataSet with no extra value.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAssetClassDetails(string param)
        {
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            ArrayList parameters = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = DBH.GetAssetClassDetails(SessionManager.CompanyIndex, parameters);
            return GetDataSetResponse(ds, null);
        }
        /// <summary>
        /// Same JSON-array read pattern as GetAssetClassDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPostingGroupDetails(string param)
        {
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            ArrayList parameters = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = DBH.GetPostingGroupDetails(SessionManager.CompanyIndex, parameters);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Same JSON-array read pattern as GetAssetClassDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDeprBookDetails(string param)
        {
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            ArrayList parameters = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = DBH.GetDeprBookDetails(SessionManager.CompanyIndex, parameters);
            return GetDataSetResponse(ds, null);
        }


        #region Setup Assets

        /// <summary>
        /// The posted RequestObj supplies the parameter array through getObjArray. Any exception
        /// becomes a 200 response whose body is "ErrorMessage:" plus the exception message, so
        /// callers must check the body rather than the status code to detect failure. The other
        /// asset write actions below follow the same pattern.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetAssetClass([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                string msg = DBH.SetAssetClass(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Same RequestObj-to-DBHandler pattern as SetAssetClass, routed to SetDeprBook.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetDeprBook([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                string msg = DBH.SetDeprBook(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Same RequestObj-to-DBHandler pattern as SetAssetClass, routed to SetPostingGroup.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetPostingGroup([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                string msg = DBH.SetPostingGroup(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Same JSON-array read pattern as GetAssetClassDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDepreciationDocuments(string param)
        {
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            ArrayList parameters = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = DBH.GetDepreciationDocuments(SessionManager.CompanyIndex, parameters);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Although it is a POST, it returns a DataSet. The value from the out parameter travels
        /// with it as the second argument to GetDataSetResponse, where the plain read actions pass
        /// null.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetPostJvVoucher([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                DataSet resobj = DBH.GetPostJvVoucher(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetDataSetResponse(resobj, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }
        /// <summary>
        /// Returns the DataSet produced by the disposal together with ret, through
        /// GetDataSetResponse rather than GetResponse.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetAssetDispose([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                DataSet resobj = DBH.SetAssetDispose(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetDataSetResponse(resobj, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Routes to DBH.SetDeprPostingJV; the action name and the data-layer method name differ.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage PostDeprJV([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                string msg = DBH.SetDeprPostingJV(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }
        /// <summary>
        /// Same RequestObj pattern, returning the summary posting's message and ID through
        /// GetResponse.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetDeprPostingJVSummary([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                string msg = DBH.SetDeprPostingJVSummary(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Same RequestObj pattern, routed to SetsPostDeprReverseJV.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetsPostDeprReverseJV([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                string msg = DBH.SetsPostDeprReverseJV(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }


        /// <summary>
        /// Same RequestObj pattern, routed to SetAssetChangeValue.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetAssetChangeValue([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                string msg = DBH.SetAssetChangeValue(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Like SetAssetDispose, it returns a DataSet plus ret through GetDataSetResponse.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage DisposeReverse([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                DataSet resobj = DBH.DisposeReverse(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetDataSetResponse(resobj, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Same RequestObj pattern, routed to SetAssetManagementDetails.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetAssetManagementDetails([FromBody]RequestObj obj)
        {
            try
            {
                long ret = 0;
                PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
                string msg = DBH.SetAssetManagementDetails(SessionManager.CompanyIndex, obj.getObjArray(), out ret);
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }
        }

        /// <summary>
        /// Same JSON-array read pattern as GetAssetClassDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAssetManagementDetails(string param)
        {
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            ArrayList parameters = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = DBH.GetAssetManagementDetails(SessionManager.CompanyIndex, parameters);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// The data-layer call takes SessionManager.CompanyIndex, like the other asset reads.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAssetDeprSchDetails(int CompanyIndex, string param)
        {
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            ArrayList parameters = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = DBH.GetAssetDeprSchDetails(SessionManager.CompanyIndex, parameters);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// The delete actions have no try/catch. A param that is not a valid JSON array, or an
        /// exception from the data layer, propagates out of the action. The returned message and ID
        /// go to GetResponse.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteAsset(string param)
        {
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            ArrayList parmsobj = JsonConvert.DeserializeObject<ArrayList>(param);
            long ret;
            string Message = DBH.DeleteAsset(SessionManager.CompanyIndex, parmsobj, out ret);
            return GetResponse(Message, ret);
        }
        /// <summary>
        /// Same delete pattern as DeleteAsset, routed to DeleteAssetDeprSchedule.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteAssetDeprSchedule(string param)
        {
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            ArrayList parmsobj = JsonConvert.DeserializeObject<ArrayList>(param);
            long ret;
            string Message = DBH.DeleteAssetDeprSchedule(SessionManager.CompanyIndex, parmsobj, out ret);
            return GetResponse(Message, ret);
        }
        /// <summary>
        /// Same delete pattern as DeleteAsset, routed to DeleteAssetRefDoc.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteAssetRefDoc(string param)
        {
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            ArrayList parmsobj = JsonConvert.DeserializeObject<ArrayList>(param);
            long ret;
            string Message = DBH.DeleteAssetRefDoc(SessionManager.CompanyIndex, parmsobj, out ret);
            return GetResponse(Message, ret);
        }
        /// <summary>
        /// Same JSON-array read pattern as GetAssetClassDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetContactsByFeature(string param)
        {
            ArrayList parms = JsonConvert.DeserializeObject<ArrayList>(param);
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            DataSet ds = DBH.GetContactsByFeature(SessionManager.CompanyIndex, parms);
            return GetDataSetResponse(ds, null);
        }
        #endregion

        #region copy used function
        /// <summary>
        /// Runs a fixed SELECT over ACC_AccountTypes through the generic DBH.GetDataSet, using the
        /// same order as GetDataSet: query text, then UserID, then LangID. On an exception it logs
        /// the stack trace and returns null.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAccountTypes(int UserID, int LangID)
        {
            Logger.InfoLog("ReportLayout:: GetDataSet START");
            try
            {

                ArrayList parameters = new ArrayList();
                parameters.Add("SELECT T.AccountTypeID,T.AccountType FROM ACC_AccountTypes T with(nolock)");
                parameters.Add(UserID);
                parameters.Add(LangID);
                DBHandler DBH = new DBHandler();
                DataSet ds = DBH.GetDataSet(SessionManager.CompanyIndex, parameters);
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("ReportLayout:: GetReportLayout" + ex.StackTrace.ToString());
                return null;
            }
        }
        /// <summary>
        /// The only action that uses the shared DBH field. Parameters go in the order AccountID,
        /// AccountType, UserID, LangID, and the ret field receives the data layer's output for
        /// GetResponse.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ChangeAccount(long AccountID, long AccountType, int UserID, int LangID)
        {
            ArrayList parms = new ArrayList();
            parms.Add(AccountID);
            parms.Add(AccountType);
            parms.Add(UserID);
            parms.Add(LangID);

            string Msg = DBH.ChangeAccount(SessionManager.CompanyIndex, parms, out ret);

            Logger.InfoLog("Account:: Success: DBH.ChangeAccount " + AccountID);
            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// The caller's values come first, from the JSON array in param, and UserID, RoleID and
        /// LangID are appended after them. The data layer therefore sees those three as the last
        /// entries. The value it outputs is logged and returned as the ID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage TransferAccount(int UserID, int RoleID, int LangID, string param)
        {
            ArrayList parms = JsonConvert.DeserializeObject<ArrayList>(param);

            long UserID1;
            ArrayList inParms = new ArrayList();
            // After this assignment inParms is the deserialized list itself, so the three Adds
            // below extend that same list.
            inParms = parms;
            inParms.Add(UserID);
            inParms.Add(RoleID);
            inParms.Add(LangID);
            PACT.DBHandler.DBHandler DBH = new PACT.DBHandler.DBHandler();
            string Msg = DBH.TransferAccount(SessionManager.CompanyIndex, inParms, out UserID1);

            Logger.InfoLog("Account:: Success: DBH.TransferAccount " + UserID1);

            return GetResponse(Msg, UserID1);
        }
        #endregion
    }
}
