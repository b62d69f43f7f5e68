// Stand-in for the Google.Apis.Calendar.v3 package, which is not served: the members the part
// calls. The calls to the Google Calendar API itself are the calendar library stand-in's
// (GoogleCalendarLibrary.cs), which answers from google.json.
using Google.Apis.Services;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService(BaseClientService.Initializer initializer)
    {
        public BaseClientService.Initializer Initializer { get; } = initializer;

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; } = [];
    }

    public class CalendarListEntry
    {
        public string? Id { get; set; }
        public string? Summary { get; set; }
        public string? Description { get; set; }
        public string? ColorId { get; set; }
        /// <summary>"#RRGGBB".</summary>
        public string? BackgroundColor { get; set; }
    }

    public class ColorDefinition
    {
        /// <summary>"#RRGGBB".</summary>
        public string? Background { get; set; }
        public string? Foreground { get; set; }
    }
}
