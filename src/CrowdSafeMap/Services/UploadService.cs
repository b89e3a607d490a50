/*
 * Uploads exactly two files chosen in the browser to the API in chunks of at most 10 MB, and asks
 * the server to process the two uploaded videos. Callers set the pair with SetFiles, then run
 * UploadFilesAsync, which reports progress and speed through public properties and the
 * OnProgressChanged callback. CancelUploadProcess only signals the token. The upload loop notices
 * the signal between chunks, tells the server to drop the current file and stops.
 * ConvertVideoAsync is a separate call that posts the two video names with the user's email.
 */
using Microsoft.AspNetCore.Components.Forms;
using System.Net.Http.Json;
using System.Net.Http.Headers;

namespace CrowdSafeMap.Services
{
    public class UploadService
    {
        /// <summary>
        /// Assigned only through SetFiles, which enforces exactly two entries.
        /// </summary>
        public IReadOnlyList<IBrowserFile> Files { get; private set; }
        /// <summary>
        /// Percentage of both files' combined bytes sent so far, from 0 to 100.
        /// </summary>
        public double ProgressValue { get; private set; }
        public bool IsUploading { get; private set; }
        public string UploadSpeed { get; private set; } = "0 MB/s";
        /// <summary>
        /// Invoked after each successful chunk and once more when the upload ends.
        /// </summary>
        public Action OnProgressChanged { get; set; }

        /// <summary>
        /// Non-null only while UploadFilesAsync runs. CancelUploadProcess checks it before
        /// cancelling.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// The time the previous chunk finished, or the start of the upload, used to compute speed.
        /// </summary>
        private DateTime _lastTimestamp;
        private const long MaxChunkSize = 10 * 1024 * 1024; // 10MB
        private readonly IHttpClientFactory _httpClientFactory;

        public UploadService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public void SetFiles(IReadOnlyList<IBrowserFile> files)
        {
            // Rejects null or any count other than two. Files keeps its previous value when this
            // throws.
            if (files == null || files.Count != 2)
            {
                throw new InvalidOperationException("Exactly 2 files must be selected.");
            }
            Files = files;
        }

        public async Task ConvertVideoAsync(string vid_name1, string vid_name2, string uploadUser)
        {
            HttpClient _httpClient = _httpClientFactory.CreateClient();
            VidRequestModel requestModel = new VidRequestModel()
            {
                inputVideo1 = vid_name1,
                inputVideo2 = vid_name2,
                user_email = uploadUser,
            };

            var response = await _httpClient.PostAsJsonAsync("https://api.crowdsafe.example/api/v1/drive/process-videos", requestModel);
            var success = response.IsSuccessStatusCode;
            if (!success)
            {
                throw new HttpRequestException($"Failed to process videos: {response.ReasonPhrase}");
            }
        }

