/*
 * Adds a group color and a list of calendars to show to the base timeline, storing both in the
 * inherited Properties dictionary keyed by each property's name instead of in fields of its own.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarTimeline : Timeline
{
	public int GroupColor
	{
		get => GetPropertyValueOrDefault<int>(nameof(GroupColor));
		set => Properties[nameof(GroupColor)] = value;
	}

	public string[]? CalendarsToShow
	{
		get => GetPropertyValueOrDefault<string[]>(nameof(CalendarsToShow));
		set => Properties[nameof(CalendarsToShow)] = value;
	}

	public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string? genericTypeName, Func<Timeline, string>? getDefaultDisplayName)
		: base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
	{
	}
}
