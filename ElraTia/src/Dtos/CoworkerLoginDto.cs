/*
 * Holds the coworker login result deserialized from the service's JSON. On failure only an
 * inherited flag is set, and the fields below stay null or false.
 */
namespace ElraTia.Dtos
{
    public class CoworkerLoginDto : AuthenticationResponseDto
    {
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public string Token { get; set; }
        public string Username { get; set; }
        public string Fullname { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// UserId is nullable here, unlike LoginDto.UserId, so a reply without an id leaves it null
        /// instead of 0.
        /// </summary>
        public long? UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
