// Stand-in for System.Management's ManagementObject (Mono has no WMI): one instance of a WMI class with its
// properties; Put and InvokeMethod hand writes and methods to the class (WmiClasses). Only the members the client calls.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject : IDisposable
    {
        internal readonly string ClassName;
        internal readonly Dictionary<string, object> Properties;

        internal ManagementBaseObject(string className, Dictionary<string, object> properties)
        {
            ClassName = className;
            Properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Null for a property the instance does not have a value for.</summary>
        public object this[string propertyName] => Properties.TryGetValue(propertyName, out object value) ? value : null;

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            Properties[propertyName] = propertyValue;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementPath
    {
        internal ManagementPath()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, Dictionary<string, object> properties, ManagementScope scope)
            : base(className, properties)
        {
            Scope = scope;
        }

        public ManagementScope Scope { get; }

        /// <summary>Writes the changed properties back; null when the class refuses them.</summary>
        public ManagementPath Put()
        {
            return WmiClasses.Put(this) ? new ManagementPath() : null;
        }

        /// <summary>The method's ReturnValue (0 = success).</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            return WmiClasses.InvokeMethod(this, methodName);
        }
    }
}
