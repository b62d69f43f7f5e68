// Stand-in for the host application's timelines: the timeline and entity model, the registries
// the parts register with (dictionaries here), the day view and activity interfaces, and saving.
using System.Collections.Concurrent;
using System.Text.Json;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType(PluginSpec spec, string typeName, Func<string> getName)
    {
        public PluginSpec Spec { get; } = spec;

        public string TypeName { get; } = typeName;

        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances()
        {
            AllowMultipleInstances = true;
            return this;
        }

        public string GetDefaultDisplayName() => getName();
    }

    /// <summary>A timeline: its settings are kept in Properties, by name.</summary>
    public class Timeline(TimelineType timelineType, string typeName, string? genericTypeName, Func<Timeline, string>? getDefaultDisplayName)
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

        public TimelineType TimelineType { get; } = timelineType;

        public string TypeName { get; } = typeName;

        public string? GenericTypeName { get; } = genericTypeName;

        public string? SourceTypeName { get; set; }

        public string? SourceAddress { get; set; }

        public string? DisplayName { get; set; }

        public string? TimelineKey { get; set; }

        public TimeSpan UpdateInterval { get; set; }

        public long Timestamp { get; set; }

        public ConcurrentDictionary<string, object> Properties { get; } = new();

        public string GetDefaultDisplayName() => getDefaultDisplayName?.Invoke(this) ?? TypeName;

        /// <summary>The property converted to T (a value loaded from JSON is deserialized), or default.</summary>
        public T? GetPropertyValueOrDefault<T>(string name) =>
            Properties.TryGetValue(name, out var value)
                ? value is JsonElement element ? element.Deserialize<T>(JsonOptions) : (T?)value
                : default;
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineFactory(string typeName, Func<Timeline> createTimeline);

        void RegisterTimeline(TimelineType timelineType);

        void RegisterTimelineEntityFactory(string typeName, Func<Activity> createActivity);
    }
}

namespace Finkit.ManicTime.Plugins
{
    /// <summary>Creates a timeline's activities (as its type registered) and groups.</summary>
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }

    /// <summary>The host's registries: every registration is kept in a dictionary by name.</summary>
    public class TimelineRegistry : ITimelineTypeRegistry, ITimelineEntityFactory, Common.ITimelineFactory, ISourceTypeRegistry
    {
        public ConcurrentDictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
        public ConcurrentDictionary<string, TimelineType> TimelineTypes { get; } = new();
        public ConcurrentDictionary<string, Func<Activity>> EntityFactories { get; } = new();
        public ConcurrentDictionary<string, SourceType> SourceTypes { get; } = new();
        public ConcurrentDictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public ConcurrentDictionary<string, Func<object>> AddTimelineViewModelFactories { get; } = new();
        public ConcurrentDictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();

        public void RegisterTimelineFactory(string typeName, Func<Timeline> createTimeline) => TimelineFactories[typeName] = createTimeline;
        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;
        public void RegisterTimelineEntityFactory(string typeName, Func<Activity> createActivity) => EntityFactories[typeName] = createActivity;
        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;
        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;
        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> createViewModel) => AddTimelineViewModelFactories[sourceTypeName] = createViewModel;
        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;

        public Timeline Create(string typeName, string sourceTypeName)
        {
            var timeline = TimelineFactories[typeName]();
            timeline.SourceTypeName = sourceTypeName;
            return timeline;
        }

        public T Create<T>(Timeline timeline) where T : class =>
            typeof(T) == typeof(Activity) ? (T)(object)EntityFactories[timeline.TypeName]() : Activator.CreateInstance<T>();
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string? SourceId { get; set; }
        public string DisplayName { get; set; } = "";
        public string? DetailsDescription { get; set; }
        public string? TooltipDescription { get; set; }
        public Group? Group { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public bool IsActive { get; set; } = true;
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    /// <summary>An activity in exactly one group.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public Guid GroupId { get; } = Guid.NewGuid();
        public string? SourceId { get; set; }
        public string? DisplayName { get; set; }
        public string? DisplayKey { get; set; }
        /// <summary>0xRRGGBB.</summary>
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult(Activity[] activities, Folder[] folders, object? timestamp)
    {
        public Activity[] Activities { get; } = activities;
        public Folder[] Folders { get; } = folders;
        public object? Timestamp { get; } = timestamp;
    }

    /// <summary>Loads timelines for the day view; calls onLoadComplete when done, with the error if any.</summary>
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Shared.ManicTimeGrammar
{
    public enum DefaultNodeBehavior
    {
        Include,
        Exclude
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    /// <summary>A timeline's activities over a range of days (days since 0001-01-01).</summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }

    public class SourceType(string name, Func<string> getName, int order)
    {
        public string Name { get; } = name;
        public int Order { get; } = order;
        public string? HelpTopic { get; private set; }
        public string? Icon32Path { get; private set; }
        public Func<string>? GetDescription { get; private set; }

        public string GetName() => getName();

        public SourceType WithHelpTopic(string helpTopic) { HelpTopic = helpTopic; return this; }
        public SourceType WithIcon32Path(string icon32Path) { Icon32Path = icon32Path; return this; }
        public SourceType WithGetDescription(Func<string> getDescription) { GetDescription = getDescription; return this; }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> createViewModel);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITimelineFactory
    {
        /// <summary>A new timeline from the factory registered for typeName, with its source type set.</summary>
        Timeline Create(string typeName, string sourceTypeName);
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Saves timelines; here each save only moves the timeline's timestamp on.</summary>
    public class TimelinesMessageClient
    {
        public Task<Timeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Timestamp++;
            return Task.FromResult(timeline);
        }
    }
}
