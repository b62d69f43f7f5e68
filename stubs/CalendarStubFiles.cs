// Shared by the calendar server stand-ins: each reads one JSON file of its account from the folder
// that the environment variable CALENDAR_STUB_DIR names (default: the current folder).
using System.IO;
using System.Text.Json;

namespace Stubs
{
    internal static class CalendarStubFiles
    {
        private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

        public static T Read<T>(string fileName) =>
            JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("CALENDAR_STUB_DIR") ?? ".", fileName)), Options)!;
    }
}
