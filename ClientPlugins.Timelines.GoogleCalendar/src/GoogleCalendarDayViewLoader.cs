/*
 * Loads Google Calendar timelines for the day view in background work. For each requested timeline
 * it asks GoogleCalendarImporter for the events between the two local times and passes them to the
 * callback. The callback runs once per timeline, not once for the whole batch, so the caller may
 * get several partial results, each carrying its own exception or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            // Each call carries a one-entry dictionary. The importer runs inside
                            // the value selector, so any failure for this timeline, including the
                            // cast below, lands in the inner catch.
                            onLoadComplete(new[] { timeline }.ToDictionary(
                                a => a,
                                a =>
                                {
                                    // A timeline of any other type throws InvalidCastException
                                    // here, and only that timeline is reported as failed.
                                    var googleCalendarTimeline = (GoogleCalendarTimeline)a;
                                    var events = googleCalendarImporter.GetEvents(googleCalendarTimeline.TimelineKey, () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline), googleCalendarTimeline.CalendarsToShow, fromLocalTime, toLocalTime);
                                    return new DayViewLoadResult(events, new Folder[0], null);
                                }), null);
                        }
                        catch (Exception e)
                        {
                            // Reports the failed timeline with a null result and keeps looping, so
                            // one failing calendar does not stop the remaining timelines from
                            // loading.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures outside the per-timeline handling, such as while iterating the
                    // keys, report every timeline as null with that exception.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
