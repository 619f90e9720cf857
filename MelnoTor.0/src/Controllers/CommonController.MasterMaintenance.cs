/*
 * Web API actions for master-data maintenance: they move, copy, delete, reorder and approve nodes
 * of accounts, products, cost centers and other masters, and serve lookups, bulk-edit and approval
 * data, and HTML/XAML conversion. Most actions pack their parameters into an ArrayList in a fixed
 * positional order and pass it, with SessionManager.CompanyIndex as the key, to a DBHandler or
 * Administration call. The outcome is wrapped with GetResponse (a result string plus a return id)
 * or with GetDataSetResponse. Several actions first copy UserID, RoleID, LanguageID or UserName
 * into SessionManager, so later reads of those values depend on that order. A numeric CostCenterID
 * picks which entity-specific call runs, and static helpers at the end decode Base64, run a query
 * into a DataSet and test Base64 shape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.MODEL.Data;
using MelnoTor._0.Auth;
using Newtonsoft.Json;
using WpfRichText.Ex.XamlToHtmlParser;

namespace MelnoTor._0.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Instance fields created per controller instance; the actions below build their own local
        /// DBHandler objects, which shadow the DBH field inside those methods.
        /// </summary>
        private readonly Administration objAdministration = new Administration();
        private readonly DBHandler DBH = new DBHandler();

        /// <summary>
        /// Holds guid and ChkType as public fields; JSON.NET binds public fields as well as
        /// properties, so either class can receive the same JSON names.
        /// </summary>
        public class ReqAttachmentObj
        {
            public string guid;
            public string ChkType;
        }
        public class AttachmentImageObject
        {
            public string Userarray { get; set; }
            public string guid { get; set; }
            public string ChkType { get; set; }
        }

        /// <summary>
        /// The presence of the text "XML" anywhere in ListOfID chooses the bulk form: the whole
        /// string goes to ListOfID_XML and ListOfID_S stays empty, otherwise the reverse. A null
        /// ListOfID throws at Contains before any database call.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage MoveAllComMaster(string ListOfID, Int64 TargetAccountID, Int64 CostCenterID, int RoleID, int LangID)
        {
            Logger.InfoLog("MoveCostCenter:: MoveCostCenter START");
            string ListOfID_XML = string.Empty;
            string ListOfID_S = string.Empty;
            // TargetAccountID is the destination node; as CCID it is placed before or after the id
            // list, depending on the call.
            Int64 CCID = TargetAccountID;
            if (ListOfID.Contains("XML"))
            {
                ListOfID_XML = ListOfID;
            }
            else
            {
                ListOfID_S = ListOfID;
            }
            // Each branch builds a fresh list, and the position of every element is what the
            // DBHandler method reads. Bulk calls take CCID first and then the XML, single calls
            // take the id string first and then CCID, and RoleID and LangID always come last.
            ArrayList list = new ArrayList();
            DBHandler DBH = new DBHandler();
            string result = "";
            // Tenant index taken from the session rather than from a request parameter.
            int key = SessionManager.CompanyIndex;
            // The branches form three separate if chains (2/3, the >= 50000 test, and 92 to 88).
            // The tested values do not overlap, so at most one call runs. An id that matches none,
            // such as 50 or 90, leaves result empty and ret untouched before GetResponse.
            if (CostCenterID == 2)
            {
                if (ListOfID_XML.Contains("XML"))
                {
                    list = new ArrayList();
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveAccounts(key, list, ref ret);
                }
                else
                {
                    list = new ArrayList();
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveAccount(key, list, ref ret);
                }

            }
            else if (CostCenterID == 3)
            {
                if (ListOfID_XML.Contains("XML"))
                {
                    list = new ArrayList();
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveProducts(key, list, ref ret);
                }
                else
                {
                    list = new ArrayList();
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveProduct(key, list, ref ret);
                }
            }
            // Every id from 50000 up uses the generic cost-center calls, which, unlike the entity
            // calls, also receive CostCenterID as the first element so the database side can tell
            // which dimension is meant.
            if (CostCenterID >= 50000)
            {
                if (ListOfID_XML.Contains("XML"))
                {
                    list = new ArrayList();
                    list.Add(CostCenterID);
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveCostCenters(key, list, ref ret);
                }
                else
                {
                    list = new ArrayList();
                    list.Add(CostCenterID);
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveCostCenter(key, list, ref ret);
                }
            }
            // 92 uses the same generic cost-center calls and list layout as the >= 50000 branch.
            if (CostCenterID == 92)
            {
                list = new ArrayList();
                if (ListOfID_XML.Contains("XML"))
                {
                    list.Add(CostCenterID);
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveCostCenters(key, list, ref ret);
                }
                else
                {
                    list.Add(CostCenterID);
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveCostCenter(key, list, ref ret);
                }
            }
            if (CostCenterID == 93)
            {
                list = new ArrayList();
                if (ListOfID_XML.Contains("XML"))
                {
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveMultipleUnits(key, list, ref ret);
                }
                else
                {
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveUnits(key, list, ref ret);
                }
            }
            // This if begins the chain that continues through 83, 86, 89, 72, 73 and 88.
            if (CostCenterID == 94)
            {
                list = new ArrayList();
                if (ListOfID_XML.Contains("XML"))
                {
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveMultipleTenants(key, list, ref ret);
                }
                else
                {
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveTenant(key, list, ref ret);
                }
            }
            else if (CostCenterID == 83)
            {
                if (ListOfID_XML.Contains("XML"))
                {
                    list = new ArrayList();
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.CRMMoveCustomers(key, list, ref ret);
                }
                else
                {
                    list = new ArrayList();
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MovesCustomer(key, list, ref ret);
                }

            }
            else if (CostCenterID == 86)
            {
                if (ListOfID_XML.Contains("XML"))
                {
                    list = new ArrayList();
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveLeads(key, list, ref ret);
                }
                else
                {
                    list = new ArrayList();
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveLead(key, list, ref ret);
                }

            }

            else if (CostCenterID == 89)
            {
                if (ListOfID_XML.Contains("XML"))
                {
                    list = new ArrayList();
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveMultipleOpportunities(key, list, ref ret);
                }
                else
                {
                    list = new ArrayList();
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveOpportunity(key, list, ref ret);
                }

            }
            else if (CostCenterID == 72)
            {
                if (ListOfID_XML.Contains("XML"))
                {
                    list = new ArrayList();
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveAssets(key, list, ref ret);
                }
                else
                {
                    list = new ArrayList();
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveAsset(key, list, ref ret);
                }

            }
            else if (CostCenterID == 73)
            {
                if (ListOfID_XML.Contains("XML"))
                {
                    list = new ArrayList();
                    list.Add(CCID);
                    list.Add(ListOfID_XML);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveCases(key, list, ref ret);
                }
                else
                {
                    list = new ArrayList();
                    list.Add(ListOfID_S);
                    list.Add(CCID);
                    list.Add(RoleID);
                    list.Add(LangID);
                    result = DBH.MoveCase(key, list, ref ret);
                }

            }

            else if (CostCenterID == 88)
            {
                list = new ArrayList();
                list.Add(ListOfID_S);
                list.Add(CCID);
                list.Add(RoleID);
                list.Add(LangID);
                result = DBH.MoveCampaign(key, list, ref ret);
            }

            Logger.InfoLog("Move Costcenter:: Success: DBH.CostCenterID " + CostCenterID);
            // ret is a class member set by reference in the chosen DBHandler call; GetResponse
            // combines it with the result text.
            return GetResponse(result, ret);
        }
        /// <summary>
        /// Copies the nodes in NodeIDs under TargetAccountID for the given CostCenterID through a
        /// single CopyParentData call.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage CopyCommon(string NodeIDs, Int64 TargetAccountID, Int64 CostCenterID
       , int RoleID, int LangID)
        {
            string strResult = "";
            try
            {
                Logger.InfoLog("Move CopyCommon:: CopyCommon START");

                ArrayList objAList = new ArrayList();
                DBHandler DBH = new DBHandler();
                // The session values are set first because the list below reads RoleID and
                // LanguageID back from SessionManager.
                PACT.COMMON.SessionManager.RoleID = RoleID;
                PACT.COMMON.SessionManager.LanguageID = LangID;
             

                objAList = new ArrayList();
                // Order read by CopyParentData: target, node ids, cost center, role, language.
                objAList.Add(TargetAccountID);
                objAList.Add(NodeIDs);
                objAList.Add(CostCenterID);
                objAList.Add(SessionManager.RoleID);
                objAList.Add(SessionManager.LanguageID);
                strResult = DBH.CopyParentData(SessionManager.CompanyIndex, objAList, ref ret);
                Logger.InfoLog("Move CopyCommon:: Success: DBH.CostCenterID " + CostCenterID);
            }
            catch (Exception expObj)
            {

                Logger.ErrorLog("CopyCommon:: CopyCommon" + expObj.StackTrace.ToString());
                // On failure the client gets HTTP 500 with the inner exception when one exists,
                // else the exception itself; the log line records only the stack trace.
                return base.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, expObj.InnerException ?? expObj);
            }
            return GetResponse(strResult, ret);

        }
        /// <summary>
        /// Deletes one node; which call runs depends on CostCenterID. 2 goes through Accounts, 3 to
        /// DeleteProduct, 50051 to DeleteEmp, and any other id above 50000 to DeleteCostCenter.
        /// 50000 itself and the other ids delete nothing and return an empty result.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteAllComMaster(Int64 ID, Int64 CostCenterID, int UserID, int RoleID, int LangID)
        {

            string strResult = "";
            ArrayList objAList = new ArrayList();
            DBHandler DBH = new DBHandler();
            int key = SessionManager.CompanyIndex;
            // UserID, RoleID and LangID are written to the session before any branch, and the
            // cost-center branch reads them back from there.
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            // Default layout (ID, UserID, RoleID, LangID), used only by the product branch; the
            // later branches replace the list.
            objAList.Add(ID);
            objAList.Add(UserID);
            objAList.Add(RoleID);
            objAList.Add(LangID);
            if (CostCenterID == 2)
            {
                Accounts objAccs = new Accounts();
                // The account path takes only the id and fills ret through an out parameter
                // instead of a list.
                strResult = objAccs.DeleteAccount(ID, out ret);
            }
            if (CostCenterID == 3)
            {
                strResult = DBH.DeleteProduct(key, objAList, ref ret);

            }
            if (CostCenterID == 50051)
            {
                // The employee deletion list leaves out UserID: ID, RoleID, LangID.
                objAList = new ArrayList();
                objAList.Add(ID);
                objAList.Add(RoleID);
                objAList.Add(LangID);
                strResult = DBH.DeleteEmp(key, objAList, ref ret);

            }
            if (CostCenterID > 50000 && CostCenterID != 50051)
            {
                // Order for DeleteCostCenter here is CostCenterID, ID, RoleID, UserID, LangID; the
                // standalone DeleteCostCenter action further down places UserID before RoleID.
                objAList = new ArrayList();
                objAList.Add(CostCenterID);
                objAList.Add(ID);
                objAList.Add(SessionManager.RoleID);
                objAList.Add(SessionManager.UserID);
                objAList.Add(SessionManager.LanguageID);
                strResult = DBH.DeleteCostCenter(key, objAList, ref ret);

            }
            Logger.InfoLog("Account:: Success: DBH.DeleteAccount " + ID.ToString());

            return GetResponse(strResult, ret);
        }

        /// <summary>
        /// Returns the rows of ReportLayout.GetNodeNames, or an empty string with status 200 when
        /// the table is null or has no rows.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetNodeNames(long CCID, string DefaultValue, int CompanyID, int UserID)
        {
            SessionManager.UserID = UserID;
            // Unescapes quotes and then strips the outer ones. For example, the received text
            // \"12,14\" becomes "12,14" after Replace and 12,14 after Trim. A null DefaultValue
            // throws here.
            DefaultValue = DefaultValue.Replace("\\" + "\"", "\"");
            DefaultValue = DefaultValue.Trim('"');
            ReportLayout objRL = new ReportLayout();
            DataTable dt = objRL.GetNodeNames(CCID, DefaultValue);
            if (dt != null && dt.Rows.Count > 0)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, dt);

            }
            return this.Request.CreateResponse(HttpStatusCode.OK, "");

        }


        [HttpGet]
        public HttpResponseMessage GetCostCenterLocalRefData(int CCID, int SelectedValue, String lst)
        {


            // lst is passed unchanged as the third list element after CCID and SelectedValue.
            string Accountid = lst;
            DBHandler DBH = new DBHandler();
            ArrayList list = new ArrayList();
            list.Add(CCID);
            list.Add(SelectedValue);
            list.Add(Accountid);
            DataSet OAdsforhist = DBH.GetCostCenterLocalRefData(SessionManager.CompanyIndex, list);

            return GetDataSetResponse(OAdsforhist);
           
        }

        /// <summary>
        /// The HTML is read from the HtmlParam request header, not from the query string or the
        /// body. Only the first header value is used, and a missing header yields an empty xamlText
        /// with status 200.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ConvertHtmlToXaml()
        {
            
            HttpRequestMessage request = this.Request;
            Dictionary<string, object> dict = new Dictionary<string, object>();

            try
            {

                string xamlText = "";

                if (request.Headers.Contains("HtmlParam"))
                {
                    var str = request.Headers.GetValues("HtmlParam").First().ToString();
                    xamlText = HtmlToXamlConverter.ConvertHtmlToXaml(str, true);
                }
                dict.Add("xamlText", xamlText);
                dict.Add("msg", "");

            }
            catch (Exception)
            {
                // Rethrowing keeps the original exception, so a conversion error reaches the Web
                // API pipeline instead of returning the dict.
                throw;
            }

            return this.Request.CreateResponse(HttpStatusCode.OK, dict);
        }

        /// <summary>
        /// Mirror of ConvertHtmlToXaml: the XAML is read from the first XamlParam header value, and
        /// the reply keys are HtmlText and msg, empty when the header is absent.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ConvertXamlToHtml()
        {
            HttpRequestMessage request = this.Request;


            string htmlText = "";

            if (request.Headers.Contains("XamlParam"))
            {
                var str = request.Headers.GetValues("XamlParam").First().ToString();
                HtmlFromXamlConverter conv = new HtmlFromXamlConverter();
                htmlText = conv.ConvertXamlToHtml(str);
            }
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("HtmlText", htmlText);
            dict.Add("msg", "");
            return this.Request.CreateResponse(HttpStatusCode.OK, dict);
        }

        /// <summary>
        /// Approves or, with IsReject true, rejects a node. The session is filled first and the
        /// nine-element list is then built from those session values.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ApproveCostCenter(int UserID, int RoleID, int LanguageID, string UserName, Int64 NodeID, Int64 CCID, int CurrentStatus, string Remarks, bool IsReject)
        {
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            ArrayList param = new ArrayList();
            // Order read by ApproveCostCenter: NodeID, CCID, role, user id, user name, remarks,
            // reject flag, current status, language.
            param.Add(NodeID);
            param.Add(CCID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.UserName);
            param.Add(Remarks);
            param.Add(IsReject);
            param.Add(CurrentStatus);
            param.Add(SessionManager.LanguageID);
            // Starts at -1, so the response carries -1 if ApproveCostCenter does not assign it.
            Int64 intRetVal = -1;
            DBHandler DBH = new DBHandler();
            string strResult = DBH.ApproveCostCenter(SessionManager.CompanyIndex, param, ref intRetVal);
            return GetResponse(strResult, intRetVal);
        }
        /// <summary>
        /// Calls Administration.BulkEditDetals on the type, with empty strings for profile name,
        /// field XML, filter XML and options. The rid it returns is not passed to
        /// GetDataSetResponse.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage BulkEditDetals(int UserID, int RoleID, int LanguageID, string UserName, int CallType, Int64 ID, int CostCenterID)
        {
            try
            {
                Logger.InfoLog("Common controller:: Inside BulkEditDetals");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.UserName = UserName;
                Int64 rid = 0;
                DataSet ds = Administration.BulkEditDetals(CallType, ID, CostCenterID, "", "", "", "", out rid);
                Logger.InfoLog("Common controller::Exiting BulkEditDetals");
                return GetDataSetResponse(ds);
            }
            catch (Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Extended bulk-edit request that also sends profile name, field XML, filter XML and
        /// options, and returns rid with the DataSet.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage BulkEditDetals_7(int UserID, int RoleID, int LanguageID, string UserName, int CallType, Int64 ID, int CostCenterID, string ProfileName, string FieldXML, string FilterXML, string Options)
        {
            try
            {
                Logger.InfoLog("Common controller:: Inside BulkEditDetals");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.UserName = UserName;
                Int64 rid = 0; 
                // Query parameters that are left out bind as null; each one is changed to an empty
                // string before the Administration call.
                if(ProfileName==null)
                {
                    ProfileName = ""; 
                }
                if (FieldXML == null)
                {
                    FieldXML = "";
                }
                if (FilterXML == null)
                {
                    FilterXML = "";
                }
                if (Options == null)
                {
                    Options = "";
                }
                DataSet ds = Administration.BulkEditDetals(CallType, ID, CostCenterID, ProfileName, FieldXML, FilterXML, Options, out rid);
                Logger.InfoLog("Common controller::Exiting BulkEditDetals");
                return GetDataSetResponse(ds,rid);
            }
            catch (Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Runs a bulk approval for CostCenterID and returns the DataSet together with the rid
        /// filled by reference.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage BulkApprovals(int UserID, int RoleID, int LanguageID, string UserName, int CostCenterID, bool isInv, string Remarks, string DocInfo, int Status, DateTime AppRejDate)
        {
            try
            {
                Logger.InfoLog("Common controller:: Inside BulkApprovals");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.UserName = UserName;
                Int64 rid = 0;
                // Missing Remarks or DocInfo become empty strings before the Administration call.
                if (Remarks == null)
                {
                    Remarks = "";
                }
                if (DocInfo == null)
                {
                    DocInfo = "";
                }
           
               

                // AppRejDate.Date removes the time of day, so 10:45 on a given day is sent as
                // midnight of that day.
                DataSet ds = Administration.BulkApprovals(CostCenterID, isInv, Remarks, DocInfo, Status, AppRejDate.Date, ref rid);
                Logger.InfoLog("Common controller::Exiting BulkApprovals");
                return GetDataSetResponse(ds,rid);
            }
            catch (Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Sets dimension-wise lock data using a new Administration instance rather than the
        /// objAdministration field.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage SetDimensionWiseLockData(int UserID, int RoleID, int LanguageID, string UserName, int Mode, string XML)
        {
            try
            {
                Logger.InfoLog("Common controller:: Inside SetDimensionWiseLockData");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.UserName = UserName;
                Int64 rid = 0;

                // XML arrives as a JSON string literal; deserializing it as string removes the
                // surrounding quotes and JSON escapes, so "\"<R/>\"" becomes <R/>. Text that is
                // not valid JSON throws here.
                var DimXML = JsonConvert.DeserializeObject<string>(XML);

                Administration ManageDimensionWiseLines = new Administration();
                DataSet ds = ManageDimensionWiseLines.SetDimensionWiseLockData(Mode, DimXML, out rid);
                Logger.InfoLog("Common controller::Exiting SetDimensionWiseLockData");
                return GetDataSetResponse(ds, rid);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Deletes one cost-center node in list order CostCenterID, ID, UserID, RoleID, LangID. Its
        /// local ret shadows the class member, so only this call's value reaches GetResponse.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage DeleteCostCenter(int UserID, int RoleID, int LangID, Int64 CostCenterID, Int64 ID)
        {
            Int64 ret = 0;
            ArrayList objAList = new ArrayList();
            objAList.Add(CostCenterID);
            objAList.Add(ID);
            objAList.Add(UserID);
            objAList.Add(RoleID);
            objAList.Add(LangID);
            string strResult;
            DBHandler DBH = new DBHandler();
            strResult = DBH.DeleteCostCenter(SessionManager.CompanyIndex, objAList, ref ret);
            Logger.InfoLog("CostCenter:: Success: DBH.DeleteCostCenter " + ID.ToString());
            return GetResponse(strResult, ret);
        }

        /// <summary>
        /// Builds a one-row lookup that returns the key, code and name of NodeID in the table
        /// chosen by CostCenterID, with the columns aliased PK, Code and Name.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCodeName(int UserID, int LangID, long CostCenterID, long NodeID)
        {
            try
            {

                string objCmd = string.Empty;
                // Defaults used by every cost-center table; only 2 and 3 override the column
                // names.
                string KeyColumn = "NodeID";
                string NameColumn = "Name";
                string CodeColumn = "Code";
                string Params = null;

                if (CostCenterID == 2)
                {
                    KeyColumn = "AccountID";
                    CodeColumn = "AccountCode";
                    NameColumn = "AccountName";
                    Params = "ACC_Accounts";
                }
                else if (CostCenterID == 3)
                {
                    KeyColumn = "ProductID";
                    CodeColumn = "ProductCode";
                    NameColumn = "ProductName";
                    Params = "INV_Product";
                }
                else if (CostCenterID == 50001)
                {
                    Params = "COM_Division";
                }
                else if (CostCenterID == 50002)
                {
                    Params = "COM_Location";
                }
                else if (CostCenterID == 50003)
                {
                    Params = "COM_Branch";
                }
                else if (CostCenterID == 50004)
                {
                    Params = "COM_Department";
                }
                else if (CostCenterID == 50005)
                {
                    Params = "COM_Salesman";
                }
                else if (CostCenterID == 50006)
                {
                    Params = "COM_Category";
                }
                else if (CostCenterID == 50007)
                {
                    Params = "COM_Area";
                }
                else if (CostCenterID == 50008)
                {
                    Params = "COM_Teritory";
                }
                else if (CostCenterID > 50008)
                {
                    Params = "COM_CC" + CostCenterID;
                }
                // Params stays null for ids with no mapping, such as 5 or 50000, and the reply is
                // then status 200 with a null body value.
                if (Params != null)
                {
                    // Example for CostCenterID 3 and NodeID 7: select ProductID PK,ProductCode
                    // Code,ProductName Name from INV_Product WITH(NOLOCK) where ProductID=7.
                    objCmd = "\r\nselect " + KeyColumn + " PK," + CodeColumn + " Code," + NameColumn + " Name from " + Params + " WITH(NOLOCK) where " + KeyColumn + "=" + NodeID;

                    ArrayList objLst = new ArrayList();
                    // The query text fills the first two list positions, followed by UserID and
                    // LangID; GetDataSet_1 below instead sends it once, followed by UserID and
                    // LangID.
                    objLst.Add(objCmd);
                    objLst.Add(objCmd);
                    objLst.Add(UserID);
                    objLst.Add(LangID);

                    DBHandler DBH = new DBHandler();

                    DataSet objDS = DBH.GetDataSet(SessionManager.CompanyIndex, objLst);

                    return GetDataSetResponse(objDS);
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, Params);
            }
            catch (Exception expObj)
            {
                Logger.ErrorLog("ReportLayout:: GetNames" + expObj.StackTrace.ToString());
                // On any exception only the stack trace is logged and the action returns null
                // instead of a response object.
                return null;
            }
        }

        /// <summary>
        /// Moves one node before or after a target node; Flag picks the call. 0 and 1 are the after
        /// and above account moves, 2 and 3 the above and after product moves, 4 the above node
        /// move and 5 the after cost-center move. Any other Flag returns an empty string with
        /// intRetVal 0.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage MoveAboveAfterSelectedAccount(string Accountid, Int64 TargetAccountID, int RoleID, int LanguageID, int Flag, int CostCenterID = 0)
        {
            Int64 intRetVal = 0;
            int key = SessionManager.CompanyIndex;
            long AccountID = 0;
            // Accountid is parsed up front for every flag, so non-numeric text or a value beyond
            // the int range throws even for flags 0 to 3, which pass the original string.
            AccountID = Convert.ToInt32(Accountid); 
            ArrayList list = new ArrayList();
            list.Add(Accountid);
            list.Add(TargetAccountID);
            list.Add(RoleID); 
            list.Add(LanguageID);
            DBHandler DBH = new DBHandler();
            string strRes = string.Empty;
            if (Flag == 0)
                strRes = DBH.MoveAfterSelectedAccount(key, list, ref intRetVal);
            else if (Flag == 1)
                strRes = DBH.MoveAboveSelectedAccount(key, list, ref intRetVal);
            else if (Flag == 2)
                strRes = DBH.MoveAboveSelectedProduct(key, list, ref intRetVal);
            else if (Flag == 3)
                strRes = DBH.MoveAfterSelectedProduct(key, list, ref intRetVal);
            else if (Flag == 4)
            {
                // Flags 4 and 5 rebuild the list with CostCenterID first and the parsed numeric id
                // in place of the string.
                list = new ArrayList();
                list.Add(CostCenterID);
                list.Add(AccountID);
                list.Add(TargetAccountID);
                list.Add(RoleID);
                list.Add(LanguageID);
                strRes = DBH.MoveAboveSelectedNode(key, list, ref intRetVal);
            }
            else if (Flag == 5)
            {
                list = new ArrayList();
                list.Add(CostCenterID);
                list.Add(AccountID);
                list.Add(TargetAccountID);
                list.Add(RoleID);
                list.Add(LanguageID);
                strRes = DBH.MoveAfterCostCenter(SessionManager.CompanyIndex, list, ref intRetVal);
            }

            return GetResponse(strRes, intRetVal);
        }

        /// <summary>
        /// Returns the nodes at the same level as SelectedID, sending cost center, selected id,
        /// role and language in that order.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetSameLevelCostCenterNodes(string SelectedID, Int64 CostCenterID, int RoleID, int LanguageID)
        {
            Logger.InfoLog("CostCenter:: Inside GetSameLevelCostCenterNodes");
            ArrayList PrefVal = new ArrayList();
            PrefVal.Add(CostCenterID);
            PrefVal.Add(SelectedID);
            PrefVal.Add(RoleID);
            PrefVal.Add(LanguageID);
            DBHandler DBH = new DBHandler();
            DataSet ds = DBH.GetSameLevelCostCenterNodes(SessionManager.CompanyIndex, PrefVal);

            return GetDataSetResponse(ds);
        }
        /// <summary>
        /// param is a JSON array whose elements are passed to DBHandler in their received order as
        /// an ArrayList; invalid JSON throws before the database call.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetWorkFlowScreenDetails(string param)
        {
            ArrayList PrefValues = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler DBH = new DBHandler();
            DataSet ds = DBH.GetWorkFlowScreenDetails(SessionManager.CompanyIndex, PrefValues);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// Same JSON-array-to-ArrayList pass-through as GetWorkFlowScreenDetails, for denomination
        /// details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetDenominationDetails(string param)
        {
            ArrayList PrefValues = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler DBH = new DBHandler();
            DataSet ds = DBH.GetDenominationDetails(SessionManager.CompanyIndex, PrefValues);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// Same JSON-array pass-through, for budget screen details.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetBudgetScreenDetails(string param)
        {
            ArrayList PrefValues = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler DBH = new DBHandler();
            DataSet ds = DBH.GetBudgetScreenDetails(SessionManager.CompanyIndex, PrefValues);
            return GetDataSetResponse(ds);
        }

        /// <summary>
        /// POST counterpart of the budget reader: the JSON array arrives in the p1 member of the
        /// body and the save result returns through GetResponse.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SaveBudgetScreenDetails([System.Web.Http.FromBody]RequestObj obj)
        {
            ArrayList PrefValues = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
            Int64 intRetVal = 0;
            DBHandler DBH = new DBHandler();
            string strRes = DBH.SaveBudgetScreenDetails(SessionManager.CompanyIndex, PrefValues, ref intRetVal);
            return GetResponse(strRes, intRetVal);
        }

       
        /// <summary>
        /// Errors come back as status 200 with text that starts with ErrorMessage:, so callers must
        /// inspect the body instead of the status code.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage GetProductPrices([System.Web.Http.FromBody] RequestObj obj)
        {
            DataSet ds = null;
            try
            {
                DBHandler DBH = new DBHandler();
                ArrayList PV = JsonConvert.DeserializeObject<ArrayList>(obj.p1);
                ds = DBH.GetProductPrices(SessionManager.CompanyIndex, PV);
              
                    return GetDataSetResponse(ds);
            }
            catch (Exception ex)
            {
                return Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + ex.Message);
            }

        }

        /// <summary>
        /// Same JSON-array pass-through, for cost-center selection box data.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetCostCenterSelectionBoxData(string param)
        {
            ArrayList PrefValues = JsonConvert.DeserializeObject<ArrayList>(param);
            DBHandler DBH = new DBHandler();
            DataSet ds = DBH.GetCostCenterSelectionBoxData(SessionManager.CompanyIndex, PrefValues);
           
            return GetDataSetResponse(ds);
        }
        /// <summary>
        /// Turns Base64 text into bytes and reads them as UTF-8. A decode failure is only logged in
        /// the catch and produces no fallback value before the final GetString call.
        /// </summary>
        public static string DecodeBase64(string EncodeData)
        {
            byte[] retVal = null;
            try
            {
                Logger.InfoLog("Common:: DecodeBase64 START");

                byte[] data = Convert.FromBase64String(EncodeData);
                retVal = data;
            }
            catch (Exception e)
            {

                Logger.ErrorLog("Common:: DecodeBase64" + e.StackTrace.ToString());
            }
           
           return  System.Text.Encoding.UTF8.GetString(retVal);
        }

        /// <summary>
        /// Runs strQuery for the given company, user and language and returns the DataSet, or null
        /// when the call throws (the error is logged).
        /// </summary>
        public static DataSet GetDataSet_1(int CompanyIndex,int UserID,int LangID,string strQuery)
        {
           

             DataSet  Dataset = null;
            Logger.InfoLog("Common:: GetDataSet START");
            try
            {           
                ArrayList objAList = new ArrayList();                
                objAList.Add(strQuery); 
                objAList.Add(UserID);
                objAList.Add(LangID);
                DBHandler DBH = new DBHandler();
                Dataset = DBH.GetDataSet(CompanyIndex, objAList);
            }
            catch(Exception eobj)
            {
                Logger.ErrorLog("Common:: GetDataSet" + eobj.StackTrace.ToString());

            }
            return Dataset;
        }
    
        /// <summary>
        /// Checks shape only: after trimming, the length must be a multiple of 4 and the text may
        /// contain only letters, digits, + and /, followed by at most three '=' characters at the
        /// end. For example, "ab==" passes, "abc" fails on length and "a=bc" fails the pattern.
        /// </summary>
        public static bool IsBase64(string stringData)
        {
           

            try
            {
                Logger.InfoLog("Common:: IsBase64 Checking START");

                stringData = stringData.Trim();
            }
            catch (Exception eObj)
            {
                Logger.ErrorLog("Common:: IsBase64 Checking End" + eObj.StackTrace.ToString());
            }
             return (stringData.Length % 4 == 0) && System.Text.RegularExpressions.Regex.IsMatch(stringData, @"^[a-zA-Z0-9\+/]*={0,3}$", System.Text.RegularExpressions.RegexOptions.None);

        }

      

    }
}
