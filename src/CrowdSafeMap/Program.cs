/*
 * Starts the browser app: mounts App at the #app element and head content after the head tag,
 * registers the services the pages inject, then runs the host.
 */
using CrowdSafeMap;
using CrowdSafeMap.Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// One shared HttpClient: the pages and AuthenticationService set its bearer header for each other.
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddHttpClient();
builder.Services.AddMudServices();
// Kept for the app's lifetime, so user info fetched once is shared by every page until it is
// cleared.
builder.Services.AddSingleton<DataSingletonService>();
builder.Services.AddScoped<AuthenticationService>();
builder.Services.AddScoped<UploadService>();

await builder.Build().RunAsync();
