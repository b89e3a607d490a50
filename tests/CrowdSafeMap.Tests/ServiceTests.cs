/*
 * Tests DataSingletonService's caching through AuthenticationService, and the Base64 helpers in
 * Utilities.
 */
using System.Net;
using CrowdSafeMap.Services;
using Microsoft.Extensions.DependencyInjection;

namespace CrowdSafeMap.Tests;

public class ServiceTests : AppTestContext
{
    [Fact]
    public async Task UserInfoIsFetchedOnceAndKept()
    {
        SignIn("user@example.com");
        var data = Services.GetRequiredService<DataSingletonService>();
        var auth = Services.GetRequiredService<AuthenticationService>();

        var first = await data.GetUserInfoAsync(auth);
        var second = await data.GetUserInfoAsync(auth);

        // The second call returns the same object and sends no request. The single request carries
        // the stored token as a bearer header.
        Assert.Same(first, second);
        Assert.Equal(("user@example.com", "Tester"), (first.Email, first.Nickname));
        Assert.Equal("Bearer token-1", Server.Requests.Single().Request.Headers.Authorization!.ToString());
    }

    [Fact]
    public async Task AFailedFetchIsNotKept()
    {
        Server.On("user/info", _ => new HttpResponseMessage(HttpStatusCode.Unauthorized));
        var data = Services.GetRequiredService<DataSingletonService>();
        var auth = Services.GetRequiredService<AuthenticationService>();
        // The 401 yields null, and that null is not cached.
        Assert.Null(await data.GetUserInfoAsync(auth));

        SignIn("user@example.com");

        // SignIn puts a working route in front, so the next call fetches again and succeeds.
        Assert.Equal("user@example.com", (await data.GetUserInfoAsync(auth)).Email);
    }

    [Fact]
    public void Base64RoundTripsUtf8AndRejectsBadInput()
    {
        // The text includes non-ASCII characters, so a round trip only works if the bytes are
        // encoded as UTF-8.
        var encoded = Utilities.EncodeBase64("안전 지도 user@example.com");

        Assert.Equal("안전 지도 user@example.com", Utilities.DecodeBase64(encoded));
        // Input that isn't Base64 throws FormatException instead of returning a value.
        Assert.Throws<FormatException>(() => Utilities.DecodeBase64("not base64!"));
    }
}
