/*
 * Web API controller, guarded by JWT authentication, that serves three GET lookups for contracts
 * through DBHandler and wraps the results as HTTP responses. GetContract writes the caller's user
 * and language into SessionManager before querying, and the other two methods read session values
 * or pass them on. Each query runs against the database that SessionManager.CompanyIndex selects.
 * The last two methods log failures instead of throwing them.
 */
using PACT.COMMON;
using PACT.DBHandler;
using MelnoTor._0.Auth;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace MelnoTor._0.Controllers
{
    [JwtAuthentication]
    public class ContractsController : BaseController
    {
        [HttpGet]
        public HttpResponseMessage GetContract(int UserID, int LanguageID, long ID)
        {
            // The session values are set first because the parameter list below reads them back
            // from SessionManager.
            SessionManager.UserID = UserID;
            SessionManager.LanguageID = LanguageID;

            DBHandler handler = new DBHandler();
            ArrayList prmArr = new ArrayList();
            // The first ArrayList element is the SQL text, and the later elements are the user and
            // language. Name joins the property code and the contract number with a hyphen, so
            // code "A" and number 12 give "A-12". The left join keeps contracts that have no
            // matching prefix row.
            prmArr.Add(@"select rc.ContractID, convert(datetime,rc.ContractDate) ContractDate,convert(datetime,rc.StartDate) StartDate,convert(datetime,rc.EndDate) EndDate
           ,rc.SNO Code,pr.code+'-'+convert(nvarchar,rc.ContractNumber) Name from REN_Contract rc with(nolock) left join ren_property pr with(nolock) on pr.nodeid=rc.ContractPrefix
           where rc.contractid=" + ID + "");
            prmArr.Add(SessionManager.UserID);
            prmArr.Add(SessionManager.LanguageID);
            // Only the first table is returned, and it has no rows when no contract has this ID.
            DataTable dtContract = handler.GetDataSet(SessionManager.CompanyIndex, prmArr).Tables[0];
            return Request.CreateResponse(HttpStatusCode.OK, dtContract);
        }
        [HttpGet]

        public HttpResponseMessage GetCostCenterNodeID(int UserID,int RoleID,int LanguageID, string CompanyGUID, string CostCenterName, string CostCenterID)
        {
            Logger.InfoLog("Contracts::Entering GetCostCenterNodeID");
            long Nodeid = 0;
            try
            {              
                ArrayList prmArr = new ArrayList();
                // A non-numeric CostCenterID makes this conversion throw, and the catch below
                // handles it.
                prmArr.Add(Convert.ToInt64(CostCenterID));
                prmArr.Add(CostCenterName);
               
                prmArr.Add(CompanyGUID);
                prmArr.Add("GUID");
                prmArr.Add(UserID);
                prmArr.Add(RoleID);
                prmArr.Add(LanguageID);

            DBHandler handler = new DBHandler();
                DataSet ds= handler.GetCostCenterNodeID(SessionManager.CompanyIndex,prmArr,out Nodeid);
                Logger.InfoLog("Contracts::Exiting GetCostCenterNodeID");
                return GetDataSetResponse(ds, null);
            }
            catch (Exception ex)
            {
                // On any failure the stack trace is logged and null is returned.
                Logger.ErrorLog("Contracts::GetCostCenterNodeID" + ex.StackTrace.ToString());
                return null;
            }
        }

        [HttpGet]
        public HttpResponseMessage GetNextContractNo(int CostCenterID, long ParentContractID)
        {
            Logger.InfoLog("Contracts::Entering GetNextContractNo");
            try
            {
                ArrayList prmArr = new ArrayList();
                prmArr.Add(CostCenterID);
                prmArr.Add(ParentContractID);
                prmArr.Add(SessionManager.UserID);
                prmArr.Add(SessionManager.LanguageID);
              DBHandler  handler = new DBHandler();
                DataSet ds= handler.GetNextContractNo(SessionManager.CompanyIndex, prmArr);
                Logger.InfoLog("Contracts::Exiting GetNextContractNo");
                // A number is returned only when the first table has a row and no ErrorMessage
                // column, and it is the first cell of that row as a string.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage"))
                {
                 return   Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0].Rows[0][0].ToString());

                }
                else
                    return GetResponse("", 0);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Contracts::GetNextContractNo" + ex.StackTrace.ToString());
                // An exception gives the same empty response as a missing number, so callers
                // cannot tell the two apart.
                return GetResponse("", 0);
            }
        }

    }
}
