using CrowdSafeMap.Pages;
using MudBlazor;

namespace CrowdSafeMap.Tests;

public class DriveUploadTests : AppTestContext
{
    private const string Models = "https://csmap-api.example/api/v1/cam/models";

    public DriveUploadTests()
    {
        Server.On(Models, _ => FakeServer.Json(new[] { new { idx = 1, name = "X3", company = "Insta360", img = "" } }));
        Render<MudPopoverProvider>();
    }

    private static void Click(IRenderedComponent<DriveUpload> cut, string text) =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text).Click();

    [Fact]
    public void SearchSendsTheNameAndAnEmptyNameReloadsAllModels()
    {
        var cut = Render<DriveUpload>();
        var search = cut.FindComponents<MudTextField<string>>().Single();

        search.Find("input").Change("X 3");
        Click(cut, "Search");
        search.Find("input").Change("");
        Click(cut, "Search");

        Assert.Equal(new[] { Models, Models + "/search?name=X%203", Models }, Server.Urls);
    }
}
