/*
 * Endpoints of this partial controller run database queries for the current session's company
 * through a new PACT DBHandler per call and wrap the outcome in an HTTP response.
 * GetColumnDefination and GetDataSet place their inputs in a positional ArrayList. GetDataTable
 * and ExecuteQuery_ReturnString first build their SQL with GetQuery from a query code and one
 * parameter. GetColumnDefination and GetDataSet return data sets through GetDataSetResponse, while
 * GetDataTable returns only the first table. When a data set comes back with no tables, the
 * response still has status OK and carries an error-message string.
 */
using Newtonsoft.Json;
using PACT.COMMON;

using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using MelnoTor._0.Auth;

namespace MelnoTor._0.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Column Definition For a CostCenter
        /// </summary>
        public HttpResponseMessage GetColumnDefination(Int32 UserID, Int32 LangID, string CostCenterID)
        {
            PACT.COMMON.Logger.InfoLog("Common:: Inside GetColumnDefination");
            try
            {
                System.Collections.ArrayList paramsc = new System.Collections.ArrayList();
                // The list is positional, so GetCostCenterColumnDefination receives CostCenterID
                // first and LangID second.
                paramsc.Add(CostCenterID);
                paramsc.Add(LangID);
                PACT.DBHandler.DBHandler dbh = new PACT.DBHandler.DBHandler();
                System.Data.DataSet ds = dbh.GetCostCenterColumnDefination(SessionManager.CompanyIndex, paramsc);
                // A data set with no tables is answered with OK and a text body, so callers must
                // inspect the body rather than the status code.
                if (ds.Tables.Count > 0)
                {
                    return GetDataSetResponse(ds, null);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:No DataTable.");
                }
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("Common:: GetColumnDefination " + ex.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// This method to get DataSet from passing Query
        /// </summary>
        /// <param name="strQuery">JSON-encoded query, with % sent as ~</param>
        public HttpResponseMessage GetDataSet(Int32 UserID, Int32 LangID, string strQuery)
        {
            PACT.COMMON.Logger.InfoLog("Common:: GetDataSet START");
            try
            {
                //Replace % with ~ character.Because while getting the query string we getting exception.
                //To resolve that issue we temporarly changed % with ~ in js side.
                strQuery = JsonConvert.DeserializeObject<string>(strQuery);
                // The raw value is a JSON string literal, decoded first, then every ~ is turned
                // back into %, e.g. "x LIKE 'ab~'" becomes x LIKE 'ab%'; a ~ the query genuinely
                // contains is converted too.
                strQuery = strQuery.Replace('~', '%');
                System.Collections.ArrayList paramsc = new System.Collections.ArrayList();
                // The order is query, UserID, LangID, the same layout GetDataTable passes to the
                // same GetDataSet call.
                paramsc.Add(strQuery);
                paramsc.Add(UserID);
                paramsc.Add(LangID);
                PACT.DBHandler.DBHandler dbh = new PACT.DBHandler.DBHandler();
                System.Data.DataSet ds = dbh.GetDataSet(SessionManager.CompanyIndex, paramsc);
                if (ds.Tables.Count > 0)
                {
                    return GetDataSetResponse(ds, null);
                }
                else
                {
                    return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:No DataTable.");
                }
            }
            catch (Exception ex)
            {
                PACT.COMMON.Logger.ErrorLog("Common:: GetDataSet" + ex.StackTrace.ToString());
                // Failures come back as status 500 with the stack trace as the error message.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }
        /// <summary>
        /// Unlike GetDataSet, the SQL text is produced server-side by GetQuery from QueryCode and
        /// p1, and only the first result table is serialized directly instead of passing through
        /// GetDataSetResponse.
        /// </summary>
        public HttpResponseMessage GetDataTable(Int32 UserID, Int32 LangID, string QueryCode, string p1)
        {
            try
            {
                string strQry = GetQuery(QueryCode, p1, null, null);
                System.Collections.ArrayList paramsc = new System.Collections.ArrayList();
                paramsc.Add(strQry);
                paramsc.Add(UserID);
                paramsc.Add(LangID);
                PACT.DBHandler.DBHandler dbh = new PACT.DBHandler.DBHandler();
                System.Data.DataSet ds = dbh.GetDataSet(SessionManager.CompanyIndex, paramsc);
                if (ds.Tables.Count > 0)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
                }
                else
                {
                    // The generated query is logged only when no table came back, so an empty
                    // result can be traced to the SQL that produced it.
                    Logger.ErrorLog("Query:" + strQry);
                    return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:No DataTable.");
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("VoucherGenerator:: GetLinkReferenceData" + ex.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.StackTrace.ToString());
            }
        }
        /// <summary>
        /// Execute the non select statements (Insert,Update,Delete)
        /// </summary>
        public HttpResponseMessage ExecuteQuery_ReturnString(Int32 UserID, Int32 LangID, string QueryCode, string p1)
        {
            // GetQuery runs before the try block, so an exception it throws is not handled by this
            // method's catch.
            string strQry = GetQuery(QueryCode, p1, null, null);
            string result = null;
            Logger.InfoLog("DBCall:: Inside ExecuteQuery()");
            try
            {
                result = "";
                PACT.DBHandler.DBHandler dbh = new PACT.DBHandler.DBHandler();
                // ExecuteScript reports its outcome by writing text into result through the ref
                // parameter, and that text becomes the response body.
                dbh.ExecuteScript(SessionManager.CompanyIndex, strQry, ref result);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("DBCall:: ExecuteQuery()" + ex.StackTrace);
                return Request.CreateResponse(HttpStatusCode.OK, result);
            }
        }
    }
}
