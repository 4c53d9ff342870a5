/*
 * Holds the result of GetQuestionsForVideoCategory: the inherited status flags plus the questions
 * as plain strings.
 */
using System.Collections.Generic;

namespace ElraTia.Dtos
{
    public class GetQuestionsForVideoCategoryDto : AuthenticationResponseDto
    {
        public List<string> Questions { get; set; }
    }
}
