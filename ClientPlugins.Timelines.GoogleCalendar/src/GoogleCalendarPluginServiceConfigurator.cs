/*
 * Registers the Google Calendar plugin's services with dependency injection, building one calendar
 * service from the plugin's content directory and letting the container create the rest.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;
using ManicTime;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
{
    private readonly PluginContext pluginContext;


    public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
    {
        this.pluginContext = pluginContext;
    }


    public void ConfigureServices(IServiceCollection services)
    {
        // The service is built here with the content directory, and registering this instance
        // makes every consumer share it.
        var googleCalendarService = new GoogleCalendarService(this.pluginContext.ContentDir);
        services.AddSingleton(googleCalendarService);
        services.AddSingleton<GoogleCalendarImporter>();
        services.AddSingleton<GoogleCalendarDayViewLoader>();
        services.AddSingleton<GoogleCalendarActivityFetcher>();
        // Transient, so each resolution gets a fresh wizard view model.
        services.AddTransient<Wizard.AddGoogleCalendarTimelineViewModel>();
    }
}
