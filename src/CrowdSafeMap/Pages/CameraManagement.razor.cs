/*
 * Renders a camera model admin page with a search field, Search and Load All buttons, a
 * three-field form for adding a model, and a table of models with a Delete button per row. Every
 * action follows the same path: it gets a token from AuthenticationService, sets it as the Bearer
 * header on the injected HttpClient, calls the models API, and writes the result into the models
 * field that the table renders. AddModel and DeleteModel reload the whole list only when the
 * server returns a success status. Until models is non-null a Loading paragraph is shown instead
 * of the table.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CrowdSafeMap.Services;
using System.Collections.Generic;
using System.Net.Http.Json;

namespace CrowdSafeMap.Pages
{
    /// <summary>
    /// Maps this component to /cam-management; the blank line before the class does not detach the
    /// attribute.
    /// </summary>
    [Route("/cam-management")]

    public class CameraManagement : ComponentBase
    {
        [Inject] private AuthenticationService AuthenticationService { get; set; }
        [Inject] private HttpClient Http { get; set; }

        /// <summary>
        /// Null only until the first load finishes, or when the server answers with JSON null; an
        /// empty list still renders the table, with headers and no rows.
        /// </summary>
        private List<CameraModel> models;
        private string searchName;
        /// <summary>
        /// New-model form state, each field bound two-way to its text box; AddModel reads all three
        /// as they stand when clicked and does not clear them afterward.
        /// </summary>
        private string newModelName;
        private string newModelCompany;
        private string newModelImg;

        /// <summary>
        /// A separate nested type from the list page's model with the same shape; idx is the key
        /// DeleteModel puts into the URL path.
        /// </summary>
        public class CameraModel
        {
            public int idx { get; set; }
            public string name { get; set; }
            public string company { get; set; }
            public string img { get; set; }
        }

        /// <summary>
        /// Sequence numbers are fixed literals that Blazor's diff uses to match frames between
        /// renders; keep them unique and in source order when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Camera Models</h3>\r\n\r\n\r\n");
            builder.OpenComponent<MudTextField<string>>(1);
            builder.AddAttribute(2, "Label", "Search by Name");
            builder.AddAttribute(3, "Value", searchName);
            // Storing the value in a callback whose receiver is this component triggers a
            // re-render, so the field reflects searchName.
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { searchName = value; }));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n");
            builder.OpenComponent<MudButton>(6);
            builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchModels));
            builder.AddAttribute(8, "Color", Color.Primary);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(10, "Search");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(11, "\r\n");
            builder.OpenComponent<MudButton>(12);
            // Load All calls LoadAllModels directly, which is the way back to the full list after
            // a search, since an empty search sends no request.
            builder.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAllModels));
            builder.AddAttribute(14, "Color", Color.Secondary);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(16, "Load All");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\r\n\r\n\r\n");
            builder.AddMarkupContent(18, "<h4>Add New Camera Model</h4>\r\n");
            builder.OpenComponent<MudTextField<string>>(19);
            builder.AddAttribute(20, "Label", "Name");
            // AddModel does not read this flag; it posts whatever the fields hold, null included.
            builder.AddAttribute(21, "Required", true);
            builder.AddAttribute(22, "Value", newModelName);
            builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { newModelName = value; }));
            builder.CloseComponent();
            builder.AddMarkupContent(24, "\r\n");
            builder.OpenComponent<MudTextField<string>>(25);
            builder.AddAttribute(26, "Label", "Company");
            builder.AddAttribute(27, "Required", true);
            builder.AddAttribute(28, "Value", newModelCompany);
            builder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { newModelCompany = value; }));
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\r\n");
            builder.OpenComponent<MudTextField<string>>(31);
            builder.AddAttribute(32, "Label", "Image URL");
            builder.AddAttribute(33, "Value", newModelImg);
            builder.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { newModelImg = value; }));
            builder.CloseComponent();
            builder.AddMarkupContent(35, "\r\n");
            builder.OpenComponent<MudButton>(36);
            builder.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddModel));
            builder.AddAttribute(38, "Color", Color.Success);
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(40, "Add Model");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(41, "\r\n\r\n\r\n");
            builder.AddMarkupContent(42, "<h4>Models</h4>");
            // Only null hides the table.
            if (models != null)
            {
                builder.OpenComponent<MudTable<CameraModel>>(43);
                builder.AddAttribute(44, "Items", models);
                builder.AddAttribute(45, "HeaderContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<MudTh>(46);
                    headerBuilder.AddAttribute(47, "ChildContent", (RenderFragment)(cellBuilder =>
                    {
                        cellBuilder.AddContent(48, "Name");
                    }));
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(49, "\r\n            ");
                    headerBuilder.OpenComponent<MudTh>(50);
                    headerBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(cellBuilder =>
                    {
                        cellBuilder.AddContent(52, "Company");
                    }));
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(53, "\r\n            ");
                    headerBuilder.OpenComponent<MudTh>(54);
                    headerBuilder.AddAttribute(55, "ChildContent", (RenderFragment)(cellBuilder =>
                    {
                        cellBuilder.AddContent(56, "Image");
                    }));
                    headerBuilder.CloseComponent();
                    headerBuilder.AddMarkupContent(57, "\r\n            ");
                    headerBuilder.OpenComponent<MudTh>(58);
                    headerBuilder.AddAttribute(59, "ChildContent", (RenderFragment)(cellBuilder =>
                    {
                        cellBuilder.AddContent(60, "Action");
                    }));
                    headerBuilder.CloseComponent();
                }));
                builder.AddAttribute(61, "RowTemplate", (RenderFragment<CameraModel>)(context => rowBuilder =>
                {
                    rowBuilder.OpenComponent<MudTd>(62);
                    rowBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(cellBuilder =>
                    {
                        cellBuilder.AddContent(64, context.name);
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(65, "\r\n            ");
                    rowBuilder.OpenComponent<MudTd>(66);
                    rowBuilder.AddAttribute(67, "ChildContent", (RenderFragment)(cellBuilder =>
                    {
                        cellBuilder.AddContent(68, context.company);
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(69, "\r\n            ");
                    rowBuilder.OpenComponent<MudTd>(70);
                    rowBuilder.AddAttribute(71, "ChildContent", (RenderFragment)(cellBuilder =>
                    {
                        // Rows without an image leave this cell empty rather than showing a
                        // placeholder.
                        if (!string.IsNullOrEmpty(context.img))
                        {
                            cellBuilder.OpenElement(72, "img");
                            cellBuilder.AddAttribute(73, "src", context.img);
                            cellBuilder.AddAttribute(74, "alt", "Image");
                            cellBuilder.AddAttribute(75, "style", "width: 50px; height: auto;");
                            cellBuilder.CloseElement();
                        }
                    }));
                    rowBuilder.CloseComponent();
                    rowBuilder.AddMarkupContent(76, "\r\n            ");
                    rowBuilder.OpenComponent<MudTd>(77);
                    rowBuilder.AddAttribute(78, "ChildContent", (RenderFragment)(cellBuilder =>
                    {
                        cellBuilder.OpenComponent<MudButton>(79);
                        cellBuilder.AddAttribute(80, "Color", Color.Error);
                        // The lambda captures this row's context, so each Delete button targets
                        // its own model, e.g. the row with idx 7 sends a DELETE for models/7.
                        cellBuilder.AddAttribute(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteModel(context.idx)));
                        cellBuilder.AddAttribute(82, "ChildContent", (RenderFragment)(buttonBuilder =>
                        {
                            buttonBuilder.AddContent(83, "Delete");
                        }));
                        cellBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(84, "<p>Loading...</p>");
            }
        }

        /// <summary>
        /// The first render happens while this awaits and shows Loading...; a second render follows
        /// when the list arrives.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadAllModels();
        }

        /// <summary>
        /// Fetches the full list with a fresh Bearer token and replaces models; a non-success
        /// status makes GetFromJsonAsync throw, so models keeps its previous value.
        /// </summary>
        private async Task LoadAllModels()
        {
            string token = await AuthenticationService.GetToken();
            Http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            models = await Http.GetFromJsonAsync<List<CameraModel>>("https://csmap-api.example/api/v1/cam/models");
        }

        /// <summary>
        /// Sends the server search only for a non-empty searchName, escaping it as a query value;
        /// otherwise it returns without any request.
        /// </summary>
        private async Task SearchModels()
        {
            if (!string.IsNullOrEmpty(searchName))
            {
                string token = await AuthenticationService.GetToken();
                Http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                models = await Http.GetFromJsonAsync<List<CameraModel>>($"https://csmap-api.example/api/v1/cam/models/search?name={Uri.EscapeDataString(searchName)}");
            }
        }

        /// <summary>
        /// Posts the form values as JSON and, on a 2xx status, reloads the full list, which
        /// replaces any search results on screen. A failure status is ignored, with no message and
        /// no change to models.
        /// </summary>
        private async Task AddModel()
        {
            string token = await AuthenticationService.GetToken();
            Http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // idx stays at its default 0 in the posted body; the table shows the stored model only
            // after the reload fetches it.
            var newModel = new CameraModel
            {
                name = newModelName,
                company = newModelCompany,
                img = newModelImg
            };

            var response = await Http.PostAsJsonAsync("https://csmap-api.example/api/v1/cam/models", newModel);
            if (response.IsSuccessStatusCode)
            {
                await LoadAllModels();
            }
        }

        /// <summary>
        /// Deletes the model with the given idx and reloads on success, so each delete costs two
        /// requests; a failure status leaves the table unchanged.
        /// </summary>
        private async Task DeleteModel(int id)
        {
            string token = await AuthenticationService.GetToken();
            // Set before the call, as in the other methods, because DeleteAsync takes its
            // authorization from the client's default headers.
            Http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var response = await Http.DeleteAsync($"https://csmap-api.example/api/v1/cam/models/{id}");
            if (response.IsSuccessStatusCode)
            {
                await LoadAllModels();
            }
        }

    }
}
