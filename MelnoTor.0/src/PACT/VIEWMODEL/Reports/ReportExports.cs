/*
 * Turns a report's visible columns and text rows into a file in the Attachments folder: a
 * paginated PDF of fixed-width text lines, a SpreadsheetML workbook, or a CSV. All three classes
 * get their columns, rows and report name from ReportExportBase. Each uses its VisibleColumns to
 * skip hidden columns, CellText to read a cell without null checks, and NewFilePath to name the
 * output, which also sets ExportFileName. The PDF export builds a title block and groups of lines,
 * then hands the pages to ReportPdfWriter. The two spreadsheet exports build the whole file text
 * in a StringBuilder and write it at once. The PDF export catches failures into ErrorMessage,
 * while the other two let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using PACT.COMMON;

namespace PACT.VIEWMODEL
{
    /// <summary>
    /// The report as a PDF of text pages (Courier, landscape when the lines are wide). With PrintAccountOnSeperatePage
    /// each change of the first grouped column (lstGroupIndex) starts a new page.
    /// </summary>
    public class ReportExport_PDF : ReportExportBase
    {
        /// <summary>
        /// Upper bound on a column's width in characters; FormatLine cuts longer header or cell
        /// text to this many characters.
        /// </summary>
        private const int MaxColumnChars = 30;

        public ReportExport_PDF(DataRow drReport, ObservableCollection<ReportCOl> Columns, ReportRow[] Rows, List<int> lstGroupIndex)
            : base(drReport, Columns, Rows)
        {
            // A null argument leaves in place the empty list the base constructor created.
            if (lstGroupIndex != null)
                this.lstGroupIndex = lstGroupIndex;
        }

        /// <summary>
        /// Read only by Begin, so it must be set before Begin is called.
        /// </summary>
        public bool PrintAccountOnSeperatePage { get; set; }

        /// <summary>Writes the file; returns its path ("" with ErrorMessage set when it fails).</summary>
        public string Begin()
        {
            try
            {
                List<int> visible = VisibleColumns();
                // Each column is as wide as its longest header or cell text, capped at
                // MaxColumnChars. A header "Amount" (6) with cells of up to 12 characters gives
                // 12; a 45-character description gives 30. DefaultIfEmpty keeps Max from throwing
                // when there are no rows.
                int[] widths = visible.Select(i => Math.Min(MaxColumnChars, Math.Max((Columns[i].HeaderText ?? "").Length,
                    Rows.Select(r => CellText(r, i).Length).DefaultIfEmpty(0).Max()))).ToArray();
                string header = FormatLine(visible.Select(i => Columns[i].HeaderText ?? "").ToList(), widths);
                // The header line already holds every column at its width plus two-space gaps. If
                // it is wider than ReportPdfWriter.PortraitChars, every page is landscape.
                bool landscape = header.Length > ReportPdfWriter.PortraitChars;
                // -1 means no page breaks by group. Only the first entry of lstGroupIndex is used,
                // and only when PrintAccountOnSeperatePage is set.
                int groupColumn = PrintAccountOnSeperatePage && lstGroupIndex != null && lstGroupIndex.Count > 0 ? lstGroupIndex[0] : -1;

                List<List<string>> blocks = new List<List<string>>();
                List<string> block = new List<string>();
                string lastGroup = null;
                foreach (ReportRow row in Rows)
                {
                    string group = groupColumn >= 0 ? CellText(row, groupColumn) : null;
                    // lastGroup is null only before the first row, so the first row never closes a
                    // block, and the Count check keeps empty blocks out. Group texts A, A, B give
                    // the blocks [A, A] and [B].
                    if (groupColumn >= 0 && lastGroup != null && group != lastGroup && block.Count > 0)
                    {
                        blocks.Add(block);
                        block = new List<string>();
                    }
                    lastGroup = group;
                    block.Add(FormatLine(visible.Select(i => CellText(row, i)).ToList(), widths));
                }
                // The last block is always added, so with no rows the list holds one empty block.
                blocks.Add(block);

                // These title lines go to Paginate with each block: the company name when set, the
                // report name, a blank line, the header, and a dash rule as long as the header.
                List<string> title = new List<string>();
                if (!string.IsNullOrEmpty(CompanyName))
                    title.Add(CompanyName);
                title.Add(ReportName ?? "");
                title.Add("");
                title.Add(header);
                title.Add(new string('-', header.Length));

                // The lines left for data are the page's line count minus the title lines. Five
                // title lines with a company name leave one line fewer per page than four without
                // it.
                int perPage = (landscape ? ReportPdfWriter.LandscapeLines : ReportPdfWriter.PortraitLines) - title.Count;
                // Each block is paginated on its own, so no page mixes lines from two groups.
                List<List<string>> pages = blocks.SelectMany(lines => VoucherPrinterBaseClass.Paginate(title, lines, perPage)).ToList();

                string path = NewFilePath(".pdf");
                ReportPdfWriter.Write(path, pages, landscape);
                return path;
            }
            catch (Exception ex)
            {
                // Failure is reported by an empty path plus ErrorMessage;
                // ReportViewModel.ExportPDF copies this message into DisplayMessage.
                ErrorMessage = ex.Message;
                return "";
            }
        }

        private static string FormatLine(List<string> values, int[] widths)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Count; i++)
            {
                // Line breaks inside a value become spaces, so one row stays one text line.
                string value = values[i].Replace("\r", " ").Replace("\n", " ");
                if (value.Length > widths[i])
                    value = value.Substring(0, widths[i]);
                sb.Append(value.PadRight(widths[i])).Append("  ");
            }
            // Each value is padded to its width and followed by two spaces; TrimEnd drops the
            // padding and gap after the last column. Widths [3, 5] with values "ab" and "x" give
            // "ab   x".
            return sb.ToString().TrimEnd();
        }
    }

    /// <summary>"Excel": the report as a SpreadsheetML 2003 workbook (.xls) with a bold header row.</summary>
    public class ReportExportToExcel : ReportExportBase
    {
        public ReportExportToExcel(DataRow drReport, ObservableCollection<ReportCOl> Columns, ReportRow[] Rows)
            : base(drReport, Columns, Rows)
        {
        }

        /// <summary>Writes the file; returns its path.</summary>
        public string Export()
        {
            List<int> visible = VisibleColumns();
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\"?>\r\n<?mso-application progid=\"Excel.Sheet\"?>\r\n");
            sb.Append("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\r\n");
            sb.Append("<Styles><Style ss:ID=\"h\"><Font ss:Bold=\"1\"/></Style></Styles>\r\n");
            // The sheet name keeps only letters, digits and spaces, at most 31 of them; when
            // nothing is left, "Report" is used.
            string sheet = new string((ReportName ?? "Report").Where(c => char.IsLetterOrDigit(c) || c == ' ').Take(31).ToArray());
            sb.Append("<Worksheet ss:Name=\"").Append(SecurityElement.Escape(sheet == "" ? "Report" : sheet)).Append("\"><Table>\r\n<Row>");
            foreach (int i in visible)
            {
                // Headers are always string cells in the bold style "h" defined above.
                sb.Append("<Cell ss:StyleID=\"h\"><Data ss:Type=\"String\">").Append(SecurityElement.Escape(Columns[i].HeaderText ?? "")).Append("</Data></Cell>");
            }
            sb.Append("</Row>\r\n");
            foreach (ReportRow row in Rows)
            {
                sb.Append("<Row>");
                foreach (int i in visible)
                {
                    string text = CellText(row, i);
                    string type = Columns[i].DataAppearance != null ? Columns[i].DataAppearance.ColumnType : null;
                    double number;
                    // Only int and float columns become Number cells, and only when the text
                    // parses in the invariant culture once commas are removed: "1,234.50" is
                    // written as 1234.5. Empty or non-numeric text falls back to a String cell.
                    if ((type == "float" || type == "int") && double.TryParse(text.Replace(",", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        sb.Append("<Cell><Data ss:Type=\"Number\">").Append(number.ToString("R", CultureInfo.InvariantCulture)).Append("</Data></Cell>");
                    else
                        sb.Append("<Cell><Data ss:Type=\"String\">").Append(SecurityElement.Escape(text)).Append("</Data></Cell>");
                }
                sb.Append("</Row>\r\n");
            }
            sb.Append("</Table></Worksheet>\r\n</Workbook>\r\n");
            string path = NewFilePath(".xls");
            // UTF-8 without a BOM matches the XML declaration, which names no encoding and so
            // means UTF-8.
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
            return path;
        }
    }

    /// <summary>"OpenXML": the report as CSV (UTF-8 with BOM, so that Excel reads the characters right).</summary>
    public class ReportExport_Excel2 : ReportExportBase
    {
        public ReportExport_Excel2(DataRow drReport, ObservableCollection<ReportCOl> Columns, ReportRow[] Rows)
            : base(drReport, Columns, Rows)
        {
        }

        /// <summary>Writes the file; returns its path.</summary>
        public string Export()
        {
            List<int> visible = VisibleColumns();
            StringBuilder sb = new StringBuilder();
            // The header line comes first, then one line per row, with fields joined by commas and
            // each line ended by CRLF.
            sb.Append(string.Join(",", visible.Select(i => Csv(Columns[i].HeaderText)))).Append("\r\n");
            foreach (ReportRow row in Rows)
            {
                sb.Append(string.Join(",", visible.Select(i => Csv(CellText(row, i))))).Append("\r\n");
            }
            string path = NewFilePath(".csv");
            // UTF8Encoding(true) puts a byte order mark at the start of the file.
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
            return path;
        }

        private static string Csv(string value)
        {
            value = value ?? "";
            // Only fields holding a comma, quote or line break are quoted, with inner quotes
            // doubled. 1,5 becomes "1,5"; She said "hi" becomes "She said ""hi"""; plain text is
            // written as it is.
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}
