/*
 * Holds a branch entry in GetBranchesResultDto.Branches, with an Id, a Name and a Row value.
 */
namespace ElraTia.Dtos
{
    public class BranchDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Row { get; set; }
    }
}
