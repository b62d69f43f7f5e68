/*
 * Drives a single-page wizard step that connects a Google Calendar timeline. For a new timeline
 * the user signs in through AuthorizeCommand, a cancellable step that stores a credential, and the
 * calendar list is then loaded. For an existing timeline, OnViewLoaded loads the list with the
 * timeline's stored key, pre-checks its saved calendars and disables sign-in. The credential, the
 * per-instance timelineKey and the pending cancellation source are shared across these steps. When
 * the wizard finishes, CanMoveToNextPage runs SaveTimeline on the UI thread, which validates the
 * checked calendars and adds or updates the timeline in the wizard state.
 */
#nullable enable
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Google.Apis.Auth.OAuth2;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly GoogleCalendarService googleCalendarService;

        private DelegateCommand authorizeCommand;

        public DelegateCommand AuthorizeCommand
        {
            get => authorizeCommand;
            private set => authorizeCommand = value;
        }

        private string title;

        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                    return;

                title = value;
                OnPropertyChanged(StringResolver.GetString(34456));
            }
        }

        private bool connectionStatusVisible;

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value)
                    return;

                connectionStatusVisible = value;
                OnPropertyChanged(StringResolver.GetString(34550));
                OnPropertyChanged(StringResolver.GetString(34499));
            }
        }

        private System.Exception? error;

        public System.Exception? Error
        {
            get => error;
            set
            {
                if (error == value)
                    return;

                error = value;
                ViewHelper.ShowError(WindowHost, error);
                OnPropertyChanged(StringResolver.GetString(34638));
            }
        }

        private GoogleCalendarListItem[]? calendarList;

        public GoogleCalendarListItem[]? CalendarList
        {
            get => calendarList;
            set
            {
                if (calendarList == value)
                    return;

                calendarList = value;
                OnPropertyChanged(StringResolver.GetString(34736));
            }
        }

        private bool calendarListVisible;

        public bool CalendarListVisible
        {
            get => calendarListVisible;
            set
            {
                if (calendarListVisible == value)
                    return;

                calendarListVisible = value;
                OnPropertyChanged(StringResolver.GetString(34693));
            }
        }

        private string connectionErrorHelpTopic;

        public string ConnectionErrorHelpTopic
        {
            get => connectionErrorHelpTopic;
            set
            {
                if (connectionErrorHelpTopic == value)
                    return;

                connectionErrorHelpTopic = value;
                OnPropertyChanged(StringResolver.GetString(34705));
            }
        }

        /// <summary>
        /// ConnectionSuccessful has no setter, so it raises no notification of its own and depends
        /// on others firing. For an edited timeline only Error matters; a new timeline also needs a
        /// credential, so a new timeline with no error but no credential is false.
        /// </summary>
        public bool ConnectionSuccessful => (State.EditedTimeline != null || credential != null) && Error == null;

        private UserCredential? credential;
        private CancellationTokenSource? cancellationTokenSource;

        /// <summary>
        /// A fresh GUID per view model. It is passed to the credential request and to the
        /// calendar-list call, and assigned to a newly created timeline, so the three share one
        /// key.
        /// </summary>
        private readonly string timelineKey = System.Guid.NewGuid().ToString();

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;

            Name = Translation.Current[StringResolver.GetString(34794)];
            Title = Translation.Current[StringResolver.GetString(34794)];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;

            AuthorizeCommand = new DelegateCommand(Authorize);
            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        /// <summary>
        /// This is async void, so the load is wrapped in try/catch; an exception here would
        /// otherwise escape with no caller to observe it.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var isNewTimeline = State.EditedTimeline == null;
            if (!isNewTimeline)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current[StringResolver.GetString(32891)] : State.EditedTimeline.DisplayName;
                // A failed load (offline, or a stored token that is expired or revoked) is shown
                // as the error, as it is after a sign-in.
                try
                {
                    await LoadCalendars();
                }
                catch (System.Exception ex)
                {
                    Error = ex;
                }
            }

            // This runs only after any load has finished, so sign-in is enabled only for a new
            // timeline.
            AuthorizeCommand.CanExecute = isNewTimeline;
        }

        /// <summary>
        /// Async void command handler: every exception is handled in place rather than propagated.
        /// </summary>
        private async void Authorize()
        {
            try
            {
                IsRefreshing = true;
                ShowCancelButton = true;

                cancellationTokenSource = new CancellationTokenSource();

                // A cancelled sign-in is swallowed without an error. Because the assignment in
                // AuthorizeAsync never completes, credential keeps whatever value it had before
                // this attempt.
                await AuthorizeAsync(cancellationTokenSource.Token);
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (System.Exception ex)
            {
                credential = null;
                Error = ex;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Clearing the source ends the window in which OnCancel treats a cancel as
                // aborting sign-in.
                cancellationTokenSource = null;
            }

            // Calendars are loaded only after a successful sign-in: without a credential, loading
            // them would start a new sign-in that cannot be cancelled.
            try
            {
                if (credential != null)
                    await LoadCalendars();
            }
            catch (System.Exception ex)
            {
                Error = ex;
            }

            // The notification comes after the credential and Error have settled, so bindings
            // re-read state derived from them.
            OnPropertyChanged(StringResolver.GetString(34523));

            ConnectionStatusVisible = true;
        }

        /// <summary>
        /// Returns false to keep the wizard open. A new timeline with no credential fails silently;
        /// no calendar checked fails with an error.
        /// </summary>
        private bool SaveTimeline()
        {
            // The status is hidden first and shown again only if validation fails, so a successful
            // save leaves it hidden.
            ConnectionStatusVisible = false;

            GoogleCalendarTimeline timeline;
            if (State.EditedTimeline == null)
            {
                if (credential == null)
                    return false;

                // The timeline is created only here, after the credential check, so cancelling or
                // failing sign-in never adds a timeline.
                timeline = (GoogleCalendarTimeline)timelineFactory.Create(
                    StringResolver.GetString(34775),
                    StringResolver.GetString(32808));

                timeline.SourceAddress = "";
                timeline.TimelineKey = timelineKey;
                timeline.SourceTypeName = StringResolver.GetString(34775);
            }
            else
            {
                timeline = (GoogleCalendarTimeline)State.EditedTimeline;
            }

            timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current[StringResolver.GetString(32768)] : Title;
            timeline.UpdateInterval = System.TimeSpan.FromMinutes(ConstantTable.GetInt32(6));

            // A calendar list that never loaded counts as no calendar checked.
            var selectedCalendars = CalendarList?.Where(i => i.IsChecked).ToArray() ?? [];

            if (!selectedCalendars.Any())
            {
                Error = new System.ArgumentException(StringResolver.GetString(32877));
                ConnectionStatusVisible = true;

                return false;
            }

            timeline.CalendarsToShow = selectedCalendars.Select(i => i.Id).ToArray();

            // Whether to add or update is chosen by the same EditedTimeline test as above, so a
            // created timeline is always added and an edited one is always updated.
            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);

            return true;
        }

        /// <summary>
        /// There is no following page, so finishing the wizard goes through CanMoveToNextPage and
        /// saves.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState>? GetNextPage() => null;

        public override bool IsLastPage => true;

        /// <summary>
        /// Acts only while a sign-in is pending: it cancels the token, disposes the source and
        /// closes the wizard with Cancel. With no sign-in running, nothing is done here.
        /// </summary>
        protected override void OnCancel()
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                base.OnCloseRequested(MessageButtons.Cancel);
            }
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // The task starts on a pool thread and blocks on Dispatcher.Invoke, so SaveTimeline,
            // which sets bound properties and shows errors, runs on the UI thread while this
            // method stays awaitable.
            return await Task.Factory.StartNew<bool>(SaveTimelineOnUiThread);
        }

        private async Task<bool> AuthorizeAsync(CancellationToken token)
        {
            // GetCredentialsAsync gets the same key that LoadCalendars later passes for a new
            // timeline.
            credential = await googleCalendarService.GetCredentialsAsync(timelineKey, token);

            return credential != null;
        }

        private bool SaveTimelineOnUiThread() => System.Windows.Application.Current.Dispatcher.Invoke<bool>(InvokeSaveTimeline);

        private bool InvokeSaveTimeline() => SaveTimeline();

        /// <summary>
        /// Throws to its callers on failure. CalendarListVisible is set only after a successful
        /// fetch, so a failed load leaves the list hidden.
        /// </summary>
        private async Task LoadCalendars()
        {
            var editedTimeline = (GoogleCalendarTimeline)State.EditedTimeline;
            if (editedTimeline == null)
            {
                CalendarList = await googleCalendarService.GetCalendarList(timelineKey);
            }
            else
            {
                CalendarList = await googleCalendarService.GetCalendarList(editedTimeline.TimelineKey);

                if (editedTimeline.CalendarsToShow != null)
                {
                    // Saved Ids only turn checks on and never clear any. Ids of calendars that no
                    // longer appear in the fetched list are dropped at the next save.
                    CalendarList.Each(calendarItem => {
                        if (editedTimeline.CalendarsToShow.Contains(calendarItem.Id))
                            calendarItem.IsChecked = true;
                    });
                }
            }

            CalendarListVisible = true;
        }
    }
}
