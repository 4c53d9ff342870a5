/*
 * Declares login input validation, returning a bool paired with a string.
 */
using System;

namespace ElraTia.Services.Interfaces
{
    public interface IUserService
    {
        Tuple<bool, string> ValidateLogin(string username, string password);
    }
}
