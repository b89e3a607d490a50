/*
 * Drive upload page at /drive-upload, where the user picks two files, picks a camera model from a
 * list fetched over HTTP, and hands both to UploadService for upload and then conversion. The
 * chosen files go to UploadService as soon as they are selected. StartUpload later passes only the
 * model's idx and the user's email, so the service keeps the files between those two calls. On
 * initialization the page registers its StateHasChanged as the service's progress callback and
 * loads every model, and Dispose clears that callback. The progress panel reads IsUploading,
 * ProgressValue and UploadSpeed from the service on each render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using CrowdSafeMap.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace CrowdSafeMap.Pages
{
    [Route("/drive-upload")]
    public class DriveUpload : ComponentBase, IDisposable
    {
        [Inject]
        private DataSingletonService DataSingletonService { get; set; }

        [Inject]
        private CrowdSafeMap.Services.AuthenticationService AuthenticationService { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        [Inject]
        private ISnackbar Snackbar { get; set; }

        [Inject]
        private CrowdSafeMap.Services.UploadService UploadService { get; set; }

        /// <summary>
        /// Filled by the reference capture once the upload component has rendered, so it is null
        /// before the first render.
        /// </summary>
        private MudFileUpload<IReadOnlyList<IBrowserFile>> _fileUpload;
        private CameraModel? _selectedCameraModel;
        private string? searchName;
        private List<CameraModel> models = new();
        /// <summary>
        /// Files from the latest selection event; null before any selection and again after a
        /// completed StartUpload.
        /// </summary>
        IReadOnlyList<IBrowserFile>? _selectedFiles;

        /// <summary>
        /// Exactly two files and a chosen model are required; for example, one file, or three files
        /// with a model chosen, both leave Upload and Cancel disabled.
        /// </summary>
        private bool _isUploadEnabled => _selectedFiles?.Count == 2 && _selectedCameraModel != null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddAttribute(1, "Style", "padding: 10px;");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
            {
                page.AddMarkupContent(3, "<h2>Drive Upload</h2>");

                page.OpenComponent<MudPaper>(4);
                page.AddAttribute(5, "Style", "padding: 10px");
                page.AddAttribute(6, "ChildContent", (RenderFragment)(fileSection =>
                {
                    fileSection.OpenComponent<MudText>(7);
                    fileSection.AddAttribute(8, "Style", "font-weight:bold");
                    fileSection.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, "1. File Select")));
                    fileSection.CloseComponent();

                    fileSection.OpenComponent<MudFileUpload<IReadOnlyList<IBrowserFile>>>(11);
                    fileSection.AddAttribute(12, "OnFilesChanged", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChanged));
                    fileSection.AddAttribute(13, "AppendMultipleFiles", true);
                    fileSection.AddAttribute(14, "ActivatorContent", (RenderFragment)(activator =>
                    {
                        activator.OpenComponent<MudPaper>(15);
                        activator.AddAttribute(16, "Height", "100px");
                        activator.AddAttribute(17, "Outlined", true);
                        activator.AddAttribute(18, "ChildContent", (RenderFragment)(dropZone =>
                        {
                            dropZone.OpenComponent<MudText>(19);
                            dropZone.AddAttribute(20, "Typo", Typo.h6);
                            dropZone.AddAttribute(21, "Style", "text-align:center;");
                            dropZone.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, "Click here to upload up to 2 (.insv) files")));
                            dropZone.CloseComponent();
                            // Shows one chip per selected file name inside the clickable drop
                            // area, so the user can see what will be uploaded.
                            if (_selectedFiles != null)
                            {
                                foreach (var file in _selectedFiles)
                                {
                                    dropZone.OpenComponent<MudChip<string>>(24);
                                    dropZone.AddAttribute(25, "Color", (Color?)Color.Dark);
                                    dropZone.AddAttribute(26, "Text", file.Name);
                                    dropZone.CloseComponent();
                                }
                            }
                        }));
                        activator.CloseComponent();
                    }));
                    fileSection.AddComponentReferenceCapture(27, value => _fileUpload = (MudFileUpload<IReadOnlyList<IBrowserFile>>)value);
                    fileSection.CloseComponent();
                }));
                page.CloseComponent();

                page.OpenComponent<MudPaper>(28);
                page.AddAttribute(29, "Style", "padding: 10px; margin-top: 10px;");
                page.AddAttribute(30, "ChildContent", (RenderFragment)(cameraSection =>
                {
                    cameraSection.OpenComponent<MudText>(31);
                    cameraSection.AddAttribute(32, "Style", "font-weight:bold");
                    cameraSection.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, "2. Camera Select")));
                    cameraSection.CloseComponent();

                    cameraSection.OpenComponent<MudTextField<string>>(92);
                    cameraSection.AddAttribute(93, "Label", "Search by Name");
                    cameraSection.AddAttribute(94, "Variant", Variant.Outlined);
                    cameraSection.AddAttribute(95, "Value", searchName);
                    // Only stores the typed text; the Search button sends the request.
                    cameraSection.AddAttribute(96, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { searchName = value; }));
                    cameraSection.CloseComponent();

                    cameraSection.OpenComponent<MudButton>(97);
                    cameraSection.AddAttribute(98, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchModels));
                    cameraSection.AddAttribute(99, "Color", Color.Primary);
                    cameraSection.AddAttribute(100, "Variant", Variant.Filled);
                    cameraSection.AddAttribute(101, "Style", "margin-top:10px;");
                    cameraSection.AddAttribute(102, "ChildContent", (RenderFragment)(label => label.AddContent(103, "Search")));
                    cameraSection.CloseComponent();

                    // Bound two-way to _selectedCameraModel, which StartUpload reads for idx and
                    // resets to null afterwards.
                    cameraSection.OpenComponent<MudSelect<CameraModel>>(35);
                    cameraSection.AddAttribute(36, "Variant", Variant.Filled);
                    cameraSection.AddAttribute(37, "Label", "Select Camera Model");
                    cameraSection.AddAttribute(38, "Style", "margin-top: 20px;");
                    cameraSection.AddAttribute(39, "Value", _selectedCameraModel);
                    cameraSection.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<CameraModel>(this, value => { _selectedCameraModel = value; }));
                    cameraSection.AddAttribute(41, "ChildContent", (RenderFragment)(options =>
                    {
                        // Null check needed because GetFromJsonAsync yields null when the response
                        // body is JSON null, and that result is assigned to models unchanged.
                        if (models != null && models.Any())
                        {
                            foreach (var model in models)
                            {
                                options.OpenComponent<MudSelectItem<CameraModel>>(42);
                                options.AddAttribute(43, "Value", model);
                                options.AddAttribute(44, "ChildContent", (RenderFragment)(item =>
                                {
                                    // The label is "name (company)"; for example, name "A" and
                                    // company "B" show as "A (B)".
                                    item.AddContent(45, model.name);
                                    item.AddContent(46, " (");
                                    item.AddContent(47, model.company);
                                    item.AddContent(48, ")");
                                }));
                                options.CloseComponent();
                            }
                        }
                    }));
                    cameraSection.CloseComponent();
                }));
                page.CloseComponent();

                page.OpenComponent<MudToolBar>(49);
                page.AddAttribute(50, "Gutters", false);
                page.AddAttribute(51, "Class", "relative d-flex justify-end gap-4");
                page.AddAttribute(52, "ChildContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudButton>(53);
                    toolbar.AddAttribute(54, "Color", Color.Primary);
                    // Upload and Cancel share the same enable rule, so once StartUpload clears the
                    // selection both buttons become disabled.
                    toolbar.AddAttribute(55, "Disabled", !_isUploadEnabled);
                    toolbar.AddAttribute(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartUpload));
                    toolbar.AddAttribute(57, "Variant", Variant.Filled);
                    toolbar.AddAttribute(58, "ChildContent", (RenderFragment)(label => label.AddContent(59, "Upload")));
                    toolbar.CloseComponent();

                    toolbar.OpenComponent<MudButton>(60);
                    toolbar.AddAttribute(61, "Color", Color.Error);
                    toolbar.AddAttribute(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelUpload));
                    toolbar.AddAttribute(63, "Disabled", !_isUploadEnabled);
                    toolbar.AddAttribute(64, "Variant", Variant.Filled);
                    toolbar.AddAttribute(65, "ChildContent", (RenderFragment)(label => label.AddContent(66, "Cancel")));
                    toolbar.CloseComponent();
                }));
                page.CloseComponent();

                // Shown only while the service reports an upload in progress; the redraws come
                // from the OnProgressChanged callback set in OnInitializedAsync.
                if (UploadService.IsUploading)
                {
                    page.OpenComponent<MudPaper>(67);
                    page.AddAttribute(68, "Style", "padding:20px");
                    page.AddAttribute(69, "ChildContent", (RenderFragment)(progress =>
                    {
                        progress.OpenComponent<MudProgressLinear>(70);
                        // The buffer runs five points ahead of the value; for example, progress 40
                        // draws a buffer to 45.
                        progress.AddAttribute(71, "BufferValue", UploadService.ProgressValue + 5.0);
                        progress.AddAttribute(72, "Value", UploadService.ProgressValue);
                        progress.AddAttribute(73, "Size", Size.Large);
                        progress.AddAttribute(74, "Rounded", true);
                        progress.AddAttribute(75, "Striped", true);
                        progress.AddAttribute(76, "Style", "margin: 10px;");
                        progress.CloseComponent();

                        progress.OpenComponent<MudText>(77);
                        progress.AddAttribute(78, "Typo", Typo.subtitle2);
                        progress.AddAttribute(79, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(80, "Total Upload Progress: ");
                            // The "0.00" format uses the current culture, so 42.5 shows as
                            // "42.50", or with a comma in cultures that use one.
                            text.AddContent(81, UploadService.ProgressValue.ToString("0.00"));
                            text.AddContent(82, "%");
                        }));
                        progress.CloseComponent();

                        progress.OpenComponent<MudText>(83);
                        progress.AddAttribute(84, "Typo", Typo.subtitle2);
                        progress.AddAttribute(85, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(86, "Upload Speed: ");
                            text.AddContent(87, UploadService.UploadSpeed);
                        }));
                        progress.CloseComponent();
                    }));
                    page.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // The Drive Convert heading sits in its own paper after, and outside, the upload
            // paper.
            builder.OpenComponent<MudPaper>(88);
            builder.AddAttribute(89, "Style", "padding: 10px; margin-top: 10px;");
            builder.AddAttribute(90, "ChildContent", (RenderFragment)(convert => convert.AddMarkupContent(91, "<h2>Drive Convert</h2>")));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Plain assignment replaces any handler set before, so progress redraws go only to the
            // page that initialized most recently.
            UploadService.OnProgressChanged = StateHasChanged; // UI auto set Progress bar
            // The model select stays empty until this call returns and the component re-renders.
            await LoadAllModels();
        }

        /// <summary>
        /// Overall camera model search
        /// </summary>
        private async Task LoadAllModels()
        {
            var result = await Http.GetFromJsonAsync<List<CameraModel>>("https://csmap-api.example/api/v1/cam/models");
            // Replaces the whole list; a null result leaves models null, which the select's null
            // check covers.
            models = result;
        }
        /// <summary>
        /// Camera model search
        /// </summary>
        private async Task SearchModels()
        {
            // A null or empty search reloads the full list, while whitespace-only text still goes
            // to the search endpoint; EscapeDataString turns "a b" into "a%20b".
            if (!string.IsNullOrEmpty(searchName))
            {
                var result = await Http.GetFromJsonAsync<List<CameraModel>>(
                    $"https://csmap-api.example/api/v1/cam/models/search?name={Uri.EscapeDataString(searchName)}");
                models = result;
            }
            else
            {
                await LoadAllModels();
            }
        }

        private async Task OnInputFileChanged(InputFileChangeEventArgs e)
        {
            // GetMultipleFiles throws if more than 10 files were picked; upload still needs
            // exactly two, which _isUploadEnabled and StartUpload enforce.
            _selectedFiles = e.GetMultipleFiles(10);
            // The service gets the files at selection time, before any upload is started.
            UploadService.SetFiles(_selectedFiles);
            StateHasChanged();
        }

        private async Task StartUpload()
        {
            // Repeats the checks behind _isUploadEnabled, so the method refuses on its own before
            // any network call.
            if (_selectedCameraModel == null)
            {
                Snackbar.Add("Please select a camera model.", Severity.Error);
                return;
            }

            if (_selectedFiles?.Count != 2)
            {
                Snackbar.Add("You must upload exactly 2 files.", Severity.Error);
                return;
            }

            // The email from the user info identifies the user in both service calls below.
            UserInfoData userInfo = await DataSingletonService.GetUserInfoAsync(AuthenticationService);

            // Upload runs to completion before conversion starts, and its success snackbar appears
            // only after it returns.
            await UploadService.UploadFilesAsync(_selectedCameraModel.idx, userInfo.Email);

            Snackbar.Add("Files uploaded successfully!", Severity.Success);

            // Passes the first and second file names in the order the selection event listed them.
            await UploadService.ConvertVideoAsync(_selectedFiles[0].Name,_selectedFiles[1].Name,userInfo.Email);

            Snackbar.Add("Files process successfully!", Severity.Success);

            // Clearing both removes the chips and disables Upload and Cancel on the re-render.
            _selectedFiles = null;
            _selectedCameraModel = null;
            StateHasChanged();
        }

        public void Dispose()
        {
            // The service outlives the page; it must not re-render a disposed page on progress.
            UploadService.OnProgressChanged = null;
        }

        /// <summary>
        /// The warning shows every time this runs, whether or not an upload was in progress.
        /// </summary>
        private void CancelUpload()
        {
            UploadService.CancelUploadProcess();
            Snackbar.Add("Upload canceled.", Severity.Warning);
        }

        /// <summary>
        /// Camera model as returned by the models endpoints; idx is what StartUpload sends, and
        /// name and company make up the option label.
        /// </summary>
        public class CameraModel
        {
            public int idx { get; set; }
            public string name { get; set; }
            public string company { get; set; }
            public string img { get; set; }
        }
    }
}
