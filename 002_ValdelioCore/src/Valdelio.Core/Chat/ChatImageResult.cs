using System;

namespace Valdelio.Core.Chat;

/// <summary>
/// Encodes image tool output into the chat log.
///
/// Anthropic's tool_result accepts either a string (text) or a list of content
/// blocks that may contain an "image" block with a base64 source. To thread
/// images through the existing ChatMessage.Result : string without redesigning
/// the message shape, image-returning tools emit a string that starts with the
/// SentinelPrefix and carries media type + base64 + a one-line caption.
///
/// The Anthropic provider is then responsible for turning a sentineled result
/// into an image content block instead of plain text.
/// </summary>
public static class ChatImageResult
{
    private const string SentinelPrefix = "::VALDELIO_IMAGE::";

    public static string Encode(string mediaType, string base64, string caption)
    {
        // Fields are separated by '|'. Base64 never contains '|', and the caption may, because
        // decoding splits into at most three parts. A media type containing '|' would break
        // decoding.
        return SentinelPrefix + (mediaType ?? "image/png") + "|" + (base64 ?? string.Empty) + "|" + (caption ?? string.Empty);
    }

    public static bool TryDecode(string? result, out string mediaType, out string? base64, out string? caption)
    {
        // The out values are meaningful only when this returns true; mediaType is null otherwise.
        mediaType = null!;
        base64 = null;
        caption = null;
        if (string.IsNullOrEmpty(result) || !result.StartsWith(SentinelPrefix, StringComparison.Ordinal))
        {
            return false;
        }

        string payload = result.Substring(SentinelPrefix.Length);
        // With a limit of three parts, a caption such as "a|b" survives intact as the third part.
        string[] parts = payload.Split(new[] { '|' }, 3);
        if (parts.Length < 2)
        {
            return false;
        }

        mediaType = parts[0];
        base64 = parts[1];
        caption = parts.Length > 2 ? parts[2] : string.Empty;
        return true;
    }
}
