/*
 * Checks the JavaScript calls the map pages make. GpxMap shows a video's first frame, loads the
 * map, and plots the GPX track it fetched from the file host. RoadViewPlayer shows one bundled
 * image.
 */
using System.Net;
using CrowdSafeMap.Pages;

namespace CrowdSafeMap.Tests;

public class MapViewerTests : AppTestContext
{
    [Fact]
    public void GpxMapShowsTheFirstFrameThenPlotsTheTrackOfTheVideo()
    {
        const string gpx = "<gpx><trk><trkseg><trkpt lat=\"37.5\" lon=\"127.0\"/></trkseg></trk></gpx>";
        SignIn("user@example.com");
        // Every expected URL in this test is built from this folder.
        var folder = "https://file-api.vallavex.example/dXNlckBleGFtcGxlLmNvbQ==/VID_20231024_171219_00";
        Server.On(folder + "_ext.gpx", _ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(gpx) });

        var cut = Render<GpxMap>(ps => ps.Add(p => p.file, "VID_20231024_171219_00_002.insv"));

        var calls = JSInterop.Invocations.Where(i => i.Identifier.StartsWith("gpxMap") || i.Identifier == "initializeThreeJs");
        // The three calls must come in this order: the viewer, then the map, then the plot.
        cut.WaitForAssertion(() => Assert.Equal(new[] { "initializeThreeJs", "gpxMap.loadMap", "gpxMap.plotGpxData" }, calls.Select(i => i.Identifier)));
        var frames = folder + "_output_images/VID_20231024_171219_00_002_image_";
        // Frame numbers have eight digits, and the first frame shown is 00000001.
        Assert.Equal(new object[] { "threejsCanvas", frames + "00000001.jpg" }, calls.ElementAt(0).Arguments);
        Assert.Equal(new object[] { "map" }, calls.ElementAt(1).Arguments);
        // The plot receives the GPX text exactly as fetched, plus a frame URL template with {0}
        // where the frame number goes.
        Assert.Equal(new object[] { gpx, frames + "{0}.jpg" }, calls.ElementAt(2).Arguments);
    }

    [Fact]
    public void RoadViewShowsTheBundledImage()
    {
        Render<RoadViewPlayer>();

        var call = JSInterop.VerifyInvoke("initializeThreeJs");
        // The road view uses a local image numbered 00000000 rather than a file-host URL.
        Assert.Equal(new object[] { "threejsCanvas", "/roadview_img/VID_20231024_171219_00_002_image_00000000.jpg" }, call.Arguments);
    }
}
