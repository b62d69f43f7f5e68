// Stand-in for the host application's WPF views and wizard: what the parts' add-timeline
// wizards derive from and call. WPF can't run here: these build, and only the wizards' error
// paths are followed.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Main.Views
{
    /// <summary>The base class of the parts' views.</summary>
    public class ViewControl : UserControl
    {
    }

    /// <summary>A page of a wizard over a shared state.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged where TState : new()
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public event Action<MessageButtons>? CloseRequested;

        public string? Name { get; set; }

        public string? HelpTopic { get; set; }

        public bool IsRefreshing { get; set; }

        public bool ShowCancelButton { get; set; }

        public TState State { get; set; } = new();

        public Window? WindowHost { get; set; }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState>? GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class ViewHelper
    {
        public static MessageButtons ShowMessage(Window? owner, string title, string message, MessageButtons buttons) =>
            MessageBox.Show(owner!, message, title) == MessageBoxResult.OK ? MessageButtons.Ok : MessageButtons.Cancel;

        public static void ShowError(Window? owner, Exception? error)
        {
            if (error != null)
                ShowMessage(owner, "Error", error.Message, MessageButtons.Ok);
        }
    }
}

namespace Finkit.ManicTime.Client.Views
{
    /// <summary>Help topics that the host opens.</summary>
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-calendar-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
        public const string AuthenticationIssues = "help/authentication-issues";
    }

    /// <summary>The timelines a timeline wizard adds or edits.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline? EditedTimeline { get; set; }

        public List<Timeline> AddedTimelines { get; } = [];

        public List<Timeline> UpdatedTimelines { get; } = [];

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }
}

namespace Finkit.ManicTime.Common
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand(Action execute) : ICommand
    {
        private bool canExecute = true;

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute
        {
            get => canExecute;
            set
            {
                canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object? parameter) => CanExecute;

        public void Execute(object? parameter) => execute();
    }
}
