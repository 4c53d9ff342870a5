/*
 * Declares the calls that fetch a likeness release form, branches, video categories and category
 * questions. Each takes a base url and delivers its result through a callback instead of a value
 * on the returned task.
 */
using System;
using System.Threading.Tasks;
using ElraTia.Dtos;

namespace ElraTia.Clients.Interfaces
{
    public interface IRallaTixWebClient
    {
        Task GetLikenessReleaseForm(string url, Action<LikenessReleaseFormDto> callback);
        Task GetBranchesForBusinessLine(string url, int businessLineId, Action<GetBranchesResultDto> callback);
        Task GetVideoCategories(string url, int userTypeId, Action<GetCategoriesResultDto> callback);
        Task GetQuestionsForVideoCategory(string url, int categoryId, Action<GetQuestionsForVideoCategoryDto> callback);
    }
}
