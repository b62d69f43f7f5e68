/*
 * On construction, registers the calendar plugin with the client. On the timeline side it adds a
 * timeline type with its timeline factory and entity factory. On the source side it adds a source
 * type with its day view loader, add-timeline view model factory and activity fetcher. Every
 * registration uses the names from ExchangeCalendarLoaderPluginConstants, which share one value.
 */
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        const string PluginNamePath = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarPlugin(ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            ExchangeCalendarDayViewLoader loader,
            Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel,
            ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
        {
            // The factory lambda below captures this variable, not its current value. Timelines it
            // builds get the real type only if the factory runs after the assignment further down.
            TimelineType timelineType = null;

            timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new ExchangeCalendarTimeline(timelineType,
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    "ManicTime.Plugin.ExchangeCalendar.DefaultTimelineDisplayName",
                    t => t.TimelineType.GetDefaultDisplayName()));

            // WithAllowMultipleInstances allows more than one timeline of this type.
            timelineType = new TimelineType(
                    pluginContext.Spec,
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => translator.GetTranslation(PluginNamePath))
                .WithAllowMultipleInstances();

            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Entities of this timeline type are created as SingleGroupActivity.
            timelineTypeRegistry.RegisterTimelineEntityFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, loader);

            // The name and description are translated each time their lambdas are called, not once
            // at registration.
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(
                        ExchangeCalendarLoaderPluginConstants.SourceTypeName,
                        () => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Name"),
                        1)
                    .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                    .WithIcon32Path("icon32.png")
                    .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description")));

            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName, createAddExchangeCalendarSourceTimelineViewModel);

            // Registered under the same source type key as the loader and the view model factory.
            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, exchangeCalendarActivityFetcher);
        }
    }
}
