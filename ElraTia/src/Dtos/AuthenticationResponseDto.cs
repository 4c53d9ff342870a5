/*
 * Holds the status flags inherited by the web result DTOs, all false by default. RestWebClient
 * sets at most one of the connection, service and version flags per call.
 */
namespace ElraTia.Dtos
{
    public class AuthenticationResponseDto
    {
        public bool TokenAuthenticated { get; set; }
        public bool WSConnectionFailed { get; set; }
        public bool WSThrewException { get; set; }
        public bool JsonParserException { get; set; }
        public bool AppVersionNotSupported { get; set; }
    }
}
