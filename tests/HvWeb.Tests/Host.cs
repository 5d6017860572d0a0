using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Xunit;

// Every test sets process-wide environment variables, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HvWeb.Tests
{
    /// <summary>
    /// Starts HvWeb through Startup on a fresh copy of test-host.json (or on no host file at all).
    /// </summary>
    public static class Host
    {
        public static TestServer Start(bool withHyperV = true)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            if (withHyperV)
                File.Copy(Path.Combine(AppContext.BaseDirectory, "test-host.json"), file);
            Environment.SetEnvironmentVariable("HYPERV_HOST_FILE", file);
            return new TestServer(new WebHostBuilder().UseStartup<Startup>());
        }

        public static HttpResponseMessage Post(this TestServer server, string action, string json)
        {
            return server.CreateClient().PostAsync("/api/Vm/" + action, new StringContent(json, Encoding.UTF8, "application/json")).Result;
        }

        public static string Get(this TestServer server, string url)
        {
            return server.CreateClient().GetStringAsync(url).Result;
        }
    }
}
