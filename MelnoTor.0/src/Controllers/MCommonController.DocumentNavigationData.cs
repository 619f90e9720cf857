/*
 * Serves a mobile or web client's request to move through saved documents. It rebuilds the user's
 * session from a JSON user block, moves a document view model to the previous or next document (or
 * re-evaluates a prefix), and flattens what the screen would show into lists of string
 * dictionaries. The flow is strictly ordered: the session must be set before the view model is
 * built, navigation must run before any field is read, and each section is serialized in turn.
 * Most sections log their own exceptions and carry on. Bad user data returns 400, and a header
 * failure or any uncaught error returns 500.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Web.SessionState;
using PACT.VIEWMODEL;
using PACT.MODEL;
using PACT.COMMON;
namespace MelnoTor._0.Controllers
{
    /// <summary>
    /// MCommon Controller
    /// </summary>

    public partial class MCommonController : ApiController
    {
        #region Methods
        /// <summary>
        /// Previous Document
        /// </summary>
        /// <param name="Userarray"></param>
        /// <param name="DocPrefix"></param>
        /// <param name="DocNo"></param>
        /// <param name="DocAction"></param>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage PreviousDocument(string Userarray, string DocPrefix, string DocNo, string DocAction)
        {
            // Outer result returned on success. The lists are appended in a fixed order the client
            // relies on: header, extra fields, line items, footer, header content, extra-field
            // content, activities, attachments.
            List<List<Dictionary<string, string>>> lstDocument = new List<List<Dictionary<string, string>>>();

            // Anything thrown outside the inner try blocks lands in the final catch and becomes a
            // 500. This includes a null query parameter hitting Replace below.
            try
            {
                // Parameters may arrive JSON-quoted and escaped, so escaped quotes are first
                // turned into plain quotes and then the outer quotes are trimmed. For example, a
                // raw value of \"Prev\" becomes Prev.
                Userarray = Userarray.Replace("\\\"", "\"");
                Userarray = Userarray.Trim('"');
              
                DocPrefix = DocPrefix.Replace("\\\"", "\"");
                DocPrefix = DocPrefix.Trim('"');
                // A prefix of "-1" means no prefix was chosen. It is mapped to an empty string
                // before being placed in the prefix combo.
                if (DocPrefix == "-1")
                {
                    DocPrefix = "";
                }
                DocNo = DocNo.Replace("\\\"", "\"");
                DocNo = DocNo.Trim('"');
               
                DocAction = DocAction.Replace("\\\"", "\"");
                DocAction = DocAction.Trim('"');
                // Taken from the user block and passed to the view model constructor. It stays 0
                // only if reading the user block fails, and in that case the method has already
                // returned 400.
                int CCID = 0;
                #region Form Parameters
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "Start", "");
                // Every value of the session is read with the indexer, so any missing key throws
                // KeyNotFoundException. A bad conversion throws FormatException, and invalid JSON
                // throws too. Each of these ends in a 400 response before any document work
                // starts.
                try
                {
                    Dictionary<string, string> hsUserarray = JsonConvert.DeserializeObject<Dictionary<string, string>>(Userarray);
                    // A copy is used for logging so that the password can be masked there. The
                    // real dictionary keeps the value that is written into SessionManager further
                    // down.
                    Dictionary<string, string> hsUserarrayLog = new Dictionary<string, string>(hsUserarray);
                    if (hsUserarrayLog.ContainsKey("Password"))
                        hsUserarrayLog["Password"] = "****";
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "Userarray", JsonConvert.SerializeObject(hsUserarrayLog));

                    // Both flags are set before the preference and session loaders run, so those
                    // loaders see a web/mobile context.
                    PACT.COMMON.SessionManager.IsWebApplication = true;
                    PACT.COMMON.SessionManager.IsMobile = true;
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "Start Reading Userarray Values", "");
                    PACT.COMMON.SessionManager.CompanyIndex = Convert.ToInt32(hsUserarray["CompanyID"]);
                    PACT.COMMON.SessionManager.UserID = Convert.ToInt32(hsUserarray["UserID"]);
                    PACT.COMMON.SessionManager.UserName = Convert.ToString(hsUserarray["UserName"]);
                    PACT.COMMON.SessionManager.RoleID = Convert.ToInt32(hsUserarray["RoleID"]);
                    // The key is read exactly as "LocatiomID", so the client must send that
                    // spelling or the lookup throws and the request gets a 400.
                    PACT.COMMON.SessionManager.LocationID = Convert.ToInt32(hsUserarray["LocatiomID"]);
                    PACT.COMMON.SessionManager.DivisionID = Convert.ToInt32(hsUserarray["DivisionID"]);
                    PACT.COMMON.SessionManager.LanguageID = Convert.ToInt32(hsUserarray["LangID"]);
                    // The language code is fixed to en-US, whatever LangID was sent.
                    PACT.COMMON.SessionManager.LanguageCode = "en-US";
                    PACT.COMMON.SessionManager.AccountingDate = Convert.ToDateTime(hsUserarray["AccountingDate"]);
                    PACT.COMMON.SessionManager.AccountingFromMonth = Convert.ToInt32(hsUserarray["AccountingFromMonth"]);
                    PACT.COMMON.SessionManager.AccountingToMonth = Convert.ToInt32(hsUserarray["AccountingToMonth"]);
                    PACT.COMMON.SessionManager.CompanyName = Convert.ToString(hsUserarray["CompanyName"]);
                    PACT.COMMON.SessionManager.CompanyGUID = Convert.ToString(hsUserarray["CompanyGUID"]);
                    CCID = Convert.ToInt32(hsUserarray["CCID"]);
                    PACT.COMMON.SessionManager.CompanyIndex = Convert.ToInt32(hsUserarray["CompanyID"]);
                    PACT.COMMON.SessionManager.Password = Convert.ToString(hsUserarray["Password"]);
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "End Reading Userarray Values", "");
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "FillSessionMangerPreferences", "");
                    // These three calls must come after every SessionManager value above is set.
                    // GetSessionManger receives user, role, language and company straight from
                    // those values, and the view model built next relies on the state they
                    // prepare.
                    this.FillSessionMangerPreferences();
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "RefreshListViewDef", "");
                    this.RefreshListViewDef();
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "GetSessionManger", "");
                    this.GetSessionManger(PACT.COMMON.SessionManager.UserID, PACT.COMMON.SessionManager.RoleID, PACT.COMMON.SessionManager.LanguageID, PACT.COMMON.SessionManager.CompanyIndex);
                }
                catch (Exception ex)
                {
                    PACT.COMMON.Logger.DebugLog("PreviousDocument-EX", "UserarrayEX", ex.Message);
                    return Request.CreateResponse(HttpStatusCode.BadRequest);
                }
                
                #endregion

                #region Other Parameters
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "objAddEditDocumentViewModel", "");
                // IsUserLock is passed as false into the constructor. What the model ends up
                // holding is read back later from objAddEditDocumentViewModel.IsUserLock, not from
                // this local.
                AddEditDocumentViewModel objAddEditDocumentViewModel = null;
                bool IsUserLock = false;
                PACT.COMMON.Logger.InfoLog("PreviousDocument:: Start  AddEditDocumentViewModel");  
                // The view model is built with the CCID from the user block and an empty string. A
                // failure here is not caught locally, so it returns 500.
                objAddEditDocumentViewModel = new AddEditDocumentViewModel(CCID, "",  IsUserLock);
                PACT.COMMON.Logger.InfoLog("PreviousDocument:: End AddEditDocumentViewModel");
                #endregion

                PACT.COMMON.Logger.InfoLog("PreviousDocument:: Start  Map DocPrefix");
                // Passed by ref to OnDocPrefixChanged only on the lostFocus path, where that call
                // may update it.
                DateTime voucherDate = DateTime.Now;
                try
                {
                    // Document numbering is initialised and run through its "Save" path before the
                    // date check. Only after that are the requested number and prefix pushed into
                    // the screen, so the later navigation starts from the client's values.
                    if (objAddEditDocumentViewModel.DocumentNumber != null)
                    { 
                        objAddEditDocumentViewModel.DocumentNumber.InitVariables(objAddEditDocumentViewModel);
                        objAddEditDocumentViewModel.DocumentNumber.OnSave("Save");
                    }

                    objAddEditDocumentViewModel.CheckDateInDocNumber(true);
                    objAddEditDocumentViewModel.ScreenObject.DocPrefix.TextBox.Text = DocNo;
                    objAddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue = DocPrefix;
                }
                catch (Exception ex)
                {
                    objAddEditDocumentViewModel.ScreenObject.DocPrefix.TextBox.Text = DocNo;
                    objAddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue = DocPrefix;
                }
                PACT.COMMON.Logger.InfoLog("PreviousDocument:: End  Map DocPrefix");
                try
                {
                    // Action values are compared case-sensitively. "lostFocus" re-evaluates the
                    // prefix. "Prev" and "Next" map to GetData("Previous") and GetData("Next").
                    // Any other value skips navigation but still refills the list views.
                    if (DocAction == "lostFocus")
                    {
                        objAddEditDocumentViewModel.ScreenObject.OnDocPrefixChanged(DocAction, 0, 0L, ref voucherDate, false, 0);
                    }

                    if (DocAction == "Prev")
                    {
                        objAddEditDocumentViewModel.GetData("Previous");
                    }
                    else if (DocAction == "Next")
                    {
                        objAddEditDocumentViewModel.GetData("Next");
                    }

                    objAddEditDocumentViewModel.ScreenObject.FillListViews();
                }
                catch (Exception ex)
                {
                    PACT.COMMON.Logger.DebugLog("PreviousDocument-EX", "OnDocPrefix-FillListViews", "");
                }
                #region Declarations
                // Header and extra-field sections each end up holding one dictionary. Line items,
                // footer, activities and attachments hold one dictionary per row.
                List<Dictionary<string, string>> HeaderData = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> ExtraFieldsData = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> LineItemsData = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> FooterData = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> HeaderDataContent = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> ExtraFieldsDataContent = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> ActivitiesData = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> AttachemntsData = new List<Dictionary<string, string>>();
                // Two parallel dictionaries are built. hsDocumentData is keyed by bare column IDs
                // plus "txt" display-text entries. hsDocumentDataContent keys values as
                // "ID,ColumnName" and mostly carries values without display text.
                Dictionary<string, string> hsDocumentData = new Dictionary<string, string>();
                Dictionary<string, string> hsDocumentDataContent = new Dictionary<string, string>();
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "DocumentData", "");

                #endregion
                #region DocumentData
                // If a line here throws, the entries added so far are kept and the header loop
                // below keeps adding to the same dictionaries. The client may then get a partial
                // document block.
                try
                {
                        hsDocumentData.Add("DDocID", objAddEditDocumentViewModel.ScreenObject.DocID.ToString());
                        // A null or empty voucher number is sent as an empty string rather than
                        // being omitted.
                        hsDocumentData.Add("VoucherNo", !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.VoucherNo) == true ? objAddEditDocumentViewModel.ScreenObject.VoucherNo.ToString() : "");
                        hsDocumentData.Add("guid", objAddEditDocumentViewModel.ScreenObject.guid);                    
                        hsDocumentData.Add("IsUserLock", objAddEditDocumentViewModel.IsUserLock.ToString());
                        hsDocumentData.Add("RefNodeID", objAddEditDocumentViewModel.ScreenObject.RefNodeID.ToString());
                        hsDocumentData.Add("RefCCId", objAddEditDocumentViewModel.ScreenObject.RefCCId.ToString());
                        hsDocumentData.Add("IsRefLCTR", objAddEditDocumentViewModel.ScreenObject.IsRefLCTR.ToString());
                        hsDocumentData.Add("IsBouncedorPdcPosted", objAddEditDocumentViewModel.ScreenObject.IsBouncedorPdcPosted.ToString());
                        hsDocumentData.Add("StatusID", objAddEditDocumentViewModel.StatusID.ToString());
                        hsDocumentData.Add("BouncedorPdcMessage", objAddEditDocumentViewModel.ScreenObject.BouncedorPdcMessage.ToString());
                        hsDocumentData.Add("ApproveVisiblity", objAddEditDocumentViewModel.ButtonApprove.Visible.ToString());
                        hsDocumentData.Add("IsInventoryVoucher", objAddEditDocumentViewModel.IsInventoryVoucher.ToString());
                        // LinkDefID is only present for inventory vouchers that have a link
                        // object. Clients must treat the key as optional.
                        if (objAddEditDocumentViewModel.IsInventoryVoucher && objAddEditDocumentViewModel.ScreenObject.Link != null)
                        {
                            hsDocumentData.Add("LinkDefID", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.Link.LinkCombo.SelectedValue));
                        }
                        // This date and the line-item dates use the thread's current culture for
                        // month names. Header and extra-field dates use InstalledUICulture. In
                        // both cases the shape is two-digit day, abbreviated month, four-digit
                        // year, separated by slashes.
                        hsDocumentData.Add("DocDate", Convert.ToDateTime(objAddEditDocumentViewModel.ScreenObject.DocDate.Date).ToString("dd/MMM/yyyy"));



                        hsDocumentDataContent.Add("DDocID", objAddEditDocumentViewModel.ScreenObject.DocID.ToString());
                        hsDocumentDataContent.Add("VoucherNo", !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.VoucherNo) == true ? objAddEditDocumentViewModel.ScreenObject.VoucherNo.ToString() : "");
                        hsDocumentDataContent.Add("guid", objAddEditDocumentViewModel.ScreenObject.guid);                   
                        hsDocumentDataContent.Add("IsUserLock", objAddEditDocumentViewModel.IsUserLock.ToString());
                        hsDocumentDataContent.Add("RefNodeID", objAddEditDocumentViewModel.ScreenObject.RefNodeID.ToString());
                        hsDocumentDataContent.Add("RefCCId", objAddEditDocumentViewModel.ScreenObject.RefCCId.ToString());
                        hsDocumentDataContent.Add("IsRefLCTR", objAddEditDocumentViewModel.ScreenObject.IsRefLCTR.ToString());
                        hsDocumentDataContent.Add("IsBouncedorPdcPosted", objAddEditDocumentViewModel.ScreenObject.IsBouncedorPdcPosted.ToString());
                        hsDocumentDataContent.Add("StatusID", objAddEditDocumentViewModel.StatusID.ToString());
                        hsDocumentDataContent.Add("BouncedorPdcMessage", objAddEditDocumentViewModel.ScreenObject.BouncedorPdcMessage.ToString());
                        hsDocumentDataContent.Add("ApproveVisiblity", objAddEditDocumentViewModel.ButtonApprove.Visible.ToString());
                        hsDocumentDataContent.Add("IsInventoryVoucher", objAddEditDocumentViewModel.IsInventoryVoucher.ToString());
                        if (objAddEditDocumentViewModel.IsInventoryVoucher && objAddEditDocumentViewModel.ScreenObject.Link != null)
                        {
                            hsDocumentDataContent.Add("LinkDefID", Convert.ToString(objAddEditDocumentViewModel.ScreenObject.Link.LinkCombo.SelectedValue));
                        }
                        hsDocumentDataContent.Add("DocDate", Convert.ToDateTime(objAddEditDocumentViewModel.ScreenObject.DocDate.Date).ToString("dd/MMM/yyyy"));
                }
                catch (Exception ex)
                {
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "DocumentData", ex.Message);
                }
                #endregion

                #region HeaderData
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "HeaderData", "");
                try
                {
                    // Each header field is matched by the first `is` test that succeeds, so the
                    // order of branches decides which branch handles a field whose type could
                    // satisfy more than one test. All keys are added with Add, so a duplicate key
                    // throws ArgumentException and turns the whole request into a 500 through the
                    // catch below.
                    for (int i = 0; i < objAddEditDocumentViewModel.ScreenObject.HeaderFields.Count; i++)
                    {
                        // Hidden date fields are skipped. A visible one with DBColumnID 12 and
                        // DBColumnName Remarks would yield key "12" in the first dictionary and
                        // "12,Remarks" in the content dictionary.
                        if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactVoucherDateData)
                        {
                            PactVoucherDateData dateFeild = (PactVoucherDateData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (dateFeild.Visible)
                            {
                                hsDocumentData.Add(dateFeild.DBColumnID.ToString(), Convert.ToDateTime(dateFeild.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                hsDocumentDataContent.Add(dateFeild.DBColumnID.ToString() + "," + dateFeild.DBColumnName.ToString(), Convert.ToDateTime(dateFeild.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactExtraFieldDateData)
                        {
                            PactExtraFieldDateData dateFeild = (PactExtraFieldDateData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (dateFeild.Visible)
                            {
                                hsDocumentData.Add(dateFeild.DBColumnID.ToString(), Convert.ToDateTime(dateFeild.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                hsDocumentDataContent.Add(dateFeild.DBColumnID.ToString() + "," + dateFeild.DBColumnName.ToString(), Convert.ToDateTime(dateFeild.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactCodeNameListBoxData)
                        {
                            PactCodeNameListBoxData feild = (PactCodeNameListBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (feild.Visible)
                            {
                                // Column names that begin with "to" (case-insensitive) get a "TO"
                                // suffix so that they cannot collide with a matching source
                                // column. For DBColumnID 7 named ToStore, the keys are "7TO",
                                // "7TOtxt" and "7TO,ToStore"; without the prefix they would be
                                // "7", "7txt" and "7,ToStore".
                                if (feild.DBColumnName != null && feild.DBColumnName.ToLower().StartsWith("to"))
                                {
                                    hsDocumentData.Add(feild.DBColumnID.ToString() + "TO", feild.SelectedValue.ToString());
                                    // For code-name list boxes the display text comes from the
                                    // nested Name control. Plain list boxes below read
                                    // SelectedValueText directly.
                                    hsDocumentData.Add(feild.DBColumnID.ToString() + "TOtxt", feild.Name.SelectedValueText.ToString());

                                    hsDocumentDataContent.Add(feild.DBColumnID.ToString() + "TO" + "," + feild.DBColumnName.ToString(), feild.SelectedValue.ToString());
                                }
                                else
                                {
                                    hsDocumentData.Add(feild.DBColumnID.ToString(), feild.SelectedValue.ToString());
                                    hsDocumentData.Add(feild.DBColumnID.ToString() + "txt", feild.Name.SelectedValueText.ToString());

                                    hsDocumentDataContent.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), feild.SelectedValue.ToString());
                                }
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactListBoxData)
                        {
                            PactListBoxData feild = (PactListBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (feild.Visible)
                            {
                                if (feild.DBColumnName != null && feild.DBColumnName.ToLower().StartsWith("to"))
                                {                                    
                                    hsDocumentData.Add(feild.DBColumnID.ToString() + "TO", feild.SelectedValue.ToString());
                                    hsDocumentData.Add(feild.DBColumnID.ToString() + "TOtxt", feild.SelectedValueText.ToString());

                                    hsDocumentDataContent.Add(feild.DBColumnID.ToString() + "TO" + "," + feild.DBColumnName.ToString(), feild.SelectedValue.ToString());
                                }
                                else
                                {
                                    hsDocumentData.Add(feild.DBColumnID.ToString(), feild.SelectedValue.ToString());
                                    hsDocumentData.Add(feild.DBColumnID.ToString() + "txt", feild.SelectedValueText.ToString());

                                    hsDocumentDataContent.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), feild.SelectedValue.ToString());
                                }
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactTextBoxData)
                        {
                            PactTextBoxData feild = (PactTextBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (feild.Visible)
                            {
                                hsDocumentData.Add(feild.DBColumnID.ToString(), feild.Text.ToString());
                                hsDocumentDataContent.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), feild.Text.ToString());
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactCurrencyData)
                        {
                            PactCurrencyData feild = (PactCurrencyData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            // A currency of "0" is rewritten to "1" on the field itself before it
                            // is serialized. Unlike the other branches, currency is added whether
                            // or not it is visible.
                            if (feild.Currency.SelectedValue == "0") feild.Currency.SelectedValue = "1";
                            // The currency keys are fixed names, not column IDs, so only one
                            // currency field can be serialized per header. A second one would
                            // throw on Add.
                            hsDocumentData.Add("CurrencyID", feild.Currency.SelectedValue);
                            // The name is taken from the selected item after the "0"-to-"1"
                            // rewrite, so it matches the ID that is sent.
                            ComboBoxItems item = feild.Currency.GetselectedItem();
                            hsDocumentData.Add("CurrencyName", item.Name);
                            hsDocumentData.Add("ExchangeRate", feild.ExchangeRate.Text);

                            hsDocumentDataContent.Add("CurrencyID" + "," + "CurrencyID", feild.Currency.SelectedValue);
                            hsDocumentDataContent.Add("CurrencyName" + "," + "CurrencyName", item.Name);
                            hsDocumentDataContent.Add("ExchangeRate" + "," + "ExchangeRate", feild.ExchangeRate.Text);
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactSelectionBoxData)
                        {
                            PactSelectionBoxData feild = (PactSelectionBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (feild.Visible)
                            {
                                hsDocumentData.Add(feild.DBColumnID.ToString(), feild.Text.ToString());
                                hsDocumentDataContent.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), feild.Text.ToString());
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactComboTextData)
                        {
                            PactComboTextData feild = (PactComboTextData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (feild.Visible)
                            {
                                // The number comes from the field's own text box, but its "txt"
                                // entry is filled from the document prefix combo's selected value,
                                // which was set from DocPrefix above.
                                hsDocumentData.Add(feild.DBColumnID.ToString(), feild.TextBox.Text);
                                hsDocumentData.Add(feild.DBColumnID.ToString() + "txt", objAddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue);

                                hsDocumentDataContent.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), feild.TextBox.Text);
                                hsDocumentDataContent.Add(feild.DBColumnID.ToString() + "txt" + "," + feild.DBColumnName.ToString(), objAddEditDocumentViewModel.ScreenObject.DocPrefix.ComboBox.SelectedValue);
                            }
                        }
                        else if (objAddEditDocumentViewModel.ScreenObject.HeaderFields[i] is PactComboBoxData)
                        {
                            PactComboBoxData feild = (PactComboBoxData)objAddEditDocumentViewModel.ScreenObject.HeaderFields[i];
                            if (feild.Visible)
                            {
                                hsDocumentData.Add(feild.DBColumnID.ToString(), feild.SelectedValue.ToString());
                                hsDocumentDataContent.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), feild.SelectedValue.ToString());
                            }
                        }
                    }
                    // Each header list holds exactly one dictionary, and it is added only if the
                    // whole loop succeeds.
                    HeaderData.Add(hsDocumentData);
                    HeaderDataContent.Add(hsDocumentDataContent);
                    
                }
                catch (Exception ex)
                {
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "HeaderData", ex.Message);
                    return Request.CreateResponse(HttpStatusCode.InternalServerError);
                }
                #endregion

                #region ExtraFieldsData
                Dictionary<string, string> hsDocumentData1 = new Dictionary<string, string>();
                Dictionary<string, string> hsDocumentData1Content = new Dictionary<string, string>();
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "ExtraFiledsData", "");
                try
                {
                    // Walks every page of the custom tab in order. All pages write into a single
                    // pair of dictionaries, so the same column ID on two pages would throw on Add.
                    for (int j = 0; j < objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages.Count; j++)
                    {
                        // If anything throws, the dictionaries are never added to their lists. The
                        // client then gets empty extra-field lists while the rest of the response
                        // is still built.
                        for (int i = 0; i < objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields.Count; i++)
                        {
                            if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i] is PactTextBoxData)
                            {
                                PactTextBoxData feild = (PactTextBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i];
                                if (feild.Visible)
                                {
                                    hsDocumentData1.Add(feild.DBColumnID.ToString(), feild.Text.ToString());
                                    hsDocumentData1Content.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), feild.Text.ToString());
                                }
                            }
                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i] is PactListBoxData)
                            {
                                // Unlike the other branches in this loop, list boxes are included
                                // whether or not they are visible. The same "to" prefix rule as in
                                // the header decides the key suffix.
                                PactListBoxData feild = (PactListBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i];
                                if (feild.DBColumnName != null && feild.DBColumnName.ToLower().StartsWith("to"))
                                {
                                    hsDocumentData1.Add(feild.DBColumnID.ToString() + "TO", feild.SelectedValue.ToString());
                                    hsDocumentData1.Add(feild.DBColumnID.ToString() + "TOtxt", feild.SelectedValueText.ToString());

                                    hsDocumentData1Content.Add(feild.DBColumnID.ToString() + "TO" +","+feild.DBColumnName.ToString(), feild.SelectedValue.ToString());
                                }
                                else
                                {
                                    hsDocumentData1.Add(feild.DBColumnID.ToString(), feild.SelectedValue.ToString());
                                    hsDocumentData1.Add(feild.DBColumnID.ToString() + "txt", feild.SelectedValueText.ToString());

                                    hsDocumentData1Content.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), feild.SelectedValue.ToString());
                                }
                            }

                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i] is PactCodeNameListBoxData)
                            {
                                PactCodeNameListBoxData feild = (PactCodeNameListBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i];
                                if (feild.Visible)
                                {
                                    if (feild.DBColumnName != null && feild.DBColumnName.ToLower().StartsWith("to"))
                                    {
                                        hsDocumentData1.Add(feild.DBColumnID.ToString() + "TO", feild.SelectedValue.ToString());
                                        hsDocumentData1.Add(feild.DBColumnID.ToString() + "TOtxt", feild.Name.SelectedValueText.ToString());

                                        hsDocumentData1Content.Add(feild.DBColumnID.ToString() + "TO" + "," + feild.DBColumnName.ToString(), feild.SelectedValue.ToString());
                                    }
                                    else
                                    {
                                        hsDocumentData1.Add(feild.DBColumnID.ToString(), feild.SelectedValue.ToString());
                                        hsDocumentData1.Add(feild.DBColumnID.ToString() + "txt", feild.Name.SelectedValueText.ToString());

                                        hsDocumentData1Content.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), feild.SelectedValue.ToString());
                                    }
                                }
                            }

                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i] is PactExtraFieldDateData)
                            {
                                PactExtraFieldDateData feild = (PactExtraFieldDateData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i];
                                if (feild.Visible)
                                {
                                    hsDocumentData1.Add(feild.DBColumnID.ToString(), Convert.ToDateTime(feild.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                    hsDocumentData1Content.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), Convert.ToDateTime(feild.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                }
                            }
                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i] is PactSelectionBoxData)
                            {
                                PactSelectionBoxData feild = (PactSelectionBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i];
                                if (feild.Visible)
                                {
                                    hsDocumentData1.Add(feild.DBColumnID.ToString(), feild.Text.ToString());
                                    hsDocumentData1Content.Add(feild.DBColumnID.ToString() +"," + feild.DBColumnName.ToString(), feild.Text.ToString());
                                }
                            }
                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i] is PactDateTimeData)
                            {
                                PactDateTimeData feild = (PactDateTimeData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i];
                                if (feild.Visible)
                                {
                                    hsDocumentData1.Add(feild.DBColumnID.ToString(), Convert.ToDateTime(feild.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                    hsDocumentData1Content.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), Convert.ToDateTime(feild.Date).ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InstalledUICulture));
                                }
                            }
                            else if (objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i] is PactComboBoxData)
                            {
                                PactComboBoxData feild = (PactComboBoxData)objAddEditDocumentViewModel.ScreenObject.CustomTab.Pages[j].Fields[i];
                                if (feild.Visible)
                                {
                                    hsDocumentData1.Add(feild.DBColumnID.ToString(), feild.SelectedValue.ToString());
                                    hsDocumentData1Content.Add(feild.DBColumnID.ToString() + "," + feild.DBColumnName.ToString(), feild.SelectedValue.ToString());
                                }
                            }
                        }
                    }
                    ExtraFieldsData.Add(hsDocumentData1);
                    ExtraFieldsDataContent.Add(hsDocumentData1Content);
                }
                catch (Exception ex)
                {
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "ExtraFieldsData", ex.Message);
                }
                #endregion

                #region LineItemsData

                // Records the type name for each grid column not already present in
                // GridColumnType. Entries that already exist keep their value, so an earlier type
                // such as "Date" overrides the column's CLR name. A System.DateTime column
                // contributes "DateTime", which lowercases to "datetime". This loop is outside any
                // inner try, so a failure here returns 500.
                for (int j = 0; j < objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Count; j++)
                {
                    if (!objAddEditDocumentViewModel.ScreenObject.GridColumnType.ContainsKey(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName))

                        objAddEditDocumentViewModel.ScreenObject.GridColumnType.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].DataType.Name);
                }
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "LineitemsData", "");
                try
                {
                    Dictionary<string, string> hsLineItemsData;

                    // Each grid row gets a fresh dictionary seeded with IsCart = "false". That
                    // seed is why the Count > 1 test below means "at least one column was copied".
                    for (int i = 0; i < objAddEditDocumentViewModel.ScreenObject.GridData.Rows.Count; i++)
                    {
                        hsLineItemsData = new Dictionary<string, string>();
                        hsLineItemsData.Add("IsCart", "false");

                        for (int j = 0; j < objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Count; j++)
                        {
                            // This test depends only on the row, not on the column, so a row is
                            // either copied in full or not at all. It passes when any of the
                            // credit, debit, account or product key columns exists and is
                            // non-empty in that row. Since && binds tighter than ||, the
                            // unparenthesised product clause groups like the others.
                            if ((objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Contains("CreditAccount_Key") &&                              !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i]["CreditAccount_Key"].ToString()))
                                       || (objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Contains("DebitAccount_Key") && !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i]["DebitAccount_Key"].ToString()))
                                       || (objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Contains("AccountID_Key") && !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i]["AccountID_Key"].ToString()))
                                       || objAddEditDocumentViewModel.ScreenObject.GridData.Columns.Contains("ProductID_Key") && !string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i]["ProductID_Key"].ToString()))
                            {
                                // The lookup always finds the column, because the loop above
                                // filled GridColumnType for every grid column.
                                string DataType = objAddEditDocumentViewModel.ScreenObject.GridColumnType[objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName.ToString()];
                               
                                // "date" produces a date-only string. "time" and "datetime"
                                // produce date plus 24-hour time. Empty cells, including DBNull,
                                // become "". Every other type is sent as its raw ToString text.
                                if (DataType.ToLower().ToString() == "date")
                                {
                                    if (!string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][j].ToString()))

                                        hsLineItemsData.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, Convert.ToDateTime(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][j].ToString()).ToString("dd/MMM/yyyy"));
                                    else hsLineItemsData.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, "");
                                }
                                else if (DataType.ToLower().ToString() == "time" || DataType.ToLower().ToString() == "datetime")
                                {
                                    if (!string.IsNullOrEmpty(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][j].ToString()))
                                        hsLineItemsData.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, Convert.ToDateTime(objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][j].ToString()).ToString("dd/MMM/yyyy HH:mm:ss"));
                                    else hsLineItemsData.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, "");

                                }
                                else

                                hsLineItemsData.Add(objAddEditDocumentViewModel.ScreenObject.GridData.Columns[j].ColumnName, objAddEditDocumentViewModel.ScreenObject.GridData.Rows[i][j].ToString());
                            }
                        }
                        // A row whose key columns are all empty or absent keeps only the IsCart
                        // seed, so its count is 1 and it is skipped. A row with a product key
                        // yields IsCart plus every column.
                        if (hsLineItemsData.Count > 1)
                        {
                            LineItemsData.Add(hsLineItemsData);

                        }
                    }                  
                }
                catch (Exception ex)
                {
                    // A failure here leaves the rows already added in LineItemsData and stops at
                    // the failing row.
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "LineItemsData", ex.Message);
                }

                #endregion

                #region FooterData
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "FooterData", "");
                try
                {
                    // Footer rows are copied column by column with no type handling. DBNull values
                    // come out as "", and nothing is filtered, so every footer row is sent.
                    for (int i = 0; i < objAddEditDocumentViewModel.ScreenObject.FooterGridData.Rows.Count; i++)
                    {
                        Dictionary<string, string> hsFooterData = new Dictionary<string, string>();
                        for (int j = 0; j < objAddEditDocumentViewModel.ScreenObject.FooterGridData.Columns.Count; j++)
                        {
                            hsFooterData.Add(objAddEditDocumentViewModel.ScreenObject.FooterGridData.Columns[j].ColumnName, objAddEditDocumentViewModel.ScreenObject.FooterGridData.Rows[i][j].ToString());
                        }
                        FooterData.Add(hsFooterData);
                    }
                }
                catch (Exception ex)
                {
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "FooterData", ex.Message);
                }

                #endregion

                // The first six lists are always appended in this order, even when empty. The
                // activities and attachments lists follow only if their own try blocks succeed.
                lstDocument.Add(HeaderData);
                lstDocument.Add(ExtraFieldsData);
                lstDocument.Add(LineItemsData);
                lstDocument.Add(FooterData);
                lstDocument.Add(HeaderDataContent);
                lstDocument.Add(ExtraFieldsDataContent);

                #region ActivitiesData
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "ActivitiesData", "");
                try
                {
                    // An activity grid that is missing or has no rows still appends an empty list,
                    // so the client keeps a stable position for activities.
                    if (objAddEditDocumentViewModel.ViewActivities != null && objAddEditDocumentViewModel.ViewActivities.ActivityGridData != null && objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Rows.Count > 0)
                    {
                        Dictionary<string, string> hsActivitiesData = new Dictionary<string, string>();
                        for (int i = 0; i < objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Rows.Count; i++)
                        {
                            hsActivitiesData = new Dictionary<string, string>();
                            for (int j = 0; j < objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Columns.Count; j++)
                            {
                                // The value is read by column name rather than by index. The
                                // result is the same for each column of the same row.
                                hsActivitiesData.Add(objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Columns[j].ColumnName, objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Rows[i][objAddEditDocumentViewModel.ViewActivities.ActivityGridData.Columns[j].ColumnName].ToString());
                            }
                            ActivitiesData.Add(hsActivitiesData);
                        }
                    }
                    // This line sits inside the try. If a row throws first, no activities list is
                    // appended, and the attachments list moves up into the activities position.
                    lstDocument.Add(ActivitiesData);
                }
                catch (Exception ex)
                {
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "ActivitiesData", ex.Message);
                }
                #endregion

                #region AttachemntsData
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "AttachemntsData", "");
                try
                {
                    // Each attachment becomes one dictionary with fixed keys. As with activities,
                    // a missing or empty list still appends an empty entry.
                    if (objAddEditDocumentViewModel.ViewAttachments != null && objAddEditDocumentViewModel.ViewAttachments.AttachmentsList != null && objAddEditDocumentViewModel.ViewAttachments.AttachmentsList.Count > 0)
                    {
                        Dictionary<string, string> hsAttachmentData = new Dictionary<string, string>();
                        for (int i = 0; i < objAddEditDocumentViewModel.ViewAttachments.AttachmentsList.Count; i++)
                        {
                            hsAttachmentData = new Dictionary<string, string>();
                            hsAttachmentData.Add("AttachmentID", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].AttachmentID.ToString());
                            hsAttachmentData.Add("FilePath", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].FilePath);
                            hsAttachmentData.Add("ActualFileName", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].ActualFileName);
                            hsAttachmentData.Add("RelativeFileName", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].RelativeFileName);
                            hsAttachmentData.Add("FileExtension", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].FileExtension);
                            hsAttachmentData.Add("FileDescription", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].FileDescription);
                            hsAttachmentData.Add("GUID", objAddEditDocumentViewModel.ViewAttachments.AttachmentsList[i].guid);
                            AttachemntsData.Add(hsAttachmentData);
                        }
                    }
                    // Appended only if no attachment throws during copying. Otherwise the response
                    // simply ends after activities.
                    lstDocument.Add(AttachemntsData);
                }
                catch (Exception ex)
                {
                    PACT.COMMON.Logger.DebugLog("PreviousDocument", "AttachemntsData", ex.Message);
                }
                #endregion
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "End", "");
            }
            catch (Exception ex)
            {
                // The outer catch logs the message and stack trace together and returns 500
                // without a body.
                PACT.COMMON.Logger.DebugLog("PreviousDocument", "ObjAddEditViewModel-EXCP", ex.Message.ToString()+ex.StackTrace.ToString());
                return Request.CreateResponse(HttpStatusCode.InternalServerError);
            }
            // All collected lists are returned with 200 in the order documented at the top. They
            // are serialized by the request's negotiated formatter.
            return Request.CreateResponse(HttpStatusCode.OK, lstDocument);
        }
        #endregion
    }
}
