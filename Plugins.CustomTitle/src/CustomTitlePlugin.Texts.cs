namespace Plugins.CustomTitle;

public partial class CustomTitlePlugin
{
    /// <summary>
    /// The part's strings: its rules-file names, its setting key and the texts it writes.
    /// </summary>
    public static class Texts
    {
        public const string CustomTitleCommonRulesFileName = "CustomTitleRules.Common.txt";

        public const string CustomTitleLocalRulesFileName = "CustomTitleRules.txt";

        /// <summary>The rules file that earlier versions kept in the host's data folder.</summary>
        public const string RecentRulesFileName = "CustomTitleRules.txt";

        public const string SettingsKeyJumpListRecentFileMonitorEnabled = "CustomTitle.JumpListRecentFileMonitorEnabled";

        public const string CustomTitleRulesCommentStarter = "#";

        public const string CustomRuleDocumentType = "Custom title";

        public const string ApplyingRulesFileToWatcherInfo = "Created custom title rules file {0}";

        public static readonly string NewRulesFileContent = string.Join(Environment.NewLine,
            "# Custom title rules: one rule a line, its columns separated by tabs.",
            "# Column 1: the process name, without .exe.",
            "# Column 2: a regular expression for the window title; its first non-blank group is the document group.",
            "# Column 5 (optional): a replacement for column 2's matches; the rewritten title is the document group.",
            "# Column 8 (optional): a regular expression for the window title; its first non-blank group is the document name.",
            "# Column 7 (optional): a replacement for column 8's matches; the rewritten title is the document name.",
            "# Without column 8 the document name is the document group. Columns 3, 4 and 6 are not read.",
            "# Lines that start with # are comments.",
            "");
    }
}
