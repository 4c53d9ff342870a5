/*
 * Holds the result of GetVideoCategories: the inherited status flags plus the list of categories.
 */
using System.Collections.Generic;

namespace ElraTia.Dtos
{
    public class GetCategoriesResultDto : AuthenticationResponseDto
    {
        public List<CategoryDto> Categories { get; set; } 
    }
}
