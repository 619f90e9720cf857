/*
 * Serves two POST endpoints that build link data for a document screen from one or more vouchers.
 * Both copy the caller's identity and company into SessionManager and build an
 * AddEditDocumentViewModel for the requested CCID. They then preset its visible list-box fields:
 * CreditAccount and DebitAccount from CrAcc and DrAcc, and the others from a DimWhere JSON map
 * keyed by DBColumnID. SelectiveLinkData loads a LinkDocument for the vouchers, fills blank lookup
 * names through a cost-center query and returns the candidate rows as flat string maps.
 * SelectiveLinkfinalData can also position the screen on an existing document, copy posted grid
 * values in and mark the chosen voucher rows with quantities and batch XML. It returns what
 * GetLoadDocumentCheckedData produces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.VIEWMODEL;
using PACT.VIEWMODEL.Base;
using PACT.VIEWMODEL.Reports;
using Newtonsoft.Json;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Returns the linkable rows of the vouchers in VNo for screen CCID, each row as a
        /// column-name to string map that also carries IsCart and VoucherNo entries.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SelectiveLinkData([FromBody] clsSelectiveLinkData objLink)
        {
            string VoucherNoStr = "";
            string GridDataStr = "";
            string UserName = "";
            string DimWhere = "";
            UserName = objLink.UserName;
            VoucherNoStr = objLink.VNo;
            GridDataStr = objLink.GridData;
            DimWhere = objLink.DimWhere;

            #region Gettting Call data from SmartApp

            List<Dictionary<string, string>> VGridData = new List<Dictionary<string, string>>();


            // "-1" means no grid rows were sent; any other value must be a JSON array of string
            // maps, or DeserializeObject throws.
            if (GridDataStr == "-1")
            {
                GridDataStr = "";
            }
            else
            {
                VGridData = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(GridDataStr);
            }

            // DimWhere maps a field's DBColumnID, as a string, to the value to preselect:
            // {"50012":"7"} sets the visible list box with DBColumnID 50012 to 7. A null DimWhere
            // becomes "", which deserializes to null, so the ?? falls back to an empty map and no
            // dimension is preset.
            Dictionary<string, string> DDimWhere = JsonConvert.DeserializeObject<Dictionary<string, string>>(DimWhere ?? "") ?? new Dictionary<string, string>();

            #endregion Gettting Call data from SmartApp


            List<List<Dictionary<string, string>>> Result = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> Data = new List<Dictionary<string, string>>();

            #region InitilizeData
            // These values must be set before the three calls below. GetSessionManger receives
            // them explicitly, and the cost-center lookup further down reads SessionManager.UserID
            // and LanguageID.
            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = objLink.CompanyIndex;
            SessionManager.UserID = objLink.UserID;
            SessionManager.UserName = objLink.UserName;
            SessionManager.LanguageID = objLink.LanguageID;
            SessionManager.RoleID = objLink.RoleID;
            SessionManager.LocationID = objLink.LocID;
            SessionManager.DivisionID = objLink.DivID;
            FillSessionMangerPreferences();
            RefreshListViewDef();
            GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);

            #endregion Gettting Call data from SmartApp

            AddEditDocumentViewModel LinkOBj = new AddEditDocumentViewModel(objLink.CCID, "", false, null);

            LinkOBj.ScreenObject.DocID = Convert.ToInt64(objLink.DocID);

            // Header pass: only visible PactListBoxData and PactCodeNameListBoxData fields change.
            // A field whose DBColumnName is CreditAccount or DebitAccount always takes CrAcc or
            // DrAcc, even if DimWhere also lists its column ID. Other visible fields change only
            // when DimWhere holds their DBColumnID; otherwise they keep their loaded value.
            for (int i = 0; i < LinkOBj.ScreenObject.HeaderFields.Count; i++)
            {
                if (LinkOBj.ScreenObject.HeaderFields[i] is PactListBoxData)
                {
                    PactListBoxData PObj = (PactListBoxData)LinkOBj.ScreenObject.HeaderFields[i];
                    if (PObj.Visible == true && PObj.DBColumnName == "CreditAccount")
                    {
                        PObj.SelectedValue = Convert.ToInt64(objLink.CrAcc);
                    }
                    else if (PObj.Visible == true && PObj.DBColumnName == "DebitAccount")
                    {
                        PObj.SelectedValue = Convert.ToInt64(objLink.DrAcc);
                    }
                    else if (PObj.Visible == true )
                    {
                        if (DDimWhere.ContainsKey(PObj.DBColumnID.ToString()))
                        {
                            // Convert.ToInt64 throws FormatException when the mapped value is not
                            // an integer string, which fails the whole request.
                            PObj.SelectedValue = Convert.ToInt64(DDimWhere[PObj.DBColumnID.ToString()]);
                        }
                    }
                }
                else if (LinkOBj.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                {
                    PactCodeNameListBoxData PObj = (PactCodeNameListBoxData)LinkOBj.ScreenObject.HeaderFields[i];

                    if (PObj.Visible == true && PObj.DBColumnName == "CreditAccount")
                    {
                        PObj.SelectedValue = Convert.ToInt64(objLink.CrAcc);
                    }
                    else if (PObj.Visible == true && PObj.DBColumnName == "DebitAccount")
                    {
                        PObj.SelectedValue = Convert.ToInt64(objLink.DrAcc);
                    }
                    else if (PObj.Visible == true )
                    {
                        if (DDimWhere.ContainsKey(PObj.DBColumnID.ToString()))
                        {
                            PObj.SelectedValue = Convert.ToInt64(DDimWhere[PObj.DBColumnID.ToString()]);
                        }
                    }
                }
            }

            // Custom tab fields have no account special case; a visible list box here is set only
            // from DimWhere.
            for (int i = 0; i < LinkOBj.ScreenObject.CustomTab.Pages.Count; i++)
            {
                for (int j = 0; j < LinkOBj.ScreenObject.CustomTab.Pages[i].Fields.Count; j++)
                {
                    if (LinkOBj.ScreenObject.CustomTab.Pages[i].Fields[j] is PactListBoxData)
                    {
                        PactListBoxData POBj = (PactListBoxData)LinkOBj.ScreenObject.CustomTab.Pages[i].Fields[j];
                       

                        if ( POBj.Visible==true)
                        {
                            if (DDimWhere.ContainsKey(POBj.DBColumnID.ToString()))
                            {
                                POBj.SelectedValue = Convert.ToInt64(DDimWhere[POBj.DBColumnID.ToString()]);
                            }
                        }

                    }
                    else  if (LinkOBj.ScreenObject.CustomTab.Pages[i].Fields[j] is PactCodeNameListBoxData)
                    {
                        PactCodeNameListBoxData POBj = (PactCodeNameListBoxData)LinkOBj.ScreenObject.CustomTab.Pages[i].Fields[j];

                        if (POBj.Visible == true)
                        {
                            if (DDimWhere.ContainsKey(POBj.DBColumnID.ToString()))
                            {
                                POBj.SelectedValue = Convert.ToInt64(DDimWhere[POBj.DBColumnID.ToString()]);
                            }
                        }


                    }
                }
            }


            // GridColumnType maps each grid column name to its .NET type name, such as "Double",
            // "Int64", "DateTime" or "String". Names already present are left as they are.
            for (int i = 0; i < LinkOBj.ScreenObject.GridData.Columns.Count; i++)
            {
                if (!LinkOBj.ScreenObject.GridColumnType.ContainsKey(LinkOBj.ScreenObject.GridData.Columns[i].ColumnName.ToString()))
                {
                    LinkOBj.ScreenObject.GridColumnType.Add(LinkOBj.ScreenObject.GridData.Columns[i].ColumnName.ToString(), LinkOBj.ScreenObject.GridData.Columns[i].DataType.Name.ToString());
                }
            }


            InitVariables(LinkOBj.ScreenObject); //set the variables for Screen

            // The LinkDocument is built from the prepared screen, so the header values set above
            // are in place when it loads. Its GridData holds the rows offered for linking, and
            // ColumnSource describes the grid's lookup columns.
            LinkDocument LinkDocObj = new LinkDocument(LinkOBj, VoucherNoStr, objLink.DocLinkDefID,objLink.NodeID,objLink.isbom);

            if (LinkDocObj.GridData.Rows.Count != 0)
            {
                for (int i = 0; i < LinkDocObj.ColumnSource.Count; i++)
                {
                    // For each LISTBOX column, IDs are collected from rows whose value cell holds
                    // a positive integer and whose display cell is blank. Both columns must exist
                    // in the grid. For example, rows with IDs 12 and 45 and empty names give
                    // "12,45,".
                    if (LinkDocObj.ColumnSource[i].DataType.ToUpper() == "LISTBOX")
                    {
                        long l;
                        string NodeIDs = "";

                        for (int j = 0; j < LinkDocObj.GridData.Rows.Count; j++)
                        {
                            if (LinkDocObj.GridData.Columns.Contains(LinkDocObj.ColumnSource[i].ValueMember) && LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].ValueMember] != System.DBNull.Value && LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].ValueMember].ToString() != ""
                                && LinkDocObj.GridData.Columns.Contains(LinkDocObj.ColumnSource[i].DisplayMember) && LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].DisplayMember].ToString() == "" && long.TryParse(LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].ValueMember].ToString(), out l) && Convert.ToInt64(LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].ValueMember].ToString()) > 0
                                && !NodeIDs.Contains("," + LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].ValueMember].ToString() + ","))
                            {
                                NodeIDs = NodeIDs + LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].ValueMember].ToString() + ",";
                            }
                        }

                        if (NodeIDs != "")
                        {
                            // The parameters are positional: CostCenterID, TypeID, the ID list
                            // with its trailing comma cut ("12,45"), UserID and LanguageID.
                            ArrayList AParam = new ArrayList();
                            AParam.Add(LinkDocObj.ColumnSource[i].CostCenterID);
                            AParam.Add(LinkDocObj.ColumnSource[i].TypeID);
                            AParam.Add(NodeIDs.Substring(0, NodeIDs.Length - 1));
                            AParam.Add(SessionManager.UserID);
                            AParam.Add(SessionManager.LanguageID);
                            DBHandler DBobj = new DBHandler();
                            DataSet DS = DBobj.GetCostCenterListViewDataByIDs(SessionManager.CompanyIndex, AParam);

                            // The lookup is used only when it returns at least one table without
                            // an ErrorMessage column; otherwise the display cells stay blank.
                            if (DS.Tables.Count > 0 && !DS.Tables[0].Columns.Contains("ErrorMessage"))
                            {
                                DataRow[] DR;

                                for (int j = 0; j < LinkDocObj.GridData.Rows.Count; j++)
                                {
                                    if (LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].ValueMember] != DBNull.Value && LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].ValueMember].ToString() != "")
                                    {
                                        // For ID 45 the filter is "NodeID=45". The second column
                                        // (index 1) of the first match becomes the display text,
                                        // and rows without a match keep their display cell. This
                                        // pass visits every row with a value, including rows whose
                                        // display text was already filled.
                                        DR = DS.Tables[0].Select("NodeID=" + LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].ValueMember].ToString());

                                        if (DR.Count() > 0)
                                        {
                                            LinkDocObj.GridData.Rows[j][LinkDocObj.ColumnSource[i].DisplayMember] = DR[0][1].ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            // Each grid row becomes a new map that starts with IsCart "false" and VoucherNo
            // holding the whole VNo string as sent.
            if (LinkDocObj.GridData.Rows.Count != 0)
            {
                for (int i = 0; i < LinkDocObj.GridData.Rows.Count; i++)
                {
                    Dictionary<string, string> keyPair = new Dictionary<string, string>();
                    keyPair.Add("IsCart", "false");
                    keyPair.Add("VoucherNo", VoucherNoStr);

                    for (int j = 0; j < LinkDocObj.GridData.Columns.Count; j++)
                    {
                        // The test depends only on row i, not on column j. A row therefore copies
                        // all of its columns when any of CreditAccount_Key, DebitAccount_Key,
                        // AccountID_Key or ProductID_Key exists and is non-empty, and otherwise
                        // copies none.
                        if ((LinkDocObj.GridData.Columns.Contains("CreditAccount_Key") && !string.IsNullOrEmpty(LinkDocObj.GridData.Rows[i]["CreditAccount_Key"].ToString()))
                            || (LinkDocObj.GridData.Columns.Contains("DebitAccount_Key") && !string.IsNullOrEmpty(LinkDocObj.GridData.Rows[i]["DebitAccount_Key"].ToString()))
                            || (LinkDocObj.GridData.Columns.Contains("AccountID_Key") && !string.IsNullOrEmpty(LinkDocObj.GridData.Rows[i]["AccountID_Key"].ToString()))
                            || (LinkDocObj.GridData.Columns.Contains("ProductID_Key") && !string.IsNullOrEmpty(LinkDocObj.GridData.Rows[i]["ProductID_Key"].ToString())))
                        {
                            // Dictionary.Add throws ArgumentException if the grid itself has a
                            // column named IsCart or VoucherNo.
                            keyPair.Add(LinkDocObj.GridData.Columns[j].ColumnName, LinkDocObj.GridData.Rows[i][j].ToString());
                        }
                    }

                    if (keyPair.Count > 1)
                    {
                        Data.Add(keyPair);
                    }
                }
            }

            // When the LinkDocument grid has no rows, Data is still returned, empty, with status
            // 200.
            return Request.CreateResponse(HttpStatusCode.OK, Data);
        }


        /// <summary>
        /// Applies the caller's selection to each voucher in VNo and returns the lists produced by
        /// GetLoadDocumentCheckedData. When DocID is above zero, the screen is first positioned on
        /// an existing document using the prefix, number and DocAction sent.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage SelectiveLinkfinalData([FromBody] clsSelectiveLinkData objLink)
        {
            string VoucherNoStr = "";
            string GridDataStr = "";
            string UserName = "";
            string DimWhere = "";
            string DocPrefix="";
            string DocNo="";
            string DocAction="";

            UserName = objLink.UserName;
            Logger.DebugLog("SelectiveLinkfinalData", "Start", "");

            VoucherNoStr = objLink.VNo;

            // A missing or empty LinkDataArray or GridData is turned into "-1", and GridData then
            // into "". Both parsing branches below therefore read missing input as no data.
            string LinkDataArray = !string.IsNullOrEmpty(objLink.LinkDataArray) ? objLink.LinkDataArray : "-1";
            GridDataStr = !string.IsNullOrEmpty(objLink.GridData) ? objLink.GridData : "-1";
            if (GridDataStr == "-1")
            {
                GridDataStr = "";
            }
            DimWhere = !string.IsNullOrEmpty(objLink.DimWhere) ? objLink.DimWhere : "";
            // A DimWhere sent as a quoted empty object ("{}" with its quotes) is trimmed to {}. It
            // then deserializes as an empty map instead of failing as a JSON string that cannot
            // become a dictionary.
            if (DimWhere == "\"{}\"")
            {
                DimWhere = DimWhere.Replace("\\\"", "\"");
                DimWhere = DimWhere.Trim('"');
            }

            DocPrefix=objLink.DocPrefix;
            // "-1" is the caller's marker for no prefix.
            if (DocPrefix == "-1")
            {
                DocPrefix = "";
            }

            DocNo = objLink.DocNo;
            DocAction = objLink.DocAction;

            #region Gettting Call data from SmartApp
            List<string> CallData = new List<string>();
            List<Dictionary<string, string>> VGridData = new List<Dictionary<string, string>>();


            if (LinkDataArray == "-1")
            {
                LinkDataArray = "";
            }
            else
            {
                // Each CallData entry is a '~'-separated selection string, parsed per voucher
                // further down.
                CallData = JsonConvert.DeserializeObject<List<string>>(LinkDataArray);
            }

            if (GridDataStr == "-1" || GridDataStr == "")
            {
                GridDataStr = "";
            }
            else
            {
                // Posted rows are later matched to the screen grid by index, not by key.
                VGridData = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(GridDataStr);
            }
            Logger.DebugLog("SelectiveLinkfinalData", "AssignValues", "");

            List<List<Dictionary<string, string>>> Result = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> Data = new List<Dictionary<string, string>>();
            #endregion Gettting Call data from SmartApp

            #region InitilizeData
            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = objLink.CompanyIndex;
            SessionManager.UserID = objLink.UserID;
            SessionManager.UserName = objLink.UserName;
            SessionManager.LanguageID = objLink.LanguageID;
            SessionManager.RoleID = objLink.RoleID;
            SessionManager.LocationID = objLink.LocID;
            SessionManager.DivisionID = objLink.DivID;
            FillSessionMangerPreferences();
            RefreshListViewDef();
            GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);
            #endregion Gettting Call data from SmartApp

            Logger.DebugLog("SelectiveLinkfinalData", "ObjInitialize", "");

            AddEditDocumentViewModel LinkOBj = new AddEditDocumentViewModel(objLink.CCID, "", false, null);
            Logger.DebugLog("SelectiveLinkfinalData","LoadLinkDocData","");
            // The order matters. The document number is initialized and saved first, then the date
            // check runs, then prefix and number are written into the DocPrefix controls. Only
            // after that does lostFocus fire OnDocPrefixChanged, or Prev/Next navigate through
            // GetData, so each of them sees the new prefix. FillListViews refreshes lists after
            // any navigation.
            if (objLink.DocID>0)
            {
                if (LinkOBj.DocumentNumber != null)
                {
                    LinkOBj.DocumentNumber.InitVariables(LinkOBj);
                    LinkOBj.DocumentNumber.OnSave("Save");// this will updte the Key variable with Voucher no
                }

                LinkOBj.CheckDateInDocNumber(true);
                LinkOBj.ScreenObject.DocPrefix.TextBox.Text = DocNo;
                LinkOBj.ScreenObject.DocPrefix.ComboBox.SelectedValue = DocPrefix;
             
                // newDate is passed by ref to OnDocPrefixChanged; this method does not read it
                // afterwards.
                DateTime newDate = (DateTime)System.DateTime.Now;
                if (DocAction == "lostFocus")
                {
                    LinkOBj.ScreenObject.OnDocPrefixChanged(DocAction, 0, 0, ref newDate, false, 0);
                }
                // Prev and Next are checked separately from lostFocus. Any other DocAction, such
                // as an empty one, only refills the list views.
                if (DocAction == "Prev")
                {
                    LinkOBj.GetData("Previous");
                }
                else if (DocAction == "Next")
                {
                    LinkOBj.GetData("Next");
                }
                LinkOBj.ScreenObject.FillListViews(false);

                // Set after navigation, so the DocID and ovDate sent in the request replace
                // whatever GetData loaded.
                LinkOBj.ScreenObject.DocID = Convert.ToInt64(objLink.DocID);
                LinkOBj.ScreenObject.ovDate.Date = Convert.ToDateTime(objLink.ovDate);
            }

            Logger.DebugLog("SelectiveLinkfinalData", "Map CR/DR", "");

            // DimWhere can no longer be null here because it was defaulted to "" above; the ??
            // fallback still covers "" deserializing to null.
            Dictionary<string, string> DDimWhere = JsonConvert.DeserializeObject<Dictionary<string, string>>(DimWhere ?? "") ?? new Dictionary<string, string>();

            for (int i = 0; i < LinkOBj.ScreenObject.HeaderFields.Count; i++)
            {
                if (LinkOBj.ScreenObject.HeaderFields[i] is PactListBoxData)
                {
                    PactListBoxData PObj = (PactListBoxData)LinkOBj.ScreenObject.HeaderFields[i];
                    if (PObj.Visible == true && PObj.DBColumnName == "CreditAccount")
                    {
                        PObj.SelectedValue = Convert.ToInt64(objLink.CrAcc);
                    }
                    else if (PObj.Visible == true && PObj.DBColumnName == "DebitAccount")
                    {
                        PObj.SelectedValue = Convert.ToInt64(objLink.DrAcc);
                    }
                    else if (PObj.Visible == true)
                    {
                        if (DDimWhere.ContainsKey(PObj.DBColumnID.ToString()))
                        {
                            PObj.SelectedValue = Convert.ToInt64(DDimWhere[PObj.DBColumnID.ToString()]);
                        }
                    }
                }
                else if (LinkOBj.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                {
                    PactCodeNameListBoxData PObj = (PactCodeNameListBoxData)LinkOBj.ScreenObject.HeaderFields[i];

                    if (PObj.Visible == true && PObj.DBColumnName == "CreditAccount")
                    {
                        PObj.SelectedValue = Convert.ToInt64(objLink.CrAcc);
                    }
                    else if (PObj.Visible == true && PObj.DBColumnName == "DebitAccount")
                    {
                        PObj.SelectedValue = Convert.ToInt64(objLink.DrAcc);
                    }
                    else if (PObj.Visible == true)
                    {
                        if (DDimWhere.ContainsKey(PObj.DBColumnID.ToString()))
                        {
                            PObj.SelectedValue = Convert.ToInt64(DDimWhere[PObj.DBColumnID.ToString()]);
                        }
                    }
                }
            }
            Logger.DebugLog("SelectiveLinkfinalData","Map DimWhere",DimWhere.ToString());

            // Unlike SelectiveLinkData, custom tab fields are preset only when DimWhere is neither
            // "" nor "{}". The header fields above are mapped in every case.
            if (DimWhere.ToString() != "" && DimWhere.ToString() != "{}")
            {
                for (int i = 0; i < LinkOBj.ScreenObject.CustomTab.Pages.Count; i++)
                {
                    for (int j = 0; j < LinkOBj.ScreenObject.CustomTab.Pages[i].Fields.Count; j++)
                    {
                        if (LinkOBj.ScreenObject.CustomTab.Pages[i].Fields[j] is PactListBoxData)
                        {
                            PactListBoxData POBj = (PactListBoxData)LinkOBj.ScreenObject.CustomTab.Pages[i].Fields[j];

                            if (POBj.Visible == true)
                            {
                                if (DDimWhere.ContainsKey(POBj.DBColumnID.ToString()))
                                {
                                    POBj.SelectedValue = Convert.ToInt64(DDimWhere[POBj.DBColumnID.ToString()]);                                    
                                }
                            }

                        }
                        else if (LinkOBj.ScreenObject.CustomTab.Pages[i].Fields[j] is PactCodeNameListBoxData)
                        {
                            PactCodeNameListBoxData POBj = (PactCodeNameListBoxData)LinkOBj.ScreenObject.CustomTab.Pages[i].Fields[j];

                            if (POBj.Visible == true)
                            {
                                if (DDimWhere.ContainsKey(POBj.DBColumnID.ToString()))
                                {
                                    POBj.SelectedValue = Convert.ToInt64(DDimWhere[POBj.DBColumnID.ToString()]);                                    
                                }
                            }
                        }
                    }
                }
            }



            for (int i = 0; i < LinkOBj.ScreenObject.GridData.Columns.Count; i++)
            {
                if (!LinkOBj.ScreenObject.GridColumnType.ContainsKey(LinkOBj.ScreenObject.GridData.Columns[i].ColumnName.ToString()))
                {
                    LinkOBj.ScreenObject.GridColumnType.Add(LinkOBj.ScreenObject.GridData.Columns[i].ColumnName.ToString(), LinkOBj.ScreenObject.GridData.Columns[i].DataType.Name.ToString());
                }
            }

            Logger.DebugLog("SelectiveLinkfinalData", "Map LineItems", "");

            // VGridData[i] is written into GridData.Rows[i], so the screen grid must already have
            // at least as many rows as were posted. A column is chosen only when the first posted
            // row has its name and its type is registered. Every later posted row must then also
            // have that key, or the indexer throws KeyNotFoundException.
            for (int i = 0; i < VGridData.Count; i++)
            {
                for (int j = 0; j < LinkOBj.ScreenObject.GridData.Columns.Count; j++)
                {
                    if (VGridData[0].ContainsKey(LinkOBj.ScreenObject.GridData.Columns[j].ColumnName.ToString())
                        && LinkOBj.ScreenObject.GridData.Columns.Contains(LinkOBj.ScreenObject.GridData.Columns[j].ColumnName)
                        && LinkOBj.ScreenObject.GridColumnType.ContainsKey(LinkOBj.ScreenObject.GridData.Columns[j].ColumnName))
                    {
                        // Double and Int64 turn "" into 0, DateTime leaves the cell unchanged for
                        // "", and String is copied as is. Any other type name is skipped. Example:
                        // a "Double" column with "12.5" stores 12.5, parsed with the current
                        // culture, and with "" stores 0.
                        switch (LinkOBj.ScreenObject.GridColumnType[LinkOBj.ScreenObject.GridData.Columns[j].ColumnName.ToString()])
                        {
                            case "Double":
                                LinkOBj.ScreenObject.GridData.Rows[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName] = ((VGridData[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName] == "") ? 0 : Convert.ToDouble(VGridData[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName]));
                                break;
                            case "DateTime":
                               
                                    if (VGridData[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName.ToString()] != "")
                                    {
                                        LinkOBj.ScreenObject.GridData.Rows[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName] = Convert.ToDateTime(VGridData[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                    }                                
                               
                                break;
                            case "Int64":
                                LinkOBj.ScreenObject.GridData.Rows[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName] = ((VGridData[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName.ToString()] == "") ? 0 : Convert.ToInt64(VGridData[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName.ToString()]));
                                break;
                            case "String":
                                LinkOBj.ScreenObject.GridData.Rows[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName] = VGridData[i][LinkOBj.ScreenObject.GridData.Columns[j].ColumnName.ToString()];
                                break ;
                        }
                    }
                }
            }

            // InitVariables runs only after the posted grid values are in the screen grid.
            InitVariables(LinkOBj.ScreenObject); //set the variables for Screen

            Logger.DebugLog("SelectiveLinkfinalData", "Map LinkDocument", "");

            // VNo is a comma-separated voucher list. tmpStr holds the previous entry, so only a
            // repeat directly after the same voucher is skipped: "V1,V1,V2" gives two passes,
            // while "V1,V2,V1" gives three. An empty VNo still gives one pass with "".
            string[] DocIDstr = VoucherNoStr.Split(',');
            string tmpStr = "";


            for (int a = 0; a < DocIDstr.Length; a++)
            {
                if (tmpStr == "" || tmpStr != DocIDstr[a].ToString())
                {
                    tmpStr = DocIDstr[a].ToString();
                
                // Only Tables[4] of this DataSet is used, in the GetLoadDocumentCheckedData call
                // below, so it must contain at least five tables.
                DataSet LinkDS = LinkOBj.ScreenObject.GetLinkDocDetails(DocIDstr[a].ToString(), objLink.DocLinkDefID);
                LinkDocument LinkDocObj = new LinkDocument(LinkOBj, DocIDstr[a].ToString(),objLink.DocLinkDefID,objLink.NodeID,objLink.isbom);
              
                if (LinkDocObj.GridData.Rows.Count != 0)
                {
                    string[] DocSeqNostr = null;
                    string[] PCodestr = null;
                    string BatchData = "";
                    // Entry format: "DocSeqNo,ProductID~Qty~Batch1,Batch2~Qty1,Qty2". For
                    // "3,101~5~B1,B2~2,3", BatchData becomes " <Row BatchNo='B1' QTY='2' /> <Row
                    // BatchNo='B2' QTY='3' />". The row with DocSeqNo 3 and ProductID_Key 101 then
                    // gets TobeUsed 5 and ScannedBarcodes "B1,B2". BatchData is reset for each
                    // entry.
                    for (int i = 0; i < CallData.Count; i++)
                    {
                        double dQty = 1;
                        BatchData = "";

                        string[] InfoStr = CallData[i].ToString().Split('~');
                        if (InfoStr.Length > 2)
                        {
                            DocSeqNostr = Convert.ToString(InfoStr[2].ToString()).Split(',');

                            if (DocSeqNostr.Length >= 0)
                            {
                                for (int j = 0; j < DocSeqNostr.Length; j++)
                                {
                                    if (InfoStr.Length > 3)
                                    {
                                        // PCodestr is indexed with the batch index j, so the
                                        // fourth part needs at least as many entries as the third,
                                        // or IndexOutOfRangeException is thrown.
                                        PCodestr = Convert.ToString(InfoStr[3].ToString()).Split(',');
                                        if(PCodestr.Length >=0)
                                        {
                                           BatchData = BatchData + " <Row BatchNo='" + DocSeqNostr[j].ToString() + "' QTY='" + PCodestr[j].ToString() + "' />";                                           
                                        }
                                    }
                                    else
                                    {
                                        // Without a fourth part, each batch number gets QTY 1.
                                        BatchData = BatchData + " <Row BatchNo='" + DocSeqNostr[j].ToString() + "' QTY='" + dQty + "' />";                                        
                                    }
                                }
                            }
                        }
                        // Only the first grid row whose DocSeqNo and ProductID_Key match the two
                        // values in the first part is marked; break ends the search. The first
                        // part must contain a comma, or Split(',')[1] throws. An entry that
                        // matches no row changes nothing.
                        for (int j = 0; j < LinkDocObj.GridData.Rows.Count; j++)
                        {
                            if (LinkDocObj.GridData.Rows[j]["DocSeqNo"].ToString() == InfoStr[0].Split(',')[0].ToString() && LinkDocObj.GridData.Rows[j]["ProductID_Key"].ToString() == InfoStr[0].Split(',')[1].ToString())
                            {                               

                                 if (BatchData != "")
                                 {
                                     // The BatchXML column is added only once some entry actually
                                     // carries batch data.
                                     if (!LinkDocObj.GridData.Columns.Contains("BatchXML"))
                                     {
                                         LinkDocObj.GridData.Columns.Add("BatchXML");
                                     }
                                     LinkDocObj.GridData.Rows[j]["BatchXML"] = BatchData;
                                 }

                                LinkDocObj.GridData.Rows[j]["Select"] = "True";
                                LinkDocObj.GridData.Rows[j]["TobeUsed"] = Convert.ToDouble(InfoStr[1].ToString());
                                if (InfoStr.Length > 2)
                                {
                                    LinkDocObj.GridData.Rows[j]["ScannedBarcodes"] = Convert.ToString(InfoStr[2].ToString());
                                }
                                break;
                            }
                        }
                    }
                }

                Logger.DebugLog("SelectiveLinkfinalData", "Map LinkDocument Ok", "");
                // OnSave and the following load run on every voucher pass, even when this
                // voucher's link grid has no rows.
                LinkDocObj.OnSave("OK");// this will assign the Category Links on LinkOBj
                Logger.DebugLog("SelectiveLinkfinalData","Start GetLoadDocumentCheckedData","");
                // Result is replaced on each pass, so the response carries the lists from the last
                // voucher processed. The first pass always runs, so Result is always assigned
                // unless an exception is thrown.
                Result = GetLoadDocumentCheckedData(LinkOBj, false, LinkDS.Tables[4]);
                }
            }
            Logger.DebugLog("SelectiveLinkfinalData","End GetLoadDocumentCheckedData","");
            return Request.CreateResponse(HttpStatusCode.OK, Result);
        }
    }
}
