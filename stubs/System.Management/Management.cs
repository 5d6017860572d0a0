// Stand-in for System.Management (WMI), which works on Windows only: the members that HvMgr and its
// wrappers call. Every query and method is answered by the Hyper-V stand-in in HyperVHost.cs.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        public override string ToString() => Path;
    }

    public class ManagementScope
    {
        public ManagementPath Path { get; set; }
    }

    public class ObjectQuery
    {
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string className, string condition)
        {
            ClassName = className;
            Condition = condition;
        }

        public string ClassName { get; set; }
        public string Condition { get; set; }
    }

    public class RelatedObjectQuery : ObjectQuery
    {
        public RelatedObjectQuery(string sourceObject, string relatedClass)
        {
            SourceObject = sourceObject;
            RelatedClass = relatedClass;
        }

        public string SourceObject { get; set; }
        public string RelatedClass { get; set; }
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            Scope = scope;
            Query = query;
        }

        public ManagementScope Scope { get; set; }
        public ObjectQuery Query { get; set; }

        public ManagementObjectCollection Get() => new ManagementObjectCollection(HyperVHost.Query(Scope, Query));
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count => objects.Count;

        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        /// <summary>A property that the object does not hold reads as null.</summary>
        public object this[string propertyName]
        {
            // System.Management instead throws a ManagementException for a name the class does not
            // define.
            get => Properties.TryGetValue(propertyName, out object value) ? value : null;
            set => Properties[propertyName] = value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject()
        {
        }

        /// <summary>Binds to the object at a full path (namespace, class and key).</summary>
        public ManagementObject(ManagementPath path)
        {
            // Binds at once, so a path that matches nothing throws here, unlike System.Management,
            // which binds on first use of the object.
            ManagementObject found = HyperVHost.Get(path.Path);
            Path = path;
            Vm = found.Vm;
            foreach (KeyValuePair<string, object> property in found.Properties)
                Properties.Add(property.Key, property.Value);
        }

        public ManagementPath Path { get; internal set; }
        public ManagementScope Scope { get; set; }
        internal VirtualMachine Vm;

        /// <summary>Arguments in the method's parameter order; out parameters are written back into args.</summary>
        public object InvokeMethod(string methodName, object[] args) => HyperVHost.Invoke(this, methodName, args);
    }

    public static class ManagementDateTimeConverter
    {
        private const string Format = "yyyyMMddHHmmss.ffffff";

        /// <summary>DMTF datetime ("yyyyMMddHHmmss.ffffff" and the UTC offset in minutes) to local time.</summary>
        public static DateTime ToDateTime(string dmtfDate)
        {
            DateTime utc = DateTime.ParseExact(dmtfDate.Substring(0, 21), Format, CultureInfo.InvariantCulture)
                .AddMinutes(-int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture));
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        }

        public static string ToDmtfDateTime(DateTime date)
        {
            // Writes UTC with offset +000, unlike System.Management, which writes local time with
            // the local offset; both name the same instant.
            return date.ToUniversalTime().ToString(Format, CultureInfo.InvariantCulture) + "+000";
        }
    }
}
