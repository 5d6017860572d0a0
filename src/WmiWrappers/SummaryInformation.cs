/*
 * Typed reads over one summary object from VirtualSystemManagementService.GetSummaryInformation,
 * each property reading its value from the wrapped late-bound object. Numbers go through Convert,
 * so a null value reads as 0; strings and the thumbnail are cast and stay null.
 */
using System;
using System.Management;

namespace WmiWrappers.ROOT.VIRTUALIZATION.V2
{
    /// <summary>
    /// Msvm_SummaryInformation, an embedded object returned by GetSummaryInformation. Properties that
    /// were not requested are null and read as 0.
    /// </summary>
    public class SummaryInformation : WmiObject
    {
        public SummaryInformation(ManagementBaseObject theObject) : base(theObject)
        {
        }

        public string ElementName => (string)LateBoundObject["ElementName"];

        public bool IsCreationTimeNull => IsNull("CreationTime");

        /// <summary>
        /// Parses the property's DMTF string through ManagementDateTimeConverter; when
        /// IsCreationTimeNull is true there is no string to parse, so check it first.
        /// </summary>
        public DateTime CreationTime => ToDateTime("CreationTime");

        public string Notes => (string)LateBoundObject["Notes"];

        public ushort NumberOfProcessors => Convert.ToUInt16(LateBoundObject["NumberOfProcessors"]);

        public byte[] ThumbnailImage => (byte[])LateBoundObject["ThumbnailImage"];

        public ushort ProcessorLoad => Convert.ToUInt16(LateBoundObject["ProcessorLoad"]);

        public ulong MemoryUsage => Convert.ToUInt64(LateBoundObject["MemoryUsage"]);

        public ushort Heartbeat => Convert.ToUInt16(LateBoundObject["Heartbeat"]);

        public string GuestOperatingSystem => (string)LateBoundObject["GuestOperatingSystem"];

        public ushort IntegrationServicesVersionState => Convert.ToUInt16(LateBoundObject["IntegrationServicesVersionState"]);
    }
}
