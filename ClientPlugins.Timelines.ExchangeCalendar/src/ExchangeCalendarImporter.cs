/*
 * Turns calendar events into timeline activities for one time window. The events come either from
 * a legacy Exchange account, using a username and encrypted password stored in the timeline
 * properties, or from an Office 365 connection that has an access token. GetEvents picks the
 * source and fetches events for a window widened by one day on each side. It then hands them to
 * the ParseItems overload for that source. Both overloads keep an all-day event only when it
 * starts at the shifted window start, stretch it over the whole window as inactive, and build the
 * display name from subject, location and categories.
 */
using System.Collections.Concurrent;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Exchange365WS;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.ExchangeCalendar;


public static class ExchangeCalendarImporter
{
    /// <summary>
    /// Stored credentials take precedence, so a timeline that has both a username/password pair and
    /// an access token is read through the legacy path. The Office 365 path blocks the calling
    /// thread until its calls complete.
    /// </summary>
    public static Activity[] GetEvents(
        ExchangeCalendarTimeline timeline,
        Func<Group> getNewGroup,
        Func<Activity> getNewActivity,
        DateTime from,
        DateTime to,
        Office365CalendarService office365CalenderService,
        Func<string, string> decryptPassword,
        TimeSpan dayStartShift)
    {
        if (timeline.Properties.TryGetValue("password", out var password_base64) &&
            timeline.Properties.TryGetValue("username", out var username))
        {
            // The password property is decrypted just before the call. Events come back for from
            // minus one day to to plus one day, and ParseItems trims them to the window.
            var events = ExchangeCalendarService.GetCalendarItems(
                             (string)username,
                             decryptPassword((string)password_base64),
                             from.AddDays(-1),    // subtract one day and add one day so that we don't
                             to.AddDays(1));      // miss anything due to timezone offset

            return ParseItems(getNewActivity, getNewGroup, events.ToArray(), from, to, dayStartShift);
        }

        if (timeline.AccessToken != null)
        {
            var calendarsTask = office365CalenderService.GetSelectedCalendarsWithItems(
                from.AddDays(-1), to.AddDays(1), timeline).ToArrayAsync();

            // Result blocks until every selected calendar has been read. A failed fetch surfaces
            // here as an AggregateException.
            var calendars = calendarsTask.Result;

            // The time zone is requested only after the calendars arrive, so the two calls run one
            // after the other.
            var timezoneTask = office365CalenderService.GetTimezoneSetting(timeline);

            timezoneTask.Wait();

            var timezone = timezoneTask.Result;

            // When no calendar is explicitly selected, every calendar is put into the "All" group
            // instead of one group per calendar.
            return ParseItems(getNewActivity, getNewGroup, calendars, from, to, dayStartShift,
                timezone, timeline.SelectedCalendars.IsNullOrEmpty());
        }

        // Reached when the timeline has neither the username/password pair nor an access token.
        throw new Exception("Configuration not recognized");
    }

