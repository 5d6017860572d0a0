/*
 * Checks that the web host renders pages in its shared layout, turns unhandled errors into a 500
 * page, adds an authorization filter when NTLM is configured, and reports startup and commands as
 * tracking events. Each test starts its own host through Host.Start and drives it with its Get and
 * Post helpers. Settings reach the host as environment variables, where the double underscore is
 * the configuration section separator. Each variable has to be set before the host that reads it
 * starts, and is reset to null in a finally block so that later hosts fall back to the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace HvWeb.Tests
{
    public class StartupTests
    {
        [Fact]
        public void PagesRenderInTheLayout()
        {
            var server = Host.Start();

            string index = server.Get("/");
            Assert.Contains("<title>Virtual machines - HvWeb</title>", index);
            Assert.Contains("/js/hv.js", index);
            Assert.Contains("<title>About - HvWeb</title>", server.Get("/Hv/About"));
            Assert.Contains("<h1>403 Access is denied</h1>", server.Get("/Error/403"));
        }

        [Fact]
        public void UnhandledExceptionRendersE500WithItsMessage()
        {
            // With Hyper-V absent, the exception's message still has to show up in the body of the
            // 500 response.
            var response = Host.Start(withHyperV: false).Post("UpdateVms", @"{""VmNames"":[""web""]}");

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Error: Invalid namespace", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void NtlmSettingAddsTheUserPolicyToEveryAction()
        {
            // Each call starts a fresh host, so the host reads the environment as it is at that
            // moment. SingleOrDefault yields null when no AuthorizeFilter is registered.
            static AuthorizeFilter Filter() => Host.Start().Services.GetRequiredService<IOptions<MvcOptions>>().Value.Filters.OfType<AuthorizeFilter>().SingleOrDefault();
            Assert.Null(Filter());
            try
            {
                Environment.SetEnvironmentVariable("HvWeb__Authentication", "NTLM");
                Environment.SetEnvironmentVariable("HvWeb__User", "alice");

                // The host behind Filter starts only after both variables are set, so its
                // configuration includes them.
                var requirements = Filter().Policy.Requirements;

                Assert.Contains(requirements, r => r is DenyAnonymousAuthorizationRequirement);
                // The user setting becomes a NameAuthorizationRequirement, so only that account
                // passes the policy.
                Assert.Equal("alice", requirements.OfType<NameAuthorizationRequirement>().Single().RequiredName);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HvWeb__Authentication", null);
                Environment.SetEnvironmentVariable("HvWeb__User", null);
            }
        }

        [Fact]
        public void StartupAndCommandsAreTrackedAsEvents()
        {
            // Binding to port 0 makes the OS pick a free port. The listener is then stopped so
            // that HttpListener can claim the same port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/collect/";
            port.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            try
            {
                Environment.SetEnvironmentVariable("HvWeb__Ga__TrackingId", "UA-1-1");
                Environment.SetEnvironmentVariable("HvWeb__Ga__Url", url);

                Host.Start().Post("Start", @"{""VmName"":""db""}");

                var hits = new List<string>();
                // Two hits are expected, one when the host starts and one for the Start command.
                // Contains is used because their order is not fixed.
                for (int i = 0; i < 2; i++)
                {
                    var context = listener.GetContextAsync();
                    Assert.True(context.Wait(10000), "no hit arrived");
                    hits.Add(new StreamReader(context.Result.Request.InputStream).ReadToEnd());
                    // Closing the response completes the request the host sent, so it does not
                    // wait on an open hit.
                    context.Result.Response.Close();
                }

                Assert.Contains(hits, hit => hit.Contains("t=event&ec=use&ea=startup&v=1&tid=UA-1-1"));
                Assert.Contains(hits, hit => hit.Contains("t=event&ec=use&ea=cmdStart&v=1&tid=UA-1-1"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HvWeb__Ga__TrackingId", null);
                Environment.SetEnvironmentVariable("HvWeb__Ga__Url", null);
                listener.Close();
            }
        }
    }
}
