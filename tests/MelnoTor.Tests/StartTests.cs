/*
 * Checks that a GET to an unmatched api path returns 404 with a JSON body carrying the Web API
 * not-found message.
 */
using System.Net;
using Xunit;

namespace MelnoTor.Tests
{
    public class StartTests
    {
        [Fact]
        public void UnknownControllerAnswersWebApiJson()
        {
            // This is the same path FreshApp polls until it sees 404.
            var response = Stack.Http.GetAsync("api/nothing/here").Result;
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            Assert.Contains("No HTTP resource was found", response.Content.ReadAsStringAsync().Result);
        }
    }
}
