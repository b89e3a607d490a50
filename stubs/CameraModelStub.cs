// Stands in for the camera-model server https://csmap-api.example: lists, searches, adds and
// deletes the camera models, kept in memory from the seed file on.
namespace Stubs;

public static class CameraModelStub
{
    public static void MapCameraModels(this WebApplication app, List<CameraModel> models)
    {
        app.MapGet("/api/v1/cam/models", () => { lock (models) return models.ToList(); });

        app.MapGet("/api/v1/cam/models/search", (string name) =>
        {
            lock (models) return models.Where(m => m.name?.Contains(name, StringComparison.OrdinalIgnoreCase) == true).ToList();
        });

        app.MapPost("/api/v1/cam/models", (CameraModel model) =>
        {
            lock (models)
            {
                model.idx = models.Select(m => m.idx).DefaultIfEmpty(0).Max() + 1;
                models.Add(model);
            }
            return Results.Ok(model);
        });

        app.MapDelete("/api/v1/cam/models/{id:int}", (int id) =>
        {
            lock (models) return models.RemoveAll(m => m.idx == id) > 0 ? Results.Ok() : Results.NotFound();
        });
    }
}
