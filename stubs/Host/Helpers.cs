// Stand-in for the host application's helpers that the parts call.
using System.IO;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        private const int Attempts = 3;

        /// <summary>Runs the action again after a short pause while it fails with an IOException.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < Attempts)
                {
                    Thread.Sleep(100 * attempt);
                }
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    /// <summary>Colours as the host keeps them: 0xRRGGBB, or 0xAARRGGBB where named so.</summary>
    public static class ColorHelper
    {
        public static int RgbValuesToColor(byte red, byte green, byte blue) => (red << 16) | (green << 8) | blue;

        /// <summary>"#RRGGBB" to 0xRRGGBB.</summary>
        public static int ToRgb(this string color) => Convert.ToInt32(color.TrimStart('#')[^6..], 16);

        /// <summary>"#RRGGBB" to opaque 0xAARRGGBB.</summary>
        public static int ToArgb(this string color) => unchecked((int)0xFF000000) | color.ToRgb();
    }

    public static class EnumerableHelper
    {
        public static bool IsNullOrEmpty<T>([System.Diagnostics.CodeAnalysis.NotNullWhen(false)] this IEnumerable<T>? items) => items == null || !items.Any();

        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static class RandomColorGenerator
    {
        /// <summary>A colour chosen by the text, the same for the same text.</summary>
        public static int GetRandomColor(string text) =>
            text.Aggregate(17, (hash, c) => unchecked(hash * 31 + c)) & 0xFFFFFF;
    }
}

namespace Finkit.ManicTime.Client.Main.Logic
{
    public static class ClientColorHelper
    {
        public static System.Windows.Media.Color FromArgb(int argb) =>
            System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }
}

namespace Finkit.ManicTime.Common
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    /// <summary>
    /// A day may start later than midnight by the day-start shift: the day of a time is the date of
    /// that time less the shift.
    /// </summary>
    public static class DateTimeHelper
    {
        public const string DayStartShiftSettingKey = "DayStartShift";

        public static TimeSpan GetDayStartShift(this AppSettings.IGlobalAppSettingsSnapshot settings) =>
            settings.Get<TimeSpan?>(DayStartShiftSettingKey) ?? TimeSpan.Zero;

        /// <summary>The time less the shift: a shifted day's start gives its midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;

        /// <summary>The date of the shifted day that the time is in.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).Date;

        /// <summary>The date of a time that is not shifted, such as an all-day event's start.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time) => time.Date;
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    /// <summary>Day numbers are days since 0001-01-01.</summary>
    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(int day, TimeSpan dayStartShift) => DateTime.MinValue.AddDays(day) + dayStartShift;

        public static DateTime AsEndDateTime(int day, TimeSpan dayStartShift) => AsStartDateTime(day + 1, dayStartShift);
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        public static string GetPluginDetailsDescription(this string displayName, string? description) =>
            string.IsNullOrEmpty(description) ? displayName : description;

        public static string GetPluginTooltipDescription(this string displayName, string? description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;
    }
}
