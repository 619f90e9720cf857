using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;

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

        public static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(BaseUrl) };

        /// <summary>Runs PostgreSQL text (test data: the procedures a test calls) in the company database.</summary>
        public static void Sql(string text)
        {
            using (SqlConnection connection = new SqlConnection(Company))
            {
                connection.Open();
                new SqlCommand(text, connection).ExecuteNonQuery();
            }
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
    }
}
