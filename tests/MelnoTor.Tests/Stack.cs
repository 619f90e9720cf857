using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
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

        public static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// A class fixture that recycles the application before the class's tests, as a changed Web.config does under IIS:
        /// each class starts with the program's static state empty (the procedures' parameter lists that ConnectionLog
        /// keeps, the session values), so one class's test procedures don't meet another's cached shapes.
        /// </summary>
        public class FreshApp
        {
            public FreshApp()
            {
                string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../002_MelnoTor0"));
                File.SetLastWriteTimeUtc(Path.Combine(root, "Web.config"), DateTime.UtcNow);
                DateTime until = DateTime.Now.AddSeconds(5);
                while (DateTime.Now < until && Answers())
                    System.Threading.Thread.Sleep(200);
                until = DateTime.Now.AddSeconds(60);
                while (DateTime.Now < until && !Answers())
                    System.Threading.Thread.Sleep(200);
            }

            private static bool Answers()
            {
                try
                {
                    return Http.GetAsync("api/nothing/here").Result.StatusCode == HttpStatusCode.NotFound;
                }
                catch (Exception)
                {
                    return false;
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
