using System.Reflection;

namespace Dorvonia.Windows
{
    /// <summary>
    /// The name, version and copyright of an assembly, as VersionInformation lists them.
    /// </summary>
    public class AssemblyInformation
    {
        public AssemblyInformation(Assembly assembly)
        {
            AssemblyName name = assembly.GetName();
            Name = name.Name;
            Version = name.Version.ToString();
            Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }

        public string Name { get; }

        public string Version { get; }

        public string Copyright { get; }
    }
}
