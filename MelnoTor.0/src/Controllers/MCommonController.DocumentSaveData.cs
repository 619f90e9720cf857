/*
 * Receives a whole document from a client as JSON text in query-string parameters and saves it
 * through AddEditDocumentViewModel. The request first unescapes and parses the JSON, fills
 * SessionManager from the user dictionary and reloads preferences, and only then builds the view
 * model for the given cost center. Header values, custom-tab values, line items and footer rows
 * are then written into the view model's ScreenObject fields and grids, with each grid value typed
 * by a column map built from the grids' own DataColumn types. The save runs as inventory or
 * accounting, and the reply is either a four-part bill-wise payload or a one-entry message list.
 */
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
        /// <summary>
        /// GET action whose arguments all arrive as text, with JSON arguments possibly wrapped in
        /// quotes and carrying escaped inner quotes. DDocID above zero also carries DVoucherNo and
        /// guid into the screen object, IsOfflineDoc of one or more adds four text columns, and
        /// ActivityJson and DVoucherNo use "-1" to mean none. A required key missing from the user
        /// dictionary throws KeyNotFoundException before the save is reached.
        /// </summary>
        [System.Web.Http.HttpGet]
        public HttpResponseMessage SaveDocument1(string Userarray, string StaticfieldsJson, string HeaderfieldsJson, string lineitems, string Footeritems, int DDocID, string DVoucherNo, string ccguid, string guid, int IsOfflineDoc, string ActivityJson, string sBillWiseXml)
        {
            List<List<Dictionary<string, string>>> retList = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> LineItenms = new List<Dictionary<string, string>>();
            // Stays empty when Footeritems contains "NoData", so the footer copy loop further down
            // runs zero times and the footer grid keeps the values the view model gave it.
            List<Dictionary<string, string>> FooterItenms = new List<Dictionary<string, string>>();
            // Each string parameter is unescaped the same way: every \" becomes a plain quote,
            // then all quotes at either end are trimmed, since Trim removes whole runs and not
            // just one. Example: "{\"UserID\":\"3\"}" becomes {"UserID":"3"}. lineitems,
            // Footeritems and ActivityJson are used as received.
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
            // A voucher number of "-1" means none and becomes empty. The number is only applied
            // below when DDocID is above zero.
            if (DVoucherNo.ToString() == "-1")
            {
                DVoucherNo = "";
            }
            // The target is Dictionary<string, string>, so each value must be a JSON string or
            // scalar. The keys read below, such as CompanyID, UserID, LocatiomID, CCID and Action,
            // must all be present or the indexer throws.
            Dictionary<string, string> ser = JsonConvert.DeserializeObject<Dictionary<string, string>>(Userarray);
            Dictionary<string, string> staticinfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(StaticfieldsJson);
            Dictionary<string, string> headerfields = JsonConvert.DeserializeObject<Dictionary<string, string>>(HeaderfieldsJson);
            // Line items are a JSON array of objects. Item i is written to grid row i, so their
            // order must match the grid's rows.
            LineItenms = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(lineitems);
            // This is a substring test: footer text containing "NoData" anywhere skips parsing.
            if (!Footeritems.Contains("NoData"))
            {
                FooterItenms = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(Footeritems);
            }
            // SessionManager is filled from the user dictionary before preferences and the view
            // model are loaded. Numbers go through Convert.ToInt32 and AccountingDate through
            // Convert.ToDateTime, both using the server's current culture, so a malformed value
            // throws FormatException here.
            SessionManager.IsWebApplication = true;
            SessionManager.CompanyIndex = Convert.ToInt32(ser["CompanyID"]);
            SessionManager.UserID = Convert.ToInt32(ser["UserID"]);
            SessionManager.UserName = ser["UserName"];
            SessionManager.RoleID = Convert.ToInt32(ser["RoleID"]);
            // The key is spelled LocatiomID; a payload that only has LocationID throws
            // KeyNotFoundException.
            SessionManager.LocationID = Convert.ToInt32(ser["LocatiomID"]);
            SessionManager.DivisionID = Convert.ToInt32(ser["DivisionID"]);
            SessionManager.LanguageID = Convert.ToInt32(ser["LangID"]);
            SessionManager.Password = ser["Password"];
            // The language code is fixed to en-US, whatever LangID says.
            SessionManager.LanguageCode = "en-US";
            SessionManager.AccountingDate = Convert.ToDateTime(ser["AccountingDate"]);
            SessionManager.AccountingFromMonth = Convert.ToInt32(ser["AccountingFromMonth"]);
            SessionManager.AccountingToMonth = Convert.ToInt32(ser["AccountingToMonth"]);
            SessionManager.CompanyName = Convert.ToString(ser["CompanyName"]);
            SessionManager.CompanyGUID = Convert.ToString(ser["CompanyGUID"]);
            // CCID is passed to the view model constructor, the activity loaders and the
            // mobile-dimension query. The value 40090 also selects a different inventory save
            // call.
            int CCID = Convert.ToInt32(ser["CCID"]);
            // Preferences are emptied before FillSessionMangerPreferences runs, so the
            // MobileDeviceDimension check below sees only what that call loads. If reading Count
            // throws, the catch still clears.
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
            // Constructed only after the three session calls above. isquick is false and the
            // second argument is an empty string.
            AddEditDocumentViewModel addViewModel = new AddEditDocumentViewModel(CCID, "", isquick);

            // An ActivityJson of "-1" means no activities. Otherwise the custom fields for CCID
            // are loaded and the activity view model fetches its actual data. ActivityDocXml then
            // builds a DataTable from the JSON and those fields, and it becomes the activity grid
            // handed to the document.
            if (ActivityJson.ToString() != "-1")
            {
                ObservableCollection<PactControlData> fields = new ObservableCollection<PactControlData>();
                ActivitiesViewModel sda = new ActivitiesViewModel();
                sda.LoadCustomFields(CCID);
                fields = sda.Fields;
                ViewActivitiesViewModel viewActivities = new ViewActivitiesViewModel();
                viewActivities.CostCenterID = CCID;
                viewActivities.ActivitisActualData();
                DataTable dtactivity = ActivityDocXml(viewActivities, ActivityJson.ToString(), fields);
                viewActivities.ActivityGridData = dtactivity;
                sda.ViewActivities = viewActivities;
                addViewModel.ViewActivities = sda.ViewActivities;
            }
            // DocID and CCguid are set on every call, but VoucherNo and guid only when DDocID is
            // above zero. For zero or less, the screen object keeps the voucher number the view
            // model started with.
            addViewModel.ScreenObject.DocID = DDocID;
            addViewModel.ScreenObject.CCguid = ccguid;
            if (DDocID > 0)
            {
                addViewModel.ScreenObject.VoucherNo = DVoucherNo;
                addViewModel.ScreenObject.guid = guid;
            }
            // Registering id as Int64 first stops the column-type loop below from replacing it
            // with the grid column's own type. Incoming id values therefore go through
            // Convert.ToInt64, with "" read as 0.
            if (!addViewModel.ScreenObject.GridColumnType.ContainsKey("id"))
            {
                addViewModel.ScreenObject.GridColumnType.Add("id", "Int64");
            }
            // With Action "BillWise", the bill-wise XML goes to the view model and a "BillWise"
            // entry is added to IgnoreOnSave. Dictionary Add throws if that key is already
            // present.
            if (ser["Action"] == "BillWise")
            {
                addViewModel.BillWiseXML = sBillWiseXml;
                addViewModel.IgnoreOnSave.Add("BillWise", "");
            }
            string mobiledim = "";

            // Runs only when the preference exists; otherwise no device column is added.
            if (SessionManager.Preferences.ContainsKey("MobileDeviceDimension"))
            {
                // The preference holds a number offset by 50000, and the column name uses the
                // remainder. Example: a preference of 50006 gives mobiledim "dcCCNID6", and the
                // columns added are dcCCNID6 and dcCCNID6_Key.
                mobiledim = "dcCCNID" + Convert.ToString(Convert.ToInt32(SessionManager.Preferences["MobileDeviceDimension"]) - 50000);
                if (!addViewModel.ScreenObject.GridData.Columns.Contains(mobiledim))
                {
                    // The column is added only if this cost center's definition has a row whose
                    // SysColumnName matches. The first row's CostCenterColID becomes the DgColumn
                    // ID.
                    DataSet spaidcc = new ReportLayout().GetDataSet("Select CostCenterColID from Adm_CostCenterDef with(nolock) where CostCenterID=" + CCID + " and SysColumnName ='" + mobiledim + "'");
                    if (spaidcc != null && spaidcc.Tables.Count > 0 && spaidcc.Tables[0].Rows.Count > 0)
                    {
                        // A string display column plus a long _Key value column. The type-map loop
                        // below turns them into String and Int64 entries, so incoming values for
                        // them are copied.
                        addViewModel.ScreenObject.GridData.Columns.Add(mobiledim, typeof(string));
                        addViewModel.ScreenObject.GridData.Columns.Add(mobiledim + "_Key", typeof(long));
                        DgColumn ser1 = new DgColumn();
                        ser1.ID = Convert.ToString(spaidcc.Tables[0].Rows[0][0]);
                        ser1.Header = "MobileDeviceDimension";
                        ser1.TypeID = 1;
                        ser1.DisplayMember = mobiledim.ToString();
                        ser1.ValueMember = mobiledim.ToString() + "_Key";
                        // CostCenterID keeps the full preference value, 50006 in the example, not
                        // the offset.
                        ser1.CostCenterID = Convert.ToInt32(SessionManager.Preferences["MobileDeviceDimension"]);
                        ser1.DataType = "LISTBOX";
                        ser1.IsColumnUserDefined = true;
                        if (!addViewModel.ScreenObject.ColumnSource.Contains(ser1))
                            addViewModel.ScreenObject.ColumnSource.Add(ser1);
                    }
                }
            }
            // Offline documents get four text columns, dcAlpha1 to dcAlpha4. Each is added to the
            // grid and to ColumnSource only if the grid lacks it, so a column already present is
            // not added twice.
            if (IsOfflineDoc >= 1)
            {
                if (!addViewModel.ScreenObject.GridData.Columns.Contains("dcAlpha1"))
                {
                    addViewModel.ScreenObject.GridData.Columns.Add("dcAlpha1", typeof(string));
                    DgColumn alphaCol = new DgColumn();
                    alphaCol.Header = "dcAlpha1";
                    alphaCol.DisplayMember = "dcAlpha1";
                    alphaCol.DataType = "TEXT";
                    alphaCol.IsColumnUserDefined = true;
                    if (!addViewModel.ScreenObject.ColumnSource.Contains(alphaCol))
                        addViewModel.ScreenObject.ColumnSource.Add(alphaCol);
                }
                if (!addViewModel.ScreenObject.GridData.Columns.Contains("dcAlpha2"))
                {
                    addViewModel.ScreenObject.GridData.Columns.Add("dcAlpha2", typeof(string));
                    DgColumn alphaCol = new DgColumn();
                    alphaCol.Header = "dcAlpha2";
                    alphaCol.DisplayMember = "dcAlpha2";
                    alphaCol.DataType = "TEXT";
                    alphaCol.IsColumnUserDefined = true;
                    if (!addViewModel.ScreenObject.ColumnSource.Contains(alphaCol))
                        addViewModel.ScreenObject.ColumnSource.Add(alphaCol);
                }
                if (!addViewModel.ScreenObject.GridData.Columns.Contains("dcAlpha3"))
                {
                    addViewModel.ScreenObject.GridData.Columns.Add("dcAlpha3", typeof(string));
                    DgColumn alphaCol = new DgColumn();
                    alphaCol.Header = "dcAlpha3";
                    alphaCol.DisplayMember = "dcAlpha3";
                    alphaCol.DataType = "TEXT";
                    alphaCol.IsColumnUserDefined = true;
                    if (!addViewModel.ScreenObject.ColumnSource.Contains(alphaCol))
                        addViewModel.ScreenObject.ColumnSource.Add(alphaCol);
                }
                if (!addViewModel.ScreenObject.GridData.Columns.Contains("dcAlpha4"))
                {
                    addViewModel.ScreenObject.GridData.Columns.Add("dcAlpha4", typeof(string));
                    DgColumn alphaCol = new DgColumn();
                    alphaCol.Header = "dcAlpha4";
                    alphaCol.DisplayMember = "dcAlpha4";
                    alphaCol.DataType = "TEXT";
                    alphaCol.IsColumnUserDefined = true;
                    if (!addViewModel.ScreenObject.ColumnSource.Contains(alphaCol))
                        addViewModel.ScreenObject.ColumnSource.Add(alphaCol);
                }
            }
            // Maps each grid column name not yet mapped to its DataType.Name, such as Double,
            // Int64, String or DateTime. It must run after the columns added above so that they
            // get types too. The copy switch below handles only those four names, so a column of
            // any other type, for example Decimal or Boolean, is never written.
            for (int i = 0; i < addViewModel.ScreenObject.GridData.Columns.Count; i++)
            {
                if (!addViewModel.ScreenObject.GridColumnType.ContainsKey(addViewModel.ScreenObject.GridData.Columns[i].ColumnName))
                {
                    addViewModel.ScreenObject.GridColumnType.Add(addViewModel.ScreenObject.GridData.Columns[i].ColumnName, addViewModel.ScreenObject.GridData.Columns[i].DataType.Name);
                }
            }
            // The same mapping for the footer grid, kept in footerGridColumnType.
            for (int j = 0; j < addViewModel.ScreenObject.FooterGridData.Columns.Count; j++)
            {
                if (!addViewModel.ScreenObject.footerGridColumnType.ContainsKey(addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName))
                {
                    addViewModel.ScreenObject.footerGridColumnType.Add(addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName, addViewModel.ScreenObject.FooterGridData.Columns[j].DataType.Name);
                }
            }
            // Header fields take their values from the static-fields dictionary, keyed by
            // DBColumnID as text. Currency is the exception and uses DBColumnName. Hidden fields
            // and keys not sent are skipped, so those fields keep the view model's values, and
            // only the first matching type test applies to a field.
            for (int i = 0; i < addViewModel.ScreenObject.HeaderFields.Count; i++)
            {
                if (addViewModel.ScreenObject.HeaderFields[i] is PactVoucherDateData)
                {
                    PactVoucherDateData field = (PactVoucherDateData)addViewModel.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            // The voucher date also becomes the document date; an empty or
                            // unparsable value throws FormatException.
                            field.Date = Convert.ToDateTime(staticinfo[field.DBColumnID.ToString()]);
                            addViewModel.DocumentDate = Convert.ToDateTime(staticinfo[field.DBColumnID.ToString()]);
                        }
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactExtraFieldDateData)
                {
                    PactExtraFieldDateData field = (PactExtraFieldDateData)addViewModel.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            // A value equal to the fixed 1900 date is ignored, so the field keeps
                            // its own value. Only the date part is compared, so a time of day does
                            // not change the outcome.
                            DateTime date = Convert.ToDateTime(staticinfo[field.DBColumnID.ToString()]);
                            if (date.Date != new DateTime(1900, 1, 1))
                                field.Date = Convert.ToDateTime(staticinfo[field.DBColumnID.ToString()]);
                        }
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactListBoxData)
                {
                    PactListBoxData field = (PactListBoxData)addViewModel.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            // An empty string leaves the selection alone. Otherwise the text must
                            // parse as Int64, and Text receives the same raw string.
                            if (!string.IsNullOrEmpty(staticinfo[field.DBColumnID.ToString()]))
                            {
                                field.SelectedValue = Convert.ToInt64(staticinfo[field.DBColumnID.ToString()]);
                                field.Text = staticinfo[field.DBColumnID.ToString()];
                            }
                        }
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                {
                    PactCodeNameListBoxData field = (PactCodeNameListBoxData)addViewModel.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            if (!string.IsNullOrEmpty(staticinfo[field.DBColumnID.ToString()]))
                            {
                                // Code-name boxes get only SelectedValue, with no Text.
                                field.SelectedValue = Convert.ToInt64(staticinfo[field.DBColumnID.ToString()]);
                            }
                        }
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactTextBoxData)
                {
                    PactTextBoxData field = (PactTextBoxData)addViewModel.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            field.Text = staticinfo[field.DBColumnID.ToString()];
                        }
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactCurrencyData)
                {
                    PactCurrencyData field = (PactCurrencyData)addViewModel.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        // Keyed by DBColumnName. When that key is present, staticinfo must also
                        // contain ExchangeRate or the indexer throws.
                        if (staticinfo.ContainsKey(field.DBColumnName.ToString()))
                        {
                            field.Currency.SelectedValue = staticinfo[field.DBColumnName.ToString()];
                            field.ExchangeRate.Text = staticinfo["ExchangeRate"];
                        }
                    }
                }
                else if (addViewModel.ScreenObject.HeaderFields[i] is PactComboTextData)
                {
                    PactComboTextData field = (PactComboTextData)addViewModel.ScreenObject.HeaderFields[i];
                    if (field.Visible)
                    {
                        if (staticinfo.ContainsKey(field.DBColumnID.ToString()))
                        {
                            field.TextBox.Text = staticinfo[field.DBColumnID.ToString()];
                        }
                    }
                    // Read even when the field is hidden. The key is DBColumnID plus "txt", so 12
                    // gives "12txt", and its value selects the document prefix combo.
                    if (staticinfo.ContainsKey(field.DBColumnID.ToString() + "txt"))
                        addViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue = staticinfo[field.DBColumnID.ToString() + "txt"];

                }
            }
            // Custom-tab fields read the header-fields dictionary by DBColumnID, for visible
            // fields only. As in the header loop, list boxes set Text as well as SelectedValue,
            // while code-name boxes set only SelectedValue.
            for (int i = 0; i < addViewModel.ScreenObject.CustomTab.Pages.Count; i++)
            {
                for (int j = 0; j < addViewModel.ScreenObject.CustomTab.Pages[i].Fields.Count; j++)
                {
                    if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactTextBoxData)
                    {
                        PactTextBoxData field = (PactTextBoxData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                field.Text = headerfields[field.DBColumnID.ToString()];
                            }
                        }
                    }
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactListBoxData)
                    {
                        PactListBoxData field = (PactListBoxData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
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
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactCodeNameListBoxData)
                    {
                        PactCodeNameListBoxData field = (PactCodeNameListBoxData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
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
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactExtraFieldDateData)
                    {
                        PactExtraFieldDateData field = (PactExtraFieldDateData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                // Unlike the header extra dates, there is no 1900 check here, and
                                // Convert.ToDateTime throws FormatException on a blank value.
                                field.Date = Convert.ToDateTime(headerfields[field.DBColumnID.ToString()]);
                            }
                        }
                    }
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactSelectionBoxData)
                    {
                        PactSelectionBoxData field = (PactSelectionBoxData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                field.Text = headerfields[field.DBColumnID.ToString()];
                            }
                        }
                    }
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactDateTimeData)
                    {
                        // Date-time custom fields take the raw string as Text rather than a parsed
                        // date.
                        PactDateTimeData field = (PactDateTimeData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                field.Text = headerfields[field.DBColumnID.ToString()];
                            }
                        }
                    }
                    else if (addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j] is PactComboBoxData)
                    {
                        PactComboBoxData field = (PactComboBoxData)addViewModel.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (field.Visible)
                        {
                            if (headerfields.ContainsKey(field.DBColumnID.ToString()))
                            {
                                // SelectedValue gets the string as sent, not a number.
                                field.SelectedValue = headerfields[field.DBColumnID.ToString()];
                            }
                        }
                    }
                }
            }
            // Shared by the line and footer copy loops.
            string coltype;
            // Item i is written to GridData.Rows[i]. The grid must already hold at least as many
            // rows as there are items, or the row indexer throws.
            for (int i = 0; i < LineItenms.Count; i++)
            {
                for (int j = 0; j < addViewModel.ScreenObject.GridData.Columns.Count; j++)
                {
                    // Whether a column is copied depends only on the keys of the first item. A
                    // later item missing that key makes its lookup throw KeyNotFoundException.
                    if (LineItenms[0].ContainsKey(addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()) && addViewModel.ScreenObject.GridData.Columns.Contains(addViewModel.ScreenObject.GridData.Columns[j].ColumnName))
                    {
                        if (addViewModel.ScreenObject.GridColumnType.ContainsKey(addViewModel.ScreenObject.GridData.Columns[j].ColumnName))
                        {
                            coltype = addViewModel.ScreenObject.GridColumnType[addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()];
                            switch (coltype)
                            {
                                case "Double":
                                    // Empty text becomes 0; otherwise the text is parsed in the
                                    // current culture, so "12.5" gives 12.5 where the decimal
                                    // separator is a point.
                                    addViewModel.ScreenObject.GridData.Rows[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] = LineItenms[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] == "" ? 0 : Convert.ToDouble(LineItenms[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName]);
                                    break;
                                case "DateTime":
                                    // Empty text leaves the cell as it was rather than clearing
                                    // it.
                                    if (LineItenms[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()] != "")
                                        addViewModel.ScreenObject.GridData.Rows[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] = Convert.ToDateTime(LineItenms[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                    break;
                                case "Int64":
                                    // Empty text becomes 0; otherwise the text must be a whole
                                    // number, so "7" is stored as 7 and "7.5" throws
                                    // FormatException.
                                    addViewModel.ScreenObject.GridData.Rows[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] = LineItenms[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()] == "" ? 0 : Convert.ToInt64(LineItenms[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()]);
                                    break;
                                case "String":
                                    addViewModel.ScreenObject.GridData.Rows[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName] = LineItenms[i][addViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()];
                                    break;
                                // Column types other than the four named leave the cell untouched.
                                default:
                                    break;
                            }
                        }

                    }
                }
            }
            // Footer items are written only where the item index equals the last footer row index.
            // With one footer row, only FooterItenms[0] is copied; with three footer rows and one
            // item, nothing is copied.
            for (int i = 0; i < FooterItenms.Count; i++)
            {
                for (int j = 0; j < addViewModel.ScreenObject.FooterGridData.Columns.Count; j++)
                {
                    if (FooterItenms[0].ContainsKey(addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()) && addViewModel.ScreenObject.FooterGridData.Columns.Contains(addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName))
                    {
                        if (addViewModel.ScreenObject.footerGridColumnType.ContainsKey(addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName))
                        {
                            coltype = addViewModel.ScreenObject.footerGridColumnType[addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()];
                            switch (coltype)
                            {
                                case "Double":
                                    if (addViewModel.ScreenObject.FooterGridData.Rows.Count - 1 == i)
                                        addViewModel.ScreenObject.FooterGridData.Rows[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName] = FooterItenms[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName] == "" ? 0 : Convert.ToDouble(FooterItenms[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName]);
                                    break;
                                case "DateTime":
                                    if (addViewModel.ScreenObject.FooterGridData.Rows.Count - 1 == i && FooterItenms[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()] != "")
                                        addViewModel.ScreenObject.FooterGridData.Rows[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName] = Convert.ToDateTime(FooterItenms[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()]);
                                    break;
                                case "Int64":
                                    if (addViewModel.ScreenObject.FooterGridData.Rows.Count - 1 == i)
                                        addViewModel.ScreenObject.FooterGridData.Rows[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName] = FooterItenms[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()] == "" ? 0 : Convert.ToInt64(FooterItenms[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()]);
                                    break;
                                case "String":
                                    if (addViewModel.ScreenObject.FooterGridData.Rows.Count - 1 == i)
                                        addViewModel.ScreenObject.FooterGridData.Rows[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName] = FooterItenms[i][addViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName.ToString()];
                                    break;
                                default:
                                    break;
                            }
                        }

                    }
                }
            }
            // IsInventoryVoucher chooses the save path, and cost center 40090 passes two extra
            // true arguments to the inventory save. The outcome is read back below from
            // DialogResult, IgnoreOnSave, DisplayMessage and RetValue.
            if (addViewModel.IsInventoryVoucher == true)
            {
                if (CCID == 40090)
                {
                    addViewModel.SaveInventoryDocument("Save", true, true);
                }
                else
                    addViewModel.SaveInventoryDocument("Save");
            }
            else
                addViewModel.SaveAccountingDocument("Save");
            // A fresh list for the plain reply built at the end.
            retList = new List<List<Dictionary<string, string>>>();
            // The bill-wise reply is sent only when the save leaves DialogResult false and
            // IgnoreOnSave holds ACTION equal to BillWise. The entry under BillWise must then be a
            // BillWiseViewModel, or the cast throws InvalidCastException.
            if (addViewModel.DialogResult == false && addViewModel.IgnoreOnSave.Count > 0 && addViewModel.IgnoreOnSave.ContainsKey("ACTION") && addViewModel.IgnoreOnSave["ACTION"] == "BillWise")
            {
                BillWiseViewModel bw = (BillWiseViewModel)addViewModel.IgnoreOnSave["BillWise"];
                // The reply order is fixed and read by position: accounts, one summary entry, bill
                // grid rows, then new-reference rows.
                List<List<Dictionary<string, string>>> totalList = new List<List<Dictionary<string, string>>>();
                List<Dictionary<string, string>> accountsvalue = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> validlist = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> listValue = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> NewReferenceDetails1 = new List<Dictionary<string, string>>();
                // Each account becomes a Value and Name pair.
                for (int i = 0; i < bw.Accounts.Items.Count; i++)
                {
                    Dictionary<string, string> inner = new Dictionary<string, string>();
                    inner.Add("Value", bw.Accounts.Items[i].Value);
                    inner.Add("Name", bw.Accounts.Items[i].Name);
                    accountsvalue.Add(inner);
                }
                totalList.Add(accountsvalue);
                Dictionary<string, string> validValue = new Dictionary<string, string>();
                // msg BillWisepopup marks this reply shape; the plain reply puts DisplayMessage in
                // msg.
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
                        // The four date columns are normalised. Every other cell is sent as its
                        // ToString text, so DBNull becomes an empty string.
                        if (bw.GridData.Columns[j].ColumnName.ToString() == "DocDate" || bw.GridData.Columns[j].ColumnName.ToString() == "DocDate_Key"
                           || bw.GridData.Columns[j].ColumnName.ToString() == "DueDate" || bw.GridData.Columns[j].ColumnName.ToString() == "DueDate_Key")
                        {
                            DateTime newDate;
                            string stringDate;
                            // The null test looks at this column, but the value is read from the
                            // column name with _Key removed, so DocDate_Key is filled from
                            // DocDate. A null cell gives the fixed 1900 date.
                            if (bw.GridData.Rows[i][bw.GridData.Columns[j].ColumnName] == DBNull.Value)
                            {
                                stringDate = "01/01/1900";
                                // ParseExact with dd/MM/yyyy treats / as the installed UI
                                // culture's date separator. The text must be two-digit day,
                                // two-digit month and four-digit year in that form, or
                                // FormatException is thrown. The result is sent in the current
                                // culture's default date-time text.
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
                            // Here an empty cell text, which includes DBNull, gives the fixed 1900
                            // date, and other values go through Convert.ToDateTime. Output uses
                            // dd/MMM/yyyy, so the month appears as the current culture's
                            // abbreviation, unlike the default format used for the grid rows
                            // above.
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
                // Answered with 201 Created. The Location header is the request URI followed
                // directly by the JSON text of the same payload.
                var response1 = Request.CreateResponse<List<List<Dictionary<string, string>>>>(System.Net.HttpStatusCode.Created, totalList);
                response1.Headers.Location = new Uri(Request.RequestUri + JsonConvert.SerializeObject(totalList, new JsonSerializerSettings()));
                return response1;
            }
            // Any other outcome returns one list holding one entry: msg from DisplayMessage and
            // type from RetValue as text.
            List<Dictionary<string, string>> ValidationGrid = new List<Dictionary<string, string>>();
            Dictionary<string, string> VaidationMessage = new Dictionary<string, string>();
            VaidationMessage.Add("msg", addViewModel.DisplayMessage);
            VaidationMessage.Add("type", addViewModel.RetValue.ToString());
            ValidationGrid.Add(VaidationMessage);
            retList.Add(ValidationGrid);
            // Also 201 Created, whatever RetValue holds.
            return Request.CreateResponse<List<List<Dictionary<string, string>>>>(System.Net.HttpStatusCode.Created, retList);
        }

    }
}
