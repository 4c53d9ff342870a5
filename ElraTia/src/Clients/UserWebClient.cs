/*
 * Logs ambassadors and coworkers in by posting credentials through the inherited
 * ExecutePostWebClientCall with no username token. The resulting WSJsonDto is turned into the
 * typed login result handed to the caller's callback. Both methods map it the same way: a
 * connection, service or version flag produces an otherwise empty result carrying only that flag.
 * Any other outcome deserializes the body and stamps the supplied username on it. The caller's
 * callback runs inside RestWebClient's callback, on whatever thread that one uses.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ElraTia.Clients.Interfaces;
using ElraTia.Dtos;

namespace ElraTia.Clients
{
    public class UserWebClient : RestWebClient, IUserWebClient
    {
        /// <summary>
        /// Posts the credentials to the base url followed by
        /// "/authenticationv2/AuthenticateAmbassador", then maps the reply to a LoginDto.
        /// </summary>
        public async Task AmbassadorLogin(string url, string username, string password, Action<LoginDto> callback)
        {
            string authenticateAmbassadorUrl = url + "/authenticationv2/AuthenticateAmbassador";

            var ambassadorAuthenticationDto = new  AmbassadorAuthenticationDto
                {
                    Username = username,
                    Password = password
                };

            await this.ExecutePostWebClientCall(authenticateAmbassadorUrl, ambassadorAuthenticationDto, null, wsJsonDto =>
            {
                var loginDto = new LoginDto();
                // RestWebClient sets at most one of these three flags, so each branch copies
                // exactly that flag onto the fresh LoginDto.
                if (wsJsonDto.WSConnectionFailed)
                {
                    loginDto.WSConnectionFailed = true;
                }
                else if (wsJsonDto.WSThrewException)
                {
                    loginDto.WSThrewException = true;
                }
                else if (wsJsonDto.AppVersionNotSupported)
                {
                    loginDto.AppVersionNotSupported = true;
                }
                else
                {
                    // On success the fresh LoginDto is replaced entirely. Its flags therefore come
                    // from the JSON body, and the TokenAuthenticated or JsonParserException set by
                    // RestWebClient is not carried over.
                    loginDto = JsonConvert.DeserializeObject<LoginDto>(wsJsonDto.JsonString);
                    // The username comes from the argument and overrides any value in the response
                    // body.
                    loginDto.Username = username;
                }
                callback(loginDto);
            });
        }

        /// <summary>
        /// Runs the same flow for coworkers against "/account/AuthenticateCoworkerToken" and maps
        /// the reply to a CoworkerLoginDto.
        /// </summary>
        public async Task CoworkerLogin(string url, string username, string password, Action<CoworkerLoginDto> callback)
        {
            string coworkerLoginUrl = url + "/account/AuthenticateCoworkerToken";

            // RecorderVersion is always sent as 5 from here.
            var coworkerAuthenticationDto = new CoworkerAuthenticationDto
            {
                CoworkerUsername = username,
                Password = password,
                RecorderVersion = 5
            };

            await this.ExecutePostWebClientCall(coworkerLoginUrl, coworkerAuthenticationDto, null, wsJsonDto =>
            {
                var loginDto = new CoworkerLoginDto();
                if (wsJsonDto.WSConnectionFailed)
                {
                    loginDto.WSConnectionFailed = true;
                }
                else if (wsJsonDto.WSThrewException)
                {
                    loginDto.WSThrewException = true;
                }
                else if (wsJsonDto.AppVersionNotSupported)
                {
                    loginDto.AppVersionNotSupported = true;
                }
                else
                {
                    loginDto = JsonConvert.DeserializeObject<CoworkerLoginDto>(wsJsonDto.JsonString);
                    loginDto.Username = username;
                }

                callback(loginDto);
            });
        }
    }
}
