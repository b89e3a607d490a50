/*
 * After the page first renders, asks JavaScript to set up a Three.js view of one fixed image.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace CrowdSafeMap.Pages
{
    public partial class RoadViewPlayer : ComponentBase
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The canvas exists only after rendering, and later rerenders must not set it up
            // again.
            if (firstRender)
            {
                await JSRuntime.InvokeVoidAsync("initializeThreeJs", "threejsCanvas", "/roadview_img/VID_20231024_171219_00_002_image_00000000.jpg");
            }
        }
    }
}
