using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using ElraTia.Extensions;

namespace ElraTia.Droid.Clients
{
    /// <summary>
    /// Reports the bytes the server holds after each chunk of an upload.
    /// </summary>
    public delegate void UploadingEventHandler(int transferred, int total);

    /// <summary>
    /// Resumable upload client (tus 1.0.0). Calls block until the server answers, so they belong
    /// on a background thread. Every failure, and Cancel, ends a call with a TusException.
    /// </summary>
    public class TusClient
    {
        private const string ProtocolVersion = "1.0.0";
        private const int ChunkSize = 1024 * 1024;

        private readonly HttpClient _httpClient = new HttpClient();
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public event UploadingEventHandler Uploading;

        /// <summary>
        /// Creates the upload on the server with the file's length and metadata and returns its
        /// URL as new Uri(Location) gives it: a server path such as "/uploads/abc" reads
        /// "file:///uploads/abc".
        /// </summary>
        public string Create(string url, FileInfo file, string userId, string userTypeId, string firstName,
            string lastName, string ipAddress, string videoTypeId, string branchId, string videoLength,
            string token, string operatingSystem)
        {
            var metadata = new Dictionary<string, string>
            {
                { TusConstants.FileName, file.Name },
                { TusConstants.FirstName, firstName },
                { TusConstants.LastName, lastName },
                { TusConstants.ContentType, file.Name.FileType() },
                { TusConstants.ContentLength, file.Length.ToString() },
                { TusConstants.IpAddress, ipAddress },
                { TusConstants.UserId, userId },
                { TusConstants.VideoTypeId, videoTypeId },
                { TusConstants.UserTypeId, userTypeId },
                { TusConstants.BranchId, branchId },
                { TusConstants.VideoLength, videoLength }
            };

            var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Headers.Add(TusConstants.UploadLength, file.Length.ToString());
            // Each pair is "key base64(value)"; an empty value leaves the key alone.
            request.Headers.TryAddWithoutValidation("Upload-Metadata", string.Join(",", metadata.Select(pair =>
                string.IsNullOrEmpty(pair.Value) ? pair.Key : pair.Key + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pair.Value)))));
            request.Headers.TryAddWithoutValidation(TusConstants.Token, token);
            request.Headers.TryAddWithoutValidation(TusConstants.OperatingSystem, operatingSystem);

            using (var response = Send(request))
            {
                IEnumerable<string> location;
                if (!response.Headers.TryGetValues(TusConstants.Location, out location))
                {
                    throw new TusException("The server gave no Location for the new upload", (int)response.StatusCode);
                }
                return new Uri(location.First()).ToString();
            }
        }

        /// <summary>
        /// Sends the file from the offset the server already holds, one chunk per PATCH, raising
        /// Uploading after each.
        /// </summary>
        public void Upload(string url, FileInfo file)
        {
            long offset;
            using (var response = Send(new HttpRequestMessage(HttpMethod.Head, url)))
            {
                offset = GetOffset(response);
            }

            using (var stream = file.OpenRead())
            {
                stream.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[ChunkSize];

                while (offset < file.Length)
                {
                    var read = stream.Read(buffer, 0, buffer.Length);
                    var request = new HttpRequestMessage(new HttpMethod("PATCH"), url);
                    request.Headers.Add(TusConstants.UploadOffset, offset.ToString());
                    request.Content = new ByteArrayContent(buffer, 0, read);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/offset+octet-stream");

                    long serverOffset;
                    using (var response = Send(request))
                    {
                        serverOffset = GetOffset(response);
                    }
                    if (serverOffset <= offset)
                    {
                        throw new TusException("The server took none of the chunk at offset " + offset, 0);
                    }
                    offset = serverOffset;
                    // The server's offset decides where the next chunk starts.
                    stream.Seek(offset, SeekOrigin.Begin);
                    Uploading?.Invoke((int)offset, (int)file.Length);
                }
            }
        }

        /// <summary>
        /// Stops the call in progress, and every later one, with a TusException.
        /// </summary>
        public void Cancel()
        {
            _cancellation.Cancel();
        }

        /// <summary>
        /// Adds the protocol header, sends, and turns a failed status, a lost connection or a
        /// cancel into a TusException.
        /// </summary>
        private HttpResponseMessage Send(HttpRequestMessage request)
        {
            request.Headers.Add(TusConstants.TusResumable, ProtocolVersion);
            HttpResponseMessage response;
            try
            {
                _cancellation.Token.ThrowIfCancellationRequested();
                response = _httpClient.SendAsync(request, _cancellation.Token).GetAwaiter().GetResult();
            }
            catch (OperationCanceledException ex)
            {
                throw new TusException(_cancellation.IsCancellationRequested ? "The upload was cancelled" : "The server did not answer in time", 0, ex);
            }
            catch (HttpRequestException ex)
            {
                throw new TusException("Could not reach the upload server: " + ex.Message, 0, ex);
            }

            if (!response.IsSuccessStatusCode)
            {
                var statusCode = (int)response.StatusCode;
                response.Dispose();
                throw new TusException(string.Format("{0} {1} failed with status {2}", request.Method, request.RequestUri, statusCode), statusCode);
            }
            return response;
        }

        private static long GetOffset(HttpResponseMessage response)
        {
            IEnumerable<string> values;
            if (!response.Headers.TryGetValues(TusConstants.UploadOffset, out values))
            {
                throw new TusException("The server gave no Upload-Offset", (int)response.StatusCode);
            }
            return long.Parse(values.First());
        }
    }
}
