/*
 * Holds a category entry in GetCategoriesResultDto.Categories, with an Id, a Name and a Row value.
 */
namespace ElraTia.Dtos
{
    public class CategoryDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Row { get; set; }
    }
}
