/*
 * Builds the view models behind a dashboard. DBViewViewModel fetches the dashboard's item rows for
 * the current session user, role and language, and makes one DashboardItem per row. Report items
 * (TypeID 1) and chart items (TypeID 2) run their report at once, and chart items wrap the
 * report's data in a DashboardChart, which takes the numeric columns as series and gives each one
 * a palette colour. WidgetViewModel reads a widget's XML into header and sub field display
 * settings. Its values stay empty until Refresh runs the report, aggregates the columns through
 * Aggregate and formats the results with Format.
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
    /// <summary>
    /// Holds the chart type name; DashboardChart sets it to "Column" when no type is given.
    /// </summary>
    public class DashboardChartType
    {
        public string SelectedValue { get; set; }
    }

    /// <summary>A chart of a dashboard: the report's rows, the first column the category, each numeric column a series.</summary>
    public class DashboardChart
    {
        /// <summary>
        /// Series colours in order; with more than eight numeric columns the colours repeat, e.g.
        /// the ninth series takes index 8 % 8 = 0, the first colour.
        /// </summary>
        private static readonly string[] Palette = { "#0077B9", "#F28E2B", "#59A14F", "#E15759", "#76B7B2", "#EDC948", "#B07AA1", "#FF9DA7" };

        public DashboardChart(string ChartName, DataTable ChartData, string ChartType)
        {
            this.ChartName = ChartName;
            // A null table becomes an empty one, so the column scan below sees no columns instead
            // of throwing.
            this.ChartData = ChartData ?? new DataTable();
            ChartTypes = new DashboardChartType { SelectedValue = string.IsNullOrEmpty(ChartType) ? "Column" : ChartType };
            // Series are the columns that ColumnTypeOf classifies as "float" or "int", kept in
            // column order; all other columns, such as a text category column, are left out.
            NumericFields = this.ChartData.Columns.Cast<DataColumn>().Where(c => ReportViewModel.ColumnTypeOf(c.DataType) == "float" || ReportViewModel.ColumnTypeOf(c.DataType) == "int")
                .Select(c => c.ColumnName).ToArray();
            // Colour i belongs to NumericFields[i]; with no numeric columns this stays null rather
            // than an empty array.
            NumSeriesColor = NumericFields.Length == 0 ? null : NumericFields.Select((f, i) => Palette[i % Palette.Length]).ToArray();
        }

        public string ChartName { get; set; }
        public DataTable ChartData { get; set; }
        public DashboardChartType ChartTypes { get; set; }
        public string[] NumericFields { get; set; }
        public string[] NumSeriesColor { get; set; }
    }

    /// <summary>One item of a dashboard (a row of DBViewViewModel.ds.Tables[0]); TypeID 1 report, 2 chart, 6 widget.</summary>
    public class DashboardItem
    {
        public int TypeID { get; set; }
        public int ReportID { get; set; }
        public string Name { get; set; }
        public ReportViewModel Report { get; set; }
        public DashboardChart Chart { get; set; }
    }

    /// <summary>
    /// A dashboard of the ribbon (FeatureActionID): spRPT_GetDashBoard (FeatureActionID, UserID, RoleID, LanguageID) gives
    /// one row an item (TypeID, ReportID, ReportName, WidgetXML, ChartType); DBList[i] belongs to ds.Tables[0].Rows[i].
    /// </summary>
    public class DBViewViewModel
    {
        /// <summary>
        /// Each report or chart row builds its own ReportViewModel here, so building the dashboard
        /// runs one report per such row.
        /// </summary>
        public DBViewViewModel(int FeatureActionID)
        {
            DBList = new List<DashboardItem>();
            ArrayList param = new ArrayList { FeatureActionID, SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID };
            ds = VoucherPrinterBaseClass.WithTable(new PACT.DBHandler.DBHandler().GetDashBoard(SessionManager.CompanyIndex, param));
            // Tables[0] is indexed without a count check, so a result with no tables throws here.
            DataTable dt = ds.Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                // A missing column or DBNull gives 0 for TypeID and ReportID; ReportName goes
                // through ToString, so DBNull yields "" as well.
                DashboardItem item = new DashboardItem
                {
                    TypeID = dt.Columns.Contains("TypeID") && dr["TypeID"] != DBNull.Value ? Convert.ToInt32(dr["TypeID"]) : 0,
                    ReportID = dt.Columns.Contains("ReportID") && dr["ReportID"] != DBNull.Value ? Convert.ToInt32(dr["ReportID"]) : 0,
                    Name = dt.Columns.Contains("ReportName") ? dr["ReportName"].ToString() : ""
                };
                if (item.TypeID == 1)
                {
                    item.Report = new ReportViewModel(item.ReportID, eReportViewType.Widget, null, null, "");
                }
                else if (item.TypeID == 2)
                {
                    ReportViewModel report = new ReportViewModel(item.ReportID, eReportViewType.Widget, null, null, "");
                    // Title is the row's ReportName, else the report's DisplayName; a missing or
                    // null ChartType column passes "", which DashboardChart turns into "Column".
                    item.Chart = new DashboardChart(item.Name != "" ? item.Name : report.DisplayName, report.ReportData,
                        dt.Columns.Contains("ChartType") ? dr["ChartType"].ToString() : "");
                }
                // Rows of any other TypeID, including 0, are still added with Report and Chart
                // left null, which keeps DBList aligned with the table rows.
                DBList.Add(item);
            }
        }

        public DataSet ds { get; set; }
        public List<DashboardItem> DBList { get; set; }
    }

    public class WidgetText
    {
        public WidgetText()
        {
            Text = "";
            Align = "Center";
            FontFamily = "Calibri";
            FontSize = 12;
            ForeColor = "#000000";
        }

        public string Text { get; set; }
        public string Align { get; set; }
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public string ForeColor { get; set; }
    }

    public class WidgetHeader
    {
        public WidgetHeader()
        {
            Label = "";
            Value = "";
            FontFamily = "Calibri";
            FontSize = 14;
            ForeColor = "#000000";
            Visible = true;
        }

        public string Label { get; set; }
        public string Value { get; set; }
        public string Field { get; set; }
        public string Aggregate { get; set; }
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public string ForeColor { get; set; }
        public bool Visible { get; set; }
    }

    public class WidgetSubField
    {
        public WidgetSubField()
        {
            FontFamily = "Calibri";
            FontSize = 12;
            ForeColor = "#000000";
            Visible = true;
            // Label, separator, value and percent texts each start with their own defaults;
            // WidgetViewModel then copies the sub field's font settings into all four.
            txtLbl = new WidgetText();
            txtSep = new WidgetText();
            txtValue = new WidgetText();
            txtPercent = new WidgetText();
        }

        public string Field { get; set; }
        public string Aggregate { get; set; }
        public bool ShowPercent { get; set; }
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public string ForeColor { get; set; }
        public bool Visible { get; set; }
        public WidgetText txtLbl { get; set; }
        public WidgetText txtSep { get; set; }
        public WidgetText txtValue { get; set; }
        public WidgetText txtPercent { get; set; }
    }

    /// <summary>
    /// A figure widget over a report. WidgetXML:
    /// &lt;Widget BackgroundColor=".."&gt;&lt;Header Label=".." Field=".." Aggregate="SUM|COUNT|AVG|MIN|MAX|FIRST" FontFamily FontSize ForeColor Visible/&gt;
    /// &lt;SubField Label=".." Separator=":" Field=".." Aggregate=".." ShowPercent="True" Align FontFamily FontSize ForeColor Visible/&gt;...&lt;/Widget&gt;.
    /// Refresh runs the report and puts each aggregate in Header.Value / txtValue.Text; txtPercent.Text is the sub field's share of the header value.
    /// Without a Field the header value is the number of rows.
    /// </summary>
    public class WidgetViewModel
    {
        /// <summary>
        /// Kept for Refresh, which builds a new ReportViewModel from it on every call.
        /// </summary>
        private int ReportID;

        /// <summary>
        /// Defaults are set first and the XML only overlays them. Empty or malformed XML returns
        /// early with a white background, a header labelled with the item's name ("" for a null
        /// item) and no sub fields.
        /// </summary>
        public WidgetViewModel(DashboardItem Item, int ReportID, string WidgetXML)
        {
            this.ReportID = ReportID;
            BackgroundColor = "#FFFFFF";
            Header = new WidgetHeader { Label = Item != null ? Item.Name ?? "" : "" };
            SubFields = new List<WidgetSubField>();
            if (string.IsNullOrWhiteSpace(WidgetXML))
                return;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(WidgetXML);
            }
            catch (XmlException)
            {
                return;
            }
            XmlElement root = doc.DocumentElement;
            BackgroundColor = Attr(root, "BackgroundColor", BackgroundColor);
            // Only a direct child named Header is read. Without one, Header.Field stays null, and
            // Refresh then shows the row count.
            XmlElement header = root.SelectSingleNode("Header") as XmlElement;
            if (header != null)
            {
                Header.Label = Attr(header, "Label", Header.Label);
                Header.Field = Attr(header, "Field", "");
                Header.Aggregate = Attr(header, "Aggregate", "SUM");
                Header.FontFamily = Attr(header, "FontFamily", Header.FontFamily);
                // FontSize is parsed with the invariant culture: "12.5" gives 12.5, while "12,5"
                // or a missing attribute keeps the default 14.
                Header.FontSize = Number(Attr(header, "FontSize", ""), Header.FontSize);
                Header.ForeColor = Attr(header, "ForeColor", Header.ForeColor);
                // Visible turns false only for "false" in any letter case; any other value, "0"
                // included, leaves it visible.
                Header.Visible = Attr(header, "Visible", "True").ToUpper() != "FALSE";
            }
            foreach (XmlElement node in root.SelectNodes("SubField"))
            {
                WidgetSubField sub = new WidgetSubField();
                sub.Field = Attr(node, "Field", "");
                sub.Aggregate = Attr(node, "Aggregate", "SUM");
                // The opposite default: ShowPercent is on only for "true" in any letter case.
                sub.ShowPercent = Attr(node, "ShowPercent", "False").ToUpper() == "TRUE";
                sub.FontFamily = Attr(node, "FontFamily", sub.FontFamily);
                sub.FontSize = Number(Attr(node, "FontSize", ""), sub.FontSize);
                sub.ForeColor = Attr(node, "ForeColor", sub.ForeColor);
                sub.Visible = Attr(node, "Visible", "True").ToUpper() != "FALSE";
                // One Align attribute is applied to all four texts, and each takes the sub field's
                // font, size and colour, so the texts can't be styled apart from each other.
                foreach (WidgetText text in new[] { sub.txtLbl, sub.txtSep, sub.txtValue, sub.txtPercent })
                {
                    text.Align = Attr(node, "Align", text.Align);
                    text.FontFamily = sub.FontFamily;
                    text.FontSize = sub.FontSize;
                    text.ForeColor = sub.ForeColor;
                }
                sub.txtLbl.Text = Attr(node, "Label", "");
                // Separator defaults to ":" only when the attribute is absent; value and percent
                // texts stay empty until Refresh.
                sub.txtSep.Text = Attr(node, "Separator", ":");
                SubFields.Add(sub);
            }
        }

        public string BackgroundColor { get; set; }
        public WidgetHeader Header { get; set; }
        public List<WidgetSubField> SubFields { get; set; }

        /// <summary>
        /// Reruns the report on each call. With no header Field, the total is the row count. Each
        /// sub field's percent is value * 100 / total in N2, e.g. 25 of 200 gives "12.50%". It is
        /// left blank when ShowPercent is off, either value is null or the total is 0.
        /// </summary>
        public void Refresh()
        {
            ReportViewModel report = new ReportViewModel(ReportID, eReportViewType.Widget, null, null, "");
            // With no report data the table is empty: the header shows 0 rows, and any aggregate
            // over a named column returns null, so its text is blank.
            DataTable dt = report.ReportData ?? new DataTable();
            // Filled only while the label is still ""; after the first call it keeps the
            // DisplayName.
            if (Header.Label == "")
                Header.Label = report.DisplayName;
            double? total = string.IsNullOrEmpty(Header.Field) ? dt.Rows.Count : Aggregate(dt, Header.Field, Header.Aggregate);
            Header.Value = Format(total);
            foreach (WidgetSubField sub in SubFields)
            {
                double? value = Aggregate(dt, sub.Field, sub.Aggregate);
                sub.txtValue.Text = Format(value);
                sub.txtPercent.Text = sub.ShowPercent && value.HasValue && total.HasValue && total.Value != 0
                    ? (value.Value * 100 / total.Value).ToString("N2", CultureInfo.InvariantCulture) + "%" : "";
            }
        }

        /// <summary>SUM, COUNT, AVG, MIN, MAX or FIRST of a column's numbers; null when the column is missing.</summary>
        public static double? Aggregate(DataTable dt, string Field, string Kind)
        {
            // A missing column gives null, which Format turns into "" rather than 0.
            if (string.IsNullOrEmpty(Field) || !dt.Columns.Contains(Field))
                return null;
            List<double> values = new List<double>();
            foreach (DataRow dr in dt.Rows)
            {
                double d;
                // Each cell goes through an invariant string and is parsed back; DBNull and
                // non-numeric cells are skipped, e.g. cells 10, "abc" and null give values [10].
                if (dr[Field] != DBNull.Value && double.TryParse(Convert.ToString(dr[Field], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    values.Add(d);
            }
            // Matching ignores letter case; a null or unknown kind falls to SUM, and the sum of no
            // values is 0.
            switch ((Kind ?? "SUM").ToUpperInvariant())
            {
                // COUNT counts every row, including those skipped above, e.g. 3 rows with one null
                // cell count 3.
                case "COUNT": return dt.Rows.Count;
                // An empty list gives 0, because Average, Min and Max throw on an empty sequence.
                case "AVG": return values.Count == 0 ? 0 : values.Average();
                case "MIN": return values.Count == 0 ? 0 : values.Min();
                case "MAX": return values.Count == 0 ? 0 : values.Max();
                // FIRST is the first parsable value, which may come from a later row than the
                // first.
                case "FIRST": return values.Count == 0 ? 0 : values[0];
                default: return values.Sum();
            }
        }

        /// <summary>
        /// Whole numbers use N0 with invariant grouping, e.g. 1234 gives "1,234"; fractions go to
        /// ReportViewModel.FormatValue as "float".
        /// </summary>
        private static string Format(double? value)
        {
            if (!value.HasValue)
                return "";
            return value.Value == Math.Floor(value.Value) ? value.Value.ToString("N0", CultureInfo.InvariantCulture)
                : ReportViewModel.FormatValue(value.Value, "float");
        }

        /// <summary>
        /// An attribute that is present but empty returns "", not the fallback. Aggregate="" then
        /// falls to SUM, and Label="" lets Refresh use the DisplayName.
        /// </summary>
        private static string Attr(XmlElement node, string name, string fallback)
        {
            return node.HasAttribute(name) ? node.GetAttribute(name) : fallback;
        }

        private static double Number(string text, double fallback)
        {
            double d;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : fallback;
        }
    }
}
