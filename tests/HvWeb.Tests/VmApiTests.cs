/*
 * Exercises the VM API against the VMs that Host.Start provides: web, db, snap, and a name holding
 * a quote and a backslash. Each test reads the JSON replies with JArray or JObject, and Row picks
 * one VM out of a list by name. Command tests post a command first and then read GetVms back to
 * see its effect. The last test creates HvMgr directly after starting a host, to check the text of
 * its exception and of its name lookups.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using WmiWrappers.ROOT.VIRTUALIZATION.V2;
using Xunit;

namespace HvWeb.Tests
{
    public class VmApiTests
    {
        /// <summary>
        /// The match is exact and case-sensitive. Single throws when the name is missing or appears
        /// twice.
        /// </summary>
        private static JObject Row(JArray vms, string name) => (JObject)vms.Single(vm => (string)vm["name"] == name);

        [Fact]
        public void GetVmsListsEveryVmWithItsFigures()
        {
            var vms = JArray.Parse(Host.Start().Get("/api/Vm/GetVms"));

            // The third name decodes to say "hi\ and is used again in the quoted GetVmDetails
            // lookup.
            Assert.Equal(new[] { "web", "db", "say \"hi\\\"", "snap" }, vms.Select(vm => (string)vm["name"]));
            JObject web = Row(vms, "web");
            Assert.Equal("Running", (string)web["state"]);
            Assert.Equal("40%", (string)web["cpuUsage"]);
            Assert.Equal("2048 MB", (string)web["memoryAssigned"]);
            // Uptime is formatted as days.hours:minutes:seconds, for example 0.01:02:03.
            Assert.Matches(@"^\d+\.\d\d:\d\d:\d\d$", (string)web["uptime"]);
            // An off VM gets no CPU, memory or uptime.
            JObject db = Row(vms, "db");
            Assert.Equal("Off", (string)db["state"]);
            Assert.Null((string)db["cpuUsage"]);
            Assert.Null((string)db["memoryAssigned"]);
            Assert.Null((string)db["uptime"]);
            // Without realized settings there is no summary: name, state and uptime only.
            JObject snap = Row(vms, "snap");
            Assert.Equal("Running", (string)snap["state"]);
            Assert.NotNull((string)snap["uptime"]);
            Assert.Null((string)snap["cpuUsage"]);
            Assert.Null((string)snap["memoryAssigned"]);
        }

        [Fact]
        public void GetVmsWithoutHyperVSaysSo()
        {
            var response = Host.Start(withHyperV: false).CreateClient().GetAsync("/api/Vm/GetVms").Result;

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            // The error text names the local machine's DNS host name.
            Assert.StartsWith($"Hyper-V was not found on {Dns.GetHostName()}.", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void UpdateVmsReturnsKnownVmsAndFlagsRecentChanges()
        {
            var server = Host.Start();
            server.Post("Start", @"{""VmName"":""db""}");

            // Lookup ignores case: "WEB" finds web and comes back spelled as requested, while
            // "nope" is left out of the list. db has just been started, so it is flagged
            // needUpdate and now reports 5% CPU.
            var vms = JArray.Parse(server.Post("UpdateVms", @"{""VmNames"":[""db"",""WEB"",""nope""]}").Content.ReadAsStringAsync().Result);

            Assert.Equal(new[] { "db", "WEB" }, vms.Select(vm => (string)vm["name"]));
            Assert.True((bool)Row(vms, "db")["needUpdate"]);
            Assert.Equal("5%", (string)Row(vms, "db")["cpuUsage"]);
            Assert.False((bool)Row(vms, "WEB")["needUpdate"]);
        }

        [Fact]
        public void GetVmDetailsFindsANameWithQuotesAndDrawsTheThumbnail()
        {
            var server = Host.Start();

            var details = JObject.Parse(server.Post("GetVmDetails", @"{""VmName"":""web""}").Content.ReadAsStringAsync().Result);
            // This verbatim string holds the JSON string "say \"hi\\\"", which decodes to the
            // quoted VM name.
            var quoted = server.Post("GetVmDetails", @"{""VmName"":""say \""hi\\\""""}");
            var unknown = server.Post("GetVmDetails", @"{""VmName"":""nope""}");

            Assert.Equal("aaaa-1", (string)details["vmId"]);
            Assert.Equal("2", (string)details["generation"]);
            Assert.Equal("Web server", (string)details["notes"]);
            Assert.Equal("Guest OS", (string)details["osVersion"]);
            Assert.Equal("OK", (string)details["heartbeat"]);
            Assert.Equal("UpToDate", (string)details["intSvcState"]);
            Assert.Equal("2", (string)details["numberOfCpus"]);
            Assert.Contains("2016", (string)details["created"]);
            Assert.Contains("2016", (string)details["lastChange"]);
            byte[] png = Convert.FromBase64String((string)details["tumbImg"]);
            // These are the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            // In a PNG, bytes 16 to 23 hold the IHDR width and height as big-endian integers, so
            // the thumbnail is 160 by 120 pixels.
            Assert.Equal(new byte[] { 0, 0, 0, 160, 0, 0, 0, 120 }, png.Skip(16).Take(8));
            Assert.Equal("cccc-3", (string)JObject.Parse(quoted.Content.ReadAsStringAsync().Result)["vmId"]);
            // An unknown name yields 204 with no body rather than an error.
            Assert.Equal(HttpStatusCode.NoContent, unknown.StatusCode);
        }

        [Theory]
        [InlineData("Start", "db", "Running")]
        [InlineData("Shutdown", "web", "Off")]
        [InlineData("Reset", "web", "Running")]
        [InlineData("TurnOff", "web", "Off")]
        [InlineData("Pause", "web", "Paused")]
        [InlineData("Save", "web", "Saved")]
        [InlineData("Pause", "db", "Off")]
        public void CommandChangesTheVmState(string command, string vm, string state)
        {
            var server = Host.Start();

            Assert.Equal(HttpStatusCode.OK, server.Post(command, $@"{{""VmName"":""{vm}""}}").StatusCode);

            JObject row = Row(JArray.Parse(server.Get("/api/Vm/GetVms")), vm);
            Assert.Equal(state, (string)row["state"]);
            // A VM that has just started shows an uptime under one minute, such as 0.00:00:03.
            if (state == "Running")
                Assert.StartsWith("0.00:00:", (string)row["uptime"]);
        }

        [Fact]
        public void CommandForAnUnknownNameChangesNothing()
        {
            var server = Host.Start();
            // Uptimes are removed before comparing because they keep ticking between the two
            // reads.
            string before = Regex.Replace(server.Get("/api/Vm/GetVms"), @"\d+\.\d\d:\d\d:\d\d", "");

            // A command for an unknown name still answers 200.
            Assert.Equal(HttpStatusCode.OK, server.Post("TurnOff", @"{""VmName"":""nope""}").StatusCode);

            Assert.Equal(before, Regex.Replace(server.Get("/api/Vm/GetVms"), @"\d+\.\d\d:\d\d:\d\d", ""));
        }

        [Fact]
        public void SetStateThrowsForARefusedCodeWithReadableNames()
        {
            Host.Start();
            var hvmgr = new HvMgr();
            ComputerSystem db = hvmgr.GetComputerSystem("db");

            // db is Off, so a ShutDown request is refused and SetState throws.
            var e = Assert.Throws<WmiException>(() => hvmgr.SetState(db, RequiredState.ShutDown));

            // The message joins the VM name, its GUID, the readable name of the requested state
            // and the text for the refusal code.
            Assert.Equal("Failed to change state of VM db (GUID BBBB-2) to ShutDown due to Invalid parameter", e.Message);
            Assert.Equal("Saved", RequiredState.ToString(RequiredState.Saved));
            Assert.Equal("Invalid state for this operation", ReturnCode.ToString(32775));
        }
    }
}
