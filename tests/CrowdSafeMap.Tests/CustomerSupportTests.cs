using System.Net;
using CrowdSafeMap.Pages;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace CrowdSafeMap.Tests;

public class CustomerSupportTests : AppTestContext
{
    private IRenderedComponent<CustomerSupport> Send(HttpStatusCode status)
    {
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

        cut.WaitForAssertion(() => Assert.Equal("Hello there", cut.Find(".bot-message").TextContent));
        Assert.Equal("Where is my video?", cut.Find(".user-message").TextContent);
        Assert.Contains("\"prompt\":\"Where is my video?\"", Server.Requests.Single().Body);
    }

    [Fact]
    public void EnterSendsTheMessage()
    {
        Server.On(ChatApiUrl, _ => FakeServer.Json(new { response = "Hi", done = true }));
        var cut = Render<CustomerSupport>();

        cut.Find("input").Input("Hello");
        cut.Find("input").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" });

        cut.WaitForAssertion(() => Assert.Equal("Hi", cut.Find(".bot-message").TextContent));
    }

    [Fact]
    public void FailingServerShowsTheErrorInTheSnackbar()
    {
        var cut = Send(HttpStatusCode.InternalServerError);

        var snackbar = Services.GetRequiredService<ISnackbar>();
        cut.WaitForAssertion(() => Assert.StartsWith("Error sending message:", snackbar.ShownSnackbars.Single().Message));
        Assert.Empty(cut.FindAll(".bot-message"));
    }
}
