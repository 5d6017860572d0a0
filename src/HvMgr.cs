using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using WmiWrappers.ROOT.VIRTUALIZATION.V2;
using Microsoft.AspNetCore.Http;

/// <summary>
/// Provides Hyper-V access via WMI
///
/// It provide access to the WMI Hyper-V plane,
/// such as performance counters, VMs, state changes etc.
/// </summary>
namespace HvWeb
{
    /// <summary>
    /// Wraps Hyper-V WMI queries and state changes. Every lookup goes through the static scope, so
    /// it must be set before any method here is called.
    /// </summary>
    public class HvMgr
    {
        /// <summary>
        /// Static, so it is shared by every HvMgr instance. Nothing in this class assigns it. The
        /// WMI queries and the wrapped summary objects all use it.
        /// </summary>
        public static ManagementScope scope;
        /// <summary>
        /// Builds one row per VM in WMI enumeration order. A machine without a realized or planned
        /// settings object gets only name, state and uptime.
        /// </summary>
        public List<Models.VmModel> GetVms()
        {
            // query for instances of virtual machines
            string query = "Caption=\"Virtual Machine\"";
            // The Caption filter keeps only entries captioned as virtual machines.
            ComputerSystem.ComputerSystemCollection vms = ComputerSystem.GetInstances(scope, query);
            List<Models.VmModel> vml = new List<Models.VmModel>();
            foreach (ComputerSystem vm in vms)
            {
                // initialize data structures
                Dictionary<string, VmStatsEntry> vmProcessorInfo = new Dictionary<string, VmStatsEntry>(vms.Count);
                List<ManagementPath> vmsToInspect = new List<ManagementPath>();
                // attempt to locate the VM settings object for the VM passed in and add its WMI path to a list for processing later on
                VirtualSystemSettingData vmSettings = GetVmSettings(vm);
                // Computed for every VM but shown only when ProcessID is nonzero; otherwise Uptime
                // stays null.
                TimeSpan ontime = TimeSpan.FromMilliseconds(vm.OnTimeInMilliseconds);
                Models.VmModel vmm = new Models.VmModel()
                {
                    Name = vm.ElementName,
                    State = EnabledState.ToString(vm.EnabledState),
                };
                if (vm.ProcessID != 0)
                {
                    // Format example: 93784000 ms becomes "1.02:03:04", which is 1 day, 2 h, 3
                    // min, 4 s.
                    vmm.Uptime = ontime.ToString(@"d\.hh\:mm\:ss");
                }
                if (vmSettings != null)
                {
                    vmsToInspect.Add(vmSettings.Path);

                    // retrieve all required summary information in a single hit
                    this.GetSummaryInfo(vmProcessorInfo, vmsToInspect);
                    // This compares display strings, so it depends on EnabledState.ToString(Disabled)
                    // returning "Off". Off machines keep CpuUsage and MemoryAssigned null.
                    if (vmm.State != EnabledState.ToString(EnabledState.Disabled))
                    {
                        if (vm.ProcessID != 0)
                        {
                            // The summary dictionary is keyed by the ElementName returned by WMI,
                            // which is the same value as vmm.Name.
                            vmm.CpuUsage = String.Format("{0}%", vmProcessorInfo[vmm.Name].cpuUtilization);
                        }
                        // Zero memory is left blank rather than shown as "0 MB".
                        if (vmProcessorInfo[vmm.Name].MemoryUsage != 0)
                        {
                            vmm.MemoryAssigned = String.Format("{0} MB", vmProcessorInfo[vmm.Name].MemoryUsage);
                        }
                    }
                }
                vml.Add(vmm);
            }
            return vml;
        }

