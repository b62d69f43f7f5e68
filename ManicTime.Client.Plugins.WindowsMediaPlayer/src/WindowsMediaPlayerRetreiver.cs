using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using System;
using System.Text.RegularExpressions;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.WindowsMediaPlayer;

public class WindowsMediaPlayerRetreiver : IDocumentRetreiver
{
    readonly ILogger<WindowsMediaPlayerRetreiver> _logger;
    readonly AutomationPath _descriptionPath;

    public WindowsMediaPlayerRetreiver(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<WindowsMediaPlayerRetreiver>();

        _descriptionPath = new AutomationPath(new[]
        {
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Group),
            new AutomationNodeRule(ControlType.Edit)
        }, _logger, false);
    }

    static bool MatchesApplication(ApplicationInfo application)
    {
        if (string.Equals(application.ProcessName, "wmplayer", StringComparison.OrdinalIgnoreCase))
        {
            const int minimumMajorVersion = 12;

            return application.ProductMajorPart >= minimumMajorVersion;
        }

        return false;
    }

    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        if (!MatchesApplication(application))
            return null;

        return GetDocumentFromProcess(application.WindowHandle);
    }

    public DocumentInfo? GetDocumentFromProcess(nint windowHandle)
    {
        string? trackString = _descriptionPath.GetTextValue(windowHandle);

        if (trackString != null && !TimeSpan.TryParse(trackString, out TimeSpan _))
        {
            return new DocumentInfo()
            {
                DocumentGroupName = trackString,
                DocumentName = trackString,
                DocumentType = "Windows Media Player"
            };
        }

        return null;
    }
}
