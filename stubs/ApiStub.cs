// Stands in for the API server https://api.crowdsafe.example: sign-in against the seed file's users,
// user info, the work list and the chunked drive upload, all kept in memory and the upload folder.
// The conversion itself (360 stitching, frame extraction, GPS track) is a renderer and is not
// rebuilt: process-videos marks the new work item converted, and its outputs are whatever files lie
// in the file folder.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Stubs;

public static class ApiStub
{
    public record LoginRequest(string? email, string? password);
    public record VideoRequest(string? inputVideo1, string? inputVideo2, string? user_email);
    public record WorkItem(string video_name, string upload_user, int convert_result);
    private record Upload(string Path, int Received, int Total);

    public static void MapApi(this WebApplication app, List<User> users, string uploadFolder)
    {
        var tokens = new ConcurrentDictionary<string, User>();
        var uploads = new ConcurrentDictionary<(string? User, string? File), Upload>();
        var works = new List<WorkItem>();

        app.MapPost("/api/v1/auth/login", (LoginRequest login) =>
        {
            var user = users.FirstOrDefault(u => u.email == login.email && u.password == login.password);
            if (user == null) return Results.Unauthorized();
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            tokens[token] = user;
            return Results.Ok(new { token });
        });

        app.MapGet("/api/v1/user/info", (HttpRequest request) =>
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && tokens.TryGetValue(header["Bearer ".Length..], out var user)
                ? Results.Ok(new { user.email, user.nickname })
                : Results.Unauthorized();
        });

        app.MapGet("/api/v1/work/list", (string? upload_user, string? video_name, bool convert_result) =>
        {
            lock (works) return works.Where(w => (upload_user == null || w.upload_user == upload_user)
                && (video_name == null || w.video_name.Contains(video_name))
                && (!convert_result || w.convert_result == 1)).ToList();
        });

        // Chunk 0 starts the file, each later chunk must be the next one and is appended.
        app.MapPost("/api/v1/drive/upload-chunk", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            int chunkIndex = int.Parse(form["chunkIndex"]!), totalChunks = int.Parse(form["totalChunks"]!);
            var key = (User: form["uploadUser"].ToString(), File: Path.GetFileName(form["fileName"].ToString()));
            var expected = chunkIndex == 0 ? 0 : uploads.TryGetValue(key, out var started) ? started.Received : -1;
            if (chunkIndex != expected || chunkIndex >= totalChunks) return Results.BadRequest($"Chunk {chunkIndex} is out of order.");

            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(uploadFolder, Path.GetFileName(key.User))).FullName, key.File);
            await using (var target = new FileStream(path, chunkIndex == 0 ? FileMode.Create : FileMode.Append))
                await form.Files["file"]!.CopyToAsync(target);
            uploads[key] = new Upload(path, chunkIndex + 1, totalChunks);
            return Results.Ok();
        });

        app.MapPost("/api/v1/drive/cancel-upload", (string fileName) =>
        {
            foreach (var (key, upload) in uploads.Where(u => u.Key.File == fileName))
            {
                File.Delete(upload.Path);
                uploads.TryRemove(key, out _);
            }
            return Results.Ok();
        });

        app.MapPost("/api/v1/drive/process-videos", (VideoRequest request) =>
        {
            bool Whole(string? name) => uploads.TryGetValue((request.user_email, name), out var upload) && upload.Received == upload.Total;
            if (!Whole(request.inputVideo1) || !Whole(request.inputVideo2)) return Results.BadRequest("Both videos must be uploaded whole first.");
            lock (works) works.Add(new WorkItem(request.inputVideo1!, request.user_email!, 1));
            return Results.Ok();
        });
    }
}
