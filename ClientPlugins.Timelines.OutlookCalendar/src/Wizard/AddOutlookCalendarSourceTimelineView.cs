/*
 * Code-behind for the wizard page that adds an Outlook calendar timeline. The constructor only
 * loads the layout defined for this partial class.
 */
using Finkit.ManicTime.Client.Main.Plugins;
using Finkit.ManicTime.Client.Main.Presenters;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Main.Wizard;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
