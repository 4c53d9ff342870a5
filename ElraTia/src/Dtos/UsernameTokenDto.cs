/*
 * Pairs a username with its session token, which RestWebClient encodes into a Basic Authorization
 * header.
 */
namespace ElraTia.Dtos
{
    public class UsernameTokenDto
    {
        public string Username { get; set; }
        public string Token { get; set; }
        public UsernameTokenDto(string username, string token)
        {
            Username = username;
            Token = token;
        }

        /// <summary>
        /// Returns "username:token", for example "user" and "t1" give "user:t1". It returns null if
        /// either part is null.
        /// </summary>
        public string GetUsernameTokenString()
        {
            if (Username != null && Token != null)
            {
                return Username + ":" + Token;
            }
            return null;
        }
    }
}
