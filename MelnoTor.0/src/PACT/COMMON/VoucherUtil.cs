/*
 * Turns a document's detail rows, or one master record, into a file under the Attachments folder.
 * Each export returns "" or the error text, along with the file path and an attachment entry.
 * ExportPDF and ExportExcel both hand off to ExportVoucher, which queries INV_DocDetails or
 * ACC_DocDetails joined to account and product names, then writes either a quoted CSV or text
 * lines. WritePdf wraps and pages those lines for ReportPdfWriter. ExportPDF_Masters reads the
 * feature's table from ADM_Features and lists the record's non-empty columns. Numbers and dates go
 * through FormatValue, which follows the session Preferences and falls back to defaults.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;

namespace PACT.COMMON
{
    /// <summary>
    /// Exports a document or a master record to a file under ~/Attachments/ (or a folder in it): PDF (a plain
    /// table of the data) or Excel (CSV). The file name handed back uses '\' separators, since the
    /// callers split it on '\' to send "folder/file" to the client.
    /// </summary>
    public static class VoucherUtil
    {
        // A file produced by an export, for mailing or download.
        public class AttachmentClass
        {
            /// <summary>
            /// FileName is the bare file name; FilePath is the full path on disk.
            /// </summary>
            public string FileName { get; set; }
            public string FilePath { get; set; }
        }

        /// <summary>
        /// Sets the column order of the exported table. A name absent from the query result is
        /// dropped, so ProductName only appears for inventory documents.
        /// </summary>
        private static readonly string[] VoucherColumns = { "DocSeqNo", "ProductName", "DebitAccountName", "CreditAccountName", "Quantity", "Rate", "Gross", "Amount" };

        /// <summary>
        /// Writes the document (CostCenterID, DocID) as a PDF; returns "" or the error message.
        /// fileName gets the file, subject the voucher number. exportFolder, when given, is the folder
        /// under Attachments (default: Attachments itself, where the mobile downloads answer "Attachments/file").
        /// </summary>
        public static string ExportPDF(int CompanyIndex, long CostCenterID, bool IsInventoryVoucher, long DocID, string OtherDocNos, bool ClubOtherDocs,
            DataRow PrintLayout, bool IsPreview, Dictionary<string, object> Values, out string fileName, out string subject, out List<AttachmentClass> attachments,
            int LayoutID = -1, string exportFolder = "")
        {
            // Passes toExcel false. The PDF goes to exportFolder, or straight into Attachments
            // when exportFolder is empty.
            return ExportVoucher(CompanyIndex, CostCenterID, IsInventoryVoucher, DocID, PrintLayout, false, exportFolder, out fileName, out subject, out attachments);
        }

        /// <summary>
        /// Writes the document (CostCenterID, DocID) as a CSV table that Excel opens.
        /// </summary>
        public static string ExportExcel(int CompanyIndex, long CostCenterID, bool IsInventoryVoucher, long DocID, string OtherDocNos, bool ClubOtherDocs,
            DataRow PrintLayout, bool IsPreview, Dictionary<string, object> Values, out string fileName, out string subject, out List<AttachmentClass> attachments)
        {
            // Passes an empty folder, so Excel exports always land in DocExportExcel.
            return ExportVoucher(CompanyIndex, CostCenterID, IsInventoryVoucher, DocID, PrintLayout, true, "", out fileName, out subject, out attachments);
        }

        /// <summary>
        /// Writes the master record NodeID of the feature CostCenterID (account, product or dimension)
        /// as a PDF of "field : value" lines; returns "" or the error message. folderName, when given,
        /// is the folder under Attachments (default ExportPDF).
        /// </summary>
        public static string ExportPDF_Masters(int CompanyIndex, long CostCenterID, long NodeID, DataRow PrintLayout, string OtherNodeIDs,
            Dictionary<string, object> Values, string PrefValue, bool IsFromPrintMaster, ref string fileName, ref string folderName, ref List<AttachmentClass> attachments)
        {
            // Any failure, from the query to the file write, is logged and its message returned.
            // In that case fileName and attachments keep what they held, though folderName may
            // already have been set to ExportPDF.
            try
            {
                DataSet dsFeature = Util.GetDataSet(CompanyIndex, "SELECT Name, TableName FROM ADM_Features WITH(NOLOCK) WHERE FeatureID=@FeatureID",
                    new SqlParameter("@FeatureID", CostCenterID));
                if (dsFeature.Tables.Count == 0 || dsFeature.Tables[0].Rows.Count == 0)
                    return "Feature not found";
                string tableName = dsFeature.Tables[0].Rows[0]["TableName"].ToString();
                // The table name is placed in the query text inside brackets, because identifiers
                // cannot be parameters. Only letters, digits and underscores are accepted.
                if (!Regex.IsMatch(tableName, "^[A-Za-z0-9_]+$"))
                    return "Feature has no table";
                // Accounts (2) and products (3) are keyed on their own ID columns; every other
                // feature table is looked up by NodeID.
                string keyColumn = CostCenterID == 2 ? "AccountID" : (CostCenterID == 3 ? "ProductID" : "NodeID");

                DataSet ds = Util.GetDataSet(CompanyIndex, "SELECT * FROM [" + tableName + "] WITH(NOLOCK) WHERE [" + keyColumn + "]=@NodeID",
                    new SqlParameter("@NodeID", NodeID));
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    return "Record not found";

                DataRow dr = ds.Tables[0].Rows[0];
                List<string> lines = new List<string>();
                // The heading is the layout's Name, or the feature's name when the layout is null
                // or unnamed.
                lines.Add(LayoutName(PrintLayout, dsFeature.Tables[0].Rows[0]["Name"].ToString()));
                lines.Add(string.Empty);
                foreach (DataColumn dc in ds.Tables[0].Columns)
                {
                    // Null and blank columns are skipped. For example, a column AccountCode prints
                    // as "AccountCode" padded to 30 characters, then " : " and the formatted
                    // value.
                    if (dr[dc] != DBNull.Value && dr[dc].ToString().Trim().Length > 0)
                        lines.Add(dc.ColumnName.PadRight(30) + " : " + FormatValue(dc.ColumnName, dr[dc]));
                }

                if (string.IsNullOrWhiteSpace(folderName))
                    folderName = "ExportPDF";
                string path = NewFilePath(AttachmentsFolder(), folderName, LayoutName(PrintLayout, "Master"), ".pdf");
                WritePdf(path, lines);
                fileName = CallerPath(path);
                // The new file is appended to attachments rather than replacing the list, so a
                // caller can collect the files of several records in one list.
                if (attachments == null)
                    attachments = new List<AttachmentClass>();
                attachments.Add(new AttachmentClass { FileName = Path.GetFileName(path), FilePath = path });
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("VoucherUtil:: ExportPDF_Masters", ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// A new file path path\name\name_yyyyMMddHHmmssfff.ext; the folder is created.
        /// </summary>
        public static string GetFileNameWithTime(string name, string extension, string path)
        {
            // The name serves as both folder and file stem. For example, name "Report", extension
            // "xlsx" and path P give P\Report\Report_ followed by a 17-digit timestamp and
            // ".xlsx".
            return NewFilePath(path, name, name, extension);
        }

        private static string ExportVoucher(int CompanyIndex, long CostCenterID, bool IsInventoryVoucher, long DocID, DataRow PrintLayout, bool toExcel,
            string exportFolder, out string fileName, out string subject, out List<AttachmentClass> attachments)
        {
            // The out values are set first, so an error return hands back empty values rather than
            // unassigned ones.
            fileName = string.Empty;
            subject = string.Empty;
            attachments = new List<AttachmentClass>();
            try
            {
                // Inventory documents add the product name from INV_Product. Both kinds take debit
                // and credit account names through left joins, so a row with no matching account
                // still appears, with a null name. ORDER BY DocSeqNo keeps the line order.
                string sql = "SELECT D.*, DA.AccountName DebitAccountName, CA.AccountName CreditAccountName"
                    + (IsInventoryVoucher ? ", P.ProductName FROM INV_DocDetails D WITH(NOLOCK) LEFT JOIN INV_Product P WITH(NOLOCK) ON P.ProductID=D.ProductID"
                                          : " FROM ACC_DocDetails D WITH(NOLOCK)")
                    + " LEFT JOIN ACC_Accounts DA WITH(NOLOCK) ON DA.AccountID=D.DebitAccount"
                    + " LEFT JOIN ACC_Accounts CA WITH(NOLOCK) ON CA.AccountID=D.CreditAccount"
                    + " WHERE D.CostCenterID=@CostCenterID AND D.DocID=@DocID ORDER BY D.DocSeqNo";
                DataSet ds = Util.GetDataSet(CompanyIndex, sql, new SqlParameter("@CostCenterID", CostCenterID), new SqlParameter("@DocID", DocID));
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    return "Document not found";

                DataTable dt = ds.Tables[0];
                DataRow first = dt.Rows[0];
                // The subject is the first row's VoucherNo, or the DocID when the result has no
                // such column.
                subject = dt.Columns.Contains("VoucherNo") ? first["VoucherNo"].ToString() : DocID.ToString();
                List<string> columns = new List<string>();
                foreach (string column in VoucherColumns)
                {
                    if (dt.Columns.Contains(column))
                        columns.Add(column);
                }

                string title = LayoutName(PrintLayout, "Voucher");
                // DocDate is a day number (0 = 1 Jan 1900), as CONVERT(DATETIME, DocDate) reads it
                object docDate = dt.Columns.Contains("DocDate") ? first["DocDate"] : DBNull.Value;
                string date = docDate == DBNull.Value ? string.Empty
                    : FormatValue("VoucherDate", docDate is DateTime ? docDate : new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(docDate)));
                // With an empty exportFolder, Excel files go into DocExportExcel and PDFs into
                // Attachments itself.
                string path = NewFilePath(AttachmentsFolder(), string.IsNullOrWhiteSpace(exportFolder) ? (toExcel ? "DocExportExcel" : "") : exportFolder,
                    title, toExcel ? ".csv" : ".pdf");

                if (toExcel)
                {
                    StringBuilder sb = new StringBuilder();
                    // The CSV starts with a line of title, voucher number and date, then the
                    // header row, then one line per detail row.
                    sb.AppendLine(CsvLine(new[] { title, subject, date }));
                    sb.AppendLine(CsvLine(columns));
                    foreach (DataRow dr in dt.Rows)
                    {
                        List<string> cells = new List<string>();
                        foreach (string column in columns)
                            cells.Add(FormatValue(column, dr[column]));
                        sb.AppendLine(CsvLine(cells));
                    }
                    // UTF8Encoding(true) writes a byte-order mark, which lets Excel read the file
                    // as UTF-8 rather than in the local code page.
                    File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
                }
                else
                {
                    List<string> lines = new List<string>();
                    lines.Add(title);
                    lines.Add("Voucher No : " + subject);
                    lines.Add("Date       : " + date);
                    lines.Add(string.Empty);
                    lines.AddRange(TableLines(dt, columns));
                    WritePdf(path, lines);
                }

                // The caller gets the full disk path with '\' separators, not a name relative to
                // Attachments.
                fileName = CallerPath(path);
                attachments.Add(new AttachmentClass { FileName = Path.GetFileName(path), FilePath = path });
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("VoucherUtil:: " + (toExcel ? "ExportExcel" : "ExportPDF"), ex);
                return ex.Message;
            }
        }

        private static string AttachmentsFolder()
        {
            // In an ASP.NET host the folder is mapped from the site root. Outside hosting it sits
            // under the application base directory.
            if (HostingEnvironment.IsHosted)
                return HostingEnvironment.MapPath("~/Attachments/");
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments");
        }

        private static string NewFilePath(string root, string folder, string name, string extension)
        {
            // Only the folder name is cleaned and joined; the root is used as given.
            // CreateDirectory does nothing when the folder already exists.
            string directory = folder.Length == 0 ? root : Path.Combine(root ?? string.Empty, SafeName(folder));
            Directory.CreateDirectory(directory);
            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith("."))
                extension = "." + extension;
            // The stem is cleaned, then given "_" and a 17-digit local timestamp to the
            // millisecond. For example, "Sales Invoice" becomes SalesInvoice_ followed by the
            // digits and ".pdf".
            return Path.Combine(directory, SafeName(name) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + extension);
        }

        private static string SafeName(string name)
        {
            // Everything except letters, digits, '_' and '-' is removed, so the result never holds
            // a separator or "..". A null name, or one with nothing left, becomes "Export".
            string safe = Regex.Replace(name ?? string.Empty, @"[^A-Za-z0-9_\-]", string.Empty);
            return safe.Length == 0 ? "Export" : safe;
        }

        private static string CallerPath(string path)
        {
            // On Windows '\' is already the separator, so only '/' changes.
            return path.Replace(Path.DirectorySeparatorChar, '\\').Replace(Path.AltDirectorySeparatorChar, '\\');
        }

        private static string LayoutName(DataRow PrintLayout, string defaultName)
        {
            // A layout row with no Name column, or a blank name, falls back to the default.
            if (PrintLayout != null && PrintLayout.Table.Columns.Contains("Name") && PrintLayout["Name"].ToString().Trim().Length > 0)
                return PrintLayout["Name"].ToString().Trim();
            return defaultName;
        }

        // Numbers with the decimals of the preferences, dates with the "Date Format" preference.
        private static string FormatValue(string column, object value)
        {
            // Null and DBNull become empty cells.
            if (value == null || value == DBNull.Value)
                return string.Empty;
            if (value is DateTime)
            {
                // Uses the "Date Format" preference, or dd/MM/yyyy when it is absent or not a
                // valid format string.
                string format = Preference("Date Format");
                try
                {
                    return ((DateTime)value).ToString(string.IsNullOrEmpty(format) ? "dd/MM/yyyy" : format);
                }
                catch (FormatException)
                {
                    return ((DateTime)value).ToString("dd/MM/yyyy");
                }
            }
            if (value is double || value is decimal || value is float)
            {
                // The column name picks the preference: Quantity uses DecimalsinQty, Rate uses
                // DecimalsinRate, and anything else uses DecimalsinAmount. An absent, non-numeric
                // or out-of-range (0 to 10) value gives 2. For example, 1234.5 with DecimalsinQty
                // "3" prints "1,234.500" in the invariant culture. Integers and other types fall
                // through to ToString.
                string key = column == "Quantity" ? "DecimalsinQty" : (column == "Rate" ? "DecimalsinRate" : "DecimalsinAmount");
                int decimals;
                if (!int.TryParse(Preference(key), out decimals) || decimals < 0 || decimals > 10)
                    decimals = 2;
                return Convert.ToDecimal(value).ToString("N" + decimals, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        private static string Preference(string key)
        {
            string value;
            // An absent key gives null, which FormatValue treats as "use the default".
            return SessionManager.Preferences.TryGetValue(key, out value) ? value : null;
        }

        private static List<string> TableLines(DataTable dt, List<string> columns)
        {
            // Each width starts at its header's length and grows to fit the longest cell.
            int[] widths = new int[columns.Count];
            List<string[]> rows = new List<string[]>();
            for (int c = 0; c < columns.Count; c++)
                widths[c] = columns[c].Length;
            foreach (DataRow dr in dt.Rows)
            {
                string[] cells = new string[columns.Count];
                for (int c = 0; c < columns.Count; c++)
                {
                    // Line breaks become spaces and cells are cut to 40 characters, so each row
                    // stays on one text line. For example, a Rate cell "1,250.00" widens that
                    // column from 4 to 8.
                    cells[c] = FormatValue(columns[c], dr[columns[c]]).Replace("\r", " ").Replace("\n", " ");
                    if (cells[c].Length > 40)
                        cells[c] = cells[c].Substring(0, 40);
                    widths[c] = Math.Max(widths[c], cells[c].Length);
                }
                rows.Add(cells);
            }

            List<string> lines = new List<string>();
            StringBuilder header = new StringBuilder();
            for (int c = 0; c < columns.Count; c++)
                header.Append(columns[c].PadRight(widths[c])).Append(c < columns.Count - 1 ? " | " : string.Empty);
            lines.Add(header.ToString());
            // The dash rule is as long as the header, including padding and the " | " separators.
            lines.Add(new string('-', header.Length));
            foreach (string[] cells in rows)
            {
                StringBuilder line = new StringBuilder();
                for (int c = 0; c < cells.Length; c++)
                    line.Append(cells[c].PadRight(widths[c])).Append(c < cells.Length - 1 ? " | " : string.Empty);
                lines.Add(line.ToString());
            }
            return lines;
        }

        private static string CsvLine(IEnumerable<string> cells)
        {
            List<string> quoted = new List<string>();
            // Every cell is quoted and inner quotes are doubled, so commas and line breaks stay
            // within one cell. For example, He said "hi" becomes "He said ""hi""", and null
            // becomes an empty quoted cell.
            foreach (string cell in cells)
                quoted.Add("\"" + (cell ?? string.Empty).Replace("\"", "\"\"") + "\"");
            return string.Join(",", quoted);
        }

        // The lines on landscape pages of 50 (ReportPdfWriter); a line over 160 characters wraps.
        private static void WritePdf(string path, List<string> lines)
        {
            const int LinesPerPage = 50;
            const int CharsPerLine = 160;
            List<string> wrapped = new List<string>();
            foreach (string line in lines)
            {
                string text = line ?? string.Empty;
                // Because this is a do-while loop, an empty line still adds one blank line. A
                // 350-character line becomes pieces of 160, 160 and 30.
                do
                {
                    wrapped.Add(text.Length > CharsPerLine ? text.Substring(0, CharsPerLine) : text);
                    text = text.Length > CharsPerLine ? text.Substring(CharsPerLine) : string.Empty;
                }
                while (text.Length > 0);
            }
            List<List<string>> pages = new List<List<string>>();
            // For example, 120 wrapped lines make pages of 50, 50 and 20. No lines make no pages,
            // which Write replaces with one empty page.
            for (int i = 0; i < wrapped.Count; i += LinesPerPage)
                pages.Add(wrapped.GetRange(i, Math.Min(LinesPerPage, wrapped.Count - i)));
            ReportPdfWriter.Write(path, pages, true);
        }
    }

    /// <summary>Writes text pages as a PDF 1.4 file (Courier 8 pt, Latin-1; other characters become '?').</summary>
    internal static class ReportPdfWriter
    {
        public const int PortraitChars = 108;
        public const int PortraitLines = 76;
        public const int LandscapeLines = 52;
        private const int FontSize = 8;
        private const int Leading = 10;
        private const int Margin = 36;

        public static void Write(string path, List<List<string>> pages, bool landscape)
        {
            // Sizes are A4 in points, with width and height swapped for landscape.
            int width = landscape ? 842 : 595;
            int height = landscape ? 595 : 842;
            // The empty page is added to the caller's own list, so the file always has at least
            // one page.
            if (pages.Count == 0)
                pages.Add(new List<string>());
            List<byte[]> objects = new List<byte[]>();
            // 1 catalog, 2 page tree, 3 font, then per page: page object, content stream
            string kids = string.Join(" ", Enumerable.Range(0, pages.Count).Select(p => (4 + 2 * p) + " 0 R"));
            objects.Add(Latin1("<< /Type /Catalog /Pages 2 0 R >>"));
            objects.Add(Latin1("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>"));
            objects.Add(Latin1("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>"));
            for (int p = 0; p < pages.Count; p++)
            {
                StringBuilder content = new StringBuilder();
                // Text starts at (36, height − 36), which is 559 in landscape. Each T* moves down
                // by the 10-point leading, so 50 lines take 500 of the 523 points between the
                // margins.
                content.Append("BT /F1 ").Append(FontSize).Append(" Tf ").Append(Leading).Append(" TL ")
                    .Append(Margin).Append(' ').Append(height - Margin).Append(" Td\n");
                foreach (string line in pages[p])
                {
                    content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                }
                content.Append("ET");
                byte[] stream = Latin1(content.ToString());
                objects.Add(Latin1("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + width + " " + height + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * p) + " 0 R >>"));
                // /Length counts bytes of the Latin-1 stream, which has one byte per character.
                byte[] head = Latin1("<< /Length " + stream.Length + " >>\nstream\n");
                byte[] tail = Latin1("\nendstream");
                objects.Add(head.Concat(stream).Concat(tail).ToArray());
            }

            // The whole file is built in memory and written to disk in one call.
            using (MemoryStream ms = new MemoryStream())
            {
                List<long> offsets = new List<long>();
                WriteAscii(ms, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    // Each offset is taken before the "n 0 obj" line, because the xref table
                    // points at the start of each object.
                    offsets.Add(ms.Position);
                    WriteAscii(ms, (i + 1) + " 0 obj\n");
                    ms.Write(objects[i], 0, objects[i].Length);
                    WriteAscii(ms, "\nendobj\n");
                }
                long xref = ms.Position;
                // Entry 0 is the required free-list head, which is why the count is objects + 1.
                // Each entry, with its trailing space and newline, is exactly 20 bytes.
                WriteAscii(ms, "xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                {
                    WriteAscii(ms, offset.ToString("0000000000") + " 00000 n \n");
                }
                // startxref gives the byte position of the xref keyword.
                WriteAscii(ms, "trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                File.WriteAllBytes(path, ms.ToArray());
            }
        }

        private static string Escape(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text ?? "")
                sb.Append(c == '(' || c == ')' || c == '\\' ? "\\" + c : c < ' ' ? " " : c.ToString());
            return sb.ToString();
        }

        // ISO-8859-1 bytes (the WinAnsi letters that matter); anything else becomes '?'
        private static byte[] Latin1(string text)
        {
            // Each character maps to exactly one byte, so stream lengths and xref offsets equal
            // character counts.
            return text.Select(c => c <= '\u00FF' ? (byte)c : (byte)'?').ToArray();
        }

        private static void WriteAscii(Stream s, string text)
        {
            // Only the file's structural text, such as keywords, numbers and offsets, is written
            // here; page text goes through Latin1.
            byte[] b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
        }
    }
}
