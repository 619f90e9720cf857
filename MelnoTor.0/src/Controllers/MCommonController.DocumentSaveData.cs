using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web;
using PACT.COMMON;
using PACT.DBHandler;
using PACT.MODEL;
using PACT.VIEWMODEL;
using PACT.VIEWMODEL.Base;
using System.Collections.ObjectModel;
using System.Data;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : System.Web.Http.ApiController
    {
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SaveDocument1(string Userarray, string StaticfieldsJson, string HeaderfieldsJson, string lineitems, string Footeritems, int DDocID, string DVoucherNo, string ccguid, string guid, int IsOfflineDoc, string ActivityJson, string sBillWiseXml)
        {
            List<List<Dictionary<string, string>>> retList = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> LineItenms = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> FooterItenms = new List<Dictionary<string, string>>();
            Userarray = Userarray.Replace("\\\"", "\"");
            Userarray = Userarray.Trim(new Char[] { '"' });
            sBillWiseXml = sBillWiseXml.Replace("\\\"", "\"");
            sBillWiseXml = sBillWiseXml.Trim(new Char[] { '"' });
            StaticfieldsJson = StaticfieldsJson.Replace("\\\"", "\"");
            StaticfieldsJson = StaticfieldsJson.Trim(new Char[] { '"' });
            HeaderfieldsJson = HeaderfieldsJson.Replace("\\\"", "\"");
            HeaderfieldsJson = HeaderfieldsJson.Trim(new Char[] { '"' });
            ccguid = ccguid.Replace("\\\"", "\"");
            ccguid = ccguid.Trim(new Char[] { '"' });
            guid = guid.Replace("\\\"", "\"");
            guid = guid.Trim(new Char[] { '"' });
            DVoucherNo = DVoucherNo.Replace("\\\"", "\"");
            DVoucherNo = DVoucherNo.Trim(new Char[] { '"' });
            if (DVoucherNo.ToString() == "-1")
            {
                DVoucherNo = "";
            }
            Dictionary<string, string> ser = JsonConvert.DeserializeObject<Dictionary<string, string>>(Userarray);
            Dictionary<string, string> staticinfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(StaticfieldsJson);
            Dictionary<string, string> headerfields = JsonConvert.DeserializeObject<Dictionary<string, string>>(HeaderfieldsJson);
            LineItenms = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(lineitems);
            if (!Footeritems.Contains("NoData"))
            {
                FooterItenms = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Footeritems);
            }
            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(ser["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(ser["UserID"]);
            SessionManager.UserName = ser["UserName"];
            SessionManager.RoleID = Convert.ToInt32(ser["RoleID"]);
            SessionManager.LocationID = Convert.ToInt32(ser["LocatiomID"]);
            SessionManager.DivisionID = Convert.ToInt32(ser["DivisionID"]);
            SessionManager.LanguageID = Convert.ToInt32(ser["LangID"]);
            SessionManager.Password = ser["Password"];
            SessionManager.LanguageCode = "en-US";
            SessionManager.AccountingDate = Convert.ToDateTime(ser["AccountingDate"]);
            SessionManager.AccountingFromMonth = Convert.ToInt32(ser["AccountingFromMonth"]);
            SessionManager.AccountingToMonth = Convert.ToInt32(ser["AccountingToMonth"]);
            SessionManager.CompanyName = Convert.ToString(ser["CompanyName"]);
            SessionManager.CompanyGUID = Convert.ToString(ser["CompanyGUID"]);
            int CCID = Convert.ToInt32(ser["CCID"]);
            try
            {
                if (SessionManager.Preferences.Count > 0)
                {
                    SessionManager.Preferences.Clear();
                }
            }
            catch (Exception)
            {
                SessionManager.Preferences.Clear();
            }
            FillSessionMangerPreferences();
            RefreshListViewDef();
            GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);
            bool isquick = false;
            AddEditDocumentViewModel aom = new AddEditDocumentViewModel(CCID, "", isquick);

            if (ActivityJson.ToString() != "-1")
            {
                ObservableCollection<PactControlData> fields = new ObservableCollection<PactControlData>();
                ActivitiesViewModel sda = new ActivitiesViewModel();
                sda.LoadCustomFields(CCID);
                fields = sda.Fields;
                ViewActivitiesViewModel lvmm_1 = new ViewActivitiesViewModel();
                lvmm_1.CostCenterID = CCID;
                lvmm_1.ActivitisActualData();
                DataTable dtactivity = ActivityDocXml(lvmm_1, ActivityJson.ToString(), fields);
                lvmm_1.ActivityGridData = dtactivity;
                sda.ViewActivities = lvmm_1;
                aom.ViewActivities = sda.ViewActivities;
            }
            aom.ScreenObject.DocID = DDocID;
            aom.ScreenObject.CCguid = ccguid;
            if (DDocID > 0)
            {
                aom.ScreenObject.VoucherNo = DVoucherNo;
                aom.ScreenObject.guid = guid;
            }
            if (!aom.ScreenObject.GridColumnType.ContainsKey("id"))
            {
                aom.ScreenObject.GridColumnType.Add("id", "Int64");
            }
            if (ser["Action"] == "BillWise")
            {
                aom.BillWiseXML = sBillWiseXml;
                aom.IgnoreOnSave.Add("BillWise", "");
            }
            string mobiledim = "";

            if (SessionManager.Preferences.ContainsKey("MobileDeviceDimension"))
            {
                mobiledim = "dcCCNID" + Convert.ToString(Convert.ToInt32(SessionManager.Preferences["MobileDeviceDimension"]) - 50000);
                if (!aom.ScreenObject.GridData.Columns.Contains(mobiledim))
                {
                    DataSet spaidcc = new ReportLayout().GetDataSet("Select CostCenterColID from Adm_CostCenterDef with(nolock) where CostCenterID=" + CCID + " and SysColumnName ='" + mobiledim + "'");
                    if (spaidcc != null && spaidcc.Tables.Count > 0 && spaidcc.Tables[0].Rows.Count > 0)
                    {
                        aom.ScreenObject.GridData.Columns.Add(mobiledim, typeof(string));
                        aom.ScreenObject.GridData.Columns.Add(mobiledim + "_Key", typeof(long));
                        DgColumn ser1 = new DgColumn();
                        ser1.ID = Convert.ToString(spaidcc.Tables[0].Rows[0][0]);
                        ser1.Header = "MobileDeviceDimension";
                        ser1.TypeID = 1;
                        ser1.DisplayMember = mobiledim.ToString();
                        ser1.ValueMember = mobiledim.ToString() + "_Key";
                        ser1.CostCenterID = Convert.ToInt32(SessionManager.Preferences["MobileDeviceDimension"]);
                        ser1.DataType = "LISTBOX";
                        ser1.IsColumnUserDefined = true;
                        if (!aom.ScreenObject.ColumnSource.Contains(ser1))
                            aom.ScreenObject.ColumnSource.Add(ser1);
                    }
                }
            }
            if (IsOfflineDoc >= 1)
            {
                if (!aom.ScreenObject.GridData.Columns.Contains("dcAlpha1"))
                {
                    aom.ScreenObject.GridData.Columns.Add("dcAlpha1", typeof(string));
                    DgColumn alphaCol = new DgColumn();
                    alphaCol.Header = "dcAlpha1";
                    alphaCol.DisplayMember = "dcAlpha1";
                    alphaCol.DataType = "TEXT";
                    alphaCol.IsColumnUserDefined = true;
                    if (!aom.ScreenObject.ColumnSource.Contains(alphaCol))
                        aom.ScreenObject.ColumnSource.Add(alphaCol);
                }
                if (!aom.ScreenObject.GridData.Columns.Contains("dcAlpha2"))
                {
                    aom.ScreenObject.GridData.Columns.Add("dcAlpha2", typeof(string));
                    DgColumn alphaCol = new DgColumn();
                    alphaCol.Header = "dcAlpha2";
                    alphaCol.DisplayMember = "dcAlpha2";
                    alphaCol.DataType = "TEXT";
                    alphaCol.IsColumnUserDefined = true;
                    if (!aom.ScreenObject.ColumnSource.Contains(alphaCol))
                        aom.ScreenObject.ColumnSource.Add(alphaCol);
                }
                if (!aom.ScreenObject.GridData.Columns.Contains("dcAlpha3"))
                {
                    aom.ScreenObject.GridData.Columns.Add("dcAlpha3", typeof(string));
                    DgColumn alphaCol = new DgColumn();
                    alphaCol.Header = "dcAlpha3";
                    alphaCol.DisplayMember = "dcAlpha3";
                    alphaCol.DataType = "TEXT";
                    alphaCol.IsColumnUserDefined = true;
                    if (!aom.ScreenObject.ColumnSource.Contains(alphaCol))
                        aom.ScreenObject.ColumnSource.Add(alphaCol);
                }
                if (!aom.ScreenObject.GridData.Columns.Contains("dcAlpha4"))
                {
                    aom.ScreenObject.GridData.Columns.Add("dcAlpha4", typeof(string));
                    DgColumn alphaCol = new DgColumn();
                    alphaCol.Header = "dcAlpha4";
                    alphaCol.DisplayMember = "dcAlpha4";
                    alphaCol.DataType = "TEXT";
                    alphaCol.IsColumnUserDefined = true;
                    if (!aom.ScreenObject.ColumnSource.Contains(alphaCol))
                        aom.ScreenObject.ColumnSource.Add(alphaCol);
                }
            }
            for (int i = 0; i < aom.ScreenObject.GridData.Columns.Count; i++)
            {
                if (!aom.ScreenObject.GridColumnType.ContainsKey(aom.ScreenObject.GridData.Columns[i].ColumnName))
                {
                    aom.ScreenObject.GridColumnType.Add(aom.ScreenObject.GridData.Columns[i].ColumnName, aom.ScreenObject.GridData.Columns[i].DataType.Name);
                }
            }
            for (int j = 0; j < aom.ScreenObject.FooterGridData.Columns.Count; j++)
            {
                if (!aom.ScreenObject.footerGridColumnType.ContainsKey(aom.ScreenObject.FooterGridData.Columns[j].ColumnName))
                {
                    aom.ScreenObject.footerGridColumnType.Add(aom.ScreenObject.FooterGridData.Columns[j].ColumnName, aom.ScreenObject.FooterGridData.Columns[j].DataType.Name);
                }
            }
            for (int i = 0; i < aom.ScreenObject.HeaderFields.Count; i++)
            {
                if (aom.ScreenObject.HeaderFields[i] is PactVoucherDateData)
                {
                    PactVoucherDateData field = (PactVoucherDateData)aom.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            field.Date = Convert.ToDateTime(staticinfo[field.DBColumnID.ToString()]);
                            aom.DocumentDate = Convert.ToDateTime(staticinfo[field.DBColumnID.ToString()]);
                        }
                    }
                }
                else if (aom.ScreenObject.HeaderFields[i] is PactExtraFieldDateData)
                {
                    PactExtraFieldDateData field = (PactExtraFieldDateData)aom.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            DateTime date = Convert.ToDateTime(staticinfo[field.DBColumnID.ToString()]);
                            if (date.Date != new DateTime(1900, 1, 1))
                                field.Date = Convert.ToDateTime(staticinfo[field.DBColumnID.ToString()]);
                        }
                    }
                }
                else if (aom.ScreenObject.HeaderFields[i] is PactListBoxData)
                {
                    PactListBoxData field = (PactListBoxData)aom.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            if (!string.IsNullOrEmpty(staticinfo[field.DBColumnID.ToString()]))
                            {
                                field.SelectedValue = Convert.ToInt64(staticinfo[field.DBColumnID.ToString()]);
                                field.Text = staticinfo[field.DBColumnID.ToString()];
                            }
                        }
                    }
                }
                else if (aom.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                {
                    PactCodeNameListBoxData field = (PactCodeNameListBoxData)aom.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            if (!string.IsNullOrEmpty(staticinfo[field.DBColumnID.ToString()]))
                            {
                                field.SelectedValue = Convert.ToInt64(staticinfo[field.DBColumnID.ToString()]);
                            }
                        }
                    }
                }
                else if (aom.ScreenObject.HeaderFields[i] is PactTextBoxData)
                {
                    PactTextBoxData field = (PactTextBoxData)aom.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            field.Text = staticinfo[field.DBColumnID.ToString()];
                        }
                    }
                }
                else if (aom.ScreenObject.HeaderFields[i] is PactCurrencyData)
                {
                    PactCurrencyData field = (PactCurrencyData)aom.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnName.ToString()))
                        {
                            field.Currency.SelectedValue = staticinfo[field.DBColumnName.ToString()];
                            field.ExchangeRate.Text = staticinfo["ExchangeRate"];
                        }
                    }
                }
                else if (aom.ScreenObject.HeaderFields[i] is PactComboTextData)
                {
                    PactComboTextData field = (PactComboTextData)aom.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            field.TextBox.Text = staticinfo[field.DBColumnID.ToString()];
                        }
                    }
                    if (staticinfo.ContainsKey(field.DBColumnID.ToString() + "txt"))
                        aom.ScreenObject.DocPrefix.ComboBox.SelectedValue = staticinfo[field.DBColumnID.ToString() + "txt"];

                }
            }
            for (int i = 0; i < aom.ScreenObject.CustomTab.Pages.Count; i++)
            {
                for (int j = 0; j < aom.ScreenObject.CustomTab.Pages[i].Fields.Count; j++)
                {
                    if (aom.ScreenObject.CustomTab.Pages[i].Fields[j] is PactTextBoxData)
                    {
                        PactTextBoxData field = (PactTextBoxData)aom.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                field.Text = headerfields[field.DBColumnID.ToString()];
                            }
                        }
                    }
                    else if (aom.ScreenObject.CustomTab.Pages[i].Fields[j] is PactListBoxData)
                    {
                        PactListBoxData field = (PactListBoxData)aom.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                if (!string.IsNullOrEmpty(headerfields[field.DBColumnID.ToString()]))
                                {
                                    field.SelectedValue = Convert.ToInt64(headerfields[field.DBColumnID.ToString()]);
                                    field.Text = headerfields[field.DBColumnID.ToString()];
                                }
                            }
                        }
                    }
                    else if (aom.ScreenObject.CustomTab.Pages[i].Fields[j] is PactCodeNameListBoxData)
                    {
                        PactCodeNameListBoxData field = (PactCodeNameListBoxData)aom.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                if (!string.IsNullOrEmpty(headerfields[field.DBColumnID.ToString()]))
                                {
                                    field.SelectedValue = Convert.ToInt64(headerfields[field.DBColumnID.ToString()]);
                                }
                            }
                        }
                    }
                    else if (aom.ScreenObject.CustomTab.Pages[i].Fields[j] is PactExtraFieldDateData)
                    {
                        PactExtraFieldDateData field = (PactExtraFieldDateData)aom.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                field.Date = Convert.ToDateTime(headerfields[field.DBColumnID.ToString()]);
                            }
                        }
                    }
                    else if (aom.ScreenObject.CustomTab.Pages[i].Fields[j] is PactSelectionBoxData)
                    {
                        PactSelectionBoxData field = (PactSelectionBoxData)aom.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                field.Text = headerfields[field.DBColumnID.ToString()];
                            }
                        }
                    }
                    else if (aom.ScreenObject.CustomTab.Pages[i].Fields[j] is PactDateTimeData)
                    {
                        PactDateTimeData field = (PactDateTimeData)aom.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                field.Text = headerfields[field.DBColumnID.ToString()];
                            }
                        }
                    }
                    else if (aom.ScreenObject.CustomTab.Pages[i].Fields[j] is PactComboBoxData)
                    {
                        PactComboBoxData field = (PactComboBoxData)aom.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                field.SelectedValue = headerfields[field.DBColumnID.ToString()];
                            }
                        }
                    }
                }
            }
            string coltype;
            for (int i = 0; i < LineItenms.Count; i++)
            {
                for (int j = 0; j < aom.ScreenObject.GridData.Columns.Count; j++)
                {
                    if (LineItenms[0].ContainsKey(aom.ScreenObject.GridData.Columns[j].ColumnName.ToString()) && aom.ScreenObject.GridData.Columns.Contains(aom.ScreenObject.GridData.Columns[j].ColumnName))
                    {
                        if (aom.ScreenObject.GridColumnType.ContainsKey(aom.ScreenObject.GridData.Columns[j].ColumnName))
                        {
                            coltype = aom.ScreenObject.GridColumnType[aom.ScreenObject.GridData.Columns[j].ColumnName.ToString()];
                            switch (coltype)
                            {
                                case "Double":
                                    aom.ScreenObject.GridData.Rows[i][aom.ScreenObject.GridData.Columns[j].ColumnName] = LineItenms[i][aom.ScreenObject.GridData.Columns[j].ColumnName] == "" ? 0 : Convert.ToDouble(LineItenms[i][aom.ScreenObject.GridData.Columns[j].ColumnName]);
                                    break;
                                case "DateTime":
                                    if (LineItenms[i][aom.ScreenObject.GridData.Columns[j].ColumnName.ToString()] != "")
                                        aom.ScreenObject.GridData.Rows[i][aom.ScreenObject.GridData.Columns[j].ColumnName] = Convert.ToDateTime(LineItenms[i][aom.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                    break;
                                case "Int64":
                                    aom.ScreenObject.GridData.Rows[i][aom.ScreenObject.GridData.Columns[j].ColumnName] = LineItenms[i][aom.ScreenObject.GridData.Columns[j].ColumnName.ToString()] == "" ? 0 : Convert.ToInt64(LineItenms[i][aom.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                    break;
                                case "String":
                                    aom.ScreenObject.GridData.Rows[i][aom.ScreenObject.GridData.Columns[j].ColumnName] = LineItenms[i][aom.ScreenObject.GridData.Columns[j].ColumnName.ToString()];
                                    break;
                                default:
                                    break;
                            }
                        }

                    }
                }
            }
            for (int i = 0; i < FooterItenms.Count; i++)
            {
                for (int j = 0; j < aom.ScreenObject.FooterGridData.Columns.Count; j++)
                {
                    if (FooterItenms[0].ContainsKey(aom.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()) && aom.ScreenObject.FooterGridData.Columns.Contains(aom.ScreenObject.FooterGridData.Columns[j].ColumnName))
                    {
                        if (aom.ScreenObject.footerGridColumnType.ContainsKey(aom.ScreenObject.FooterGridData.Columns[j].ColumnName))
                        {
                            coltype = aom.ScreenObject.footerGridColumnType[aom.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()];
                            switch (coltype)
                            {
                                case "Double":
                                    if (aom.ScreenObject.FooterGridData.Rows.Count - 1 == i)
                                        aom.ScreenObject.FooterGridData.Rows[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName] = FooterItenms[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName] == "" ? 0 : Convert.ToDouble(FooterItenms[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName]);
                                    break;
                                case "DateTime":
                                    if (aom.ScreenObject.FooterGridData.Rows.Count - 1 == i && FooterItenms[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()] != "")
                                        aom.ScreenObject.FooterGridData.Rows[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName] = Convert.ToDateTime(FooterItenms[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()]);
                                    break;
                                case "Int64":
                                    if (aom.ScreenObject.FooterGridData.Rows.Count - 1 == i)
                                        aom.ScreenObject.FooterGridData.Rows[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName] = FooterItenms[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()] == "" ? 0 : Convert.ToInt64(FooterItenms[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()]);
                                    break;
                                case "String":
                                    if (aom.ScreenObject.FooterGridData.Rows.Count - 1 == i)
                                        aom.ScreenObject.FooterGridData.Rows[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName] = FooterItenms[i][aom.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()];
                                    break;
                                default:
                                    break;
                            }
                        }

                    }
                }
            }
            if (aom.IsInventoryVoucher == true)
            {
                if (CCID == 40090)
                {
                    aom.SaveInventoryDocument("Save", true, true);
                }
                else
                    aom.SaveInventoryDocument("Save");
            }
            else
                aom.SaveAccountingDocument("Save");
            retList = new List<List<Dictionary<string, string>>>();
            if (aom.DialogResult == false && aom.IgnoreOnSave.Count > 0 && aom.IgnoreOnSave.ContainsKey("ACTION") && aom.IgnoreOnSave["ACTION"] == "BillWise")
            {
                BillWiseViewModel bw = (BillWiseViewModel)aom.IgnoreOnSave["BillWise"];
                List<List<Dictionary<string, string>>> totalList = new List<List<Dictionary<string, string>>>();
                List<Dictionary<string, string>> accountsvalue = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> validlist = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> listValue = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> NewReferenceDetails1 = new List<Dictionary<string, string>>();
                for (int i = 0; i < bw.Accounts.Items.Count; i++)
                {
                    Dictionary<string, string> inner = new Dictionary<string, string>();
                    inner.Add("Value", bw.Accounts.Items[i].Value);
                    inner.Add("Name", bw.Accounts.Items[i].Name);
                    accountsvalue.Add(inner);
                }
                totalList.Add(accountsvalue);
                Dictionary<string, string> validValue = new Dictionary<string, string>();
                validValue.Add("msg", "BillWisepopup");
                validValue.Add("NewReference", bw.NewReference.Text);
                validValue.Add("AmtToAdjust", bw.AmtToAdjust.Text);
                validValue.Add("AdjustAmt", bw.AdjustAmt.Text);
                validlist.Add(validValue);
                totalList.Add(validlist);
                for (int i = 0; i < bw.GridData.Rows.Count; i++)
                {
                    Dictionary<string, string> dicList = new Dictionary<string, string>();
                    for (int j = 0; j < bw.GridData.Columns.Count; j++)
                    {
                        if (bw.GridData.Columns[j].ColumnName.ToString() == "DocDate" || bw.GridData.Columns[j].ColumnName.ToString() == "DocDate_Key"
                           || bw.GridData.Columns[j].ColumnName.ToString() == "DueDate" || bw.GridData.Columns[j].ColumnName.ToString() == "DueDate_Key")
                        {
                            DateTime newDate;
                            string stringDate;
                            if (bw.GridData.Rows[i][bw.GridData.Columns[j].ColumnName] == DBNull.Value)
                            {
                                stringDate = "01/01/1900";
                                newDate = DateTime.ParseExact(stringDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InstalledUICulture);
                            }
                            else
                            {
                                stringDate = Convert.ToString(bw.GridData.Rows[i][bw.GridData.Columns[j].ColumnName.Replace("_Key", "")]);
                                newDate = DateTime.ParseExact(stringDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InstalledUICulture);
                            }
                            dicList.Add(bw.GridData.Columns[j].ColumnName, newDate.ToString());
                        }
                        else
                            dicList.Add(bw.GridData.Columns[j].ColumnName, bw.GridData.Rows[i][bw.GridData.Columns[j].ColumnName].ToString());
                    }
                    listValue.Add(dicList);
                }
                totalList.Add(listValue);
                for (int i = 0; i < bw.NewReferenceDetails.Rows.Count; i++)
                {
                    Dictionary<string, string> details = new Dictionary<string, string>();
                    for (int j = 0; j < bw.NewReferenceDetails.Columns.Count; j++)
                    {
                        if (bw.NewReferenceDetails.Columns[j].ColumnName.ToString() == "DocDate" || bw.NewReferenceDetails.Columns[j].ColumnName.ToString() == "DocDate_Key" ||
                            bw.NewReferenceDetails.Columns[j].ColumnName.ToString() == "DueDate" || bw.NewReferenceDetails.Columns[j].ColumnName.ToString() == "DueDate_Key")
                        {
                            DateTime NewDate;
                            if (bw.NewReferenceDetails.Rows[i][bw.NewReferenceDetails.Columns[j].ColumnName].ToString() == "")
                                NewDate = Convert.ToDateTime("1900/01/01");
                            else
                                NewDate = Convert.ToDateTime(bw.NewReferenceDetails.Rows[i][bw.NewReferenceDetails.Columns[j].ColumnName]);
                            details.Add(bw.NewReferenceDetails.Columns[j].ColumnName, NewDate.ToString("dd/MMM/yyyy"));
                        }
                        else
                            details.Add(bw.NewReferenceDetails.Columns[j].ColumnName, bw.NewReferenceDetails.Rows[i][bw.NewReferenceDetails.Columns[j].ColumnName].ToString());
                    }
                    NewReferenceDetails1.Add(details);
                }
                totalList.Add(NewReferenceDetails1);
                var response1 = Request.CreateResponse<List<List<Dictionary<string, string>>>>(System.Net.HttpStatusCode.Created, totalList);
                response1.Headers.Location = new Uri(Request.RequestUri + JsonConvert.SerializeObject(totalList, new JsonSerializerSettings()));
                return response1;
            }
            List<Dictionary<string, string>> ValidationGrid = new List<Dictionary<string, string>>();
            Dictionary<string, string> VaidationMessage = new Dictionary<string, string>();
            VaidationMessage.Add("msg", aom.DisplayMessage);
            VaidationMessage.Add("type", aom.RetValue.ToString());
            ValidationGrid.Add(VaidationMessage);
            retList.Add(ValidationGrid);
            return Request.CreateResponse<List<List<Dictionary<string, string>>>>(System.Net.HttpStatusCode.Created, retList);
        }

    }
}
