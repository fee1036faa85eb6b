/*
 * Supplies a serialization surrogate selector that returns a nested mapper for any type whose
 * namespace does not start with "System". While deserializing, the mapper passes each stored entry
 * name through the static DecodeString helper. It then writes the value into a matching instance
 * field, walking up base classes for "Base+field" names. If no field matches, it tries a matching
 * instance property, and it logs any name it cannot place.
 */
using ObfuscationDebugHelper;
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace CachingFramework
{
    public class ObfuscationFieldSurrogateSelector : ISurrogateSelector
    {
        public void ChainSelector(ISurrogateSelector selector)
        {
        }

        public ISurrogateSelector GetNextSelector()
        {
            return this;
        }

        public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
        {
            // The test is a plain prefix match, so this program's own types in namespace System,
            // such as LongBitArray and Pair, also get no surrogate, while a type with a null
            // namespace does get one.
            if (type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                selector = null;
                return null;
            }
            selector = this;
            return new ObfuscationFieldMapper(type);
        }

        private class ObfuscationFieldMapper : ISerializationSurrogate
        {
            private Type parentType;

            public ObfuscationFieldMapper(Type parentType)
            {
                this.parentType = parentType;
            }

            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
            }

            /// <summary>
            /// Each entry is handled on its own, and a name that matches nothing is only logged
            /// while the loop goes on; the same obj is returned, so values land on the instance the
            /// formatter passed in.
            /// </summary>
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                var e = info.GetEnumerator();
                while (e.MoveNext())
                {
                    var serEntry = e.Current;
                    string field = serEntry.Name;
                    field = ObfuscationHelper.DecodeString(field);

                    bool setField = true;

                    if(!trySetField(field, obj, serEntry.Value))
                    {
                        setField = trySetProperty(field, obj, serEntry.Value);
                    }

                    if(!setField)
                    {
                        Console.WriteLine("Could not find a field '" + field + "' in class '" + this.parentType.Name + "'");
                    }
                }

                return obj;
            }

            private bool trySetField(string name, object parent, object value)
            {
                // A private field declared on a base class is stored as "BaseName+field", and
                // GetField finds it only on that base class.
                Type owner = this.parentType;
                int plus = name.IndexOf('+');
                // Example: for "Base+count" plus is 4, so owner climbs until its Name is "Base"
                // and "count" is looked up there; with no '+' plus is -1, the loop is skipped and
                // Substring(0) looks up the whole name on parentType; if no ancestor is named
                // "Base", owner ends null and false is returned.
                while (plus > 0 && owner != null && owner.Name != name.Substring(0, plus))
                {
                    owner = owner.BaseType;
                }
                var field = owner == null ? null : owner.GetField(name.Substring(plus + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(parent, value);
                    return true;
                }

                return false;
            }

            private bool trySetProperty(string name, object parent, object value)
            {
                // Tried only when no field matched, and the name is used whole, with no base-class
                // prefix handling.
                var property = this.parentType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if(property != null)
                {
                    property.SetValue(parent, value);
                    return true;
                }

                return false;
            }
        }
    }
}
