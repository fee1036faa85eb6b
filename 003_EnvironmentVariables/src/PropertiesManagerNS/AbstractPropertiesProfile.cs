using EnvironmentVariables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace PropertiesManagerNS
{
    /// <summary>
    /// A settings profile: its property fields marked with CollectionProperty are saved to a
    /// .prop file and read back by load, and PropertiesProfilePanel edits them.
    /// </summary>
    public abstract class AbstractPropertiesProfile
    {
        /// <summary>
        /// Whether the user may change this profile's values in PropertiesProfilePanel.
        /// </summary>
        protected internal BoolProperty editable = new BoolProperty(false, "Editable", "Whether the values may be changed.");

        protected AbstractPropertiesProfile()
        {
            init();
        }

        /// <summary>
        /// Called when the profile is created, before the constructor body of the subclass.
        /// </summary>
        protected internal abstract void init();

        /// <summary>
        /// Called by load after the saved values were read.
        /// </summary>
        public abstract void OnFinishedLoading();

        public abstract string getName();

        protected internal abstract SoftwareVersionType getSoftwareVersion();

        /// <summary>
        /// File the profile is saved to by save().
        /// </summary>
        public abstract string defaultDestination();

        public abstract bool allowUserSchemas();

        protected internal abstract string doGetSchemasDir();

        /// <summary>
        /// The CollectionProperty fields of this profile, in declaration order, with their
        /// collection.
        /// </summary>
        internal List<Tuple<FieldInfo, CollectionPropertyAttribute>> getPropertyFields()
        {
            var ret = new List<Tuple<FieldInfo, CollectionPropertyAttribute>>();
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = f.GetCustomAttribute<CollectionPropertyAttribute>();
                    if (attr != null && typeof(AProperty).IsAssignableFrom(f.FieldType))
                        ret.Add(Tuple.Create(f, attr));
                }
            }
            return ret;
        }

        public void save()
        {
            save(defaultDestination());
        }

        /// <summary>
        /// Writes the profile's type and every property value to path.
        /// </summary>
        public void save(string path)
        {
            Type type = GetType();
            var root = new XElement("PropertiesProfile", new XAttribute("type", type.FullName + ", " + type.Assembly.GetName().Name),
                getPropertyFields().Select(p => new XElement("Property", new XAttribute("name", p.Item1.Name), ((AProperty)p.Item1.GetValue(this)).toStorageString())));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            root.Save(path);
        }

        /// <summary>
        /// Returns the profile saved at path with its values, or null when there is no readable
        /// profile. Values of properties the file does not name keep their defaults.
        /// </summary>
        public static AbstractPropertiesProfile load(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                XElement root = XElement.Load(path);
                Type type = Type.GetType((string)root.Attribute("type"));
                if (type == null || !typeof(AbstractPropertiesProfile).IsAssignableFrom(type))
                    return null;
                var profile = (AbstractPropertiesProfile)Activator.CreateInstance(type, true);
                var fields = profile.getPropertyFields().ToDictionary(p => p.Item1.Name, p => p.Item1);
                foreach (XElement e in root.Elements("Property"))
                {
                    FieldInfo f;
                    if (fields.TryGetValue((string)e.Attribute("name"), out f))
                        ((AProperty)f.GetValue(profile)).fromStorageString(e.Value);
                }
                profile.OnFinishedLoading();
                return profile;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
    }
}
