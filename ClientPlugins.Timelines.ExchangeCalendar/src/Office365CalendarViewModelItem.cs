/*
 * Holds one calendar's selection flag, identifier, display name and colour as bindable state. Each
 * setter ignores a value equal to the current one; otherwise it stores the value and raises
 * PropertyChanged with a name obtained from StringResolver.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365CalendarViewModelItem : INotifyPropertyChanged
{
    private bool isChecked;
    private string id;
    private string name;
    private System.Windows.Media.Color calendarColor;

    public bool IsChecked
    {
        get
        {
            return isChecked;
        }
        set
        {
            // An equal value returns early, so listeners see no event when nothing changed.
            if (isChecked == value)
            {
                return;
            }
            isChecked = value;
            OnPropertyChanged(StringResolver.Lookup(37709));
        }
    }

    public string Id
    {
        get
        {
            return id;
        }
        set
        {
            if (id == value)
            {
                return;
            }
            id = value;
            OnPropertyChanged(StringResolver.Lookup(37590));
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            if (name == value)
            {
                return;
            }
            name = value;
            OnPropertyChanged(StringResolver.Lookup(37379));
        }
    }

    public System.Windows.Media.Color CalendarColor
    {
        get
        {
            return calendarColor;
        }
        set
        {
            // Color equality compares channel values, so assigning an identical colour raises no
            // event.
            if (calendarColor == value)
            {
                return;
            }
            calendarColor = value;
            OnPropertyChanged(StringResolver.Lookup(37446));
        }
    }

    /// <summary>
    /// Starting with an empty delegate means the event always has a handler, so OnPropertyChanged
    /// needs no null check.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    protected void OnPropertyChanged(string propertyName)
    {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}
