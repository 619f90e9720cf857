/*
 * Exercises the mobile app's MCommon endpoints end to end through Stack's Get, Post and Send
 * helpers, then compares the JSON each action answers. Before the calls, each test uses Proc and
 * Table to define the stored procedures and tables the action reads, with fixed result sets.
 * Procedures that log their arguments insert a row into m1_calls, and Calls reads those rows back
 * newest first, so a test can check what the controller passed in each position. UserJson and
 * Userarray build the signed-in user JSON that most actions take. Definition supplies the document
 * definition that the save and read tests build on, and some tests run another test first to reuse
 * its setup.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>The mobile app's endpoints (MCommonController, no token needed) with the procedures they call as test data.</summary>
    public class MobileTests : IClassFixture<Stack.FreshApp>
    {
        // The start-up procedures that any test's sign-in may reach first (the program keeps a procedure's parameters once read).
        public MobileTests()
        {
            // xUnit creates a new instance for every test, so this setup runs before each one. The
            // log table and the user procedure are made in both catalogs because sign-in may read
            // either, and IF NOT EXISTS lets the setup repeat without failing.
            foreach (string catalog in new[] { "PACT2C", "PACT2C1" })
            {
                // The serial id records insertion order, and Calls sorts on it so that Calls(x)[0]
                // is the latest call.
                Stack.Sql("CREATE TABLE IF NOT EXISTS m1_calls(id serial, proc text, args text)", catalog);
                // With n = -2 the two text parameters default to null and follow the cursor, so
                // callers may omit them. The user name echoes a1 and the password is empty.
                Proc(catalog, "spADM_GetClientUserDetails", -2, "SELECT a1 AS \"UserName\", '' AS \"Password\", 'Active' AS \"Status\"");
            }
            // EnableLocationWise is True and EnableDivisionWise is False; the due-date check in
            // the session test depends on both values.
            Proc("spADM_GetGlobalPreferences", 2, @"SELECT * FROM (VALUES ('EnableLocationWise', 'True'), ('EnableDivisionWise', 'False')) AS t(""DBText"", ""Value"")");
            Proc("spADM_GetAllListViewsDef", 2, "SELECT 1 AS \"ListViewID\"");
            // Logs its first three arguments joined by commas, so GetSessionManger for user 9,
            // role 4 and language 1 logs "9,4,1". It then opens three cursors for the ribbon
            // actions, a filler set and the feature rows.
            Proc("spADM_GetRibbonView", 6, "INSERT INTO m1_calls(proc, args) VALUES ('ribbon', a1 || ',' || a2 || ',' || a3)",
                "SELECT 101 AS \"FeatureActionID\", 'Sales' AS \"Name\"", "SELECT 1 AS \"T1\"", "SELECT 40990 AS \"FeatureID\", 'Add' AS \"Name\"");
        }

        /// <summary>A procedure with as many IN parameters (a1..an, text) as the caller sends; each SELECT of sets opens the next
        /// result set, any other text runs as a statement (e.g. "RETURN_VALUE" := 5).</summary>
        static void Proc(string name, int n, params string[] sets) => Proc("PACT2C1", name, n, sets);

        /// <summary>
        /// Builds a plpgsql procedure from n and sets. For example, Proc("p", 2, "SELECT 1")
        /// creates "p"(a1 text, a2 text, OUT rs1 refcursor, OUT "RETURN_VALUE" int) with body OPEN
        /// rs1 FOR SELECT 1. With n = -2 the order becomes rs1, RETURN_VALUE, then a1 and a2 with
        /// DEFAULT NULL.
        /// </summary>
        static void Proc(string catalog, string name, int n, params string[] sets)
        {
            // n < 0: the caller leaves some unsupplied (a null value): the IN parameters take defaults and follow the result sets
            string ins = string.Concat(Enumerable.Range(1, Math.Abs(n)).Select(i => "a" + i + " text" + (n < 0 ? " DEFAULT NULL" : "") + ", "));
            // Numbers one refcursor OUT parameter per SELECT entry in the order given (rs1, rs2,
            // ...); entries that are not SELECTs add no parameter.
            string outs = string.Concat(sets.Where(x => x.StartsWith("SELECT")).Select((x, i) => "OUT rs" + (i + 1) + " refcursor, "));
            // k counts SELECTs as the body is built, so the nth SELECT opens rsn, matching the OUT
            // numbering above. Any other entry is emitted as a plain statement, such as a
            // RETURN_VALUE assignment or an INSERT into m1_calls.
            int k = 0;
            string body = string.Concat(sets.Select(x => x.StartsWith("SELECT") ? "OPEN rs" + (++k) + " FOR " + x + "; " : x + "; "));
            // Drops the procedure first, because CREATE PROCEDURE cannot replace one whose OUT
            // list differs. For n < 0, TrimEnd strips the trailing ", " that ins leaves; for n >=
            // 0 the RETURN_VALUE parameter closes the list instead.
            Stack.Sql("DROP PROCEDURE IF EXISTS \"" + name + "\"; CREATE PROCEDURE \"" + name + "\"(" + (n < 0 ? outs + "OUT \"RETURN_VALUE\" int, " + ins.TrimEnd(',', ' ') : ins + outs + "OUT \"RETURN_VALUE\" int")
                + ") LANGUAGE plpgsql AS $$ BEGIN " + body + " END $$", catalog);
        }

        /// <summary>The arguments the procedures that log into m1_calls got, last first.</summary>
        static string[] Calls(string proc) => Stack.Query("SELECT args FROM m1_calls WHERE proc='" + proc + "' ORDER BY id DESC").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToArray();

        /// <summary>
        /// Get answers the raw body text, for checks that only look for a substring. GetJson and
        /// PostJson parse the reply through Stack.Json, and every path here is relative to
        /// api/MCommon/.
        /// </summary>
        static string Get(string path) => Stack.Get("api/MCommon/" + path, null).Content.ReadAsStringAsync().Result;
        static JToken GetJson(string path) => Stack.Json(Stack.Get("api/MCommon/" + path, null));
        static JToken PostJson(string path, object body) => Stack.Json(Stack.Post("api/MCommon/" + path, body, null));

        /// <summary>
        /// Query-string fragment naming company 1, user 1, role 1 and language 1, appended to
        /// actions that take the user as separate parameters.
        /// </summary>
        const string User = "CompanyIndex=1&UserID=1&RoleID=1&LanguageID=1";
        /// <summary>The signed-in user as the app sends it (Userarray), with the extra keys of an action ("DocNo", "12", ...).</summary>
        static string UserJson(params string[] extra)
        {
            // Default user keys as the app sends them; key names such as LocatiomID are used
            // exactly as the controller reads them.
            var user = new System.Collections.Generic.Dictionary<string, string>
            {
                ["CompanyID"] = "1", ["UserID"] = "1", ["UserName"] = "admin", ["RoleID"] = "1", ["LocatiomID"] = "0", ["DivisionID"] = "0", ["LangID"] = "1",
                ["AccountingDate"] = "01/Jan/2026", ["AccountingFromMonth"] = "1", ["AccountingToMonth"] = "12", ["CompanyName"] = "M1", ["CompanyGUID"] = "g",
                ["CCID"] = "40990", ["Password"] = "x", ["Action"] = "Save"
            };
            // extra holds name and value pairs that add or overwrite keys, for example ("DocNo",
            // "12"). An odd count makes extra[i + 1] throw IndexOutOfRangeException.
            for (int i = 0; i < extra.Length; i += 2)
                user[extra[i]] = extra[i + 1];
            // Serialized as one flat JSON object of strings, which tests pass as the Userarray
            // form field or URL-escape into a query.
            return JsonConvert.SerializeObject(user);
        }

        /// <summary>
        /// Built once with the defaults only. Tests that need extra keys, such as WarnonSave or
        /// DocPrefix, call UserJson themselves.
        /// </summary>
        static readonly string Userarray = UserJson();

        // spDOC_GetDocumentDefinition of document type 40990: a header text field (dcAlpha1 "Driver"), an extra field
        // (section 2: dcAlpha2 "Remarks"), the line grid's account and amount, table 1 the rule of the driver field (Action 3: warn),
        // table 3 the type (accounting), 4 the prefixes, 5 the link definitions, 7 the preferences, 8 the prefix parts.
        static void Definition()
        {
            // Eight text parameters and nine cursors. Set 0 holds the field rows keyed by
            // CostCenterColID: SectionID 1 is the header, 2 the extra field and 3 the grid. Every
            // IsMandatory is 0, so the driver field is required only through the rule in set 1.
            // The sets named T2 and T6 only fill their positions.
            Proc("spDOC_GetDocumentDefinition", 8,
                @"SELECT * FROM (VALUES (11, 'VoucherNo', 'No', 'TEXT', '', 0, 1, 0, 1), (12, 'DocDate', 'Date', 'DATE', '', 0, 1, 0, 1), (901, 'dcAlpha1', 'Driver', 'TEXT', 'none', 0, 1, 0, 1),
                    (904, 'dcAlpha2', 'Remarks', 'TEXT', '', 0, 2, 0, 1), (903, 'DebitAccount', 'Account', 'LISTBOX', '', 2, 3, 0, 1), (902, 'Amount', 'Amount', 'NUMERIC', '', 0, 3, 0, 1))
                    AS t(""CostCenterColID"", ""SysColumnName"", ""UserColumnName"", ""ColumnDataType"", ""UserDefaultValue"", ""ColumnCostCenterID"", ""SectionID"", ""IsMandatory"", ""IsVisible"")",
                "SELECT 901 AS \"CostCenterColID\", 'Driver = \"\"' AS \"Expression\", 3 AS \"ActionOptionID\", 'Driver is required' AS \"FailureMessage\"",
                "SELECT 2 AS \"T2\"", "SELECT 0 AS \"IsInventory\", 14 AS \"DocumentType\"",
                "SELECT 'M1-' AS \"Prefix\", 7 AS \"NextNo\"", "SELECT 31 AS \"DocumentLinkDefID\", 'Sales Order' AS \"DocumentName\"", "SELECT 6 AS \"T6\"",
                "SELECT 'ShowRemarks' AS \"PrefName\", 'True' AS \"PrefValue\"",
                @"SELECT * FROM (VALUES (true, '', 0, '', 'M1-'), (false, '', 0, 'YY', '/')) AS t(""Isdefault"", ""sysColumnName"", ""CCID"", ""Length"", ""Delimiter"")");
        }

        [Fact]
        public void DocumentDefinitionBuildsTheScreenModelAndReadsTheDocumentBack()
        {
            // Installs the document definition, then a document reader whose DocID depends on its
            // arguments.
            Definition();
            // DocID = 65 + a3 (the number), plus -1 for 'Previous', +1 for 'Next' and 0 otherwise.
            // For number 12: lostFocus gives 77, Next gives 78 and Previous gives 76, which the
            // navigation test checks.
            Proc("spDOC_GetAccDocument", 10,
                @"SELECT 65 + a3::int + CASE a4 WHEN 'Previous' THEN -1 WHEN 'Next' THEN 1 ELSE 0 END AS ""DocID"", 'M1-12' AS ""VoucherNo"", 'M1-' AS ""DocPrefix"", '12' AS ""DocNumber"", DATE '2026-03-04' AS ""DocDate"",
                    'Ravi' AS ""dcAlpha1"", 250.5 AS ""Amount"", 1 AS ""StatusID""");
            // Shared query for the definition actions; the Flag value selects which part of the
            // definition is answered.
            string q = "&CostCenterID=40990&LocID=0&DivID=0&UserName=admin&" + User;
            // Flag=0 answers the field rows in procedure order, so index 2 is the third row,
            // column 901 dcAlpha1.
            Assert.Equal("dcAlpha1", GetJson("GetCostCenterDefDetails?Flag=0" + q)[2]["SysColumnName"].ToString());
            // Flag=2 answers the document type set, DocumentType 14 (accounting).
            Assert.Equal("14", GetJson("GetCostCenterDefDetails?Flag=2" + q)[0]["DocumentType"].ToString());
            // NextNo 7 comes from the prefix set.
            Assert.Equal("7", GetJson("FillDocumentPrefix?EmpCode=0" + q)[0]["NextNo"].ToString());
            // The dynamic prefix answers the prefix-part rows, whose first row has 'M1-' as its
            // Delimiter.
            Assert.Equal("M1-", GetJson("FillDynamicDocumentPrefix?EmpCode=0" + q)[0]["Delimiter"].ToString());
            // barcode, PDT, signature and dot-matrix reading are on for the "company~document" pairs Web.config lists (none here)
            foreach (string option in new[] { "ReadItemByBarCode", "ReadItemByPDT", "SignatureDoc", "DotMatrixPrint" })
                Assert.Equal("No Record Found", GetJson(option + "?CompanyIndex=1&CostCenterID=40990").ToString());
            // The answer's PDFPrintPath is "1"; this test sets up nothing else that it depends on.
            Assert.Equal("1", GetJson("PDFPrintPath?CompanyIndex=1&CostCenterID=40990")["PDFPrintPath"].ToString());

            // the screen model built from the definition loads document M1-12 and hands its header field back
            JToken doc = GetJson("PreviousDocument?Userarray=" + Uri.EscapeDataString(Userarray) + "&DocPrefix=M1-&DocNo=12&DocAction=lostFocus");
            // DDocID 77 is 65 + 12 with lostFocus, which adds nothing, so the action passed number
            // 12 in a3 and no Previous or Next.
            Assert.Equal("77", doc[0][0]["DDocID"].ToString());
            Assert.Equal("M1-12", doc[0][0]["VoucherNo"].ToString());
            // Header fields come back keyed by their CostCenterColID: 901 is dcAlpha1, which holds
            // the value the procedure returned.
            Assert.Equal("Ravi", doc[0][0]["901"].ToString());
            // The procedure's date value comes back formatted as dd/MMM/yyyy.
            Assert.Equal("04/Mar/2026", doc[0][0]["DocDate"].ToString());
            // GetDocumentData answers the procedure's columns under their own names, so dcAlpha1
            // appears as a plain key and value.
            Assert.Contains("\"dcAlpha1\":\"Ravi\"", Get("GetDocumentData?CompanyIndex=1&CostCenterID=40990&DocPrefix=M1-&DocNumber=12&LockWhere=-1&IsInv=false&UserID=1&RoleID=1"
                + "&UserName=admin&LanguageID=1&Flag=0"));
        }
    
        // PostSaveDocument hands the app's document XML to spDOC_PostVoucherSave and answers its message and new node.
        // SuspendDocument (web service, XML or JSON request) checks the key and the owner's password, finds the voucher's
        // document and suspends it through the procedure of its kind; the document web service checks the password alike.
        [Fact]
        public void PostSaveAndSuspendDocument()
        {
            // The constructor made m1_calls only in the catalogs it loops over; this repeats the
            // create for the default catalog Stack.Sql uses.
            Stack.Sql("CREATE TABLE IF NOT EXISTS m1_calls(id serial, proc text, args text)");
            // Eighteen defaulted parameters, so the caller may pass fewer. It logs a1, a5, a6 and
            // a13, which the assertion below shows are the cost centre 40990, the document date,
            // the document XML and RefNodeID 44.
            Proc("spDOC_PostVoucherSave", -18,   // the company GUID is the one the session holds (null before a save)
                "INSERT INTO m1_calls(proc, args) VALUES ('post', a1 || ' ' || a5 || ' ' || a6 || ' ' || a13)",
                "SELECT 'Posted' AS \"ErrorMessage\"", "\"RETURN_VALUE\" := 612");
            // [0][0] is the first row of the first part of the answer, which carries msg and type.
            JToken posted = PostJson("PostSaveDocument", new
            {
                Userarray = UserJson("DocDate", "04/Mar/2026", "RefNodeID", "44"), DocumentXml = "<XML><Row Qty=\"2\"/></XML>", ActivityJson = "", IsOfflineDoc = 0
            })[0][0];
            // msg is the procedure's ErrorMessage and type is its RETURN_VALUE of 612.
            Assert.Equal("Posted 612", posted["msg"] + " " + posted["type"]);
            // The XML reaches the procedure as the app sent it.
            Assert.Equal("40990 04/Mar/2026 <XML><Row Qty=\"2\"/></XML> 44", Calls("post")[0]);

            // Replaces the sign-in procedure in both catalogs so that owner m1user has password pw
            // and UserID 9.
            foreach (string catalog in new[] { "PACT2C", "PACT2C1" })
                Proc(catalog, "spADM_GetClientUserDetails", -2, "SELECT a1 AS \"UserName\", 'pw' AS \"Password\", 'Active' AS \"Status\", 9 AS \"UserID\"");
            // Table only adds missing columns, because other tests may have created these tables
            // with different ones.
            Table("adm_userrolemap", "userid int, username text");
            Table("acc_docdetails", "costcenterid int, docid int, docprefix text, docnumber text, voucherno text");
            Table("inv_docdetails", "costcenterid int, docid int, docprefix text, docnumber text, voucherno text");
            // Deleting before inserting keeps one row each for m1user and voucher M1-12 when tests
            // repeat.
            Stack.Sql(@"DELETE FROM adm_userrolemap WHERE username = 'm1user'; INSERT INTO adm_userrolemap(userid, username) VALUES (9, 'm1user');
                DELETE FROM acc_docdetails WHERE voucherno = 'M1-12'; INSERT INTO acc_docdetails(costcenterid, docid, docprefix, docnumber, voucherno) VALUES (40990, 77, 'M1-', '12', 'M1-12')");
            // a3 || a4 is the prefix and number (M1-12), a8 is the owner and a5 the remarks, so
            // the message shows what the action resolved from the voucher.
            Proc("spDOC_SuspendAccDocument", 9, "SELECT 'Suspended ' || a3 || a4 || ' by ' || a8 || ': ' || a5 AS \"ErrorMessage\"", "\"RETURN_VALUE\" := 1");
            // Sends a SuspendDocument XML request with the given key, password and voucher and
            // returns msg, which wraps the answer in <SuspendDocument> tags.
            Func<string, string, string, string> suspend = (key, password, voucher) => PostJson("SuspendDocument", new
            {
                DocRequest = "<SuspendDocument><CompanyIndex>1</CompanyIndex><Owner>m1user</Owner><Password>" + password + "</Password><VoucherNo>" + voucher
                    + "</VoucherNo><Remarks>Damaged</Remarks><Key>" + key + "</Key></SuspendDocument>"
            })[0]["msg"].ToString();
            // The key that the assertions below show the action accepts; any other value gets the
            // authentication-key message.
            const string Key = "Development-only signing key, replace it on a real server.";
            // Key, password and voucher all match, so the suspend procedure runs and its message
            // comes back.
            Assert.Equal("<SuspendDocument>Suspended M1-12 by m1user: Damaged</SuspendDocument>", suspend(Key, "pw", "M1-12"));
            // M1-99 has no row in acc_docdetails, so the voucher is not found.
            Assert.Equal("<SuspendDocument>Wrong VoucherNo</SuspendDocument>", suspend(Key, "pw", "M1-99"));
            // The password differs from 'pw', which the sign-in procedure returns.
            Assert.Equal("<SuspendDocument>Invalid Credentials</SuspendDocument>", suspend(Key, "bad", "M1-12"));
            // With the wrong key the answer is the authentication-key message, even though the
            // password is right.
            Assert.Equal("<SuspendDocument>Please check the Authentication key</SuspendDocument>", suspend("guess", "pw", "M1-12"));
            // the document web service (SetDocument by POST, SetDocumentData by GET) checks the owner's password alike
            Assert.Equal("<SetDocument>Invalid Credentials</SetDocument>", PostJson("SetDocument", new { DocRequest = "<SetDocument><CompanyIndex>1</CompanyIndex>"
                + "<Owner>m1user</Owner><Password>bad</Password><CostCenterID>40990</CostCenterID></SetDocument>" })[0]["msg"].ToString());
            // SetDocumentData takes the same request as JSON in sRequest, and gives the same
            // refusal for a bad password.
            Assert.Equal("<SetDocument>Invalid Credentials</SetDocument>", GetJson("SetDocumentData?sRequest=" + Uri.EscapeDataString(
                "{\"SetDocument\":{\"CompanyIndex\":\"1\",\"Owner\":\"m1user\",\"Password\":\"bad\",\"CostCenterID\":\"40990\"}}"))[0]["msg"].ToString());
            // The JSON form of the suspend request succeeds like the XML one; the remarks "Late"
            // show it is a new call.
            Assert.Equal("<SuspendDocument>Suspended M1-12 by m1user: Late</SuspendDocument>", GetJson("SuspendDocumentData?sRequest=" + Uri.EscapeDataString(JsonConvert.SerializeObject(
                new { SuspendDocument = new { CompanyIndex = "1", Owner = "m1user", Password = "pw", VoucherNo = "M1-12", Remarks = "Late", Key = Key } })))[0]["msg"].ToString());
        }

        // An attachment the app uploads (base64) lands in the application's Attachments folder under a new name.
        [Fact]
        public void UploadedAttachmentIsStored()
        {
            // The file content goes base64-encoded in the guid field and ChkType gives the
            // extension; the answer is the stored file name.
            string name = PostJson("DocUploadImage", new { Userarray = "1~1~admin~1~1", guid = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("m1 note")), ChkType = "txt" }).ToString();
            // The stored name differs from anything sent but keeps the requested extension.
            Assert.EndsWith(".txt", name);
            // The bytes are decoded back to the original text under Stack.Web/Attachments.
            Assert.Equal("m1 note", System.IO.File.ReadAllText(System.IO.Path.Combine(Stack.Web, "Attachments", name)));
        }

        // Previous/next through the screen model (the procedure is asked for "Previous"/"Next" of M1-12), the documents to link
        // with their dimension names (spDOC_GetLinkDetails, spCom_GetCostCenterSummary), a selective link's lines, the lines a
        // checked pending document copies in, and delete answering the procedure's message.
        [Fact]
        public void DocumentNavigationLinksAndDelete()
        {
            // Runs the first test to install the definition and the document reader whose DocID
            // shifts by DocAction.
            DocumentDefinitionBuildsTheScreenModelAndReadsTheDocumentBack();
            // The action reads PNArray from the body of a GET, so Stack.Send is used to attach a
            // body to the GET request.
            JToken next = Stack.Json(Stack.Send(System.Net.Http.HttpMethod.Get, "api/MCommon/PreviousNextDocument",   // [HttpGet] with [FromBody]
                new { PNArray = UserJson("DocNo", "12", "DocPrefix", "M1-", "DocAction", "Next") }, null));
            // 78 = 65 + 12 + 1, so Next reached the procedure as 'Next'.
            Assert.Equal("78", next[0][0]["DDocID"].ToString());
            JToken prev = GetJson("PreviousDocument?Userarray=" + Uri.EscapeDataString(Userarray) + "&DocPrefix=M1-&DocNo=12&DocAction=Prev");
            // 76 = 65 + 12 - 1; the procedure only lowers the id for 'Previous', so the app's
            // "Prev" reaches it as 'Previous'.
            Assert.Equal("76", prev[0][0]["DDocID"].ToString());

            // Returns one pending document, 88, whose voucher number is 'SO-' || a2, so a2 carries
            // SelectedValue 31.
            Proc("spDOC_GetLinkDetails", 7, "SELECT 88 AS \"DocID\", 'SO-' || a2 AS voucherno");
            // The summary row for node 88 has two dimension names; -16 makes all sixteen
            // parameters optional.
            Proc("spCom_GetCostCenterSummary", -16, "SELECT 88 AS \"NodeID\", 'North' AS \"CCNAME1\", 'Ravi' AS \"CCNAME2\"");
            JToken links = GetJson("GetLinkedDocuments?SelectedValue=31&DocDate=2026-03-04&DueDate=-1&CompanyIndex=1&CCID=40990&UserID=1&LanguageID=1&RoleID=1"
                + "&UserName=admin&LocID=0&DivID=0&DrAcc=3&CrAcc=0&DimWhere=-1&SelectedDocID=0");
            // a2 is the link definition 31 chosen in the request.
            Assert.Equal("SO-31", links[0]["voucherno"].ToString());
            // VoucherDetails joins the summary's name columns with "  -  ", matched to the
            // document by id 88.
            Assert.Equal("North  -  Ravi", links[0]["VoucherDetails"].ToString());

            // selective link: the lines of the chosen document, with the names of their accounts
            Proc("spDOC_GetLinkDocDetails", 6, "SELECT 88 AS \"DocID\", 3 AS \"DebitAccount_Key\", '' AS \"DebitAccount\", 120.0 AS \"Amount\"");
            // Answers node a3 as 'Cash', so the account name is looked up by the key 3 sent in a3.
            Proc("spCOM_GetCostCenterListViewDataByIDs", 5, "SELECT a3::int AS \"NodeID\", 'Cash' AS \"Name\"");
            // Single() requires exactly one line, the one returned by spDOC_GetLinkDocDetails.
            JToken line = PostJson("SelectiveLinkData", new
            {
                VNo = "88", DocLinkDefID = 31, CCID = 40990, GridData = "-1", CompanyIndex = 1, UserID = 1, LanguageID = 1, RoleID = 1, UserName = "admin", DimWhere = "{}"
            }).Single();
            // 120.0 is serialized as 120.
            Assert.Equal("88 3 Cash 120", line["VoucherNo"] + " " + line["DebitAccount_Key"] + " " + line["DebitAccount"] + " " + line["Amount"]);
            // checking a pending document copies its lines into the document's grid
            JToken copied = GetJson("GetLinkDocumentCheckedData?drpValue=31&ChkName=SO-31&ChkValue=88&IsChecked=true&GridData=-1&CompanyIndex=1&CCID=40990&UserID=1"
                + "&LanguageID=1&RoleID=1&UserName=admin&IsOffline=false")[2].Single();
            // LinkedDocID is the checked document 88 given in ChkValue.
            Assert.Equal("88 3 120", copied["LinkedDocID"] + " " + copied["DebitAccount_Key"] + " " + copied["Amount"]);

            // Uses a2 || a3 as the prefix and number, so the message shows which document the
            // action asked to delete.
            Proc("spDOC_DeleteAccDocument", 9, "SELECT 'Document ' || a2 || a3 || ' deleted' AS \"ErrorMessage\"", "\"RETURN_VALUE\" := 1");
            // The answer is the procedure's message prefixed with "DeleteMessage:".
            Assert.Equal("DeleteMessage:Document M1-12 deleted", GetJson("DeleteDocument?Userarray="
                + Uri.EscapeDataString(UserJson("DocPrefix", "M1-", "DocNo", "12", "LockWhere", "-1", "IsInventory", "false"))).ToString());
        }

        /// <summary>
        /// Posts a save with number, driver and remarks as variables. Keys are CostCenterColIDs
        /// from Definition: 11 is the number with 11txt its prefix, 12 the date, 901 the driver and
        /// 904 the remarks. One grid line puts 250.5 on account 3. user defaults to Userarray, and
        /// [0][0] is the row with msg and type.
        /// </summary>
        static JToken Save(string number, string remarks, string driver = "Ravi", string user = null) => PostJson("SaveDocument", new
        {
            Userarray = user ?? Userarray, StaticfieldsJson = "{\"11\":\"" + number + "\",\"11txt\":\"M1-\",\"12\":\"04/Mar/2026\",\"901\":\"" + driver + "\"}",
            HeaderfieldsJson = "{\"904\":\"" + remarks + "\"}", lineitems = "[{\"DebitAccount_Key\":\"3\",\"Amount\":\"250.5\"}]", Footeritems = "NoData",
            DDocID = 0, DVoucherNo = "-1", ccguid = "", guid = "", BillWiseXml = "-1", ActivityJson = "-1"
        })[0][0];

        // SaveDocument fills the screen model from the app's fields and saves it (spDOC_SetTempAccDocument): the saved number,
        // the procedure's refusal, or "Error While Saving" when it saves nothing and says nothing (SaveDocument1 alike, by GET);
        // asked to warn (WarnonSave), a field whose rule holds (no driver) warns with its message instead of saving.
        [Fact]
        public void SaveDocumentAnswersTheSavedNumberOrTheRefusal()
        {
            // The save builds its model from this definition, including the driver rule with
            // Action 3 that WarnonSave evaluates.
            Definition();
            Stack.Sql("CREATE TABLE IF NOT EXISTS m1_calls(id serial, proc text, args text)");
            // Logs prefix plus number (a3 || a4), the date (a5) and the document XML (a8).
            Proc("spDOC_SetTempAccDocument", 23, "INSERT INTO m1_calls(proc, args) VALUES ('acc', a3 || a4 || ' ' || a5 || ' ' || a8)",
                "SELECT 'M1-' || a4 AS \"VoucherNo\", 369 AS \"StatusID\", CASE WHEN a4 = '13' THEN 'Number 13 is locked' ELSE '' END AS \"ErrorMessage\"",
                "\"RETURN_VALUE\" := CASE a4 WHEN '13' THEN -999 WHEN '14' THEN 0 ELSE 501 END");
            // Number 12 takes the ELSE branch, so the save reports 501 as both type and
            // SavedDocID.
            JToken saved = Save("12", "Urgent");
            Assert.Equal("501", saved["type"].ToString());
            Assert.Equal("501", saved["SavedDocID"].ToString());
            Assert.Equal("M1-12", saved["SavedVoucherNo"].ToString());
            Assert.Equal("369", saved["SavedStatusID"].ToString());
            string call = Calls("acc")[0];
            // The document XML starts with a Row element for the grid line.
            Assert.StartsWith("M1-12 04/Mar/2026 <DocumentXML><Row>", call);
            // The credit account is not in the line, yet it is sent as "0" alongside the debit
            // account and amount.
            Assert.Contains("DebitAccount=\"3\" CreditAccount=\"0\" Amount=\"250.5\"", call);
            // Header and extra fields are sent as a column='value' list, dcAlpha1 from field 901
            // and dcAlpha2 from 904.
            Assert.Contains("dcAlpha1='Ravi', dcAlpha2='Urgent'", call);

            // Number 13: the refusal message and -999 come back unchanged.
            Assert.Equal("Number 13 is locked", Save("13", "")["msg"].ToString());
            Assert.Equal("-999", Save("13", "")["type"].ToString());
            // Number 14 returns 0 with an empty message, so the action answers "Error While
            // Saving" itself.
            Assert.Equal("Error While Saving", Save("14", "")["msg"].ToString());
            // Empty driver with WarnonSave -1: the rule Driver = "" holds, so the answer is its
            // FailureMessage with a "Warning: " prefix and type -1.
            JToken warned = Save("15", "", "", UserJson("WarnonSave", "-1"));
            Assert.Equal("Warning: Driver is required -1", warned["msg"] + " " + warned["type"]);
            // Must be checked before the next save of 15: the warning stopped the save, so no
            // M1-15 call was logged.
            Assert.DoesNotContain(Calls("acc"), c => c.StartsWith("M1-15"));
            // With a driver the rule fails and the same request saves as 501.
            Assert.Equal("501", Save("15", "", "Ravi", UserJson("WarnonSave", "-1"))["type"].ToString());

            // SaveDocument1: the same save with the fields in the query string
            JToken saved1 = GetJson("SaveDocument1?Userarray=" + Uri.EscapeDataString(Userarray) + "&StaticfieldsJson="
                + Uri.EscapeDataString("{\"11\":\"16\",\"11txt\":\"M1-\",\"12\":\"04/Mar/2026\",\"901\":\"Ravi\"}") + "&HeaderfieldsJson=" + Uri.EscapeDataString("{\"904\":\"Q\"}")
                + "&lineitems=" + Uri.EscapeDataString("[{\"DebitAccount_Key\":\"3\",\"Amount\":\"99\"}]") + "&Footeritems=NoData&DDocID=0&DVoucherNo=-1&ccguid=-1&guid=-1"
                + "&IsOfflineDoc=0&ActivityJson=-1&sBillWiseXml=-1")[0][0];
            // The GET form passes the same fields in the query, number 16 with amount 99, and
            // saves the same way.
            Assert.Equal("501", saved1["type"].ToString());
            // Calls is read again after the save, so [0] is this call, with number 16 and amount
            // 99.
            Assert.StartsWith("M1-16 04/Mar/2026", Calls("acc")[0]);
            Assert.Contains("Amount=\"99\"", Calls("acc")[0]);
        }

        // The approvals lists are reports of adm_revenureports (UnApprovedDoc / UnApprovedDocDetails of Web.config, the ESS one
        // by name): their columns and rows, the detail only the voucher's.
        // Approve/Reject of a voucher loads its document into the screen model and sets its status (369/372) with the
        // workflow of the type; a message asking to contact the administrator is type -1, no document is type 2.
        [Fact]
        public void ApprovalsListAndApproveOrRejectByWorkflow()
        {
            // Runs the first test so that voucher M1-12 loads as DocID 77, the id that
            // spDOC_SetDocStatus logs below.
            DocumentDefinitionBuildsTheScreenModelAndReadsTheDocumentBack();
            // Three report rows; the workflow tables link cost centre 40990 to workflow 5 for role
            // 4.
            Stack.Sql(@"CREATE TABLE IF NOT EXISTS m1_calls(id serial, proc text, args text);
                CREATE TABLE IF NOT EXISTS adm_revenureports(reportid int, reportname text); DELETE FROM adm_revenureports WHERE reportid IN (9401, 9402, 9403);
                INSERT INTO adm_revenureports VALUES (9401, 'UnApproved Documents'), (9402, 'UnApproved Document Details'), (9403, 'M1 Leave Approvals');
                CREATE TABLE IF NOT EXISTS com_workflow(workflowid int, roleid int, userid int); CREATE TABLE IF NOT EXISTS com_workflowdef(workflowid int, costcenterid int);
                DELETE FROM com_workflowdef WHERE costcenterid = 40990; INSERT INTO com_workflowdef VALUES (5, 40990);
                DELETE FROM com_workflow WHERE workflowid = 5; INSERT INTO com_workflow VALUES (5, 4, 0);");
            // The approving user m1user has UserID 9 and role 4, the role that workflow 5 lists.
            Proc("spADM_GetClientUserDetails", -2, "SELECT a1 AS \"UserName\", 9 AS \"UserID\", 4 AS \"RoleID\", 1 AS \"DefaultLanguage\", 'm@x' AS \"Email1\"");
            // The report definition is empty, so the columns come from the data rows below.
            Proc("spRPT_GetReport", 5, "SELECT 'Unapproved' AS \"ReportName\", '' AS \"ReportDefnXML\", '' AS \"DefaultPreferences\"");
            // Two unapproved vouchers, M1-12 and M1-15, with their creators.
            Proc("spRPT_GetReportData", 6, @"SELECT * FROM (VALUES ('M1-12', 'Ravi'), ('M1-15', 'Anu')) AS t(""VoucherNo"", ""CreatedBy"")");
            // each voucher's document and screen: the first of its rows (TOP 1)
            Table("inv_docdetails", "costcenterid int, docprefix text, docnumber text, voucherno text");
            Table("adm_ribbonview", "featureid int, screenname text, tabid int");
            // M1-15 has two identical rows; only the first is used, so the list row is not
            // doubled. Its screen name and tab come from adm_ribbonview for feature 40990.
            Stack.Sql(@"DELETE FROM inv_docdetails WHERE voucherno = 'M1-15'; INSERT INTO inv_docdetails(costcenterid, docprefix, docnumber, voucherno) VALUES (40990, 'M1-', '15', 'M1-15'), (40990, 'M1-', '15', 'M1-15');
                DELETE FROM adm_ribbonview WHERE featureid = 40990; INSERT INTO adm_ribbonview VALUES (40990, 'Receipts', 7)");
            JToken list = GetJson("ApprovalsData?CompanyIndex=1&UserID=9&UserName=m1user&AccDate=2026-01-01&AccMonth=1&LocID=0");
            // The headers are the data columns in order.
            Assert.Equal("VoucherNo,CreatedBy", string.Join(",", list[0].Select(h => h["HeaderText"])));
            // The M1-15 row gains the cost centre, screen name, prefix, number and tab after its
            // own two columns.
            Assert.Equal("M1-15 Anu 40990 Receipts M1- 15 7", string.Join(" ", ((JObject)list[1][1]).Properties().Select(p => p.Value)));
            // M1-12 has no inv_docdetails row, so its row gets no CostCenterID.
            Assert.Null(list[1][0]["CostCenterID"]);
            JToken detail = GetJson("DetailApprovalData?CompanyIndex=1&VoucherNo=M1-15&UserID=9&UserName=m1user&AccDate=2026-01-01&AccMonth=1&LocID=0");
            // The last part of the detail holds only the requested voucher's row, although the
            // data procedure returns both.
            Assert.Equal("Anu", detail.Last.Single()["CreatedBy"].ToString());
            // The ESS list names its report by ReportName (9403) and otherwise returns the same
            // data rows.
            JToken ess = GetJson("ESSApprovalData?CompanyIndex=1&ReportName=M1%20Leave%20Approvals&UserID=9&UserName=m1user&AccDate=2026-01-01&AccMonth=1&LocID=0&RoleID=4");
            Assert.Equal("M1-12 Ravi", ess[1][0]["VoucherNo"] + " " + ess[1][0]["CreatedBy"]);

            // Maps voucher M1-12 to cost centre 40990, prefix M1- and number 12, which loads DocID
            // 77.
            Proc("spDOC_GetDocumentDetailsByVoucherNo", 4, "SELECT 40990 AS \"CostCenterId\", 'M1-' AS \"DocPrefix\", '12' AS \"DocNumber\"");
            // Logs the document (a2), status (a3), comment (a4) and workflow (a6).
            Proc("spDOC_SetDocStatus", 10, "INSERT INTO m1_calls(proc, args) VALUES ('status', a2 || ',' || a3 || ',' || a4 || ',' || a6)",
                "SELECT CASE a3 WHEN '369' THEN 'Document approved' ELSE 'Please contact administrator' END AS \"ErrorMessage\"", "\"RETURN_VALUE\" := 1");
            string q = "&strDocument=" + Uri.EscapeDataString("{\"VoucherNo\":\"M1-12\"}") + "&Comment=Looks%20fine&UserID=9&UserName=m1user&LangID=1&RoleID=4";
            // Approve sets status 369, and the answer type is 1 with the procedure's message.
            JToken approved = GetJson("SaveUnApprovedDocument?CompanyIndex=1&Status=Approve" + q);
            Assert.Equal("1", approved["type"].ToString());
            Assert.Equal("Document approved", approved["msg"].ToString());
            // 77 is the loaded document and 5 is the workflow found for role 4 on cost centre
            // 40990.
            Assert.Equal("77,369,Looks fine,5", Calls("status")[0]);
            // Reject sends 372, so the procedure asks to contact the administrator, which the
            // action answers as type -1.
            Assert.Equal("-1", GetJson("SaveUnApprovedDocument?CompanyIndex=1&Status=Reject" + q)["type"].ToString());
            Assert.Equal("77,372,Looks fine,5", Calls("status")[0]);
            // An empty strDocument names no voucher, so no document loads and type is 2.
            Assert.Equal("2", GetJson("SaveUnApprovedDocument?CompanyIndex=1&Status=Approve&strDocument=%22%22&Comment=-1&UserID=9&UserName=m1user&LangID=1&RoleID=4")["type"].ToString());
        }

        // Start-up: GetSessionManger reads the ribbon of the role, SetSessionManager signs in (only with the
        // right password) and reads the global preferences, GetUserDetails_StoreToSession (HttpContext session) reloads the signed-in user.
        [Fact]
        public void SessionStartUpSignsInReadsPreferencesAndRibbon()
        {
            // Both catalogs log each user read, so Calls("user") shows which name was read last.
            foreach (string catalog in new[] { "PACT2C", "PACT2C1" })   // the sign-in reads the main database (company 0), then the company's
            {
                Stack.Sql("CREATE TABLE IF NOT EXISTS m1_calls(id serial, proc text, args text)", catalog);
                // Besides the user row it opens a company set, a filler and location 7, the
                // location the due-date call should receive.
                Proc(catalog, "spADM_GetClientUserDetails", -2, "INSERT INTO m1_calls(proc, args) VALUES ('user', a1)",
                    "SELECT a1 AS \"UserName\", 'pw' AS \"Password\", 'Active' AS \"Status\", 9 AS \"UserID\", 4 AS \"RoleID\", 1 AS \"DefaultLanguage\", 'm@x' AS \"Email1\"",
                    "SELECT 1 AS \"CompanyIndex\"", "SELECT 1 AS \"T2\"", "SELECT 7 AS \"NodeID\", 'Loc7' AS \"Name\"");
            }
            // Logs a2 and a3, the location and division the action passes.
            Proc("spDOC_GetDocDueDate", 6, "INSERT INTO m1_calls(proc, args) VALUES ('due', a2 || ',' || a3)", "SELECT DATE '2026-02-04' AS \"DueDate\"");

            // 204 means the action answered with no content; its work shows only in the ribbon
            // log.
            Assert.Equal(204, (int)Stack.Get("api/MCommon/GetSessionManger?UserID=9&RoleID=4&LanguageID=1&CompanyIndex=1", null).StatusCode);
            // The ribbon procedure was called with user 9, role 4 and language 1, set up by the
            // constructor.
            Assert.Equal("9,4,1", Calls("ribbon")[0]);
            // Wrong password: the sign-in still answers 204, so only the next reload shows whether
            // the session took it.
            Assert.Equal(204, (int)Stack.Post("api/MCommon/SetSessionManager?CompanyIndex=1&UserName=m1bad&pass=wrong", "", null).StatusCode);
            Assert.Equal(204, (int)Stack.Get("api/MCommon/GetUserDetails_StoreToSession", null).StatusCode);
            // After the refused sign-in, the latest user read is not m1bad.
            Assert.NotEqual("m1bad", Calls("user")[0]);
            // With the matching password, the session keeps m1user and the reload reads it.
            Assert.Equal(204, (int)Stack.Post("api/MCommon/SetSessionManager?CompanyIndex=1&UserName=m1user&pass=pw", "", null).StatusCode);
            Assert.Equal(204, (int)Stack.Get("api/MCommon/GetUserDetails_StoreToSession", null).StatusCode);
            Assert.Equal("m1user", Calls("user")[0]);
            // Reads the global preferences into the session; the due-date call below depends on
            // this step.
            Assert.Equal(204, (int)Stack.Post("api/MCommon/FillSessionMangerPreferences", "", null).StatusCode);

            // EnableLocationWise (a global preference) sends the location to the due-date procedure, the division stays 0
            Assert.Contains("2026-02-04", Get("GetDueDate?NodeId=5&dt=2026-01-05&IsPurchase=false&LocationID=7&DivisionID=3&CompanyIndex=1&UserID=9&LanguageID=1&RoleID=4"));
            // DivisionID=3 was sent, but EnableDivisionWise is False, so division 0 goes to the
            // procedure; location 7 passes because EnableLocationWise is True.
            Assert.Equal("7,0", Calls("due")[0]);
        }

        /// <summary>A table of the company database with (at least) these columns ("name type, ..."): other tests may have made it with others.</summary>
        static void Table(string name, string columns) => Stack.Sql("CREATE TABLE IF NOT EXISTS " + name + "(); " + string.Concat(columns.Split(',')
            .Select(c => "ALTER TABLE " + name + " ADD COLUMN IF NOT EXISTS " + c.Trim() + "; ")));

        // Masters the document screen picks from: lookups, document types, currencies and rates, batch-wise products and their
        // unit, favourites (the relevant one marked), batch stock and quick batch, the account list and product catalogue (items under their
        // groups) and product images, each from the company's tables.
        [Fact]
        public void MasterListsAnswerTheirRows()
        {
            // Only missing columns are added; columns are split on commas, so a column type must
            // not itself contain a comma.
            Table("com_lookup", "nodeid int, name text, lookuptype int");
            Table("adm_documenttypes", "costcenterid int, documentname text");
            Table("com_currency", "currencyid int, name text");
            Table("inv_product", "productid int, productcode text, productname text, producttypeid int, uomid int, packing text, statusid int, depth int, isgroup boolean, parentid int, lft int");
            Table("inv_productextended", "productid int, ptalpha1 text");
            Table("inv_producttypes", "producttypeid int, resourceid int");
            Table("acc_accounts", "accountid int, accountcode text, accountname text, debitdays int, debitlimit float, statusid int, depth int, isgroup boolean, parentid int, accounttypeid int, isbillwise boolean, lft int");
            Table("acc_accounttypes", "accounttypeid int, resourceid int");
            Table("com_status", "statusid int, resourceid int");
            Table("com_languageresources", "resourceid int, languageid int, resourcedata text");
            Table("adm_globalpreferences", "name text, value text");
            Table("com_files", "fileid int, actualfilename text, guid text, fileextension text, isdefaultimage boolean, featurepk int, featureid int");
            // Every row uses ids that are deleted first, so repeated runs leave one copy each.
            // Product 9405 has UOM 93, type 5 ("Batch") and an image; account 9411 sits under
            // group 9410.
            Stack.Sql(@"DELETE FROM com_lookup WHERE lookuptype = 9401; INSERT INTO com_lookup(nodeid, name, lookuptype) VALUES (71, 'M1 Cash', 9401), (72, 'M1 Card', 9401);
                DELETE FROM adm_documenttypes WHERE costcenterid = 40990; INSERT INTO adm_documenttypes(costcenterid, documentname) VALUES (40990, 'M1 Receipt');
                DELETE FROM com_currency WHERE currencyid = 9402; INSERT INTO com_currency(currencyid, name) VALUES (9402, 'M1 Dirham');
                DELETE FROM inv_product WHERE productid IN (9404, 9405, 9406); INSERT INTO inv_product(productid, productcode, productname, producttypeid, uomid, statusid, isgroup, parentid, lft)
                    VALUES (9404, 'M1GRAINS', 'Grains', 5, 0, 1, true, 0, 9404), (9405, 'M1RICE', 'M1 Rice', 5, 93, 1, false, 9404, 9405), (9406, 'M1SALT', 'M1 Salt', 1, 0, 1, false, 9404, 9406);
                DELETE FROM inv_producttypes WHERE producttypeid = 5; INSERT INTO inv_producttypes VALUES (5, 9492);
                DELETE FROM acc_accounts WHERE accountid IN (9410, 9411); INSERT INTO acc_accounts(accountid, accountcode, accountname, statusid, depth, isgroup, parentid, accounttypeid, isbillwise, lft)
                    VALUES (9410, 'M1ASSETS', 'Assets', 9431, 0, true, 0, 94, false, 9410), (9411, 'M1CASH', 'Cash in hand', 9431, 1, false, 9410, 94, true, 9411);
                DELETE FROM acc_accounttypes WHERE accounttypeid = 94; INSERT INTO acc_accounttypes VALUES (94, 9490);
                DELETE FROM com_status WHERE statusid = 9431; INSERT INTO com_status(statusid, resourceid) VALUES (9431, 9491);
                DELETE FROM com_languageresources WHERE resourceid IN (9490, 9491, 9492); INSERT INTO com_languageresources(resourceid, languageid, resourcedata) VALUES (9490, 1, 'Cash'), (9491, 1, 'Active'), (9492, 1, 'Batch');
                DELETE FROM adm_globalpreferences WHERE name = 'webfileurl'; INSERT INTO adm_globalpreferences(name, value) VALUES ('webfileurl', 'http://files/m1/');
                DELETE FROM com_files WHERE featurepk = 9405; INSERT INTO com_files(fileid, actualfilename, guid, fileextension, isdefaultimage, featurepk, featureid) VALUES (94051, 'rice', 'g-rice', 'png', true, 9405, 3);");
            // A fixed rate of 3.67 for any currency and date.
            Proc("spDOC_GetCurrencyExchange", 4, "SELECT 3.67 AS \"Rate\"");
            // SQL text's columns keep the names the query spells
            Assert.Equal("71 M1 Cash M1 Cash|72 M1 Card M1 Card", string.Join("|", GetJson("GetLookupData?CompanyIndex=1&LookUpTypeID=9401&UserID=1")
                .OrderBy(r => (int)r["ItemID"]).Select(r => r["ItemID"] + " " + r["ItemCode"] + " " + r["ItemName"])));
            Assert.Contains(GetJson("GetCostCenterNames?CompanyIndex=1&UserName=admin"), r => r["CostCenterName"].ToString() == "M1 Receipt");
            Assert.Contains(GetJson("GetCurrencies?CompanyIndex=1"), r => r["name"].ToString() == "M1 Dirham");
            // The answer is the currency name and rate joined with "  -   ".
            Assert.Equal("M1 Dirham  -   3.67", GetJson("GetCurrencyExchangeRate?CompanyIndex=1&CurrId=9402&dt=2026-03-04&NodeID=0&LanguageID=1").ToString());
            // Product 9405 is type 5, whose resource reads "Batch", and it answers True; 9406 is
            // type 1 and answers False.
            Assert.Equal("True", GetJson("IsBatchWiseProduct?CompanyIndex=1&ProductID=9405&UserID=1&LanguageID=1").ToString());
            Assert.Equal("False", GetJson("IsBatchWiseProduct?CompanyIndex=1&ProductID=9406&UserID=1&LanguageID=1").ToString());
            Assert.Equal("93", GetJson("GetDefUOMForProduct?CompanyIndex=1&ProductID=9405&UserID=1&RoleID=1&LanguageID=1")[0]["UOMID"].ToString());
            // The second set marks favourite 2, so Stock is flagged 1 and Sales 0.
            Proc("spADM_GetFavorites", 5, @"SELECT * FROM (VALUES (1, 'Sales'), (2, 'Stock')) AS t(""ID"", ""FavName"")", "SELECT 2 AS \"FavID\"");
            Assert.Equal("Sales:0 Stock:1", string.Join(" ", GetJson("GetFavorites?FavName=%22%22&FavID=0&CompanyIndex=1&UserID=1&RoleID=1&LanguageID=1").Select(f => f["FavName"] + ":" + f["FavDefID"])));
            // The request's Query text is run as given, and its single value is the answer.
            Assert.Equal("42.5", GetJson("GetBatchWiseQOH?Referencearray=" + Uri.EscapeDataString("{\"Query\":\"SELECT 42.5\",\"CompanyID\":\"1\",\"UserID\":\"1\",\"LangID\":\"1\",\"RoleID\":\"1\"}")).ToString());

            // a3 is the batch number and a9 the product id.
            Proc("spINV_SetQuickBatch", 24, "SELECT 'Batch ' || a3 || ' of product ' || a9 || ' saved' AS \"ErrorMessage\"", "\"RETURN_VALUE\" := 77");
            Assert.Equal("Batch B-7 of product 9405 saved", GetJson("QuickAddBatch?Batcharray=" + Uri.EscapeDataString(JsonConvert.SerializeObject(new
            {
                CompanyID = "1", UserName = "admin", UserID = "1", RoleID = "1", LanguageID = "1", BatchID = "0", IsBatchSeqNoExists = "0", BatchNo = "B-7", FromDate = "01/Mar/2026",
                ExpDate = "01/Mar/2027", BatMRate = "0", BatRRate = "0", BatSRate = "0", ProductID = "9405", RetestDate = "", SelectedNodeID = "0", StaticFieldsQuery = "-1",
                CustomFieldsQuery = "-1", CustomCostCenterFieldsQuery = "-1", BatchCode = "B-7", CompanyGUID = "g"
            }))).ToString());

            // Type list (94) includes the group and the cash account, but only the non-group row
            // comes back. GroupName is the parent's code, ItemType is type 94's language-1
            // resource, and IsBillwise comes from isbillwise.
            JToken cash = GetJson("GetAccountList?CompanyIndex=1&AccountTypeID=(94)").Single();
            Assert.Equal("M1CASH Cash in hand M1ASSETS Cash True", cash["ItemCode"] + " " + cash["ItemName"] + " " + cash["GroupName"] + " " + cash["ItemType"] + " " + cash["IsBillwise"]);
            // The password goes encrypted with EncryptString. The search "M1 Ri" matches only M1
            // Rice, whose group is its parent's code and whose type name is "Batch".
            JToken rice = GetJson("ProductCatalog?CompanyIndex=1&Title=Products&FeatureActionID=0&UserName=admin&pass=" + Uri.EscapeDataString(PACT.COMMON.Util.EncryptString("x", "admin"))
                + "&AccMonth=1&SearchColName=M1%20Ri&Where=-1&UserID=1&RoleID=1&LanguageID=1").Single();
            Assert.Equal("M1RICE M1 Rice M1GRAINS Batch", rice["ItemCode"] + " " + rice["ItemName"] + " " + rice["GroupName"] + " " + rice["ItemType"]);
            // The file's GUID, its extension with a leading dot, and FilePath from the webfileurl
            // preference.
            JToken image = GetJson("GetProductImages?CompanyIndex=1&PrdID=9405&UserID=1&RoleID=1&LanguageID=1").Single();
            Assert.Equal("g-rice .png http://files/m1/", image["GUID"] + " " + image["FileExtension"] + " " + image["FilePath"]);
        }

        // Cost centres (dimensions): a node with its images, additional rows and group; save and delete answer the procedure's
        // message and return value; the dimension's item list; names and code,name of a node.
        [Fact]
        public void CostCentreDetailsSaveDeleteAndNames()
        {
            // Nine cursors: set 0 the node (NodeID and code from a2), set 2 its files, set 3
            // additional fields, and set 8 the group's code and name. The T sets only fill
            // positions.
            Proc("spCOM_GetCostCenterDetails", 7, "SELECT a2::int AS \"NodeID\", 'N-' || a2 AS \"Code\", 'North' AS \"Name\", 1 AS \"ParentID\"", "SELECT 1 AS \"T1\"",
                "SELECT 501 AS \"FileID\", 'map.png' AS \"ActualFileName\"", "SELECT 'Phone' AS \"Field\", '555' AS \"Value\"", "SELECT 4 AS \"T4\"", "SELECT 5 AS \"T5\"",
                "SELECT 6 AS \"T6\"", "SELECT 7 AS \"T7\"", "SELECT 'GRP' AS \"Code\", 'Regions' AS \"Name\"");
            // NodeID 12 arrives as a2, so the code reads N-12.
            JToken node = GetJson("GetCostCenterDetails?CompanyIndex=1&CostCenterID=50002&NodeID=12&UserID=1&RoleID=1&LanguageID=1&CallType=1&SelectedNode=0");
            // GroupCode and GroupName come from the last set and are merged into the node row.
            Assert.Equal("N-12 North 1 GRP Regions", node[0][0]["Code"] + " " + node[0][0]["Name"] + " " + node[0][0]["IsGroup"] + " " + node[0][0]["GroupCode"] + " " + node[0][0]["GroupName"]);
            // The answer's second part is the files set and its third the additional fields.
            Assert.Equal("map.png", node[1][0]["ActualFileName"].ToString());
            Assert.Equal("555", node[2][0]["Value"].ToString());

            // a4 and a5 are the new node's code and name, and 9420 its id.
            Proc("spCOM_SetCostCenter", 37, "SELECT 'Saved ' || a4 || ' ' || a5 AS \"ErrorMessage\"", "\"RETURN_VALUE\" := 9420");
            JToken saved = GetJson("SaveCostCenter?CostCenterArray=" + Uri.EscapeDataString(JsonConvert.SerializeObject(new
            {
                NodeID = "0", SelectedNodeID = "1", Code = "E1", Name = "East", AliasName = "", StatusID = "1", CustomFieldsQuery = "", CustomFieldsCCQuery = "-1",
                AttachmentsXML = "-1", NotesXML = "-1", CostCenterID = "50002", CompanyID = "1", UserID = "1", RoleID = "1", LangID = "1", UserName = "admin"
            })))[0][0];
            // msg is the procedure's message and type its RETURN_VALUE.
            Assert.Equal("Saved E1 East 9420", saved["msg"] + " " + saved["type"]);
            // -999 with an in-use message; a2 is the node id from the request's ID key.
            Proc("spCOM_DeleteCostCenter", 5, "SELECT 'Node ' || a2 || ' is in use' AS \"ErrorMessage\"", "\"RETURN_VALUE\" := -999");
            Assert.Equal("Node 12 is in use", GetJson("DeleteCostCenter?Userarray=" + Uri.EscapeDataString(
                "{\"CompanyID\":\"1\",\"UserID\":\"1\",\"RoleID\":\"1\",\"LangID\":\"1\",\"CostCenterID\":\"50002\",\"ControlType\":\"0\",\"ID\":\"12\"}"))[0]["msg"].ToString());

            // the dimension list of a master: its items under their groups (spCOM_GetCostCenterGridViewList of the feature)
            Proc("spCOM_GetCostCenterGridViewList", 4, @"SELECT * FROM (VALUES (1, 'REG', 'Regions', 0, true, 1, 1), (12, 'N-12', 'North', 1, false, 1, 1))
                AS t(""NodeID"", ""Code"", ""Name"", ""ParentID"", ""IsGroup"", ""TypeID"", ""StatusID"")");
            // Single() requires the group row to be left out; the item carries its group's code as
            // GroupName.
            JToken north = GetJson("DimensionData?CompanyIndex=1&Title=Regions&FeatureActionID=50002&UserName=admin&pass=" + Uri.EscapeDataString(PACT.COMMON.Util.EncryptString("x", "admin"))
                + "&AccMonth=1&SearchColName=-1&Where=-1&UserID=1&RoleID=1&LanguageID=1").Single();
            Assert.Equal("12 N-12 North REG", north["ItemID"] + " " + north["ItemCode"] + " " + north["ItemName"] + " " + north["GroupName"]);

            // Both names come back; the action picks the row whose PK equals DefaultValue 2.
            Proc("spCOM_GetNames", 4, @"SELECT * FROM (VALUES (1, 'West'), (2, 'North')) AS t(""PK"", ""Name"")");
            Assert.Equal("North", GetJson("GetNames?CCID=50002&DefaultValue=2&CompanyID=1&UserID=1").ToString());
            // The procedure answers the node named in a2, so DefaultValue 7 gives "Node 7".
            Proc("spCOM_GetNodeNames", 4, "SELECT a2 AS \"PK\", 'Node ' || a2 AS \"Name\"");
            Assert.Equal("Node 7", GetJson("GetNodeNames?CCID=50002&DefaultValue=7&CompanyID=1&UserID=1").ToString());
            Table("com_lookup", "nodeid int, name text, lookuptype int");
            Stack.Sql("DELETE FROM com_lookup WHERE nodeid = 9471; INSERT INTO com_lookup(nodeid, name, lookuptype) VALUES (9471, 'M1 Card', 9401)");
            // Cost centre 44 reads com_lookup, and the answer is code and name joined by a comma;
            // both come from name here.
            Assert.Equal("M1 Card,M1 Card", GetJson("GetCodeName?CostCenterID=44&DefaultValue=9471&CompanyID=1&UserID=1").ToString());
        }

        // Quick add of an account: the quick-add screen comes from the account definition (spCOM_GetCostCenterScreenDetails), the
        // app's values go to spACC_SaveAccountQuick as code, name and the static fields' query; the answer is its message and id.
        // Products likewise through spINV_SetProductQuick.
        [Fact]
        public void QuickAddAccountLoadsItsScreenAndSaves()
        {
            // Logs are needed for the account and the product saves.
            Stack.Sql("CREATE TABLE IF NOT EXISTS m1_calls(id serial, proc text, args text)");
            // Three fields, two shown in quick add. When a1 is '3', 'Account' in each column name
            // becomes 'Product', so the product save below sees ProductCode and ProductName.
            Proc("spCOM_GetCostCenterScreenDetails", 4, @"SELECT ""CostCenterColID"", CASE a1 WHEN '3' THEN replace(""SysColumnName"", 'Account', 'Product') ELSE ""SysColumnName"" END AS ""SysColumnName"",
                    ""UserColumnName"", ""ColumnDataType"", ""ShowInQuickAdd"", ""QuickAddOrder"", ""IsVisible"", ""UserDefaultValue""
                FROM (VALUES (101, 'AccountCode', 'Code', 'TEXT', 1, 1, 1, 'Cash'), (102, 'AccountName', 'Name', 'TEXT', 1, 2, 1, ''),
                    (103, 'AliasName', 'Alias', 'TEXT', 0, 0, 1, '')) AS t(""CostCenterColID"", ""SysColumnName"", ""UserColumnName"", ""ColumnDataType"", ""ShowInQuickAdd"", ""QuickAddOrder"", ""IsVisible"", ""UserDefaultValue"")");
            // An account type 7 request with no existing account (AccountID 0).
            string user = UserJson("AccountID", "0", "AccounttypeID", "7", "GroupID", "1", "ControlType", "0", "FeatureActionID", "0", "GUID", "", "LocID", "0", "DivID", "0");
            JToken screen = GetJson("LoadQuickAccountData?Userarray=" + Uri.EscapeDataString(user));
            // The quick-add screen row is keyed by CostCenterColID, so field 102 is present.
            Assert.True(screen[0][0].Value<JObject>().ContainsKey("102"));
            // Flag=14 answers the quick-add field rows; index 1 is the second row, AccountName.
            Assert.Equal("AccountName", GetJson("GetDocumentDefDetails?CompanyIndex=1&CostCenterID=40990&ParentID=0&UserID=1&RoleID=1&LanguageID=1&Flag=14")[1]["SysColumnName"].ToString());

            // Logs code (a2), name (a3), account type (a4) and the static-fields query (a7).
            Proc("spACC_SaveAccountQuick", 14, "INSERT INTO m1_calls(proc, args) VALUES ('quickacc', a2 || '|' || a3 || '|' || a4 || '|' || a7)",
                "SELECT 'Account ' || a2 || ' Saved' AS \"ErrorMessage\"", "\"RETURN_VALUE\" := 9450");
            JToken saved = PostJson("QuickSaveAccount", new
            {
                Userarray = user, HeaderfieldsJson = "{\"101\":\"ACC9\",\"102\":\"Cash box\"}", StaticfieldsJson = "{}", AttachmentXml = "-1"
            })[0][0];
            Assert.Equal("Account ACC9 Saved 9450", saved["msg"] + " " + saved["type"]);
            // The query is built from each header field's SysColumnName and value, and every pair
            // ends with ", ".
            Assert.Equal("ACC9|Cash box|7|AccountCode='ACC9', AccountName='Cash box', ", Calls("quickacc")[0]);

            // a product the same way (spINV_SetProductQuick); no message and a new id is "Saved Successfully"
            Proc("spINV_SetProductQuick", 8, "INSERT INTO m1_calls(proc, args) VALUES ('quickprd', a2)", "\"RETURN_VALUE\" := 9460");
            JToken product = GetJson("QuickSaveProduct?Userarray=" + Uri.EscapeDataString(UserJson("ProductID", "0", "GroupID", "1", "ControlType", "0", "FeatureActionID", "0",
                "GUID", "", "LocID", "0", "DivID", "0")) + "&QuickAddFieldsDataJson=" + Uri.EscapeDataString("{\"101\":\"P9\",\"102\":\"M1 Rice\"}") + "&AttachmentXml=-1")[0][0];
            // With no message and a positive id, the action answers "Saved Successfully".
            Assert.Equal("Saved Successfully 9460", product["msg"] + " " + product["type"]);
            // The same column='value' list as accounts, with the names renamed for products.
            Assert.Equal("ProductCode='P9', ProductName='M1 Rice', ", Calls("quickprd")[0]);
        }

        // A device's security code is the alias of node 1 of the dimension named by the MobileDeviceDimension preference (none
        // while it keeps its default "Dimension - n" alias); SaveUser registers a user under a role found by name.
        [Fact]
        public void DeviceSecurityCodeAndUserRegistration()
        {
            // MobileDeviceDimension 50951 selects the table com_cc50951, whose node 1 alias is the
            // security code.
            Table("adm_globalpreferences", "name text, value text");
            Table("com_cc50951", "nodeid int, isgroup int, aliasname text");
            Table("adm_proles", "roleid int, name text");
            Stack.Sql(@"DELETE FROM adm_globalpreferences WHERE name = 'MobileDeviceDimension'; INSERT INTO adm_globalpreferences(name, value) VALUES ('MobileDeviceDimension', '50951');
                DELETE FROM com_cc50951; INSERT INTO com_cc50951(nodeid, isgroup, aliasname) VALUES (1, 0, 'SEC-77');
                DELETE FROM adm_proles WHERE roleid = 94; INSERT INTO adm_proles(roleid, name) VALUES (94, 'M1 Sales');");
            Assert.Equal("SEC-77", GetJson("GetDeviceSecurityCode?CompanyIndex=1")[0]["SecurityCode"].ToString());
            // An alias of the "Dimension - n" form counts as no code, so the answer is empty.
            Stack.Sql("UPDATE com_cc50951 SET aliasname = 'Dimension - 951'");
            Assert.Equal("", GetJson("GetDeviceSecurityCode?CompanyIndex=1")[0]["SecurityCode"].ToString());

            // Returns 61 only for role id 94 and user name m1new. The request sends "m1 new", so
            // the name reaches a3 with its space removed.
            Proc("spADM_SetUser", 24, "\"RETURN_VALUE\" := CASE WHEN a2 = '94' AND a3 = 'm1new' THEN 61 ELSE 0 END");
            // RNM "M1 Sales" is resolved to role 94 through adm_proles.
            JToken saved = PostJson("SaveUser", new { CID = 1, UNM = "m1 new", PWD = "p w", LOCID = 0, RNM = "M1 Sales", DESCP = "Van" });
            Assert.Equal("User Saved Successfully 61", saved["Msg"] + " " + saved["Type"]);
            // A role name with no match answers type -100.
            Assert.Equal("-100", PostJson("SaveUser", new { CID = 1, UNM = "m1new", PWD = "pw", LOCID = 0, RNM = "Nobody", DESCP = "" })["Type"].ToString());
        }

        // The list view query parts (PactMvcListView: no action calls it, so in-process) from the list view definitions of the
        // session: columns, the join of a dimension column, grid column titles, and the search over the searchable columns.
        [Fact]
        public void ListViewBuildsColumnsJoinsAndSearch()
        {
            // Column names the list view reads from the session's definition table.
            var def = new System.Data.DataTable();
            foreach (string c in "CostCenterID ListViewTypeID ListViewID SearchOldValue SysColumnName DocumentsList CostCenterColID Description ColumnCostCenterID ColumnWidth ResourceData SearchColName".Split(' '))
                def.Columns.Add(c);
            // Code has width 90; Name and the dimension column have a null width and get 80 in the
            // grid columns.
            def.Rows.Add("50002", "1", "7", "", "Code", "", "201", "", "0", "90", "Code", "");
            def.Rows.Add("50002", "1", "7", "", "Name", "", "202", "", "0", null, "Name", "");
            // ColumnCostCenterID 50001 makes the action join a table for this column and select
            // its Name as CC2Name.
            def.Rows.Add("50002", "1", "7", "", "CCNID1", "", "203", "", "50001", null, "Division", "");
            // PrepareList reads these static session members, so they must be set before it is
            // called.
            PACT.COMMON.SessionManager.ListViewDef = def;
            PACT.COMMON.SessionManager.UserID = 1;   // signed in
            var list = new MelnoTor._0.Controllers.PactMvcListView();
            // Only rows for cost centre 50002 and list view type 1 apply; the list view id 7 comes
            // from them.
            list.PrepareList(50002, 1, "");
            Assert.Equal(7, list.ListViewID);
            Assert.Equal("a.Code,a.Name, CC2.Name as CC2Name ", list.strColumns);
            Assert.Contains("LEFT JOIN COM_Division CC2", list.strJoin);
            Assert.Equal("Code:90 Name:80 CC2Name:80", string.Join(" ", list.ListViewColumnsData.Select(c => c.field + ":" + c.width)));
            // {0} is left in place for the search text, each searchable column is ORed, and the
            // clause escapes with backslash.
            Assert.Equal("(a.Code like '%{0}%'  or a.Name like '%{0}%'  or CC2.Name like '%{0}%'   escape '\\' )", list.SearchWhere);
        }

        // The JSON argument the mobile app sends to the lookups (each action reads its own keys).
        static readonly string JRaw = JsonConvert.SerializeObject(new
        {
            CompanyID = "1", UserID = "1", RoleID = "1", LangID = "1", LanguageID = "1", CostCenterID = "40990", TypeID = "1", Value = "5", ProductID = "5",
            AccID = "3", NodeId = "5", CostCenterColId = "901", DocId = "0", DocID = "0", dt = "05/Jan/2026", cc = "", DefaultProfileID = "0", UOMID = "1",
            DueDate = "05/Jan/2026", Qty = "1", QOH = "False", BalQty = "False", CommittedQty = "False", HOLDQTY = "False", RESERVEQTY = "False", AvgrateExists = "False",
            DetailsID = "0", DocumentType = "14", PT = "1", Account = "3", BatchFilterDim = "0", DimensionNodeID = "0", DivisionID = "0", LocationID = "0",
            VoucherType = "1", DivID = "0", LocID = "0", Srnos = "", Query = "", StockCode = "", PW_LandingCost = "False", PW_LastRate = "False", LastLandingRate = "False",
            LastPurchaseRate = "False", TotalReserve = "False", LPRStockNonStock = "False", LocQOH = "False", DivQOH = "False", IsTestCase = "False", Islink = "False"
        });
        /// <summary>
        /// Escaped once for the query string; the POST case sends JRaw unescaped in the body.
        /// </summary>
        static readonly string J = Uri.EscapeDataString(JRaw);

        // Lookups of the document screen: each answers the row its procedure gives.
        [Theory]
        [InlineData("spDOC_GetCCListViewDataID", 5, "GetCCListViewDataID?CCListViewDataXML={J}")]
        [InlineData("spCOM_GetReferenceData", -18, "GetLinkReferenceData?Referencearray={J}")]
        [InlineData("spDOC_GetPriceTax", 19, "GetPriceTax?Referencearray={J}")]
        [InlineData("spDOC_GetPriceofUnit", 8, "GetPriceofUnit?Referencearray={J}")]
        [InlineData("spDOC_GetTempBatches", 13, "GetProductwiseBatches?Referencearray={J}")]
        [InlineData("spDOC_GetSerialNumberScreenDetails", 8, "GetSerialNumberScreenDetails?Referencearray={J}")]
        [InlineData("spDOC_GetCurrentCodeNumber", 4, "GetDocPrefixDocumentNo?CompanyIndex=1&CostCenterID=40990&Prefix=M1-&UserID=1&LanguageID=1")]
        [InlineData("spDOC_IsAccountBillWise", 3, "IsBillWiseAccount?CompanyIndex=1&AccountID=3&UserID=1&LanguageID=1")]
        [InlineData("spDOC_GetBillWiseDetails", 15, "GetBillWiseDetails?CompanyIndex=1&CostCenterID=40990&IsInventory=false&DocID=0&AccountID=3&Accxml=-1&IsCredit=false&VoucherNo=-1&DocSeqNo=1&dr=&UserID=1&LanguageID=1&GetAmt=false&Flag=1")]
        [InlineData("spDOC_GetBillwiseCCDetails", 5, "GetBillwiseCCDetails?CompanyIndex=1&UserID=1&AccountID=3&VoucherNo=M1-12&ccid=40990")]
        [InlineData("spDOC_GetCCValues", 3, "GetCCValuesXML?CCValuesXML={J}")]
        [InlineData("spCOM_GetProductUOM", 4, "GetProductUOM?Referencearray={J}")]
        [InlineData("spADM_GetHomePage", 2, "GetHomePage?CompanyIndex=1")]
        [InlineData("spADM_GetCCData", 6, "GetCCData?CompanyIndex=1&CCID=50001&Where=-1&Join=-1&TypeWhere=-1")]
        [InlineData("spCOM_GetCostCenterSelectionBoxData", 4, "GetCostCenterSelectionBoxData?CompanyIndex=1&CostCenterID=50001&SysColName=dcCCNID1&UserID=1&RoleID=1&LangID=1")]
        [InlineData("spDOC_GetProductTypeDetails", 28, "POST GetProductTypeDetails")]
        public void LookupAnswersItsProceduresRow(string proc, int n, string path)
        {
            // Every lookup procedure returns one row whose Name is 'M1' plus the procedure name,
            // so the answer proves that procedure was called.
            Proc(proc, n, "SELECT 'M1' || '" + proc + "' AS \"Name\", 5 AS \"NodeID\", 'C5' AS \"Code\", 2.5 AS \"Rate\"");
            // A path beginning "POST " is posted with the JSON as Rarray; any other path is
            // fetched by GET with {J} replaced by the escaped JSON.
            Assert.Contains("M1" + proc, path.StartsWith("POST ") ? PostJson(path.Substring(5), new { Rarray = JRaw }).ToString() : Get(path.Replace("{J}", J)));
        }
    }
}
