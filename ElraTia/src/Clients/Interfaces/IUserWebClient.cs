/*
 * Declares the ambassador and coworker logins, which take a base url and credentials and hand
 * their typed result to a callback instead of returning it.
 */
using System;
using System.Threading.Tasks;
using ElraTia.Dtos;

namespace ElraTia.Clients.Interfaces
{
    public interface IUserWebClient
    {
        Task AmbassadorLogin(string url, string username, string password, Action<LoginDto> callback);
        Task CoworkerLogin(string url, string username, string password, Action<CoworkerLoginDto> callback);
    }
}
