using ClientPlugins.Timelines.GoogleCalendar;
using Example;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;

namespace Tests;

public class GoogleCalendarTests
{
    private const string Google = """
        { "accessToken": "ya29.token-1", "colors": { "1": { "background": "#AC725E" }, "7": { "background": "#42D692" } },
          "calendars": [
            { "id": "anna", "summary": "Anna", "colorId": "1", "events": [
              { "id": "1", "summary": "Lunch", "location": "Cafe", "start": { "dateTime": "2026-12-10T12:00:00+00:00" }, "end": { "dateTime": "2026-12-10T13:00:00+00:00" } },
              { "id": "2", "summary": "Night shift", "start": { "dateTime": "2026-12-10T22:00:00+00:00" }, "end": { "dateTime": "2026-12-11T06:00:00+00:00" } },
              { "id": "3", "summary": "Conference", "start": { "date": "2026-12-09" }, "end": { "date": "2026-12-12" } },
              { "id": "4", "summary": "Half day", "start": { "date": "2026-12-11" }, "end": { "date": "2026-12-12" } } ] },
            { "id": "team", "summary": "Team", "backgroundColor": "#42D692", "events": [
              { "id": "5", "summary": "Retro", "start": { "dateTime": "2026-12-11T15:00:00+01:00" }, "end": { "dateTime": "2026-12-11T16:00:00+01:00" } } ] },
            { "id": "holidays", "summary": "Holidays", "colorId": "7", "events": [
              { "id": "6", "summary": "Hidden", "start": { "dateTime": "2026-12-10T08:00:00+00:00" }, "end": { "dateTime": "2026-12-10T09:00:00+00:00" } } ] } ] }
        """;

    private static TestHost Host(Dictionary<string, string>? settings = null)
    {
        var test = new TestHost(settings);
        test.WriteCalendarFile("google.json", Google);
        // Stored as the wizard's sign-in stores it: by the Google library, in the part's content folder.
        new FileDataStore(Path.Combine(test.DataDir, "Plugins", "ClientPlugins.Timelines.GoogleCalendar", "Content"), true)
            .StoreAsync("key-1", new TokenResponse { AccessToken = "ya29.token-1", RefreshToken = "1//refresh", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow })
            .Wait();
        return test;
    }

    private static string Timeline(string key) => $$"""
        { "typeName": "{{GoogleCalendarPlugin.TimelineTypeName}}", "timelineKey": "{{key}}", "properties": { "CalendarsToShow": ["anna", "team"] } }
        """;

    [Fact]
    public void DayViewHasAGroupPerShownCalendar()
    {
        using var test = Host();
        Assert.Equal([
            "2026-12-10 12:00 - 2026-12-10 13:00 | Lunch, [Cafe] | Anna #AC725E",
            "2026-12-10 22:00 - 2026-12-11 00:00 | Night shift | Anna #AC725E",
            "2026-12-10 00:00 - 2026-12-11 00:00 | Conference | Anna #AC725E | inactive"
        ], test.DayView(test.Timeline(Timeline("key-1")), "2026-12-10", "2026-12-11"));
        Assert.IsType<ClientPlugins.Timelines.GoogleCalendar.Wizard.AddGoogleCalendarTimelineViewModel>(
            test.Host.Registry.AddTimelineViewModelFactories[GoogleCalendarPlugin.SourceTypeName]());
    }

    [Fact]
    public void ActivitiesComeNewestDayFirstAndLatestEndFirst()
    {
        using var test = Host();
        Assert.Equal([
            "2026-12-11 00:00 - 2026-12-12 00:00 | Conference | Anna #AC725E | inactive",
            "2026-12-11 00:00 - 2026-12-12 00:00 | Half day | Anna #AC725E | inactive",
            "2026-12-11 14:00 - 2026-12-11 15:00 | Retro | Team #42D692",
            "2026-12-11 00:00 - 2026-12-11 06:00 | Night shift | Anna #AC725E",
            "2026-12-10 22:00 - 2026-12-11 00:00 | Night shift | Anna #AC725E",
            "2026-12-10 00:00 - 2026-12-11 00:00 | Conference | Anna #AC725E | inactive",
            "2026-12-10 12:00 - 2026-12-10 13:00 | Lunch, [Cafe] | Anna #AC725E"
        ], test.Host.FetchActivities(test.Timeline(Timeline("key-1")), new DateTime(2026, 12, 10), new DateTime(2026, 12, 11)).Select(PluginHost.Format));
    }

    [Fact]
    public void WithoutAStoredTokenTheSignInErrorIsReported()
    {
        using var test = Host();
        var error = Assert.Single(test.DayView(test.Timeline(Timeline("key-2")), "2026-12-10", "2026-12-11"));
        Assert.StartsWith("error: NotSupportedException: Failed to launch browser", error);
    }

    [Fact]
    public void AllDayEventsShowOnlyOnDaysTheyCoverWhole()
    {
        using var test = Host(new() { ["DayStartShift"] = "04:00:00" });
        Assert.Equal([
            "2026-12-11 04:00 - 2026-12-11 06:00 | Night shift | Anna #AC725E",
            "2026-12-11 04:00 - 2026-12-12 04:00 | Conference | Anna #AC725E | inactive",
            "2026-12-11 04:00 - 2026-12-12 04:00 | Half day | Anna #AC725E | inactive",
            "2026-12-11 14:00 - 2026-12-11 15:00 | Retro | Team #42D692"
        ], test.DayView(test.Timeline(Timeline("key-1")), "2026-12-11T04:00", "2026-12-12T04:00"));
    }
}