        /// <summary>
        /// Returns the first associated settings object whose type is realized or planned. Any
        /// other type is skipped. Returns null when none match.
        /// </summary>
        public static WmiWrappers.ROOT.VIRTUALIZATION.V2.VirtualSystemSettingData GetVmSettings(WmiWrappers.ROOT.VIRTUALIZATION.V2.ComputerSystem vm)
        {

            // create a query to retrieve the VM settings related to the VM passed in
            RelatedObjectQuery vmSettingsQuery = new RelatedObjectQuery(vm.Path.Path, VirtualSystemSettingData.CreatedClassName);

            // the searcher is just a WMI wrapper, uses System.Management
            ManagementObjectSearcher vmSettingsSearcher = new ManagementObjectSearcher(vm.Scope, vmSettingsQuery);
            // iterate through the results, normally there should be just one VM matching the Name
            foreach (VirtualSystemSettingData vmSettings in new VirtualSystemSettingData.VirtualSystemSettingDataCollection(vmSettingsSearcher.Get()))
            {
                // Exact, case-sensitive string comparison.
                if (vmSettings.VirtualSystemType == "Microsoft:Hyper-V:System:Realized" || vmSettings.VirtualSystemType == "Microsoft:Hyper-V:System:Planned")
                    return vmSettings;
            }
            return null;
        }

        /// <summary>
        /// Fills the dictionary keyed by ElementName. Dictionary.Add throws ArgumentException if a
        /// name is already present. A null or empty path list returns before any WMI call.
        /// </summary>
        public void GetSummaryInfo(Dictionary<string, VmStatsEntry> vmProcessorInfo, List<ManagementPath> vmsToInspect)
        {
            if (vmsToInspect == null || vmsToInspect.Count == 0)
            {
                return;
            }

            // retrieve all required summary information in a single hit

            // get summary about the following parameters
            uint[] requestedInformation = new uint[] { 1 /*ElementName*/, 101 /*ProcessorLoad*/, 103 /*Memory Usage*/};

            // get the WMI instance of the virtualisation management service
            VirtualSystemManagementService svc = GetVirtualisationSystemManagementService();

            // Filled by the out parameter of GetSummaryInformation.
            ManagementBaseObject[] vmSummaryInformation;

            // execute GetSummaryInformation
            svc.GetSummaryInformation(requestedInformation, vmsToInspect.ToArray(), out vmSummaryInformation);

            // iterate through the result

            foreach (ManagementBaseObject vmInfoRaw in vmSummaryInformation)
            {
                // wrap the object
                SummaryInformation vmInfo = new SummaryInformation(vmInfoRaw);

                // we also need the scope
                vmInfo.Scope = scope;

                // fill out the structure and add it to the dictionary
                VmStatsEntry stats = new VmStatsEntry() { cpuUtilization = vmInfo.ProcessorLoad, MemoryUsage = vmInfo.MemoryUsage };
                // Two results with the same ElementName would make Add throw.
                vmProcessorInfo.Add(vmInfo.ElementName, stats);
            }
        }

        /// <summary>
        /// Returns an instance of the WMI VirtualisationManagementService (single instance per hypervisor)
        /// </summary>
        /// <returns></returns>
        public VirtualSystemManagementService GetVirtualisationSystemManagementService()
        {
            // An empty query means no filter, and the first instance found is returned. If there
            // is none, a WmiException is thrown.
            foreach (var svc in VirtualSystemManagementService.GetInstances(scope, ""))
            {
                return svc;
            }
            throw new WmiException("No Hyper-V subsystem on server");
        }

