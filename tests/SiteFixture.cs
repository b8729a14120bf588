/*
 * Brings up one site per test collection for the HTTP tests and gives them helpers to fetch pages
 * and post the add form. The constructor picks two free loopback ports, finds the serve script
 * above the test binaries, starts it, and polls until the Tasks page answers OK; Dispose then ends
 * the process. All tests in the site collection share this instance, so receivers they add remain
 * for later tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace CYSALIN.SPEventReceiverManager.Tests
{
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }

    //starts the site with ./serve on free loopback ports, and stops it by process id after the tests
    public class SiteFixture : IDisposable
    {
        //lists seeded in stubs/lists.xml
        public const string Announcements = "3f2b8c1e-5a47-4d1b-9c6e-2a7d0e4b8f11";
        public const string SharedDocuments = "8d4e6a2b-1c3f-4e5a-b7d9-0f1e2a3b4c5d";
        public const string Tasks = "c7a1e9f3-6b2d-4f8e-a0c4-5d3b1e7f9a26";

        public const string Assembly = "CYSALIN.SPEventReceiverManager";
        public const string RepositoryClass = "CYSALIN.SPEventReceiverManager.Entities.EventReceiverRepository";

        public readonly string Root;
        public readonly HttpClient Client;
        private readonly Process serve;

        public SiteFixture()
        {
            // Port 0 makes the system choose a free port. The listeners are stopped at once so
            // that serve can bind the two ports itself.
            TcpListener web = new TcpListener(IPAddress.Loopback, 0), fcgi = new TcpListener(IPAddress.Loopback, 0);
            web.Start();
            fcgi.Start();
            int port = ((IPEndPoint)web.LocalEndpoint).Port, fcgiPort = ((IPEndPoint)fcgi.LocalEndpoint).Port;
            web.Stop();
            fcgi.Stop();

            // Walks up from the test output folder to the first folder that holds serve.
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "serve")))
                dir = Path.GetDirectoryName(dir);

            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(dir, "serve"), port.ToString());
            start.Environment["FCGI_PORT"] = fcgiPort.ToString();
            serve = Process.Start(start);

            Root = String.Format("http://127.0.0.1:{0}/", port);
            // Redirects are not followed so that tests can see the 302 and its Location. Without
            // cookies, each request stands alone.
            Client = new HttpClient(new HttpClientHandler() { AllowAutoRedirect = false, UseCookies = false })
            {
                BaseAddress = new Uri(Root + "Layouts/CYSALINLayouts/")
            };

            // Polls once a second for at most five minutes and gives up early if serve has exited.
            // A refused connection surfaces through Result as an AggregateException and is
            // retried.
            for (DateTime until = DateTime.Now.AddMinutes(5); ; Thread.Sleep(1000))
            {
                if (serve.HasExited || DateTime.Now > until)
                    throw new InvalidOperationException("./serve did not bring the site up");
                try
                {
                    if (Client.GetAsync(PageUrl(Tasks)).Result.StatusCode == HttpStatusCode.OK)
                        break;
                }
                catch (AggregateException)
                {
                }
            }
        }

        public string PageUrl(string listId)
        {
            return "ManageEventReceivers.aspx?listId=" + listId;
        }

        /// <summary>
        /// GetStringAsync throws on a non-success status, so every caller of Get also asserts that
        /// the request succeeded.
        /// </summary>
        public Task<string> Get(string url)
        {
            return Client.GetStringAsync(url);
        }

        //posts the page's add form as its button does, with the page's own view state
        public async Task<HttpResponseMessage> AddReceiver(string listId, string name, string eventType, string assembly, string className, string sequence)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Fetches the page first so that the posted double-underscore hidden fields, such as
            // view state and the form digest, come from its current render.
            foreach (Match hidden in Regex.Matches(await Get(PageUrl(listId)), "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = hidden.Groups[2].Value;

            form["txtReceiverName"] = name;
            form["ddEventType"] = eventType;
            form["txtAssembly"] = assembly;
            form["txtClass"] = className;
            form["txtSequenceNumber"] = sequence;
            // The button's name and value in the post make the page raise its Add click.
            form["btnAdd"] = "Add";
            return await Client.PostAsync(PageUrl(listId), new FormUrlEncodedContent(form));
        }

        public void Dispose()
        {
            Process.Start("kill", serve.Id.ToString()).WaitForExit();
            serve.WaitForExit();
            Client.Dispose();
        }
    }
}
