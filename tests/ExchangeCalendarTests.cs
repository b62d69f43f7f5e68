using ClientPlugins.Timelines.ExchangeCalendar;
using Example;

namespace Tests;

public class ExchangeCalendarTests
{
    private const string Office365 = """
        { "accessToken": "token-1", "timeZone": "W. Europe Standard Time", "calendars": [
          { "id": "work", "name": "Work", "color": "#3366FF", "isDefault": true, "items": [
            { "id": "1", "subject": "Standup", "start": { "dateTime": "2026-12-10T08:00:00", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-10T08:15:00", "timeZone": "UTC" },
              "location": { "displayName": "Room 2" }, "categories": ["Work", "Team"] },
            { "id": "2", "subject": "Holiday", "isAllDay": true, "start": { "dateTime": "2026-12-10T00:00:00", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-11T00:00:00", "timeZone": "UTC" } },
            { "id": "3", "subject": "Away", "isAllDay": true, "start": { "dateTime": "2026-12-11T00:00:00", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-12T00:00:00", "timeZone": "UTC" } },
            { "id": "4", "subject": "Review", "start": { "dateTime": "2026-12-11T10:00:00", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-11T11:00:00", "timeZone": "UTC" } } ] },
          { "id": "private", "name": "Private", "color": "#33AA33", "items": [
            { "id": "5", "subject": "Gym", "start": { "dateTime": "2026-12-10T17:00:00", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-10T18:00:00", "timeZone": "UTC" } } ] },
          { "id": "shared", "name": "Shared", "items": [
            { "id": "6", "subject": "Secret", "start": { "dateTime": "2026-12-10T12:00:00", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-10T13:00:00", "timeZone": "UTC" } } ] } ] }
        """;

    private const string Exchange = """
        { "username": "anna", "password": "s3cret", "items": [
          { "id": "1", "subject": "Planning", "location": "Room 5", "categories": ["Work"], "start": "2026-12-10T09:00:00Z", "end": "2026-12-10T10:30:00Z" },
          { "id": "2", "subject": "Late call", "start": "2026-12-10T23:00:00Z", "end": "2026-12-11T01:00:00Z" },
          { "id": "3", "subject": "Offsite", "isAllDayEvent": true, "start": "2026-12-10T00:00:00Z", "end": "2026-12-11T00:00:00Z" },
          { "id": "4", "subject": "Tomorrow", "start": "2026-12-11T09:00:00Z", "end": "2026-12-11T10:00:00Z" } ] }
        """;

    private static string Token(string selected = "", string validUntil = "2099-01-01T00:00:00Z") => $$"""
        { "typeName": "{{ExchangeCalendarLoaderPluginConstants.TimelineTypeName}}", "properties": { "AccessToken": "token-1",
          "ValidUntilUtc": "{{validUntil}}", "SerializedTokenCache": [1, 2, 3], "SerializedTokenCacheFormat": "MsalV3" {{selected}} } }
        """;

    private static string Legacy(string password) => $$"""
        { "typeName": "{{ExchangeCalendarLoaderPluginConstants.TimelineTypeName}}", "properties": { "username": "anna", "password": "{{Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password))}}" } }
        """;

    private static TestHost Host()
    {
        var test = new TestHost();
        test.WriteCalendarFile("office365.json", Office365);
        test.WriteCalendarFile("exchange.json", Exchange);
        return test;
    }

    [Fact]
    public void Office365DayViewHasAGroupPerSelectedCalendar()
    {
        using var test = Host();
        Assert.Equal([
            "2026-12-10 09:00 - 2026-12-10 09:15 | Standup (Room 2) [Work, Team] | Work #3366FF",
            "2026-12-10 00:00 - 2026-12-11 00:00 | Holiday | Work #3366FF | inactive",
            "2026-12-10 18:00 - 2026-12-10 19:00 | Gym | Private #33AA33"
        ], test.DayView(test.Timeline(Token(""", "SelectedCalendars": ["work", "private"]""")), "2026-12-10", "2026-12-11"));
        Assert.IsType<ClientPlugins.Timelines.ExchangeCalendar.Wizard.AddExchangeCalendarSourceTimelineViewModel>(
            test.Host.Registry.AddTimelineViewModelFactories[ExchangeCalendarLoaderPluginConstants.SourceTypeName]());
    }

