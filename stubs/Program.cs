// Starts the stand-ins for the servers the app calls, which can't be had here: the API
// (ApiStub.cs), camera-model (CameraModelStub.cs) and file hosts on one loopback HTTPS port, and the
// chat model server (ChatStub.cs) on its own HTTP port. Every answer allows any origin, header and method.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.FileProviders;
using Stubs;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, builder.Configuration.GetValue<int>("HttpsPort"), listen => listen.UseHttps(SelfSignedCertificate()));
    kestrel.ListenLocalhost(builder.Configuration.GetValue<int>("ChatPort"));
});
builder.Services.AddCors(cors => cors.AddDefaultPolicy(policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));

var app = builder.Build();
app.UseCors();

// The file host https://file-api.vallavex.example: serves the files of the file folder by path, 404 when absent.
var fileFolder = Directory.CreateDirectory(app.Configuration["FileFolder"]!).FullName;
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(fileFolder), ServeUnknownFileTypes = true });

var seed = Seed.Load(app.Configuration["SeedFile"]!);
app.MapApi(seed.Users, app.Configuration["UploadFolder"]!);
app.MapCameraModels(seed.Models);
app.MapChat();
app.Run();

// Made at each start, so no key is kept anywhere; browsers are told to accept it.
static X509Certificate2 SelfSignedCertificate()
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    foreach (var host in new[] { "localhost", "api.crowdsafe.example", "csmap-api.example", "file-api.vallavex.example" })
        names.AddDnsName(host);
    request.CertificateExtensions.Add(names.Build());
    using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
}
