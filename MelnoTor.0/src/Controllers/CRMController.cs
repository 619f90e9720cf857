/*
 * Exposes CRM operations (customers, leads, opportunities, contacts, cases, campaigns, invites and
 * feature assignment) as Web API actions that pass their input straight to DBHandler. Every action
 * builds a positional ArrayList of parameters, creates its own DBHandler, and calls a handler
 * method with SessionManager.CompanyIndex as the first argument. Read actions hand the returned
 * DataSet to GetDataSetResponse. Write actions pair the handler's return value with a
 * LastInsertedID through GetResponse. The only state the actions share is
 * SessionManager.CompanyIndex, so the element order inside each ArrayList is the contract between
 * the client and the database layer.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using PACT.DBHandler;
using PACT.COMMON;
using System.Collections;
using MelnoTor._0.Auth;
using Newtonsoft.Json;


namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// The attribute sits on the class, so it applies to every action below; none of the actions
    /// repeats it or overrides it.
    /// </summary>
    [JwtAuthentication]
    public class CRMController : BaseController
    {

        /// <summary>
        /// Unlike most actions, this one binds four typed query-string values and builds the
        /// parameter list itself instead of deserializing a JSON array.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCustomerInfo(int UserID, int RoleID, int LangID, long CustomerID)
        {
            // The order here differs from the method signature: CustomerID goes first, then
            // UserID, RoleID and LangID. The handler reads the list by position, so reordering
            // these Add calls changes which value it uses for each parameter.
            ArrayList objList = new ArrayList();
            // CustomerID is boxed as a long and the other three values as int, so the list holds
            // mixed numeric types.
            objList.Add(CustomerID);
            objList.Add(UserID);
            objList.Add(RoleID);
            objList.Add(LangID);

            DBHandler dbh = new DBHandler();
            // The company index comes from session state rather than from the request, so the same
            // arguments can return different rows for different companies.
            var ds = dbh.GetCustomerInfo(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// This is the common write pattern: the client posts a RequestObj whose p1 field holds a
        /// JSON array, and that array becomes the handler's positional parameter list unchanged.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetCustomerQuick([FromBody] RequestObj obj)
        {
            // Newtonsoft deserializes untyped array elements as their JSON primitive types, so
            // whole numbers arrive as Int64, decimals as Double and text as String. A date-like
            // string may arrive as a DateTime, because date parsing is on by default. Nothing
            // checks the element count or the element types before the handler runs.
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            // This starts at zero and is passed by ref, so the handler may overwrite it. If the
            // handler never assigns it, zero is what reaches the response.
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.SetCustomerQuick(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            // The handler's status value and the possibly updated ID go back together, so a client
            // can read a new record's key from the same response.
            return GetResponse(ReturnValue, LastInsertedID);
        }
        /// <summary>
        /// This has the same shape as SetCustomerQuick. Only the handler method differs, so any
        /// difference in behaviour between the quick and full save lives in DBHandler.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveCustomer([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.SaveCustomer(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// This mirrors GetCustomerInfo, with LeadID taking the first slot in the list ahead of
        /// UserID, RoleID and LangID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLead(int UserID, int RoleID, int LangID, long LeadID)
        {
            ArrayList objList = new ArrayList();
            objList.Add(LeadID);
            objList.Add(UserID);
            objList.Add(RoleID);
            objList.Add(LangID);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetLead(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }
        [HttpPost]
        public HttpResponseMessage SaveLeadQuick([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.SaveLeadQuick(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }
        [HttpPost]
        public HttpResponseMessage SaveLead([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.SaveLead(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// From here on, most reads take a single query-string value named param that holds a JSON
        /// array. The client must URL-encode that array.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLeadScreenData(string param)
        {
            // A null param makes the deserializer throw before any database call. An empty string
            // produces a null list, which is then passed on to the handler as is.
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetLeadScreenData(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        [HttpGet]
        public HttpResponseMessage GetCRMContacts(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetCRMContacts(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }


        /// <summary>
        /// This action changes data but accepts its parameters from the query string like the read
        /// actions do, so the JSON array travels in the URL.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CloseLead(string param)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(param);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            // Here the ID is passed with out, not ref, so C# requires the handler to assign it.
            // The zero set above can therefore never reach GetResponse.
            var ReturnValue = dbh.CloseLead(SessionManager.CompanyIndex, Param, out LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }


        [HttpGet]
        public HttpResponseMessage GetFeedbackDetails(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetFeedbackDetails(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        [HttpGet]
        public HttpResponseMessage GetProductValueMapping(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetProductValueMapping(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }



        /// <summary>
        /// Opportunity reads and saves follow the same GET/POST split as leads: the JSON array
        /// comes in the query string for reads and in the body's p1 field for writes.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetOpportunity(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetOpportunity(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        [HttpPost]
        public HttpResponseMessage SaveOpportunity([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.SaveOpportunity(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        [HttpGet]
        public HttpResponseMessage GetContactDetails(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetContactDetails(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }


        /// <summary>
        /// The handler name is used as it stands. The action passes p1 through without any checks,
        /// like the other writes.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveDContact([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.SaveDContact(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// This action and ConvertOpportunity and ConvertCustomer below share one layout. Each
        /// returns LastInsertedID, which lets the handler report the key of the record produced by
        /// the conversion.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage ConvertLead([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.ConvertLead(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }
        [HttpPost]
        public HttpResponseMessage ConvertOpportunity([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.ConvertOpportunity(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }
        [HttpPost]
        public HttpResponseMessage ConvertCustomer([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.ConvertCustomer(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }


        /// <summary>
        /// Delete actions still pass LastInsertedID by ref and return it, so the response has the
        /// same two-part shape as inserts. Its value here depends only on what the handler assigns.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage DeleteLead([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.DeleteLead(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }
        [HttpPost]
        public HttpResponseMessage RemoveCustomer([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.RemoveCustomer(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }
        [HttpPost]
        public HttpResponseMessage DeleteOpportunity([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.DeleteOpportunity(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }
        [HttpPost]
        public HttpResponseMessage DeleteContact([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.DeleteContact(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// Like CloseLead, this action changes data from a GET query string. Creating the DBHandler
        /// before declaring the ID has no effect on the outcome, because neither step depends on
        /// the other.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteActivity(string param)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler dbh = new DBHandler();
            long LastInsertedID = 0;
            var ReturnValue = dbh.DeleteActivity(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        [HttpGet]
        public HttpResponseMessage GetAssignedList(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler dbh = new DBHandler();
            var ds = dbh.GetAssignedList(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// With no verb attribute, Web API's naming convention applies, and the Get prefix lets
        /// this action answer GET requests.
        /// </summary>
        public HttpResponseMessage GetCRMHistoryDetails(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler dbh = new DBHandler();
            // The handler method is GetCRMHistoryList, so a search for the route name alone will
            // not find the database call.
            var ds = dbh.GetCRMHistoryList(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        [HttpPost]
        public HttpResponseMessage ApproveFeature([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.ApproveFeature(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        [HttpPost]
        public HttpResponseMessage ActivityAssign([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.ActivityAssign(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// The whole multi-item selection travels as one JSON array in p1. How it is split into
        /// individual assignments is decided by the handler, not by this action.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage AssignMultipleFeature([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.AssignMultipleFeature(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// The route name is FeatureAssign but the handler is AssignFeature. Keep both names in
        /// mind when tracing this path.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage FeatureAssign([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.AssignFeature(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        [HttpPost]
        public HttpResponseMessage SetInvite([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.SetInvite(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// Campaign product and campaign detail reads differ only in the handler they call. Both
        /// return the DataSet unchanged through GetDataSetResponse.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCampaignProductDetails(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler dbh = new DBHandler();
            var ds = dbh.GetCampaignProductDetails(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        [HttpGet]
        public HttpResponseMessage GetCampaignDetails(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler dbh = new DBHandler();
            var ds = dbh.GetCampaignDetails(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// Campaign saves use the shared body pattern. The ID returned lets a client keep working
        /// with a campaign it has just created.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetCampaign([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.SetCampaign(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        [HttpGet]
        public HttpResponseMessage GetCaseScreenDetails(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler dbh = new DBHandler();
            var ds = dbh.GetCaseScreenDetails(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// QuickSaveCase passes its list through unchanged. Only SaveCase below rewrites an element
        /// before calling the handler.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage QuickSaveCase([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.QuickSaveCase(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }
        /// <summary>
        /// This is the one write that edits the parameter list before the database call, so clients
        /// must put a date-time value at index 2.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveCase([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            // Element 2 is normalised to a fixed text layout: two-digit day, abbreviated month
            // name, four-digit year and 24-hour time. MMM uses the current culture's month names,
            // and a custom-format slash becomes the culture's date separator, so the server
            // culture shapes this text. A list with fewer than three elements throws. So does a
            // string that cannot be parsed as a date, while a null element becomes
            // DateTime.MinValue.
            Param[2] = Convert.ToDateTime(Param[2]).ToString("dd/MMM/yyyy HH:mm:ss");
            var ReturnValue = dbh.SaveCase(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }
        [HttpGet]
        public HttpResponseMessage GetContractDetailsAtCases(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetContractDetailsAtCases(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        [HttpGet]
        public HttpResponseMessage SearchCases(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler dbh = new DBHandler();
            var ds = dbh.SearchCases(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        [HttpGet]
        public HttpResponseMessage GetCustomerContracts(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetCustomerContracts(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        [HttpGet]
        public HttpResponseMessage GetDocDetails(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetDocDetails(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// This takes the same body shape as ConvertLead but calls a separate handler, so
        /// converting from a campaign can differ from an ordinary lead conversion.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage ConvertLeadFromCampaign([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.ConvertLeadFromCampaign(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// Permission data comes back as a raw DataSet. Any checks based on it are applied by the
        /// caller, not by this controller.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetPermission(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler dbh = new DBHandler();
            var ds = dbh.GetPermission(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }

        [HttpPost]
        public HttpResponseMessage SetEmailTemplatesForProduct([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.SetEmailTemplatesForProduct(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// Case and campaign deletes follow the shared delete shape and return LastInsertedID for
        /// consistency with the other writes.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage DeleteCase([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.DeleteCase(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        [HttpPost]
        public HttpResponseMessage DeleteCampaign([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.DeleteCampaign(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// SetInvite creates the invite and this action changes its status. Both send their JSON
        /// arrays through p1 unchanged.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetInviteStatus([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            var ReturnValue = dbh.SetInviteStatus(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            return GetResponse(ReturnValue, LastInsertedID);
        }

        /// <summary>
        /// Contact search reads the same way as the other query-string actions and returns every
        /// table the handler fills.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetContactSearchDetails(string param)
        {
            ArrayList objList = JsonConvert.DeserializeObject<ArrayList>(param);

            DBHandler dbh = new DBHandler();
            var ds = dbh.GetContactSearchDetails(SessionManager.CompanyIndex, objList);
            return GetDataSetResponse(ds);
        }



        /// <summary>
        /// Unlike the other writes, this action builds its result from the returned DataSet instead
        /// of taking a return value directly from the handler.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SetComStatus([FromBody] RequestObj obj)
        {
            ArrayList Param = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long LastInsertedID = 0;
            DBHandler dbh = new DBHandler();
            // The result starts empty, so if the DataSet is null or neither check below matches,
            // an empty string goes back with the ID.
            string ReturnValue = string.Empty;
            var ds = dbh.SetComStatus(SessionManager.CompanyIndex, Param, ref LastInsertedID);
            // Each guard runs before the next step needs it (null set, no tables, no rows, missing
            // column), so a partial result never causes an indexing exception.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("status"))
            {
                // Only the first row's status is used, wrapped in brackets. A status of 3, for
                // example, becomes the text "[3]".
                ReturnValue = "[" + ds.Tables[0].Rows[0]["status"].ToString() + "]";
            }
            // This check looks at the last table, not the first. When the DataSet has only one
            // table, both checks read the same table.
            if ((ds != null && ds.Tables.Count > 0 && ds.Tables[ds.Tables.Count - 1].Rows.Count > 0 && ds.Tables[ds.Tables.Count - 1].Columns.Contains("ErrorMessage")))
            {
                // This runs after the status check and overwrites it, so an error message always
                // wins. A table that has both a status column and an ErrorMessage column returns
                // only the message, without brackets.
                ReturnValue = ds.Tables[ds.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString();
            }

            // ReturnValue here is a string, so the status or error text reaches the response
            // through the same GetResponse call the other writes use.
            return GetResponse(ReturnValue, LastInsertedID);
        }
    }
}
