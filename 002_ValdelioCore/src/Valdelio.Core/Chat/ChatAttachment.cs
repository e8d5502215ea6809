namespace Valdelio.Core.Chat;

/// <summary>
/// A file the user attached to a chat turn. Image attachments carry their
/// base64-encoded bytes; text-type files carry their content inline.
/// </summary>
public sealed class ChatAttachment
{
    public string Name { get; set; } = string.Empty;

    /// <summary>"image" or "text".</summary>
    public string Kind { get; set; } = "text";

    /// <summary>
    /// Empty by default, not a media type, so an image attachment needs it set along with Base64.
    /// </summary>
    public string MediaType { get; set; } = string.Empty;

    /// <summary>Base64 payload. Populated for image attachments.</summary>
    public string Base64 { get; set; } = string.Empty;

    /// <summary>Inlined content for text attachments.</summary>
    public string Text { get; set; } = string.Empty;
}
