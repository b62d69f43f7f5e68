using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

/// <summary>
/// Remembers the document of the window last asked about, and how many jump-list lookups for that
/// window found no file. Asking about another window clears both.
/// </summary>
public class RecentFileCache
{
    private const int MaxJumpListFileRetries = 3;

    private ApplicationInfo? _application;
    private DocumentInfo? _document;
    private int _jumpListFileRetries;

    public DocumentInfo? GetOrClearFromCache(ApplicationInfo application)
    {
        if (_application != null && _application.ProcessId == application.ProcessId && _application.WindowTitle == application.WindowTitle)
        {
            return _document;
        }

        _application = application;
        _document = null;
        _jumpListFileRetries = 0;
        return null;
    }

    public void Cache(ApplicationInfo application, DocumentInfo documentInfo)
    {
        _application = application;
        _document = documentInfo;
    }

    /// <summary>Counts one more lookup without a file when asked to; true once the limit is reached.</summary>
    public bool CheckJumpListFileRetryExceeded(bool countRetry)
    {
        if (countRetry)
        {
            _jumpListFileRetries++;
        }

        return _jumpListFileRetries >= MaxJumpListFileRetries;
    }
}
