/*
 * Drives the api/Document actions and compares each one with a procedure created here. Echo
 * procedures answer their arguments joined by '|' in one column and return 4711. Args reads that
 * column back, and Answer reads a ResponseJson's Message and RetValue. ParamGets folds the many
 * GET jobs that take a ?param= JSON list into short spec strings such as "Action=procedure:count".
 * Other tests create real tables and procedures to check the credit-limit and negative-stock
 * checks, the GetCCValues lookups and the controller's own error answers.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>
    /// DocumentController (api/Document): the jobs of the documents module through the running program, each against the
    /// procedure it calls, created here as test data. Echo procedures answer the values they got, joined by '|', so a
    /// check shows the positional list the action built.
    /// </summary>
    public class DocumentTests : IClassFixture<Stack.FreshApp>
    {
        /// <summary>The procedures the mobile tests create too, with IN parameters a1..an and one result set.</summary>
        private static readonly string[] Mobile = { "spDOC_GetCCListViewDataID", "spDOC_GetPriceTax", "spDOC_GetPriceofUnit", "spDOC_GetTempBatches",
            "spDOC_GetSerialNumberScreenDetails", "spDOC_GetCurrentCodeNumber", "spDOC_GetBillWiseDetails", "spDOC_GetBillwiseCCDetails", "spDOC_GetCCValues", "spDOC_GetAccDocument" };

        /// <summary>
        /// A procedure of n text parameters that answers the values it got in column col, joined by '|', and returns 4711.
        /// The program keeps a procedure's parameter names once it has called it, so a procedure other test files create too
        /// keeps their layout: Stack.Proc's (p1..pn), the mobile tests' (a1..an, rs1) or the ESS tests' (rs1 first, defaults).
        /// </summary>
        private static void Echo(string proc, int n, string col = "Args")
        {
            // These two flags choose the parameter layout: ess for the two named procedures,
            // mobile for any name listed in Mobile.
            bool ess = proc == "spDOC_GetDocumentDefinition" || proc == "spCOM_GetReferenceData", mobile = Mobile.Contains(proc);
            // Mobile-layout procedures name their parameters a1..an; all others use p1..pn.
            string[] p = Enumerable.Range(1, n).Select(i => (mobile ? "a" : "p") + i).ToArray();
            // Unlike CrmEcho there is no coalesce here, so a NULL argument disappears from the
            // joined text. An empty text still keeps its slot, as in "40011|5|6||kim".
            string body = "OPEN rs1 FOR SELECT concat_ws('|', " + string.Join(", ", p) + ") AS \"" + col + "\"; \"RETURN_VALUE\" := 4711;";
            // Ordinary procedures go through Stack.Proc. The ess layout puts OUT rs1 and
            // RETURN_VALUE first and defaults each text parameter to NULL. The mobile layout puts
            // the two OUT parameters after the texts.
            if (!ess && !mobile)
                Stack.Proc(proc, string.Join(", ", p.Select(x => x + " text")), body);
            else
                Stack.Sql("DROP PROCEDURE IF EXISTS \"" + proc + "\"; CREATE PROCEDURE \"" + proc + "\"(" + (ess ? "OUT rs1 refcursor, OUT \"RETURN_VALUE\" int, "
                    + string.Join(", ", p.Select(x => x + " text DEFAULT NULL")) : string.Join(", ", p.Select(x => x + " text")) + ", OUT rs1 refcursor, OUT \"RETURN_VALUE\" int")
                    + ") LANGUAGE plpgsql AS $$ BEGIN " + body + " END $$");
        }

        /// <summary>n values of a param list: "D-1", 7, 3, 4, ...; SampleAnswer(n) is what Echo answers for them.</summary>
        private static object[] SampleValues(int n)
        {
            // n=4 gives "D-1", 7, 3, 4. Math.Max keeps the range count at zero or more when n is
            // below 2, and Take(n) cuts n=1 down to just "D-1".
            return new object[] { "D-1", 7 }.Concat(Enumerable.Range(3, Math.Max(0, n - 2)).Cast<object>()).Take(n).ToArray();
        }

        /// <summary>
        /// SampleAnswer(4) is "D-1|7|3|4", which is what the echo joins from those four values.
        /// </summary>
        private static string SampleAnswer(int n)
        {
            return string.Join("|", SampleValues(n));
        }

        private static string EscapedList(params object[] values) => Tests.Echo.EscapedList(values);

        private static HttpResponseMessage Get(string path)
        {
            return Stack.Get("api/Document/" + path);
        }

        /// <summary>
        /// table picks which result table to read the Args column from.
        /// </summary>
        private static string Args(HttpResponseMessage response, int table = 0) => Tests.Echo.Args(response, table);

        /// <summary>Message and RetValue of a ResponseJson answer, as "message/ret".</summary>
        private static string Answer(HttpResponseMessage response)
        {
            // Both fields are joined as text: a refusal reads "Credit limit exceeded/-999", and an
            // empty Message reads "/4711".
            JToken json = Stack.Json(response);
            return json["Message"] + "/" + json["RetValue"];
        }

        private static object Body(params object[] values)
        {
            // Save jobs receive the list as JSON text in a property named al.
            return new { al = JsonConvert.SerializeObject(values) };
        }

        /// <summary>
        /// GET jobs of the shape action?param=[json list] → one procedure: "Action[=procedure][:parameters]" (spDOC_ + action, 2).
        /// </summary>
        private static void ParamGets(params string[] jobs)
        {
            foreach (string job in jobs)
            {
                // "GetReferenceData=spCOM_GetReferenceData:18" splits into action, procedure and
                // "18", while "GetLinkDetails:7" splits into just action and "7".
                string[] parts = job.Split('=', ':');
                // parts[1] is the procedure only when '=' follows the action. When the job starts
                // with "Action:", parts[1] is the count, and the procedure defaults to spDOC_ plus
                // the action.
                string action = parts[0], proc = parts.Length > 1 && !job.StartsWith(action + ":") ? parts[1] : "spDOC_" + action;
                // The count is whatever follows the first ':', and 2 when there is none.
                int n = job.Contains(":") ? int.Parse(job.Substring(job.IndexOf(':') + 1)) : 2;
                Echo(proc, n);
                // The action name is prefixed to both sides so that a failing job names itself in
                // the assertion message.
                Assert.Equal(action + " " + SampleAnswer(n), action + " " + Args(Get(action + "?param=" + EscapedList(SampleValues(n)))));
            }
        }

        [Fact]
        public void DefinitionsAndScreens()
        {
            Echo("spDOC_GetDocumentDef", 4);
            // The expected order shows FeatureID first, then UserID 3, RoleID 2 and LanguageID 1.
            Assert.Equal("40011|3|2|1", Args(Get("GetScreenInfo?UserID=3&RoleID=2&LanguageID=1&FeatureID=40011")));
            Echo("spDOC_GetDocumentDetailsByID", 5);
            Assert.Equal("40011|9|1|3|1", Args(Get("GetScreenInfo_2?UserID=3&RoleID=2&LanguageID=1&FeatureID=40011&Doc=9&_IsEdit=1")));
            Echo("spDOC_GetDocumentDefinition", 8);
            // This is the ess layout with eight values: CostCenterID, LocID, DivID, an empty
            // fourth value that is not in the query, UserName, UserID, RoleID and LanguageID.
            Assert.Equal("40011|5|6||kim|3|2|1", Args(Get("GetDocumentDefinition?UserID=3&RoleID=2&LanguageID=1&UserName=kim&CostCenterID=40011&LocID=5&DivID=6")));
            Echo("spDOC_GetCurrentCodeNumber", 4);
            // "SI%2F" arrives at the procedure decoded as "SI/".
            Assert.Equal("40011|SI/|3|1", Args(Get("GetCurrentCodeNumber?UserID=3&LanguageID=1&CostCenterID=40011&Prefix=SI%2F")));
            // No procedure is involved. Cost centers 2, 3 and 50002 map to the key column names
            // AccountID, ProductID and NodeID.
            Assert.Equal("AccountID|ProductID|NodeID", string.Join("|", new[] { 2, 3, 50002 }.Select(cc => (string)Stack.Json(Get("GetPrimaryKey?CCID=" + cc)))));
            ParamGets("GetDocumentPrefix", "GetSerialNumberScreenDetails:8", "getProfileBasedon", "GetReferenceData=spCOM_GetReferenceData:18");
        }

        [Fact]
        public void GetEditCopyPreviousNextDocuments()
        {
            Echo("spDOC_GetAccDocument", 10);
            Echo("spDOC_GetInvDocument", 10);
            // IsInv=0 routes to the accounting procedure. The escaped LockWhere arrives as "x=1".
            Assert.Equal("40011|SI|12|1|0|x=1|3|2|kim|1", Args(Get("GetEditData?UserID=3&RoleID=2&UserName=kim&LangID=1&CostCenterID=40011&docprefix=SI&docnumber=12&IsPrevNext=1&DocID=0&LockWhere=x%3D1&IsInv=0")));
            // IsInv=1 routes to the inventory procedure. Empty docprefix and docnumber stay empty,
            // while an empty IsPrevNext arrives as 0.
            Assert.Equal("40011|||0|55|x=2|3|2|kim|1", Args(Get("GetEditData?UserID=3&RoleID=2&UserName=kim&LangID=1&CostCenterID=40011&docprefix=&docnumber=&IsPrevNext=&DocID=55&LockWhere=x%3D2&IsInv=1")));
            // Both document procedures exist with ten parameters, so the echoed answer is the same
            // whichever one the copy calls.
            Assert.Equal(SampleAnswer(10), Args(Get("GetEditDataCopy?IsInv=1&param=" + EscapedList(SampleValues(10)))));
            Echo("spDOC_GetAccDocumentByVersion", 10);
            Assert.Equal(SampleAnswer(10), Args(Get("GetEditDataByVersion?IsInv=0&param=" + EscapedList(SampleValues(10)))));
            Echo("spDOC_GetDocDetailsByVoucherNO", 3);
            Assert.Equal("SI-12|40011|1", Args(Get("GetDocDetailsByVoucherNO?LangID=1&VNO=SI-12&CCID=40011")));
            Echo("spDOC_GetDocDetailsByInvID", 2);
            Assert.Equal("77|1", Args(Get("GetDocDetailsByInvID?LangID=1&InvDocDetailsID=77")));
            Echo("spDOC_GetDocDetailsByAccID", 2);
            Assert.Equal("78|1", Args(Get("GetDocDetailsByAccID?LangID=1&AccDocDetailsID=78")));
            Echo("spDOC_GetListViewDataByIDs", 3);
            // The POSTed p1 "5,6" reaches the procedure as one value, ahead of the query's UserID
            // and LangID.
            Assert.Equal("5,6|3|1", Args(Stack.Post("api/Document/GetListViewDataByIDs?UserID=3&LangID=1", new { p1 = "5,6" })));
            Echo("spDOC_GetCrossDimLinkDetails", 2);
            // CompanyIndex is not among the echoed values; only the param list reaches the
            // procedure.
            Assert.Equal("D-1|7", Args(Get("GetCrossDimLinkDetails?CompanyIndex=1&param=" + EscapedList("D-1", 7))));
            // Where the action's spelling differs from the procedure's, the spec names the
            // procedure explicitly.
            ParamGets("GetDocDetailsByDOcID=spDOC_GetDocDetailsByDocID", "GetDetailsByDocno", "GetDetailsByInvDetID=spDOC_GetDocDetailsBYInvDetID",
                "GetAllDocuments", "GetDocVouchersList", "GetBulkDocumentInfo", "GetCCListViewDataID:5");
        }

        [Fact]
        public void SaveAndPostDocuments()
        {
            // Each save job posts al = ["<xml/>", 3]. Its echo column is ErrorMessage, so the
            // joined values come back as Message with RetValue 4711.
            foreach (string job in new[] { "SetTempAccDocument", "PostVoucherSave", "PostInventoryDocument", "SetBouncePosting", "BulkUpdateInvDocument", "SetChequeDiscDocuments", "SetDocumentRecurrence", "SetDocumentDraft" })
            {
                Echo("spDOC_" + job, 2, "ErrorMessage");
                Assert.Equal(job + " <xml/>|3/4711", job + " " + Answer(Stack.Post("api/Document/" + job, Body("<xml/>", 3))));
            }
            Echo("spDOC_SetTempInvDoc", 2);
            // SetTempInvDocument calls spDOC_SetTempInvDoc. It answers the result tables and puts
            // the return value in obj, not in a ResponseJson.
            var saved = Stack.Post("api/Document/SetTempInvDocument", Body("<xml/>", 3));
            Assert.Equal("<xml/>|3", Args(saved));
            Assert.Equal(4711, (int)Stack.Json(saved)["obj"]);
            Echo("spDOC_SetTempBulkInvDoc", 2);
            Assert.Equal("<xml/>|3", Args(Stack.Post("api/Document/SetTempBulkInvDoc", Body("<xml/>", 3))));
            Echo("spDOC_CheckInvPosting", 2);
            // CheckInvPosting reads its list from p1 rather than al.
            Assert.Equal("<xml/>|3", Args(Stack.Post("api/Document/CheckInvPosting", new { p1 = JsonConvert.SerializeObject(new object[] { "<xml/>", 3 }) })));
            ParamGets("SetPostedDocuments", "GetGSTPostingDetails");
        }

        [Fact]
        public void DeleteAndSuspendDocuments()
        {
            foreach (string job in new[] { "DeleteDocument?IsInv=0&param=|spDOC_DeleteAccDocument", "DeleteDocument?IsInv=1&param=|spDOC_DeleteInvDocument",
                "SuspentDocument?IsInv=0&param=|spDOC_SuspendAccDocument", "SuspentDocument?IsInv=1&param=|spDOC_SuspendInvDocument",
                "DeleteSelectedRows?arr=|spDOC_DeleteSelectedRows", "DeleteDocumentRecurrence?param=|spDOC_DeleteDocumentRecurrence" })
            {
                // Each job is the request prefix and the procedure, split on '|'. The escaped list
                // is appended to the prefix, and IsInv chooses the accounting or inventory
                // procedure.
                string[] parts = job.Split('|');
                Echo(parts[1], 9, "ErrorMessage");
                Assert.Equal(parts[1] + " " + SampleAnswer(9) + "/4711", parts[1] + " " + Answer(Get(parts[0] + EscapedList(SampleValues(9)))));
            }
            Echo("spDOC_DeleteDocumentDraft", 1);
            // This echo keeps the default Args column, and the expected answer has an empty
            // Message with only the return value 4711.
            Assert.Equal("/4711", Answer(Get("DeleteDocumentDraft?param=" + EscapedList(8))));
        }

        [Fact]
        public void DraftsRecurrenceAndLinks()
        {
            ParamGets("GetDocumentDrafts", "GetDocumentRecurrence", "GetLinkDetails:7", "GetLinkDefDetails", "GetLinkDocDetails:6", "GetCopyLinkDetails",
                "GetProductLinkDetails", "GetCaseLinkDetails", "SetDocLinkStatus", "GetQtyAdjustmentDetails");
        }

        [Fact]
        public void BillWiseChequesAndAccounts()
        {
            Echo("spDOC_IsAccountBillWise", 3);
                        // The IsBillWiseAccount action calls spDOC_IsAccountBillWise. The
                        // IsAccountBillWise:3 job further down reaches the same procedure through
                        // its param-list route.
                        Assert.Equal("5|3|1", Args(Get("IsBillWiseAccount?UserID=3&LangID=1&AccountID=5")));
            Echo("spDOC_GetBillwiseCCDetails", 5);
            Assert.Equal("5|V-1|2|3|1", Args(Get("GetBillwiseCCDetails?UserID=3&LangID=1&AccountID=5&VoucherNo=V-1&ccid=2")));
            Echo("spDOC_GetChequeReturnCCDetails", 5);
            Assert.Equal("5|V-1|2|3|1", Args(Get("GetChequeReturnCCDetails?UserID=3&LangID=1&AccountID=5&VoucherNo=V-1&ccid=2")));
            Echo("spDOC_GetDocDueDate", 6);
            Assert.Equal("5|6|7|8|3|1", Args(Get("GetDocDueDate?UserID=3&LangID=1&NodeId=5&LocationID=6&DivisionID=7&DimensionID=8")));
            Echo("spDOC_PostBillWiseDetails", 2, "ErrorMessage");
            // PostBillWiseDetails is a GET that answers a ResponseJson, so Message carries the
            // echo "D-1|7".
            Assert.Equal("D-1|7/4711", Answer(Get("PostBillWiseDetails?param=" + EscapedList("D-1", 7))));
            Echo("spDOC_GetPDRChequeDiscount", 2);
            Assert.Equal("<xml/>|3", Args(Stack.Post("api/Document/GetPDRChequeDiscount", Body("<xml/>", 3))));
            // The counts after ':' match the parameter counts these actions send, for example
            // fifteen for GetBillWiseDetails.
            ParamGets("IsAccountBillWise:3", "GetBillWiseData", "GetBillWiseDetails:15", "GetBills", "GetLCBills", "GetChequeReturnHistory", "GetPDCDocuments",
                "GetDashPDCDocuments", "GetArApDetails", "GetPaymentTermDetails", "GetAccBalance", "GetAccountByRef", "GetCurrencyExchange:4");
        }

        [Fact]
        public void BatchesBinsAndProductsOnDocuments()
        {
            Echo("spDOC_GetDiscountfields", 2);
            Assert.Equal("<xml/>|3", Args(Stack.Post("api/Document/GetDiscountfields", Body("<xml/>", 3))));
            ParamGets("IsBatchExists", "GetBatchDetails:4", "GetTempBatches:13", "GetProductwiseBins", "GetBOEs", "GetProductQtyOnHand", "GetKitProductDetails",
                "GetSubtituteProducts", "GetProductBundle", "GetBomDetails", "GetjobDetails", "GetProductByStockCode", "GetPSPProducts", "GetProductTypeDetails:31",
                "GetpDOCProductDetails:12", "GetPriceofUnit:8", "GetPriceTax:19", "GetAssetDetByProduct", "GetReconcileAvgRate:6", "GetTestCases", "GetSchemes:3");
        }

        [Fact]
        public void ChecksApprovalsWorkflowAndFiles()
        {
            ParamGets("CheckCreditLimit", "CheckNegativeStock", "CheckReorderLevel", "GetDocumentBudgetDefn", "GetDocsUsedBudget", "GetUnApprovedDocuments:5",
                "SetDocStatus:10", "GetDocStatusHistory:5", "GetAssignedUsers", "GetDocumentHistory", "GetReviseHistory", "GetCostCenterNodeFiles", "GetAddressData");
        }

        [Fact]
        public void PointOfSale()
        {
            Stack.Proc("spADM_POSLogin", "IN pin text", "OPEN rs1 FOR SELECT pin AS \"Args\";"); // the sign-in tests' layout
            // "4711" here is the value sent as pin. This procedure has no RETURN_VALUE, so only
            // the Args column is checked.
            Assert.Equal("4711", Args(Get("POSLogin?param=" + EscapedList("4711"))));
            ParamGets("GetPOSDetails", "GetPosVoucherDetails", "GetPOSCash");
        }

        [Fact]
        public void LookupsByDimensionValuesAndAnyProcedure()
        {
            // Tables and columns are created only when missing. Rows 9731 and 9732 are deleted
            // before they are inserted, so a rerun starts from the same data.
            Stack.Sql(@"CREATE TABLE IF NOT EXISTS inv_product(productid bigint); CREATE TABLE IF NOT EXISTS acc_accounts(accountid bigint, accountname text);
                CREATE TABLE IF NOT EXISTS com_ccccdata(nodeid bigint, costcenterid int);
                ALTER TABLE inv_product ADD COLUMN IF NOT EXISTS productcode text, ADD COLUMN IF NOT EXISTS productname text;
                ALTER TABLE acc_accounts ADD COLUMN IF NOT EXISTS accountcode text, ADD COLUMN IF NOT EXISTS isbillwise int;
                ALTER TABLE com_ccccdata ADD COLUMN IF NOT EXISTS ccnid2 bigint;
                DELETE FROM inv_product WHERE productid IN (9731, 9732); DELETE FROM acc_accounts WHERE accountid IN (9731, 9732);
                DELETE FROM com_ccccdata WHERE nodeid IN (9731, 9732);
                INSERT INTO inv_product(productid, productcode, productname) VALUES (9731, 'DP-31', 'Pen'), (9732, 'DP-32', 'Ink');
                INSERT INTO acc_accounts(accountid, accountcode, accountname, isbillwise) VALUES (9731, 'DA-31', 'Cash', 0), (9732, 'DA-32', 'Debtor', 1);
                INSERT INTO com_ccccdata(nodeid, costcenterid, ccnid2) VALUES (9731, 3, 50002), (9732, 3, 50003);");
            const string U = "GetCCValues?UserID=3&LangID=1&names=";
            // With ccid 3 and iscode=1, the quoted names are matched as product codes, so 'DP-32'
            // finds the product named Ink.
            Assert.Equal("Ink", (string)Stack.Rows(Get(U + "%27DP-32%27&ccid=3&iscode=1&Where="))[0]["name"]);
            // With ccid 2 and iscode=0, the names are matched as account names. The Where text
            // appends " and isbillwise=1", so of Cash and Debtor only DA-32 remains, and Single
            // requires exactly one row.
            Assert.Equal("DA-32", (string)Stack.Rows(Get(U + "%27Cash%27,%27Debtor%27&ccid=2&iscode=0&Where=%20and%20isbillwise%3D1")).Single()["Code"]);
            // With DimCol the names text acts as a condition. Of nodes 9731 and 9732, only 9731
            // has ccnid2 50002.
            Assert.Equal(9731, (int)Stack.Rows(Get(U + "nodeid%3E9730%20and%20ccnid2%3D50002&ccid=3&DimCol=ccnid2")).Single()["ID"]);
            Echo("spDOC_GetCCValues", 3);
            // Given xml instead of names, the action passes the xml, UserID and LangID to
            // spDOC_GetCCValues.
            Assert.Equal("<x/>|3|1", Args(Get("GetCCValues?UserID=3&LangID=1&xml=%3Cx%2F%3E")));
            Echo("spDOC_TestAnyProcedure", 2);
            // The list is serialized twice, so the posted JSON body is a string that itself holds
            // the array. GetData runs the procedure named in spName.
            Assert.Equal("D-1|7", Args(Stack.Post("api/Document/GetData?spName=spDOC_TestAnyProcedure", JsonConvert.SerializeObject(JsonConvert.SerializeObject(new object[] { "D-1", 7 })))));
        }

        /// <summary>
        /// The saves rest on the database's checks: the credit-limit and negative-stock checks answer the offending rows, and a
        /// save the procedure refuses answers its ErrorMessage (accounting: ResponseJson; inventory: the rows, RetValue -999).
        /// </summary>
        [Fact]
        public void SaveBlockedByCreditLimitOrNegativeStock()
        {
            // The tables are truncated on each run. Account 9741 has limit 1000 and balance 900,
            // and product 9741 holds 5.
            Stack.Sql(@"CREATE TABLE IF NOT EXISTS ""DocT_Limits""(""AccountID"" int, ""CreditLimit"" numeric, ""Balance"" numeric);
                CREATE TABLE IF NOT EXISTS ""DocT_Stock""(""ProductID"" int, ""Qty"" numeric); CREATE TABLE IF NOT EXISTS ""DocT_Saved""(""Ref"" text);
                TRUNCATE ""DocT_Limits"", ""DocT_Stock"", ""DocT_Saved""; INSERT INTO ""DocT_Limits"" VALUES (9741, 1000, 900);
                INSERT INTO ""DocT_Stock"" VALUES (9741, 5);");
            const string In = "p1 text, p2 text"; // the Echo layout of these procedures: p1 account/product, p2 amount/qty
            // A row is returned only when Balance + amount exceeds the limit: 900+300=1200 > 1000
            // returns a row, but 900+100=1000 does not.
            string credit = @"SELECT ""AccountID"", ""CreditLimit"", ""Balance"" + p2::numeric AS ""NewBalance"" FROM ""DocT_Limits"" WHERE ""AccountID"" = p1::int AND ""Balance"" + p2::numeric > ""CreditLimit""";
            // A row is returned only when the stock is below the quantity asked for. Asking 8 of 5
            // gives Balance 5-8 = -3, while asking exactly 5 gives no row.
            string stock = @"SELECT ""ProductID"", ""Qty"" - p2::numeric AS ""Balance"" FROM ""DocT_Stock"" WHERE ""ProductID"" = p1::int AND ""Qty"" < p2::numeric";
            Stack.Proc("spDOC_CheckCreditLimit", In, "OPEN rs1 FOR " + credit + ";");
            Stack.Proc("spDOC_CheckNegativeStock", In, "OPEN rs1 FOR " + stock + ";");
            // The save reuses the credit query. A row means refusal with -999; otherwise it
            // records 'acc' and returns 501.
            Stack.Proc("spDOC_SetTempAccDocument", In, "IF EXISTS (" + credit + @") THEN OPEN rs1 FOR SELECT 'Credit limit exceeded' AS ""ErrorMessage""; ""RETURN_VALUE"" := -999;
                ELSE INSERT INTO ""DocT_Saved"" VALUES ('acc'); OPEN rs1 FOR SELECT 'Document saved' AS ""ErrorMessage""; ""RETURN_VALUE"" := 501; END IF;");
            // The same pattern for stock, where a successful save records 'inv' and returns 502.
            Stack.Proc("spDOC_SetTempInvDoc", In, "IF EXISTS (" + stock + @") THEN OPEN rs1 FOR SELECT 'Stock goes negative for ' || p1 AS ""ErrorMessage""; ""RETURN_VALUE"" := -999;
                ELSE INSERT INTO ""DocT_Saved"" VALUES ('inv'); OPEN rs1 FOR SELECT 'Document saved' AS ""ErrorMessage""; ""RETURN_VALUE"" := 502; END IF;");

            // 900 + 300 = 1200 exceeds the limit of 1000, so one row comes back with NewBalance
            // 1200.
            Assert.Equal(1200, (int)Stack.Rows(Get("CheckCreditLimit?param=" + EscapedList(9741, 300))).Single()["NewBalance"]);
            // 900 + 100 = 1000 is not over the limit, so the check answers no rows.
            Assert.Empty(Stack.Rows(Get("CheckCreditLimit?param=" + EscapedList(9741, 100))));
            Assert.Equal("Credit limit exceeded/-999", Answer(Stack.Post("api/Document/SetTempAccDocument", Body(9741, 300))));
            Assert.Equal("Document saved/501", Answer(Stack.Post("api/Document/SetTempAccDocument", Body(9741, 100))));

            Assert.Equal(-3, (int)Stack.Rows(Get("CheckNegativeStock?param=" + EscapedList(9741, 8))).Single()["Balance"]);
            // The inventory refusal is not a ResponseJson. The message sits in the first row of
            // the first table, and the -999 is in obj.
            JToken refused = Stack.Json(Stack.Post("api/Document/SetTempInvDocument", Body(9741, 8)));
            Assert.Equal("Stock goes negative for 9741", (string)refused["Tables"][0][0]["ErrorMessage"]);
            Assert.Equal(-999, (int)refused["obj"]);
            // Exactly the 5 in stock is allowed, so the save goes through and returns 502.
            Assert.Equal(502, (int)Stack.Json(Stack.Post("api/Document/SetTempInvDocument", Body(9741, 5)))["obj"]);
            // Only the two accepted saves wrote a row; the two refused ones left nothing behind.
            Assert.Equal("acc,inv", string.Join(",", Stack.Query(@"SELECT ""Ref"" FROM ""DocT_Saved"" ORDER BY 1").Rows.Cast<System.Data.DataRow>().Select(r => r[0])));
        }

        /// <summary>The controller's own error answers: a failure inside an action, the POS screen without data, no token.</summary>
        [Fact]
        public void ErrorMessagePath()
        {
            // The list arrives as p1 instead of al, so the action fails and answers a string that
            // starts with "ErrorMessage:".
            Assert.StartsWith("ErrorMessage:", (string)Stack.Json(Stack.Post("api/Document/PostVoucherSave", new { p1 = "no list" })));
            // A param that is not JSON leads to the same kind of error string.
            Assert.StartsWith("ErrorMessage:", (string)Stack.Json(Get("GetLinkDetails?param=not-json")));
            // Called with only the user and cost-center values and no param list, the POS details
            // action answers this fixed message.
            Assert.Equal("ErrorMessage:No DataTable.", (string)Stack.Json(Get("GetPosDetails?UserID=3&RoleID=2&LanguageID=1&UserName=kim&CostCenterID=40011")));
            // Stack.Send is given null for its last two arguments, and the request is answered 401
            // Unauthorized.
            Assert.Equal(HttpStatusCode.Unauthorized, Stack.Send(HttpMethod.Get, "api/Document/GetLinkDetails?param=" + EscapedList(1), null, null).StatusCode);
        }
    }
}
