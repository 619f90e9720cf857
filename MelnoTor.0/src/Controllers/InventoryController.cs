/*
 * Exposes the inventory HTTP endpoints for products, batches, units of measure, substitute groups,
 * matrix layouts, price and tax charts, bins and reorder reports. Most actions first copy the
 * caller's user, role and language, and sometimes company GUID and user name, from the query
 * string into SessionManager. They then pack their arguments into an ArrayList whose element order
 * is the contract with the receiving call, and hand it to a DBHandler, Administration or model
 * method together with SessionManager.CompanyIndex. The DataSet, or the result string plus key, is
 * wrapped by BaseController's GetDataSetResponse or GetResponse. Several actions take their whole
 * argument list as a JSON array string instead of typed parameters.
 */
namespace MelnoTor._0.Controllers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Web;
    using System.Collections;
    using System.Data;
    using MelnoTor._0.Common;
    using PACT.DBHandler;
    using PACT.COMMON;
    using PACT.MODEL;
    using Newtonsoft.Json;
    using MelnoTor._0.Auth;
    /// <summary>
    /// The attribute sits on the class, so it covers every action below; each request passes
    /// through it before the action body runs.
    /// </summary>
    [JwtAuthentication]
    public class InventoryController : BaseController
    {
        private DBHandler DBH = new DBHandler();
        private DataSet ds;
        private long ret;

        /// <summary>
        /// Loads cost center data through the CostCenter model rather than DBHandler. CallType
        /// defaults to 0 when the query string omits it and is passed straight to the model's
        /// GetCostCenterDetails.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCostCenterDetails(int UserID, int RoleID, int LanguageID, int NodeID, long CostCenterID, int CallType = 0)
        {
            // User, role and language go into SessionManager before the model is built and
            // queried; the other actions keep this order before their data call.
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            CostCenter obj = new CostCenter();
            obj.CostCenterID = CostCenterID;
            obj.NodeID = NodeID;
            DataSet dsRslt = obj.GetCostCenterDetails(CallType);
            return GetDataSetResponse(dsRslt,null);
        }
        /// <summary>
        /// Creates a product from the JSON body. The model's AddProduct returns the new key and
        /// reports its status string through the out parameter, and GetResponse pairs the two.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage AddProduct([System.Web.Http.FromBody] PACT.MODEL.Product obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            string ResultCode = null;
            long productId = obj.AddProduct(out ResultCode);
            return GetResponse(ResultCode, productId);
        }

        /// <summary>
        /// Deletes a product without writing anything into SessionManager. The caller's identity
        /// travels only inside the list, in the order ID, UserID, RoleID, LangID, and the handler
        /// reads them by position. CompanyIndex is still read from SessionManager.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage DeleteProduct(int UserID, int RoleID, int LangID, long ID)
        {
            // Starts at 0 and is filled by the handler through ref; whatever it holds afterwards
            // is returned next to the result string.
            long ResultNo = 0;
            ArrayList lstParams = new ArrayList();
            lstParams.Add(ID);
            lstParams.Add(UserID);
            lstParams.Add(RoleID);
            lstParams.Add(LangID);
            DBHandler oDBHandler = new DBHandler();
            string Result = oDBHandler.DeleteProduct(SessionManager.CompanyIndex, lstParams, ref ResultNo);
            return GetResponse(Result, ResultNo);
        }

        /// <summary>
        /// Quick product save. The QuickStaticFieldsQuery value comes from the posted body itself
        /// and is passed back into the same object's SetProductQuick along with the out result
        /// code.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage SetProductQuick([System.Web.Http.FromBody] PACT.MODEL.Product obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            string ResultCode = null;
            string QuickStaticFieldsQuery = obj.QuickStaticFieldsQuery;
            long productId = obj.SetProductQuick(QuickStaticFieldsQuery,out ResultCode);
            return GetResponse(ResultCode, productId);
        }

        /// <summary>
        /// Answers a product-details request by delegating to GetCopyProductDetails with the same
        /// identity values.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetProductDetails(int UserID, int RoleID, int LanguageID, int ProductID)
        {
            Logger.InfoLog("Product:: Inside GetProductDetails");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            ArrayList pParameters = new ArrayList();
            pParameters.Add(ProductID);
            pParameters.Add(SessionManager.UserID);
            pParameters.Add(SessionManager.LanguageID);
            pParameters.Add(SessionManager.RoleID);
            DBHandler _DBHandler = new DBHandler();

            Logger.InfoLog("Product:: Success: DBH.GetProductDetails " + ProductID.ToString());
           // The int ProductID widens to the long pid parameter. The lookup, logging and response
           // all come from GetCopyProductDetails.
           return GetCopyProductDetails(UserID, RoleID, LanguageID, ProductID);
        }

        /// <summary>
        /// Returns the lookup type names and node ids. Any exception is logged with its message
        /// only, and the action returns null instead of a response object.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetLookups(int UserID, int RoleID, int LanguageID)
        {
            try
            {
                Logger.InfoLog("Product:: Inside GetProductDetails");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;

                ArrayList pParameters = new ArrayList();
                // The first list element is the query text itself; GetDataSet receives it together
                // with the user and language that follow it.
                pParameters.Add("SELECT LookupName,NodeID FROM Com_Lookuptypes WITH(NOLOCK)");
                pParameters.Add(SessionManager.UserID);
                pParameters.Add(SessionManager.LanguageID);
                DBHandler _DBHandler = new DBHandler();
                DataSet dsRslt = null;
                dsRslt = _DBHandler.GetDataSet(SessionManager.CompanyIndex, pParameters);

                Logger.InfoLog("Product:: Success: DBH.GetLookups ");
                return GetDataSetResponse(dsRslt, null);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Product:: GetLookups" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Fetches one generated barcode. The query calls the database function fnGetBarCode and
        /// aliases its result as BARCODE, so clients read that column name from the single returned
        /// row.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetAutoBarcode(int UserID, int RoleID, int LanguageID)
        {
            try
            {
                Logger.InfoLog("Product:: Inside GetAutoBarcode");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;

                ArrayList pParameters = new ArrayList();
                pParameters.Add("select dbo.fnGetBarCode() BARCODE");
                pParameters.Add(SessionManager.UserID);
                pParameters.Add(SessionManager.LanguageID);
                DBHandler _DBHandler = new DBHandler();
                DataSet dsRslt = null;
                dsRslt = _DBHandler.GetDataSet(SessionManager.CompanyIndex, pParameters);

                Logger.InfoLog("Product:: Success: DBH.fnGetBarCode ");
                // On failure the exception is logged and null is returned, the same as in
                // GetLookups.
                return GetDataSetResponse(dsRslt, null);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Product:: GetAutoBarcode" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads full product details for the given pid. It is also the body of GetProductDetails,
        /// so changes here affect both routes.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCopyProductDetails(int UserID, int RoleID, int LanguageID, long pid)
        {
            Logger.InfoLog("Product:: Inside GetCopyProductDetails");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            // The order is pid, UserID, LanguageID, RoleID, with role after language, unlike the
            // delete list above where role comes before language.
            ArrayList pParameters = new ArrayList();
            pParameters.Add(pid);
            pParameters.Add(SessionManager.UserID);
            pParameters.Add(SessionManager.LanguageID);
            pParameters.Add(SessionManager.RoleID);
            DBHandler _DBHandler = new DBHandler();
            DataSet dsRslt = null;
            dsRslt = _DBHandler.GetProductDetails(SessionManager.CompanyIndex, pParameters);

            Logger.InfoLog("Product:: Success: DBH.GetCopyProductDetails " + pid.ToString());
            return GetDataSetResponse(dsRslt, null);
        }

        /// <summary>
        /// Reads asset details without touching SessionManager. Only the asset id, user and
        /// language go into the list, and CompanyIndex comes from whatever SessionManager already
        /// holds.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetAssetManagementDetails(int UserID, int RoleID, int LanguageID, long AssetID)
        {
            Logger.InfoLog("Copy Product:: Inside GetAssetManagementDetails");
            ArrayList pParameters = new ArrayList();
            pParameters.Add(AssetID);
            pParameters.Add(UserID);
            pParameters.Add(LanguageID);
            DBHandler _DBHandler = new DBHandler();
            DataSet dsRslt = null;
            dsRslt = _DBHandler.GetAssetManagementDetails(SessionManager.CompanyIndex, pParameters);

            Logger.InfoLog("Copy Product:: Success: DBH.GetAssetManagementDetails ");
            return GetDataSetResponse(dsRslt, null);
        }

        /// <summary>
        /// Loads products linked to a cost center. The list order is CCID, SelectedValue, then user
        /// and language.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetLinkedProducts(int UserID, int RoleID, int LanguageID, int CCID, int SelectedValue)
        {
            try
            {
                Logger.InfoLog("Product:: Inside GetLinkedProducts");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;

                ArrayList pParameters = new ArrayList();
                pParameters.Add(CCID);
                pParameters.Add(SelectedValue);
                pParameters.Add(SessionManager.UserID);
                pParameters.Add(SessionManager.LanguageID);
                DBHandler _DBHandler = new DBHandler();
                DataSet dsRslt = null;
                dsRslt = _DBHandler.GetLinkedProducts(SessionManager.CompanyIndex, pParameters);

                Logger.InfoLog("Product:: Success: DBH.GetLinkedProducts ");
                return GetDataSetResponse(dsRslt, null);
            }
            catch (Exception)
            {

                // The bare throw rethrows the original exception with its stack trace intact, so
                // the failure propagates out of the action instead of being turned into null.
                throw;
            }

        }

        /// <summary>
        /// Reorder-level report from a posted RequestObj. The body supplies both the parameter
        /// array through getObjArray and the database choice.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage GetReOrderLevelData([System.Web.Http.FromBody] RequestObj obj)
        {
            DBHandler _DBHandler = new DBHandler();
            // Only isReportDB equal to 1 sets IsReportDB to true; 0, 2 or any other value leaves
            // the handler on its default database.
            _DBHandler.IsReportDB = obj.isReportDB == 1;
            DataSet dsRslt = null;
            dsRslt = _DBHandler.GetReOrderLevelData(SessionManager.CompanyIndex, obj.getObjArray());
            return GetDataSetResponse(dsRslt, null);
        }
        /// <summary>
        /// Same request shape as GetReOrderLevelData, but it calls the ABC reorder query.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage GetReOrderABC([System.Web.Http.FromBody] RequestObj obj)
        {
            DBHandler _DBHandler = new DBHandler();
            _DBHandler.IsReportDB = obj.isReportDB == 1;
            DataSet dsRslt = null;
            dsRslt = _DBHandler.GetReOrderABC(SessionManager.CompanyIndex, obj.getObjArray());
            return GetDataSetResponse(dsRslt, null);
        }
        /// <summary>
        /// Same request shape again, for the reorder profile query.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage GetReorderPCProfile([System.Web.Http.FromBody] RequestObj obj)
        {
            DBHandler _DBHandler = new DBHandler();
            _DBHandler.IsReportDB = obj.isReportDB == 1;
            DataSet dsRslt = null;
            dsRslt = _DBHandler.GetReorderPCProfile(SessionManager.CompanyIndex, obj.getObjArray());
            return GetDataSetResponse(dsRslt, null);
        }

        /// <summary>
        /// Returns a price chart for the given Type and ID. strParam is optional in the query
        /// string.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetPriceChart(int UserID, int RoleID, int LanguageID, int Type, long ID, string strParam)
        {
            try
            {
                Logger.InfoLog("PriceChart:: Inside GetPriceChart");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;

                ArrayList pParameters = new ArrayList();
                pParameters.Add(Type);
                pParameters.Add(ID);
                // A missing strParam becomes an empty string, so the third slot is always a
                // string; a request without strParam sends "" to the handler.
                if (strParam == null)
                {
                    strParam = "";
                }
                pParameters.Add(strParam);
                pParameters.Add(SessionManager.UserID);
                pParameters.Add(SessionManager.LanguageID);
                DBHandler _DBHandler = new DBHandler();
                DataSet dsRslt = null;
                dsRslt = _DBHandler.GetPriceChart(SessionManager.CompanyIndex, pParameters);

                Logger.InfoLog("PriceChart:: Success: DBH.GetPriceChart ");
                return GetDataSetResponse(dsRslt, null);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and answered with null, as in the other lookups.
                Logger.ErrorLog("PriceChart:: GetPriceChart" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Same list layout as GetPriceChart (Type, ID, strParam or "", user, language) but calls
        /// GetTaxChart. Its log lines carry the PriceChart prefix, so tax-chart calls appear under
        /// that label in the logs.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetTaxChart(int UserID, int RoleID, int LanguageID, int Type, long ID, string strParam)
        {
            try
            {
                Logger.InfoLog("PriceChart:: Inside GetPriceChart");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;

                ArrayList pParameters = new ArrayList();
                pParameters.Add(Type);
                pParameters.Add(ID);
                if (strParam == null)
                {
                    strParam = "";
                }
                pParameters.Add(strParam);
                pParameters.Add(SessionManager.UserID);
                pParameters.Add(SessionManager.LanguageID);
                DBHandler _DBHandler = new DBHandler();
                DataSet dsRslt = null;
                dsRslt = _DBHandler.GetTaxChart(SessionManager.CompanyIndex, pParameters);

                Logger.InfoLog("PriceChart:: Success: DBH.GetPriceChart ");
                return GetDataSetResponse(dsRslt, null);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("PriceChart:: GetPriceChart" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Removes a matrix layout. strParam must be a JSON array; Newtonsoft turns it into an
        /// ArrayList, with whole numbers becoming Int64 and strings staying strings, so
        /// "[12,\"A\"]" yields 12L and "A".
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage RemoveMatrixLayout(string strParam)
        {
            try
            {
                ArrayList lstOfParams = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(strParam);
                DBHandler _DBHandler = new DBHandler();
                // Starts at -1 and is written by the handler through ref; it goes back to the
                // client next to the handler's result string.
                long PKay = -1;
                string functionReturnValue = _DBHandler.RemoveMatrixLayout(SessionManager.CompanyIndex, lstOfParams,ref PKay);

                Logger.InfoLog("Inventory:: Success: DBH.RemoveMatrixLayout ");
                return GetResponse(functionReturnValue,PKay);
            }
            catch (Exception ex)
            {
                // A parse or database failure is logged and the action returns null.
                Logger.ErrorLog("Inventory:: RemoveMatrixLayout" + ex.Message);
                return null;
            }

        }
        /// <summary>
        /// Saves a matrix from a JSON array string, the same way RemoveMatrixLayout reads its
        /// input.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SetMatrix(string strParam)
        {
            // Both values are declared before the try so the catch can still build a response from
            // them.
            string functionReturnValue = "";
            long PKay = -1;
            try
            {
                ArrayList lstOfParams = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(strParam);
                DBHandler _DBHandler = new DBHandler();
                functionReturnValue = _DBHandler.SetMatrix(SessionManager.CompanyIndex, lstOfParams, ref PKay);

                Logger.InfoLog("Inventory:: Success: DBH.SetMatrix " + PKay.ToString());
                return GetResponse(functionReturnValue, PKay);
            }
            catch (Exception ex)
            {
                // On failure the client receives "ERROR" with PKay as it stood when the exception
                // occurred: -1 if the handler never assigned it.
                functionReturnValue = "ERROR";
                Logger.ErrorLog("Inventory:: SetMatrix" + ex.Message);
                return GetResponse(functionReturnValue, PKay);
            }
        }

        /// <summary>
        /// Returns substitute type data for one product. The list is product, user, language.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetSubstituteTypeData(int UserID, int RoleID, int LanguageID, long ProductID)
        {
            Logger.InfoLog("Product:: Inside GetSubstituteTypeData");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            ArrayList pParameters = new ArrayList();
            pParameters.Add(ProductID);
            pParameters.Add(SessionManager.UserID);
            pParameters.Add(SessionManager.LanguageID);
            DBHandler _DBHandler = new DBHandler();
            DataSet dsRslt = null;
            dsRslt = _DBHandler.GetSubstituteTypeData(SessionManager.CompanyIndex, pParameters);

            Logger.InfoLog("Product:: Success: DBH.GetSubstituteTypeData " + ProductID.ToString());
            return GetDataSetResponse(dsRslt, null);
        }
        /// <summary>
        /// Lists substitute groups for the caller. The list holds only user and language.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetSubstitueGroups(int UserID, int RoleID, int LanguageID)
        {
            try
            {
                Logger.InfoLog("Product:: Inside GetSubstitueGroups");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;

                ArrayList pParameters = new ArrayList();
                pParameters.Add(SessionManager.UserID);
                pParameters.Add(SessionManager.LanguageID);
                // Passed by ref with -1; the response is built from the DataSet alone, so whatever
                // the handler writes here does not reach the client.
                long ID = -1;
                DBHandler _DBHandler = new DBHandler();
                DataSet dsRslt = null;
                dsRslt = _DBHandler.GetSubstitueGroups(SessionManager.CompanyIndex, pParameters, ref ID);

                Logger.InfoLog("Product:: Success: DBH.GetSubstitueGroups ");
                return GetDataSetResponse(dsRslt, null);
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Deletes a substitute group by ID. Unlike most actions it answers with a plain 200
        /// carrying the handler's string instead of going through GetResponse, and exceptions are
        /// rethrown.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage DeleteSubstituteProduct(int UserID, int RoleID, int LanguageID, long ID)
        {
            try
            {
                Logger.InfoLog("Product:: Inside DeleteSubstituteGroup");
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;

                ArrayList pParameters = new ArrayList();
                pParameters.Add(ID);
                pParameters.Add(SessionManager.UserID);
                pParameters.Add(SessionManager.LanguageID);
                long PKay = -1;
                DBHandler _DBHandler = new DBHandler();
                // ID goes both in the list and by ref, so the handler may overwrite it; the log
                // line below prints the value after the call.
                string functionReturnValue = _DBHandler.DeleteSubstituteGroup(SessionManager.CompanyIndex, pParameters, ref ID);

                Logger.InfoLog("CostCenter:: Success: DBH.DeleteSubstituteGroup " + ID.ToString());
                return Request.CreateResponse(HttpStatusCode.OK, functionReturnValue);
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Saves product substitute groups. The Product model's Address1 to Address3 fields carry
        /// the values for this call, followed by company GUID, user name, user and language.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage SetSubstituteGroups([System.Web.Http.FromBody] PACT.MODEL.Product obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;

            Logger.InfoLog("Product:: Inside SetSubstituteGroups");

            // The list is built outside the try, so a null body fails here before the catch below
            // can report it.
            ArrayList pParameters = new ArrayList();
            pParameters.Add(obj.Address1);
            // Address2 and Address3 are turned from null into ""; Address1 is passed unchanged,
            // null included.
            if (obj.Address2 == null)
            {
                obj.Address2 = "";
            }
            if (obj.Address3 == null)
            {
                obj.Address3 = "";
            }
            pParameters.Add(obj.Address2);
            pParameters.Add(obj.Address3);
            pParameters.Add(SessionManager.CompanyGUID);
            pParameters.Add(SessionManager.UserName);
            pParameters.Add(SessionManager.UserID);
            pParameters.Add(SessionManager.LanguageID);
            long PKay = -1;
            string functionReturnValue = "";
            try
            {
                DBHandler _DBHandler = new DBHandler();
                  functionReturnValue = _DBHandler.SetProductSubstitutes(SessionManager.CompanyIndex, pParameters, ref PKay);
                Logger.InfoLog("Product:: Success: DBH.SetSubstituteGroups " + PKay.ToString());
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Product:: SetSubstituteGroups" + ex.Message);
                // The exception text becomes the result string, so the client sees the error
                // message with PKay still -1 unless the handler set it before failing.
                functionReturnValue = ex.Message;
            }
            return GetResponse(functionReturnValue, PKay);
        } 

        /// <summary>
        /// Returns bin dimensions for one product. The ref key from GetBinsDimension is not part of
        /// the response; only the DataSet is.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetBins(int UserID, int RoleID, int LanguageID, long ProductID)
        {
            Logger.InfoLog("Product:: Inside GetBins");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            ArrayList pParameters = new ArrayList();
            pParameters.Add(ProductID);
            pParameters.Add(SessionManager.UserID);
            pParameters.Add(SessionManager.LanguageID);
            long PKay = -1;
            DBHandler _DBHandler = new DBHandler();
            DataSet dsRslt = null;
            dsRslt = _DBHandler.GetBinsDimension(SessionManager.CompanyIndex, pParameters, ref PKay);

            Logger.InfoLog("Product:: Success: DBH.GetBins " + ProductID.ToString());
            return GetDataSetResponse(dsRslt, null);
        }

        /// <summary>
        /// Returns matrix data for a group id. The list is built before the try, and only the
        /// handler call is guarded; a failure there is logged and answered with null.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetMatrixData(int UserID, int RoleID, int LanguageID, long GroupID)
        {
            Logger.InfoLog("Product:: Inside GetMatrixProductAttributes");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;

            ArrayList pParameters = new ArrayList();
            pParameters.Add(GroupID);
            pParameters.Add(SessionManager.UserID);
            pParameters.Add(SessionManager.LanguageID);
            try
            {
                DBHandler _DBHandler = new DBHandler();
                DataSet dsRslt = null;
                dsRslt = _DBHandler.GetMatrixData(SessionManager.CompanyIndex, pParameters);

                Logger.InfoLog("Product:: Success: DBH.GetMatrixProductAttributes " + GroupID.ToString());
                return GetDataSetResponse(dsRslt, null);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Product:: GetMatrixProductAttributes" + ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Reads units of measure, optionally per product. param is a JSON array of extra
        /// arguments, and CompanyIndex is handed to Administration as a string.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage getUOM(int UserID, int RoleID, int LanguageID, long PID, bool ProductWise, string _ScreenID, string param)
        {
            Logger.InfoLog("AddUOMViewModel::Entering BuildControls");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            try
            {
                ArrayList Parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
                Administration ct = new Administration();
                DataSet dsRslt = ct.getUOM(PID, ProductWise, _ScreenID, SessionManager.CompanyIndex.ToString(), Parameters);
                // Only a non-null DataSet whose first table has at least one row yields a
                // response. An empty first table returns null, and a DataSet with no tables throws
                // on Tables[0] and ends in the catch, which also returns null.
                if (dsRslt != null && dsRslt.Tables[0].Rows.Count > 0 && dsRslt.Tables.Count > 0)
                {
                    return GetDataSetResponse(dsRslt, null);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Product:: AddUOMViewModel" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Unit-of-measure lookup without a product id. Any DataSet the call returns, even an empty
        /// one, is wrapped and sent back.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage getUOM2(int UserID, int RoleID, int LanguageID, string _ScreenID, string param)
        {
            Logger.InfoLog("AddUOMViewModel::Entering BuildControls");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            try
            {
                ArrayList Parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
                Administration ct = new Administration();
                DataSet dsRslt = ct.getUOM(_ScreenID, SessionManager.CompanyIndex.ToString(), Parameters);
                   return GetDataSetResponse(dsRslt, null);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Product:: AddUOMViewModel" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Removes one unit value from a product. The list order is UnitVal, PID, RoleID,
        /// LanguageID, with no user id.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage RemoveUOM(int UserID, int RoleID, int LanguageID, long PID, string UnitVal)
        {
            Logger.InfoLog("AddUOMViewModel::Entering RemoveUOM");
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            try
            {
                Administration ct = new Administration();
                ArrayList lstParams = new ArrayList();
                lstParams.Add(UnitVal);
                lstParams.Add(PID);
                lstParams.Add(SessionManager.RoleID);
                lstParams.Add(SessionManager.LanguageID);
                string _HTMLRetValue;
                // Administration returns the key and writes the result text through the out
                // parameter; both go into the response.
                long PKay = ct.RemoveUOM(lstParams, SessionManager.CompanyIndex, out _HTMLRetValue);
                return GetResponse(_HTMLRetValue, PKay);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Product:: AddUOMViewModel" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Adds a unit of measure. As in SetSubstituteGroups, the Product body's Address1 to
        /// Address3 and IsGroup fields carry the values, but nulls are passed as they are, with no
        /// empty-string substitution.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage AddUOM([System.Web.Http.FromBody] PACT.MODEL.Product obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;

            Administration obj1 = new Administration();
            Logger.InfoLog("Product:: Inside AddUOM");

            ArrayList pParameters = new ArrayList();
            pParameters.Add(obj.Address1);
            pParameters.Add(obj.Address2);
            pParameters.Add(obj.Address3);
            pParameters.Add(obj.IsGroup);
            pParameters.Add(SessionManager.CompanyGUID);
            pParameters.Add(SessionManager.UserName);
            pParameters.Add(SessionManager.RoleID);
            pParameters.Add(SessionManager.LanguageID);
            // Starts at 0 here, not -1, so a failed call answers with key 0 and the exception
            // message.
            long PKay=0;
            string functionReturnValue = "";
            try
            {
                PKay = obj1.AddUOM(pParameters, SessionManager.CompanyIndex, out functionReturnValue);
                Logger.InfoLog("Product:: Success: AddUOM " + PKay.ToString());
            }
            catch (Exception ex)
            {
                // The error log entry uses the SetSubstituteGroups label.
                Logger.ErrorLog("Product:: SetSubstituteGroups" + ex.Message);
                functionReturnValue = ex.Message;
            }
            return GetResponse(functionReturnValue, PKay);
        }

        /// <summary>
        /// Quantity-on-hand lookup. The JSON array in param is the whole argument list; nothing is
        /// written into SessionManager, and CompanyIndex is read as it stands.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetProductQOH(string param)
        {
            DBHandler _DBHandler = new DBHandler();
            ArrayList Parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dsRslt = _DBHandler.GetProductQOH(SessionManager.CompanyIndex, Parameters);
            return GetDataSetResponse(dsRslt, null);
        }
        /// <summary>
        /// Returns the product search field setup from a JSON array argument list.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetProductSearchFields(string param)
        {
            DBHandler _DBHandler = new DBHandler();
            ArrayList Parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dsRslt = _DBHandler.GetProductSearchFields(SessionManager.CompanyIndex, Parameters);
            return GetDataSetResponse(dsRslt, null);
        }
        /// <summary>
        /// Catalog search with the same JSON-array convention.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SearchProductCatalog(string param)
        {
            DBHandler _DBHandler = new DBHandler();
            ArrayList Parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dsRslt = _DBHandler.SearchProductCatalog(SessionManager.CompanyIndex, Parameters);
            return GetDataSetResponse(dsRslt, null);
        }
        /// <summary>
        /// Carries no verb attribute and its name does not start with an HTTP verb, so Web API's
        /// naming convention maps it to POST, while param is still bound from the query string.
        /// </summary>
        public HttpResponseMessage SearchPOSProduct(string param)
        {
            DBHandler _DBHandler = new DBHandler();
            ArrayList Parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dsRslt = _DBHandler.SearchPOSProduct(SessionManager.CompanyIndex, Parameters);
            return GetDataSetResponse(dsRslt, null);
        }
        /// <summary>
        /// Creates a quick batch. The handler returns a result string and writes the new key
        /// through the out parameter.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SetQuickBatch(string param)
        {
            long OutputValue;
            DBHandler _DBHandler = new DBHandler();
            ArrayList Parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            string functionReturnValue = _DBHandler.SetQuickBatch(SessionManager.CompanyIndex, Parameters, out OutputValue);
            return GetResponse(functionReturnValue, OutputValue);
        }
        /// <summary>
        /// Creates several quick batches from one JSON array and returns the handler's DataSet,
        /// passing OutputValue as the second argument to GetDataSetResponse instead of null.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SetQuickBatchMumtiple(string param)
        {
            long OutputValue;
            DBHandler _DBHandler = new DBHandler();
            // The raw text is rewritten before parsing, so every $SEQ$ anywhere in it, including
            // inside string values, reaches the handler as #SEQ#. For example ["B$SEQ$"] becomes
            // ["B#SEQ#"]. A literal # in a URL would begin the fragment and never reach the
            // server.
            param = param.Replace("$SEQ$", "#SEQ#");
            ArrayList Parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet functionReturnValue = _DBHandler.SetQuickBatchMumtiple(SessionManager.CompanyIndex, Parameters, out OutputValue);
            return GetDataSetResponse(functionReturnValue, OutputValue);
            
        }
        /// <summary>
        /// Adds a batch from the posted Batch fields. The list has 21 positional entries, from
        /// BatchNumber to RetestDate, and the model reads them by index, so inserting or reordering
        /// any entry shifts every later one.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage AddBatch([System.Web.Http.FromBody] PACT.MODEL.Batch obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName,string RetestDate)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            ArrayList batchParameters = new ArrayList();
            batchParameters.Add(obj.BatchNumber);
            batchParameters.Add(obj.MfgDateFormat);
            batchParameters.Add(obj.MfgDate);
            batchParameters.Add(obj.ExpiryDateFormat);
            batchParameters.Add(obj.ExpiryDate);
            batchParameters.Add(obj.BatchStatus);
            batchParameters.Add(obj.MRPRate);
            // A currency id of 0 is sent as null but still takes its slot, so positions stay
            // fixed: MRPCurrID 0 gives null at position 8, while 3 gives 3. RRCurrID follows the
            // same rule.
            if (obj.MRPCurrID == 0)
            {
                batchParameters.Add(null);
            }
            else
            {
                batchParameters.Add(obj.MRPCurrID);
            }
            batchParameters.Add(obj.MRPExchRT);
            batchParameters.Add(obj.RetailRate);
            if (obj.RRCurrID == 0)
            {
                batchParameters.Add(null);
            }
            else
            {
                batchParameters.Add(obj.RRCurrID);
            }
            
            batchParameters.Add(obj.RRExchRT);
            batchParameters.Add(obj.StockistRate);
            // SRCurrID is added unchanged, so a 0 here is sent as 0, not null.
            batchParameters.Add(obj.SRCurrID);
            batchParameters.Add(obj.SRExchRT);
            batchParameters.Add(obj.ProductID);
            batchParameters.Add(obj.VendorAccountID);
            batchParameters.Add(obj.AlertDays);
            batchParameters.Add(obj.PreExpiryDays);
            batchParameters.Add(obj.BatchGroup);
            // RetestDate comes from the query string rather than the body and is appended last as
            // the raw string.
            batchParameters.Add(RetestDate);
            
            string ResultCode;
            // The model's AddBatch receives the prepared list and returns the key, with the status
            // string through the out parameter.
            long ResultNo =  obj.AddBatch(out ResultCode,batchParameters, false);
            return GetResponse(ResultCode, ResultNo);
        }
        /// <summary>
        /// Same model call as AddBatch, but the whole argument list comes from the param JSON array
        /// instead of the body fields, so the caller must send the entries in the positional order
        /// AddBatch builds.
        /// </summary>
        [System.Web.Http.HttpPost]
        public HttpResponseMessage AddBatchQuickAndGroup([System.Web.Http.FromBody] PACT.MODEL.Batch obj, int UserID, int RoleID, int LangID, string CompanyGUID, string UserName, string param)
        {
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            SessionManager.CompanyGUID = CompanyGUID;
            SessionManager.UserName = UserName;
            ArrayList parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            string ResultCode;
            long ResultNo = obj.AddBatch(out ResultCode, parameters, false);
            return GetResponse(ResultCode, ResultNo);
        }
        /// <summary>
        /// The batch id is set on a fresh Batch, the session values are written, and only then is
        /// GetBatchDetails called. The Batch object itself is passed to GetDataSetResponse with the
        /// result.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetBatchDetails(int UserID,int RoleID,int LangID,long BatchID)
        {
            Batch objBatch = new Batch();
            objBatch.BatchID = BatchID;
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LangID;
            DataSet dsResult = objBatch.GetBatchDetails();
            return GetDataSetResponse(dsResult, objBatch);

        }
        /// <summary>
        /// No verb attribute, but the Get prefix makes Web API's naming convention map it to GET.
        /// It takes a JSON array of arguments like the search actions.
        /// </summary>
        public HttpResponseMessage GetPosPoints(string param)
        {
            DBHandler _DBHandler = new DBHandler();
            ArrayList Parameters = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(param);
            DataSet dsRslt = _DBHandler.GetPosPoints(SessionManager.CompanyIndex, Parameters);
            return GetDataSetResponse(dsRslt, null);
        }
    }
}
