/*
 * Turns Google Calendar data into timeline activities. Each calendar returned by
 * GoogleCalendarService becomes one group, and each event in it becomes an activity in that group,
 * clipped to the requested range. The service call is waited on through Result, so GetEvents
 * blocks its caller until the fetch completes.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Documents;
using Finkit.ManicTime.Plugins.Events;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService googleCalendarService;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            this.googleCalendarService = googleCalendarService;
            this.globalAppSettings = globalAppSettings;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            return googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(a =>
                {
                    // Makes one group per calendar, shared by all of that calendar's activities;
                    // DisplayKey copies the title.
                    var group = createGroup();
                    group.DisplayName = a.Title;
                    group.Color = a.Color;
                    group.SourceId = a.Id;
                    group.DisplayKey = group.DisplayName;

                    // The day-start shift from the app settings moves the day boundary that the
                    // all-day test below compares against.
                    var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

                    return a.CalendarEvents
                        .Where(a => !a.IsAllDay || (a.StartTime.DateTime.FromUnshiftedDateTime() <= from.AsStartDate(dayStartShift) && a.EndTime.DateTime.FromUnshiftedDateTime() >= to.AsStartDate(dayStartShift)))
                        .Select(a =>
                        {
                            var result = createActivity();
                            // Joining the group id and the event id with a newline keeps ids from
                            // different calendars apart.
                            result.SourceId = $"{group.GroupId}\n{a.Id}";
                            // For example, summary Standup with location Room 4 gives "Standup,
                            // [Room 4]"; an empty or null location adds nothing.
                            result.DisplayName = a.Summary + (string.IsNullOrEmpty(a.Location) ? "" : $", [{a.Location}]");
                            result.DetailsDescription = result.DisplayName.GetPluginDetailsDescription(a.Description);
                            result.Group = group;
                            result.TooltipDescription = result.DisplayName.GetPluginTooltipDescription(a.Description);

                            if (!a.IsAllDay)
                            {
                                // Timed events are clipped to the range. With from at 08:00 and an
                                // event from 07:30 to 09:00, the activity runs from 08:00 to
                                // 09:00.
                                result.StartTime = from > a.StartTime.DateTime ? from : a.StartTime.DateTime;
                                result.EndTime = to < a.EndTime.DateTime ? to : a.EndTime.DateTime;
                            }
                            else
                            {
                                // All-day events fill the whole requested range and are marked
                                // inactive.
                                result.StartTime = from;
                                result.EndTime = to;
                                result.IsActive = false;
                            }

                            return result;
                        });
                }).ToArray();
        }
    }
}
