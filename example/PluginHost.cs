using System.Reflection;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using UIAComWrapper;

namespace Example;

/// <summary>
/// Does the host's part: registers the host's services, runs every part's IServiceConfigurator
/// with the part's PluginContext, then creates every [Plugin] class from the container.
/// </summary>
public sealed class PluginHost : IDisposable
{
    public static readonly string[] PartAssemblies = ["Plugins.CustomTitle", "Plugins.Visio", "Plugins.WindowsMediaPlayer"];

    private readonly ServiceProvider services;

    public PluginHost(string dataDir, IReadOnlyDictionary<string, string> settings)
    {
        var collection = new ServiceCollection();
        collection.AddLogging();
        collection.AddSingleton(new GlobalAppSettings(Path.GetFullPath(dataDir), settings));

        var plugins = new List<(Type Type, PluginContext Context)>();
        foreach (var name in PartAssemblies)
        {
            var assembly = Assembly.Load(name);
            var context = new PluginContext(Path.GetDirectoryName(assembly.Location)!,
                Path.Combine(Path.GetFullPath(dataDir), "Plugins", name, "Content"));
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                if (typeof(IServiceConfigurator).IsAssignableFrom(type))
                {
                    ((IServiceConfigurator)Create(new ServiceCollection().BuildServiceProvider(), type, context)).ConfigureServices(collection);
                }
                if (type.IsDefined(typeof(PluginAttribute)))
                    plugins.Add((type, context));
            }
        }

        services = collection.BuildServiceProvider();
        Plugins = plugins.Select(p => Create(services, p.Type, p.Context)).ToArray();
    }

    /// <summary>Creates a part's class from the container, handing it the part's context where it takes one.</summary>
    private static object Create(IServiceProvider provider, Type type, PluginContext context) =>
        ActivatorUtilities.CreateInstance(provider, type,
            type.GetConstructors().SelectMany(c => c.GetParameters()).Any(p => p.ParameterType == typeof(PluginContext)) ? [context] : []);

    public IServiceProvider Services => services;

    public object[] Plugins { get; }

    /// <summary>Asks every registered retriever in CallOrder; the first with a group wins.</summary>
    public DocumentInfo? FindDocument(ApplicationInfo application) =>
        services.GetServices<IDocumentRetreiver>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0)
            .Select(r => r.GetDocument(application))
            .FirstOrDefault(d => !string.IsNullOrEmpty(d?.DocumentGroupName));

    /// <summary>A path such as Pane/Group/Edit=TEXT adds a chain of elements under the window, the last with TEXT.</summary>
    public static void AddUiPath(nint windowHandle, string uiPath)
    {
        var window = AutomationElement.FromHandle(windowHandle) ?? new AutomationElement(ControlType.Window);
        AutomationElement.Register(windowHandle, window);
        var (path, text) = uiPath.Split('=', 2) is [var p, var t] ? (p, t) : (uiPath, null);
        var names = path.Split('/');
        var parent = window;
        for (var i = 0; i < names.Length; i++)
        {
            var controlType = (ControlType)typeof(ControlType).GetField(names[i])!.GetValue(null)!;
            var element = new AutomationElement(controlType, i == names.Length - 1 ? text : null);
            parent.Children.Add(element);
            parent = element;
        }
    }

    public void Dispose()
    {
        foreach (var plugin in Plugins.OfType<IDisposable>())
            plugin.Dispose();
        services.Dispose();
    }
}
