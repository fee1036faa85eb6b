/*
 * Turns serialized type names back into Type objects by trying a chain of lookups until one
 * succeeds. The chain tries the named assembly, then this library, the entry, calling and supplied
 * assemblies, then every loaded assembly. After that it uses a short-name index, then rewritten
 * generic arguments, and last a retry with DecodeString applied to both names. The index in
 * typesByMainName is static: the static constructor fills it once from the assemblies loaded at
 * that time, and every lookup reads it. BindToType feeds the formatter's names into this chain,
 * with the type given at construction as one more assembly hint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace CachingFramework
{
    public class BindChanger : SerializationBinder
    {
        Type type;

        /// <summary>
        /// Maps a short Name without namespace, such as "List`1" for a generic, to every type that
        /// has it; all instances and calls share it.
        /// </summary>
        static Dictionary<string, List<Type>> typesByMainName = new Dictionary<string, List<Type>>();

        public BindChanger(Type type)
        {
            this.type = type;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            return ResolveType(assemblyName, typeName, type);
        }

        /// <summary>
        /// Expects "TypeName, AssemblyName" and cuts at the first comma, so "Ns.Foo, Lib,
        /// Culture=neutral" gives type "Ns.Foo" and assembly "Lib, Culture=neutral". Without a
        /// comma IndexOf returns -1 and Substring throws.
        /// </summary>
        public static Type ResolveType(string objectSerializationID)
        {
            int sepIndex = objectSerializationID.IndexOf(",");
            string typeName = objectSerializationID.Substring(0, sepIndex).Trim();
            sepIndex++;
            int assSize = objectSerializationID.Length - sepIndex;
            string assName = objectSerializationID.Substring(sepIndex, assSize).Trim();
            return ResolveType(assName, typeName);
        }

        /// <summary>
        /// Each step runs only while nothing has been found, so the first hit wins; throwOnError
        /// false makes each miss return null instead of throwing.
        /// </summary>
        public static Type ResolveType(string assemblyName, string typeName, Type providedType = null)
        {
            Type resolved = null;
            string assName = assemblyName;

            resolved = Type.GetType(String.Format("{0}, {1}", typeName, assName), false);
            if (resolved == null)
            {
                assName = Assembly.GetExecutingAssembly().FullName;
                resolved = Type.GetType(String.Format("{0}, {1}", typeName, assName), false);
            }
            // GetEntryAssembly is null when hosted without a managed entry point; this step is
            // then skipped and the later fallbacks still run.
            if (resolved == null && Assembly.GetEntryAssembly() != null)
            {
                assName = Assembly.GetEntryAssembly().FullName;
                resolved = Type.GetType(String.Format("{0}, {1}", typeName, assName), false);
            }
            if (resolved == null)
            {
                assName = Assembly.GetCallingAssembly().FullName;
                resolved = Type.GetType(String.Format("{0}, {1}", typeName, assName), false);
            }
            if (resolved == null && providedType != null)
            {
                assName = providedType.Assembly.FullName;
                resolved = Type.GetType(String.Format("{0}, {1}", typeName, assName), false);
            }
            
            if (resolved == null)
            {
                //If not, go through all the assemblies                
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < assemblies.Length && resolved == null; i++)
                {
                    assName = assemblies[i].FullName;
                    resolved = Type.GetType(String.Format("{0}, {1}", typeName, assName), false);
                }
                // The index ignores the assembly name, so a type can still be found by its short
                // name and namespace when none of the assemblies tried above defines it under the
                // given name.
                if (resolved == null)
                {
                    //If not, try to resolve from the fullid
                    if (!TryResolveFromFullID(typeName, out resolved))
                    {
                        resolved = null;
                    }
                }
                if (resolved == null) {
                    // Rewrites each bracketed piece that the index can resolve and runs the whole
                    // chain again on the new name; null means nothing changed.
                    string newTypeID = NestedResolution(typeName);
                    if (newTypeID != null)
                    {
                        // The rewritten lookup's result, even null, is returned as is, so the
                        // DecodeString retry below does not run in this case.
                        return ResolveType(assemblyName, newTypeID, providedType);
                    }
                }
            }
            if(resolved == null)
            {
                string decodedAssemblyName = ObfuscationDebugHelper.ObfuscationHelper.DecodeString(assemblyName);
                string decodedTypeName = ObfuscationDebugHelper.ObfuscationHelper.DecodeString(typeName);
                // Recurses only when DecodeString changed a name, so an unchanged pair ends here
                // with null.
                if (!decodedTypeName.Equals(typeName) || !decodedAssemblyName.Equals(assemblyName))
                {
                    resolved = ResolveType(decodedAssemblyName, decodedTypeName, providedType);
                }
            }
            return resolved;
        }

        /// <summary>
        /// Runs once before the class is first used. Assemblies loaded later are not indexed, and
        /// an assembly whose GetTypes throws is skipped as a whole.
        /// </summary>
        static BindChanger()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            for (int x = 0; x < assemblies.Length; x++)
            {
                try {
                    Type[] types = assemblies[x].GetTypes();
                    foreach(Type type in types)
                    {
                        List<Type> sameNames = null;
                        // Types that share a short name collect in one list in load order, and
                        // that order later settles namespace ties.
                        if(!typesByMainName.TryGetValue(type.Name, out sameNames))
                        {
                            sameNames = new List<Type>();
                            typesByMainName[type.Name] = sameNames;
                        }
                        sameNames.Add(type);
                    }
                } catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// "Box`1[[Foo, OldLib]]" splits into "Box`1", "", "Foo, OldLib", "", "". A resolved piece
        /// 0 is replaced by its FullName and any other resolved piece by its AssemblyQualifiedName,
        /// each through a Replace over the whole ID. Empty pieces never resolve, so Replace never
        /// receives an empty string.
        /// </summary>
        private static string NestedResolution(string typeID)
        {
            string orgTypeID = typeID;

            if (typeID.Contains("["))
            {
                string[] foundTypes = typeID.Split('[', ']');
                for (int x = 0; x < foundTypes.Length; x++)
                {
                    Type resolvedType;
                    
                    if (TryResolveFromFullID(foundTypes[x], out resolvedType))
                    {
                        string replacer = x == 0 ? resolvedType.FullName : resolvedType.AssemblyQualifiedName;
                        typeID = typeID.Replace(foundTypes[x], replacer);
                    }
                }
            }

            return !orgTypeID.Equals(typeID) ? typeID : null;
        }
        
        /// <summary>
        /// Handles only IDs without brackets: it cuts at the first comma and keeps the text after
        /// the last dot. "Ns.Sub.Foo, Lib" gives limit 10 and name "Foo"; "Foo" gives limit 3 and
        /// index -1, then 0. A single candidate is returned whatever its namespace, and several go
        /// to TryMatchByNameSpace.
        /// </summary>
        private static bool TryResolveFromFullID(string fullID, out Type t)
        {
            t = null;

            if (!fullID.Contains("["))
            {
                int limit = fullID.IndexOf(',');
                if(limit < 0) { limit = fullID.Length; }
                int index = limit - 1;
                if (limit > 0)
                {
                    // Stops at the last dot, or at -1 for a name with no dot, so the name starts
                    // after the increment below.
                    while (index >= 0 && !fullID[index].Equals('.'))
                    {
                        index--;
                    }
                }
                if (index >= -1 && limit >= 0)
                {
                    index++;
                    // An empty name, as from "" or "Ns.", is never looked up.
                    if (index != limit)
                    {
                        string name = fullID.Substring(index, limit - index);

                        List<Type> availableTypes = null;
                        if (typesByMainName.TryGetValue(name, out availableTypes))
                        {
                            if (availableTypes.Count == 1)
                            {
                                t = availableTypes[0];
                                return true;
                            }
                            else
                            {
                                return TryMatchByNameSpace(availableTypes, fullID, name, out t);
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The first candidate whose namespace prefixes the raw or decoded ID wins, so the list
        /// order decides ties between nested namespaces. A type in the global namespace has no
        /// namespace and matches an ID that starts with its own name.
        /// </summary>
        private static bool TryMatchByNameSpace(List<Type> availableTypes, string fullID, string name, out Type bestMatchingType)
        {
            bestMatchingType = null;
            string deobfuscatedMatch = ObfuscationDebugHelper.ObfuscationHelper.DecodeString(fullID);

            foreach (Type type in availableTypes)
            {
                string nameSpace = type.Namespace ?? name;
                if (fullID.StartsWith(nameSpace) || deobfuscatedMatch.StartsWith(nameSpace))
                {
                    bestMatchingType = type;
                    return true;
                }
            }

            return false;
        }
    }
}
