using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;

namespace Tests;

public class CustomTitleTests
{
    private const string JumpListKey = CustomTitlePlugin.Texts.SettingsKeyJumpListRecentFileMonitorEnabled;

    private static string LocalRulesFile(TestHost test) =>
        Path.Combine(test.DataDir, "Plugins", "Plugins.CustomTitle", "Content", CustomTitlePlugin.Texts.CustomTitleLocalRulesFileName);

    private static string? Find(TestHost test, string process, string title, int processId = 1) =>
        test.Host.FindDocument(new ApplicationInfo { ProcessName = process, WindowTitle = title, ProcessId = processId }) is { } d
            ? $"{d.DocumentGroupName} | {d.DocumentName} | {d.DocumentType}"
            : null;

    private static TestHost WithRules(string rules, Dictionary<string, string>? settings = null)
    {
        var test = new TestHost(settings);
        File.WriteAllText(LocalRulesFile(test), rules.ReplaceLineEndings());
        return test;
    }

    [Fact]
    public void StartMovesTheOldRulesFileOrWritesTheDefaultOne()
    {
        var dataDir = Directory.CreateTempSubdirectory("plugins-test").FullName;
        File.WriteAllText(Path.Combine(dataDir, CustomTitlePlugin.Texts.RecentRulesFileName), "notepad\t^(.*) - Notepad$");
        using (var host = new Example.PluginHost(dataDir, new Dictionary<string, string>()))
        {
            Assert.False(File.Exists(Path.Combine(dataDir, CustomTitlePlugin.Texts.RecentRulesFileName)));
            Assert.Equal("todo.txt", host.FindDocument(new ApplicationInfo { ProcessName = "notepad", WindowTitle = "todo.txt - Notepad" })?.DocumentName);
        }
        Directory.Delete(dataDir, true);

        using var test = new TestHost();
        Assert.Equal(CustomTitlePlugin.Texts.NewRulesFileContent, File.ReadAllText(LocalRulesFile(test)));
    }

    [Fact]
    public void LocalRuleNamesTheDocumentBeforeTheCommonRules()
    {
        using var test = WithRules("notepad\t^(.*) - Notepad$\nmspaint\t^(.*)\\.png - Paint$");
        Assert.Equal($"todo.txt | todo.txt | {CustomTitlePlugin.Texts.CustomRuleDocumentType}", Find(test, "Notepad", "todo.txt - Notepad"));
        Assert.Equal("cat | cat | Custom title", Find(test, "mspaint", "cat.png - Paint"));
        Assert.Equal("cat.jpg | cat.jpg | Custom title", Find(test, "mspaint", "cat.jpg - Paint"));
    }

    [Fact]
    public void CommentsLinesWithoutATabAndOtherProcessesGiveNothing()
    {
        using var test = WithRules("# notepad\t^(.*)$\nnotepad ^(.*)$\n\twordpad\t^(.*)$\nwordpad\t^(x)?(.*) - WordPad$");
        Assert.Null(Find(test, "notepad", "todo.txt - Notepad"));
        Assert.Null(Find(test, "write", "todo.txt - WordPad"));
        Assert.Equal("todo.txt", Find(test, "wordpad", "todo.txt - WordPad")?.Split(" | ")[0]);
    }

    [Fact]
    public void ReplacementAndDocumentColumns()
    {
        using var test = WithRules(string.Join('\n',
            "code\t^(.*) - (.*) - Code$\t\t\t$2 / $1",
            "winword\t^(.*) - Word$\t\t\t\t\t\t(\\w+)\\.docx",
            "excel\t^(.*) - Excel$\t\t\t\t\t$1 [sheet]\t^(.*)\\.xlsx",
            "excel\t^(.*) - Excel$\t\t\t\t\t$1\tnever",
            "excel\t^(.*) - Excel$\t\t\t(\\d+)"));
        Assert.Equal("proj / main.cs | proj / main.cs | Custom title", Find(test, "code", "main.cs - proj - Code"));
        Assert.Null(Find(test, "code", "main.cs - Code"));
        Assert.Equal("report.docx | report | Custom title", Find(test, "winword", "report.docx - Word"));
        Assert.Equal("budget.xlsx | budget [sheet] - Excel | Custom title", Find(test, "excel", "budget.xlsx - Excel"));
        // The document replacement finds no match, so the next rule, whose column 5 has no group reference, answers.
        Assert.Equal("(\\d+) | (\\d+) | Custom title", Find(test, "excel", "budget.ods - Excel"));
    }

    [Fact]
    public void RulesEditedWhileRunningTakeEffectOnTheNextLookup()
    {
        using var test = WithRules("notepad\t^(.*) - Notepad$");
        Assert.Equal("todo.txt", Find(test, "notepad", "todo.txt - Notepad")?.Split(" | ")[0]);
        File.WriteAllText(LocalRulesFile(test), "notepad\t^(.*)\\.txt - Notepad$");
        string? found = null;
        // Another process each time, as the retriever's own cache answers again for the same window and title.
        for (var processId = 2; processId < 50 && found != "notes"; processId++, Thread.Sleep(100))
            found = Find(test, "notepad", "notes.txt - Notepad", processId)?.Split(" | ")[0];
        Assert.Equal("notes", found);
    }

    [Fact]
    public void JumpListGivesTheRecentFullPathWhenTheSettingIsOn()
    {
        var config = Directory.CreateTempSubdirectory("plugins-config").FullName;
        var jumpLists = Directory.CreateDirectory(Path.Combine(config, "Microsoft", "Windows", "Recent", "AutomaticDestinations")).FullName;
        File.WriteAllText(Path.Combine(jumpLists, "a.automaticDestinations-ms"), "2026-12-01T10:00:00Z\t/old/todo.txt\n2026-12-10T09:00:00Z\t/docs/todo.txt\n");
        File.WriteAllText(Path.Combine(jumpLists, "b.automaticDestinations-ms"), "2026-12-05T10:00:00Z\t/other/todo.txt\n");
        var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        try
        {
            const string rule = "notepad\t^(.*) - Notepad$";
            using (var on = WithRules(rule, new() { [JumpListKey] = "true" }))
            {
                Assert.Equal("todo.txt | /docs/todo.txt | Custom title", Find(on, "notepad", "todo.txt - Notepad"));
                Assert.Equal("new.txt | new.txt | Custom title", Find(on, "notepad", "new.txt - Notepad"));
                // Not cached while the lookup may be retried, and a changed list is read again.
                File.AppendAllText(Path.Combine(jumpLists, "b.automaticDestinations-ms"), "2026-12-06T10:00:00Z\t/docs/new.txt\n");
                Assert.Equal("new.txt | /docs/new.txt | Custom title", Find(on, "notepad", "new.txt - Notepad"));
            }
            using var off = WithRules(rule, new() { [JumpListKey] = "false" });
            Assert.Equal("todo.txt | todo.txt | Custom title", Find(off, "notepad", "todo.txt - Notepad"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            Directory.Delete(config, true);
        }
    }
}
