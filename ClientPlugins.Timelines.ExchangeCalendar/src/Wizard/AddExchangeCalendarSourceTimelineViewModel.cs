/*
 * Wizard page that connects to an Office 365 calendar, lets the user check calendars and saves
 * them on a new or edited Exchange calendar timeline. Test gets a token through the authentication
 * object, then loads the calendar list and checks the calendars the edited timeline already
 * selects. When the wizard advances, CanMoveToNextPage runs the validation on the UI dispatcher,
 * and CanMove copies the title, interval, credentials, color and checked calendars onto the
 * timeline. Test and OnCancel share the cancellation token source, so a running sign-in can be
 * aborted.
 */
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Office365Calendar;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ColorHelper = Finkit.ManicTime.Shared.Helpers.ColorHelper;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    private readonly ITimelineFactory timelineFactory;
    private readonly Office365Authentication auth;
    private readonly Office365Credentials credentials;
    private readonly Office365CalendarService office365CalenderService;
    /// <summary>
    /// True only during the automatic test that OnViewLoaded starts for an existing timeline.
    /// Test's finally block clears it, so every later press of the button signs in interactively.
    /// </summary>
    private bool getTokenSilently;
    private DelegateCommand testConnectionCommand;
    /// <summary>
    /// Seconds held as text for binding; CanMove parses it as an int, and "3600" is one hour.
    /// </summary>
    private string updateInterval;
    private string title;
    private bool connectionStatusVisible;
    private bool isAuthSuccess;
    private Exception error;
    private bool noCalendarSelectedMessageVisible;
    private bool calendarListVisible;
    private string connectionErrorHelpTopic;
    private Office365CalendarViewModelItem[] calendarList;
    /// <summary>
    /// Non-null only while Test is running; OnCancel treats its presence as a sign-in in progress.
    /// </summary>
    private CancellationTokenSource authCancellationTokenSource;

    public DelegateCommand TestConnectionCommand
    {
        get => testConnectionCommand;
        set => testConnectionCommand = value;
    }

    public string UpdateInterval
    {
        get => updateInterval;
        set
        {
            if (updateInterval == value) return;
            updateInterval = value;
            OnPropertyChanged("UpdateInterval");
        }
    }

    public string Title
    {
        get => title;
        set
        {
            if (title == value) return;
            title = value;
            OnPropertyChanged("Title");
        }
    }

    public bool ConnectionStatusVisible
    {
        get => connectionStatusVisible;
        set
        {
            if (connectionStatusVisible == value) return;
            connectionStatusVisible = value;
            OnPropertyChanged("ConnectionStatusVisible");
        }
    }

    public bool IsAuthSuccess
    {
        get => isAuthSuccess;
        set
        {
            if (isAuthSuccess == value) return;
            isAuthSuccess = value;
            OnPropertyChanged("IsAuthSuccess");
        }
    }

    public Exception Error
    {
        get => error;
        set
        {
            if (error == value) return;
            error = value;
            OnPropertyChanged("Error");
        }
    }

    public bool NoCalendarsSelectedMessageVisible
    {
        get => noCalendarSelectedMessageVisible;
        set
        {
            if (noCalendarSelectedMessageVisible == value) return;
            noCalendarSelectedMessageVisible = value;
            OnPropertyChanged("NoCalendarsSelectedMessageVisible");
        }
    }

    public string ConnectionErrorHelpTopic
    {
        get => connectionErrorHelpTopic;
        set
        {
            if (connectionErrorHelpTopic == value) return;
            connectionErrorHelpTopic = value;
            OnPropertyChanged("ConnectionErrorHelpTopic");
        }
    }

    public bool CalendarListVisible
    {
        get => calendarListVisible;
        set
        {
            if (calendarListVisible == value) return;
            calendarListVisible = value;
            OnPropertyChanged("CalendarListVisible");
        }
    }

    public Office365CalendarViewModelItem[] CalendarList
    {
        get => calendarList;
        set
        {
            if (calendarList == value) return;
            calendarList = value;
            OnPropertyChanged("CalendarList");
        }
    }

    public AddExchangeCalendarSourceTimelineViewModel(
        ITimelineFactory timelineFactory,
        Office365Credentials credentials,
        Office365Authentication authentication,
        Office365CalendarService office365CalenderService)
    {
        this.timelineFactory = timelineFactory;
        this.credentials = credentials;
        auth = authentication;
        this.office365CalenderService = office365CalenderService;
        Name = Translation.Current["Exchange"];
        Title = Translation.Current["Exchange"];
        // One hour, the same fallback CanMove and CanMoveInternal use when the text is empty or
        // not an integer.
        UpdateInterval = "3600";
        HelpTopic = WebTopics.HelpAddExchangeTimeline;
        IsAuthSuccess = false;
        // Enabled from the start for a new timeline; OnViewLoaded disables it when editing.
        TestConnectionCommand = new DelegateCommand(Test) { CanExecute = true };
        ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
    }

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);
        if (base.State.EditedTimeline != null)
        {
            Title = !string.IsNullOrEmpty(base.State.EditedTimeline.DisplayName) ? base.State.EditedTimeline.DisplayName : Translation.Current["Exchange"];
            // A stored interval of 30 minutes becomes "1800", formatted with the invariant culture
            // so it parses back the same way.
            UpdateInterval = base.State.EditedTimeline.UpdateInterval.TotalSeconds.ToString(CultureInfo.InvariantCulture);
            ExchangeCalendarTimeline editedTimeline = (ExchangeCalendarTimeline) base.State.EditedTimeline;
            // Stored credentials are copied into the shared credentials object only when the
            // timeline holds an access token, before Test runs.
            if (editedTimeline.AccessToken != null)
                credentials.SetGlobalCredentialsFromTimelineOptions(editedTimeline);
            // When editing an existing timeline, the stored credentials are reused. The connection
            // is tested at once without prompting the user, and the Test button is disabled until
            // that attempt fails; pressing it then signs in interactively.
            getTokenSilently = true;
            Test();
            // Test is async void and returns here at its first incomplete await, so the button is
            // disabled while that attempt runs; a failure re-enables it.
            TestConnectionCommand.CanExecute = false;
        }
    }

    /// <summary>
    /// Callers cannot await this method; every exception is caught inside and surfaced through
    /// Error. The status flags are reset first so that messages from a previous attempt disappear.
    /// </summary>
    private async void Test()
    {
        Error = null;
        ConnectionStatusVisible = false;
        NoCalendarsSelectedMessageVisible = false;
        try
        {
            try
            {
                IsRefreshing = true;
                authCancellationTokenSource = new CancellationTokenSource();
                ShowCancelButton = true;
                // ConfigureAwait(false) means the code after this await may run off the UI thread.
                // Later property setters and the Dispatcher.Invoke in the catch block depend on
                // that. The flag asks for interactive sign-in only when the token is not being
                // taken silently, which holds for the automatic attempt alone.
                await auth.RefreshTokenSilentlyAsync(!getTokenSilently, authCancellationTokenSource.Token).ConfigureAwait(false);
                // IsAuthSuccess becomes true only when both the token refresh and the calendar
                // load succeed.
                await ReloadCalendars().ConfigureAwait(false);
                IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                Error = ex;
                ApplicationLog.WriteError(ex);
                // Re-enables the Test button on the UI thread so the user can retry. It must also
                // undo the disable that OnViewLoaded applied for an edited timeline.
                Application.Current.Dispatcher.Invoke(new Func<bool>(CanExecuteTest));
                IsAuthSuccess = false;
                CalendarListVisible = false;
                ConnectionStatusVisible = true;
            }
        }
        finally
        {
            // Clearing the token source means a later OnCancel does nothing. Clearing
            // getTokenSilently makes further tests interactive.
            ShowCancelButton = false;
            IsRefreshing = false;
            authCancellationTokenSource = null;
            getTokenSilently = false;
        }
    }

    /// <summary>
    /// EditedTimeline is null for a new timeline, so nothing is pre-checked. If the timeline stores
    /// ids A and C and the service returns A, B and C, then A and C come back checked.
    /// </summary>
    private async Task ReloadCalendars()
    {
        ExchangeCalendarTimeline exchangeCalendarTimeline = (ExchangeCalendarTimeline) State.EditedTimeline;
        CalendarList = await office365CalenderService.GetCalendarViewModelItems();
        if (exchangeCalendarTimeline != null && exchangeCalendarTimeline.SelectedCalendars != null)
        {
            EnumerableHelper.Each(CalendarList, a =>
            {
                if (!exchangeCalendarTimeline.SelectedCalendars.Contains(a.Id))
                    return;
                a.IsChecked = true;
            });
        }
        CalendarListVisible = true;
    }

    public override Task<bool> CanMoveToNextPage()
    {
        // Task.Run keeps the caller from blocking, while CanMoveOnDispatcher runs the real work on
        // the UI thread because it shows a message box and sets bound properties.
        return Task.Run(new Func<bool>(CanMoveOnDispatcher));
    }

    private int GetColorNameValue()
    {
        // New timelines get RGB 34,141,203, and edited timelines keep their stored color.
        return base.State.EditedTimeline == null ? ColorHelper.RgbValuesToColor(34, 141, 203) : ((ExchangeCalendarTimeline) base.State.EditedTimeline).Color;
    }

    private bool CanMove()
    {
        try
        {
            // The edited instance is modified in place; otherwise the factory creates a new
            // timeline, and its SourceTypeName is then set explicitly.
            ExchangeCalendarTimeline exchangeCalendarTimeline = base.State.EditedTimeline != null ? (ExchangeCalendarTimeline) base.State.EditedTimeline : (ExchangeCalendarTimeline) timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.SourceTypeName);
            if (base.State.EditedTimeline == null)
                exchangeCalendarTimeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
            exchangeCalendarTimeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["Office 365"];
            // For example, "900" gives 15 minutes. int.Parse throws on non-numeric text, which the
            // catch below turns into Error, but CanMoveInternal normalises the text first.
            exchangeCalendarTimeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 3600 : int.Parse(UpdateInterval));
            // The legacy "username" and "password" properties are removed so that only token-based
            // credentials are persisted on the timeline.
            exchangeCalendarTimeline.SerializedTokenCacheFormat = credentials.SerializedTokenCacheFormat;
            ((ConcurrentDictionary<string, object>) exchangeCalendarTimeline.Properties).TryRemove("username", out object _);
            ((ConcurrentDictionary<string, object>) exchangeCalendarTimeline.Properties).TryRemove("password", out object _);
            exchangeCalendarTimeline.AccessToken = credentials.AccessToken;
            // Each element of the credentials' token cache is cast to int and stored as an int
            // array; this is skipped when the credentials have no cache.
            if (credentials.SerializedTokenCache != null)
                exchangeCalendarTimeline.SerializedTokenCache = credentials.SerializedTokenCache.Select(a => (int) a).ToArray();
            exchangeCalendarTimeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(credentials.ValidUntil);
            exchangeCalendarTimeline.Color = GetColorNameValue();
            exchangeCalendarTimeline.SourceAddress = "";
            // If Test never succeeded, CalendarList is null, and Where throws
            // ArgumentNullException, which the catch turns into Error.
            Office365CalendarViewModelItem[] checkedCalendars = CalendarList.Where(a => a.IsChecked).ToArray();
            // When nothing is checked, the user is told, the flag is raised and the timeline is
            // neither added nor updated, so the method returns false.
            if (!checkedCalendars.Any())
            {
                ViewHelper.ShowMessage(Application.Current.MainWindow, Translation.Current["Error"], Translation.Current["Office 365 calendar must be selected"], MessageButtons.Ok);
                NoCalendarsSelectedMessageVisible = true;
            }
            else
            {
                NoCalendarsSelectedMessageVisible = false;
                exchangeCalendarTimeline.SelectedCalendars = checkedCalendars.Select(a => a.Id).ToArray();
                // A new timeline is added to the wizard state, and an edited one is updated in
                // place.
                if (base.State.EditedTimeline == null)
                    base.State.AddTimeline(exchangeCalendarTimeline);
                else
                    base.State.UpdateTimeline(exchangeCalendarTimeline);
                return true;
            }
        }
        catch (Exception ex)
        {
            // Any failure while building the timeline is reported like a failed connection.
            IsAuthSuccess = false;
            Error = ex;
        }
        return false;
    }

    public override WizardModel<TimelineEditorWizardState> GetNextPage()
    {
        // The page is the wizard's only page, so there is no next page and IsLastPage is true.
        return null;
    }

    public override bool IsLastPage => true;

    /// <summary>
    /// Acts only while Test is running: it cancels and disposes the source, then closes the wizard
    /// with Cancel. Otherwise it does nothing.
    /// </summary>
    protected override void OnCancel()
    {
        if (authCancellationTokenSource != null)
        {
            authCancellationTokenSource.Cancel();
            authCancellationTokenSource.Dispose();
            OnCloseRequested(MessageButtons.Cancel);
        }
    }

    /// <summary>
    /// Returns true only so it fits the Func&lt;bool&gt; that Dispatcher.Invoke expects.
    /// </summary>
    private bool CanExecuteTest()
    {
        TestConnectionCommand.CanExecute = true;
        return true;
    }

    private bool CanMoveOnDispatcher() => Application.Current.Dispatcher.Invoke(new Func<bool>(CanMoveInternal));

    private bool CanMoveInternal()
    {
        // For example, "" or "abc" is replaced by "3600" before CanMove parses it.
        if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
            UpdateInterval = "3600";
        if (!CanMove())
        {
            // Only one message is shown: if the missing-calendar message is visible, the
            // connection status stays hidden, and otherwise the status shows Error.
            ConnectionStatusVisible = NoCalendarsSelectedMessageVisible == false;
            return false;
        }
        return true;
    }
}
