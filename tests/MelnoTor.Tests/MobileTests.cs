using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>The mobile app's endpoints (MCommonController, no token needed) with the procedures they call as test data.</summary>
    public class MobileTests
    {
        /// <summary>A procedure whose IN parameters (may be "") take the caller's first values; each SELECT of sets opens the next
        /// result set, any other text runs as a statement (e.g. "RETURN_VALUE" := 5).</summary>
        static void Proc(string name, string inParams, params string[] sets)
        {
            var selects = sets.Where(s => s.StartsWith("SELECT")).ToArray();
            string outs = string.Concat(selects.Select((s, i) => "OUT rs" + (i + 1) + " refcursor, "));
            int n = 0;
            string body = string.Concat(sets.Select(s => s.StartsWith("SELECT") ? "OPEN rs" + (++n) + " FOR " + s + "; " : s + "; "));
            Stack.Sql("DROP PROCEDURE IF EXISTS \"" + name + "\"; CREATE PROCEDURE \"" + name + "\"(" + inParams + (inParams == "" ? "" : ", ")
                + outs + "OUT \"RETURN_VALUE\" int) LANGUAGE plpgsql AS $$ BEGIN " + body + " END $$");
        }

        static string Get(string path) => Stack.Get("api/MCommon/" + path, null).Content.ReadAsStringAsync().Result;
        static JToken GetJson(string path) => Stack.Json(Stack.Get("api/MCommon/" + path, null));
        static JToken PostJson(string path, object body) => Stack.Json(Stack.Post("api/MCommon/" + path, body, null));

        const string User = "CompanyIndex=1&UserID=1&RoleID=1&LanguageID=1";
        static readonly string Userarray = JsonConvert.SerializeObject(new
        {
            CompanyID = "1", UserID = "1", UserName = "admin", RoleID = "1", LocatiomID = "0", DivisionID = "0", LangID = "1",
            AccountingDate = "01/Jan/2026", AccountingFromMonth = "1", AccountingToMonth = "12", CompanyName = "M1", CompanyGUID = "g", CCID = "40990", Password = "x"
        });

        // spDOC_GetDocumentDefinition of document type 40990: a header text field (dcAlpha1 "Driver"), a line grid column,
        // table 3 the type (accounting), 4 the prefixes, 7 the preferences, 8 the prefix parts.
        static void Definition()
        {
            Proc("spDOC_GetDocumentDefinition", "",
                @"SELECT * FROM (VALUES (11, 'VoucherNo', 'No', 'TEXT', '', 0, 1, 0, 1), (12, 'DocDate', 'Date', 'DATE', '', 0, 1, 0, 1), (901, 'dcAlpha1', 'Driver', 'TEXT', 'none', 0, 1, 0, 1), (902, 'Amount', 'Amount', 'NUMERIC', '', 0, 3, 0, 1))
                    AS t(""CostCenterColID"", ""SysColumnName"", ""UserColumnName"", ""ColumnDataType"", ""UserDefaultValue"", ""ColumnCostCenterID"", ""SectionID"", ""IsMandatory"", ""IsVisible"")",
                "SELECT 1 AS \"T1\"", "SELECT 2 AS \"T2\"", "SELECT 0 AS \"IsInventory\", 14 AS \"DocumentType\"",
                "SELECT 'M1-' AS \"Prefix\", 7 AS \"NextNo\"", "SELECT 5 AS \"T5\"", "SELECT 6 AS \"T6\"",
                "SELECT 'ShowRemarks' AS \"PrefName\", 'True' AS \"PrefValue\"",
                @"SELECT * FROM (VALUES (true, '', 0, '', 'M1-'), (false, '', 0, 'YY', '/')) AS t(""Isdefault"", ""sysColumnName"", ""CCID"", ""Length"", ""Delimiter"")");
        }

        [Fact]
        public void DocumentDefinitionBuildsTheScreenModelAndReadsTheDocumentBack()
        {
            Definition();
            Proc("spDOC_GetAccDocument", "",
                @"SELECT 77 AS ""DocID"", 'M1-12' AS ""VoucherNo"", 'M1-' AS ""DocPrefix"", '12' AS ""DocNumber"", DATE '2026-03-04' AS ""DocDate"",
                    'Ravi' AS ""dcAlpha1"", 250.5 AS ""Amount"", 1 AS ""StatusID""");
            string q = "&CostCenterID=40990&LocID=0&DivID=0&UserName=admin&" + User;
            Assert.Equal("dcAlpha1", GetJson("GetCostCenterDefDetails?Flag=0" + q)[2]["SysColumnName"].ToString());
            Assert.Equal("14", GetJson("GetCostCenterDefDetails?Flag=2" + q)[0]["DocumentType"].ToString());
            Assert.Equal("7", GetJson("FillDocumentPrefix?EmpCode=0" + q)[0]["NextNo"].ToString());
            Assert.Equal("M1-", GetJson("FillDynamicDocumentPrefix?EmpCode=0" + q)[0]["Delimiter"].ToString());

            // the screen model built from the definition loads document M1-12 and hands its header field back
            JToken doc = GetJson("PreviousDocument?Userarray=" + Uri.EscapeDataString(Userarray) + "&DocPrefix=M1-&DocNo=12&DocAction=lostFocus");
            Assert.Equal("77", doc[0][0]["DDocID"].ToString());
            Assert.Equal("M1-12", doc[0][0]["VoucherNo"].ToString());
            Assert.Equal("Ravi", doc[0][0]["901"].ToString());
            Assert.Equal("04/Mar/2026", doc[0][0]["DocDate"].ToString());
        }
    
        // The JSON argument the mobile app sends to the lookups (each action reads its own keys).
        static readonly string J = Uri.EscapeDataString(JsonConvert.SerializeObject(new
        {
            CompanyID = "1", UserID = "1", RoleID = "1", LangID = "1", LanguageID = "1", CostCenterID = "40990", TypeID = "1", Value = "5", ProductID = "5",
            AccID = "3", NodeId = "5", CostCenterColId = "901", DocId = "0", DocID = "0", dt = "05/Jan/2026", cc = "", DefaultProfileID = "0", UOMID = "1",
            DueDate = "05/Jan/2026", Qty = "1", QOH = "False", BalQty = "False", CommittedQty = "False", HOLDQTY = "False", RESERVEQTY = "False", AvgrateExists = "False",
            DetailsID = "0", DocumentType = "14", PT = "1", Account = "3", BatchFilterDim = "0", DimensionNodeID = "0", DivisionID = "0", LocationID = "0",
            VoucherType = "1", DivID = "0", LocID = "0", Srnos = "", Query = ""
        }));

        // Lookups of the document screen: each answers the row its procedure gives.
        [Theory]
        [InlineData("spDOC_GetCCListViewDataID", "GetCCListViewDataID?CCListViewDataXML={J}")]
        [InlineData("spCOM_GetReferenceData", "GetLinkReferenceData?Referencearray={J}")]
        [InlineData("spDOC_GetPriceTax", "GetPriceTax?Referencearray={J}")]
        [InlineData("spDOC_GetPriceofUnit", "GetPriceofUnit?Referencearray={J}")]
        [InlineData("spDOC_GetTempBatches", "GetProductwiseBatches?Referencearray={J}")]
        [InlineData("spDOC_GetSerialNumberScreenDetails", "GetSerialNumberScreenDetails?Referencearray={J}")]
        [InlineData("spDOC_GetDocDueDate", "GetDueDate?NodeId=5&dt=2026-01-05&IsPurchase=false&LocationID=0&DivisionID=0&CompanyIndex=1&UserID=1&LanguageID=1&RoleID=1")]
        [InlineData("spDOC_GetCurrentCodeNumber", "GetDocPrefixDocumentNo?CompanyIndex=1&CostCenterID=40990&Prefix=M1-&UserID=1&LanguageID=1")]
        [InlineData("spDOC_IsAccountBillWise", "IsBillWiseAccount?CompanyIndex=1&AccountID=3&UserID=1&LanguageID=1")]
        [InlineData("spDOC_GetBillWiseDetails", "GetBillWiseDetails?CompanyIndex=1&CostCenterID=40990&IsInventory=false&DocID=0&AccountID=3&Accxml=-1&IsCredit=false&VoucherNo=-1&DocSeqNo=1&dr=&UserID=1&LanguageID=1&GetAmt=false&Flag=1")]
        [InlineData("spDOC_GetBillwiseCCDetails", "GetBillwiseCCDetails?CompanyIndex=1&UserID=1&AccountID=3&VoucherNo=M1-12&ccid=40990")]
        [InlineData("spDOC_GetCCValues", "GetCCValuesXML?CCValuesXML={J}")]
        [InlineData("spCOM_GetProductUOM", "GetProductUOM?Referencearray={J}")]
        [InlineData("spADM_GetHomePage", "GetHomePage?CompanyIndex=1")]
        [InlineData("spADM_GetCCData", "GetCCData?CompanyIndex=1&CCID=50001&Where=-1&Join=-1&TypeWhere=-1")]
        [InlineData("spCOM_GetCostCenterSelectionBoxData", "GetCostCenterSelectionBoxData?CompanyIndex=1&CostCenterID=50001&SysColName=dcCCNID1&UserID=1&RoleID=1&LangID=1")]
        public void LookupAnswersItsProceduresRow(string proc, string path)
        {
            Proc(proc, "", "SELECT 'M1' || '" + proc + "' AS \"Name\", 5 AS \"NodeID\", 'C5' AS \"Code\", 2.5 AS \"Rate\"");
            Assert.Contains("M1" + proc, Get(path.Replace("{J}", J)));
        }
    }
}
