using System;
using System.Linq;

namespace EnvironmentVariables {
    /// <summary>
    /// Attribute consisting of a name for a property and an annotation.
    /// 
    /// Use for any enums!
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EnumPropertyDisplayName : Attribute {
        /// <summary>
        /// Holds the name and annotation that are attached to one enum member.
        /// </summary>
        string desplayName = "";
        string annotation = "";

        /// <summary>
        /// Creates an attribute for property displaynames with an optional part Annotation (like an additional unit) for enums.
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="annotation"></param>
        public EnumPropertyDisplayName(string displayName, string annotation = "") {
            this.desplayName = displayName;
            this.annotation = annotation;
        }

        /// <summary>
        /// Returns part one for an enum (i.e. its name)
        /// </summary>
        public string DisplayName {
            get {
                return desplayName;
            }
        }


        /// <summary>
        /// Returns part two for an enum (i.e. its annotation)
        /// </summary>
        public string Annotation {
            get {
                return annotation;
            }
        }

        /// <summary>
        /// The value must be a single named member. ToString of an undefined or combined value does
        /// not match a field, so GetField returns null and the call fails.
        /// </summary>
        public static string GetDisplayName(Enum enumType) {
            EnumPropertyDisplayName attribute = enumType.GetType().GetField(enumType.ToString()).GetCustomAttributes(typeof(EnumPropertyDisplayName), false).FirstOrDefault() as EnumPropertyDisplayName;
            // A member without the attribute falls back to its declared name.
            if (attribute == null) {
                return Enum.GetName(enumType.GetType(), enumType);
            }
            return attribute.DisplayName;
        }

        /// <summary>
        /// Same lookup as GetDisplayName. The precondition about single named members applies here
        /// too.
        /// </summary>
        public static string GetAnnotation(Enum enumType) {
            EnumPropertyDisplayName attribute = enumType.GetType().GetField(enumType.ToString()).GetCustomAttributes(typeof(EnumPropertyDisplayName), false).FirstOrDefault() as EnumPropertyDisplayName;
            // A member without the attribute returns its name, not an empty annotation.
            if (attribute == null) {
                return Enum.GetName(enumType.GetType(), enumType);
            }
            return attribute.Annotation;
        }

    }
}
