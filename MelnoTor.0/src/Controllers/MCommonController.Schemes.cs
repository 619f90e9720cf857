/*
 * Web API actions on a partial controller that look up scheme rows for a product, apply scheme
 * results to a document screen, save a document with a status, reset a user password and list
 * distinct selection-box values. Each action first writes the caller's company, user, role and
 * language IDs into the shared SessionManager, and only then builds a view model or calls
 * DBHandler. ApplySchemesData and SaveDocumentStatus both build an AddEditDocumentViewModel for a
 * cost centre ID and fill its screen object from request data before asking it for results.
 * Failures are reported differently per action: as a 500 error, as a 200 response carrying a type
 * code, or as a plain message string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Data;
using System.Collections;
using Newtonsoft.Json;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.COMMON;
using PACT.VIEWMODEL;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        #region Schemes
        /// <summary>
        /// Fills a document screen from the posted account, dimension and grid values, raises the
        /// cell-edit handler on the first grid row and returns the document's checked data. Steps
        /// run in order: set up the session, build the view model, set header and custom-tab
        /// selections, register grid column types, copy product values into grid rows, then
        /// recalculate.
        /// </summary>
        [HttpPost]
        public System.Net.Http.HttpResponseMessage ApplySchemesData([FromBody]clsSchemesData objSchemes)
        {
            string ProductsInfo = "";
            string UserName = "";
            string LocRefDim = "";
            string DocPrefix = "";
            string DocNo = "";
            UserName = objSchemes.UserName;
            Logger.DebugLog("ApplySchemesData", "Start", "");
            // A missing or empty GridData becomes the "-1" marker, and the next line turns that
            // marker back into an empty string, so both cases end as "" and no products are
            // parsed.
            ProductsInfo = (!string.IsNullOrEmpty(objSchemes.GridData) ? objSchemes.GridData: "-1");
            if (ProductsInfo == "-1") ProductsInfo = "";
            LocRefDim = (!string.IsNullOrEmpty(objSchemes.DimWhere) ? objSchemes.DimWhere: "");
            // Only the exact quoted value "{}" (with its surrounding double quotes) is unwrapped
            // here, giving {}. Replace turns escaped quotes into plain quotes and Trim then
            // removes the outer quotes, so the dimension map below parses as an empty object.
            if (LocRefDim == "\"{}\"") { LocRefDim = LocRefDim.Replace("\\\"", "\""); LocRefDim = LocRefDim.Trim('"'); }
            DocPrefix = objSchemes.DocPrefix;
            // "-1" stands for "no prefix" and is turned into an empty string.
            if (DocPrefix == "-1") DocPrefix = "";
            DocNo = objSchemes.DocNo;
            List<Dictionary<string, string>> lstProductsInfo = new List<Dictionary<string, string>>();
            if (string.IsNullOrEmpty(ProductsInfo))
            {
                ProductsInfo = "";
            }
            else
            {
                // GridData must be a JSON array of objects with string values, one object per
                // product line, keyed by grid column name. Malformed JSON throws here, and this
                // action does not catch the exception.
                lstProductsInfo = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(ProductsInfo);
            }
            Logger.DebugLog("ApplySchemesData", "AssignValues", "");
            List<List<Dictionary<string, string>>> lstDictionary = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> jsresult = new List<Dictionary<string, string>>();
            // Session values are written before FillSessionMangerPreferences, RefreshListViewDef
            // and GetSessionManger run and before the view model is built. GetSessionManger is
            // passed the IDs that were just stored.
            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = objSchemes.CompanyIndex;
            SessionManager.UserID = objSchemes.UserID;
            SessionManager.UserName = objSchemes.UserName;
            SessionManager.LanguageID = objSchemes.LanguageID;
            SessionManager.RoleID = objSchemes.RoleID;
            SessionManager.LocationID = objSchemes.LocID;
            SessionManager.DivisionID = objSchemes.DivID;
            FillSessionMangerPreferences();
            RefreshListViewDef();
            GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);
            Logger.DebugLog("ApplySchemesData", "ObjInitialize", "");
            // The view model is built for the posted CCID with the web flag set to false, while
            // SaveDocumentStatus passes true.
            AddEditDocumentViewModel objAddEditDocumentViewModel = new AddEditDocumentViewModel(objSchemes.CCID, "", false, null);

            Logger.DebugLog("ApplySchemesData", "LoadDocData", "");
            #region Map CR/Dr
            Logger.DebugLog("ApplySchemesData", "Map CR/DR", "");
            // DimWhere maps a column ID (as a string) to a selected value. An empty DimWhere
            // deserializes to null, and the fallback then gives an empty map, so no dimension is
            // set. Example: {"51":"7"} sets the visible field whose DBColumnID is 51 to 7.
            Dictionary<string, string> lstLocRefDim = JsonConvert.DeserializeObject<Dictionary<string, string>>(LocRefDim) ?? new Dictionary<string, string>();
            // Header fields are scanned in order, and only visible list-box fields of the two
            // supported kinds are changed. The credit and debit account columns take CrAcc and
            // DrAcc. Any other visible list box takes a value from the DimWhere map when its
            // column ID is a key there.
            for (int i = 0; i < objAddEditDocumentViewModel.ScreenObject.HeaderFields.Count; i++)
            {
                if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactListBoxData)
                {                    
                    PactListBoxData k = (PactListBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                    if (k.Visible == true && k.DBColumnName =="CreditAccount")
                    {
                        k.SelectedValue = objSchemes.CrAcc;
                    }
                    else if (k.Visible == true && k.DBColumnName == "DebitAccount")
                    {
                        k.SelectedValue = objSchemes.DrAcc;
                    }
                    else if (k.Visible == true)
                    {
                        if (lstLocRefDim.ContainsKey(k.DBColumnID.ToString()))
                        {
                            // The mapped value must be a numeric string, or Convert.ToInt64
                            // throws.
                            k.SelectedValue = Convert.ToInt64(lstLocRefDim[k.DBColumnID.ToString()]);
                        }
                    }
                }
                else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                {
                    // Same mapping as the branch above, for the code-and-name list box type.
                    PactCodeNameListBoxData k = (PactCodeNameListBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                    if (k.Visible == true && k.DBColumnName == "CreditAccount")
                    {
                        k.SelectedValue = objSchemes.CrAcc;
                    }
                    else if (k.Visible == true && k.DBColumnName == "DebitAccount")
                    {
                        k.SelectedValue = objSchemes.DrAcc;
                    }
                    else if (k.Visible == true)
                    {
                        if (lstLocRefDim.ContainsKey(k.DBColumnID.ToString()))
                        {
                            k.SelectedValue = Convert.ToInt64(lstLocRefDim[k.DBColumnID.ToString()]);
                        }
                    }
                }
            }
            #endregion
            #region Map DimWhere
            // Header fields were already matched against the map above. Custom-tab fields are
            // matched only when DimWhere is neither empty nor {}.
            Logger.DebugLog("ApplySchemesData", "Map DimWhere", LocRefDim.ToString());
            if (LocRefDim.ToString() != "" && LocRefDim.ToString() != "{}")
            {
                // Every visible list-box field on every custom tab page whose DBColumnID is a key
                // in the map gets that value. The credit and debit accounts get no special
                // handling here.
                for (int i = 0; i < objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages.Count; i++)
                {
                    for (int j = 0; j < objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[i].Fields.Count; j++)
                    {
                        if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactListBoxData)
                        {
                            PactListBoxData k = (PactListBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                            if (k.Visible == true)
                            {
                                if (lstLocRefDim.ContainsKey(k.DBColumnID.ToString()))
                                {
                                    k.SelectedValue = Convert.ToInt64(lstLocRefDim[k.DBColumnID.ToString()]);
                                }
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactCodeNameListBoxData)
                        {
                            PactCodeNameListBoxData k = (PactCodeNameListBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                            if (k.Visible == true)
                            {
                                if (lstLocRefDim.ContainsKey(k.DBColumnID.ToString()))
                                {
                                    k.SelectedValue = Convert.ToInt64(lstLocRefDim[k.DBColumnID.ToString()]);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            // Each grid column name is registered with its .NET type name, such as Double, Int64,
            // String or DateTime, unless it is already present. The line-item switch below picks a
            // conversion by this name, so the registration has to come first.
            for (int i = 0; i < objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Count; i++)
            {
                if (!objAddEditDocumentViewModel.ScreenObject.GridColumnType.ContainsKey(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[i].ColumnName))
                {
                    objAddEditDocumentViewModel.ScreenObject.GridColumnType.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[i].ColumnName, objAddEditDocumentViewModel.ScreenObject.GridData.Columns[i].DataType.Name);

                }
            }

            #region Map LineItems
            Logger.DebugLog("ApplySchemesData", "Map LineItems", "");
            // Product i is written into grid row i, so the grid must already have at least as many
            // rows as there are products. Whether a column is copied is decided by the key set of
            // the first product and applies to every row. A later product missing such a key
            // throws KeyNotFoundException.
            for (int i = 0; i < lstProductsInfo.Count; i++)
            {
                for (int j = 0; j < objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Count; j++)
                {
                    if (lstProductsInfo[0].ContainsKey(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()) && objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Contains(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName) && objAddEditDocumentViewModel.ScreenObject.GridColumnType.ContainsKey(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName))
                    {
                        switch (objAddEditDocumentViewModel.ScreenObject.GridColumnType[objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()])
                        {
                            case "Double":
                                objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName] = (lstProductsInfo[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName] != "" ? Convert.ToDouble(lstProductsInfo[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName]) : (double)0);
                                break;
                            // An empty date string leaves the grid cell unchanged rather than
                            // clearing it.
                            case "DateTime":
                                if (lstProductsInfo[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()] != "")
                                {
                                    objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName] = Convert.ToDateTime(lstProductsInfo[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                }
                                break;
                            // An empty string becomes 0, and non-integer text such as "2.5" throws
                            // FormatException.
                            case "Int64":
                                objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName] = (lstProductsInfo[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()] != "" ? Convert.ToInt64(lstProductsInfo[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]) : (Int64)0);
                                break;
                            case "String":
                                objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName] = lstProductsInfo[i][objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()];
                                break;
                            // Columns of any other type, for example Decimal or Boolean, are not
                            // copied from the request.
                            default:
                                break;

                        }
                    }
                }
            }
            #endregion
            InitVariables(objAddEditDocumentViewModel.ScreenObject);
            // Only row 0 is passed to Celleditend, with the posted BindingPath and CCID, so the
            // grid needs at least one row even when no products were sent.
            objAddEditDocumentViewModel.Celleditend(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[0], objSchemes.BindingPath, objSchemes.CCID,0);
            // The result is the nested list built by GetDocumentCheckedData from the updated view
            // model, and it is returned as is with status 200.
            lstDictionary = GetDocumentCheckedData(objAddEditDocumentViewModel,false);
            Logger.DebugLog("ApplySchemesData", "End", "");
            return Request.CreateResponse<List<List<Dictionary<string, string>>>>(HttpStatusCode.OK, lstDictionary);
        }


        /// <summary>
        /// Looks up schemes for one product, cost centre and date and returns one string dictionary
        /// per scheme row. Any failure, including missing keys in the JSON argument, is logged and
        /// answered with a 500 error.
        /// </summary>
        [HttpGet]
        public System.Net.Http.HttpResponseMessage GetSchemesData(string Schemesarray)
        {
            List<Dictionary<string, string>> rtn = new List<Dictionary<string, string>>();
            DataTable dataTable = new DataTable();

            try
            {
                // Schemesarray is a JSON object of strings and must hold CompanyID, UserID,
                // RoleID, LangID, ProductID, cc and dt. A missing key throws KeyNotFoundException,
                // which the catch below handles.
                Dictionary<string, string> lstSchemesarray = JsonConvert.DeserializeObject<Dictionary<string, string>>(Schemesarray);

                Dictionary<string, string> dictrow = new Dictionary<string, string>();

                SessionManager.IsWebApplication = true;
                SessionManager.CompanyIndex = Convert.ToInt32(lstSchemesarray["CompanyID"]);
                SessionManager.UserID = Convert.ToInt32(lstSchemesarray["UserID"]);
                SessionManager.RoleID = Convert.ToInt32(lstSchemesarray["RoleID"]);
                SessionManager.LanguageID = Convert.ToInt32(lstSchemesarray["LangID"]);

                ArrayList alParameters = new ArrayList();
                alParameters.Add(Convert.ToInt64(lstSchemesarray["ProductID"]));  //ProductID
                alParameters.Add(Convert.ToString(lstSchemesarray["cc"]));//CostCentreID
                // The date is sent as text in day/abbreviated-month/four-digit-year form. The
                // month abbreviation follows the current culture.
                alParameters.Add(Convert.ToDateTime(lstSchemesarray["dt"]).ToString("dd/MMM/yyyy")); //Date
                DBHandler dbHandler = new DBHandler();

                DataSet ds = dbHandler.GetSchemes(SessionManager.CompanyIndex, alParameters);
                // Only the first table is read. A dataset with no tables throws inside the try and
                // ends as a 500 response, while an empty first table gives a 200 with an empty
                // list.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    DataTable schemesProducts = ds.Tables[0];

                    // The output schema is fixed here, so every row has the same keys whatever
                    // columns the source table carries.
                    dataTable = new DataTable();
                    dataTable.Columns.Add("SchemeProductID");
                    dataTable.Columns.Add("SchemeID");
                    dataTable.Columns.Add("ProfileName");
                    dataTable.Columns.Add("FromQty");
                    dataTable.Columns.Add("ToQty");
                    dataTable.Columns.Add("FromValue");
                    dataTable.Columns.Add("ToValue");
                    dataTable.Columns.Add("ProductID");
                    dataTable.Columns.Add("Quantity");
                    dataTable.Columns.Add("Value");
                    dataTable.Columns.Add("Percentage");
                    dataTable.Columns.Add("freeProductID");
                    dataTable.Columns.Add("ProductName");
                    dataTable.Columns.Add("ProductCode");
                    dataTable.Columns.Add("freeQuantity");
                    dataTable.Columns.Add("freeValue");
                    dataTable.Columns.Add("freePercentage");
                    dataTable.Columns.Add("ProductTypeID");
                    dataTable.Columns.Add("IsQtyPercent");
                    dataTable.Columns.Add("FreeQtyPercent");
                    dataTable.Columns.Add("FromDate");
                    dataTable.Columns.Add("ToDate");
                    // Dim1 and Name are added to the output only when the source table has a Dim1
                    // column.
                    if (schemesProducts != null && schemesProducts.Columns.Contains("Dim1"))
                    {
                        dataTable.Columns.Add("Dim1");
                        dataTable.Columns.Add("Name");
                    }

                    for (int i = 0; i < schemesProducts.Rows.Count; i++)
                    {
                        DataRow rowItem = dataTable.NewRow();
                        rowItem["SchemeProductID"] = schemesProducts.Rows[i]["SchemeProductID"].ToString();
                        rowItem["SchemeID"] = schemesProducts.Rows[i]["SchemeID"].ToString();
                        rowItem["FromQty"] = schemesProducts.Rows[i]["FromQty"].ToString();
                        rowItem["ToQty"] = schemesProducts.Rows[i]["ToQty"].ToString();
                        rowItem["ProfileName"] = schemesProducts.Rows[i]["ProfileName"].ToString();
                        rowItem["FromValue"] = schemesProducts.Rows[i]["FromValue"].ToString();
                        rowItem["ToValue"] = schemesProducts.Rows[i]["ToValue"].ToString();
                        rowItem["ProductID"] = schemesProducts.Rows[i]["ProductID"].ToString();
                        rowItem["Quantity"] = schemesProducts.Rows[i]["Quantity"].ToString();
                        rowItem["Value"] = schemesProducts.Rows[i]["Value"].ToString();
                        rowItem["Percentage"] = schemesProducts.Rows[i]["Percentage"].ToString();
                        rowItem["IsQtyPercent"] = schemesProducts.Rows[i]["IsQtyPercent"].ToString();
                        rowItem["FromDate"] = schemesProducts.Rows[i]["FromDate"].ToString();
                        rowItem["ToDate"] = schemesProducts.Rows[i]["ToDate"].ToString();
                        // The free-product fields, and Dim1 and Name, are copied only when the row
                        // names a free product. For rows without one these cells stay DBNull and
                        // later appear as empty strings.
                        if (schemesProducts.Rows[i]["freeProductID"].ToString() != "")
                        {
                            rowItem["FreeQtyPercent"] = schemesProducts.Rows[i]["FreeQtyPercent"].ToString();
                            rowItem["freeProductID"] = schemesProducts.Rows[i]["freeProductID"].ToString();
                            rowItem["ProductName"] = schemesProducts.Rows[i]["ProductName"].ToString();
                            rowItem["ProductCode"] = schemesProducts.Rows[i]["ProductCode"].ToString();
                            rowItem["freeQuantity"] = schemesProducts.Rows[i]["freeQuantity"].ToString();
                            rowItem["freeValue"] = schemesProducts.Rows[i]["freeValue"].ToString();
                            rowItem["freePercentage"] = schemesProducts.Rows[i]["freePercentage"].ToString();
                            rowItem["ProductTypeID"] = schemesProducts.Rows[i]["ProductTypeID"].ToString();
                            if (schemesProducts.Columns.Contains("Dim1") && dataTable.Columns.Contains("Dim1"))
                            {
                                rowItem["Dim1"] = schemesProducts.Rows[i]["Dim1"].ToString();
                                rowItem["Name"] = schemesProducts.Rows[i]["Name"].ToString();
                            }
                        }
                        dataTable.Rows.Add(rowItem);
                    }
                    // Each table row is flattened into a dictionary that maps column name to
                    // string value, in column order.
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        dictrow = new Dictionary<string, string>();
                        for (int j = 0; j < dataTable.Columns.Count; j++)
                        {
                            dictrow.Add(dataTable.Columns[j].ColumnName, dataTable.Rows[i][dataTable.Columns[j].ColumnName].ToString());

                        }
                        rtn.Add(dictrow);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.ErrorLog("GetSchemesData:: " + e.Message.ToString() + e.StackTrace.ToString());
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Failed to load schemes");
            }

        // Reached both on success and when no schemes match. In the second case the list is empty.
        return Request.CreateResponse<List<Dictionary<string, string>>>(HttpStatusCode.OK, rtn);
        }

        /// <summary>
        /// Save Document
        /// </summary>
        /// <param name="Userarray"></param>
        /// <param name="Status"></param>
        /// <returns></returns>
        [HttpGet]
        public System.Net.Http.HttpResponseMessage SaveDocumentStatus(string Userarray, string Status)
        {
            Userarray = Userarray.Replace("\\\"", "\""); Userarray = Userarray.Trim('"');
            Status = Status.Replace("\\\"", "\""); Status = Status.Trim('"');
            List<List<Dictionary<string, string>>> lstDictionary;
            Dictionary<string, string> lstUserarray = JsonConvert.DeserializeObject<Dictionary<string, string>>(Userarray);
            // The prefix gets the same unquoting, and "-1" again means no prefix.
            lstUserarray["DocPrefix"] = lstUserarray["DocPrefix"].Replace("\\\"", "\"");
            lstUserarray["DocPrefix"] = lstUserarray["DocPrefix"].Trim('"');
            if (lstUserarray["DocPrefix"] == "-1") lstUserarray["DocPrefix"] = "";

            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(lstUserarray["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(lstUserarray["UserID"]);
            SessionManager.UserName = lstUserarray["UserName"];
            SessionManager.RoleID = Convert.ToInt32(lstUserarray["RoleID"]);
            // The key is read exactly as spelled here, and the client must send the same spelling.
            SessionManager.LocationID = Convert.ToInt32(lstUserarray["LocatiomID"]);
            SessionManager.DivisionID = Convert.ToInt32(lstUserarray["DivisionID"]);
            SessionManager.LanguageID = Convert.ToInt32(lstUserarray["LangID"]);
            // The request's password, accounting period and company identity are copied into the
            // session before the view model is built.
            SessionManager.Password = lstUserarray["Password"];
            SessionManager.LanguageCode = "en-US";
            SessionManager.AccountingDate = Convert.ToDateTime(lstUserarray["AccountingDate"]);
            SessionManager.AccountingFromMonth = Convert.ToInt32(lstUserarray["AccountingFromMonth"]);
            SessionManager.AccountingToMonth = Convert.ToInt32(lstUserarray["AccountingToMonth"]);
            SessionManager.CompanyName = Convert.ToString(lstUserarray["CompanyName"]);
            SessionManager.CompanyGUID = Convert.ToString(lstUserarray["CompanyGUID"]);
            int ScreenCCID = Convert.ToInt32(lstUserarray["CCID"]);
            string SchemeRemarks = Convert.ToString(lstUserarray["Remarks"]);
            FillSessionMangerPreferences();
            GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);
            bool IsWeb = true;
            // Built with the web flag set to true for the given CCID.
            AddEditDocumentViewModel objAddEditDocumentViewModel = new AddEditDocumentViewModel(ScreenCCID, "", IsWeb, null);
            // The document number, prefix, voucher number and DocID are set before
            // OnDocPrefixChanged is raised as a "lostFocus" event with the current time passed by
            // reference. These values are therefore in place when the prefix handler runs.
            objAddEditDocumentViewModel.CheckDateInDocNumber(true);
            objAddEditDocumentViewModel.ScreenObject.DocPrefix.TextBox.Text = Convert.ToString(lstUserarray["DocNo"]);
            objAddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue = Convert.ToString(lstUserarray["DocPrefix"]);
            objAddEditDocumentViewModel.ScreenObject.VoucherNo = Convert.ToString(lstUserarray["VoucherNo"]);
            objAddEditDocumentViewModel.ScreenObject.DocID = Convert.ToInt32(lstUserarray["DocID"]);
            DateTime DocNoDateTime = DateTime.Now;
            objAddEditDocumentViewModel.ScreenObject.OnDocPrefixChanged("lostFocus", 0, 0, ref DocNoDateTime, false, 0);
            // Remarks are unquoted the same way, and "-1" means empty remarks.
            SchemeRemarks = SchemeRemarks.Replace("\\\"", "\"");
            SchemeRemarks = SchemeRemarks.Trim('"');
            if (SchemeRemarks == "-1") SchemeRemarks = "";
            objAddEditDocumentViewModel.Remarks.Text = SchemeRemarks;
            // The save routine depends on the kind of voucher, and the Status text is passed
            // through unchanged.
            if (objAddEditDocumentViewModel.IsInventoryVoucher) objAddEditDocumentViewModel.SaveInventoryDocument(Status);
            else objAddEditDocumentViewModel.SaveAccountingDocument(Status);
            lstDictionary =new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> jsresult = new List<Dictionary<string, string>>();
            Dictionary<string, string> rtn = new Dictionary<string, string>();
            // The response is a single dictionary nested two lists deep. msg holds the view
            // model's display message and type holds its RetValue as text.
            rtn.Add("msg", objAddEditDocumentViewModel.DisplayMessage);
            rtn.Add("type", objAddEditDocumentViewModel.RetValue.ToString());
            jsresult.Add(rtn);
            lstDictionary.Add(jsresult);
            return Request.CreateResponse<List<List<Dictionary<string, string>>>>(HttpStatusCode.OK, lstDictionary);
        }
        #endregion

        #region Login
        /// <summary>
        /// Reset Password 
        /// </summary>
        /// <param name="UDtls"></param>
        /// <returns></returns>
        [HttpPost]
        public System.Net.Http.HttpResponseMessage ResetPassword([FromBody]clsResetpassword UDtls)
        {
            string msg = "";
            List<Dictionary<string, string>> jsresult = new List<Dictionary<string, string>>();
            Dictionary<string, string> rtn = new Dictionary<string, string>();
            try
            {
                long rowCount = 0;
                SessionManager.CompanyIndex = UDtls.CMPID;
                SessionManager.UserID = UDtls.UID;
                SessionManager.UserName = UDtls.USRNM;
                SessionManager.LanguageID = UDtls.LID;

                DBHandler objDBHandler = new DBHandler();
                // A non-empty message from ValidatePassword means the password was rejected, and
                // that message is returned with type 0 before any database call.
                msg = Util.ValidatePassword(UDtls.PWD);
                if (msg.Length > 0)
                {
                    rtn.Add("msg", msg);
                    rtn.Add("type", rowCount.ToString());
                    jsresult.Add(rtn);
                    return Request.CreateResponse<List<Dictionary<string, string>>>(HttpStatusCode.OK, jsresult);
                }
                ArrayList alAddParameters = new ArrayList();
                alAddParameters.Add(UDtls.UID.ToString());
                alAddParameters.Add(UDtls.UNM);
                // The password is encrypted with UNM as the second argument before it is sent, so
                // the stored value depends on both.
                alAddParameters.Add(Util.EncryptString(UDtls.PWD,UDtls.UNM));
                alAddParameters.Add(SessionManager.CompanyIndex);
                alAddParameters.Add(SessionManager.UserName);
                alAddParameters.Add(SessionManager.UserID);
                alAddParameters.Add(SessionManager.LanguageID);
                DataSet dsResult = objAdministration.ResetPassword(SessionManager.CompanyIndex, alAddParameters,out rowCount);
                // A positive row count means success. Otherwise, when the result has more than one
                // table, the first row of the last table supplies the ErrorMessage. If neither
                // holds, msg stays empty.
                if (rowCount > 0) msg = "User Updated Successfully";
                else if (dsResult != null && dsResult.Tables.Count > 1)
                {
                    msg = dsResult.Tables[dsResult.Tables.Count - 1].Rows[0]["ErrorMessage"].ToString();
                }
                rtn.Add("msg", msg);
                rtn.Add("type", rowCount.ToString());
                jsresult.Add(rtn);
                return Request.CreateResponse<List<Dictionary<string, string>>>(HttpStatusCode.OK, jsresult);
            }
            catch (Exception ex)
            {
                // The exception message goes back to the client in msg.
                rtn.Add("msg", ex.Message);
                rtn.Add("type", "-999");
                jsresult.Add(rtn);
                return Request.CreateResponse<List<Dictionary<string, string>>>(HttpStatusCode.OK, jsresult);
            }
        }
        #endregion
        
        #region Task Reminder
        /// <summary>
        /// Gets the CostCenter/SelectionBox Data
        /// </summary>
        /// <param name="CompanyIndex"></param>
        /// <param name="CostCenterID"></param>
        /// <param name="SysColName"></param>
        /// <param name="UserID"></param>
        /// <param name="RoleID"></param>
        /// <param name="LangID"></param>
        /// <returns></returns>
        [HttpGet]
        public System.Net.Http.HttpResponseMessage GetCostCenterSelectionBoxData(int CompanyIndex, int CostCenterID, string SysColName, int UserID, int RoleID, int LangID)
        {
            List<string> lstData = new List<string>();
            Logger.InfoLog("GetCostCenterSelectionBoxData:: Inside GetCostCenterSelectionBoxData");
            try
            {
                PACT.COMMON.SessionManager.UserID = UserID;
                PACT.COMMON.SessionManager.RoleID = RoleID;
                PACT.COMMON.SessionManager.LanguageID = LangID;
                PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                ArrayList alParameters = new ArrayList();
                ArrayList alAddListParameters = new ArrayList();
                alAddListParameters.Add(CostCenterID);
                alAddListParameters.Add(SysColName);
                alAddListParameters.Add(PACT.COMMON.SessionManager.UserID);
                alAddListParameters.Add(PACT.COMMON.SessionManager.LanguageID);
                DBHandler objDBHandler = new DBHandler();
                DataSet dataSet = objDBHandler.GetCostCenterSelectionBoxData(PACT.COMMON.SessionManager.CompanyIndex, alAddListParameters);
                // The stored procedure reports failure through an ErrorMessage column in the first
                // table, and that case is treated the same as having no data.
                if (dataSet != null && dataSet.Tables.Count > 0 && !dataSet.Tables[0].Columns.Contains("ErrorMessage"))
                {
                    // Duplicates are dropped while keeping the order of first appearance. For
                    // example the values A, B, A give [A, B].
                    for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                    {
                        if (!lstData.Contains(dataSet.Tables[0].Rows[i][0].ToString()))
                            lstData.Add(dataSet.Tables[0].Rows[i][0].ToString());
                    }
                    return Request.CreateResponse<List<string>>(HttpStatusCode.OK, lstData);
                }
                else
                {
                    return Request.CreateResponse<string>(HttpStatusCode.OK, "No Data Found");
                }
            }
            catch (Exception e)
            {
                // The exception is logged but still answered with 200 and the no-data message, not
                // an error status.
                Logger.ErrorLog("GetCostCenterSelectionBoxData:: GetCostCenterSelectionBoxData" + e.Message.ToString() + e.StackTrace.ToString());
                return Request.CreateResponse<string>(HttpStatusCode.OK, "No Data Found");
            }
        }
        #endregion
    }
    
}
