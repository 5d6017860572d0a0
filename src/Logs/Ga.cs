using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace HvWeb.Logs
{
    /// <summary>
    /// Usage tracking: Google Analytics Measurement Protocol hits, posted in the background to
    /// HvWeb:Ga:Url for the property HvWeb:Ga:TrackingId. Without a tracking id nothing is sent, and a
    /// failed hit never reaches the caller.
    /// </summary>
    public static class Ga
    {
        private static readonly HttpClient http = new HttpClient();
        private static readonly string clientId = Guid.NewGuid().ToString();

        public static void TrackEvent(string category, string action)
        {
            Send(new Dictionary<string, string> { ["t"] = "event", ["ec"] = category, ["ea"] = action });
        }

        public static void TrackError(string description)
        {
            Send(new Dictionary<string, string> { ["t"] = "exception", ["exd"] = description, ["exf"] = "1" });
        }

        private static void Send(Dictionary<string, string> hit)
        {
            // Read on every hit from the sources Startup uses, since the first hit comes before Startup
            // builds its configuration.
            var settings = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", optional: true)
                .AddEnvironmentVariables()
                .Build();
            string trackingId = settings["HvWeb:Ga:TrackingId"];
            if (string.IsNullOrEmpty(trackingId))
                return;
            hit["v"] = "1";
            hit["tid"] = trackingId;
            hit["cid"] = clientId;
            Task.Run(async () =>
            {
                try
                {
                    await http.PostAsync(settings["HvWeb:Ga:Url"], new FormUrlEncodedContent(hit));
                }
                catch (Exception)
                {
                    // Tracking is best effort.
                }
            });
        }
    }
}
