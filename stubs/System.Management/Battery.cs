// Stand-in for System.Management under Mono, whose WMI is not implemented: only what
// Flash.battery() calls, in the shapes the compiled tool calls. "Select * FROM Win32_Battery"
// gives one object for each entry of Linux's /sys/class/power_supply (or the folder that
// POWER_SUPPLY_DIR names) whose type is Battery, with its capacity as EstimatedChargeRemaining.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            string dir = Environment.GetEnvironmentVariable("POWER_SUPPLY_DIR") ?? "/sys/class/power_supply";
            var found = new List<ManagementObject>();
            // Any query not ending in Win32_Battery gives an empty collection in this stub, unlike
            // System.Management, which runs the WQL query through WMI.
            if (query.EndsWith("Win32_Battery", StringComparison.OrdinalIgnoreCase) && Directory.Exists(dir))
            {
                foreach (string entry in Directory.GetFileSystemEntries(dir).OrderBy(e => e, StringComparer.Ordinal))
                {
                    string type = Path.Combine(entry, "type"), capacity = Path.Combine(entry, "capacity");
                    if (!File.Exists(type) || File.ReadAllText(type).Trim() != "Battery") continue;
                    object charge = File.Exists(capacity) ? (object)ushort.Parse(File.ReadAllText(capacity).Trim()) : null;
                    // Each object here carries only EstimatedChargeRemaining, whereas
                    // System.Management's Win32_Battery objects carry every property of the class.
                    found.Add(new ManagementObject(new PropertyData("EstimatedChargeRemaining", charge)));
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IDisposable
    {
        private List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects.GetEnumerator());
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            private IEnumerator<ManagementObject> inner;

            internal ManagementObjectEnumerator(IEnumerator<ManagementObject> inner)
            {
                this.inner = inner;
            }

            public ManagementBaseObject Current => inner.Current;

            public bool MoveNext() => inner.MoveNext();

            public void Dispose() => inner.Dispose();
        }
    }

    public class ManagementBaseObject
    {
        public PropertyDataCollection Properties { get; }

        internal ManagementBaseObject(params PropertyData[] properties)
        {
            Properties = new PropertyDataCollection(properties);
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(params PropertyData[] properties) : base(properties)
        {
        }
    }

    public class PropertyDataCollection
    {
        private PropertyData[] properties;

        internal PropertyDataCollection(PropertyData[] properties)
        {
            this.properties = properties;
        }

        public PropertyDataEnumerator GetEnumerator()
        {
            return new PropertyDataEnumerator(properties);
        }

        public class PropertyDataEnumerator
        {
            private PropertyData[] properties;
            private int index = -1;

            internal PropertyDataEnumerator(PropertyData[] properties)
            {
                this.properties = properties;
            }

            public PropertyData Current => properties[index];

            public bool MoveNext() => ++index < properties.Length;
        }
    }

    public class PropertyData
    {
        public string Name { get; }

        public object Value { get; }

        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
