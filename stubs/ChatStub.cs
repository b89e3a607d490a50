// Stands in for the chat model server (Ollama's generate API). A plain stand-in, not a language
// model: its reply is built from the prompt and streamed a word a line as newline-delimited JSON,
// the last line with done true.
using System.Text.Json;

namespace Stubs;

public static class ChatStub
{
    public record GenerateRequest(string? model, string? prompt);

    public static void MapChat(this WebApplication app)
    {
        app.MapPost("/api/generate", async (GenerateRequest request, HttpResponse response) =>
        {
            response.ContentType = "application/x-ndjson";
            var words = $"Thank you for your message \"{request.prompt}\". Our support team will look into it and answer you soon.".Split(' ');
            for (int i = 0; i <= words.Length; i++)
            {
                var line = new { request.model, created_at = DateTime.UtcNow.ToString("o"), response = i == words.Length ? "" : (i == 0 ? "" : " ") + words[i], done = i == words.Length };
                await response.WriteAsync(JsonSerializer.Serialize(line) + "\n");
                await response.Body.FlushAsync();
            }
        });
    }
}
