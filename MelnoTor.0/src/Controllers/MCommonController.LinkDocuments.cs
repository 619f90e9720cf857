/*
 * Rebuilds a per-request user context in SessionManager from request arguments, then loads data
 * through the database handler or a document view model and returns it as JSON.
 * GetSerialNumberScreenDetails flattens every table of a DataSet into lists of column-name/string
 * dictionaries. GetLinkedDocuments builds the document screen for CCID and pushes account and
 * dimension selections into its list controls. It then fetches the linkable vouchers and labels
 * each with cost-centre names from a summary procedure. GetLinkDocumentCheckedData restores the
 * screen grid from posted JSON rows and replays a link-document check toggle. In every method the
 * SessionManager assignments come before the session helpers, the view model and the database
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Script.Serialization;
using System.Web.Http;
using Newtonsoft.Json;
using System.Data.OleDb;
using System.Web.UI.WebControls;
using PACT.COMMON;
using PACT.VIEWMODEL;
using PACT.MODEL;
using MelnoTor._0.Controllers;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
       

        #region Controller Methods

        #region Admin module methods

        /// <summary>
        /// Referencearray must be a JSON object with string values. The keys CompanyID, UserID,
        /// LangID, ProductID, DetailsID, DocID, DivID, LocID and Srnos are read through the
        /// indexer, so a missing key throws KeyNotFoundException.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetSerialNumberScreenDetails(String Referencearray)
        {

        	 List<List<Dictionary<string, string>>> finalvalue = new List<List<Dictionary<string, string>>>();
             Dictionary<string, string> jsonData = JsonConvert.DeserializeObject<Dictionary<string, string>>(Referencearray);           
            
	         // These session values are set before the database call. CompanyIndex is also passed
	         // explicitly as the handler's first argument.
	         SessionManager.IsWebApplication = true;
	         SessionManager.CompanyIndex = Convert.ToInt32(jsonData["CompanyID"]);
	         SessionManager.UserID = Convert.ToInt32(jsonData["UserID"]);	        
	         SessionManager.LanguageID = Convert.ToInt32(jsonData["LangID"]);

            // The list is positional, so its order must match what GetSerialNumberScreenDetails on
            // the handler expects. A null or empty ProductID becomes "0", a null DetailsID, DivID
            // or LocID converts to 0, and the session user and language go last.
            ArrayList prm = new ArrayList();
            prm.Add(!string.IsNullOrEmpty(jsonData["ProductID"]) ? jsonData["ProductID"] : "0");
            prm.Add(Convert.ToInt64(jsonData["DetailsID"]));
            prm.Add(jsonData["DocID"]);
            prm.Add(Convert.ToInt32(jsonData["DivID"]));
            prm.Add(Convert.ToInt32(jsonData["LocID"]));
            prm.Add(Convert.ToString(jsonData["Srnos"]));

            prm.Add(SessionManager.UserID);
            prm.Add(SessionManager.LanguageID);

            PACT.DBHandler.DBHandler dbHandler = null;
            DataSet dataSetValues = null;
       
            dbHandler = new PACT.DBHandler.DBHandler();
         
            //API call for datbase
            dataSetValues = dbHandler.GetSerialNumberScreenDetails(SessionManager.CompanyIndex, prm);


            // With a null DataSet or no tables, finalvalue stays empty and the response is an
            // empty JSON array.
            if (dataSetValues != null && dataSetValues.Tables.Count > 0)
         	{
	            List<Dictionary<string, string>> listValues = new List<Dictionary<string, string>>();
	            Dictionary<string, string> dictValues = new Dictionary<string, string>();
	            for (int i = 0; i < dataSetValues.Tables.Count; i++)
	            {
	                // A fresh list is started for every table, and a table with no rows still adds
	                // an empty list. The outer list therefore keeps one entry per table in table
	                // order, for example [[...],[],[...]] when only the second of three tables is
	                // empty.
	                listValues = new List<Dictionary<string, string>>();
	                if (dataSetValues.Tables[i] != null && dataSetValues.Tables[i].Rows.Count > 0)
	                {
		                for (int j = 0; j < dataSetValues.Tables[i].Rows.Count; j++)
		                {
		                    dictValues = new Dictionary<string, string>();
		                    for (int k = 0; k < dataSetValues.Tables[i].Columns.Count; k++)
		                    {

		                        // Each cell is turned into a string, so DBNull becomes an empty
		                        // string. Column names are unique within a DataTable, so Add never
		                        // meets a duplicate key for one row.
		                        dictValues.Add(dataSetValues.Tables[i].Columns[k].ColumnName, dataSetValues.Tables[i].Rows[j][dataSetValues.Tables[i].Columns[k].ColumnName].ToString());
		                    }

		                    listValues.Add(dictValues);
		                }
	            	}
	                finalvalue.Add(listValues);
	            }
       		}
          
            return Request.CreateResponse(HttpStatusCode.OK, finalvalue);
        }







        /// <summary>
        /// String arguments arrive wrapped in JSON quotes, and "-1" stands for no value in DueDate
        /// and DimWhere. DimWhere, when given, is a JSON object that maps a control's DBColumnID to
        /// the id it should select.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLinkedDocuments(string SelectedValue, DateTime DocDate, string DueDate,int CompanyIndex,int CCID,
            int UserID, int LanguageID, int RoleID, string UserName,int LocID,int DivID,int DrAcc,int CrAcc,string DimWhere,int SelectedDocID)
        {
            Dictionary<string, string> getLinked = new Dictionary<string, string>();

            // Escaped quotes are unescaped first, then the outer quotes are trimmed. For example,
            // \"ABC\" becomes "ABC" and then ABC.
            UserName=UserName.Replace("\\\"", "\"");
        	UserName=UserName.Trim('"');

            SelectedValue = SelectedValue.Replace("\\\"", "\"");
            SelectedValue = SelectedValue.Trim('"');

            DueDate = DueDate.Replace("\\\"", "\"");
            DueDate = DueDate.Trim('"');
            // An empty DueDate later makes GetLinkDetails receive an empty due-date string and
            // leaves the screen's DueDate untouched.
            if(DueDate=="-1"){
                DueDate="";
            }
            
            DimWhere = DimWhere.Replace("\\\"", "\"");
        	DimWhere = DimWhere.Trim('"');
            
            // This dictionary stays empty when DimWhere is "-1". An empty dictionary also skips
            // the whole custom-tab loop further down.
            Dictionary<string, string> jsonData = new Dictionary<string, string>();
        	if(DimWhere!="-1")
        		jsonData = JsonConvert.DeserializeObject<Dictionary<string, string>>(DimWhere);

        	
            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.LanguageID = LanguageID;
            SessionManager.RoleID = RoleID;
            SessionManager.LocationID=LocID;
            SessionManager.DivisionID=DivID;

            // Both helpers run only after the SessionManager fields above hold this request's
            // values, and before the view model is built.
            FillSessionMangerPreferences();
        
            GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);

             // The view model for CCID is built after session setup. SelectedDocID replaces its
             // DocID only when it is positive.
             AddEditDocumentViewModel transactionAddEDitModel = new AddEditDocumentViewModel(CCID, "", false);
            if(SelectedDocID>0)
            	transactionAddEDitModel.ScreenObject.DocID=SelectedDocID;

            // Only visible list controls in the header get a selection. CreditAccount takes CrAcc,
            // DebitAccount takes DrAcc, and any other control takes the DimWhere value under its
            // DBColumnID if that key is present. Both list-control types follow identical rules.
            for(int i = 0; i < transactionAddEDitModel.ScreenObject.HeaderFields.Count; i++)
            {
                if (transactionAddEDitModel.ScreenObject.HeaderFields[i] is PactListBoxData)
                {
                    PactListBoxData ControlList = (PactListBoxData)transactionAddEDitModel.ScreenObject.HeaderFields[i];
                    if (ControlList.Visible)
                    {                        

                        if(ControlList.Visible && ControlList.DBColumnName=="CreditAccount")
                        {
                        	ControlList.SelectedValue=CrAcc;
                        }
                        else if(ControlList.Visible && ControlList.DBColumnName=="DebitAccount")
                        {
                        	ControlList.SelectedValue=DrAcc;
                        }
                        else if(ControlList.Visible)
                        {
                            if(jsonData.ContainsKey(ControlList.DBColumnID.ToString()))
                                ControlList.SelectedValue=Convert.ToInt64(jsonData[ControlList.DBColumnID.ToString()]);
                        }
                        
                    }
                }
                else if (transactionAddEDitModel.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                {
                    PactCodeNameListBoxData ControlList = (PactCodeNameListBoxData)transactionAddEDitModel.ScreenObject.HeaderFields[i];
                    if (ControlList.Visible)
                    {                        
                        if (ControlList.Visible && ControlList.DBColumnName == "CreditAccount")
                        {
                            ControlList.SelectedValue = CrAcc;
                        }
                        else if (ControlList.Visible && ControlList.DBColumnName == "DebitAccount")
                        {
                            ControlList.SelectedValue = DrAcc;
                        }
                        else if (ControlList.Visible)
                        {
                            if (jsonData.ContainsKey(ControlList.DBColumnID.ToString()))
                                ControlList.SelectedValue = Convert.ToInt64(jsonData[ControlList.DBColumnID.ToString()]);
                        }                        
                    }
                }
            }

            int CCID1 = 0;
            string CCWHERE = "";
            string TempCCWhere = "";
            // Custom-tab list controls take their selection from DimWhere by DBColumnID. When a
            // matched control has a CCID above 50000, its CCID and selected value are remembered.
            // If several such controls match, the last one visited wins.
            for (int i = 0; i < transactionAddEDitModel.ScreenObject.CustomTab.Pages.Count && jsonData.Count > 0; i++)
            {
                for (int j = 0; j < transactionAddEDitModel.ScreenObject.CustomTab.Pages[i].Fields.Count; j++)
                {
                    if (transactionAddEDitModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactListBoxData)
                    {
                        PactListBoxData ControlList = (PactListBoxData)transactionAddEDitModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (ControlList.Visible)
                        {

                            if (jsonData.ContainsKey(ControlList.DBColumnID.ToString()))
                            {
                                ControlList.SelectedValue=Convert.ToInt64(jsonData[ControlList.DBColumnID.ToString()]);
                                if(ControlList.CCID>50000)
                                {
                                    CCID1 = ControlList.CCID;
                                    CCWHERE = ControlList.SelectedValue.ToString();
                                }
                            }
                        }
                    }
                    else if (transactionAddEDitModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactCodeNameListBoxData)
                    {
                        PactCodeNameListBoxData ControlList = (PactCodeNameListBoxData)transactionAddEDitModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (ControlList.Visible)
                        {                            
                            if (jsonData.ContainsKey(ControlList.DBColumnID.ToString()))
                            {
                                ControlList.SelectedValue = Convert.ToInt64(jsonData[ControlList.DBColumnID.ToString()]);
                                if (ControlList.CCID > 50000)
                                {
                                    CCID1 = ControlList.CCID;
                                    CCWHERE = ControlList.SelectedValue.ToString();
                                }
                            }
                        }
                    }                    
                }
            }

            if (CCWHERE != "")
            {
                // For example, CCID1 50003 with selected value 12 gives " and DCM.dcCCNID3=12".
                // This fragment is passed on to the cost-centre summary procedure.
                TempCCWhere = " and DCM.dcCCNID" + Convert.ToString(Convert.ToInt32(CCID1) - 50000) + "=";
                TempCCWhere += CCWHERE.ToString();
            }

            DataSet vouchersDS = new DataSet();

            // This selects the LinkCombo item whose Value equals SelectedValue; if several items
            // match, the last one stays selected. SelectedValue is then assigned directly whether
            // or not any item matched.
            for (int i = 0; i < transactionAddEDitModel.ScreenObject.Link.LinkCombo.Items.Count; i++)
            {
                if (transactionAddEDitModel.ScreenObject.Link.LinkCombo.Items[i].Value == SelectedValue)
                    transactionAddEDitModel.ScreenObject.Link.LinkCombo.SelectedItem = transactionAddEDitModel.ScreenObject.Link.LinkCombo.Items[i];
            }

            transactionAddEDitModel.ScreenObject.Link.LinkCombo.SelectedValue = SelectedValue;
            // With an empty SelectedValue nothing is loaded, vouchersDS stays without tables, and
            // the final return sends an empty DataTable.
            if (transactionAddEDitModel.ScreenObject.Link.LinkCombo.SelectedValue != "")
            {
                transactionAddEDitModel.ScreenObject.Link.DocumentList.Visible = true;
                transactionAddEDitModel.ScreenObject.Link.VouchersList = null;

                if(DueDate!="")
                    transactionAddEDitModel.ScreenObject.DueDate.Date = Convert.ToDateTime(DueDate);

                // Both dates are formatted as dd/MMM/yyyy. DueDate is parsed with
                // Convert.ToDateTime, so its text must parse under the current culture.
                if(DueDate!=null && DueDate.ToString()!="")
                    vouchersDS = transactionAddEDitModel.ScreenObject.GetLinkDetails(Convert.ToInt64(transactionAddEDitModel.ScreenObject.Link.LinkCombo.SelectedValue), DocDate.ToString("dd/MMM/yyyy"), Convert.ToDateTime(DueDate).ToString("dd/MMM/yyyy"));
                else
                    vouchersDS = transactionAddEDitModel.ScreenObject.GetLinkDetails(Convert.ToInt64(transactionAddEDitModel.ScreenObject.Link.LinkCombo.SelectedValue), DocDate.ToString("dd/MMM/yyyy"), "");

                
                // The added column holds, for each voucher, the cost-centre names joined by "  -
                // ". It is filled only when the summary below returns rows.
                vouchersDS.Tables[0].Columns.Add("VoucherDetails");
                string docInfo = "";

                if(vouchersDS.Tables.Count>0 && vouchersDS.Tables[0].Columns.Contains("voucherno")) 
                {
                    // Positional parameters for spCom_GetCostCenterSummary. Among them are the
                    // CCID filter fragment, the division, the location, the document date, the
                    // selected link value, the user, the language and the role.
                    System.Collections.ArrayList arl=new System.Collections.ArrayList();
                    
                    arl.Add(278);
                    arl.Add(-1);
                    arl.Add(1000);
                    arl.Add(TempCCWhere);
                    arl.Add(DivID.ToString());
                    arl.Add(LocID.ToString());
                    arl.Add("0");
                    arl.Add(Convert.ToDateTime(DocDate).ToString("dd/MMM/yyyy"));
                    arl.Add(null);
                    arl.Add(SelectedValue);
                    arl.Add(UserID);
                    arl.Add(LanguageID);
                    arl.Add(0);
                    arl.Add(0);
                    arl.Add(1);
                    arl.Add(RoleID);

                    Models.General objGen = new Models.General();
                    DataSet ds = objGen.Get(SessionManager.CompanyIndex,
                    arl, "spCom_GetCostCenterSummary");

                    // Each voucher row is matched by DocID against the summary rows' NodeID, and
                    // the first match builds the label. The label reads columns CCNAME0, CCNAME1
                    // and so on up to one less than the column count, skipping any name already
                    // contained in the text. For example, North, North and Retail give "North  -
                    // Retail". Because the test is substring-based, a name such as Nor would also
                    // be skipped after North.
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count >0) {

                        for (int i = 0; i < vouchersDS.Tables[0].Rows.Count; i++)
                        {
                            docInfo="";
                            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                            {                                
                                // docInfo is reset for every summary row, so a voucher with no
                                // matching NodeID ends with an empty label.
                                docInfo="";
                                if(Convert.ToInt32(vouchersDS.Tables[0].Rows[i]["DocID"]) == Convert.ToInt32(ds.Tables[0].Rows[j]["NodeID"]))
                                {
                                    for (int k = 0; k < ds.Tables[0].Columns.Count; k++)
                                    {
                                        if(ds.Tables[0].Columns.Contains("CCNAME"+k.ToString()))
                                        {
                                            if(docInfo=="")
                                                docInfo=Convert.ToString(ds.Tables[0].Rows[j]["CCNAME"+k.ToString()]);
                                            else if(!docInfo.Contains(Convert.ToString(ds.Tables[0].Rows[j]["CCNAME"+k.ToString()])))
                                                docInfo=docInfo+"  -  "+Convert.ToString(ds.Tables[0].Rows[j]["CCNAME"+k.ToString()]);
                                        }
                                    }
                                    // Stops at the first summary row whose NodeID matches, so
                                    // later rows for the same node are ignored.
                                    break;
                                }
                            }
                            vouchersDS.Tables[0].Rows[i]["VoucherDetails"]=docInfo;
                        }

                    // Returns early with the labelled table. If the summary returns no rows,
                    // execution falls through to the pending-list step instead.
                    return Request.CreateResponse(HttpStatusCode.OK, vouchersDS.Tables[0]);
                    }
                    
                }
                // Reached when the summary was empty. The unlabelled vouchers are handed to the
                // view model as a DataView, and FillPendingList is run before the table is
                // returned.
                if(vouchersDS.Tables.Count>0 && vouchersDS.Tables[0].Columns.Contains("voucherno"))
                {
                    transactionAddEDitModel.ScreenObject.Link.VouchersList = vouchersDS.Tables[0].AsDataView();                    
                    transactionAddEDitModel.ScreenObject.FillPendingList(true);
                }
            }
            // Table 0 is returned when present, otherwise an empty DataTable, so the client always
            // receives a table.
            return Request.CreateResponse(HttpStatusCode.OK, vouchersDS.Tables.Count > 0 ? vouchersDS.Tables[0] : new DataTable());
        }

        /// <summary>
        /// GridData is a JSON array of grid rows keyed by column name, or "-1" for none. ChkName,
        /// ChkValue and IsChecked describe the check toggle to replay against the link list chosen
        /// by drpValue.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage GetLinkDocumentCheckedData(string drpValue, string ChkName, string ChkValue, bool IsChecked,String GridData, 
            int CompanyIndex, int CCID, int UserID, int LanguageID, int RoleID, string UserName,bool IsOffline)
        {
            UserName=UserName.Replace("\\\"", "\"");
        	UserName=UserName.Trim('"');

        	drpValue=drpValue.Replace("\\\"", "\"");
        	drpValue=drpValue.Trim('"');

        	ChkValue=ChkValue.Replace("\\\"", "\"");
        	ChkValue=ChkValue.Trim('"');

        	ChkName=ChkName.Replace("\\\"", "\"");
        	ChkName=ChkName.Trim('"');

        	GridData = GridData.Replace("\\\"", "\"");
        	GridData = GridData.Trim('"');

            List<Dictionary<string, string>> GridJsonData = new List<Dictionary<string, string>>();
            if (GridData == "-1"){
                GridData = "";
            }else{                
                GridJsonData = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(GridData);
            }

        	List<List<Dictionary<string, string>>> finalValue = new List<List<Dictionary<string, string>>>();

            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = CompanyIndex;
            SessionManager.UserID = UserID;
            SessionManager.UserName = UserName;
            SessionManager.LanguageID = LanguageID;
            SessionManager.RoleID = RoleID;
            
            FillSessionMangerPreferences();
            RefreshListViewDef();
        
            GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);

            AddEditDocumentViewModel transactionAddEDitModel = new AddEditDocumentViewModel(CCID, "", false);

            // Fills GridColumnType with each grid column's CLR type name, for example "Double" or
            // "Int64". Only columns not already listed are added, so existing entries are kept.
            for (int i = 0; i < transactionAddEDitModel.ScreenObject.GridData.Columns.Count; i++)
            {
                if (!transactionAddEDitModel.ScreenObject.GridColumnType.ContainsKey(transactionAddEDitModel.ScreenObject.GridData.Columns[i].ColumnName))
                    transactionAddEDitModel.ScreenObject.GridColumnType.Add(transactionAddEDitModel.ScreenObject.GridData.Columns[i].ColumnName, transactionAddEDitModel.ScreenObject.GridData.Columns[i].DataType.Name);
            }


            // Posted row i is written into GridData row i, so the grid must already hold at least
            // as many rows as were posted. Which columns to copy is decided from the keys of the
            // first posted row, so every later row must carry the same keys.
            for(int i=0;i<GridJsonData.Count;i++)
            {
                for (int j = 0; j < transactionAddEDitModel.ScreenObject.GridData.Columns.Count; j++)
                {
                    if(GridJsonData[0].ContainsKey(transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()) && transactionAddEDitModel.ScreenObject.GridData.Columns.Contains(transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName) 
                        && transactionAddEDitModel.ScreenObject.GridColumnType.ContainsKey(transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName))
                    {
                        // Values are converted by column type. An empty Double or Int64 becomes 0,
                        // an empty DateTime leaves the cell unchanged, and a String is copied as
                        // is. For example, "12.5" in a Double column stores 12.5. Columns of any
                        // other type are not written.
                        switch (transactionAddEDitModel.ScreenObject.GridColumnType[transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()])
                        {
                            case "Double":
                                transactionAddEDitModel.ScreenObject.GridData.Rows[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName] = GridJsonData[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName] == "" ? (double?)0 : Convert.ToDouble(GridJsonData[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName]);
                                break;
                            case "DateTime":
                                if(GridJsonData[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()] != "")
                                    transactionAddEDitModel.ScreenObject.GridData.Rows[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName] = Convert.ToDateTime(GridJsonData[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);                                            
                                break;
                            case "Int64":
                                transactionAddEDitModel.ScreenObject.GridData.Rows[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName] = GridJsonData[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()] == "" ? 0 : Convert.ToInt64(GridJsonData[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                break;
                            case "String":
                                transactionAddEDitModel.ScreenObject.GridData.Rows[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName] = GridJsonData[i][transactionAddEDitModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()];
                                break;
                        }
                    }
                }
            }

            if (transactionAddEDitModel != null)
            {

                // LinkCombo is set to drpValue before the check handler runs, so the toggle
                // applies to the chosen link document. The resulting screen state is then gathered
                // by GetDocumentCheckedData, with IsOffline passed through.
                CheckedListBoxItem CBCheckedlist = new CheckedListBoxItem(ChkName,ChkValue, IsChecked);

                transactionAddEDitModel.ScreenObject.Link.LinkCombo.SelectedValue = drpValue;
                transactionAddEDitModel.OnLinkDocumentCheckedChanged(CBCheckedlist);

                finalValue = GetDocumentCheckedData(transactionAddEDitModel,IsOffline);
            }
            return Request.CreateResponse(HttpStatusCode.OK, finalValue);
        }

        #endregion



        #endregion

    }       

}