        /// <summary>
        /// Returns null when no VM has this display name, it has no realized or planned settings
        /// object, or the summary result is empty. Only the first summary object is used.
        /// </summary>
        public Models.VmDetailsModel GetVmDetails(string vmName)
        {
            ComputerSystem vm = GetComputerSystem(vmName);
            if (vm == null)
                return null;
            // get summary about the following parameters
            uint[] requestedInformation = new uint[] { 2 /*Notes*/, 3 /*Create time*/, 4 /*Modified time*/, 6 /*Guest OS*/, 104 /*Heartbeat*/, 106 /*Integration services version*/, 123 /*ThumbnailImage*/ };
            var vmSettings = GetVmSettings(vm);
            if (vmSettings == null)
                return null;
            // Summary is requested for the settings path, as in GetVms and UpdateVms.
            ManagementPath[] paths = { vmSettings.Path };

            // The inline out var declaration needs C# 7 or later.
            GetVirtualisationSystemManagementService().GetSummaryInformation(requestedInformation, paths, out var vmSummaryInformationList);
            foreach (var vmInformationRaw in vmSummaryInformationList)
            {
                var vmSummary = new SummaryInformation(vmInformationRaw);
                // Each CIM date is checked for null before formatting. Dates use the current
                // culture's short date and short time patterns.
                return new Models.VmDetailsModel
                {
                    Generation = GetVMGeneration(vmSettings),
                    VmId = vm.Name.ToLower(),
                    LastChange = vm.IsTimeOfLastConfigurationChangeNull ? null : vm.TimeOfLastConfigurationChange.ToShortDateString() + " " + vm.TimeOfLastConfigurationChange.ToShortTimeString(),
                    Notes = vmSummary.Notes,
                    Created = vmSummary.IsCreationTimeNull ? null : vmSummary.CreationTime.ToShortDateString() + " " + vmSummary.CreationTime.ToShortTimeString(),
                    OSVersion = vmSummary.GuestOperatingSystem,
                    Heartbeat = Heartbeat.ToString(vmSummary.Heartbeat),
                    IntSvcState = IntegrationServicesVersionState.ToString(vmSummary.IntegrationServicesVersionState),
                    NumberOfCpus = vmSummary.NumberOfProcessors.ToString(),
                    TumbImg = ByteToPngBase64(vmSummary.ThumbnailImage)
                };
            }
            return null;
        }

        /// <summary>
        /// Refreshes rows for the given display names. Names with no matching VM are dropped, so
        /// the result can be shorter than the input. A repeated name, in any letter case, yields a
        /// single row.
        /// </summary>
        internal Models.VmModel[] UpdateVms(string[] vmNames)
        {
            uint[] requestedInformation = new uint[] { 1 /*ElementName*/, 101 /*ProcessorLoad*/, 103 /*Memory Usage*/ };
            List<ManagementPath> vmsToInspect = new List<ManagementPath>();
            var vms = new Dictionary<string, Models.VmModel>(StringComparer.OrdinalIgnoreCase);


            foreach (string name in vmNames)
            {
                ComputerSystem vm = GetComputerSystem(name);
                if (vm != null)
                {
                    Models.VmModel vmm = new Models.VmModel()
                    {
                        Name = name,
                        State = EnabledState.ToString(vm.EnabledState),
                    };
                    if (!vm.IsTimeOfLastStateChangeNull)
                    {
                        // Local now minus the last state change. For example, 45 s ago sets
                        // NeedUpdate true and 75 s ago leaves it false.
                        TimeSpan delta = DateTime.Now - vm.TimeOfLastStateChange;
                        vmm.NeedUpdate = delta.TotalSeconds < 60.0;
                    }

                    if (vm.ProcessID != 0)
                    {
                        TimeSpan ontime = TimeSpan.FromMilliseconds(vm.OnTimeInMilliseconds);
                        vmm.Uptime = ontime.ToString(@"d\.hh\:mm\:ss");
                    }
                    // The indexer overwrites, so a repeated name keeps only the last row built for
                    // it.
                    vms[name] = vmm;

                    // attempt to locate the VM settings object for the VM passed in and add its WMI path to a list for processing later on
                    VirtualSystemSettingData vmSettings = GetVmSettings(vm);
                    if (vmSettings != null)
                    {
                        vmsToInspect.Add(vmSettings.Path);
                    }
                }
            }
            // get the WMI instance of the virtualisation management service
            VirtualSystemManagementService svc = GetVirtualisationSystemManagementService();
            // If no names resolved, an empty path array is still sent to GetSummaryInformation.
            ManagementBaseObject[] vmSummaryInformation;

            // execute GetSummaryInformation
            svc.GetSummaryInformation(requestedInformation, vmsToInspect.ToArray(), out vmSummaryInformation);

            // iterate through the result

            foreach (ManagementBaseObject vmInfoRaw in vmSummaryInformation)
            {
                // wrap the object
                SummaryInformation vmInfo = new SummaryInformation(vmInfoRaw);
                // The key is the ElementName from WMI, which equals the requested name but for letter
                // case, as GetComputerSystem matched on ElementName without case.
                Models.VmModel vmm = vms[vmInfo.ElementName];
                // Display-string comparison, as in GetVms. It depends on "Off" being the text for
                // Disabled.
                if (vmm.State != EnabledState.ToString(EnabledState.Disabled))
                {
                    // Unlike GetVms, CPU is filled here even when ProcessID is zero.
                    vmm.CpuUsage = String.Format("{0}%", vmInfo.ProcessorLoad);
                    if (vmInfo.MemoryUsage != 0)
                    {
                        vmm.MemoryAssigned = String.Format("{0} MB", vmInfo.MemoryUsage);
                    }
                }
            }
            Models.VmModel[] res = new Models.VmModel[vms.Count];
            vms.Values.CopyTo(res, 0);
            return res;
        }

