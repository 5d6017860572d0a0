using System;
using System.Linq;
using WmiWrappers.ROOT.VIRTUALIZATION.V2;

namespace HvWeb.Models
{
    /// <summary>
    /// Row of the VM list. All values are preformatted strings and stay null when not available.
    /// </summary>
    public class VmModel
    {
        /// <summary>
        /// Name of virtual machine
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Currnet state of virtual machine
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// Percentage of clocks used by guest operating system and its processes
        /// </summary>
        public string CpuUsage { get; set; }
        /// <summary>
        /// Current amount of memory in megabytes available to the virtual machine
        /// </summary>
        public string MemoryAssigned { get; set; }
        /// <summary>
        /// Amount of memory in megabytes that the VM has requested from the root memory manager
        /// </summary>
        public string MemoryDemand { get; set; }
        /// <summary>
        /// Amount of time since the virtual machine was started
        /// </summary>
        public string Uptime { get; set; }

        /// <summary>
        /// Set only by UpdateVms: true when the last state change was under 60 seconds ago.
        /// </summary>
        public bool NeedUpdate { get; set; }
    }
    /// <summary>
    /// Detail view of one VM. GetVmDetails never fills Version or VhdPath.
    /// </summary>
    public class VmDetailsModel
    {
        /// <summary>
        /// Identifier of virtual machine
        /// </summary>
        public string VmId { get; set; }
        /// <summary>
        /// Date and time of creation
        /// </summary>
        public string Created { get; set; }
        /// <summary>
        /// Current-culture short date and time; null when WMI reports no value.
        /// </summary>
        public string LastChange { get; set; }

        /// <summary>
        /// Notes or kind of comment on purpose of this virtual machine
        /// </summary>
        public string Notes { get; set; }
        public string Version { get; set; }
        public string Generation { get; set; }
        public string VhdPath { get; set; }
        public string OSVersion { get; set; }
        public string IntSvcState { get; set; }
        public string Heartbeat { get; set; }
        public string NumberOfCpus { get; set; }
        /// <summary>
        /// Base64-encoded PNG of the screen thumbnail; null when there is no image.
        /// </summary>
        public string TumbImg { get; set; }
    }
}
