/*
 * Loads calendar events for the day view on a thread-pool work item and reports them through a
 * callback, one timeline at a time. Each timeline's events come from OutlookCalendarImporter for
 * the requested local time range, wrapped in a DayViewLoadResult with no folders. A failure for
 * one timeline is logged and reported with a null result and its exception, and the loop goes on
 * to the remaining timelines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GlobalAppSettings globalAppSettings;
    
    public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.globalAppSettings = globalAppSettings;
    }
    
    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
        Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        // BeginLoad returns before any loading is done; onLoadComplete runs later on the worker
        // thread, once per timeline rather than once for the whole batch.
        ThreadHelper.QueueUserWorkItem(() =>
        {
            try
            {
                foreach (var timeline in timelinesWithTimestamps.Keys)
                {
                    try
                    {
                        var newTimeline = (OutlookCalendarTimeline)timeline;
                        
                        // ToDictionary evaluates the value lambda at once, so GetEvents runs
                        // inside this try. Its exceptions, like a failed cast above, are reported
                        // for this timeline only.
                        onLoadComplete(
                            new[] { timeline }
                                .ToDictionary(t => t,
                                    _ => new DayViewLoadResult(OutlookCalendarImporter.GetEvents(
                                        newTimeline.OutlookCalendars,
                                        newTimeline.UseCategories,
                                        () => this.timelineEntityFactory.Create<Group>(newTimeline),
                                        () => this.timelineEntityFactory.Create<Activity>(newTimeline),
                                        fromLocalTime,
                                        toLocalTime,
                                        globalAppSettings.GetSnapshot(null, false).GetDayStartShift()), Array.Empty<Folder>(), null)),
                            null);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.WriteError(ex);

                        onLoadComplete(new[] { timeline }.ToDictionary(t => t, _ => (DayViewLoadResult)null), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // This is reached for failures outside the per-timeline handling, and every
                // timeline in the request is then reported with a null result.
                ApplicationLog.WriteError(ex);

                onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, _ => (DayViewLoadResult)null), ex);
            }
        });
    }
}
