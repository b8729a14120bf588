/*
 * Checks the receiver management page against the running site. It covers how the page renders a
 * list and its receivers, and what it says for a missing, unparsable, unknown or empty list. It
 * also checks that the add form redirects on success and reports missing fields, a non-numeric
 * sequence, and an assembly or class that will not load. The site and its in-memory receivers are
 * shared across the collection, so each test uses receiver names of its own.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static CYSALIN.SPEventReceiverManager.Tests.SiteFixture;

namespace CYSALIN.SPEventReceiverManager.Tests
{
    [Collection("site")]
    public class ManageEventReceiversTests
    {
        private const string NoList = "No list was given";
        private readonly SiteFixture site;

        public ManageEventReceiversTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public async Task ViewShowsTheListItsReceiversByNameAndTheBackLink()
        {
            // Zeta is added before Alpha so that the later index check shows the page sorts
            // receivers by name rather than by insertion order. The ampersand in the third name
            // checks HTML encoding.
            await site.AddReceiver(Announcements, "Zeta receiver", "ItemAdded", Assembly, RepositoryClass, "");
            await site.AddReceiver(Announcements, "Alpha receiver", "ItemDeleting", Assembly, RepositoryClass, "");
            await site.AddReceiver(Announcements, "Q&A receiver", "ItemAdded", Assembly, RepositoryClass, "");

            string page = await site.Get(site.PageUrl(Announcements));
            // The page shows the list's ParentWebUrl, which is the application's virtual path and
            // is / when the site runs at the server root.
            Assert.Contains("<h2>Announcements</h2><p>Site: /</p>", page);
            Assert.Contains("<td>Alpha receiver</td><td>" + Assembly + "</td><td>" + RepositoryClass + "</td><td>ItemDeleting</td>", page);
            Assert.True(page.IndexOf("<td>Alpha receiver</td>") < page.IndexOf("<td>Zeta receiver</td>"));
            Assert.Contains("<td>Q&amp;A receiver</td>", page);
            Assert.Contains("href=\"" + site.Root + "_layouts/listedit.aspx?List=" + Announcements + "\"", page);
        }

        [Fact]
        public async Task ViewTellsOfNoListAnUnknownListAndNoReceivers()
        {
            Assert.Contains(NoList, await site.Get("ManageEventReceivers.aspx"));
            Assert.Contains(NoList, await site.Get(site.PageUrl("not-a-guid")));

            // A well-formed id that is absent from lists.xml makes the list indexer return null.
            Assert.Contains("List not found", await site.Get(site.PageUrl(Guid.NewGuid().ToString())));

            // No test adds receivers to Tasks, so it stays empty for as long as the shared site
            // runs.
            string empty = await site.Get(site.PageUrl(Tasks));
            Assert.Contains("This list has no event receivers.", empty);
            Assert.Contains("<h2>Tasks</h2>", empty);
            Assert.DoesNotContain("<table>", empty);
        }

        [Fact]
        public async Task AddingAReceiverRedirectsToThePageThatListsIt()
        {
            HttpResponseMessage response = await site.AddReceiver(SharedDocuments, "Audit", "ItemUpdated", Assembly, RepositoryClass, "20");

            // The client does not follow redirects, so the test sees the 302 itself.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/Layouts/CYSALINLayouts/" + site.PageUrl(SharedDocuments), response.Headers.Location.ToString());
            Assert.Contains("<td>Audit</td><td>" + Assembly + "</td><td>" + RepositoryClass + "</td><td>ItemUpdated</td>",
                            await site.Get(site.PageUrl(SharedDocuments)));
        }

        [Fact]
        public async Task AddAsksForMissingFieldsAndANumericSequence()
        {
            // An empty assembly and an empty class each get their own message in a single
            // response. An empty sequence is accepted, as the other tests show.
            string page = await (await site.AddReceiver(Announcements, "Incomplete", "ItemAdded", "", "", "")).Content.ReadAsStringAsync();
            Assert.Contains("Please ensure you provide the full Assembly name", page);
            Assert.Contains("Please ensure you provide the class name", page);

            page = await (await site.AddReceiver(Announcements, "Incomplete", "ItemAdded", Assembly, RepositoryClass, "ten")).Content.ReadAsStringAsync();
            Assert.Contains("Please ensure that the Sequence number is numeric or left blank", page);
        }

        [Fact]
        public async Task AddReportsAnAssemblyOrClassThatDoesNotLoad()
        {
            HttpResponseMessage response = await site.AddReceiver(Announcements, "Not loaded", "ItemAdded", "No.Such&Assembly", RepositoryClass, "");
            Assert.Contains("Assembly cannot be found - No.Such&amp;Assembly", await response.Content.ReadAsStringAsync());

            response = await site.AddReceiver(Announcements, "Not loaded", "ItemAdded", Assembly, "No.Such.Class", "");
            Assert.Contains("Class 'No.Such.Class' not found in Assembly '" + Assembly + "'", await response.Content.ReadAsStringAsync());

            // Both failed adds used this name. A definition only joins the collection after its
            // assembly loads and its class is found, so neither one is listed.
            Assert.DoesNotContain("<td>Not loaded</td>", await site.Get(site.PageUrl(Announcements)));
        }
    }
}
