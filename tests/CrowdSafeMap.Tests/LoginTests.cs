/*
 * Tests the login form against a login route that returns a token only when the posted body holds
 * the password "secret".
 */
using System.Net;
using Bunit.TestDoubles;
using CrowdSafeMap.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace CrowdSafeMap.Tests;

public class LoginTests : AppTestContext
{
    private IRenderedComponent<Login> LogIn(string password)
    {
        // Any other password gets 401.
        Server.On("auth/login", r => r.Content!.ReadAsStringAsync().Result.Contains("\"password\":\"secret\"")
            ? FakeServer.Json(new { token = "token-1" })
            : new HttpResponseMessage(HttpStatusCode.Unauthorized));
        var cut = Render<Login>();
        var inputs = cut.FindAll("input");
        inputs[0].Change("user@example.com");
        inputs[1].Change(password);
        cut.Find("button").Click();
        return cut;
    }

    [Fact]
    public void GoodCredentialsStoreTheTokenAndGoHome()
    {
        LogIn("secret");

        // A good sign-in stores the token under authToken and goes to the site root.
        Assert.Equal(new object[] { "authToken", "token-1" }, JSInterop.VerifyInvoke("localStorage.setItem").Arguments);
        Assert.Equal("http://localhost/", NavigatedTo);
    }

    [Fact]
    public void WrongPasswordShowsTheError()
    {
        var cut = LogIn("wrong");

        cut.WaitForAssertion(() => Assert.Contains("Invalid username or password.", cut.Markup));
        JSInterop.VerifyNotInvoke("localStorage.setItem");
        // After a failed sign-in, no navigation happens at all.
        Assert.Empty(Services.GetRequiredService<BunitNavigationManager>().History);
    }
}
