using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>The jobs of ESSController (employee self-service, HR and payroll) through the running program.</summary>
    public class EssTests
    {
        private static string E(object value)
        {
            return Uri.EscapeDataString(value as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(value));
        }

        // A procedure with n text parameters (default NULL: the program leaves a null value out) that answers the values
        // given joined by '|' as "Got". The program keeps a procedure's parameters once read: n is the most any caller sends.
        private static void Echo(string name, int n)
        {
            string[] p = Enumerable.Range(1, n).Select(i => "p" + i).ToArray();
            Stack.Sql("DROP PROCEDURE IF EXISTS \"" + name + "\"; CREATE PROCEDURE \"" + name + "\"(OUT rs1 refcursor, OUT \"RETURN_VALUE\" int, "
                + string.Join(", ", p.Select(x => x + " text DEFAULT NULL")) + ") LANGUAGE plpgsql AS $$ BEGIN OPEN rs1 FOR SELECT concat_ws('|', "
                + string.Join(", ", p) + ") AS \"Got\"; END $$");
        }

        private static string Got(string path, int table = 0)
        {
            return (string)Stack.Rows(Stack.Get(path), table)[0]["Got"];
        }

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
            Assert.Equal("51|01/Mar/2026|Annual", Got("api/ESS/" + action + (action.Contains("?") ? "&" : "?") + "param=" + E(new object[] { 51, "01/Mar/2026", "Annual" })));
        }

        private const string U = "UserID=3&RoleID=2&LanguageID=1";

        [Fact]
        public void CostCentreDefinitionAndLinkDataAnswerTheProceduresRows()
        {
            Echo("spDOC_GetDocumentDefinition", 8);
            Assert.Equal("40062||||ess|3|2|1", Got("api/ESS/GetCostCenterDefDetails?" + U + "&UserName=ess&CostCenterID=40062&LocID=0&DivID=0"));
            Assert.Equal("40062|4|5||ess|3|2|1", Got("api/ESS/GetCostCenterDefDetails?" + U + "&UserName=ess&CostCenterID=40062&LocID=4&DivID=5"));
            Echo("spCOM_GetReferenceData", 18);
            string got = Got("api/ESS/GetLinkReferenceData?" + U + "&CostCenterColId=77&DocId=40062&NodeId=9&dt=x&AccID=12&cc=" + E("\"dcNum1*2\"") + "&DefaultProfileID=P1");
            Assert.Equal("77|40062|9|" + DateTime.Now.ToString("MM/dd/yyyy") + " 00:00:00|12|dcNum1*2|P1|0|0|0|0|0|0||3|1|2", got);
        }

        [Fact]
        public void AvailableLeavesAndNumberOfDaysAnswerTheProceduresRows()
        {
            Echo("spPAY_ExtGetAssignedLeaves", 6);
            Assert.Equal("9051|7|03/15/2026 00:00:00|0|3|1", (string)Stack.Json(Stack.Get("api/ESS/GetAvailableLeaves?" + U + "&EmpID=9051&LeaveTypeID=7&Date=2026-03-15&DocID=0"))[0]["Got"]);
            Echo("spPAY_ExtGetNoofDays", 8);
            Assert.Equal("01/Mar/2026|05/Mar/2026|9051|7|Full|0|3|1", (string)Stack.Json(Stack.Get("api/ESS/GetNoOfDays?" + U + "&EmpID=9051&LeaveTypeID=7&FromDate=2026-03-01&ToDate=2026-03-05&Session=Full&DocID=0"))[0]["Got"]);
            Echo("spPAY_ExtGetAvlblNoofDays", 7);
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
            Assert.Equal("5,6|3|1", Got("api/ESS/getUserRoles?" + U + "&ScreenID=260&arr=" + E("\"null~5,6\"")));
        }

        [Fact]
        public void PayStructureAndEmployeeFilterAnswerTheProceduresRows()
        {
            Echo("spPAY_GetEmpPayrollDetailsMultiple", 7);
            Assert.Equal("9051,9052|31/Mar/2026|01/Mar/2026|31/Mar/2026|3|2|1", Got("api/ESS/LoadStructure?" + U + "&sEmpSeqNo=9051,9052&PayrollMonth=2026-03-31&PayrollMonthStart=2026-03-01&PayrollMonthEnd=2026-03-31"));
            Echo("spPAY_GetEmpMasterCCDetails", 5);
            Assert.Equal("31 Mar 2026|and a=1|2|3|1", Got("api/ESS/LoadStructure_1?" + U + "&PayrollMonthEnd=2026-03-31&sFilter=" + E("and a=1")));
        }
    }
}
