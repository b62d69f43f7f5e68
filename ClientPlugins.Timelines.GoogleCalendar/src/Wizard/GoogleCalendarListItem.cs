using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

/// <summary>
/// A calendar of the account as the wizard lists it; checking it raises PropertyChanged.
/// </summary>
public class GoogleCalendarListItem : INotifyPropertyChanged
{
    private bool isChecked;

    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    public bool IsChecked
    {
        get => isChecked;
        set
        {
            if (isChecked == value)
                return;
            isChecked = value;
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsChecked)));
        }
    }

    public string? Id { get; set; }

    public string? Summary { get; set; }

    public string? Description { get; set; }

    public SolidColorBrush? BackgroundColor { get; set; }
}
