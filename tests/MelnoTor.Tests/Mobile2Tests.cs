using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>The mobile app's endpoints, part 2 (MCommonController): ESS, activities, reports and printing, online store, notifications.</summary>
    public class Mobile2Tests
    {
        // A procedure of n text parameters answering them joined by '|' (column Got) and returning 77. Shared names keep the shape and
        // count of the other test files (the program keeps a procedure's parameters once read): ess = EssTests' shape, else Stack.Proc's.
        static void Echo(string name, int n, bool ess = false, string col = "Got")
        {
            var p = Enumerable.Range(1, n).Select(i => "p" + i).ToArray();
            string body = "OPEN rs1 FOR SELECT concat_ws('|', " + string.Join(", ", p) + ") AS \"" + col + "\"; \"RETURN_VALUE\" := 77;";
            if (!ess)
                Stack.Proc(name, string.Join(", ", p.Select(x => x + " text")), body);
            else
                Stack.Sql("DROP PROCEDURE IF EXISTS \"" + name + "\"; CREATE PROCEDURE \"" + name + "\"(OUT rs1 refcursor, OUT \"RETURN_VALUE\" int, "
                    + string.Join(", ", p.Select(x => x + " text DEFAULT NULL")) + ") LANGUAGE plpgsql AS $$ BEGIN " + body + " END $$");
        }

        static string Get(string path) => Stack.Get("api/MCommon/" + path).Content.ReadAsStringAsync().Result;
        static JToken Json(string path) => Stack.Json(Stack.Get("api/MCommon/" + path));
        static string E(object o) => Uri.EscapeDataString(o as string ?? JsonConvert.SerializeObject(o));
        // the first row of an answered table or of a DataSet's first table ({"Table":[...]})
        static JToken Row(JToken t) => t is JArray ? t[0] : ((JObject)t).Properties().First().Value[0];
        const string U = "CompanyIndex=1&UserID=3&RoleID=2&LanguageID=1";
        static readonly string Leave = E(new { CompanyID = "1", UserID = "3", RoleID = "2", LangID = "1", EmpID = "9751", LeaveTypeID = "7",
            Date = "2026-03-15", FromDate = "2026-03-02", ToDate = "2026-03-06", Session = "Full", DocID = "0", CurrDate = "2026-03-15", Flag = "2", AccountingFromMonth = "4" });

        [Theory]
        [InlineData("spPAY_GetMyAttendance", 4, false, "GetMyAttendanceDetails?StartDate=2026-03-01&EndDate=2026-03-31&EmpID=9751&CCID=40062&", "01/Mar/2026|31/Mar/2026|9751|40062")]
        // leave types are read from the first day of the month
        [InlineData("spPAY_GetEmpAllLeavesStatus", 3, false, "GetAllLeaveTypeLeaveDetails?EmpID=9751&StartDate=2026-03-17&", "9751|50051|01/Mar/2026")]
        [InlineData("spPAY_ExtGetAssignedLeaves", 6, true, "GetAvailableLeaves?Leavearray={L}&", "9751|7|03/15/2026 00:00:00|0|3|1")]
        [InlineData("spPAY_ExtGetNoofDays", 8, true, "GetNoOfDays?Leavearray={L}&", "02/Mar/2026|06/Mar/2026|9751|7|Full|0|3|1")]
        [InlineData("spPAY_GetEmpPayrollInfo", 3, true, "GetEmployeePayrollInfo?CParray={L}&", "9751|7|03/15/2026 00:00:00")]
        [InlineData("spPAY_GetEmployeeProfile", 1, true, "GetEmployeeProfile?EmpID=9751&", "9751")]
        [InlineData("spPAY_GetVacationDays", 3, true, "GetProbationPeriodDetails?EmpID=9751&DocID=0&OPVacDays=2&FromDate=2026-03-02&ToDate=2026-03-06&", "02/Mar/2026|06/Mar/2026|9751")]
        [InlineData("spPAY_GetVacationDetails", 3, true, "GetVacationDetails?EmpID=9751&FromDate=2026-03-02&Flag=0&", "9751|02/Mar/2026|3")]
        [InlineData("spPAY_ExtGetCompensatoryLeaveDates", 4, false, "GetRejoinDateDetails?EmpID=9751&rjDate=2026-03-09&", "09/Mar/2026|9751|3|1")]
        [InlineData("spPAY_GetEmpPayrollInfo", 3, true, "GetEmployeeVacatioDaysInfo?EmpID=9751&LeaveCompID=7&dtDate=2026-03-15&AccountingMonth=4&Flag=1&", "9751|7|15/Mar/2026")]
        public void EssJobsAnswerTheProceduresRows(string proc, int n, bool ess, string path, string got)
        {
            Echo(proc, n, ess);
            JToken answer = Json(path.Replace("{L}", Leave) + U);
            Assert.Equal(got, (string)Row(answer)["Got"]);
        }
    }
}
