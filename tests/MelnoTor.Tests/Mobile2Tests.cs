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
        // ReportTests' shape (rs = "rs1 refcursor, OUT rs2 refcursor") is Proc's with a body of one's own.
        static void Echo(string name, int n, bool ess = false, string col = "Got", string body = null, string rs = null)
        {
            var p = Enumerable.Range(1, n).Select(i => "p" + i).ToArray();
            body = body ?? "OPEN rs1 FOR SELECT concat_ws('|', " + string.Join(", ", p) + ") AS \"" + col + "\"; \"RETURN_VALUE\" := 77;";
            if (!ess && rs == null)
                Stack.Proc(name, string.Join(", ", p.Select(x => x + " text")), body);
            else
                Stack.Sql("DROP PROCEDURE IF EXISTS \"" + name + "\"; CREATE PROCEDURE \"" + name + "\"(OUT " + (rs ?? "rs1 refcursor") + ", OUT \"RETURN_VALUE\" int, "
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

        [Fact]
        public void PushGoesToTheServiceStandInAndMailIsQueuedInTheDatabase()
        {
            string sent = (string)Stack.Json(Stack.Post("api/MCommon/SendNotifications", new { Serverkey = "key=M2", NotifTitle = "Leave", NotifMsg = "Approved", DataTitle = "T", DataMsg = "M", DeviceID = "emp9751" }));
            Assert.StartsWith("Notification sent successfully - MsgID : {\"message_id\":", sent);
            JToken push = JArray.Parse(Stack.Http.GetStringAsync("http://127.0.0.1:58091/fcm/sent").Result).Last;
            Assert.Equal("key=M2", (string)push["Authorization"]);
            Assert.Equal("/topics/emp9751|Approved|M", push["Body"]["to"] + "|" + push["Body"]["notification"]["notifMsg"] + "|" + push["Body"]["data"]["dataMsg"]);

            Stack.Sql("CREATE TABLE IF NOT EXISTS adm_globalpreferences(name text, value text); DELETE FROM adm_globalpreferences WHERE name LIKE 'Smtp%';"
                + "INSERT INTO adm_globalpreferences VALUES ('SmtpHost', 'smtp.m2.test'); CREATE TABLE IF NOT EXISTS m2_mail(args text); DELETE FROM m2_mail;");
            const string rs = "rs1 refcursor, OUT rs2 refcursor";
            Echo("spRPT_GetEmailSMS", 5, rs: rs, body: "OPEN rs1 FOR SELECT p2::bigint AS \"TemplateID\", 'Leave ' || p1 AS \"TemplateName\", 'boss@m2.test' AS \"To\", 'hr@m2.test' AS \"CC\", 'Kind ' || p3 AS \"Subject\", 'Body' AS \"Body\";");
            Echo("spCOM_SetNotifEventTemp", 17, rs: rs, body: "INSERT INTO m2_mail VALUES (concat_ws('|', p1, p2, p3, p7, p9, p10, p12, p13, p14, p15)); \"RETURN_VALUE\" := 41;");
            // the templates of a document type (call type 6) for document 12
            Assert.Equal("5|Leave 6|12", string.Join("|", Json("GetEmailSMS?DocID=12&TemplateID=5&Param1=x&" + U)[0].Values()));
            Json("Dashboard?UserName=m2&pass=x&AccMonth=4&DrpName=none&AccDate=2026-03-01&RptDate=2026-03-01&" + U); // signs in (the session's user name)
            // one template (call type 2, "1" e-mail) queued as a mail of the document; a mail of the app's own
            Assert.Equal("1", (string)Json("EmailorSmsTemplate?CostCenterID=40062&TemplateVal=5&IsEmail=true&DocID=12&" + U)["resId"]);
            JToken mail = Stack.Json(Stack.Post("api/MCommon/SendMail?CostCenterID=40062&ToEmail=a@m2.test&CCEmail=&Subject=S&Body=B&Attachment=&Type=PDF&NodeID=13", ""));
            Assert.Equal("1||", mail["resId"] + "|" + mail["msg"] + "|");
            Assert.Equal(new[] { "1|40062|12|smtp.m2.test|boss@m2.test|hr@m2.test|PDF|0|Kind 1|Body", "1|40062|13|smtp.m2.test|a@m2.test|PDF|0|S|B" },
                Stack.Query("SELECT args FROM m2_mail").Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
        }
    }
}
