// Stand-in for System.Management (WMI), which works only on Windows and throws
// NotImplementedException under Mono. Only what GetHardInfo calls is here. Where WMI takes its
// answers from the machine, this takes them from Linux's sysfs, whose root the environment
// variable SYSFS_PATH names (/sys when it is unset):
// - Win32_BaseBoard: one instance, SerialNumber from class/dmi/id/board_serial; none without it.
// - Win32_NetworkAdapterConfiguration: one instance an adapter under class/net/, in name order,
//   loopback left out; MacAddress in upper case, IPEnabled when its operstate is "up".
// - Any other class: no instance.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class SelectQuery
    {
        internal readonly string ClassName;             //FROM 之后的类名

        public SelectQuery(string queryString)
        {
            string[] words = queryString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int from = Array.FindIndex(words, word => word.Equals("FROM", StringComparison.OrdinalIgnoreCase));
            ClassName = words[from + 1];
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly SelectQuery query;

        public ManagementObjectSearcher(SelectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(query.ClassName);
        }
    }

    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string className)
        {
            this.className = className;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(className);
        }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName] => GetPropertyValue(propertyName);

        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectCollection
    {
        private readonly List<ManagementObject> instances = new List<ManagementObject>();

        internal ManagementObjectCollection(string className)
        {
            string root = Environment.GetEnvironmentVariable("SYSFS_PATH") ?? "/sys";
            string board = Path.Combine(root, "class/dmi/id/board_serial");
            string net = Path.Combine(root, "class/net");
            if (className == "Win32_BaseBoard" && File.Exists(board))
                instances.Add(Instance("SerialNumber", File.ReadAllText(board).Trim()));
            if (className == "Win32_NetworkAdapterConfiguration" && Directory.Exists(net))
            {
                foreach (string adapter in Directory.GetDirectories(net).OrderBy(name => name, StringComparer.Ordinal))
                {
                    if (Read(adapter, "type") == "772")          //环回接口
                        continue;
                    ManagementObject instance = Instance("MacAddress", Read(adapter, "address").ToUpperInvariant());
                    instance.properties["IPEnabled"] = Read(adapter, "operstate") == "up";
                    instances.Add(instance);
                }
            }
        }

        private static ManagementObject Instance(string name, object value)
        {
            ManagementObject instance = new ManagementObject();
            instance.properties[name] = value;
            return instance;
        }

        private static string Read(string adapter, string file)
        {
            return File.ReadAllText(Path.Combine(adapter, file)).Trim();
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(instances.GetEnumerator());
        }

        public class ManagementObjectEnumerator
        {
            private List<ManagementObject>.Enumerator instances;

            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator instances)
            {
                this.instances = instances;
            }

            public ManagementBaseObject Current => instances.Current;

            public bool MoveNext()
            {
                return instances.MoveNext();
            }
        }
    }
}
