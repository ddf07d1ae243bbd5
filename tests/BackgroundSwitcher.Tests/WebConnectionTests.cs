/*
 * Tests that WebConnection sends requests through the saved proxy settings and that an HTTP error
 * comes out as WebConnectionException. ServeOnce runs a loopback HttpListener and saves it as the
 * proxy, then runs the call. It hands back what the listener saw of the single request. Since a
 * request sent to a proxy carries the whole URL, the .invalid host is never resolved and RawUrl
 * holds the full address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BackgroundSwitcher.Tests
{
    public class WebConnectionTests
    {
        /// <summary>
        /// Runs call while a loopback HttpListener, saved as the connection settings' proxy, answers
        /// one request with status and text. Gives the request's URL and user agent as it saw them.
        /// </summary>
        static string ServeOnce(HttpStatusCode status, string text, Action call)
        {
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // for the HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (HttpListener listener = new HttpListener())
            {
                // The wildcard host makes the listener accept the request whatever Host header it
                // carries, here photos.invalid.
                listener.Prefixes.Add("http://*:" + port + "/");
                listener.Start();
                // The task blocks in GetContext until the one request arrives; server.Result below
                // waits for it and rethrows any failure in it.
                Task<string> server = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(text);
                    context.Response.StatusCode = (int)status;
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return context.Request.RawUrl + " | " + context.Request.UserAgent;
                });

                TestEnvironment.FreshSettings();
                // Assigned after FreshSettings, so the call sees this proxy.
                Globals.ConnectionSettings = new BackgroundSwitcherConnectionSettings { use_custom_proxy = true, proxy_address = "127.0.0.1", proxy_port = port.ToString() };
                call();
                return server.Result;
            }
        }

        [Fact]
        public void ASwitchersRequestGoesThroughTheProxySetting()
        {
            string body = null;
            // the switchers pass a null proxy: the saved setting decides
            string seen = ServeOnce(HttpStatusCode.OK, "Café",
                () => body = WebConnection.ResponseToString(WebConnection.MakeRequest("http://photos.invalid/list?q=sea", null, 10000)));

            // The accented text checks that the reply is decoded as UTF-8, as its charset says.
            Assert.Equal("Café", body);
            Assert.StartsWith("http://photos.invalid/list?q=sea | Just Background Switcher (Windows ", seen);
            // No brace may remain in the user agent, so no format placeholder is left unfilled.
            Assert.DoesNotContain("{", seen);
        }

        [Fact]
        public void AnHttpErrorComesOutAsWebConnectionExceptionWithTheReply()
        {
            WebConnectionException error = null;
            ServeOnce(HttpStatusCode.NotFound, "no such photo",
                () => error = Assert.Throws<WebConnectionException>(() => WebConnection.MakeRequest("http://photos.invalid/gone", null)));

            // what the clients look at: a protocol error whose response holds the status
            WebException web = Assert.IsType<WebException>(error.InnerException);
            // A 404 reply arrives as a protocol error whose response keeps the status.
            Assert.Equal(WebExceptionStatus.ProtocolError, web.Status);
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)web.Response).StatusCode);
        }
    }
}
