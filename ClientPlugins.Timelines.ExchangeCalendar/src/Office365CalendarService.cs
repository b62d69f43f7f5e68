/*
 * Reads Office 365 calendars, their items and the mailbox time zone for a timeline plugin, all
 * through a data-access API that is given the access token held in the shared credentials object.
 * GetSelectedCalendarsWithItems, GetCalendars, GetTimezoneSetting and, through GetCalendars,
 * GetCalendarViewModelItems first call AuthenticateIfNeeded. That method renews the token when it
 * is close to expiry and, given a timeline, copies the new credentials onto it and saves it.
 * ReadFromCalendar goes the other way: it loads a timeline's own credentials into the shared
 * object, then lets the importer build activities day by day, passing this service along for the
 * calendar reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Main.Logic;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Time;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using TimeZone = ManicTime.Office365Calendar.Models.Office365TimeZone;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365CalendarService
{
    private readonly Office365Authentication _authentication;
    /// <summary>
    /// Shared credentials; every data call reads its AccessToken, so it must be current before
    /// those calls run.
    /// </summary>
    private readonly Office365Credentials _credentials;
    private readonly TimelinesMessageClient _timelinesMessageClient;
    private readonly DataAccessApi _dataAccessApi;
    private readonly IPasswordEncoding _passwordEncoding;
    private readonly GlobalAppSettings _globalAppSettings;

    public Office365CalendarService(
        Office365Credentials            globCredentials,
        Office365Authentication         authentication,
        TimelinesMessageClient          timelinesMessageClient,
        DataAccessApi                   dataAccessApi,
        IPasswordEncoding               passwordEncoding,
        GlobalAppSettings               globalAppSettings)
    {
        _credentials            = globCredentials;
        _authentication         = authentication;
        _timelinesMessageClient = timelinesMessageClient;
        _dataAccessApi          = dataAccessApi;
        _passwordEncoding       = passwordEncoding;
        _globalAppSettings      = globalAppSettings;
    }

    /// <summary>
    /// The timeline's activities of each day from startDate to endDate, imported as the day view
    /// imports them; a timeline that holds a token hands its saved credentials over first.
    /// </summary>
    public Activity[] ReadFromCalendar(Timeline timeline, int startDate, int endDate, Func<Group> getGroup, Func<Activity> getActivity)
    {
        // The cast throws if the timeline is not an ExchangeCalendarTimeline.
        var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
        if (exchangeCalendarTimeline.AccessToken != null)
            _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);

        // The shift is read once, so every day in the range uses the same day boundaries.
        var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
        // Both ends are inclusive: startDate 10 and endDate 12 give days 10, 11 and 12. endDate
        // equal to startDate minus one gives no days, and a smaller endDate makes the count
        // negative, so Range throws.
        return Enumerable.Range(startDate, endDate - startDate + 1)
            .SelectMany(day => ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline, getGroup, getActivity,
                WindowsDayStartShiftHelper.AsStartDateTime(day, dayStartShift),
                WindowsDayStartShiftHelper.AsEndDateTime(day, dayStartShift),
                this, _passwordEncoding.DecryptPassword, dayStartShift))
            .ToArray();
    }

    public async IAsyncEnumerable<CalendarWithItems> GetSelectedCalendarsWithItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
    {
        await AuthenticateIfNeeded(timeline).ConfigureAwait(false);

        var calendars = await _dataAccessApi.GetCalendars(_credentials.AccessToken).ConfigureAwait(false);

        // A null timeline gives a null selection here.
        var selectedCalendars = timeline?.SelectedCalendars;

        // Without a selection, only the default calendar is used
        IReadOnlyList<Office365CalendarData> filteredCalendars = !selectedCalendars.IsNullOrEmpty()
            ? calendars.Where(a => selectedCalendars.Contains(a.Id)).ToList()
            : calendars.Where(a => a.IsDefault).ToList();

        foreach (var calendarData in filteredCalendars)
        {
            // Calendars are read one after another, and each calendar's items are fully buffered
            // before that calendar is yielded.
            var items = await GetCalendarItems(calendarData.Id, from, to).ToArrayAsync();

            yield return new CalendarWithItems(calendarData, items);
        }

        // Re-yields the API's items so the enumeration runs with ConfigureAwait(false).
        async IAsyncEnumerable<CalendarItem> GetCalendarItems(string calendarId, DateTime start, DateTime end)
        {
            await foreach (var item in _dataAccessApi.GetCalendarItemsForCalendar(_credentials.AccessToken, calendarId, start, end).ConfigureAwait(false))
            {
                yield return item;
            }
        }
    }

    public async Task<Office365CalendarData[]> GetCalendars(ExchangeCalendarTimeline timeline = null)
    {
        await AuthenticateIfNeeded(timeline).ConfigureAwait(false);

        return await _dataAccessApi.GetCalendars(_credentials.AccessToken).ConfigureAwait(false);
    }

    public async Task<Office365CalendarViewModelItem[]> GetCalendarViewModelItems()
    {
        var calendars = await GetCalendars().ConfigureAwait(false);

        return
        calendars.Select(a =>
            new Office365CalendarViewModelItem
            {
                Id = a.Id,
                Name = a.Name,
                IsChecked = false,
                CalendarColor = ClientColorHelper.FromArgb(a.Color.IsNullOrEmpty() ? Office365DefaultCalendarColor.Get() : a.Color.ToArgb()),
            })
            .ToArray();
    }

    private async Task AuthenticateIfNeeded(ExchangeCalendarTimeline timeline, CancellationToken cancellationToken = default)
    {
        // Renews when the token expires within ten minutes. For example, ValidUntil 12:05 UTC at
        // 12:00 UTC compares against 12:10, so the token is renewed.
        if (_credentials.ValidUntil < DateTime.UtcNow.Add(TimeSpan.FromMinutes(10)))
        {
            // With no cached token, the interactive sign-in is used; otherwise a silent refresh is
            // attempted.
            if (_credentials.SerializedTokenCache is null)
            {
                await _authentication.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await _authentication.RefreshTokenSilentlyAsync(false, cancellationToken).ConfigureAwait(false);
            }

            // Without a timeline, only the shared credentials change and nothing is saved.
            if (timeline != null)
            {
                UpdateTimelineCredentials(timeline);
            }
        }
    }

    private void UpdateTimelineCredentials(ExchangeCalendarTimeline timeline)
    {
        timeline.AccessToken               = _credentials.AccessToken;
        timeline.ValidUntilUtc             = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntil);
        // The token cache is stored on the timeline as an int array, one element per cache
        // element.
        timeline.SerializedTokenCache      = _credentials.SerializedTokenCache.Select(x => (int) x).ToArray();
        timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

        // Blocks on the save through .Result, then copies the returned Timestamp so the in-memory
        // timeline matches the stored one.
        var updatedEcTimeline = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
        timeline.Timestamp                 = updatedEcTimeline.Timestamp;
    }

    public async Task<TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline timeline = null)
    {
        await AuthenticateIfNeeded(timeline).ConfigureAwait(false);

        return await _dataAccessApi.GetCalendarTimeZoneSetting(_credentials.AccessToken).ConfigureAwait(false);
    }
}
