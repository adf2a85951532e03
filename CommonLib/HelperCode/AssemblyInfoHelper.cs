using System;
using System.Reflection;

namespace CommonLib.HelperCode
{
    /// <summary>
    /// Reads the product name and version of an assembly.
    /// </summary>
    public static class AssemblyInfoHelper
    {
        public static string AssemblyProductRemote(Assembly assembly)
        {
            AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
            return product == null ? string.Empty : product.Product;
        }

        public static Version AssemblyVersionRemote(Assembly assembly)
        {
            return assembly.GetName().Version;
        }
    }
}
