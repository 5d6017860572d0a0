using System;
using System.Management;

namespace WmiWrappers.ROOT.VIRTUALIZATION.V2
{
    /// <summary>
    /// Msvm_ConcreteJob: an asynchronous task started by a method, bound by its path.
    /// </summary>
    public class ConcreteJob : WmiObject
    {
        public ConcreteJob(ManagementPath path) : base(new ManagementObject(path))
        {
        }

        public ushort JobState => Convert.ToUInt16(LateBoundObject["JobState"]);

        public ushort ErrorCode => Convert.ToUInt16(LateBoundObject["ErrorCode"]);

        public string ErrorDescription => (string)LateBoundObject["ErrorDescription"];
    }
}
