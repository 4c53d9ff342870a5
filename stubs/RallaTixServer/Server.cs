// Stand-in for the company's ambassador and RallaTix web services and their tus 1.0.0 upload
// endpoint: answers the app's clients from data.json beside it and keeps uploads in a folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace RallaTixServer
{
    /// <summary>
    /// Start settings (arguments, e.g. --FailAll true, or environment variables): urls (loopback
    /// only, default http://127.0.0.1:5080), FailAll, PatchDelayMs, AbsoluteLocation, UploadsFolder.
    /// </summary>
    public class Server
    {
        private const long MaxSize = 4L * 1024 * 1024 * 1024;

        private readonly Data _data;
        private readonly string _uploadsFolder;
        // Issued token -> the user it was issued to.
        private readonly ConcurrentDictionary<string, User> _tokens = new ConcurrentDictionary<string, User>();
        private readonly SemaphoreSlim _patchLock = new SemaphoreSlim(1);

        /// <summary>
        /// Every route answers 500 (start setting FailAll); tests may switch it at run time.
        /// </summary>
        public static bool FailAll { get; set; }

        /// <summary>
        /// Each PATCH waits this long before its chunk is kept (start setting PatchDelayMs).
        /// </summary>
        public static TimeSpan PatchDelay { get; set; }

        /// <summary>
        /// A new upload's Location is its full URL instead of its path (start setting AbsoluteLocation).
        /// </summary>
        public static bool AbsoluteLocation { get; set; }

        private Server(Data data, string uploadsFolder)
        {
            _data = data;
            _uploadsFolder = uploadsFolder;
        }

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the server from the start settings; the caller runs or starts it.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var config = builder.Configuration;
            var urls = config["urls"];
            if (string.IsNullOrEmpty(urls))
            {
                urls = "http://127.0.0.1:5080";
                builder.WebHost.UseUrls(urls);
            }
            foreach (var url in urls.Split(';'))
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !(uri.IsLoopback || IPAddress.TryParse(uri.Host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip)))
                {
                    throw new ArgumentException("Loopback addresses only: " + url);
                }
            }
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            });

            FailAll = config.GetValue<bool>("FailAll");
            PatchDelay = TimeSpan.FromMilliseconds(config.GetValue<int>("PatchDelayMs"));
            AbsoluteLocation = config.GetValue<bool>("AbsoluteLocation");
            var uploadsFolder = config["UploadsFolder"] ?? Path.Combine(Path.GetTempPath(), "RallaTixUploads");
            Directory.CreateDirectory(uploadsFolder);
            var dataJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"));
            var data = JsonSerializer.Deserialize<Data>(dataJson, new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });
            var server = new Server(data, uploadsFolder);

            var app = builder.Build();
            app.Logger.LogInformation("Uploads are kept in {folder}", uploadsFolder);
            app.Use(server.CheckFailAndVersion);

            // Routes match without regard to case.
            app.MapPost("/api/v2/authenticationv2/AuthenticateAmbassador", server.AuthenticateAmbassador);
            app.MapPost("/api/account/AuthenticateCoworkerToken", server.AuthenticateCoworker);
            app.MapGet("/api/Account/GetLikenessReleaseForm", () => Results.Json(data.LikenessRelease));
            app.MapGet("/api/Video/GetBranchesForBusinessLineDisplayState", (int businessLineId) => Results.Json(data.Branches.GetValueOrDefault(businessLineId) ?? new List<Item>()));
            app.MapGet("/api/Video/GetVideoTypes", (int userTypeId) => Results.Json(data.Categories.GetValueOrDefault(userTypeId) ?? new List<Item>()));
            app.MapGet("/api/Video/GetQuestionsForVideoType", (int videoTypeId) => Results.Json(data.Questions.GetValueOrDefault(videoTypeId) ?? new List<string>()));

            app.MapMethods("/uploads", new[] { "OPTIONS" }, server.TusOptions);
            app.MapPost("/uploads", server.TusCreate);
            app.MapMethods("/uploads/{id}", new[] { "HEAD" }, server.TusHead);
            app.MapMethods("/uploads/{id}", new[] { "PATCH" }, server.TusPatch);
            return app;
        }

        #region Web service routes
        /// <summary>
        /// FailAll answers 500; a VersionCode header ("android:1.0") below the platform's lowest
        /// served version answers the AppVersionNotSupported header.
        /// </summary>
        private async Task CheckFailAndVersion(HttpContext context, Func<Task> next)
        {
            if (FailAll)
            {
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                return;
            }
            string versionCode = context.Request.Headers["VersionCode"];
            if (versionCode != null)
            {
                var parts = versionCode.Split(':', 2);
                if (_data.LowestVersions.TryGetValue(parts[0].ToLowerInvariant(), out var lowest) && CompareVersions(parts.Length > 1 ? parts[1] : "", lowest) < 0)
                {
                    context.Response.Headers["AppVersionNotSupported"] = "true";
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }
            }
            await next();
        }

        private IResult AuthenticateAmbassador(AmbassadorCredentials body)
        {
            var user = FindUser(_data.Ambassadors, body.Username, body.Password);
            if (user == null)
            {
                return Results.Json(new { Success = false });
            }
            return Results.Json(new { Success = true, Token = IssueToken(user), Fullname = user.FirstName + " " + user.LastName, user.FirstName, user.LastName, user.Email, user.UserId });
        }

        private IResult AuthenticateCoworker(CoworkerCredentials body)
        {
            var user = FindUser(_data.Coworkers, body.CoworkerUsername, body.Password);
            if (user == null)
            {
                return Results.Json(new { HasError = true, ErrorMessage = "Invalid username or password." });
            }
            return Results.Json(new { HasError = false, Token = IssueToken(user), Fullname = user.FirstName + " " + user.LastName, user.FirstName, user.LastName, user.Email, user.UserId });
        }
        #endregion

        #region Tus routes
        private static void TusHeaders(HttpResponse response)
        {
            response.Headers["Tus-Resumable"] = "1.0.0";
            response.Headers.CacheControl = "no-store";
        }

        private IResult TusOptions(HttpResponse response)
        {
            TusHeaders(response);
            response.Headers["Tus-Version"] = "1.0.0";
            response.Headers["Tus-Extension"] = "creation";
            response.Headers["Tus-Max-Size"] = MaxSize.ToString();
            return Results.NoContent();
        }

        /// <summary>
        /// Creates an empty upload from Upload-Length and Upload-Metadata for the user of the
        /// Token header; its bytes go to &lt;id&gt;.bin and its metadata to &lt;id&gt;.json.
        /// </summary>
        private IResult TusCreate(HttpRequest request, HttpResponse response)
        {
            // No route in this stub reads the request's Tus-Resumable header. tus 1.0.0 has a
            // server answer 412 Precondition Failed, with Tus-Version, when the client names a
            // version the server does not support.
            TusHeaders(response);
            if (!_tokens.TryGetValue(request.Headers["Token"].ToString(), out var user))
            {
                return Results.Unauthorized();
            }
            var metadata = ParseMetadata(request.Headers["Upload-Metadata"]);
            if (!long.TryParse(request.Headers["Upload-Length"], out var length) || length < 0 || metadata == null)
            {
                return Results.BadRequest();
            }
            if (length > MaxSize)
            {
                return Results.StatusCode(StatusCodes.Status413PayloadTooLarge);
            }
            var id = Guid.NewGuid().ToString("N");
            File.WriteAllBytes(BytesPath(id), Array.Empty<byte>());
            var upload = new Upload(length, request.Headers["OperatingSystem"], user.Username, metadata);
            File.WriteAllText(Path.Combine(_uploadsFolder, id + ".json"), JsonSerializer.Serialize(upload));
            response.Headers.Location = (AbsoluteLocation ? request.Scheme + "://" + request.Host : "") + "/uploads/" + id;
            return Results.StatusCode(StatusCodes.Status201Created);
        }

        private IResult TusHead(string id, HttpResponse response)
        {
            TusHeaders(response);
            var upload = ReadUpload(id);
            if (upload == null)
            {
                return Results.NotFound();
            }
            response.Headers["Upload-Offset"] = new FileInfo(BytesPath(id)).Length.ToString();
            response.Headers["Upload-Length"] = upload.Length.ToString();
            return Results.Ok();
        }

        /// <summary>
        /// Appends the body at Upload-Offset, which must be the bytes received so far.
        /// </summary>
        private async Task<IResult> TusPatch(string id, HttpContext context)
        {
            var request = context.Request;
            TusHeaders(context.Response);
            try
            {
                // The chunk is read whole first, so a client that goes away (paused) leaves none of it.
                var body = new MemoryStream();
                // tus 1.0.0 asks a server to keep as much of an interrupted chunk as it can. This
                // stub keeps nothing from an aborted PATCH, so the client's next HEAD reports the
                // offset from before that chunk.
                await request.Body.CopyToAsync(body, context.RequestAborted);
                await Task.Delay(PatchDelay, context.RequestAborted);
                var upload = ReadUpload(id);
                if (upload == null)
                {
                    return Results.NotFound();
                }
                if (request.ContentType != "application/offset+octet-stream")
                {
                    return Results.StatusCode(StatusCodes.Status415UnsupportedMediaType);
                }
                if (!long.TryParse(request.Headers["Upload-Offset"], out var offset))
                {
                    return Results.BadRequest();
                }
                await _patchLock.WaitAsync();
                try
                {
                    using (var stream = new FileStream(BytesPath(id), FileMode.Append, FileAccess.Write))
                    {
                        if (offset != stream.Length)
                        {
                            return Results.Conflict();
                        }
                        body.Position = 0;
                        await body.CopyToAsync(stream);
                        context.Response.Headers["Upload-Offset"] = stream.Length.ToString();
                    }
                }
                finally
                {
                    _patchLock.Release();
                }
                return Results.NoContent();
            }
            catch (Exception) when (context.RequestAborted.IsCancellationRequested)
            {
                return Results.Empty;
            }
        }
        #endregion

        #region Private Methods
        private static User FindUser(List<User> users, string username, string password)
        {
            return users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase) && u.Password == password);
        }

        private string IssueToken(User user)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            _tokens[token] = user;
            return token;
        }

        /// <summary>
        /// Compares dotted versions part by part as numbers, e.g. "1.10" is above "1.9" and "1"
        /// equals "1.0"; a part that is not a number counts as 0.
        /// </summary>
        private static int CompareVersions(string a, string b)
        {
            var x = a.Split('.');
            var y = b.Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int.TryParse(i < x.Length ? x[i] : "0", out var p);
                int.TryParse(i < y.Length ? y[i] : "0", out var q);
                if (p != q)
                {
                    return p.CompareTo(q);
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads "key base64(value),key2 base64(value2)"; null when a value is not base64.
        /// </summary>
        private static Dictionary<string, string> ParseMetadata(string header)
        {
            var metadata = new Dictionary<string, string>();
            foreach (var pair in (header ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = pair.Split(' ', 2);
                try
                {
                    metadata[parts[0]] = parts.Length > 1 ? Encoding.UTF8.GetString(Convert.FromBase64String(parts[1])) : "";
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            return metadata;
        }

        private string BytesPath(string id)
        {
            return Path.Combine(_uploadsFolder, id + ".bin");
        }

        private Upload ReadUpload(string id)
        {
            var path = Path.Combine(_uploadsFolder, id + ".json");
            if (!Guid.TryParseExact(id, "N", out _) || !File.Exists(path))
            {
                return null;
            }
            return JsonSerializer.Deserialize<Upload>(File.ReadAllText(path));
        }
        #endregion

        #region Data
        private record AmbassadorCredentials(string Username, string Password);

        private record CoworkerCredentials(string CoworkerUsername, string Password);

        private record Upload(long Length, string OperatingSystem, string Username, Dictionary<string, string> Metadata);

        private record Item(int Id, string Name, int Row);

        private record User(string Username, string Password, string FirstName, string LastName, string Email, long UserId);

        private record Data(Dictionary<string, string> LowestVersions, List<User> Ambassadors, List<User> Coworkers,
            Dictionary<int, List<Item>> Branches, Dictionary<int, List<Item>> Categories,
            Dictionary<int, List<string>> Questions, string LikenessRelease);
        #endregion
    }
}
