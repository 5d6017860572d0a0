using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;

namespace WmiWrappers.ROOT.VIRTUALIZATION.V2
{
    /// <summary>
    /// Base of the strongly typed wrappers of root\virtualization\v2 classes over System.Management's
    /// late-bound objects: the object itself, its path and scope, and the typed reads the wrappers share.
    /// </summary>
    public abstract class WmiObject
    {
        protected WmiObject(ManagementBaseObject theObject)
        {
            LateBoundObject = theObject;
            Scope = (theObject as ManagementObject)?.Scope;
        }

        public ManagementBaseObject LateBoundObject { get; }

        public ManagementScope Scope { get; set; }

        public ManagementPath Path => ((ManagementObject)LateBoundObject).Path;

        protected static ManagementObjectCollection Query(ManagementScope scope, string className, string condition)
        {
            return new ManagementObjectSearcher(scope, new SelectQuery(className, condition)).Get();
        }

        protected uint InvokeMethod(string methodName, object[] args)
        {
            return Convert.ToUInt32(((ManagementObject)LateBoundObject).InvokeMethod(methodName, args));
        }

        protected bool IsNull(string propertyName) => LateBoundObject[propertyName] == null;

        protected DateTime ToDateTime(string propertyName)
        {
            return ManagementDateTimeConverter.ToDateTime((string)LateBoundObject[propertyName]);
        }
    }

    /// <summary>
    /// The objects of a query's result, each wrapped as T.
    /// </summary>
    public class WmiCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public WmiCollection(ManagementObjectCollection objects, Func<ManagementBaseObject, T> wrap)
        {
            foreach (ManagementBaseObject o in objects)
                items.Add(wrap(o));
        }

        public int Count => items.Count;

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
