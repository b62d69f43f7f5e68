/*
 * Registers the Outlook calendar timeline and source type with the host's registries, all from the
 * plugin's constructor. The constructor first registers a factory that builds
 * OutlookCalendarTimeline instances, then the timeline type itself and an entity factory that
 * yields SingleGroupActivity objects. It then registers the source side under the same name: the
 * day-view loader, the source type, the wizard view-model factory and the activity fetcher.
 */
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Collections;
using Finkit.ManicTime.Plugins.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarPlugin
    {
        /// <summary>
        /// Equal to TimelineTypeName, so the source and timeline registrations share one key
        /// string.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";
        const string DisplayNameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";

        /// <summary>The COM class of the desktop Outlook application.</summary>
        public const string PROGID_OUTLOOK = "Outlook.Application";

        public OutlookCalendarPlugin(ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            OutlookCalendarDayViewLoader loader,
            Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel,
            OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
        {
            // The factory lambda below captures this variable, not its value. Each timeline it
            // builds reads the variable at call time. A call made before the assignment two
            // statements later would pass null.
            TimelineType timelineType = null!;

            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
                () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, "OutlookCalendar.Timeline.DefaultName", t => t.TimelineType.GetDefaultDisplayName()));

            // The display name delegate asks the translator on every call, so a language change
            // shows up without registering again. WithAllowMultipleInstances lets more than one
            // timeline of this type exist.
            timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(DisplayNameTranslationKey))
                .WithAllowMultipleInstances();

            timelineTypeRegistry.RegisterTimeline(timelineType);
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(SourceTypeName, () => translator.GetTranslation(DisplayNameTranslationKey), 1)
                    .WithHelpTopic(WebTopics.HelpAddOutlookTimeline));
            // Only the factory delegate is stored, so each wizard run can obtain its own view
            // model.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, outlookCalendarActivityFetcher);
        }
    }
}
