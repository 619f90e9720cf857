/*
 * Loads a report definition and its data for the web, turns them into columns, text rows and
 * filter lists, and passes them to the exports. The ReportViewModel constructor drives the load.
 * LoadReport reads the definition row and takes its name and filters from ReportDefnXML. It then
 * fetches the data with FilterXML and fills ReportColumns and Data, each cell already turned into
 * text by FormatValue using the session preferences. InitPrintOrExport and ExportPDF later pass
 * these, with lstGroupIndex and the session's company name, to a ReportExportBase subclass.
 * ReportExportBase holds the state the exports share, plus helpers for picking visible columns,
 * reading cells and naming files in the Attachments folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using PACT.COMMON;

namespace PACT.VIEWMODEL
{
    public enum eReportViewType
    {
        Form,
        FiltersPanel,
        Widget,
        Mobile,
        MobileReports,
        RepVwTypeESSApprovals
    }

    /// <summary>Look of a header, a data column or a cell (colours as #RRGGBB).</summary>
    public class ReportAppearance
    {
        /// <summary>
        /// Defaults are a white background, black text, Calibri at size 12 and visible; bold,
        /// italics and underline start false.
        /// </summary>
        public ReportAppearance()
        {
            BackColor = "#FFFFFF";
            ForeColor = "#000000";
            FontFamilyName = "Calibri";
            FontSize = 12;
            IsVisible = true;
        }

        public string BackColor { get; set; }
        public string ForeColor { get; set; }
        public string FontFamilyName { get; set; }
        public double FontSize { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalics { get; set; }
        public bool IsUnderline { get; set; }
        /// <summary>
        /// On a column's HeaderAppearance, false makes VisibleColumns leave the column out of every
        /// export.
        /// </summary>
        public bool IsVisible { get; set; }
        // string, int, float or date
        public string ColumnType { get; set; }
    }

    /// <summary>A report column; the web client sends the same shape back for exports (ReportController.ExportReport).</summary>
    public class ReportCOl
    {
        public ReportCOl()
        {
            // Headers default to a grey, bold look. Data cells get the plain ReportAppearance
            // defaults, and the column gets width 100 and header height 25.
            HeaderAppearance = new ReportAppearance { BackColor = "#D9D9D9", IsBold = true };
            DataAppearance = new ReportAppearance();
            width = 100;
            HeaderHeight = 25;
        }

        public string ColumnName { get; set; }
        public string HeaderText { get; set; }
        public double width { get; set; }
        public double HeaderHeight { get; set; }
        public ReportAppearance HeaderAppearance { get; set; }
        public ReportAppearance DataAppearance { get; set; }
    }

    public class ReportCell
    {
        public ReportCell()
        {
            Text = "";
            ColSpan = 1;
        }

        public string Text { get; set; }
        public int ColSpan { get; set; }
        // null: the column's look
        public ReportAppearance CellAppearance { get; set; }
    }

    public class ReportRow
    {
        public ReportRow()
        {
            // FillColumnsAndRows adds cells in column order, so a cell's index is its column's
            // index in ReportColumns, which CellText relies on.
            Cells = new List<ReportCell>();
        }

        public List<ReportCell> Cells { get; set; }
    }

    public class ReportFilterItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ReportFilterList
    {
        public ReportFilterList()
        {
            Items = new List<ReportFilterItem>();
        }

        public List<ReportFilterItem> Items { get; set; }
    }

    /// <summary>The filters panel: the dimension (tree) filters of the report definition.</summary>
    public class ReportFilterPanel
    {
        /// <summary>
        /// Stays null until LoadFilters finds tree filters in the definition.
        /// </summary>
        public ReportFilterList CostCenters { get; set; }
    }

    public class ReportCostCenterFilter
    {
        public string CostCenter { get; set; }
        public long CostCenterID { get; set; }
    }

    /// <summary>The filter dialog: the field filters of the report definition.</summary>
    public class ReportDialog
    {
        /// <summary>
        /// Set only when LoadFilters finds field filters and no tree filters.
        /// </summary>
        public List<ReportCostCenterFilter> CostCenterFilters { get; set; }
        public ReportFilterList CostCenters { get; set; }
    }

    /// <summary>Export options the web client sends as JSON (ReportController.ExportReport / EmailSMSReport).</summary>
    public class WebReportOptions
    {
        public WebReportOptions()
        {
            // Both collections start empty rather than null.
            lst = new List<int>();
            drTemplate = new Dictionary<string, string>();
        }

        // PDF, Excel, OpenXML, Email or SMS
        public string Type { get; set; }
        public long ReportID { get; set; }
        public long TemplateID { get; set; }
        public int LocationID { get; set; }
        // ROW, GROUP or GROUP2 starts a new page for each group
        public string PrintDataOnSeperatePageBy { get; set; }
        // indexes of the grouped columns
        public List<int> lst { get; set; }
        public Dictionary<string, string> drTemplate { get; set; }
        public ReportRow[] Rows { get; set; }
    }

    /// <summary>
    /// A report of ADM_RevenuReports run for the web: the definition comes from spRPT_GetReport
    /// (Type 0, ReportID, UserID, RoleID, LanguageID: ReportName, ReportDefnXML ...), the rows from spRPT_GetReportData
    /// (Type 0, ReportID, filter XML, RoleID, UserID, LanguageID). Each column of the first result set is a report
    /// column; values are formatted with the preferences DecimalsinAmount and "Date Format".
    /// </summary>
    public class ReportViewModel
    {
        public ReportViewModel()
        {
            // Every collection starts empty and both texts are "", so a view model made with this
            // constructor alone has no report loaded.
            ReportColumns = new ObservableCollection<ReportCOl>();
            Data = new List<ReportRow>();
            lstGroupIndex = new List<int>();
            Filter = new ReportFilterPanel();
            oReportDialog = new ReportDialog();
            DisplayName = "";
            DisplayMessage = "";
        }

        public ReportViewModel(long ReportID, eReportViewType ViewType, object Parent, object Filters, string FilterXML, object Options = null) : this()
        {
            this.ReportID = ReportID;
            this.FilterXML = FilterXML ?? "";
            // The whole load runs during construction, so ReportID and FilterXML are assigned
            // first; a null FilterXML is sent to the data procedure as "".
            LoadReport();
        }

        public long ReportID { get; set; }
        public string FilterXML { get; set; }
        public string DisplayName { get; set; }
        public string DisplayMessage { get; set; }
        /// <summary>
        /// The definition data set. ReportRowOf takes its first row, which gives the exports the
        /// report name.
        /// </summary>
        public DataSet Reportds { get; set; }
        /// <summary>
        /// The first table of the data result, or an empty table when nothing came back.
        /// </summary>
        public DataTable ReportData { get; set; }
        public ObservableCollection<ReportCOl> ReportColumns { get; set; }
        public List<ReportRow> Data { get; set; }
        /// <summary>
        /// Indexes of grouped columns; the PDF export uses only the first one to break pages.
        /// </summary>
        public List<int> lstGroupIndex { get; set; }
        public ReportFilterPanel Filter { get; set; }
        public ReportDialog oReportDialog { get; set; }
        public WebReportOptions WebReportOptionsObj { get; set; }
        public int PrintEachAccountIDForNotif { get; set; }

        private void LoadReport()
        {
            // Here UserID comes before RoleID, while the data call below sends RoleID first; the
            // order must match each procedure's parameters.
            ArrayList param = new ArrayList();
            param.Add(0);
            param.Add(ReportID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.LanguageID);
            Reportds = new PACT.DBHandler.DBHandler().GetReport(SessionManager.CompanyIndex, param);
            DataRow drReport = ReportRowOf(Reportds);
            if (drReport != null)
            {
                // The name is read only when the column exists. If it is missing or empty, the
                // fallback below names the report, e.g. "Report 42" for ReportID 42.
                DisplayName = drReport.Table.Columns.Contains("ReportName") ? drReport["ReportName"].ToString() : "";
                if (drReport.Table.Columns.Contains("ReportDefnXML"))
                {
                    LoadFilters(drReport["ReportDefnXML"].ToString());
                }
            }
            if (DisplayName == "")
            {
                DisplayName = "Report " + ReportID;
            }

            // The data call sends FilterXML third, then RoleID before UserID.
            param = new ArrayList();
            param.Add(0);
            param.Add(ReportID);
            param.Add(FilterXML);
            param.Add(SessionManager.RoleID);
            param.Add(SessionManager.UserID);
            param.Add(SessionManager.LanguageID);
            DataSet ds = new PACT.DBHandler.DBHandler().GetReportData(SessionManager.CompanyIndex, param);
            // With no result, a message is set and ReportColumns and Data stay empty.
            if (ds == null || ds.Tables.Count == 0)
            {
                DisplayMessage = "No data found.";
                ReportData = new DataTable();
                return;
            }
            ReportData = ds.Tables[0];
            // A table with an ErrorMessage column is treated as an error result. Its first row's
            // message is shown and no columns or rows are built.
            if (ReportData.Columns.Contains("ErrorMessage"))
            {
                DisplayMessage = ReportData.Rows.Count > 0 ? ReportData.Rows[0]["ErrorMessage"].ToString() : "";
                return;
            }
            FillColumnsAndRows(ReportData);
        }

        private static DataRow ReportRowOf(DataSet ds)
        {
            // Null when the data set is null, has no tables, or its first table has no rows;
            // callers check for null before reading columns.
            return ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;
        }

        /// <summary>Tree filters (dimensions) go to Filter.CostCenters; without them the field filters go to oReportDialog.</summary>
        private void LoadFilters(string ReportDefnXML)
        {
            // Empty or malformed XML leaves the filters as they were. Parse errors are caught, so
            // a bad definition does not stop the data load that follows.
            if (string.IsNullOrWhiteSpace(ReportDefnXML))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(ReportDefnXML);
            }
            catch (XmlException)
            {
                return;
            }
            // The paths are relative to the root element, so the root's name does not matter.
            XmlNodeList tree = doc.DocumentElement.SelectNodes("Filters/PreDataFetch/TreeFilter/FilterDef");
            if (tree.Count > 0)
            {
                Filter.CostCenters = new ReportFilterList();
                foreach (XmlNode node in tree)
                {
                    Filter.CostCenters.Items.Add(new ReportFilterItem { Name = NodeText(node, "CCName"), Value = NodeText(node, "CCID") });
                }
                // Returning here means field filters are read only when the definition has no tree
                // filters.
                return;
            }
            XmlNodeList fields = doc.DocumentElement.SelectNodes("Filters/PreDataFetch/FieldFilter/FilterDef");
            if (fields.Count > 0)
            {
                oReportDialog.CostCenterFilters = new List<ReportCostCenterFilter>();
                foreach (XmlNode node in fields)
                {
                    long ccid;
                    // A missing or non-numeric CCID leaves ccid at 0.
                    long.TryParse(NodeText(node, "CCID"), out ccid);
                    string caption = NodeText(node, "Caption");
                    // A non-empty Caption is used before CCName.
                    oReportDialog.CostCenterFilters.Add(new ReportCostCenterFilter { CostCenter = caption != "" ? caption : NodeText(node, "CCName"), CostCenterID = ccid });
                }
            }
        }

        private static string NodeText(XmlNode node, string name)
        {
            XmlNode child = node.SelectSingleNode(name);
            // A missing child gives "", so callers never get null.
            return child == null ? "" : child.InnerText;
        }

        private void FillColumnsAndRows(DataTable dt)
        {
            // Clearing first lets the method rebuild from a new table without keeping old columns
            // or rows.
            ReportColumns.Clear();
            Data.Clear();
            foreach (DataColumn dc in dt.Columns)
            {
                // The header is the DataColumn caption, which ADO.NET returns as the column name
                // unless a caption was set.
                ReportCOl col = new ReportCOl { ColumnName = dc.ColumnName, HeaderText = dc.Caption };
                col.DataAppearance.ColumnType = ColumnTypeOf(dc.DataType);
                ReportColumns.Add(col);
            }
            foreach (DataRow dr in dt.Rows)
            {
                ReportRow row = new ReportRow();
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // Cell i belongs to ReportColumns[i], whose type, chosen above, decides how
                    // the value is formatted.
                    row.Cells.Add(new ReportCell { Text = FormatValue(dr[i], ReportColumns[i].DataAppearance.ColumnType) });
                }
                Data.Add(row);
            }
        }

        public static string ColumnTypeOf(Type type)
        {
            // Any type not listed, such as string, bool or Guid, falls through to "string" and is
            // written as plain text.
            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
                return "int";
            if (type == typeof(double) || type == typeof(decimal) || type == typeof(float))
                return "float";
            if (type == typeof(DateTime))
                return "date";
            return "string";
        }

        /// <summary>Floats with DecimalsinAmount decimals (2 when unset), dates with the "Date Format" preference (dd/MMM/yyyy when unset).</summary>
        public static string FormatValue(object value, string ColumnType)
        {
            if (value == null || value == DBNull.Value)
                return "";
            if (ColumnType == "float")
            {
                // decimals stays 2 when the preference is missing. A present but non-integer value
                // makes int.TryParse set it to 0, and Math.Max turns negatives into 0. With 3
                // decimals, 1234.5 gives "1,234.500": the invariant culture groups with commas and
                // uses a dot for decimals.
                int decimals = 2;
                string pref;
                if (SessionManager.Preferences.TryGetValue("DecimalsinAmount", out pref))
                    int.TryParse(pref, out decimals);
                return Convert.ToDouble(value).ToString("N" + Math.Max(0, decimals), CultureInfo.InvariantCulture);
            }
            if (ColumnType == "date")
            {
                string format;
                if (!SessionManager.Preferences.TryGetValue("Date Format", out format) || string.IsNullOrWhiteSpace(format))
                    format = "dd/MMM/yyyy";
                // Formatting with the invariant culture gives the English month abbreviations for
                // MMM, whatever the server culture.
                return Convert.ToDateTime(value).ToString(format, CultureInfo.InvariantCulture);
            }
            // Other types use invariant conversion, so int columns get no group separators.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Hands the report's name, columns and rows to an export that was built without them.</summary>
        public void InitPrintOrExport(ReportExportBase export)
        {
            DataRow drReport = ReportRowOf(Reportds);
            // Only empty fields of the export are filled, so values the caller set win. The name
            // comes from the definition row when present, else from DisplayName.
            if (string.IsNullOrEmpty(export.ReportName))
            {
                export.ReportName = drReport != null && drReport.Table.Columns.Contains("ReportName") ? drReport["ReportName"].ToString() : DisplayName;
            }
            if (export.Columns == null || export.Columns.Count == 0)
            {
                export.Columns = ReportColumns;
            }
            if (export.Rows == null || export.Rows.Length == 0)
            {
                export.Rows = Data.ToArray();
            }
            if (export.lstGroupIndex == null || export.lstGroupIndex.Count == 0)
            {
                export.lstGroupIndex = lstGroupIndex;
            }
            // The company name is always overwritten with the session's.
            export.CompanyName = SessionManager.CompanyName;
        }

        /// <summary>Writes the report as PDF into the Attachments folder; returns (and gives in FileName) the file's path.</summary>
        public string ExportPDF(bool IsPrint, object Options, out string FileName)
        {
            // The constructor already gets the columns, rows and groups. InitPrintOrExport then
            // adds the company name and, when the definition row gives no name, uses DisplayName
            // as the report name.
            ReportExport_PDF pdf = new ReportExport_PDF(ReportRowOf(Reportds), ReportColumns, Data.ToArray(), lstGroupIndex);
            InitPrintOrExport(pdf);
            // Begin returns "" on failure, and its message goes to DisplayMessage. On success
            // DisplayMessage becomes "", because ErrorMessage starts empty and so replaces any
            // earlier message.
            FileName = pdf.Begin();
            DisplayMessage = pdf.ErrorMessage;
            return FileName;
        }
    }

    /// <summary>
    /// Helper of the Excel exports: "Excel" (ReportExportToExcel, SpreadsheetML .xls), "OpenXML" (ReportExport_Excel2, CSV) and
    /// ReportExport_PDF. Files land in the web application's Attachments folder.
    /// </summary>
    public abstract class ReportExportBase
    {
        protected ReportExportBase(DataRow drReport, ObservableCollection<ReportCOl> Columns, ReportRow[] Rows)
        {
            // Null columns or rows become empty collections, so the exports can loop over them
            // without null checks.
            this.Columns = Columns ?? new ObservableCollection<ReportCOl>();
            this.Rows = Rows ?? new ReportRow[0];
            lstGroupIndex = new List<int>();
            ErrorMessage = "";
            ExportFileName = "";
            // ReportName stays null when the row or its column is missing; NewFilePath and the
            // exports then use their own defaults.
            if (drReport != null && drReport.Table.Columns.Contains("ReportName"))
            {
                ReportName = drReport["ReportName"].ToString();
            }
        }

        public string ReportName { get; set; }
        public string CompanyName { get; set; }
        public ObservableCollection<ReportCOl> Columns { get; set; }
        public ReportRow[] Rows { get; set; }
        public List<int> lstGroupIndex { get; set; }
        public string ErrorMessage { get; set; }
        // the file name (without folder) of the last export
        public string ExportFileName { get; set; }

        public static string ExportFolder()
        {
            // Outside a web request the folder is Attachments under the application's base
            // directory. CreateDirectory does nothing when the folder exists, so calling this
            // every time is harmless.
            string folder = System.Web.HttpContext.Current != null
                ? System.Web.HttpContext.Current.Server.MapPath("~/Attachments/")
                : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments");
            System.IO.Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A new path in the Attachments folder: report name (letters and digits) + time stamp + extension.</summary>
        protected string NewFilePath(string extension)
        {
            // Only letters and digits of the name are kept: "Sales Q1 - North" becomes
            // "SalesQ1North", and the file becomes SalesQ1North_ plus a stamp down to milliseconds
            // plus the extension. A name with no letters or digits falls back to "Report".
            string name = new string((string.IsNullOrWhiteSpace(ReportName) ? "Report" : ReportName).Where(char.IsLetterOrDigit).ToArray());
            ExportFileName = (name == "" ? "Report" : name) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + extension;
            return System.IO.Path.Combine(ExportFolder(), ExportFileName);
        }

        protected List<int> VisibleColumns()
        {
            List<int> visible = new List<int>();
            for (int i = 0; i < Columns.Count; i++)
            {
                // A null column is skipped, and a column without a HeaderAppearance counts as
                // visible. The list holds positions in Columns, so they line up with each row's
                // cells.
                if (Columns[i] != null && (Columns[i].HeaderAppearance == null || Columns[i].HeaderAppearance.IsVisible))
                    visible.Add(i);
            }
            return visible;
        }

        protected static string CellText(ReportRow row, int index)
        {
            // A null row, null cell list, missing index, null cell or null text all give "", so
            // short rows print blanks.
            return row != null && row.Cells != null && index < row.Cells.Count && row.Cells[index] != null ? row.Cells[index].Text ?? "" : "";
        }
    }
}

// The report screens' own namespaces, which the controllers import (using PACT.VIEWMODEL.Reports / .Report); the types
// the controllers call are in PACT.VIEWMODEL.
namespace PACT.VIEWMODEL.Reports
{
}

namespace PACT.VIEWMODEL.Report
{
}
