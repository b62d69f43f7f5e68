/*
 * Loads day view data for several timelines away from the calling thread and reports the outcome
 * through one callback. BeginLoad queues the work and returns; the work passes one shared result
 * dictionary to LoadForTimeline for each timeline in turn. The first exception skips the remaining
 * timelines, and the callback gets the results gathered so far along with that exception.
 */
#region using

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.TimelineStatus;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

#endregion
#pragma warning disable 1591

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public partial class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalendarService;
        private readonly IPasswordEncoding _passwordEncoding;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService, 
            IPasswordEncoding passwordEncoding, 
            GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _office365CalendarService = office365CalenderService;
            _passwordEncoding = passwordEncoding;
            _globalAppSettings = globalAppSettings;
            _credentials = credentials;
        }

        /// <summary>
        /// Only the keys of timelinesWithTimestamps are read, and each key is loaded for the same
        /// local time range.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // The work is queued rather than run inline, so onLoadComplete runs wherever the
            // helper runs this delegate, which may not be the caller's thread.
            ThreadHelper.QueueUserWorkItem(delegate
                    {
                        // Each BeginLoad call gets a new dictionary, and the callback receives it
                        // even when a load fails partway.
                        var resultDictionary = new Dictionary<Timeline, DayViewLoadResult>();
                        try
                        {
                            // Timelines load one after another, so a failure stops the loop and
                            // later timelines get no entry.
                            foreach (var timelineWithTimestamp in timelinesWithTimestamps)
                                LoadForTimeline(
                                    timelineWithTimestamp.Key, 
                                    fromLocalTime, toLocalTime, resultDictionary);
                        }
                        catch (Exception e)
                        {
                            // For example, with three timelines where the second throws, the
                            // dictionary holds only what the first load added.
                            onLoadComplete(resultDictionary, e);
                            // Returning here stops the success call below from running as a second
                            // callback.
                            return;
                        }
                        // The callback is called exactly once, with a null exception only when
                        // every timeline loaded; it is outside the try, so its own exception is
                        // never reported back to it as a load failure.
                        onLoadComplete(resultDictionary, null);
                    }
            );
        }
    } // class ExchangeCalendarDayViewLoader
} // namespace ClientPlugins.Timelines.ExchangeCalendar
#pragma warning restore 1591
