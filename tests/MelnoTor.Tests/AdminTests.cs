/*
 * Exercises the admin endpoints of the running program over HTTP by swapping each stored procedure
 * the endpoint calls for a PostgreSQL stub that echoes its parameters. Proc creates the stub with
 * four refcursor results and a RETURN_VALUE, and Echo uses Proc to select the parameters joined
 * with '|'. Table pairs each route with its stub and the expected echo, and Answer reduces every
 * answer shape to one comparable string. Proc drops and recreates a stub by name, so tests that
 * share a procedure name each rebuild it just before calling.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>AdminController's administration jobs through the running program.</summary>
    public class AdminTests : IClassFixture<Stack.FreshApp>
    {
        /// <summary>A procedure of n text parameters answering them joined by '|' (null as '-') in column col, return value 7.</summary>
        internal static void Echo(string name, int n, string col = "Args")
        {
            // array_to_string writes a null parameter as '-' but keeps an empty string empty, so
            // with n=3 and p2 null the row reads "a|-|c". The quoted alias keeps the column name's
            // case.
            Proc(name, n, "OPEN rs1 FOR SELECT array_to_string(ARRAY[" + string.Join(",", Enumerable.Range(1, n).Select(i => "p" + i)) + "]::text[],'|','-') AS \"" + col + "\"; \"RETURN_VALUE\" := 7;");
        }

        /// <summary>A procedure of n text parameters p1..pn that default to NULL (a value the caller leaves null is not sent, as with SQL Server).</summary>
        internal static void Proc(string name, int n, string body, string catalog = "PACT2C1", string ins = null)
        {
            // Dropping first lets a later call change the parameter list as well as the body. The
            // name is quoted so its case survives, and catalog chooses the database.
            Stack.Sql("DROP PROCEDURE IF EXISTS \"" + name + "\"; CREATE PROCEDURE \"" + name + "\"(OUT rs1 refcursor, OUT rs2 refcursor, OUT rs3 refcursor, OUT rs4 refcursor, OUT \"RETURN_VALUE\" int"
                + (ins ?? string.Concat(Enumerable.Range(1, n).Select(i => ", p" + i + " text DEFAULT NULL"))) + ") LANGUAGE plpgsql AS $$ BEGIN " + body + " END $$", catalog);
        }

        /// <summary>The first row's Args/ErrorMessage of a DataSetJson, a table or a DataSet answer; Message#RetValue of a ResponseJson.</summary>
        internal static string Answer(HttpResponseMessage r)
        {
            // A message answer becomes "Message#RetValue", so an empty message with RetValue 1
            // reads "#1".
            JToken j = Stack.Json(r);
            JObject o = j as JObject;
            if (o != null && o["Message"] != null) return o["Message"] + "#" + o["RetValue"];
            // A DataSet answer uses its first table, a single-table answer its Table, and a bare
            // array stays as it is.
            if (o != null) j = o["Tables"] != null ? o["Tables"][0] : o["Table"];
            // Args wins over ErrorMessage. If the first row has neither, the cast yields null.
            return (string)(j[0]["Args"] ?? j[0]["ErrorMessage"]);
        }

        // The parameter names SignInTests gives spADM_GetClientUserDetails (the program keeps a procedure's parameter names once read).
        const string UserParams = ", uname text DEFAULT NULL, lang text DEFAULT NULL, ver text DEFAULT NULL";

        /// <summary>
        /// Inside this class Echo names the method above, so the helper class must be reached by
        /// its qualified name.
        /// </summary>
        internal static string EscapedList(params object[] values) => Tests.Echo.EscapedList(values);

        /// <summary>Rows of (path, procedure, parameter count, answer): the procedure echoes what the action sent (a message answer ends "#7").</summary>
        internal static void Table(object[][] rows)
        {
            foreach (object[] row in rows)
            {
                // Expected answers ending in "#7" come back as a message, so their stub writes
                // ErrorMessage, and RETURN_VALUE 7 supplies the suffix.
                Echo((string)row[1], (int)row[2], row[3].ToString().EndsWith("#7") ? "ErrorMessage" : "Args");
                // Rows give paths without the "api/" prefix.
                Assert.Equal(row[3].ToString(), Answer(Stack.Get("api/" + row[0])));
            }
        }

        [Fact]
        public void PasswordsEncryptDecryptCheckAndReset()
        {
            // EncryptString and DecryptString read their input from a "credentials" header rather
            // than the query.
            var enc = Stack.Json(SendHeader("api/Admin/EncryptString", "credentials", "pw1"));
            // The expected value is the key-encrypted text wrapped in a fixed three-character
            // prefix and suffix.
            Assert.Equal("Yk6" + PACT.COMMON.Util.EncryptString("pw1", "ENCRYPTION_KEY_PLACEHOLDER") + "1Is", (string)enc["EncryptedString"]);
            var dec = Stack.Json(SendHeader("api/Admin/DecryptString", "credentials", "Yk6" + PACT.COMMON.Util.EncryptString("pw2", "") + "1Is"));
            Assert.Equal("pw2", (string)dec["DecryptString"]);

            // The stored password is encrypted with the user name as key, as CheckOldPassword
            // expects.
            string stored = PACT.COMMON.Util.EncryptString("old", "ann");
            // The WHERE clause returns no row for 'nobody', which gives the unknown-user case.
            Proc("spADM_GetClientUserDetails", 0,
                "OPEN rs1 FOR SELECT uname AS \"UserName\", '" + stored + "' AS \"Password\" WHERE uname <> 'nobody'; \"RETURN_VALUE\" := 1;", ins: UserParams);
            // The second element of al is the old password that is compared.
            var body = new { CompanyIndex = 1, UserName = "ann", LangID = 1, al = "[\"v9\",\"old\"]" };
            Assert.Equal("#1", Answer(Stack.Post("api/Admin/CheckOldPassword", body)));
            // A wrong password and a missing user both give "Invalid Password" with RetValue 0.
            Assert.Equal("Invalid Password#0", Answer(Stack.Post("api/Admin/CheckOldPassword", new { CompanyIndex = 1, UserName = "ann", LangID = 1, al = "[\"v9\",\"bad\"]" })));
            Assert.Equal("Invalid Password#0", Answer(Stack.Post("api/Admin/CheckOldPassword", new { CompanyIndex = 1, UserName = "nobody", LangID = 1, al = "[\"v9\",\"old\"]" })));

            Echo("spADM_ResetPassword", 3);
            string args = Answer(Stack.Post("api/Admin/ResetPassword", new { CompanyIndex = 1, al = "[5,\"ann\",\"new1\"]" }));
            // ResetPassword sends the new password encrypted with the user name as key, so the
            // third echoed field decrypts back to "new1".
            Assert.Equal("new1", PACT.COMMON.Util.DecryptString(args.Split('|')[2], "ann"));
            Assert.StartsWith("5|ann|", args);
        }

        /// <summary>
        /// Adds the bearer token from Stack.Token plus one extra header, then blocks on the send.
        /// </summary>
        private static HttpResponseMessage SendHeader(string path, string header, string value)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Stack.Token());
            request.Headers.Add(header, value);
            return Stack.Http.SendAsync(request).Result;
        }
        [Fact]
        public void PreferencesAreTheRibbonViewsSecondTable()
        {
            // rs1 holds only FeatureID, so getting "4|2|1" shows the preferences come from rs2.
            // Only p1..p3 of the six parameters are echoed.
            Proc("spADM_GetRibbonView", 6,
                "OPEN rs1 FOR SELECT 1 AS \"FeatureID\"; OPEN rs2 FOR SELECT p1 || '|' || p2 || '|' || p3 AS \"Args\"; \"RETURN_VALUE\" := 1;");
            Assert.Equal("4|2|1", Answer(Stack.Get("api/Admin/GetPreferences?UserID=4&RoleID=2&LanguageID=1")));
        }

        [Fact]
        public void DivisionsLocationsAndDimensionData()
        {
            // The echoes show the order the program passes parameters in, which can differ from
            // the query order. For example, CostCenterID leads and GetDimDivision reuses
            // spADM_GetDivisions.
            Table(new[] {
                new object[] { "Admin/GetDivisions?LocationID=3&UserID=4&RoleID=2&LanguageID=1", "spADM_GetDivisions", 4, "3|4|2|1" },
                new object[] { "Admin/GetDimDivision?LocationID=8&UserID=4&RoleID=2&LanguageID=1", "spADM_GetDivisions", 4, "8|4|2|1" },
                new object[] { "Admin/GetDimensionTabGridData?CostCenterID=50002&GridCCID=50001&UserID=4&LangID=1", "spADM_GetDimensionTabGridData", 4, "50002|50001|4|1" },
                new object[] { "Admin/getLocationRoles?DimID=6&LanguageID=1", "spADM_GetLocationRoles", 2, "6|1" },
                new object[] { "Admin/GetDimensionMappingByFilter?param=" + EscapedList(50002, "x"), "spADM_GetDimensionMappingByFilter", 2, "50002|x" },
                new object[] { "Admin/GetDashBoardRoles?param=" + EscapedList(3, 1), "spADM_GetDashBoardRoles", 2, "3|1" },
            });
            // GetDimLocations reads the fourth cursor, so the first three hold dummy rows.
            // StartsWith leaves the language part unchecked.
            Proc("spADM_GetClientUserDetails", 0, "OPEN rs1 FOR SELECT 1 AS a; OPEN rs2 FOR SELECT 2 AS a; "
                + "OPEN rs3 FOR SELECT 3 AS a; OPEN rs4 FOR SELECT uname || '|' || lang AS \"Args\"; \"RETURN_VALUE\" := 1;", ins: UserParams);
            Assert.StartsWith("ann|", Answer(Stack.Get("api/Admin/GetDimLocations?UserName=ann")));
        }

        [Fact]
        public void FavouritesListViewsTableDataAndConfig()
        {
            Table(new[] {
                new object[] { "Admin/GetFavorite?objParams=" + EscapedList(4, 1), "spADM_GetFavorites", 2, "4|1" },
                new object[] { "Admin/GetAllListViewsDef?UserID=4&RoleID=2&LangID=1", "spADM_GetAllListViewsDef", 2, "4|1" },
                new object[] { "Admin/GetCostCenterGridViewList?UserID=4&RoleID=2&LanguageID=1&CostCenterID=50002", "spCOM_GetCostCenterGridViewList", 4, "50002|4|2|1" },
                new object[] { "Admin/GetConfig?al=" + EscapedList("WebCC", 1), "spADM_GetConfigValues", 2, "WebCC|1" },
                new object[] { "Admin/GetRegisters?param=" + EscapedList(1, 9), "spADM_GetRegisters", 2, "1|9" },
                new object[] { "Admin/GetCodeData?CostCenter=50002&ParentID=1&DataXML=&IsName=true&IsGroupCode=true", "spADM_GetCodeData", 6, "50002|1||-|True|1" },
            });
            // dt=2026-01-01 is sent formatted as "01 Jan 2026", and a missing IsName is sent as
            // False.
            Assert.Equal("50002|1||01 Jan 2026|False|False", Answer(Stack.Get("api/Admin/GetCodeData?CostCenter=50002&ParentID=1&DataXML=&dt=2026-01-01&IsGroupCode=false")));
            // GetCodeData_2 answers with a bare array and sends IsGroupCode as "True" rather than
            // 1.
            Assert.Equal("50002|1|x|01 Jan 2026|False|True", (string)Stack.Json(Stack.Get("api/Admin/GetCodeData_2?CostCenter=50002&ParentID=1&DataXML=x&dt=2026-01-01&IsGroupCode=true"))[0]["Args"]);
            // GetTableData reads a real table, not a stub. Deleting the two ids first keeps the
            // insert repeatable.
            Stack.Sql("CREATE TABLE IF NOT EXISTS adm_features(featureid int, name text, isenabled int); DELETE FROM adm_features WHERE featureid IN (50097, 50098);"
                + "INSERT INTO adm_features VALUES (50097, 'Zone', 1), (50098, 'Off', 0)");
            var rows = Stack.Rows(Stack.Get("api/Admin/GetTableData?UserID=4&LanguageID=1&ParentID=2"));
            Assert.Contains(rows, r => (string)r["Name"] == "Zone");
            // The disabled feature (isenabled 0) must not be listed.
            Assert.DoesNotContain(rows, r => (string)r["Name"] == "Off");
        }

        [Fact]
        public void CurrenciesAndDenominations()
        {
            Table(new[] {
                new object[] { "Admin/GetCurrencies?param=" + EscapedList(1, 4), "spADM_GetCurrencies", 2, "1|4" },
                new object[] { "Admin/GetDenominations?UserID=4&LanguageID=1&CurrencyID=2", "spCOM_GetDenominationDetails", 3, "2|4|1" },
                new object[] { "Admin/SaveDenominations?UserID=4&UserName=ann&CompanyGUID=g&LanguageID=1&CurrencyID=2&xml=<X/>&Attachmentxml=", "spADM_SetDenominations", 7, "2|<X/>|-|g|ann|4|1#7" },
            });
            Echo("spADM_SetCurrencies", 2, "ErrorMessage");
            // The body's p1 JSON array supplies both procedure parameters in order.
            Assert.Equal("USD|2#7", Answer(Stack.Post("api/Admin/SetCurrencies", new { p1 = "[\"USD\",2]" })));
        }

        [Fact]
        public void LookupsGetUpdateSetDelete()
        {
            Table(new[] {
                new object[] { "Admin/GetLookupDataByType?param=" + EscapedList(12, 1), "spADM_GetLookupDataByType", 2, "12|1" },
                new object[] { "Admin/GetLookupTypes?param=" + EscapedList(4, 1), "spADM_GetLookupTypes", 2, "4|1" },
                new object[] { "Admin/UpdateLookups?param=" + EscapedList(12, "<X/>", "ann"), "spADM_SetLookup", 3, "12|<X/>|ann#7" },
                new object[] { "Admin/SetLookup?param=" + EscapedList(13, "<Y/>", "ann"), "spADM_SetLookup", 3, "13|<Y/>|ann#7" },
                new object[] { "Admin/DeleteLookup?param=" + EscapedList(12, 1), "spADM_DeleteLookup", 2, "12|1#7" },
            });
        }

        [Fact]
        public void AssignAndCostCenterMap()
        {
            Table(new[] {
                new object[] { "Admin/GetAssign?param=" + EscapedList("2", "r", 5, true, true, 9, "b", "c", 3, 50002), "spADM_GetAssign", 11, "1|3|50002||||c|9|r|2|5" },
                new object[] { "Admin/GetAssign?param=" + EscapedList("1", "r", 5, true, true, 9, "b", "c", 3, 50002), "spADM_GetAssign", 11, "1|3|50002||||-|-|r|1|5" },
                new object[] { "Admin/GetAssign?param=" + EscapedList(), "spADM_GetAssign", 11, "1|0|0||||-|-||0|0" },
                new object[] { "Admin/SetAssign?param=" + EscapedList("2", "r", 5, 3, 50002, "u", "b", "c"), "spADM_SetAssign", 11, "2|3|50002|u|b|c|-|-|r|2|5#7" },
                new object[] { "Admin/GetCCCCMap?RoleID=3&LanguageID=1&param=" + EscapedList(50002, 50001), "spADM_GetCCCCMap", 4, "50002|50001|3|1" },
            });
        }

        [Fact]
        public void PdcDefaultsImportDetailsNotesDistCostsAttachmentsAndUsers()
        {
            Table(new[] {
                new object[] { "Admin/GetPDCDocs?UserID=4&LanguageID=1", "spADM_GetPDCDocs", 2, "4|1" },
                new object[] { "Admin/GetDefaultPDC?UserID=4&LanguageID=1&IsPDC=1", "spADM_GetDefaultPDC", 3, "1|4|1" },
                new object[] { "Admin/SetDefaultPDC?param=" + EscapedList(40, 41), "spADM_SetDefaultPDC", 2, "40|41#7" },
                new object[] { "Admin/BankStmtBalance?UserID=4&UserName=ann&CompanyGUID=g&LanguageID=1&AccountID=77&XML=&Mode=1", "spADM_BankStmtBalance", 7, "77||1|g|ann|4|1" },
                new object[] { "Admin/GetImportDetails?UserID=4&UserName=ann&LanguageID=1&ProfileId=3&IsGet=true", "spADM_GetImportDetails", 10, "3||||1|0|True|ann|4|1" },
                new object[] { "Admin/StickNotes?UserName=ann&Type=1&NoteID=0&Note=hi", "spADM_StickNotes", 4, "1|0|hi|ann" },
                new object[] { "Admin/GetAndDeleteDistCosts?param=" + EscapedList(1, 5), "spADM_GetAndDeleteDistCosts", 2, "1|5" },
                new object[] { "Admin/DeleteAttachment?RoleID=2&LanguageID=1&FileID=31", "spADM_DeleteAttachment", 3, "31|2|1#7" },
            });
            Echo("spADM_SaveDistCosts", 2, "ErrorMessage");
            // SaveDistCosts takes its two parameters from the posted al array.
            Assert.Equal("5|<X/>#7", Answer(Stack.Post("api/Admin/SaveDistCosts", new { al = "[5,\"<X/>\"]" })));
            Echo("spADM_SetUserFromContact", 2);
            // No "#7" here, because this answer is a table that is read through Args.
            Assert.Equal("65|ann", Answer(Stack.Post("api/Admin/CreateUserFromContact", new { al = "[65,\"ann\"]" })));
        }
    }
}
