/*
 * Holds the ambassador login result. On failure only an inherited flag is set, and the other
 * fields keep their defaults.
 */
namespace ElraTia.Dtos
{
    public class LoginDto:AuthenticationResponseDto
    {
        public bool Success { get; set; }
        public string Token { get; set; }
        public string Username { get; set; }
        public string Fullname { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// UserId is a non-nullable long, so a reply without it deserializes to 0.
        /// </summary>
        public long UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
