using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using ManicTime;
using ManicTime.Office365Calendar;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar;

/// <summary>
/// Registers the calendar plugin's services. Only the wizard view model is transient, so each
/// wizard run gets a fresh one; the others are shared for the application's lifetime.
/// </summary>
public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        // Office365Authentication holds the token cache bytes between calls, so it must stay a
        // singleton.
        services.AddSingleton<Office365Authentication>();
        services.AddSingleton<Office365Credentials>();
        services.AddSingleton<DataAccessApi>();
        services.AddSingleton<IPasswordEncoding, PasswordEncoding>();
        services.AddSingleton<Office365CalendarService>();
        services.AddTransient<Wizard.AddExchangeCalendarSourceTimelineViewModel>();
        services.AddSingleton<ExchangeCalendarActivityFetcher>();
        services.AddSingleton<ExchangeCalendarDayViewLoader>();
    }
}