    /// <summary>
    /// Office 365 overload: timed items get their times from CalendarItemService.GetTimes, which
    /// uses the mailbox time zone and the shifted window.
    /// </summary>
    private static Activity[] ParseItems(Func<Activity> getNewActivity, Func<Group> getNewGroup,
        CalendarWithItems[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift,
        Office365TimeZone timezoneSetting, bool isAllCalendarsSelected)
    {
        var result = new List<Activity>();

        // The id comes from the mailbox setting. FindSystemTimeZoneById throws if the machine does
        // not know it, which aborts the whole import.
        var timezoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timezoneSetting.TimeZone);

        foreach (var collection in calendarItems)
        {
            // getNewGroup runs once per calendar, so even in the "All" case each calendar gets its
            // own Group object, and all of them share SourceId "AllCategory".
            var group = isAllCalendarsSelected ? getNewGroup().AllCalendarsGroup() : getNewGroup().FromCalendarData(collection.CalendarData.Name,collection.CalendarData.Color);

            foreach (var item in collection.Items)
            {
                // The widened fetch also returns all-day events of the neighbouring days. Only
                // those whose start equals the shifted window start are kept.
                if (item.IsAllDay && (from.GetShiftedTime(dayStartShift) != item.Start.DateTime)) continue;

                // Events which couldn't be converted will be dropped
                var office365CalendarItemStartEnd = CalendarItemService.GetTimes(item, timezoneInfo, from.GetShiftedTime(dayStartShift),
                        to.GetShiftedTime(dayStartShift));
                // All-day items are exempt from this check because their times do not come from
                // GetTimes.
                if (!item.IsAllDay && office365CalendarItemStartEnd == null) continue;

                var activity = getNewActivity();
                activity.SourceId = item.Id;
                // Example: subject "Standup", location "Room 4" and categories Work and Team give
                // "Standup (Room 4) [Work, Team]". An empty location or an empty category list
                // adds nothing.
                activity.DisplayName = item.Subject +
                                       (string.IsNullOrEmpty(item.Location?.DisplayName) ? "" : $" ({item.Location.DisplayName})") +
                                       (item.Categories != null && item.Categories.Count > 0
                                           ? $" [{string.Join(", ", item.Categories)}]"
                                           : "");
                activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(item.Subject);
                activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(item.Subject);
                activity.Group = group;

                // All-day events cover exactly from to to and are marked inactive.
                if (item.IsAllDay)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    activity.StartTime = (DateTimeOffset)office365CalendarItemStartEnd.StartTime;
                    activity.EndTime = (DateTimeOffset)office365CalendarItemStartEnd.EndTime;
                }

                result.Add(activity);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// The calendar name is used as display name, key and SourceId, so two calendars with the same
    /// name share a SourceId. A calendar without a color gets the fixed fallback color.
    /// </summary>
    private static Group FromCalendarData(this Group group, string calendarName, string calendarColor)
    {
        group.DisplayName = calendarName;
        group.DisplayKey = group.DisplayName;
        group.Color = calendarColor is not null ? calendarColor.ToRgb() : ColorHelper.RgbValuesToColor(245,13,178);
        group.SourceId = calendarName;
        return group;
    }

    private static Group AllCalendarsGroup(this Group group)
    {
        group.DisplayName = "All";
        group.SourceId = "AllCategory";
        group.DisplayKey = group.DisplayName;
        group.Color = ColorHelper.RgbValuesToColor(245,13,178);
        return group;
    }

    /// <summary>
    /// Legacy Exchange overload: all items share one group named after the localized calendar
    /// folder type. Times are compared after ToLocalTime, so the machine's time zone decides which
    /// events fall in the window.
    /// </summary>
    private static Activity[] ParseItems(Func<Activity> getNewActivity, Func<Group> getNewGroup,
        CalendarItemType[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
    {
        var result = new List<Activity>();
        var group = getNewGroup();

        group.DisplayName = BasicFolderType.CalendarTypeCalendarLocalized;
        group.SourceId = BasicFolderType.CalendarTypeCalendarLocalized;
        group.DisplayKey = group.DisplayName;
        group.Color = ColorHelper.RgbValuesToColor(245, 13, 178);

        foreach (var item in calendarItems)
        {
            if (item.IsAllDayEvent && (from.GetShiftedTime(dayStartShift) != item.Start.ToLocalTime())) continue;
            // Timed items of the neighbouring days, fetched by the widened window, are dropped.
            if (!item.IsAllDayEvent && (item.End.ToLocalTime() <= from || item.Start.ToLocalTime() >= to)) continue;

            var activity = getNewActivity();
            activity.SourceId = item.ItemId.Id;
            activity.DisplayName = item.Subject +
                                   (string.IsNullOrEmpty(item.Location) ? "" : $" ({item.Location})") +
                                   (item.Categories == null || item.Categories.Length == 0
                                       ? ""
                                       : $" [{string.Join(", ", item.Categories)}]");
            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(item.Subject);
            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(item.Subject);
            activity.Group = group;

            if (item.IsAllDayEvent)
            {
                activity.StartTime = from;
                activity.EndTime = to;
                activity.IsActive = false;
            }
            else
            {
                // Timed items are clipped to the window. With from at 00:00 and to at 24:00, an
                // event from 23:00 the day before to 01:00 becomes 00:00 to 01:00.
                activity.StartTime = from > item.Start.ToLocalTime() ? from : item.Start.ToLocalTime();
                activity.EndTime = to < item.End.ToLocalTime() ? to : item.End.ToLocalTime();
            }

            result.Add(activity);
        }

        return result.ToArray();
    }
}
