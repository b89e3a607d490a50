/*
 * Tests the work list page for a user whose email holds a plus sign. The stub list has one
 * converted video and one waiting video. The constructor types a name into the search box, so each
 * test starts with that filter set.
 */
using System.Net;
using CrowdSafeMap.Pages;
using MudBlazor;

namespace CrowdSafeMap.Tests;

public class WorkListTests : AppTestContext
{
    /// <summary>
    /// The plus sign and at sign of the email are percent-escaped in the query.
    /// </summary>
    private const string List = "https://api.crowdsafe.example/api/v1/work/list?upload_user=user%2B1%40example.com";
    private readonly IRenderedComponent<MudDialogProvider> _dialogs;
    private readonly IRenderedComponent<WorkList> _cut;

    public WorkListTests()
    {
        SignIn("user+1@example.com");
        Server.On("work/list", _ => FakeServer.Json(new[]
        {
            new { video_name = "done.insv", upload_user = "user+1@example.com", convert_result = 1 },
            new { video_name = "waiting.insv", upload_user = "user+1@example.com", convert_result = 0 }
        }));
        Render<MudPopoverProvider>();
        _dialogs = Render<MudDialogProvider>();
        _cut = Render<WorkList>();
        _cut.FindComponent<MudTextField<string>>().Find("input").Change("drive 1");
    }

    [Fact]
    public void SearchSendsTheFiltersAndViewOpensOnlyConvertedVideos()
    {
        Click(_cut, "Search");

        // Search adds the escaped name and convert_result=true. The stub ignores filters, so both
        // rows still come back.
        Assert.Equal(List + "&video_name=drive%201&convert_result=true", Server.Urls.Last());
        var views = _cut.WaitForElements("tbody tr button");
        Assert.False(views[0].HasAttribute("disabled"));
        // View is disabled for the row with convert_result 0, and that row shows No.
        Assert.True(views[1].HasAttribute("disabled"));
        Assert.Contains("No", _cut.FindAll("tbody tr")[1].TextContent);
        views[0].Click();
        // View navigates to gpxmap followed by the video name.
        Assert.Equal("http://localhost/gpxmap/done.insv", NavigatedTo);
    }

    [Fact]
    public void RefreshClearsTheNameAndShowsAllVideos()
    {
        Click(_cut, "Refresh");

        // Refresh drops video_name from the query and sends convert_result=false.
        Assert.Equal(List + "&convert_result=false", Server.Urls.Last());
        Assert.Equal("", _cut.FindComponent<MudTextField<string>>().Find("input").GetAttribute("value") ?? "");
    }

    [Fact]
    public void FailingServerShowsTheErrorAndKeepsTheRows()
    {
        Click(_cut, "Search");
        // The route is replaced only after the first search has filled the table.
        Server.On("work/list", _ => new HttpResponseMessage(HttpStatusCode.InternalServerError));

        Click(_cut, "Search");

        _dialogs.WaitForAssertion(() => Assert.Contains("Failed to fetch video data", _dialogs.Markup));
        // The error leaves the two rows from the earlier search in place.
        Assert.Equal(2, _cut.FindAll("tbody tr").Count);
    }
}
