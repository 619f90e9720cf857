/*
 * Tests the rental endpoints over the HTTP stack. Most steps make a request and hand CrmEcho the
 * procedure name and the pipe-joined values that procedure must receive. Some steps install a
 * small stored procedure with Stack.Proc, or seed rows in the static constructor, so that a reply
 * can be checked against known data. The contract test installs procedures that share the
 * ren_contract table, so its save, terminate, cancel and delete steps must run in the order
 * written for each status check to hold.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>RentalController and ContractsController: each job's procedure or SQL text gets the request's values and its answer comes back.</summary>
    public class RentalTests : IClassFixture<Stack.FreshApp>
    {
        // the session values a save sends after its own: CompanyGUID, UserName, UserID, RoleID, LangID
        private const string Session = "UserID=1&RoleID=2&LangID=3&CompanyGUID=G1&UserName=ren";
        /// <summary>
        /// The session values in the order the save procedures receive them, which differs from
        /// their order in the Session query: G1 is CompanyGUID, ren is UserName, then UserID 1,
        /// RoleID 2 and LangID 3.
        /// </summary>
        private const string Sent = "G1|ren|1|2|3";

        private static string Api(string action) => "api/Rental/" + action;

        /// <summary>
        /// A static constructor runs once, before the first test builds an instance, so the seed
        /// runs a single time per run.
        /// </summary>
        static RentalTests()
        {
            // Each table first drops the rows in this test's id range and then re-inserts them, so
            // a rerun starts from the same data. Several tests rely on these rows: two receipt
            // lines of 1200.5 and 300 sum to 1500.5, feature 95 is named 'Contract', tenant 9401
            // maps to account 2941, and the only cost-center node, 9391, has the same name as unit
            // 9301.
            Stack.Sql(@"CREATE TABLE IF NOT EXISTS ren_contract(contractid bigint, sno text, startdate timestamp, enddate timestamp, tenantid bigint, status text);
DELETE FROM ren_contract WHERE contractid BETWEEN 9500 AND 9599;
CREATE TABLE IF NOT EXISTS ren_units(unitid bigint, name text, postincome int);
DELETE FROM ren_units WHERE unitid BETWEEN 9300 AND 9399;
INSERT INTO ren_units(unitid, name, postincome) VALUES (9301, 'RT Unit 1', 1), (9302, 'RT Unit 2', 0);
CREATE TABLE IF NOT EXISTS com_cc50010(nodeid bigint, name text);
DELETE FROM com_cc50010 WHERE nodeid BETWEEN 9300 AND 9399;
INSERT INTO com_cc50010(nodeid, name) VALUES (9391, 'RT Unit 1');
CREATE TABLE IF NOT EXISTS ""REN_Tenant""(tenantid bigint, accountid bigint);
DELETE FROM ""REN_Tenant"" WHERE tenantid = 9401;
INSERT INTO ""REN_Tenant"" VALUES (9401, 2941);
CREATE TABLE IF NOT EXISTS ren_quotation(quotationid bigint, prefix text, number int);
DELETE FROM ren_quotation WHERE quotationid = 12901;
INSERT INTO ren_quotation VALUES (12901, 'RTQ', 4);
CREATE TABLE IF NOT EXISTS acc_docdetails(voucherno text, amount float);
DELETE FROM acc_docdetails WHERE voucherno = 'RT-RCT-1';
INSERT INTO acc_docdetails(voucherno, amount) VALUES ('RT-RCT-1', 1200.5), ('RT-RCT-1', 300);
CREATE TABLE IF NOT EXISTS adm_features(featureid int, name text, isenabled int);
DELETE FROM adm_features WHERE featureid = 95;
INSERT INTO adm_features(featureid, name) VALUES (95, 'Contract');
CREATE TABLE IF NOT EXISTS acc_accounts(accountid bigint, accountname text);
DELETE FROM acc_accounts WHERE accountid = 2941;
INSERT INTO acc_accounts(accountid, accountname) VALUES (2941, 'RT Tenant account');");
        }

        [Fact]
        public void Units()
        {
            // The expected order is UnitID, UserID, LanguageID, RoleID (9301|1|3|2), which is not
            // the order of the query string.
            CrmEcho.Get(Api("GetUnitDetails?UserID=1&RoleID=2&LanguageID=3&UnitID=9301"), "spREN_GetUnitDetails", "9301|1|3|2");
            // Body fields that the object leaves out still take a slot in the expected string,
            // either empty or as a default such as 0 or False, and the session values come last.
            CrmEcho.Save(Api("SaveUnits?" + Session), "spREN_SaveUnits", "9301|9201|0|False|U1|Unit 1||1||||||||g|" + Sent,
                new { UnitID = 9301, PropertyID = 9201, Code = "U1", Name = "Unit 1", StatusID = 1, GUID = "g" });
            CrmEcho.Save(Api("QuickUpdateUnit?" + Session), "spREN_QuickUpdateUnit", "9301|2|Rent=5|" + Sent,
                new { UnitID = 9301, StatusID = 2, StaticFieldsQuery = "Rent=5" });
            // This save goes to spCOM_SetAddressQuick, and its tail is only UserName, UserID and
            // LangID (ren|1|3), not the full Sent string.
            CrmEcho.Save(Api("SaveUnitRate?" + Session), "spCOM_SetAddressQuick", "9301|4|<Map/>|ren|1|3",
                new { AccountID = 9301, WID = 4, CCMapXML = "<Map/>" });
            CrmEcho.Save(Api("DeleteUnit?UserID=1&RoleID=2&LanguageID=3&id=9301"), "spREN_DeleteUnit", "9301|1|2|3");
            // Single() fails unless the two requested units give back exactly one node row, which
            // the seed makes node 9391.
            var rows = Stack.Rows(Stack.Get(Api("GetUnitNodeIDs?UserID=1&LanguageID=3&Units=9301,9302")));
            Assert.Equal(9391, (long)rows.Single()["nodeid"]);
        }

        [Fact]
        public void PropertiesParticularsAndLandlordLocation()
        {
            // RoleID 2 does not appear in the expected string, although the query sends it.
            CrmEcho.Get(Api("GetProperty?UserID=1&RoleID=2&LanguageID=3&PropertyID=9201&ContractType=1"), "spREN_GetProperty", "9201|1|1|3");
            CrmEcho.Get(Api("GetEditProperty?UserID=1&RoleID=2&LanguageID=3&PropertyID=9201"), "spREN_GetEditProperty", "9201|1|2|3");
            CrmEcho.Save(Api("SaveProperty?" + Session), "spREN_SaveProperty", "9201|0|False|P1|Tower||1||||||||g|" + Sent,
                new { PropertyID = 9201, Code = "P1", Name = "Tower", StatusID = 1, GUID = "g" });
            CrmEcho.Save(Api("DeleteProperty?UserID=1&PropertyID=9201"), "spREN_DeleteProperty", "9201|1");
            CrmEcho.Get(Api("GetParticularsScreenDetails?UserID=1&RoleID=2&LanguageID=3&PropertyID=9201&CCID=95"), "spREN_GetParticularsScreenDetails", "95|9201|1|3");
            // The ISO query dates reach the procedure as dd/MMM/yyyy text, so 2026-01-01 becomes
            // 01/Jan/2026.
            CrmEcho.Get(Api("GetParticularsDetails?UserID=1&LanguageID=3&UnitID=9301&PropertyID=9201&ContractStartDate=2026-01-01&ContractEndDate=2026-12-31"
                + "&ContractType=1&contractID=9501&RenewRefID=0"), "spREN_GetParticularsDetails", "9301|9201|01/Jan/2026|1|31/Dec/2026|9501||0|1|3");
            CrmEcho.Get(Api("GetLandLordLocation?UserID=1&RoleID=2&LanguageID=3&LocationID=7&LandLordID=9601"), "spREN_GetLandLordLocation", "7|9601|1|3");
        }

        [Fact]
        public void Tenants()
        {
            // Only the echo procedure is installed here, so the test can read the full reply
            // itself rather than through CrmEcho.Get.
            CrmEcho.Proc("spREN_GetTenantDetails", "9401|1|3|2");
            var answer = Stack.Json(Stack.Get(Api("GetTenantDetails?UserID=1&RoleID=2&LangID=3&TenantID=9401")));
            // The reply holds both the procedure's result tables and an obj section that carries
            // the tenant id.
            Assert.Equal("9401|1|3|2", (string)answer["Tables"][0][0]["Got"]);
            Assert.Equal(9401, (long)answer["obj"]["TenantID"]);
            CrmEcho.Save(Api("SaveTenant?" + Session), "spREN_SaveTenant", "9401|0|False|T1|Ann||1||||||||g|" + Sent,
                new { TenantID = 9401, Code = "T1", Name = "Ann", StatusID = 1, GUID = "g" });
            CrmEcho.Save(Api("DeleteTenant?UserID=1&RoleID=2&LanguageID=3&TenantID=9401"), "spREN_DeleteTenant", "9401|1|2|3");
            // RetValue 2941 comes from the seeded REN_Tenant row for tenant 9401.
            Assert.Equal(2941, (long)Stack.Json(Stack.Get(Api("GetTenantAccount?UserID=1&LanguageID=3&TenantID=9401")))["RetValue"]);
        }

        [Fact]
        public void ContractIsSavedLoadedTerminatedCancelledAndDeleted()
        {
            // Range(9, 21) adds p9 through p29, so the procedure takes 29 inputs. p11 is stored as
            // the contract's sno and p26 is appended to its status. When the end date is before
            // the start date, the procedure opens an ErrorMessage result, returns -999 and inserts
            // nothing. A contract id of '0' is saved as 9501.
            Stack.Proc("spREN_SaveContract", "IN cid text, IN ccid text, IN cdate timestamp, IN sdate timestamp, IN edate timestamp, IN prop text, IN unit text, "
                + "IN tenant text" + string.Concat(Enumerable.Range(9, 21).Select(i => ", IN p" + i + " text")),
                "IF edate < sdate THEN OPEN rs1 FOR SELECT 'The contract ends before it starts' AS \"ErrorMessage\"; \"RETURN_VALUE\" := -999; RETURN; END IF; "
                + "\"RETURN_VALUE\" := CASE cid WHEN '0' THEN 9501 ELSE cid::int END; DELETE FROM ren_contract WHERE contractid = \"RETURN_VALUE\"; "
                + "INSERT INTO ren_contract VALUES (\"RETURN_VALUE\", p11, sdate, edate, tenant::bigint, 'Active by ' || p26);");
            Stack.Proc("spREN_GetContractDetails", "IN cid text, IN prefix text, IN num text, IN ccid text, IN rid text, IN uid text, IN lid text",
                "OPEN rs1 FOR SELECT contractid AS \"ContractID\", sno AS \"SNO\", enddate AS \"EndDate\", tenantid AS \"TenantID\", status AS \"Status\" "
                + "FROM ren_contract WHERE contractid = cid::bigint;");
            // The first input is returned as the result, so the test can check which array element
            // reaches tid. The notice date and the remarks are written into the status text.
            Stack.Proc("spREN_TerminateContract", "IN tid text, IN days text, IN d1 text, IN d2 text, IN d3 text, IN d4 text, IN cid text, IN ctype text, "
                + "IN notice timestamp, IN remarks text, IN g text, IN u text, IN uid text, IN rid text, IN lid text",
                "UPDATE ren_contract SET status = 'Terminated ' || to_char(notice, 'YYYY-MM-DD') || ' ' || remarks WHERE contractid = cid::bigint; \"RETURN_VALUE\" := tid::int;");
            Stack.Proc("spREN_CancelTermination", "IN cid text, IN ccid text, IN g text, IN u text, IN uid text, IN lid text",
                "UPDATE ren_contract SET status = 'Active' WHERE contractid = cid::bigint; \"RETURN_VALUE\" := 1;");
            // Cancelling is refused with -999 while the status starts with 'Terminated', which is
            // why the test cancels the termination before the cancel succeeds.
            Stack.Proc("spREN_CancelContract", "IN cid text, IN ccid text, IN g text, IN u text, IN uid text, IN rid text, IN lid text",
                "IF EXISTS (SELECT 1 FROM ren_contract WHERE contractid = cid::bigint AND status LIKE 'Terminated%') THEN "
                + "OPEN rs1 FOR SELECT 'A terminated contract cannot be cancelled' AS \"ErrorMessage\"; \"RETURN_VALUE\" := -999; RETURN; END IF; "
                + "UPDATE ren_contract SET status = 'Cancelled' WHERE contractid = cid::bigint; \"RETURN_VALUE\" := 1;");
            Stack.Proc("spREN_DeleteContract", "IN ccid text, IN id text, IN uid text, IN rid text, IN lid text",
                "DELETE FROM ren_contract WHERE contractid = id::bigint; \"RETURN_VALUE\" := 1;");
            string save = Api("SaveContract?" + Session + "&RenewRefID=0&LinkedQuotationID=0");
            Func<object, JToken> Contract = e => Stack.Json(Stack.Post(save, e));
            // FirstOrDefault gives null when no row exists, and the refused-save and delete checks
            // rely on that.
            Func<JToken> Load = () => Stack.Rows(Stack.Get(Api("GetContractDetails?UserID=1&RoleID=2&LanguageID=3&ContractID=9501&CostCenterID=95&ContractPrefix=RT&ContractNumber=1"))).FirstOrDefault();

            // The end date 2025-12-31 falls one day before the start date 2026-01-01, which takes
            // the procedure's error branch.
            var refused = Contract(new { CostCenterID = 95, ContractDate = "2025-12-20", StartDate = "2026-01-01", EndDate = "2025-12-31", TenantID = 9401, Code = "RT-1" });
            Assert.Equal("The contract ends before it starts", (string)refused["Message"]);
            Assert.Equal(-999, (long)refused["RetValue"]);
            Assert.Null(Load());

            var saved = Contract(new { CostCenterID = 95, StartDate = "2026-01-01", EndDate = "2026-12-31", TenantID = 9401, Code = "RT-1" });   // no contract date: NULL
            Assert.Equal("", (string)saved["Message"]);
            // The body has no ContractID, so 9501 comes from the procedure's branch for '0'.
            Assert.Equal(9501, (long)saved["RetValue"]);
            var row = Load();
            // The status reads "Active by ren" because p26 carries the session UserName.
            Assert.Equal("RT-1|9401|Active by ren|2026-12-31", string.Join("|", row["SNO"], row["TenantID"], row["Status"], ((DateTime)row["EndDate"]).ToString("yyyy-MM-dd")));

            // The terminate arguments travel as a JSON array escaped into the query, and the POST
            // body is empty. Element one, 77, comes back as RetValue, and elements nine and ten
            // become the status text.
            string terminate = Api("TerminateContract?" + Session + "&param=") + Uri.EscapeDataString(JsonConvert.SerializeObject(new object[] { 77, 10, 0, 0, 0, 0, 9501, "95", "2026-06-30", "Moving out" }));
            Assert.Equal(77, (long)Stack.Json(Stack.Post(terminate, new { }))["RetValue"]);
            Assert.Equal("Terminated 2026-06-30 Moving out", (string)Load()["Status"]);

            // The same cancel URL is used twice: first it is refused while terminated, and after
            // CancelTermination it succeeds.
            string cancel = Api("CancelContract?" + Session + "&ContractID=9501");
            Assert.Equal("A terminated contract cannot be cancelled", (string)Stack.Json(Stack.Get(cancel))["Message"]);
            Assert.Equal(1, (long)Stack.Json(Stack.Get(Api("CancelTermination?" + Session + "&CCID=95&ContractID=9501")))["RetValue"]);
            Assert.Equal("Active", (string)Load()["Status"]);
            Assert.Equal("", (string)Stack.Json(Stack.Get(cancel))["Message"]);
            Assert.Equal("Cancelled", (string)Load()["Status"]);

            Assert.Equal(1, (long)Stack.Json(Stack.Get(Api("DeleteContract?UserID=1&RoleID=2&LanguageID=3&ccid=95&id=9501")))["RetValue"]);
            Assert.Null(Load());
        }

        [Fact]
        public void ContractActionsAndDetails()
        {
            // Eleven positional values, with the notice date as element nine.
            string param = Uri.EscapeDataString(JsonConvert.SerializeObject(new object[] { 30, 10, 1, 2, 3, 4, 9501, "95", "2026-06-30", "Vacated", 5 }));
            // Here the date reaches the procedure as 06/30/2026 00:00:00, a different format from
            // the dd/MMM/yyyy used by the particulars and completion-date calls.
            CrmEcho.Save(Api("VacanctContract?" + Session + "&param=" + param), "spREN_VacanctContract", "30|10|1|2|3|4|9501|95|06/30/2026 00:00:00|Vacated|5|" + Sent, new { });
            CrmEcho.Save(Api("ApproveContractDocs?" + Session + "&CCID=95&IsApprove=true&RejRemarks=ok&ContractID=9501"), "spREN_ApproveContractDocs", "9501|95|True|ok|" + Sent);
            CrmEcho.Get(Api("GetRenewDetails?UserID=1&LanguageID=3&contractID=9501"), "spREN_GetRenewDetails", "9501|1|3");
            CrmEcho.Get(Api("GetContractBalance?UserID=1&RoleID=2&LanguageID=3&ContractID=9501&CCID=95"), "spREN_GetContractBalance", "9501|95|3");
            // The third expected value, False, does not come from any query parameter.
            CrmEcho.Get(Api("GetHistory?UserID=1&LanguageID=3&ccid=95&ContractID=9501"), "spDOC_GetDocStatusHistory", "95|9501|False|1|3");
            CrmEcho.GetList("api/Rental", "GetContractsSchedules", "spREN_GetContractsSchedules", "9501|95");
            CrmEcho.GetList("api/Rental", "GetContractsUnitsinCase", "spREN_GetContractsUnitsinCase", "9401|1");
            CrmEcho.Get(Api("GetSubContracts?UserID=1&LanguageID=3&ContractID=9501"), "spREN_GetSubContracts", "9501|1|3");
            // The expected order has little to do with the query order: it begins with
            // CostCenterID 95 and ends with invccid 40001 and then UserID and LanguageID.
            CrmEcho.Get(Api("GetPostingDetails?UserID=1&LanguageID=3&ConID=9501&CostCenterID=95&CallType=2&VatNode=4&invccid=40001&PropertyID=9201&UnitID=9301"
                + "&TenantID=9401&RentRecID=6&DepositLinkDimension=50010"), "spREN_GetPostingDetails", "95|9201|9301|9401|6|9501|2|4|50010|40001|1|3");
            var income = Stack.Rows(Stack.Get(Api("getPOstIntCome?UserID=1&LanguageID=3&units=9301,9302")));
            // Sorting by UnitID fixes the order, giving 9301:1 and 9302:0 from the seeded
            // postincome values.
            Assert.Equal("9301:1,9302:0", string.Join(",", income.OrderBy(r => (long)r["UnitID"]).Select(r => r["UnitID"] + ":" + r["PostIncome"])));
            CrmEcho.Save(Api("UnPostInvoice?UserID=1&UserName=ren&RoleID=2&LanguageID=3&ccid=40001&DocID=88&SchedID=6"), "spREN_UnPostInvoice", "40001|88|6|G1|ren|1|2|3");
            // %3CU%2F%3E decodes to <U/>, and 2026-07-15 reaches the procedure as 15/Jul/2026.
            CrmEcho.Save(Api("SaveCompletionDate?UserID=1&LanguageID=3&xml=%3CU%2F%3E&complDate=2026-07-15&TCCNID=9501"), "spREN_SaveCompletionDate", "<U/>|15/Jul/2026|9501|1|3");
            // The reply's Message is the name seeded for feature 95.
            Assert.Equal("Contract", (string)Stack.Json(Stack.Get(Api("GetCCName?UserID=1&LanguageID=3&CCID=95")))["Message"]);
        }

        [Fact]
        public void ContractNumbersAndNodeIDs()
        {
            Stack.Proc("spREN_GetNextContractNo", "IN ccid text, IN parent text, IN uid text, IN lid text", "OPEN rs1 FOR SELECT 'RT/' || ccid || '/' || parent AS \"No\";");
            // The same procedure is reached through both the Rental and the Contracts routes, and
            // each must give the bare string RT/95/9500, built from CostCenterID 95 and
            // ParentContractID 9500.
            Assert.Equal("RT/95/9500", (string)Stack.Json(Stack.Get(Api("GetNextContractNo?UserID=1&LanguageID=3&CostCenterID=95&ParentContractID=9500"))));
            Assert.Equal("RT/95/9500", (string)Stack.Json(Stack.Get("api/Contracts/GetNextContractNo?CostCenterID=95&ParentContractID=9500")));
            // The procedure echoes its name, guid and kind inputs in Got and returns 9391 both as
            // a NodeID column and as its return value.
            Stack.Proc("spREN_GetCostCenterNodeID", "IN ccid text, IN name text, IN guid text, IN kind text, IN uid text, IN rid text, IN lid text",
                "OPEN rs1 FOR SELECT 9391 AS \"NodeID\", name || '|' || guid || '|' || kind AS \"Got\"; \"RETURN_VALUE\" := 9391;");
            var node = Stack.Json(Stack.Get(Api("GetCostCenterNodeID?UserID=1&RoleID=2&LanguageID=3&CompanyGUID=G1&CostCenterName=RT Unit 1&CostCenterID=50010")));
            // The Rental route puts the result into Message as text ("9391") and into RetValue as
            // a number.
            Assert.Equal("9391", (string)node["Message"]);
            Assert.Equal(9391, (long)node["RetValue"]);
            var rows = Stack.Rows(Stack.Get("api/Contracts/GetCostCenterNodeID?UserID=1&RoleID=2&LanguageID=3&CompanyGUID=G1&CostCenterName=RT Unit 1&CostCenterID=50010"));
            // The Contracts route returns the rows, and the kind input arrives as the text GUID,
            // which the request never sends.
            Assert.Equal("RT Unit 1|G1|GUID", (string)rows[0]["Got"]);
        }

        [Fact]
        public void Quotations()
        {
            CrmEcho.Get(Api("GetQuotationDetails?UserID=1&RoleID=2&LanguageID=3&ContractID=12901"), "spREN_GetQuotationDetails", "12901|2|1|3");
            // The dates reach the procedure as MM/dd/yyyy HH:mm:ss text, and LinkedQuotationID 5
            // follows the null slot.
            CrmEcho.Save(Api("SaveQuotation?" + Session + "&validtill=&LinkedQuotationID=5"), "spREN_SaveQuotation",
                "12901|129|01/05/2026 00:00:00|01/10/2026 00:00:00|07/09/2026 00:00:00|9201|9301|9401|0|False|Q1|||1||||||||g|null|5|" + Sent,   // no ExtndTill: NULL
                new { ContractID = 12901, CostCenterID = 129, ContractDate = "2026-01-05", StartDate = "2026-01-10", EndDate = "2026-07-09", PropertyID = 9201, UnitID = 9301, TenantID = 9401, Code = "Q1", StatusID = 1, GUID = "g" });
            CrmEcho.Save(Api("DeleteQuotation?UserID=1&RoleID=2&LanguageID=3&ccid=129&id=12901"), "spREN_DeleteQuotation", "129|12901|1|2|3");
            // Prefix RTQ and number 4 match the seeded quotation 12901.
            Assert.Equal(12901, (long)Stack.Rows(Stack.Get(Api("GetQuotationID?UserID=1&LanguageID=3&Prefix=RTQ&number=4")))[0]["QuotationID"]);
        }

        [Fact]
        public void Reservations()
        {
            CrmEcho.Save(Api("CancelReservation?" + Session + "&Contractid=9501&CancellationDate=2026-05-01&PaymentOption=Refund"), "spREN_CancelReservation",
                "9501|05/01/2026 00:00:00|Refund|" + Sent, new { });
            CrmEcho.Save(Api("CloseReservation?" + Session + "&Contractid=9501&VacancyDate=2026-05-02"), "spREN_CloseReservation", "9501|05/02/2026 00:00:00|" + Sent, new { });
            // This tail carries CompanyGUID, UserName, UserID and LangID but no RoleID, unlike
            // Sent.
            CrmEcho.Save(Api("CancelClosedReservation?" + Session + "&ContractID=9501"), "spREN_CancelClosedReservation", "9501|G1|ren|1|3");
        }

        [Fact]
        public void PaymentsAccountsAndProfiles()
        {
            CrmEcho.Get(Api("GetPaymentScreenDef?UserID=1&LanguageID=3"), "spREN_GetPaymentScreenDef", "1|3");
            // %3D decodes to '=', so the where text arrives as a.NodeID=9201.
            CrmEcho.Get(Api("GetPayTermsofProperty?UserID=1&LanguageID=3&where=a.NodeID%3D9201&cols=a.Name&join=x"), "spREN_GetPayTermsofProperty", "a.NodeID=9201|a.Name|x|1|3");
            CrmEcho.Get(Api("IsBillWiseAccount?UserID=1&LanguageID=3&AccountID=2941"), "spDOC_IsAccountBillWise", "2941|1|3");
            // 1500.5 is the sum of the two seeded lines for voucher RT-RCT-1, 1200.5 and 300.
            Assert.Equal(1500.5, (double)Stack.Json(Stack.Get(Api("GetAmtByVoucherNo?UserID=1&LanguageID=3&VNO=RT-RCT-1"))));
            // The row key is ACCOUNTNAME in upper case, as the request's ACCOUNTID spelling also
            // is.
            Assert.Equal("RT Tenant account", (string)Stack.Rows(Stack.Get(Api("GetAccountName?UserID=1&LanguageID=3&ACCOUNTID=2941")))[0]["ACCOUNTNAME"]);
            CrmEcho.GetList("api/Rental", "getProfileBasedon", "spDOC_getProfileBasedon", "95|9201");
        }
    }
}
