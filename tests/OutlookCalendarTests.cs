using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Groups;

namespace Tests;

public class OutlookCalendarTests
{
    private const string Timeline = $$"""
        { "typeName": "{{OutlookCalendarPlugin.TimelineTypeName}}", "properties": { "UrlPatterns": [
          { "Name": "Calendar", "Color": 16711680, "OutlookCalendarId": null },
          { "Name": "Team", "Color": 65280, "OutlookCalendarId": "team-id" } ] } }
        """;

    [Fact]
    public void DayViewReportsThatOutlookCantBeReached()
    {
        using var test = new TestHost();
        var timeline = test.Timeline(Timeline);
        string[] dayView = [];
        var log = TestHost.CaptureError(() => dayView = test.DayView(timeline, "2026-12-10", "2026-12-11"));
        Assert.Equal(["error: ArgumentNullException: Value cannot be null. (Parameter 'type')"], dayView);
        Assert.Contains("No running object for Outlook.Application", log);
        Assert.IsType<ClientPlugins.Timelines.OutlookCalendar.Wizard.AddOutlookCalendarSourceTimelineViewModel>(
            test.Host.Registry.AddTimelineViewModelFactories[OutlookCalendarPlugin.SourceTypeName]());
    }

    [Fact]
    public void ActivitiesSurfaceTheSameFailure()
    {
        using var test = new TestHost();
        var timeline = test.Timeline(Timeline);
        Assert.Throws<ArgumentNullException>(() => test.Host.FetchActivities(timeline, new DateTime(2026, 12, 10), new DateTime(2026, 12, 11)));
    }

    [Fact]
    public void GroupsFollowTheFirstKnownCategoryElseTheCalendar()
    {
        var groups = new OutlookGroups();
        Assert.Throws<Exception>(() => groups.GetGroup("Work"));
        var work = new Group { DisplayName = "Work", Color = OutlookGroups.MapOutlookColorToColor(1) };
        var travel = new Group { DisplayName = "Travel", Color = OutlookGroups.MapOutlookColorToColor(25) };
        groups.AddRange([work, travel]);
        var first = new Group { DisplayName = "First calendar" };
        var second = new Group { DisplayName = "Second calendar" };
        groups.SetDefaultGroup(first);
        groups.SetDefaultGroup(second);

        Assert.Equal((0x99C8EE, 0x8DB992), (work.Color, travel.Color));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
        Assert.Same(travel, groups.GetGroup("Travel, Work"));
        Assert.Same(second, groups.GetGroup("work"));
        Assert.Same(second, groups.GetGroup(""));
        Assert.DoesNotContain(first, groups);
    }
}
