/*
 * Typed settings for a calendar timeline: display color, access token and its expiry text, a
 * serialized token cache with its format tag, a calendar id and a list of selected calendars. Each
 * property reads through GetPropertyValueOrDefault and writes into the inherited Properties
 * dictionary under a key equal to its own name, so renaming a property changes the key it reads
 * and writes.
 */
using System.Collections.Concurrent;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarTimeline : Timeline
{
    public int Color
    {
        get => GetPropertyValueOrDefault<int>(nameof(Color));
        set => Properties[nameof(Color)] = value;
    }

    public string? AccessToken
    {
        get => GetPropertyValueOrDefault<string?>(nameof(AccessToken));
        set => Properties[nameof(AccessToken)] = value;
    }

    public int[]? SerializedTokenCache
    {
        get => GetPropertyValueOrDefault<int[]?>(nameof(SerializedTokenCache));
        set => Properties[nameof(SerializedTokenCache)] = value;
    }

    public string? ValidUntilUtc
    {
        get => GetPropertyValueOrDefault<string?>(nameof(ValidUntilUtc));
        set => Properties[nameof(ValidUntilUtc)] = value;
    }

    public string? SerializedTokenCacheFormat
    {
        get => GetPropertyValueOrDefault<string?>(nameof(SerializedTokenCacheFormat));
        set => Properties[nameof(SerializedTokenCacheFormat)] = value;
    }

    public string? ExchangeCalendarId
    {
        get => GetPropertyValueOrDefault<string?>(nameof(ExchangeCalendarId));
        set => Properties[nameof(ExchangeCalendarId)] = value;
    }

    public string[]? SelectedCalendars
    {
        get => GetPropertyValueOrDefault<string[]?>(nameof(SelectedCalendars));
        set => Properties[nameof(SelectedCalendars)] = value;
    }

    /// <summary>
    /// Adds no logic of its own; all four arguments go unchanged to the Timeline constructor.
    /// </summary>
    public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName,
        Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName,
        getDefaultDisplayName)
    {
    }
}
