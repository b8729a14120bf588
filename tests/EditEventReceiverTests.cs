/*
 * Drives the event receiver handler over HTTP against the shared running site. One test adds a
 * receiver through the page, then scrapes its delete link and the form digest, and checks that
 * only a POST carrying that digest removes the receiver. The other test checks the JSON status for
 * a missing list, a missing receiver and an unknown command.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using static CYSALIN.SPEventReceiverManager.Tests.SiteFixture;

namespace CYSALIN.SPEventReceiverManager.Tests
{
    [Collection("site")]
    public class EditEventReceiverTests
    {
        private readonly SiteFixture site;

        public EditEventReceiverTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public async Task DeleteLinkRemovesTheReceiverAndAnswersInJson()
        {
            await site.AddReceiver(SharedDocuments, "Temporary", "ItemAdding", Assembly, RepositoryClass, "");
            string page = await site.Get(site.PageUrl(SharedDocuments));
            // Takes the first quoted handler link after the Temporary cell. Because '.' does not
            // cross line breaks here, the link must be rendered on the same line as that cell, and
            // HtmlDecode turns &amp; back into &.
            string delete = WebUtility.HtmlDecode(Regex.Match(page, "<td>Temporary</td>.*?'(EditEventReceiver\\.ashx\\?[^']*)'").Groups[1].Value);
            string digest = Regex.Match(page, "name=\"__REQUESTDIGEST\" id=\"__REQUESTDIGEST\" value=\"([^\"]*)\"").Groups[1].Value;

            //a plain request without the page's form digest, as a forged link makes, deletes nothing
            Assert.NotEqual(HttpStatusCode.OK, (await site.Client.GetAsync(delete)).StatusCode);
            Assert.Contains("<td>Temporary</td>", await site.Get(site.PageUrl(SharedDocuments)));

            HttpResponseMessage response = await site.Client.PostAsync(delete, new FormUrlEncodedContent(new Dictionary<string, string>() { { "__REQUESTDIGEST", digest } }));
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("{\"status\":\"Success\"}", await response.Content.ReadAsStringAsync());
            Assert.DoesNotContain("<td>Temporary</td>", await site.Get(site.PageUrl(SharedDocuments)));

            // Get throws on a non-success status, so this also expects the handler to answer a
            // digest-less GET for an already deleted receiver with 200 and this status.
            Assert.Equal("{\"status\":\"EventReceiverDoesNotExist\"}", await site.Get(delete));
        }

        [Fact]
        public async Task HandlerAnswersAMissingListReceiverOrCommand()
        {
            string receiverId = Guid.NewGuid().ToString();
            // Each of these is a plain GET that must still return 200, since Get throws otherwise.
            Assert.Equal("{\"status\":\"ListNotExist\"}", await site.Get("EditEventReceiver.ashx?cmd=delete&receiverId=" + receiverId));
            Assert.Equal("{\"status\":\"missing receiverId\"}", await site.Get("EditEventReceiver.ashx?cmd=delete&listId=" + SharedDocuments));
            Assert.Equal("{\"status\":\"invalid cmd\"}", await site.Get("EditEventReceiver.ashx?cmd=add&listId=" + SharedDocuments + "&receiverId=" + receiverId));
        }
    }
}
