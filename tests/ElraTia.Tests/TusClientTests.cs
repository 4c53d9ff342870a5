/*
 * Calls TusClient directly, with a token from a fresh sign-in and a new random file for each test.
 * Create registers an upload and yields its location. Upload sends the file in chunks and raises
 * Uploading after each accepted chunk, and Cancel stops it. The tests then read the bytes the
 * server keeps in its uploads folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using ElraTia.Droid.Clients;
using Xunit;

namespace ElraTia.Tests
{
    /// <summary>
    /// The resumable client against the stand-in's tus endpoint, as amy.
    /// </summary>
    public class TusClientTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture _server;
        private readonly string _url;
        private readonly string _token;
        private readonly FileInfo _file = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mp4"));

        public TusClientTests(ServerFixture server)
        {
            _server = server;
            _url = server.BaseUrl + "/uploads/";
            using (var http = new HttpClient())
            {
                // Signing in through the ambassador endpoint yields the token that Create takes.
                var signIn = http.PostAsJsonAsync(server.BaseUrl + "/api/v2/authenticationv2/AuthenticateAmbassador", new { Username = "amy", Password = "secret1" }).Result;
                _token = JsonDocument.Parse(signIn.Content.ReadAsStringAsync().Result).RootElement.GetProperty("Token").GetString();
            }
            // (5 << 19) + 7 = 2,621,447 bytes: two full 1 MiB chunks and a short third one. Seed 7
            // gives the same content on every run.
            var bytes = new byte[(5 << 19) + 7];
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(_file.FullName, bytes);
            // The FileInfo was made before the file existed, and Refresh makes Length read the
            // written size.
            _file.Refresh();
        }

        public void Dispose() => _file.Delete();

        private string Create(TusClient client, string token) =>
            _url + client.Create(_url, _file, "1001", "1", "Amy", "Archer", "10.0.2.15", "11", "101", "00:05", token, "0").Substring("file:///uploads/".Length);

        /// <summary>
        /// The server keeps each upload's received bytes in &lt;id&gt;.bin in its uploads folder.
        /// </summary>
        private byte[] Held(string url) => File.ReadAllBytes(Path.Combine(_server.UploadsFolder, url.Substring(_url.Length) + ".bin"));

        [Fact]
        public void Cancel_StopsTheUpload_AndAnotherClientResumesItFromTheServersOffset()
        {
            var first = new TusClient();
            var url = Create(first, _token);
            // Cancelling on the first progress event stops after one 1 MiB chunk, and the
            // cancelled Upload throws TusException with status 0.
            first.Uploading += (sent, total) => first.Cancel();

            Assert.Equal(0, Assert.Throws<TusException>(() => first.Upload(url, _file)).StatusCode);
            Assert.Equal(1 << 20, Held(url).Length);

            // A new client resumes from the server's offset of 1 MiB. It reports 2 MiB after the
            // next chunk and 2,621,447 after the last, and the server ends up holding the whole
            // file.
            var reported = new List<int>();
            var second = new TusClient();
            second.Uploading += (sent, total) => reported.Add(sent);
            second.Upload(url, _file);
            Assert.Equal(new[] { 2 << 20, (int)_file.Length }, reported);
            Assert.Equal(File.ReadAllBytes(_file.FullName), Held(url));
        }

        [Fact]
        public void RefusedCalls_ThrowTusExceptionWithTheStatus()
        {
            // An unknown upload id is refused with 404, and Create with an invalid token with 401.
            Assert.Equal(404, Assert.Throws<TusException>(() => new TusClient().Upload(_url + Guid.NewGuid().ToString("N"), _file)).StatusCode);
            Assert.Equal(401, Assert.Throws<TusException>(() => Create(new TusClient(), "not-a-token")).StatusCode);
        }
    }
}
