/*
 * Wraps one Msvm_VirtualSystemSettingData object and reads its VirtualSystemType as a string. It
 * has no query of its own; its nested collection wraps every object of a given
 * ManagementObjectCollection when built.
 */
using System.Management;

namespace WmiWrappers.ROOT.VIRTUALIZATION.V2
{
    /// <summary>
    /// Msvm_VirtualSystemSettingData: the settings of a virtual machine or of one of its snapshots.
    /// </summary>
    public class VirtualSystemSettingData : WmiObject
    {
        public const string CreatedClassName = "Msvm_VirtualSystemSettingData";

        public VirtualSystemSettingData(ManagementBaseObject theObject) : base(theObject)
        {
        }

        public string VirtualSystemType => (string)LateBoundObject["VirtualSystemType"];

        public class VirtualSystemSettingDataCollection : WmiCollection<VirtualSystemSettingData>
        {
            public VirtualSystemSettingDataCollection(ManagementObjectCollection objects) : base(objects, o => new VirtualSystemSettingData(o))
            {
            }
        }
    }
}
