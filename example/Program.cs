using System.Globalization;
using Example;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

var dataDir = "./data";
var settings = new Dictionary<string, string>();
var uiPaths = new List<string>();
var numbers = new Dictionary<string, int>();
var positional = new List<string>();
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--data": dataDir = args[++i]; break;
        case "--setting":
            var setting = args[++i].Split('=', 2);
            settings[setting[0]] = setting[1];
            break;
        case "--ui": uiPaths.Add(args[++i]); break;
        case "--pid" or "--handle" or "--version": numbers[args[i]] = int.Parse(args[++i]); break;
        default: positional.Add(args[i]); break;
    }
}

const string usage = """
    usage: example [--data DIR] [--setting KEY=VALUE]... COMMAND
      document <process> <window title> [--pid N] [--handle N] [--version MAJOR] [--ui Pane/Group/Edit=TEXT]...
      dayview <timeline.json> <from> <to>
      activities <timeline.json> <first day> <last day>
    """;
if (positional.Count == 0)
{
    Console.Error.WriteLine(usage);
    return 2;
}

using var host = new PluginHost(dataDir, settings);
switch (positional[0])
{
    case "document" when positional.Count == 3:
        var windowHandle = (nint)numbers.GetValueOrDefault("--handle");
        foreach (var uiPath in uiPaths)
            PluginHost.AddUiPath(windowHandle, uiPath);
        // With standard input redirected, each line of it is another title of the same window.
        for (var title = positional[2]; title != null; title = Console.IsInputRedirected ? Console.In.ReadLine() : null)
        {
            var document = host.FindDocument(new ApplicationInfo
            {
                ProcessName = positional[1],
                WindowTitle = title,
                ProcessId = numbers.TryGetValue("--pid", out var pid) ? pid : Environment.ProcessId,
                WindowHandle = windowHandle,
                ProductMajorPart = numbers.GetValueOrDefault("--version")
            });
            Console.WriteLine(document == null
                ? "no document"
                : $"{document.DocumentGroupName} | {document.DocumentName} | {document.DocumentType}");
        }
        return 0;
    case "dayview" when positional.Count == 4:
        var dayViewTimeline = host.LoadTimeline(positional[1]);
        foreach (var (result, error) in host.LoadDayView(dayViewTimeline, DateTime.Parse(positional[2], CultureInfo.InvariantCulture), DateTime.Parse(positional[3], CultureInfo.InvariantCulture)))
        {
            if (error != null)
                Console.WriteLine(PluginHost.Format(error));
            foreach (var activity in result?.Activities ?? [])
                Console.WriteLine(PluginHost.Format(activity));
        }
        return 0;
    case "activities" when positional.Count == 4:
        var activitiesTimeline = host.LoadTimeline(positional[1]);
        try
        {
            foreach (var activity in host.FetchActivities(activitiesTimeline, DateTime.Parse(positional[2], CultureInfo.InvariantCulture), DateTime.Parse(positional[3], CultureInfo.InvariantCulture)))
                Console.WriteLine(PluginHost.Format(activity));
        }
        catch (Exception error)
        {
            Console.WriteLine(PluginHost.Format(error));
        }
        return 0;
    default:
        Console.Error.WriteLine(usage);
        return 2;
}
