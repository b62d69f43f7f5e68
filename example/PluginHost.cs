using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Translation.Translators;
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
    public static readonly string[] PartAssemblies = ["ClientPlugins.Timelines.ExchangeCalendar", "ClientPlugins.Timelines.GoogleCalendar", "ClientPlugins.Timelines.OutlookCalendar", "Plugins.CustomTitle", "Plugins.Visio", "Plugins.WindowsMediaPlayer"];

    private readonly ServiceProvider services;

    public PluginHost(string dataDir, IReadOnlyDictionary<string, string> settings)
    {
        var collection = new ServiceCollection();
        collection.AddLogging();
        collection.AddSingleton(new GlobalAppSettings(Path.GetFullPath(dataDir), settings));
        collection.AddSingleton(Registry);
        collection.AddSingleton<ITimelineTypeRegistry>(Registry);
        collection.AddSingleton<ISourceTypeRegistry>(Registry);
        collection.AddSingleton<ITimelineEntityFactory>(Registry);
        collection.AddSingleton<ITimelineFactory>(Registry);
        collection.AddSingleton<ITranslator, KeyTranslator>();
        collection.AddSingleton<TimelinesMessageClient>();

        var plugins = new List<(Type Type, PluginContext Context)>();
        foreach (var name in PartAssemblies)
        {
            var assembly = Assembly.Load(name);
            var context = new PluginContext(Path.GetDirectoryName(assembly.Location)!,
                Path.Combine(Path.GetFullPath(dataDir), "Plugins", name, "Content"), new PluginSpec(name));
            foreach (var type in LoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract))
            {
                if (typeof(IServiceConfigurator).IsAssignableFrom(type))
                {
                    ((IServiceConfigurator)Create(new ServiceCollection().BuildServiceProvider(), type, context)).ConfigureServices(collection);
                }
                if (type.IsDefined(typeof(PluginAttribute)))
                    plugins.Add((type, context));
            }
        }

        // The factories that [Plugin] classes take, such as their wizards', create from the container.
        foreach (var factoryType in plugins.SelectMany(p => p.Type.GetConstructors()).SelectMany(c => c.GetParameters())
                     .Select(p => p.ParameterType).Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Func<>)))
        {
            var createFactory = typeof(PluginHost).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static)!
                .MakeGenericMethod(factoryType.GetGenericArguments());
            collection.AddSingleton(factoryType, provider => createFactory.Invoke(null, [provider])!);
        }

        services = collection.BuildServiceProvider();
        Plugins = plugins.Select(p => Create(services, p.Type, p.Context)).ToArray();
    }

    /// <summary>A part's types but for its views, which need WPF, absent here.</summary>
    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.OfType<Type>();
        }
    }

    /// <summary>Creates a part's class from the container, handing it the part's context where it takes one.</summary>
    private static object Create(IServiceProvider provider, Type type, PluginContext context) =>
        ActivatorUtilities.CreateInstance(provider, type,
            type.GetConstructors().SelectMany(c => c.GetParameters()).Any(p => p.ParameterType == typeof(PluginContext)) ? [context] : []);

    private static Func<T> Factory<T>(IServiceProvider provider) where T : notnull => () => provider.GetRequiredService<T>();

    public TimelineRegistry Registry { get; } = new();

    public object[] Plugins { get; }

    /// <summary>Asks every registered retriever in CallOrder; the first with a group wins.</summary>
    public DocumentInfo? FindDocument(ApplicationInfo application) =>
        services.GetServices<IDocumentRetreiver>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0)
            .Select(r => r.GetDocument(application))
            .FirstOrDefault(d => !string.IsNullOrEmpty(d?.DocumentGroupName));

    /// <summary>
    /// A timeline from a JSON file: { "typeName", "sourceTypeName" (default: typeName), "displayName",
    /// "timelineKey", "properties": { ... } }, made by the factory registered for its type name.
    /// Texts and booleans are kept as such, other values as JSON, which the timeline converts.
    /// </summary>
    public Timeline LoadTimeline(string path)
    {
        var root = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
        string? Text(string name) => root.TryGetProperty(name, out var value) ? value.GetString() : null;
        var timeline = Registry.Create(Text("typeName")!, Text("sourceTypeName") ?? Text("typeName")!);
        timeline.DisplayName = Text("displayName");
        timeline.TimelineKey = Text("timelineKey");
        if (root.TryGetProperty("properties", out var properties))
            foreach (var property in properties.EnumerateObject())
                timeline.Properties[property.Name] = property.Value.ValueKind switch
                {
                    JsonValueKind.String => property.Value.GetString()!,
                    JsonValueKind.True or JsonValueKind.False => property.Value.GetBoolean(),
                    _ => property.Value
                };
        return timeline;
    }

    /// <summary>
    /// Loads the timeline through the day view loader registered for its source type and waits
    /// until the callbacks have covered it: each callback's results, or the error it reported.
    /// </summary>
    public List<(DayViewLoadResult? Result, Exception? Error)> LoadDayView(Timeline timeline, DateTime from, DateTime to)
    {
        var callbacks = new BlockingCollection<(Dictionary<Timeline, DayViewLoadResult> Results, Exception? Error)>();
        Registry.DayViewLoaders[timeline.SourceTypeName!].BeginLoad(new Dictionary<Timeline, object> { [timeline] = timeline.Timestamp }, from, to,
            (results, error) => callbacks.Add((results, error)));
        var reported = new List<(DayViewLoadResult?, Exception?)>();
        foreach (var (results, error) in callbacks.GetConsumingEnumerable())
        {
            reported.Add((results.GetValueOrDefault(timeline), error));
            if (results.ContainsKey(timeline) || error != null)
                break;
        }
        return reported;
    }

    /// <summary>The timeline's activities from the first to the last day, in the order the registered fetcher gives them.</summary>
    public List<Activity> FetchActivities(Timeline timeline, DateTime firstDay, DateTime lastDay) =>
        Registry.ActivityFetchers[timeline.SourceTypeName!]
            .Enumerate(timeline, (firstDay - DateTime.MinValue).Days, (lastDay - DateTime.MinValue).Days, "", DefaultNodeBehavior.Include)
            .ToList();

    /// <summary>An activity as the example prints it: start - end | name | group #colour [| inactive].</summary>
    public static string Format(Activity activity) =>
        $"{activity.StartTime:yyyy-MM-dd HH:mm} - {activity.EndTime:yyyy-MM-dd HH:mm} | {activity.DisplayName} | {activity.Group?.DisplayName} #{activity.Group?.Color:X6}"
        + (activity.IsActive ? "" : " | inactive");

    /// <summary>An error as the example prints it: error: TYPE: MESSAGE, of the exception at its root.</summary>
    public static string Format(Exception error) => $"error: {error.GetBaseException().GetType().Name}: {error.GetBaseException().Message}";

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
