/*
 * Reads a user's Google calendars and their events with read-only access, authorizing through
 * OAuth with tokens kept in a file store. Each public call first builds a CalendarService by
 * authorizing under the timeline key, then passes it to GoogleApiService for the actual request.
 * Event colors are fetched on the first event request and kept in CalendarColors for later
 * requests. Calendar list entries are turned into unchecked items that carry a WPF brush for their
 * background color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        private readonly FileDataStore _fileDataStore;
        private readonly string _secret;
        private readonly string _clientId;
        public IDictionary<string, Google.Apis.Calendar.v3.Data.ColorDefinition> CalendarColors { get; set; }

        public GoogleCalendarService(string keyPath)
        {
            _secret = GoogleSecretKeys.ClientSecrets.ClientSecret;
            _clientId = GoogleSecretKeys.ClientSecrets.ClientId;
            // Passing true makes keyPath a full folder path rather than one placed under the
            // user's application data folder.
            _fileDataStore = new FileDataStore(keyPath, true);
        }
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var clientSecrets = new ClientSecrets
                {
                    ClientId = _clientId,
                    ClientSecret = _secret,
                };

                // The timeline key is the user id in the store, so each timeline keeps its own
                // tokens. A stored token is reused, and a browser sign-in runs only when the
                // broker has no usable token.
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    clientSecrets, new[] { CalendarService.Scope.CalendarReadonly },
                    timelineKey, cancellationToken, _fileDataStore).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                // An ArgumentException from the broker is treated here as unset client id or
                // secret, and it is rethrown as a plain Exception with setup guidance.
                throw new Exception("Missing required properties, Client Id and Client Secret. Set your developer account credentials." +
                "Learn more at https://github.com/ManicTime/Timeline-plugin-development-examples/blob/master/ClientPlugins.Timelines.GoogleCalendar/README.md.");
            }
        }

        /// <summary>
        /// Get events from calendar
        /// </summary>
        public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // Colors are requested only while the property is null, so after the first call they
            // stay cached for this instance unless a caller resets them.
            if (CalendarColors == null)
            {
                await UpdateColorsAsync(timelineKey);
            }

            var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);

            return await GoogleApiService.GetCalendarEventsAsync(calendarService, from, to, calendarIds, CalendarColors).ConfigureAwait(false);
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);

            var calendarList = await GoogleApiService.GetCalendarListAsync(calendarService);

            return calendarList.Items.Select(MapCalendarListItem).ToArray();
        }

        /// <summary>
        /// Get colors for events
        /// </summary>
        private async Task UpdateColorsAsync(string timelineKey)
        {
            var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);

            CalendarColors = await GoogleApiService.GetColorsAsync(calendarService);
        }


        /// <summary>
        /// Convert int color to Wpf.Colors
        /// </summary>
        private System.Windows.Media.Color ColorToWpfColor(int color)
        {
            // The int holds alpha in its top byte, then red, green and blue. For example,
            // 0xFF336699 gives A=255, R=0x33, G=0x66 and B=0x99, which are copied into the WPF
            // color unchanged.
            var c = System.Drawing.Color.FromArgb(color);
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        private async Task<CalendarService> GetCalendarService(string timelineKey)
        {
            // Credentials are resolved again on every call and without cancellation. The broker
            // reads the file store each time, so no new sign-in is needed while a stored token
            // still works.
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            return new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = SecretKeys.AppName,
            });
        }

        private GoogleCalendarListItem MapCalendarListItem(Google.Apis.Calendar.v3.Data.CalendarListEntry calendarListEntry)
        {
            // Every mapped item starts unchecked.
            return new GoogleCalendarListItem
            {
                IsChecked = false,
                Summary = calendarListEntry.Summary,
                Id = calendarListEntry.Id,
                Description = calendarListEntry.Description,
                BackgroundColor = new System.Windows.Media.SolidColorBrush(ColorToWpfColor(calendarListEntry.BackgroundColor.ToArgb()))
            };
        }
    }
}
