/*
 * Checks the actions that hand work to outside libraries, an expression evaluator and a XAML/HTML
 * rich-text converter. It also checks two private SQL formatters, which are reached by reflection.
 * The rich-text actions read their input from a request header, so those calls go through Header.
 */
using System;
using System.Net.Http;
using System.Reflection;
using MelnoTor._0.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelnoTor.Tests
{
    /// <summary>
    /// The actions that use the outside libraries (ExpnParseEval, WpfRichText) and the two SQL value formatters of MCommonController.
    /// </summary>
    public class LibraryTests : IClassFixture<Stack.FreshApp>
    {
        /// <summary>
        /// Builds the request by hand so that it can carry a custom header next to the bearer token
        /// from Stack.Token.
        /// </summary>
        static JToken Header(string action, string header, string value)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "api/Common/" + action);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Stack.Token());
            request.Headers.Add(header, value);
            return Stack.Json(Stack.Http.SendAsync(request).Result);
        }

        [Fact]
        public void EvaluateExpressionComputesAFormulaOverTwoFields()
        {
            // The front end writes '+' as (plus) in the query string.
            string temp = "{\"Qty\":{\"Value\":\"3\"},\"Rate\":{\"Value\":\"12.5\"}}";
            // With Qty 3 and Rate 12.5, the result is 3 * 12.5 + 3 = 40.5.
            JToken result = Stack.Json(Stack.Get("api/MCommon/EvaluateExpression?formula=" + Uri.EscapeDataString("[Qty]*[Rate](plus)[Qty]") + "&temp=" + Uri.EscapeDataString(temp)));
            Assert.Equal(40.5, (double)result);
        }

        [Fact]
        public void RichTextConvertsBetweenXamlAndHtmlKeepingBold()
        {
            string html = (string)Header("ConvertXamlToHtml", "XamlParam",
                "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Paragraph>Total <Bold>due</Bold> now</Paragraph></FlowDocument>")["HtmlText"];
            // Either bold tag is accepted, so the check holds whichever tag the converter writes.
            Assert.Matches("<(b|strong)[^>]*>due</(b|strong)>", html);

            string xaml = (string)Header("ConvertHtmlToXaml", "HtmlParam", "<p>Total <b>due</b> now</p>")["xamlText"];
            Assert.Matches("(<Bold[^>]*>|FontWeight=\"Bold\"[^>]*>)(<Run[^>]*>)?due<", xaml);
        }

        [Fact]
        public void SqlValueFormattersKeepTheirCallersBehaviour()
        {
            // .36 SetCostCenter writes numeric segment values in invariant form; .37 writes numbers as they are and quotes text.
            Func<string, string, string> call = (name, value) => (string)typeof(MCommonController)
                .GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { value });
            // 1e3 comes back as 1000. Surrounding spaces are trimmed, but 12.50 keeps its trailing
            // zero, and empty input stays empty.
            Assert.Equal("1000", call("FormatSqlNumber", "1e3"));
            Assert.Equal("12.50", call("FormatSqlNumber", " 12.50 "));
            Assert.Equal("", call("FormatSqlNumber", ""));
            Assert.Equal("12.5", call("FormatSqlValue", " 12.5 "));
            // Text is quoted and its apostrophe doubled, while a trimmed number is left unquoted.
            Assert.Equal("'O''Neil'", call("FormatSqlValue", "O'Neil"));
        }
    }
}