        /// <summary>
        /// Returns null for null or empty input, otherwise a Base64 PNG.
        /// </summary>
        private string ByteToPngBase64(byte[] rgb565)
        {
            string res = null;
            if (rgb565 == null || rgb565.Length == 0)
            {
                return res;
            }
            // 16 bit Bgr565 native thumbnail
            BitmapSource source = BitmapSource.Create(160, 120, 96, 96, PixelFormats.Bgr565, null, rgb565, 320);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                // ToArray copies the whole stream content regardless of the current position.
                res = Convert.ToBase64String(stream.ToArray());
                stream.Close();
            }
            return res;
        }

        /// <summary>
        /// Only requests the change and never waits for the job. Codes 0, 4096 and 32775 count as
        /// accepted; any other code throws with readable names.
        /// </summary>
        public void SetState(ComputerSystem vm, UInt16 requiredState)
        {
            ManagementPath jobPath;

            uint result = vm.RequestStateChange(requiredState, default(DateTime), out jobPath);

            // check the result; an async job (0x1000 / 4096 == job started) is not waited for
            // Returns 4096 (0x1000) if the change was successful and a job was created to perform the operation(https://msdn.microsoft.com/en-us/library/hh850236(v=vs.85).aspx).
            switch (result)
            {
                case ReturnCode.Started:
                    break;
                case ReturnCode.InvalidState: // Operation in Progress (https://msdn.microsoft.com/en-us/library/hh850319(v=vs.85).aspx)
                    break;
                default:
                    if (result != ReturnCode.Completed)
                    {
                        throw new WmiException(String.Format("Failed to change state of VM {0} (GUID {1}) to {2} due to {3}", vm.ElementName, vm.Name, RequiredState.ToString(requiredState), ReturnCode.ToString(result)));
                    }
                    break;
            }
        }
        /// <summary>
        /// Same pattern in the methods below: an unknown display name is ignored without error.
        /// </summary>
        public void StartVm(string vmName)
        {
            ComputerSystem vm = GetComputerSystem(vmName);
            if (vm != null)
                SetState(vm, RequiredState.Enabled);
        }

        public void TurnOffVm(string vmName)
        {
            ComputerSystem vm = GetComputerSystem(vmName);
            if (vm != null)
                SetState(vm, RequiredState.Disabled);
        }

        public void PauseVm(string vmName)
        {
            ComputerSystem vm = GetComputerSystem(vmName);
            if (vm != null)
                SetState(vm, RequiredState.Paused);
        }

        public void SaveVm(string vmName)
        {
            ComputerSystem vm = GetComputerSystem(vmName);
            if (vm != null)
                SetState(vm, RequiredState.Saved);
        }

