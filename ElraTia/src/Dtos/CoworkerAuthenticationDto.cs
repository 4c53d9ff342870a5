/*
 * Holds the body posted by CoworkerLogin; its three properties become the JSON keys.
 */
namespace ElraTia.Dtos
{
    public class CoworkerAuthenticationDto
    {
        public string CoworkerUsername { get; set; }
        public string Password { get; set; }
        public  int RecorderVersion { get; set; }
    }
}
