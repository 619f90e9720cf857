/*
 * Exposes Web API endpoints for a rental module covering units, properties, tenants, contracts,
 * quotations and related lookups, and each returns an HttpResponseMessage. Many actions copy the
 * caller's user, role and language ids from the query string into the static SessionManager, and
 * on writes they also copy the company GUID and user name. They then call a model object's save or
 * workflow method, or pack positional arguments into an ArrayList for a DBHandler method keyed by
 * SessionManager.CompanyIndex. A few lookups build SELECT text in place, passing string inputs
 * through SqlText or SqlIdList first. Results go back through GetResponse as a message plus a
 * numeric id, or through GetDataSetResponse as a whole data set.
 */
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.MODEL.Data;
using MelnoTor._0.Auth;
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web.Http;

namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// The JwtAuthentication attribute is applied at class level, so it covers every action
    /// declared below rather than being repeated per method.
    /// </summary>
    [JwtAuthentication]
    public class RentalController : BaseController
    {
        #region Global Variables

        /// <summary>
        /// Instance-level data set. GetTenantDetails is the only action that assigns it. The other
        /// actions declare a local ds that hides this field.
        /// </summary>
        DataSet ds;
        /// <summary>
        /// Shared out target for the actions that do not declare their own local ret: the Units,
        /// Property and Tenant saves, GetCostCenterNodeID, SaveCompletionDate and GetTenantAccount.
        /// GetCCName reads it without assigning it. Any action that declares a local ret writes to
        /// the local instead.
        /// </summary>
        long ret;

        #endregion

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal. For
        /// example, A'1 becomes A''1, which SQL Server reads back as A'1. A null input stays null,
        /// and concatenating null into the query adds nothing between the quotes.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Removes every character that is not a digit, comma, minus sign or whitespace, so the
        /// result can go inside an IN (...) list. For example, "12,15;x" becomes "12,15". A null or
        /// empty input is returned unchanged.
        /// </summary>
        private static string SqlIdList(string ids)
        {
            return string.IsNullOrEmpty(ids) ? ids : Regex.Replace(ids, @"[^0-9,\-\s]", "");
        }

        #region Unit

        /// <summary>
        /// Reads one unit's screen data through DBHandler.GetUnitDetails. The session values are
        /// assigned first because the array below reads them back from SessionManager rather than
        /// from the parameters.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetUnitDetails(int UserID, int RoleID, int LanguageID, int UnitID)
        {
            try
            {
                ArrayList ParamArr = new ArrayList();
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;         
                // The order is positional for GetUnitDetails: unit, user, language, role. Here
                // language comes before role, which differs from GetEditProperty, so the order
                // cannot be copied between methods.
                ParamArr.Add(UnitID);
                ParamArr.Add(SessionManager.UserID);
                ParamArr.Add(SessionManager.LanguageID);
                ParamArr.Add(SessionManager.RoleID);
                DBHandler DBHander = new DBHandler();

                DataSet ds = DBHander.GetUnitDetails(SessionManager.CompanyIndex, ParamArr);
                return GetDataSetResponse(ds, null);

            }
            catch (Exception ex)
            {
                // Only the stack trace text is logged, and the action returns null instead of a
                // built response.
                Logger.ErrorLog("Units::GetUnitScreenDetails" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Delegates the whole save to the posted Units object. The message it returns and the id
        /// it writes into the shared ret field are passed to GetResponse. All five session values
        /// are set beforehand because SaveUnits receives no user details as arguments.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveUnits([FromBody] Units obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            string Msg = obj.SaveUnits(out ret);
            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// Same pattern as SaveUnits, but it calls the model's QuickUpdateUnit. The outcome again
        /// flows through the ret field.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage QuickUpdateUnit([FromBody] Units obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            string Msg = obj.QuickUpdateUnit(out ret);
            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// Takes an Accounts body rather than a Units body and saves it through the static
        /// Accounts.SaveAddressQuick. Only AccountID, WID and CCMapXML are read from the body.
        /// These are followed by user name, user id and language id, in that positional order.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveUnitRate([FromBody] PACT.MODEL.Data.Accounts obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            ArrayList ParamArr = new ArrayList();
            ParamArr.Add(obj.AccountID);
            ParamArr.Add(obj.WID);
            ParamArr.Add(obj.CCMapXML);
            ParamArr.Add(SessionManager.UserName);
            ParamArr.Add(SessionManager.UserID);
            ParamArr.Add(SessionManager.LanguageID);
            // A local result holder is used here, so the shared ret field is left untouched by
            // this action.
            long RetChk = 0;
            string Msg = PACT.MODEL.Data.Accounts.SaveAddressQuick(ParamArr, out RetChk);
            return GetResponse(Msg, RetChk);
        }

        #endregion

        #region Property

        /// <summary>
        /// Loads a property for editing. The arguments go as property, user, role, language, so
        /// role sits before language here, the reverse of GetUnitDetails.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetEditProperty(int UserID, int RoleID, int LanguageID, long PropertyID)
        {
            Logger.InfoLog("Property::Entering GetProperty");
            ArrayList ParamArr = new ArrayList();
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            // PropertyID is a long here, while GetProperty takes an int for the same kind of id.
            ParamArr.Add(PropertyID);
            ParamArr.Add(SessionManager.UserID);
            ParamArr.Add(SessionManager.RoleID);
            ParamArr.Add(SessionManager.LanguageID);
            DBHandler DBHander = new DBHandler();

            DataSet ds = DBHander.GetEditProperty(SessionManager.CompanyIndex, ParamArr);

            Logger.InfoLog("Property::Exiting GetProperty");

            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Loads a property in the context of a contract type. The array carries property, contract
        /// type, user and language. Role is written to the session but not passed in the array.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProperty(int UserID, int RoleID, int LanguageID, int PropertyID, int ContractType)
        {
            Logger.InfoLog("Property::Entering GetProperty");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            ArrayList ParamArr = new ArrayList();

            ParamArr.Add(PropertyID);
            ParamArr.Add(ContractType);
            ParamArr.Add(SessionManager.UserID);
            ParamArr.Add(SessionManager.LanguageID);

            DBHandler DBHander = new DBHandler();

            DataSet ds = DBHander.GetProperty(SessionManager.CompanyIndex, ParamArr);

            Logger.InfoLog("Property::Exiting GetProperty");

            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Builds the particulars screen data. CCID goes first and PropertyID second, which is the
        /// reverse of the parameter order in the signature.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetParticularsScreenDetails(int UserID, int RoleID, int LanguageID, int PropertyID, int CCID)
        {
            Logger.InfoLog("Property::Entering GetProperty");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            ArrayList ParamArr = new ArrayList();

            ParamArr.Add(CCID);
            ParamArr.Add(PropertyID);
            ParamArr.Add(SessionManager.UserID);
            ParamArr.Add(SessionManager.LanguageID);

            DBHandler DBHander = new DBHandler();

            DataSet ds = DBHander.GetParticularsScreenDetails(SessionManager.CompanyIndex, ParamArr);

            Logger.InfoLog("Property::Exiting GetProperty");

            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Looks up a landlord's location, passing location, landlord, user and language, in that
        /// order.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLandLordLocation(int UserID, int RoleID, int LanguageID, int LocationID, int LandLordID)
        {
            Logger.InfoLog("Property::Entering GetLandLordLocation");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            ArrayList ParamArr = new ArrayList();

            ParamArr.Add(LocationID);
            ParamArr.Add(LandLordID);
            ParamArr.Add(SessionManager.UserID);
            ParamArr.Add(SessionManager.LanguageID);

            DBHandler DBHander = new DBHandler();

            DataSet ds = DBHander.GetLandLordLocation(SessionManager.CompanyIndex, ParamArr);

            Logger.InfoLog("Property::Exiting GetLandLordLocation");

            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Saves the posted Property through its own SaveProperty. The resulting id lands in the
        /// shared ret field before GetResponse is built.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveProperty([FromBody] Property obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            string Msg = obj.SaveProperty(out ret);
            return GetResponse(Msg, ret);
        }
        #endregion
        #region  TENANT

        /// <summary>
        /// Loads one tenant through the Tenants model. The model instance is passed to
        /// GetDataSetResponse as its second argument, whereas every other data set response in this
        /// class passes null there.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetTenantDetails(int UserID, int RoleID, int LangID, long TenantID)
        {
            // The type is fully qualified as PACT.MODEL.Tenants. SaveTenant below binds its body
            // to the unqualified Tenants through the using directives.
            PACT.MODEL.Tenants obj = new PACT.MODEL.Tenants();
            obj.TenantID = TenantID;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;

            // This assigns the class-level ds field rather than a local.
            ds = obj.GetTenantDetails();
            return GetDataSetResponse(ds, obj);
        }

        /// <summary>
        /// Posts a tenant and delegates to the model's SaveMethod. The id comes back through the
        /// shared ret field.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveTenant([FromBody] Tenants obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {

            SessionManager.UserID = UserID;

            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;


            string Msg = obj.SaveMethod(out ret);

            return GetResponse(Msg, ret);
        }
        #endregion
        #region Contract
        
        /// <summary>
        /// Terminates a contract. The numeric and text details arrive as a JSON array in the param
        /// query string, and the posted Contracts object performs the termination. The array must
        /// hold at least ten elements; a shorter one throws ArgumentOutOfRangeException when
        /// indexed. This action has no try block.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage TerminateContract([FromBody] Contracts obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName, string param)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            // Json.NET turns JSON integers into long values, decimals into double and text into
            // string, and the Convert calls below accept any of these. A null element at index 7
            // or 9 throws when ToString is called on it.
            ArrayList list = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            long Terminateret = 0;

            // The arguments are positional. Element 8 goes through Convert.ToDateTime, which
            // passes through a value Json.NET already parsed as a date, or otherwise parses the
            // string with the current culture. The id from the model is written into the local
            // Terminateret through ref.
            string Msg = obj.TerminateContract(
                Convert.ToInt64(list[0])//TerminationId
                , Convert.ToDouble(list[1])//DaystoConsume
                , Convert.ToDouble(list[2])//NonRecoveredDeduction
                , Convert.ToDouble(list[3])//BrokerageDeduction
                , Convert.ToDouble(list[4])//UtlDeduction
                , Convert.ToDouble(list[5])//InteriorDeduction

                , Convert.ToInt64(list[6])//ContractID
                , (list[7]).ToString()//ContractType
                , Convert.ToDateTime(list[8])//TerminationNoticeDate
                , (list[9]).ToString()//Remarks


                , ref Terminateret);
            return GetResponse(Msg, Terminateret);
        }

        /// <summary>
        /// Marks a contract as vacated. It uses the same JSON param pattern as TerminateContract,
        /// but needs eleven elements. Element 0 is converted to Int32 rather than Int64.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage VacanctContract([FromBody] Contracts obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName, string param)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            ArrayList list = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            long Vacantret = 0;

            string Msg = obj.VacanctContract(
                 Convert.ToInt32(list[0])//TerminationDays
                , Convert.ToDouble(list[1])//DaystoConsume
                , Convert.ToDouble(list[2])//NonRecoveredDeduction
                , Convert.ToDouble(list[3])//BrokerageDeduction
                , Convert.ToDouble(list[4])//UtlDeduction
                , Convert.ToDouble(list[5])//InteriorDeduction
                , Convert.ToInt64(list[6])//ContractID
                , (list[7]).ToString() //ContractType
                , Convert.ToDateTime(list[8]) //TerminationNoticeDate
                , (list[9]).ToString() //Remarks
                , Convert.ToDouble(list[10].ToString())//CommonDedAmt
                , ref Vacantret);

            return GetResponse(Msg, Vacantret);
        }

        /// <summary>
        /// Cancels a contract through DBHandler.CancelContract, passing the contract id followed by
        /// the session identity fields. The returned message and the id from the out parameter
        /// become the response.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CancelContract(int UserID, int RoleID, int LangID, string CompanyGUID, string UserName, long ContractID)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            long ret = 0;
            ArrayList ParamArr = new ArrayList();
            ParamArr.Add(ContractID);
            // The fixed value 95 is always sent as the second argument. GetHistoryDS also branches
            // on 95 when it chooses between the contract and quotation history tables.
            ParamArr.Add(95);
            ParamArr.Add(SessionManager.CompanyGUID);
            ParamArr.Add(SessionManager.UserName);
            ParamArr.Add(SessionManager.UserID);
            ParamArr.Add(SessionManager.RoleID);
            ParamArr.Add(SessionManager.LanguageID);
            DBHandler DBH = new DBHandler();
            string msg = (DBH.CancelContract(SessionManager.CompanyIndex, ParamArr, out ret));
            return GetResponse(msg, ret);
        }

        /// <summary>
        /// Cancels a closed reservation. Unlike CancelContract, any exception is caught. The catch
        /// still returns a built response, rather than null, using whatever Msg and ret hold at
        /// that point.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CancelClosedReservation(int UserID, int RoleID, int LangID, string CompanyGUID, string UserName, long ContractID)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            string Msg = "";
            Logger.InfoLog("Contracts:: Entering CancelClosedReservation");
            long ret = 0;

            try
            {
                ArrayList ParamArr = new ArrayList();
                ParamArr.Add(ContractID);
                ParamArr.Add(SessionManager.CompanyGUID);
                ParamArr.Add(SessionManager.UserName);
                ParamArr.Add(SessionManager.UserID);
                ParamArr.Add(SessionManager.LanguageID);
                DBHandler DBH = new DBHandler();
                Msg = (DBH.CancelClosedReservation(SessionManager.CompanyIndex, ParamArr, out ret));
                Logger.InfoLog("Contracts:: Exiting CancelClosedReservation");
            }

            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::CancelClosedReservation" + ex.StackTrace.ToString());
                // If the DBHandler call throws, Msg keeps its initial empty value, so the caller
                // receives an empty message.
                return GetResponse(Msg, ret);
            }
            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// Cancels a pending termination for the contract. CCID is passed second, after ContractID,
        /// and the error handling is the same as in CancelClosedReservation.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CancelTermination(int UserID, int RoleID, int LangID, string CompanyGUID, string UserName, int CCID, long ContractID)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            string Msg = "";
            Logger.InfoLog("Contracts:: Entering CancelTermination");
            long ret = 0;

            try
            {
                ArrayList ParamArr = new ArrayList();
                ParamArr.Add(ContractID);
                ParamArr.Add(CCID);
                ParamArr.Add(SessionManager.CompanyGUID);
                ParamArr.Add(SessionManager.UserName);
                ParamArr.Add(SessionManager.UserID);
                ParamArr.Add(SessionManager.LanguageID);
                DBHandler DBH = new DBHandler();
                Msg = (DBH.CancelTermination(SessionManager.CompanyIndex, ParamArr, out ret));
                Logger.InfoLog("Contracts:: Exiting CancelTermination");
            }

            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::CancelTermination" + ex.StackTrace.ToString());
                return GetResponse(Msg, ret);
            }
            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// Approves or rejects a contract's documents. A fresh Contracts model is created with only
        /// ContractID set, and CCID, IsApprove and RejRemarks go to its ApproveContractDocs.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ApproveContractDocs(int UserID, int RoleID, int LangID, string CompanyGUID, string UserName, int CCID, bool IsApprove, string RejRemarks, long ContractID)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            long ret = 0;
            PACT.MODEL.Contracts obj = new PACT.MODEL.Contracts();
            obj.ContractID = ContractID;
            string msg = obj.ApproveContractDocs(CCID, IsApprove, RejRemarks, out ret);
            return GetResponse(msg, ret);
        }

        /// <summary>
        /// Cancels a reservation. The contract id, cancellation date and payment option come from
        /// the query string, and the posted Contracts object performs the work.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage CancelReservation([FromBody] Contracts obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName, long Contractid, DateTime CancellationDate, string PaymentOption)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;

            long ret = 0;
            string Msg = obj.CancelReservation(Contractid, CancellationDate, PaymentOption, out ret);

            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// Closes a reservation on the given vacancy date through the posted Contracts object. The
        /// id comes back in the local ret.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage CloseReservation([FromBody] Contracts obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName, long Contractid, DateTime VacancyDate)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;

            long ret = 0;
            string Msg = obj.CloseReservation(Contractid, VacancyDate, out ret);

            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// Reads the outstanding balance for a contract. Only user and language are written to the
        /// session, and the array holds just contract, CCID and language.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetContractBalance(int UserID, int RoleID, int LanguageID, long ContractID, int CCID)
        {

            SessionManager.UserID = UserID;
            SessionManager.LanguageID = LanguageID;

            ArrayList ParamArr = new ArrayList();

            ParamArr.Add(ContractID);
            ParamArr.Add(CCID);
            ParamArr.Add(SessionManager.LanguageID);

            DBHandler DBHander = new DBHandler();

            DataSet ds = DBHander.GetContractBalance(SessionManager.CompanyIndex, ParamArr);

            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Returns one contract's header row: its dates, SNO as Code, and a display Name made of
        /// the property code, a hyphen and the contract number.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetContract(int UserID, int LanguageID, long ID)
        {

            SessionManager.UserID = UserID;
            SessionManager.LanguageID = LanguageID;

            ArrayList ParamArr = new ArrayList();

            // The left join keeps the contract row when no property matches its prefix. In that
            // case Name comes back as NULL, because concatenating a NULL code gives NULL. The long
            // ID is appended as its decimal text, so ID 42 ends the query with rc.contractid=42.
            ParamArr.Add(@"select rc.ContractID, convert(datetime,rc.ContractDate) ContractDate,convert(datetime,rc.StartDate) StartDate,convert(datetime,rc.EndDate) EndDate
           ,rc.SNO Code,pr.code+'-'+convert(nvarchar,rc.ContractNumber) Name from REN_Contract rc with(nolock) left join ren_property pr with(nolock) on pr.nodeid=rc.ContractPrefix
           where rc.contractid="+ID);
            ParamArr.Add(SessionManager.UserID);
            ParamArr.Add(SessionManager.LanguageID);
            DBHandler DBH = new DBHandler();


            // Tables[0] is read directly and the DataTable is handed to CreateResponse with status
            // OK. The media-type formatter serializes it without going through GetDataSetResponse.
            DataTable dt = DBH.GetDataSet(SessionManager.CompanyIndex, ParamArr).Tables[0];
            return Request.CreateResponse(HttpStatusCode.OK, dt);
        }

        /// <summary>
        /// Resolves a cost center node id from a name and id. The caller's ids go straight into the
        /// array, and SessionManager is not updated by this action.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCostCenterNodeID(int UserID, int RoleID, int LanguageID, string CompanyGUID, string CostCenterName, string CostCenterID)
        {
            Logger.InfoLog("Contracts::Entering GetCostCenterNodeID");

            try
            {
                ArrayList ParamArr = new ArrayList();

                // CostCenterID arrives as text. A non-numeric value makes Convert.ToInt64 throw
                // FormatException, which the catch logs before returning null. A null value
                // converts to 0.
                ParamArr.Add(Convert.ToInt64(CostCenterID));
                ParamArr.Add(CostCenterName);
                ParamArr.Add(CompanyGUID);
                // The literal "GUID" is passed as the fourth positional argument, straight after
                // the company GUID value.
                ParamArr.Add("GUID");              
                ParamArr.Add(UserID);
                ParamArr.Add(RoleID);
                ParamArr.Add(LanguageID);

                DBHandler DBHander = new DBHandler();
                DataSet ds = DBHander.GetCostCenterNodeID(SessionManager.CompanyIndex, ParamArr, out ret);

                Logger.InfoLog("Contracts::Exiting GetCostCenterNodeID");

                // The first cell of the first table becomes the response message, and the id
                // written into the shared ret field goes with it. An empty result throws
                // IndexOutOfRangeException here, which falls to the catch.
                return GetResponse(ds.Tables[0].Rows[0][0].ToString(), ret);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetCostCenterNodeID" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Fetches the next contract number for a cost center, optionally under a parent contract.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetNextContractNo(int UserID, int LanguageID, int CostCenterID, long ParentContractID)
        {
            Logger.InfoLog("Contracts::Entering GetNextContractNo");

            try
            {
                ArrayList ParamArr = new ArrayList();

                ParamArr.Add(CostCenterID);
                ParamArr.Add(ParentContractID);
                ParamArr.Add(UserID);                
                ParamArr.Add(LanguageID);

                DBHandler DBHander = new DBHandler();
                DataSet ds = DBHander.GetNextContractNo(SessionManager.CompanyIndex, ParamArr);

                Logger.InfoLog("Contracts::Exiting GetNextContractNo");
                // The number is returned as a bare string with status OK only when a first table
                // exists, has a row, and has no ErrorMessage column. Any other result, including
                // an error table, becomes GetResponse("", 0).
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage"))
                    return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0].Rows[0][0].ToString());
                else
                    return GetResponse("", 0);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetNextContractNo" + ex.StackTrace.ToString());
                return GetResponse("", 0);
            }
        }

        /// <summary>
        /// Looks up the feature name for a CCID with inline SQL. The int CCID is appended as its
        /// decimal text.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCCName(int UserID, int LanguageID, int CCID)
        {
            DBHandler DBH = new DBHandler();
            ArrayList ParamArr = new ArrayList();
            ParamArr.Add("SELECT Name from adm_features with(NOLOCK) where featureid=" + CCID);
            ParamArr.Add(UserID);
            ParamArr.Add(LanguageID);
            DataSet ds = DBH.GetDataSet(SessionManager.CompanyIndex, ParamArr);
            // A non-empty Name is returned as the message; otherwise the message is empty. Either
            // way the id comes from the ret field, which this action does not assign.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0]["Name"].ToString() != "")
                return GetResponse(ds.Tables[0].Rows[0]["Name"].ToString(), ret);
            else
                return GetResponse("", ret);
        }

        /// <summary>
        /// Loads a contract either by id or by prefix and number. The array order is contract,
        /// prefix, number, cost center, role, user, language, which is not the order of the
        /// signature.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetContractDetails(int UserID, int RoleID, int LanguageID, long ContractID, int CostCenterID, string ContractPrefix, int ContractNumber)
        {
            Logger.InfoLog("Contracts::Entering GetContractDetails");

            try
            {
                ArrayList ParamArr = new ArrayList();

                ParamArr.Add(ContractID);
                ParamArr.Add(ContractPrefix);
                ParamArr.Add(ContractNumber);
                ParamArr.Add(CostCenterID);
                ParamArr.Add(RoleID);
                ParamArr.Add(UserID);
                ParamArr.Add(LanguageID);

                DBHandler DBHander = new DBHandler();
                DataSet ds = DBHander.GetContractDetails(SessionManager.CompanyIndex, ParamArr);

                Logger.InfoLog("Contracts::Exiting GetContractDetails");
                return GetDataSetResponse(ds, null);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetContractDetails" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Finds a quotation id by prefix and number. Prefix goes through SqlText because it sits
        /// inside quotes in the query, while the long number is appended as digits.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetQuotationID(int UserID, int LanguageID, string Prefix, long number)
        {
            Logger.InfoLog("Contracts::Entering GetQuotationID");

            try
            {
                ArrayList ParamArr = new ArrayList();

                // Worked case: prefix A'1 and number 7 give WHERE Prefix = 'A''1' AND number = 7.
                ParamArr.Add(@"SELECT QuotationID FROM  REN_Quotation WITH(NOLOCK)  WHERE Prefix  = '"
            + SqlText(Prefix) + "' AND number = " + number);
                ParamArr.Add(UserID);
                ParamArr.Add(LanguageID);

                DBHandler DBHander = new DBHandler();
                DataSet ds = DBHander.GetDataSet(SessionManager.CompanyIndex, ParamArr);


                return GetDataSetResponse(ds, null);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetQuotationID" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// No HTTP verb attribute is applied here. Web API's naming convention makes a public
        /// action whose name starts with Get respond to GET. The optional multiUnitids lets several
        /// units be priced in one call.
        /// </summary>
        public HttpResponseMessage GetParticularsDetails(int UserID, int LanguageID, long UnitID, long PropertyID, DateTime ContractStartDate,
                DateTime ContractEndDate, int ContractType, long contractID, long RenewRefID, string multiUnitids = "")
        {
            Logger.InfoLog("Contracts::Entering GetParticularsDetails");

            try
            {
                ArrayList ParamArr = new ArrayList();

                ParamArr.Add(UnitID);
                ParamArr.Add(PropertyID);
                // Both dates are formatted with a fixed en-US culture as a two-digit day, an
                // English three-letter month and a four-digit year joined by slashes. The text is
                // therefore the same whatever the server culture is.
                ParamArr.Add(ContractStartDate.ToString("dd/MMM/yyyy", new CultureInfo("en-US")));
                // ContractType sits between the two dates. The start date is at index 2, the type
                // at 3 and the end date at 4, which differs from the signature order.
                ParamArr.Add(ContractType);
                ParamArr.Add(ContractEndDate.ToString("dd/MMM/yyyy", new CultureInfo("en-US")));
                ParamArr.Add(contractID);
                // A null, empty or whitespace-only list is normalised to an empty string, so the
                // handler always receives a string in this position.
                if (string.IsNullOrWhiteSpace(multiUnitids)) ParamArr.Add(""); else ParamArr.Add(multiUnitids);
                ParamArr.Add(RenewRefID);
                ParamArr.Add(UserID);
                ParamArr.Add(LanguageID);
                DBHandler DBHander = new DBHandler();
                DataSet ds = DBHander.GetParticularsDetails(SessionManager.CompanyIndex, ParamArr);

                Logger.InfoLog("Contracts::Exiting GetParticularsDetails");

                return GetDataSetResponse(ds, null);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetParticularsDetails" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Also has no verb attribute, so it is routed by the Get naming convention. It loads a
        /// quotation's details using contract id, role, user and language.
        /// </summary>
        public HttpResponseMessage GetQuotationDetails(int UserID, int RoleID, int LanguageID, long ContractID)
        {
            Logger.InfoLog("Contracts::Entering GetQuotationDetails");

            try
            {
                ArrayList ParamArr = new ArrayList();

                ParamArr.Add(ContractID);
                ParamArr.Add(RoleID);
                ParamArr.Add(UserID);
                ParamArr.Add(LanguageID);

                DBHandler DBHander = new DBHandler();
                DataSet ds = DBHander.GetQuotationDetails(SessionManager.CompanyIndex, ParamArr);

                Logger.InfoLog("Contracts::Exiting GetQuotationDetails");

                return GetDataSetResponse(ds, null);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetQuotationDetails" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Saves a contract through the posted Contracts object. It passes RenewRefID, the contract
        /// being renewed, and LinkedQuotationID as extra context, and the result id comes back in
        /// the local ret.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveContract([FromBody] Contracts obj, int UserID, int RoleID, int LangID, string CompanyGUID,
           string UserName, long RenewRefID, long LinkedQuotationID)
        {
           
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            long ret = 0;
            string Msg = obj.SaveContract(RenewRefID, LinkedQuotationID, out ret);

            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// Saves a quotation through the posted Contracts object. The validity value handed to
        /// SaveQuotation is taken from the body's ExtndTill property, not from the validtill query
        /// value.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveQuotation([FromBody] Contracts obj, int UserID, int RoleID, int LangID,
            string CompanyGUID, string UserName, DateTime? validtill, long LinkedQuotationID)
        {
            
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            long ret = 0;
            string Msg = obj.SaveQuotation(obj.ExtndTill, LinkedQuotationID, out ret);

            return GetResponse(Msg, ret);
        }

        /// <summary>
        /// Deletes a quotation through DBHandler using ccid, id and the caller's identity.
        /// SessionManager is not updated here.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteQuotation(int UserID, int RoleID, int LanguageID, long ccid, long id)
        {
            try
            {
                ArrayList ParamArr = new ArrayList();
                ParamArr.Add(ccid);
                ParamArr.Add(id);
                ParamArr.Add(UserID);
                ParamArr.Add(RoleID);
                ParamArr.Add(LanguageID);
                DBHandler DBH = new DBHandler();
                // A local ret hides the class field, so the deletion result is not shared with
                // other actions.
                long ret;
                string msg = (DBH.DeleteQuotation(SessionManager.CompanyIndex, ParamArr, out ret));
                return GetResponse(msg, ret);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::DeleteQuotation" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Loads the posting setup for a contract: VAT node, invoice CCID, property, unit, tenant,
        /// rent receipt and deposit-link dimension.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPostingDetails(int UserID, int LanguageID, long ConID
            , int CostCenterID, int CallType, int VatNode, long invccid, long PropertyID, long UnitID, long TenantID, long RentRecID, string DepositLinkDimension)
        {
            SessionManager.UserID = UserID;
            SessionManager.LanguageID = LanguageID;
            Logger.InfoLog("Contracts::Entering GetPostingDetails");

            try
            {
                ArrayList ParamArr = new ArrayList();

                // The positional order differs from the signature. Cost center, property, unit,
                // tenant, rent receipt and contract come first, followed by call type, VAT node,
                // DepositLinkDimension and then invccid, with the session user and language last.
                ParamArr.Add(CostCenterID);
                ParamArr.Add(PropertyID);
                ParamArr.Add(UnitID);
                ParamArr.Add(TenantID);
                ParamArr.Add(RentRecID);
                ParamArr.Add(ConID);
                ParamArr.Add(CallType);
                ParamArr.Add(VatNode);
                ParamArr.Add(DepositLinkDimension);
                ParamArr.Add(invccid);
                ParamArr.Add(SessionManager.UserID);
                ParamArr.Add(SessionManager.LanguageID);

                DBHandler DBHander = new DBHandler();
                DataSet ds = DBHander.GetPostingDetails(SessionManager.CompanyIndex, ParamArr);

                Logger.InfoLog("Contracts::Exiting GetPostingDetails");

                return GetDataSetResponse(ds, null);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetPostingDetails" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Asks DBHandler.IsAccountBillWise whether the account is bill-wise, and returns the raw
        /// data set for the caller to read.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage IsBillWiseAccount(int UserID, int LanguageID, long AccountID)
        {
            Logger.InfoLog("Contracts:: Inside IsBillWiseAccount");

            DBHandler DBHander = new DBHandler();
            ArrayList ParamArr = new ArrayList();

            ParamArr.Add(AccountID);
            ParamArr.Add(UserID);
            ParamArr.Add(LanguageID);

            DataSet ds = DBHander.IsAccountBillWise(SessionManager.CompanyIndex, ParamArr);

            Logger.InfoLog("Contracts:: Exiting IsBillWiseAccount");
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Maps unit ids to cost-center node ids by joining REN_Units to com_cc50010 on equal Name.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetUnitNodeIDs(int UserID, int LanguageID, string Units)
        {
            Logger.InfoLog("Contracts::Entering GetPropertyDetails");
            try
            {
                ArrayList ParamArr = new ArrayList();

                // SqlIdList strips the Units text before it is placed in the IN list. For example,
                // "3,9" yields where a.UnitID in(3,9).
                ParamArr.Add(@"select UnitID,b.nodeid from REN_Units a WITH(NOLOCK)
                    join com_cc50010 b WITH(NOLOCK) on a.Name=b.Name
                    where a.UnitID in(" + SqlIdList(Units) + ")");
                ParamArr.Add(UserID);
                ParamArr.Add(LanguageID);
                DBHandler DBHander = new DBHandler();

                DataSet ds = DBHander.GetDataSet(SessionManager.CompanyIndex, ParamArr);


                Logger.InfoLog("Contracts::Exiting GetPropertyDetails");
                // Null is returned unless the first table has a UnitID column. A table with that
                // column but no rows is still returned as a data set.
                if (ds != null && ds.Tables.Count > 0)
                    if (ds.Tables[0].Columns.Contains("UnitID"))
                        return GetDataSetResponse(ds, null);
                    else return null;
                else return null;
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetPropertyDetails" + ex.StackTrace.ToString());
                return null;
            }

        }

        /// <summary>
        /// Loads the data used to renew a contract, keyed only by the contract id with the caller's
        /// user and language.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetRenewDetails(int UserID, int LanguageID, long contractID)
        {
            Logger.InfoLog("Contracts::Entering GetRenewDetails");

            try
            {
                ArrayList ParamArr = new ArrayList();

                ParamArr.Add(contractID);
                ParamArr.Add(UserID);
                ParamArr.Add(LanguageID);

                DBHandler DBHander = new DBHandler();
                DataSet ds = DBHander.GetRenewDetails(SessionManager.CompanyIndex, ParamArr);

                Logger.InfoLog("Contracts::Exiting GetRenewDetails");

                return GetDataSetResponse(ds, null);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetRenewDetails" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns the account name for an int id. This action uses ReportLayout.GetDataSet with
        /// plain command text instead of DBHandler.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAccountName(int UserID, int LanguageID, int ACCOUNTID)
        {
            Logger.InfoLog("Contracts::Entering GetDataSet");

            try
            {
                SessionManager.UserID = UserID;
                SessionManager.LanguageID = LanguageID;
                string SelectCommand = string.Empty;
                // The int id is appended as digits, so 15 gives WHERE ACCOUNTID=15.
                SelectCommand = "SELECT  ACCOUNTNAME FROM ACC_ACCOUNTS WITH(NOLOCK) WHERE ACCOUNTID=" + ACCOUNTID;
                ReportLayout RT = new ReportLayout();
                DataSet DS = RT.GetDataSet(SelectCommand);

                Logger.InfoLog("Contracts::Exiting GetDataSet");

                return GetDataSetResponse(DS, null);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetDataSet" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Quotation counterpart of GetContract. It returns the same column names, with QuotationID
        /// aliased as ContractID and Date as ContractDate, so callers can treat both shapes alike.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetQuotation(int UserID, int LanguageID, long ID)
        {

            ArrayList ParamArr = new ArrayList();

            // Unlike GetContract, this uses an inner join. A quotation whose prefix has no
            // matching property row returns no row at all, instead of a row with a NULL Name.
            ParamArr.Add(@"select rc.QuotationID ContractID, convert(datetime,rc.[Date]) ContractDate,convert(datetime,rc.StartDate) StartDate,convert(datetime,rc.EndDate) EndDate
,rc.SNO Code,pr.code+'-'+convert(nvarchar,rc.Number) Name 
from REN_Quotation rc with(nolock) 
join ren_property pr with(nolock) on pr.nodeid=rc.Prefix
where rc.QuotationID="+ID);
            ParamArr.Add(UserID);
            ParamArr.Add(LanguageID);
            DBHandler DBH = new DBHandler();


            DataTable dt = DBH.GetDataSet(SessionManager.CompanyIndex, ParamArr).Tables[0];
            return Request.CreateResponse(HttpStatusCode.OK, dt);
        }

        /// <summary>
        /// Deletes a contract by ccid and id. The returned message and id become the response, and
        /// an exception is logged and yields null.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteContract(int UserID, int RoleID, int LanguageID, long ccid, long id)
        {
            Logger.InfoLog("Contracts:: Entering DeleteContract");
            long ret = 0;
            try
            {
                ArrayList ParamArr = new ArrayList();
                ParamArr.Add(ccid);
                ParamArr.Add(id);
                ParamArr.Add(UserID);
                ParamArr.Add(RoleID);
                ParamArr.Add(LanguageID);
                DBHandler DBH = new DBHandler();
                string msg = (DBH.DeleteContract(SessionManager.CompanyIndex, ParamArr, out ret));
                Logger.InfoLog("Contracts:: Exiting DeleteContract");
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::DeleteContract" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Deletes a property using only the property id and user id. Role and language are not
        /// passed in the array.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteProperty(int UserID, long PropertyID)
        {
            Logger.InfoLog("PROPERTY:: Entering DeleteProperty");
            long ret = 0;
            try
            {
                ArrayList ParamArr = new ArrayList();
                ParamArr.Add(PropertyID);
                ParamArr.Add(UserID);

                DBHandler DBH = new DBHandler();
                string msg = (DBH.DeleteProperty(SessionManager.CompanyIndex, ParamArr, out ret));
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {

                Logger.ErrorLog("PROPERTY::DeleteProperty" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Deletes a unit by id with user, role and language.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteUnit(int UserID, int RoleID, int LanguageID, long id)
        {
            Logger.InfoLog("Contracts:: Entering DeleteUnit");
            long ret = 0;
            try
            {
                ArrayList ParamArr = new ArrayList();
                ParamArr.Add(id);
                ParamArr.Add(UserID);
                ParamArr.Add(RoleID);
                ParamArr.Add(LanguageID);
                DBHandler DBH = new DBHandler();
                string msg = (DBH.DeleteUnit(SessionManager.CompanyIndex, ParamArr, out ret));
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {

                Logger.ErrorLog("Units::DeleteUnit" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Deletes a tenant by id. Its log tags reuse the DeleteUnit and Units wording, so log
        /// lines from this action read as unit deletions.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteTenant(int UserID, int RoleID, int LanguageID, long TenantID)
        {
            Logger.InfoLog("Contracts:: Entering DeleteUnit");
            long ret = 0;
            try
            {
                ArrayList ParamArr = new ArrayList();
                ParamArr.Add(TenantID);
                ParamArr.Add(UserID);
                ParamArr.Add(RoleID);
                ParamArr.Add(LanguageID);
                DBHandler DBH = new DBHandler();
                string msg = (DBH.DeleteTenant(SessionManager.CompanyIndex, ParamArr, out ret));
                return GetResponse(msg, ret);
            }
            catch (Exception ex)
            {

                Logger.ErrorLog("Units::DeleteUnit" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns the document status history for a record in the given ccid through
        /// DBHandler.GetDocStatusHistory.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetHistory(int UserID, int LanguageID, int ccid, int ContractID)
        {

            Logger.InfoLog("Contracts:: Inside GetHistory");

            DBHandler DBHander = new DBHandler();
            ArrayList ParamArr = new ArrayList();

            ParamArr.Add(ccid);
            ParamArr.Add(ContractID);
            // A constant false is always sent as the third positional argument.
            ParamArr.Add(false);
            ParamArr.Add(UserID);
            ParamArr.Add(LanguageID);

            DataSet ds = DBHander.GetDocStatusHistory(SessionManager.CompanyIndex, ParamArr);

            Logger.InfoLog("Contracts:: Exiting GetHistory");
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Loads the payment screen definition. Only the caller's user and language ids are passed.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPaymentScreenDef(int UserID, int LanguageID)
        {
            Logger.InfoLog("Property::Entering GetPaymentScreenDef");
            ArrayList ParamArr = new ArrayList();
            ParamArr.Add(UserID);
            ParamArr.Add(LanguageID);


            DBHandler DBHander = new DBHandler();

            DataSet ds = DBHander.GetPaymentScreenDef(SessionManager.CompanyIndex, ParamArr);

            Logger.InfoLog("Property::Exiting GetPaymentScreenDef");

            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Forwards where, cols and join text from the query string unchanged into the array, in
        /// that order, for DBHandler.GetPayTermsofProperty.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPayTermsofProperty(int UserID, int LanguageID, string where, string cols, string join)
        {
            Logger.InfoLog("Property::Entering GetPaymentScreenDef");
            ArrayList ParamArr = new ArrayList();
            ParamArr.Add(where);
            ParamArr.Add(cols);
            ParamArr.Add(join);
            ParamArr.Add(UserID);
            ParamArr.Add(LanguageID);


            DBHandler DBHander = new DBHandler();

            DataSet ds = DBHander.GetPayTermsofProperty(SessionManager.CompanyIndex, ParamArr);

            Logger.InfoLog("Property::Exiting GetPaymentScreenDef");

            return GetDataSetResponse(ds, null);
        }



        /// <summary>
        /// Returns a tenant's AccountID as the numeric part of GetResponse, with an empty message.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetTenantAccount(int UserID, int LanguageID, long TenantID)
        {
            DBHandler DBH = new DBHandler();
            SessionManager.UserID = UserID;
            SessionManager.LanguageID = LanguageID;
            ArrayList ParamArr = new ArrayList();
            ParamArr.Add("SELECT AccountID from [REN_Tenant] with(NOLOCK) where TenantID=" + TenantID);
            ParamArr.Add(SessionManager.UserID);
            ParamArr.Add(SessionManager.LanguageID);
            DataSet ds = DBH.GetDataSet(SessionManager.CompanyIndex, ParamArr);
            // The field ret is overwritten only when a non-empty AccountID is found. For an
            // unknown tenant, the response carries whatever ret held, which for a fresh controller
            // instance is 0.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0]["AccountID"].ToString() != "")
                ret = Convert.ToInt64(ds.Tables[0].Rows[0]["AccountID"].ToString());
            return GetResponse("", ret);
        }



        /// <summary>
        /// Returns the PostIncome flag for each listed unit. The unit list is filtered through
        /// SqlIdList before it is placed in the IN clause.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage getPOstIntCome(int UserID, int LanguageID, string units)
        {
            DBHandler DBH = new DBHandler();
            ArrayList ParamArr = new ArrayList();
            ParamArr.Add(" SELECT UnitID,PostIncome from Ren_units WITH(NOLOCK) WHERE UnitID in(" + SqlIdList(units) + " )");
            ParamArr.Add(UserID);
            ParamArr.Add(LanguageID);
            DataSet ds = DBH.GetDataSet(SessionManager.CompanyIndex, ParamArr);
            // Null is returned when there is no first table, no PostIncome column, or no rows.
            // This differs from GetUnitNodeIDs, which accepts an empty table.
            if (ds != null && ds.Tables.Count > 0)
                if (ds.Tables[0].Columns.Contains("PostIncome") && ds.Tables[0].Rows.Count > 0)
                    return GetDataSetResponse(ds, null);
                else return null;
            else
                return null;
        }

        /// <summary>
        /// The param query string is a JSON array that is deserialized and passed as the whole
        /// argument list. The caller therefore decides the count and order of arguments for
        /// GetContractsSchedules.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetContractsSchedules(string param)
        {

            DBHandler DBHander = new DBHandler();
            ArrayList list = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet ds = DBHander.GetContractsSchedules(SessionManager.CompanyIndex, list);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Same JSON argument list pattern, here passed to GetContractsUnitsinCase.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetContractsUnitsinCase(string param)
        {

            DBHandler DBHander = new DBHandler();
            ArrayList list = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);

            DataSet ds = DBHander.GetContractsUnitsinCase(SessionManager.CompanyIndex, list);
            return GetDataSetResponse(ds, null);
        }

        /// <summary>
        /// Unposts an invoice document for a schedule line through a fresh Contracts model. User
        /// name is written to the session before the call, along with the ids.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage UnPostInvoice(int UserID, string UserName, int RoleID, int LanguageID, int ccid, long DocID, long SchedID)
        {
            Logger.InfoLog("UnPostInvoice::Entering UnPostInvoice");

            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            try
            {
                string Msg;
                Contracts obj = new Contracts();
                long ret1 = 0;
                Msg = obj.UnPostInvoice(ccid, DocID, SchedID, out ret1);


                return GetResponse(Msg, ret1);
            }
            catch (Exception ex)
            {
                // This catch logs ex.Message, while the other actions log the stack trace.
                Logger.ErrorLog("Rental:: UnPostInvoice" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Saves a completion date with its XML payload for TCCNID. The log tags reuse the
        /// SaveProperty wording.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage SaveCompletionDate(int UserID, int LanguageID, string xml, DateTime complDate, long TCCNID)
        {
            Logger.InfoLog("PROPERTY::Entering SaveProperty");

            try
            {
                ArrayList ParamArr = new ArrayList();
                ParamArr.Add(xml);
                // This format uses the thread's current culture, unlike GetParticularsDetails. The
                // month abbreviation, and the separator that replaces the slash placeholder, can
                // therefore vary with server settings.
                ParamArr.Add(complDate.ToString("dd/MMM/yyyy"));
                ParamArr.Add(TCCNID);
                ParamArr.Add(UserID);
                ParamArr.Add(LanguageID);

                DBHandler DBHander = new DBHandler();

                string Msg = DBHander.SaveCompletionDate(SessionManager.CompanyIndex, ParamArr, out ret);
                Logger.InfoLog("PROPERTY::Exiting SaveProperty");

                return GetResponse(Msg, ret);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("PROPERTY::SaveProperty" + ex.StackTrace.ToString());
                return null;
            }
        }

        /// <summary>
        /// Sums Acc_docdetails amounts for a voucher number and returns the total as a bare double
        /// with status OK.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetAmtByVoucherNo(int UserID, int LanguageID, string VNO)
        {
            Logger.InfoLog("Contracts::Entering GetAmtByVoucherNo");

            try
            {
                ArrayList ParamArr = new ArrayList();

                // The voucher number goes through SqlText because it sits inside quotes. For
                // example, V'2 becomes 'V''2'.
                ParamArr.Add(@"select Sum(Amount) AMT from Acc_docdetails a WITH(NOLOCK)
                    where a.VoucherNo ='" + SqlText(VNO) + "'");
                ParamArr.Add(UserID);
                ParamArr.Add(LanguageID);
                DBHandler DBHander = new DBHandler();

                DataSet ds = DBHander.GetDataSet(SessionManager.CompanyIndex, ParamArr);

                Logger.InfoLog("Contracts::Exiting GetAmtByVoucherNo");
                if (ds != null && ds.Tables.Count > 0)
                    if (ds.Tables[0].Columns.Contains("AMT") && ds.Tables[0].Rows.Count > 0)
                        return Request.CreateResponse(HttpStatusCode.OK, Convert.ToDouble(ds.Tables[0].Rows[0]["AMT"].ToString()));
                    else return GetResponse("", 0);
                else return GetResponse("", 0);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetAmtByDocid" + ex.StackTrace.ToString());
                return GetResponse("", 0);
            }
        }

        #endregion

        #region
        #region Territory Property

        /// <summary>
        /// Reads the status history for a contract or quotation. The table and key column are
        /// chosen from cc, and rows are grouped so that repeated status entries collapse.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetHistoryDS(int UserID, int LanguageID, long ContractID, int cc)
        {
            Logger.InfoLog("Unit::Entering GetHistory");

            try
            {
                SessionManager.UserID = UserID;
                SessionManager.LanguageID = LanguageID;
                ArrayList ParamArr = new ArrayList();
                // When cc is 95 or 104, the query reads ren_contract_history keyed by ContractID;
                // any other value reads REN_Quotation_History keyed by QuotationID. For example,
                // cc 104 and id 7 give from ren_contract_history where ContractID =7.
                ParamArr.Add(@"SElect distinct HistoryStatus Status,ModifiedBy,convert(datetime,ModifiedDate) ModifiedDate,convert(datetime,CreatedDate) CreatedDate
            from " + (cc == 95 || cc == 104 ?  "ren_contract_history" :"REN_Quotation_History")+ @" WITH(NOLOCK)
			where "+ (cc == 95 || cc == 104 ? "ContractID" : "QuotationID") + @" ="+ ContractID+
			 " group by HistoryStatus,ModifiedBy,convert(datetime,ModifiedDate),convert(datetime,CreatedDate) order by ModifiedDate");
				ParamArr.Add(SessionManager.UserID);
                ParamArr.Add(SessionManager.LanguageID);
                DBHandler DBH = new DBHandler();
                DataSet ds = DBH.GetDataSet(SessionManager.CompanyIndex, ParamArr);

                return GetDataSetResponse(ds, null);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetHistory" + ex.StackTrace.ToString());
                return GetResponse("", 0);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Passes a JSON array taken from param straight to DBHandler.getProfileBasedon as its
        /// argument list. SessionManager is not updated here.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage getProfileBasedon(string param)
        {

           
            DBHandler obj = new DBHandler();
            ArrayList list = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);

            DataSet ds = obj.getProfileBasedon(SessionManager.CompanyIndex, list);
            return GetDataSetResponse(ds, null);
        }

        



        /// <summary>
        /// Lists the sub-contracts under a contract. On any exception it returns GetResponse("", 0)
        /// rather than null.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetSubContracts(int UserID, int LanguageID, long ContractID)
        {

            Logger.InfoLog("Contracts::Entering GetSubContracts");

            try
            {

                ArrayList ParamArr = new ArrayList();

                ParamArr.Add(ContractID);

                ParamArr.Add(UserID);
                ParamArr.Add(LanguageID);

                DBHandler DBH = new DBHandler();

                DataSet ds = DBH.GetSubContracts(SessionManager.CompanyIndex, ParamArr);
                return GetDataSetResponse(ds, null);

            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetSubContracts" + ex.StackTrace.ToString());
                return GetResponse("", 0);
            }
        }
    }
}
