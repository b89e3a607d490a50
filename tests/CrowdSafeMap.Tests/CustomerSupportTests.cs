/*
 * Tests the support chat page against a chat URL that answers with newline-delimited JSON. The
 * page is expected to join the response pieces, pass over a line that is not JSON, and show sent
 * and received text in their own elements. It should also empty the input after Enter and report a
 * failing server in a snackbar.
 */
using System.Net;
using CrowdSafeMap.Pages;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace CrowdSafeMap.Tests;

public class CustomerSupportTests : AppTestContext
{
    private IRenderedComponent<CustomerSupport> Send(HttpStatusCode status)
    {
        // Three lines: two response pieces with a line that is not JSON between them.
        Server.On(ChatApiUrl, _ => new HttpResponseMessage(status)
        {
            Content = new StringContent("{\"response\":\"Hello\",\"done\":false}\nnot json\n{\"response\":\" there\",\"done\":true}\n")
        });
        var cut = Render<CustomerSupport>();
        cut.Find("input").Input("Where is my video?");
        cut.Find("button").Click();
        return cut;
    }

    [Fact]
    public void SendShowsTheJoinedStreamedAnswer()
    {
        var cut = Send(HttpStatusCode.OK);

        // "Hello" plus " there" gives "Hello there". The leading space of the second piece is
        // kept.
        cut.WaitForAssertion(() => Assert.Equal("Hello there", cut.Find(".bot-message").TextContent));
        Assert.Equal("Where is my video?", cut.Find(".user-message").TextContent);
        Assert.Contains("\"prompt\":\"Where is my video?\"", Server.Requests.Single().Body);
    }

    [Fact]
    public void EnterSendsTheMessage()
    {
        // LateContent makes the body arrive only after the send call has returned, so the page
        // must still render an answer that comes in later.
        Server.On(ChatApiUrl, _ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new LateContent("{\"response\":\"Hi\",\"done\":true}") });
        var cut = Render<CustomerSupport>();

        cut.Find("input").Input("Hello");
        cut.Find("input").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" });

        cut.WaitForAssertion(() => Assert.Equal("Hi", cut.Find(".bot-message").TextContent));
        // After sending, the input's bound value is emptied.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindComponent<MudTextField<string>>().Instance.Value));
    }

    /// <summary>An answer that, like a real one, arrives after the call that asked for it has returned.</summary>
    private class LateContent(string text) : HttpContent
    {
        protected override async Task SerializeToStreamAsync(Stream stream, System.Net.TransportContext? context)
        {
            // Yielding before writing puts the body's arrival after the caller has resumed.
            await Task.Yield();
            await stream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(text));
        }

        protected override bool TryComputeLength(out long length)
        {
            // Reports no length, as a streamed answer has none.
            length = -1;
            return false;
        }
    }

    [Fact]
    public void FailingServerShowsTheErrorInTheSnackbar()
    {
        var cut = Send(HttpStatusCode.InternalServerError);

        var snackbar = Services.GetRequiredService<ISnackbar>();
        cut.WaitForAssertion(() => Assert.StartsWith("Error sending message:", snackbar.ShownSnackbars.Single().Message));
        // No bot message is added when the request fails.
        Assert.Empty(cut.FindAll(".bot-message"));
    }
}
