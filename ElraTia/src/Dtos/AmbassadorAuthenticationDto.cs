/*
 * Holds the credentials posted as JSON by AmbassadorLogin; the property names become the JSON
 * keys.
 */
namespace ElraTia.Dtos
{
    public class AmbassadorAuthenticationDto
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
