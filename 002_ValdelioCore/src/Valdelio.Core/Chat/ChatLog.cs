using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdelio.Core.Chat;

/// <summary>
/// Presentation logic for the agent panel's action feed. The feed prints one
/// line per agent action, but a series of identical checks reads as noise.
/// This class collapses runs of identical actions in a log snapshot into one
/// line with a count, so the feed stays readable no matter how many actions an
/// agent runs. Pure presentation: no UI, no document access.
/// </summary>
public static class ChatLog
{
    /// <summary>
    /// Returns a collapsed copy of the log lines. A run of two or more
    /// consecutive lines with the same action key ("Entity:" prefix, e.g.
    /// guard_element) becomes a single line ending " (N runs)". Lines that
    /// look like results (contain " result ") are never collapsed, so
    /// pass/fail outcomes stay individually visible.
    /// </summary>
    public static List<string> Collapse(IEnumerable<string>? lines)
    {
        // Materialised so the input is enumerated once and can be indexed while scanning ahead.
        var source = lines != null ? lines.ToList() : new List<string>();
        var output = new List<string>();

        int i = 0;
        while (i < source.Count)
        {
            if (IsResultLine(source[i]))
            {
                output.Add(PrettyKey(source[i]));
                i++;
                continue;
            }

            string key = ActionKey(source[i]);
            int runEnd = i;
            // A result line ends the run even when it shares the key, so outcomes never fold into
            // a count.
            while (runEnd < source.Count && !IsResultLine(source[runEnd]) && ActionKey(source[runEnd]) == key)
            {
                runEnd++;
            }

            int runCount = runEnd - i;
            if (runCount == 1)
            {
                output.Add(PrettyKey(source[i]));
            }
            else
            {
                // Only the key is printed, so whatever followed the colon is dropped:
                // "guard_element: A" then "guard_element: B" becomes "guard element (2 runs)".
                output.Add(string.Format("{0} ({1} runs)", PrettyKey(key), runCount));
            }

            i = runEnd;
        }

        return output;
    }

    /// <summary>
    /// Key used to decide whether two consecutive lines are the same action:
    /// the leading "Action:" prefix when present, otherwise the whole line.
    /// </summary>
    private static string ActionKey(string line)
    {
        if (string.IsNullOrEmpty(line))
        {
            return string.Empty;
        }

        int colon = line.IndexOf(':');
        // A colon at index 0 does not count, so such a line is keyed on its whole text.
        return colon > 0 ? line.Substring(0, colon) : line;
    }

    /// <summary>
    /// "guard_element:" -> "guard element:"; underscores before the first colon
    /// become spaces.
    /// </summary>
    private static string PrettyKey(string line)
    {
        if (string.IsNullOrEmpty(line))
        {
            return line!;
        }

        int colon = line.IndexOf(':');
        if (colon <= 0)
        {
            return line.Replace('_', ' ');
        }

        return line.Substring(0, colon).Replace('_', ' ') + line.Substring(colon);
    }

    private static bool IsResultLine(string line)
    {
        // Null lines are never results; they key as empty and so group with empty lines.
        return line != null && (line.IndexOf(" result ", StringComparison.OrdinalIgnoreCase) >= 0);
    }
}
