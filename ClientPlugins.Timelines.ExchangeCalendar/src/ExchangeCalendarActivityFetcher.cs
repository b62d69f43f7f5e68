/*
 * Reads one timeline's activities for a date range from the calendar service and returns them
 * sorted by end time. It passes the service factories that create groups and activities belonging
 * to that timeline, and turns a null result into an empty sequence.
 */
#region using

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

#endregion
#pragma warning disable 1591


namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalendarService;
        private readonly IPasswordEncoding _passwordEncoding;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService,
            IPasswordEncoding passwordEncoding,
            GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalendarService = office365CalenderService;
            _passwordEncoding = passwordEncoding;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Because this is an iterator, nothing runs, including the calendar read, until
        /// enumeration starts, and each new enumeration reads the calendar again.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // The lambdas let the service decide when to create entities, and each one it creates
            // belongs to this timeline.
            var activities = _office365CalendarService.ReadFromCalendar(timeline, startDate, endDate,
                () => _timelineEntityFactory.Create<Group>(timeline),
                () => _timelineEntityFactory.Create<Activity>(timeline));
            // OrderBy is stable, so activities with equal end times keep the service's order; a
            // null result yields nothing instead of throwing.
            foreach (var activity in activities == null ? Enumerable.Empty<Activity>() : activities.OrderBy(a => a.EndTime))
                yield return activity;
        }
    } // class ExchangeCalendarActivityFetcher
} // namespace ClientPlugins.Timelines.ExchangeCalendar
#pragma warning restore 1591
