// Stand-in for System.Management's WMI query classes (Mono has no WMI): runs "SELECT * FROM <class>
// [WHERE <property> LIKE|= '<value>']" against the classes in WmiClasses. Only the members the client calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }

        public ConnectionOptions Options { get; } = new ConnectionOptions();
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        static readonly Regex Wql = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<prop>\w+)\s*(?<op>LIKE|=)\s*'(?<value>[^']*)')?\s*$",
            RegexOptions.IgnoreCase);

        readonly ManagementScope scope;
        readonly ObjectQuery query;

        public ManagementObjectSearcher(string queryString) : this(new ManagementScope(@"\\.\root\cimv2"), new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Wql.Match(query.QueryString);
            if (!m.Success)
                throw new ArgumentException("Invalid query: " + query.QueryString);
            // Only SELECT * with at most one LIKE or = condition is understood; WQL's [] and ^
            // LIKE patterns are taken literally here.
            IEnumerable<ManagementObject> result = WmiClasses.Instances(m.Groups["class"].Value, scope);
            if (m.Groups["prop"].Success)
            {
                string value = m.Groups["value"].Value;
                Regex pattern = new Regex("^" + (m.Groups["op"].Value == "="
                    ? Regex.Escape(value)
                    : string.Join(".*", value.Split('%').Select(p => string.Join(".", p.Split('_').Select(Regex.Escape))))) + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                string prop = m.Groups["prop"].Value;
                result = result.Where(o => o[prop] != null && pattern.IsMatch(o[prop].ToString()));
            }
            return new ManagementObjectCollection(result.ToList());
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() => objects.GetEnumerator();

        public void Dispose()
        {
        }
    }
}
