using System.Collections.Generic;
using System.Text;

namespace Valdelio.Core.Chat;

/// <summary>
/// A contiguous run of chat text sharing one style.
/// </summary>
public sealed class MarkupRun
{
    public MarkupRun(string text, bool bold, bool italic)
    {
        Text = text;
        Bold = bold;
        Italic = italic;
    }

    public string Text { get; }

    public bool Bold { get; }

    public bool Italic { get; }
}

/// <summary>
/// Minimal markdown emphasis parser for the agent's chat lines. Deliberately
/// NOT CommonMark: the model's messages use **double asterisks** for bold
/// phrases (lint codes like **orphan_node**).
///
/// Rules:
///   - *text* -> italic;  **text**  -> bold;  ***text*** -> bold + italic.
///   - An emphasis span must open with a non-space character and close with a
///     non-space character (follows CommonMark flanking rules in spirit).
///   - Unmatched delimiters render literally. A delimiter that opens a span
///     the rest of the text never closes stays literal.
///
/// Pure presentation logic: no UI or document types.
/// </summary>
public static class ChatMarkup
{
    /// <summary>
    /// Splits one message into styled runs.
    /// </summary>
    public static List<MarkupRun> Parse(string? text)
    {
        var runs = new List<MarkupRun>();
        if (string.IsNullOrEmpty(text))
        {
            return runs;
        }

        var buffer = new StringBuilder();
        bool bold = false;
        bool italic = false;

        int i = 0;
        while (i < text!.Length)
        {
            char c = text[i];
            if (c != '*')
            {
                buffer.Append(c);
                i++;
                continue;
            }

            // Count the run of consecutive asterisks (capped at 3).
            int count = 0;
            // Every asterisk in the run is counted, but only the first three can act as one
            // delimiter. The rest are read again on a later pass or kept literally.
            while (i + count < text.Length && text[i + count] == '*')
            {
                count++;
            }

            int delimiterLength = count >= 3 ? 3 : count;
            // A triple closes only when both bold and italic are open. A single or double closes
            // its own style even if the other style is also open.
            bool canClose = (delimiterLength >= 3 && bold && italic)
                || (delimiterLength == 2 && bold)
                || (delimiterLength == 1 && italic);

            // Prefer closing an active span (content already accumulated).
            if (canClose && i > 0 && !char.IsWhiteSpace(text[i - 1]))
            {
                FlushRun(buffer, runs, bold, italic);
                if (delimiterLength >= 3)
                {
                    bold = false;
                    italic = false;
                }
                else if (delimiterLength == 2)
                {
                    bold = false;
                }
                else
                {
                    italic = false;
                }

                // Only the delimiter width is consumed. For "****" closing bold and italic, the
                // fourth asterisk is read again as its own run.
                i += delimiterLength;
                continue;
            }

            // Otherwise, open a span if a closing delimiter exists ahead.
            if (!canClose && CanOpen(text, i + delimiterLength, delimiterLength))
            {
                FlushRun(buffer, runs, bold, italic);
                if (delimiterLength >= 3)
                {
                    bold = true;
                    italic = true;
                }
                else if (delimiterLength == 2)
                {
                    bold = true;
                }
                else
                {
                    italic = true;
                }

                i += delimiterLength;
                continue;
            }

            // Neither opens nor closes a span: keep the asterisks literally.
            for (int k = 0; k < count; k++)
            {
                buffer.Append('*');
            }

            i += count;
        }

        // Styles still open at the end apply to the tail; they are not turned back into asterisks.
        FlushRun(buffer, runs, bold, italic);
        return runs;
    }

    /// <summary>
    /// Markdown-free rendering of a message.
    /// </summary>
    public static string PlainText(string? text)
    {
        var result = new StringBuilder();
        foreach (MarkupRun run in Parse(text))
        {
            result.Append(run.Text);
        }

        return result.ToString();
    }

    /// <summary>
    /// Can an emphasis span of width <paramref name="delimiter"/> open at
    /// <paramref name="start"/>? Requires a non-space, non-asterisk first
    /// character and a matching closing delimiter later in the text.
    /// </summary>
    private static bool CanOpen(string text, int start, int delimiter)
    {
        if (start >= text.Length)
        {
            return false;
        }

        char next = text[start];
        // With four or more asterisks the character at start is still '*', so such runs never open
        // a span.
        if (char.IsWhiteSpace(next) || next == '*')
        {
            return false;
        }

        return HasClosing(text, start, delimiter);
    }

    /// <summary>
    /// Is there a closing delimiter run of <paramref name="delimiter"/> or
    /// more asterisks after <paramref name="start"/>, preceded by a
    /// non-space character?
    /// </summary>
    private static bool HasClosing(string text, int start, int delimiter)
    {
        for (int i = start; i < text.Length; i++)
        {
            if (text[i] != '*')
            {
                continue;
            }

            int count = 0;
            while (i + count < text.Length && text[i + count] == '*')
            {
                count++;
            }

            // i > start requires at least one content character. A longer run such as ** also
            // counts as a closer for a single asterisk here.
            if (count >= delimiter && i > start && !char.IsWhiteSpace(text[i - 1]))
            {
                return true;
            }

            // Skips the rest of this run; the loop increment then moves past its last asterisk.
            i += count - 1;
        }

        return false;
    }

    /// <summary>
    /// Emits the accumulated buffer as one run with the current style and
    /// resets the buffer (no-op when empty).
    /// </summary>
    private static void FlushRun(StringBuilder buffer, List<MarkupRun> runs, bool bold, bool italic)
    {
        if (buffer.Length == 0)
        {
            return;
        }

        runs.Add(new MarkupRun(buffer.ToString(), bold, italic));
        buffer.Clear();
    }
}
