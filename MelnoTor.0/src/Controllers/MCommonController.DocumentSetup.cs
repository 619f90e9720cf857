/*
 * Serves document-setup data to clients over HTTP GET: document definitions, prefixes, view rules,
 * barcode layouts, cost-center preferences and per-company feature flags read from application
 * settings. The database endpoints first write the caller's company, user, role and language into
 * the static SessionManager, build an ordered ArrayList of parameters and pass it to DBHandler or
 * GetDataSet, then return one chosen DataTable. The three definition endpoints build the same
 * eight-item parameter list and differ only in which table of the returned DataSet they send back.
 * Failures are caught and answered with status 200 and a text body, so callers must inspect the
 * content rather than the status code. FillControlFields is a separate helper that sorts a
 * document's controls into the slots and field lists of a VoucherGenerator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Web.UI.WebControls;

using PACT.VIEWMODEL;
using PACT.COMMON;
using PACT.MODEL;
using System.Collections;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        #region Script for URD

        /// <summary>
        /// Routes one control into the VoucherGenerator by its DBColumnName: fixed header columns
        /// fill named properties, and the rest go into _StaticFields, _CCFields, _TextFields or
        /// _numericFields. The direct casts in the named branches throw InvalidCastException if the
        /// control is not of the expected type, so callers must pass matching control types for
        /// those column names.
        /// </summary>
        private static void FillControlFields(VoucherGenerator ScreenObject, PactControlData ctrl)
        {
            // Runs before the column routing, so any text box, whatever its column, gets its Text
            // replaced by Xaml when Xaml is set.
            if (ctrl is PactTextBoxData)
            {
                PactTextBoxData PactTextBoxDataObj = (PactTextBoxData)ctrl;

                if (PactTextBoxDataObj.Xaml != null)
                {
                    PactTextBoxDataObj.Text = PactTextBoxDataObj.Xaml;
                }
            }
            if (ctrl.DBColumnName == "VoucherNo")
            {
                ScreenObject.DocPrefix = (PactComboTextData)ctrl;
            }
            else if (ctrl.DBColumnName.ToString() == "DocDate")
            {
                ScreenObject.DocDate = (PactVoucherDateData)ctrl;
            }
            else if (ctrl.DBColumnName.ToString() == "DueDate")
            {

                ScreenObject.DueDate = (PactExtraFieldDateData)ctrl;
            }
            else if (ctrl.DBColumnName.ToString() == "BillNo")
            {
                ScreenObject.BillNo = (PactTextBoxData)ctrl;
            }
            else if (ctrl.DBColumnName.ToString() == "BillDate")
            {
                // BillDate is kept unless the Hide_Billno preference exists and equals exactly
                // "True"; a missing key or any other value, such as "true" or "False", still adds
                // it.
                if (!PACT.COMMON.SessionManager.Preferences.ContainsKey("Hide_Billno"))
                {
                    ScreenObject._StaticFields.Add(ctrl);
                }
                else if (PACT.COMMON.SessionManager.Preferences["Hide_Billno"] != "True")
                {
                    ScreenObject._StaticFields.Add(ctrl);
                }
            }
            else if (ctrl.DBColumnName.ToString() == "StatusID")
            {
            }
            else if (ctrl.DBColumnName == "CreditAccount")
            {
                // Debit and credit account controls are both kept in their named property and
                // listed among the static fields.
                ScreenObject.CreditAccount = (PactCodeNameListBoxData)ctrl;
                ScreenObject._StaticFields.Add(ctrl);
            }
            else if (ctrl.DBColumnName == "DebitAccount")
            {
                ScreenObject.DebitAccount = (PactCodeNameListBoxData)ctrl;
                ScreenObject._StaticFields.Add(ctrl);
            }
            else if (ctrl.DBColumnName.ToString() == "CurrencyID" || ctrl.DBColumnName.ToString() == "ExchangeRate")
            {
            }
            else
            {
                // A column named batchid (any case) takes the built-in-column path even when it is
                // flagged as user-defined.
                if (!ctrl.IsColumnUserDefined || ctrl.DBColumnName.ToLower() == "batchid")
                {
                    // For document type 31, only list boxes are kept; each is tagged "LISTBOX" and
                    // added to _CCFields, and every other control of that type is dropped.
                    if (ScreenObject.DocumentType == 31)
                    {
                        if (ctrl is PactListBoxData)
                        {
                            ctrl.DataType = "LISTBOX";
                            ScreenObject._CCFields.Add(ctrl);
                        }
                    }
                    else if (!(ctrl is PactLinkData))
                    {
                        // Links and check boxes are left out of _StaticFields; all other built-in
                        // controls are added.
                        if (!(ctrl is PactCheckBoxData))
                            ScreenObject._StaticFields.Add(ctrl);
                    }

                }
                else
                {
                    // User-defined columns are split by name and type. For example, dcAlpha4 goes
                    // to _TextFields, a LISTBOX control goes to _CCFields, and dcNum2 goes to
                    // _numericFields. Any other name also ends in _numericFields. Matching is
                    // case-insensitive, and the alpha test comes before the LISTBOX test.
                    if (ctrl.DBColumnName.ToString().ToLower().Contains("dcalpha"))
                    {
                        ScreenObject._TextFields.Add(ctrl);
                    }
                    else if (ctrl.DataType == "LISTBOX")
                    {
                        ScreenObject._CCFields.Add(ctrl);
                    }
                    else if (ctrl.DBColumnName.ToString().ToLower().Contains("dcnum"))
                    {
                        ScreenObject._numericFields.Add(ctrl);
                    }
                    else
                    {
                        ScreenObject._numericFields.Add(ctrl);
                    }
                }
            }
        }



        /// <summary>
        /// Maps a cost-center ID to its table name: 2 and 3 and 50001 to 50008 have fixed names,
        /// and every other ID builds "COM_CC" plus the number. For example, 50004 gives
        /// "COM_Department", while 50012 gives "COM_CC50012".
        /// </summary>
        public string GetTableName(int CCID)
        {
            if (CCID == 2)
                return "ACC_Accounts";
            else if (CCID == 3)
                return "INV_Product";
            else if (CCID == 50001)
                return "COM_Division";
            else if (CCID == 50002)
                return "COM_Location";
            else if (CCID == 50003)
                return "COM_Branch";
            else if (CCID == 50004)
                return "COM_Department";
            else if (CCID == 50005)
                return "COM_Salesman";
            else if (CCID == 50006)
                return "COM_Category";
            else if (CCID == 50007)
                return "COM_Area";
            else if (CCID == 50008)
                return "COM_Teritory";
            else
                return "COM_CC" + CCID;
        }

        /// <summary>
        /// Flag selects the result. Flags 0 to 3 call GetDocumentDefinition and return table 0, 7,
        /// 3 or 2 of its DataSet. Flag 4 runs a view-definition query instead. Any other flag value
        /// returns null.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCostCenterDefDetails(int CompanyIndex, int CostCenterID, int LocID, int DivID, string UserName, int UserID, int RoleID, int LanguageID, int Flag)
        {
            DataSet ds = null;
            try
            {
                // Session values are set before the database call, and the same IDs are also
                // passed explicitly in the parameter list.
                PACT.DBHandler.DBHandler DB = new PACT.DBHandler.DBHandler();
                ArrayList parameters = new ArrayList();
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                SessionManager.RoleID = RoleID;
                SessionManager.LanguageID = LanguageID;

                if (Flag != 4)
                {
                    // -1001 and -1002 are both replaced by 40089 before use, so they load the same
                    // definition.
                    if (CostCenterID == -1001 || CostCenterID == -1002)
                    {
                        CostCenterID = 40089;
                        parameters.Add(CostCenterID);
                    }
                    else
                    {
                        parameters.Add(CostCenterID);
                    }
                    // Parameter order is fixed: cost center, location, division, an empty slot,
                    // user name, user ID, role ID, language ID. A location or division of zero or
                    // less is sent as an empty string. For example, LocID 0 and DivID 7 give
                    // [CostCenterID, "", 7, "", ...].
                    if (LocID > 0)
                    {
                        parameters.Add(LocID);
                    }
                    else
                    {
                        parameters.Add("");
                    }
                    if (DivID > 0)
                    {
                        parameters.Add(DivID);
                    }
                    else
                    {
                        parameters.Add("");
                    }
                    parameters.Add("");
                    parameters.Add(UserName);
                    parameters.Add(UserID);
                    parameters.Add(RoleID);
                    parameters.Add(LanguageID);
                    ds = DB.GetDocumentDefinition(CompanyIndex, parameters);

                    if (Flag == 0)
                    {
                        return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
                    }
                    else if (Flag == 1)
                    {
                        return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[7]);
                    }
                    else if (Flag == 2)
                    {
                        return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[3]);
                    }
                    else if (Flag == 3)
                    {
                        return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[2]);
                    }
                }
                else if (Flag == 4)
                {
                    // Returns the ViewFor=3 view definitions mapped to this cost center for either
                    // the caller's role or the caller's user ID. The left join keeps view rows
                    // whose column has no matching ADM_CostCenterDef entry, with SysColumnName
                    // null. The IDs are placed directly into the SQL text.
                    string sqlsb = " SELECT [DocumentViewDefID],c.SysColumnName    \r\n" +
                                   "                                     ,d.[DocumentViewID]    \r\n" +
                                   "                                     ,d.[DocumentTypeID]    \r\n" +
                                   "                                     ,d.[CostCenterID]    \r\n" +
                                   "                                     ,d.[CostCenterColID]    \r\n" +
                                   "                                     ,[ViewName]    \r\n" +
                                   "                                     ,d.[IsEditable]    \r\n" +
                                   "                                     ,[IsReadonly]    \r\n" +
                                   "                                     ,[NumFieldEditOptionID]    \r\n" +
                                   "                                     ,d.[IsVisible]    \r\n" +
                                   "                                     ,[TabOptionID]    \r\n" +
                                   "                                     ,[CompoundRuleID]    \r\n" +
                                   "                                     ,[FailureMessage]    \r\n" +
                                   "                                     ,[ActionOptionID]    \r\n" +
                                   "                                     ,[Mode]    \r\n" +
                                   "                                     ,[Expression]  ,d.IsMandatory ,viewfor ,d.description   \r\n" +
                                   "                                    FROM [ADM_DocumentViewDef] d  WITH(NOLOCK)   \r\n" +

                                   "                                   left join ADM_CostCenterDef c WITH(NOLOCK) on c.CostCenterColID=d.CostCenterColID\r\n" +
                                   "                                    join ADM_DocViewUserRoleMap m WITH(NOLOCK) on d.DocumentViewID=m.DocumentViewID  \r\n" +
                                   "                                    where d.ViewFor=3 and m.CostCenterID=" + CostCenterID +
                                   " and (m.RoleID=" + RoleID + " or m.UserID=" + UserID + ")";

                    DataSet dsXml = GetDataSet(sqlsb);
                    // Only table 0 is returned. If GetDataSet gives null or no tables, control
                    // falls through to the null return below.
                    if (dsXml != null && dsXml.Tables.Count > 0)
                    {
                        return this.Request.CreateResponse(HttpStatusCode.OK, dsXml.Tables[0]);
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                // Errors still return 200 OK; the message text prefixed with "ErrorMessage:" is
                // the only sign of failure.
                return this.Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + Ex.Message);
            }
        }


        /// <summary>
        /// Answers {"Barcode":"1"} when the BarCode app setting lists this company and cost center.
        /// The setting is a comma-separated list of Company~CostCenter pairs, for example
        /// "1~40001,2~40005"; a request for company 2 and cost center 40005 matches the second
        /// pair.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage ReadItemByBarCode(int CompanyIndex, int CostCenterID)
        {
            try
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                string[] barcodes = System.Configuration.ConfigurationManager.AppSettings["BarCode"].ToString().Split(',');
                foreach (var barcode in barcodes)
                {
                    // Each pair is parsed with Convert.ToInt32. An entry that is not numeric, or
                    // that lacks a "~" so index 1 does not exist, throws. The catch then answers
                    // "No Record Found" without checking the later entries.
                    string[] newbarcode = barcode.ToString().Split('~');

                    if (newbarcode.Length >= 1 && Convert.ToInt32(newbarcode[0]) == CompanyIndex && Convert.ToInt32(newbarcode[1]) == CostCenterID)
                    {
                        // The first match returns immediately, so a dictionary with a single key
                        // is sent.
                        values.Add("Barcode", "1");
                        return this.Request.CreateResponse(HttpStatusCode.OK, values);
                    }
                }
                // A missing BarCode setting also ends in the catch, because ToString is called on
                // the null value, so a missing setting and a non-match give the same reply.
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
        }

        /// <summary>
        /// Works the same way as ReadItemByBarCode, using the PDTScan setting and replying with the
        /// key "PDTScan".
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage ReadItemByPDT(int CompanyIndex, int CostCenterID)
        {
            try
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                string[] itms = System.Configuration.ConfigurationManager.AppSettings["PDTScan"].ToString().Split(',');
                foreach (var itm in itms)
                {
                    string[] newitm = itm.ToString().Split('~');

                    if (newitm.Length >= 1 && Convert.ToInt32(newitm[0]) == CompanyIndex && Convert.ToInt32(newitm[1]) == CostCenterID)
                    {
                        values.Add("PDTScan", "1");
                        return this.Request.CreateResponse(HttpStatusCode.OK, values);
                    }
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
        }

        /// <summary>
        /// Works the same way as ReadItemByBarCode, using the Signature setting and replying with
        /// the key "Signature".
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SignatureDoc(int CompanyIndex, int CostCenterID)
        {
            try
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                string[] Signatures = System.Configuration.ConfigurationManager.AppSettings["Signature"].ToString().Split(',');
                foreach (var Signature in Signatures)
                {
                    string[] newSignature = Signature.ToString().Split('~');

                    if (newSignature.Length >= 1 && Convert.ToInt32(newSignature[0]) == CompanyIndex && Convert.ToInt32(newSignature[1]) == CostCenterID)
                    {
                        values.Add("Signature", "1");
                        return this.Request.CreateResponse(HttpStatusCode.OK, values);
                    }
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
        }

        /// <summary>
        /// Works the same way as ReadItemByBarCode, using the DotMatrixPrint setting and replying
        /// with the key "DotMatrixPrint".
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage DotMatrixPrint(int CompanyIndex, int CostCenterID)
        {
            try
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                string[] IsDotMatrix = System.Configuration.ConfigurationManager.AppSettings["DotMatrixPrint"].ToString().Split(',');
                foreach (var DotMatrix in IsDotMatrix)
                {
                    string[] newDotMatrix = DotMatrix.ToString().Split('~');

                    if (newDotMatrix.Length >= 1 && Convert.ToInt32(newDotMatrix[0]) == CompanyIndex && Convert.ToInt32(newDotMatrix[1]) == CostCenterID)
                    {
                        values.Add("DotMatrixPrint", "1");
                        return this.Request.CreateResponse(HttpStatusCode.OK, values);
                    }
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
        }


        /// <summary>
        /// Both parameters are ignored; the answer depends only on the global PDFPrintPath setting.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage PDFPrintPath(int CompanyIndex, int CostCenterID)
        {
            try
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                string PDFPrintPath = System.Configuration.ConfigurationManager.AppSettings["PDFPrintPath"].ToString();
                // The flag is set for any value other than an empty string or "1". The path itself
                // is not returned, only "1" under the key PDFPrintPath. A missing setting throws
                // at ToString and is answered by the catch.
                if (PDFPrintPath != "" && PDFPrintPath != "1")
                {
                    values.Add("PDFPrintPath", "1");
                    return this.Request.CreateResponse(HttpStatusCode.OK, values);
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No Record Found");
            }
        }

        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetBarCodeDefinition(int CompanyIndex, int CostCenterID)
        {
            try
            {
                // User and language are fixed at 1 here rather than taken from the caller; only
                // the company comes from the request.
                PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                PACT.COMMON.SessionManager.UserID = 1;
                PACT.COMMON.SessionManager.LanguageID = 1;
                // Picks layouts for the cost center whose Bodyxml is shorter than 10 characters,
                // returning their definition and barcode XML as BarcodeDef and BarcodeProp. A null
                // Bodyxml gives a null length, which fails the comparison, so those rows are
                // excluded.
                string sqlsb = "select DefinitionXML BarcodeDef,BarcodeXml BarcodeProp from ADM_DocBarcodeLayouts WITH(NOLOCK) \r\n" +
                            "                                      where CostCenterID=" + CostCenterID + " and  len(Bodyxml)<10";
                DataSet dsXml = GetDataSet(sqlsb);
                if (dsXml != null && dsXml.Tables.Count > 0)
                {
                    return this.Request.CreateResponse(HttpStatusCode.OK, dsXml.Tables[0]);
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, "No BarCode Definition Found");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No BarCode Definition Found");
            }
        }


        /// <summary>
        /// Despite its name, CCValuesXML is parsed as a JSON object of string pairs. It must
        /// contain CompanyID, UserID, LangID, POSItemCodeDimension, StockCode and SpName; a missing
        /// key throws, and the catch returns the still-empty list.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetProductByExternFunc(string CCValuesXML)
        {
            List<Dictionary<string, string>> ccValues = new List<Dictionary<string, string>>();
            List<List<Dictionary<string, string>>> allctrlsinfo = new List<List<Dictionary<string, string>>>();
            Dictionary<string, string> ccValue = new Dictionary<string, string>();
            try
            {
                Dictionary<string, string> objCCValues = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(CCValuesXML);

                PACT.COMMON.SessionManager.CompanyIndex = Convert.ToInt32(objCCValues["CompanyID"]);
                PACT.COMMON.SessionManager.UserID = Convert.ToInt32(objCCValues["UserID"]);
                PACT.COMMON.SessionManager.LanguageID = Convert.ToInt32(objCCValues["LangID"]);
                // The dimension ID chooses the lookup table through GetTableName. For example, 3
                // sends "INV_Product" and 50005 sends "COM_Salesman", with the raw ID also passed
                // as the third parameter.
                string TableName = GetTableName(Convert.ToInt32(objCCValues["POSItemCodeDimension"]));
                // The stored procedure named by SpName receives five values in this order: stock
                // code, table name, dimension ID, user ID, language ID.
                ArrayList parameters = new ArrayList();
                parameters.Add(Convert.ToString(objCCValues["StockCode"]));
                parameters.Add(TableName);
                parameters.Add(Convert.ToInt32(objCCValues["POSItemCodeDimension"]));
                parameters.Add(PACT.COMMON.SessionManager.UserID);
                parameters.Add(PACT.COMMON.SessionManager.LanguageID);
                PACT.DBHandler.DBHandler DB = new PACT.DBHandler.DBHandler();
                DataSet ds = DB.GetData(PACT.COMMON.SessionManager.CompanyIndex, parameters, Convert.ToString(objCCValues["SpName"]));

                if (ds != null && ds.Tables.Count > 0)
                {
                    DataTable dtitemvalues = ds.Tables[0];

                    // Only the first row is read, with each column stored as a string under its
                    // column name. A result with no rows throws at Rows[0], and the catch then
                    // returns an empty list.
                    for (int i = 0; i < dtitemvalues.Columns.Count; i++)
                    {
                        ccValue.Add(dtitemvalues.Columns[i].ColumnName, dtitemvalues.Rows[0][dtitemvalues.Columns[i].ColumnName].ToString());
                    }
                    ccValues.Add(ccValue);
                }
                else { return null; }
                // The single-row dictionary is wrapped twice, so the client receives a list
                // holding one list holding one object.
                allctrlsinfo.Add(ccValues);
                return this.Request.CreateResponse(HttpStatusCode.OK, allctrlsinfo);
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, ccValues);
            }
        }

        /// <summary>
        /// Calls the stored procedure spName with the comma-separated values from ipparams,
        /// followed by the user and language IDs. The reply holds only the first row of the first
        /// table.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetExternalFuncData(int CompanyIndex, int mode, string spName, string ipparams, int UserID, int RoleID, int LanguageID)
        {
            List<Dictionary<string, string>> ccValues = new List<Dictionary<string, string>>();
            Dictionary<string, string> ccValue = new Dictionary<string, string>();

            try
            {
                PACT.DBHandler.DBHandler DB = new PACT.DBHandler.DBHandler();
                ArrayList parameters = new ArrayList();

                PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                PACT.COMMON.SessionManager.UserID = UserID;
                PACT.COMMON.SessionManager.RoleID = RoleID;
                PACT.COMMON.SessionManager.LanguageID = LanguageID;
                // Empty items are dropped rather than sent as empty strings, so later values move
                // up. For example, "10,,A" sends ["10", "A", UserID, LanguageID].
                string[] objipparams = ipparams.Split(',');

                for (int i = 0; i < objipparams.Count(); i++)
                {
                    if (objipparams[i] != "")
                    {
                        parameters.Add(objipparams[i].ToString());
                    }
                }
                parameters.Add(PACT.COMMON.SessionManager.UserID);
                parameters.Add(PACT.COMMON.SessionManager.LanguageID);
                DataSet ds = DB.GetData(PACT.COMMON.SessionManager.CompanyIndex, parameters, spName);
                // With no DataSet or no tables the reply is the text "No Data Found". A table with
                // no rows instead throws at Rows[0], and the catch returns an empty list.
                if (ds != null && ds.Tables.Count > 0)
                {
                    DataTable dtitemvalues = ds.Tables[0];

                    for (int i = 0; i < dtitemvalues.Columns.Count; i++)
                    {
                        ccValue.Add(dtitemvalues.Columns[i].ColumnName, dtitemvalues.Rows[0][dtitemvalues.Columns[i].ColumnName].ToString());
                    }
                    ccValues.Add(ccValue);
                }
                else { return this.Request.CreateResponse(HttpStatusCode.OK, "No Data Found"); }
                return this.Request.CreateResponse(HttpStatusCode.OK, ccValues);
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, ccValues);
            }
        }

        /// <summary>
        /// Returns name/value rows for a fixed set of preference names across cost centers 3, 16,
        /// 76 and 101; the CostCenterID argument is not used in the query.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetCostCenterPrefereces(int CompanyIndex, int CostCenterID)
        {
            try
            {
                // User and language are fixed at 1, as in GetBarCodeDefinition.
                PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                PACT.COMMON.SessionManager.UserID = 1;
                PACT.COMMON.SessionManager.LanguageID = 1;

                // Each costcenterid is paired with its own allowed names, so a name is returned
                // only for the cost center it is listed under. For example, DueDateCheck is
                // returned only when it belongs to cost center 101.
                string sqlsb = "select name,value from com_costcenterpreferences WITH(NOLOCK) where (costcenterid=3 \r\n" +
                                "                                and (name='TempPartProduct' or name='BinFilterDim' or name='BarcodeDimension' or name='Waistage' or name='NoOfBins' or name='ExcludeHoldBins' or name='BinsDimension' or name='ConsolidatedBins' or name='ProductWiseBins' or name='bincapacityonVolume' or name='AutoSelectBins' or name='DonotExceedCapacity'))\r\n" +
                                "                                or (costcenterid=16 and name in('AllowNegativebatches','BatchFilterDim','ExcludeHold','ExcludeReserve'))\r\n" +
                                "                                or (costcenterid=76 and (name='JobDimension' or name='JobFilterDim' or name='JobRemainingQty' or name='BomDimension' or name='StageDimension')\r\n" +
                                "                                or (costcenterid=101 and name='DueDateCheck'))";
                DataSet dsXml = GetDataSet(sqlsb);

                if (dsXml != null && dsXml.Tables.Count > 0)
                {
                    return this.Request.CreateResponse(HttpStatusCode.OK, dsXml.Tables[0]);
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, "No CostCenterPreferences Found");
            }
            catch (Exception)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "No CostCenterPreferences Found");
            }
        }

        #endregion //Script for URD

        #region FILLDOCPREFIX


        /// <summary>
        /// FillDocumentPrefix
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage FillDocumentPrefix(int CompanyIndex, int CostCenterID, int LocID,
            int DivID, string UserName, int UserID, int RoleID, int LanguageID, int EmpCode)
        {
            // Uses the same eight-value call as GetCostCenterDefDetails but returns table 4 of the
            // definition DataSet. EmpCode is accepted but not used.
            DataSet ds = null;
            try
            {
                PACT.DBHandler.DBHandler DB = new PACT.DBHandler.DBHandler();
                PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                PACT.COMMON.SessionManager.UserID = UserID;
                PACT.COMMON.SessionManager.RoleID = RoleID;
                PACT.COMMON.SessionManager.LanguageID = LanguageID;
                ArrayList parameters = new ArrayList();
                // Mapping -1001 and -1002 to 40089 must happen before the first parameter is
                // added, because that parameter carries the mapped ID.
                if (CostCenterID == -1001 || CostCenterID == -1002)
                {
                    CostCenterID = 40089;
                    PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                    PACT.COMMON.SessionManager.UserID = UserID;
                    PACT.COMMON.SessionManager.RoleID = RoleID;
                    PACT.COMMON.SessionManager.LanguageID = LanguageID;
                    parameters.Add(CostCenterID);
                }
                else
                {
                    parameters.Add(CostCenterID);
                }
                if (LocID > 0)
                {
                    parameters.Add(LocID);
                }
                else
                {
                    parameters.Add("");
                }
                if (DivID > 0)
                {
                    parameters.Add(DivID);
                }
                else
                {
                    parameters.Add("");
                }
                parameters.Add("");
                parameters.Add(UserName);
                parameters.Add(UserID);
                parameters.Add(RoleID);
                parameters.Add(LanguageID);
                // Both location and division are optional; values of zero or less become empty
                // strings in the list.
                ds = DB.GetDocumentDefinition(CompanyIndex, parameters);

                // A DataSet with fewer than five tables throws here, and the error text comes back
                // with status 200.
                return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[4]);
            }
            catch (Exception Ex)
            {
                return this.Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + Ex.Message);
            }
        }

        /// <summary>
        /// Same parameter building as FillDocumentPrefix, but the reply is table 8 of the
        /// definition DataSet.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage FillDynamicDocumentPrefix(int CompanyIndex, int CostCenterID, int LocID,
            int DivID, string UserName, int UserID, int RoleID, int LanguageID, int EmpCode)
        {
            DataSet ds = null;
            try
            {
                PACT.DBHandler.DBHandler DB = new PACT.DBHandler.DBHandler();
                PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                PACT.COMMON.SessionManager.UserID = UserID;
                PACT.COMMON.SessionManager.RoleID = RoleID;
                PACT.COMMON.SessionManager.LanguageID = LanguageID;
                ArrayList parameters = new ArrayList();
                // As in the other definition calls, -1001 and -1002 both load cost center 40089.
                if (CostCenterID == -1001 || CostCenterID == -1002)
                {
                    CostCenterID = 40089;
                    PACT.COMMON.SessionManager.CompanyIndex = CompanyIndex;
                    PACT.COMMON.SessionManager.UserID = UserID;
                    PACT.COMMON.SessionManager.RoleID = RoleID;
                    PACT.COMMON.SessionManager.LanguageID = LanguageID;
                    parameters.Add(CostCenterID);
                }
                else
                {
                    parameters.Add(CostCenterID);
                }
                if (LocID > 0)
                {
                    parameters.Add(LocID);
                }
                else
                {
                    parameters.Add("");
                }
                if (DivID > 0)
                {
                    parameters.Add(DivID);
                }
                else
                {
                    parameters.Add("");
                }
                parameters.Add("");
                parameters.Add(UserName);
                parameters.Add(UserID);
                parameters.Add(RoleID);
                parameters.Add(LanguageID);
                // The returned DataSet must contain at least nine tables for the Tables[8] reads
                // below to succeed.
                ds = DB.GetDocumentDefinition(CompanyIndex, parameters);
                DataTable dt = new DataTable();


                if (ds != null && ds.Tables.Count > 0 && ds.Tables[8].Rows.Count > 0)
                {
                    DataView dv = new DataView();
                    dv = ds.Tables[8].AsDataView();
                    dv.RowFilter = "Isdefault = True";
                    if (dv.Count > 0)
                    {
                        dt = dv.ToTable();
                    }
                }

                // Table 8 is sent as loaded, with all its rows, not only those where Isdefault is
                // true.
                return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[8]);

            }
            catch (Exception Ex)
            {
                // Failures return 200 OK with the exception message prefixed by "ErrorMessage:".
                return this.Request.CreateResponse(HttpStatusCode.OK, "ErrorMessage:" + Ex.Message);
            }
        }
        #endregion //FILLDOCPREFIX
    }
}
