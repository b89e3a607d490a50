using System.Net;
using System.Net.Http.Json;
using CrowdSafeMap;
using CrowdSafeMap.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace CrowdSafeMap.Tests;

/// <summary>
/// Registers the app's services as Program.cs does, with FakeServer answering in place of the
/// servers and bUnit's JS interop in place of the browser.
/// </summary>
public class AppTestContext : BunitContext, IAsyncLifetime
{
    // MudBlazor's services can only be disposed asynchronously.
    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;
    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    public const string ChatApiUrl = "http://chat.test/api/generate";
    public FakeServer Server { get; } = new();

    public AppTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddScoped(sp => new HttpClient(Server));
        Services.AddHttpClient();
        Services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => Server));
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ChatApiUrl"] = ChatApiUrl }).Build());
        Services.AddMudServices();
        Services.AddSingleton<DataSingletonService>();
        Services.AddScoped<AuthenticationService>();
        Services.AddScoped<UploadService>();
    }

    /// <summary>Signs a user in: a stored token and a user-info answer.</summary>
    public void SignIn(string email = "user@example.com")
    {
        JSInterop.Setup<string>("localStorage.getItem", "authToken").SetResult("token-1");
        Server.On("user/info", _ => FakeServer.Json(new { email, nickname = "Tester" }));
    }

    /// <summary>Clicks the last button with that text.</summary>
    public static void Click<T>(IRenderedComponent<T> cut, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.FindAll("button").Last(b => b.TextContent.Trim() == text).Click();

    public string NavigatedTo => Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri;
}

/// <summary>Answers each request by the first route whose text the URL contains, and records it.</summary>
public class FakeServer : HttpMessageHandler
{
    private readonly List<(string Path, Func<HttpRequestMessage, HttpResponseMessage> Answer)> _routes = new();
    public List<(HttpRequestMessage Request, string Body)> Requests { get; } = new();

    public void On(string path, Func<HttpRequestMessage, HttpResponseMessage> answer) => _routes.Insert(0, (path, answer));

    public static HttpResponseMessage Json(object value) => new(HttpStatusCode.OK) { Content = JsonContent.Create(value) };

    public IEnumerable<string> Urls => Requests.Select(r => r.Request.RequestUri!.AbsoluteUri);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        lock (Requests) Requests.Add((request, body));
        var route = _routes.FirstOrDefault(r => request.RequestUri!.ToString().Contains(r.Path));
        return route.Answer?.Invoke(request) ?? new HttpResponseMessage(HttpStatusCode.NotFound);
    }
}
