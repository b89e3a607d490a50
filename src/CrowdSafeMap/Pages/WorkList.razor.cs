/*
 * Page at /worklist that lets the signed-in user search uploaded videos by name and conversion
 * state, then lists the results in a table. The render tree is built by hand, and small helpers
 * emit grid items, buttons and cells at sequence numbers the caller gives. Search and Refresh both
 * run SearchVideos. It builds a query from the current user's email and the two filter fields,
 * fetches a JSON list and replaces _videos, which the next render shows. Rows whose convert_result
 * is 1 get an active View button that navigates to the GPX map page for that video.
 */
using System.Net.Http.Json;
using CrowdSafeMap.Dialog;
using CrowdSafeMap.Model;
using CrowdSafeMap.Services;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace CrowdSafeMap.Pages
{
    [Route("/worklist")]
    public class WorkList : ComponentBase
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        [Inject]
        private DataSingletonService DataSingletonService { get; set; }
        [Inject]
        private AuthenticationService AuthenticationService { get; set; }
        [Inject]
        private IDialogService DialogService { get; set; }
        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// Filter state, bound two-way to the text field and the checkbox and read by SearchVideos
        /// when it builds the query.
        /// </summary>
        private string videoName = string.Empty;
        private bool convertResult = true;
        /// <summary>
        /// Bound to the table's Items. SearchVideos replaces it as a whole rather than changing it.
        /// It starts empty, so the first render shows no rows.
        /// </summary>
        private List<VideoModel> _videos = new List<VideoModel>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Work List")));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(3);
            builder.AddAttribute(4, "Typo", Typo.h4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, "Video Search")));
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(7);
            builder.AddAttribute(8, "Class", "pa-4");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(10);
                paper.AddAttribute(11, "ChildContent", (RenderFragment)(grid =>
                {
                    // AddGridItem uses four consecutive sequence numbers from its start value.
                    // Starting at 12, 20 and 30 gives the ranges 12–15, 20–23 and 30–33, so they
                    // never collide.
                    AddGridItem(grid, 12, item =>
                    {
                        // Numbering starts again at 0 inside each fragment, because sequence
                        // numbers only need to be unique among siblings within the same fragment.
                        item.OpenComponent<MudTextField<string>>(0);
                        item.AddAttribute(1, "Label", "Video Name");
                        item.AddAttribute(2, "Value", videoName);
                        // Writes the typed value back to the field. The callback targets this
                        // component, so it re-renders with the new value.
                        item.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => videoName = value));
                        item.CloseComponent();
                    });

                    AddGridItem(grid, 20, item =>
                    {
                        item.OpenComponent<MudCheckBox<bool>>(0);
                        item.AddAttribute(1, "Label", "Converted Only");
                        item.AddAttribute(2, "Value", convertResult);
                        item.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => convertResult = value));
                        item.CloseComponent();
                    });

                    AddGridItem(grid, 30, item =>
                    {
                        // AddButton also takes four numbers from its start value, so starting at 0
                        // and 10 keeps the two buttons' ranges apart.
                        AddButton(item, 0, Color.Primary, SearchVideos, "Search");
                        AddButton(item, 10, Color.Secondary, RefreshList, "Refresh");
                    });
                }));
                paper.CloseComponent();

                // Items gets the list _videos refers to at render time. After a search assigns a
                // new list, the next render passes that one instead.
                paper.OpenComponent<MudTable<VideoModel>>(40);
                paper.AddAttribute(41, "Items", _videos);
                paper.AddAttribute(42, "Hover", true);
                paper.AddAttribute(43, "Striped", true);
                paper.AddAttribute(44, "HeaderContent", (RenderFragment)(header =>
                {
                    AddHeaderCell(header, 0, "View");
                    AddHeaderCell(header, 10, "Video Name");
                    AddHeaderCell(header, 20, "Upload User");
                    AddHeaderCell(header, 30, "Converted");
                }));
                paper.AddAttribute(45, "RowTemplate", (RenderFragment<VideoModel>)(video => row =>
                {
                    row.OpenComponent<MudTd>(0);
                    row.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudButton>(0);
                        // Only rows with convert_result exactly 1 get an active View button. A
                        // value of 0 or any other value disables it.
                        cell.AddAttribute(1, "Disabled", video.convert_result != 1);
                        // The lambda captures this row's video, so each button navigates to its
                        // own video name.
                        cell.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewGpxMap(video.video_name)));
                        cell.AddAttribute(3, "Color", Color.Primary);
                        cell.AddAttribute(4, "ChildContent", (RenderFragment)(button => button.AddContent(5, "View")));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();

                    AddTextCell(row, 10, video.video_name);
                    AddTextCell(row, 20, video.upload_user);
                    // Uses the same test as the button: 1 shows Yes and every other value shows
                    // No.
                    AddTextCell(row, 30, video.convert_result == 1 ? "Yes" : "No");
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps the content in a MudItem that spans all 12 columns on extra-small screens and 6 on
        /// small and wider screens. It uses the numbers sequence to sequence+3.
        /// </summary>
        private static void AddGridItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenComponent<MudItem>(sequence);
            builder.AddAttribute(sequence + 1, "xs", 12);
            builder.AddAttribute(sequence + 2, "sm", 6);
            builder.AddAttribute(sequence + 3, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Unlike the other helpers, this is an instance method, because
        /// EventCallback.Factory.Create needs this as the receiver so the page re-renders once the
        /// onClick task completes.
        /// </summary>
        private void AddButton(RenderTreeBuilder builder, int sequence, Color color, Func<Task> onClick, string text)
        {
            builder.OpenComponent<MudButton>(sequence);
            builder.AddAttribute(sequence + 1, "Color", color);
            builder.AddAttribute(sequence + 2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            // The inner fragment numbers its own frames, so it starts at 0.
            builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(button => button.AddContent(0, text)));
            builder.CloseComponent();
        }

        private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenComponent<MudTh>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
            builder.CloseComponent();
        }

        private static void AddTextCell(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
            builder.CloseComponent();
        }

        private async Task SearchVideos()
        {
            try
            {
                UserInfoData userInfo = await DataSingletonService.GetUserInfoAsync(AuthenticationService);
                List<string> queryParams = new List<string>();

                if (!string.IsNullOrEmpty(userInfo.Email)) queryParams.Add($"upload_user={Uri.EscapeDataString(userInfo.Email)}");
                if (!string.IsNullOrEmpty(videoName)) queryParams.Add($"video_name={Uri.EscapeDataString(videoName)}");
                // bool.ToString gives True or False, and lowering it gives true or false.
                queryParams.Add($"convert_result={convertResult.ToString().ToLower()}");

                string queryString = string.Join("&", queryParams);

                var result = await Http.GetFromJsonAsync<List<VideoModel>>($"https://api.crowdsafe.example/api/v1/work/list?{queryString}");

                // A null body keeps the previous list. Any exception from the user lookup, the
                // request or JSON parsing reaches the catch and is shown in a message box, leaving
                // _videos unchanged.
                if (result != null) _videos = result;
            }
            catch (Exception ex)
            {
                await DialogService.ShowMessageBox("Error", $"Failed to fetch video data: {ex.Message}");
            }
        }

        /// <summary>
        /// Clears the name filter and unchecks Converted Only before searching, so the request has
        /// no name filter and sends convert_result=false. The cleared fields also show in the
        /// inputs after the re-render.
        /// </summary>
        private async Task RefreshList()
        {
            await DataSingletonService.GetUserInfoAsync(AuthenticationService);

            videoName = string.Empty;
            convertResult = false;

            await SearchVideos();
        }

        private void ViewGpxMap(string videoName)
        {
            // Escaping keeps the name as a single route segment, so "my clip.mp4" becomes
            // /gpxmap/my%20clip.mp4.
            NavigationManager.NavigateTo($"/gpxmap/{Uri.EscapeDataString(videoName)}");
        }

        /// <summary>
        /// Row type for the list response. The snake_case property names are the JSON field names
        /// it binds to.
        /// </summary>
        public class VideoModel
        {
            public string video_name { get; set; }
            public string upload_user { get; set; }
            public int convert_result { get; set; }
        }
    }
}
