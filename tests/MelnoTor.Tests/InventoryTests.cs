/*
 * Exercises the Inventory controller's jobs through the running app. Each test defines procedures
 * with the Echo helper, calls a job over GET or POST, and checks what the procedure received, its
 * message and its return value. The product and batch tests store the received values in test
 * tables, so a later load can show them coming back. The two theories run many jobs through one
 * shape, using the number of '|' segments in the expected text as the parameter count.
 */
using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    public class InventoryTests : IClassFixture<Stack.FreshApp>
    {
        /// <summary>
        /// Session carries LanguageID for reads. Saver carries LangID plus CompanyGUID and UserName
        /// for saves, and its CG-3 and cy appear in the saved text.
        /// </summary>
        const string I = "api/Inventory/";
        const string Session = "UserID=5&RoleID=2&LanguageID=1";
        const string Saver = "UserID=5&RoleID=2&LangID=1&CompanyGUID=CG-3&UserName=cy";

        [Fact]
        public void SavedProductLoadsBackAndADuplicateCodeIsRefused()
        {
            // Emptying the table keeps the duplicate check from seeing rows left by an earlier
            // run.
            Stack.Sql("CREATE TABLE IF NOT EXISTS invtest_products(id serial PRIMARY KEY, code text, name text, args text); DELETE FROM invtest_products;");
            // A repeated code opens a message cursor, returns -999 and stops. Otherwise the row is
            // inserted and its new id becomes RETURN_VALUE, which the test reads as the product
            // id.
            Echo.Def("spINV_SetProduct", 49, @"IF EXISTS (SELECT 1 FROM invtest_products WHERE code = p2) THEN
                OPEN rs1 FOR SELECT 'Code ' || p2 || ' exists' AS ""ErrorMessage""; ""RETURN_VALUE"" := -999; RETURN; END IF;
                INSERT INTO invtest_products(code, name, args) VALUES (p2, p3, concat_ws('|', p4, p5, p7, p8, p10, p11, p42, p43, p45, p47, p48, p49)) RETURNING id INTO ""RETURN_VALUE"";
                OPEN rs1 FOR SELECT 'Saved' AS ""ErrorMessage"";");
            // The LEFT JOIN from a one-row select returns a row even when no product matches p1.
            Echo.Def("spINV_GetProductDetails", 4, "OPEN rs1 FOR SELECT p.code AS \"ProductCode\", p.name AS \"ProductName\", p.args AS \"Saved\", "
                + Echo.Join(4) + " AS \"Args\" FROM (SELECT 1) x LEFT JOIN invtest_products p ON p.id::text = p1;");

            var product = new { ProductCode = "P-9", ProductName = "Pen", ProductTypeID = 1, UOMID = 4, BarcodeID = "B9", ProductGroup = 3, GUID = "G-3" };
            JToken saved = Stack.Json(Stack.Post(I + "AddProduct?" + Saver, product));
            Assert.Equal("Saved", (string)saved["Message"]);
            long id = (long)saved["RetValue"];

            // Both loads reach spINV_GetProductDetails with the same id; one passes it as
            // ProductID and the other as pid.
            foreach (string load in new[] { "GetProductDetails?" + Session + "&ProductID=" + id, "GetCopyProductDetails?" + Session + "&pid=" + id })
            {
                JToken row = Stack.Rows(Stack.Get(I + load))[0];
                Assert.Equal("P-9", (string)row["ProductCode"]);
                // Saved is the text stored at save time: the body values, a False the body did not
                // send, CompanyGUID, GUID, the user name, and the session ids with the role first.
                Assert.Equal("Pen|1|4|B9|3|False|CG-3|G-3|cy|2|5|1", (string)row["Saved"]);
                Assert.Equal(id + "|5|1|2", (string)row["Args"]);
            }
            // Saving the same code again takes the refusal branch. The expected text puts the
            // message before '#' and the return value after it.
            Assert.Equal("Code P-9 exists#-999", Echo.Msg(Stack.Post(I + "AddProduct?" + Saver, product)));
        }

        [Fact]
        public void QuickSaveDeleteAndNodeDetailsOfAProduct()
        {
            Echo.Proc("spINV_SetProductQuick", 8, "ErrorMessage", 12);
            // The number after '#' matches the return value given to Echo.Proc.
            Assert.Equal("0|q|CG-3|G-4|cy|5|2|1#12", Echo.Msg(Stack.Post(I + "SetProductQuick?" + Saver, new { QuickStaticFieldsQuery = "q", GUID = "G-4" })));
            Echo.Proc("spINV_DeleteProduct", 4, "ErrorMessage", 1);
            Assert.Equal("12|5|2|1#1", Echo.Msg(Stack.Get(I + "DeleteProduct?UserID=5&RoleID=2&LangID=1&ID=12")));
            Echo.Proc("spCOM_GetCostCenterDetails", 7);
            // CostCenterID arrives before NodeID, and the final 0 is not in the request.
            Assert.Equal("3|12|5|2|1|1|0", Echo.Args(Stack.Get(I + "GetCostCenterDetails?" + Session + "&NodeID=12&CostCenterID=3&CallType=1")));
        }

        [Fact]
        public void LookupsAndAutoBarcodeComeFromTheCodesQueries()
        {
            // Replacing fngetbarcode fixes the barcode, so the job's BARCODE column can be checked
            // exactly.
            Stack.Sql(@"CREATE TABLE IF NOT EXISTS com_lookuptypes(nodeid int);
                ALTER TABLE com_lookuptypes ADD COLUMN IF NOT EXISTS lookupname text;
                DELETE FROM com_lookuptypes WHERE nodeid = 9901;
                INSERT INTO com_lookuptypes(nodeid, lookupname) VALUES (9901, 'Test colours');
                CREATE OR REPLACE FUNCTION fngetbarcode() RETURNS text LANGUAGE sql AS $$ SELECT '2000000000015' $$;");
            // Contains is used because com_lookuptypes may hold other rows.
            Assert.Contains(Stack.Rows(Stack.Get(I + "GetLookups?" + Session)), l => (int)l["NodeID"] == 9901 && (string)l["LookupName"] == "Test colours");
            Assert.Equal("2000000000015", (string)Stack.Rows(Stack.Get(I + "GetAutoBarcode?" + Session))[0]["BARCODE"]);
        }

        /// <summary>
        /// Each inventory job that reads rows: the values reach its procedure in order and its rows come back. (The program
        /// keeps a procedure's parameters once read, so a procedure two jobs call has one parameter list: ~ where one sends fewer.)
        /// </summary>
        [Theory]
        // linked products, price and tax charts, bins
        [InlineData("GET", "GetLinkedProducts?" + Session + "&CCID=3&SelectedValue=12", "spINV_GetLinkedProducts", "3|12|5|1")]
        [InlineData("GET", "GetPriceChart?" + Session + "&Type=1&ID=12&strParam=x", "spINV_GetPriceChart", "1|12|x|5|1")]
        [InlineData("GET", "GetTaxChart?" + Session + "&Type=2&ID=12&strParam=", "spINV_GetTaxChart", "2|12||5|1")]
        [InlineData("GET", "GetBins?" + Session + "&ProductID=12", "spINV_GetBinsDimension", "12|5|1")]
        // reorder levels
        [InlineData("POST", "GetReOrderLevelData", "spINV_GetReOrderLevelData", "12|A|1.5")]
        [InlineData("POST", "GetReOrderABC", "spINV_GetReOrderABC", "12|A|1.5")]
        [InlineData("POST", "GetReorderPCProfile", "spINV_GetReorderPCProfile", "12|A|1.5")]
        // matrix and substitutes
        [InlineData("GET", "GetMatrixData?" + Session + "&GroupID=3", "spINV_GetMatrixData", "3|5|1")]
        [InlineData("GET", "GetSubstituteTypeData?" + Session + "&ProductID=12", "spINV_GetSubstituteTypeData", "12|5|1")]
        [InlineData("GET", "GetSubstitueGroups?" + Session, "spINV_GetSubstitueGroups", "5|1")]
        // units of measure (product-wise and by screen)
        [InlineData("GET", "getUOM?" + Session + "&PID=12&ProductWise=true&_ScreenID=S1&param=", "spINV_GetUOM", "12|True|12|A|1.5")]
        [InlineData("GET", "getUOM2?" + Session + "&_ScreenID=S1&param=", "spINV_GetUOM", "12|A|1.5|~|~")]
        // stock on hand, product search and catalogue, POS search, POS points, asset details
        [InlineData("GET", "GetProductQOH?param=", "spINV_GetProductQOH", "12|A|1.5")]
        [InlineData("GET", "GetProductSearchFields?param=", "spINV_GetProductSearchFields", "12|A|1.5")]
        [InlineData("GET", "SearchProductCatalog?param=", "spINV_SearchProductCatalog", "12|A|1.5")]
        [InlineData("POST", "SearchPOSProduct?param=", "spINV_SearchPOSProduct", "12|A|1.5")]
        [InlineData("GET", "GetPosPoints?param=", "spINV_GetPosPoints", "12|A|1.5")]
        [InlineData("GET", "GetAssetManagementDetails?UserID=8&RoleID=2&LanguageID=3&AssetID=72", "spACC_GetAssetManagementDetails", "72|8|3|~")]
        public void InventoryReadAnswersItsProceduresRows(string verb, string action, string proc, string arrived)
        {
            // The parameter count is the number of segments in the expected text, including the
            // '~' ones.
            Echo.Proc(proc, arrived.Split('|').Length);
            // An action ending in = gets the escaped list [12, "A", 1.5] appended. The exception
            // is strParam=, which stays empty, as GetTaxChart's empty middle segment shows.
            string path = I + (action.EndsWith("=") && !action.EndsWith("strParam=") ? action + Echo.EscapedList(12, "A", 1.5) : action);
            // A POST whose action has a query string sends {} and takes its values from the query.
            // A POST without one sends Echo.Al(12, "A", 1.5) as the body, which is why the reorder
            // rows expect 12|A|1.5.
            Assert.Equal(arrived, Echo.Args(verb == "GET" ? Stack.Get(path) : Stack.Post(path, action.Contains("?") ? "{}" : (object)Echo.Al(12, "A", 1.5))));
        }

        /// <summary>Each inventory job that saves: the values reach its procedure in order and its message and return value come back.</summary>
        [Theory]
        [InlineData("GET", "SetMatrix?strParam=", "spINV_SetMatrix", "12|A|1.5#8")]
        [InlineData("GET", "RemoveMatrixLayout?strParam=", "spINV_RemoveMatrixLayout", "12|A|1.5#8")]
        [InlineData("POST", "SetSubstituteGroups?" + Saver, "spINV_SetProductSubstitutes", "S|12,13||CG-3|cy|5|1#8")]
        [InlineData("POST", "AddUOM?" + Saver, "spINV_AddUOM", "S|12,13|~|True|CG-3|cy|2|1#8")]
        [InlineData("GET", "RemoveUOM?" + Session + "&PID=12&UnitVal=4", "spINV_RemoveUOM", "4|12|2|1#8")]
        [InlineData("GET", "SetQuickBatch?param=", "spINV_SetQuickBatch", "12|A|1.5#8")]
        public void InventorySaveAnswersItsProceduresMessage(string verb, string action, string proc, string arrived)
        {
            // Saves put the received values in ErrorMessage and return 8, the number after '#' in
            // each expected text.
            Echo.Proc(proc, arrived.Split('|').Length, "ErrorMessage", 8);
            // Unlike the reads, strParam= also gets the list here.
            string path = I + (action.EndsWith("=") ? action + Echo.EscapedList(12, "A", 1.5) : action);
            // Both POST rows share this body, and both expect S and 12,13, from Address1 and
            // Address2, as their first two values.
            Assert.Equal(arrived, Echo.Msg(verb == "GET" ? Stack.Get(path) : Stack.Post(path, new { Address1 = "S", Address2 = "12,13", IsGroup = true })));
        }

        [Fact]
        public void DeletingASubstituteGroupAnswersTheMessageAlone()
        {
            Echo.Proc("spINV_DeleteSubstituteGroup", 3, "ErrorMessage", 1);
            // This job replies with the message alone, as a JSON string without a return value.
            Assert.Equal("6|5|1", (string)Stack.Json(Stack.Get(I + "DeleteSubstituteProduct?" + Session + "&ID=6")));
        }

        [Fact]
        public void SavedBatchLoadsBack()
        {
            Stack.Sql("CREATE TABLE IF NOT EXISTS invtest_batches(id serial PRIMARY KEY, args text); DELETE FROM invtest_batches;");
            // All 28 received values are stored, and the new row id is returned as the batch id.
            Echo.Def("spINV_AddBatch", 28, "INSERT INTO invtest_batches(args) VALUES (" + Echo.Join(28) + ") RETURNING id INTO \"RETURN_VALUE\"; "
                + "OPEN rs1 FOR SELECT 'Batch saved' AS \"ErrorMessage\";");
            Echo.Def("spDOC_GetBatchDetails", 4, "OPEN rs1 FOR SELECT b.args AS \"Saved\", " + Echo.Join(4) + " AS \"Args\" FROM (SELECT 1) x LEFT JOIN invtest_batches b ON b.id::text = p1;");

            var batch = new { BatchNumber = "B-1", BatchStatus = 1, MRPRate = 2.5, RRCurrID = 3, ProductID = 12, AlertDays = 4 };
            // RetestDate comes from the query, not the body, and arrives as sent.
            JToken saved = Stack.Json(Stack.Post(I + "AddBatch?" + Saver + "&RetestDate=2026-12-01", batch));
            Assert.Equal("Batch saved", (string)saved["Message"]);
            long id = (long)saved["RetValue"];
            // An MRP currency of 0 goes as NULL.
            string added = "0|B-1|~|~|~|~|1|2.5|~|0|0|3|0|0|0|0|12|0|4|0|0|2026-12-01|False|CG-3|cy|5|2|1";
            JToken loaded = Stack.Json(Stack.Get(I + "GetBatchDetails?UserID=5&RoleID=2&LangID=1&BatchID=" + id));
            Assert.Equal(added, (string)loaded["Tables"][0][0]["Saved"]);
            Assert.Equal(id + "|5|1|2", (string)loaded["Tables"][0][0]["Args"]);
            // obj echoes the BatchID that the load asked for.
            Assert.Equal(id, (long)loaded["obj"]["BatchID"]);

            // The quick save sends B-2 and 12 as param, with a body BatchID of 0. Its stored text
            // is read back straight from the table by the returned id.
            JToken quick = Stack.Json(Stack.Post(I + "AddBatchQuickAndGroup?" + Saver + "&param=" + Echo.EscapedList("B-2", 12), new { BatchID = 0 }));
            Assert.StartsWith("0|B-2|12|False|CG-3|cy|5|2|1|~", (string)Stack.Query("SELECT args FROM invtest_batches WHERE id = " + quick["RetValue"]).Rows[0][0]);
        }

        [Fact]
        public void MultipleBatchesKeepTheSequenceMark()
        {
            Echo.Proc("spINV_SetQuickBatchMumtiple", 3, "Args", 2);
            // $SEQ$ in the sent batch number must arrive as #SEQ#, and obj carries the return
            // value 2.
            JToken answer = Stack.Json(Stack.Get(I + "SetQuickBatchMumtiple?param=" + Echo.EscapedList("B-$SEQ$", 12, 3)));
            Assert.Equal("B-#SEQ#|12|3", (string)answer["Tables"][0][0]["Args"]);
            Assert.Equal(2, (int)answer["obj"]);
        }
    }
}
