/*
 * Flattens a document entry screen into string dictionaries and serves a due-date lookup over HTTP
 * GET. GetDocumentCheckedData reads the model's header fields, custom tab pages, detail grid and
 * footer grid in that order, and writes each visible control's value under a key built from its
 * column ID. In offline mode the key is "ID,ColumnName"; otherwise it is the ID alone, sometimes
 * with extra "txt" keys holding display text. GetDueDate copies its query arguments into
 * SessionManager, builds a positional parameter list, asks DBHandler for the due date and returns
 * the first table. The two methods share no state.
 */
namespace MelnoTor._0.Controllers
{
    using PACT.COMMON;
    using PACT.DBHandler;
    using PACT.VIEWMODEL;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;
    public partial class MCommonController : ApiController
    {
        /// <summary>
        /// Returns exactly four lists in a fixed order: [0] header, holding one dictionary; [1]
        /// custom tab, holding one dictionary; [2] detail grid, one dictionary per kept row,
        /// possibly none; [3] footer grid, one dictionary per row. Every dictionary is filled with
        /// Dictionary.Add, so a key that is produced twice throws ArgumentException and aborts the
        /// whole mapping.
        /// </summary>
        public List<List<Dictionary<string, string>>> GetDocumentCheckedData(AddEditDocumentViewModel model, bool IsOffline)
        {
            List<List<Dictionary<string, string>>> listresult = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> listHeader = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> listCustomTab = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> listdetailGrid = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> listfootGrid = new List<Dictionary<string, string>>();
            Dictionary<string, string> resultparam = new Dictionary<string, string>();
            // The two fixed keys follow the same pattern as the field keys below: offline keys
            // pair an ID with a name, so these fixed ones repeat their own name, as in
            // "DDocID,DDocID".
            if (IsOffline)
            {
                resultparam.Add("DDocID,DDocID", model.ScreenObject.DocID.ToString());
                resultparam.Add("guid,guid", model.ScreenObject.guid);
            }
            else
            {
                resultparam.Add("DDocID", model.ScreenObject.DocID.ToString());
                resultparam.Add("guid", model.ScreenObject.guid);
            }
            Logger.DebugLog("GetLinkDocumentCheckedData", "map HeaderFields");
            // Each field runs through the else-if chain, so only the first matching type is
            // written. Fields of any other type, and fields whose Visible is false, add nothing.
            for (int i = 0; i < model.ScreenObject.HeaderFields.Count; i++)
            {
                if (model.ScreenObject.HeaderFields[i] is PactVoucherDateData)
                {
                    PactVoucherDateData d = (PactVoucherDateData)model.ScreenObject.HeaderFields[i];
                    if (d.Visible)
                    {
                        if (IsOffline)
                        {
                            // Dates are written as day/abbreviated month/four-digit year, with the
                            // month text taken from the installed UI culture. On an English UI
                            // culture, the 5th of March becomes "05/Mar/" followed by the year.
                            resultparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), Convert.ToDateTime(d.Date).ToString("dd/MMM/yyyy", CultureInfo.InstalledUICulture));
                        }
                        else
                        {
                            resultparam.Add(d.DBColumnID.ToString(), Convert.ToDateTime(d.Date).ToString("dd/MMM/yyyy", CultureInfo.InstalledUICulture));
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactExtraFieldDateData)
                {
                    PactExtraFieldDateData d = (PactExtraFieldDateData)model.ScreenObject.HeaderFields[i];
                    if (d.Visible)
                    {
                        if (IsOffline)
                        {
                            resultparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), Convert.ToDateTime(d.Date).ToString("dd/MMM/yyyy", CultureInfo.InstalledUICulture));
                        }
                        else
                        {
                            resultparam.Add(d.DBColumnID.ToString(), Convert.ToDateTime(d.Date).ToString("dd/MMM/yyyy", CultureInfo.InstalledUICulture));
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                {
                    PactCodeNameListBoxData d = (PactCodeNameListBoxData)model.ScreenObject.HeaderFields[i];
                    if (d.Visible)
                    {
                        // The offline branch writes only the selected value. The online branch
                        // also adds an "IDtxt" entry, which takes the display text from the nested
                        // Name list rather than from the field itself.
                        if (IsOffline)
                        {
                            resultparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), d.SelectedValue.ToString());
                        }
                        else
                        {
                            resultparam.Add(d.DBColumnID.ToString(), d.SelectedValue.ToString());
                            resultparam.Add(d.DBColumnID.ToString() + "txt", d.Name.SelectedValueText.ToString());
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactListBoxData)
                {
                    PactListBoxData d = (PactListBoxData)model.ScreenObject.HeaderFields[i];
                    if (d.Visible)
                    {
                        // ToLower makes the check case-insensitive, so any column name beginning
                        // with those two letters takes this path. Such fields get a "TO" suffix.
                        // For column ID 12 with name "ToX", the online keys are "12TO" and
                        // "12TOtxt", and the offline key is "12,ToXTO". The suffix keeps these
                        // keys apart from a plain "12" key.
                        if (d.DBColumnName != null && d.DBColumnName.ToLower().StartsWith("to"))//for to fields
                        {
                            if (IsOffline)
                            {
                                resultparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString() + "TO", d.SelectedValue.ToString());
                            }
                            else
                            {
                                resultparam.Add(d.DBColumnID.ToString() + "TO", d.SelectedValue.ToString());
                                resultparam.Add(d.DBColumnID.ToString() + "TOtxt", d.SelectedValueText.ToString());                            
                            }
                        }
                        else
                        {
                            // Offline, a non-"to" list box is always written. Online it is written
                            // only when DefaultValue is null or empty, so a list box that has a
                            // default value is left out of the online header entirely.
                            if (IsOffline)
                            {
                                resultparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), d.SelectedValue.ToString());
                            }
                            else if(string.IsNullOrEmpty(d.DefaultValue))
                            {
                                resultparam.Add(d.DBColumnID.ToString(), d.SelectedValue.ToString());
                                resultparam.Add(d.DBColumnID.ToString() + "txt", d.SelectedValueText.ToString());                            
                            }
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactTextBoxData)
                {
                    PactTextBoxData d = (PactTextBoxData)model.ScreenObject.HeaderFields[i];
                    if (d.Visible)
                    {
                        if (IsOffline)
                        {
                            resultparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), d.Text.ToString());
                        }
                        else
                        {
                            resultparam.Add(d.DBColumnID.ToString(), d.Text.ToString());
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactCurrencyData)
                {
                    PactCurrencyData p = (PactCurrencyData)model.ScreenObject.HeaderFields[i];
                    if (p.Visible)
                    {
                        if (IsOffline)
                        {
                            // Currency uses fixed key names rather than the field's column ID, so
                            // more than one visible currency field would repeat these keys and
                            // throw. The name comes from the item that GetselectedItem returns,
                            // and the exchange rate is the raw text from its box.
                            resultparam.Add("CurrencyID,CurrencyID", p.Currency.SelectedValue);
                            ComboBoxItems C = p.Currency.GetselectedItem();
                            resultparam.Add("CurrencyName,CurrencyName", C.Name);
                            resultparam.Add("ExchangeRate,ExchangeRate", p.ExchangeRate.Text);
                        }
                        else
                        {
                            resultparam.Add("CurrencyID", p.Currency.SelectedValue);
                            ComboBoxItems C = p.Currency.GetselectedItem();
                            resultparam.Add("CurrencyName", C.Name);
                            resultparam.Add("ExchangeRate", p.ExchangeRate.Text);
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactComboTextData)
                {
                    PactComboTextData d = (PactComboTextData)model.ScreenObject.HeaderFields[i];
                    if (d.Visible)
                    {
                        // Both entries use the text box value for the ID key and the document
                        // prefix combo's selected value for the "txt" key. That combo belongs to
                        // the screen, not to this field. The offline "txt" key puts the suffix
                        // before the comma, as in "7txt,Name".
                        if (IsOffline)
                        {
                            resultparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), d.TextBox.Text);
                            resultparam.Add(d.DBColumnID.ToString() + "txt" + "," + d.DBColumnName.ToString(), model.ScreenObject.DocPrefix.ComboBox.SelectedValue);
                        }
                        else
                        {
                            resultparam.Add(d.DBColumnID.ToString(), d.TextBox.Text);
                            resultparam.Add(d.DBColumnID.ToString() + "txt", model.ScreenObject.DocPrefix.ComboBox.SelectedValue);
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactSelectionBoxData)
                {
                    PactSelectionBoxData d = (PactSelectionBoxData)model.ScreenObject.HeaderFields[i];
                    if (d.Visible)
                    {
                        if (IsOffline)
                        {
                            resultparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), d.Text.ToString());
                        }
                        else
                        {
                            resultparam.Add(d.DBColumnID.ToString(), d.Text.ToString());
                        }
                    }
                }
            }
            listHeader.Add(resultparam);

            // All custom tab pages are merged into one dictionary, so a column ID must be unique
            // across every page, not just within one page. Otherwise Add throws.
            Dictionary<string, string> customtabparam = new Dictionary<string, string>();
            Logger.DebugLog("GetLinkDocumentCheckedData", "map CustomTab");
            for (int i = 0; i < model.ScreenObject.CustomTab.Pages.Count; i++)
            {
                for (int j = 0; j < model.ScreenObject.CustomTab.Pages[i].Fields.Count; j++)
                {
                    if (model.ScreenObject.CustomTab.Pages[i].Fields[j] is PactTextBoxData)
                    {
                        PactTextBoxData d = (PactTextBoxData)model.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (d.Visible)
                        {
                            if (IsOffline)
                            {
                                customtabparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), d.Text.ToString());
                            }
                            else
                            {
                                customtabparam.Add(d.DBColumnID.ToString(), d.Text.ToString());
                            }
                        }
                    }
                    else if (model.ScreenObject.CustomTab.Pages[i].Fields[j] is PactListBoxData)
                    {
                        PactListBoxData d = (PactListBoxData)model.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (d.Visible)
                        {
                            // The "to" prefix rule, the "TO" and "TOtxt" keys and the DefaultValue
                            // filter work as they do for header list boxes.
                            if (d.DBColumnName != null && d.DBColumnName.ToLower().StartsWith("to")) //for to fields
                            {
                                if (IsOffline)
                                {
                                    customtabparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString() + "TO", d.SelectedValue.ToString());
                                }
                                else
                                {
                                    customtabparam.Add(d.DBColumnID.ToString() + "TO", d.SelectedValue.ToString());
                                    customtabparam.Add(d.DBColumnID.ToString() + "TOtxt", d.SelectedValueText.ToString());                                
                                }
                            }
                            else
                            {
                                if (IsOffline)
                                {
                                    customtabparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), d.SelectedValue.ToString());
                                }
                                else if (string.IsNullOrEmpty(d.DefaultValue))
                                {
                                    customtabparam.Add(d.DBColumnID.ToString(), d.SelectedValue.ToString());
                                    customtabparam.Add(d.DBColumnID.ToString() + "txt", d.SelectedValueText.ToString());                                
                                }
                            }
                        }
                    }
                    else if (model.ScreenObject.CustomTab.Pages[i].Fields[j] is PactExtraFieldDateData)
                    {
                        PactExtraFieldDateData d = (PactExtraFieldDateData)model.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (d.Visible)
                        {
                            if (IsOffline)
                            {
                                customtabparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), Convert.ToDateTime(d.Date).ToString("dd/MMM/yyyy", CultureInfo.InstalledUICulture));
                            }
                            else
                            {
                                customtabparam.Add(d.DBColumnID.ToString(), Convert.ToDateTime(d.Date).ToString("dd/MMM/yyyy", CultureInfo.InstalledUICulture));
                            }
                        }
                    }
                    else if (model.ScreenObject.CustomTab.Pages[i].Fields[j] is PactSelectionBoxData)
                    {
                        PactSelectionBoxData d = (PactSelectionBoxData)model.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (d.Visible)
                        {
                            if (IsOffline)
                            {
                                customtabparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), d.Text.ToString());
                            }
                            else
                            {
                                customtabparam.Add(d.DBColumnID.ToString(), d.Text.ToString());
                            }
                        }
                    }
                    else if (model.ScreenObject.CustomTab.Pages[i].Fields[j] is PactDateTimeData)
                    {
                        PactDateTimeData d = (PactDateTimeData)model.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (d.Visible)
                        {
                            if (IsOffline)
                            {
                                customtabparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), Convert.ToDateTime(d.Date).ToString("dd/MMM/yyyy", CultureInfo.InstalledUICulture));
                            }
                            else
                            {
                                customtabparam.Add(d.DBColumnID.ToString(), Convert.ToDateTime(d.Date).ToString("dd/MMM/yyyy", CultureInfo.InstalledUICulture));
                            }
                        }
                    }
                    else if (model.ScreenObject.CustomTab.Pages[i].Fields[j] is PactComboBoxData)
                    {
                        // Combo boxes write only the selected value in both modes. Unlike list
                        // boxes, they get no "txt" display entry.
                        PactComboBoxData d = (PactComboBoxData)model.ScreenObject.CustomTab.Pages[i].Fields[j];
                        if (d.Visible)
                        {
                            if (IsOffline)
                            {
                                customtabparam.Add(d.DBColumnID.ToString() + "," + d.DBColumnName.ToString(), d.SelectedValue.ToString());
                            }
                            else
                            {
                                customtabparam.Add(d.DBColumnID.ToString(), d.SelectedValue.ToString());
                            }
                        }
                    }

                }
            }
            listCustomTab.Add(customtabparam);



            Logger.DebugLog("GetLinkDocumentCheckedData", "map GridData");
            // Detail rows are taken from the DataTable. A row is kept only when at least one of
            // the account or product key columns holds a value.
            for (int i = 0; i < model.ScreenObject.GridData.Rows.Count; i++)
            {
                Dictionary<string, string> detailGridparam = new Dictionary<string, string>();
                // IsCart is added first and is always present. The Count > 1 check below therefore
                // means that at least one real column was copied.
                detailGridparam.Add("IsCart", "false");
                for (int j = 0; j < model.ScreenObject.GridData.Columns.Count; j++)
                {
                    // The condition reads only row i and never column j, so it gives the same
                    // answer for every column of the row: either the whole row is copied or none
                    // of it is. It is true when any of CreditAccount_Key, DebitAccount_Key,
                    // AccountID_Key or ProductID_Key exists and its value's ToString is non-empty.
                    // DBNull.ToString returns an empty string, so a null cell counts as empty. For
                    // example, a row whose only filled key column is ProductID_Key is copied in
                    // full.
                    if ((model.ScreenObject.GridData.Columns.Contains("CreditAccount_Key") && !string.IsNullOrEmpty(model.ScreenObject.GridData.Rows[i]["CreditAccount_Key"].ToString())) || ((model.ScreenObject.GridData.Columns.Contains("DebitAccount_Key") && !string.IsNullOrEmpty(model.ScreenObject.GridData.Rows[i]["DebitAccount_Key"].ToString())) || ((model.ScreenObject.GridData.Columns.Contains("AccountID_Key") && !string.IsNullOrEmpty(model.ScreenObject.GridData.Rows[i]["AccountID_Key"].ToString())) || (model.ScreenObject.GridData.Columns.Contains("ProductID_Key") && !string.IsNullOrEmpty(model.ScreenObject.GridData.Rows[i]["ProductID_Key"].ToString())))))
                    {
                        // Column names from the DataTable become the keys as they stand, in column
                        // order. A grid column named IsCart would collide with the entry added
                        // above and throw.
                        detailGridparam.Add(model.ScreenObject.GridData.Columns[j].ColumnName, model.ScreenObject.GridData.Rows[i][j].ToString());
                    }
                }
                // Rows with no filled key column are dropped. The detail list can therefore be
                // shorter than the grid, or empty.
                if (detailGridparam.Count > 1)
                {
                    listdetailGrid.Add(detailGridparam);
                }
            }


            Logger.DebugLog("GetLinkDocumentCheckedData", "map FooterGridData");
            // Footer rows are copied without filtering, and every column is written as text; null
            // cells become empty strings. Unlike detail rows, footer rows get no IsCart entry.
            for (int i = 0; i < model.ScreenObject.FooterGridData.Rows.Count; i++)
            {
                Dictionary<string, string> footparam = new Dictionary<string, string>();
                for (int j = 0; j < model.ScreenObject.FooterGridData.Columns.Count; j++)
                {
                    footparam.Add(model.ScreenObject.FooterGridData.Columns[j].ColumnName, model.ScreenObject.FooterGridData.Rows[i][j].ToString());
                }
                listfootGrid.Add(footparam);
            }
            // The order of these four Add calls is the order callers index into the result, so it
            // must not change.
            listresult.Add(listHeader);
            listresult.Add(listCustomTab);
            listresult.Add(listdetailGrid);
            listresult.Add(listfootGrid);
            return listresult;
        }

        [HttpGet]
        public HttpResponseMessage GetDueDate(long NodeId, DateTime dt, bool IsPurchase, int LocationID, int DivisionID, int CompanyIndex, int UserID, int LanguageID, int RoleID)
        {
            // A NodeId of zero or less skips the database call and falls through to the
            // empty-string response at the end.
            if (NodeId > 0)
            {


                // These session values are assigned before anything below reads them. That
                // includes Preferences, LocationID, DivisionID and the CompanyIndex passed to the
                // handler. The values come straight from the request arguments.
                SessionManager.IsWebApplication = true;
                SessionManager.CompanyIndex = CompanyIndex;
                SessionManager.UserID = UserID;
                SessionManager.LanguageID = LanguageID;
                SessionManager.RoleID = RoleID;
                DBHandler handler = new DBHandler();
                // Parameters are positional, and GetDocDueDate receives them in exactly this
                // order: NodeId, location, division, a long zero, user ID, then language ID.
                // Inserting or reordering entries shifts every later argument.
                ArrayList parameters = new ArrayList();
                parameters.Add(NodeId);
                // Location filtering happens only when the EnableLocationWise preference exists
                // and converts to true. A positive LocationID argument wins; otherwise the
                // session's location is used. For example, with the preference on, LocationID 0
                // and a session location of 4, the value passed is 4. With the preference off or
                // missing, 0 is passed.
                if (SessionManager.Preferences.ContainsKey("EnableLocationWise") && Convert.ToBoolean(SessionManager.Preferences["EnableLocationWise"]))
                {
                    if (LocationID > 0)
                    {
                        parameters.Add(LocationID);
                    }
                    else
                    {
                        parameters.Add(SessionManager.LocationID);
                    }
                }
                else
                {
                    parameters.Add(0);
                }
                // Division follows the same rule as location, under the EnableDivisionWise
                // preference.
                if (SessionManager.Preferences.ContainsKey("EnableDivisionWise") && Convert.ToBoolean(SessionManager.Preferences["EnableDivisionWise"]))
                {
                    if (DivisionID > 0)
                    {
                        parameters.Add(DivisionID);
                    }
                    else
                    {
                        parameters.Add(SessionManager.DivisionID);
                    }
                }
                else
                {
                    parameters.Add(0);
                }
                // resultInv is added as a long zero, and this method never changes it.
                long resultInv = 0;
                parameters.Add(resultInv);
                // UserID and LanguageID are read back from SessionManager, which was set from the
                // request arguments above.
                parameters.Add(SessionManager.UserID);
                parameters.Add(SessionManager.LanguageID);
                DataSet ds = handler.GetDocDueDate(SessionManager.CompanyIndex, parameters);
                // Only the first table of the returned set is sent. Any further tables are
                // ignored.
                if (ds != null && ds.Tables.Count > 0)
                {
                    return this.Request.CreateResponse(HttpStatusCode.OK, ds.Tables[0]);
                }
            }
            // Both a non-positive NodeId and a missing or empty result set end here with status
            // 200 and an empty string body. Callers have to tell "no due date" apart from a table
            // by the content, not by the status code.
            return this.Request.CreateResponse(HttpStatusCode.OK, "");
        }
    }
}
