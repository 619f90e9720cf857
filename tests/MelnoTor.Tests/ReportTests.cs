using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>
    /// ReportController (reports, dashboards, layouts, exports, report mail/SMS, GST filing), PrintMaster and GSPClassAPI
    /// through the running program. Exported files land in the program's Attachments folder.
    /// </summary>
    public class ReportTests : IClassFixture<Stack.FreshApp>
    {
        /// <summary>
        /// Exported files are searched for under this folder and all its subfolders, because the
        /// program may write them one level down.
        /// </summary>
        private static readonly string Attachments = Path.Combine(Stack.Web, "Attachments");

        static ReportTests()
        {
            // The exports set up the session (SetSessionManager): user details on the main and the company database, then the
            // company's preferences. The program keeps a procedure's parameters from its first call, so these must not be
            // called while missing; where no other test made them, they answer no user and no preference.
            foreach (string catalog in new[] { "PACT2C", "PACT2C1" })
                Stack.Sql("DO $do$ BEGIN IF NOT EXISTS (SELECT FROM pg_proc WHERE proname = 'spADM_GetClientUserDetails') THEN EXECUTE $p$CREATE PROCEDURE \"spADM_GetClientUserDetails\""
                    + "(OUT rs1 refcursor, OUT \"RETURN_VALUE\" int, uname text DEFAULT NULL, lang text DEFAULT NULL, ver text DEFAULT NULL) LANGUAGE plpgsql AS $b$ BEGIN "
                    + "OPEN rs1 FOR SELECT uname AS \"UserName\" WHERE false; END $b$$p$; END IF; END $do$", catalog);
            // Unlike the user details, the preferences procedure is made only on the main
            // database. WHERE false gives an empty result set, so no preference overrides what the
            // request sends.
            Stack.Sql("DO $do$ BEGIN IF NOT EXISTS (SELECT FROM pg_proc WHERE proname = 'spADM_GetGlobalPreferences') THEN EXECUTE $p$CREATE PROCEDURE \"spADM_GetGlobalPreferences\""
                + "(OUT rs1 refcursor, OUT \"RETURN_VALUE\" int, p1 text DEFAULT NULL, p2 text DEFAULT NULL) LANGUAGE plpgsql AS $b$ BEGIN "
                + "OPEN rs1 FOR SELECT 'x' AS \"DBText\", '1' AS \"Value\" WHERE false; END $b$$p$; END IF; END $do$");
        }

        /// <summary>
        /// A procedure of the text parameters p1..pn (DEFAULT NULL, so a null value may come; PostgreSQL wants the OUT
        /// arguments before them). The program keeps a procedure's parameter names once it called it: always p1..pn.
        /// </summary>
        private static void Proc(string name, int n, string body)
        {
            Stack.ProcWithDefaults(name, Stack.TextDefaults(n), body);
        }

        /// <summary>A procedure answering its n parameters joined with '/' (column Args).</summary>
        private static void Echo(string name, int n)
        {
            // With n = 3 the column is concat_ws('/', p1, p2, p3). concat_ws skips nulls, so a
            // null parameter leaves no empty slot between slashes.
            Proc(name, n, "OPEN rs1 FOR SELECT concat_ws('/', " + string.Join(", ", Enumerable.Range(1, n).Select(i => "p" + i)) + ") AS \"Args\";");
        }

        /// <summary>A request body as the web client posts it (RequestObj): al is the JSON list of the values.</summary>
        private static object Req(object[] al, string p1 = null, string p2 = null, string p3 = null)
        {
            // al goes as a JSON string inside the body, not as a nested array: { "ok", "Q1" } is
            // posted as "[\"ok\",\"Q1\"]".
            return new { UserID = 1, RoleID = 1, LangID = 1, UserName = "admin", CompanyName = "Melno Co", isReportDB = 1, al = JsonConvert.SerializeObject(al), p1, p2, p3 };
        }

        private static JToken Post(string action, object body)
        {
            return Stack.Json(Stack.Post("api/Report/" + action, body));
        }

        /// <summary>The text of an exported file, found by its name under Attachments.</summary>
        private static string Exported(string file)
        {
            // An empty name means the program reported no file. Single() also fails when two
            // exports share the name.
            Assert.False(string.IsNullOrEmpty(file));
            return File.ReadAllText(Directory.GetFiles(Attachments, file, SearchOption.AllDirectories).Single());
        }

        // Each line: the GET jobs of one purpose as Action=procedure/number of parameters the procedure takes.
        [Theory]
        [InlineData("GetReportData=spRPT_GetReportData/6 GetRentalReports=spRPT_GetRentalReports/2 GetRentalReportsNew=spRPT_GetRentalReportsNew/2 GetStatisticRpt=spRPT_GetStatisticRpt/2 GetTowerwiseRentRpt=spRPT_GetTowerwiseRentRpt/3 GetRentUnitsRpt=spRPT_GetRentUnitsRpt/2 GetCashFlowRpt=spRPT_GetCashFlowRpt/2 GetTigerReconRpt=spRPT_GetTigerReconRpt/2")]
        [InlineData("GetProductionReport=spRPT_GetProductionReport/2 GetAuditData=spRPT_GetAuditData/2 GetLOBFIFO=spRPT_LOBFIFO/2 RPT_PLTemplate=spRPT_PLTemplate/2 GetBudgetUtilized=spRPT_GetBudgetUtilized/2 GetStockOpeingClosing=spRPT_GetStockOpeingClosing/2 RPT_BatchAgeing=spRPT_BatchAgeing/2 GetDalranoUReport=spRPT_GetDalranoUReport/2")]
        [InlineData("GetComperativeWorkflow=spRPT_GetComperativeWorkflow/2 GetExtWorkflowUsers=spRPT_GetExtWorkflowUsers/2 GetQueryDefnScreenDetails=spRPT_GetQueryDefnScreenDetails/2 ListOfQuotations=spRPT_ListOfQuotations/2 GetBRSVouchers=spRPT_GetBRSVouchers/3 GetBRSLayout=spRPT_GetBRSLayout/2")]
        [InlineData("GetDashBoard=spRPT_GetDashBoard/4 Widgets=spRPT_Widgets/2 GetWidgetHRM=spRPT_GetWidgetHRM/2")]
        [InlineData("GetPrintLayouts=spRPT_GetPrintLayouts/5 GetPrintLayout=spRPT_GetPrintLayout/5 GetAssignVPTInfo=spRPT_GetAssignVPTInfo/2 GetBarcodeLayouts=spRPT_GetBarcodeDetails/4 GetEmailSMS=spRPT_GetEmailSMS/5 GetDeleteNotifTemplete=spRPT_GetDeleteNotifTemplete/2")]
        public void ReportListsAnswerTheProceduresRows(string jobs)
        {
            foreach (string job in jobs.Split(' '))
            {
                // "GetTowerwiseRentRpt=spRPT_GetTowerwiseRentRpt/3" splits into action, procedure
                // and count. Neither name may contain '=', '/' or a space.
                string[] parts = job.Split('=', '/');
                int n = int.Parse(parts[2]);
                Echo(parts[1], n);
                // The values name their action and position, e.g. GetTowerwiseRentRpt1..3. The
                // expected Args "GetTowerwiseRentRpt1/GetTowerwiseRentRpt2/GetTowerwiseRentRpt3"
                // proves they arrive complete and in order.
                string[] values = Enumerable.Range(1, n).Select(i => parts[0] + i).ToArray();
                // The JSON list holds brackets and quotes, so it is escaped before it goes into
                // the query string.
                JArray rows = Stack.Rows(Stack.Get("api/Report/" + parts[0] + "?isReportDB=1&param=" + Uri.EscapeDataString(JsonConvert.SerializeObject(values))));
                Assert.Equal(string.Join("/", values), (string)rows[0]["Args"]);
            }
        }

        [Fact]
        public void ReportJobsNeedASignInToken()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Stack.Get("api/Report/GetDashBoard?param=[]", null).StatusCode);
        }

        [Fact]
        public void ReportSavesAnswerTheReturnValueOrTheProceduresMessage()
        {
            // 'dup' answers an ErrorMessage row and leaves RETURN_VALUE unset. Any other p1
            // answers a row and 70, so each branch of the answer can be told apart.
            const string body = "IF p1 = 'dup' THEN OPEN rs1 FOR SELECT 'Name ' || p2 || ' exists' AS \"ErrorMessage\"; ELSE OPEN rs1 FOR SELECT p2 AS \"Saved\"; \"RETURN_VALUE\" := 70; END IF;";
            foreach (string proc in new[] { "spRPT_PreProcessQuery", "spRPT_SetRptWorkflow", "spRPT_SetMatrixReport", "spRPT_SetBRSVouchers", "spRPT_SetReportDefaultProperties", "spRPT_GetComperativeStmt" })
                Proc(proc, 2, body);
            foreach (string action in new[] { "PreProcessQuery", "SetRptWorkflow", "SetMatrixReport" })
            {
                // JSON integers come back from JToken as Int64, hence the cast to long.
                Assert.Equal(70, (long)Post(action, Req(new object[] { "ok", "Q1" }))["RetValue"]);
                Assert.Equal("Name Q1 exists", (string)Post(action, Req(new object[] { "dup", "Q1" }))["Message"]);
            }
            // SetBRSVouchers reads its list from p1
            Assert.Equal(70, (long)Post("SetBRSVouchers", new { p1 = "[\"ok\",\"BRS\"]" })["RetValue"]);
            JToken props = Post("SetReportDefaultProperties", Req(new object[] { "ok", "Landscape" }));
            // This save answers its return value under obj and its rows under Tables, not under
            // RetValue.
            Assert.Equal(70, (long)props["obj"]);
            Assert.Equal("Landscape", (string)props["Tables"][0][0]["Saved"]);
            Assert.Equal("Budget", (string)Post("GetComperativeStmt", Req(new object[] { "ok", "Budget" }))["Tables"][0][0]["Saved"]);
        }

        private static void ReportDefinition()
        {
            // Deleting before inserting keeps exactly one report 9101 across reruns. Its name is
            // the PDF title checked below.
            Stack.Sql("CREATE TABLE IF NOT EXISTS adm_revenureports(reportid int, reportname text);"
                + "DELETE FROM adm_revenureports WHERE reportid = 9101; INSERT INTO adm_revenureports(reportid, reportname) VALUES (9101, 'Sales Register')");
        }

        /// <summary>
        /// HeaderText differs from ColumnName for the amount, so each export shows which of the two
        /// it writes.
        /// </summary>
        private static readonly string Columns = "[{\"ColumnName\":\"Item\",\"HeaderText\":\"Item\"},{\"ColumnName\":\"Amt\",\"HeaderText\":\"Amount\"}]";

        private static string Rows(params string[] items)
        {
            // Every row has two cells, the item and 12.50: Rows("Pen", "Pen", "Ink") gives three
            // rows.
            return JsonConvert.SerializeObject(items.Select(i => new { Cells = new[] { new { Text = i }, new { Text = "12.50" } } }));
        }

        private static string ExportReport(string type, string options = "")
        {
            // The options are spliced into a JSON object after ReportID, so any extra options must
            // start with a comma.
            JToken answer = Post("ExportReport", Req(new object[] { "2", "2", "2", "dd/MM/yyyy", "X" }, Rows("Pen", "Pen", "Ink"), Columns,
                "{\"Type\":\"" + type + "\",\"ReportID\":9101" + options + "}"));
            // m_Item1 holds the error text and is empty on success. m_Item2 holds the file name.
            Assert.Equal("", (string)answer["m_Item1"]);
            return Exported((string)answer["m_Item2"]);
        }

        [Fact]
        public void ExportReportWritesThePdfExcelOrCsvOfTheSentRows()
        {
            ReportDefinition();
            string pdf = ExportReport("PDF");
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("Sales Register", pdf);
            // PDF text is written in parentheses, so "(Ink" shows the last row reached the page as
            // text.
            Assert.Contains("(Ink", pdf);
            Assert.Contains("<Data ss:Type=\"String\">Ink</Data>", ExportReport("Excel"));
            Assert.Contains("Pen,12.50", ExportReport("OpenXML"));
        }

        [Fact]
        public void ExportReportStartsAPageForEachGroupWhenAskedTo()
        {
            ReportDefinition();
            // The trailing space keeps "/Count 1" from matching a larger count. Grouped by the
            // first column, Pen and Ink make two groups, so a page per group gives two pages.
            Assert.Contains("/Count 1 ", ExportReport("PDF", ",\"lst\":[0]"));
            Assert.Contains("/Count 2 ", ExportReport("PDF", ",\"lst\":[0],\"PrintDataOnSeperatePageBy\":\"GROUP\""));
        }

        private static void PrintData()
        {
            // Layout 404 answers no row, which is how the not-found case below is made.
            Proc("spRPT_GetPrintLayout", 5, "OPEN rs1 FOR SELECT 'Tax Invoice' AS \"Name\", p2::bigint AS \"DocPrintLayoutID\" WHERE p2 <> '404';");
            // With cost center 40977 and document 88, VoucherNo reads PRN-40977-88, showing both
            // reach the print data.
            Proc("spRPT_GetPrintData", 7, "OPEN rs1 FOR SELECT 'PRN-' || p1 || '-' || p2 AS \"VoucherNo\"; OPEN rs2 FOR SELECT 'Blue Pen' AS \"Product\", 2 AS \"Qty\";");
        }

        private static object[] Export(long costCenter, object id, string type, params object[] more)
        {
            // Index 2 is the layout ID. It is 5 by default, and the not-found case below swaps it
            // for 404.
            return new object[] { costCenter, id, 5, type, "2", "2", "2", "dd/MM/yyyy" }.Concat(more).ToArray();
        }

        [Fact]
        public void ExportVptPrintsTheDocumentToPdfOrExportsItToExcel()
        {
            PrintData();
            // The tables may already exist from other tests, so columns are added separately, and
            // old rows of this cost center are removed to keep one document.
            Stack.Sql(@"CREATE TABLE IF NOT EXISTS acc_docdetails(voucherno text, amount float);
ALTER TABLE acc_docdetails ADD COLUMN IF NOT EXISTS costcenterid bigint, ADD COLUMN IF NOT EXISTS docid bigint, ADD COLUMN IF NOT EXISTS docseqno int,
    ADD COLUMN IF NOT EXISTS docdate float, ADD COLUMN IF NOT EXISTS debitaccount bigint, ADD COLUMN IF NOT EXISTS creditaccount bigint;
CREATE TABLE IF NOT EXISTS acc_accounts(accountid bigint, accountname text);
DELETE FROM acc_docdetails WHERE costcenterid = 40977; DELETE FROM acc_accounts WHERE accountid IN (9311, 9312);
INSERT INTO acc_docdetails(costcenterid, docid, docseqno, voucherno, docdate, debitaccount, creditaccount, amount) VALUES (40977, 88, 1, 'JV-88', 46367, 9311, 9312, 250.75);
INSERT INTO acc_accounts(accountid, accountname) VALUES (9311, 'Cash Desk'), (9312, 'Rent Income');");
            // the company's preferences (read again by the session set-up) replace the request's date format
            Proc("spADM_GetGlobalPreferences", 2, "OPEN rs1 FOR SELECT 'Date Format' AS \"DBText\", 'yyyy.MM.dd' AS \"Value\";");
            try
            {
                JToken pdf = Post("ExportVPT", Req(Export(40977, "88", "PDF", "true", null, null)));
                Assert.Contains("(VoucherNo: PRN-40977-88)", Exported((string)pdf["m_Item2"]));
                Assert.DoesNotContain(Directory.GetFiles(Attachments, "*.xps", SearchOption.AllDirectories), f => f.Contains("DocExportPDF"));
                string csv = Exported((string)Post("ExportVPT", Req(Export(40977, "88", "EXCEL", "false", null, null)))["m_Item2"]);
                // The expected date is in yyyy.MM.dd, so the preference replaced the request's
                // dd/MM/yyyy.
                Assert.Contains("\"JV-88\",\"2026.12.13\"", csv);
                Assert.Contains("\"1\",\"Cash Desk\",\"Rent Income\",\"250.75\"", csv);
                object[] missing = Export(40977, "88", "PDF", "true", null, null);
                missing[2] = 404;
                Assert.Equal("Layout Not Found", (string)Post("ExportVPT", Req(missing))["m_Item1"]);
            }
            finally
            {
                // Restores the empty preferences even when an assertion fails, so later tests keep
                // the request's date format.
                Proc("spADM_GetGlobalPreferences", 2, "OPEN rs1 FOR SELECT 'x' AS \"DBText\", '1' AS \"Value\" WHERE false;");
            }
        }

        private static void AccountMaster()
        {
            // The quoted "ACC_Accounts" keeps its case in PostgreSQL and is a different table from
            // the unquoted acc_accounts used above. Feature 2 names it as its table.
            Stack.Sql(@"CREATE TABLE IF NOT EXISTS adm_features(featureid int, name text, isenabled int); ALTER TABLE adm_features ADD COLUMN IF NOT EXISTS tablename text;
CREATE TABLE IF NOT EXISTS ""ACC_Accounts""(""AccountID"" bigint); ALTER TABLE ""ACC_Accounts"" ADD COLUMN IF NOT EXISTS ""AccountName"" text, ADD COLUMN IF NOT EXISTS ""AccountCode"" text;
DELETE FROM adm_features WHERE featureid = 2; DELETE FROM ""ACC_Accounts"" WHERE ""AccountID"" = 9301;
INSERT INTO adm_features(featureid, name, tablename) VALUES (2, 'Accounts', 'ACC_Accounts');
INSERT INTO ""ACC_Accounts""(""AccountID"", ""AccountName"", ""AccountCode"") VALUES (9301, 'Melno Traders', 'AC-9301');");
        }

        [Fact]
        public void ExportPdfMastersPrintsTheRecordThroughPrintMasterOrExportsIt()
        {
            PrintData();
            AccountMaster();
            // The second result set links layout 5 to layout 6 with PrintContinue 1.
            Proc("spRPT_GetLocationPrintLayouts", 9, "OPEN rs1 FOR SELECT 'Card' AS \"Name\", 5::bigint AS \"DocPrintLayoutID\"; OPEN rs2 FOR SELECT 5::bigint AS \"DocPrintLayoutID\", 6::bigint AS \"PrintOtherVPT\", 1 AS \"PrintContinue\";");
            // One row per comma-separated ID: a list such as '5,6' answers "Layout 5" and "Layout
            // 6".
            Proc("spRPT_GetLayoutTemplates", 5, "OPEN rs1 FOR SELECT 'Layout ' || x AS \"Name\", x::bigint AS \"DocPrintLayoutID\" FROM unnest(string_to_array(p1, ',')) x;");
            // layout 5 goes on with its linked layout 6 (PrintContinue): both print into one file
            string pdf = Exported((string)Post("ExportPDF_Masters", Req(Export(2, 9301, "PDF")))["m_Item2"]);
            Assert.Contains("(Layout 5) Tj", pdf);
            Assert.Contains("(Layout 6) Tj", pdf);
            // Feature 2 and record 9301 reach the print data as PRN-2-9301.
            Assert.Contains("(VoucherNo: PRN-2-9301)", pdf);
            string master = Exported((string)Post("ExportPDF_Masters", Req(Export(2, 9301, "EXCEL")))["m_Item2"]);
            Assert.Contains("Melno Traders", master);
            Assert.Contains("AC-9301", master);
        }

        [Fact]
        public void VoucherExportPdfWritesTheRecordsPdf()
        {
            PrintData();
            AccountMaster();
            JToken answer = Post("VoucherExport_PDF", Req(new object[] { 2, true, "9301", 0, false, 5 }));
            // This action answers ErrorMsg and fileName instead of the m_Item pair.
            Assert.Equal("", (string)answer["ErrorMsg"]);
            Assert.Contains("Melno Traders", Exported((string)answer["fileName"]));
        }

        [Fact]
        public void BarCodePrintWritesTheLabelsQtyTimesWithTheOtherCode()
        {
            // Layout 31 is named 'Shelf' followed by p1, so item 703 makes the file name prefix
            // BarcodeShelf703_.
            Proc("spRPT_GetBarcodeDetails", 4, "OPEN rs1 FOR SELECT 31::bigint AS \"BarcodeLayoutID\", 'Shelf' || p1 AS \"Name\" UNION ALL SELECT 32, 'Box';");
            Proc("spRPT_GetBarcodePrintData", 5,
                "OPEN rs1 FOR SELECT 'P-' || p2 AS \"ProductCode\", 'B-' || p2 AS \"BarcodeID\", 'Blue Pen ' || p1 AS \"ProductName\";");
            // One second back allows for coarse file times. Only files written since then count,
            // because earlier runs leave files of the same prefix.
            DateTime start = DateTime.Now.AddSeconds(-1);
            JToken answer = Post("BarCodePrint", Req(new object[] { 703, 3, 31, "501", "2", "2", "2", "dd/MM/yyyy", "true", "true", "ALT-77" }));
            Assert.Equal("", (string)answer["m_Item1"]);
            string pdf = File.ReadAllText(new DirectoryInfo(Attachments).GetFiles("BarcodeShelf703_*.pdf").Where(f => f.LastWriteTime >= start).Single().FullName);
            // Splitting on the label text gives one more piece than it has matches. Quantity 3
            // must print the label three times.
            Assert.Equal(3, pdf.Split(new[] { "(ALT-77  ALT-77  Blue Pen 31)" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void EmailSmsReportQueuesTheMailWithItsPdfOrTheSms()
        {
            ReportDefinition();
            // Dropped and recreated so the queued rows counted come only from this test.
            Stack.Sql("DROP TABLE IF EXISTS rpt_test_notif; CREATE TABLE rpt_test_notif(kind text, feature text, report text, sendto text, attachment text, subject text, body text);");
            Proc("spRPT_GetEmailSMS", 5,
                "OPEN rs1 FOR SELECT p2::bigint AS \"TemplateID\", CASE WHEN p2 = '0' THEN '' ELSE 'boss@melno.test' END AS \"To\", 'Sales for #Login_UserName#' AS \"Subject\", 'Dear #Login_UserName#,' AS \"Body\";");
            // Of the 17 parameters, the kind, feature, report, recipient, attachment, subject and
            // body are kept.
            Proc("spCOM_SetNotifEventTemp", 17, "INSERT INTO rpt_test_notif VALUES (p1, p2, p3, p9, p13, p14, p15); \"RETURN_VALUE\" := 41;");
            Func<string, int, JToken> send = (type, template) => Post("EmailSMSReport", Req(new object[0], Rows("Pen"), Columns,
                "{\"Type\":\"" + type + "\",\"ReportID\":9101,\"TemplateID\":" + template + ",\"drTemplate\":{\"Login_UserName\":\"admin\"},\"Rows\":" + Rows("Pen") + "}"));

            Assert.Equal("Email Request Successfully Placed.", (string)send("Email", 12)["m_Item1"]);
            Assert.Equal("SMS Request Successfully Placed.", (string)send("SMS", 12)["m_Item1"]);
            // no recipient: nothing is queued
            Assert.Equal("Error In SMS Request.", (string)send("SMS", 0)["m_Item1"]);
            // Ordered by kind, the mail row comes first.
            var queued = Stack.Query("SELECT * FROM rpt_test_notif ORDER BY kind").Rows;
            Assert.Equal(2, queued.Count);
            Assert.Equal(new object[] { "1", "50", "9101", "boss@melno.test", "Sales for admin" }, new[] { "kind", "feature", "report", "sendto", "subject" }.Select(c => queued[0][c]));
            Assert.Contains("<td>Pen</td><td>12.50</td>", (string)queued[0]["body"]);
            // The mail's attachment column holds the path of the PDF. The SMS row has "0" there.
            Assert.StartsWith("%PDF", File.ReadAllText((string)queued[0]["attachment"]));
            // The SMS body is plain text: the template body, a newline, then the row's cells
            // joined with ", ".
            Assert.Equal("Dear admin,\nPen, 12.50", queued[1]["body"]);
            Assert.Equal("0", queued[1]["attachment"]);
        }

        private static JObject Gst(string action, string gstin, string otp = "", string data = "{\"b2b\":[]}")
        {
            string reply = (string)Post(action, Req(new object[] { "GSTR1", "melno", "RETSAVE", gstin, "122026", otp, "REQ-9" }, data))["apiRes"];
            // A missing apiRes means the call answered nothing, and null is returned.
            return reply == null ? null : JObject.Parse(reply);
        }

        [Fact]
        public void GstCallsCarryTheProvidersTokenAndTheTaxpayerHeaders()
        {
            // the stand-in answers a data call only with a token it issued to the authorization call before
            JObject post = Gst("GST_POSTData", "27ABCDE1234F1Z5"), put = Gst("GST_PUTData", "27ABCDE1234F1Z5", "5511"), get = Gst("GST_GetData", "27ABCDE1234F1Z5");
            Assert.Equal(new[] { "POST", "PUT", "GET" }, new[] { post, put, get }.Select(r => (string)r["method"]));
            Assert.All(new[] { post, put, get }, r => Assert.Matches("^Bearer [0-9a-f]{32}$", (string)r["headers"]["authorization"]));
            Assert.Equal("/gsp/gstr1", (string)post["path"]);
            // The state code 27 matches the first two characters of the GSTIN sent.
            Assert.Equal("27", (string)put["headers"]["state-cd"]);
            Assert.Equal("5511", (string)put["headers"]["otp"]);
            // The POST went with an empty OTP, and no otp header is sent for it.
            Assert.Null(post["headers"]["otp"]);
            Assert.Equal("{\"b2b\":[]}", (string)put["data"]);
            Assert.Equal("?action=RETSAVE&gstin=27ABCDE1234F1Z5&ret_period=122026", (string)get["query"]);
        }

        [Fact]
        public void GstRefusalComesBackAsTheBodyForPostAndPutButNullForGet()
        {
            // A four-character GSTIN is refused.
            Assert.Equal("invalid_gstin", (string)Gst("GST_POSTData", "27AB")["error"]);
            Assert.Equal("invalid_gstin", (string)Gst("GST_PUTData", "27AB")["error"]);
            Assert.Null(Gst("GST_GetData", "27AB"));
        }

        [Fact]
        public void PayslipWithoutItsLayoutAnswersLayoutNotFound()
        {
            PrintData();
            // Layout 404 has no row. This action answers a plain string with an "ErrorMessage:"
            // prefix.
            JToken answer = Post("GetPayslip", Req(new object[] { 0, true, "7,x;1", 0, false, 404, "2026-12-15", "not-encrypted" }));
            Assert.Equal("ErrorMessage:Layout Not Found", (string)answer);
        }
    }
}
