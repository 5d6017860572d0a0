using System;
using System.Management;

namespace WmiWrappers.ROOT.VIRTUALIZATION.V2
{
    /// <summary>
    /// Msvm_ComputerSystem: the host and each virtual machine (Caption "Virtual Machine"); Name is the
    /// machine's GUID and ElementName its display name.
    /// </summary>
    public class ComputerSystem : WmiObject
    {
        public ComputerSystem(ManagementBaseObject theObject) : base(theObject)
        {
        }

        public static ComputerSystemCollection GetInstances(ManagementScope mgmtScope, string condition)
        {
            return new ComputerSystemCollection(Query(mgmtScope, "Msvm_ComputerSystem", condition));
        }

        public string Name => (string)LateBoundObject["Name"];

        public string ElementName => (string)LateBoundObject["ElementName"];

        public ushort EnabledState => Convert.ToUInt16(LateBoundObject["EnabledState"]);

        public uint ProcessID => Convert.ToUInt32(LateBoundObject["ProcessID"]);

        public ulong OnTimeInMilliseconds => Convert.ToUInt64(LateBoundObject["OnTimeInMilliseconds"]);

        public bool IsTimeOfLastStateChangeNull => IsNull("TimeOfLastStateChange");

        public DateTime TimeOfLastStateChange => ToDateTime("TimeOfLastStateChange");

        public bool IsTimeOfLastConfigurationChangeNull => IsNull("TimeOfLastConfigurationChange");

        public DateTime TimeOfLastConfigurationChange => ToDateTime("TimeOfLastConfigurationChange");

        /// <summary>
        /// Hyper-V takes no timeout here, so TimeoutPeriod is passed on as null. Job is the path of the
        /// job when 4096 is returned.
        /// </summary>
        public uint RequestStateChange(ushort RequestedState, DateTime TimeoutPeriod, out ManagementPath Job)
        {
            object[] args = { RequestedState, null, null };
            uint result = InvokeMethod("RequestStateChange", args);
            Job = args[1] == null ? null : new ManagementPath((string)args[1]);
            return result;
        }

        public class ComputerSystemCollection : WmiCollection<ComputerSystem>
        {
            public ComputerSystemCollection(ManagementObjectCollection objects) : base(objects, o => new ComputerSystem(o))
            {
            }
        }
    }
}
