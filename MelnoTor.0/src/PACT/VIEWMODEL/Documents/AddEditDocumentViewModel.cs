/*
 * Holds the state of one document entry screen: the VoucherGenerator built from the definition, an
 * index of labelled fields, buttons, remarks, dates and the numbering helper. Loading goes through
 * ScreenObject.GetDocument and LoadDocument; afterwards the status and the approve button follow
 * the loaded row and the workflow query. Saving turns the header fields, the last footer row and
 * each grid line into a DocumentXML string plus an ExtraXML string of activities and attachments.
 * It appends them with session values in a fixed positional order and writes a positive returned
 * id back to DocID and the screen. Approval, printing, PDF export, link selection and line
 * recalculation are separate entry points sharing ScreenObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security;
using System.Text;
using PACT.COMMON;
using PACT.COMMON.PRINT;
using PACT.MODEL;
using PACT.VIEWMODEL.Base;
using static PACT.VIEWMODEL.VoucherGenerator;

namespace PACT.VIEWMODEL
{
    /// <summary>
    /// The add/edit screen of one document type (CostCenterID). Its ScreenObject is built from spDOC_GetDocumentDefinition
    /// (see VoucherGenerator); SaveInventoryDocument/SaveAccountingDocument write the values back through spDOC_SetTempInvDoc /
    /// spDOC_SetTempAccDocument with the parameters that MCommonController.SetDocument uses.
    /// </summary>
    public class AddEditDocumentViewModel
    {
        /// <summary>
        /// No definition is fetched, so CostCenterID stays 0 and Init indexes only the fields of an
        /// empty VoucherGenerator.
        /// </summary>
        public AddEditDocumentViewModel()
        {
            ScreenObject = new VoucherGenerator();
            Init();
        }

        public AddEditDocumentViewModel(int costCenterID, string title, bool? fromIndependent, object linkData = null)
        {
            CostCenterID = costCenterID;
            // The definition is fetched before Init, because Init indexes the fields that this
            // VoucherGenerator builds from it.
            ScreenObject = new VoucherGenerator(costCenterID, GetDefinition(costCenterID));
            // This flag picks the key columns in IsFilledLine and the inventory/accounting mode of
            // the PDF export.
            IsInventoryVoucher = ScreenObject.IsInventory;
            Init();
            // A definition that comes back as a single table with an ErrorNumber column and at
            // least one row is read as an error. Its ErrorMessage, or "Error " plus the number,
            // becomes DisplayMessage, while the screen object is kept.
            if (ScreenObject.Data.Tables.Count == 1 && ScreenObject.Data.Tables[0].Columns.Contains("ErrorNumber") && ScreenObject.Data.Tables[0].Rows.Count > 0)
            {
                DisplayMessage = ScreenObject.Data.Tables[0].Columns.Contains("ErrorMessage") ? ScreenObject.Data.Tables[0].Rows[0]["ErrorMessage"].ToString() : "Error " + ScreenObject.Data.Tables[0].Rows[0]["ErrorNumber"];
            }
        }

        /// <summary>
        /// Resets the per-screen state. Both constructors call it after ScreenObject exists,
        /// because the label index reads that object's fields.
        /// </summary>
        private void Init()
        {
            IgnoreOnSave = new Dictionary<string, object>();
            ViewAttachments = new ViewAttachmentsViewModel();
            ButtonSave = new PactButtonData();
            ButtonApprove = new PactButtonData { Visible = false };
            Remarks = new PactTextBoxData { Text = "" };
            AppRejDate = new PactDatePickerData { Date = DateTime.Now.Date };
            DocumentNumber = new DocumentNumberViewModel();
            DocumentDate = DateTime.Now.Date;
            DisplayMessage = "";
            fldDict = new Dictionary<string, object>();
            foreach (PactControlData ctrl in ScreenObject.AllFields())
            {
                // Fields without a label are skipped, and for a repeated label the first field is
                // kept; Dictionary.Add would throw on the repeat.
                if (!string.IsNullOrEmpty(ctrl.Lbl) && !fldDict.ContainsKey(ctrl.Lbl))
                {
                    fldDict.Add(ctrl.Lbl, ctrl);
                }
            }
        }

        /// <summary>spDOC_GetDocumentDefinition (CostCenterID, LocationID, DivisionID, DocPrefixValue, UserName, UserID, RoleID, LanguageID).</summary>
        private static DataSet GetDefinition(int costCenterID)
        {
            // A location or division of 0 or less goes as "" instead of the number, and
            // DocPrefixValue always goes as "".
            ArrayList param = new ArrayList();
            long locationID = SessionManager.LocationID;
            long divisionID = SessionManager.DivisionID;
            param.Add(costCenterID);
            param.Add(locationID > 0 ? (object)locationID : "");
            param.Add(divisionID > 0 ? (object)divisionID : "");
            param.Add("");
            param.Add(SessionManager.UserName);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            // A null result becomes an empty DataSet, so the constructor's Tables checks never run
            // on null.
            return new PACT.DBHandler.DBHandler().GetDocumentDefinition(SessionManager.CompanyIndex, param) ?? new DataSet();
        }

        public VoucherGenerator ScreenObject { get; set; }
        /// <summary>Field label (UserColumnName) → its control: the variables of the field expressions.</summary>
        public Dictionary<string, object> fldDict { get; set; }
        public ViewAttachmentsViewModel ViewAttachments { get; set; }
        public ViewActivitiesViewModel ViewActivities { get; set; }
        public Dictionary<string, object> IgnoreOnSave { get; set; }
        public DocumentNumberViewModel DocumentNumber { get; set; }
        public PactButtonData ButtonSave { get; set; }
        public PactButtonData ButtonApprove { get; set; }
        public PactTextBoxData Remarks { get; set; }
        public PactDatePickerData AppRejDate { get; set; }
        public MOVoucherPrinterBase oPrint { get; set; }
        public int CostCenterID { get; set; }
        public bool IsInventoryVoucher { get; set; }
        public bool IsUserLock { get; set; }
        public bool GenratePrefix { get; set; }
        public bool DialogResult { get; set; }
        public long DocID { get; set; }
        public int StatusID { get; set; }
        public long RetValue { get; set; }
        public string DisplayMessage { get; set; }
        public DateTime DocumentDate { get; set; }
        public string BillWiseXML { get; set; }
        public string APIAddressXML { get; set; }

        /// <summary>Loads the previous/next document of the number in DocPrefix ("Previous", "Next").</summary>
        public void GetData(string action)
        {
            // The shown DocID goes with the action, so the look-up can step from the current
            // document.
            Load(action, ScreenObject.DocID);
        }

        /// <summary>Loads the document of the number in DocPrefix.</summary>
        public void OnDocPrefixChanged(string action)
        {
            // Prev/next "0" and id 0 leave only the prefix and the number text to select the
            // document; the action argument is not passed on.
            Load("0", 0);
        }

        private void Load(string prevNext, long docID)
        {
            DataSet ds = ScreenObject.GetDocument(ScreenObject.DocPrefix.ComboBox.SelectedValue, ScreenObject.DocPrefix.TextBox.Text, prevNext, docID);
            // When LoadDocument reports failure, DocID, StatusID and DocumentDate keep their
            // previous values.
            if (!ScreenObject.LoadDocument(ds))
            {
                return;
            }
            // A true result from LoadDocument is relied on to mean Tables[0] has a row. StatusID
            // is read only when the column exists and is not null.
            DataRow first = ds.Tables[0].Rows[0];
            DocID = ScreenObject.DocID;
            if (ds.Tables[0].Columns.Contains("StatusID") && first["StatusID"] != DBNull.Value)
            {
                StatusID = Convert.ToInt32(first["StatusID"]);
            }
            if (ScreenObject.DocDate.Date.HasValue)
            {
                DocumentDate = ScreenObject.DocDate.Date.Value;
            }
            // 369 is the approved status (see SaveStatus), so an approved document hides the
            // button. Otherwise the button shows only when the user or role has a workflow for
            // this type, which runs a database query on each load.
            ButtonApprove.Visible = StatusID != 369 && GetWorkFlow(false) > 0;
        }

        /// <summary>With dates in the prefix definition the prefix follows the document date.</summary>
        public void CheckDateInDocNumber(bool isNew)
        {
            // The date goes onto the screen before the prefix is refilled, so the refill sees the
            // current DocumentDate; isNew is inverted for the call.
            ScreenObject.DocDate.Date = DocumentDate;
            ScreenObject.FillDocumentPrefix(!isNew);
        }

        /// <summary>The workflow of this document type for the user or role (COM_WorkFlow), 0 when none.</summary>
        public int GetWorkFlow(bool showMessage)
        {
            int workFlowID = 0;
            try
            {
                // The filters go as SqlParameters. WHERE filters on WD.CostCenterID, so only
                // workflows with a definition row for this type count. With several matches only
                // the first row returned is used.
                DataTable dt = Util.GetDataSet(SessionManager.CompanyIndex, @"SELECT DISTINCT WD.WorkFlowID FROM COM_WorkFlow WF WITH(NOLOCK)
                    LEFT JOIN COM_WorkFlowDef WD WITH(NOLOCK) ON WD.WorkFlowID=WF.WorkFlowID
                    WHERE WD.CostCenterID=@CostCenterID AND (RoleID=@RoleID OR UserID=@UserID)",
                    new SqlParameter("@CostCenterID", CostCenterID), new SqlParameter("@RoleID", SessionManager.RoleID), new SqlParameter("@UserID", SessionManager.UserID)).Tables[0];
                workFlowID = dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value ? Convert.ToInt32(dt.Rows[0][0]) : 0;
            }
            catch (Exception ex)
            {
                // A failed query is logged and treated as no workflow, 0.
                Logger.ErrorLog("AddEditDocumentViewModel.GetWorkFlow: " + ex.Message);
            }
            // The message is set only on request; Load and SaveDocument call with false.
            if (workFlowID == 0 && showMessage)
            {
                DisplayMessage = "No workflow defined";
            }
            return workFlowID;
        }

        /// <summary>Approves (369) or rejects (372) the document: DBHandler.SetDocStatus.</summary>
        public void SaveStatus(int statusID, int workFlowID, string reason, bool isApproval)
        {
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(ScreenObject.DocID);
            param.Add(statusID);
            // An empty reason falls back to the Remarks text, and a missing approval date falls
            // back to now.
            param.Add(string.IsNullOrEmpty(reason) ? Remarks.Text : reason);
            param.Add((AppRejDate.Date ?? DateTime.Now).ToString("dd/MMM/yyyy"));
            param.Add(workFlowID);
            param.Add(SessionManager.UserName);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            long ret;
            DataSet ds = new PACT.DBHandler.DBHandler().SetDocStatus(SessionManager.CompanyIndex, param, out ret);
            RetValue = ret;
            DisplayMessage = ResultMessage(ds);
            // StatusID changes only on a positive return. Otherwise the old status stays, and
            // DisplayMessage carries the procedure's message.
            if (ret > 0)
            {
                StatusID = statusID;
            }
        }

        private static string ResultMessage(DataSet ds)
        {
            // The message comes from the first row of the last table, so leading tables, such as
            // the saved row SaveDocument reads, are not taken for it. No table, row or
            // ErrorMessage column gives "".
            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable last = ds.Tables[ds.Tables.Count - 1];
                if (last.Rows.Count > 0 && last.Columns.Contains("ErrorMessage"))
                {
                    return last.Rows[0]["ErrorMessage"].ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Goes through SaveDocument with isInventory true, which adds the BillWise and RefNo
        /// positions and selects spDOC_SetTempInvDoc.
        /// </summary>
        public void SaveInventoryDocument(string action, bool isTransfer = false, bool skipValidation = false, object linkData = null, bool isPost = false, bool isRevise = false)
        {
            SaveDocument(action, true);
        }

        /// <summary>
        /// Goes through SaveDocument with isInventory false, so the BillWise and RefNo positions
        /// are left out and spDOC_SetTempAccDocument is called.
        /// </summary>
        public void SaveAccountingDocument(string action)
        {
            SaveDocument(action, false);
        }

        /// <summary>
        /// The first matching type wins; a control of any other type gives "". Dates use
        /// dd/MMM/yyyy, date-times add the time, and an unset date-time falls back to its text.
        /// </summary>
        private static string ControlValue(PactControlData ctrl)
        {
            if (ctrl is PactTextBoxData) return ((PactTextBoxData)ctrl).Text;
            if (ctrl is PactTextAreaData) return ((PactTextAreaData)ctrl).Text;
            if (ctrl is PactCodeNameListBoxData) return Convert.ToString(((PactCodeNameListBoxData)ctrl).SelectedValue);
            if (ctrl is PactListBoxData) return Convert.ToString(((PactListBoxData)ctrl).SelectedValue);
            if (ctrl is PactComboBoxData) return ((PactComboBoxData)ctrl).SelectedValue;
            if (ctrl is PactHistoryData) return Convert.ToString(((PactHistoryData)ctrl).SelectedValue);
            if (ctrl is PactVoucherDateData) return ((PactVoucherDateData)ctrl).Date.HasValue ? ((PactVoucherDateData)ctrl).Date.Value.ToString("dd/MMM/yyyy") : "";
            if (ctrl is PactExtraFieldDateData) return ((PactExtraFieldDateData)ctrl).Date.HasValue ? ((PactExtraFieldDateData)ctrl).Date.Value.ToString("dd/MMM/yyyy") : "";
            if (ctrl is PactDateTimeData) return ((PactDateTimeData)ctrl).Date.HasValue ? ((PactDateTimeData)ctrl).Date.Value.ToString("dd/MMM/yyyy HH:mm:ss") : ((PactDateTimeData)ctrl).Text;
            return "";
        }

        /// <summary>
        /// Parses with any number style in the invariant culture and writes the result back
        /// invariant: "1,234.5" becomes "1234.5", and unparsable input, including "", becomes "0".
        /// </summary>
        private static string Number(string value)
        {
            double d;
            return double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d) ? d.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
        }

        // The line's key column: ProductID for inventory documents, the account columns for accounting documents.
        private bool IsFilledLine(DataRow dr)
        {
            string[] keys = IsInventoryVoucher ? new[] { "ProductID_Key" } : new[] { "AccountID_Key", "DebitAccount_Key", "CreditAccount_Key" };
            // A line counts when any key column is neither "" nor "0": for an accounting line,
            // AccountID_Key "0" with CreditAccount_Key "15" still counts.
            return keys.Any(k => Col(dr, k) != "" && Col(dr, k) != "0");
        }

        private void SaveDocument(string action, bool isInventory)
        {
            // Cleared first, so a save that returns no id leaves DialogResult false and no earlier
            // result behind.
            DialogResult = false;
            RetValue = 0;
            if (GenratePrefix)
            {
                ScreenObject.FillDocumentPrefix(true);
            }
            // Numbering runs before the prefix and number are read, so a new document with an
            // empty number gets one from DocumentNumberViewModel.OnSave first.
            if (DocumentNumber != null)
            {
                DocumentNumber.InitVariables(this);
                DocumentNumber.OnSave(action);
            }
            ScreenObject.UpdateSequence();
            string prefix = ScreenObject.DocPrefix.ComboBox.SelectedValue ?? "";
            string number = ScreenObject.DocPrefix.TextBox.Text ?? "";
            DateTime docDate = ScreenObject.DocDate.Date ?? DocumentDate;
            // The due date falls back to the document date, which falls back to DocumentDate when
            // the screen's date is unset.
            DateTime dueDate = ScreenObject.DueDate != null && ScreenObject.DueDate.Date.HasValue ? ScreenObject.DueDate.Date.Value : docDate;
            string billNo = ScreenObject.BillNo != null ? ScreenObject.BillNo.Text ?? "" : "";
            // Without a currency control, or with nothing selected, every numeric value goes with
            // currency "1" and rate "1".
            string currencyID = "1";
            string exchangeRate = "1";
            PactCurrencyData currency = ScreenObject.AllFields().OfType<PactCurrencyData>().FirstOrDefault();
            if (currency != null && currency.Currency.SelectedValue != null)
            {
                currencyID = currency.Currency.SelectedValue;
                exchangeRate = Number(currency.ExchangeRate.Text);
            }

            StringBuilder header = new StringBuilder();   // user-defined header/extra fields, applied to every line
            StringBuilder alpha = new StringBuilder();
            StringBuilder costCenters = new StringBuilder();
            // Only user-defined fields with a DB column count: dcAlpha as quoted text, dcCCNID
            // only when set and not "0", dcNum through NumericQuery; other names are ignored.
            // These header parts are repeated on every saved line.
            foreach (PactControlData ctrl in ScreenObject.AllFields().Where(f => f.IsColumnUserDefined && f.DBColumnName != null))
            {
                string value = ControlValue(ctrl) ?? "";
                string name = ctrl.DBColumnName;
                if (name.StartsWith("dcAlpha", StringComparison.OrdinalIgnoreCase))
                {
                    // Quotes are doubled for the query text, then the whole value is XML-escaped
                    // because it sits in an attribute. O'Neil becomes O''Neil, written as
                    // O&apos;&apos;Neil, which the XML reader turns back into O''Neil.
                    alpha.Append(name + "='" + SecurityElement.Escape(value.Replace("'", "''")) + "', ");
                }
                else if (name.StartsWith("dcCCNID", StringComparison.OrdinalIgnoreCase))
                {
                    if (value != "" && value != "0")
                    {
                        costCenters.Append(name + "=" + Number(value) + ", ");
                    }
                }
                else if (name.StartsWith("dcNum", StringComparison.OrdinalIgnoreCase))
                {
                    header.Append(NumericQuery(name, Number(value), currencyID, exchangeRate));
                }
            }
            // Only the last footer row is read, and only its dcNum columns, which join the header
            // numerics.
            if (ScreenObject.FooterGridData.Rows.Count > 0)
            {
                DataRow footer = ScreenObject.FooterGridData.Rows[ScreenObject.FooterGridData.Rows.Count - 1];
                foreach (DataColumn col in ScreenObject.FooterGridData.Columns)
                {
                    if (col.ColumnName.StartsWith("dcNum", StringComparison.OrdinalIgnoreCase))
                    {
                        header.Append(NumericQuery(col.ColumnName, Number(Col(footer, col.ColumnName)), currencyID, exchangeRate));
                    }
                }
            }

            StringBuilder xml = new StringBuilder("<DocumentXML>");
            foreach (DataRow dr in ScreenObject.GridData.Rows)
            {
                // Deleted rows and lines without a key are skipped, so blank lines are not saved.
                if (dr.RowState == DataRowState.Deleted || !IsFilledLine(dr))
                {
                    continue;
                }
                // DocSeqNo goes in as it stands, while the ids pass through Number, so an empty id
                // becomes "0".
                xml.Append("<Row><AccountsXML></AccountsXML><Transactions DocSeqNo=\"" + Col(dr, "DocSeqNo") + "\" DocDetailsID=\"" + Number(Col(dr, "DocDetailsID")) + "\" ");
                xml.Append("LinkedInvDocDetailsID=\"" + Number(Col(dr, "LinkedInvDocDetailsID")) + "\" LinkedFieldName=\"\" ");
                if (isInventory)
                {
                    xml.Append("ProductID=\"" + Number(Col(dr, "ProductID_Key")) + "\" IsScheme=\"\" Quantity=\"" + Number(Col(dr, "Quantity")) + "\" ");
                    // Unit_Key is preferred, and the Unit column is used when it is empty.
                    xml.Append("Unit=\"" + Number(Col(dr, "Unit_Key") != "" ? Col(dr, "Unit_Key") : Col(dr, "Unit")) + "\" Rate=\"" + Number(Col(dr, "Rate")) + "\" ");
                    xml.Append("Gross=\"" + Number(Col(dr, "Gross")) + "\" ");
                }
                else
                {
                    // A debit account key wins over AccountID_Key, and Amount falls back to
                    // DebitAmount when empty.
                    string debit = Col(dr, "DebitAccount_Key") != "" ? Col(dr, "DebitAccount_Key") : Col(dr, "AccountID_Key");
                    xml.Append("DebitAccount=\"" + Number(debit) + "\" CreditAccount=\"" + Number(Col(dr, "CreditAccount_Key")) + "\" ");
                    xml.Append("Amount=\"" + Number(Col(dr, "Amount") != "" ? Col(dr, "Amount") : Col(dr, "DebitAmount")) + "\" ");
                }
                // Each line's Numeric query starts with the header and footer numerics, then adds
                // the line's own dcNum columns.
                xml.Append("></Transactions><Numeric Query=\"" + header);
                // Fresh copies of the header text and cost centers for each line, so one line's
                // columns never carry into the next.
                StringBuilder lineAlpha = new StringBuilder(alpha.ToString());
                StringBuilder lineCC = new StringBuilder(costCenters.ToString());
                foreach (DataColumn col in ScreenObject.GridData.Columns)
                {
                    string name = col.ColumnName;
                    if (name.StartsWith("dcNum", StringComparison.OrdinalIgnoreCase))
                    {
                        xml.Append(NumericQuery(name, Number(Col(dr, name)), currencyID, exchangeRate));
                    }
                    else if (name.StartsWith("dcAlpha", StringComparison.OrdinalIgnoreCase))
                    {
                        lineAlpha.Append(name + "='" + SecurityElement.Escape(Col(dr, name).Replace("'", "''")) + "', ");
                    }
                    else if (name.StartsWith("dcCCNID", StringComparison.OrdinalIgnoreCase) && name.EndsWith("_Key") && Col(dr, name) != "" && Col(dr, name) != "0")
                    {
                        // Grid cost-center columns drop their _Key suffix: dcCCNID2_Key holding 7
                        // adds "dcCCNID2=7, ".
                        lineCC.Append(name.Replace("_Key", "") + "=" + Number(Col(dr, name)) + ", ");
                    }
                }
                xml.Append("\" ></Numeric><Alpha Query=\"" + lineAlpha + "\" ></Alpha><CostCenters Query=\"" + lineCC + "\" ></CostCenters>");
                // The line's BatchXML text is placed inside EXTRAXML as markup, without escaping.
                xml.Append("<EXTRAXML>" + Col(dr, "BatchXML") + "</EXTRAXML></Row>");
            }
            xml.Append("</DocumentXML>");

            StringBuilder extra = new StringBuilder("<XML ");
            // SAVEONHOLD in any letter case adds the status attribute to the root.
            if (action != null && action.ToUpper() == "SAVEONHOLD")
            {
                extra.Append("status=\"SaveonHold\" ");
            }
            extra.Append("><ScheduleActivityXml>");
            if (ViewActivities != null && ViewActivities.ActivityGridData != null)
            {
                foreach (DataRow act in ViewActivities.ActivityGridData.Rows)
                {
                    extra.Append("<Row ");
                    foreach (DataColumn col in ViewActivities.ActivityGridData.Columns)
                    {
                        // Each activity row becomes one element with an attribute per column,
                        // named exactly as the column.
                        extra.Append(col.ColumnName + "=\"" + SecurityElement.Escape(Col(act, col.ColumnName)) + "\" ");
                    }
                    extra.Append("/>");
                }
            }
            extra.Append("</ScheduleActivityXml><AttachmentsXML>");
            foreach (AddAttachmentViewModel att in ViewAttachments.AttachmentsList)
            {
                extra.Append("<Row AttachmentID=\"" + att.AttachmentID + "\" FilePath=\"" + SecurityElement.Escape(att.FilePath) + "\" ActualFileName=\"" + SecurityElement.Escape(att.ActualFileName)
                    + "\" RelativeFileName=\"" + SecurityElement.Escape(att.RelativeFileName) + "\" FileExtension=\"" + SecurityElement.Escape(att.FileExtension)
                    + "\" FileDescription=\"" + SecurityElement.Escape(att.FileDescription) + "\" GUID=\"" + SecurityElement.Escape(att.guid) + "\" />");
            }
            // APIAddressXML is appended as markup inside the root, after the attachments.
            extra.Append("</AttachmentsXML>" + (APIAddressXML ?? "") + "</XML>");

            // These values carry no names, so order is the parameter order. The inventory list has
            // two more: BillWise after the document XML and RefNo after RoleID.
            ArrayList exec = new ArrayList();
            exec.Add(CostCenterID);
            exec.Add(ScreenObject.DocID);
            exec.Add(prefix);
            exec.Add(number);
            exec.Add(docDate.ToString("dd/MMM/yyyy"));
            exec.Add(dueDate.ToString("dd/MMM/yyyy"));
            exec.Add(billNo);
            exec.Add(xml.ToString());
            if (isInventory)
            {
                // BillWiseXML is sent only when IgnoreOnSave holds a BillWise key; otherwise ""
                // goes.
                exec.Add(IgnoreOnSave.ContainsKey("BillWise") ? BillWiseXML ?? "" : "");
            }
            exec.Add("");                        // AccountsXML
            exec.Add("");                        // CostCenterXML
            exec.Add(extra.ToString());          // ExtraXML
            exec.Add(false);                     // DocBinaryXml
            exec.Add(SessionManager.LocationID);
            exec.Add(SessionManager.DivisionID);
            // GetWorkFlow queries the database again here; 0 means no workflow.
            exec.Add(GetWorkFlow(false));
            exec.Add(SessionManager.RoleID);
            if (isInventory)
            {
                exec.Add("");                    // RefNo
            }
            exec.Add(0);                         // qty
            exec.Add(0);                         // qtyAdjType
            // An empty guid is replaced by a new one on each call.
            exec.Add(string.IsNullOrEmpty(ScreenObject.guid) ? Guid.NewGuid().ToString() : ScreenObject.guid);
            exec.Add(SessionManager.UserName);
            exec.Add(SessionManager.UserID);
            exec.Add(SessionManager.LanguageID);
            exec.Add(false);                     // DonotTriggerOnCCMap
            long id;
            DataSet result = new MelnoTor._0.Common.General().SetWithDataSet(SessionManager.CompanyIndex, exec, isInventory ? "spDOC_SetTempInvDoc" : "spDOC_SetTempAccDocument", out id);
            RetValue = id;
            DisplayMessage = ResultMessage(result);
            // Only a positive id counts as saved. The shown number becomes prefix plus number,
            // "INV-" and "12" giving "INV-12", unless the first result table holds a VoucherNo.
            if (id > 0)
            {
                DocID = id;
                ScreenObject.DocID = id;
                ScreenObject.VoucherNo = prefix + number;
                DataTable first = result.Tables.Count > 0 ? result.Tables[0] : null;
                if (first != null && first.Rows.Count > 0)
                {
                    if (first.Columns.Contains("VoucherNo"))
                    {
                        ScreenObject.VoucherNo = first.Rows[0]["VoucherNo"].ToString();
                    }
                    if (first.Columns.Contains("StatusID") && first.Rows[0]["StatusID"] != DBNull.Value)
                    {
                        StatusID = Convert.ToInt32(first.Rows[0]["StatusID"]);
                    }
                }
                DialogResult = true;
            }
        }

        private static string NumericQuery(string name, string value, string currencyID, string exchangeRate)
        {
            // The suffix after "dcNum" keys the other four columns. dcNum3 with value 10, currency
            // 2 and rate 3.5 gives "dcNum3=10, dcCurrID3=2, dcExchRT3=3.5, dcCalcNumFC3=10,
            // dcCalcNum3=35, ". Value and rate are parsed invariant, as Number produces them.
            string k = name.Substring(5);
            double calc = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) * Convert.ToDouble(exchangeRate, System.Globalization.CultureInfo.InvariantCulture);
            return name + "=" + value + ", dcCurrID" + k + "=" + currencyID + ", dcExchRT" + k + "=" + exchangeRate + ", dcCalcNumFC" + k + "=" + value + ", dcCalcNum" + k + "="
                + calc.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", ";
        }

        /// <summary>A warning for a line value: a mandatory column left empty. The message goes to Preferences["tempWarningMsg"].</summary>
        public bool ValidateDataonSave(DgColumn column, DataRow row)
        {
            // LISTBOX columns are checked by their value member, others by their display member.
            // "0" counts as empty, and each call overwrites the stored message.
            string member = column.DataType == "LISTBOX" ? column.ValueMember : column.DisplayMember;
            if (column.IsMandatory && member != null && row.Table.Columns.Contains(member) && (Col(row, member) == "" || Col(row, member) == "0"))
            {
                ScreenObject.Preferences["tempWarningMsg"] = column.Header + " is mandatory";
                return true;
            }
            return false;
        }

        /// <summary>After a cell of a line changes: Gross = Quantity * Rate.</summary>
        public void Celleditend(DataRow row, string bindingPath, int costCenterID, int rowIndex)
        {
            DataColumnCollection cols = row.Table.Columns;
            // Runs only when the table has all three columns; null cells count as 0, so Quantity 4
            // with Rate null gives Gross 0.
            if (cols.Contains("Quantity") && cols.Contains("Rate") && cols.Contains("Gross"))
            {
                double qty = row["Quantity"] == DBNull.Value ? 0 : Convert.ToDouble(row["Quantity"]);
                double rate = row["Rate"] == DBNull.Value ? 0 : Convert.ToDouble(row["Rate"]);
                row["Gross"] = qty * rate;
            }
        }

        /// <summary>Checking a pending document of the link list copies its lines in; unchecking takes them out.</summary>
        public void OnLinkDocumentCheckedChanged(CheckedListBoxItem item)
        {
            long linkDefID;
            // An unparsable link selection leaves linkDefID 0.
            long.TryParse(ScreenObject.Link.LinkCombo.SelectedValue, out linkDefID);
            if (item.IsChecked)
            {
                // Every pending line of the checked document is marked selected before
                // OnSave("OK") takes them in.
                LinkDocument link = new LinkDocument(this, item.Value, linkDefID, 0, false);
                foreach (DataRow dr in link.GridData.Rows)
                {
                    dr["Select"] = "True";
                }
                link.OnSave("OK");
            }
            else if (ScreenObject.GridData.Columns.Contains("LinkedDocID"))
            {
                // Select returns an array, so rows can be removed inside the loop. Doubling quotes
                // keeps the filter valid for values with apostrophes, and without a LinkedDocID
                // column nothing is removed.
                foreach (DataRow dr in ScreenObject.GridData.Select("LinkedDocID='" + item.Value.Replace("'", "''") + "'"))
                {
                    ScreenObject.GridData.Rows.Remove(dr);
                }
            }
        }

        /// <summary>Prints the document with its print layout row to an XPS file (sXpsFileName); oPrint keeps the printer.</summary>
        public string PrintVoucher(bool isPreview, string docID, bool isExport, object printer, int layoutID, DataRow layoutRow, bool isWeb, string sXpsFileName)
        {
            // docID must parse as a long, or Convert throws. A new printer is built on each call,
            // and pages are calculated before printing.
            MOVoucherPrinter print = new MOVoucherPrinter(CostCenterID, Convert.ToInt64(docID), layoutRow, null, null, null);
            print.IsExportPrint = isExport;
            print.sXpsFileName = sXpsFileName;
            print.CalculatePages();
            print.PrintDocument();
            oPrint = print;
            return print.ErrorMessage;
        }

        /// <summary>Exports the document as PDF with print layout layoutID; returns the file path.</summary>
        public string PrintVoucherMobile(bool isPreview, string docID, bool isExport, object printer, string path, int templateID, int layoutID)
        {
            DataSet layouts = PrintLayout.GetPrintLayout(Convert.ToInt64(CostCenterID), layoutID);
            // Without a layout row nothing is exported, and "" is returned.
            if (layouts == null || layouts.Tables.Count == 0 || layouts.Tables[0].Rows.Count == 0)
            {
                return "";
            }
            string filePath;
            string subject;
            List<VoucherUtil.AttachmentClass> attachments;
            // Only the first layout row is used, and only the file path is returned, not the
            // export's message.
            VoucherUtil.ExportPDF(SessionManager.CompanyIndex, CostCenterID, IsInventoryVoucher, Convert.ToInt64(docID), null, false, layouts.Tables[0].Rows[0], false,
                new Dictionary<string, object>(), out filePath, out subject, out attachments, templateID, "");
            return filePath;
        }
    }
}

namespace PACT.VIEWMODEL.Base
{
    /// <summary>Numbering of a new document: an empty number gets the next one (DBHandler.GetCurrentCodeNumber).</summary>
    public class DocumentNumberViewModel
    {
        /// <summary>
        /// Set by InitVariables; until then OnSave does nothing.
        /// </summary>
        private AddEditDocumentViewModel document;

        public void InitVariables(AddEditDocumentViewModel vm)
        {
            document = vm;
        }

        public void OnSave(string action)
        {
            // Runs only for a document not yet saved (DocID not positive) whose number box is
            // empty; a typed number is kept.
            if (document == null || !string.IsNullOrEmpty(document.ScreenObject.DocPrefix.TextBox.Text) || document.ScreenObject.DocID > 0)
            {
                return;
            }
            ArrayList param = new ArrayList();
            param.Add(document.CostCenterID);
            param.Add(document.ScreenObject.DocPrefix.ComboBox.SelectedValue);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            DataSet ds = new PACT.DBHandler.DBHandler().GetCurrentCodeNumber(SessionManager.CompanyIndex, param);
            string next = ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("CurrentCodeNumber")
                ? ds.Tables[0].Rows[0]["CurrentCodeNumber"].ToString() : "";
            // An empty or missing CurrentCodeNumber starts the numbering at "1".
            document.ScreenObject.DocPrefix.TextBox.Text = next == "" ? "1" : next;
        }
    }

    public class PactButtonData
    {
        public PactButtonData()
        {
            // Buttons start visible; Init hides the approve button explicitly.
            Visible = true;
        }

        public bool Visible { get; set; }
    }
}
