/*
 * Lets the user pick Outlook calendar folders and settings, then creates a calendar timeline or
 * updates the one being edited. On load it fetches every calendar folder and pre-checks the only
 * folder, or the folders the edited timeline already uses. It also copies that timeline's name,
 * interval and category flag into bindable properties. When the wizard advances, CanMoveToNextPage
 * runs CheckTimeline on the UI dispatcher, which normalizes the interval and calls AddTimeline.
 * AddTimeline fills the timeline, calls the importer for today, and only then adds or updates it
 * in the shared wizard state; failures land in Error and ConnectionStatusVisible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;


namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
  public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
  {
    private readonly ITimelineFactory timelineFactory;
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GlobalAppSettings globalAppSettings;

    /// <summary>
    /// Interval in seconds, kept as text for binding and parsed only in AddTimeline.
    /// </summary>
    private string updateInterval;

    private string timelineName;
    private List<OutlookCalendarModelItem> outlookCalendars;
    private bool connectionStatusVisible;
    private Exception error;
    private bool useCategories;

    public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
    {
      this.timelineFactory = timelineFactory;
      this.timelineEntityFactory = timelineEntityFactory;
      this.globalAppSettings = globalAppSettings;
      Name = Translation.Current["Wizard_NewLocalTimeline_Name"];
      Title = Translation.Current["Wizard_NewLocalTimeline_Name"];
      // 300 seconds is five minutes, the same fallback AddTimeline uses when the text is empty.
      UpdateInterval = "300";
      HelpTopic = WebTopics.HelpAddOutlookTimeline;
      UseCategories = true;
    }

    public string UpdateInterval
    {
      get { return updateInterval; }
      set
      {
        if (updateInterval == value)
          return;

        updateInterval = value;

        OnPropertyChanged(nameof(UpdateInterval));
      }
    }

    /// <summary>
    /// Backed by timelineName and later written to the timeline's DisplayName.
    /// </summary>
    public string Title
    {
      get { return timelineName; }
      set
      {
        if (timelineName == value)
          return;

        timelineName = value;

        OnPropertyChanged(nameof(Title));
      }
    }

    public List<OutlookCalendarModelItem> OutlookCalendars
    {
      get { return outlookCalendars; }
      set
      {
        if (outlookCalendars == value)
          return;

        outlookCalendars = value;

        OnPropertyChanged(nameof(OutlookCalendars));
      }
    }

    public bool ConnectionStatusVisible
    {
      get { return connectionStatusVisible; }
      set
      {
        if (connectionStatusVisible == value)
          return;

        connectionStatusVisible = value;

        OnPropertyChanged(nameof(ConnectionStatusVisible));
      }
    }

    public Exception Error
    {
      get { return error; }
      set
      {
        if (error == value)
          return;

        error = value;

        OnPropertyChanged(nameof(Error));
      }
    }

    /// <summary>
    /// Computed, so it raises no change notice of its own; OnViewLoaded raises it once
    /// OutlookCalendars is filled.
    /// </summary>
    public bool MultipleCalendars => OutlookCalendars != null ? OutlookCalendars.Count > 1 : false;

    public bool UseCategories
    {
      get { return useCategories; }
      set
      {
        if (useCategories == value)
          return;

        useCategories = value;

        OnPropertyChanged(nameof(UseCategories));
      }
    }
    
    public override void OnViewLoaded(bool isReloaded)
    {
      base.OnViewLoaded(isReloaded);

      try
      {
        OutlookCalendars = OutlookCalendarImporter.GetAllCalendarFolders()
                                                  .Select(x => new OutlookCalendarModelItem()
                                                  {
                                                      OutlookCalendarFolder = x
                                                  }
                                                  ).ToList();
      }
      catch (Exception ex)
      {
        // On a failed fetch the error is shown and the page is closed as cancelled. The return
        // keeps the code below from reading the unset calendar list.
        ViewHelper.ShowError(this.WindowHost, ex);
        OnCloseRequested(MessageButtons.Cancel);
        return;
      }

      // A lone folder is checked automatically. With zero folders nothing is checked, and
      // AddTimeline later returns false.
      if (OutlookCalendars.Count == 1)
        OutlookCalendars[0].IsChecked = true;

      if (State.EditedTimeline != null)
      {
        var outlookCalendarTimeline = ((OutlookCalendarTimeline)State.EditedTimeline);

        // Folders are matched by Id. Ids stored in the timeline that no longer match a current
        // folder are silently dropped.
        OutlookCalendars.Where(x => outlookCalendarTimeline.OutlookCalendars.Any(y => y.OutlookCalendarId == x.OutlookCalendarFolder.Id)).Each(x => x.IsChecked = true);

        Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["TimelineSettings_EditTimeline_NewName"] : State.EditedTimeline.DisplayName;
        UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

        UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
      }

      OnPropertyChanged(nameof(MultipleCalendars));
    }

    public override Task<bool> CanMoveToNextPage()
    {
      // Task.Run keeps the awaiting caller free, while Dispatcher.Invoke makes CheckTimeline and
      // its property-change notices run on the UI thread.
      return Task.Run(() => Application.Current.Dispatcher.Invoke(CheckTimeline));
    }

    /// <summary>
    /// Keeps the colour already stored for this calendar id when editing; new calendars default to
    /// red (255, 0, 0). SingleOrDefault throws on a duplicate id, and AddTimeline's catch turns
    /// that into Error.
    /// </summary>
    private int GetCalendarColor(string calendarId)
    {
      if (State.EditedTimeline != null)
      {
        var existing = ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault(x => x.OutlookCalendarId == calendarId);

        if (existing != null)
        {
          return existing.Color;
        }
      }

      return ColorHelper.RgbValuesToColor(255, 0, 0);
    }

    private bool AddTimeline()
    {
      try
      {
        var outlookCalendars = this.OutlookCalendars.Where(x => x.IsChecked).Select(x => new OutlookCalendar()
        {
            Name            = x.OutlookCalendarFolder.Name,
            OutlookCalendarId = x.OutlookCalendarFolder.Id,
            Color           = GetCalendarColor(x.OutlookCalendarFolder.Id)
        }
        ).ToList();

        // With no folder checked it fails without setting Error; CheckTimeline still shows the
        // connection status.
        if (outlookCalendars.Count() == 0)
        {
          return false;
        }

        OutlookCalendarTimeline newTimeline;
        if (State.EditedTimeline == null)
        {
          newTimeline                = (OutlookCalendarTimeline)timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.SourceTypeName);
          newTimeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
        }
        else
        {
          newTimeline = (OutlookCalendarTimeline)State.EditedTimeline;
        }

        newTimeline.DisplayName    = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["OutlookCalendar.Timeline.DefaultName"];
        // CheckTimeline has already replaced empty or non-integer text with "0". For example,
        // "abc" becomes "0", which yields TimeSpan.Zero rather than 300 seconds.
        newTimeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 300 : int.Parse(UpdateInterval));
        newTimeline.SourceAddress  = "";
        newTimeline.OutlookCalendars = outlookCalendars;
        newTimeline.UseCategories = UseCategories;

        // Both bounds are today's date, and the entity factories bind new groups and activities to
        // newTimeline. The result is unused, but an exception here skips the state change below.
        OutlookCalendarImporter.GetEvents(outlookCalendars,
                                          UseCategories,
                                          () => timelineEntityFactory.Create<Group>(newTimeline),
                                          () => timelineEntityFactory.Create<Activity>(newTimeline),
                                          Clock.Now().Date,
                                          Clock.Now().AddDays(0).Date,
                                          globalAppSettings.GetSnapshot().GetDayStartShift());

        // The wizard state changes only after every earlier step succeeded, so a failed import
        // leaves it untouched.
        if (State.EditedTimeline == null)
          State.AddTimeline(newTimeline);
        else
          State.UpdateTimeline(newTimeline);
      }
      catch (Exception ex)
      {
        // Stored for the view through the Error notification; CheckTimeline then also sets
        // ConnectionStatusVisible.
        Error = ex;
        return false;
      }

      return true;
    }

    /// <summary>
    /// A single-page wizard: there is no next page and IsLastPage is always true.
    /// </summary>
    public override WizardModel<TimelineEditorWizardState> GetNextPage()
    {
      return null;
    }

    public override bool IsLastPage => true;

    private bool CheckTimeline()
    {
      // Normalizes the text so AddTimeline's int.Parse cannot throw, for example "" or "5m"
      // becomes "0".
      if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
      {
        UpdateInterval = "0";
      }

      if (AddTimeline())
      {
        return true;
      }
      else
      {
        // Reached both when no calendar is checked and when AddTimeline caught an exception.
        ConnectionStatusVisible = true;
        return false;
      }
    }
  }
}
