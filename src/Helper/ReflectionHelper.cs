using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Finds types in the assemblies loaded into the current application domain.
    /// </summary>
    internal static class ReflectionHelper
    {
        /// <summary>
        /// Returns every non-abstract class of the loaded assemblies that can be assigned to
        /// <typeparamref name="T"/>, for example the host's controllers deriving from a library
        /// controller.
        /// </summary>
        internal static IEnumerable<Type> GetImplementationTypesOf<T>()
        {
            Type baseType = typeof(T);
            var result = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in GetLoadableTypes(assembly))
                {
                    if (type.IsClass && !type.IsAbstract && baseType.IsAssignableFrom(type))
                    {
                        result.Add(type);
                    }
                }
            }
            return result;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types whose dependencies cannot be loaded come back as null; the others are kept.
                return e.Types.Where(t => t != null);
            }
        }
    }
}
