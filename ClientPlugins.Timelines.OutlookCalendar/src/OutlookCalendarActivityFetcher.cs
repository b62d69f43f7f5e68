/*
 * Produces a timeline's calendar activities for a range of day numbers, newest first, by asking
 * OutlookCalendarImporter for each day's events separately and sorting each day by end time. The
 * day start shift is read from the global settings once per enumeration. It turns each day number
 * into that day's start and end times and is also handed to the importer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory timelineEntityFactory;

    private readonly GlobalAppSettings globalAppSettings;

    public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// The method runs lazily as an iterator, so the cast and the settings read happen on the first
    /// MoveNext, not at the call. Days go from endDate down to startDate: with startDate 10 and
    /// endDate 12 the order is 12, 11, 10, and an endDate below startDate yields nothing.
    /// </summary>
    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
    {
        var newTimeline = (OutlookCalendarTimeline)timeline;
            
        var dayStartShift = globalAppSettings.GetSnapshot(null, false).GetDayStartShift();

        for (var i = endDate; i >= startDate; i--)
        {
            var events = OutlookCalendarImporter.GetEvents(
                newTimeline.OutlookCalendars,
                newTimeline.UseCategories,
                () => this.timelineEntityFactory.Create<Group>(newTimeline),
                () => this.timelineEntityFactory.Create<Activity>(newTimeline),
                WindowsDayStartShiftHelper.AsStartDateTime(i, dayStartShift),
                WindowsDayStartShiftHelper.AsEndDateTime(i, dayStartShift),
                dayStartShift);

            foreach (var activity in events.OrderByDescending(a => a.EndTime))
            {
                yield return activity;
            }
        }
    }
}
