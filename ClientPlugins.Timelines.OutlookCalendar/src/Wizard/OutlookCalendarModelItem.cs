/*
 * One checkable row in the wizard's calendar list, wrapping an OutlookCalendarFolder. Each setter
 * raises PropertyChanged only when the new value differs from the current one, so bound controls
 * refresh just on real changes.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool m_IsChecked;
        private OutlookCalendarFolder m_OutlookCalendarFolder;

        /// <summary>
        /// Starts with an empty handler, so OnPropertyChanged can invoke the event without a null
        /// check even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public bool IsChecked
        {
            get { return this.m_IsChecked; }

            set
            {
                if (this.m_IsChecked == value)
                    return;
                this.m_IsChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get { return this.m_OutlookCalendarFolder; }

            set
            {
                if (this.m_OutlookCalendarFolder == value)
                    return;
                this.m_OutlookCalendarFolder = value;
                this.OnPropertyChanged("OutlookCalendarFolder");
            }
        }

        /// <summary>
        /// The name passed here must match the property name exactly, or bound controls will not
        /// pick up the change.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
