using System.Drawing;

namespace Valdelio.Grasshopper.Components.ComponentUI;

/// <summary>
/// One entry in the chat thread. Mutable only via <see cref="Expanded"/>;
/// everything else is fixed at construction.
/// </summary>
public sealed class ChatEntry
{
    public ChatEntry(ChatRole role, string text, Image image = null, string detail = null)
    {
        Role = role;
        // Text is never null, so it can be measured and drawn without a null check.
        Text = text ?? string.Empty;
        Image = image;
        Detail = detail;
    }

    public ChatRole Role { get; }
    public string Text { get; }
    public Image Image { get; }
    public string Detail { get; }
    public bool Expanded { get; set; }
    /// <summary>
    /// An entry can fold only when it has a non-empty Detail.
    /// </summary>
    public bool Collapsible => !string.IsNullOrEmpty(Detail);
}
