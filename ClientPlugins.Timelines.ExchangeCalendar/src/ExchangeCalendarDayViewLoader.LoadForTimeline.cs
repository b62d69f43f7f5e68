using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public partial class ExchangeCalendarDayViewLoader
{
    /// <summary>
    /// A timeline that holds a token hands its saved credentials to the shared credentials first,
    /// so the service does not sign in again.
    /// </summary>
    private void LoadForTimeline(Timeline timeline, DateTime fromLocalTime, DateTime toLocalTime, Dictionary<Timeline, DayViewLoadResult> resultDictionary)
    {
        var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
        if (exchangeCalendarTimeline.AccessToken != null)
            _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);

        var activities = ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline,
            () => _timelineEntityFactory.Create<Group>(timeline),
            () => _timelineEntityFactory.Create<Activity>(timeline),
            fromLocalTime, toLocalTime, _office365CalendarService, _passwordEncoding.DecryptPassword,
            _globalAppSettings.GetSnapshot().GetDayStartShift());

        resultDictionary[timeline] = new DayViewLoadResult(activities, Array.Empty<Folder>(), null);
    }
}
