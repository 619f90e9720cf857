/*
 * Turns a document definition into a bindable screen and loads stored documents into it. The
 * constructor runs Build once. Build reads the type, preferences and prefix parts, creates header
 * controls, tab pages and the two grid tables from the column rows, then attaches rules, seeds the
 * grids, builds the link part and fills the prefix; later steps rely on earlier ones.
 * LoadDocument, FillListViews and FillDocumentPrefix then work on these same controls and tables.
 * GetDocument, GetNames and the link queries call DBHandler with positional parameters taken from
 * the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using PACT.COMMON;
using PACT.VIEWMODEL.Base;

namespace PACT.VIEWMODEL
{
    /// <summary>
    /// The screen of one document type (AddEditDocumentViewModel.ScreenObject), built from the definition that
    /// spDOC_GetDocumentDefinition returns: Tables[0] the columns (ADM_CostCenterDef rows: CostCenterColID, SysColumnName,
    /// UserColumnName, ColumnDataType, UserDefaultValue, ColumnCostCenterID, SectionID, IsMandatory ...), Tables[3] the
    /// document type (IsInventory, DocumentType), Tables[7] the document preferences (PrefName, PrefValue), Tables[8]
    /// the document prefix parts (Isdefault, sysColumnName, CCID, Length, Delimiter).
    /// SectionID 3 is the line grid, 4 the footer grid, 1 the header; any other section is a page of CustomTab.
    /// </summary>
    public class VoucherGenerator
    {
        /// <summary>
        /// Section ids of definition rows; section 0 also goes to the header, and any other id
        /// becomes a custom tab page.
        /// </summary>
        public const int SectionHeader = 1;
        public const int SectionGrid = 3;
        public const int SectionFooter = 4;

        /// <summary>
        /// Creates the collections and shared controls, so Build can fill them. DocDate and ovDate
        /// start at today's date with no time. DueDate, BillNo and the account controls stay null
        /// until the definition supplies them. guid is new for each instance and is replaced when
        /// LoadDocument reads a stored one.
        /// </summary>
        public VoucherGenerator()
        {
            HeaderFields = new ObservableCollection<object>();
            CustomTab = new DocTabs();
            ColumnSource = new ObservableCollection<DgColumn>();
            FooterColumnSource = new ObservableCollection<DgColumn>();
            GridData = new DataTable("GridData");
            FooterGridData = new DataTable("FooterGridData");
            GridColumnType = new Dictionary<string, string>();
            footerGridColumnType = new Dictionary<string, string>();
            DataTableColumnType = new Dictionary<string, Type>();
            Preferences = new Dictionary<string, string>();
            _StaticFields = new List<PactControlData>();
            _TextFields = new List<PactControlData>();
            _CCFields = new List<PactControlData>();
            _numericFields = new List<PactControlData>();
            Data = new DataSet();
            DocPrefix = new PactComboTextData { DBColumnName = "VoucherNo", SysColumnName = "VoucherNo" };
            DocDate = new PactDatePickerData { DBColumnName = "DocDate", SysColumnName = "DocDate", Date = DateTime.Now.Date };
            ovDate = new PactDatePickerData { DBColumnName = "ovDate", SysColumnName = "ovDate", Date = DateTime.Now.Date };
            guid = Guid.NewGuid().ToString();
            CCguid = "";
            BouncedorPdcMessage = "";
        }

        /// <summary>
        /// Build relies on the collections made by the parameterless constructor, hence the chained
        /// call.
        /// </summary>
        public VoucherGenerator(int costCenterID, DataSet definition) : this()
        {
            CostCenterID = costCenterID;
            Build(definition);
        }

        public int CostCenterID { get; set; }
        public int DocumentType { get; set; }
        public bool IsInventory { get; set; }
        public DataSet Data { get; set; }
        public DataTable GridData { get; set; }
        public DataTable FooterGridData { get; set; }
        public Dictionary<string, string> GridColumnType { get; set; }
        public Dictionary<string, string> footerGridColumnType { get; set; }
        public Dictionary<string, Type> DataTableColumnType { get; set; }
        public ObservableCollection<object> HeaderFields { get; set; }
        public DocTabs CustomTab { get; set; }
        public ObservableCollection<DgColumn> ColumnSource { get; set; }
        public ObservableCollection<DgColumn> FooterColumnSource { get; set; }
        public Dictionary<string, string> Preferences { get; set; }
        public List<PactControlData> _StaticFields { get; set; }
        public List<PactControlData> _TextFields { get; set; }
        public List<PactControlData> _CCFields { get; set; }
        public List<PactControlData> _numericFields { get; set; }
        public PactComboTextData DocPrefix { get; set; }
        public PactVoucherDateData DocDate { get; set; }
        public PactExtraFieldDateData DueDate { get; set; }
        public PactDatePickerData ovDate { get; set; }
        public PactTextBoxData BillNo { get; set; }
        public PactCodeNameListBoxData CreditAccount { get; set; }
        public PactCodeNameListBoxData DebitAccount { get; set; }
        public DocLinkData Link { get; set; }
        public long DocID { get; set; }
        public string VoucherNo { get; set; }
        public string guid { get; set; }
        public string CCguid { get; set; }
        public long RefNodeID { get; set; }
        public int RefCCId { get; set; }
        public bool IsRefLCTR { get; set; }
        public bool IsBouncedorPdcPosted { get; set; }
        public string BouncedorPdcMessage { get; set; }

        /// <summary>
        /// The prefix-part table (Tables[8]) kept for FillDocumentPrefix; it stays null with fewer
        /// than nine tables, and then no prefix is generated.
        /// </summary>
        private DataTable DocPrefixDef;

        private void Build(DataSet ds)
        {
            // A null definition becomes an empty set. Every count check below then skips its
            // optional part, and the screen still gets its number, its date and one empty line.
            Data = ds ?? new DataSet();
            if (Data.Tables.Count > 3 && Data.Tables[3].Rows.Count > 0)
            {
                // IsInventory must be known before the columns are added, because AddColumn sets
                // each control's SysTableName from it; both 1 and true count as set.
                IsInventory = Convert.ToString(Data.Tables[3].Rows[0]["IsInventory"]) == "1" || Convert.ToString(Data.Tables[3].Rows[0]["IsInventory"]).ToLower() == "true";
                DocumentType = Convert.ToInt32(Data.Tables[3].Rows[0]["DocumentType"]);
            }
            if (Data.Tables.Count > 7 && Data.Tables[7].Columns.Contains("PrefName"))
            {
                foreach (DataRow pref in Data.Tables[7].Rows)
                {
                    // When a PrefName repeats, the value from its last row is kept.
                    Preferences[pref["PrefName"].ToString()] = pref["PrefValue"].ToString();
                }
            }
            if (Data.Tables.Count > 8)
            {
                DocPrefixDef = Data.Tables[8];
            }

            // These three columns come first in the line table: the line number, the stored line
            // id (0 for a new line) and the id that onAddRow sets.
            GridData.Columns.Add("DocSeqNo", typeof(long));
            GridData.Columns.Add("DocDetailsID", typeof(long));
            GridData.Columns.Add("id", typeof(long));
            if (Data.Tables.Count > 0 && Data.Tables[0].Columns.Contains("SysColumnName"))
            {
                foreach (DataRow row in Data.Tables[0].Rows)
                {
                    AddColumn(row);
                }
            }
            // every document has its number and date, also when the definition does not list them
            if (!AllFields().Contains(DocPrefix))
            {
                // CreateControl returns this same instance for a VoucherNo row, so the check finds
                // it when the definition lists the number. Inserting at 0 and then at 1 puts the
                // number and the date first.
                HeaderFields.Insert(0, DocPrefix);
            }
            if (!AllFields().Contains(DocDate))
            {
                HeaderFields.Insert(1, DocDate);
            }
            foreach (DataColumn col in GridData.Columns)
            {
                // Each column's .NET type name (e.g. Double, String, Int64, DateTime), read after
                // all columns exist.
                GridColumnType[col.ColumnName] = col.DataType.Name;
            }
            foreach (DataColumn col in FooterGridData.Columns)
            {
                footerGridColumnType[col.ColumnName] = col.DataType.Name;
            }
            // Rules find fields by DBColumnID, so they can only be read once AddColumn has made
            // the controls.
            ReadRules(Data);
            // The first line is added before TableNewRow is subscribed, so onAddRow does not set
            // that line's id; later NewRow calls do. The footer table starts with one row.
            AddEmptyRow();
            FooterGridData.Rows.Add(FooterGridData.NewRow());
            GridData.TableNewRow += onAddRow;
            Link = new DocLinkData(Data);
            // FillControlFields sorts the finished field list and picks out BillNo and the account
            // controls. FillDocumentPrefix comes last because it reads DocDate and the dimension
            // fields.
            FillControlFields();
            FillDocumentPrefix(false);
        }

        /// <summary>The text of a column of the row, "" when the column is missing or null.</summary>
        internal static string Col(DataRow row, string name)
        {
            return row.Table.Columns.Contains(name) && row[name] != DBNull.Value ? row[name].ToString() : "";
        }

        private void AddColumn(DataRow row)
        {
            // Unparseable SectionID, ColumnCostCenterID and CostCenterColID become 0, so a row
            // without a section lands in the header.
            string sysName = Col(row, "SysColumnName");
            string dataType = Col(row, "ColumnDataType").ToUpper();
            int section;
            int.TryParse(Col(row, "SectionID"), out section);
            int ccid;
            int.TryParse(Col(row, "ColumnCostCenterID"), out ccid);
            long colID;
            long.TryParse(Col(row, "CostCenterColID"), out colID);
            string isVisible = Col(row, "IsVisible").ToLower();
            // A dc prefix marks the column as user-defined; an explicit IsColumnUserDefined value,
            // when the row has one, replaces that guess.
            bool userDefined = sysName.StartsWith("dc", StringComparison.OrdinalIgnoreCase);
            if (row.Table.Columns.Contains("IsColumnUserDefined") && Col(row, "IsColumnUserDefined") != "")
            {
                userDefined = Col(row, "IsColumnUserDefined") == "1" || Col(row, "IsColumnUserDefined").ToLower() == "true";
            }

            if (section == SectionGrid || section == SectionFooter)
            {
                DataTable table = section == SectionGrid ? GridData : FooterGridData;
                DgColumn dg = new DgColumn
                {
                    ID = colID.ToString(),
                    Header = Col(row, "UserColumnName"),
                    DisplayMember = sysName,
                    DataType = dataType,
                    CostCenterID = ccid,
                    TypeID = 1,
                    IsColumnUserDefined = userDefined
                };
                // A later row with the same column name is ignored, so the first definition wins
                // and ColumnSource gets no duplicate.
                if (table.Columns.Contains(sysName))
                {
                    return;
                }
                // A list column needs two table columns, the display text and the node id with a
                // _Key suffix. For example, Product gives Product (string) and Product_Key (long).
                // FillListViews later fills the text from the key.
                if (dataType == "LISTBOX")
                {
                    dg.ValueMember = sysName + "_Key";
                    table.Columns.Add(sysName, typeof(string));
                    table.Columns.Add(dg.ValueMember, typeof(long));
                }
                else
                {
                    dg.ValueMember = sysName;
                    table.Columns.Add(sysName, GetColumnType(sysName, dataType));
                }
                (section == SectionGrid ? ColumnSource : FooterColumnSource).Add(dg);
                return;
            }

            // For VoucherNo and DocDate, CreateControl returns the shared instances, which are
            // relabelled here with the row's values.
            PactControlData ctrl = CreateControl(sysName, dataType);
            ctrl.DBColumnID = colID;
            ctrl.DBColumnName = sysName;
            ctrl.SysColumnName = sysName;
            ctrl.Lbl = Col(row, "UserColumnName");
            ctrl.Label = ctrl.Lbl;
            ctrl.DataType = dataType;
            ctrl.DefaultValue = Col(row, "UserDefaultValue");
            ctrl.SectionID = section.ToString();
            ctrl.CCID = ccid;
            ctrl.IsColumnUserDefined = userDefined;
            ctrl.IsMandatory = Col(row, "IsMandatory") == "1" || Col(row, "IsMandatory").ToLower() == "true";
            ctrl.Visible = isVisible != "0" && isVisible != "false";
            // The table name comes from the document kind, not from the definition row.
            ctrl.SysTableName = IsInventory ? "INV_DocDetails" : "ACC_DocDetails";
            SetDefault(ctrl);

            if (section == SectionHeader || section == 0)
            {
                HeaderFields.Add(ctrl);
            }
            else
            {
                // Pages are matched by header text and created in first-seen order. Without a
                // SectionName column the header is "Section " plus the id, e.g. "Section 5".
                string header = row.Table.Columns.Contains("SectionName") ? Col(row, "SectionName") : "Section " + section;
                DocTabPage page = CustomTab.Pages.FirstOrDefault(p => p.Header == header);
                if (page == null)
                {
                    page = new DocTabPage { Header = header };
                    CustomTab.Pages.Add(page);
                }
                page.Fields.Add(ctrl);
            }
        }

        private static Type GetColumnType(string sysName, string dataType)
        {
            // The numeric test runs first, so a known amount name stays double even with a DATE
            // type. For example, dcNum3 of type TEXT gives double, and a DATETIME column named
            // dcAlpha1 gives DateTime; everything else is string.
            string name = sysName.ToLower();
            if (dataType == "NUMERIC" || dataType == "FLOAT" || name.StartsWith("dcnum") || name.StartsWith("dccalcnum")
                || name == "quantity" || name == "rate" || name == "gross" || name == "amount" || name == "creditamount" || name == "debitamount"
                || name == "exchangerate" || name == "stockvaluefc")
            {
                return typeof(double);
            }
            if (dataType == "DATE" || dataType == "DATETIME")
            {
                return typeof(DateTime);
            }
            return typeof(string);
        }

        private PactControlData CreateControl(string sysName, string dataType)
        {
            // The column name is checked before the data type. VoucherNo and DocDate reuse the
            // shared controls, DueDate also sets the DueDate property, and account columns get
            // code-and-name lists whatever their type.
            switch (sysName)
            {
                case "VoucherNo":
                    return DocPrefix;
                case "DocDate":
                    return DocDate;
                case "DueDate":
                    return DueDate = new PactExtraFieldDateData();
                case "CurrencyID":
                    return new PactCurrencyData();
                case "CreditAccount":
                case "DebitAccount":
                case "AccountID":
                    return new PactCodeNameListBoxData();
            }
            switch (dataType)
            {
                case "LISTBOX":
                    return new PactListBoxData();
                case "COMBOBOX":
                    return new PactComboBoxData();
                case "DATE":
                    return new PactExtraFieldDateData();
                case "DATETIME":
                case "TIME":
                    return new PactDateTimeData { ShowTimePicker = dataType == "TIME" };
                case "CHECKBOX":
                    return new PactCheckBoxData();
                case "LINK":
                    return new PactLinkData();
                case "TEXTAREA":
                    return new PactTextAreaData();
                case "HISTORY":
                    return new PactHistoryData();
                default:
                    return new PactTextBoxData();
            }
        }

        private static void SetDefault(PactControlData ctrl)
        {
            // An empty default leaves the control as it was; otherwise only text boxes, combo
            // boxes and text areas take it.
            if (string.IsNullOrEmpty(ctrl.DefaultValue))
            {
                return;
            }
            if (ctrl is PactTextBoxData)
            {
                ((PactTextBoxData)ctrl).Text = ctrl.DefaultValue;
            }
            else if (ctrl is PactComboBoxData)
            {
                ((PactComboBoxData)ctrl).SelectedValue = ctrl.DefaultValue;
            }
            else if (ctrl is PactTextAreaData)
            {
                ((PactTextAreaData)ctrl).Text = ctrl.DefaultValue;
            }
        }

        // Expression, action and message of a field come from its document view definition (ADM_DocumentViewDef).
        private void ReadRules(DataSet ds)
        {
            // Any table with CostCenterColID, Expression and ActionOptionID counts as a rule
            // table. Rows without an expression, or without a matching header or tab field, are
            // skipped; grid columns never match, since AllFields holds no DgColumn. When several
            // rows hit one field, the last row's expression, action (0 if unparseable) and message
            // remain.
            foreach (DataTable table in ds.Tables)
            {
                if (!table.Columns.Contains("CostCenterColID") || !table.Columns.Contains("Expression") || !table.Columns.Contains("ActionOptionID"))
                {
                    continue;
                }
                foreach (DataRow row in table.Rows)
                {
                    PactControlData ctrl = AllFields().FirstOrDefault(f => f.DBColumnID.ToString() == Col(row, "CostCenterColID"));
                    if (ctrl != null && Col(row, "Expression") != "")
                    {
                        int action;
                        int.TryParse(Col(row, "ActionOptionID"), out action);
                        ctrl.Expression = Col(row, "Expression");
                        ctrl.Action = action;
                        ctrl.Message = Col(row, "FailureMessage");
                    }
                }
            }
        }

        /// <summary>Every field of the header and of the custom tab pages.</summary>
        public IEnumerable<PactControlData> AllFields()
        {
            // Header fields come first, then each page's fields in page creation order; the
            // FirstOrDefault lookups elsewhere depend on this order.
            return HeaderFields.OfType<PactControlData>().Concat(CustomTab.Pages.SelectMany(p => p.Fields.OfType<PactControlData>()));
        }

        // The same sorting as MCommonController.InitVariables/FillControlFields.
        private void FillControlFields()
        {
            // The lists are cleared first, so a second run adds no duplicates.
            _StaticFields.Clear();
            _TextFields.Clear();
            _CCFields.Clear();
            _numericFields.Clear();
            foreach (PactControlData ctrl in AllFields())
            {
                string name = ctrl.DBColumnName ?? "";
                // Fixed document fields go into no list; only BillNo is remembered, and it is null
                // when that control is not a text box.
                if (name == "VoucherNo" || name == "DocDate" || name == "DueDate" || name == "BillNo" || name == "StatusID" || name == "CurrencyID" || name == "ExchangeRate")
                {
                    if (name == "BillNo")
                    {
                        BillNo = ctrl as PactTextBoxData;
                    }
                }
                else if (name == "CreditAccount" || name == "DebitAccount")
                {
                    if (name == "CreditAccount")
                    {
                        CreditAccount = ctrl as PactCodeNameListBoxData;
                    }
                    else
                    {
                        DebitAccount = ctrl as PactCodeNameListBoxData;
                    }
                    _StaticFields.Add(ctrl);
                }
                else if (!ctrl.IsColumnUserDefined)
                {
                    // Fields that are not user-defined are static unless they are links or check
                    // boxes. User-defined fields go by name and type: dcalpha fields to text,
                    // LISTBOX to dimension fields, and the rest to numeric.
                    if (!(ctrl is PactLinkData) && !(ctrl is PactCheckBoxData))
                    {
                        _StaticFields.Add(ctrl);
                    }
                }
                else if (name.ToLower().Contains("dcalpha"))
                {
                    _TextFields.Add(ctrl);
                }
                else if (ctrl.DataType == "LISTBOX")
                {
                    _CCFields.Add(ctrl);
                }
                else
                {
                    _numericFields.Add(ctrl);
                }
            }
        }

        private void AddEmptyRow()
        {
            DataRow dr = GridData.NewRow();
            // New lines take the next sequence number (2 rows give DocSeqNo 3); DocDetailsID 0
            // marks a line not yet stored.
            dr["DocSeqNo"] = GridData.Rows.Count + 1;
            dr["DocDetailsID"] = 0;
            GridData.Rows.Add(dr);
        }

        /// <summary>
        /// Runs on NewRow, before the row is added, so Rows.Count + 1 is the position the row will
        /// take: with 3 rows the new row gets id 4. LoadDocument overwrites it when the stored
        /// lines carry an id column.
        /// </summary>
        public void onAddRow(object sender, DataTableNewRowEventArgs e)
        {
            if (e.Row.Table.Columns.Contains("id"))
            {
                e.Row["id"] = e.Row.Table.Rows.Count + 1;
            }
        }

        /// <summary>Numbers the lines 1..n in their order (DocSeqNo).</summary>
        public void UpdateSequence()
        {
            int seq = 1;
            foreach (DataRow dr in GridData.Rows)
            {
                // Deleted rows are skipped because ADO.NET refuses access to their values, and the
                // rest are numbered without gaps. For example, lines A, B (deleted) and C become 1
                // and 2.
                if (dr.RowState != DataRowState.Deleted)
                {
                    dr["DocSeqNo"] = seq++;
                }
            }
        }

        /// <summary>The prefix of a new document from the prefix definition (Tables[8], rows with Isdefault).</summary>
        public void FillDocumentPrefix(bool keepSelected)
        {
            // With keepSelected, a prefix already chosen is kept; otherwise it is rebuilt from the
            // definition.
            if (keepSelected && DocPrefix.ComboBox.SelectedValue != null && DocPrefix.ComboBox.SelectedValue != "")
            {
                return;
            }
            if (DocPrefixDef == null || !DocPrefixDef.Columns.Contains("Length"))
            {
                return;
            }
            // Without a document date, today is used for the date parts.
            DateTime date = DocDate.Date ?? DateTime.Now;
            string prefix = "";
            foreach (DataRow dr in DocPrefixDef.Rows)
            {
                // Only rows marked Isdefault 1 or true are used; without an Isdefault column,
                // every row is a part.
                if (DocPrefixDef.Columns.Contains("Isdefault") && Col(dr, "Isdefault").ToLower() != "true" && Col(dr, "Isdefault") != "1")
                {
                    continue;
                }
                string part = "";
                string length = Col(dr, "Length");
                if (Col(dr, "sysColumnName") == "")
                {
                    // Date parts are chosen by the Length code, and an unknown code adds only its
                    // delimiter. YY-YY gives this year and the next, e.g. two-digit year 24 gives
                    // 24-25.
                    switch (length)
                    {
                        case "MM": part = date.ToString("MM"); break;
                        case "MMM": part = date.ToString("MMM"); break;
                        case "DD": part = date.ToString("dd"); break;
                        case "YY": part = date.ToString("yy"); break;
                        case "YYYY": part = date.ToString("yyyy"); break;
                        case "YY-YY": part = date.ToString("yy") + "-" + date.AddYears(1).ToString("yy"); break;
                    }
                }
                else
                {
                    // A part tied to a master takes the display text of the list field whose CCID
                    // matches, cut to Length characters. For example, rows (field text MAIN,
                    // Length 2, delimiter -) and (Length YY, delimiter /) give MA-24/ in year 24.
                    PactControlData ctrl = AllFields().FirstOrDefault(f => f.CCID.ToString() == Col(dr, "CCID"));
                    part = ctrl is PactListBoxData ? ((PactListBoxData)ctrl).SelectedValueText : "";
                    int len;
                    if (int.TryParse(length, out len) && len > 0 && part.Length > len)
                    {
                        part = part.Substring(0, len);
                    }
                }
                prefix += part + Col(dr, "Delimiter");
            }
            DocPrefix.ComboBox.SelectedValue = prefix;
        }

        /// <summary>On a change of the document number: loads that document when it exists.</summary>
        public void OnDocPrefixChanged(string action, int costCenterID, long docID, ref DateTime docDate, bool isCopy, int flag)
        {
            // Looks the document up by the current prefix and number with prevNext "0". The
            // caller's docDate changes only when the document loads and has a date.
            DataSet ds = GetDocument(DocPrefix.ComboBox.SelectedValue, DocPrefix.TextBox.Text, "0", docID);
            if (LoadDocument(ds) && DocDate.Date.HasValue)
            {
                docDate = DocDate.Date.Value;
            }
        }

        /// <summary>GetInvDocument / GetAccDocument (CostCenterID, DocPrefix, DocNumber, IsPrevNext, DocID, LockWhere, UserID, RoleID, UserName, LangID).</summary>
        public DataSet GetDocument(string prefix, string number, string prevNext, long docID)
        {
            // The parameters are positional and must match the procedure's order, with LockWhere
            // sent empty. IsInventory picks the inventory or the accounts query.
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(prefix ?? "");
            param.Add(number ?? "");
            param.Add(prevNext);
            param.Add(docID);
            param.Add("");
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.UserName);
            param.Add(SessionManager.LanguageID);
            PACT.DBHandler.DBHandler db = new PACT.DBHandler.DBHandler();
            return IsInventory ? db.GetInvDocument(SessionManager.CompanyIndex, param) : db.GetAccDocument(SessionManager.CompanyIndex, param);
        }

        /// <summary>Puts a stored document (Tables[0]: one row per line) into the header fields and the grid.</summary>
        public bool LoadDocument(DataSet ds)
        {
            // A missing or empty result, or one without DocID, returns false and leaves the screen
            // unchanged.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0 || !ds.Tables[0].Columns.Contains("DocID"))
            {
                return false;
            }
            DataTable doc = ds.Tables[0];
            DataRow first = doc.Rows[0];
            DocID = Convert.ToInt64(first["DocID"]);
            VoucherNo = Col(first, "VoucherNo");
            if (doc.Columns.Contains("DocPrefix"))
            {
                DocPrefix.ComboBox.SelectedValue = Col(first, "DocPrefix");
            }
            if (doc.Columns.Contains("DocNumber"))
            {
                DocPrefix.TextBox.Text = Col(first, "DocNumber");
            }
            if (Col(first, "guid") != "")
            {
                guid = Col(first, "guid");
            }
            // Header values come only from the first line. The number is skipped because it was
            // set through the prefix combo and text box above. Null or missing columns leave a
            // control as it was, and the first matching control type below sets the value.
            foreach (PactControlData ctrl in AllFields())
            {
                string name = ctrl.DBColumnName;
                if (name == null || !doc.Columns.Contains(name) || name == "VoucherNo" || first[name] == DBNull.Value)
                {
                    continue;
                }
                object value = first[name];
                if (ctrl is PactVoucherDateData)
                {
                    ((PactVoucherDateData)ctrl).Date = Convert.ToDateTime(value);
                }
                else if (ctrl is PactExtraFieldDateData)
                {
                    ((PactExtraFieldDateData)ctrl).Date = Convert.ToDateTime(value);
                }
                else if (ctrl is PactDateTimeData)
                {
                    ((PactDateTimeData)ctrl).Date = Convert.ToDateTime(value);
                    ((PactDateTimeData)ctrl).Text = value.ToString();
                }
                else if (ctrl is PactCodeNameListBoxData)
                {
                    ((PactCodeNameListBoxData)ctrl).SelectedValue = value;
                }
                else if (ctrl is PactListBoxData)
                {
                    ((PactListBoxData)ctrl).SelectedValue = value;
                    ((PactListBoxData)ctrl).Text = value.ToString();
                }
                else if (ctrl is PactComboBoxData)
                {
                    ((PactComboBoxData)ctrl).SelectedValue = value.ToString();
                }
                else if (ctrl is PactTextBoxData)
                {
                    ((PactTextBoxData)ctrl).Text = value.ToString();
                }
                else if (ctrl is PactTextAreaData)
                {
                    ((PactTextAreaData)ctrl).Text = value.ToString();
                }
            }
            // The grid is rebuilt with one row per stored line, copying only columns present in
            // both tables. Values are converted to the grid column's type, and a value
            // Convert.ChangeType cannot convert throws. UpdateSequence then replaces stored
            // DocSeqNo values with 1..n in result order.
            GridData.Rows.Clear();
            foreach (DataRow line in doc.Rows)
            {
                DataRow dr = GridData.NewRow();
                foreach (DataColumn col in GridData.Columns)
                {
                    if (doc.Columns.Contains(col.ColumnName) && line[col.ColumnName] != DBNull.Value)
                    {
                        dr[col] = Convert.ChangeType(line[col.ColumnName], col.DataType);
                    }
                }
                GridData.Rows.Add(dr);
            }
            UpdateSequence();
            return true;
        }

        /// <summary>
        /// Fills display names of list values in two passes: one lookup per header or tab field,
        /// then one lookup per grid list column covering all of its lines.
        /// </summary>
        public void FillListViews(bool refresh = true)
        {
            // Names of the selected list-box values of the header and extra fields.
            foreach (PactControlData owner in AllFields().Where(f => f is PactListBoxData || f is PactCodeNameListBoxData))
            {
                // A code-and-name control keeps its list in Name. Fields without a master, without
                // a positive numeric value, or that already show a name are skipped.
                PactListBoxData list = owner as PactListBoxData ?? ((PactCodeNameListBoxData)owner).Name;
                long id;
                if (owner.CCID <= 0 || !long.TryParse(Convert.ToString(list.SelectedValue), out id) || id <= 0 || list.SelectedValueText != "")
                {
                    continue;
                }
                DataTable names = GetNames(owner.CCID, 1, id.ToString());
                DataRow[] found = names == null ? new DataRow[0] : names.Select("NodeID=" + id);
                if (found.Length > 0)
                {
                    // The name is the second column of the matching row; GetNames guarantees that
                    // column exists.
                    list.SelectedValueText = found[0][1].ToString();
                }
            }
            // Names of the list-box values of the lines: the "_Key" columns hold NodeIDs, the display columns their names.
            foreach (DgColumn col in ColumnSource.Where(c => c.DataType == "LISTBOX" && c.CostCenterID > 0))
            {
                // Only lines whose key is set but whose text is empty are collected, each id once:
                // keys 12, 12 and 15 give "12,15".
                List<string> ids = GridData.Rows.Cast<DataRow>()
                    .Where(r => GridData.Columns.Contains(col.ValueMember) && r[col.ValueMember] != DBNull.Value && Convert.ToString(r[col.DisplayMember]) == "")
                    .Select(r => r[col.ValueMember].ToString()).Distinct().ToList();
                if (ids.Count == 0)
                {
                    continue;
                }
                DataTable names = GetNames(col.CostCenterID, col.TypeID, string.Join(",", ids));
                if (names == null)
                {
                    continue;
                }
                // Every line with a matching key is written, including lines that already had
                // text.
                foreach (DataRow r in GridData.Rows)
                {
                    DataRow[] found = r[col.ValueMember] == DBNull.Value ? new DataRow[0] : names.Select("NodeID=" + Convert.ToInt64(r[col.ValueMember]));
                    if (found.Length > 0)
                    {
                        r[col.DisplayMember] = found[0][1].ToString();
                    }
                }
            }
        }

        /// <summary>NodeID and name of the nodes (comma separated ids) of a master, as MCommonController.SelectiveLinkData reads them; null when none.</summary>
        private static DataTable GetNames(int costCenterID, int typeID, string nodeIDs)
        {
            // Header lookups pass type 1, and grid columns pass their TypeID, which AddColumn sets
            // to 1. Null is returned unless the first table has NodeID and at least two columns.
            ArrayList param = new ArrayList();
            param.Add(costCenterID);
            param.Add(typeID);
            param.Add(nodeIDs);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            DataSet ds = new PACT.DBHandler.DBHandler().GetCostCenterListViewDataByIDs(SessionManager.CompanyIndex, param);
            if (ds == null || ds.Tables.Count == 0 || !ds.Tables[0].Columns.Contains("NodeID") || ds.Tables[0].Columns.Count < 2)
            {
                return null;
            }
            return ds.Tables[0];
        }

        /// <summary>The documents that can be linked to this one (DBHandler.GetLinkDetails).</summary>
        public DataSet GetLinkDetails(long linkDefID, string docDate, string dueDate)
        {
            // The current DocID is sent, which stays 0 until a document is loaded; the dates go as
            // the text given.
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(linkDefID);
            param.Add(docDate);
            param.Add(dueDate);
            param.Add(DocID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            return new PACT.DBHandler.DBHandler().GetLinkDetails(SessionManager.CompanyIndex, param);
        }

        /// <summary>The lines of the linked documents (DBHandler.GetLinkDocDetails).</summary>
        public DataSet GetLinkDocDetails(string docIDs, long linkDefID)
        {
            // docIDs is passed as given, between linkDefID and the current DocID, matching the
            // procedure's positional order.
            ArrayList param = new ArrayList();
            param.Add(CostCenterID);
            param.Add(linkDefID);
            param.Add(docIDs);
            param.Add(DocID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            return new PACT.DBHandler.DBHandler().GetLinkDocDetails(SessionManager.CompanyIndex, param);
        }

        /// <summary>Fills the list of pending documents from Link.VouchersList (one item per DocID).</summary>
        public void FillPendingList(bool clear)
        {
            // Without clear, new pending documents are appended. An item whose value is already
            // listed is not added again, so repeated calls give no duplicates.
            if (clear)
            {
                Link.DocumentList.Items.Clear();
            }
            if (Link.VouchersList == null)
            {
                return;
            }
            foreach (DataRowView row in Link.VouchersList)
            {
                // The id comes from DocID or else the first column, and the shown text from
                // VoucherNo or else the id. Items start unchecked.
                string value = row.DataView.Table.Columns.Contains("DocID") ? row["DocID"].ToString() : row[0].ToString();
                string name = row.DataView.Table.Columns.Contains("VoucherNo") ? row["VoucherNo"].ToString() : value;
                if (!Link.DocumentList.Items.Any(i => i.Value == value))
                {
                    Link.DocumentList.Items.Add(new CheckedListBoxItem(name, value, false));
                }
            }
        }
    }
}

namespace PACT.VIEWMODEL.Base
{
    /// <summary>The tab control of the extra fields.</summary>
    public class DocTabs
    {
        public DocTabs()
        {
            Pages = new List<DocTabPage>();
        }

        public List<DocTabPage> Pages { get; set; }
    }

    public class DocTabPage
    {
        public DocTabPage()
        {
            Fields = new ObservableCollection<object>();
        }

        public string Header { get; set; }
        public ObservableCollection<object> Fields { get; set; }
    }

    /// <summary>The "link document" part of a document screen: the link definitions and the pending documents.</summary>
    public class DocLinkData
    {
        /// <summary>
        /// Only the first table with a DocumentLinkDefID column gives link items, one per row,
        /// named by DocumentName when present. Build passes a non-null set.
        /// </summary>
        public DocLinkData(DataSet definition)
        {
            LinkCombo = new PactComboBoxData();
            DocumentList = new CheckedListBoxData();
            foreach (DataTable table in definition.Tables)
            {
                if (table.Columns.Contains("DocumentLinkDefID"))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        string name = table.Columns.Contains("DocumentName") ? row["DocumentName"].ToString() : row["DocumentLinkDefID"].ToString();
                        LinkCombo.Items.Add(new ComboBoxItems { Value = row["DocumentLinkDefID"].ToString(), Name = name });
                    }
                    break;
                }
            }
        }

        public PactComboBoxData LinkCombo { get; set; }
        public CheckedListBoxData DocumentList { get; set; }
        public DataView VouchersList { get; set; }
    }

    public class CheckedListBoxData
    {
        public CheckedListBoxData()
        {
            Items = new List<CheckedListBoxItem>();
        }

        public bool Visible { get; set; }
        public List<CheckedListBoxItem> Items { get; set; }
    }
}
