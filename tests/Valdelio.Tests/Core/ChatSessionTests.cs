using System.Net;
using System.Net.Sockets;
using AnthropicApi;
using Valdelio.Core.Chat;
using Valdelio.Core.StructuralModels;
using Xunit;

namespace Valdelio.Tests.Core;

// The stand-in Messages API server on a free loopback port, with the session's base address pointed at it;
// shared by the test classes of its collection, which run one after another.
public sealed class MessagesApiStandIn : IDisposable
{
    private readonly MessagesServer server;

    public MessagesApiStandIn()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new MessagesServer(port);
        Environment.SetEnvironmentVariable(ClaudeChatSession.BaseUrlVariable, server.BaseAddress);
    }

    public void Dispose() => server.Dispose();
}

[CollectionDefinition("Messages API stand-in")]
public sealed class MessagesApiCollection : ICollectionFixture<MessagesApiStandIn> { }

// ClaudeChatSession against the stand-in Messages API server on this machine.
[Collection("Messages API stand-in")]
public class ChatSessionTests
{
    [Fact]
    public void PromptRunsTheModelToolAndRepliesFromItsResult()
    {
        StructuralModel model = ModelTests.Cantilever(10);
        var tools = ModelChatTools.Create(() => model, m => model = m);
        var options = new ChatOptions { ApiKey = "sk-ant-test", SystemPrompt = "You are a structural engineer." };
        var session = new ClaudeChatSession();

        string reply = session.Send("How big is the model?", null, tools, options);

        Assert.Contains(model.Describe(), reply);
        Assert.StartsWith("get_model_overview:", session.Log[0]);
        Assert.StartsWith("get_model_overview result ", session.Log[1]);
        Assert.Matches(@"Tokens: [1-9]\d* in, [1-9]\d* out over 2 requests", session.TokenSummary());
        Assert.Matches(@"[1-9]\d* tokens written, [1-9]\d* tokens read", session.CacheSummary());

        string history = session.ExportHistory();
        var restored = new ClaudeChatSession();
        restored.ImportHistory(history);
        Assert.Equal(history, restored.ExportHistory());
        session.Reset();
        Assert.Equal("[]", session.ExportHistory());
        Assert.Empty(session.Log);
    }

    [Fact]
    public void RenderedModelReachesTheServerAsAnImageBlock()
    {
        StructuralModel model = ModelTests.Cantilever(10);
        var render = ModelChatTools.Create(() => model, m => model = m).Where(t => t.Name == "render_model").ToList();

        string reply = new ClaudeChatSession().Send("Show me the model", null, render, new ChatOptions { ApiKey = "sk-ant-test" });

        Assert.Contains("\"type\": \"image\"", reply);
        Assert.Contains("\"media_type\": \"image/png\"", reply);
        Assert.Contains("\"text\": \"cantilever (iso view): 2 nodes", reply);
    }

    [Fact]
    public void RefusedKeyRaisesTheServiceMessage()
    {
        var session = new ClaudeChatSession();
        var error = Assert.Throws<InvalidOperationException>(() =>
            session.Send("hi", null, new List<ChatTool>(), new ChatOptions { ApiKey = "wrong" }));
        Assert.Contains("(401)", error.Message);
    }
}
