/*
 * Turns print layouts and record data read from spRPT_ stored procedures into pages of text lines
 * and writes them to a file through ReportPdfWriter. VoucherPrinterBaseClass holds the shared
 * steps: it reads layouts so that Tables[0] always exists, flattens a DataSet into lines, cuts the
 * lines into titled pages, picks the output path and writes the file. MOVoucherPrinter loads or
 * takes its data in the constructor and keeps any problem in ErrorMessage; PrintDocument builds
 * pages only if none exist yet and does nothing once an error is set. MultiMOVoucherPrinter runs
 * one MOVoucherPrinter per layout and joins their pages. BarCodePrinter loads label rows in its
 * constructor, and Print repeats each row iQty times and writes a PDF.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using PACT.COMMON;
using PACT.COMMON.PRINT;

namespace PACT.VIEWMODEL
{
    /// <summary>Print layouts (VPT) of a cost center, read through the spRPT_ procedures named below.</summary>
    public static class VoucherPrinterBaseClass
    {
        /// <summary>spRPT_GetPrintLayouts (CostCenterID, DocumentID, UserID, RoleID, LanguageID): Name, DocPrintLayoutID, IsDefault.</summary>
        public static DataSet GetPrintLayouts(long CostCenterID, int DocumentID)
        {
            // The values go in the order the summary lists. Only CostCenterID and DocumentID come
            // from the caller; the last three are read from SessionManager, so the same call under
            // another session sends other values.
            ArrayList param = new ArrayList { CostCenterID, DocumentID, SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID };
            return WithTable(new PACT.DBHandler.DBHandler().GetPrintLayouts(SessionManager.CompanyIndex, param));
        }

        /// <summary>
        /// spRPT_GetLocationPrintLayouts (CostCenterID, DocType, NodeID, Flag, LocationID, DivisionID, UserID, RoleID, LanguageID):
        /// Tables[0] the layouts, Tables[1] the layouts printed after them (DocPrintLayoutID, PrintOtherVPT, PrintContinue);
        /// both tables are always there.
        /// </summary>
        public static DataSet GetLocationPrintLayouts(long CostCenterID, int DocType, long NodeID, int Flag)
        {
            ArrayList param = new ArrayList { CostCenterID, DocType, NodeID, Flag, SessionManager.LocationID, SessionManager.DivisionID,
                SessionManager.UserID, SessionManager.RoleID, SessionManager.LanguageID };
            // Traced through both steps, a null result leaves with two tables: WithTable adds one
            // empty table, and the check below then adds the second. A result with two or more
            // tables passes through unchanged.
            DataSet ds = WithTable(new PACT.DBHandler.DBHandler().GetData(SessionManager.CompanyIndex, param, "spRPT_GetLocationPrintLayouts"));
            // Only a result with exactly one table gets the extra table. That table has the three
            // columns named in the summary and no rows, so callers can read Tables[1] and find no
            // linked layouts.
            if (ds.Tables.Count == 1)
            {
                DataTable linked = ds.Tables.Add();
                linked.Columns.Add("DocPrintLayoutID", typeof(long));
                linked.Columns.Add("PrintOtherVPT", typeof(long));
                linked.Columns.Add("PrintContinue", typeof(int));
            }
            return ds;
        }

        /// <summary>spRPT_GetLayoutTemplates (comma separated DocPrintLayoutIDs, CostCenterID, Flag, UserID, LanguageID): one row a layout.</summary>
        public static DataSet GetLayoutTemplates(string LayoutIDs, long CostCenterID, int Flag)
        {
            // LayoutIDs travels as one comma separated string, for example "3,7", not as separate
            // values, and the code neither checks nor trims it.
            ArrayList param = new ArrayList { LayoutIDs, CostCenterID, Flag, SessionManager.UserID, SessionManager.LanguageID };
            return WithTable(new PACT.DBHandler.DBHandler().GetData(SessionManager.CompanyIndex, param, "spRPT_GetLayoutTemplates"));
        }

        // callers read Tables[0] unchecked: a failed call gives an empty table, not an empty DataSet
        internal static DataSet WithTable(DataSet ds)
        {
            // A null DataSet is replaced first, and then a DataSet with no tables gets one empty
            // table with no columns. A DataSet that already has tables comes back as the same
            // object, unchanged.
            ds = ds ?? new DataSet();
            if (ds.Tables.Count == 0)
            {
                ds.Tables.Add(new DataTable());
            }
            return ds;
        }

        /// <summary>The voucher's print data as text lines: first table's first row as "Caption: value", every further table as a grid.</summary>
        internal static List<string> DataLines(DataSet ds)
        {
            List<string> lines = new List<string>();
            // A null DataSet gives an empty list. The first table is read as a single record: one
            // line for each column, with values from its first row only. Its other rows are never
            // printed, and a first table with no rows adds nothing.
            for (int t = 0; ds != null && t < ds.Tables.Count; t++)
            {
                DataTable dt = ds.Tables[t];
                if (t == 0 && dt.Rows.Count > 0)
                {
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Example: a column named No holding 5 gives the line "No: " followed by 5
                        // as ReportViewModel.FormatValue renders it for the column's .NET type.
                        lines.Add(dc.ColumnName + ": " + ReportViewModel.FormatValue(dt.Rows[0][dc], ReportViewModel.ColumnTypeOf(dc.DataType)));
                    }
                }
                else if (t > 0)
                {
                    // Every later table, even one with no rows, adds a blank separator line and a
                    // header of column names, then one line for each row with cells joined by " |
                    // ". Example: columns Item and Qty with two rows add four lines.
                    lines.Add("");
                    lines.Add(string.Join(" | ", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                    foreach (DataRow dr in dt.Rows)
                    {
                        lines.Add(string.Join(" | ", dt.Columns.Cast<DataColumn>().Select(c => ReportViewModel.FormatValue(dr[c], ReportViewModel.ColumnTypeOf(c.DataType)))));
                    }
                }
            }
            return lines;
        }

        /// <summary>
        /// Each page starts with the title and a blank line, so two lines are taken off
        /// PortraitLines for data. With N portrait lines, a page holds N - 2 data lines and N lines
        /// in all.
        /// </summary>
        internal static List<List<string>> Paginate(string title, List<string> lines)
        {
            return Paginate(new List<string> { title, "" }, lines, ReportPdfWriter.PortraitLines - 2);
        }

        /// <summary>The lines in pages of perPage lines, each page headed by the title lines; at least one page.</summary>
        internal static List<List<string>> Paginate(List<string> title, List<string> lines, int perPage)
        {
            List<List<string>> pages = new List<List<string>>();
            int start = 0;
            // A do-while is used so that an empty list still gives one page holding just the title
            // lines. Example with perPage 58 and 130 lines: start runs 0, 58 and 116, giving 58,
            // 58 and 14 data lines, and the loop stops at 174. perPage must be above zero, since
            // only it moves start forward.
            do
            {
                // Each page gets its own copy of the title lines. MultiMOVoucherPrinter later
                // appends lines to finished pages, and without the copy every page would be the
                // very same list as title.
                List<string> page = new List<string>(title);
                page.AddRange(lines.Skip(start).Take(perPage));
                pages.Add(page);
                start += perPage;
            }
            while (start < lines.Count);
            return pages;
        }

        /// <summary>The file a print goes to: the given name, or a new one in the Attachments folder.</summary>
        internal static string OutputFile(string sXpsFileName, string name)
        {
            // A given name is returned as it is, extension included; only its folder is created. A
            // bare file name with no folder part creates nothing, and an existing folder is left
            // as it is by Directory.CreateDirectory.
            if (!string.IsNullOrWhiteSpace(sXpsFileName))
            {
                string folder = Path.GetDirectoryName(sXpsFileName);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                return sXpsFileName;
            }
            // Otherwise only the letters and digits of name are kept, "Print" is used when none
            // are left, and a 17-digit local time stamp down to milliseconds is added. Example:
            // "Sales Invoice #1" becomes SalesInvoice1_ plus the stamp plus .xps, in the folder
            // given by ReportExportBase.ExportFolder.
            string clean = new string((name ?? "").Where(char.IsLetterOrDigit).ToArray());
            return Path.Combine(ReportExportBase.ExportFolder(), (clean == "" ? "Print" : clean) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xps");
        }

        /// <summary>Writes the pages to OutputFile and points the printer's document at it; the error message, or "".</summary>
        internal static string Print(MOVoucherPrinterBase printer, List<List<string>> pages, string sXpsFileName, string title)
        {
            try
            {
                // OutputFile runs inside the try, so a failure to create the folder also comes
                // back as a message instead of an exception.
                string file = OutputFile(sXpsFileName, title);
                ReportPdfWriter.Write(file, pages, false);
                // The document settings change only after Write has returned. If Write throws,
                // PrintToFile and PrintFileName keep their earlier values.
                printer.Document.PrinterSettings.PrintToFile = true;
                printer.Document.PrinterSettings.PrintFileName = file;
                return "";
            }
            catch (Exception ex)
            {
                // Callers store this result in ErrorMessage, so a print that succeeds (returning
                // "") also clears any earlier message.
                return ex.Message;
            }
        }
    }

    /// <summary>
    /// Prints one record with one print layout. There is no printer on the server: PrintDocument writes the pages to the
    /// file sXpsFileName (a PDF document) and sets Document.PrinterSettings.PrintFileName to it. The data is dsData when
    /// given, else spRPT_GetPrintData (CostCenterID, NodeID, DocPrintLayoutID, filter values, case conditions XML, UserID,
    /// LanguageID).
    /// </summary>
    public class MOVoucherPrinter : MOVoucherPrinterBase
    {
        private long CostCenterID;
        private long NodeID;
        private DataRow drLayout;
        private DataSet dsData;
        /// <summary>
        /// Internal so that MultiMOVoucherPrinter can collect the pages after calling
        /// CalculatePages. It starts empty, which PrintDocument takes to mean the pages are not
        /// built yet.
        /// </summary>
        internal List<List<string>> Pages = new List<List<string>>();

        public MOVoucherPrinter(long CostCenterID, long NodeID, DataRow drLayout, string[] sFilterViewModel, Dictionary<string, string> dCaseCondition, DataSet dsData)
        {
            this.CostCenterID = CostCenterID;
            this.NodeID = NodeID;
            this.drLayout = drLayout;
            ErrorMessage = "";
            sXpsFileName = "";
            // A null layout ends the constructor here with the error set, before dsData is read or
            // the database is called.
            if (drLayout == null)
            {
                ErrorMessage = ViewResourceManager.GetResource("Err_PrintLayoutNotDefined");
                return;
            }
            this.dsData = dsData;
            // Supplied data is used as it is, and spRPT_GetPrintData runs only when dsData is
            // null; the checks further down apply to both cases.
            if (this.dsData == null)
            {
                string caseXml = "";
                // Case conditions become one XML string with one Row element for each pair, keys
                // and values escaped by SecurityElement.Escape. Example: Status = A&B gives
                // <XML><Row Key="Status" Value="A&amp;B"/></XML>. A null or empty dictionary sends
                // "".
                if (dCaseCondition != null && dCaseCondition.Count > 0)
                {
                    caseXml = "<XML>" + string.Concat(dCaseCondition.Select(c => "<Row Key=\"" + System.Security.SecurityElement.Escape(c.Key) + "\" Value=\"" + System.Security.SecurityElement.Escape(c.Value) + "\"/>")) + "</XML>";
                }
                // drLayout is non-null here because a null one returned above. Filter values are
                // joined with commas, and a null array sends "".
                ArrayList param = new ArrayList { CostCenterID, NodeID, LayoutID, sFilterViewModel == null ? "" : string.Join(",", sFilterViewModel),
                    caseXml, SessionManager.UserID, SessionManager.LanguageID };
                this.dsData = new PACT.DBHandler.DBHandler().GetData(SessionManager.CompanyIndex, param, "spRPT_GetPrintData");
            }
            if (this.dsData == null || this.dsData.Tables.Count == 0)
            {
                ErrorMessage = "No data to print.";
            }
            else if (this.dsData.Tables[0].Columns.Contains("ErrorMessage") && this.dsData.Tables[0].Rows.Count > 0)
            {
                // A first table with an ErrorMessage column and at least one row turns row 0's
                // value into the error. A DBNull there becomes "", which leaves no error, and the
                // ErrorMessage column is then printed like any other.
                ErrorMessage = this.dsData.Tables[0].Rows[0]["ErrorMessage"].ToString();
            }
        }

        public string ErrorMessage { get; set; }
        public bool IsExportPrint { get; set; }
        public string sXpsFileName { get; set; }

        private long LayoutID
        {
            // 0 when the layout row has no DocPrintLayoutID column or holds DBNull there;
            // otherwise the value converted to long.
            get { return drLayout.Table.Columns.Contains("DocPrintLayoutID") && drLayout["DocPrintLayoutID"] != DBNull.Value ? Convert.ToInt64(drLayout["DocPrintLayoutID"]) : 0; }
        }

        internal string Title
        {
            // The layout's Name when drLayout has that column, else "Voucher " plus NodeID, for
            // example "Voucher 42". A DBNull name gives "", and OutputFile then names the file
            // Print_ plus the stamp.
            get { return drLayout != null && drLayout.Table.Columns.Contains("Name") ? drLayout["Name"].ToString() : "Voucher " + NodeID; }
        }

        public void CalculatePages()
        {
            // With an error the page list is empty. Otherwise Paginate returns at least one page,
            // so a printer without an error always ends up with one or more pages.
            Pages = ErrorMessage.Length == 0 ? VoucherPrinterBaseClass.Paginate(Title, VoucherPrinterBaseClass.DataLines(dsData)) : new List<List<string>>();
        }

        public void PrintDocument()
        {
            if (ErrorMessage.Length > 0)
                return;
            // Pages from an earlier CalculatePages call are reused; they are built here only when
            // the list is still empty. The result of Print then replaces ErrorMessage.
            if (Pages.Count == 0)
                CalculatePages();
            ErrorMessage = VoucherPrinterBaseClass.Print(this, Pages, sXpsFileName, Title);
        }
    }

    /// <summary>
    /// Prints one record with several layouts into one file; a layout whose PrintContinue flag is 1 goes on from the
    /// last page of the one before, any other starts a new page.
    /// </summary>
    public class MultiMOVoucherPrinter : MOVoucherPrinterBase
    {
        private List<MOVoucherPrinter> Printers = new List<MOVoucherPrinter>();
        /// <summary>
        /// Entry i belongs to lstLayouts[i] by position. A null list is replaced by an empty one,
        /// which makes every layout start on a new page.
        /// </summary>
        private List<int> PrintContinue;
        private List<List<string>> Pages = new List<List<string>>();

        public MultiMOVoucherPrinter(long CostCenterID, long NodeID, List<DataRow> lstLayouts, List<int> lstPrintContinue, string[] sFilterViewModel, Dictionary<string, string> dCaseCondition, DataSet dsData)
        {
            PrintContinue = lstPrintContinue ?? new List<int>();
            ErrorMessage = "";
            sXpsFileName = "";
            if (lstLayouts == null || lstLayouts.Count == 0)
            {
                ErrorMessage = ViewResourceManager.GetResource("Err_PrintLayoutNotDefined");
                return;
            }
            // Every layout gets its own MOVoucherPrinter, and with dsData null each one calls
            // spRPT_GetPrintData for itself. Only the first error is kept, but failing printers
            // are still added, and any error stops PrintDocument for all layouts.
            foreach (DataRow dr in lstLayouts)
            {
                MOVoucherPrinter print = new MOVoucherPrinter(CostCenterID, NodeID, dr, sFilterViewModel, dCaseCondition, dsData);
                if (print.ErrorMessage.Length > 0 && ErrorMessage.Length == 0)
                    ErrorMessage = print.ErrorMessage;
                Printers.Add(print);
            }
        }

        public string ErrorMessage { get; set; }
        public bool IsExportPrint { get; set; }
        public string sXpsFileName { get; set; }

        public void CalculatePages(bool IsExport = false)
        {
            // Passing true sets IsExportPrint; false leaves it as it was, so this method never
            // clears the flag.
            if (IsExport)
                IsExportPrint = true;
            Pages = new List<List<string>>();
            for (int i = 0; i < Printers.Count; i++)
            {
                // Every call rebuilds each printer's pages first. The merge below appends to page
                // lists that are shared with the printers, and rebuilding them keeps repeated
                // calls from adding the same lines twice.
                Printers[i].CalculatePages();
                List<List<string>> pages = Printers[i].Pages;
                // A layout continues the previous one only when all of these hold: it is not the
                // first, both page lists are non-empty, and PrintContinue has a 1 at its index. An
                // index past the end of PrintContinue means a new page.
                if (i > 0 && Pages.Count > 0 && pages.Count > 0 && i < PrintContinue.Count && PrintContinue[i] == 1)
                {
                    // The layout's whole first page, title lines included, goes after a blank line
                    // onto the last joined page, and its other pages follow as they are. Example:
                    // layout A with 2 pages and layout B with 1 page give 2 pages when
                    // PrintContinue[1] is 1, and 3 pages otherwise.
                    Pages[Pages.Count - 1].Add("");
                    Pages[Pages.Count - 1].AddRange(pages[0]);
                    pages = pages.Skip(1).ToList();
                }
                // After the loop, each page is cut into (count + PortraitLines - 1) /
                // PortraitLines pieces. Pages from Paginate never exceed PortraitLines and stay
                // whole. A joined page of PortraitLines + 5 lines becomes a full page plus a
                // 5-line page, and that second page has no title lines.
                Pages.AddRange(pages);
            }
            // a continued layout may overflow its page: split such pages
            Pages = Pages.SelectMany(p => Enumerable.Range(0, (p.Count + ReportPdfWriter.PortraitLines - 1) / ReportPdfWriter.PortraitLines)
                .Select(k => p.Skip(k * ReportPdfWriter.PortraitLines).Take(ReportPdfWriter.PortraitLines).ToList())).ToList();
        }

        public void PrintDocument()
        {
            if (ErrorMessage.Length > 0)
                return;
            if (Pages.Count == 0)
                CalculatePages();
            // As in MOVoucherPrinter, pages already built are kept. The output file is named after
            // the first layout's Title.
            ErrorMessage = VoucherPrinterBaseClass.Print(this, Pages, sXpsFileName, Printers.Count > 0 ? Printers[0].Title : "");
        }
    }

    /// <summary>
    /// Barcode labels of a barcode layout: the data comes from spRPT_GetBarcodePrintData (BarcodeLayoutID, print data,
    /// IsInventoryVoucher, UserID, LanguageID); Print writes iQty labels a row into a PDF in the Attachments folder (FileName).
    /// </summary>
    public class BarCodePrinter
    {
        private DataRow drLayout;

        public BarCodePrinter(DataRow drLayout, string sPrintData, object Parent, bool IsInventoryVoucher)
        {
            this.drLayout = drLayout;
            ErrorMessage = "";
            iQty = 1;
            if (drLayout == null)
            {
                ErrorMessage = "Barcode layout not defined.";
                return;
            }
            // The layout ID is 0 when the row has no BarcodeLayoutID column. A null sPrintData is
            // sent as "", and IsInventoryVoucher is sent as a bool.
            long layoutID = drLayout.Table.Columns.Contains("BarcodeLayoutID") ? Convert.ToInt64(drLayout["BarcodeLayoutID"]) : 0;
            ArrayList param = new ArrayList { layoutID, sPrintData ?? "", IsInventoryVoucher, SessionManager.UserID, SessionManager.LanguageID };
            ds = new PACT.DBHandler.DBHandler().GetData(SessionManager.CompanyIndex, param, "spRPT_GetBarcodePrintData");
            // A first table with no rows also counts as no data, since only the rows of Tables[0]
            // become labels.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                ErrorMessage = "No data to print.";
            }
        }

        /// <summary>spRPT_GetBarcodeDetails (FormID, IsDefault flag, UserID, LanguageID): the barcode layouts (BarcodeLayoutID ...).</summary>
        public static DataSet GetBarcodeLayouts(int FormID, bool IsDefault)
        {
            // IsDefault is sent as 1 or 0, not as a bool, and WithTable makes sure Tables[0]
            // exists.
            ArrayList param = new ArrayList { FormID, IsDefault ? 1 : 0, SessionManager.UserID, SessionManager.LanguageID };
            return VoucherPrinterBaseClass.WithTable(new PACT.DBHandler.DBHandler().GetBarcodeDetails(SessionManager.CompanyIndex, param));
        }

        public DataSet ds { get; set; }
        public string ErrorMessage { get; set; }
        public int iQty { get; set; }
        public string FileName { get; set; }

        public void Print()
        {
            try
            {
                // Print does not check ErrorMessage first. With ds null, the exception is caught
                // below and its message replaces the earlier one.
                DataTable dt = ds.Tables[0];
                List<string> labels = new List<string>();
                foreach (DataRow dr in dt.Rows)
                {
                    // Each row of the first table becomes one label line with its cells joined by
                    // two spaces. That line is added Math.Max(1, iQty) times, so zero or a
                    // negative iQty still prints one copy. Example: 3 rows with iQty 2 give 6
                    // lines, with each row's copies next to each other.
                    string label = string.Join("  ", dt.Columns.Cast<DataColumn>().Select(c => ReportViewModel.FormatValue(dr[c], ReportViewModel.ColumnTypeOf(c.DataType))));
                    for (int i = 0; i < Math.Max(1, iQty); i++)
                    {
                        labels.Add(label);
                    }
                }
                string title = drLayout.Table.Columns.Contains("Name") ? drLayout["Name"].ToString() : "Barcode";
                // The name is "Barcode" plus the layout name, letters and digits only, with .xps
                // swapped for .pdf. FileName is set before writing, so after a failed write it
                // still holds the path while ErrorMessage holds the message.
                FileName = VoucherPrinterBaseClass.OutputFile("", "Barcode" + title).Replace(".xps", ".pdf");
                ReportPdfWriter.Write(FileName, VoucherPrinterBaseClass.Paginate(title, labels), false);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }
    }
}
