// Stand-in for the Exchange Web Services proxy types (Exchange365WS), whose server can't be had
// here: answers from exchange.json (see CalendarStubFiles), refusing a wrong username or password
// and selecting the calendar items in the range asked for.
// exchange.json: { "username", "password", "items": [ { "id", "subject", "location", "categories",
// "start", "end" (UTC), "isAllDayEvent" } ] }.
using System.Globalization;
using System.Net;
using System.Security.Authentication;
using Stubs;

namespace Exchange365WS
{
    public class ItemIdType
    {
        public string Id { get; set; } = "";
    }

    public class CalendarItemType
    {
        public ItemIdType ItemId { get; set; } = new();
        public string Subject { get; set; } = "";
        public string? Location { get; set; }
        public string[]? Categories { get; set; }
        /// <summary>UTC.</summary>
        public DateTime Start { get; set; }
        /// <summary>UTC.</summary>
        public DateTime End { get; set; }
        public bool IsAllDayEvent { get; set; }
    }

    public static class BasicFolderType
    {
        /// <summary>The calendar folder's name.</summary>
        public const string CalendarTypeCalendarLocalized = "Calendar";
    }

    /// <summary>The mailbox of the credentials given.</summary>
    public class ExchangeServiceBinding
    {
        private class Mailbox
        {
            public string Username { get; set; } = "";
            public string Password { get; set; } = "";
            public List<Item> Items { get; set; } = [];
        }

        private class Item
        {
            public string Id { get; set; } = "";
            public string Subject { get; set; } = "";
            public string? Location { get; set; }
            public string[]? Categories { get; set; }
            public string Start { get; set; } = "";
            public string End { get; set; } = "";
            public bool IsAllDayEvent { get; set; }
        }

        public NetworkCredential? Credentials { get; set; }

        /// <summary>The calendar items that overlap start..end (local times).</summary>
        public CalendarItemType[] FindCalendarItems(DateTime start, DateTime end)
        {
            var mailbox = CalendarStubFiles.Read<Mailbox>("exchange.json");
            if (Credentials?.UserName != mailbox.Username || Credentials.Password != mailbox.Password)
                throw new AuthenticationException("The request failed with HTTP status 401: Unauthorized.");
            return mailbox.Items
                .Select(i => new CalendarItemType
                {
                    ItemId = new ItemIdType { Id = i.Id }, Subject = i.Subject, Location = i.Location, Categories = i.Categories,
                    Start = Utc(i.Start), End = Utc(i.End), IsAllDayEvent = i.IsAllDayEvent
                })
                .Where(i => i.Start < end.ToUniversalTime() && i.End > start.ToUniversalTime())
                .ToArray();
        }

        private static DateTime Utc(string time) =>
            DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
    }
}
