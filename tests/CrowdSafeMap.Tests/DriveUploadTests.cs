/*
 * Tests the drive upload page and UploadService. A stubbed model list feeds the page's select, and
 * the constructor's drive/ routes answer 200 unless a test overrides them. The upload test traces
 * the chunks sent for a file of 10 MiB plus 5 bytes and one of 3 bytes, then the processing
 * request. Other tests check that a failing chunk or processing call throws, and that SetFiles
 * rejects one file or null.
 */
using System.Net;
using CrowdSafeMap.Pages;
using CrowdSafeMap.Services;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace CrowdSafeMap.Tests;

public class DriveUploadTests : AppTestContext
{
    private const string Models = "https://csmap-api.example/api/v1/cam/models";

    public DriveUploadTests()
    {
        Server.On(Models, _ => FakeServer.Json(new[] { new { idx = 1, name = "X3", company = "Insta360", img = "" } }));
        // Rendered so the MudSelect on the page has a popover provider.
        Render<MudPopoverProvider>();
    }

    [Fact]
    public void SearchSendsTheNameAndAnEmptyNameReloadsAllModels()
    {
        var cut = Render<DriveUpload>();
        var search = cut.FindComponents<MudTextField<string>>().Single();

        search.Find("input").Change("X 3");
        Click(cut, "Search");
        search.Find("input").Change("");
        Click(cut, "Search");

        // Three requests: the first load, the search with its space escaped as %20, then the full
        // list again, because an empty name reloads rather than searches.
        Assert.Equal(new[] { Models, Models + "/search?name=X%203", Models }, Server.Urls);
    }

    [Fact]
    public async Task UploadSendsEachFileInChunksThenProcessesBoth()
    {
        SignIn("user@example.com");
        Server.On("drive/", _ => new HttpResponseMessage(HttpStatusCode.OK));
        var cut = Render<DriveUpload>();
        // In the browser one thread runs everything; here the service's progress callback must reach the renderer's.
        Services.GetRequiredService<UploadService>().OnProgressChanged = () => cut.Render();
        // a.insv is 10 × 1024 × 1024 + 5 = 10485765 bytes. The expected fields below split it into
        // 10485760 and 5, giving two chunks, while the 3-byte b.insv fits in one.
        cut.FindComponent<InputFile>().UploadFiles(
            InputFileContent.CreateFromBinary(new byte[10 * 1024 * 1024 + 5], "a.insv"),
            InputFileContent.CreateFromBinary(new byte[3], "b.insv"));
        var select = cut.FindComponent<MudSelect<DriveUpload.CameraModel>>();
        // Picks the model with idx 4 through ValueChanged. That value is what the cameraModel
        // field of every chunk carries.
        await cut.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync(new DriveUpload.CameraModel { idx = 4 }));

        Click(cut, "Upload");

        var snackbar = Services.GetRequiredService<ISnackbar>();
        // Both snackbars must appear, in this order: the upload success, then the processing
        // success.
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Files uploaded successfully!", "Files process successfully!" },
            snackbar.ShownSnackbars.Select(s => s.Message)), TimeSpan.FromSeconds(10));
        var chunks = Server.Requests.Where(r => r.Request.RequestUri!.AbsoluteUri.EndsWith("upload-chunk")).Select(r => Fields(r.Request));
        // Files go one after the other with their chunks in order. Each chunk is tagged with its
        // index, the chunk count, the file name, the model and the signed-in user's email.
        Assert.Equal(new[]
        {
            "file=10485760 chunkIndex=0 totalChunks=2 fileName=a.insv cameraModel=4 uploadUser=user@example.com",
            "file=5 chunkIndex=1 totalChunks=2 fileName=a.insv cameraModel=4 uploadUser=user@example.com",
            "file=3 chunkIndex=0 totalChunks=1 fileName=b.insv cameraModel=4 uploadUser=user@example.com"
        }, chunks);
        // The processing request names the two files in the order they were picked, plus the
        // uploading user.
        Assert.Equal("{\"inputVideo1\":\"a.insv\",\"inputVideo2\":\"b.insv\",\"user_email\":\"user@example.com\"}", Server.Requests.Last().Body);
    }

    [Fact]
    public async Task FailedChunkEndsTheUpload()
    {
        Server.On("upload-chunk", _ => new HttpResponseMessage(HttpStatusCode.InternalServerError));
        var upload = Services.GetRequiredService<UploadService>();
        upload.SetFiles(new[] { new MemoryFile("a.insv", 20), new MemoryFile("b.insv", 20) });

        // The first chunk's 500 ends the whole upload with an HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => upload.UploadFilesAsync(1, "user@example.com"));

        // IsUploading is reset even though the call threw.
        Assert.False(upload.IsUploading);
        // Each 20-byte file is one chunk, and only the first was sent: there is no retry and the
        // second file is never tried.
        Assert.Single(Server.Requests);
    }

    [Fact]
    public async Task FailedProcessingIsAnError()
    {
        Server.On("process-videos", _ => new HttpResponseMessage(HttpStatusCode.InternalServerError));
        var upload = Services.GetRequiredService<UploadService>();

        // A non-success status from process-videos surfaces as HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => upload.ConvertVideoAsync("a.insv", "b.insv", "user@example.com"));
    }

    [Fact]
    public void SetFilesTakesExactlyTwoFiles()
    {
        var upload = Services.GetRequiredService<UploadService>();

        Assert.Throws<InvalidOperationException>(() => upload.SetFiles(new[] { new MemoryFile("a.insv", 1) }));
        Assert.Throws<InvalidOperationException>(() => upload.SetFiles(null!));
    }

    /// <summary>Each multipart field as name=value; the file as its length.</summary>
    private static string Fields(HttpRequestMessage request) => string.Join(" ", ((MultipartFormDataContent)request.Content!).Select(part =>
        part.Headers.ContentDisposition!.Name + "=" + (part is ByteArrayContent and not StringContent
            ? part.ReadAsByteArrayAsync().Result.Length.ToString()
            : part.ReadAsStringAsync().Result)));

    /// <summary>
    /// A browser file whose stream is size zero bytes, whatever maxAllowedSize is passed.
    /// </summary>
    private class MemoryFile(string name, int size) : IBrowserFile
    {
        public string Name => name;
        public DateTimeOffset LastModified => default;
        public long Size => size;
        public string ContentType => "application/octet-stream";
        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) => new MemoryStream(new byte[size]);
    }
}
