using System;
using System.Reflection;

namespace EnvironmentVariables
{
    /// <summary>
    /// Used to describe a Method on an Object for application of the Visitor Pattern.
    /// This attribute allows all Node to declare static methods reachable by tree traversal, search walkers and visitors.
    /// The methods can be extended for oytput capabilities and settings declarations.
    /// This is a very central mechanism for adding and removing functionality to and animing traversal and visitor actions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]

    public class ReflectionMethodId : Attribute
    {
        ReflectionMethodKeys key;

        public ReflectionMethodId(ReflectionMethodKeys key)
        {
            this.key = key;
        }

        /// <summary>
        /// Extracts the Instance of the TSExtensionMethodID attribute from and object and the instance of the method presented in the input object
        /// </summary>
        /// <param name="o"></param>
        /// <returns>returns null when attribute could not be found</returns>
        public static object getValue(object o, ReflectionMethodKeys key)
        {
            object extension = null;
            if (o != null)
            {
                MethodInfo[] info = o.GetType().GetMethods();

                foreach (MethodInfo method in info)
                {
                    //find the method with the matching declaration in C# attribute reflection
                    var attribute = Attribute.GetCustomAttribute(method, typeof(ReflectionMethodId));

                    if (attribute != null && attribute is ReflectionMethodId && ((ReflectionMethodId)attribute).key == key)
                    {
                        // The method is not static-checked; an instance method runs against o.
                        extension = method.Invoke(o, null);

                        return extension;
                    }
                }
            }
            return extension;
        }

    }
}
