/*
 * Holds the raw result of a RestWebClient call: the status flags plus the response body, which
 * stays null unless a success response was read.
 */
namespace ElraTia.Dtos
{
    public class WSJsonDto : AuthenticationResponseDto
    {
        public string JsonString { get; set; }
    }
}
