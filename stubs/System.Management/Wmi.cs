// Stand-in for WMI (System.Management), which Mono does not implement. It answers WQL SELECT
// queries over the instances listed in an XML file describing this machine: machine.xml beside this
// assembly, or the file named by the environment variable WMI_STANDIN_DATA. Only the members the
// suite calls are here.
namespace System.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    public class ConnectionOptions
    {
    }

    public class EnumerationOptions
    {
        public bool ReturnImmediately { get; set; }

        public bool Rewindable { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope()
        {
        }

        public ManagementScope(string path) => Path = path;

        public ManagementScope(string path, ConnectionOptions options) => Path = path;

        public string Path { get; set; }

        public bool IsConnected { get; private set; }

        public void Connect() => IsConnected = true;

        /// <summary>The namespace of a path such as \\.\root\cimv2:Class, in lower case.</summary>
        internal static string NamespaceOf(string path)
        {
            string name = (path ?? "root\\cimv2").Split(':')[0].Replace('/', '\\').ToLowerInvariant();
            name = Regex.Replace(name, @"^\\\\[^\\]*\\", "").TrimStart('\\');
            return name.Length == 0 ? "root\\cimv2" : name;
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery()
        {
        }

        public ObjectQuery(string query) => QueryString = query;

        public virtual string QueryString { get; set; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string className) => ClassName = className;

        public string ClassName { get; set; }

        public string Condition { get; set; }

        public override string QueryString
        {
            get => "SELECT * FROM " + ClassName + (string.IsNullOrEmpty(Condition) ? "" : " WHERE " + Condition);
            set => base.QueryString = value;
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject(string className) => ClassName = className;

        internal string ClassName { get; }

        public object this[string propertyName]
        {
            get
            {
                if (!Values.TryGetValue(propertyName, out object value))
                    throw new ManagementException("Not found: " + ClassName + "." + propertyName);
                return value;
            }
            set => Values[propertyName] = value;
        }

        public object GetPropertyValue(string propertyName) => this[propertyName];

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className) : base(className)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items) => this.items = items;

        public int Count => items.Count;

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(items);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            readonly List<ManagementObject> items;
            int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> items) => this.items = items;

            public ManagementBaseObject Current => items[index];

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++index < items.Count;

            public void Reset() => index = -1;

            public void Dispose()
            {
            }
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher()
        {
        }

        public ManagementObjectSearcher(string queryString) : this(null, new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ObjectQuery query) : this(null, query)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString) : this(new ManagementScope(scope), new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(string scope, string queryString, EnumerationOptions options) : this(scope, queryString)
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            Scope = scope ?? new ManagementScope();
            Query = query;
        }

        public ManagementScope Scope { get; set; } = new ManagementScope();

        public ObjectQuery Query { get; set; }

        public ManagementObjectCollection Get() => new ManagementObjectCollection(Machine.Select(ManagementScope.NamespaceOf(Scope.Path), Query.QueryString));

        public void Dispose()
        {
        }
    }

    public class ManagementClass : IDisposable
    {
        readonly string path;

        public ManagementClass(string path) => this.path = path;

        public ManagementObjectCollection GetInstances() =>
            new ManagementObjectCollection(Machine.Select(ManagementScope.NamespaceOf(path), "SELECT * FROM " + path.Split(':').Last()));

        public void Dispose()
        {
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The instances of the data file, and the WQL SELECT over them.
    /// </summary>
    static class Machine
    {
        static string DataFile =>
            Environment.GetEnvironmentVariable("WMI_STANDIN_DATA") ??
            Path.Combine(Path.GetDirectoryName(typeof(Machine).Assembly.Location), "machine.xml");

        static readonly Regex SelectPattern = new Regex(@"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<where>.+))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex Term = new Regex(@"^\s*(?<prop>\w+)\s*(?<op>=|<>|!=|\bLIKE\b)\s*(?<value>'(\\.|[^'])*'|""(\\.|[^""])*""|[-\w.]+)\s*", RegexOptions.IgnoreCase);
        static readonly Regex Joiner = new Regex(@"^(AND|OR)\b", RegexOptions.IgnoreCase);

        internal static List<ManagementObject> Select(string nameSpace, string query)
        {
            Match match = SelectPattern.Match(query ?? "");
            if (!match.Success)
                throw new ManagementException("Invalid query: " + query);
            string className = match.Groups["class"].Value;
            var result = new List<ManagementObject>();
            foreach (XElement element in XDocument.Load(DataFile).Root.Elements("instance"))
            {
                if (!string.Equals((string)element.Attribute("class"), className, StringComparison.OrdinalIgnoreCase) ||
                    !string.Equals(((string)element.Attribute("namespace") ?? "root\\cimv2").ToLowerInvariant(), nameSpace))
                    continue;
                var instance = new ManagementObject(className);
                foreach (XElement property in element.Elements("property"))
                    instance.Values[(string)property.Attribute("name")] = Value(property);
                if (!match.Groups["where"].Success || Matches(instance, match.Groups["where"].Value))
                    result.Add(instance);
            }
            return result;
        }

        static object Value(XElement property)
        {
            string type = (string)property.Attribute("type") ?? "string";
            if (property.Elements("value").Any())
                return property.Elements("value").Select(v => v.Value).ToArray();
            string text = property.Value;
            switch (type)
            {
                case "uint8[]": return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(b => byte.Parse(b, CultureInfo.InvariantCulture)).ToArray();
                case "uint16": return ushort.Parse(text, CultureInfo.InvariantCulture);
                case "uint32": return uint.Parse(text, CultureInfo.InvariantCulture);
                case "uint64": return ulong.Parse(text, CultureInfo.InvariantCulture);
                case "boolean": return bool.Parse(text);
                default: return text;
            }
        }

        /// <summary>
        /// A WHERE clause of terms (property, =, &lt;&gt; or LIKE, value) joined by AND and OR, AND first.
        /// </summary>
        static bool Matches(ManagementObject instance, string where)
        {
            bool any = false, all = true;
            string rest = where.Trim();
            while (true)
            {
                Match term = Term.Match(rest);
                if (!term.Success)
                    throw new ManagementException("Invalid condition: " + where);
                all &= TermHolds(instance, term.Groups["prop"].Value, term.Groups["op"].Value.ToUpperInvariant(), Literal(term.Groups["value"].Value));
                rest = rest.Substring(term.Length);
                if (rest.Length == 0)
                    return any || all;
                Match joiner = Joiner.Match(rest);
                if (!joiner.Success)
                    throw new ManagementException("Invalid condition: " + where);
                if (joiner.Value.ToUpperInvariant() == "OR")
                {
                    any |= all;
                    all = true;
                }
                rest = rest.Substring(joiner.Length).TrimStart();
            }
        }

        static string Literal(string token)
        {
            if (token.Length >= 2 && (token[0] == '\'' || token[0] == '"'))
                return Regex.Replace(token.Substring(1, token.Length - 2), @"\\(.)", "$1");
            return token;
        }

        static bool TermHolds(ManagementObject instance, string property, string op, string value)
        {
            instance.Values.TryGetValue(property, out object actual);
            string text = Convert.ToString(actual, CultureInfo.InvariantCulture) ?? "";
            switch (op)
            {
                case "=": return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
                case "LIKE": return Regex.IsMatch(text, "^" + Regex.Escape(value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
                default: return !string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
