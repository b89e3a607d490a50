/*
 * Renders a camera model catalogue page with a search box and button above a panel that shows a
 * spinner, an empty-list message or a table of models with preview image, name, maker and a
 * disabled rental button. On initialization LoadAllModels fetches the full list, using a bearer
 * token from AuthenticationService. The Search button runs SearchModels, which replaces the same
 * models field with filtered results. The render tree reads only models for the list, and whether
 * it is null, empty or non-empty decides which of the three views appears.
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
using System.Linq;

namespace CrowdSafeMap.Pages
{
    /// <summary>
    /// Maps this component to the /camera-list path; the component takes no parameters.
    /// </summary>
    [Route("/camera-list")]
    public class CameraList : ComponentBase
    {
        /// <summary>
        /// Supplies the token for each request; every fetch asks for it again rather than keeping
        /// it in a field.
        /// </summary>
        [Inject] private AuthenticationService AuthenticationService { get; set; }
        /// <summary>
        /// Injected client whose DefaultRequestHeaders.Authorization is overwritten before each
        /// call, so the header also applies to any later request sent through this same instance.
        /// </summary>
        [Inject] private HttpClient Http { get; set; }

        /// <summary>
        /// Null until the first fetch completes, which shows as a spinner; an empty list shows the
        /// no-models text instead. Each fetch replaces the whole list rather than merging into it.
        /// </summary>
        private List<CameraModel> models;
        /// <summary>
        /// Bound to the search text field through Value/ValueChanged; null or empty makes
        /// SearchModels do nothing.
        /// </summary>
        private string searchName;

        /// <summary>
        /// Row shape for the JSON array from the models endpoints; the lowercase property names
        /// line up with the JSON keys because GetFromJsonAsync uses web serializer defaults, which
        /// match names case-insensitively.
        /// </summary>
        public class CameraModel
        {
            public int idx { get; set; }
            public string name { get; set; }
            public string company { get; set; }
            public string img { get; set; }
        }

        /// <summary>
        /// The integer passed to each call is a sequence number that Blazor's diff uses to pair old
        /// and new frames. Each must stay a fixed literal, unique and increasing in source order,
        /// so new content needs new numbers, never computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Camera Models</h3>\r\n\r\n\r\n");
            builder.OpenComponent<MudPaper>(1);
            builder.AddAttribute(2, "Style", "padding: 10px;");
            // ChildContent lambdas run at render time, so each render reads the current searchName
            // and models.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(searchBuilder =>
            {
                searchBuilder.OpenComponent<MudTextField<string>>(4);
                searchBuilder.AddAttribute(5, "Label", "Search by Name");
                searchBuilder.AddAttribute(6, "Variant", Variant.Outlined);
                searchBuilder.AddAttribute(7, "Adornment", Adornment.Start);
                searchBuilder.AddAttribute(8, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
                searchBuilder.AddAttribute(9, "Value", searchName);
                // Two-way binding: the callback stores the typed value, and because the receiver
                // is this component Blazor re-renders it afterward so the field shows the stored
                // value.
                searchBuilder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { searchName = value; }));
                searchBuilder.CloseComponent();
                searchBuilder.AddMarkupContent(11, "\r\n    ");
                searchBuilder.OpenComponent<MudButton>(12);
                // Clicking runs SearchModels; the component re-renders once its task completes,
                // which is when a replaced models list appears.
                searchBuilder.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchModels));
                searchBuilder.AddAttribute(14, "Color", Color.Primary);
                searchBuilder.AddAttribute(15, "Variant", Variant.Filled);
                searchBuilder.AddAttribute(16, "Style", "margin-left:0px; margin-top:10px;");
                searchBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddContent(18, "Search");
                }));
                searchBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\r\n\r\n\r\n\r\n");
            builder.OpenComponent<MudPaper>(20);
            builder.AddAttribute(21, "Style", "padding: 10px; margin-top: 10px;");
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(listBuilder =>
            {
                // Three states keyed on models: non-empty shows the table, an empty list shows a
                // message, and null (before the first fetch finishes, or if the server answered
                // with JSON null) shows a spinner.
                if (models != null && models.Any())
                {
                    listBuilder.OpenComponent<MudTable<CameraModel>>(23);
                    // MudTable enumerates this list; the same instance is passed on every render
                    // until a fetch assigns a new one.
                    listBuilder.AddAttribute(24, "Items", models);
                    listBuilder.AddAttribute(25, "HeaderContent", (RenderFragment)(headerBuilder =>
                    {
                        headerBuilder.OpenComponent<MudTh>(26);
                        headerBuilder.AddAttribute(27, "style", "width: 120px;");
                        headerBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            cellBuilder.AddMarkupContent(29, "미리보기");
                        }));
                        headerBuilder.CloseComponent();
                        headerBuilder.AddMarkupContent(30, " \r\n                ");
                        headerBuilder.OpenComponent<MudTh>(31);
                        headerBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            cellBuilder.AddMarkupContent(33, "장비명");
                        }));
                        headerBuilder.CloseComponent();
                        headerBuilder.AddMarkupContent(34, "\r\n                ");
                        headerBuilder.OpenComponent<MudTh>(35);
                        headerBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            cellBuilder.AddMarkupContent(37, "제조사");
                        }));
                        headerBuilder.CloseComponent();
                        headerBuilder.AddMarkupContent(38, "\r\n                ");
                        headerBuilder.OpenComponent<MudTh>(39);
                        headerBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            cellBuilder.AddMarkupContent(41, "대여신청");
                        }));
                        headerBuilder.CloseComponent();
                    }));
                    // RowTemplate is invoked once per item, with context being that row's
                    // CameraModel.
                    listBuilder.AddAttribute(42, "RowTemplate", (RenderFragment<CameraModel>)(context => rowBuilder =>
                    {
                        rowBuilder.OpenComponent<MudTd>(43);
                        rowBuilder.AddAttribute(44, "style", "width: 120px; text-align: center;");
                        rowBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            // A null or empty img falls back to a static placeholder image, so
                            // every row keeps a 100px preview cell.
                            if (!string.IsNullOrEmpty(context.img))
                            {
                                cellBuilder.OpenElement(46, "img");
                                cellBuilder.AddAttribute(47, "src", context.img);
                                cellBuilder.AddAttribute(48, "alt", "Image");
                                cellBuilder.AddAttribute(49, "style", "width: 100px; height: 100px; border-radius: 8px; border: 2px solid #e0e0e0;");
                                cellBuilder.CloseElement();
                            }
                            else
                            {
                                cellBuilder.AddMarkupContent(50, "<img src=\"/images/no-image.png\" alt=\"No Image Available\" style=\"width: 100px; height: 100px; border-radius: 8px; border: 2px solid #e0e0e0;\">");
                            }
                        }));
                        rowBuilder.CloseComponent();
                        rowBuilder.AddMarkupContent(51, "\r\n                ");
                        rowBuilder.OpenComponent<MudTd>(52);
                        rowBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            cellBuilder.OpenComponent<MudText>(54);
                            cellBuilder.AddAttribute(55, "Typo", Typo.subtitle1);
                            cellBuilder.AddAttribute(56, "ChildContent", (RenderFragment)(textBuilder =>
                            {
                                textBuilder.AddContent(57, context.name);
                            }));
                            cellBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                        rowBuilder.AddMarkupContent(58, "\r\n                    ");
                        rowBuilder.OpenComponent<MudTd>(59);
                        rowBuilder.AddAttribute(60, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            cellBuilder.OpenComponent<MudText>(61);
                            cellBuilder.AddAttribute(62, "Typo", Typo.subtitle1);
                            cellBuilder.AddAttribute(63, "ChildContent", (RenderFragment)(textBuilder =>
                            {
                                textBuilder.AddContent(64, context.company);
                            }));
                            cellBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                        rowBuilder.AddMarkupContent(65, "\r\n                    ");
                        rowBuilder.OpenComponent<MudTd>(66);
                        rowBuilder.AddAttribute(67, "ChildContent", (RenderFragment)(cellBuilder =>
                        {
                            cellBuilder.OpenComponent<MudButton>(68);
                            cellBuilder.AddAttribute(69, "Color", Color.Primary);
                            cellBuilder.AddAttribute(70, "Variant", Variant.Filled);
                            cellBuilder.AddAttribute(71, "Size", Size.Large);
                            // The rental button is always rendered disabled and has no click
                            // handler, so it is display only.
                            cellBuilder.AddAttribute(72, "Disabled", true);
                            cellBuilder.AddAttribute(73, "ChildContent", (RenderFragment)(buttonBuilder =>
                            {
                                buttonBuilder.AddMarkupContent(74, "\r\n                            대여마감\r\n                        ");
                            }));
                            cellBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    listBuilder.CloseComponent();
                }
                else if (models != null && !models.Any())
                {
                    listBuilder.OpenComponent<MudText>(75);
                    listBuilder.AddAttribute(76, "Color", Color.Secondary);
                    listBuilder.AddAttribute(77, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(78, "No models found. Try searching again.");
                    }));
                    listBuilder.CloseComponent();
                }
                else
                {
                    listBuilder.OpenComponent<MudProgressCircular>(79);
                    listBuilder.AddAttribute(80, "Indeterminate", true);
                    listBuilder.AddAttribute(81, "Color", Color.Primary);
                    listBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// ComponentBase renders once as soon as this await yields, showing the spinner, then
        /// renders again when LoadAllModels finishes. An exception from the fetch is not caught
        /// here.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadAllModels();
        }

        /// <summary>
        /// Gets a fresh token, sets it as the client's Bearer authorization, then replaces models
        /// with the full list. GetFromJsonAsync throws HttpRequestException on a non-success
        /// status, leaving models unchanged.
        /// </summary>
        private async Task LoadAllModels()
        {
            string token = await AuthenticationService.GetToken();
            // The header must be set before the GET below, since the request takes its
            // authorization from the client's default headers.
            Http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            models = await Http.GetFromJsonAsync<List<CameraModel>>("https://csmap-api.example/api/v1/cam/models");
        }

        /// <summary>
        /// Replaces models with server-side search results for searchName. A null or empty search
        /// leaves the current list as is, so clearing the box does not reload all models.
        /// </summary>
        private async Task SearchModels()
        {
            if (!string.IsNullOrEmpty(searchName))
            {
                string token = await AuthenticationService.GetToken();
                Http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // EscapeDataString makes the name a valid query value, for example "Dome A&B"
                // becomes "Dome%20A%26B", so spaces and ampersands cannot split the query string.
                models = await Http.GetFromJsonAsync<List<CameraModel>>($"https://csmap-api.example/api/v1/cam/models/search?name={Uri.EscapeDataString(searchName)}");
            }
        }
    }
}
