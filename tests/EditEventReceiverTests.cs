using System;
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
            string link = Regex.Match(await site.Get(site.PageUrl(SharedDocuments)), "<td>Temporary</td>.*?'(EditEventReceiver\\.ashx\\?[^']*)'").Groups[1].Value;
            string delete = WebUtility.HtmlDecode(link);

            HttpResponseMessage response = await site.Client.GetAsync(delete);
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("{\"status\":\"Success\"}", await response.Content.ReadAsStringAsync());
            Assert.DoesNotContain("<td>Temporary</td>", await site.Get(site.PageUrl(SharedDocuments)));

            Assert.Equal("{\"status\":\"EventReceiverDoesNotExist\"}", await site.Get(delete));
        }

        [Fact]
        public async Task HandlerAnswersAMissingListReceiverOrCommand()
        {
            string receiverId = Guid.NewGuid().ToString();
            Assert.Equal("{\"status\":\"ListNotExist\"}", await site.Get("EditEventReceiver.ashx?cmd=delete&receiverId=" + receiverId));
            Assert.Equal("{\"status\":\"missing receiverId\"}", await site.Get("EditEventReceiver.ashx?cmd=delete&listId=" + SharedDocuments));
            Assert.Equal("{\"status\":\"invalid cmd\"}", await site.Get("EditEventReceiver.ashx?cmd=add&listId=" + SharedDocuments + "&receiverId=" + receiverId));
        }
    }
}
