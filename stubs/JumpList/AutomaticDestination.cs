// Stand-in for the JumpList package (readers of Windows jump-list files), which is not served.
// A stand-in automatic jump list is a text file: one entry a line, the time it was last used
// (ISO 8601), a tab, the file's full path.
using System.Globalization;
using System.IO;

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile)
        {
            Entries = File.ReadAllLines(sourceFile)
                .Select(line => line.Split('\t', 2))
                .Where(columns => columns.Length == 2)
                .Select(columns => new AutomaticDestinationEntry(columns[1].Trim(),
                    DateTime.Parse(columns[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)))
                .ToArray();
        }

        public AutomaticDestinationEntry[] Entries { get; }
    }

    public record AutomaticDestinationEntry(string Path, DateTime LastUsedUtc);
}
