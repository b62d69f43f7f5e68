/*
 * Code-behind for a wizard view; its constructor only loads the XAML-defined content.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public partial class AddExchangeCalendarSourceTimelineView : ViewControl
{
    public AddExchangeCalendarSourceTimelineView()
    {
        InitializeComponent();
    }
}
