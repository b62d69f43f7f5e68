using System.Collections.Concurrent;
using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;

namespace Plugins.CustomTitle;

/// <summary>
/// Finds the full path of a recently used file by its file name in the user's automatic jump
/// lists. A jump list is read again only when its file changed since it was read.
/// </summary>
public class JumpListRecentFileRetriever
{
    private const int MaxRetries = 3;

    private readonly ConcurrentDictionary<string, AutomaticDestinationWithTimestamp> _jumpLists = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<(string FileName, int ProcessId), int> _retries = new();

    public bool IsEnabled { get; private set; }

    public void SetIsEnabled(bool isEnabled)
    {
        IsEnabled = isEnabled;
    }

    /// <summary>
    /// The path of the most recently used jump-list entry named fileName, and whether the lookup
    /// for that name in that process needs no more tries: a file was found, or a few lookups found
    /// none.
    /// </summary>
    public (string? filePath, bool isRetryExceeded) GetRecentFilePathDocument(string fileName, int processId)
    {
        var filePath = ReadJumpLists()
            .SelectMany(jumpList => jumpList.AutomaticDestination.Entries)
            .Where(entry => string.Equals(Path.GetFileName(entry.Path), fileName, StringComparison.OrdinalIgnoreCase))
            .MaxBy(entry => entry.LastUsedUtc)?.Path;
        if (filePath != null)
        {
            _retries.TryRemove((fileName, processId), out _);
            return (filePath, true);
        }

        var retries = _retries.AddOrUpdate((fileName, processId), 1, (_, count) => count + 1);
        return (null, retries >= MaxRetries);
    }

    private IEnumerable<AutomaticDestinationWithTimestamp> ReadJumpLists()
    {
        var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Windows", "Recent", "AutomaticDestinations");
        if (!Directory.Exists(directory))
        {
            return [];
        }

        var files = Directory.GetFiles(directory, "*.automaticDestinations-ms");
        foreach (var removed in _jumpLists.Keys.Except(files, StringComparer.OrdinalIgnoreCase))
        {
            _jumpLists.TryRemove(removed, out _);
        }

        foreach (var file in files)
        {
            if (_jumpLists.TryGetValue(file, out var read) && File.GetLastWriteTimeUtc(file) < read.Timestamp)
            {
                continue;
            }

            try
            {
                var timestamp = DateTime.UtcNow;
                _jumpLists[file] = new AutomaticDestinationWithTimestamp(new AutomaticDestination(file), timestamp);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        }

        return _jumpLists.Values;
    }
}