        public void ResetVm(string vmName)
        {
            ComputerSystem vm = GetComputerSystem(vmName);
            if (vm != null)
                SetState(vm, RequiredState.Reset);
        }

        /// <summary>
        /// Asks the guest to shut down through its shutdown component. It returns silently if the
        /// VM or component is missing or the request is refused. On success it blocks the calling
        /// thread for up to 600 one-second polls, about 10 minutes, until the VM is Off.
        /// </summary>
        public void ShutdownVm(string vmName)
        {
            ComputerSystem vm = GetComputerSystem(vmName);
            if (vm == null)
                return; 
            ShutdownComponent shutdown = GetShutdownComponent(vm);
            if (shutdown != null)
            {
                const uint SHUTDOWN_SUCCESS = 0; // shutdown success code
                uint shutStatus = shutdown.InitiateShutdown(true, "shutdown command from hv host");
                if (shutStatus == SHUTDOWN_SUCCESS)
                {
                    for (int i = 0; i < 600; i++)
                    {
                        // Re-queries by display name on every pass so the state read is current
                        // rather than the one captured at the start. A VM renamed or removed meanwhile
                        // is no longer found, which ends the wait.
                        ComputerSystem current = GetComputerSystem(vm.ElementName);
                        if (current == null || current.EnabledState == EnabledState.Disabled)
                            break;
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
        }

        public WmiWrappers.ROOT.VIRTUALIZATION.V2.ShutdownComponent GetShutdownComponent(ComputerSystem vm)
        {
            // Matched against vm.Name, the VM's GUID as labelled in SetState's error message, not
            // its display name.
            string query = string.Format("SystemName=\"{0}\"", vm.Name);
            ShutdownComponent.ShutdownComponentCollection shutdowns = ShutdownComponent.GetInstances(scope, query);
            foreach (ShutdownComponent sd in shutdowns)
            {
                return sd;
            }
            return null;
        }

        public WmiWrappers.ROOT.VIRTUALIZATION.V2.ComputerSystem GetComputerSystem(string displayName)
        {
            // Backslashes are escaped before quotes; otherwise the backslash added for a quote
            // would be doubled again. Example: a"b becomes a\"b. Null is treated as empty.
            string escapedName = (displayName ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            string query = string.Format("ElementName=\"{0}\"", escapedName);
            ComputerSystem.ComputerSystemCollection systems = ComputerSystem.GetInstances(scope, query);
            // Only the first match is returned, so duplicate display names resolve to whichever VM
            // WMI lists first.
            foreach (ComputerSystem system in systems)
            {
                return system;
            }
            return null;
        }

        /// <summary>
        /// Polls once a second, with no timeout, until the job leaves Starting and Running. Any end
        /// state other than Completed throws with the job's error code and description.
        /// </summary>
        private static void JobCompleted(ManagementPath jobPath)
        {
            ConcreteJob job = null;
            while (true)
            {
                // A new wrapper on each pass, so the state is read fresh.
                job = new ConcreteJob(jobPath);
                if (job.JobState != JobState.Running && job.JobState != JobState.Starting)
                    break;
                System.Threading.Thread.Sleep(1000);
            }
            if (job.JobState != JobState.Completed)
            {
                throw new WmiException(String.Format("Hyper-V Job failed, Error Code:{0}, Description: {1}", job.ErrorCode, job.ErrorDescription));
            }
        }

        /// <summary>
        /// Gets the generation from the virtual system sub type; returns an empty string when the sub type is neither Gen1 nor Gen2.
        /// Microsoft:Hyper-V:SubType:2 = GEN2
        /// Microsoft:Hyper-V:SubType:1 = GEN1
        /// </summary>
        /// <param name="vmSettings"></param>
        /// <returns></returns>
        internal static string GetVMGeneration(VirtualSystemSettingData vmSettings)
        {
            // Read late-bound by property name. A null or unrecognised value yields the empty
            // string.
            string generation = (string)vmSettings.LateBoundObject["VirtualSystemSubType"];
            if (string.Equals(generation, "Microsoft:Hyper-V:SubType:1", StringComparison.OrdinalIgnoreCase)) return "1";
            if (string.Equals(generation, "Microsoft:Hyper-V:SubType:2", StringComparison.OrdinalIgnoreCase)) return "2";
            return "";
}
    }

    /// <summary>
    /// Per-VM values from a summary call. MemoryUsage is displayed as megabytes. The network fields
    /// are never set in this file.
    /// </summary>
    public class VmStatsEntry
    {
        public double cpuUtilization;
        public double networkReadKBs;
        public double networkWriteKBs;
        public ulong MemoryUsage;
    }

    /// <summary>
    /// Any value outside the three constants maps to the empty string.
    /// </summary>
    public static class IntegrationServicesVersionState
    {
        public const uint Unknown = 0;
        public const uint UpToDate = 1;
        public const uint Mismatch = 2;

        public static string ToString(uint value)
        {
            string res = "";
            switch (value)
            {
                case Unknown:
                    res = "Unknown";
                    break;
                case UpToDate:
                    res = "UpToDate";
                    break;
                case Mismatch:
                    res = "Mismatch";
                    break;
            }
            return res;
        }
    }

    /// <summary>
    /// Any value other than the four listed codes maps to the empty string.
    /// </summary>
    public static class Heartbeat
    {
        public const uint OK = 2;
        public const uint Error = 6;
        public const uint NoContact = 12;
        public const uint LostCommunication = 13;

        public static string ToString(uint value)
        {
            string res = "";
            switch (value)
            {
                case OK:
                    res = "OK";
                    break;
                case Error:
                    res = "Error";
                    break;
                case NoContact:
                    res = "No Contact";
                    break;
                case LostCommunication:
                    res = "Lost Communication";
                    break;
            }
            return res;
        }
    }

    /// <summary>
    /// Codes compared against ConcreteJob.JobState when polling a job.
    /// </summary>
    public static class JobState
    {
        public const ushort New = 2;
        public const ushort Starting = 3;
        public const ushort Running = 4;
        public const ushort Suspended = 5;
        public const ushort ShuttingDown = 6;
        public const ushort Completed = 7;
        public const ushort Terminated = 8;
        public const ushort Killed = 9;
        public const ushort Exception = 10;
        public const ushort Service = 11;

        public static string ToString(ushort value)
        {
            string res = "Unknown JobState code";
            switch (value)
            {
                case New:
                    res = "New";
                    break;
                case Starting:
                    res = "Starting";
                    break;
                case Running:
                    res = "Running";
                    break;
                case Suspended:
                    res = "Suspended";
                    break;
                case ShuttingDown:
                    res = "ShuttingDown";
                    break;
                case Completed:
                    res = "Completed";
                    break;
                case Terminated:
                    res = "Terminated";
                    break;
                case Killed:
                    res = "Killed";
                    break;
                case Exception:
                    res = "Exception";
                    break;
                case Service:
                    res = "Service";
                    break;
            }
            return res;
        }
    }

    /// <summary>
    /// Return codes of Hyper-V's WMI methods, as SetState reports them.
    /// </summary>
    public static class ReturnCode
    {
        public const uint Completed = 0;
        public const uint Started = 4096;
        public const uint Failed = 32768;
        public const uint AccessDenied = 32769;
        public const uint NotSupported = 32770;
        public const uint StatusUnknown = 32771;
        public const uint Timeout = 32772;
        public const uint InvalidParameter = 32773;
        public const uint SystemInUse = 32774;
        public const uint InvalidState = 32775;
        public const uint IncorrectDataType = 32776;
        public const uint SystemNotAvailable = 32777;
        public const uint OutOfMemory = 32778;

        public static string ToString(uint value)
        {
            string res = "Unknown ReturnCode";
            switch (value)
            {
                case Completed:
                    res = "Completed with No Error";
                    break;
                case Started:
                    res = "Method Parameters Checked - Job Started";
                    break;
                case Failed:
                    res = "Failed";
                    break;
                case AccessDenied:
                    res = "Access Denied";
                    break;
                case NotSupported:
                    res = "Not Supported";
                    break;
                case StatusUnknown:
                    res = "Status is unknown";
                    break;
                case Timeout:
                    res = "Timeout";
                    break;
                case InvalidParameter:
                    res = "Invalid parameter";
                    break;
                case SystemInUse:
                    res = "System is in use";
                    break;
                case InvalidState:
                    res = "Invalid state for this operation";
                    break;
                case IncorrectDataType:
                    res = "Incorrect data type";
                    break;
                case SystemNotAvailable:
                    res = "System is not available";
                    break;
                case OutOfMemory:
                    res = "Out of memory";
                    break;
            }
            return res;
        }
    }

    /// <summary>
    /// A Hyper-V request that failed; the message says which and why.
    /// </summary>
    public class WmiException : Exception
    {
        public WmiException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Codes passed to RequestStateChange. Any other code returns "Unknown RequiredState code".
    /// </summary>
    public class RequiredState
    {
        public const ushort Enabled = 2;
        public const ushort Disabled = 3;
        public const ushort ShutDown = 4;
        public const ushort Saved = 6;
        public const ushort Defer = 8;
        public const ushort Reset = 11;
        public const ushort Paused = 9;
        public const ushort Suspended = 32779;

        public static string ToString(ushort value)
        {
            string res = "Unknown RequiredState code";
            switch (value)
            {
                case Enabled:
                    res = "Enabled";
                    break;
                case Disabled:
                    res = "Disabled";
                    break;
                case ShutDown:
                    res = "ShutDown";
                    break;
                case Defer:
                    res = "Defer";
                    break;
                case Reset:
                    res = "Reset";
                    break;
                case Saved:
                    res = "Saved";
                    break;
                case Paused:
                    res = "Paused";
                    break;
                case Suspended:
                    res = "Suspended";
                    break;
            }
            return res;
        }
    }

    /// <summary>
    /// Quiesce and Paused both show "Paused", and EnabledbutOffline shows "Saved". Unknown,
    /// ShuttingDown and any unlisted code show "...".
    /// </summary>
    public class EnabledState
    {
        public const ushort Unknown = 0;
        public const ushort Enabled = 2;
        public const ushort Disabled = 3;
        public const ushort ShuttingDown = 4;
        public const ushort EnabledbutOffline = 6;
        public const ushort Quiesce = 9;
        public const ushort Paused = 32768;
        public const ushort Suspended = 32769;
        public const ushort Starting1 = 32770;
        public const ushort Starting = 10;
        public const ushort Snapshotting = 32771;
        public const ushort Saving = 32773;
        public const ushort Stopping = 32774;
        public const ushort Pausing = 32776;
        public const ushort Resuming = 32777;

        public static string ToString(ushort value)
        {
            string res = "";
            switch (value)
            {
                case Enabled:
                    res = "Running";
                    break;
                // GetVms and UpdateVms compare against this text, so changing "Off" changes which
                // VMs get CPU and memory filled.
                case Disabled:
                    res = "Off";
                    break;
                case Quiesce:
                case Paused:
                    res = "Paused";
                    break;
                case Suspended:
                    res = "Suspended";
                    break;
                case Starting:
                case Starting1:
                    res = "Starting";
                    break;
                case Snapshotting:
                    res = "Snapshotting";
                    break;
                case Saving:
                    res = "Saving";
                    break;
                case EnabledbutOffline:
                    res = "Saved";
                    break;
                case Stopping:
                    res = "Stopping";
                    break;
                case Pausing:
                    res = "Pausing";
                    break;
                case Resuming:
                    res = "Resuming";
                    break;
                default:
                    res = "...";
                    break;
            }
            return res;
        }
    }
}
