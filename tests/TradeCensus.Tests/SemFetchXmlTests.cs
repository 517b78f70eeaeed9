/*
 * Tests FetchXML paging in the OData layer. The paging-cookie annotation in a response is parsed
 * into a page number and an unescaped cookie. A request built from that cookie carries it as the
 * fetch element's page and paging-cookie attributes. A last page with morerecords false clears the
 * cookie. SemPlatform acts as the authentication service, so the bearer token is named after the
 * resource host.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Talnerex.SEM.Synchronization;
using Talnerex.SEM.Synchronization.OData;
using Talnerex.SEM.Synchronization.Users;
using Xunit;

namespace TradeCensus.Tests
{
    [Collection("Sem")]
    public class SemFetchXmlTests
    {
        /// <summary>
        /// A minimal fetch on hsem_synclog. The request path below shows that it maps to the
        /// hsem_synclogs collection.
        /// </summary>
        private const string Fetch = "<fetch mapping=\"logical\"><entity name=\"hsem_synclog\"><attribute name=\"hsem_name\" /></entity></fetch>";

        [Fact]
        public async Task PagingCookieOfAPageIsSentWithTheNextPage()
        {
            using (var platform = new SemPlatform())
            {
                new SynchronizationContext(platform);
                var first = new ODataFetchXml<SyncLog> { FetchXml = Fetch };
                // morerecords true makes the reader keep the annotation as a PagingCookie instead
                // of dropping it.
                first.ReadResponse(Json("{\"value\":[{\"hsem_name\":\"x\"}]," +
                    "\"@Microsoft.Dynamics.CRM.fetchxmlpagingcookie\":\"<cookie pagenumber=\\\"2\\\" pagingcookie=\\\"%253ccookie%2520page%253d%25221%2522%253e%253chsem_name%2520last%253d%2522x%2522%2520%252f%253e%253c%252fcookie%253e\\\" istracking=\\\"False\\\" />\"," +
                    "\"@Microsoft.Dynamics.CRM.morerecords\":true}"));

                Assert.Equal("x", first.Response.Single().Name);
                Assert.Equal(2, first.PagingCookie.PageNumber);
                Assert.Equal("<cookie page=\"1\"><hsem_name last=\"x\" /></cookie>", first.PagingCookie.Cookie);

                // The next query is built from the previous page's cookie and page number 2.
                var next = new ODataFetchXml<SyncLog>(first.PagingCookie, 2) { FetchXml = Fetch };
                next.AuthenticationService = platform;
                next.Resource = new Uri("https://org.api.crm4.dynamics.com/api/data/v8.0/");
                // The request is composed against the Web API base URI. SemPlatform answers the
                // token request with a name based on the host.
                var request = await next.ComposeAsync(next.Resource);

                Assert.Equal("/api/data/v8.0/hsem_synclogs", request.RequestUri.AbsolutePath);
                Assert.Equal("Bearer token-for-org.api.crm4.dynamics.com", request.Headers["Authorization"]);
                Assert.Contains("fetchxmlpagingcookie", request.Headers["Prefer"]);
                // The query string is "?fetchXml=" followed by the escaped fetch. Removing that
                // prefix and unescaping gives XML that can be parsed back into the fetch element.
                var fetch = XElement.Parse(Uri.UnescapeDataString(request.RequestUri.Query.Substring("?fetchXml=".Length)));
                Assert.Equal("2", (string)fetch.Attribute("page"));
                Assert.Equal(first.PagingCookie.Cookie, (string)fetch.Attribute("paging-cookie"));

                next.ReadResponse(Json("{\"value\":[],\"@Microsoft.Dynamics.CRM.morerecords\":false}"));
                // With no more records, the paging cookie is reset to null, which ends the paging
                // loop.
                Assert.Null(next.PagingCookie);
            }
        }

        /// <summary>
        /// Wraps a JSON literal in a UTF-8 stream, the form ReadResponse reads.
        /// </summary>
        private static Stream Json(string text) => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));
    }
}
