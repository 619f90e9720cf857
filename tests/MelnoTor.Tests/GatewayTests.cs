/*
 * Calls the two General classes directly against procedures created in the static constructor,
 * without going through HTTP. The tests check how each class turns cursors, the INOUT value,
 * RETURN_VALUE and an ErrorMessage column into a DataSet, out values and a message. A raised
 * exception must leave an empty DataSet, a return value of 0 and empty text.
 */
using System.Collections;
using System.Data;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>
    /// The stored-procedure path: Common.General and Models.General through ConnectionLog to the database stand-in.
    /// </summary>
    public class GatewayTests
    {
        static GatewayTests()
        {
            // CREATE OR REPLACE lets the setup run again safely. GatewayTwo opens two cursors,
            // sets CodeGenerated to C- followed by Name, and returns Qty + 100. GatewayRefuse puts
            // its message in the second cursor, and GatewayFail raises an exception.
            Stack.Sql(@"CREATE OR REPLACE PROCEDURE ""spTest_GatewayTwo""(IN ""Name"" text, IN ""Qty"" int, INOUT ""CodeGenerated"" text,
    OUT rs1 refcursor, OUT rs2 refcursor, OUT ""RETURN_VALUE"" int) LANGUAGE plpgsql AS $$
BEGIN
    OPEN rs1 FOR SELECT ""Name"" AS ""Name"", ""Qty"" * 2 AS ""Double"";
    OPEN rs2 FOR SELECT 'second' AS ""What"";
    ""CodeGenerated"" := 'C-' || ""Name"";
    ""RETURN_VALUE"" := ""Qty"" + 100;
END $$;
CREATE OR REPLACE PROCEDURE ""spTest_GatewayRefuse""(IN ""Name"" text, OUT rs1 refcursor, OUT rs2 refcursor, OUT ""RETURN_VALUE"" int) LANGUAGE plpgsql AS $$
BEGIN
    OPEN rs1 FOR SELECT 'Ignored' AS ""ErrorMessage"";
    OPEN rs2 FOR SELECT ""Name"" || ' exists already' AS ""ErrorMessage"";
    ""RETURN_VALUE"" := -999;
END $$;
CREATE OR REPLACE PROCEDURE ""spTest_GatewayFail""(IN ""Name"" text) LANGUAGE plpgsql AS $$
BEGIN
    RAISE EXCEPTION 'no such table for %', ""Name"";
END $$;");
        }

        /// <summary>
        /// The values go in order to the IN parameters, so Args("Pen", 21) fills Name and Qty.
        /// </summary>
        private static ArrayList Args(params object[] values)
        {
            return new ArrayList(values);
        }

        [Fact]
        public void CommonGeneralGetsTablesOutputAndReturnValue()
        {
            var general = new MelnoTor._0.Common.General();
            long ret;
            DataSet ds = general.Get(1, Args("Pen", 21), "spTest_GatewayTwo", out ret);
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal("Pen", ds.Tables[0].Rows[0]["Name"]);
            Assert.Equal(42, ds.Tables[0].Rows[0]["Double"]);
            Assert.Equal("second", ds.Tables[1].Rows[0]["What"]);
            // 121 is 21 + 100 from RETURN_VALUE, while the first cursor gave 21 * 2 = 42.
            Assert.Equal(121, ret);

            string code;
            // The overload with a string out parameter both returns and outputs the INOUT value,
            // C- followed by Ink.
            Assert.Equal("C-Ink", general.Get(1, Args("Ink", 1), "spTest_GatewayTwo", out code, 0));
            Assert.Equal("C-Ink", code);
        }

        [Fact]
        public void SetAnswersTheLastTablesErrorMessage()
        {
            long ret;
            // The message comes from the last table, so 'Ignored' in the first table is passed
            // over.
            Assert.Equal("Pen exists already", new MelnoTor._0.Common.General().Set(1, Args("Pen"), "spTest_GatewayRefuse", out ret));
            Assert.Equal(-999, ret);
            Assert.Equal("Pen exists already", new MelnoTor._0.Models.General().Set(1, Args("Pen"), "spTest_GatewayRefuse", out ret));
            // With no ErrorMessage column the message is empty text, but ret is still 1 + 100.
            Assert.Equal("", new MelnoTor._0.Common.General().Set(1, Args("Pen", 1), "spTest_GatewayTwo", out ret));
            Assert.Equal(101, ret);
        }

        [Fact]
        public void ModelsGeneralGetsTablesAndRunsQueries()
        {
            var general = new MelnoTor._0.Models.General();
            DataSet ds = general.Get(1, Args("Cup", 4), "spTest_GatewayTwo");
            Assert.Equal(8, ds.Tables[0].Rows[0]["Double"]);
            Assert.Equal("second", ds.Tables[1].Rows[0]["What"]);
            Assert.Equal(3, general.ExecuteQuery("select 1 + 2 as n", 1).Tables[0].Rows[0]["n"]);
        }

        [Fact]
        public void FailingProcedureLandsInTheErrorBranch()
        {
            // ret is preset to 5 so the check shows that the failure writes 0.
            long ret = 5;
            DataSet ds = new MelnoTor._0.Common.General().Get(1, Args("x"), "spTest_GatewayFail", out ret);
            Assert.Equal(0, ds.Tables.Count);
            Assert.Equal(0, ret);
            Assert.Equal("", new MelnoTor._0.Common.General().Set(1, Args("x"), "spTest_GatewayFail", out ret));
            Assert.Equal(0, new MelnoTor._0.Models.General().Get(1, Args("x"), "spTest_GatewayFail").Tables.Count);
        }
    }
}
