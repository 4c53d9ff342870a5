/*
 * Holds the result of GetBranchesForBusinessLine: the inherited status flags plus the list of
 * branches.
 */
using System.Collections.Generic;

namespace ElraTia.Dtos
{
    public class GetBranchesResultDto : AuthenticationResponseDto
    {
        public List<BranchDto> Branches { get; set; }
    }
}
