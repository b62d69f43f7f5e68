// Stand-in for the calendar library that GoogleCalendarService imports (ManicTime.GoogleCalendar),
// whose server, the Google Calendar API, can't be had here: answers from google.json (see
// CalendarStubFiles) for the access token that the real Google sign-in library read from the
// part's token store, doing the real work: calendar ids, the range, all-day events, colours.
// google.json: { "accessToken", "colors": { "ID": { "background", "foreground" } },
// "calendars": [ { "id", "summary", "description", "colorId", "backgroundColor", "events": [
// { "id", "summary", "location", "description", "start" and "end" ({ "dateTime" } with an offset,
// or { "date" } for an all-day event, the end date not included) } ] } ] }.
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Stubs;

namespace ManicTime.GoogleCalendar
{
    /// <summary>Placeholders: a developer sets the client of their own Google account.</summary>
    public static class GoogleSecretKeys
    {
        public static ClientSecrets ClientSecrets { get; } = new() { ClientId = "<your-client-id>", ClientSecret = "<your-client-secret>" };
    }

    public static class SecretKeys
    {
        public const string AppName = "<your-app-name>";
    }

    public class CalendarEvent
    {
        public string? Id { get; set; }
        public string? Summary { get; set; }
        public string? Location { get; set; }
        public string? Description { get; set; }
        public bool IsAllDay { get; set; }
        /// <summary>Local time; an all-day event's start date at midnight.</summary>
        public DateTimeOffset StartTime { get; set; }
        /// <summary>Local time; an all-day event's end date (not included) at midnight.</summary>
        public DateTimeOffset EndTime { get; set; }
    }

    /// <summary>A calendar with its events in a range.</summary>
    public class CalendarEventGroup
    {
        public string? Id { get; set; }
        public string? Title { get; set; }
        /// <summary>0xRRGGBB.</summary>
        public int Color { get; set; }
        public CalendarEvent[] CalendarEvents { get; set; } = [];
    }

    public static class GoogleApiService
    {
        private class Account
        {
            public string AccessToken { get; set; } = "";
            public Dictionary<string, ColorDefinition> Colors { get; set; } = [];
            public List<Calendar> Calendars { get; set; } = [];
        }

        private class Calendar : CalendarListEntry
        {
            public List<Event> Events { get; set; } = [];
        }

        private class Event
        {
            public string? Id { get; set; }
            public string? Summary { get; set; }
            public string? Location { get; set; }
            public string? Description { get; set; }
            public EventTime Start { get; set; } = new();
            public EventTime End { get; set; } = new();
        }

        private class EventTime
        {
            public DateTimeOffset? DateTime { get; set; }
            public System.DateTime? Date { get; set; }

            public DateTimeOffset Local => DateTime?.ToLocalTime() ?? new DateTimeOffset(Date!.Value);
        }

        private static Account Read(CalendarService service)
        {
            var account = CalendarStubFiles.Read<Account>("google.json");
            if ((service.Initializer.HttpClientInitializer as UserCredential)?.Token.AccessToken != account.AccessToken)
                throw new UnauthorizedAccessException("Google refused the access token.");
            return account;
        }

        public static Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service) =>
            Task.FromResult<IDictionary<string, ColorDefinition>>(Read(service).Colors);

        public static Task<CalendarList> GetCalendarListAsync(CalendarService service) =>
            Task.FromResult(new CalendarList { Items = Read(service).Calendars.Cast<CalendarListEntry>().ToList() });

        /// <summary>The calendars of those ids, each with its colour and its events that overlap from..to (local times).</summary>
        public static Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to, string[]? calendarIds,
            IDictionary<string, ColorDefinition> colors) =>
            Task.FromResult(Read(service).Calendars
                .Where(c => calendarIds?.Contains(c.Id) == true)
                .Select(c => new CalendarEventGroup
                {
                    Id = c.Id,
                    Title = c.Summary,
                    Color = (c.ColorId != null && colors.TryGetValue(c.ColorId, out var color) ? color.Background : c.BackgroundColor)?.ToRgb() ?? 0,
                    CalendarEvents = c.Events
                        .Select(e => new CalendarEvent
                        {
                            Id = e.Id, Summary = e.Summary, Location = e.Location, Description = e.Description,
                            IsAllDay = e.Start.Date != null, StartTime = e.Start.Local, EndTime = e.End.Local
                        })
                        .Where(e => e.StartTime < to && e.EndTime > from)
                        .ToArray()
                })
                .ToArray());
    }
}
