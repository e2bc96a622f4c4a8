// Stand-in for the framework's System.Management (WMI), for builds off Windows. It holds only the
// members IxneLio calls and answers each query by evaluating it against the repository file that
// the environment variable WMI_REPOSITORY names, read anew at each Get().
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; }
    }

    public class RelatedObjectQuery : ObjectQuery
    {
        public RelatedObjectQuery(string query) : base(query)
        {
        }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The value of the named property, or null when the instance does not hold it.
        /// </summary>
        public object this[string propertyName]
        {
            // A property the instance lacks gives null in this stub, unlike System.Management,
            // which throws a ManagementException for a property name the class does not define.
            get { return Properties.TryGetValue(propertyName, out object value) ? value : null; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementBaseObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Associators = new Regex(@"^\s*ASSOCIATORS\s+OF\s+\{(.*)\}\s+WHERE\s+AssocClass\s*=\s*(\w+)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex ObjectPath = new Regex(@"^(\w+)\.(\w+)='(.*)'$");

        private readonly string scope;
        private readonly string query;

        public ManagementObjectSearcher(string query) : this(@"root\cimv2", query)
        {
        }

        public ManagementObjectSearcher(string scope, string query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectSearcher(ObjectQuery query) : this(query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            XElement[] instances = Namespace(XDocument.Load(Environment.GetEnvironmentVariable("WMI_REPOSITORY")).Root).ToArray();

            Match match = Select.Match(query);
            if (match.Success)
                return new ManagementObjectCollection(OfClass(instances, match.Groups[1].Value).Select(ToObject));

            match = Associators.Match(query);
            if (!match.Success)
                throw new NotSupportedException("Query not supported by the WMI stand-in: " + query);

            string path = match.Groups[1].Value;
            var associated = new List<ManagementBaseObject>();
            foreach (XElement association in OfClass(instances, match.Groups[2].Value))
            {
                string antecedent = (string)association.Element("Antecedent");
                string dependent = (string)association.Element("Dependent");
                string other = antecedent == path ? dependent : dependent == path ? antecedent : null;
                Match target = other == null ? Match.Empty : ObjectPath.Match(other);
                if (target.Success)
                    associated.AddRange(OfClass(instances, target.Groups[1].Value).Select(ToObject)
                        .Where(x => x[target.Groups[2].Value]?.ToString() == target.Groups[3].Value));
            }
            return new ManagementObjectCollection(associated);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The instances in this searcher's namespace: outside a namespace element they are in
        /// root\cimv2.
        /// </summary>
        private IEnumerable<XElement> Namespace(XElement root)
        {
            if (scope.Equals(@"root\cimv2", StringComparison.OrdinalIgnoreCase))
                return root.Elements().Where(x => x.Name.LocalName != "namespace");
            return root.Elements("namespace")
                .Where(x => scope.Equals((string)x.Attribute("name"), StringComparison.OrdinalIgnoreCase))
                .SelectMany(x => x.Elements());
        }

        private static IEnumerable<XElement> OfClass(IEnumerable<XElement> instances, string className)
        {
            return instances.Where(x => x.Name.LocalName.Equals(className, StringComparison.OrdinalIgnoreCase));
        }

        private static ManagementBaseObject ToObject(XElement instance)
        {
            var obj = new ManagementObject();
            foreach (XElement property in instance.Elements())
                obj.Properties[property.Name.LocalName] = Value((string)property.Attribute("type") ?? "string", property.Value);
            return obj;
        }

        private static readonly Dictionary<string, Type> CimTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "string", typeof(string) },
            { "boolean", typeof(bool) },
            { "uint16", typeof(ushort) },
            { "uint32", typeof(uint) },
            { "uint64", typeof(ulong) },
        };

        /// <summary>
        /// Converts the text to the .NET type that WMI gives for the CIM type; "[]" marks an array
        /// whose items are separated by commas.
        /// </summary>
        private static object Value(string type, string text)
        {
            bool isArray = type.EndsWith("[]");
            // A CIM type missing from the table, such as datetime or sint32, makes this lookup
            // throw KeyNotFoundException in this stub. System.Management returns such values
            // instead, datetime as a string and sint32 as an int.
            Type itemType = CimTypes[isArray ? type.Substring(0, type.Length - 2) : type];
            if (!isArray)
                return Convert.ChangeType(text, itemType, CultureInfo.InvariantCulture);
            string[] items = text.Split(',');
            Array array = Array.CreateInstance(itemType, items.Length);
            for (int i = 0; i < items.Length; i++)
                array.SetValue(Convert.ChangeType(items[i].Trim(), itemType, CultureInfo.InvariantCulture), i);
            return array;
        }
    }
}
