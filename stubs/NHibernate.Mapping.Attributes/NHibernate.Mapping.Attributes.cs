// Stand-in for the NHibernate.Mapping.Attributes package, which the package registry does not serve.
// It holds only the attributes the IxviNo entities use and HbmSerializer, which turns the classes
// marked with them into an NHibernate hbm.xml mapping. Written from its callers in this project.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace NHibernate.Mapping.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ClassAttribute : Attribute
    {
        public string Table { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IdAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class GeneratorAttribute : Attribute
    {
        /// <summary>
        /// Position is stored but Serialize never reads it; in NHibernate.Mapping.Attributes the
        /// position argument sets the order of several mapping attributes on one member.
        /// </summary>
        public GeneratorAttribute(int position)
        {
            Position = position;
        }

        public int Position { get; }
        public string Class { get; set; }
    }

    /// <summary>
    /// Unlike the library's PropertyAttribute, this one has no settings such as Name, Column or
    /// Type, so Serialize maps each marked property by its own name only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CompositeIdAttribute : Attribute
    {
        public string Name { get; set; }
        public Type ClassType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class KeyPropertyAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Writes the hbm.xml mapping of every class in an assembly that carries ClassAttribute.
    /// </summary>
    public class HbmSerializer
    {
        public static HbmSerializer Default { get; } = new HbmSerializer();

        public MemoryStream Serialize(Assembly assembly)
        {
            const string ns = "urn:nhibernate-mapping-2.2";
            var stream = new MemoryStream();
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false };
            using (var w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartElement("hibernate-mapping", ns);
                foreach (var type in assembly.GetTypes().Where(t => t.IsDefined(typeof(ClassAttribute), false)).OrderBy(t => t.FullName))
                {
                    var cls = type.GetCustomAttribute<ClassAttribute>(false);
                    w.WriteStartElement("class", ns);
                    w.WriteAttributeString("name", TypeName(type));
                    w.WriteAttributeString("table", cls.Table ?? type.Name);
                    var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(p => p.MetadataToken).ToList();
                    foreach (var p in props)
                    {
                        var id = p.GetCustomAttribute<IdAttribute>(false);
                        var compositeId = p.GetCustomAttribute<CompositeIdAttribute>(false);
                        if (id != null)
                        {
                            w.WriteStartElement("id", ns);
                            w.WriteAttributeString("name", id.Name ?? p.Name);
                            w.WriteStartElement("generator", ns);
                            w.WriteAttributeString("class", p.GetCustomAttribute<GeneratorAttribute>(false)?.Class ?? "assigned");
                            w.WriteEndElement();
                            w.WriteEndElement();
                        }
                        else if (compositeId != null)
                        {
                            w.WriteStartElement("composite-id", ns);
                            w.WriteAttributeString("name", compositeId.Name ?? p.Name);
                            w.WriteAttributeString("class", TypeName(compositeId.ClassType ?? p.PropertyType));
                            foreach (var key in p.GetCustomAttributes<KeyPropertyAttribute>(false))
                            {
                                w.WriteStartElement("key-property", ns);
                                w.WriteAttributeString("name", key.Name);
                                w.WriteEndElement();
                            }
                            w.WriteEndElement();
                        }
                    }
                    foreach (var p in props.Where(p => p.IsDefined(typeof(PropertyAttribute), false)))
                    {
                        w.WriteStartElement("property", ns);
                        w.WriteAttributeString("name", p.Name);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            stream.Position = 0;
            return stream;
        }

        private static string TypeName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }
    }
}
