/*
 * Registers the Google Calendar plugin with the client. It adds a timeline type whose instances
 * are GoogleCalendarTimeline objects. It also adds a source type under the same name string, which
 * supplies the day-view loader, the add-timeline wizard view model and the activity fetcher. All
 * wiring happens in the constructor, so creating the plugin is what registers it.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";

        private const string NameTranslationKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarPlugin(ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            GoogleCalendarDayViewLoader loader,
            Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel,
            GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
        {
            // This is declared before the factory so the lambda can capture it. It is assigned on
            // the following statement, so the factory gets the real type only if it is not invoked
            // before that assignment.
            TimelineType timelineType = null!;

            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
                () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, null, t => t.TimelineType.GetDefaultDisplayName()));

            timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(NameTranslationKey))
                .WithAllowMultipleInstances();

            timelineTypeRegistry.RegisterTimeline(timelineType);
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

            // SourceTypeName and TimelineTypeName hold the same string, and this loader is keyed
            // by the source type name.
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(SourceTypeName, () => translator.GetTranslation(NameTranslationKey), 1)
                    .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
        }
    }
}
