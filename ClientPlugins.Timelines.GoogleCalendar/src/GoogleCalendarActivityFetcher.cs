/*
 * Produces activities for a Google Calendar timeline by walking the requested days from last to
 * first, asking the importer for each day's events and yielding them latest-ending first. Day
 * boundaries follow the app's day start shift, read once when enumeration begins.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GoogleCalendarImporter googleCalendarImporter;
    private readonly GlobalAppSettings globalAppSettings;

    public GoogleCalendarActivityFetcher(
        ITimelineEntityFactory timelineEntityFactory,
        GoogleCalendarImporter googleCalendarImporter,
        GlobalAppSettings globalAppSettings)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.googleCalendarImporter = googleCalendarImporter;
        this.globalAppSettings = globalAppSettings;
    }

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
    {
        var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

        // Both ends are inclusive and days are visited in descending order, so startDate 5 and
        // endDate 7 visits 7, 6, 5; a startDate above endDate yields nothing.
        for (var date = endDate; date >= startDate; date--)
        {
            // The timeline must be a GoogleCalendarTimeline, or the cast yields null and reading
            // its key throws. The factories let the importer build groups and activities tied to
            // this timeline.
            var activities = googleCalendarImporter.GetEvents((timeline as GoogleCalendarTimeline).TimelineKey, () => timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline), (timeline as GoogleCalendarTimeline).CalendarsToShow, WindowsDayStartShiftHelper.AsStartDateTime(date, dayStartShift), WindowsDayStartShiftHelper.AsEndDateTime(date, dayStartShift));

            // Sorting is per day only.
            foreach (var a in activities.OrderByDescending(x => x.EndTime))
            {
                yield return a;
            }
        }
    }
}
