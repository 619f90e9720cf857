/*
 * Exposes CRM activity endpoints that turn a JSON array parameter into a positional ArrayList,
 * pass it with SessionManager.CompanyIndex to a DBHandler call, and wrap the result through
 * BaseController's helpers. GET actions take the array as the param query string, and POST actions
 * read it from RequestObj.p1. Two actions only compute times: one parses and reformats a date
 * string, and the other counts Duration-minute slots between two times, wrapping across midnight.
 */
using Newtonsoft.Json;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.VIEWMODEL.Base;
using PACT.VIEWMODEL.Reports;
using System;
using System.Collections;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Web.Hosting;
using System.Web.Http;

namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// The JWT attribute on the class applies to every action below.
    /// </summary>
    [MelnoTor._0.Auth.JwtAuthentication]
    public class CasesController : BaseController
    {
        /// <summary>
        /// Web API creates a controller per request, so this field holds only the current request's
        /// result; it stays null if the database call throws.
        /// </summary>
        private DataSet ds;

        private long ret;

        [HttpGet]
        public HttpResponseMessage GetActivitiesCustomFields(int UserID, int RoleID, int LanguageID, int ParentCCID, long NodeID = 0L)
        {
            Logger.InfoLog("Cases:: Inside GetActivitiesCustomFields");
            // SessionManager is set before the list is built because the list reads UserID and
            // LanguageID back from it.
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            try
            {
                // The list is positional, so its order must stay as built here.
                ArrayList arrayList = new ArrayList();
                arrayList.Add(ParentCCID);
                arrayList.Add(NodeID);
                arrayList.Add(SessionManager.UserName);
                arrayList.Add(SessionManager.UserID);
                arrayList.Add(SessionManager.LanguageID);
                DBHandler dBHandler = new DBHandler();
                ds = dBHandler.GetActivitiesCustomFields(SessionManager.CompanyIndex, arrayList);
                Logger.InfoLog("Cases:: Success: DBH.GetActivitiesCustomFields ");
            }
            catch (Exception ex)
            {
                // Errors are only logged; the response is still 200 OK, with empty lists from the
                // null DataSet.
                Logger.InfoLog("Cases:: Error: DBH.GetActivitiesCustomFields " + ex.ToString());
            }
            return GetDataSetResponse(ds);
        }

        [HttpGet]
        public HttpResponseMessage convertTimetoDate(int UserID, int RoleID, int LanguageID, string time)
        {
            Logger.InfoLog("Cases:: Inside GetActivitiesCustomFields");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            // Parses with the current culture; a null string yields DateTime.MinValue, and
            // unparsable text throws FormatException, which is not caught here.
            DateTime dateTime = Convert.ToDateTime(time);
            return base.Request.CreateResponse(HttpStatusCode.OK, dateTime.ToString());
        }

        [HttpGet]
        public HttpResponseMessage TimeChange(string outTime, string InTime, int Duration)
        {
            // Strings holding only a time parse onto the same date, so the difference can be
            // negative.
            TimeSpan timeSpan = DateTime.Parse(outTime).Subtract(DateTime.Parse(InTime));
            // The cast truncates the minutes before the integer division: out 10:00, in 08:30,
            // Duration 30 gives 90/30 = 3. A Duration of zero throws DivideByZeroException.
            int num = (int)timeSpan.TotalMinutes / Duration;
            if (num <= 0)
            {
                // Adds a full day's slots when the result is not positive: out 01:00, in 23:00
                // gives -1320/30 = -44, then 1440/30 - 44 = 4. Equal times give 1440/Duration.
                num = 1440 / Duration + num;
            }
            return base.Request.CreateResponse(HttpStatusCode.OK, num);
        }

        [HttpGet]
        public HttpResponseMessage GetActivities(string param)
        {
            ArrayList al = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler dBHandler = new DBHandler();
            DataSet dataSet = dBHandler.GetActvities(SessionManager.CompanyIndex, al);
            return GetDataSetResponse(dataSet);
        }

        [HttpGet]
        public HttpResponseMessage GetPreferencesatCRM(string param)
        {
            DBHandler dBHandler = new DBHandler();
            ArrayList al = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dataSet = dBHandler.GetPreferencesatCRM(SessionManager.CompanyIndex, al);
            return GetDataSetResponse(dataSet);
        }

        [HttpGet]
        public HttpResponseMessage SaveActivity(string param)
        {
            ArrayList al = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler dBHandler = new DBHandler();
            long ret = 0L;
            // ret is filled by reference with the data layer's numeric result and returned beside
            // the message.
            string retValue = dBHandler.SaveActivity(SessionManager.CompanyIndex, al, ref ret);
            return GetResponse(retValue, ret);
        }

        [HttpPost]
        public HttpResponseMessage SetActivitiesAndSchedules([FromBody] RequestObj obj)
        {
            ArrayList arrayList = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long ret = 0L;
            DBHandler dBHandler = new DBHandler();
            // Overwrites element 6 with the current time as an OLE Automation date narrowed to
            // float, so the array must hold at least seven items or this throws
            // ArgumentOutOfRangeException.
            arrayList[6] = Convert.ToSingle(DateTime.Now.ToOADate());
            string retValue = dBHandler.SetActivitiesAndSchedules(SessionManager.CompanyIndex, arrayList, ref ret);
            return GetResponse(retValue, ret);
        }

        [HttpPost]
        public HttpResponseMessage SetComStatus([FromBody] RequestObj obj)
        {
            ArrayList al = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            long ret = 0L;
            DBHandler dBHandler = new DBHandler();
            DataSet dataSet = dBHandler.SetComStatus(SessionManager.CompanyIndex, al, ref ret);
            string retValue = "";
            // A status from the first table is wrapped in brackets, e.g. "5" becomes "[5]".
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].Columns.Contains("status"))
            {
                retValue = "[" + dataSet.Tables[0].Rows[0]["status"].ToString() + "]";
            }
            // An ErrorMessage in the last table overrides the status; with a single table, both
            // checks read table 0.
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[dataSet.Tables.Count - 1].Rows.Count > 0 && dataSet.Tables[dataSet.Tables.Count - 1].Columns.Contains("ErrorMessage"))
            {
                retValue = dataSet.Tables[dataSet.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString();
            }
            Logger.InfoLog("WorkFlow:: Exiting SetComStatus");
            return GetResponse(retValue, ret);
        }

        [HttpGet]
        public HttpResponseMessage GetSuppliersByCRMProduct(string param)
        {
            DBHandler dBHandler = new DBHandler();
            ArrayList al = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dataSet = dBHandler.GetSuppliersByCRMProduct(SessionManager.CompanyIndex, al);
            return GetDataSetResponse(dataSet);
        }

        [HttpGet]
        public HttpResponseMessage GetAttendiesList(string param)
        {
            DBHandler dBHandler = new DBHandler();
            ArrayList al = JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dataSet = dBHandler.GetAttendiesList(SessionManager.CompanyIndex, al);
            return GetDataSetResponse(dataSet);
        }
    }
}
