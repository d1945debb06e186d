/*
 * Writes every matching entry of the folder's log files to the output, reading the files in
 * ordinal name order and each file line by line. ReadEntries groups lines into entries,
 * TryParseHeader reads the timestamp and level from an entry's first line, and Matches applies the
 * time range and the text filters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UiPath.Shared;

namespace UiPath.CommandLine;

/// <summary>
/// Filters the *.log files of a folder, whose entries start with "yyyy-MM-dd HH:mm:ss.fff LEVEL message"
/// (lines without a timestamp belong to the entry above). A null level list or pattern filters nothing.
/// </summary>
public sealed class LogFilter(string logsFolderPath, TextWriter outputFile, List<string> logLevels,
    DateTime startTime, DateTime endTime, string includePattern, string excludePattern, bool useRegex)
{
    public static void FilterLogs(LogFilter filter) => filter.Write();

    private void Write()
    {
        foreach (var file in Directory.EnumerateFiles(logsFolderPath, "*.log").Order(StringComparer.Ordinal))
            foreach (var entry in ReadEntries(file).Where(Matches))
                outputFile.WriteLine(entry);
    }

    private static bool TryParseHeader(string line, out DateTime time, out string level)
    {
        // At most four parts: date, time, level and the message; a line with fewer than three
        // parts never parses as a header.
        var parts = line.Split(' ', 4);
        level = parts.Length > 2 ? parts[2] : null;
        return DateTime.TryParseExact(parts.Length > 2 ? $"{parts[0]} {parts[1]}" : "", RobotLog.TimestampFormat,
            CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
    }

    private static IEnumerable<string> ReadEntries(string file)
    {
        string entry = null;
        foreach (var line in File.ReadLines(file))
        {
            // A header closes the entry collected so far; lines before the first header of a file
            // form an entry of their own, which Matches rejects because it has no header.
            if (entry != null && TryParseHeader(line, out _, out _))
            {
                yield return entry;
                entry = null;
            }

            entry = entry == null ? line : entry + Environment.NewLine + line;
        }

        if (entry != null)
            yield return entry;
    }

    /// <summary>
    /// Both time bounds are inclusive, and levels compare case-insensitively.
    /// </summary>
    private bool Matches(string entry) =>
        TryParseHeader(entry, out var time, out var level)
        && time >= startTime && time <= endTime
        && (logLevels == null || logLevels.Contains(level, StringComparer.OrdinalIgnoreCase))
        && (includePattern == null || Contains(entry, includePattern))
        && (excludePattern == null || !Contains(entry, excludePattern));

    /// <summary>
    /// Regex matching is case-sensitive, while plain text matching ignores case.
    /// </summary>
    private bool Contains(string entry, string pattern) =>
        useRegex ? Regex.IsMatch(entry, pattern) : entry.Contains(pattern, StringComparison.OrdinalIgnoreCase);
}
