/*
 * Serves Web API endpoints that read inventory, account and cost-centre data from SQL and return
 * it as JSON-ready lists, tables or plain message strings. Every action first copies its caller,
 * company, role and language arguments into the static SessionManager properties, and the
 * ReportLayout or General helpers then run the query against that company. ProductCatalogByStock
 * builds a stock-on-hand query, filters the rows in memory and turns them into per-item
 * dictionaries. The unit and barcode lookups share one T-SQL IF/ELSE shape. The remaining actions
 * pass their raw table or DataSet straight to the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Data;
using System.Net.Http;
using System.Data.SqlClient;
using System.Collections;
using MelnoTor._0.Models;
using PACT.MODEL;
using PACT.COMMON;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Security;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
          #region Inventory Product Catalog
         /// <summary>
         /// Lists non-group products whose summed stock movement up to today is positive,
         /// optionally narrowed by a code or name search. Each item is returned as a dictionary
         /// with nine string keys, including its parent group's code.
         /// </summary>
         [HttpGet]
         public HttpResponseMessage ProductCatalogByStock(int CompanyIndex, string Title, int FeatureActionID, string UserName, string pass, int AccMonth, string SearchColName, string Where, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            // Arguments may arrive JSON-quoted, so an escaped quote is first turned into a plain
            // quote and the outer quotes are then trimmed. For example, \"ABC\" becomes "ABC" and
            // then ABC.
            UserName = UserName.Replace("\\\"", "\"");
            UserName = UserName.Trim('"');
            pass = pass.Replace("\\\"", "\"");
            pass = pass.Trim('"');
            Title = Title.Replace("\\\"", "\"");
            Title = Title.Trim('"');
            SearchColName = SearchColName.Replace("\\\"", "\"");
            SearchColName = SearchColName.Trim('"');
            // These are static properties read by the data helpers, so they must be set before any
            // query runs, and they are shared by every request.
            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.RoleID = RoleID;
            SessionManager.LanguageID = LanguageID;
            SessionManager.CompanyIndex = CompanyIndex;
            Dictionary<string, string> _tmpResult;
            // The password is decrypted with the user name as the second argument, so the user
            // name has to be unquoted before this call.
            string pas = PACT.COMMON.Util.DecryptString(pass, UserName);
            SetSessionManager(CompanyIndex, UserName, pas);
            SessionManager.AccountingFromMonth = AccMonth;
            SessionManager.RoleID = RoleID;
            string qry = "";
            // Quantity is the sum of UOMConvertedQty times VoucherType. Receipts of 10 and 5 (type
            // 1) and an issue of 3 (type -1) give 12. The product type name is always read for
            // LanguageID 1, whatever LanguageID was passed.
            qry = "Select A.lft,MAX(A.ProductCode) ProductCode,MAX(A.ProductName) ProductName,PT.ResourceData as ProductType,A.Packing,A.StatusID,A.Depth,A.IsGroup,A.ParentID,A.ProductID as NodeID ,A.ProductTypeID as TypeID\r\n                        ,ISNULL(SUM(D.UOMConvertedQty*D.VoucherType),0) Quantity\r\n                         FROM INV_DocDetails D WITH(NOLOCK)\r\n                         INNER JOIN INV_Product A WITH(NOLOCK) ON A.ProductID=D.ProductID\r\n                         JOIN INV_ProductTypes PP WITH(NOLOCK) ON A.ProductTypeID=PP.ProductTypeID \r\n                         JOIN COM_LanguageResources PT WITH(NOLOCK) ON PT.ResourceID=PP.ResourceID AND PT.LanguageID=1 \r\n                       ";
            // The value -1 means no extra clause. The text that follows starts with "and", so any
            // Where text must end in a condition it can extend. With no Where text, it extends the
            // ON condition of the last join.
            if (Where != "-1")
            {
                qry += Where;
            }
            // Only documents dated up to today are counted. Today's date is written as day,
            // abbreviated month and year in the current culture. Rows with the listed status and
            // product type values are left out, and so are quantity-ignored rows and voucher types
            // other than 1 and -1.
            qry += "  and D.ProductID = A.ProductID AND D.IsQtyIgnored = 0 AND(D.VoucherType = 1 OR D.VoucherType = -1) AND CONVERT(DATETIME,D.DocDate)<=CONVERT(DATETIME,'" + DateTime.Now.Date.ToString("dd/MMM/yyyy") + "') AND D.StatusID <> 376 and D.StatusID <> 372 AND A.ProductTypeId <> 6 AND A.ProductTypeId != 10 ";
            // The HAVING clause removes products with a zero or negative balance, so a product
            // whose issues equal its receipts does not appear.
            qry += "  group by A.ProductID,PT.ResourceData,A.Packing,A.StatusID,A.Depth,A.IsGroup,A.ParentID,A.ProductTypeID,A.lft" +
                 " having ISNULL(SUM(D.UOMConvertedQty*D.VoucherType),0)>0" +
                " "
                +
                    " order by A.ProductID";
            // If no rows come back, the list stays empty and the response is still 200 with an
            // empty array.
            DataTable dt = new PACT.MODEL.ReportLayout().GetDataTable(qry);
            if (dt != null && dt.Rows.Count > 0)
            {
                // FinalData holds the rows that pass the search. If the search matches nothing,
                // FinalData stays a table with no columns or rows, and the loop below adds
                // nothing.
                DataTable FinalData = new DataTable();
                DataTable FinalDataTable = new DataTable();
                FinalDataTable.Columns.Add("GroupID");
                FinalDataTable.Columns.Add("GroupName");
                FinalDataTable.Columns.Add("ItemID");
                FinalDataTable.Columns.Add("ItemCode");
                FinalDataTable.Columns.Add("ItemName");
                FinalDataTable.Columns.Add("TypeID");
                FinalDataTable.Columns.Add("ItemType");
                FinalDataTable.Columns.Add("StatusID");
                FinalDataTable.Columns.Add("Quantity");
                DataRow drNew;
                DataRow[] drGroup;
                string search = "";
                // The search runs on the in-memory table through DataTable.Select, not in SQL, so
                // it only sees products that already have positive stock.
                if (SearchColName != "-1" && dt.Rows.Count>0)
                {
                    // Single quotes are doubled because Select parses the filter as an expression.
                    // The % wildcards on both sides make it a contains-match on code or name.
                    SearchColName = "%" + SearchColName.Replace("'", "''") + "%";
                    search = "ProductCode like '" + SearchColName + "' or ProductName like '" + SearchColName + "'";
                    DataRow[] drSerch = dt.Select(search);
                    if (Enumerable.Count(drSerch) > 0)
                    {
                        FinalData = drSerch.CopyToDataTable();
                    }
                    
                }
                else
                {
                    FinalData = dt.Copy();
                }

                for (int i = 0; i < FinalData.Rows.Count; i++)
                {
                    // Group rows are skipped as output items but stay in dt so their code can be
                    // looked up as a parent.
                    if (!Convert.ToBoolean(FinalData.Rows[i]["IsGroup"].ToString()))
                    {
                        drNew = FinalDataTable.NewRow();
                        drNew["GroupID"] = FinalData.Rows[i]["ParentID"].ToString();
                        // The parent is searched for in the full unfiltered result, so a group is
                        // found only if it has stock rows of its own. Otherwise GroupName keeps
                        // its default, which becomes an empty string in the output.
                        drGroup = dt.Select("NodeID=" + FinalData.Rows[i]["ParentID"].ToString());
                        if (drGroup != null && drGroup.Length > 0 && drGroup[0]["ProductCode"] != null && drGroup[0]["ProductCode"] != DBNull.Value)
                        {
                            drNew["GroupName"] = Convert.ToString(drGroup[0]["ProductCode"]);
                        }
                        drNew["ItemID"] = FinalData.Rows[i]["NodeID"].ToString();
                        drNew["ItemCode"] = Convert.ToString(FinalData.Rows[i]["ProductCode"]);
                        drNew["ItemName"] = Convert.ToString(FinalData.Rows[i]["ProductName"]);
                        drNew["TypeID"] = FinalData.Rows[i]["TypeID"].ToString();

                        if (FinalData.Columns.Contains("ProductType"))
                        {
                            drNew["ItemType"] = FinalData.Rows[i]["ProductType"].ToString();
                        }
                        else
                        {
                            drNew["ItemType"] = "";
                        }
                        drNew["StatusID"] = FinalData.Rows[i]["StatusID"].ToString();
                        drNew["Quantity"] = FinalData.Rows[i]["Quantity"].ToString();
                        FinalDataTable.Rows.Add(drNew);
                    }
                }
                // Each row becomes its own dictionary keyed by the nine column names, with every
                // value turned into a string.
                _tmpResult = new Dictionary<string, string>();
                for (int i = 0; i < FinalDataTable.Rows.Count; i++)
                {
                    _tmpResult = new Dictionary<string, string>();
                    for (int j = 0; j < FinalDataTable.Columns.Count; j++)
                    {
                                _tmpResult.Add(FinalDataTable.Columns[j].ToString(), FinalDataTable.Rows[i][j].ToString());
                    }

                    result.Add(_tmpResult);
                }

            }
            return Request.CreateResponse(System.Net.HttpStatusCode.OK, result);
        }
         #endregion
          #region Inventory Common Functions
         /// <summary>
         /// Returns the units of a product with their barcodes, each row shaped with fixed keys.
         /// The product's code and name are copied onto every unit row.
         /// </summary>
         [HttpGet]
         public HttpResponseMessage GetInvProductDetails(int CompanyIndex, int CostCenterID, int ProductID, int UserID, int RoleID, int LanguageID)
         {
             List<Dictionary<string, string>> _temp = new List<Dictionary<string, string>>();
             List<List<Dictionary<string, string>>> _final = new List<List<Dictionary<string, string>>>();
             Dictionary<string, string> _tempRow = new Dictionary<string, string>();
             string ProductCode = "";
             string ProductName = "";
             PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
             PACT.COMMON.SessionManager.UserID = UserID;
             PACT.COMMON.SessionManager.RoleID = RoleID;
             PACT.COMMON.SessionManager.LanguageID = LanguageID;
             string query = "";
             // When the product has any COM_UOM rows, only its product-wise units are selected, in
             // UnitID order. The LEFT JOIN keeps units that have no barcode, and their Barcode
             // columns come back null.
             query = @"   IF((SELECT ISNULL(COUNT(*),0) FROM [COM_UOM] WITH(NOLOCK) WHERE PRODUCTID=" + ProductID + @")>0)     
                           SELECT U.*,B.Barcode,B.Barcode_Key FROM COM_UOM U WITH(NOLOCK)   
                           LEFT JOIN INV_PRODUCTBARCODE B WITH(NOLOCK) ON B.UNITID=U.UomID WHERE U.PRODUCTID=" + ProductID + @" AND U.ISPRODUCTWISE=1  
                           ORDER BY U.UnitID  
                          else  
                           SELECT U.*,B.Barcode,B.Barcode_Key FROM COM_UOM U WITH(NOLOCK) LEFT JOIN INV_PRODUCTBARCODE B WITH(NOLOCK) ON B.UNITID=U.UomID WHERE U.PRODUCTID=" + ProductID + @"  ";
             PACT.COMMON.Logger.DebugLog("GetInvProductDetails", query, "");
             DataTable dt = new PACT.MODEL.ReportLayout().GetDataTable(query);
             // With no unit rows, the action returns null instead of a response message.
             if (dt != null && dt.Rows.Count > 0)
             {
                 query = "";
                 // The code and name are read once per call and then reused on every unit row.
                 query = "Select ProductCode,ProductName from INV_Product where ProductID=" + ProductID + "" ?? "";
                 PACT.COMMON.Logger.DebugLog("GetInvProductDetails", query, "");
                 DataTable dt1 = new PACT.MODEL.ReportLayout().GetDataTable(query);
                 if (dt1 != null && dt1.Rows.Count > 0)
                 {
                     ProductCode = dt1.Rows[0]["ProductCode"].ToString();
                     ProductName = dt1.Rows[0]["ProductName"].ToString();
                 }
                 for (int i = 0; i < dt.Rows.Count; i++)
                 {
                     _tempRow = new Dictionary<string, string>();
                     // These seven keys are filled the same way on every row. VenderID is always
                     // "0", and the account and field keys are always empty.
                     _tempRow.Add("CostCenterID", CostCenterID.ToString());
                     _tempRow.Add("Code", ProductCode.ToString());
                     _tempRow.Add("Name", ProductName.ToString());
                     _tempRow.Add("VenderID", "0");
                     _tempRow.Add("AccountCode", "");
                     _tempRow.Add("AccountName", "");
                     _tempRow.Add("FieldName", "");
                     // Column names are matched without regard to case and renamed, so productid
                     // becomes NODEID, uomid becomes UnitID, unitid becomes UnitName, barcode
                     // becomes ECode and barcode_key becomes barcodeid. Any other column from U.*
                     // is dropped.
                     for (int j = 0; j < dt.Columns.Count; j++)
                     {
                         if (dt.Columns[j].ColumnName.ToLower().ToString() == "productid")
                         {
                             _tempRow.Add("NODEID", dt.Rows[i]["productid"].ToString());
                         }
                         else if (dt.Columns[j].ColumnName.ToLower().ToString() == "uomid")
                         {
                             _tempRow.Add("UnitID", dt.Rows[i]["uomid"].ToString());
                         }
                         else if (dt.Columns[j].ColumnName.ToLower().ToString() == "unitid")
                         {
                             _tempRow.Add("UnitName", dt.Rows[i]["unitid"].ToString());
                         }
                         else if (dt.Columns[j].ColumnName.ToLower().ToString() == "barcode")
                         {
                             _tempRow.Add("ECode", dt.Rows[i]["barcode"].ToString());
                         }
                         else if (dt.Columns[j].ColumnName.ToLower().ToString() == "barcode_key")
                         {
                             _tempRow.Add("barcodeid", dt.Rows[i]["barcode_key"].ToString());
                         }
                         
                     }
                     _temp.Add(_tempRow);
                 }
             }
             else
             {
                 return null;
             }
             // The unit list is wrapped in an outer list, so the JSON is an array holding one
             // array.
             _final.Add(_temp);
             return Request.CreateResponse(System.Net.HttpStatusCode.OK, _final);
         }
         /// <summary>
         /// Runs the same unit and barcode query and returns the raw table. Both outcomes answer
         /// with status 200, so clients tell a result from "No Products Found" by the shape of the
         /// body.
         /// </summary>
         [HttpGet]
         public HttpResponseMessage GetInvBarCodeProductDetails(int CompanyIndex, int ProductID, int UserID, int RoleID, int LanguageID)
         {
             List<Dictionary<string, string>> _temp = new List<Dictionary<string, string>>();
             List<List<Dictionary<string, string>>> _final = new List<List<Dictionary<string, string>>>();
             Dictionary<string, string> _tempRow = new Dictionary<string, string>();
             PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
             PACT.COMMON.SessionManager.UserID = UserID;
             PACT.COMMON.SessionManager.RoleID = RoleID;
             PACT.COMMON.SessionManager.LanguageID = LanguageID;
             ArrayList param = new ArrayList();
             string query = "";
             query = @"   IF((SELECT ISNULL(COUNT(*),0) FROM [COM_UOM] WITH(NOLOCK) WHERE PRODUCTID=" + ProductID + @")>0)     
                           SELECT U.*,B.Barcode,B.Barcode_Key FROM COM_UOM U WITH(NOLOCK)   
                           LEFT JOIN INV_PRODUCTBARCODE B WITH(NOLOCK) ON B.UNITID=U.UomID WHERE U.PRODUCTID=" + ProductID + @" AND U.ISPRODUCTWISE=1  
                           ORDER BY U.UnitID  
                          else  
                           SELECT U.*,B.Barcode,B.Barcode_Key FROM COM_UOM U WITH(NOLOCK) LEFT JOIN INV_PRODUCTBARCODE B WITH(NOLOCK) ON B.UNITID=U.UomID WHERE U.PRODUCTID=" + ProductID + @" ";
             PACT.COMMON.Logger.DebugLog("GetInvBarCodeProductDetails", query, "");
             DataTable dt = new PACT.MODEL.ReportLayout().GetDataTable(query);
             if (dt != null && dt.Rows.Count > 0)
             {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, dt);
             }
             else
             {
                 return Request.CreateResponse(System.Net.HttpStatusCode.OK, "No Products Found");
             }
         }

         /// <summary>
         /// Returns the single UOMID column from the product row, or the message "No UOM Found"
         /// with status 200 when the product is not found.
         /// </summary>
         [HttpGet]
         public HttpResponseMessage GetDefUOMForProduct(int CompanyIndex, int ProductID, int UserID, int RoleID, int LanguageID)
         {
             List<Dictionary<string, string>> _temp = new List<Dictionary<string, string>>();
             List<List<Dictionary<string, string>>> _final = new List<List<Dictionary<string, string>>>();
             Dictionary<string, string> _tempRow = new Dictionary<string, string>();
             PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
             PACT.COMMON.SessionManager.UserID = UserID;
             PACT.COMMON.SessionManager.RoleID = RoleID;
             PACT.COMMON.SessionManager.LanguageID = LanguageID;
             string query = "";
             query = " SELECT UOMID from INV_Product  WITH(NOLOCK)   WHERE ProductID =" + ProductID + " ";
             PACT.COMMON.Logger.DebugLog("GetDefUOMForProduct", query, "");
             DataTable dt = new PACT.MODEL.ReportLayout().GetDataTable(query);
             if (dt != null && dt.Rows.Count > 0)
             {
                 return Request.CreateResponse(System.Net.HttpStatusCode.OK, dt);
             }
             else
             {
                 return Request.CreateResponse(System.Net.HttpStatusCode.OK, "No UOM Found");
             }
         }
         /// <summary>
         /// Takes a JSON object of string values in Invarray and returns the first barcode row for
         /// each product id in its comma-separated ProductID value.
         /// </summary>
         [HttpPost]
         public HttpResponseMessage GetAllInvBarCodeProductDetails([FromBody] clsGetInvBarCodeProductDetails Referencearray)
         {
             List<List<Dictionary<string, string>>> _final = new List<List<Dictionary<string, string>>>();
             try
             {
                 string paramArray = Referencearray.Invarray;
                 // The keys CompanyID, UserID, RoleID, LangID and ProductID must all be present. A
                 // missing key throws inside the try block, and the result is then an empty array.
                 Dictionary<string, string> _tempvalues = JsonConvert.DeserializeObject<Dictionary<string, string>>(paramArray);
                 PACT.COMMON.Logger.DebugLog("GetAllInvBarCodeProductDetails", "GetAllInvBarCodeProductDetails", "start");
                 List<Dictionary<string, string>> _temp = new List<Dictionary<string, string>>();
                 Dictionary<string, string> _tempRow = new Dictionary<string, string>();
                 List<Dictionary<string, string>> _subArray = new List<Dictionary<string, string>>();
                 List<List<Dictionary<string, string>>> _tempOutput = new List<List<Dictionary<string, string>>>();
                 PACT.COMMON.SessionManager.CompanyIndex = Convert.ToInt32(_tempvalues["CompanyID"]);
                 PACT.COMMON.SessionManager.UserID = Convert.ToInt32(_tempvalues["UserID"]);
                 PACT.COMMON.SessionManager.RoleID = Convert.ToInt32(_tempvalues["RoleID"]);
                 PACT.COMMON.SessionManager.LanguageID = Convert.ToInt32(_tempvalues["LangID"]);
                 ArrayList param = new ArrayList();
                 string query = "";
                 string prdid = "";
                 prdid = _tempvalues["ProductID"];
                 // An empty ProductID string skips the loop and returns an empty array.
                 if (prdid.ToString() != "")
                 {
                     string[] prdnId = prdid.Split(',');
                     for (int l = 0; l < prdnId.Length; l++)
                     {
                         PACT.COMMON.Logger.DebugLog("GetAccLinkRef", "GetAccLinkRef", prdnId[l].ToString());
                         _subArray = new List<Dictionary<string, string>>();
                         // Each entry goes through Convert.ToInt32. A non-numeric entry throws,
                         // stops the loop and leaves only the products already added in the
                         // result.
                         query = "   IF((SELECT ISNULL(COUNT(*),0) FROM [COM_UOM] WITH(NOLOCK) WHERE PRODUCTID=" + Convert.ToInt32(prdnId[l].ToString()) + ")>0)     \r\n                           SELECT B.Barcode,B.Barcode_Key,B.PRODUCTID FROM COM_UOM U WITH(NOLOCK)   \r\n                           LEFT JOIN INV_PRODUCTBARCODE B WITH(NOLOCK) ON B.UNITID=U.UomID WHERE U.PRODUCTID=" + Convert.ToInt32(prdnId[l].ToString()) + " AND U.ISPRODUCTWISE=1  \r\n                           ORDER BY U.UnitID  \r\n                          else  \r\n                           SELECT B.Barcode,B.Barcode_Key,B.PRODUCTID FROM COM_UOM U WITH(NOLOCK) LEFT JOIN INV_PRODUCTBARCODE B WITH(NOLOCK) ON B.UNITID=U.UomID WHERE U.PRODUCTID=" + Convert.ToInt32(prdnId[l].ToString()) + " ";
                         PACT.COMMON.Logger.DebugLog("GetAllInvBarCodeProductDetails", query, "");
                         DataSet ds = new PACT.MODEL.ReportLayout().GetDataSet(query);
                         // Products with no rows are skipped, so the output can have fewer entries
                         // than the ids given, and the positions do not line up with the input
                         // order.
                         if (ds != null && ds.Tables[0].Rows.Count > 0)
                         {
                             DataTable newData = ds.Tables[0];
                             _tempRow = new Dictionary<string, string>();
                                 // Only Rows[0] is read, so a product with several units or
                                 // barcodes reports just the first one in the query order.
                                 for (int j = 0; j < newData.Columns.Count; j++)
                                 {
                                     _tempRow.Add(newData.Columns[j].ColumnName, newData.Rows[0][newData.Columns[j].ColumnName].ToString());
                                 }

                             _subArray.Add(_tempRow);
                             _final.Add(_subArray);
                         }
                     }
                 }
                 PACT.COMMON.Logger.DebugLog("GetAllInvBarCodeProductDetails", "GetAllInvBarCodeProductDetails", "end");
             }
             catch (Exception ex)
             {


                 // Exceptions are logged and swallowed, and the response is still 200 with
                 // whatever was collected before the failure.
                 PACT.COMMON.Logger.DebugLog("GetAllInvBarCodeProductDetails", "GetAllInvBarCodeProductDetails", ex.Message + ex.StackTrace);
             }
             return Request.CreateResponse(System.Net.HttpStatusCode.OK, _final);

         }


         #endregion
          #region General Common Functions
         /// <summary>
         /// Returns code, name and address data for a cost-centre record or for accounts. The table
         /// is chosen from CostCenterID.
         /// </summary>
         [HttpGet]
         public HttpResponseMessage GetVPTCompanyInfo(int CompanyIndex, int CostCenterID, int UserID, int LanguageID)
         {
             SessionManager.CompanyIndex = CompanyIndex;
             SessionManager.UserID = UserID;
             // RoleID is fixed at 1 here whatever the caller's role is.
             SessionManager.RoleID = 1;
             SessionManager.LanguageID = LanguageID;
             string qry = "";
             // Ids above 50000 select a cost-centre table. Ids 50001 to 50008 map to named tables,
             // and any higher id maps to Com_CC plus the number, so 50012 gives Com_CC50012. For
             // any id other than these and 2, the query text stays empty.
             if (CostCenterID > 50000)
             {
                 string tbl = "";
                 if (CostCenterID == 50003)
                 {
                     tbl = "COM_Branch";
                 }
                 else if (CostCenterID == 50004)
                 {
                     tbl = "COM_Department";
                 }
                 else if (CostCenterID == 50005)
                 {
                     tbl = "COM_Salesman";
                 }
                 else if (CostCenterID == 50006)
                 {
                     tbl = "COM_Category";
                 }
                 else if (CostCenterID == 50007)
                 {
                     tbl = "COM_Area";
                 }
                 else if (CostCenterID == 50008)
                 {
                     tbl = "COM_Teritory";
                 }
                 else if (CostCenterID == 50001)
                 {
                     tbl = "COM_Division";
                 }
                 else if (CostCenterID == 50002)
                 {
                     tbl = "COM_Location";
                 }
                 else if (CostCenterID >= 50009)
                 {
                     tbl = "Com_CC" + CostCenterID.ToString();
                 }
                 // Address rows are matched by FeatureID equal to the cost-centre id and FeaturePK
                 // equal to the record's NodeID. Records with no address row are therefore left
                 // out.
                 qry = "Select Code,Name,AliasName,isnull(A.Address1,'') Address1,isnull(A.Address2,'') Address2,isnull(A.Phone1,'') Phone1,isnull(A.Phone2,'') Phone2 \r\n                                        From " + tbl + " L,Com_address A WHERE A.FeatureID=" + CostCenterID + " and A.FeaturePK=L.NodeID";
             }
             else if (CostCenterID == 2)
             {
                 // Account addresses use FeatureID 2. The alpha fields are returned as TRN, Mobile
                 // and BankDetails, with null changed to empty.
                 qry = "Select ACC.AccountID AccountID,AccountCode,AccountName,isnull(Adr.Address1,'') Address1,isnull(Adr.Address2,'') Address2,isnull(Adr.Phone1,'') Phone1,isnull(Adr.Phone2,'') Phone2,isnull(acAlpha51,'') TRN,isnull(acAlpha52,'') Mobile,isnull(acAlpha6,'') BankDetails\r\n                                                From Acc_Accounts ACC,ACC_AccountsExtended ACE,Com_address Adr WHERE ACC.AccountId=ACE.AccountID and Adr.FeatureID=2 and Adr.FeaturePK=ACC.AccountID and ACC.AccountTypeID=7";
             }
             PACT.COMMON.Logger.DebugLog("GetVPTCompanyInfo", qry, "");
             DataTable dt = new PACT.MODEL.ReportLayout().GetDataTable(qry);
             if (dt != null && dt.Rows.Count > 0)
             {
                 return Request.CreateResponse(System.Net.HttpStatusCode.OK, dt);

             }
             else
             {
                 return Request.CreateResponse(System.Net.HttpStatusCode.OK, "No Records Found");
             }
         }
         /// <summary>
         /// Lists the open bills of the given accounts at one location as of today. A bill is left
         /// out once its adjustments bring the balance to nearly zero.
         /// </summary>
         [HttpGet]
         public HttpResponseMessage GetListOfOutstandingBills(int CompanyIndex, string AccountIDs, int LocationID, int UserID, int LanguageID)
         {
             List<Dictionary<string, string>> _temp = new List<Dictionary<string, string>>();
             List<List<Dictionary<string, string>>> _final = new List<List<Dictionary<string, string>>>();
             Dictionary<string, string> _tempRow = new Dictionary<string, string>();
             PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
             PACT.COMMON.SessionManager.UserID = UserID;
             PACT.COMMON.SessionManager.LanguageID = LanguageID;
             ArrayList param = new ArrayList();
             long accountID;
             // Only entries that parse as long are kept, and each is rewritten in its parsed form.
             // For example, "12, x,07" becomes "12,7".
             string safeAccountIDs = string.Join(",", (AccountIDs ?? "").Split(',')
                 .Where(id => long.TryParse(id.Trim(), out accountID))
                 .Select(id => long.Parse(id.Trim()).ToString()));
             string query = "";
             // @To is today's date converted to a float day number, so it can be compared with the
             // stored DocDate values and subtracted from them. OverDue is a count of days.
             query = @"   DECLARE @To FLOAT
                        SET @To=CONVERT(FLOAT,CONVERT(DATETIME,'" + DateTime.Now.Date.ToString("dd/MMM/yyyy") + "'))\r\n                        " +
                    @"SELECT *,case when Amount>0 then 1 else 0 end AmtOrder FROM (	SELECT A.AccountID,B.DocSeqNo,A.AccountName AS AccountName,A.AccountID AS AccountName_ID,CONVERT(DATETIME,B.DocDate) DocDate,CONVERT(DATETIME,B.DocDueDate) DueDate,CONVERT(DATETIME,B.DocDate) VoucherDate,B.DocNo,
                        AdjAmount Amount,AdjAmount BillAmount,(SELECT TOP 1 BillNo FROM INV_DocDetails WITH(NOLOCK) WHERE B.DocNo=VoucherNo) BillNo,(SELECT TOP 1 CONVERT(DATETIME, BillDate) FROM INV_DocDetails WITH(NOLOCK) WHERE B.DocNo=VoucherNo) BillDate,C50002.Name AS Location,    
                        (SELECT SUM(AdjAmount) Adjusted FROM COM_Billwise CB WITH(NOLOCK) WHERE IsNewReference=0 AND CB.DocDate<=@To AND CB.AccountID=B.AccountID AND CB.RefDocNo=B.DocNo AND  DocType<>14 AND DocType<>19 AND (SELECT top(1) 1 FROM ACC_DocDetails ACC WITH(NOLOCK) WHERE ACC.VoucherNo=CB.DocNo and (StatusID=369 or StatusID=429))=1 AND CB.RefDocSeqNo=B.DocSeqNo) Adjusted,T1.Name Salesman,(B.DocDueDate-B.DocDate) CreditDays
                        ,@To-B.DocDate OverDue
                        ,DocType,(SELECT TOP 1 ACC.StatusID FROM ACC_DocDetails ACC with(nolock) WHERE ACC.VoucherNo=B.DocNo) StatusID 
                        FROM COM_Billwise B with(nolock) INNER JOIN ACC_Accounts A WITH(NOLOCK) ON B.AccountID=A.AccountID AND A.AccountID IN ( " + safeAccountIDs + @")    
                        INNER JOIN COM_Location AS C50002 with(nolock) ON B.dcCCNID2 = C50002.NodeID AND C50002.NodeID =" + LocationID + @"   
                        INNER JOIN COM_Salesman AS T1 with(nolock) ON T1.NodeID=B.dcCCNID5 WHERE B.IsNewReference=1 AND B.DocDate<=@To AND B.dcCCNID2 IN (" + LocationID + @") ) AS T  WHERE (Adjusted IS NULL OR abs(Amount+Adjusted)>0.099) AND DocType<>14 AND DocType<>19 and (StatusID=369 or StatusID=429) ORDER BY AccountName,DocDate,AmtOrder,DocNo ";

             PACT.COMMON.Logger.DebugLog("GetListOfOutstandingBills", query, "");
             DataTable dt = new PACT.MODEL.ReportLayout().GetDataTable(query);
             if (dt != null && dt.Rows.Count > 0)
             {
                 return Request.CreateResponse(System.Net.HttpStatusCode.OK, dt);
             }
             else
             {
                 return Request.CreateResponse(System.Net.HttpStatusCode.OK, "No data found");
             }
         }
         #endregion
          #region General - CC Data
         /// <summary>
         /// Runs spADM_GetCCData for one cost centre and returns the whole DataSet.
         /// </summary>
         [HttpGet]
         public HttpResponseMessage GetCCData(int CompanyIndex,  int CCID,  string Where,  string Join,  string TypeWhere)
         {
            SessionManager.CompanyIndex = CompanyIndex;
             // The user, role and language are fixed at 1 for this call and are passed to the
             // procedure as such.
             SessionManager.UserID = 1;
             SessionManager.RoleID = 1;
             SessionManager.LanguageID = 1;
            Models.General General = new Models.General();
            // Each text argument is unquoted in the same way as in ProductCatalogByStock, and the
            // value -1 is turned into an empty string.
            Where = Where.Replace("\\\"", "\"");
            Where = Where.Trim('"');
            if (Where == "-1")
            {
                Where = "";
            }
            Join = Join.Replace("\\\"", "\"");
            Join = Join.Trim('"');
            if (Join == "-1")
            {
                Join = "";
            }
            TypeWhere = TypeWhere.Replace("\\\"", "\"");
            TypeWhere = TypeWhere.Trim('"');
            if (TypeWhere == "-1")
            {
                TypeWhere = "";
            }
            ArrayList param = new ArrayList();
            // The parameters are positional, so this order of CCID, Where, Join, TypeWhere, UserID
            // and LanguageID has to match what General.Get hands to the procedure.
            param.Add(CCID);
            param.Add(Where);
            param.Add(Join);
            param.Add(TypeWhere);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            DataSet ds = General.Get(SessionManager.CompanyIndex, param, "spADM_GetCCData");
            // Only the first table is checked for rows. If it is empty, the message "No Record
            // Found" is sent instead, even if later tables hold data.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, ds);

            }
            else
            {
                return Request.CreateResponse(System.Net.HttpStatusCode.OK, "No Record Found");
            }
         }
       
        /// <summary>
        /// Runs spADM_GetHomePage as user 1 with language 1. The DataSet is returned whenever it is
        /// not null, even if all its tables are empty.
        /// </summary>
        [HttpGet]
         public HttpResponseMessage GetHomePage(int CompanyIndex)
         {
             SessionManager.CompanyIndex = CompanyIndex;
             SessionManager.UserID = 1;
             SessionManager.RoleID = 1;
             SessionManager.LanguageID = 1;
             Models.General General = new Models.General();
             ArrayList param = new ArrayList();
             param.Add(SessionManager.UserID);
             param.Add(SessionManager.LanguageID);
             DataSet ds = General.Get(SessionManager.CompanyIndex, param, "spADM_GetHomePage");
             if (ds != null)
             {
                 return Request.CreateResponse(System.Net.HttpStatusCode.OK, ds);

             }
             else
             {
                 return Request.CreateResponse(System.Net.HttpStatusCode.OK, "No Record Found");
             }
         }
         #endregion
     
    }
}
