/*
 * Keeps the registration form state and a profile preview image for the page. An uploaded image is
 * shrunk to a PNG in the browser and stored as a data URL for display. A valid submit only
 * navigates to the login route.
 */
using MudBlazor;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace CrowdSafeMap.Pages
{
    public partial class Register : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; }

        private async Task HandleValidSubmit()
        {

            Navigation.NavigateTo("/login", forceLoad: false);
        }
        private RegisterModel registerModel = new RegisterModel();
        /// <summary>
        /// Shown as the preview until an upload replaces it.
        /// </summary>
        private string profileImage = "images/default_profile.png";
        private IList<IBrowserFile> files = new List<IBrowserFile>();

        // 파일 업로드 핸들러
        private async Task UploadFiles(IBrowserFile file)
        {
            // The browser re-encodes the image as PNG, fitted within 256 by 256 pixels.
            var resizedFile = await file.RequestImageFileAsync("image/png", 256, 256);
            var buffer = new byte[resizedFile.Size];
            // Opening the stream throws if the resized file exceeds 512000 bytes.
            using var stream = resizedFile.OpenReadStream(maxAllowedSize: 512000);
            await stream.ReadExactlyAsync(buffer);
            // Overwrites the default path, so the preview shows the upload inline.
            profileImage = "data:image/png;base64," + Convert.ToBase64String(buffer);
        }

        public class RegisterModel
        {
            public string Email { get; set; }
            public string Password { get; set; }
            public string Nickname { get; set; }
            public string Region { get; set; }
            public string PhoneNumber { get; set; }
            public string ProfileImage { get; set; }
        }
    }
}
