/*
 * Turns the state of an add/edit document screen into plain string dictionaries, keeping only the
 * fields named in the table `dt`. The public method walks four parts of `model.ScreenObject` in a
 * fixed order: header fields, custom-tab fields, transaction grid rows, then footer grid rows. It
 * returns one list per part. Header and custom fields are kept only when `dt` has a matching
 * LINKCOL or BASECOL row, while grid and footer rows are copied without consulting `dt`.
 * `IsOffline` changes the key format throughout: offline keys join the column ID and column name
 * with a comma, online keys use the ID alone plus extra "txt" display-text entries.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.Http;
using PACT.DBHandler;
using System.Data;
using PACT.MODEL;
using PACT.COMMON;
using PACT.VIEWMODEL;
using PACT.VIEWMODEL.Reports;
using System.Data.OleDb;
using System.Globalization;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using PACT.VIEWMODEL.Base;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Cache;
using Newtonsoft.Json;
using System.Net.Mail;
using System.Web.Http.Controllers;

namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
          /// <summary>
          /// Returns four lists in this order: index 0 holds the header as a single dictionary,
          /// index 1 the custom-tab fields as a single dictionary, index 2 one dictionary per
          /// non-empty transaction grid row, and index 3 one dictionary per footer grid row.
          /// Callers must read the parts by position, because the outer list carries no part names.
          /// </summary>
          public List<List<Dictionary<string, string>>> GetLoadDocumentCheckedData(AddEditDocumentViewModel model, bool IsOffline,DataTable dt)
        {
            // Outer container; the four inner lists are appended to it in a fixed order (header
            // first, the other three at the end of the method).
            List<List<Dictionary<string, string>>> Fields = new List<List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> FullScreenHeader = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> CustomFielsData = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> TransactionPopup = new List<Dictionary<string, string>>();
            List<Dictionary<string, string>> FooterScreenHeader = new List<Dictionary<string, string>>();

            // The single header dictionary always starts with the document ID and guid, so it is
            // never empty, even when `dt` matches none of the header fields.
            Dictionary<string, string> FullScreenHeaderRow = new Dictionary<string, string>();
            // Offline keys repeat the name after a comma ("DDocID,DDocID") to match the "ID,Name"
            // shape used for every other offline key.
            if (IsOffline)
            {
                FullScreenHeaderRow.Add("DDocID,DDocID", model.ScreenObject.DocID.ToString());
                FullScreenHeaderRow.Add("guid,guid", model.ScreenObject.guid);
            }
            else
            {
                FullScreenHeaderRow.Add("DDocID", model.ScreenObject.DocID.ToString());
                FullScreenHeaderRow.Add("guid", model.ScreenObject.guid);
            }
           
           
        

            Logger.DebugLog("GetLinkDocumentCheckedData", "map HeaderFields", "");
            // Each header field is handled by the first type test it matches; any field type not
            // listed in this chain is skipped silently. All keys go into the same dictionary, and
            // Dictionary.Add throws ArgumentException if two fields produce the same key.
            for (int i = 0; i < model.ScreenObject.HeaderFields.Count; i++)
            {
                // A field is emitted only when it is visible, has a DBColumnName, and `dt`
                // contains at least one row whose link column equals that name. For example,
                // DBColumnName "Branch" becomes the filter LINKCOL='Branch'.
                if (model.ScreenObject.HeaderFields[i] is PactVoucherDateData)
                {
                    PactVoucherDateData pvdd = (PactVoucherDateData)model.ScreenObject.HeaderFields[i];
                    if (pvdd.Visible && pvdd.DBColumnName != null)
                    {
                        var dtfiltered = dt.Select("LinkCol='" + pvdd.DBColumnName.ToString() + "'");
                        if (dtfiltered.Count() > 0)
                        {
                            // Key shape by mode, for DBColumnID 12 and DBColumnName "Branch":
                            // offline gives "12,Branch", online gives "12".
                            if (IsOffline)
                            {
                                // Dates are formatted as day/abbreviated month/four-digit year.
                                // The month abbreviation comes from the machine's installed UI
                                // culture, not from the request, so it can differ between servers
                                // (an English culture gives, for example, "05/Mar/…").
                                FullScreenHeaderRow.Add(pvdd.DBColumnID.ToString() + "," + pvdd.DBColumnName.ToString(), Convert.ToDateTime(pvdd.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                            }
                            else
                            {
                                FullScreenHeaderRow.Add(pvdd.DBColumnID.ToString(), Convert.ToDateTime(pvdd.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                            }                            
                        }
                       
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactExtraFieldDateData)
                {
                    PactExtraFieldDateData pdd = (PactExtraFieldDateData)model.ScreenObject.HeaderFields[i];
                    if (pdd.Visible && pdd.DBColumnName != null)
                    {
                        var dtfiltered = dt.Select("LINKCOL='" + pdd.DBColumnName.ToString() + "'");
                        if (dtfiltered.Count() > 0)
                        {
                            if (IsOffline)
                            {
                                FullScreenHeaderRow.Add(pdd.DBColumnID.ToString() + "," + pdd.DBColumnName.ToString(), Convert.ToDateTime(pdd.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                            }
                            else
                            {
                                FullScreenHeaderRow.Add(pdd.DBColumnID.ToString(), Convert.ToDateTime(pdd.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                            }                            
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                {
                    PactCodeNameListBoxData plbd = (PactCodeNameListBoxData)model.ScreenObject.HeaderFields[i];
                    if (plbd.Visible && plbd.DBColumnName != null)
                    {
                        var dtfiltered = dt.Select("LINKCOL='" + plbd.DBColumnName.ToString() + "'");
                        if (dtfiltered.Count() > 0)
                        {
                            if (IsOffline)
                            {
                                // Offline mode stores only the selected code. Online mode below
                                // also adds a "txt" entry holding the display text.
                                FullScreenHeaderRow.Add(plbd.DBColumnID.ToString() + "," + plbd.DBColumnName.ToString(), plbd.SelectedValue.ToString());                               
                            }
                            else
                            {
                                // Online mode stores the selected value under the ID and the
                                // display text under ID+"txt". For this type the text comes from
                                // the nested Name control, not from the field itself.
                                FullScreenHeaderRow.Add(plbd.DBColumnID.ToString(), plbd.SelectedValue.ToString());
                                FullScreenHeaderRow.Add(plbd.DBColumnID.ToString() + "txt", plbd.Name.SelectedValueText.ToString());
                            }                            
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactListBoxData)
                {
                    // List boxes split on their label. Those whose lowercase label begins with
                    // "to" are matched against BASECOL and get a "TO" key suffix; all others
                    // follow the usual LINKCOL path.
                    PactListBoxData plbd = (PactListBoxData)model.ScreenObject.HeaderFields[i];
                    if (plbd.Visible && plbd.DBColumnName != null)
                    {
                        if (plbd.DBColumnName != null && plbd.Label != null && plbd.Label.ToLower().StartsWith("to"))
                        {
                            // For a "to" list box with DBColumnID 12, the online keys are "12TO"
                            // and "12TOtxt", and the offline key is "12,BranchTO", with the suffix
                            // placed after the name.
                            var dtfiltered = dt.Select("BASECOL='" + plbd.DBColumnName.ToString() + "'");
                            if (dtfiltered.Count() > 0)
                            {
                                if (IsOffline)
                                {
                                    FullScreenHeaderRow.Add(plbd.DBColumnID.ToString() + "," + plbd.DBColumnName.ToString() + "TO", plbd.SelectedValue.ToString());
                                }
                                else
                                {
                                    FullScreenHeaderRow.Add(plbd.DBColumnID.ToString() + "TO", plbd.SelectedValue.ToString());
                                    FullScreenHeaderRow.Add(plbd.DBColumnID.ToString() + "TOtxt", plbd.SelectedValueText.ToString());
                                }
                                
                            }
                        }
                        else
                        {
                            // Ordinary list boxes: the selected value is stored, and online mode
                            // also stores its display text under ID+"txt".
                            var dtfiltered = dt.Select("LINKCOL='" + plbd.DBColumnName.ToString() + "'");
                            if (dtfiltered.Count() > 0)
                            {
                                if (IsOffline)
                                {
                                    FullScreenHeaderRow.Add(plbd.DBColumnID.ToString() + "," + plbd.DBColumnName.ToString(), plbd.SelectedValue.ToString());
                                }
                                else
                                {
                                    FullScreenHeaderRow.Add(plbd.DBColumnID.ToString(), plbd.SelectedValue.ToString());
                                    FullScreenHeaderRow.Add(plbd.DBColumnID.ToString() + "txt", plbd.SelectedValueText.ToString());
                                }
                            }

                        }

                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactTextBoxData)
                {
                    // Text boxes store their raw Text under the usual key with no formatting, in
                    // both modes.
                    PactTextBoxData ptbd = (PactTextBoxData)model.ScreenObject.HeaderFields[i];
                    if (ptbd.Visible && ptbd.DBColumnName != null)
                    {
                        var dtfiltered = dt.Select("LINKCOL='" + ptbd.DBColumnName.ToString() + "'");
                        if (dtfiltered.Count() > 0)
                        {
                            if (IsOffline)
                            {
                                FullScreenHeaderRow.Add(ptbd.DBColumnID.ToString() + "," + ptbd.DBColumnName.ToString(), ptbd.Text.ToString());
                            }
                            else
                            {
                                FullScreenHeaderRow.Add(ptbd.DBColumnID.ToString(), ptbd.Text.ToString());
                            }                            
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactCurrencyData)
                {
                    // Currency uses fixed keys (CurrencyID, CurrencyName, ExchangeRate) rather
                    // than the field's DBColumnID. It therefore writes three entries whenever its
                    // column appears in `dt`.
                    PactCurrencyData pcnwd = (PactCurrencyData)model.ScreenObject.HeaderFields[i];
                    if (pcnwd.Visible && pcnwd.DBColumnName != null)
                    {
                        var dtfiltered = dt.Select("LINKCOL='" + pcnwd.DBColumnName.ToString() + "'");
                        if (dtfiltered.Count() > 0)
                        {
                            if (IsOffline)
                            {
                                // Offline mode uses the doubled "Name,Name" key form and passes
                                // the selected value through as it stands, with no "0"
                                // substitution.
                                FullScreenHeaderRow.Add("CurrencyID,CurrencyID", pcnwd.Currency.SelectedValue);
                                ComboBoxItems comboCurrencyName = pcnwd.Currency.GetselectedItem();
                                FullScreenHeaderRow.Add("CurrencyName,CurrencyName", comboCurrencyName.Name);
                                FullScreenHeaderRow.Add("ExchangeRate,ExchangeRate", pcnwd.ExchangeRate.Text);
                            }
                            else
                            {

                                // This assignment writes back into the model's currency combo, so
                                // after this call the caller's model also shows "1" as selected.
                                // It runs only in online mode and only when a value is present.
                                if (!string.IsNullOrEmpty(pcnwd.Currency.SelectedValue))
                                {
                                    //when user select currency is default as '-Select-' having value as'0', need to get base currency form currency combo.
                                    if (pcnwd.Currency.SelectedValue == "0")
                                        pcnwd.Currency.SelectedValue = "1";
                                }
                                // Written after the substitution above, so a screen left on "0" is
                                // sent as CurrencyID "1".
                                FullScreenHeaderRow.Add("CurrencyID", pcnwd.Currency.SelectedValue);
                                // The selected item is read after the value may have changed, so
                                // the currency name matches the ID that was actually written.
                                ComboBoxItems comboCurrencyName = pcnwd.Currency.GetselectedItem();
                                FullScreenHeaderRow.Add("CurrencyName", comboCurrencyName.Name);
                                FullScreenHeaderRow.Add("ExchangeRate", pcnwd.ExchangeRate.Text);
                            }
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactComboTextData)
                {
                    // Combo-text fields take the text part from this field. The "txt" entry comes
                    // from the document prefix combo on the screen, not from this field.
                    PactComboTextData pctd = (PactComboTextData)model.ScreenObject.HeaderFields[i];
                    if (pctd.Visible && pctd.DBColumnName != null)
                    {
                        var dtfiltered = dt.Select("LINKCOL='" + pctd.DBColumnName.ToString() + "'");
                        if (dtfiltered.Count() > 0)
                        {
                            if (IsOffline)
                            {
                                FullScreenHeaderRow.Add(pctd.DBColumnID.ToString() + "," + pctd.DBColumnName.ToString(), pctd.TextBox.Text);
                                // In the offline "txt" key the suffix sits on the ID before the
                                // comma, for example "12txt,DocNo". This differs from the "to"
                                // list boxes, where the suffix follows the name.
                                FullScreenHeaderRow.Add(pctd.DBColumnID.ToString() + "txt," + pctd.DBColumnName.ToString(), model.ScreenObject.DocPrefix.ComboBox.SelectedValue);
                            }
                            else
                            {
                                FullScreenHeaderRow.Add(pctd.DBColumnID.ToString(), pctd.TextBox.Text);
                                FullScreenHeaderRow.Add(pctd.DBColumnID.ToString() + "txt", model.ScreenObject.DocPrefix.ComboBox.SelectedValue);
                            }                                
                        }
                    }
                }
                else if (model.ScreenObject.HeaderFields[i] is PactSelectionBoxData)
                {
                    // Selection boxes store their Text, with no separate display-text entry in
                    // either mode.
                    PactSelectionBoxData psbd = (PactSelectionBoxData)model.ScreenObject.HeaderFields[i];
                    if (psbd.Visible && psbd.DBColumnName != null)
                    {
                        var dtfiltered = dt.Select("LINKCOL='" + psbd.DBColumnName.ToString() + "'");
                        if (dtfiltered.Count() > 0)
                        {
                            if (IsOffline)
                            {
                                FullScreenHeaderRow.Add(psbd.DBColumnID.ToString() + "," + psbd.DBColumnName.ToString(), psbd.Text.ToString());
                            }
                            else
                            {
                                FullScreenHeaderRow.Add(psbd.DBColumnID.ToString(), psbd.Text.ToString());
                            }
                           
                        }
                    }
                }

               
            }
            // The header list always holds exactly this one dictionary.
            FullScreenHeader.Add(FullScreenHeaderRow);
            Fields.Add(FullScreenHeader);

            // Custom-tab fields from all pages go into one shared dictionary, so fields on
            // different pages that produce the same key make Add throw.
            Dictionary<string, string> CustomFielsDataRow = new Dictionary<string, string>();
            Logger.DebugLog("GetLinkDocumentCheckedData", "map CustomTab", "");
            // Pages and their fields are visited in order. The same visibility, DBColumnName and
            // `dt` checks as the header apply to each custom-tab field type.
            for (int p = 0; p < model.ScreenObject.CustomTab.Pages.Count; p++)
            {

                for (int o = 0; o < model.ScreenObject.CustomTab.Pages[p].Fields.Count; o++)
                {
                    // Custom-tab text boxes follow the same key rules as header text boxes.
                    if (model.ScreenObject.CustomTab.Pages[p].Fields[o] is PactTextBoxData)
                    {
                        PactTextBoxData ptbd = (PactTextBoxData)model.ScreenObject.CustomTab.Pages[p].Fields[o];
                        if (ptbd.Visible && ptbd.DBColumnName != null)
                        {
                            var dtfiltered = dt.Select("LINKCOL='" + ptbd.DBColumnName.ToString() + "'");
                            if (dtfiltered.Count() > 0)
                            {
                                if (IsOffline)
                                {
                                    CustomFielsDataRow.Add(ptbd.DBColumnID.ToString() + "," + ptbd.DBColumnName.ToString(), ptbd.Text.ToString());
                                }
                                else
                                {
                                    CustomFielsDataRow.Add(ptbd.DBColumnID.ToString(), ptbd.Text.ToString());
                                }
                                
                            }
                        }
                    
                    }
                    else if (model.ScreenObject.CustomTab.Pages[p].Fields[o] is PactListBoxData)
                    {
                        PactListBoxData plbd = (PactListBoxData)model.ScreenObject.CustomTab.Pages[p].Fields[o];
                        if (plbd.Visible && plbd.DBColumnName != null)
                        {
                            // Same "to" label split as in the header: BASECOL lookup and
                            // "TO"/"TOtxt" keys for labels beginning with "to", LINKCOL otherwise.
                            if (plbd.DBColumnName != null && plbd.Label != null && plbd.Label.ToLower().StartsWith("to"))
                            {
                                var dtfiltered = dt.Select("BASECOL='" + plbd.DBColumnName.ToString() + "'");
                                if (dtfiltered.Count() > 0)
                                {
                                    if (IsOffline)
                                    {
                                        CustomFielsDataRow.Add(plbd.DBColumnID.ToString() + "," + plbd.DBColumnName.ToString() + "TO", plbd.SelectedValue.ToString());
                                    }
                                    else
                                    {
                                        CustomFielsDataRow.Add(plbd.DBColumnID.ToString() + "TO", plbd.SelectedValue.ToString());
                                        CustomFielsDataRow.Add(plbd.DBColumnID.ToString() + "TOtxt", plbd.SelectedValueText.ToString());
                                    }                                   
                                }
                            }
                            else
                            {
                                var dtfiltered = dt.Select("LINKCOL='" + plbd.DBColumnName.ToString() + "'");
                                if (dtfiltered.Count() > 0)
                                {
                                    if (IsOffline)
                                    {
                                        CustomFielsDataRow.Add(plbd.DBColumnID.ToString() + "," + plbd.DBColumnName.ToString(), plbd.SelectedValue.ToString());
                                    }
                                    else
                                    {
                                        CustomFielsDataRow.Add(plbd.DBColumnID.ToString(), plbd.SelectedValue.ToString());
                                        CustomFielsDataRow.Add(plbd.DBColumnID.ToString() + "txt", plbd.SelectedValueText.ToString());
                                    }                                 
                                }

                            }

                        }
                    }
                    else if (model.ScreenObject.CustomTab.Pages[p].Fields[o] is PactExtraFieldDateData)
                    {
                        // Custom-tab dates use the same culture-dependent format as header dates.
                        PactExtraFieldDateData pdd = (PactExtraFieldDateData)model.ScreenObject.CustomTab.Pages[p].Fields[o];
                        if (pdd.Visible  && pdd.DBColumnName != null)
                        {
                            var dtfiltered = dt.Select("LINKCOL='" + pdd.DBColumnName.ToString() + "'");
                            if (dtfiltered.Count() > 0)
                            {
                                if (IsOffline)
                                {
                                    CustomFielsDataRow.Add(pdd.DBColumnID.ToString() + "," + pdd.DBColumnName.ToString(), Convert.ToDateTime(pdd.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                }
                                else
                                {
                                    CustomFielsDataRow.Add(pdd.DBColumnID.ToString(), Convert.ToDateTime(pdd.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                }
                                
                            }
                        }
                    }
                    else if (model.ScreenObject.CustomTab.Pages[p].Fields[o] is PactSelectionBoxData)
                    {
                        PactSelectionBoxData pexdd = (PactSelectionBoxData)model.ScreenObject.CustomTab.Pages[p].Fields[o];
                        if (pexdd.Visible  && pexdd.DBColumnName != null)
                        {
                            var dtfiltered = dt.Select("LINKCOL='" + pexdd.DBColumnName.ToString() + "'");
                            if (dtfiltered.Count() > 0)
                            {
                                if (IsOffline)
                                {
                                    CustomFielsDataRow.Add(pexdd.DBColumnID.ToString() + "," + pexdd.DBColumnName.ToString(), pexdd.Text.ToString());
                                }
                                else
                                {
                                    CustomFielsDataRow.Add(pexdd.DBColumnID.ToString(), pexdd.Text.ToString());
                                }
                                
                            }
                        }
                    }
                    else if (model.ScreenObject.CustomTab.Pages[p].Fields[o] is PactDateTimeData)
                    {
                        // Date-time fields are formatted as a date only, so any time-of-day part
                        // is dropped from the output.
                        PactDateTimeData pdate = (PactDateTimeData)model.ScreenObject.CustomTab.Pages[p].Fields[o];
                        if (pdate.Visible && pdate.DBColumnName != null)
                        {
                            var dtfiltered = dt.Select("LINKCOL='" + pdate.DBColumnName.ToString() + "'");
                            if (dtfiltered.Count() > 0)
                            {
                                if (IsOffline)
                                {
                                    CustomFielsDataRow.Add(pdate.DBColumnID.ToString() + "," + pdate.DBColumnName.ToString(), Convert.ToDateTime(pdate.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                }
                                else
                                {
                                    CustomFielsDataRow.Add(pdate.DBColumnID.ToString(), Convert.ToDateTime(pdate.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                }
                               
                            }
                        }
                    }
                    else if (model.ScreenObject.CustomTab.Pages[p].Fields[o] is PactComboBoxData)
                    {
                        // Combo boxes in the custom tab store only the selected value, with no
                        // "txt" display entry even in online mode.
                        PactComboBoxData pcbd = (PactComboBoxData)model.ScreenObject.CustomTab.Pages[p].Fields[o];
                        if (pcbd.Visible  && pcbd.DBColumnName != null)
                        {
                            var dtfiltered = dt.Select("LINKCOL='" + pcbd.DBColumnName.ToString() + "'");
                            if (dtfiltered.Count() > 0)
                            {
                                if (IsOffline)
                                {
                                    CustomFielsDataRow.Add(pcbd.DBColumnID.ToString() + "," + pcbd.DBColumnName.ToString(), pcbd.SelectedValue.ToString());

                                }
                                else
                                {
                                    CustomFielsDataRow.Add(pcbd.DBColumnID.ToString(), pcbd.SelectedValue.ToString());
                                }
                                
                            }
                        }
                    }

                }
                }

            // Always exactly one dictionary, which is empty when no custom field matched `dt` or
            // when there are no pages.
            CustomFielsData.Add(CustomFielsDataRow);

            TransactionPopup = new List<Dictionary<string, string>>();
            Dictionary<string, string> GridDataRow;
           
            Logger.DebugLog("GetLinkDocumentCheckedData", "map GridData", "");
            // Grid rows are copied without consulting `dt`. A row's contents depend only on its
            // key columns (see the condition below).
            for (int i = 0; i < model.ScreenObject.GridData.Rows.Count; i++)
            {
                // Each grid row gets its own dictionary, seeded with the "IsCart" marker, so a row
                // with no copied columns still has one entry.
                GridDataRow = new Dictionary<string, string>();

                //this data is used in offline to identify whether it is empty row or not
                GridDataRow.Add("IsCart","false");
                // The key-column condition inside this loop does not depend on `j`, so for a given
                // row either every column is copied or none is.
                for (int j = 0; j < model.ScreenObject.GridData.Columns.Count; j++)
                {
                    // A row counts as filled when any of the credit, debit, account or product key
                    // columns exists and is non-empty for it. For a row with ProductID_Key "P1" in
                    // a 5-column grid, the result is 6 entries: IsCart plus 5 columns.
                    if ((model.ScreenObject.GridData.Columns.Contains("CreditAccount_Key") && !String.IsNullOrEmpty(model.ScreenObject.GridData.Rows[i]["CreditAccount_Key"].ToString()))
                        || (model.ScreenObject.GridData.Columns.Contains("DebitAccount_Key") && !String.IsNullOrEmpty(model.ScreenObject.GridData.Rows[i]["DebitAccount_Key"].ToString()))
                        || (model.ScreenObject.GridData.Columns.Contains("AccountID_Key") && !String.IsNullOrEmpty(model.ScreenObject.GridData.Rows[i]["AccountID_Key"].ToString()))
                        || (model.ScreenObject.GridData.Columns.Contains("ProductID_Key") && !String.IsNullOrEmpty(model.ScreenObject.GridData.Rows[i]["ProductID_Key"].ToString())))
                    {
                        GridDataRow.Add(model.ScreenObject.GridData.Columns[j].ColumnName, model.ScreenObject.GridData.Rows[i][j].ToString());
                    }
                }                    //Case : This condition for restrict entry of one empty row is inserted in collection previously.
                // Because IsCart is always present, a count of 1 means no column was copied. Such
                // rows (all key columns empty or absent) are left out, so this list can end up
                // empty.
                if (GridDataRow.Count > 1)
                {
                    TransactionPopup.Add(GridDataRow);
                }
            }

            Dictionary<string, string> FooterScreenHeaderRow;
            Logger.DebugLog("GetLinkDocumentCheckedData", "map FooterGridData", "");
            // Footer rows are copied in full with no key check and no IsCart marker, so an
            // all-blank footer row still produces a dictionary.
            for (int i = 0; i < model.ScreenObject.FooterGridData.Rows.Count; i++)
            {
                FooterScreenHeaderRow = new Dictionary<string, string>();
                for (int j = 0; j < model.ScreenObject.FooterGridData.Columns.Count; j++)
                {
                    // Cell values are turned into strings as they are; a DBNull cell becomes an
                    // empty string, and the column name is used as the key.
                    FooterScreenHeaderRow.Add(model.ScreenObject.FooterGridData.Columns[j].ColumnName, model.ScreenObject.FooterGridData.Rows[i][j].ToString());
                }
                FooterScreenHeader.Add(FooterScreenHeaderRow);
            }

            
            // These three are appended after the header, which was added earlier, giving the order
            // header, custom fields, grid rows, footer rows.
            Fields.Add(CustomFielsData);
            Fields.Add(TransactionPopup);
            Fields.Add(FooterScreenHeader);
            // The inner lists never come back null. Only the grid and footer lists can be empty,
            // while the header and custom-field lists always hold one dictionary each.
            return Fields;
        }
    }
}
