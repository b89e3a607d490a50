/*
 * Checks that the home page shows the signed-in user's email and nickname. Logging out must remove
 * the stored token, clear the shared client's bearer header, drop the cached user info and go to
 * the login page.
 */
using CrowdSafeMap.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace CrowdSafeMap.Tests;

public class IndexTests : AppTestContext
{
    [Fact]
    public void ShowsTheUserInfoAndLogoutForgetsIt()
    {
        SignIn("user@example.com");
        var cut = Render<Pages.Index>();
        cut.WaitForAssertion(() => Assert.Contains("Email: user@example.com", cut.Markup));
        Assert.Contains("Nickname: Tester", cut.Markup);

        cut.Find("button").Click();

        cut.WaitForAssertion(() => Assert.Equal("http://localhost/login", NavigatedTo));
        Assert.Equal(new object[] { "authToken" }, JSInterop.VerifyInvoke("localStorage.removeItem").Arguments);
        Assert.Null(Services.GetRequiredService<HttpClient>().DefaultRequestHeaders.Authorization);
        var auth = Services.GetRequiredService<Services.AuthenticationService>();
        Services.GetRequiredService<DataSingletonService>().GetUserInfoAsync(auth).Wait();
        // Two user/info requests: one for the page and one after logout. This shows the cached
        // info was dropped.
        Assert.Equal(2, Server.Urls.Count(u => u.EndsWith("user/info")));
    }
}
