/*
 * Sends GET and POST requests and reduces each outcome to a WSJsonDto, so callers branch on flags
 * instead of catching exceptions. Each call builds its own HttpClient and adds an optional Basic
 * Authorization header from a UsernameTokenDto, plus VersionCode and MobileAppName headers. It
 * then classifies the response as unsupported version, error status or success. Timeouts and
 * HttpRequestException become WSConnectionFailed, and other exception types reach the awaiting
 * caller. Because the request is awaited with ConfigureAwait(false), the callback may run on a
 * thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ElraTia.Clients.Interfaces;
using ElraTia.Dtos;
using ElraTia.Enums;

namespace ElraTia.Clients
{
    public class RestWebClient : IRestWebClient
    {
        /// <summary>
        /// GETs url and hands the classified result to callback, and the returned task completes
        /// after the callback has run. Example: a 200 response without the version header gives
        /// JsonString set to the body and TokenAuthenticated true, while a 404 gives only
        /// WSThrewException.
        /// </summary>
        public async Task ExecuteWebClientCall(string url, UsernameTokenDto usernameTokenDto, Action<WSJsonDto> callback)
        {
            // The client is disposed when the method returns, so the headers added below belong to
            // this request only.
            using var httpClient = new HttpClient();
            // One-minute timeout; when it runs out, HttpClient raises TaskCanceledException, which
            // is reported as a connection failure, as is a host that cannot be reached.
            httpClient.Timeout = new TimeSpan(0, 1, 0);
            
            // Login calls pass null here, so they go out with no Authorization header.
            if (usernameTokenDto != null)
            {
                // This is null when Username or Token is null. UTF8.GetBytes then throws
                // ArgumentNullException, and because this runs before the try block, it escapes to
                // the caller without a callback.
                string usernameToken = usernameTokenDto.GetUsernameTokenString();
                // Example: username "user" and token "t1" give "user:t1", which is sent as "Basic
                // dXNlcjp0MQ==".
                string usernameTokenBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(usernameToken));
                string authKey = "Basic " + usernameTokenBase64;
                httpClient.DefaultRequestHeaders.Add("Authorization", authKey);
            }

            // iOS yields "ios:" plus App.VersionCode, and any other OSType, Android included,
            // yields "android:" plus the same code.
            httpClient.DefaultRequestHeaders.Add("VersionCode", App.OSType == EnumOSType.iOS ? "ios:" + App.VersionCode : "android:" + App.VersionCode);

            httpClient.DefaultRequestHeaders.Add("MobileAppName", "RallaTix");

            // Only the flag for the branch taken is set, and the others stay false. JsonString
            // stays null except on the success path, so callers must check the flags before
            // parsing it.
            var wsJsonDto = new WSJsonDto();

            try
            {
                // Only failures to connect or time out leave this call by exception; an error
                // status comes back as a normal response and is handled below.
                using var response = await httpClient.GetAsync(url).ConfigureAwait(false);
                IEnumerable<string> valuesReturned;
                // The version header is checked before the status code, so it wins even on a 500
                // response. Any other error status is reported as the service throwing.
                if (response.Headers.TryGetValues("AppVersionNotSupported", out valuesReturned))
                {
                    wsJsonDto.AppVersionNotSupported = true;
                    callback(wsJsonDto);
                }
                else if (!response.IsSuccessStatusCode)
                {
                    wsJsonDto.WSThrewException = true;
                    callback(wsJsonDto);
                }
                else if (response.IsSuccessStatusCode)
                {
                    // A failure while reading the body still reaches the callback, with
                    // JsonParserException and TokenAuthenticated both set and JsonString left
                    // null.
                    try
                    {
                        wsJsonDto.JsonString = await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception)
                    {
                        wsJsonDto.JsonParserException = true;
                    }
                    wsJsonDto.TokenAuthenticated = true;
                    callback(wsJsonDto);
                }
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is HttpRequestException)
            {
                wsJsonDto.WSConnectionFailed = true;
                callback(wsJsonDto);
            }
        }

        /// <summary>
        /// Uses the same headers and classification as ExecuteWebClientCall, but sends a POST with
        /// postDto as the body.
        /// </summary>
        public async Task ExecutePostWebClientCall(string url, object postDto, UsernameTokenDto usernameTokenDto, Action<WSJsonDto> callback)
        {

            using var httpClient = new HttpClient();
            httpClient.Timeout = new TimeSpan(0, 1, 0);
            if (usernameTokenDto != null)
            {
                string usernameToken = usernameTokenDto.GetUsernameTokenString();
                string usernameTokenBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(usernameToken));
                string authKey = "Basic " + usernameTokenBase64;
                httpClient.DefaultRequestHeaders.Add("Authorization", authKey);
            }

            httpClient.DefaultRequestHeaders.Add("VersionCode", App.OSType == EnumOSType.iOS ? "ios:" + App.VersionCode : "android:" + App.VersionCode);

            httpClient.DefaultRequestHeaders.Add("MobileAppName", "RallaTix");

            // A null postDto posts this empty StringContent, which carries the default text/plain
            // content type rather than JSON.
            var content = new StringContent("");
            if (postDto != null)
            {
                content = new StringContent(JsonConvert.SerializeObject(postDto), Encoding.UTF8, "application/json");
            }

            var wsJsonDto = new WSJsonDto();

            try
            {
                using var response = await httpClient.PostAsync(url, content).ConfigureAwait(false);
                IEnumerable<string> valuesReturned;
                if (response.Headers.TryGetValues("AppVersionNotSupported", out valuesReturned))
                {
                    wsJsonDto.AppVersionNotSupported = true;
                    callback(wsJsonDto);
                }
                else if (!response.IsSuccessStatusCode)
                {
                    wsJsonDto.WSThrewException = true;
                    callback(wsJsonDto);
                }
                else if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        wsJsonDto.JsonString = await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception)
                    {
                        wsJsonDto.JsonParserException = true;
                    }
                    wsJsonDto.TokenAuthenticated = true;
                    callback(wsJsonDto);
                }
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is HttpRequestException)
            {
                wsJsonDto.WSConnectionFailed = true;
                callback(wsJsonDto);
            }
        }
    }
}
