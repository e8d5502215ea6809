/*
 * Keeps a conversation as a list of role/content dictionaries and drives the tool loop. Send
 * appends a user turn, then repeatedly posts the whole history with the tool definitions. It
 * appends each assistant reply and runs its tool_use blocks through RunTool, then sends their
 * results back as the next user turn. Post sets the authentication headers, turns error responses
 * into exceptions and adds the usage figures to counters. The history can be saved and restored as
 * JSON through MiniJson, and Reset clears the history, the log and the counters together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using Valdelio.Core.StructuralModels;

namespace Valdelio.Core.Chat;

/// <summary>
/// The LLM orchestrator behind the agent panel: keeps one conversation with Claude
/// over the Messages API, runs the tool-use loop against the <see cref="ChatTool"/>s it
/// is given, and keeps a log of the actions and the token and cache counts.
/// </summary>
public sealed class ClaudeChatSession
{
    /// <summary>Environment variable naming the API's base address; unset, the public API.</summary>
    public const string BaseUrlVariable = "VALDELIO_ANTHROPIC_BASE_URL";

    /// <summary>
    /// Used when the environment variable is unset or whitespace; Post appends /v1/messages to
    /// whichever base is chosen.
    /// </summary>
    private const string DefaultBaseUrl = "https://api.anthropic.com";
    /// <summary>
    /// Sent as the anthropic-version header on every request.
    /// </summary>
    private const string ApiVersion = "2023-06-01";
    /// <summary>
    /// Sent as the anthropic-beta header, only when OAuth is used.
    /// </summary>
    private const string OAuthBeta = "oauth-2025-04-20";
    /// <summary>
    /// Tool results longer than this are cut in Log; the model still receives the full output.
    /// </summary>
    private const int LoggedResultLength = 200;

    /// <summary>
    /// The whole list is sent with every request, so it grows with each turn until Reset or
    /// ImportHistory.
    /// </summary>
    private readonly List<object> messages = new List<object>();
    /// <summary>
    /// These add up across Send calls and are cleared only by Reset.
    /// </summary>
    private long inputTokens, outputTokens, cacheWriteTokens, cacheReadTokens;
    private int requests;

    /// <summary>One line per action: "tool_name: input", "tool_name result …", "thinking: …".</summary>
    public List<string> Log { get; } = new List<string>();

    /// <summary>
    /// Sends one user turn (prompt and attachments) and runs the tool loop until the model
    /// ends its turn or <see cref="ChatOptions.MaxIterations"/> requests were made; returns the
    /// reply's text.
    /// </summary>
    public string Send(string prompt, List<ChatAttachment>? parts, List<ChatTool> tools, ChatOptions options)
    {
        // Attachments come first and the prompt text last, all in one user message.
        var content = new List<object>();
        // Kinds other than image and document are sent as text prefixed by the attachment's name
        // and a newline.
        foreach (ChatAttachment part in parts ?? new List<ChatAttachment>())
        {
            // Images and PDF documents travel as base64 sources, text files inline.
            content.Add(part.Kind == "image" || part.Kind == "document"
                ? Base64Block(part.Kind, part.MediaType, part.Base64)
                : Block("text", "text", part.Name + "\n" + part.Text));
        }
        content.Add(Block("text", "text", prompt ?? string.Empty));
        // The user turn is stored before any request, so it stays in the history even if Post
        // throws.
        messages.Add(Message("user", content));

        // ToDictionary throws on duplicate tool names, before any request is sent.
        var byName = (tools ?? new List<ChatTool>()).ToDictionary(t => t.Name);
        // A new client per Send, disposed when Send returns; the timeout covers each request.
        using var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(options.TimeoutMilliseconds) };
        var reply = new StringBuilder();
        // Math.Max guarantees at least one request even when MaxIterations is zero or negative.
        for (int iteration = 0; iteration < Math.Max(1, options.MaxIterations); iteration++)
        {
            // The request is rebuilt every iteration so it carries the assistant turns and tool
            // results added since.
            Dictionary<string, object> response = Post(http, Request(options, byName.Values), options);
            // A missing or non-list content becomes an empty list, and an assistant message is
            // still stored.
            var blocks = response.TryGetValue("content", out object c) && c is List<object> list ? list : new List<object>();
            messages.Add(Message("assistant", blocks));

            var results = new List<object>();
            // Blocks are handled in order. Text from every iteration is joined into one reply,
            // thinking is only logged, and each tool call runs at once.
            foreach (Dictionary<string, object> block in blocks.OfType<Dictionary<string, object>>())
            {
                string type = block.TryGetValue("type", out object t) ? t as string : null;
                if (type == "text")
                {
                    reply.Append(block["text"] as string);
                }
                else if (type == "thinking")
                {
                    Log.Add("thinking: " + block["thinking"]);
                }
                else if (type == "tool_use")
                {
                    results.Add(RunTool(block, byName));
                }
            }

            string stop = response.TryGetValue("stop_reason", out object s) ? s as string : null;
            // The loop ends when the model stops for any other reason, or when no tool result was
            // produced, so an empty user turn is never sent.
            if (stop != "tool_use" || results.Count == 0)
            {
                return reply.ToString();
            }
            // The tool results go back as a user turn, which the next iteration posts.
            messages.Add(Message("user", results));
        }
        // When the limit is reached, the text so far is returned and the history ends with the
        // unanswered tool results.
        return reply.ToString();
    }

    /// <summary>Input and output tokens of the conversation so far.</summary>
    public string TokenSummary() => string.Format(CultureInfo.InvariantCulture,
        "Tokens: {0} in, {1} out over {2} requests", inputTokens, outputTokens, requests);

    /// <summary>Prompt-cache writes and reads of the conversation so far.</summary>
    public string CacheSummary() => string.Format(CultureInfo.InvariantCulture,
        "Prompt cache: {0} tokens written, {1} tokens read", cacheWriteTokens, cacheReadTokens);

    /// <summary>The conversation as JSON, for saving with the document.</summary>
    public string ExportHistory() => MiniJson.Serialize(messages);

    /// <summary>Replaces the conversation with one saved by <see cref="ExportHistory"/>.</summary>
    public void ImportHistory(string json)
    {
        // The history is cleared first, so blank input, or JSON that is not a list, leaves an
        // empty conversation. Log and counters are kept.
        messages.Clear();
        if (!string.IsNullOrWhiteSpace(json) && MiniJson.Parse(json) is List<object> saved)
        {
            messages.AddRange(saved);
        }
    }

    /// <summary>Starts a new conversation.</summary>
    public void Reset()
    {
        messages.Clear();
        Log.Clear();
        inputTokens = outputTokens = cacheWriteTokens = cacheReadTokens = 0;
        requests = 0;
    }

    private Dictionary<string, object> RunTool(Dictionary<string, object> call, Dictionary<string, ChatTool> tools)
    {
        // A non-string name becomes empty. A name with no matching tool produces an "Unknown tool"
        // output that is not flagged as an error.
        string name = call["name"] as string ?? string.Empty;
        // A missing or non-object input becomes an empty dictionary, which is passed to the tool.
        var input = call.TryGetValue("input", out object i) && i is Dictionary<string, object> d ? d : new Dictionary<string, object>();
        Log.Add(name + ": " + MiniJson.Serialize(input));
        string output;
        bool failed = false;
        // A throwing tool does not stop the loop: its exception message becomes the result,
        // flagged with is_error.
        try
        {
            output = tools.TryGetValue(name, out ChatTool tool) ? tool.Execute(input) : "Unknown tool: " + name;
        }
        catch (Exception ex)
        {
            output = ex.Message;
            failed = true;
        }
        // For example, a 300-character output is logged as its first 200 characters plus "…".
        Log.Add(name + " result " + (output.Length > LoggedResultLength ? output.Substring(0, LoggedResultLength) + "…" : output));
        // An image result (ChatImageResult) travels as an image block with its caption as text.
        object content = ChatImageResult.TryDecode(output, out string mediaType, out string? base64, out string? caption)
            ? new List<object> { Base64Block("image", mediaType, base64), Block("text", "text", caption) }
            : output;
        // tool_use_id ties the result to the id of the call that produced it.
        var result = new Dictionary<string, object> { ["type"] = "tool_result", ["tool_use_id"] = call["id"], ["content"] = content };
        if (failed) result["is_error"] = true;
        return result;
    }

    private Dictionary<string, object> Request(ChatOptions options, IEnumerable<ChatTool> tools)
    {
        // messages is the live history list; Post serializes it straight away.
        var request = new Dictionary<string, object>
        {
            ["model"] = options.Model,
            ["max_tokens"] = (double)options.MaxTokens,
            ["messages"] = messages,
            ["output_config"] = new Dictionary<string, object> { ["effort"] = options.Effort },
        };
        // The system prompt is sent as one text block marked with ephemeral cache_control. Its
        // cache writes and reads show up in CacheSummary.
        if (!string.IsNullOrWhiteSpace(options.SystemPrompt))
        {
            var system = Block("text", "text", options.SystemPrompt);
            system["cache_control"] = new Dictionary<string, object> { ["type"] = "ephemeral" };
            request["system"] = new List<object> { system };
        }
        var list = tools.Select(t => (object)new Dictionary<string, object>
        {
            ["name"] = t.Name,
            ["description"] = t.Description,
            ["input_schema"] = t.InputSchema,
        }).ToList();
        // The tools key is left out entirely when no tools are given.
        if (list.Count > 0) request["tools"] = list;
        return request;
    }

    private Dictionary<string, object> Post(HttpClient http, Dictionary<string, object> body, ChatOptions options)
    {
        // The environment variable is read on every request, so a change takes effect on the next
        // call.
        string baseUrl = Environment.GetEnvironmentVariable(BaseUrlVariable);
        var request = new HttpRequestMessage(HttpMethod.Post, (string.IsNullOrWhiteSpace(baseUrl) ? DefaultBaseUrl : baseUrl.TrimEnd('/')) + "/v1/messages")
        {
            Content = new StringContent(MiniJson.Serialize(body), Encoding.UTF8, "application/json"),
        };
        request.Headers.Add("anthropic-version", ApiVersion);
        // OAuth sends the key as a bearer token plus the beta header; otherwise it goes in
        // x-api-key.
        if (options.UseOAuth)
        {
            request.Headers.Add("Authorization", "Bearer " + options.ApiKey);
            request.Headers.Add("anthropic-beta", OAuthBeta);
        }
        else
        {
            request.Headers.Add("x-api-key", options.ApiKey);
        }

        using HttpResponseMessage response = http.SendAsync(request).GetAwaiter().GetResult();
        // Both awaits block the calling thread until the whole body is read.
        string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        // A body whose parse result is not an object becomes an empty dictionary.
        var json = MiniJson.Parse(text) as Dictionary<string, object> ?? new Dictionary<string, object>();
        // An error status throws with the API's error message, or the raw body when there is none,
        // followed by the status code, for example "… (429)". The exception leaves Send.
        if (!response.IsSuccessStatusCode)
        {
            string message = json.TryGetValue("error", out object e) && e is Dictionary<string, object> error && error.TryGetValue("message", out object m) ? m as string : text;
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} ({1})", message, (int)response.StatusCode));
        }

        // Only successful responses are counted.
        requests++;
        if (json.TryGetValue("usage", out object u) && u is Dictionary<string, object> usage)
        {
            inputTokens += Count(usage, "input_tokens");
            outputTokens += Count(usage, "output_tokens");
            cacheWriteTokens += Count(usage, "cache_creation_input_tokens");
            cacheReadTokens += Count(usage, "cache_read_input_tokens");
        }
        return json;
    }

    /// <summary>
    /// Parsed JSON numbers are expected as double; a missing or non-double value counts as 0.
    /// </summary>
    private static long Count(Dictionary<string, object> usage, string key) =>
        usage.TryGetValue(key, out object v) && v is double d ? (long)d : 0;

    private static Dictionary<string, object> Block(string type, string key, object value) =>
        new Dictionary<string, object> { ["type"] = type, [key] = value };

    private static Dictionary<string, object> Base64Block(string type, string mediaType, string? data) =>
        Block(type, "source", new Dictionary<string, object> { ["type"] = "base64", ["media_type"] = mediaType, ["data"] = data! });

    private static Dictionary<string, object> Message(string role, List<object> content) =>
        new Dictionary<string, object> { ["role"] = role, ["content"] = content };
}
