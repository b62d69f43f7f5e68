/*
 * Holds the user's Outlook calendar choices and a category flag for a timeline, kept as entries in
 * the base class's Properties bag. Each getter writes a default back through its setter when the
 * entry is missing. After the first read, the entry therefore exists and later reads return the
 * stored value.
 */
using System;
using System.Collections.Generic;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Common.Translation;
using Finkit.ManicTime.Common.Utilities;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Translation.Translators;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Plain data for one selected calendar. Color is an int, and the code here does not interpret
    /// it.
    /// </summary>
    public class OutlookCalendar
    {
        public string Name { get; set; }
        public int Color { get; set; }
        
        public string OutlookCalendarId { get; set; }
    }
    
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            get
            {
                // Both the getter and the setter use the key "UrlPatterns". They must change
                // together, or stored selections will no longer be found.
                var outlookCalendars = this.GetPropertyValueOrDefault<List<OutlookCalendar>>("UrlPatterns");
                // When no list is stored, the getter saves an empty list through the setter.
                // Callers that add to the returned list then change the stored list, not a
                // discarded copy.
                if (outlookCalendars == null) outlookCalendars = OutlookCalendars = new List<OutlookCalendar>();
                return outlookCalendars;
            }
            set => Properties["UrlPatterns"] = value;
        }
        
        public bool UseCategories
        {
            get
            {
                var useCategories = this.GetPropertyValueOrDefault<bool?>("UseCategories");
                // A missing flag counts as true. The getter writes true back, so it is stored from
                // then on.
                if (useCategories == null) return UseCategories = true;
                return useCategories.GetValueOrDefault();
            }
            set => Properties["UseCategories"] = value;
        }
        
        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string>? getDefaultDisplayName)  : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