        public async Task UploadFilesAsync(int cameraModel, string uploadUser)
        {
            // Checked again here because Files stays null until SetFiles succeeds.
            if (Files == null || Files.Count != 2)
            {
                throw new InvalidOperationException("Please select 2 files");
            }

            IsUploading = true;
            ProgressValue = 0;
            // A fresh source for each upload, so a cancel from an earlier run does not carry over.
            _cancellationTokenSource = new CancellationTokenSource();
            _lastTimestamp = DateTime.Now;

            try
            {
                // The combined size of both files, used as the denominator for ProgressValue.
                var totalSize = Files.Sum(file => file.Size);
                long totalUploadedBytes = 0;

                foreach (var file in Files)
                {
                    // Checked before opening each file, so a cancel that arrives between files
                    // stops the upload before the next file starts sending.
                    if (_cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        await CancelUpload(file.Name);
                        break;
                    }

                    // The argument is the stream's maximum allowed size. Reading a larger file
                    // through this stream throws.
                    using (var stream = file.OpenReadStream(10485760000))
                    {
                        byte[] buffer = new byte[MaxChunkSize];
                        int bytesRead;
                        int chunkIndex = 0;
                        // The chunk count sent to the server. For example, a 25 MB file gives
                        // ceil(2.5) = 3.
                        int totalChunks = (int)Math.Ceiling((double)file.Size / MaxChunkSize);

                        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            if (_cancellationTokenSource.Token.IsCancellationRequested)
                            {
                                await CancelUpload(file.Name);
                                // return, unlike break, exits both loops at once. The finally
                                // block still resets state.
                                return;
                            }

                            // Copies only the bytes actually read, so a short final read does not
                            // send leftover bytes from the earlier, fuller buffer.
                            var chunk = new byte[bytesRead];
                            Array.Copy(buffer, chunk, bytesRead);

                            var _httpClient = _httpClientFactory.CreateClient();
                            // Each chunk carries its index and the file's chunk count, together
                            // with the file name, camera model and uploader.
                            var content = new MultipartFormDataContent
                    {
                        { new ByteArrayContent(chunk), "file", file.Name },
                        { new StringContent(chunkIndex.ToString()), "chunkIndex" },
                        { new StringContent(totalChunks.ToString()), "totalChunks" },
                        { new StringContent(file.Name), "fileName" },
                        { new StringContent(cameraModel.ToString()), "cameraModel" },
                        { new StringContent(uploadUser), "uploadUser" }
                    };

                            var response = await _httpClient.PostAsync("https://api.crowdsafe.example/api/v1/drive/upload-chunk", content);
                            if (!response.IsSuccessStatusCode)
                            {
                                IsUploading = false;
                                // Throwing leaves the loops. The finally block resets state and
                                // notifies, and the exception reaches the caller.
                                throw new HttpRequestException($"Failed to upload chunk {chunkIndex + 1}: {response.ReasonPhrase}");
                            }

                            chunkIndex++;
                            totalUploadedBytes += bytesRead;
                            // Cumulative across both files. For example, files of 15 MB and 5 MB
                            // total 20 MB, so after the first 10 MB chunk the value is 50.
                            ProgressValue = (double)totalUploadedBytes / totalSize * 100;

                            DateTime now = DateTime.Now;
                            double timeElapsed = (now - _lastTimestamp).TotalSeconds;
                            // Speed of the last chunk only: its size divided by the seconds since
                            // the previous chunk or the start. For example, 10 MB in 2 s shows
                            // 5.00 MB/s.
                            UploadSpeed = $"{bytesRead / 1024.0 / 1024.0 / timeElapsed:0.00} MB/s";
                            _lastTimestamp = now;

                            if (OnProgressChanged != null)
                            {
                                await InvokeUIUpdateAsync();
                            }
                        }

                        // After a file's last chunk, catches a cancel that arrived during that
                        // chunk's request.
                        if (_cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            await CancelUpload(file.Name);
                            break;
                        }
                    }
                }
            }
            finally
            {
                IsUploading = false;
                // Cleared so that CancelUploadProcess does nothing once the upload has ended.
                _cancellationTokenSource = null;
                if (OnProgressChanged != null)
                {
                    await InvokeUIUpdateAsync();
                }
            }
        }

        private async Task InvokeUIUpdateAsync()
        {
            // Runs the callback on a thread-pool task and awaits it.
            await Task.Run(() => OnProgressChanged?.Invoke());
        }

        public void CancelUploadProcess()
        {
            // Without an active upload there is no source to cancel, so the call does nothing.
            if (IsUploading && _cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        private async Task CancelUpload(string fileName)
        {
            var _httpClient = _httpClientFactory.CreateClient();
            // Sends the escaped file name in the query string with no body. The response is not
            // checked.
            await _httpClient.PostAsync($"https://api.crowdsafe.example/api/v1/drive/cancel-upload?fileName={Uri.EscapeDataString(fileName)}", null);
        }
    }


    /// <summary>
    /// Request body for ConvertVideoAsync. Its property names are the JSON field names sent.
    /// </summary>
    public class VidRequestModel
    {
        public string? inputVideo1 { get; set; }
        public string? inputVideo2 { get; set; }
        public string? user_email { get; set; }
    }
}
