using Example;
using Finkit.ManicTime.Plugins.Timelines;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>A host over a data folder of its own, removed afterwards.</summary>
public sealed class TestHost : IDisposable
{
    public TestHost(Dictionary<string, string>? settings = null)
    {
        DataDir = Directory.CreateTempSubdirectory("plugins-test").FullName;
        Host = new PluginHost(DataDir, settings ?? []);
    }

    public string DataDir { get; }

    public PluginHost Host { get; }

    /// <summary>Writes a calendar server stand-in's account file into a folder that CALENDAR_STUB_DIR names.</summary>
    public void WriteCalendarFile(string name, string json)
    {
        var folder = Directory.CreateDirectory(Path.Combine(DataDir, "calendars")).FullName;
        Environment.SetEnvironmentVariable("CALENDAR_STUB_DIR", folder);
        File.WriteAllText(Path.Combine(folder, name), json);
    }

    /// <summary>A timeline file for the host to load.</summary>
    public Timeline Timeline(string json)
    {
        var path = Path.Combine(DataDir, "timeline.json");
        File.WriteAllText(path, json);
        return Host.LoadTimeline(path);
    }

    /// <summary>The day view of the timeline as the example prints it.</summary>
    public string[] DayView(Timeline timeline, string from, string to) =>
        Host.LoadDayView(timeline, DateTime.Parse(from), DateTime.Parse(to))
            .SelectMany(r => (r.Result?.Activities.Select(PluginHost.Format) ?? [])
                .Concat(r.Error == null ? [] : [PluginHost.Format(r.Error)]))
            .ToArray();

    /// <summary>Runs an action and returns what it wrote to standard error.</summary>
    public static string CaptureError(Action action)
    {
        var original = Console.Error;
        var error = new StringWriter();
        Console.SetError(error);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(original);
        }
        return error.ToString();
    }

    public void Dispose()
    {
        Host.Dispose();
        Directory.Delete(DataDir, true);
    }
}
