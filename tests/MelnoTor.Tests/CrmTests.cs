/*
 * Runs the CRM and Cases controller actions against PostgreSQL procedures that each test creates
 * just before the request that calls them. CrmEcho builds a procedure that answers its text
 * parameters joined by '|' and returns 7. It then sends the request as a GET query or a POSTed
 * list and compares what came back with the values that went in. Get reads the first row's "Got"
 * column, and Save reads Message and RetValue from a JSON answer. A few tests write their own
 * procedure bodies instead, to check branching on a status, stamping with today's date and the
 * time-slot arithmetic.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>Echo procedures: each answers the values it got, in order, joined by '|' (null as "null").</summary>
    internal static class CrmEcho
    {
        /// <summary>A procedure of as many text parameters as `expected` has values; it answers them as column `column` and returns 7.</summary>
        public static void Proc(string name, string expected, string column = "Got")
        {
            // The parameter indices are 1..k, where k is the number of '|'-separated values:
            // "8301|1|2|3" gives 1..4, so the procedure takes p1..p4.
            var p = Enumerable.Range(1, expected.Split('|').Length);
            // Each parameter is wrapped in coalesce(pi, 'null') because concat_ws drops NULL
            // arguments, which would shift every later value left. The result set is opened on rs1
            // under the given column name. RETURN_VALUE is set to 7 so that Save can check it.
            Stack.Proc(name, string.Join(", ", p.Select(i => "IN p" + i + " text")), "OPEN rs1 FOR SELECT concat_ws('|', "
                + string.Join(", ", p.Select(i => "coalesce(p" + i + ", 'null')")) + ") AS \"" + column + "\"; \"RETURN_VALUE\" := 7;");
        }

        /// <summary>GET of a list job: the first row of the table the procedure answered equals `expected`.</summary>
        public static void Get(string path, string proc, string expected)
        {
            // The procedure has to exist before the request, because the action calls it by name.
            Proc(proc, expected);
            // Only row 0 of the first table is read, and the echo always yields exactly one row.
            Assert.Equal(expected, (string)Stack.Rows(Stack.Get(path))[0]["Got"]);
        }

        /// <summary>A save job (GET, or POST of `body`): the procedure's message and return value come back.</summary>
        public static void Save(string path, string proc, string expected, object body = null, string sent = null)
        {
            // The parameter count comes from sent when it is given, otherwise from expected. The
            // column is named ErrorMessage because the save answers carry that column back as
            // Message.
            Proc(proc, sent ?? expected, "ErrorMessage");
            // With no body the job goes out as a GET; with a body it is POSTed.
            var answer = Stack.Json(body == null ? Stack.Get(path) : Stack.Post(path, body));
            Assert.Equal(expected, (string)answer["Message"]);
            // 7 is the RETURN_VALUE that Proc wrote into the procedure, so this proves the return
            // value is passed through.
            Assert.Equal(7, (long)answer["RetValue"]);
        }

        /// <summary>The list the front end sends (param= or p1) holding the values of `expected`.</summary>
        public static string List(string expected) => JsonConvert.SerializeObject(expected.Split('|'));

        /// <summary>
        /// The JSON array goes into the param query value, escaped: "86|8601" is sent as
        /// ["86","8601"].
        /// </summary>
        public static void GetList(string controller, string action, string proc, string expected)
            => Get(controller + "/" + action + "?param=" + Uri.EscapeDataString(List(expected)), proc, expected);

        /// <summary>
        /// The list travels as a JSON string inside the p1 property of the POSTed object.
        /// </summary>
        public static void SaveList(string controller, string action, string proc, string expected)
            => Save(controller + "/" + action, proc, expected, new { p1 = List(expected) });
    }

    /// <summary>CRMController and CasesController: each job's procedure gets the request's values and its answer comes back.</summary>
    public class CrmTests : IClassFixture<Stack.FreshApp>
    {
        /// <summary>
        /// Prefix for the CRM controller's routes.
        /// </summary>
        private static string Api(string action) => "api/CRM/" + action;

        [Fact]
        public void Customers()
        {
            // The expected order shows that CustomerID reaches the procedure first, followed by
            // UserID, RoleID and LangID.
            CrmEcho.Get(Api("GetCustomerInfo?UserID=1&RoleID=2&LangID=3&CustomerID=8301"), "spCRM_GetCustomerInfo", "8301|1|2|3");
            CrmEcho.SaveList("api/CRM", "SetCustomerQuick", "spCRM_SetCustomerQuick", "Acme|8301");
            CrmEcho.SaveList("api/CRM", "SaveCustomer", "spCRM_SetCustomer", "8301|Acme Ltd|1");
            CrmEcho.SaveList("api/CRM", "ConvertCustomer", "spCRM_ConvertCustomer", "8301|2");
            CrmEcho.SaveList("api/CRM", "RemoveCustomer", "spCRM_RemoveCustomer", "8301");
        }

        [Fact]
        public void Leads()
        {
            // LeadID comes first here as well, ahead of the three user values.
            CrmEcho.Get(Api("GetLead?UserID=1&RoleID=2&LangID=3&LeadID=8601"), "spCRM_GetLead", "8601|1|2|3");
            CrmEcho.GetList("api/CRM", "GetLeadScreenData", "spCRM_GetLeadScreenData", "86|8601");
            CrmEcho.SaveList("api/CRM", "SaveLeadQuick", "spCRM_SaveLeadQuick", "Ann|Lee");
            CrmEcho.SaveList("api/CRM", "SaveLead", "spCRM_SaveLead", "8601|Ann|Lee|Acme");
            // A query-string param with no body makes Save issue a GET for this save job.
            CrmEcho.Save(Api("CloseLead?param=") + Uri.EscapeDataString(CrmEcho.List("8601|Lost")), "spCRM_CloseLead", "8601|Lost");
            CrmEcho.SaveList("api/CRM", "ConvertLead", "spCRM_ConvertLead", "8601|89");
            CrmEcho.SaveList("api/CRM", "ConvertLeadFromCampaign", "spCRM_ConvertLeadFromCampaign", "8801|8601");
            CrmEcho.SaveList("api/CRM", "DeleteLead", "spCRM_DeleteLead", "8601");
        }

        [Fact]
        public void Opportunities()
        {
            CrmEcho.GetList("api/CRM", "GetOpportunity", "spCRM_GetOpportunity", "8901|1");
            CrmEcho.SaveList("api/CRM", "SaveOpportunity", "spCRM_SaveOpportunity", "8901|Big deal|5000");
            CrmEcho.SaveList("api/CRM", "ConvertOpportunity", "spCRM_ConvertOpportunity", "8901|83");
            CrmEcho.SaveList("api/CRM", "DeleteOpportunity", "spCRM_DeleteOpportunity", "8901");
        }

        [Fact]
        public void Contacts()
        {
            CrmEcho.GetList("api/CRM", "GetCRMContacts", "spCRM_GetCRMContacts", "86|8601");
            CrmEcho.GetList("api/CRM", "GetContactDetails", "spCRM_GetContactDetails", "6501|1");
            CrmEcho.SaveList("api/CRM", "SaveDContact", "spCRM_SaveDContact", "6501|Ann|ann@acme.test");
            CrmEcho.GetList("api/CRM", "GetContactSearchDetails", "spCRM_GetContactSearchDetails", "Ann|1");
            CrmEcho.SaveList("api/CRM", "DeleteContact", "spCRM_DeleteContact", "6501");
        }

        [Fact]
        public void FeedbackAndProductValueMapping()
        {
            CrmEcho.GetList("api/CRM", "GetFeedbackDetails", "spCRM_GetFeedbackDetails", "73|7301");
            CrmEcho.GetList("api/CRM", "GetProductValueMapping", "spCRM_GetProductValueMapping", "3|301");
        }

        [Fact]
        public void ActivitiesAndAssignment()
        {
            CrmEcho.GetList("api/CRM", "GetAssignedList", "spCRM_GetAssignedList", "86|8601");
            // The action name and the procedure name differ (Details versus List).
            CrmEcho.GetList("api/CRM", "GetCRMHistoryDetails", "spCRM_GetCRMHistoryList", "86|8601|1");
            CrmEcho.SaveList("api/CRM", "ApproveFeature", "spCRM_ApproveFeature", "86|8601|1");
            CrmEcho.SaveList("api/CRM", "ActivityAssign", "spCRM_ActivityAssign", "4401|12");
            // "8601,8602" stays a single value, because only '|' separates values.
            CrmEcho.SaveList("api/CRM", "AssignMultipleFeature", "spCRM_AssignMultipleFeature", "86|8601,8602|12");
            CrmEcho.SaveList("api/CRM", "FeatureAssign", "spCRM_AssignFeature", "86|8601|12");
            CrmEcho.SaveList("api/CRM", "SetInvite", "spCRM_SetInvite", "4401|ann@acme.test");
            CrmEcho.SaveList("api/CRM", "SetInviteStatus", "spCRM_SetInviteStatus", "4401|Accepted");
            CrmEcho.Save(Api("DeleteActivity?param=") + Uri.EscapeDataString(CrmEcho.List("4401")), "spCRM_DeleteActivity", "4401");
        }

        [Fact]
        public void Campaigns()
        {
            CrmEcho.GetList("api/CRM", "GetCampaignProductDetails", "spCRM_GetCampaignProductDetails", "8801|1");
            CrmEcho.GetList("api/CRM", "GetCampaignDetails", "spCRM_GetCampaignDetails", "8801|1");
            CrmEcho.SaveList("api/CRM", "SetCampaign", "spCRM_SetCampaign", "8801|Spring");
            CrmEcho.SaveList("api/CRM", "DeleteCampaign", "spCRM_DeleteCampaign", "8801");
        }

        [Fact]
        public void Cases()
        {
            CrmEcho.GetList("api/CRM", "GetCaseScreenDetails", "spCRM_GetCaseScreenDetails", "73|7301");
            CrmEcho.SaveList("api/CRM", "QuickSaveCase", "spCRM_QuickSaveCase", "7301|Leak");
            // SaveCase sends the case date (third value) as dd/MMM/yyyy HH:mm:ss
            CrmEcho.Save(Api("SaveCase"), "spCRM_SaveCase", "7301|Leak|05/Mar/2026 14:30:00",
                new { p1 = CrmEcho.List("7301|Leak|2026-03-05T14:30:00") });
            CrmEcho.GetList("api/CRM", "SearchCases", "spCRM_SearchCases", "Leak|1");
            CrmEcho.GetList("api/CRM", "GetContractDetailsAtCases", "spCRM_GetContractDetailsAtCases", "8301|1");
            CrmEcho.SaveList("api/CRM", "DeleteCase", "spCRM_DeleteCase", "7301");
        }

        [Fact]
        public void CustomerContractsDocumentsPermissionsAndTemplates()
        {
            CrmEcho.GetList("api/CRM", "GetCustomerContracts", "spCRM_GetCustomerContracts", "8301|1");
            CrmEcho.GetList("api/CRM", "GetDocDetails", "spCRM_GetDocDetails", "40001|7301");
            CrmEcho.GetList("api/CRM", "GetPermission", "spCRM_GetPermission", "86|1");
            // Markup text such as "<T/>" passes through unchanged as one value.
            CrmEcho.SaveList("api/CRM", "SetEmailTemplatesForProduct", "spCRM_SetEmailTemplatesForProduct", "301|<T/>");
        }

        [Fact]
        public void StatusAnswersTheStatusListOrTheProceduresMessage()
        {
            // The procedure branches on status: "Bad" opens an ErrorMessage row, and any other
            // status opens a "status" row of id:status. Both branches return 3.
            Stack.Proc("spCRM_SetComStatus", "IN id text, IN status text", "IF status = 'Bad' THEN OPEN rs1 FOR SELECT 'No such status' AS \"ErrorMessage\"; "
                + "ELSE OPEN rs1 FOR SELECT id || ':' || status AS \"status\"; END IF; \"RETURN_VALUE\" := 3;");
            // Both controllers expose SetComStatus and are held to the same answers.
            foreach (string controller in new[] { "CRM", "Cases" })
            {
                var answer = Stack.Json(Stack.Post("api/" + controller + "/SetComStatus", new { p1 = CrmEcho.List("7301|Open") }));
                // On success the Message is the status rows rendered as a bracketed list:
                // "[7301:Open]".
                Assert.Equal("[7301:Open]", (string)answer["Message"]);
                Assert.Equal(3, (long)answer["RetValue"]);
                // On refusal the Message is the procedure's ErrorMessage text instead.
                Assert.Equal("No such status", (string)Stack.Json(Stack.Post("api/" + controller + "/SetComStatus", new { p1 = CrmEcho.List("7301|Bad") }))["Message"]);
            }
        }

        [Fact]
        public void ActivitiesAndSchedules()
        {
            // The third expected value, admin, does not appear in the query, so the action
            // supplies it, and RoleID does not reach the procedure. The procedure name's prefix is
            // upper case.
            CrmEcho.Get("api/Cases/GetActivitiesCustomFields?UserID=1&RoleID=2&LanguageID=3&ParentCCID=86&NodeID=8601",
                "SPCRM_GetActivitiesCustomFields", "86|8601|admin|1|3");
            // The procedure name is spelled as the action calls it.
            CrmEcho.GetList("api/Cases", "GetActivities", "spCRM_GetActvities", "86|8601|1");
            // SaveActivity passes its list in the query and is sent as a GET.
            CrmEcho.Save("api/Cases/SaveActivity?param=" + Uri.EscapeDataString(CrmEcho.List("4401|Call")), "spCRM_SaveActivity", "4401|Call");
            CrmEcho.GetList("api/Cases", "GetPreferencesatCRM", "spCRM_GetPreferencesatCRM", "86|1");
            CrmEcho.GetList("api/Cases", "GetSuppliersByCRMProduct", "spCRM_GetSuppliersByCRMProduct", "301|1");
            CrmEcho.GetList("api/Cases", "GetAttendiesList", "spCRM_GetAttendiesList", "4401|1");
        }

        [Fact]
        public void SchedulesAreStampedWithTodaysDate()
        {
            // the seventh value is replaced with today's OLE automation date
            Stack.Proc("spCRM_SetActivitiesAndSchedules", string.Join(", ", Enumerable.Range(1, 7).Select(i => "IN p" + i + " text")),
                "OPEN rs1 FOR SELECT p1 || '|' || floor(p7::float)::text AS \"ErrorMessage\"; \"RETURN_VALUE\" := 9;");
            // The seventh value is posted as 0, and the procedure echoes p1 together with
            // floor(p7) of what the action actually sent.
            var answer = Stack.Json(Stack.Post("api/Cases/SetActivitiesAndSchedules", new { p1 = CrmEcho.List("4401|a|b|c|d|e|0") }));
            // The integer part of today's OLE automation date is the day number that the stamp
            // must carry.
            Assert.Equal("4401|" + Math.Floor(DateTime.Now.ToOADate()), (string)answer["Message"]);
            Assert.Equal(9, (long)answer["RetValue"]);
        }

        [Fact]
        public void TimeConversion()
        {
            // The action parses "2026-03-05 14:30" and answers DateTime.ToString(), so both sides
            // are formatted with the same current culture.
            Assert.Equal(new DateTime(2026, 3, 5, 14, 30, 0).ToString(),
                (string)Stack.Json(Stack.Get("api/Cases/convertTimetoDate?UserID=1&RoleID=2&LanguageID=3&time=2026-03-05%2014:30")));
            // slots of Duration minutes between two times; past midnight the count wraps around the day
            Assert.Equal(6, (int)Stack.Json(Stack.Get("api/Cases/TimeChange?outTime=11:00&InTime=08:00&Duration=30")));
            // From 23:00 past midnight to 01:00 is 120 minutes, and 120/30 gives 4. The case above
            // runs 08:00 to 11:00, which is 180 minutes, and 180/30 gives 6.
            Assert.Equal(4, (int)Stack.Json(Stack.Get("api/Cases/TimeChange?outTime=01:00&InTime=23:00&Duration=30")));
        }
    }
}
