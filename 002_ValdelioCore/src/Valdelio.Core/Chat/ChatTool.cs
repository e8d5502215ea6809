using System;
using System.Collections.Generic;

namespace Valdelio.Core.Chat;

/// <summary>
/// Generic tool definition the chat agent advertises to the LLM. Provider
/// orchestrators translate this into their own JSON schema and pass tool
/// calls back via the Execute delegate.
/// </summary>
public sealed class ChatTool
{
    /// <summary>
    /// Arguments are stored as given, without null checks.
    /// </summary>
    public ChatTool(string name, string description, Dictionary<string, object> inputSchema,
                    Func<Dictionary<string, object>, string> execute)
    {
        Name = name;
        Description = description;
        InputSchema = inputSchema;
        Execute = execute;
    }

    public string Name { get; }

    public string Description { get; }

    /// <summary>JSON-schema-shaped dictionary that the orchestrator serialises to the LLM.</summary>
    public Dictionary<string, object> InputSchema { get; }

    /// <summary>
    /// Returns the tool_result text. Image-returning tools return a ChatImageResult.Encode string
    /// instead of plain text.
    /// </summary>
    public Func<Dictionary<string, object>, string> Execute { get; }
}
