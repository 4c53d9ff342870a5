/*
 * Holds a business line's Id and Name along with Row, ResetBranchDropDown and an optional
 * PreviousId.
 */
namespace ElraTia.Dtos
{
    public class BusinessLineDto
    {
        public BusinessLineDto()
        {
        }

        /// <summary>
        /// Sets only Id and Name, so Row, ResetBranchDropDown and PreviousId stay 0, false and
        /// null.
        /// </summary>
        public BusinessLineDto(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public int Row { get; set; }
        public bool ResetBranchDropDown { get; set; }
        public int? PreviousId { get; set; }
    }
}
