/*
 * Provides the shared base for the Web API controllers: helpers that wrap results in 200 OK
 * responses, with DataSets turned into a DataSetJson of tables plus per-table column-name and
 * optional column-type arrays. Static lookups map cost-center IDs to table, key and display-column
 * names. CheckLicense strips rows from a DataTable according to SessionManager.LicenseSettings
 * flags. DeleteTempFiles stores the attachments folder path on the request thread in a field that
 * a BackgroundWorker then reads to purge day-old files. The remaining classes are plain request
 * and response shapes that Web API binds or serializes.
 */
using Newtonsoft.Json;
using PACT.COMMON;
using PACT.DBHandler;
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// Serializable snapshot of a DataSet: Tables, Columns and, when enabled, ColumnsTypes are
    /// filled in the same table order, so index i in each list describes ds.Tables[i].
    /// </summary>
    public class DataSetJson
    {
        public object obj;

        public string AppColTypeAccess;

        /// <summary>
        /// Holds references to the DataSet's own tables, not copies, so changes made to those
        /// tables before serialization show up in the response.
        /// </summary>
        public System.Collections.Generic.List<DataTable> Tables = new System.Collections.Generic.List<DataTable>();

        public System.Collections.Generic.List<string[]> Columns = new System.Collections.Generic.List<string[]>();

        /// <summary>
        /// Filled only when the AppColTypeAccess setting is exactly "ColDataType"; otherwise it
        /// stays empty and cannot be lined up with Tables.
        /// </summary>
        public System.Collections.Generic.List<string[]> ColumnsTypes = new System.Collections.Generic.List<string[]>();

        /// <summary>
        /// A null ds leaves all three lists empty and obj null, because obj is assigned only inside
        /// the non-null branch.
        /// </summary>
        public DataSetJson(DataSet ds, object obj = null)
        {
            if (ds != null)
            {
                // Read once per DataSet; a missing key gives null, which fails the "ColDataType"
                // comparison below, so no types are emitted.
                this.AppColTypeAccess = ConfigurationManager.AppSettings["AppColTypeAccess"];
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    this.Tables.Add(ds.Tables[i]);
                    string[] item = new string[ds.Tables[i].Columns.Count];
                    // Allocated for every table but added to ColumnsTypes only on the ColDataType
                    // path.
                    string[] item2 = new string[ds.Tables[i].Columns.Count];
                    for (int j = 0; j < ds.Tables[i].Columns.Count; j++)
                    {
                        item[j] = ds.Tables[i].Columns[j].ColumnName;
                    }
                    this.Columns.Add(item);
                    if (AppColTypeAccess == "ColDataType")
                    {
                        for (int k = 0; k < ds.Tables[i].Columns.Count; k++)
                        {
                            // Stores the CLR short type name, e.g. an int column gives "Int32" and
                            // a text column gives "String".
                            item2[k] = ((!string.IsNullOrEmpty(ds.Tables[i].Columns[k].DataType.Name)) ? ds.Tables[i].Columns[k].DataType.Name.ToString() : "String");
                        }
                        this.ColumnsTypes.Add(item2);
                    }
                }
                this.obj = obj;
            }
        }
    }

    public class BaseController : ApiController
    {
        private string attachPath = "";

        /// <summary>
        /// Always answers 200 OK; a null ds still produces a body with empty lists rather than an
        /// error status.
        /// </summary>
        public HttpResponseMessage GetDataSetResponse(DataSet ds, object obj = null)
        {
            return Request.CreateResponse(HttpStatusCode.OK, new DataSetJson(ds, obj));
        }

        /// <summary>
        /// Pairs a message text with a numeric result; callers pass through what their DBHandler
        /// call returned.
        /// </summary>
        public HttpResponseMessage GetResponse(string Message, long RetValue)
        {
            return Request.CreateResponse(HttpStatusCode.OK, new ResponseJson
            {
                Message = Message,
                RetValue = RetValue
            });
        }

        public HttpResponseMessage GetResponse(object obj)
        {
            return Request.CreateResponse(HttpStatusCode.OK, obj);
        }

        /// <summary>
        /// Instance wrapper so derived controllers can call the static lookup without naming the
        /// class.
        /// </summary>
        public string GetTableName(int CCID)
        {
            return GetTableName_(CCID);
        }

        /// <summary>
        /// Fixed IDs map to named tables; any other ID, small unlisted ones included, falls through
        /// to a generated name, e.g. 50012 gives "COM_CC50012" and 5 gives "COM_CC5".
        /// </summary>
        public static string GetTableName_(int CCID)
        {
            switch (CCID)
            {
                case 2:
                    return "ACC_Accounts";
                case 3:
                    return "INV_Product";
                case 7:
                    return "ADM_Users";
                case 50001:
                    return "COM_Division";
                case 50002:
                    return "COM_Location";
                case 50003:
                    return "COM_Branch";
                case 50004:
                    return "COM_Department";
                case 50005:
                    return "COM_Salesman";
                case 50006:
                    return "COM_Category";
                case 50007:
                    return "COM_Area";
                case 50008:
                    return "COM_Teritory";
                default:
                    return "COM_CC" + CCID;
            }
        }

        /// <summary>
        /// Starts from PrimaryKey "NodeID" and ColumnName "Name", and each matched ID overrides
        /// only what differs before returning early. Unlike GetTableName_, an unmatched ID up to
        /// 50008 leaves TableName empty: 5 yields ("", "NodeID", "Name"), while 50012 yields
        /// ("COM_CC50012", "NodeID", "Name"). The pairs 95/104 and 103/129 share one mapping each.
        /// </summary>
        public static void GetTableColumns(long CostCenterID, out string TableName, out string PrimaryKey, out string ColumnName)
        {
            TableName = string.Empty;
            PrimaryKey = "NodeID";
            ColumnName = "Name";
            if (CostCenterID == 2)
            {
                PrimaryKey = "AccountID";
                TableName = "ACC_Accounts";
                ColumnName = "AccountName";
                return;
            }
            if (CostCenterID == 3)
            {
                PrimaryKey = "ProductID";
                TableName = "INV_Product";
                ColumnName = "ProductName";
                return;
            }
            // Keeps the default NodeID and Name columns; only the table is set.
            if (CostCenterID == 44)
            {
                TableName = "COM_Lookup";
                return;
            }
            if (CostCenterID == 65)
            {
                PrimaryKey = "ContactID";
                TableName = "COM_Contacts";
                ColumnName = "FirstName";
                return;
            }
            if (CostCenterID == 72)
            {
                PrimaryKey = "AssetID";
                TableName = "ACC_Assets";
                ColumnName = "AssetName";
                return;
            }
            if (CostCenterID == 73)
            {
                PrimaryKey = "CaseID";
                TableName = "CRM_Cases";
                ColumnName = "CaseNumber";
                return;
            }
            if (CostCenterID == 76)
            {
                PrimaryKey = "BOMID";
                TableName = "PRD_BillOfMaterial";
                ColumnName = "BOMName";
                return;
            }
            if (CostCenterID == 81)
            {
                PrimaryKey = "ContractTemplID";
                TableName = "CRM_ContractTemplate";
                ColumnName = "CTemplName";
                return;
            }
            if (CostCenterID == 83)
            {
                PrimaryKey = "CustomerID";
                TableName = "CRM_Customer";
                ColumnName = "CustomerName";
                return;
            }
            if (CostCenterID == 86)
            {
                PrimaryKey = "LeadID";
                TableName = "CRM_Leads";
                ColumnName = "Company";
                return;
            }
            if (CostCenterID == 88)
            {
                PrimaryKey = "CampaignID";
                TableName = "CRM_Campaigns";
                return;
            }
            if (CostCenterID == 89)
            {
                PrimaryKey = "OpportunityID";
                TableName = "CRM_Opportunities";
                ColumnName = "Company";
                return;
            }
            if (CostCenterID == 91)
            {
                TableName = "CRM_Teams";
                ColumnName = "TeamName";
                return;
            }
            if (CostCenterID == 92)
            {
                TableName = "REN_Property";
                return;
            }
            if (CostCenterID == 93)
            {
                PrimaryKey = "UnitID";
                TableName = "REN_Units";
                return;
            }
            if (CostCenterID == 94)
            {
                PrimaryKey = "TenantID";
                TableName = "REN_Tenant";
                ColumnName = "FirstName";
                return;
            }
            if (CostCenterID == 95 || CostCenterID == 104)
            {
                PrimaryKey = "ContractID";
                TableName = "REN_Contract";
                ColumnName = "SNO";
                return;
            }
            if (CostCenterID == 103 || CostCenterID == 129)
            {
                PrimaryKey = "QuotationID";
                TableName = "REN_Quotation";
                ColumnName = "SNO";
                return;
            }
            if (CostCenterID == 50001)
            {
                TableName = "COM_Division";
                return;
            }
            if (CostCenterID == 50002)
            {
                TableName = "COM_Location";
                return;
            }
            if (CostCenterID == 50003)
            {
                TableName = "COM_Branch";
                return;
            }
            if (CostCenterID == 50004)
            {
                TableName = "COM_Department";
                return;
            }
            if (CostCenterID == 50005)
            {
                TableName = "COM_Salesman";
                return;
            }
            if (CostCenterID == 50006)
            {
                TableName = "COM_Category";
                return;
            }
            if (CostCenterID == 50007)
            {
                TableName = "COM_Area";
                return;
            }
            if (CostCenterID == 50008)
            {
                TableName = "COM_Teritory";
            }
            else if (CostCenterID > 50008)
            {
                // Reached only for IDs above 50008, so the generated name never overlaps the fixed
                // COM_ tables above.
                TableName = "COM_CC" + CostCenterID;
            }
        }

        /// <summary>
        /// Returns at once; nothing waits for the worker or observes its completion.
        /// </summary>
        public void DeleteTempFiles()
        {
            // Resolved here on the request thread because HttpContext.Current is generally null on
            // the worker's thread-pool thread; the field carries the path to bg_DoWork.
            attachPath = HttpContext.Current.Server.MapPath("~/Attachments/");
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += bg_DoWork;
            backgroundWorker.RunWorkerAsync();
        }

        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            // Guards against the worker running without a path having been set.
            if (string.IsNullOrEmpty(attachPath))
            {
                return;
            }
            // GetFiles lists only the top folder and sits outside the try, so a missing folder
            // ends the work with an exception that BackgroundWorker keeps for RunWorkerCompleted,
            // which nothing here subscribes to.
            FileInfo[] files = new DirectoryInfo(attachPath).GetFiles();
            for (int num = files.Length - 1; num >= 0; num--)
            {
                // The listing is a snapshot, so a file removed in the meantime, for instance by
                // another request's cleanup, is skipped.
                if (!File.Exists(files[num].FullName))
                {
                    continue;
                }
                // A failure on one file, such as a lock, is swallowed so the loop goes on with the
                // rest.
                try
                {
                    // Deletes files more than 24 hours old: a file created yesterday at 10:00
                    // becomes eligible once the clock passes 10:00 today.
                    if (files[num].CreationTime.AddDays(1.0) < DateTime.Now)
                    {
                        files[num].Delete();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the row's Password, decrypted when the table has an IsPassEncr column; without
        /// that column the stored value comes back unchanged.
        /// </summary>
        public string Decrypt(DataRow dr)
        {
            string text = dr["Password"].ToString();
            if (dr.Table.Columns.Contains("IsPassEncr"))
            {
                if (Convert.ToBoolean(dr["IsPassEncr"]))
                {
                    // Uses the row's UserName as the decryption key.
                    text = Util.DecryptString(dr["Password"].ToString(), dr["UserName"].ToString());
                }
                // Also reached when IsPassEncr is false, because text still equals the stored
                // value; in that case the stored value is decrypted with an empty key string
                // instead of being returned raw.
                if (text == dr["Password"].ToString())
                {
                    text = Util.DecryptString(dr["Password"].ToString(), "");
                }
            }
            return text;
        }

        /// <summary>
        /// Edits dt in place. Each flag removes its rows only when the key exists and its value
        /// equals "FALSE" ignoring case; a missing key or any other value keeps them. Rows are
        /// matched by FeatureActionID in the first block and by DocumentType in the second, and a
        /// table with both columns goes through both.
        /// </summary>
        public static void CheckLicense(DataTable dt)
        {
            if (dt.Columns.Contains("FeatureActionID"))
            {
                // For example, LicenseSettings["MRP"] = "false" uppercases to "FALSE" and removes
                // the rows whose FeatureActionID is 4568 or 4576.
                if (SessionManager.LicenseSettings.ContainsKey("MRP") && SessionManager.LicenseSettings["MRP"].ToUpper() == "FALSE")
                {
                    // Select returns an array copy, so removing rows inside the foreach does not
                    // disturb the enumeration; Rows.Remove detaches the rows outright rather than
                    // marking them deleted.
                    DataRow[] array = dt.Select("FeatureActionID=4568 or FeatureActionID=4576");
                    foreach (DataRow row in array)
                    {
                        dt.Rows.Remove(row);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("POS") && SessionManager.LicenseSettings["POS"].ToUpper() == "FALSE")
                {
                    DataRow[] array2 = dt.Select("FeatureActionID=4699");
                    foreach (DataRow row2 in array2)
                    {
                        dt.Rows.Remove(row2);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("Budget") && SessionManager.LicenseSettings["Budget"].ToUpper() == "FALSE")
                {
                    DataRow[] array3 = dt.Select("FeatureActionID=6194");
                    foreach (DataRow row3 in array3)
                    {
                        dt.Rows.Remove(row3);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("AssetManagement") && SessionManager.LicenseSettings["AssetManagement"].ToUpper() == "FALSE")
                {
                    // A single flag removes all six IDs in the IN list.
                    DataRow[] array4 = dt.Select("FeatureActionID in (4752,4872,6337,6379,6384,3085)");
                    foreach (DataRow row4 in array4)
                    {
                        dt.Rows.Remove(row4);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("ChequeDiscounting") && SessionManager.LicenseSettings["ChequeDiscounting"].ToUpper() == "FALSE")
                {
                    DataRow[] array5 = dt.Select("FeatureActionID=3763");
                    foreach (DataRow row5 in array5)
                    {
                        dt.Rows.Remove(row5);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("ChequeBookManagement") && SessionManager.LicenseSettings["ChequeBookManagement"].ToUpper() == "FALSE")
                {
                    DataRow[] array6 = dt.Select("FeatureActionID=2869");
                    foreach (DataRow row6 in array6)
                    {
                        dt.Rows.Remove(row6);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("LCTR") && SessionManager.LicenseSettings["LCTR"].ToUpper() == "FALSE")
                {
                    DataRow[] array7 = dt.Select("FeatureActionID=2872 or FeatureActionID=2873");
                    foreach (DataRow row7 in array7)
                    {
                        dt.Rows.Remove(row7);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("Batches") && SessionManager.LicenseSettings["Batches"].ToUpper() == "FALSE")
                {
                    DataRow[] array8 = dt.Select("FeatureActionID=133");
                    foreach (DataRow row8 in array8)
                    {
                        dt.Rows.Remove(row8);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("Barcode") && SessionManager.LicenseSettings["Barcode"].ToUpper() == "FALSE")
                {
                    DataRow[] array9 = dt.Select("FeatureActionID=3755");
                    foreach (DataRow row9 in array9)
                    {
                        dt.Rows.Remove(row9);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("ReOrderManagement") && SessionManager.LicenseSettings["ReOrderManagement"].ToUpper() == "FALSE")
                {
                    DataRow[] array10 = dt.Select("FeatureActionID=35");
                    foreach (DataRow row10 in array10)
                    {
                        dt.Rows.Remove(row10);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("PaymentTerms") && SessionManager.LicenseSettings["PaymentTerms"].ToUpper() == "FALSE")
                {
                    DataRow[] array11 = dt.Select("FeatureActionID=3756");
                    foreach (DataRow row11 in array11)
                    {
                        dt.Rows.Remove(row11);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("DiscountTerms") && SessionManager.LicenseSettings["DiscountTerms"].ToUpper() == "FALSE")
                {
                    DataRow[] array12 = dt.Select("FeatureActionID=3757");
                    foreach (DataRow row12 in array12)
                    {
                        dt.Rows.Remove(row12);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("Schemes") && SessionManager.LicenseSettings["Schemes"].ToUpper() == "FALSE")
                {
                    DataRow[] array13 = dt.Select("FeatureActionID=2874");
                    foreach (DataRow row13 in array13)
                    {
                        dt.Rows.Remove(row13);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("DimensionMapping") && SessionManager.LicenseSettings["DimensionMapping"].ToUpper() == "FALSE")
                {
                    DataRow[] array14 = dt.Select("FeatureActionID=151");
                    foreach (DataRow row14 in array14)
                    {
                        dt.Rows.Remove(row14);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("TemporaryProduct") && SessionManager.LicenseSettings["TemporaryProduct"].ToUpper() == "FALSE")
                {
                    DataRow[] array15 = dt.Select("FeatureActionID=1888");
                    foreach (DataRow row15 in array15)
                    {
                        dt.Rows.Remove(row15);
                    }
                }
                if (SessionManager.LicenseSettings.ContainsKey("HirePurchase") && SessionManager.LicenseSettings["HirePurchase"].ToUpper() == "FALSE")
                {
                    DataRow[] array16 = dt.Select("FeatureActionID=140");
                    foreach (DataRow row16 in array16)
                    {
                        dt.Rows.Remove(row16);
                    }
                }
                // When the Web flag is off in a web session, every row is removed regardless of
                // feature; counting down keeps indexes valid as RemoveAt shifts the later rows.
                if (SessionManager.IsWebApplication && SessionManager.LicenseSettings.ContainsKey("Web") && SessionManager.LicenseSettings["Web"].ToUpper() == "FALSE")
                {
                    for (int num = dt.Rows.Count - 1; num >= 0; num--)
                    {
                        dt.Rows.RemoveAt(num);
                    }
                }
                // Same full clear for mobile sessions under the TabMobile flag.
                if (SessionManager.IsMobile && SessionManager.LicenseSettings.ContainsKey("TabMobile") && SessionManager.LicenseSettings["TabMobile"].ToUpper() == "FALSE")
                {
                    for (int num2 = dt.Rows.Count - 1; num2 >= 0; num2--)
                    {
                        dt.Rows.RemoveAt(num2);
                    }
                }
            }
            // Tables without DocumentType stop here, so their rows are filtered only by the
            // FeatureActionID block above.
            if (!dt.Columns.Contains("DocumentType"))
            {
                return;
            }
            // Document types follow the same key-present and FALSE rule, matched on DocumentType
            // values.
            if (SessionManager.LicenseSettings.ContainsKey("DeliveryNoteReturn") && SessionManager.LicenseSettings["DeliveryNoteReturn"].ToUpper() == "FALSE")
            {
                DataRow[] array17 = dt.Select("DocumentType=6");
                foreach (DataRow row17 in array17)
                {
                    dt.Rows.Remove(row17);
                }
            }
            if (SessionManager.LicenseSettings.ContainsKey("PhysicalStockTaking") && SessionManager.LicenseSettings["PhysicalStockTaking"].ToUpper() == "FALSE")
            {
                DataRow[] array18 = dt.Select("DocumentType=31");
                foreach (DataRow row18 in array18)
                {
                    dt.Rows.Remove(row18);
                }
            }
            if (SessionManager.LicenseSettings.ContainsKey("PhysicalStockPosting") && SessionManager.LicenseSettings["PhysicalStockPosting"].ToUpper() == "FALSE")
            {
                DataRow[] array19 = dt.Select("DocumentType=32");
                foreach (DataRow row19 in array19)
                {
                    dt.Rows.Remove(row19);
                }
            }
            if (SessionManager.LicenseSettings.ContainsKey("PurchaseRequisition") && SessionManager.LicenseSettings["PurchaseRequisition"].ToUpper() == "FALSE")
            {
                DataRow[] array20 = dt.Select("DocumentType=25");
                foreach (DataRow row20 in array20)
                {
                    dt.Rows.Remove(row20);
                }
            }
            if (SessionManager.LicenseSettings.ContainsKey("PurchaseEnquiry") && SessionManager.LicenseSettings["PurchaseEnquiry"].ToUpper() == "FALSE")
            {
                DataRow[] array21 = dt.Select("DocumentType=26");
                foreach (DataRow row21 in array21)
                {
                    dt.Rows.Remove(row21);
                }
            }
            if (SessionManager.LicenseSettings.ContainsKey("PurchaseQuotation") && SessionManager.LicenseSettings["PurchaseQuotation"].ToUpper() == "FALSE")
            {
                DataRow[] array22 = dt.Select("DocumentType=27");
                foreach (DataRow row22 in array22)
                {
                    dt.Rows.Remove(row22);
                }
            }
            if (SessionManager.LicenseSettings.ContainsKey("GoodsReceivedReturn") && SessionManager.LicenseSettings["GoodsReceivedReturn"].ToUpper() == "FALSE")
            {
                DataRow[] array23 = dt.Select("DocumentType=10");
                foreach (DataRow row23 in array23)
                {
                    dt.Rows.Remove(row23);
                }
            }
        }
    }

    /// <summary>
    /// Request shape with session identity fields, three string parameters and a query code, bound
    /// by field name from JSON.
    /// </summary>
    public class QueryRequestObj
    {
        public int CompanyIndex;

        public int RoleID;

        public int UserID;

        public int LangID;

        public int isReportDB;

        public string UserName;

        public string p1;

        public string p2;

        public string p3;

        public string QueryCode;
    }

    /// <summary>
    /// Body bound by [FromBody] actions; CasesController parses p1 itself as a JSON array.
    /// </summary>
    public class RequestObj
    {
        public int CompanyIndex;

        public int RoleID;

        public int UserID;

        public int LangID;

        public int isReportDB;

        public string UserName;

        public string CompanyName;

        public string p1;

        public string p2;

        public string p3;

        public string p4;

        public string al
        {
            get;
            set;
        }

        /// <summary>
        /// Parses al as a JSON array; with Json.NET, integers come back as long and nested objects
        /// or arrays as JObject or JArray, so callers must convert elements before use.
        /// </summary>
        public ArrayList getObjArray()
        {
            return JsonConvert.DeserializeObject<ArrayList>(al);
        }
    }

    /// <summary>
    /// Response shape with the result text, a boolean status and the return value carried as a
    /// string.
    /// </summary>
    public class ResponseObj
    {
        public string MessageText
        {
            get;
            set;
        }

        public bool IsStattus
        {
            get;
            set;
        }

        public string RetValue
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Body produced by GetResponse(string, long): the data layer's message and its numeric result.
    /// </summary>
    public class ResponseJson
    {
        public string Message;

        public long RetValue
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Login reply carrying a token and an integer status.
    /// </summary>
    public class LoginResponse
    {
        public string PactToken
        {
            get;
            set;
        }

        public int IsStattus
        {
            get;
            set;
        }
    }
}
