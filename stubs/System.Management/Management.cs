// Stand-in for the framework's System.Management (WMI), which Mono does not implement. Only the
// members the suite calls: queries are answered from a repository file that describes the
// machine (see Repository.cs and README.md), not from the operating system.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// Every Connect and query goes through Repository.Load, which reads the repository file again
    /// on each call, so edits to it between calls are seen; rows come back as ManagementObjects
    /// whose indexer finds properties by name, ignoring case.
    /// </summary>
    public class ManagementScope
    {
        internal readonly string Path;

        public ManagementScope(string path)
        {
            Path = path;
        }

        /// <summary>Fails, as WMI does, when the repository has no such namespace.</summary>
        public void Connect()
        {
            // An unknown namespace throws ArgumentException from Repository here, where
            // System.Management throws ManagementException.
            Repository.Load().Namespace(Path);
        }
    }

    public class ManagementPath
    {
        internal readonly string Path;

        public ManagementPath(string path)
        {
            Path = path;
        }
    }

    public class ObjectQuery
    {
        internal readonly string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class ObjectGetOptions
    {
    }

    public class ManagementObjectSearcher
    {
        readonly ManagementScope scope;
        readonly ObjectQuery query;

        public ManagementObjectSearcher(string query) : this(new ManagementScope(@"root\cimv2"), new ObjectQuery(query))
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Repository.Load().Query(scope.Path, query.QueryString));
        }
    }

    public class ManagementClass
    {
        readonly ManagementScope scope;
        readonly ManagementPath path;

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            this.scope = scope;
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Repository.Load().Query(scope.Path, "SELECT * FROM " + path.Path));
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        readonly PropertyDataCollection properties;

        internal ManagementObject(PropertyDataCollection properties)
        {
            this.properties = properties;
        }

        public PropertyDataCollection Properties
        {
            get { return properties; }
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName].Value; }
        }
    }

    public class PropertyDataCollection
    {
        internal readonly List<PropertyData> Items = new List<PropertyData>();

        /// <summary>Fails, as WMI does, for a property the instance does not have.</summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData data = Items.Find(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
                // A missing property throws ArgumentException in this stub, where
                // System.Management throws ManagementException.
                if (data == null)
                    throw new ArgumentException("Not found: " + propertyName);
                return data;
            }
        }
    }

    public class PropertyData
    {
        internal string Name;

        public object Value { get; internal set; }
    }
}
