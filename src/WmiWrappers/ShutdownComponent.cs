/*
 * Wraps Msvm_ShutdownComponent objects: GetInstances runs a WQL select through WmiObject.Query and
 * wraps each result, and InitiateShutdown passes Force then Reason, in the method's parameter
 * order, to the object's InitiateShutdown method and returns its uint code.
 */
using System.Management;

namespace WmiWrappers.ROOT.VIRTUALIZATION.V2
{
    /// <summary>
    /// Msvm_ShutdownComponent: the guest shutdown service of a virtual machine (SystemName is its GUID).
    /// </summary>
    public class ShutdownComponent : WmiObject
    {
        public ShutdownComponent(ManagementBaseObject theObject) : base(theObject)
        {
        }

        public static ShutdownComponentCollection GetInstances(ManagementScope mgmtScope, string condition)
        {
            return new ShutdownComponentCollection(Query(mgmtScope, "Msvm_ShutdownComponent", condition));
        }

        public uint InitiateShutdown(bool Force, string Reason)
        {
            return InvokeMethod("InitiateShutdown", new object[] { Force, Reason });
        }

        public class ShutdownComponentCollection : WmiCollection<ShutdownComponent>
        {
            /// <summary>
            /// Every object is wrapped when the collection is built, so enumerating it later does
            /// not query again.
            /// </summary>
            public ShutdownComponentCollection(ManagementObjectCollection objects) : base(objects, o => new ShutdownComponent(o))
            {
            }
        }
    }
}
