/*
 * Declares GET and POST calls that report their outcome as flags on a WSJsonDto passed to a
 * callback, with an optional username token for authorization.
 */
using System;
using System.Threading.Tasks;
using ElraTia.Dtos;

namespace ElraTia.Clients.Interfaces
{
    public interface IRestWebClient
    {
        Task ExecuteWebClientCall(string url, UsernameTokenDto usernameTokenDto, Action<WSJsonDto> callback);

        Task ExecutePostWebClientCall(string url, object postDto, UsernameTokenDto usernameTokenDto, Action<WSJsonDto> callback);
    }
}
