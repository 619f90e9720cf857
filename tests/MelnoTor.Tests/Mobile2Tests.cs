/*
 * Exercises the mobile endpoints under api/MCommon against the running app and database from the
 * shared fixture. Each test first shapes the database through Stack.Sql, Table or Echo, then calls
 * an endpoint through Get, Json or Post, and compares the answer, or rows a procedure wrote, with
 * fixed strings. Echo replaces a stored procedure with one that joins its text parameters with '|'
 * or runs a given body, so an assertion on the joined string checks which request values reach
 * which parameter, in what order and in what format. Setup pairs CREATE ... IF NOT EXISTS with
 * DELETE of the test's own keys, so reruns and tables left by other test files do not change the
 * outcome.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>The mobile app's endpoints, part 2 (MCommonController): ESS, activities, reports and printing, online store, notifications.</summary>
    public class Mobile2Tests : IClassFixture<Stack.FreshApp>
    {
        // A procedure of n text parameters answering them joined by '|' (column Got) and returning 77. Shared names keep the shape and
        // count of the other test files (the program keeps a procedure's parameters once read): ess = EssTests' shape, else Stack.Proc's.
        // ReportTests' shape (rs = "rs1 refcursor, OUT rs2 refcursor") is Proc's with a body of one's own.
        static void Echo(string name, int n, bool ess = false, string col = "Got", string body = null, string rs = null)
        {
            // Parameter names p1..pn in order; for n = 4 this is p1, p2, p3, p4, which both the
            // default body and the parameter list use.
            var p = Enumerable.Range(1, n).Select(i => "p" + i).ToArray();
            // concat_ws skips NULL arguments but keeps empty strings, so a parameter that arrives
            // as NULL vanishes from the joined value while an empty one leaves an empty field:
            // 'a', NULL, 'c' gives "a|c", while 'a', '', 'c' gives "a||c".
            body = body ?? "OPEN rs1 FOR SELECT concat_ws('|', " + string.Join(", ", p) + ") AS \"" + col + "\"; \"RETURN_VALUE\" := 77;";
            // Only the plain shape goes through Stack.Proc; otherwise the procedure is built here
            // with OUT cursors first, then OUT RETURN_VALUE, then text parameters defaulting to
            // NULL, and it is dropped first so its parameter list may differ from an earlier
            // definition of the same name.
            if (!ess && rs == null)
                Stack.Proc(name, string.Join(", ", p.Select(x => x + " text")), body);
            else
                Stack.Sql("DROP PROCEDURE IF EXISTS \"" + name + "\"; CREATE PROCEDURE \"" + name + "\"(OUT " + (rs ?? "rs1 refcursor") + ", OUT \"RETURN_VALUE\" int, "
                    + string.Join(", ", p.Select(x => x + " text DEFAULT NULL")) + ") LANGUAGE plpgsql AS $$ BEGIN " + body + " END $$");
        }

        /// <summary>
        /// Answers the raw body text, blocking on Result; used where a test searches the text
        /// instead of parsing it.
        /// </summary>
        static string Get(string path) => Stack.Get("api/MCommon/" + path).Content.ReadAsStringAsync().Result;
        static JToken Json(string path) => Stack.Json(Stack.Get("api/MCommon/" + path));
        /// <summary>
        /// A string is percent-encoded as it is, and any other object is first serialized to JSON;
        /// new { A = "1" } becomes {"A":"1"}, then %7B%22A%22%3A%221%22%7D.
        /// </summary>
        static string Escaped(object o) => Uri.EscapeDataString(o as string ?? JsonConvert.SerializeObject(o));
        // the first row of an answered table or of a DataSet's first table ({"Table":[...]})
        static JToken Row(JToken t) => t is JArray ? t[0] : ((JObject)t).Properties().First().Value[0];
        /// <summary>
        /// Company, user, role and language query parameters appended to most requests; paths end
        /// with '&amp;' so this can be concatenated directly.
        /// </summary>
        const string U = "CompanyIndex=1&UserID=3&RoleID=2&LanguageID=1";
        /// <summary>
        /// One JSON object passed as both Leavearray and CParray; each endpoint takes the fields
        /// its procedure needs, for example GetNoOfDays echoes FromDate, ToDate, EmpID,
        /// LeaveTypeID, Session, DocID, UserID and LangID in that order, with the dates
        /// reformatted.
        /// </summary>
        static readonly string Leave = Escaped(new { CompanyID = "1", UserID = "3", RoleID = "2", LangID = "1", EmpID = "9751", LeaveTypeID = "7",
            Date = "2026-03-15", FromDate = "2026-03-02", ToDate = "2026-03-06", Session = "Full", DocID = "0", CurrDate = "2026-03-15", Flag = "2", AccountingFromMonth = "4" });

        /// <summary>
        /// Each row gives the procedure, its parameter count, whether EssTests' shape is used, the
        /// path with {L} standing for the escaped Leave object, and the expected joined parameters,
        /// which also fix the date format each endpoint sends (day/Mon/year for most,
        /// month/day/year with time for the Leave array's Date).
        /// </summary>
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
            // The procedure is rebuilt for each row; two rows share spPAY_GetEmpPayrollInfo with
            // the same shape, and the GetAllLeaveTypeLeaveDetails row shows a value (50051) and a
            // first-of-month date that the endpoint supplies, not the request.
            Echo(proc, n, ess);
            // Rows without {L} pass through Replace unchanged.
            JToken answer = Json(path.Replace("{L}", Leave) + U);
            // Row accepts both a plain array and a DataSet-shaped object, so every endpoint in the
            // table can be checked the same way.
            Assert.Equal(got, (string)Row(answer)["Got"]);
        }

        /// <summary>
        /// Covers both outbound paths: a push sent over HTTP, then mails recorded through a
        /// notification procedure.
        /// </summary>
        [Fact]
        public void PushGoesToTheServiceStandInAndMailIsQueuedInTheDatabase()
        {
            // The answer is a text prefix followed by the JSON the push endpoint returned, which
            // is why only its start is compared.
            string sent = (string)Stack.Json(Stack.Post("api/MCommon/SendNotifications", new { Serverkey = "key=M2", NotifTitle = "Leave", NotifMsg = "Approved", DataTitle = "T", DataMsg = "M", DeviceID = "emp9751" }));
            Assert.StartsWith("Notification sent successfully - MsgID : {\"message_id\":", sent);
            // The local endpoint lists every push it has received; the last entry is taken as the
            // one just sent.
            JToken push = JArray.Parse(Stack.Http.GetStringAsync("http://127.0.0.1:58091/fcm/sent").Result).Last;
            // Serverkey is forwarded unchanged as the Authorization header.
            Assert.Equal("key=M2", (string)push["Authorization"]);
            // DeviceID becomes a "/topics/" target, NotifMsg lands in notification.notifMsg and
            // DataMsg in data.dataMsg; NotifTitle and DataTitle are not checked.
            Assert.Equal("/topics/emp9751|Approved|M", push["Body"]["to"] + "|" + push["Body"]["notification"]["notifMsg"] + "|" + push["Body"]["data"]["dataMsg"]);

            // The SMTP host is read from this preferences table, so the columns are ensured before
            // the seed below.
            Table("adm_globalpreferences", "name text, value text");
            // Deleting every Smtp% row leaves SmtpHost as the only SMTP preference; m2_mail is
            // emptied so the final assertion sees just this test's two mails.
            Stack.Sql("DELETE FROM adm_globalpreferences WHERE name LIKE 'Smtp%'; INSERT INTO adm_globalpreferences(name, value) VALUES ('SmtpHost', 'smtp.m2.test');"
                + "CREATE TABLE IF NOT EXISTS m2_mail(args text); DELETE FROM m2_mail;");
            // Two cursors, matching ReportTests' shape for these procedures.
            const string rs = "rs1 refcursor, OUT rs2 refcursor";
            // The template row's TemplateID comes from p2, its name from p1 and its subject from
            // p3, so the answers show which call values the endpoint passes.
            Echo("spRPT_GetEmailSMS", 5, rs: rs, body: "OPEN rs1 FOR SELECT p2::bigint AS \"TemplateID\", 'Leave ' || p1 AS \"TemplateName\", 'boss@m2.test' AS \"To\", 'hr@m2.test' AS \"CC\", 'Kind ' || p3 AS \"Subject\", 'Body' AS \"Body\";");
            // Records ten of the seventeen parameters in one row of m2_mail and returns 41.
            Echo("spCOM_SetNotifEventTemp", 17, rs: rs, body: "INSERT INTO m2_mail(args) VALUES (concat_ws('|', p1, p2, p3, p7, p9, p10, p12, p13, p14, p15)); \"RETURN_VALUE\" := 41;");
            // the templates of a document type (call type 6) for document 12
            Assert.Equal("5|Leave 6|12", string.Join("|", Json("GetEmailSMS?DocID=12&TemplateID=5&Param1=x&" + U)[0].Values()));
            Json("Dashboard?UserName=m2&pass=x&AccMonth=4&DrpName=none&AccDate=2026-03-01&RptDate=2026-03-01&" + U); // signs in (the session's user name)
            // one template (call type 2, "1" e-mail) queued as a mail of the document; a mail of the app's own
            Assert.Equal("1", (string)Json("EmailorSmsTemplate?CostCenterID=40062&TemplateVal=5&IsEmail=true&DocID=12&" + U)["resId"]);
            // SendMail takes its fields from the query string and posts an empty body; NodeID 13
            // ends up where the template path put the document id.
            JToken mail = Stack.Json(Stack.Post("api/MCommon/SendMail?CostCenterID=40062&ToEmail=a@m2.test&CCEmail=&Subject=S&Body=B&Attachment=&Type=PDF&NodeID=13", ""));
            // The trailing '|' makes a missing msg and an empty one read the same.
            Assert.Equal("1||", mail["resId"] + "|" + mail["msg"] + "|");
            // The first row takes To, CC, subject and body from the template procedure's row; the
            // second takes them from SendMail's query, and its empty CCEmail reaches the procedure
            // as NULL, so concat_ws drops that field (nine fields instead of ten).
            Assert.Equal(new[] { "1|40062|12|smtp.m2.test|boss@m2.test|hr@m2.test|PDF|0|Kind 1|Body", "1|40062|13|smtp.m2.test|a@m2.test|PDF|0|S|B" },
                Stack.Query("SELECT args FROM m2_mail").Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
        }

        // a table the program's SQL reads, with the columns this file needs (other test files may have made it with others)
        static void Table(string name, string columns) => Stack.Sql("CREATE TABLE IF NOT EXISTS " + name + "(); "
            + string.Concat(columns.Split(',').Select(c => "ALTER TABLE " + name + " ADD COLUMN IF NOT EXISTS " + c.Trim() + "; ")));
        /// <summary>
        /// Posts an empty string when no body is given.
        /// </summary>
        static JToken Post(string path, object body = null) => Stack.Json(Stack.Post("api/MCommon/" + path, body ?? ""));
        /// <summary>
        /// Joins a row's values with '|' in column order.
        /// </summary>
        static string Vals(JToken row) => string.Join("|", row.Values());

        /// <summary>
        /// Cart, customer data, sign-in and order lookups of the online store, each endpoint
        /// checked through a replaced procedure or seeded tables.
        /// </summary>
        [Fact]
        public void OnlineStoreCartCustomerAndOrders()
        {
            // cartid is serial, so ids keep growing across runs even though the rows are deleted.
            Stack.Sql("CREATE TABLE IF NOT EXISTS m2_cart(cartid serial, contact text, typeid text, xml text); DELETE FROM m2_cart;");
            // Branches on p1: '0' adds a row, '2' deletes the contact's row with cart id p3,
            // anything else lists the contact's rows of type p4; RETURN_VALUE is the contact's
            // remaining row count, which the answers show after the message.
            Echo("spADM_SetOnlineCart", 6, body: @"IF p1 = '0' THEN INSERT INTO m2_cart(contact, typeid, xml) VALUES (p2, p4, p5); OPEN rs1 FOR SELECT 'Added' AS ""ErrorMessage"";
                ELSIF p1 = '2' THEN DELETE FROM m2_cart WHERE contact = p2 AND cartid = p3::int; OPEN rs1 FOR SELECT 'Removed' AS ""ErrorMessage"";
                ELSE OPEN rs1 FOR SELECT cartid AS ""CartID"", xml AS ""DataXml"" FROM m2_cart WHERE contact = p2 AND typeid = p4 ORDER BY cartid; END IF;
                ""RETURN_VALUE"" := (SELECT count(*) FROM m2_cart WHERE contact = p2);");
            // Reads the DataSet's "Table" and joins its DataXml values, which the procedure orders
            // by cartid.
            Func<string> cart = () => string.Join(",", ((JObject)Json("GetCart?CompanyIndex=1&ContactID=9801&TypeID=1"))["Table"].Select(r => r["DataXml"]));
            // "Added|1": the message followed by the count after the first insert.
            Assert.Equal("Added|1", Vals(Post("SavetoCart?CompanyIndex=1&ContactID=9801&CartId=0&TypeID=1&DataXml=" + Escaped("<Row Item='Pen'/>"))[0]));
            // Second add; the contact now has two rows.
            Post("SavetoCart?CompanyIndex=1&ContactID=9801&CartId=0&TypeID=1&DataXml=" + Escaped("<Row Item='Ink'/>"));
            Assert.Equal("<Row Item='Pen'/>,<Row Item='Ink'/>", cart());
            // The first id is read back because the serial does not restart after DELETE.
            int first = (int)Stack.Query("SELECT min(cartid) FROM m2_cart").Rows[0][0];
            // "Removed|1": one row left after deleting the first.
            Assert.Equal("Removed|1", Vals(Post("DeletefromCart?CompanyIndex=1&ContactID=9801&CartId=" + first)[0]));
            Assert.Equal("<Row Item='Ink'/>", cart());

            // the customer's address, contact and the customer: the app's ''-escaped attribute quotes reach the procedure as XML quotes
            Echo("spCOM_SetCRMAddress", 6, col: "ErrorMessage");
            // col "ErrorMessage" makes the echoed parameters come back as the endpoint's message.
            Echo("spCOM_SetContact", 6, col: "ErrorMessage");
            Echo("spCRM_SetCustomer", 3, col: "ErrorMessage");
            // Merges the company and user fields into the given object and sends the result as one
            // JSON string under CRMCustarray.
            Func<object, object> crm = o => { var j = JObject.FromObject(o); j.Merge(JObject.FromObject(new { CompanyID = "1", UserID = "3", RoleID = "2", LangID = "1" })); return new { CRMCustarray = j.ToString() }; };
            // The endpoint adds 83 in front and appends the return value 77; the attribute written
            // as ''City=''Pune'''' arrives as "City=''Pune'", as the expected string shows.
            Assert.Equal("83|9802|0|<Row StaticFields=\"City=''Pune'\" />|m2|1|77", Vals(Post("SaveAddress", crm(new { UserName = "m2", CustomerID = "9802", AddressID = "0", AddressXML = "<Row StaticFields=''City=''Pune'''' />" }))[0]));
            // An empty attribute written as '''' arrives as "".
            Assert.Equal("83|9802|4|<Row ExtraTextFields=\"\" />|m2|1|77", Vals(Post("SaveContact", crm(new { UserName = "m2", CustomerID = "9802", ContactID = "4", ContactsXML = "<Row ExtraTextFields='''' />" }))[0]));
            // Only the first value of the first row is compared: the echo of p1..p3 plus 77.
            Assert.Equal("0|C-M2|M2 Stores|77", Vals(Post("SaveCRMCustomerData", crm(new { UserName = "m2", CustomerID = "0", CustomerCode = "C-M2", CustomerName = "M2 Stores", AliasName = "",
                SelectedTypeId = "1", StatusID = "393", AccountID = "0", SelectedNodeID = "0", CustomFieldsQuery = "-1", CustomCostCenterFieldsQuery = "-1", ContactsXML = "-1", AddressXML = "-1", PrimaryContactQueryXML = "-1" }))[0][0]));

            // contacts, addresses, the customer's sign-in and password change read the tables
            Table("com_contacts", "contactid int, featureid int, featurepk int, addresstypeid int, firstname text, username text, password text");
            Table("com_address", "addressid int, featureid int, featurepk int, city text");
            Table("crm_customer", "customerid int, customercode text, customername text, aliasname text, statusid int");
            // The view gives the quoted mixed-case name some of the SQL uses over the lowercase
            // table, and is recreated so it reflects the table's current columns.
            Stack.Sql(@"DROP VIEW IF EXISTS ""COM_Contacts""; CREATE VIEW ""COM_Contacts"" AS SELECT * FROM com_contacts;
                DELETE FROM com_contacts WHERE featurepk = 9802; DELETE FROM com_address WHERE featurepk = 9802; DELETE FROM crm_customer WHERE customerid = 9802;
                INSERT INTO com_contacts(contactid, featureid, featurepk, addresstypeid, firstname, username, password) VALUES (4, 83, 9802, 1, 'Asha', 'asha', 'pw1');
                INSERT INTO com_address(addressid, featureid, featurepk, city) VALUES (6, 83, 9802, 'Pune');
                INSERT INTO crm_customer(customerid, customercode, customername, aliasname, statusid) VALUES (9802, 'C-M2', 'M2 Stores', 'M2', 393);");
            // The first contact of customer 9802, seeded just above with contact id 4.
            JToken contact = Json("GetContacts?CompanyIndex=1&CustomerID=9802")[0];
            Assert.Equal("Asha", (string)contact["firstname"]);
            // The password column is not part of the answer.
            Assert.Null(contact["password"]);
            Assert.Equal("Pune", (string)Json("GetAddress?CompanyIndex=1&CustomerID=9802")[0]["city"]);
            // A non-numeric CustomerID is answered with a message string, not an error.
            Assert.Equal("ErrorMessage:No Contacts", (string)Json("GetAddress?CompanyIndex=1&CustomerID=x"));
            // A matching user name and password answer the contact id, the customer's id, code,
            // name and alias, then 1.
            Assert.Equal("4|9802|C-M2|M2 Stores|M2|1", Vals(Json("LoginCustomer?CompanyIndex=1&UserName=asha&PassWord=pw1")[0]));
            // A wrong password answers a message, not an empty row.
            Assert.Equal("ErrorMessage:Invalid Credentials", (string)Json("LoginCustomer?CompanyIndex=1&UserName=asha&PassWord=bad"));
            // A wrong old password and an unknown customer are told apart by different messages.
            Assert.Equal("InCorrect Password", (string)Json("ChangePassword?CompanyIndex=1&CustomerID=9802&OldPwd=bad&NewPwd=pw2"));
            Assert.Equal("Invalid User", (string)Json("ChangePassword?CompanyIndex=1&CustomerID=9899&OldPwd=pw1&NewPwd=pw2"));

            Echo("spADM_GetOnlineData", 3);
            // GetOnlineData echoes TypeID followed by two further values.
            Assert.Equal("5|1|1", (string)Row(Json("GetOnlineData?CompanyIndex=1&TypeID=5"))["Got"]);
            Echo("spADM_GetOrderData", 6);
            // The parameters reach the procedure as Type, CustomerID, CostCenterID and DocID,
            // followed by two further values.
            Assert.Equal("2|9802|40011|70|1|1", (string)Row(Json("GetOnlineOrderInfo?CompanyIndex=1&Type=2&CustomerID=9802&CostCenterID=40011&DocID=70"))["Got"]);
        }

        /// <summary>
        /// Activity and task lists, user assignment, location lookups, and the save, delete and
        /// status procedures of activities.
        /// </summary>
        [Fact]
        public void ActivitiesTasksAndFieldLookups()
        {
            Table("crm_activities", "activityid int, nodeid int, subject text");
            Table("adm_users", "userid int, username text, isuserdeleted int, statusid int");
            Table("com_costcentercostcentermap", "parentcostcenterid int, costcenterid int, parentnodeid int, nodeid int");
            Table("com_ccccdata", "nodeid bigint, costcenterid int, ccnid2 bigint");
            Table("com_location", "nodeid int, name text, ccalpha3 text, ccalpha4 text, ccalpha5 text");
            // User 9805 is flagged deleted so the user list can be shown to leave it out; the map
            // row puts user 9804 under node 9806; the location's ccalpha4 is left NULL.
            Stack.Sql(@"DELETE FROM crm_activities WHERE nodeid = 9803; INSERT INTO crm_activities(activityid, nodeid, subject) VALUES (1, 9803, 'Visit M2');
                DELETE FROM adm_users WHERE userid IN (9804, 9805); INSERT INTO adm_users(userid, username, isuserdeleted, statusid) VALUES (9804, 'm2rep', 0, 1), (9805, 'm2gone', 1, 1);
                DELETE FROM com_costcentercostcentermap WHERE parentnodeid = 9806; INSERT INTO com_costcentercostcentermap(parentcostcenterid, costcenterid, parentnodeid, nodeid) VALUES (7, 7, 9806, 9804);
                DELETE FROM com_ccccdata WHERE nodeid = 9807; INSERT INTO com_ccccdata(nodeid, costcenterid, ccnid2) VALUES (9807, 95, 9808);
                DELETE FROM com_location WHERE nodeid = 9808; INSERT INTO com_location(nodeid, name, ccalpha3, ccalpha4, ccalpha5) VALUES (9808, 'Pune Branch', '411001', NULL, 'MG Road');");
            // Activities and tasks both read crm_activities for the node.
            Assert.Equal("Visit M2", (string)Json("LoadActivities?CompanyIndex=1&UserID=3&CostCenterID=95&NodeID=9803")[0]["subject"]);
            Assert.Equal("Visit M2", (string)Json("LoadTasks?CompanyIndex=1&UserID=3&CostCenterID=95&NodeID=9803")[0]["subject"]);
            // user 1 sees every active user, another user those mapped under them
            string all = Get("LoadAssignedUsers?CompanyIndex=1&UserID=1");
            // Searched as raw text; the deleted user must be absent.
            Assert.True(all.Contains("m2rep") && !all.Contains("m2gone"), all);
            // Single fails unless exactly one user is mapped under node 9806.
            Assert.Equal("m2rep", (string)Json("LoadAssignedUsers?CompanyIndex=1&UserID=9806").Single()["UserName"]);
            // the location (50002) of a cost-centre node's column, and the location's address
            Assert.Equal("Pune Branch", (string)Json("LoadVPTCCData?CompanyIndex=1&UserID=3&ParenctCCID=95&NodeID=9807&ColName=ccnid2&CCID=50002")[0]["Name"]);
            // Name, ccalpha5, ccalpha3 and then the NULL ccalpha4, which renders as an empty last
            // field.
            Assert.Equal("Pune Branch|MG Road|411001|", Vals(Json("LoadBranchAddress?CompanyIndex=1&UserID=3&ParenctCCID=95&NodeID=9808&ColName=x&CCID=50002")[0]));

            Echo("SPCRM_GetActivitiesCustomFields", 4);
            // The user name sent as %22m2%22, that is "m2" with quotes, is echoed without them.
            Assert.Equal("95|m2|3|1", (string)Json("ActivitiesCustomFields?CompanyIndex=1&CostCenterID=95&UserName=%22m2%22&UserID=3&LanguageID=1")[0]["Got"]);
            // Every field the save reads starts as "1"; the line below overrides the ones the
            // assertions look at.
            var a = "ActivityTypeID ScheduleID CCID STATUS PRIORITY CUSTOMERSELECTED IsReschedule AssignedUser ACTIVIYID SchID FreqType FreqInterval FreqSubdayType FreqSubdayInterval FreqRelativeInterval FreqRecurrenceFactor ContactID UserID LangId CompanyID SUBJECT LOCATION CUSTOMERID CUSTOMERTYPE REMARKS CLOSETIME STARTTIME ENDTIME EXTRAFIELDSQUERY AttachmentData FirstPostingDate RStartingTime REndDate REndingTime CompanyGUID UserName"
                .Split(' ').ToDictionary(k => k, k => "1");
            // All three dates get the same value; the expected echo shows them reformatted as
            // day/Mon/year.
            a["IsAllDayActivity"] = "false"; a["STARTDATE"] = a["ENDDATE"] = a["CLOSEDATE"] = "2026-03-10"; a["SUBJECT"] = "Visit M2"; a["CCID"] = "95"; a["UserName"] = "m2";
            // the procedure's message when it returns an id, else "Error on Save"
            Echo("spCRM_SetActivity", 39, body: "OPEN rs1 FOR SELECT concat_ws('|', p3, p5, p13, p14, p37) AS \"ErrorMessage\"; \"RETURN_VALUE\" := CASE WHEN p5 = '' THEN 0 ELSE 9803 END;");
            // The echo holds p3 (CCID 95), p5 (SUBJECT), p13 and p14 (the dates) and p37
            // (UserName), followed by the returned id 9803.
            Assert.Equal("95|Visit M2|10/Mar/2026|10/Mar/2026|m2|9803", Vals(Json("SaveActivity?Activityarray=" + Escaped(new[] { a }))[0][0]));
            a["SUBJECT"] = "";
            // An empty subject makes the procedure return 0, which turns into "Error on Save|0".
            Assert.Equal("Error on Save|0", Vals(Json("SaveActivity?Activityarray=" + Escaped(new[] { a }))[0][0]));
            Echo("spCRM_DeleteActivity", 1, col: "ErrorMessage");
            // The delete answers the echoed ActivityID as plain text.
            Assert.Equal("9803", (string)Json("DeleteActivity?DelActivityarray=" + Escaped(new { CompanyID = "1", UserID = "3", CCID = "95", ActivityID = "9803" })));
            // Four cursors; the body echoes p1..p8 as the message.
            Echo("spPRJ_SettaskStatus", 9, rs: "rs1 refcursor, OUT rs2 refcursor, OUT rs3 refcursor, OUT rs4 refcursor",
                body: "OPEN rs1 FOR SELECT concat_ws('|', p1, p2, p3, p4, p5, p6, p7, p8) AS \"ErrorMessage\"; \"RETURN_VALUE\" := 44;");
            // The fourth echoed parameter is an empty string, not NULL, since concat_ws keeps it
            // as an empty field.
            Assert.Equal("95|9803|Start||10/Mar/2026|2|3|1", (string)Json("SettaskStatus?CompanyIndex=1&CostCenterID=95&NodeID=9803&Mode=Start&ProgressXml=-1&dt=2026-03-10&UserID=3&UserName=m2&LangID=1&RoleID=2"));
        }

        /// <summary>
        /// Leave lists by status, resignation and rejoining checks, and an uploaded file stored
        /// under Attachments.
        /// </summary>
        [Fact]
        public void LeaveDetailsByStatusResignationAndRejoiningChecks()
        {
            Table("inv_docdetails", "invdocdetailsid bigint, docid bigint, voucherno text, costcenterid int, statusid int, docprefix text, docnumber text");
            Table("com_doctextdata", "invdocdetailsid bigint, dcalpha4 text, dcalpha5 text, dcalpha7 text, dcalpha15 text");
            Table("com_docccdata", "invdocdetailsid bigint, dcccnid51 bigint, dcccnid52 bigint");
            Table("com_cc50052", "nodeid bigint, name text");
            Table("com_status", "statusid int, status text");
            Table("com_cc50054", "componentid int, gradeid int, type int, payrolldate int, leaveothfeatures text");
            // Seeds two leave documents of type 40062, one pending (371) and one posted (369), a
            // resignation (40069), their dates and days, and a rejoin leave type (its features
            // contain #REJOIN#); com_cc50054 is emptied entirely so only this row counts.
            Stack.Sql(@"DELETE FROM inv_docdetails WHERE invdocdetailsid BETWEEN 9711 AND 9713; DELETE FROM com_doctextdata WHERE invdocdetailsid BETWEEN 9711 AND 9713;
                DELETE FROM com_docccdata WHERE invdocdetailsid BETWEEN 9711 AND 9713; DELETE FROM com_cc50052 WHERE nodeid = 9752; DELETE FROM com_cc50054;
                DELETE FROM com_status WHERE statusid IN (369, 371); INSERT INTO com_status(statusid, status) VALUES (369, 'Posted'), (371, 'Pending'); INSERT INTO com_cc50052(nodeid, name) VALUES (9752, 'Annual M2');
                INSERT INTO inv_docdetails(invdocdetailsid, docid, voucherno, costcenterid, statusid, docprefix, docnumber)
                    VALUES (9711, 9711, 'LV-1', 40062, 371, NULL, '1'), (9712, 9712, 'LV-2', 40062, 369, 'LV-', '2'), (9713, 9713, 'RS-1', 40069, 369, NULL, '1');
                INSERT INTO com_doctextdata(invdocdetailsid, dcalpha4, dcalpha5, dcalpha7) VALUES (9711, '02-Mar-2026', '03-Mar-2026', '2'), (9712, '09-Mar-2026', '11-Mar-2026', '3');
                INSERT INTO com_docccdata(invdocdetailsid, dcccnid51, dcccnid52) VALUES (9711, 9751, 9752), (9712, 9751, 9752), (9713, 9751, NULL);
                INSERT INTO com_cc50054(componentid, gradeid, type, payrolldate, leaveothfeatures) VALUES (9752, 1, 4, 46100, 'x#REJOIN#');");
            // The status goes JSON-quoted; each row becomes voucher/status/days.
            Func<string, string> leaves = status => string.Join(",", Json("EmployeeLeaveDetails?EmpID=9751&strStatus=" + Escaped("\"" + status + "\"") + "&" + U).Select(r => r["VOUCHERNO"] + "/" + r["STATUS"] + "/" + r["DAYS"]));
            Assert.Equal("LV-1/Pending/2", leaves("Pending"));
            Assert.Equal("LV-2/Posted/3", leaves("Posted"));
            // "All" answers both documents, the posted LV-2 first.
            Assert.Equal("LV-2/Posted/3,LV-1/Pending/2", leaves("All"));
            // An unquoted status with no matching rows answers a message instead of an empty list.
            Assert.Equal("ErrorMessage:No Data Exists.", (string)Json("EmployeeLeaveDetails?EmpID=9751&strStatus=Rejected&" + U));
            // another resignation document of the employee
            Assert.Equal("Employee Resignation document already exists, Check Document @ RS-1", (string)Json("ResgExistDetails?EmpID=9751&DocID=0&" + U)[0]["Msg"]);
            // Passing the resignation's own DocID excludes it, leaving no rows.
            Assert.Empty(Json("ResgExistDetails?EmpID=9751&DocID=9713&" + U));
            // a posted leave of a rejoin leave type without its rejoining date
            Assert.Equal("Please enter Rejoining date of this Employee to the Leave Type : Annual M2", (string)Json("CheckingRejoiningDates?EmpID=9751&" + U)[0]["Msg"]);
            // An employee with no such leave answers a row whose Msg is empty.
            Assert.Equal("", (string)Json("CheckingRejoiningDates?EmpID=9799&" + U)[0]["Msg"]);

            // an uploaded PDF lands in the Attachments folder under a new name
            string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Stack.Web, "Attachments")).FullName;
            // Json.NET serializes the byte array as base64; the endpoint decodes it and writes the
            // file.
            JToken up = Post("UploadImage", new { Img = new { CompanyIndex = 1, UID = 3, UN = "m2", IE = "pdf", gid = System.Text.Encoding.ASCII.GetBytes("%PDF-m2") } });
            Assert.True((bool)up["IsSuccess"], up.ToString());
            // Msg holds the generated file name relative to the Attachments folder.
            string file = System.IO.Path.Combine(folder, (string)up["Msg"]);
            Assert.Equal("%PDF-m2", System.IO.File.ReadAllText(file));
            // Removed so reruns start without it.
            System.IO.File.Delete(file);
        }

        /// <summary>
        /// Print layouts, PDF creation through two endpoints, and which paths DeletePrintedFile
        /// will remove.
        /// </summary>
        [Fact]
        public void PrintLayoutsDocumentPdfsAndTheirDeletion()
        {
            const string rs = "rs1 refcursor, OUT rs2 refcursor";
            // One default layout named after p1; the endpoint adds DocID 89 as the row's last
            // value.
            Echo("spRPT_GetPrintLayouts", 5, rs: rs, body: "OPEN rs1 FOR SELECT 'Layout ' || p1 AS \"Name\", 5::bigint AS \"DocPrintLayoutID\", 1 AS \"IsDefault\";");
            Assert.Equal("Layout 40978|5|1|89", Vals(Json("PrintConfirmationDocument?CostCenterID=40978&DocID=89&" + U)[0]));
            // Answers no row when p2 is '404', which makes layout 404 "not found".
            Echo("spRPT_GetPrintLayout", 5, rs: rs, body: "OPEN rs1 FOR SELECT 'Tax Invoice' AS \"Name\", p2::bigint AS \"DocPrintLayoutID\" WHERE p2 <> '404';");
            // Columns are added one by one so an existing acc_docdetails of another shape still
            // takes the seed row; docdate is numeric.
            Stack.Sql(@"CREATE TABLE IF NOT EXISTS acc_docdetails(voucherno text);
                ALTER TABLE acc_docdetails ADD COLUMN IF NOT EXISTS costcenterid bigint, ADD COLUMN IF NOT EXISTS docid bigint, ADD COLUMN IF NOT EXISTS docseqno int,
                    ADD COLUMN IF NOT EXISTS docdate float, ADD COLUMN IF NOT EXISTS debitaccount bigint, ADD COLUMN IF NOT EXISTS creditaccount bigint, ADD COLUMN IF NOT EXISTS amount float;
                CREATE TABLE IF NOT EXISTS acc_accounts(accountid bigint); ALTER TABLE acc_accounts ADD COLUMN IF NOT EXISTS accountname text;
                DELETE FROM acc_docdetails WHERE costcenterid = 40978; INSERT INTO acc_docdetails(costcenterid, docid, docseqno, voucherno, docdate, amount) VALUES (40978, 89, 1, 'JV-89', 46367, 250.75);");
            // Ends with PrintLayoutID= so each call appends the layout id.
            string q = "?UserName=m2&CostCenterID=40978&DOCID=89&ExportType=PDF&Type=-1&IsInventoryVoucher=false&" + U + "&PrintLayoutID=";
            // The layout procedure's empty answer becomes a message before any file is made.
            Assert.Equal("ErrorMessage:Layout Not Found", (string)Json("DownloadFile" + q + "404"));
            foreach (string action in new[] { "DownloadFile", "DownloadPDFFile" })
            {
                // the PDF's path from the web root, served there, which DeletePrintedFile removes (a path out of the Attachments folder stays)
                string file = (string)Json(action + q + "5");
                // The answer is a path relative to the web root.
                Assert.StartsWith("Attachments/", file);
                // The served PDF contains the voucher number of the seeded row.
                Assert.Contains("(Voucher No : JV-89)", Stack.Get(file, null).Content.ReadAsStringAsync().Result);
                // "1" means the file was deleted.
                Assert.Equal("1", (string)Json("DeletePrintedFile?filename=" + Escaped(file)));
                // Checks the file is really gone, not just reported gone.
                Assert.False(System.IO.File.Exists(System.IO.Path.Combine(Stack.Web, file)));
            }
            Assert.Equal("Attachments/", (string)Json("DownloadFile" + q.Replace("DOCID=89", "DOCID=404") + "5"));   // no such voucher: no file, no error
            // One name escapes the web root and one sits directly in it; neither is under
            // Attachments.
            foreach (string keep in new[] { "../m2keep.txt", "m2keep.txt" })
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(Stack.Web, keep), "x");
                // "0" means nothing was deleted.
                Assert.Equal("0", (string)Json("DeletePrintedFile?filename=" + Escaped(keep)));
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Stack.Web, keep)));
                // The test removes its own file.
                System.IO.File.Delete(System.IO.Path.Combine(Stack.Web, keep));
            }
            // the app's print settings: PDF printing on (PDFPrintPath), no dot-matrix document types here
            Assert.Equal("1", (string)Json("PDFPrintPath?CompanyIndex=1&CostCenterID=40978")["PDFPrintPath"]);
            // No dot-matrix document types are set up, so a message is answered.
            Assert.Equal("No Record Found", (string)Json("DotMatrixPrint?CompanyIndex=1&CostCenterID=40978"));
        }

        /// <summary>
        /// Report grids, cost-centre filters, report PDFs, stored report data and a dashboard, all
        /// from replaced report procedures.
        /// </summary>
        [Fact]
        public void ReportsAnswerTheReportProceduresRowsFiltersAndPdf()
        {
            const string rs = "rs1 refcursor, OUT rs2 refcursor";
            // The report name carries p2 (the report id 9201), and the definition holds one tree
            // filter naming the cost centre Location with id 50002.
            Echo("spRPT_GetReport", 5, rs: rs, body: "OPEN rs1 FOR SELECT 'Leave Register ' || p2 AS \"ReportName\", '' AS \"DefaultPreferences\","
                + " '<XML><Filters><PreDataFetch><TreeFilter><FilterDef><CCName>Location</CCName><CCID>50002</CCID></FilterDef></TreeFilter></PreDataFetch></Filters></XML>' AS \"ReportDefnXML\";");
            // Two rows with float Days, so number formatting shows in the answers.
            Echo("spRPT_GetReportData", 6, rs: rs, body: "OPEN rs1 FOR SELECT * FROM (VALUES ('Asha', 2.5::float), ('Ravi', 1::float)) t(\"Employee\", \"Days\");");
            // One query string shared by every report call below.
            string r = "ReportID=9201&UserName=m2&pass=x&AccMonth=4&FilterXML=-1&" + U;
            JToken data = Json("ReportData?" + r);
            // The first element lists the columns by HeaderText.
            Assert.Equal("Employee,Days", string.Join(",", data[0].Select(c => c["HeaderText"])));
            // Floats come back with two decimals: 2.5 becomes 2.50 and 1 becomes 1.00.
            Assert.Equal("Asha|2.50,Ravi|1.00", string.Join(",", data[1].Select(Vals)));
            // the mobile grids: each cell "text~1~colour", numbers right-aligned
            foreach (string action in new[] { "GetReportData", "GetPayrollReportData", "GetRptData" })
            {
                // All three actions answer the same grid shape for the same procedures.
                data = Json(action + "?" + r);
                // Text columns align left and number columns right.
                Assert.Equal("left|right", data[0][0]["DAL"] + "|" + data[0][1]["DAL"]);
                // Each cell reads value~1~colour, the number keeping its two decimals.
                Assert.Equal("Asha~1~#000000|2.50~1~#000000", Vals(data[1][0]));
            }
            // Each tree filter's CCName maps to its CCID.
            Assert.Equal("{\"Location\":\"50002\"}", Json("GetReportCostCenterFilters?" + r).ToString(Formatting.None));
            // The answer is a path under the web root to the written PDF.
            string pdf = (string)Json("ViewReport?" + r);
            // The file holds the report name the procedure built from p2.
            Assert.Contains("Leave Register 9201", System.IO.File.ReadAllText(System.IO.Path.Combine(Stack.Web, pdf)));

            Table("adm_dalranoureports", "reportid int, defaultpreferences text, custompreferences text, reportdefnxml text, reportname text, query text");
            // custompreferences is NULL, so it renders as the empty middle field.
            Stack.Sql(@"DELETE FROM adm_dalranoureports WHERE reportid = 9201; INSERT INTO adm_dalranoureports(reportid, defaultpreferences, custompreferences, reportdefnxml) VALUES (9201, '<XML/>', NULL, '<XML>Leave</XML>');");
            Assert.Equal("<XML/>||<XML>Leave</XML>", Vals(Json("GetReportIDData?ReportID=9201&" + U)[0]));

            // a dashboard (ribbon screen -> feature action) of a report (type 1) and a chart (type 2) of the same report
            Table("adm_ribbonview", "screenname text, featureactionid int");
            // The ribbon screen named in DrpName maps to feature action 9203.
            Stack.Sql(@"DELETE FROM adm_ribbonview WHERE screenname = 'M2 Board'; INSERT INTO adm_ribbonview(screenname, featureactionid) VALUES ('M2 Board', 9203);");
            // Answers rows only when p1 is '9203', so the screen's feature action must reach the
            // procedure.
            Echo("spRPT_GetDashBoard", 4, rs: rs, body: "OPEN rs1 FOR SELECT * FROM (VALUES (1, 9201, 'Leaves'), (2, 9201, 'Leave chart')) t(\"TypeID\", \"ReportID\", \"ReportName\") WHERE p1 = '9203';");
            // The dashboard call reuses the sign-in parameters with the screen name as DrpName.
            data = Json("Dashboard?UserName=m2&pass=x&AccMonth=4&DrpName=M2%20Board&AccDate=2026-03-01&RptDate=2026-03-01&" + U);
            // The report entry (TypeID 1) answers the report's display name and its first data
            // row.
            Assert.Equal("Leave Register 9201|Asha|2.50", data[0][0]["DisplayName"] + "|" + Vals(data[1][0]));
            // The chart entry (TypeID 2) answers its name and chart type, points as label|value
            // with the raw floats (2.5, not 2.50), then the series name with its colour.
            Assert.Equal("Leave chart|Column;Asha|2.5;Ravi|1;Days~#0077B9", string.Join(";", data[2].Select(Vals)));
        }

        /// <summary>
        /// A report request in XML is served only with the right key and the owner's password,
        /// whether it is sent as a GET or as a POST.
        /// </summary>
        [Fact]
        public void ExternalReportRequestNeedsTheKeyAndTheOwnersPassword()
        {
            // the owner (main database): the program may have read this procedure's parameters before it existed, hence the defaults
            Stack.Sql("DROP PROCEDURE IF EXISTS \"spADM_GetClientUserDetails\"; CREATE PROCEDURE \"spADM_GetClientUserDetails\"(OUT rs1 refcursor, OUT rs2 refcursor, OUT \"RETURN_VALUE\" int,"
                + " uname text DEFAULT NULL, lang text DEFAULT NULL, ver text DEFAULT NULL) LANGUAGE plpgsql AS $$ BEGIN OPEN rs1 FOR SELECT 'm2rpt' AS \"UserName\", 'pw-m2' AS \"Password\", 'Active' AS \"Status\""
                + " WHERE coalesce(uname, 'm2rpt') = 'm2rpt'; END $$", "PACT2C");
            // The same column set as ReportTests' table, so the shared table suits both.
            Table("adm_dalranoureports", "reportid int, defaultpreferences text, custompreferences text, reportdefnxml text, reportname text, query text");
            // The stored query is what the request runs; its columns become the row's child
            // elements.
            Stack.Sql(@"DELETE FROM adm_dalranoureports WHERE reportid = 9202;
                INSERT INTO adm_dalranoureports(reportid, reportname, custompreferences, reportdefnxml, query) VALUES (9202, 'Leaves', '', '', 'SELECT ''Asha'' AS ""Employee"", 2.5 AS ""Days""');");
            // Builds the XML request with a given key and password.
            Func<string, string, string> req = (key, pw) => "<GetReport><Owner>m2rpt</Owner><Password>" + pw + "</Password><ReportID>9202</ReportID><ReportName>Leaves</ReportName><Key>" + key + "</Key></GetReport>";
            // The key comes from this test project's configuration.
            string k = System.Configuration.ConfigurationManager.AppSettings["Secretkey"];
            // The same three checks run over the GET parameter rRequest and the POST field
            // RptRequest.
            foreach (Func<string, JToken> send in new Func<string, JToken>[] { x => Json("GetReportData?rRequest=" + Escaped(x)), x => Post("GetReport", new { RptRequest = x }) })
            {
                // Rows are wrapped in an element named after the report name, each column as a
                // child element.
                Assert.Equal("<ReportData><Leaves><Row><Employee>Asha</Employee><Days>2.5</Days></Row></Leaves></ReportData>", (string)send(req(k, "pw-m2"))[0]["msg"]);
                // A right key with a wrong password answers the credentials message.
                Assert.Equal("<GetReport>Invalid Credentials</GetReport>", (string)send(req(k, "bad"))[0]["msg"]);
                // A wrong key answers the authentication message even with the right password.
                Assert.Equal("<GetReport>Please check the Authentication key</GetReport>", (string)send(req("x", "pw-m2"))[0]["msg"]);
            }
        }

        /// <summary>
        /// Vacation-day details are taken from the second result set.
        /// </summary>
        [Fact]
        public void VacationDaysDetailsAnswerTheSecondResultSet()
        {
            // rs1 holds an unrelated row; rs2 carries the echo and is empty when p3 is '9799'.
            Echo("spPAY_GetVacationDays", 3, rs: "rs1 refcursor, OUT rs2 refcursor",
                body: "OPEN rs1 FOR SELECT 5 AS \"Days\"; OPEN rs2 FOR SELECT concat_ws('|', p1, p2, p3) AS \"Got\" WHERE p3 <> '9799';");
            string q = "&DocID=0&OPVacDays=2&FromDate=2026-03-02&ToDate=2026-03-06&" + U;
            // The dates arrive reformatted, followed by the employee id.
            Assert.Equal("02/Mar/2026|06/Mar/2026|9751", (string)Json("GetVacationDaysDetails?EmpID=9751" + q)[0]["Got"]);
            // An empty second result set is answered with a message.
            Assert.Equal("No Vacation Days Available", (string)Json("GetVacationDaysDetails?EmpID=9799" + q));
        }

        // A check-out of the field-service (attendance, 40089) document the employee checked in to that day: the document's lines with
        // their dimensions, the open one with its check-out and total time, saved again through spDOC_SetTempInvDoc (a check-in adds a line).
        [Fact]
        public void FieldServiceCheckOutClosesTheOpenLineAndCheckInAddsOne()
        {
            // Adds guid and docprefix columns to any inv_docdetails made by other tests.
            Table("inv_docdetails", "invdocdetailsid bigint, docid bigint, voucherno text, costcenterid int, docprefix text, docnumber text, guid text");
            Table("com_docccdata", "invdocdetailsid bigint, dcccnid51 bigint, dcccnid2 bigint");
            Table("adm_costcenterdef", "costcenterid int, costcentercolid int, iscolumninuse int, syscolumnname text, sectionid int");
            // T-SQL's LEN, ISDATE and CONVERT(datetime, x) as the database has them (a column datetime stands for the type)
            Table("com_doctextdata", "invdocdetailsid bigint, datetime text, " + string.Join(", ", Enumerable.Range(1, 34).Select(k => "dcalpha" + k + " text")));
            // len and isdate emulate the T-SQL functions (isdate accepts only day/Mon/year);
            // convert ignores its first argument and reformats its second.
            Stack.Sql(@"CREATE OR REPLACE FUNCTION len(text) RETURNS int LANGUAGE sql AS 'SELECT length($1)';
                CREATE OR REPLACE FUNCTION isdate(text) RETURNS int LANGUAGE sql AS 'SELECT CASE WHEN $1 ~ ''^\d\d/[A-Za-z]{3}/\d{4}$'' THEN 1 ELSE 0 END';
                CREATE OR REPLACE FUNCTION convert(text, text) RETURNS text LANGUAGE sql AS 'SELECT to_char(to_date($2, ''DD/Mon/YYYY''), ''DD/Mon/YYYY'')';
                DELETE FROM inv_docdetails WHERE invdocdetailsid = 9721; DELETE FROM com_docccdata WHERE invdocdetailsid = 9721; DELETE FROM com_doctextdata WHERE invdocdetailsid = 9721;
                INSERT INTO inv_docdetails(invdocdetailsid, docid, voucherno, costcenterid, docprefix, docnumber, guid) VALUES (9721, 9721, 'FS-5', 40089, 'FS-', '5', 'g-fs');
                INSERT INTO com_docccdata(invdocdetailsid, dcccnid51, dcccnid2) VALUES (9721, 9751, 40);
                DELETE FROM adm_costcenterdef WHERE costcenterid = 40089; INSERT INTO adm_costcenterdef(costcenterid, costcentercolid, iscolumninuse, syscolumnname, sectionid) VALUES (40089, 9725, 1, 'dcccnid2', 3);
                INSERT INTO com_doctextdata(invdocdetailsid, dcalpha1, dcalpha2, dcalpha9, dcalpha12) VALUES (9721, '13/Mar/2026', '09:00', 'dev-in', 'Pune');
                CREATE TABLE IF NOT EXISTS m2_fs(id serial, args text); DELETE FROM m2_fs;");
            // Records p1..p5, p8 and p12 in m2_fs; returns 0 when p8 contains 'Nowhere', else
            // 9721.
            Echo("spDOC_SetTempInvDoc", 25, body: "INSERT INTO m2_fs(args) VALUES (concat_ws('|', p1, p2, p3, p4, p5, p8, p12)); OPEN rs1 FOR SELECT 'Saved ' || p3 || p4 AS \"ErrorMessage\"; \"RETURN_VALUE\" := CASE WHEN p8 LIKE '%Nowhere%' THEN 0 ELSE 9721 END;");
            // Blank fields the line item carries.
            var line = Enumerable.Range(16, 10).Concat(new[] { 30, 31, 34 }).ToDictionary(k => "dcAlpha" + k, k => "");
            // dcAlpha3 and dcAlpha4 are the check-out date and time; dcAlpha22 is the line's own
            // value.
            line["ProductID_Key"] = "9730"; line["DebitAccount_Key"] = "3"; line["LineNarration"] = "Visit"; line["dcAlpha3"] = "13/Mar/2026"; line["dcAlpha4"] = "17:30"; line["dcAlpha22"] = "Mumbai";
            // DeviceUnID is the device this request comes from.
            var user = new { CompanyID = "1", UserID = "3", UserName = "m2", RoleID = "2", LocatiomID = "0", DivisionID = "0", LangID = "1", Password = "x", AccountingDate = "2026-03-01",
                AccountingFromMonth = "4", AccountingToMonth = "3", CompanyName = "M2", CompanyGUID = "g", CCID = "40089", DeviceUnID = "dev-out" };
            // Builds the request with the check type, employee and edited document id; the rest is
            // shared by every call.
            Func<string, int, int, JToken> save = (chk, emp, docId) => Post("SaveFieldService", new { Userarray = JsonConvert.SerializeObject(user), StaticfieldsJson = "{\"DocDate\":\"13/Mar/2026\"}", HeaderfieldsJson = "{}",
                lineitems = JsonConvert.SerializeObject(new[] { line }), Footeritems = "NoData", DDocID = docId, DVoucherNo = "-1", ccguid = "", guid = "", ChkType = chk, EmpCode = emp, dtCheckInDate = "2026-03-13" });
            // The message is built from the prefix and number the procedure received; the endpoint
            // then answers 1.
            Assert.Equal("Saved FS-5|1", Vals(save("Out", 9751, 0)[0][0]));
            string args = (string)Stack.Query("SELECT args FROM m2_fs").Rows[0][0];
            // p1 is the document type, p2 the id of the checked-in document found for the employee
            // and day, then prefix, number and date, then the transactions XML, whose line keeps
            // its existing DocDetailsID.
            Assert.StartsWith("40089|9721|FS-|5|13/Mar/2026|\u0011<Row><AccountsXML></AccountsXML><Transactions DocSeqNo=\"1\" DocDetailsID=\"9721\"", args);
            Assert.Contains("ProductID=\"9730\"", args);
            // The total time is derived: 17:30 minus 09:00 is 8 hours 30 minutes, written as
            // 08.30.
            Assert.Contains("dcAlpha1='13/Mar/2026', dcAlpha2='09:00', dcAlpha3='13/Mar/2026', dcAlpha4='17:30', dcAlpha5='08.30', ", args);
            // The check-in device stays in dcAlpha9.
            Assert.Contains("dcAlpha9='dev-in', ", args);
            // The check-out device goes to dcAlpha19.
            Assert.Contains("dcAlpha19='dev-out', ", args);
            Assert.Contains("dcAlpha22='Mumbai', ", args);
            // The dimension comes from the document's stored dcccnid2 (40), picked through the
            // column defined for type 40089.
            Assert.Contains("<CostCenters Query=\"dcccnid2=40, \" >", args);
            // p12 lists the detail ids being saved.
            Assert.EndsWith("|<XML DetailIds=\"9721\" ></XML>", args);
            // a check-in adds a line of its own, with the dimension the app gives it
            foreach (int k in new[] { 1, 2, 6, 7, 8, 10, 11, 12, 13, 14, 15, 28, 29, 33 }) line["dcAlpha" + k] = "";
            // The app gives the new line dimension 41.
            line["dcAlpha2"] = "18:00"; line["dcccnid2_Key"] = "41";
            save("In", 9751, 0);
            // Takes the most recent call's parameters.
            args = (string)Stack.Query("SELECT args FROM m2_fs ORDER BY id DESC LIMIT 1").Rows[0][0];
            // A new line: sequence 2, detail id 0.
            Assert.Contains("<Transactions DocSeqNo=\"2\" DocDetailsID=\"0\"", args);
            Assert.Contains("dcAlpha2='18:00', ", args);
            // On check-in this request's device goes to dcAlpha9.
            Assert.Contains("dcAlpha9='dev-out', ", args);
            Assert.Contains("<CostCenters Query=\"dcccnid2=41, \" >", args);
            // an edit of a day with no open line, or one the procedure refuses, saves nothing and answers no success
            Assert.Equal("|-1", Vals(save("Out", 9752, 9721)[0][0]));
            // Still two calls; count(*) comes back as a long.
            Assert.Equal(2L, Stack.Query("SELECT count(*) FROM m2_fs").Rows[0][0]);
            line["dcAlpha22"] = "Nowhere";
            // The procedure returns 0 for 'Nowhere', answered as "Error on Save|-1".
            Assert.Equal("Error on Save|-1", Vals(save("Out", 9751, 0)[0][0]));
        }
    }
}
