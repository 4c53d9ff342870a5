/*
 * Holds the result of GetLikenessReleaseForm: the inherited status flags plus the form text as a
 * single string.
 */
namespace ElraTia.Dtos
{
    public class LikenessReleaseFormDto : AuthenticationResponseDto
    {
        public string LikenessReleaseForm { get; set; }
    }
}
