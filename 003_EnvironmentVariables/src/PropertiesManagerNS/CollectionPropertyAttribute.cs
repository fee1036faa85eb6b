using System;

namespace PropertiesManagerNS
{
    /// <summary>
    /// Marks a property field of a profile: the field is saved and shown in the collection
    /// (group) of this name. Collections are ordered by their sort key, which is the name
    /// unless given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CollectionPropertyAttribute : Attribute
    {
        public readonly string Name;
        public readonly string SortKey;

        public CollectionPropertyAttribute(string name, string sortKey = null)
        {
            Name = name;
            SortKey = sortKey ?? name;
        }
    }
}
