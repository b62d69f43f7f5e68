using System.Net;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

/// <summary>
/// Reads calendar items from Exchange Web Services with a username and password.
/// </summary>
public static class ExchangeCalendarService
{
    public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
    {
        var binding = new ExchangeServiceBinding { Credentials = new NetworkCredential(username, password) };
        return binding.FindCalendarItems(from, to);
    }
}
