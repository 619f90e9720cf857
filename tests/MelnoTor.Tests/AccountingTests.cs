/*
 * Drives the Accounting endpoints of a running app over HTTP and checks what PostgreSQL procedures
 * received and what the app answered. The procedures are defined just before the calls that use
 * them. Echo builds them: Def wraps a plpgsql body with n text parameters p1..pn, and Join renders
 * the arrived values as one '|'-joined text. Proc combines the two so that a single result column
 * echoes every value along with a chosen return value. A test compares that echo, or Msg's
 * "Message#RetValue" pair, with the values it sent, so a reordered or dropped parameter shows up
 * as a changed string.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>Test data of the accounting and inventory tests.</summary>
    internal static class Echo
    {
        /// <summary>
        /// A procedure of n text parameters p1..pn running `body` (which opens rs1/rs2 and sets "RETURN_VALUE"). The OUT
        /// arguments come first: PostgreSQL takes none after an IN argument with a default, and the default NULL lets a
        /// null value the caller sends arrive as SQL Server's parameter default does.
        /// </summary>
        public static void Def(string name, int n, string body)
        {
            // Proc and the tests that write their own body both pass through here, so every echo
            // procedure gets the same p1..pn list built by Stack.TextDefaults.
            Stack.ProcWithDefaults(name, Stack.TextDefaults(n), body);
        }

        /// <summary>The values p1..pn as they arrived, joined by '|' (null as ~).</summary>
        public static string Join(int n) => string.Join(" || '|' || ", Enumerable.Range(1, n).Select(i => "coalesce(p" + i + ", '~')"));

        /// <summary>A procedure answering its n values in one row of `column` ("ErrorMessage" for a saving call), returning `ret`.</summary>
        public static void Proc(string name, int n, string column = "Args", int ret = 7)
        {
            // For example, Proc("x", 2) yields OPEN rs1 FOR SELECT coalesce(p1, '~') || '|' ||
            // coalesce(p2, '~') AS "Args"; "RETURN_VALUE" := 7; so values 5 and null answer "5|~".
            // The SELECT has no FROM, so it always answers exactly one row.
            Def(name, n, "OPEN rs1 FOR SELECT " + Join(n) + " AS \"" + column + "\"; \"RETURN_VALUE\" := " + ret + ";");
        }

        /// <summary>
        /// EscapedList(11, 30) serializes to [11,30] and escapes it to %5B11%2C30%5D, ready to
        /// follow "param=" in a query string; strings keep their JSON quotes inside the encoding.
        /// </summary>
        public static string EscapedList(params object[] values) => Uri.EscapeDataString(JsonConvert.SerializeObject(values));

        /// <summary>A RequestObj body as the screens post it: the procedure's values in "al".</summary>
        public static object Al(params object[] values) => new { UserID = 1, LangID = 1, al = JsonConvert.SerializeObject(values) };

        /// <summary>
        /// Reads the Args column of the first row of the chosen table, so it only suits procedures
        /// that answer at least one row, as every Echo.Proc does.
        /// </summary>
        public static string Args(HttpResponseMessage r, int table = 0) => (string)Stack.Rows(r, table)[0]["Args"];

        /// <summary>Message and RetValue of a ResponseJson answer.</summary>
        public static string Msg(HttpResponseMessage r) { JToken j = Stack.Json(r); return j["Message"] + "#" + j["RetValue"]; }
    }

    /// <summary>
    /// xUnit builds one Stack.FreshApp for this class and shares it among its tests, so tables and
    /// procedures one test leaves behind are still there for the next; the tests below clear or
    /// redefine what they read.
    /// </summary>
    public class AccountingTests : IClassFixture<Stack.FreshApp>
    {
        /// <summary>
        /// Every request below starts with this prefix, followed by the action name and its query.
        /// </summary>
        const string A = "api/Accounting/";
        /// <summary>
        /// These values appear in the echoes as 5, 2 and 1, in that order, after the screen's own
        /// values, e.g. DeleteAccount's 77|5|2|1.
        /// </summary>
        const string Session = "UserID=5&RoleID=2&LangID=1";

        [Fact]
        public void SavedAccountLoadsBackAndADuplicateCodeIsRefused()
        {
            // DELETE empties the table so the duplicate check starts clean, but it does not reset
            // the serial sequence, which is why only id > 0 is asserted rather than a fixed id.
            Stack.Sql("CREATE TABLE IF NOT EXISTS acctest_accounts(id serial PRIMARY KEY, code text, name text, args text); DELETE FROM acctest_accounts;");
            // p2 is the account code and p3 the name. A code already present answers its message
            // with -999 and returns. Otherwise the new row's id goes into RETURN_VALUE and becomes
            // RetValue, and concat_ws records chosen positions so the load can show where posted
            // values landed.
            Echo.Def("spACC_SetAccount", 61, @"IF EXISTS (SELECT 1 FROM acctest_accounts WHERE code = p2) THEN
                OPEN rs1 FOR SELECT 'Code ' || p2 || ' exists' AS ""ErrorMessage""; ""RETURN_VALUE"" := -999; RETURN; END IF;
                INSERT INTO acctest_accounts(code, name, args) VALUES (p2, p3, concat_ws('|', p5, p7, p8, p26, p27, p29, p39, p40, p61)) RETURNING id INTO ""RETURN_VALUE"";
                OPEN rs1 FOR SELECT 'Saved' AS ""ErrorMessage"";");
            // Starting FROM (SELECT 1) and LEFT JOINing the account keeps one row even when p1
            // matches no id, so Args still shows what arrived; the id is cast to text because
            // every Echo parameter is text.
            string load = "OPEN rs1 FOR SELECT a.code AS \"AccountCode\", a.name AS \"AccountName\", a.args AS \"Saved\", " + Echo.Join(4)
                + " AS \"Args\" FROM (SELECT 1) x LEFT JOIN acctest_accounts a ON a.id::text = p1; \"RETURN_VALUE\" := 1;";
            // Both detail actions share this body, so the copy check below only needs the name.
            Echo.Def("spACC_GetAccountDetails", 4, load);
            Echo.Def("spACC_GetCopyAccountDetails", 4, load);
            // Unlike the Echo procedures, this one has two named parameters and answers 40 plus
            // AccountID, so AccountID 12 yields 52.
            Stack.Proc("spACC_GetAccountType", "\"AccountID\" text, \"LangID\" text", "OPEN rs1 FOR SELECT 40 + \"AccountID\"::int AS \"AccountTypeID\";");

            // IsGroup false reaches p8 as the text False.
            var account = new { AccountCode = "AC-9", AccountName = "Petty cash", AccountTypeID = 3, AccountGroup = 10, IsGroup = false, GUID = "G-1" };
            // CompanyGUID and UserName travel in the query, not the body, and land at p26 and p29
            // of the saved args.
            string save = A + "SaveAccount?" + Session + "&CompanyGUID=CG-1&UserName=amy";
            JToken saved = Stack.Json(Stack.Post(save, account));
            Assert.Equal("Saved", (string)saved["Message"]);
            // RetValue carries the serial id the insert returned, as a JSON integer, hence the
            // long cast.
            long id = (long)saved["RetValue"];
            Assert.True(id > 0);

            JToken row = Stack.Rows(Stack.Get(A + "GetAccountDetails?" + Session + "&AccountID=" + id))[0];
            Assert.Equal("AC-9", (string)row["AccountCode"]);
            Assert.Equal("Petty cash", (string)row["AccountName"]);
            // Reading concat_ws's positions gives p5 = AccountTypeID 3, p7 = AccountGroup 10, p8 =
            // IsGroup False, p26 = CompanyGUID CG-1, p27 = GUID G-1, p29 = UserName amy, p39 =
            // RoleID 2, p40 = UserID 5, and p61 False.
            Assert.Equal("3|10|False|CG-1|G-1|amy|2|5|False", (string)row["Saved"]);
            // GetAccountDetails sends AccountID, UserID, RoleID and LangID as p1..p4, which the
            // join renders as id|5|2|1.
            Assert.Equal(id + "|5|2|1", (string)row["Args"]);
            Assert.Equal("Petty cash", (string)Stack.Rows(Stack.Get(A + "GetCopyAccountDetails?" + Session + "&AccountID=" + id))[0]["AccountName"]);
            // GetAccount carries no query values; the expected Args show it sending 52 and then 1
            // for each of the other three.
            Assert.Equal("52|1|1|1", Echo.Args(Stack.Get(A + "GetAccount")));
            // The answer is a bare number, so the JSON root itself is cast.
            Assert.Equal(40 + id, (long)Stack.Json(Stack.Get(A + "GetAccountType?AccountID=" + id + "&UserID=5&LangID=1")));

            // Saving the same code again takes the IF EXISTS branch, so its message and -999 come
            // back joined by Msg's '#'.
            Assert.Equal("Code AC-9 exists#-999", Echo.Msg(Stack.Post(save, account)));
        }

        [Fact]
        public void QuickSaveAndDeleteSendTheScreenAndSessionValues()
        {
            // With ErrorMessage as the echo column, Msg shows all 14 arrived values followed by
            // '#31'.
            Echo.Proc("spACC_SaveAccountQuick", 14, "ErrorMessage", 31);
            Echo.Proc("spACC_DeleteAccount", 4, "ErrorMessage", 1);
            var account = new { AccountID = 0, AccountCode = "Q1", AccountName = "Quick", AccountTypeID = 7, AccountGroup = 2, IsGroup = true, StaticFieldsQuery = "s", CustomFieldsQuery = "c", GUID = "G-2" };
            // The order is the body's nine fields (IsGroup true as True), then CompanyGUID,
            // UserName, UserID, RoleID and LangID.
            Assert.Equal("0|Q1|Quick|7|2|True|s|c|G-2|CG-2|bob|5|2|1#31",
                Echo.Msg(Stack.Post(A + "SaveAccountQuick?" + Session + "&CompanyGUID=CG-2&UserName=bob", account)));
            // DeleteAccount reads no body: AccountID 77 and the session values make up all four
            // parameters.
            Assert.Equal("77|5|2|1#1", Echo.Msg(Stack.Get(A + "DeleteAccount?AccountID=77&" + Session)));
        }

        [Fact]
        public void MoveChangeAndTransferAnswerTheProceduresMessage()
        {
            // The return values 2 and 3 equal the CostCenterIDs the loop sends, so the '#' suffix
            // tells which procedure MoveCommon chose; the echo runs ids, target, role, language.
            Echo.Proc("spCOM_MoveAccount", 4, "ErrorMessage", 2);
            Echo.Proc("spCOM_MoveProduct", 4, "ErrorMessage", 3);
            foreach (int cc in new[] { 2, 3 })
                Assert.Equal("11,12|30|2|1#" + cc, Echo.Msg(Stack.Get(A + "MoveCommon?Accountid=11,12&TargetAccountID=30&CostCenterID=" + cc + "&RoleID=2&LangID=1")));
            // A dimension's move takes its cost center first, as CommonController's moves send it.
            Echo.Proc("spCOM_MoveCostCenter", 5, "ErrorMessage", 8);
            // 50051 is neither 2 nor 3, so the call reaches spCOM_MoveCostCenter, whose return 8
            // identifies it.
            Assert.Equal("50051|11,12|30|2|1#8", Echo.Msg(Stack.Get(A + "MoveCommon?Accountid=11,12&TargetAccountID=30&CostCenterID=50051&RoleID=2&LangID=1")));
            Echo.Proc("spACC_ChangeAccount", 4, "ErrorMessage", 4);
            // ChangeAccount sends AccountID, AccountType, UserID and LangID, with no RoleID in the
            // query or the echo.
            Assert.Equal("11|6|5|1#4", Echo.Msg(Stack.Get(A + "ChangeAccount?AccountID=11&AccountType=6&UserID=5&LangID=1")));
            Echo.Proc("spACC_TransferAccount", 5, "ErrorMessage", 5);
            // The param list supplies p1 and p2 (11 and 30), and the session's UserID, RoleID and
            // LangID follow.
            Assert.Equal("11|30|5|2|1#5", Echo.Msg(Stack.Get(A + "TransferAccount?" + Session + "&param=" + Echo.EscapedList(11, 30))));
        }

        [Fact]
        public void CheckDuplicateNameAnswersTheProceduresMessageAndID()
        {
            // A name of Cash answers a message and 41. Any other name answers a row without an
            // ErrorMessage column, and 0.
            Echo.Def("spACC_CheckDuplicateName", 3, "IF p2 = 'Cash' THEN OPEN rs1 FOR SELECT p2 || ' exists already' AS \"ErrorMessage\"; \"RETURN_VALUE\" := 41; "
                + "ELSE OPEN rs1 FOR SELECT 1 AS \"Free\"; \"RETURN_VALUE\" := 0; END IF;");
            // The list's second value is the name being checked.
            Assert.Equal("Cash exists already#41", Echo.Msg(Stack.Get(A + "CheckDuplicateName?param=" + Echo.EscapedList(2, "Cash", 0))));
            // Without an ErrorMessage column the Message is empty or absent, and Msg's
            // concatenation leaves just '#0'.
            Assert.Equal("#0", Echo.Msg(Stack.Get(A + "CheckDuplicateName?param=" + Echo.EscapedList(2, "Bank", 0))));
        }

        [Fact]
        public void AccountTypesAndGroupMembersComeFromTheCodesQueries()
        {
            // Columns are added IF NOT EXISTS because the tables may already exist, and only the
            // 99xx ids are deleted and reinserted. Assets spans lft 99001–99004 and so encloses
            // Cash at 99002–99003, Income has no members, and Other is a separate leaf.
            Stack.Sql(@"CREATE TABLE IF NOT EXISTS acc_accounttypes(accounttypeid int);
                ALTER TABLE acc_accounttypes ADD COLUMN IF NOT EXISTS accounttype text;
                DELETE FROM acc_accounttypes WHERE accounttypeid IN (9901, 9902);
                INSERT INTO acc_accounttypes(accounttypeid, accounttype) VALUES (9901, 'Test bank'), (9902, 'Test cash');
                CREATE TABLE IF NOT EXISTS acc_accounts(accountid bigint);
                ALTER TABLE acc_accounts ADD COLUMN IF NOT EXISTS accountname text, ADD COLUMN IF NOT EXISTS isgroup boolean,
                    ADD COLUMN IF NOT EXISTS lft bigint, ADD COLUMN IF NOT EXISTS rgt bigint;
                DELETE FROM acc_accounts WHERE accountid BETWEEN 9901 AND 9904;
                INSERT INTO acc_accounts(accountid, accountname, isgroup, lft, rgt) VALUES
                    (9901, 'Assets', true, 99001, 99004), (9903, 'Cash', false, 99002, 99003), (9902, 'Income', true, 99005, 99006), (9904, 'Other', false, 99007, 99008);");
            var types = Stack.Rows(Stack.Get(A + "GetAccountTypes?UserID=5&LangID=1"));
            // Contains rather than Equal, because the table may hold other types besides the two
            // inserted here.
            Assert.Contains(types, t => (int)t["AccountTypeID"] == 9902 && (string)t["AccountType"] == "Test cash");

            // Only the numeric ids of the list reach the query text.
            var members = Stack.Rows(Stack.Get(A + "GetDataSet?strGroupID=" + Uri.EscapeDataString("9901, 1) or (1=1,9902") + "&CostCenterID=2&UserID=5&LangID=1"));
            // Groups 9901 and 9902 give Assets with its member Cash, and Income alone. Other
            // (9904) lies outside both ranges, so the extra text in the list widened nothing. The
            // expected order runs from the highest lft down.
            Assert.Equal(new[] { "Income", "Cash", "Assets" }, members.Select(m => (string)m["Name"]));
        }

        /// <summary>Each fixed-asset job: the values the screen sends reach its procedure in order and its answer comes back.</summary>
        [Theory]
        // asset classes, posting groups, depreciation books
        [InlineData("GetAssetClassDetails", "spACC_GetAssetClassDetails", "get")]
        [InlineData("SetAssetClass", "spACC_SetAssetClass", "set")]
        [InlineData("GetPostingGroupDetails", "spACC_GetPostingGroupDetails", "get")]
        [InlineData("SetPostingGroup", "spACC_SetPostingGroup", "set")]
        [InlineData("GetDeprBookDetails", "spACC_GetDeprBookDetails", "get")]
        [InlineData("SetDeprBook", "spACC_SetDeprBook", "set")]
        // depreciation schedules
        [InlineData("GetAssetDeprSchDetails?CompanyIndex=1&", "spACC_GetAssetDeprSchDetails", "get")]
        [InlineData("DeleteAssetDeprSchedule", "spACC_DeleteAssetDeprSchedule", "delete")]
        [InlineData("GetDepreciationDocuments", "spACC_GetDepreciationDocuments", "get")]
        // depreciation posting and reversal
        [InlineData("GetPostJvVoucher", "spACC_GetPostJvVoucher", "post")]
        [InlineData("PostDeprJV", "spACC_SetDeprPostingJV", "set")]
        [InlineData("SetDeprPostingJVSummary", "spACC_SetDeprPostingJVSummary", "set")]
        [InlineData("SetsPostDeprReverseJV", "spACC_SetsPostDeprReverseJV", "set")]
        // disposal and value change
        [InlineData("SetAssetDispose", "spACC_SetAssetDispose", "post")]
        [InlineData("DisposeReverse", "spACC_DisposeReverse", "post")]
        [InlineData("SetAssetChangeValue", "spACC_SetAssetChangeValue", "set")]
        // asset details
        [InlineData("GetAssetManagementDetails", "spACC_GetAssetManagementDetails", "get")]
        [InlineData("SetAssetManagementDetails", "spACC_SetAssetManagementDetails", "set")]
        [InlineData("DeleteAsset", "spACC_DeleteAsset", "delete")]
        [InlineData("DeleteAssetRefDoc", "spACC_DeleteAssetRefDoc", "delete")]
        // contacts by feature
        [InlineData("GetContactsByFeature", "spACC_GetContactsByFeature", "get")]
        public void FixedAssetJobAnswersItsProcedure(string action, string proc, string shape)
        {
            // An action that already carries a query (the schedule one ends in '&') gets no second
            // '?', so "param=" can follow directly.
            string path = A + action + (action.Contains("?") ? "" : "?");
            // The expected text shows 1.5 arriving unchanged and the date staying plain text.
            object[] values = { 72, "AS-1", "2026-03-31", 1.5 };
            const string arrived = "72|AS-1|2026-03-31|1.5";
            // Saving and deleting jobs read their message from ErrorMessage, and reading jobs from
            // Args; each returns 9.
            Echo.Proc(proc, 4, shape == "set" || shape == "delete" ? "ErrorMessage" : "Args", 9);
            switch (shape)
            {
                // Reading jobs take the list as a "param" query value and answer the row.
                case "get": Assert.Equal(arrived, Echo.Args(Stack.Get(path + "param=" + Echo.EscapedList(values)))); break;
                // Deleting jobs use GET as well, but answer Message and RetValue.
                case "delete": Assert.Equal(arrived + "#9", Echo.Msg(Stack.Get(path + "param=" + Echo.EscapedList(values)))); break;
                // Saving jobs post the list inside al and answer Message and RetValue.
                case "set": Assert.Equal(arrived + "#9", Echo.Msg(Stack.Post(path, Echo.Al(values)))); break;
                // Posting jobs answer both the rows and the return value, which arrives under obj.
                case "post":
                    var response = Stack.Post(path, Echo.Al(values));
                    Assert.Equal(arrived, Echo.Args(response));
                    Assert.Equal(9, (int)Stack.Json(response)["obj"]);
                    break;
            }
        }

        [Fact]
        public void AssetSaveWithoutValuesAnswersTheError()
        {
            // The body has no al, so no values reach a procedure, and the answer is a bare string
            // whose prefix alone is checked.
            string answer = (string)Stack.Json(Stack.Post(A + "SetAssetClass", new { UserID = 1 }));
            Assert.StartsWith("ErrorMessage:", answer);
        }
    }
}
