// Stand-in data: the users and camera models that the stub servers start with, read from the seed file.
using System.Text.Json;

namespace Stubs;

public record User(string email, string password, string nickname);

public class CameraModel
{
    public int idx { get; set; }
    public string? name { get; set; }
    public string? company { get; set; }
    public string? img { get; set; }
}

public record Seed(List<User> Users, List<CameraModel> Models)
{
    public static Seed Load(string path) =>
        JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
}
