// Stand-in for the Office 365 calendar library (Microsoft Graph calendars), whose server can't be
// had here: answers from office365.json (see CalendarStubFiles), doing the real work on it:
// the access token, calendar and range selection and time-zone conversion.
// office365.json: { "accessToken", "timeZone", "calendars": [ { "id", "name", "color" ("#RRGGBB"),
// "isDefault", "items": [ { "id", "subject", "start" and "end" ({ "dateTime", "timeZone" }),
// "isAllDay", "location" ({ "displayName" }), "categories" } ] } ] }.
using System.Runtime.CompilerServices;
using ManicTime.Office365Calendar.Models;
using Stubs;

namespace ManicTime.Office365Calendar.Models
{
    public class Office365CalendarData
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string? Color { get; set; }
        public bool IsDefault { get; set; }
    }

    public class Office365TimeZone
    {
        /// <summary>The mailbox's time zone id.</summary>
        public string TimeZone { get; set; } = "UTC";
    }

    public class DateTimeTimeZone
    {
        public DateTime DateTime { get; set; }
        public string TimeZone { get; set; } = "UTC";
    }

    public class Location
    {
        public string? DisplayName { get; set; }
    }

    public class CalendarItem
    {
        public string Id { get; set; } = "";
        public string Subject { get; set; } = "";
        public DateTimeTimeZone Start { get; set; } = new();
        public DateTimeTimeZone End { get; set; } = new();
        public bool IsAllDay { get; set; }
        public Location? Location { get; set; }
        public List<string>? Categories { get; set; }
    }
}

namespace ManicTime.Office365Calendar
{
    public record CalendarWithItems(Office365CalendarData CalendarData, CalendarItem[] Items);

    public record CalendarItemTimes(DateTime StartTime, DateTime EndTime);

    public static class Office365DefaultCalendarColor
    {
        /// <summary>Opaque 0xAARRGGBB.</summary>
        public static int Get() => unchecked((int)0xFF3B7DD8);
    }

    public static class CalendarItemService
    {
        /// <summary>
        /// The item's start and end in the given time zone, clipped to from..to; null when it lies
        /// outside them or its time zone is unknown.
        /// </summary>
        public static CalendarItemTimes? GetTimes(CalendarItem item, TimeZoneInfo timeZone, DateTime from, DateTime to)
        {
            try
            {
                var start = TimeZoneInfo.ConvertTime(item.Start.DateTime, TimeZoneInfo.FindSystemTimeZoneById(item.Start.TimeZone), timeZone);
                var end = TimeZoneInfo.ConvertTime(item.End.DateTime, TimeZoneInfo.FindSystemTimeZoneById(item.End.TimeZone), timeZone);
                if (end <= from || start >= to)
                    return null;
                return new CalendarItemTimes(start < from ? from : start, end > to ? to : end);
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
        }
    }

    /// <summary>The account's calendars, items and mailbox settings, for a valid access token.</summary>
    public class DataAccessApi
    {
        private class Account
        {
            public string AccessToken { get; set; } = "";
            public string TimeZone { get; set; } = "UTC";
            public List<Calendar> Calendars { get; set; } = [];
        }

        private class Calendar : Office365CalendarData
        {
            public List<CalendarItem> Items { get; set; } = [];
        }

        private static Account Read(string? accessToken)
        {
            var account = CalendarStubFiles.Read<Account>("office365.json");
            if (accessToken != account.AccessToken)
                throw new UnauthorizedAccessException("Office 365 refused the access token.");
            return account;
        }

        public Task<Office365CalendarData[]> GetCalendars(string? accessToken) =>
            Task.FromResult(Read(accessToken).Calendars.Select(c => new Office365CalendarData { Id = c.Id, Name = c.Name, Color = c.Color, IsDefault = c.IsDefault }).ToArray());

        /// <summary>The calendar's items that overlap start..end, both in this machine's local time.</summary>
        public async IAsyncEnumerable<CalendarItem> GetCalendarItemsForCalendar(string? accessToken, string calendarId, DateTime start, DateTime end,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await Task.Yield();
            var (startUtc, endUtc) = (start.ToUniversalTime(), end.ToUniversalTime());
            foreach (var item in Read(accessToken).Calendars.Where(c => c.Id == calendarId).SelectMany(c => c.Items))
            {
                var itemStart = TimeZoneInfo.ConvertTimeToUtc(item.Start.DateTime, TimeZoneInfo.FindSystemTimeZoneById(item.Start.TimeZone));
                var itemEnd = TimeZoneInfo.ConvertTimeToUtc(item.End.DateTime, TimeZoneInfo.FindSystemTimeZoneById(item.End.TimeZone));
                if (itemStart < endUtc && itemEnd > startUtc)
                    yield return item;
            }
        }

        public Task<Office365TimeZone> GetCalendarTimeZoneSetting(string? accessToken) =>
            Task.FromResult(new Office365TimeZone { TimeZone = Read(accessToken).TimeZone });
    }
}
