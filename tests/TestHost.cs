using Example;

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