    [Fact]
    public void WithoutASelectionOnlyTheDefaultCalendarShowsInGroupAll()
    {
        using var test = Host();
        Assert.Equal([
            "2026-12-10 09:00 - 2026-12-10 09:15 | Standup (Room 2) [Work, Team] | All #F50DB2",
            "2026-12-10 00:00 - 2026-12-11 00:00 | Holiday | All #F50DB2 | inactive"
        ], test.DayView(test.Timeline(Token()), "2026-12-10", "2026-12-11"));
    }

    [Fact]
    public void LegacyCredentialsReadExchangeIntoOneGroup()
    {
        using var test = Host();
        Assert.Equal([
            "2026-12-10 09:00 - 2026-12-10 10:30 | Planning (Room 5) [Work] | Calendar #F50DB2",
            "2026-12-10 23:00 - 2026-12-11 00:00 | Late call | Calendar #F50DB2",
            "2026-12-10 00:00 - 2026-12-11 00:00 | Offsite | Calendar #F50DB2 | inactive"
        ], test.DayView(test.Timeline(Legacy("s3cret")), "2026-12-10", "2026-12-11"));
        Assert.Equal(["error: AuthenticationException: The request failed with HTTP status 401: Unauthorized."],
            test.DayView(test.Timeline(Legacy("wrong")), "2026-12-10", "2026-12-11"));
    }

    [Fact]
    public void ActivitiesOverTwoDaysAreOrderedByEndTime()
    {
        using var test = Host();
        var activities = test.Host.FetchActivities(test.Timeline(Token(""", "SelectedCalendars": ["work"]""")), new DateTime(2026, 12, 10), new DateTime(2026, 12, 11));
        Assert.Equal([
            "2026-12-10 09:00 - 2026-12-10 09:15 | Standup (Room 2) [Work, Team] | Work #3366FF",
            "2026-12-10 00:00 - 2026-12-11 00:00 | Holiday | Work #3366FF | inactive",
            "2026-12-11 11:00 - 2026-12-11 12:00 | Review | Work #3366FF",
            "2026-12-11 00:00 - 2026-12-12 00:00 | Away | Work #3366FF | inactive"
        ], activities.Select(PluginHost.Format));
    }

    [Fact]
    public void UnusableTimelinesReportErrors()
    {
        using var test = Host();
        Assert.Equal(["error: Exception: Configuration not recognized"],
            test.DayView(test.Timeline($$"""{ "typeName": "{{ExchangeCalendarLoaderPluginConstants.TimelineTypeName}}" }"""), "2026-12-10", "2026-12-11"));
        // An expired token needs a sign-in, which can't reach Microsoft from here.
        Assert.StartsWith("error: ", Assert.Single(test.DayView(test.Timeline(Token(validUntil: "2020-01-01T00:00:00Z")), "2026-12-10", "2026-12-11")));
    }

    [Fact]
    public void CredentialsComeFromTheTimelinesSavedOptions()
    {
        using var test = Host();
        var timeline = (ExchangeCalendarTimeline)test.Timeline(Token());
        timeline.SerializedTokenCache = [1, 255, 256];
        var credentials = new Office365Credentials();
        credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
        Assert.Equal(("token-1", new DateTimeOffset(2099, 1, 1, 0, 0, 0, TimeSpan.Zero), "MsalV3"),
            (credentials.AccessToken, credentials.ValidUntil, credentials.SerializedTokenCacheFormat));
        Assert.Equal([1, 255, 0], credentials.SerializedTokenCache);

        timeline.ValidUntilUtc = "soon";
        credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
        Assert.Equal(DateTimeOffset.MinValue, credentials.ValidUntil);
    }
}
