using Example;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Tests;

public class MediaAndVisioTests
{
    private static DocumentInfo? Find(TestHost test, string process, int version, nint handle, params string[] uiPaths)
    {
        foreach (var uiPath in uiPaths)
            PluginHost.AddUiPath(handle, uiPath);
        return test.Host.FindDocument(new ApplicationInfo
        {
            ProcessName = process, WindowTitle = "Windows Media Player", WindowHandle = handle, ProductMajorPart = version
        });
    }

    [Fact]
    public void MediaPlayer12ReadsTheTrackAndRejectsATime()
    {
        using var test = new TestHost();
        var document = Find(test, "wmplayer", 12, 101, "Pane/Group/Edit=Artist - Song");
        Assert.Equal(("Artist - Song", "Artist - Song", "Windows Media Player"),
            (document!.DocumentGroupName, document.DocumentName, document.DocumentType));
        Assert.Null(Find(test, "wmplayer", 12, 102, "Pane/Group/Edit=01:23"));
    }

    [Fact]
    public void LegacyMediaPlayerReadsItsOwnTreeOnly()
    {
        using var test = new TestHost();
        Assert.Equal("Old - Track", Find(test, "WMPlayer", 11, 103, "Pane/Custom/Edit=Old - Track")?.DocumentName);
        Assert.Null(Find(test, "wmplayer", 11, 104, "Pane/Group/Edit=Old - Track"));
        Assert.Null(Find(test, "wmplayer", 12, 103));
    }

    [Fact]
    public void RuleWalkFindsNothingWhereAStepIsMissing()
    {
        using var test = new TestHost();
        Assert.Null(Find(test, "wmplayer", 12, 105, "Pane/Edit=Artist - Song", "Group/Pane/Edit=Artist - Song"));
        Assert.Null(Find(test, "wmplayer", 12, 106));
    }

    [Fact]
    public void VisioIsAskedOnlyForItsProcessAndLogsTheMissingComObject()
    {
        using var test = new TestHost();
        DocumentInfo? document = null;
        var error = TestHost.CaptureError(() => document = test.Host.FindDocument(new ApplicationInfo { ProcessName = "VISIO", WindowTitle = "Plan.vsdx - Visio" }));
        Assert.Null(document);
        Assert.Contains("Visio.Application", error);
        Assert.Empty(TestHost.CaptureError(() => test.Host.FindDocument(new ApplicationInfo { ProcessName = "notepad", WindowTitle = "Plan.vsdx - Visio" })));
    }
}
