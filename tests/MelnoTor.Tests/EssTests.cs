/*
 * Checks the ESS controller's jobs end to end against a running app. Each test puts a PL/pgSQL
 * procedure under the name a job calls, calls the job over HTTP, and compares the reply with the
 * values the procedure received. Echo builds those procedures so the reply is the received
 * parameters joined by '|', which shows the order, format and omission of each value in one
 * string. Save tests read Message and RetValue from the JSON reply, and the query and leave-detail
 * tests seed real tables first. All tests share one class fixture and one database, so each test
 * redefines or reseeds what it reads.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>The jobs of ESSController (employee self-service, HR and payroll) through the running program.</summary>
    public class EssTests : IClassFixture<Stack.FreshApp>
    {
        /// <summary>
        /// A string is escaped as it stands, so a caller that wants a JSON string must include the
        /// quotes itself. Any other object is first serialized with Newtonsoft.Json: { 51,
        /// "01/Mar/2026", "Annual" } becomes [51,"01/Mar/2026","Annual"] before escaping.
        /// </summary>
        private static string Escaped(object value)
        {
            return Uri.EscapeDataString(value as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(value));
        }

        // A procedure with n text parameters (default NULL: the program leaves a null value out) that answers the values
        // given joined by '|' as column `as` (a save's "ErrorMessage") and returns 77. The program keeps a procedure's
        // parameters once read: n is the most any caller sends.
        private static void Echo(string name, int n, string @as = "Got", string where = "")
        {
            string[] p = Enumerable.Range(1, n).Select(i => "p" + i).ToArray();
            // Dropping the procedure first lets a test change the parameter count or the column
            // name that another test already set. concat_ws skips NULL arguments, so a parameter
            // the program leaves out adds no segment, while an empty string adds an empty one. The
            // where text follows the column alias, so " WHERE false" gives a cursor with no rows.
            Stack.Sql("DROP PROCEDURE IF EXISTS \"" + name + "\"; CREATE PROCEDURE \"" + name + "\"(OUT rs1 refcursor, OUT \"RETURN_VALUE\" int, "
                + string.Join(", ", p.Select(x => x + " text DEFAULT NULL")) + ") LANGUAGE plpgsql AS $$ BEGIN OPEN rs1 FOR SELECT concat_ws('|', "
                + string.Join(", ", p) + ") AS \"" + @as + "\"" + where + "; \"RETURN_VALUE\" := 77; END $$");
        }

        /// <summary>
        /// Reads column Got of the first row of the given table (the first by default) from a GET
        /// reply, through Stack.Rows.
        /// </summary>
        private static string Got(string path, int table = 0)
        {
            return (string)Stack.Rows(Stack.Get(path), table)[0]["Got"];
        }

        /// <summary>
        /// Each row names a job, the procedure that job calls and how many parameters to define.
        /// The counts 18 and 5 match what other tests here give the same procedures.
        /// </summary>
        [Theory]
        [InlineData("GetLinkReferenceDataMontlyPayroll", "spCOM_GetReferenceData", 18)]
        [InlineData("PopupEmployeesFilter", "spPAY_GetEmpMasterCCDetails", 5)]
        [InlineData("GetEmpPayrollDetailsMultiple", "spPAY_GetEmpPayrollDetailsMultiple", 7)]
        [InlineData("GetAllEmployeesList", "spPAY_GetAllEmployeesList", 3)]
        [InlineData("GetPayrollComponents", "spPAY_GetPayrollComponents", 3)]
        [InlineData("GetEmployeePayrollInfo", "spPAY_GetEmpPayrollInfo", 3)]
        [InlineData("GetVacationDetails", "spPAY_GetVacationDetails", 3)]
        [InlineData("GetVacationDays", "spPAY_GetVacationDays", 3)]
        [InlineData("GetVacationAmount", "spPAY_GetVacationAmount", 3)]
        [InlineData("GetTDSMonthlyandQuarterlyDetails", "spPAY_GetTDSMonthlyandQuarterlyDetails", 3)]
        [InlineData("GetAssignLeaves", "spPAY_GetAssignLeaves", 3)]
        [InlineData("GetAdjustmentLeaves", "spPAY_GetAdjustmentLeaves", 3)]
        [InlineData("GetEmpDimensionDetails", "spPAY_GetEmpDimensionDetails", 3)]
        [InlineData("GetLoanRepayAmountDetails", "spPAY_GetLoanRepayAmountDetails", 3)]
        [InlineData("GetIncomeTaxComponents", "spPAY_GetIncomeTaxComponents", 3)]
        [InlineData("GetIncomeTaxCalcDetails", "spPAY_GetIncomeTaxCalcDetails", 3)]
        [InlineData("GetPayrollProcessedStatus", "spPAY_GetPayrollProcessedStatus", 3)]
        [InlineData("GetData?spName=spEss_Any", "spEss_Any", 3)]
        [InlineData("ExecuteQuery_SP?spName=spEss_Any", "spEss_Any", 3)]
        public void ParamListJobsAnswerTheProceduresRows(string action, string proc, int n)
        {
            Echo(proc, n);
            // An action that already has a query string gets &param=; the others get ?param=. The
            // three list values must fill p1 to p3 in order, and the rest stay NULL and add no
            // segment.
            Assert.Equal("51|01/Mar/2026|Annual", Got("api/ESS/" + action + (action.Contains("?") ? "&" : "?") + "param=" + Escaped(new object[] { 51, "01/Mar/2026", "Annual" })));
        }

        /// <summary>
        /// Session values shared by the read requests. The ids 3, 2 and 1 appear in the expected
        /// strings, though not always in this order.
        /// </summary>
        private const string U = "UserID=3&RoleID=2&LanguageID=1";

        [Fact]
        public void CostCentreDefinitionAndLinkDataAnswerTheProceduresRows()
        {
            Echo("spDOC_GetDocumentDefinition", 8);
            // With null in place of a token, the request must be answered 401 Unauthorized.
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, Stack.Get("api/ESS/GetCostCenterDefDetails?" + U + "&UserName=ess&CostCenterID=40062&LocID=0&DivID=0", null).StatusCode);
            // A location and division of 0 arrive as empty values, while 4 and 5 in the next call
            // arrive as themselves. The fourth value is empty in both calls.
            Assert.Equal("40062||||ess|3|2|1", Got("api/ESS/GetCostCenterDefDetails?" + U + "&UserName=ess&CostCenterID=40062&LocID=0&DivID=0"));
            Assert.Equal("40062|4|5||ess|3|2|1", Got("api/ESS/GetCostCenterDefDetails?" + U + "&UserName=ess&CostCenterID=40062&LocID=4&DivID=5"));
            Echo("spCOM_GetReferenceData", 18);
            // cc is sent as a JSON string with its quotes, and its text dcNum1*2 arrives unquoted.
            string got = Got("api/ESS/GetLinkReferenceData?" + U + "&CostCenterColId=77&DocId=40062&NodeId=9&dt=x&AccID=12&cc=" + Escaped("\"dcNum1*2\"") + "&DefaultProfileID=P1");
            // The date segment is today's date at midnight, not dt=x, so the expected text is
            // built from DateTime.Now.
            Assert.Equal("77|40062|9|" + DateTime.Now.ToString("MM/dd/yyyy") + " 00:00:00|12|dcNum1*2|P1|0|0|0|0|0|0||3|1|2", got);
        }

        [Fact]
        public void AvailableLeavesAndNumberOfDaysAnswerTheProceduresRows()
        {
            Echo("spPAY_ExtGetAssignedLeaves", 6);
            // Here the reply is indexed straight from Stack.Json. The date 2026-03-15 arrives as
            // 03/15/2026 00:00:00, and DocID 0 arrives as 0.
            Assert.Equal("9051|7|03/15/2026 00:00:00|0|3|1", (string)Stack.Json(Stack.Get("api/ESS/GetAvailableLeaves?" + U + "&EmpID=9051&LeaveTypeID=7&Date=2026-03-15&DocID=0"))[0]["Got"]);
            Echo("spPAY_ExtGetNoofDays", 8);
            // In this job the same kind of date arrives as 01/Mar/2026.
            Assert.Equal("01/Mar/2026|05/Mar/2026|9051|7|Full|0|3|1", (string)Stack.Json(Stack.Get("api/ESS/GetNoOfDays?" + U + "&EmpID=9051&LeaveTypeID=7&FromDate=2026-03-01&ToDate=2026-03-05&Session=Full&DocID=0"))[0]["Got"]);
            Echo("spPAY_ExtGetAvlblNoofDays", 7);
            // Both is not in the request; the job adds it after the leave component.
            Assert.Equal("01/Mar/2026|31/Mar/2026|9051|7|Both|3|1", Got("api/ESS/GetLeavesTaken?" + U + "&sEmpSeqNo=9051&dtFrom=2026-03-01&dtTo=2026-03-31&sLeaveCompID=7"));
        }

        [Fact]
        public void EmployeeProfileMasterAndRolesAnswerTheProceduresRows()
        {
            Echo("spPAY_GetEmployeeProfile", 1);
            Assert.Equal("9051", Got("api/ESS/GetEmployeeProfile?" + U + "&EmpID=9051"));
            Echo("spPAY_GetEmpMasterDetails", 4);
            Assert.Equal("9051|3|2|1", Got("api/ESS/GetEmpMasterDetails?" + U + "&NodeID=9051"));
            Echo("spADM_GetUserRoles", 4);
            // The procedure has four parameters but the reply has three segments, so one value
            // arrives NULL and drops out, leaving 5,6 from arr.
            Assert.Equal("5,6|3|1", Got("api/ESS/getUserRoles?" + U + "&ScreenID=260&arr=" + Escaped("\"null~5,6\"")));
        }

        [Fact]
        public void PayStructureAndEmployeeFilterAnswerTheProceduresRows()
        {
            Echo("spPAY_GetEmpPayrollDetailsMultiple", 7);
            // Dates sent as yyyy-MM-dd arrive as dd/MMM/yyyy, and the employee list passes through
            // unchanged.
            Assert.Equal("9051,9052|31/Mar/2026|01/Mar/2026|31/Mar/2026|3|2|1", Got("api/ESS/LoadStructure?" + U + "&sEmpSeqNo=9051,9052&PayrollMonth=2026-03-31&PayrollMonthStart=2026-03-01&PayrollMonthEnd=2026-03-31"));
            Echo("spPAY_GetEmpMasterCCDetails", 5);
            // The month end arrives as dd MMM yyyy, and the filter text is passed as sent.
            Assert.Equal("31 Mar 2026|and a=1|2|3|1", Got("api/ESS/LoadStructure_1?" + U + "&PayrollMonthEnd=2026-03-31&sFilter=" + Escaped("and a=1")));
        }

        /// <summary>
        /// Posts the body and parses the reply, which carries the save's Message and RetValue.
        /// </summary>
        private static JToken Save(string path, object body)
        {
            return Stack.Json(Stack.Post(path, body));
        }

        [Fact]
        public void EmployeeMasterAndDocumentSavesAnswerTheProceduresMessageAndNode()
        {
            Echo("spPAY_SaveEmpMaster", 20, "ErrorMessage");
            JToken saved = Save("api/ESS/SaveEmpMaster?UserID=3&RoleID=2&LangID=1&CompanyGUID=CG&UserName=ess",
                new { NodeID = 9051, ParentID = 1, Code = "E9051", Name = "Asha", StatusID = 250, StaticFieldsQuery = "DOJ='01 Mar 2026'", GUID = "G1" });
            // All 20 parameters arrive. Properties the body leaves out come as empty text, the
            // third value is False, and CompanyGUID and UserName from the query come before the
            // session ids.
            Assert.Equal("9051|1|False|E9051|Asha||250|DOJ='01 Mar 2026'|||||||G1|CG|ess|3|2|1", (string)saved["Message"]);
            Assert.Equal(77, (long)saved["RetValue"]);
            Echo("spCOM_SetAddressQuick", 6, "ErrorMessage");
            saved = Save("api/ESS/SaveEmpDocument?UserID=3&RoleID=2&LangID=1&CompanyGUID=CG&UserName=ess", new { AccountID = 9051, WID = 4, CCMapXML = "<X/>" });
            // Six values arrive: the account, WID, the map text, the user name, the user id and
            // the language. The role id is not among them.
            Assert.Equal("9051|4|<X/>|ess|3|1", (string)saved["Message"]);
            Assert.Equal(77, (long)saved["RetValue"]);
        }

        [Fact]
        public void IncomeTaxDeclarationsAndComputationSaveThroughTheirProcedures()
        {
            foreach (string job in new[] { "Declarations", "Computation" })
            {
                Echo("spPAY_SetEmpIncomeTax" + job, 4, "ErrorMessage");
                // al is a JSON array written as text. Its four items arrive in order, and no
                // session values are added.
                JToken saved = Save("api/ESS/SetEmpIncomeTax" + job, new { al = "[9051, \"2026-2027\", \"<Rows/>\", 3]" });
                Assert.Equal("9051|2026-2027|<Rows/>|3", (string)saved["Message"]);
                Assert.Equal(77, (long)saved["RetValue"]);
            }
        }

        [Fact]
        public void QueryDataRunsTheScreensQueriesAndProcedures()
        {
            // Each table is created when absent, and its test row is deleted before the insert, so
            // reruns find exactly one row with that key.
            Stack.Sql("CREATE TABLE IF NOT EXISTS com_cc50068(nodeid int, bankname text); DELETE FROM com_cc50068 WHERE nodeid=9051; INSERT INTO com_cc50068 VALUES (9051, 'Essbank');"
                + "CREATE TABLE IF NOT EXISTS pay_customizepayrollfields(costcenterid int, roleid text, fieldname text); DELETE FROM pay_customizepayrollfields WHERE roleid='9051';"
                + "INSERT INTO pay_customizepayrollfields VALUES (260, '9051', 'Basic');"
                + "CREATE TABLE IF NOT EXISTS com_cc50063(nodeid int, code text); DELETE FROM com_cc50063 WHERE nodeid=27; INSERT INTO com_cc50063 VALUES (27, 'MH');");
            // The base path ends in type=, so each call appends a type and its p1.
            string q = "api/ESS/GetQueryData?" + U + "&strDate=&p2=&p3=&NodeID=9051&type=";
            // GetBankDetails reads com_cc50068 by NodeID and is read through Stack.Rows. MPL009
            // and GSTState are indexed straight from Stack.Json.
            Assert.Equal("Essbank", (string)Stack.Rows(Stack.Get(q + "GetBankDetails&p1="))[0]["bankname"]);
            // The row was seeded under roleid '9051', which is the NodeID sent.
            Assert.Equal("Basic", (string)Stack.Json(Stack.Get(q + "MPL009&p1="))[0]["fieldname"]);
            Assert.Equal("MH", (string)Stack.Json(Stack.Get(q + "GSTState&p1=27"))[0]["code"]);
            Echo("spPAY_ExecuteQuery", 7);
            // After NodeID, p1 and an empty value, this type sends generated SQL text, and only
            // the start of that text is checked.
            Assert.StartsWith("9051|12||IF EXISTS(SELECT SeqNo FROM PAY_EMPPAY WHERE EmployeeID=9051 AND SeqNo<>12)", Got(q + "cmnAppr_Click&p1=12"));
            Echo("spPAY_GetEmpDimensionsAsOnDate", 3);
            // GetEmpWhere2 sends today's date as dd/MMM/yyyy, then p1, then an empty value.
            Assert.Equal(DateTime.Now.ToString("dd/MMM/yyyy") + "|50051|", Got(q + "GetEmpWhere2&p1=50051"));
            Echo("spEss_Post", 2);
            // p1 is a JSON array written as text, and p2 names the procedure to run.
            Assert.Equal("9051|x", (string)Stack.Rows(Stack.Post("api/ESS/ExecuteQueryPost_SP", new { p1 = "[9051, \"x\"]", p2 = "spEss_Post" }))[0]["Got"]);
        }

        [Fact]
        public void LookupsWithoutRowsAnswerTheirMessages()
        {
            // An empty cursor makes each job reply with its fixed message as a bare JSON string
            // instead of rows.
            Echo("spPAY_ExtGetAssignedLeaves", 6, "Got", " WHERE false");
            Assert.Equal("No Leaves Available", (string)Stack.Json(Stack.Get("api/ESS/GetAvailableLeaves?" + U + "&EmpID=9051&LeaveTypeID=7&Date=2026-03-15&DocID=0")));
            Echo("spPAY_ExtGetNoofDays", 8, "Got", " WHERE false");
            Assert.Equal("Please check the Dates", (string)Stack.Json(Stack.Get("api/ESS/GetNoOfDays?" + U + "&EmpID=9051&LeaveTypeID=7&FromDate=2026-03-05&ToDate=2026-03-01&Session=Full&DocID=0")));
            Echo("spPAY_GetEmployeeProfile", 1, "Got", " WHERE false");
            Assert.Equal("No Record Found", (string)Stack.Json(Stack.Get("api/ESS/GetEmployeeProfile?" + U + "&EmpID=9051")));
        }

        // A table the screens' SQL text reads (unquoted names: lower case), with at least these columns.
        private static void Table(string name, string columns)
        {
            // The columns are split on commas so that any missing column can be added to a table
            // an earlier run created. Because of this, a type containing a comma, such as
            // numeric(10,2), cannot be passed. For example, "nodeid bigint, name text" yields two
            // ADD COLUMN IF NOT EXISTS statements.
            Stack.Sql("CREATE TABLE IF NOT EXISTS " + name + "(" + columns + "); "
                + string.Concat(columns.Split(',').Select(c => "ALTER TABLE " + name + " ADD COLUMN IF NOT EXISTS " + c.Trim() + "; ")));
        }

        [Fact]
        public void LeaveDetailsAreTheEmployeesLeaveRequestsOfTheStatusAsked()
        {
            Table("inv_docdetails", "invdocdetailsid bigint, docid bigint, voucherno text, costcenterid int, statusid int, docprefix text, docnumber text");
            Table("com_doctextdata", "invdocdetailsid bigint, dcalpha4 text, dcalpha5 text, dcalpha7 text");
            Table("com_docccdata", "invdocdetailsid bigint, dcccnid51 bigint, dcccnid52 bigint");
            Table("com_cc50052", "nodeid bigint, name text");
            Table("com_status", "statusid int, status text");
            // Two leave requests for employee 9051 (dcccnid51) and leave type 905201 (dcccnid52):
            // LV-1 is approved with status 441, and LV-2 is pending with status 371. com_status is
            // not cleared, so each of its rows is inserted only when its id is absent.
            Stack.Sql(@"DELETE FROM inv_docdetails WHERE invdocdetailsid IN (905101, 905102); DELETE FROM com_doctextdata WHERE invdocdetailsid IN (905101, 905102);
DELETE FROM com_docccdata WHERE invdocdetailsid IN (905101, 905102); DELETE FROM com_cc50052 WHERE nodeid=905201;
INSERT INTO inv_docdetails(invdocdetailsid, docid, voucherno, costcenterid, statusid, docnumber) VALUES (905101, 905101, 'LV-1', 40062, 441, '1'), (905102, 905102, 'LV-2', 40062, 371, '2');
INSERT INTO com_doctextdata(invdocdetailsid, dcalpha4, dcalpha5, dcalpha7) VALUES (905101, '02 Mar 2026', '04 Mar 2026', '3'), (905102, '10 Mar 2026', '10 Mar 2026', '1');
INSERT INTO com_docccdata(invdocdetailsid, dcccnid51, dcccnid52) VALUES (905101, 9051, 905201), (905102, 9051, 905201);
INSERT INTO com_cc50052(nodeid, name) VALUES (905201, 'Annual Leave');
INSERT INTO com_status(statusid, status) SELECT s, n FROM (VALUES (441, 'Approved'), (371, 'Pending')) v(s, n) WHERE NOT EXISTS (SELECT 1 FROM com_status WHERE statusid=s);");
            string q = "api/ESS/EmployeeLeaveDetails?" + U + "&EmpID=9051&strStatus=";
            JToken approved = Stack.Json(Stack.Get(q + "Approved"))[0];
            // FROMDATE, TODATE and DAYS come from dcalpha4, dcalpha5 and dcalpha7. DocPrefix was
            // left NULL, and string.Join writes a null as empty text, which gives the trailing
            // '|'.
            Assert.Equal("LV-1|Annual Leave|02 Mar 2026|04 Mar 2026|3|Approved|", string.Join("|", new[] { "VOUCHERNO", "LEAVETYPE", "FROMDATE", "TODATE", "DAYS", "STATUS", "DocPrefix" }.Select(c => (string)approved[c])));
            // A status sent as a JSON string finds the same rows as plain text.
            Assert.Equal("LV-2", (string)Stack.Json(Stack.Get(q + Escaped("\"Pending\"")))[0]["VOUCHERNO"]);
            Assert.Equal(new[] { "LV-2", "LV-1" }, Stack.Json(Stack.Get(q + "All")).Select(r => (string)r["VOUCHERNO"]));
            // A status with no rows gets a message string back instead of an empty array.
            Assert.Equal("ErrorMessage:No Data Exists.", (string)Stack.Json(Stack.Get(q + "Rejected")));
        }
    }
}
