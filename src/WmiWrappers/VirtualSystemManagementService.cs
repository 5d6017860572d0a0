/*
 * Wraps the Msvm_VirtualSystemManagementService objects that a WQL select finds and calls their
 * GetSummaryInformation method, which turns settings-data paths into summary objects.
 */
using System.Linq;
using System.Management;

namespace WmiWrappers.ROOT.VIRTUALIZATION.V2
{
    /// <summary>
    /// Msvm_VirtualSystemManagementService: one instance for each hypervisor.
    /// </summary>
    public class VirtualSystemManagementService : WmiObject
    {
        public VirtualSystemManagementService(ManagementBaseObject theObject) : base(theObject)
        {
        }

        public static WmiCollection<VirtualSystemManagementService> GetInstances(ManagementScope mgmtScope, string condition)
        {
            return new WmiCollection<VirtualSystemManagementService>(Query(mgmtScope, "Msvm_VirtualSystemManagementService", condition), o => new VirtualSystemManagementService(o));
        }

        /// <summary>
        /// One Msvm_SummaryInformation for each settings-data reference, with the requested properties.
        /// </summary>
        public uint GetSummaryInformation(uint[] RequestedInformation, ManagementPath[] SettingData, out ManagementBaseObject[] SummaryInformation)
        {
            // The argument array follows the method's parameter order: the settings-data paths as
            // strings, the requested codes, then an empty slot that InvokeMethod fills with the
            // out parameter; a null SettingData throws here in Select.
            object[] args = { SettingData.Select(p => p.Path).ToArray(), RequestedInformation, null };
            uint result = InvokeMethod("GetSummaryInformation", args);
            SummaryInformation = (ManagementBaseObject[])args[2];
            return result;
        }
    }
}
