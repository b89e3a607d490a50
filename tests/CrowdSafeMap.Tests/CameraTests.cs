/*
 * Checks the camera-model pages against a FakeServer. GET on the models URL lists two models, any
 * other method there gets an empty 200, and every search returns no results. The tests then read
 * back the rendered rows and images, and the order and bodies of the requests the pages sent.
 */
using System.Net;
using CrowdSafeMap.Pages;
using MudBlazor;

namespace CrowdSafeMap.Tests;

public class CameraTests : AppTestContext
{
    private const string Models = "https://csmap-api.example/api/v1/cam/models";

    public CameraTests()
    {
        // This route is registered before the search route. FakeServer.On inserts at the front, so
        // /search is tried first. Since the models URL is a prefix of the search URL, reversing
        // the order would send searches to this route.
        Server.On(Models, request => request.Method == HttpMethod.Get
            ? FakeServer.Json(new[]
            {
                new { idx = 1, name = "X3", company = "Insta360", img = "" },
                new { idx = 7, name = "MAX", company = "GoPro", img = "https://img.example/max.png" }
            })
            : new HttpResponseMessage(HttpStatusCode.OK));
        Server.On(Models + "/search", _ => FakeServer.Json(Array.Empty<object>()));
    }

    [Fact]
    public void CameraListShowsTheModelsAndSearchesByEscapedName()
    {
        var cut = Render<CameraList>();

        // The model with an empty img gets the placeholder image, and the second model keeps its
        // own URL.
        Assert.Equal(new[] { "/images/no-image.png", "https://img.example/max.png" }, cut.FindAll("tbody img").Select(i => i.GetAttribute("src")));
        cut.FindComponent<MudTextField<string>>().Find("input").Change("A B&C");
        Click(cut, "Search");

        // The space and ampersand are escaped, so "A B&C" reaches the server as one query value.
        Assert.Equal(Models + "/search?name=A%20B%26C", Server.Urls.Last());
        cut.WaitForAssertion(() => Assert.Contains("No models found. Try searching again.", cut.Markup));
    }

    [Fact]
    public void CameraManagementAddsAndDeletesThenReloads()
    {
        var cut = Render<CameraManagement>();
        var fields = cut.FindComponents<MudTextField<string>>();
        fields[1].Find("input").Change("X4");
        fields[2].Find("input").Change("Insta360");
        fields[3].Find("input").Change("https://img.example/x4.png");

        Click(cut, "Add Model");
        Click(cut, "Delete");

        var requests = Server.Requests.Select(r => $"{r.Request.Method} {r.Request.RequestUri!.AbsoluteUri}");
        // Each change is followed by a reload of the whole list. Delete clicks the last matching
        // button, which belongs to the row with idx 7.
        Assert.Equal(new[] { $"GET {Models}", $"POST {Models}", $"GET {Models}", $"DELETE {Models}/7", $"GET {Models}" }, requests);
        // The new model is posted with idx 0, its default, alongside the three typed fields.
        Assert.Equal("{\"idx\":0,\"name\":\"X4\",\"company\":\"Insta360\",\"img\":\"https://img.example/x4.png\"}", Server.Requests[1].Body);
    }

    [Fact]
    public void CameraManagementLoadAllReloadsAfterASearch()
    {
        var cut = Render<CameraManagement>();
        cut.FindComponents<MudTextField<string>>()[0].Find("input").Change("nothing");
        Click(cut, "Search");
        // The search stub answers an empty array, so the table has no rows.
        Assert.Empty(cut.FindAll("tbody tr"));

        Click(cut, "Load All");

        Assert.Equal(Models, Server.Urls.Last());
        // Load All fetches the full list again, bringing back both rows.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));
    }
}
