using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoTor.Tests
{
    /// <summary>
    /// The running program and its database stand-in, as test.sh starts them
    /// (the program on 127.0.0.1:58080, the SQL Server stand-in on 127.0.0.1,51433).
    /// </summary>
    public static class Stack
    {
        public const string BaseUrl = "http://127.0.0.1:58080/";
        public const string Company = "Data Source=127.0.0.1,51433;Initial Catalog=PACT2C1;User ID=pact;Password=pact";

        /// <summary>The web application's root (MelnoTor.0), from the test assembly's tests/MelnoTor.Tests/bin/Debug/net48/.</summary>
        public static readonly string Web = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../MelnoTor.0"));

        public static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// A class fixture that gives each test class a clean start: the company databases lose the test data of earlier
        /// classes (their procedures, functions and tables), and the program is started afresh ("start.sh web"), so its
        /// static state is empty (the procedures' parameter lists that ConnectionLog keeps, the session).
        /// </summary>
        public class FreshApp
        {
            public FreshApp()
            {
                foreach (DataRow database in Query("SELECT datname FROM pg_database WHERE datname LIKE 'PACT2C%'").Rows)
                    Sql(@"DO $$ DECLARE r record; BEGIN
                        FOR r IN SELECT tablename FROM pg_tables WHERE schemaname = 'public' LOOP
                            EXECUTE 'DROP TABLE IF EXISTS public.' || quote_ident(r.tablename) || ' CASCADE'; END LOOP;
                        FOR r IN SELECT p.oid::regprocedure AS sig, p.prokind FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
                            WHERE n.nspname = 'public' AND p.proname NOT IN ('spUTL_GetProcedureMetaData', 'isnull', 'getdate') LOOP
                            EXECUTE 'DROP ' || CASE r.prokind WHEN 'p' THEN 'PROCEDURE ' ELSE 'FUNCTION ' END || r.sig || ' CASCADE'; END LOOP;
                        END $$", (string)database[0]);
                string start = Path.GetFullPath(Path.Combine(Web, "../start.sh"));
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("bash", "\"" + start + "\" web") { UseShellExecute = false }))
                {
                    process.WaitForExit();
                }
                DateTime until = DateTime.Now.AddSeconds(60);
                while (DateTime.Now < until)
                {
                    try
                    {
                        if (Http.GetAsync("api/nothing/here").Result.StatusCode == HttpStatusCode.NotFound)
                            return;
                    }
                    catch (Exception)
                    {
                    }
                    System.Threading.Thread.Sleep(200);
                }
            }
        }

        /// <summary>Runs PostgreSQL text (test data: the procedures a test calls) in the company database.</summary>
        public static void Sql(string text, string catalog = "PACT2C1")
        {
            using (SqlConnection connection = new SqlConnection(Company.Replace("PACT2C1", catalog)))
            {
                connection.Open();
                new SqlCommand(text, connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates a stored procedure in the company database (test data): its IN parameters in the order the caller
        /// sends them, then the result sets that `body` opens (rs1..rs4) and the return value ("RETURN_VALUE").
        /// </summary>
        public static void Proc(string name, string parameters, string body, string catalog = "PACT2C1")
        {
            Sql("DROP PROCEDURE IF EXISTS \"" + name + "\"; CREATE PROCEDURE \"" + name + "\"(" + (parameters == "" ? "" : parameters + ", ")
                + "OUT rs1 refcursor, OUT rs2 refcursor, OUT rs3 refcursor, OUT rs4 refcursor, OUT \"RETURN_VALUE\" int) LANGUAGE plpgsql AS $$ BEGIN "
                + body + " END $$", catalog);
        }

        /// <summary>
        /// Stack.Proc for a procedure whose callers leave out some parameters: they take defaults, so PostgreSQL wants the
        /// OUT arguments (rs1, rs2, "RETURN_VALUE") before them.
        /// </summary>
        public static void ProcWithDefaults(string name, string parameters, string body, string catalog = "PACT2C1")
        {
            Sql("DROP PROCEDURE IF EXISTS \"" + name + "\"; CREATE PROCEDURE \"" + name + "\"(OUT rs1 refcursor, OUT rs2 refcursor, OUT \"RETURN_VALUE\" int"
                + (parameters == "" ? "" : ", " + parameters) + ") LANGUAGE plpgsql AS $$ BEGIN " + body + " END $$", catalog);
        }

        /// <summary>The text parameters p1..pn, each DEFAULT NULL (a null value the caller sends arrives as SQL Server's parameter default does).</summary>
        public static string TextDefaults(int n) => string.Join(", ", Enumerable.Range(1, n).Select(i => "p" + i + " text DEFAULT NULL"));

        public static DataTable Query(string text)
        {
            DataTable table = new DataTable();
            using (SqlConnection connection = new SqlConnection(Company))
            {
                new SqlDataAdapter(text, connection).Fill(table);
            }
            return table;
        }

        /// <summary>A sign-in token as PactRequestTokenController hands it out: "UserName,CompanyIndex,RoleID".</summary>
        public static string Token(string user = "admin", int company = 1, int role = 1)
        {
            return MelnoTor._0.Auth.JwtAuthManager.GenerateJWTToken(user + "," + company + "," + role, 5);
        }

        public static HttpResponseMessage Send(HttpMethod method, string path, object body = null, string token = "")
        {
            HttpRequestMessage request = new HttpRequestMessage(method, path);
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token == "" ? Token() : token);
            if (body != null)
                request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Http.SendAsync(request).Result;
        }

        /// <summary>GET with a good token (or the one given; null sends none).</summary>
        public static HttpResponseMessage Get(string path, string token = "")
        {
            return Send(HttpMethod.Get, path, null, token);
        }

        /// <summary>POST of a JSON body (an object is serialised, a string is sent as it is).</summary>
        public static HttpResponseMessage Post(string path, object body, string token = "")
        {
            return Send(HttpMethod.Post, path, body, token);
        }

        public static JToken Json(HttpResponseMessage response)
        {
            string text = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
                throw new Exception((int)response.StatusCode + " " + text);
            return JToken.Parse(text);
        }

        /// <summary>The rows of table n of a DataSetJson answer (BaseController.GetDataSetResponse).</summary>
        public static JArray Rows(HttpResponseMessage response, int table = 0)
        {
            return (JArray)Json(response)["Tables"][table];
        }
    }
}
