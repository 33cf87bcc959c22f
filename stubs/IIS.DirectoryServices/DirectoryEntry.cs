// Stand-in for the IIS ADSI provider of System.DirectoryServices: an "IIS://localhost/..." path
// names a node of an IIS metabase XML file (the file that the environment variable IIS_METABASE
// names, else MetaBase.xml in the current folder). Each element of that file with a Location
// attribute is a node: its element name is the schema class, its attributes are the properties,
// and the nodes whose Location lies one level below are its children. A property with several
// values (such as a site's ServerBindings) holds them one a line. Paths are compared without
// regard to case, as IIS does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private const string Prefix = "IIS://localhost";
        private readonly string location;
        private XElement node;

        public DirectoryEntry(string path)
        {
            if (!path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new DirectoryServicesCOMException("Unknown provider or server: " + path);
            }
            location = "/LM" + path.Substring(Prefix.Length).TrimEnd('/');
        }

        private DirectoryEntry(XElement node)
        {
            this.node = node;
            location = (string)node.Attribute("Location");
        }

        public string Name
        {
            get { return location.Substring(location.LastIndexOf('/') + 1); }
        }

        public string SchemaClassName
        {
            get { return Node.Name.LocalName; }
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(Node); }
        }

        public DirectoryEntries Children
        {
            get
            {
                string prefix = location + "/";
                return new DirectoryEntries(Nodes(Node.Document).Where(n =>
                {
                    string child = (string)n.Attribute("Location");
                    return child.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && child.IndexOf('/', prefix.Length) < 0;
                }).Select(n => new DirectoryEntry(n)).ToList());
            }
        }

        private XElement Node
        {
            get
            {
                if (node == null)
                {
                    string file = Environment.GetEnvironmentVariable("IIS_METABASE") ?? "MetaBase.xml";
                    if (!File.Exists(file))
                    {
                        throw new DirectoryServicesCOMException("The IIS metabase " + file + " was not found.");
                    }
                    node = Nodes(XDocument.Load(file)).FirstOrDefault(n => string.Equals((string)n.Attribute("Location"), location, StringComparison.OrdinalIgnoreCase));
                    if (node == null)
                    {
                        throw new DirectoryServicesCOMException("The path " + location + " is not in the IIS metabase.");
                    }
                }
                return node;
            }
        }

        private static IEnumerable<XElement> Nodes(XDocument document)
        {
            return document.Descendants().Where(n => n.Attribute("Location") != null);
        }

        public void Dispose()
        {
        }
    }

    public class DirectoryEntries : IEnumerable
    {
        private readonly List<DirectoryEntry> entries;

        internal DirectoryEntries(List<DirectoryEntry> entries)
        {
            this.entries = entries;
        }

        public IEnumerator GetEnumerator()
        {
            return entries.GetEnumerator();
        }
    }

    public class PropertyCollection
    {
        private readonly XElement node;

        internal PropertyCollection(XElement node)
        {
            this.node = node;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                XAttribute attribute = node.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, propertyName, StringComparison.OrdinalIgnoreCase));
                return new PropertyValueCollection(attribute == null ? null : attribute.Value);
            }
        }
    }

    /// <summary>
    /// The values of one property: none when the node lacks it. Value is the one value, or an
    /// array when there are several.
    /// </summary>
    public class PropertyValueCollection
    {
        private readonly string[] values;

        internal PropertyValueCollection(string value)
        {
            values = value == null ? new string[0] : value.Split('\n').Select(v => v.Trim()).ToArray();
        }

        public object Value
        {
            get { return values.Length == 0 ? null : values.Length == 1 ? values[0] : (object)values; }
        }

        public int Count
        {
            get { return values.Length; }
        }

        public object this[int index]
        {
            get
            {
                if (index >= Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return values[index];
            }
        }
    }

    public class DirectoryServicesCOMException : COMException
    {
        public DirectoryServicesCOMException(string message) : base(message)
        {
        }
    }
}
