/*
 * These GET endpoints rebuild session context from query-string values and then serve a quick-add
 * account screen, a product catalogue listing, product image metadata and a quick product save.
 * String arguments arrive as quoted, escaped JSON or text and are unescaped first. Their values
 * are then written into the shared SessionManager before any view model or query runs. Account and
 * product screens go through view models whose field lists are walked by runtime type and keyed by
 * DBColumnID, while catalogue and image data come from SQL and are reshaped in DataTables. Every
 * result is flattened into lists of string dictionaries for the JSON response.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.VIEWMODEL;
using PACT.VIEWMODEL.Base;
using PACT.VIEWMODEL.Common;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Security.Claims;
using Newtonsoft.Json.Linq;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        #region "Quick Add Account"
        /// <summary>
        /// Returns the current field values of the quick-add account screen plus the account's
        /// attached file rows. The response is [[fieldDictionary],[fileRow, fileRow, ...]], so the
        /// client reads index 0 for fields and index 1 for files.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage LoadQuickAccountData(string Userarray)
        {
            Dictionary<string, string> quickaddaccountdata = new Dictionary<string, string>();
            // The client sends the JSON object wrapped in quotes with its inner quotes escaped.
            // For example "{\"UserID\":\"5\"}" becomes {"UserID":"5"} after the Replace and Trim.
            Userarray = Userarray.Replace("\\\"", "\"");
            Userarray = Userarray.Trim('"');
            Dictionary<string, string> UserInfoList = new Dictionary<string, string>();

            // Every key read below must be present, or the indexer throws KeyNotFoundException.
            // Numeric keys must hold integer text, or Convert.ToInt32 throws FormatException,
            // while a JSON null converts to 0.
            UserInfoList = JsonConvert.DeserializeObject<Dictionary<string, string>>(Userarray);
            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(UserInfoList["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(UserInfoList["UserID"]);
            SessionManager.UserName = UserInfoList["UserName"];
            SessionManager.RoleID = Convert.ToInt32(UserInfoList["RoleID"]);
            SessionManager.LanguageID = Convert.ToInt32(UserInfoList["LangID"]);
            // The language code is fixed to en-US whatever LangID was sent.
            SessionManager.LanguageCode = "en-US";
            SessionManager.CompanyName = Convert.ToString(UserInfoList["CompanyName"]);
            SessionManager.CompanyGUID = Convert.ToString(UserInfoList["CompanyGUID"]);
            int AccountID = Convert.ToInt32(UserInfoList["AccountID"]);
            int AccountTypeID = Convert.ToInt32(UserInfoList["AccounttypeID"]);
            int GroupID = Convert.ToInt32(UserInfoList["GroupID"]);
            int ControlType = Convert.ToInt32(UserInfoList["ControlType"]);
            int FeatureActionID = Convert.ToInt32(UserInfoList["FeatureActionID"]);
            // Runs only after company, user, role and language are assigned above.
            FillSessionMangerPreferences();
            // The second argument is the account itself when editing and the group otherwise. For
            // example, AccountID 45 passes 45, while AccountID 0 with GroupID 12 passes 12.
            QuickAddAccountScreenViewModel quickaddaccountvm = new QuickAddAccountScreenViewModel(AccountID, AccountID > 0 ? AccountID : GroupID, (long)GroupID, false, AccountTypeID, ControlType);
            // l is the outer response list, l1 will hold the single field dictionary and l2 one
            // dictionary per file row.
            List<List<Dictionary<string, string>>> l = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> l1 = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> l2 = new List<Dictionary<string, string>>();
            Dictionary<string, string> quickaddaccount = new Dictionary<string, string>();
            quickaddaccount.Add("guid", quickaddaccountvm.obj.GUID);
            // For each field only the first matching type test runs, so if one of these types
            // derives from another, the earlier branch decides. Dictionary.Add throws if two
            // visible fields share a DBColumnID.
            for (int i = 0; i < quickaddaccountvm.ScreenObject.QuickAddFields.Count; i++)
            {
                if (quickaddaccountvm.ScreenObject.QuickAddFields[i] is PactVoucherDateData)
                {
                    PactVoucherDateData voucherdatedate = (PactVoucherDateData)quickaddaccountvm.ScreenObject.QuickAddFields[i];
                    if (voucherdatedate.Visible)
                        quickaddaccount.Add(voucherdatedate.DBColumnID.ToString(), Convert.ToDateTime(voucherdatedate.Date).ToString("dd/MMM/yyyy", CultureInfo.InstalledUICulture));
                }
                else if (quickaddaccountvm.ScreenObject.QuickAddFields[i] is PactExtraFieldDateData)
                {
                    PactExtraFieldDateData voucherdatedate = (PactExtraFieldDateData)quickaddaccountvm.ScreenObject.QuickAddFields[i];
                    if (voucherdatedate.Visible)
                        quickaddaccount.Add(voucherdatedate.DBColumnID.ToString(), Convert.ToDateTime(voucherdatedate.Date).ToString("dd/MMM/yyyy", CultureInfo.InstalledUICulture));
                }
                else if (quickaddaccountvm.ScreenObject.QuickAddFields[i] is PactCodeNameListBoxData)
                {
                    PactCodeNameListBoxData codenamelistbox = (PactCodeNameListBoxData)quickaddaccountvm.ScreenObject.QuickAddFields[i];
                    if (codenamelistbox.Visible)
                    {
                        // List boxes produce two entries: the selected value under the column ID
                        // and the display text under the ID plus "txt". For example, column 101
                        // yields keys "101" and "101txt".
                        quickaddaccount.Add(codenamelistbox.DBColumnID.ToString(), codenamelistbox.SelectedValue.ToString());
                        quickaddaccount.Add(codenamelistbox.DBColumnID.ToString() + "txt", codenamelistbox.Name.SelectedValueText.ToString());
                    }
                }
                else if (quickaddaccountvm.ScreenObject.QuickAddFields[i] is PactListBoxData)
                {
                    PactListBoxData codenamelistbox = (PactListBoxData)quickaddaccountvm.ScreenObject.QuickAddFields[i];
                    if (codenamelistbox.Visible)
                    {
                        quickaddaccount.Add(codenamelistbox.DBColumnID.ToString(), codenamelistbox.SelectedValue.ToString());
                        quickaddaccount.Add(codenamelistbox.DBColumnID.ToString() + "txt", codenamelistbox.SelectedValueText.ToString());
                    }
                }
                else if (quickaddaccountvm.ScreenObject.QuickAddFields[i] is PactTextBoxData)
                {
                    // Unlike the other branches, text boxes are added whether or not they are
                    // visible.
                    PactTextBoxData textboxdata = (PactTextBoxData)quickaddaccountvm.ScreenObject.QuickAddFields[i];
                    quickaddaccount.Add(textboxdata.DBColumnID.ToString(), textboxdata.Text.ToString());
                }
                else if (quickaddaccountvm.ScreenObject.QuickAddFields[i] is PactCodeData)
                {
                    PactCodeData codedata = (PactCodeData)quickaddaccountvm.ScreenObject.QuickAddFields[i];
                    if (codedata.Visible)
                    {
                        quickaddaccount.Add(codedata.DBColumnID.ToString(), codedata.Text.ToString());
                    }
                }
                else if (quickaddaccountvm.ScreenObject.QuickAddFields[i] is PactSelectionBoxData)
                {
                    PactSelectionBoxData selectionBoxdata = (PactSelectionBoxData)quickaddaccountvm.ScreenObject.QuickAddFields[i];
                    if (selectionBoxdata.Visible)
                    {
                        quickaddaccount.Add(selectionBoxdata.DBColumnID.ToString(), selectionBoxdata.Text.ToString());
                    }
                }
                else if (quickaddaccountvm.ScreenObject.QuickAddFields[i] is PactDateTimeData)
                {
                    PactDateTimeData datetimedata = (PactDateTimeData)quickaddaccountvm.ScreenObject.QuickAddFields[i];
                    if (datetimedata.Visible)
                    {
                        quickaddaccount.Add(datetimedata.DBColumnID.ToString(), datetimedata.Text.ToString());
                    }
                }
                else if (quickaddaccountvm.ScreenObject.QuickAddFields[i] is PactComboBoxData)
                {
                    PactComboBoxData datetimedata = (PactComboBoxData)quickaddaccountvm.ScreenObject.QuickAddFields[i];
                    if (datetimedata.Visible)
                    {
                        quickaddaccount.Add(datetimedata.DBColumnID.ToString(), datetimedata.SelectedValue.ToString());
                    }
                }
            }
            // Static fields only fill keys not already taken by quick-add fields, so a quick-add
            // value wins. The "txt" entry is added only when the base key was newly added here.
            for (int i = 0; i < quickaddaccountvm.ScreenObject.StaticFields.Count; i++)
            {
                if (quickaddaccountvm.ScreenObject.StaticFields[i] is PactListBoxData)
                {
                    PactListBoxData codenamelistbox = (PactListBoxData)quickaddaccountvm.ScreenObject.StaticFields[i];
                    if (codenamelistbox.Visible)
                    {
                        if (!quickaddaccount.ContainsKey(codenamelistbox.DBColumnID.ToString()))
                        {
                            quickaddaccount.Add(codenamelistbox.DBColumnID.ToString(), codenamelistbox.SelectedValue.ToString());
                            if (!quickaddaccount.ContainsKey(codenamelistbox.DBColumnID.ToString() + "txt"))
                            {
                                quickaddaccount.Add(codenamelistbox.DBColumnID.ToString() + "txt", codenamelistbox.SelectedValueText.ToString());
                            }
                        }
                    }
                }
                else if (quickaddaccountvm.ScreenObject.StaticFields[i] is PactHistoryData)
                {
                    PactHistoryData textboxdata = (PactHistoryData)quickaddaccountvm.ScreenObject.StaticFields[i];
                    if (textboxdata.Visible)
                    {
                        if (!quickaddaccount.ContainsKey(textboxdata.DBColumnID.ToString()))
                        {
                            quickaddaccount.Add(textboxdata.DBColumnID.ToString(), textboxdata.SelectedValue.ToString());
                        }
                    }
                }
            }
            l1.Add(quickaddaccount);
            DataTable AccountImages = new DataTable();
            // FeatureID 2 selects files attached to this account by its ID. AccountID 0 simply
            // matches no account rows.
            string sqldata = "select * from COM_Files WITH(NOLOCK) where FeatureID=2 AND FeaturePK=" + AccountID + "" ?? "";
            DataSet ds2 = GetDataSet(sqldata, "ProductImageCheck");
            if (ds2 != null && ds2.Tables.Count > 0 && ds2.Tables[0].Rows.Count > 0)
            {
                AccountImages = ds2.Tables[0];
                for (int j = 0; j < AccountImages.Rows.Count; j++)
                {
                    // Each file row becomes its own dictionary mapping every column name to its
                    // string value, and DBNull becomes an empty string.
                    quickaddaccount = new Dictionary<string, string>();
                    for (int c = 0; c < AccountImages.Columns.Count; c++)
                    {
                        quickaddaccount.Add(AccountImages.Columns[c].ColumnName, AccountImages.Rows[j][AccountImages.Columns[c].ColumnName].ToString());
                    }
                    l2.Add(quickaddaccount);
                }
            }
            // l2 is added even when empty, so the response always has two inner lists.
            l.Add(l1);
            l.Add(l2);
            return Request.CreateResponse(HttpStatusCode.OK, l);
        }
        #endregion
        #region "Product Catalog"
        /// <summary>
        /// Lists non-group products, optionally narrowed by a text search, each with the code of
        /// its parent group. The result is one flat dictionary per product with the keys GroupID,
        /// GroupName, ItemID, ItemCode, ItemName, TypeID, ItemType and StatusID.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage ProductCatalog(int CompanyIndex, string Title, int FeatureActionID, string UserName, string pass, int AccMonth, string SearchColName, string Where,
                                                                             int UserID, int RoleID, int LanguageID)
        {
            var list = new List<Dictionary<string, string>>();
            // These strings arrive quoted and escaped like the JSON in the other endpoints.
            // UserName must be unescaped before it is used as the decryption key below.
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim('"');
            pass = pass.Replace("\\\"", "\"");
            pass = pass.Trim('"');
            Title = Title.Replace("\\\"", "\"");
            Title = Title.Trim('"');
            SearchColName = SearchColName.Replace("\\\"", "\"");
            SearchColName = SearchColName.Trim('"');

            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            Dictionary<string, string> obj;

            // The password is decrypted with the user name and passed to SetSessionManager
            // together with the company.
            var djdec = Util.DecryptString(pass, UserName);
            SetSessionManager(CompanyIndex, UserName, djdec);
            // AccMonth and RoleID are assigned after SetSessionManager, so these request values
            // are what remain in the session.
            SessionManager.AccountingFromMonth = AccMonth;
            SessionManager.RoleID = RoleID;
            string sqldata = "";
            // ProductID is aliased to NodeID so parent lookups can match ParentID against it. Type
            // names are read from language resources with LanguageID 1, not the session language.
            sqldata = @"select distinct  A.lft,A.ProductCode,A.ProductName,PT.ResourceData as ProductType,X.ptAlpha1,A.Packing,A.StatusID,A.Depth,A.IsGroup,A.ParentID,A.ProductID as NodeID ,A.ProductTypeID as TypeID 
                        FROM INV_Product A WITH(NOLOCK) 
                        LEFT JOIN INV_ProductExtended X with(nolock) ON A.ProductID=X.ProductID   
                        JOIN INV_ProductTypes PP WITH(NOLOCK) ON A.ProductTypeID=PP.ProductTypeID                
                        JOIN COM_LanguageResources PT WITH(NOLOCK) ON PT.ResourceID=PP.ResourceID AND PT.LanguageID=1  
                       ";
            // "-1" means no extra clause. Any other text is inserted verbatim after the joins and
            // before the WHERE, so it must be a fragment that fits at that point.
            if (Where != "-1")
            {
                sqldata += Where;
            }
            // Ordering by lft returns products in tree order, and lft > 0 excludes rows without a
            // positive tree position.
            sqldata += " where a.lft>0 order by  A.lft ";
            DataTable result_prd = new ReportLayout().GetDataTable(sqldata);
            if (result_prd != null && result_prd.Rows.Count > 0)
            {
                DataTable result1 = new DataTable();
                DataTable result2 = new DataTable();
                result2.Columns.Add("GroupID");
                result2.Columns.Add("GroupName");
                result2.Columns.Add("ItemID");
                result2.Columns.Add("ItemCode");
                result2.Columns.Add("ItemName");
                result2.Columns.Add("TypeID");
                result2.Columns.Add("ItemType");
                result2.Columns.Add("StatusID");

                string strSearch = "";
                // "-1" disables the search. Otherwise the text is matched in memory against code
                // or name with DataTable.Select LIKE, with single quotes doubled. For example,
                // ab'c becomes %ab''c%.
                if (SearchColName != "-1" && result_prd.Rows.Count > 0)
                {
                    SearchColName = ("%" + SearchColName.Replace("'", "''") + "%");
                    strSearch = "ProductCode like '" + SearchColName + "' or ProductName like '" + SearchColName + "'";
                    DataRow[] rows = result_prd.Select(strSearch);
                    // When nothing matches, result1 stays an empty table, the loop below does
                    // nothing and an empty list is returned.
                    if (rows.Count() > 0)
                    {
                        result1 = rows.CopyToDataTable();
                    }
                }
                else
                {
                    result1 = result_prd.Copy();
                }
                for (int i = 0; i < result1.Rows.Count; i++)
                {
                    // IsGroup must be non-null text that Convert.ToBoolean accepts, such as "True"
                    // or "False". Group rows are only used as parents and are not emitted.
                    if (Convert.ToBoolean(result1.Rows[i]["IsGroup"].ToString()) == false)
                    {
                        DataRow dr = result2.NewRow();
                        dr["GroupID"] = result1.Rows[i]["ParentID"].ToString();
                        // The parent is looked up in the full result_prd, not the filtered
                        // result1, so a product still gets its group even when the search excluded
                        // the group row. If no parent row exists, GroupName stays unset and
                        // serialises as an empty string.
                        DataRow[] row = result_prd.Select("NodeID=" + result1.Rows[i]["ParentID"].ToString() + "");
                        if (row != null && row.Length> 0  && row[0]["ProductCode"] != null && row[0]["ProductCode"] != DBNull.Value)
                        {
                            // GroupName carries the parent's ProductCode, not its ProductName.
                            dr["GroupName"] = Convert.ToString(row[0]["ProductCode"]);
                        }
                        dr["ItemID"] = result1.Rows[i]["NodeID"].ToString();
                        dr["ItemCode"] = Convert.ToString(result1.Rows[i]["ProductCode"]); ;
                        dr["ItemName"] = Convert.ToString(result1.Rows[i]["ProductName"]);
                        dr["TypeID"] = result1.Rows[i]["TypeID"].ToString();
                        if (result1.Columns.Contains("ProductType"))
                        {
                            dr["ItemType"] = result1.Rows[i]["ProductType"].ToString();
                        }
                        else
                        {
                            dr["ItemType"] = "";
                        }
                        dr["StatusID"] = result1.Rows[i]["StatusID"].ToString();
                        result2.Rows.Add(dr);
                    }
                }
                // Each output row becomes a dictionary keyed by the result2 column names in the
                // order they were added.
                obj = new Dictionary<string, string>();
                for (int b = 0; b < result2.Rows.Count; b++)
                {
                    obj = new Dictionary<string, string>();
                    for (int c = 0; c < result2.Columns.Count; c++)
                    {
                        obj.Add(result2.Columns[c].ToString(), result2.Rows[b][c].ToString());
                    }
                    list.Add(obj);

                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, list);
        }
        /// <summary>
        /// Returns image file rows for one product, or for every product when PrdID is 0 or
        /// negative. Each row also carries the shared base URL used to build its path.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetProductImages(int CompanyIndex, int PrdID, int UserID, int RoleID, int LanguageID)
        {
            var list = new List<Dictionary<string, string>>();
            SessionManager.UserID = UserID;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.RoleID = RoleID;
            Dictionary<string, string> obj;
            string sqldata = "";
            // Reads the 'webfileurl' global preference, which gives the base location where the
            // client finds stored files.
            sqldata = @"select Value from dbo.ADM_GlobalPreferences with(nolock)
                                        where name in ('webfileurl') order by Name";
            DataSet ds1 = GetDataSet(sqldata);
            string siurl = "";
            // A table carrying an ErrorMessage column signals a failed query and leaves siurl
            // empty. Otherwise at least one row is required, because Rows[0] is read directly.
            if (ds1 != null && ds1.Tables.Count > 0 && !ds1.Tables[0].Columns.Contains("ErrorMessage"))
            {
                siurl = Convert.ToString(ds1.Tables[0].Rows[0]["Value"]);
            }
            sqldata = "";
            if (PrdID > 0)
            {
                // FeatureID 3 selects files attached to products, and FeaturePK restricts them to
                // the requested product.
                sqldata = "select FileID,ActualFileName,GUID,FileExtension,IsDefaultImage,FeaturePK from COM_Files WITH(NOLOCK) where FeatureID=3 AND FeaturePK=" + PrdID + "" ?? "";
            }
            else
            {
                sqldata = "select FileID,ActualFileName,GUID,FileExtension,IsDefaultImage,FeaturePK from COM_Files WITH(NOLOCK) where FeatureID=3";
            }
            DataTable result_img = new ReportLayout().GetDataTable(sqldata);
            if (result_img != null && result_img.Rows.Count > 0)
            {
                DataTable result1 = new DataTable();
                DataTable result2 = new DataTable();
                result2.Columns.Add("FileID");
                result2.Columns.Add("ActualFileName");
                result2.Columns.Add("GUID");
                result2.Columns.Add("FileExtension");
                result2.Columns.Add("FilePath");
                result2.Columns.Add("IsDefault");
                result2.Columns.Add("FeaturePK");
                result1 = result_img.Copy();
                for (int i = 0; i < result1.Rows.Count; i++)
                {
                    DataRow dr = result2.NewRow();
                    dr["FileID"] = result1.Rows[i]["FileID"].ToString();
                    dr["ActualFileName"] = Convert.ToString(result1.Rows[i]["ActualFileName"]); ;
                    dr["GUID"] = Convert.ToString(result1.Rows[i]["GUID"]);
                    // The extension is normalised to include a dot. For example, "jpg" becomes
                    // ".jpg" while ".png" is kept, and any value already containing a dot
                    // anywhere, such as "tar.gz", is kept unchanged.
                    dr["FileExtension"] = Convert.ToString(result1.Rows[i]["FileExtension"]).Contains('.') ? Convert.ToString(result1.Rows[i]["FileExtension"]) : "." + Convert.ToString(result1.Rows[i]["FileExtension"]);
                    // Every row gets the same base URL. The client combines it with GUID and
                    // FileExtension, and IsDefaultImage is renamed IsDefault in the output.
                    dr["FilePath"] = siurl;
                    dr["IsDefault"] = result1.Rows[i]["IsDefaultImage"].ToString();
                    dr["FeaturePK"] = result1.Rows[i]["FeaturePK"].ToString();
                    result2.Rows.Add(dr);
                }
                obj = new Dictionary<string, string>();
                for (int b = 0; b < result2.Rows.Count; b++)
                {
                    obj = new Dictionary<string, string>();
                    for (int c = 0; c < result2.Columns.Count; c++)
                    {
                        obj.Add(result2.Columns[c].ToString(), result2.Rows[b][c].ToString());
                    }
                    list.Add(obj);
                }
            }
            return Request.CreateResponse(HttpStatusCode.OK, list);
        }
        #endregion
        #region "Quick Add Product"
        /// <summary>
        /// Creates or updates a product from posted field values through QuickAddProductViewModel,
        /// then reports the save outcome. The response is [[{"msg": DisplayMessage, "type":
        /// RetValue}]].
        /// </summary>
        [HttpGet]
        public HttpResponseMessage QuickSaveProduct(string Userarray, string QuickAddFieldsDataJson, string AttachmentXml)
        {
            var l = new List<List<Dictionary<string, string>>>();
            var l1 = new List<Dictionary<string, string>>();
            Dictionary<string, string> quickaddaccount = new Dictionary<string, string>();
            Userarray = Userarray.Replace("\\\"", "\"");
            Userarray = Userarray.Trim('"');
            QuickAddFieldsDataJson = QuickAddFieldsDataJson.Replace("\\\"", "\"");
            QuickAddFieldsDataJson = QuickAddFieldsDataJson.Trim('"');

            Dictionary<string, string> UserInfoList = new Dictionary<string, string>();

            UserInfoList = JsonConvert.DeserializeObject<Dictionary<string, string>>(Userarray);
            // QuickAddFieldsDataJson must be a flat JSON object that maps DBColumnID text to
            // string values, escaped and quoted like Userarray.
            Dictionary<string, string> QuickAddFieldsData = JsonConvert.DeserializeObject<Dictionary<string, string>>(QuickAddFieldsDataJson);
            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(UserInfoList["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(UserInfoList["UserID"]);
            SessionManager.UserName = UserInfoList["UserName"];
            SessionManager.RoleID = Convert.ToInt32(UserInfoList["RoleID"]);
            SessionManager.LanguageID = Convert.ToInt32(UserInfoList["LangID"]);
            SessionManager.LanguageCode = "en-US";
            SessionManager.CompanyName = Convert.ToString(UserInfoList["CompanyName"]);
            SessionManager.CompanyGUID = Convert.ToString(UserInfoList["CompanyGUID"]);
            int ProductID = Convert.ToInt32(UserInfoList["ProductID"]);
            int quickProductID = Convert.ToInt32(UserInfoList["ProductID"]);
            int GroupID = Convert.ToInt32(UserInfoList["GroupID"]);
            int ControlType = Convert.ToInt32(UserInfoList["ControlType"]);
            int FeatureActionID = Convert.ToInt32(UserInfoList["FeatureActionID"]);
            string GUID = UserInfoList["GUID"];
            FillSessionMangerPreferences();
            // LocID and DivID only replace the session values when positive. Because this follows
            // FillSessionMangerPreferences, a positive posted value takes precedence over what
            // that call left.
            if (Convert.ToInt32(UserInfoList["LocID"]) > 0)
            {
                SessionManager.LocationID = Convert.ToInt32(UserInfoList["LocID"]);
            }
            if (Convert.ToInt32(UserInfoList["DivID"]) > 0)
            {
                SessionManager.DivisionID = Convert.ToInt32(UserInfoList["DivID"]);
            }

            // A positive ProductID opens the view model in "Quick Edit" mode with the group. Zero
            // opens "Quick Add" with 0 in the last group argument.
            QuickAddProductViewModel obj = new QuickAddProductViewModel(ProductID, GroupID, ProductID > 0 ? "Quick Edit" : "Quick Add", ProductID > 0 ? GroupID : 0, false);
            // A field is overwritten only when it is visible and its DBColumnID is a key in the
            // posted data; otherwise it keeps the value the view model loaded. As in the account
            // screen, only the first matching type test applies.
            for (int i = 0; i < obj.ScreenObject.QuickAddFields.Count; i++)
            {
                if (obj.ScreenObject.QuickAddFields[i] is PactCodeData)
                {
                    PactCodeData codedata = (PactCodeData)obj.ScreenObject.QuickAddFields[i];
                    if (codedata.Visible)
                    {
                        if (QuickAddFieldsData.ContainsKey(codedata.DBColumnID.ToString()))
                        {
                            codedata.Text = QuickAddFieldsData[codedata.DBColumnID.ToString()];
                        }
                    }
                }
                else if (obj.ScreenObject.QuickAddFields[i] is PactTextBoxData)
                {
                    PactTextBoxData textdata = (PactTextBoxData)obj.ScreenObject.QuickAddFields[i];
                    if (textdata.Visible)
                    {
                        if (QuickAddFieldsData.ContainsKey(textdata.DBColumnID.ToString()))
                        {
                            textdata.Text = QuickAddFieldsData[textdata.DBColumnID.ToString()];
                        }
                    }
                }
                else if (obj.ScreenObject.QuickAddFields[i] is PactExtraFieldDateData)
                {
                    PactExtraFieldDateData chckdata = (PactExtraFieldDateData)obj.ScreenObject.QuickAddFields[i];
                    if (chckdata.Visible)
                    {
                        if (QuickAddFieldsData.ContainsKey(chckdata.DBColumnID.ToString()))
                        {
                            // The posted date is parsed with the server culture. A value that
                            // formats to the placeholder day compared here is treated as blank and
                            // leaves the field's date untouched.
                            if (Convert.ToDateTime(QuickAddFieldsData[chckdata.DBColumnID.ToString()]).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) != "01/01/1900")
                            {
                                chckdata.Date = Convert.ToDateTime(QuickAddFieldsData[chckdata.DBColumnID.ToString()]);
                            }
                        }
                    }
                }
                else if (obj.ScreenObject.QuickAddFields[i] is PactListBoxData)
                {
                    PactListBoxData listdata = (PactListBoxData)obj.ScreenObject.QuickAddFields[i];
                    if (listdata.Visible)
                    {
                        if (QuickAddFieldsData.ContainsKey(listdata.DBColumnID.ToString()))
                        {
                            // An empty string leaves the selection unchanged. Any other value must
                            // be integer text, or Convert.ToInt64 throws.
                            if (!string.IsNullOrEmpty(QuickAddFieldsData[listdata.DBColumnID.ToString()]))
                            {
                                listdata.SelectedValue = Convert.ToInt64(QuickAddFieldsData[listdata.DBColumnID.ToString()]);
                            }
                        }
                    }
                }
                else if (obj.ScreenObject.QuickAddFields[i] is PactCodeNameListBoxData)  
                {
                    PactCodeNameListBoxData listdata = (PactCodeNameListBoxData)obj.ScreenObject.QuickAddFields[i];
                    if (listdata.Visible)
                    {
                        if (QuickAddFieldsData.ContainsKey(listdata.DBColumnID.ToString()))
                        {
                            if (!string.IsNullOrEmpty(QuickAddFieldsData[listdata.DBColumnID.ToString()]))
                            {
                                listdata.SelectedValue = Convert.ToInt64(QuickAddFieldsData[listdata.DBColumnID.ToString()]);
                            }
                        }
                    }
                }
                else if (obj.ScreenObject.QuickAddFields[i] is PactSelectionBoxData)  
                {
                    PactSelectionBoxData selectiondata = (PactSelectionBoxData)obj.ScreenObject.QuickAddFields[i];
                    if (selectiondata.Visible)
                    {
                        if (QuickAddFieldsData.ContainsKey(selectiondata.DBColumnID.ToString()))
                        {
                            selectiondata.Text = QuickAddFieldsData[selectiondata.DBColumnID.ToString()];
                        }
                    }
                }
                else if (obj.ScreenObject.QuickAddFields[i] is PactDateTimeData)
                {
                    PactDateTimeData datedata = (PactDateTimeData)obj.ScreenObject.QuickAddFields[i];
                    if (datedata.Visible)
                    {
                        if (QuickAddFieldsData.ContainsKey(datedata.DBColumnID.ToString()))
                        {
                            datedata.Text = QuickAddFieldsData[datedata.DBColumnID.ToString()];
                        }
                    }
                }
                else if (obj.ScreenObject.QuickAddFields[i] is PactComboBoxData)
                {
                    PactComboBoxData datedata = (PactComboBoxData)obj.ScreenObject.QuickAddFields[i];
                    if (datedata.Visible)
                    {
                        if (QuickAddFieldsData.ContainsKey(datedata.DBColumnID.ToString()))
                        {
                            // Combo boxes take the posted string as their selected value without
                            // conversion.
                            datedata.SelectedValue = QuickAddFieldsData[datedata.DBColumnID.ToString()];
                        }
                    }
                }
            }
            // For an edit, the product ID and the GUID from Userarray are stamped on the product
            // after the fields are filled and before saving.
            if (ProductID > 0)
            {
                obj.objProduct.ProductID = ProductID;
                obj.objProduct.GUID = GUID;
            }
            // Attachments are optional, and after unescaping, "-1" also means none.
            if (!string.IsNullOrEmpty(AttachmentXml))
            {
                AttachmentXml = AttachmentXml.Replace("\\\"", "\"");
                AttachmentXml = AttachmentXml.Trim('"');
                if (AttachmentXml.ToString() != "-1")
                {
                    obj.objProduct.AttachmetsXML = AttachmentXml;
                }
            }
            // The save reports its result through DisplayMessage and RetValue, which are read
            // immediately afterwards.
            obj.onSaveProduct("Save");
            l = new List<List<Dictionary<string, string>>>();
            
            quickaddaccount.Add("msg", obj.DisplayMessage);
            quickaddaccount.Add("type", obj.RetValue.ToString());
            l1.Add(quickaddaccount);
            l.Add(l1);
          
            // The status is 201 Created whatever RetValue holds, so callers must inspect "type" to
            // learn the outcome.
            return Request.CreateResponse(HttpStatusCode.Created, l);
        }
        #endregion
    }
}
