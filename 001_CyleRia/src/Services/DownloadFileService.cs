/*
 * Downloads one queued file to disk in resumable chunks. Progress lives on the FileModel:
 * ReadDataLength records the bytes written, so a later call sends a Range request and continues
 * writing at that offset. TotalDataLength is taken once, from the first response. The loop stops
 * at the end of the stream or when the queue's token is cancelled, and failures inside the
 * transfer are logged and swallowed, so the file is returned with its updated counters.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models;
using CyleRia.Models.Api;
using CyleRia.Models.Views;

namespace CyleRia.Services
{
    public class DownloadFileService : IDownloadFileService
    {
        private readonly IConnectivityService _connectivityService;
        private readonly HttpClient _client;
        /// <summary>
        /// Also serves as the file stream's buffer size and as the completion tolerance below.
        /// </summary>
        private readonly int _bufferSize = 4095;
        public DownloadFileService(IConnectivityService connectivityService)
        {
            _connectivityService = connectivityService;
            _client = new HttpClient();
        }
        public async Task<FileModel> DownloadFileAsync(FileQueueModel fileQueue)
        {
            var file = fileQueue.File;
            var pauseToken = fileQueue.CancelationSource.Token;
            IProgress<(FileModel file, IProgress<double> progressUi)> progress = fileQueue.Progress;
            if (file.Downloded)
            {
                return file;
            }

            // This check sits outside the try, so a cancellation already requested here propagates
            // to the caller instead of being logged.
            pauseToken.ThrowIfCancellationRequested();
            HttpResponseMessage response = null;
            try
            {
                if (file.ReadDataLength == 0)
                {
                    // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                    // rather than buffered in memory.
                    response = await _client.GetAsync(file.Uri, HttpCompletionOption.ResponseHeadersRead, pauseToken);
                }
                else
                {
                    var request = new HttpRequestMessage { RequestUri = file.Uri };
                    // Requests from the first byte not yet written, with int.MaxValue as the upper
                    // bound.
                    request.Headers.Range = new RangeHeaderValue(file.ReadDataLength, int.MaxValue);
                    response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, pauseToken);
                }
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"The request returned with HTTP status code {response.StatusCode}");
                }

                var canSendProgress = progress != null;
                if (file.TotalDataLength == 0)
                {
                    // Set only on the first response, so a resumed range's shorter Content-Length
                    // never replaces the full size. Without the header the total becomes -1 and
                    // progress is not reported in this call.
                    file.TotalDataLength = response.Content.Headers.ContentLength ?? -1;
                    canSendProgress = (file.TotalDataLength != -1 && progress != null);
                }
                // A complete local file is marked downloaded, and the throw skips straight to the
                // catch, which logs it before the file is returned.
                if (file.IsFileExist() && file.TotalDataLength == file.FileSize())
                {
                    file.Downloded = true;
                    throw new Exception($"File {file.Name} is aready downloaded");
                }
                
                using (var fileStream = OpenStream(file.FullPathForFile()))
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        var buffer = new byte[_bufferSize];
                        // Positions writes at the resume point; OpenOrCreate keeps the bytes
                        // already on disk.
                        fileStream.Position = file.ReadDataLength;
                        bool quit = false;
                        do
                        {
                            var read = await stream.ReadAsync(buffer, 0, buffer.Length, pauseToken);
                            if (read == 0)
                            {
                                // End of stream counts as complete only while online and with
                                // fewer than two buffers (8190 bytes) missing. For example, a
                                // total of 100000 with 95000 on disk leaves 5000, so the file is
                                // marked downloaded.
                                if(_connectivityService.IsConnected && 
                                    file.TotalDataLength - file.FileSize() < _bufferSize * 2)
                                {
                                    file.Downloded = true;
                                }
                                quit = true;
                            }
                            else
                            {
                                await fileStream.WriteAsync(buffer, 0, read);
                                file.ReadDataLength += read;
                            }
                            if (canSendProgress)
                            {
                                // Reported after every read, including the final empty one.
                                progress.Report((file, fileQueue.ProgressUi));
                            }
                        } while (!quit && !pauseToken.IsCancellationRequested);
                    }
                }
            } catch(Exception ex)
            {
                LogHelper.Debug($"Suspended downloading {file.Name}, {file.Downloded}/{file.TotalDataLength}");
                LogHelper.Error(ex);
            }
            finally
            {
                response?.Dispose();
            }
            return file;
        }
        private Stream OpenStream(string path)
        {
            return new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, _bufferSize);
        }
    }
}
