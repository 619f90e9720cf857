/*
 * Drives CommonController's endpoints over HTTP and checks which database procedure each request
 * reached and in what order its values arrived. Most checks are rows for AdminTests' Table helper.
 * Each row gives a request path, the procedure it should reach, that procedure's parameter count
 * and the expected answer: '|' separates arrived values, '-' stands where a value arrived null,
 * and '#' precedes the return value. Other tests set up procedures with AdminTests' Echo and Proc,
 * or tables with Stack.Sql. They then read rows, bare JSON values, or files the app wrote under
 * Stack.Web.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static MelnoTor.Tests.AdminTests;

namespace MelnoTor.Tests
{
    /// <summary>CommonController's masters and common screens through the running program.</summary>
    public class CommonTests : IClassFixture<Stack.FreshApp>
    {
        /// <summary>
        /// Note the LanguageID spelling. The rows show its 1 arriving as the language value, e.g.
        /// 5|40001|4|1.
        /// </summary>
        const string U = "UserID=4&RoleID=2&LanguageID=1";

        [Fact]
        public void CostCenterGetCopySaveDeleteMoveApprove()
        {
            // The two delete routes reach the same procedure but send user and role in opposite
            // orders (8|4|2 against 8|2|4). MoveAllComMaster picks spCOM_MoveCostCenter for a
            // comma list and spCOM_MoveCostCenters for XML, which puts the target before the list.
            // Flag 4 moves above the selected node and 5 after it. CopyCommon sends the target
            // first, and IsReject=false arrives as False.
            Table(new[] {
                new object[] { "Common/GetCostCenterDetails?UserID=4&RoleID=2&LangID=1&CallType=1&CCID=50002&CCNodeID=8&SelectedNode=3", "spCOM_GetCostCenterDetails", 7, "50002|8|4|2|1|1|3" },
                new object[] { "Common/GetCopyNodeDetails?UserID=4&RoleID=2&LangID=1&CCID=50002&iParentID=3", "spCOM_GetCopyNodeDetails", 5, "50002|3|4|2|1" },
                new object[] { "Common/DeleteCostCenter?UserID=4&RoleID=2&LangID=1&CostCenterID=50002&ID=8", "spCOM_DeleteCostCenter", 5, "50002|8|4|2|1#7" },
                new object[] { "Common/DeleteAllComMaster?ID=8&CostCenterID=50002&UserID=4&RoleID=2&LangID=1", "spCOM_DeleteCostCenter", 5, "50002|8|2|4|1#7" },
                new object[] { "Common/MoveAllComMaster?ListOfID=8,9&TargetAccountID=3&CostCenterID=50002&RoleID=2&LangID=1", "spCOM_MoveCostCenter", 5, "50002|8,9|3|2|1#7" },
                new object[] { "Common/MoveAllComMaster?ListOfID=<XML/>&TargetAccountID=3&CostCenterID=50002&RoleID=2&LangID=1", "spCOM_MoveCostCenters", 5, "50002|3|<XML/>|2|1#7" },
                new object[] { "Common/MoveAboveAfterSelectedAccount?Accountid=8&TargetAccountID=3&RoleID=2&LanguageID=1&Flag=4&CostCenterID=50002", "spCOM_MoveAboveSelectedNode", 5, "50002|8|3|2|1#7" },
                new object[] { "Common/MoveAboveAfterSelectedAccount?Accountid=8&TargetAccountID=3&RoleID=2&LanguageID=1&Flag=5&CostCenterID=50002", "spCOM_MoveAfterCostCenter", 5, "50002|8|3|2|1#7" },
                new object[] { "Common/CopyCommon?NodeIDs=8,9&TargetAccountID=3&CostCenterID=50002&RoleID=2&LangID=1", "spCOM_CopyParentData", 5, "3|8,9|50002|2|1#7" },
                new object[] { "Common/ApproveCostCenter?" + U + "&UserName=ann&NodeID=8&CCID=50002&CurrentStatus=1&Remarks=ok&IsReject=false", "spCOM_ApproveCostCenter", 9, "8|50002|2|4|ann|ok|False|1|1#7" },
                new object[] { "Common/GetSameLevelCostCenterNodes?SelectedID=8&CostCenterID=50002&RoleID=2&LanguageID=1", "spCOM_GetSameLevelCostCenterNodes", 4, "50002|8|2|1" },
                new object[] { "Common/GetCostCenterLocalRefData?CCID=50002&SelectedValue=8&lst=1,2", "spCOM_GetCostCenterLocalRefData", 3, "50002|8|1,2" },
            });
            Echo("spCOM_GetNodeNames", 4);
            // DefaultValue is sent as the JSON string "Main" (%22 is a double quote) and arrives
            // without its quotes; this answer is a bare array, so the row sits at index 0 of the
            // root.
            Assert.Equal("50002|Main|4|1", (string)Stack.Json(Stack.Get("api/Common/GetNodeNames?CCID=50002&DefaultValue=%22Main%22&CompanyID=1&UserID=4"))[0]["Args"]);
            // GetCodeName finds node 5 in the table that pairs com_cc with the request's
            // CostCenterID 50099.
            Stack.Sql("CREATE TABLE IF NOT EXISTS com_cc50099(nodeid int, code text, name text); DELETE FROM com_cc50099; INSERT INTO com_cc50099 VALUES (5, 'Z1', 'Zone one')");
            Assert.Equal("Zone one", (string)Stack.Rows(Stack.Get("api/Common/GetCodeName?UserID=4&LangID=1&CostCenterID=50099&NodeID=5"))[0]["Name"]);
        }

        [Fact]
        public void SaveAndQuickSaveAnswerTheProceduresMessage()
        {
            // Code G makes the message p23, which carries the company GUID. Other codes spell out
            // p5 (name), p22 (cost center) and p25 (user name), so the answer proves those
            // positions.
            Proc("spCOM_SetCostCenter", 37, "OPEN rs1 FOR SELECT CASE WHEN p4 = 'G' THEN p23 ELSE 'Saved ' || p5 || ' in ' || p22 || ' by ' || p25 END AS \"ErrorMessage\"; \"RETURN_VALUE\" := 12;");
            string q = "?UserID=4&RoleID=2&LangID=1&CompanyGUID=cg1&UserName=ann";
            Assert.Equal("Saved Zone in 50002 by ann#12", Answer(Stack.Post("api/Common/SaveCostCenter" + q, new { CostCenterID = 50002, Code = "Z", Name = "Zone" })));
            // The procedure still returns 12 here, yet the expected RetValue is -66.
            Assert.Equal("cg1#-66", Answer(Stack.Post("api/Common/SaveCostCenter" + q, new { CostCenterID = 50002, Code = "G", Name = "Zone" })));
            // the quick save sends the company GUID of its own request
            Proc("spCOM_SaveCostCenterQuick", 15, "OPEN rs1 FOR SELECT 'Code ' || p5 || ' exists in ' || p11 AS \"ErrorMessage\"; \"RETURN_VALUE\" := -1;");
            // p5 is the code and p11 the company GUID, so cg2 in the answer traces back to this
            // query.
            Assert.Equal("Code Z exists in cg2#-1", Answer(Stack.Post("api/Common/SaveCostCenterQuick" + q.Replace("cg1", "cg2"), new { CostCenterID = 50002, Code = "Z", Name = "Zone" })));
        }

        [Fact]
        public void RibbonsWebAndMobile()
        {
            // Only p1, p4 and p5 are echoed; web and mobile share the procedure and differ in the
            // UserID each sends, 4 and 5.
            Proc("spADM_GetRibbonView", 6, "OPEN rs1 FOR SELECT p1 || '|' || p4 || '|' || p5 AS \"Args\"; \"RETURN_VALUE\" := 1;");
            Assert.Equal("4|1|0", Answer(Stack.Get("api/Common/GetRibbonViewWeb?UserID=4&RoleID=2&LangID=1&IsOffLine=0")));
            Assert.Equal("5|1|0", Answer(Stack.Get("api/Common/GetRibbonViewMobile?CompanyIndex=1&UserID=5&RoleID=2&LangID=1&IsOffLine=0")));
        }

        [Fact]
        public void ScreenInfoReferenceDataListViewsAndSummaries()
        {
            // Thirteen values joined by the separator shown become one JSON string; removing %5B
            // and %5D drops every escaped square bracket from the encoded list before it becomes
            // strData.
            string sum = EscapedList(string.Join("\u1377" + "9u", "1", "1", "2", "a@b", "b", "f", "0", "2026-01-02", "", "s", "50002", "0", "true")).Replace("%5B", "").Replace("%5D", "");
            // In the summary row the pieces arrive as p1..p10, then UserID 4 and language 1, then
            // the last three and RoleID 2. 'a@b' arrives as a#b, the empty piece as null, the date
            // as 01/02/2026 00:00:00 and 'true' as True. GetReferenceData pads its eight listed
            // values with ten nulls, while its listed empty string stays empty.
            Table(new[] {
                new object[] { "Common/GetDocumentViewScreenDetails?" + U + "&DocumentTypeID=5&Costcenterid=40001", "spCOM_GetDocumentViewScreenDetails", 4, "5|40001|4|1" },
                new object[] { "Common/GetColumnDefination?UserID=4&LangID=1&CostCenterID=50002", "spCOM_GetCostCenterColumnDefination", 2, "50002|1" },
                new object[] { "Common/GetReferenceData?param=" + EscapedList(1, 50002, 8, "d", 0, "<XML></XML>", "", 1), "spCOM_GetReferenceData", 18, "1|50002|8|d|0|<XML></XML>||1|-|-|-|-|-|-|-|-|-|-" },
                new object[] { "Common/GetCostCenterGridViewList?" + U + "&CostCenterID=50002", "spCOM_GetCostCenterGridViewList", 4, "50002|4|2|1" },
                new object[] { "Common/GetCostCenterListViewDataByIDs?param=" + EscapedList(50002, "8,9"), "spCOM_GetCostCenterListViewDataByIDs", 2, "50002|8,9" },
                new object[] { "Common/GetCostCenterQuickViewSummary?" + U + "&CostCenterID=50002&NodeID=8&ShowInCCID=2&DocDate=d&CCXML=x&AccountID=9&QuickViewID=3", "spCOM_GetCostCenterQuickViewSummary", 10, "50002|8|2|d|x|9|3|4|2|1" },
                new object[] { "Common/GetCostCenterSummary?sp=1&" + U + "&strData=" + sum, "spCom_GetCostCenterSummary", 16, "1|1|2|a#b|b|f|0|01/02/2026 00:00:00|-|s|4|1|50002|0|True|2" },
            });
            Echo("spCOM_GetCostCenterListViewData", 2);
            // This action takes its list as JSON text in the body's p1.
            Assert.Equal("50002|1", Answer(Stack.Post("api/Common/GetCostCenterListViewData", new { p1 = "[50002,1]" })));
        }

        [Fact]
        public void ScreenInfoOf170AddsTheUsedColumnsOf39AndOf4ComesFromTheMainDatabase()
        {
            // With p1 = 39 every row comes back; any other id gets only its own Name row.
            Proc("spCOM_GetCostCenterScreenDetails", 5, "OPEN rs1 FOR SELECT * FROM (VALUES (p1, 'Name', true), ('39', 'Extra', true), ('39', 'LinkCostCenterDetail', true), ('39', 'Unused', false)) "
                + "AS t(\"CostCenterID\", \"CostCenterColName\", \"IsColumnInUse\") WHERE p1 = '39' OR t.\"CostCenterID\" = p1; \"RETURN_VALUE\" := 1;");
            // For 170 the expected list is 170's Name followed by 39's in-use columns, Name and
            // Extra. Unused is out of use, and LinkCostCenterDetail is left out although it is
            // marked in use.
            var names = Stack.Rows(Stack.Get("api/Common/GetScreenInfo?" + U + "&CostCenterID=170")).Select(r => (string)r["CostCenterColName"]);
            Assert.Equal(new[] { "Name", "Name", "Extra" }, names);
            // Another id gets none of 39's columns.
            Assert.Equal(new[] { "Name" }, Stack.Rows(Stack.Get("api/Common/GetScreenInfo?" + U + "&CostCenterID=50002")).Select(r => (string)r["CostCenterColName"]));
            // Redefined with the extra PACT2C argument, the procedure answers 'Main ' and p1, and
            // that is what CostCenterID 4 receives.
            Proc("spCOM_GetCostCenterScreenDetails", 5, "OPEN rs1 FOR SELECT 'Main ' || p1 AS \"CostCenterColName\"; \"RETURN_VALUE\" := 1;", "PACT2C");
            Assert.Equal("Main 4", (string)Stack.Rows(Stack.Get("api/Common/GetScreenInfo?" + U + "&CostCenterID=4"))[0]["CostCenterColName"]);
        }
        [Fact]
        public void CodesAutoSequenceSelectionBoxesAndNextPrevious()
        {
            // GetCodeData shows IsName false arriving as False after a null fourth value; both
            // selection-box routes reach one procedure with UserID before the trailing 1.
            Table(new[] {
                new object[] { "Common/GetCodeData?CostCenter=50002&ParentID=1&DataXML=x&IsName=false&IsGroupCode=true", "spADM_GetCodeData", 6, "50002|1|x|-|False|1" },
                new object[] { "Common/GetSelectionBoxData?UserID=4&ccid=50002&COlName=ccnid2", "spCOM_GetCostCenterSelectionBoxData", 4, "50002|ccnid2|4|1" },
                new object[] { "Common/GetCostCenterSelectionBoxData?param=" + EscapedList(50002, "Name", 4, 1), "spCOM_GetCostCenterSelectionBoxData", 4, "50002|Name|4|1" },
                new object[] { "Common/GetNextPreviousRecords?param=" + EscapedList(50002, 8, 1), "spCOM_GetNextPreviousRecords", 3, "50002|8|1" },
            });
            // This procedure answers through an INOUT CodeGenerated parameter rather than a
            // cursor. p1 is the cost center, p2 the screen and p3 the user, so the expected code
            // is Z-50002-s1-4 and the empty Code plays no part.
            Stack.Sql("DROP PROCEDURE IF EXISTS \"spCOM_GetAutoSequence\"; CREATE PROCEDURE \"spCOM_GetAutoSequence\"(p1 text, p2 text, p3 text, p4 text, INOUT \"CodeGenerated\" text, "
                + "OUT \"RETURN_VALUE\" int) LANGUAGE plpgsql AS $$ BEGIN \"CodeGenerated\" := 'Z-' || p1 || '-' || p2 || '-' || p3; \"RETURN_VALUE\" := 1; END $$");
            Assert.Equal("Z-50002-s1-4", (string)Stack.Json(Stack.Get("api/Common/GetAutoSequence?" + U + "&CostCenter=50002&Code=&ScreenID=s1")));
            // A selection box whose procedure answers an ErrorMessage row yields an empty JSON
            // answer.
            Proc("spCOM_GetCostCenterSelectionBoxData", 4, "OPEN rs1 FOR SELECT 'No access' AS \"ErrorMessage\"; \"RETURN_VALUE\" := 1;");
            Assert.Empty(Stack.Json(Stack.Get("api/Common/GetSelectionBoxData?UserID=4&ccid=50002&COlName=x")));
        }

        [Fact]
        public void AttachmentsLandInTheUploadsFolder()
        {
            // WHERE false makes the preferences procedure answer no rows, so the uploads run with
            // no preference values.
            Proc("spADM_GetGlobalPreferences", 2, "OPEN rs1 FOR SELECT 'x' AS \"DBText\", '1' AS \"Value\" WHERE false; \"RETURN_VALUE\" := 1;");
            string uploads = Path.Combine(Stack.Web, "Uploads");
            string q = "?UserID=4&UserName=ann&RoleID=2&LangID=1";
            // The data-URL prefix is stripped before decoding: the saved file holds exactly the
            // four bytes sent, and the returned name locates it under Uploads.
            string name = (string)Stack.Json(Stack.Post("api/Common/UploadAttachments" + q, new { guid = "data:application/pdf;base64," + Convert.ToBase64String(new byte[] { 37, 80, 68, 70 }), ChkType = "pdf" }));
            Assert.Equal(new byte[] { 37, 80, 68, 70 }, File.ReadAllBytes(Path.Combine(uploads, name)));
            // Base64 with no prefix is stored too; only the file's first four bytes are compared.
            string png = (string)Stack.Json(Stack.Post("api/Common/UploadAttachments" + q, new { guid = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==", ChkType = "png" }));
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(uploads, png)).Take(4));
            string sheet = (string)Stack.Json(Stack.Post("api/Common/UploadAttachments" + q, new { guid = Convert.ToBase64String(new byte[] { 80, 75, 3, 4 }), ChkType = "xlsx" }));
            Assert.Equal(new byte[] { 80, 75, 3, 4 }, File.ReadAllBytes(Path.Combine(uploads, sheet)));
            Echo("spCOM_SetCostCenterNodeFiles", 7);
            // The list gives p1 and p2 (50002, 8). CompanyGUID 1, the file name, UserName, RoleID
            // and LanguageID follow.
            Assert.Equal("50002|8|1|" + name + "|ann|2|1", Answer(Stack.Get("api/Common/SetCostCenterNodeFiles?CompanyGUID=1&UserName=ann&RoleID=2&LanguageID=1&guid=" + name + "&param=" + EscapedList(50002, 8))));
        }

        [Fact]
        public void UploadOutsideTheUploadsFolderIsRefused()
        {
            string escaped = Path.Combine(Stack.Web, "up_out");
            // ChkType carries '..' segments; the test expects a failed request and no up_out
            // folder under Stack.Web.
            var r = Stack.Post("api/Common/UploadAttachments?UserID=4&UserName=ann&RoleID=2&LangID=1", new { guid = Convert.ToBase64String(new byte[] { 1, 2 }), ChkType = "/../../up_out/pdf" });
            Assert.False(r.IsSuccessStatusCode);
            Assert.False(Directory.Exists(escaped));
        }

        [Fact]
        public void QuickAddressBulkEditApprovalsAndDimensionLock()
        {
            Echo("spCOM_SetAddressQuick", 6, "ErrorMessage");
            // The body's al holds two of six values, so the other four arrive null.
            Assert.Equal("65|Main St|-|-|-|-#7", Answer(Stack.Post("api/Common/SetAddressQuick", new { al = "[65,\"Main St\"]" })));
            // Absent BulkEdit fields arrive as empty text, not null. isInv true arrives as True
            // and the approval date as 03/04/2026 00:00:00. The lock XML, sent as a JSON string,
            // arrives without its quotes.
            Table(new[] {
                new object[] { "Common/BulkEditDetals?" + U + "&UserName=ann&CallType=1&ID=3&CostCenterID=50002", "spADM_BulkEditDetals", 11, "1|3|50002|||||ann|4|2|1" },
                new object[] { "Common/BulkEditDetals_7?" + U + "&UserName=ann&CallType=2&ID=3&CostCenterID=50002&ProfileName=p&FieldXML=f&FilterXML=&Options=o", "spADM_BulkEditDetals", 11, "2|3|50002|p|f||o|ann|4|2|1" },
                new object[] { "Common/BulkApprovals?" + U + "&UserName=ann&CostCenterID=40001&isInv=true&Remarks=r&DocInfo=d&Status=369&AppRejDate=2026-03-04", "spDOC_BulkApprovals", 10, "40001|True|r|d|369|03/04/2026 00:00:00|ann|4|2|1" },
                new object[] { "Common/SetDimensionWiseLockData?" + U + "&UserName=ann&Mode=1&XML=" + Uri.EscapeDataString("\"<X/>\""), "spADM_SetDimensionWiseLockData", 6, "1|<X/>|ann|4|2|1" },
            });
            // With every optional field empty, the answer still carries the return value the rows
            // above show after '#', under obj.
            Assert.Equal(7, (int)Stack.Json(Stack.Get("api/Common/BulkEditDetals_7?" + U + "&UserName=ann&CallType=2&ID=3&CostCenterID=50002&ProfileName=&FieldXML=&FilterXML=&Options="))["obj"]);
        }

        [Fact]
        public void WorkflowBudgetDenominationsAndProductPrices()
        {
            // GetDataSet_SP runs whichever procedure spName names, with the list as its values.
            Table(new[] {
                new object[] { "Common/GetWorkFlowScreenDetails?param=" + EscapedList(40001, 1), "spCOM_GetWorkFlowScreenDetails", 2, "40001|1" },
                new object[] { "Common/GetBudgetScreenDetails?param=" + EscapedList(3, 1), "spCOM_GetBudgetScreenDetails", 2, "3|1" },
                new object[] { "Common/GetDenominationDetails?param=" + EscapedList(2, 4, 1), "spCOM_GetDenominationDetails", 3, "2|4|1" },
                new object[] { "Common/GetDataSet_SP?spName=spCOM_GetBudgetScreenDetails&param=" + EscapedList(5, 6), "spCOM_GetBudgetScreenDetails", 2, "5|6" },
            });
            Echo("spCOM_SaveBudgetScreenDetails", 2, "ErrorMessage");
            // Budget saving and product prices take their list as JSON text in the body's p1.
            Assert.Equal("3|<B/>#7", Answer(Stack.Post("api/Common/SaveBudgetScreenDetails", new { p1 = "[3,\"<B/>\"]" })));
            Echo("spCOM_GetProductPrices", 2);
            Assert.Equal("11|2026", Answer(Stack.Post("api/Common/GetProductPrices", new { p1 = "[11,2026]" })));
        }

        [Fact]
        public void QueriesGetDataSetGetDataTableAndExecute()
        {
            // For boe 9071, bin 1 gains 5 and loses 2, while bin 2 holds 4 but is flagged
            // isqtyignored.
            Stack.Sql("CREATE TABLE IF NOT EXISTS inv_bindetails(binid int, quantity numeric, vouchertype numeric, boe int, isqtyignored int); DELETE FROM inv_bindetails WHERE boe = 9071;"
                + "INSERT INTO inv_bindetails VALUES (1, 5, 1, 9071, 0), (1, 2, -1, 9071, 0), (2, 4, 1, 9071, 1);");
            // The expected sum 4 is bin 2's quantity alone, so the '~2~' pattern matches binid 2
            // and not 1; the query travels as an escaped JSON string.
            Assert.Equal(4m, (decimal)Stack.Rows(Stack.Get("api/Common/GetDataSet?UserID=4&LangID=1&strQuery=" + EscapedText("select sum(quantity) as q from inv_bindetails where boe = 9071 and cast(binid as text) like '~2~'")))[0]["q"]);
            // Ten positional values for the GetInvBinDetails query code; 9071 matches the boe of
            // the rows above.
            string p1 = EscapedList("", "", 9071, 7, "", "", "False", 50010, "True", "False");
            var t = Stack.Json(Stack.Get("api/Common/GetDataTable?UserID=4&LangID=1&QueryCode=GetInvBinDetails&p1=" + p1));
            // 3 is bin 1's balance, 5 × 1 + 2 × −1. GetDataTable answers it as a bare array and
            // GetDataSet as a table.
            Assert.Equal(3m, (decimal)t[0]["Quantity"]);
            Assert.Equal(3m, (decimal)Stack.Rows(Stack.Get("api/Common/GetDataSet?UserID=4&LangID=1&QueryCode=GetInvBinDetails&p1=" + p1))[0]["Quantity"]);
            // The same query code through ExecuteQuery_ReturnString answers the text -1.
            Assert.Equal("-1", (string)Stack.Json(Stack.Post("api/Common/ExecuteQuery_ReturnString?UserID=4&LangID=1&QueryCode=GetInvBinDetails&p1=" + p1, "")));
        }

        [Fact]
        public void ProductDetailsShelfLifeAverageRateLinkedReferenceAndTaskStatus()
        {
            // Each entry names a procedure and gives its parameter count after the colon.
            foreach (var sp in new[] { "spDOC_GetProductTypeDetails:26", "spDOC_GetpDOCProductDetails:12", "spDOC_GetReconcileAvgRate:6", "spCOM_GetReferenceData:18" })
            {
                int n = int.Parse(sp.Split(':')[1]);
                // array_to_string's third argument writes '-' for each null so every position
                // stays visible; rs2 adds a second result set.
                Proc(sp.Split(':')[0], n, "OPEN rs1 FOR SELECT array_to_string(ARRAY[" + string.Join(",", Enumerable.Range(1, n).Select(i => "p" + i)) + "]::text[],'|','-') AS \"Args\"; OPEN rs2 FOR SELECT 1 AS b; \"RETURN_VALUE\" := 1;");
            }
            // The date arrives as 02/Mar/2026, the flags as True or False, and the empty ccwhere
            // as empty text. <XML></XML> appears even though the request sends none.
            Assert.StartsWith("7||3|<XML></XML>|50002|02/Mar/2026|0|1|True|0|4|2|1|False|True|",
                Answer(Stack.Get("api/Common/GetProductTypeDetails?" + U + "&CostCenterID=50002&ProductID=7&date=2026-03-02&UOMID=3&costCenterid=50002&ccwhere=&CalcAvg=true&PWLastPRate=true&LastPCost=false&LastPRate=false&QOH=true&BalQOH=false&HOLDQTY=false&CommittedQTY=false&RESERVEQTY=false")));
            Assert.StartsWith("7,8|1|cc|0|", Answer(Stack.Get("api/Common/GetProductDetails?" + U + "&ProductIDs=7,8&cc=cc")));
            Assert.Equal("7,8|02/Mar/2026|0|False|4|1", Answer(Stack.Get("api/Common/GetReconcileAvgRate?" + U + "&Products=7,8&date=2026-03-02")));
            // GetLinkReferenceData reaches the reference-data procedure with the column id first.
            Assert.StartsWith("12|50002|8|", Answer(Stack.Get("api/Common/GetLinkReferenceData?LanguageID=1&CostCenterColId=12&ccid=50002&NodeId=8")));
            Stack.Sql("CREATE TABLE IF NOT EXISTS inv_product(productid int); ALTER TABLE inv_product ADD COLUMN IF NOT EXISTS shelflife int; DELETE FROM inv_product WHERE productid = 9071; INSERT INTO inv_product(productid, shelflife) VALUES (9071, 30)");
            // The shelf life is read from inv_product and answers as RetValue text, 30.
            Assert.Equal("30", (string)Stack.Json(Stack.Get("api/Common/GetProductShelfLife?" + U + "&ProductID=9071"))["RetValue"]);
            // p2 is the node, p3 the mode and p6 the user name; the return 44 comes back as
            // RetValue text.
            Proc("spPRJ_SettaskStatus", 9, "OPEN rs1 FOR SELECT p2 || ' ' || p3 || ' by ' || p6 AS \"ErrorMessage\"; \"RETURN_VALUE\" := 44;");
            var task = Stack.Json(Stack.Post("api/Common/SettaskStatus?" + U + "&Costcenterid=95&UserName=ann&NodeID=8&Mode=Done&ProgressXml=x&dt=2026-03-02&NID=0", ""));
            Assert.Equal("8 Done by ann", (string)task["MessageText"]);
            Assert.Equal("44", (string)task["RetValue"]);
        }

        /// <summary>
        /// EscapedText("a b") serializes to "a b" with its quotes and escapes that as %22a%20b%22,
        /// so the query reaches the app as one JSON string rather than a list.
        /// </summary>
        static string EscapedText(string text)
        {
            return Uri.EscapeDataString(Newtonsoft.Json.JsonConvert.SerializeObject(text));
        }
    }
}
