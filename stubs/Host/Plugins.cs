// Stand-in for the host application's plug-in surface: the host loads each part, runs its
// IServiceConfigurator and creates its [Plugin] class. The host is a Windows desktop program that
// is not available here; example/ does its part.
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime
{
    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>Where a part's assembly is, and the folder the host gives it for its own files.</summary>
    public class PluginContext
    {
        public PluginContext(string assemblyDir, string contentDir, PluginSpec spec)
        {
            AssemblyDir = assemblyDir;
            ContentDir = contentDir;
            Spec = spec;
        }

        public string AssemblyDir { get; }

        public string ContentDir { get; }

        public PluginSpec Spec { get; }
    }

    /// <summary>Names the part that registered a type.</summary>
    public record PluginSpec(string AssemblyName);
}
