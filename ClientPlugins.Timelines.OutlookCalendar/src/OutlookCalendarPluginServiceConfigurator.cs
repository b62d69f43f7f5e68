/*
 * Registers the loader and fetcher as singletons, one shared instance each. The wizard view model
 * is transient, so each resolution yields a new instance.
 */
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarPluginServiceConfigurator: IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton< OutlookCalendarDayViewLoader>();
        services.AddSingleton<OutlookCalendarActivityFetcher>();
        services.AddTransient<Wizard.AddOutlookCalendarSourceTimelineViewModel>();
    }
}
