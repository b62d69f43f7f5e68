/*
 * Derives document names for tracked windows from tab-separated rule files, matching each window's
 * process name and title against regular expressions. Rules are read lazily from a local file and
 * a common file, and kept in memory until a watcher built from the local rules path raises a
 * change event that clears them. GetDocument first consults a per-application recent-document
 * cache, then tries the rules in file order, with local rules before common ones. The first rule
 * that yields a non-empty group name wins, and its result may be replaced by a file path from the
 * jump-list retriever. One lock object serialises lookups, cache resets and disposal.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared.Helpers;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.DontCache, CallOrder = 11)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        public string GetCommonRulesFilePath()
        {
            return Path.Combine(_CommonRulesDir, CustomTitlePlugin.Texts.CustomTitleCommonRulesFileName);
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(_LocalRulesDir, CustomTitlePlugin.Texts.CustomTitleLocalRulesFileName);
        }
        
        /// <summary>
        /// Guards the lazy caches, the watcher and both retrievers' shared state across
        /// GetDocument, FileWatcherChanged and Dispose.
        /// </summary>
        readonly object threadLocker = new object();

        readonly string _CommonRulesDir;
        readonly string _LocalRulesDir;

        readonly JumpListRecentFileRetriever _JumpListRecentFileRetriever;

        readonly RecentFileCache _RecentFileCache;

        CustomTitleFileWatcher? fileWatcher;

        private void InitializeFileWatcher()
        {
            try
            {
                StopFileWatcher();

                fileWatcher = new CustomTitleFileWatcher(LocalRulesFilePathCache);
                fileWatcher.Changed += FileWatcherChanged;
                fileWatcher.Start();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        string? _localRulesFilePathCache;
        /// <summary>
        /// The first read also starts the file watcher, so the watcher exists only once a lookup
        /// has needed the rules.
        /// </summary>
        private string LocalRulesFilePathCache
        {
            get
            {
                if (_localRulesFilePathCache == null)
                {
                    // The field must be set before InitializeFileWatcher runs, because that method
                    // reads this property again; otherwise the getter would recurse.
                    _localRulesFilePathCache = GetLocalRulesFilePath();
                    InitializeFileWatcher();
                }
                return _localRulesFilePathCache;
            }
        }

        string? _commonRulesFilePathCache;
        private string CommonRulesFilePathCache
        {
            get
            {
                _commonRulesFilePathCache ??= GetCommonRulesFilePath();
                return _commonRulesFilePathCache;
            }
        }

        RuleEntry[]? _rulesCache = null;
        /// <summary>
        /// Union uses default equality, and RuleEntry does not override Equals, so no parsed rule
        /// is dropped as a duplicate; the result is the local rules followed by the common rules.
        /// FileWatcherChanged resets the field to null, which forces both files to be read again on
        /// the next access.
        /// </summary>
        private RuleEntry[] RulesCache => _rulesCache ??= ReadRuleFile(LocalRulesFilePathCache).Union(ReadRuleFile(CommonRulesFilePathCache)).ToArray();

        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            _CommonRulesDir = commonRulesDir;
            _LocalRulesDir = localRulesDir;
            _JumpListRecentFileRetriever = jumpListRecentFileRetriever;
            _RecentFileCache = new RecentFileCache();
        }

        public DocumentInfo? GetDocument(ApplicationInfo application)
        {
            lock (threadLocker)
            {
                if (RulesCache != null)
                {
                    // A cached result for this application returns immediately, skipping every
                    // regex below.
                    var recentDocument = _RecentFileCache.GetOrClearFromCache(application);
                    if (recentDocument != null)
                    {
                        return recentDocument;
                    }

                    // Rules are tried in order, and the process name is compared ignoring case;
                    // later rules for the same process matter only when earlier ones produce no
                    // group name.
                    foreach (var rule in RulesCache.Where(pr => string.Equals(application.ProcessName, pr.ProcessName, StringComparison.OrdinalIgnoreCase)))
                    {
                        string documentGroupName = "";
                        string documentName = "";
                        // With a replacement, the group name is the whole title after every
                        // pattern match is rewritten. Any part of the title outside the matches is
                        // kept, and a title with no match skips this rule.
                        if (rule.TitleReplacement != null)
                        {
                            if (!TryToApplyRegexReplacements(application.WindowTitle, rule.TitlePattern, rule.TitleReplacement, out string newWindowTitle))
                            {
                                continue;
                            }
                            else
                            {
                                documentGroupName = newWindowTitle;
                            }
                        }
                        else
                        {
                            // Without a replacement, the first capture group that is non-empty
                            // after trimming becomes the group name, e.g. pattern "^(.*) -
                            // Editor$" on "notes.txt - Editor" gives "notes.txt". A pattern with
                            // no groups, or no match, leaves it empty, and the check further down
                            // then skips the rule.
                            var match = Regex.Match(application.WindowTitle, rule.TitlePattern);
                            if (match.Success && match.Groups.Count >= 2)
                            {
                                for (int i = 1; i < match.Groups.Count; i++)
                                {
                                    documentGroupName = match.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(documentGroupName))
                                    {
                                        // Found document name
                                        break;
                                    }
                                }
                            }
                        }

                        if (rule.DocumentPattern != null)
                        {
                            if (rule.DocumentReplacement != null)
                            {
                                if (!TryToApplyRegexReplacements(application.WindowTitle, rule.DocumentPattern, rule.DocumentReplacement, out string newWindowTitle))
                                {
                                    continue;
                                }
                                else
                                {
                                    documentName = newWindowTitle;
                                }
                            }
                            else
                            {
                                // Unlike the title case, a failed match here leaves documentName
                                // empty without skipping the rule, so the result can carry an
                                // empty document name.
                                var match = Regex.Match(application.WindowTitle, rule.DocumentPattern);
                                if (match.Success && match.Groups.Count >= 2)
                                {
                                    for (int i = 1; i < match.Groups.Count; i++)
                                    {
                                        documentName = match.Groups[i].ToString().Trim();
                                        if (!string.IsNullOrEmpty(documentName))
                                        {
                                            // Found document name
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no document pattern, the document name repeats the group name.
                            documentName = documentGroupName;
                        }

                        if (!string.IsNullOrEmpty(documentGroupName))
                        {
                            if (_JumpListRecentFileRetriever.IsEnabled)
                            {
                                // ProcessId must be set when the jump-list retriever is enabled; a
                                // null value throws here.
                                var (filePath, isRetryExceeded) = _JumpListRecentFileRetriever.GetRecentFilePathDocument(documentGroupName, application.ProcessId!.Value);
                                var documentInfo = new DocumentInfo
                                {
                                    DocumentGroupName = documentGroupName,
                                    DocumentName = filePath ?? documentName,
                                    DocumentType = CustomTitlePlugin.Texts.CustomRuleDocumentType
                                };
                                // Jump-list results are cached only when the retriever reports its
                                // retries as exceeded, and then only if a path was found or the
                                // recent-file cache's own retry check passes; otherwise the next
                                // call asks the retriever again.
                                if (isRetryExceeded && (filePath != null || _RecentFileCache.CheckJumpListFileRetryExceeded(true)))
                                {
                                    _RecentFileCache.Cache(application, documentInfo);
                                }
                                return documentInfo;
                            }
                            else
                            {
                                var documentInfo = new DocumentInfo
                                {
                                    DocumentGroupName = documentGroupName,
                                    DocumentName = documentName,
                                    DocumentType = CustomTitlePlugin.Texts.CustomRuleDocumentType
                                };
                                // Without the jump list, every rule result is cached for the
                                // application at once.
                                _RecentFileCache.Cache(application, documentInfo);
                                return documentInfo;
                            }
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Applies the pattern through an evaluator so that matches can be counted; m.Result
        /// expands substitutions such as "$2/$1", turning "a - b" under "(\w+) - (\w+)" into "b/a".
        /// It returns false when nothing matched, and output is then the unchanged input.
        /// </summary>
        private bool TryToApplyRegexReplacements(string input, string pattern, string replacement, out string output)
        {
            int matchCount = 0;
            output = Regex.Replace(input, pattern, delegate (Match m) {
                // https://learn.microsoft.com/en-us/dotnet/api/system.text.regularexpressions.match.result
                matchCount++;
                return m.Result(replacement);
            });
            return matchCount > 0;
        }

        /// <summary>
        /// Takes the lock so that a watcher is not torn down while a lookup or a change event is
        /// using it.
        /// </summary>
        public void Dispose()
        {
            lock (threadLocker)
            {
                StopFileWatcher();
            }
        }
        /// <summary>
        /// Also runs before each new watcher is created. Unsubscribing stops a stopped watcher from
        /// clearing the rules, and nulling the field makes repeated calls harmless.
        /// </summary>
        private void StopFileWatcher()
        {
            if (fileWatcher != null)
            {
                fileWatcher.Stop();
                fileWatcher.Changed -= FileWatcherChanged;
                fileWatcher = null;
            }
        }

        /// <summary>
        /// Only the rule list is dropped; results already held in the recent-document cache stay
        /// until that cache clears them.
        /// </summary>
        private void FileWatcherChanged(object? sender, EventArgs e)
        {
            lock (threadLocker)
            {
                _rulesCache = null;
            }
        }

        private class RuleEntry
        {
            /// <summary>
            /// Name of the process the rule applies to.
            /// </summary>
            public string ProcessName { get; set; } = null!;

            /// <summary>
            /// Regex statement used to match and or capture data.
            /// </summary>
            public string TitlePattern { get; set; } = null!;

            /// <summary>
            /// Optional regex statement used to match and or capture data.
            /// </summary>
            public string? DocumentPattern { get; set; }

            /// <summary>
            /// Optional regex statement used to rewrite the document group name given as second argument.
            /// </summary>
            public string? TitleReplacement { get; set; }

            /// <summary>
            /// Optional regex statement used to rewrite the document name given as second argument.
            /// </summary>
            public string? DocumentReplacement { get; set; }
        }

        /// <summary>
        /// Returns an empty array when the file is missing or reading fails, so one bad file does
        /// not affect the other.
        /// </summary>
        private static RuleEntry[] ReadRuleFile(string filePath)
        {
            try
            {
                var fileContents = "";
                IOHelper.PerformIOActionWithRetry(() =>
                {
                    if (File.Exists(filePath))
                    {
                        fileContents = File.ReadAllText(filePath, Encoding.UTF8);
                    }
                });

                // Lines are split on the platform newline, and blank entries are removed. A line
                // counts only if it is not a comment and has a tab after at least one character,
                // which gives it a process name and guarantees split[1] exists.
                return fileContents.Split([Environment.NewLine], StringSplitOptions.RemoveEmptyEntries)
                    .Where(line => !line.StartsWith(CustomTitlePlugin.Texts.CustomTitleRulesCommentStarter) && line.IndexOfAny(['\t']) > 0)
                    .Select(line =>
                    {
                        // Columns are fixed: 0 is the process, 1 the title pattern, 4 the title
                        // replacement, 6 the document replacement and 7 the document pattern;
                        // other columns are not read.
                        var split = line.Split('\t', StringSplitOptions.None);
                        return new RuleEntry
                        {
                            ProcessName = split[0].Trim(),
                            TitlePattern = split[1].Trim(),
                            TitleReplacement = GetRuleField(split, 4),
                            DocumentPattern = GetRuleField(split, 7),
                            DocumentReplacement = GetRuleField(split, 6)
                        };
                    }).ToArray();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return [];
            }
        }

        /// <summary>
        /// Returns null for a column past the end of the line or one that trims to empty, so blank
        /// optional columns behave as if absent.
        /// </summary>
        internal static string? GetRuleField(string[] split, int index)
        {
            if (split.Length <= index)
            {
                return null;
            }

            var field = split[index]?.Trim();
            if (field != null && !string.IsNullOrEmpty(field))
            {
                return field;
            }

            return null;
        }
    }
}
