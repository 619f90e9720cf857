/*
 * Handles a document-navigation request. It unpacks a JSON user-and-document payload from the
 * request body and loads that context into SessionManager. It then builds an
 * AddEditDocumentViewModel for the CCID value and, depending on the action, steps to the previous
 * or next document or reacts to a prefix change. Finally it flattens the loaded screen into lists
 * of string dictionaries (header, extra fields, line items, footer, two column-qualified views,
 * activities and attachments) and returns them as one nested list. Each stage has its own
 * try/catch that only logs, so a failed stage leaves its slot empty or missing while later stages
 * still run. The status is 200 unless the body or PNArray is null.
 */
#region Import Namespaces

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PACT.COMMON;
using PACT.VIEWMODEL;
using Newtonsoft.Json;
#endregion



namespace MelnoTor._0.Controllers
{
    public partial class MCommonController : ApiController
    {
        #region HTTP-GET Methods

        /// <summary>
        /// Despite the GET verb, the payload is bound from the body. PNArray holds a JSON object,
        /// possibly quoted and backslash-escaped, whose string values drive both session setup and
        /// navigation. DocAction selects what happens: "Prev" or "Next" load the adjacent document,
        /// "lostFocus" re-evaluates the prefix, and any other value only refreshes the screen lists
        /// before export.
        /// </summary>
        [HttpGet]
        public HttpResponseMessage PreviousNextDocument([FromBody] clsNextPrevDoc obj)
        {
            // Only a missing body or a missing PNArray produces 400. An empty or malformed PNArray
            // passes this check and fails later, inside the deserialization block that only logs.
            if (obj == null || obj.PNArray == null)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, "Request body with PNArray is required.");
            }
            // Outer result list. Each stage appends its own inner list, so the index a client
            // reads depends on which appends were reached. It is created before the try, so an
            // early failure still returns an empty list with status 200.
            List<List<Dictionary<string, string>>> outerarray = new List<List<Dictionary<string, string>>>();
            try
            {
                string userArrayJson;
                // num, prefix and action start as empty strings. If reading the payload fails part
                // way, the later steps see no document number, no prefix and no action rather than
                // null.
                string prefix = "";
                string num = "";
                string action = "";
                Dictionary<string, string> prefixInfo = new Dictionary<string, string>();

                userArrayJson = obj.PNArray;
                // Each backslash-quote pair becomes a plain quote, and then quotes are stripped
                // from both ends. A payload sent as a quoted JSON string with escaped inner quotes
                // thus becomes a plain JSON object that JsonConvert can read into a string
                // dictionary. Trim removes every leading and trailing quote, not just one.
                userArrayJson = userArrayJson.Replace("\\\"", "\"");
                userArrayJson = userArrayJson.Trim('"');


                // Stays 0 when the payload cannot be parsed or reading stops before CCID, and the
                // view model is then built with 0.
                int ccid = 0;
                Logger.DebugLog("PreviousDocument", "Start", "");
                try
                {
                    // Values must be JSON primitives that can become strings. A nested object or
                    // array makes the deserializer throw, and the catch below only logs it.
                    Dictionary<string, string> UserArray = JsonConvert.DeserializeObject<Dictionary<string, string>>(userArrayJson);

                    SessionManager.IsWebApplication = true;
                    SessionManager.IsMobile = true;

                    Logger.DebugLog("PreviousDocument", "Start Reading Userarray Values", "");
                    // Each indexer read throws KeyNotFoundException when a key is absent, and
                    // Convert.ToInt32 throws FormatException on non-numeric text. Either one jumps
                    // to the catch and leaves every later assignment in this block undone,
                    // including the document number, prefix and action. Keys must match exactly as
                    // spelled here, for example LocatiomID and LangID.
                    SessionManager.CompanyIndex = Convert.ToInt32(UserArray["CompanyID"]);
                    SessionManager.UserID = Convert.ToInt32(UserArray["UserID"]);
                    SessionManager.UserName = Convert.ToString(UserArray["UserName"]);
                    SessionManager.RoleID = Convert.ToInt32(UserArray["RoleID"]);
                    SessionManager.LocationID = Convert.ToInt32(UserArray["LocatiomID"]);
                    SessionManager.DivisionID = Convert.ToInt32(UserArray["DivisionID"]);
                    SessionManager.LanguageID = Convert.ToInt32(UserArray["LangID"]);
                    // LanguageCode is set to a fixed value rather than read from the payload.
                    SessionManager.LanguageCode = "en-US";
                    // Convert.ToDateTime parses this text with the server's current culture, so
                    // the client's date format has to match it.
                    SessionManager.AccountingDate = Convert.ToDateTime(UserArray["AccountingDate"]);
                    SessionManager.AccountingFromMonth = Convert.ToInt32(UserArray["AccountingFromMonth"]);
                    SessionManager.AccountingToMonth = Convert.ToInt32(UserArray["AccountingToMonth"]);
                    SessionManager.CompanyName = Convert.ToString(UserArray["CompanyName"]);
                    SessionManager.CompanyGUID = Convert.ToString(UserArray["CompanyGUID"]);
                    // CCID is kept in a local for the view model constructor rather than stored on
                    // SessionManager.
                    ccid = Convert.ToInt32(UserArray["CCID"]);
                    SessionManager.CompanyIndex = Convert.ToInt32(UserArray["CompanyID"]);
                    SessionManager.Password = Convert.ToString(UserArray["Password"]);
                    Logger.DebugLog("PreviousDocument", "End Reading Userarray Values", "");

                    Logger.DebugLog("PreviousDocument", "FillSessionMangerPreferences", "");
                    // These three calls come after all SessionManager assignments above.
                    // GetSessionManger receives the user, role, language and company values that
                    // were just stored.
                    FillSessionMangerPreferences();
                    Logger.DebugLog("PreviousDocument", "RefreshListViewDef", "");
                    RefreshListViewDef();
                    Logger.DebugLog("PreviousDocument", "GetSessionManger", "");
                    GetSessionManger(SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID, SessionManager.CompanyIndex);

                    // The document number, prefix and action get the same unescape-and-trim
                    // treatment as the whole payload, because their values can carry their own
                    // quotes.
                    num = Convert.ToString(UserArray["DocNo"]);
                    num = num.Replace("\\\"", "\"");
                    num = num.Trim('"');

                    prefix = Convert.ToString(UserArray["DocPrefix"]);
                    prefix = prefix.Replace("\\\"", "\"");
                    prefix = prefix.Trim('"');

                    // A DocPrefix of "-1" becomes an empty prefix before it is written into the
                    // prefix combo box.
                    if (prefix == "-1")
                    {
                        prefix = "";
                    }
                    action = Convert.ToString(UserArray["DocAction"]);
                    action = action.Replace("\\\"", "\"");
                    action = action.Trim('"');
                }
                catch (Exception ex)
                {
                    // Only the message is logged. Processing continues with whatever was assigned
                    // before the failure, so the action may stay empty and no navigation happens.
                    Logger.DebugLog("PreviousDocument-EX", "UserarrayEX", ex.Message);
                }

                Logger.DebugLog("PreviousDocument", "objAddEditDocumentViewModel", "");
                bool FromIndependent = false;
                Logger.InfoLog("PreviousDocument:: Start  AddEditDocumentViewModel");
                // Every later section reads from this object's ScreenObject and grids. It is built
                // with the CCID from the payload (0 if it was not read), an empty string,
                // FromIndependent false and null.
                AddEditDocumentViewModel objAddEditDocumentViewModel = new AddEditDocumentViewModel(ccid, "", FromIndependent, null);
                Logger.InfoLog("PreviousDocument:: End AddEditDocumentViewModel");

                Logger.InfoLog("PreviousDocument:: Start  Map DocPrefix");
                // Passed by reference to OnDocPrefixChanged, which may change it. It is not read
                // again in this method.
                DateTime dtdocdate = DateTime.Now;

                try
                {
                    // Numbering is prepared before the requested number and prefix are written, so
                    // the final values of the text box and combo are the client's, not whatever
                    // the preparation steps left there.
                    if (objAddEditDocumentViewModel.DocumentNumber != null)
                    {
                        objAddEditDocumentViewModel.DocumentNumber.InitVariables(objAddEditDocumentViewModel);
                        objAddEditDocumentViewModel.DocumentNumber.OnSave("Save");
                    }
                    // This runs whether or not DocumentNumber is null.
                    objAddEditDocumentViewModel.CheckDateInDocNumber(true);
                    objAddEditDocumentViewModel.ScreenObject.DocPrefix.TextBox.Text = num;
                    objAddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue = prefix;
                }
                catch (Exception ex1)
                {
                    // Repeats the two assignments so the requested number and prefix are still set
                    // when numbering preparation throws. If ScreenObject or DocPrefix itself is
                    // null, this throws again and reaches the outer catch.
                    objAddEditDocumentViewModel.ScreenObject.DocPrefix.TextBox.Text = num;
                    objAddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue = prefix;
                }



                Logger.InfoLog("PreviousDocument:: End  Map DocPrefix");

                try
                {
                    // Comparisons are exact and case-sensitive. "lostFocus" runs the prefix-change
                    // handler with the number and prefix just written. "Prev" and "Next" call
                    // GetData with "Previous" and "Next". Any other value, including the empty
                    // default, loads nothing here.
                    if (action == "lostFocus")
                    {
                        
                        objAddEditDocumentViewModel.ScreenObject.OnDocPrefixChanged(action, 0, 0, ref dtdocdate, false, 0);
                    }
                    if (action == "Prev")

                    {
                        objAddEditDocumentViewModel.GetData("Previous");
                    }
                    else if (action == "Next")
                    {
                        objAddEditDocumentViewModel.GetData("Next");
                    }
                    // Runs for every action, after any GetData call, and before the sections below
                    // read the screen data.
                    objAddEditDocumentViewModel.ScreenObject.FillListViews(false);
                }
                catch (Exception ex1)
                {
                    // The exception message is not logged here, and the sections below still read
                    // the view model in whatever state it was left.
                    Logger.DebugLog("PreviousDocument-EX", "OnDocPrefix-FillListViews", "");
                }



                // One list per response slot. The header and extra-field lists each receive at
                // most one dictionary, while line items, footer, activities and attachments get
                // one dictionary per row.
                List<Dictionary<string, string>> HeaderListArray = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> ExtraFiledsListArray = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> ViewDataHeaderListArray = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> ViewDataExtraFieldsListArray = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> LineitemsArray = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> FooterListArray = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> ActivityListArray = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> AttachmentListArray = new List<Dictionary<string, string>>();

                // headerlist is keyed by DBColumnID (plus suffixes) so the client can bind values.
                // Viewdataheaderlist carries header-field values keyed as
                // "DBColumnID,DBColumnName" so the column name travels with each value. Both are
                // filled in two passes: fixed document keys first, then the header fields.
                Dictionary<string, string> headerlist = new Dictionary<string, string>();
                Dictionary<string, string> Viewdataheaderlist = new Dictionary<string, string>();



                Logger.DebugLog("PreviousDocument", "DocumentData", "");
                try
                {
                    // If anything throws here, such as a null ScreenObject or a failed
                    // PactDatePickerData cast, the dictionaries stay partly filled. The
                    // header-field loop below still adds to them.
                    headerlist.Add("DDocID", objAddEditDocumentViewModel.ScreenObject.DocID.ToString());
                    // A null or empty voucher number is sent as an empty string.
                    headerlist.Add("VoucherNo", !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.VoucherNo) ? Convert.ToString(objAddEditDocumentViewModel.ScreenObject.VoucherNo) : "");
                    headerlist.Add("guid", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.guid));
                    headerlist.Add("IsUserLock", Convert.ToString(objAddEditDocumentViewModel.IsUserLock));
                    headerlist.Add("RefNodeID", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.RefNodeID));
                    headerlist.Add("RefCCId", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.RefCCId));
                    headerlist.Add("IsRefLCTR", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.IsRefLCTR));
                    headerlist.Add("IsBouncedorPdcPosted", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.IsBouncedorPdcPosted));
                    headerlist.Add("StatusID", Convert.ToString(objAddEditDocumentViewModel.StatusID));
                    headerlist.Add("BouncedorPdcMessage", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.BouncedorPdcMessage));
                    headerlist.Add("ApproveVisiblity", Convert.ToString(objAddEditDocumentViewModel.ButtonApprove.Visible));
                    headerlist.Add("IsInventoryVoucher", Convert.ToString(objAddEditDocumentViewModel.IsInventoryVoucher));
                    // LinkDefID is present only for inventory vouchers that have a Link, so
                    // clients must treat it as optional.
                    if (objAddEditDocumentViewModel.IsInventoryVoucher && objAddEditDocumentViewModel.ScreenObject.Link != null)
                    {
                        headerlist.Add("LinkDefID", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.Link.LinkCombo.SelectedValue));
                    }
                    // "dd/MMM/yyyy" is formatted with the current culture here, both for the month
                    // abbreviation and for the "/" date separator. The header-field dates below
                    // pass InstalledUICulture instead, so on a server whose two cultures differ
                    // the two kinds of date can look different.
                    headerlist.Add("DocDate", Convert.ToDateTime(((PactDatePickerData)objAddEditDocumentViewModel.ScreenObject.DocDate).Date).ToString("dd/MMM/yyyy"));

                    // Same fixed keys and values as headerlist. These entries carry no column-name
                    // part in their keys.
                    Viewdataheaderlist.Add("DDocID", objAddEditDocumentViewModel.ScreenObject.DocID.ToString());
                    Viewdataheaderlist.Add("VoucherNo", !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.VoucherNo) ? Convert.ToString(objAddEditDocumentViewModel.ScreenObject.VoucherNo) : "");
                    Viewdataheaderlist.Add("guid", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.guid));
                    Viewdataheaderlist.Add("IsUserLock", Convert.ToString(objAddEditDocumentViewModel.IsUserLock));
                    Viewdataheaderlist.Add("RefNodeID", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.RefNodeID));
                    Viewdataheaderlist.Add("RefCCId", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.RefCCId));
                    Viewdataheaderlist.Add("IsRefLCTR", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.IsRefLCTR));
                    Viewdataheaderlist.Add("IsBouncedorPdcPosted", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.IsBouncedorPdcPosted));
                    Viewdataheaderlist.Add("StatusID", Convert.ToString(objAddEditDocumentViewModel.StatusID));
                    Viewdataheaderlist.Add("BouncedorPdcMessage", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.BouncedorPdcMessage));
                    Viewdataheaderlist.Add("ApproveVisiblity", Convert.ToString(objAddEditDocumentViewModel.ButtonApprove.Visible));
                    Viewdataheaderlist.Add("IsInventoryVoucher", Convert.ToString(objAddEditDocumentViewModel.IsInventoryVoucher));
                    if (objAddEditDocumentViewModel.IsInventoryVoucher && objAddEditDocumentViewModel.ScreenObject.Link != null)
                    {
                        Viewdataheaderlist.Add("LinkDefID", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.Link.LinkCombo.SelectedValue));
                    }
                    Viewdataheaderlist.Add("DocDate", Convert.ToDateTime(((PactDatePickerData)objAddEditDocumentViewModel.ScreenObject.DocDate).Date).ToString("dd/MMM/yyyy"));
                }
                catch (Exception te)
                {
                    Logger.DebugLog("PreviousDocument", "DocumentData", te.Message);
                }


                Logger.DebugLog("PreviousDocument", "HeaderData", "");
                try
                {
                    // Each field is handled by the first type test it passes, so branch order
                    // decides which branch handles a field that matches several tests; types
                    // matching none are skipped. Most branches skip invisible fields, but the
                    // currency branch has no Visible check. Any throw ends the loop and skips both
                    // Add calls after it, leaving the header slots empty lists. Examples are a
                    // duplicate key in Dictionary.Add or ToString on a null value.
                    for (int headercounter = 0; headercounter < objAddEditDocumentViewModel.ScreenObject.HeaderFields.Count; headercounter++)
                    {

                        if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter] is PactVoucherDateData)
                        {
                            PactVoucherDateData trn_date = (PactVoucherDateData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter];
                            if (trn_date.Visible)
                            {
                                // The voucher date is read through its PactDatePickerData view,
                                // the same way DocDate is read above, and only the date part is
                                // sent.
                                headerlist.Add(trn_date.DBColumnID.ToString(), Convert.ToDateTime(((PactDatePickerData)trn_date).Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));

                                // View keys join DBColumnID and DBColumnName with a comma, for
                                // example "7,DueDate". A client that splits on the comma depends
                                // on the column name containing none.
                                Viewdataheaderlist.Add((trn_date.DBColumnID.ToString() + "," + trn_date.DBColumnName.ToString()), Convert.ToDateTime(((PactDatePickerData)trn_date).Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter] is PactExtraFieldDateData)
                        {
                            PactExtraFieldDateData trn_date = (PactExtraFieldDateData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter];
                            if (trn_date.Visible)
                            {
                                // Extra-field dates are read from Date directly, without the
                                // PactDatePickerData cast used for voucher dates.
                                headerlist.Add(trn_date.DBColumnID.ToString(), Convert.ToDateTime(trn_date.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));

                                Viewdataheaderlist.Add((trn_date.DBColumnID.ToString() + "," + trn_date.DBColumnName.ToString()), Convert.ToDateTime(trn_date.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter] is PactCodeNameListBoxData)
                        {
                            PactCodeNameListBoxData _AccountID = (PactCodeNameListBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter];
                            if (_AccountID.Visible)
                            {
                                // ToLower uses the current culture. A column name starting with
                                // "to" in any case gets a "TO" suffix. DBColumnID 12 named
                                // "ToAccount" yields headerlist keys "12TO" and "12TOtxt" and view
                                // key "12TO,ToAccount". Named "Account", it yields "12", "12txt"
                                // and "12,Account". The "txt" entries carry display text and go
                                // only into headerlist.
                                if (_AccountID.DBColumnName != null && _AccountID.DBColumnName.ToLower().StartsWith("to"))
                                {
                                    headerlist.Add((_AccountID.DBColumnID.ToString() + "TO"), _AccountID.SelectedValue.ToString());
                                    // The display text comes from the Name part of the code-name
                                    // box, not from the box itself.
                                    headerlist.Add((_AccountID.DBColumnID.ToString() + "TOtxt"), _AccountID.Name.SelectedValueText.ToString());

                                    Viewdataheaderlist.Add((_AccountID.DBColumnID.ToString() + "TO" + "," + _AccountID.DBColumnName.ToString()), _AccountID.SelectedValue.ToString());
                                }
                                else
                                {
                                    headerlist.Add(_AccountID.DBColumnID.ToString(), _AccountID.SelectedValue.ToString());
                                    headerlist.Add(_AccountID.DBColumnID.ToString() + "txt", _AccountID.Name.SelectedValueText.ToString());

                                    Viewdataheaderlist.Add((_AccountID.DBColumnID.ToString() + "," + _AccountID.DBColumnName.ToString()), _AccountID.SelectedValue.ToString());
                                }
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter] is PactListBoxData)
                        {
                            PactListBoxData MGL_ID = (PactListBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter];
                            if (MGL_ID.Visible)
                            {
                                // Same "to" suffix rule as the code-name box above, but the
                                // display text is read from the list box itself.
                                if (MGL_ID.DBColumnName != null && MGL_ID.DBColumnName.ToLower().StartsWith("to"))
                                {
                                    headerlist.Add((MGL_ID.DBColumnID.ToString() + "TO"), MGL_ID.SelectedValue.ToString());
                                    headerlist.Add((MGL_ID.DBColumnID.ToString() + "TOtxt"), MGL_ID.SelectedValueText.ToString());

                                    Viewdataheaderlist.Add((MGL_ID.DBColumnID.ToString() + "TO" + "," + MGL_ID.DBColumnName.ToString()), MGL_ID.SelectedValue.ToString());
                                }
                                else
                                {
                                    headerlist.Add(MGL_ID.DBColumnID.ToString(), MGL_ID.SelectedValue.ToString());
                                    headerlist.Add(MGL_ID.DBColumnID.ToString() + "txt", MGL_ID.SelectedValueText.ToString());

                                    Viewdataheaderlist.Add((MGL_ID.DBColumnID.ToString()) + "," + MGL_ID.DBColumnName, MGL_ID.SelectedValue.ToString());
                                }
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter] is PactTextBoxData)
                        {
                            PactTextBoxData Description = (PactTextBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter];
                            if (Description.Visible)
                            {
                                // Text values are sent as entered, with no formatting.
                                headerlist.Add(Description.DBColumnID.ToString(), Description.Text.ToString());
                                Viewdataheaderlist.Add((Description.DBColumnID.ToString()) + "," + Description.DBColumnName, Description.Text.ToString());
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter] is PactCurrencyData)
                        {
                            PactCurrencyData _Currency = (PactCurrencyData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter];
                            // Every currency field reaching this branch is exported, visible or
                            // not. A selected value of "0" is written back to the combo as "1"
                            // before reading. Both the id and the name lookup then use item "1",
                            // and the view model keeps that change.
                            if (_Currency.Currency.SelectedValue == "0")
                            {
                                _Currency.Currency.SelectedValue = "1";
                            }
                            headerlist.Add("CurrencyID", _Currency.Currency.SelectedValue);
                            ComboBoxItems gtselectedCurrency = _Currency.Currency.GetselectedItem();
                            // GetselectedItem runs after the "0" rewrite. If it returns null,
                            // reading Name throws and ends the header loop.
                            headerlist.Add("CurrencyName", gtselectedCurrency.Name);
                            headerlist.Add("ExchangeRate", _Currency.ExchangeRate.Text);
                            // Currency view keys repeat the fixed name on both sides of the comma,
                            // for example "CurrencyID,CurrencyID", instead of using a DBColumnID.
                            Viewdataheaderlist.Add("CurrencyID" + "," + "CurrencyID", _Currency.Currency.SelectedValue);
                            Viewdataheaderlist.Add("CurrencyName" + "," + "CurrencyName", gtselectedCurrency.Name);
                            Viewdataheaderlist.Add("ExchangeRate" + "," + "ExchangeRate", _Currency.ExchangeRate.Text);
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter] is PactSelectionBoxData)
                        {
                            PactSelectionBoxData SB = (PactSelectionBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter];
                            if (SB.Visible)
                            {
                                headerlist.Add(SB.DBColumnID.ToString(), Convert.ToString(SB.Text));
                                Viewdataheaderlist.Add(SB.DBColumnID.ToString() + "," + SB.DBColumnName, Convert.ToString(SB.Text));
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter] is PactComboTextData)
                        {
                            PactComboTextData PC = (PactComboTextData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter];
                            if (PC.Visible)
                            {
                                // The "txt" entry takes the document prefix combo's selected value
                                // rather than a value from this field. Unlike the list boxes, it
                                // is also sent in the view dictionary, under a key such as
                                // "5txt,DocNo".
                                headerlist.Add(PC.DBColumnID.ToString(), PC.TextBox.Text);
                                headerlist.Add(PC.DBColumnID.ToString() + "txt", objAddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue);
                                Viewdataheaderlist.Add(PC.DBColumnID.ToString() + "," + PC.DBColumnName, PC.TextBox.Text);
                                Viewdataheaderlist.Add(PC.DBColumnID.ToString() + "txt" + "," + PC.DBColumnName, objAddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue);

                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter] is PactComboBoxData)
                        {
                            PactComboBoxData combox = (PactComboBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[headercounter];
                            if (combox.Visible)
                            {
                                // Combo boxes send only the selected value, with no display-text
                                // entry.
                                headerlist.Add(combox.DBColumnID.ToString(), combox.SelectedValue.ToString());
                                Viewdataheaderlist.Add(combox.DBColumnID.ToString() + "," + combox.DBColumnName, combox.SelectedValue.ToString());
                            }
                        }
                    }
                    // Reached only when the whole loop completed, so each header slot holds either
                    // one dictionary or none.
                    HeaderListArray.Add(headerlist);
                    ViewDataHeaderListArray.Add(Viewdataheaderlist);
                }
                catch (Exception te2)
                {
                    Logger.DebugLog("PreviousDocument", "HeaderData", te2.Message);
                }


                // Extra fields from every page of the custom tab go into one pair of dictionaries,
                // using the header's key scheme: DBColumnID (with "TO"/"txt" suffixes for list
                // boxes) and "DBColumnID,DBColumnName". A field key repeated across pages would
                // make Add throw.
                Dictionary<string, string> extraFieldList = new Dictionary<string, string>();
                Dictionary<string, string> _extraFieldList = new Dictionary<string, string>();
                Logger.DebugLog("PreviousDocument", "ExtraFiledsData", "");
                try
                {
                    for (int tab = 0; tab < objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages.Count; tab++)
                    {
                        for (int fields = 0; fields < objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields.Count; fields++)
                        {
                            if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields] is PactTextBoxData)
                            {
                                PactTextBoxData _PayName = (PactTextBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields];
                                if (_PayName.Visible)
                                {
                                    extraFieldList.Add(_PayName.DBColumnID.ToString(), _PayName.Text.ToString());
                                    _extraFieldList.Add(_PayName.DBColumnID.ToString() + "," + _PayName.DBColumnName, _PayName.Text.ToString());
                                }
                            }
                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields] is PactListBoxData)
                            {
                                // Unlike the other branches, plain list boxes here are exported
                                // without a Visible check, so hidden ones are included.
                                PactListBoxData item = (PactListBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields];

                                if (item.DBColumnName != null && item.DBColumnName.ToLower().StartsWith("to"))
                                {
                                    extraFieldList.Add(item.DBColumnID.ToString() + "TO", item.SelectedValue.ToString());
                                    extraFieldList.Add(item.DBColumnID.ToString() + "TOtxt", item.SelectedValueText.ToString());
                                    _extraFieldList.Add(item.DBColumnID.ToString() + "TO" + "," + item.DBColumnName.ToString(), item.SelectedValue.ToString());
                                }
                                else
                                {
                                    extraFieldList.Add(item.DBColumnID.ToString(), item.SelectedValue.ToString());
                                    extraFieldList.Add(item.DBColumnID.ToString() + "txt", item.SelectedValueText.ToString());
                                    _extraFieldList.Add(item.DBColumnID.ToString() + "," + item.DBColumnName.ToString(), item.SelectedValue.ToString());
                                }

                            }

                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields] is PactCodeNameListBoxData)
                            {
                                PactCodeNameListBoxData item = (PactCodeNameListBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields];
                                if (item.Visible)
                                {
                                    // Same "to" suffix rule as in the header loop, with display
                                    // text from the Name part.
                                    if (item.DBColumnName != null && item.DBColumnName.ToLower().StartsWith("to"))
                                    {
                                        extraFieldList.Add(item.DBColumnID.ToString() + "TO", item.SelectedValue.ToString());
                                        extraFieldList.Add((item.DBColumnID.ToString() + "TOtxt"), item.Name.SelectedValueText.ToString());
                                        _extraFieldList.Add(item.DBColumnID.ToString() + "TO" + "," + item.DBColumnName.ToString(), item.SelectedValue.ToString());
                                    }
                                    else
                                    {
                                        extraFieldList.Add(item.DBColumnID.ToString(), item.SelectedValue.ToString());
                                        extraFieldList.Add(item.DBColumnID.ToString() + "txt", item.Name.SelectedValueText.ToString());
                                        _extraFieldList.Add(item.DBColumnID.ToString() + "," + item.DBColumnName.ToString(), item.SelectedValue.ToString());
                                    }
                                }
                            }
                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields] is PactExtraFieldDateData)
                            {
                                PactExtraFieldDateData trn_date = (PactExtraFieldDateData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields];
                                if (trn_date.Visible)
                                {
                                    extraFieldList.Add(trn_date.DBColumnID.ToString(), Convert.ToDateTime(trn_date.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                    _extraFieldList.Add(trn_date.DBColumnID.ToString() + "," + trn_date.DBColumnName.ToString(), Convert.ToDateTime(trn_date.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                }
                            }
                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields] is PactSelectionBoxData)
                            {
                                PactSelectionBoxData SB = (PactSelectionBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields];
                                if (SB.Visible)
                                {
                                    extraFieldList.Add(SB.DBColumnID.ToString(), SB.Text.ToString());
                                    _extraFieldList.Add(SB.DBColumnID.ToString() + "," + SB.DBColumnName.ToString(), SB.Text.ToString());
                                }
                            }
                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields] is PactDateTimeData)
                            {
                                // PactDateTimeData fields use the same date-only format as the
                                // other dates in this section.
                                PactDateTimeData trn_date = (PactDateTimeData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields];
                                if (trn_date.Visible)
                                {
                                    extraFieldList.Add(trn_date.DBColumnID.ToString(), Convert.ToDateTime(trn_date.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                    _extraFieldList.Add(trn_date.DBColumnID.ToString() + "," + trn_date.DBColumnName.ToString(), Convert.ToDateTime(trn_date.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                }
                            }
                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields] is PactComboBoxData)
                            {
                                PactComboBoxData combox = (PactComboBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[tab].Fields[fields];
                                if (combox.Visible)
                                {
                                    extraFieldList.Add(combox.DBColumnID.ToString(), combox.SelectedValue.ToString());
                                    _extraFieldList.Add(combox.DBColumnID.ToString() + "," + combox.DBColumnName.ToString(), combox.SelectedValue.ToString());
                                }
                            }

                        }
                    }
                    // As with the header, these are added only when every page finished. One throw
                    // leaves both extra-field slots empty.
                    ExtraFiledsListArray.Add(extraFieldList);
                    ViewDataExtraFieldsListArray.Add(_extraFieldList);

                }
                catch (Exception ex3)
                {
                    Logger.DebugLog("PreviousDocument", "ExtraFieldsData", ex3.Message);
                }


                // GridColumnType maps each grid column name to a type name that picks a format
                // below. Existing entries are kept, so a type recorded earlier takes precedence. A
                // column added here gets its DataTable type name, for example "DateTime", which
                // lower-cases to "datetime". This loop has no try of its own, so a throw goes to
                // the outer catch and the response is an empty list.
                for (int j = 0; j < objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Count; j++)
                {
                    if (!objAddEditDocumentViewModel.ScreenObject.GridColumnType.ContainsKey(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName))
                    {
                        objAddEditDocumentViewModel.ScreenObject.GridColumnType.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].DataType.Name);
                    }
                }

                Logger.DebugLog("PreviousDocument", "LineitemsData", "");
                try
                {
                    for (int i = 0; i < objAddEditDocumentViewModel.ScreenObject.GridData.Rows.Count; i++)
                    {

                        // Each row starts with IsCart set to "false". A grid column with that name
                        // would make Add throw and stop the line-item section, keeping the rows
                        // already added.
                        Dictionary<string, string> LinearrayValues = new Dictionary<string, string>();
                        LinearrayValues.Add("IsCart", "false");
                        for (int j = 0; j < objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Count; j++)
                        {
                            // A row is exported only if at least one of CreditAccount_Key,
                            // DebitAccount_Key, AccountID_Key or ProductID_Key exists as a column
                            // and is non-empty in that row. DBNull converts to an empty string and
                            // counts as empty. The test depends only on the row, so it gives the
                            // same answer for every column of that row.
                            if ((objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Contains("CreditAccount_Key") && !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i]["CreditAccount_Key"].ToString()))
                                || (objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Contains("DebitAccount_Key") && !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i]["DebitAccount_Key"].ToString()))
                                || (objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Contains("AccountID_Key") && !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i]["AccountID_Key"].ToString()))
                                || (objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Contains("ProductID_Key") && !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i]["ProductID_Key"].ToString())))
                            {
                                // The indexer expects an entry for every grid column, which the
                                // loop above supplies.
                                string columnType = objAddEditDocumentViewModel.ScreenObject.GridColumnType[objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()];

                                // Lower-cased "date" gives "dd/MMM/yyyy", "time" or "datetime"
                                // give "dd/MMM/yyyy HH:mm:ss", and every other type sends the
                                // cell's ToString. Empty cells become "". Date cells are turned
                                // into text and reparsed by Convert.ToDateTime with the current
                                // culture before formatting.
                                if (columnType.ToLower().ToString() == "date")
                                {
                                    if (!string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][j].ToString()))
                                    {
                                        LinearrayValues.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, Convert.ToDateTime(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][j].ToString()).ToString("dd/MMM/yyyy"));
                                    }
                                    else
                                    {
                                        LinearrayValues.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, "");
                                    }
                                }
                                else if (columnType.ToLower().ToString() == "time" || columnType.ToLower().ToString() == "datetime")
                                {
                                    if (!string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][j].ToString()))
                                    {
                                        // HH is a 24-hour clock, so a cell holding half past two
                                        // in the afternoon ends in "14:30:00".
                                        LinearrayValues.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, Convert.ToDateTime(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][j].ToString()).ToString("dd/MMM/yyyy HH:mm:ss"));
                                    }
                                    else
                                    {
                                        LinearrayValues.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, "");
                                    }
                                }
                                else
                                {
                                    LinearrayValues.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][j].ToString());
                                }
                            }
                        }
                        // Count > 1 means something besides IsCart was added. A row whose key
                        // columns are all empty or absent keeps only IsCart and is dropped, and so
                        // is every row when the grid has no columns.
                        if (LinearrayValues.Count > 1)
                        {
                            LineitemsArray.Add(LinearrayValues);
                        }

                    }
                }
                catch (Exception ex2)
                {
                    Logger.DebugLog("PreviousDocument", "LineItemsData", ex2.Message);
                }



                Logger.DebugLog("PreviousDocument", "FooterData", "");
                try
                {
                    // Footer rows are copied column by column, one dictionary per row, with no
                    // filtering and no date formatting.
                    for (int i = 0; i < objAddEditDocumentViewModel.ScreenObject.FooterGridData.Rows.Count; i++)
                    {
                        Dictionary<string, string> FooterValues = new Dictionary<string, string>();
                        for (int j = 0; j < objAddEditDocumentViewModel.ScreenObject.FooterGridData.Columns.Count; j++)
                        {
                            FooterValues.Add(objAddEditDocumentViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName, objAddEditDocumentViewModel.ScreenObject.FooterGridData.Rows[i][j].ToString());
                        }
                        FooterListArray.Add(FooterValues);
                    }

                }
                catch (Exception ex4)
                {
                    Logger.DebugLog("PreviousDocument", "FooterData", ex4.Message);
                }



                // Fixed slot order of the response: 0 header, 1 extra fields, 2 line items, 3
                // footer, 4 view-data header, 5 view-data extra fields. Slots 0, 1, 4 and 5 hold
                // one dictionary on success and are empty otherwise. Slots 2 and 3 hold one
                // dictionary per exported row.
                outerarray.Add(HeaderListArray);
                outerarray.Add(ExtraFiledsListArray);
                outerarray.Add(LineitemsArray);
                outerarray.Add(FooterListArray);
                outerarray.Add(ViewDataHeaderListArray);
                outerarray.Add(ViewDataExtraFieldsListArray);
                

                Logger.DebugLog("PreviousDocument", "ActivitiesData", "");
                try
                {
                    // An absent or empty activity grid leaves the list empty, and it is still
                    // appended as slot 6.
                    if (objAddEditDocumentViewModel.ViewActivities != null && objAddEditDocumentViewModel.ViewActivities.ActivityGridData != null && objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Rows.Count > 0)
                    {
                        Dictionary<string, string> ActivitiesValues = new Dictionary<string, string>();
                        for (int i = 0; i < objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Rows.Count; i++)
                        {
                            // A fresh dictionary per row, because the list stores each one by
                            // reference.
                            ActivitiesValues = new Dictionary<string, string>();
                            for (int j = 0; j < objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Columns.Count; j++)
                            {
                                // Values are looked up by column name and turned into strings, so
                                // each dictionary mirrors the activity grid's columns.
                                ActivitiesValues.Add(objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Columns[j].ColumnName, objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Rows[i][objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Columns[j].ColumnName].ToString());
                            }
                            ActivityListArray.Add(ActivitiesValues);
                        }
                    }
                    // Appended inside the try. If reading activities throws, this slot is left out
                    // and the attachments list moves up to index 6.
                    outerarray.Add(ActivityListArray);
                }
                catch (Exception ex6)
                {
                    Logger.DebugLog("PreviousDocument", "ActivitiesData", ex6.Message);
                }



                Logger.DebugLog("PreviousDocument", "AttachemntsData", "");
                try
                {
                    // Each attachment maps to seven fixed keys, from AttachmentID to GUID. No
                    // attachments gives an empty list in the last slot.
                    if (objAddEditDocumentViewModel.ViewAttachments != null && objAddEditDocumentViewModel.ViewAttachments.AttachmentsList != null && objAddEditDocumentViewModel.ViewAttachments.AttachmentsList.Count > 0)
                    {
                        Dictionary<string, string> AttachmentValues = new Dictionary<string, string>();
                        for (int i = 0; i < objAddEditDocumentViewModel.ViewAttachments.AttachmentsList.Count; i++)
                        {
                            AttachmentValues = new Dictionary<string, string>();
                            AttachmentValues.Add("AttachmentID", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].AttachmentID.ToString());
                            AttachmentValues.Add("FilePath", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].FilePath);
                            AttachmentValues.Add("ActualFileName", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].ActualFileName);
                            AttachmentValues.Add("RelativeFileName", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].RelativeFileName);
                            AttachmentValues.Add("FileExtension", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].FileExtension);
                            AttachmentValues.Add("FileDescription", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].FileDescription);
                            AttachmentValues.Add("GUID", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].guid);
                            AttachmentListArray.Add(AttachmentValues);
                        }
                    }
                    // Same rule as activities: if reading any attachment throws, the whole
                    // attachments slot is left out.
                    outerarray.Add(AttachmentListArray);
                }
                catch (Exception ex7)
                {
                    Logger.DebugLog("PreviousDocument", "AttachemntsData", ex7.Message);
                }



                Logger.DebugLog("PreviousDocument", "End", "");

            }

            catch (Exception ex)
            {
                // Only failures outside the stage-level catches land here, such as the grid column
                // loop. The response below is still 200 with whatever slots were appended before
                // the throw.
                Logger.DebugLog("PreviousDocument", "ObjAddEditViewModel-EXCP", ex.Message.ToString() + ex.StackTrace.ToString());
            }

            // The status is 200 on every path past the initial null check, so clients must detect
            // failures from missing or empty slots, not from the status code.
            return Request.CreateResponse(HttpStatusCode.OK, outerarray); ;
        }
        #endregion
    }
}
