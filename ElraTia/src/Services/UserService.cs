/*
 * Checks login input locally. It trims both fields and returns a success flag together with a
 * message naming whichever fields are blank.
 */
using System;
using Newtonsoft.Json;
using ElraTia.Models;
using ElraTia.Includes.Classes;
using ElraTia.Services.Interfaces;


namespace ElraTia.Services
{
    public class UserService : IUserService
    {
        public Tuple<bool, string> ValidateLogin(string username, string password)
        {
            // Check for empty strings
            username = username.Trim();
            // Both arguments must be non-null because Trim is called on each.
            password = password.Trim();

            Tuple<bool, string> ret = new Tuple<bool, string>(true, "");
            // Example: username "  " and password "x" trim to "" and "x", skip this branch and
            // return the username message.
            if (username.Length == 0 && password.Length == 0)
            {
                ret = new Tuple<bool, string>(false, "Please enter a username and password.");
            }
            else if (username.Length == 0)
            {
                ret = new Tuple<bool, string>(false, "Please enter a username.");
            }
            else if (password.Length == 0)
            {
                ret = new Tuple<bool, string>(false, "Please enter a password.");
            }
            return ret;
        }
    }
}
