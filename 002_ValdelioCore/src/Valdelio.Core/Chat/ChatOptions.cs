namespace Valdelio.Core.Chat;

/// <summary>
/// Per-call configuration the agent panel hands to the LLM orchestrator.
/// Plain class with no host dependencies.
/// </summary>
public sealed class ChatOptions
{
    /// <summary>
    /// Holds the OAuth access token instead when UseOAuth is true.
    /// </summary>
    public string ApiKey { get; set; } = string.Empty;

    /// <summary>
    /// When true, the orchestrator authenticates with an OAuth access token
    /// (ApiKey) instead of an API key.
    /// </summary>
    public bool UseOAuth { get; set; }

    public string Model { get; set; } = "claude-sonnet-4-7";

    public string SystemPrompt { get; set; } = string.Empty;

    public string Effort { get; set; } = "high";

    /// <summary>Per-call output ceiling.</summary>
    public int MaxTokens { get; set; } = 32000;

    public int MaxIterations { get; set; } = 12;

    /// <summary>
    /// 300000 ms is five minutes.
    /// </summary>
    public int TimeoutMilliseconds { get; set; } = 300000;
}
