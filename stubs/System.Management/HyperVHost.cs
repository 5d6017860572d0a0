// Stand-in for Hyper-V's WMI provider (namespace root\virtualization\v2) on Windows: an in-memory host read
// from a JSON file, named by the environment variable HYPERV_HOST_FILE, else hyperv-host.json beside this
// assembly. Its state lasts as long as the process. Classes, paths, queries and methods follow Hyper-V's
// documentation for the parts HvWeb uses.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal class VirtualMachine
    {
        public string Name { get; set; }
        public string ElementName { get; set; }
        public ushort EnabledState { get; set; }
        public string SettingsType { get; set; } = "Microsoft:Hyper-V:System:Realized";
        public int Generation { get; set; } = 1;
        public ushort Processors { get; set; } = 1;
        public ulong MemoryMB { get; set; }
        public ushort CpuLoad { get; set; }
        public string GuestOS { get; set; }
        public string Notes { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime Started { get; set; }
        public DateTime? LastStateChange { get; set; }

        /// <summary>Running and paused machines have a worker process; off and saved ones have none.</summary>
        public bool HasProcess => EnabledState == 2 || EnabledState == 9;
    }

    internal class HyperVHost
    {
        private const string Namespace = @"root\virtualization\v2";
        private static readonly Dictionary<string, HyperVHost> hosts = new Dictionary<string, HyperVHost>();

        // The states each RequestStateChange code may start from: 2 run, 3 turn off, 6 save, 9 pause, 11 reset.
        private static readonly Dictionary<ushort, ushort[]> allowedFrom = new Dictionary<ushort, ushort[]>
        {
            [2] = new ushort[] { 3, 6, 9 },
            [3] = new ushort[] { 2, 6, 9 },
            [6] = new ushort[] { 2, 9 },
            [9] = new ushort[] { 2 },
            [11] = new ushort[] { 2 },
        };

        public List<VirtualMachine> Vms { get; set; }
        private int jobs;

        /// <summary>The host behind a namespace path; Hyper-V's namespace is missing when there is no host file.</summary>
        private static HyperVHost For(string path)
        {
            string file = Environment.GetEnvironmentVariable("HYPERV_HOST_FILE") ?? Path.Combine(AppContext.BaseDirectory, "hyperv-host.json");
            if (path == null || !path.Split(':')[0].EndsWith(Namespace, StringComparison.OrdinalIgnoreCase) || !File.Exists(file))
                throw new ManagementException("Invalid namespace");
            if (!hosts.TryGetValue(file, out HyperVHost host))
            {
                host = hosts[file] = JsonSerializer.Deserialize<HyperVHost>(File.ReadAllText(file));
                foreach (VirtualMachine vm in host.Vms.Where(vm => vm.Started == default))
                    vm.Started = DateTime.Now;
            }
            return host;
        }

        internal static List<ManagementObject> Query(ManagementScope scope, ObjectQuery query)
        {
            lock (hosts)
            {
                List<ManagementObject> all = For(scope?.Path?.Path).Instances().ToList();
                IEnumerable<ManagementObject> found;
                if (query is RelatedObjectQuery related)
                {
                    // Associators: the objects of the related class that belong to the same virtual machine.
                    ManagementObject source = all.FirstOrDefault(o => o.Path.Path == related.SourceObject) ?? throw new ManagementException("Not found");
                    // Related objects here are those sharing the source's machine and having the
                    // requested class, with no association class involved, unlike WMI, which
                    // follows association instances; the host system belongs to no machine, so it
                    // has none.
                    found = all.Where(o => o != source && o.Vm != null && o.Vm == source.Vm && (string)o["__CLASS"] == related.RelatedClass);
                }
                else
                {
                    var select = (SelectQuery)query;
                    found = all.Where(o => (string)o["__CLASS"] == select.ClassName && Matches(o, select.Condition));
                }
                List<ManagementObject> result = found.ToList();
                result.ForEach(o => o.Scope = scope);
                return result;
            }
        }

        /// <summary>WQL conditions of the form Property="value" (\" and \\ escaped), compared without case; empty matches all.</summary>
        private static bool Matches(ManagementObject o, string condition)
        {
            if (string.IsNullOrWhiteSpace(condition))
                return true;
            // Only a single Property="value" test is understood and anything else throws, so
            // EnabledState=2 without quotes fails, unlike WMI, whose WQL also takes AND, OR, LIKE
            // and unquoted numbers.
            Match m = Regex.Match(condition, @"^\s*(\w+)\s*=\s*""((?:[^""\\]|\\.)*)""\s*$");
            if (!m.Success)
                throw new ManagementException("Invalid query");
            string value = Regex.Replace(m.Groups[2].Value, @"\\(.)", "$1");
            return string.Equals(o[m.Groups[1].Value]?.ToString(), value, StringComparison.OrdinalIgnoreCase);
        }

        internal static ManagementObject Get(string path)
        {
            lock (hosts)
            {
                // A path must equal the stored one exactly, including case and the \\.\ prefix,
                // unlike WMI, which compares class and key names without case.
                return For(path).Instances().FirstOrDefault(o => o.Path.Path == path) ?? throw new ManagementException("Not found");
            }
        }

        internal static object Invoke(ManagementObject target, string methodName, object[] args)
        {
            lock (hosts)
            {
                HyperVHost host = For(target.Path.Path);
                switch ((string)target["__CLASS"] + "." + methodName)
                {
                    case "Msvm_ComputerSystem.RequestStateChange":
                        return host.RequestStateChange(target.Vm, (ushort)args[0], args);
                    case "Msvm_ShutdownComponent.InitiateShutdown":
                        // The guest powers off when it is running; otherwise there is no guest to ask.
                        if (target.Vm.EnabledState != 2)
                            return 32775u;
                        // The machine is off as soon as the call returns, whereas Hyper-V only
                        // asks the guest, which shuts down later.
                        SetState(target.Vm, 3);
                        return 0u;
                    case "Msvm_VirtualSystemManagementService.GetSummaryInformation":
                        args[2] = host.Summaries((string[])args[0], (uint[])args[1]);
                        return 0u;
                }
                throw new ManagementException("Invalid method");
            }
        }

        /// <summary>Returns 4096 with a completed job's path in args[1], or 32775 when the state does not allow the change.</summary>
        private uint RequestStateChange(VirtualMachine vm, ushort requestedState, object[] args)
        {
            if (!allowedFrom.TryGetValue(requestedState, out ushort[] from))
                return 32773;
            if (Array.IndexOf(from, vm.EnabledState) < 0)
                return 32775;
            SetState(vm, requestedState == 11 ? (ushort)2 : requestedState);
            if (requestedState == 11)
                vm.Started = DateTime.Now;
            // The job is already completed (JobState 7) and numbered 1, 2, 3 and on for each host,
            // unlike Hyper-V, whose jobs have GUID ids and may still be running when 4096 is
            // returned.
            args[1] = JobPath(++jobs);
            return 4096;
        }

        private static void SetState(VirtualMachine vm, ushort state)
        {
            if (state == 2 && vm.EnabledState != 2)
                vm.Started = DateTime.Now;
            vm.EnabledState = state;
            vm.LastStateChange = DateTime.Now;
        }

        private static string JobPath(int job) => $@"\\.\{Namespace}:Msvm_ConcreteJob.InstanceID=""{job}""";

        private IEnumerable<ManagementObject> Instances()
        {
            yield return Instance("Msvm_VirtualSystemManagementService", "Name", "vmms", null);
            yield return Instance("Msvm_ComputerSystem", "Name", Environment.MachineName, null,
                ("Caption", "Hosting Computer System"), ("ElementName", Environment.MachineName), ("EnabledState", (ushort)2));
            foreach (VirtualMachine vm in Vms)
            {
                // ProcessID here is computed from the start time and lands between 1000 and 60999,
                // unlike Hyper-V, which reports the id of the machine's worker process.
                yield return Instance("Msvm_ComputerSystem", "Name", vm.Name, vm,
                    ("Caption", "Virtual Machine"), ("ElementName", vm.ElementName), ("EnabledState", vm.EnabledState),
                    ("ProcessID", vm.HasProcess ? (uint)(vm.Started.Ticks / 10000 % 60000 + 1000) : 0u),
                    ("OnTimeInMilliseconds", vm.HasProcess ? (ulong)(DateTime.Now - vm.Started).TotalMilliseconds : 0ul),
                    ("TimeOfLastStateChange", vm.LastStateChange == null ? null : ManagementDateTimeConverter.ToDmtfDateTime(vm.LastStateChange.Value)),
                    ("TimeOfLastConfigurationChange", ManagementDateTimeConverter.ToDmtfDateTime(vm.Modified)));
                yield return Instance("Msvm_VirtualSystemSettingData", "InstanceID", "Microsoft:" + vm.Name, vm,
                    ("VirtualSystemType", vm.SettingsType), ("VirtualSystemSubType", "Microsoft:Hyper-V:SubType:" + vm.Generation));
                yield return Instance("Msvm_ShutdownComponent", "DeviceID", "Microsoft:" + vm.Name + @"\ShutdownComponent", vm,
                    ("SystemName", vm.Name));
            }
            for (int job = 1; job <= jobs; job++)
                yield return Instance("Msvm_ConcreteJob", "InstanceID", job.ToString(), null,
                    ("JobState", (ushort)7), ("ErrorCode", (ushort)0), ("ErrorDescription", ""));
        }

        private static ManagementObject Instance(string className, string key, string keyValue, VirtualMachine vm, params (string Name, object Value)[] properties)
        {
            var o = new ManagementObject { Path = new ManagementPath($@"\\.\{Namespace}:{className}.{key}=""{keyValue}"""), Vm = vm };
            o["__CLASS"] = className;
            o[key] = keyValue;
            foreach ((string Name, object Value) property in properties)
                o[property.Name] = property.Value;
            return o;
        }

        /// <summary>One Msvm_SummaryInformation for each settings-data reference, holding only the requested properties.</summary>
        private ManagementBaseObject[] Summaries(string[] settingData, uint[] requestedInformation)
        {
            List<ManagementObject> all = Instances().ToList();
            return settingData
                .Select(path => all.FirstOrDefault(o => o.Path.Path == path && (string)o["__CLASS"] == "Msvm_VirtualSystemSettingData")?.Vm)
                .Where(vm => vm != null)
                .Select(vm => Summary(vm, requestedInformation))
                .ToArray();
        }

        private static ManagementBaseObject Summary(VirtualMachine vm, uint[] requestedInformation)
        {
            var summary = new ManagementBaseObject();
            // Codes without a case add nothing to the summary, though Hyper-V defines more codes
            // than these.
            foreach (uint code in requestedInformation)
            {
                switch (code)
                {
                    case 1: summary["ElementName"] = vm.ElementName; break;
                    case 2: summary["CreationTime"] = ManagementDateTimeConverter.ToDmtfDateTime(vm.Created); break;
                    case 3: summary["Notes"] = vm.Notes; break;
                    case 4: summary["NumberOfProcessors"] = vm.Processors; break;
                    // The thumbnail is a computed gradient, not an image of the guest's screen as
                    // Hyper-V returns.
                    case 6: summary["ThumbnailImage"] = vm.HasProcess ? Thumbnail(vm) : null; break;
                    case 101: summary["ProcessorLoad"] = vm.EnabledState == 2 ? vm.CpuLoad : (ushort)0; break;
                    case 103: summary["MemoryUsage"] = vm.HasProcess ? vm.MemoryMB : 0ul; break;
                    case 104: summary["Heartbeat"] = vm.HasProcess ? (ushort)(vm.EnabledState == 2 ? 2 : 12) : null; break;
                    case 106: summary["GuestOperatingSystem"] = vm.HasProcess ? vm.GuestOS : null; break;
                    case 123: summary["IntegrationServicesVersionState"] = (ushort)(vm.HasProcess ? 1 : 0); break;
                }
            }
            return summary;
        }

        /// <summary>The guest's 160x120 screen in RGB 565: a gradient tinted by the machine's name, dimmed while paused.</summary>
        private static byte[] Thumbnail(VirtualMachine vm)
        {
            var image = new byte[160 * 120 * 2];
            int tint = vm.ElementName.Length * 7 % 32;
            for (int y = 0; y < 120; y++)
            {
                for (int x = 0; x < 160; x++)
                {
                    int pixel = (x * 31 / 159) << 11 | (y * 63 / 119) << 5 | tint;
                    if (vm.EnabledState == 9)
                        pixel = pixel >> 1 & 0x7BEF;
                    image[(y * 160 + x) * 2] = (byte)pixel;
                    image[(y * 160 + x) * 2 + 1] = (byte)(pixel >> 8);
                }
            }
            return image;
        }
    }
}
