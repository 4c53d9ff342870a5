/*
 * Fetches a release-form text and three picker lists over HTTP GET through the inherited
 * ExecuteWebClientCall, sending no username token, so no Authorization header is added. Each
 * method builds its URL by appending a path and query to the given base url, then maps the
 * returned WSJsonDto onto its own result DTO. The mapping checks connection failure, then service
 * exception, then unsupported version, and copies only the first flag that is set. Only when none
 * is set is JsonString parsed into the payload. The caller gets the result through the callback
 * and not through the returned task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ElraTia.Clients.Interfaces;
using ElraTia.Dtos;

namespace ElraTia.Clients
{
    /// <summary>
    /// Fetches form text and picker data; every method reports through its callback.
    /// </summary>
    public class RallaTixWebClient : RestWebClient, IRallaTixWebClient
    {
        /// <summary>
        /// Returns the form text with its escaped line breaks turned into real ones, or a result
        /// with a single failure flag set and no text.
        /// </summary>
        public async Task GetLikenessReleaseForm(string url, Action<LikenessReleaseFormDto> callback)
        {
            string getLikenessReleaseFormUrl = url + "/Account/GetLikenessReleaseForm";
            
            // The lambda runs inside ExecuteWebClientCall, so awaiting this call waits until the
            // callback below has returned.
            await this.ExecuteWebClientCall(getLikenessReleaseFormUrl, null, wsJsonDto =>
            {
                var likenessReleaseForm = new LikenessReleaseFormDto();
                // The branch order decides the result when a response could match more than one
                // case, so reordering these checks changes which flag the caller sees.
                if (wsJsonDto.WSConnectionFailed)
                {
                    likenessReleaseForm.WSConnectionFailed = true;
                }
                else if (wsJsonDto.WSThrewException)
                {
                    likenessReleaseForm.WSThrewException = true;
                }
                else if (wsJsonDto.AppVersionNotSupported)
                {
                    likenessReleaseForm.AppVersionNotSupported = true;
                }
                else
                {
                    // The body is a JSON string literal, so the first and last characters (the
                    // quotes) are cut and escaped "\n" pairs become real line breaks, e.g.
                    // "\"a\\nb\"" becomes "a", newline, "b". A body shorter than two characters
                    // makes Substring throw.
                    likenessReleaseForm.LikenessReleaseForm = wsJsonDto.JsonString.Substring(1, wsJsonDto.JsonString.Length - 2).Replace("\\n", Environment.NewLine);
                }
                // Exactly one result object reaches the callback on every path shown, including
                // the failure paths.
                callback(likenessReleaseForm);
            });
        }

        public async Task GetBranchesForBusinessLine(string url, int businessLineId, Action<GetBranchesResultDto> callback)
        {
            // With base url "base" and id 7 this requests
            // "base/Video/GetBranchesForBusinessLineDisplayState?businessLineId=7"; a trailing
            // slash on url would give a double slash.
            string getBranchesForBusinessLineUrl = string.Format("{0}/Video/GetBranchesForBusinessLineDisplayState?businessLineId={1}", url, businessLineId);
            
            await this.ExecuteWebClientCall(getBranchesForBusinessLineUrl, null, wsJsonDto =>
            {
                // A new result is built per response and never reused, so flags from earlier calls
                // cannot carry over.
                var getBranchesResultDto = new GetBranchesResultDto();
                if (wsJsonDto.WSConnectionFailed)
                {
                    getBranchesResultDto.WSConnectionFailed = true;
                }
                else if (wsJsonDto.WSThrewException)
                {
                    getBranchesResultDto.WSThrewException = true;
                }
                else if (wsJsonDto.AppVersionNotSupported)
                {
                    getBranchesResultDto.AppVersionNotSupported = true;
                }
                else
                {
                    // Branches stays null on any failure path; callers must check the flags first.
                    getBranchesResultDto.Branches = JsonConvert.DeserializeObject<List<BranchDto>>(wsJsonDto.JsonString);
                }
                // The caller must read the flags before Branches, because Branches is left null on
                // the failure paths.
                callback(getBranchesResultDto);
            });
        }

        public async Task GetVideoCategories(string url, int userTypeId, Action<GetCategoriesResultDto> callback)
        {
            // The user type id picks which categories the service returns, e.g. userTypeId 2 gives
            // "...GetVideoTypes?userTypeId=2".
            string getVideoTypesUrl = string.Format("{0}/Video/GetVideoTypes?userTypeId={1}", url, userTypeId);
            
            await this.ExecuteWebClientCall(getVideoTypesUrl, null, wsJsonDto =>
            {
                var getCategoriesResultDto = new GetCategoriesResultDto();
                if (wsJsonDto.WSConnectionFailed)
                {
                    getCategoriesResultDto.WSConnectionFailed = true;
                }
                else if (wsJsonDto.WSThrewException)
                {
                    getCategoriesResultDto.WSThrewException = true;
                }
                else if (wsJsonDto.AppVersionNotSupported)
                {
                    getCategoriesResultDto.AppVersionNotSupported = true;
                }
                else
                {
                    // Deserialization runs on the raw body, so malformed JSON throws out of the
                    // lambda and the callback is never reached.
                    var categories = JsonConvert.DeserializeObject<List<CategoryDto>>(wsJsonDto.JsonString);
                    // The first category the service returns is always dropped, so the list shown
                    // is one shorter than the response; an empty list makes RemoveAt throw.
                    categories.RemoveAt(0);
                    // The shortened list is stored, not the full response.
                    getCategoriesResultDto.Categories = categories;
                }
                callback(getCategoriesResultDto);
            });
        }

        /// <summary>
        /// Follows the same flag-then-parse mapping as the methods above, yielding the questions to
        /// show for one category.
        /// </summary>
        public async Task GetQuestionsForVideoCategory(string url, int categoryId, Action<GetQuestionsForVideoCategoryDto> callback)
        {
            // The category id is sent as the videoTypeId query parameter.
            string getQuestionsForVideoTypeUrl = string.Format("{0}/Video/GetQuestionsForVideoType?videoTypeId={1}", url, categoryId);
            
            await this.ExecuteWebClientCall(getQuestionsForVideoTypeUrl, null, wsJsonDto =>
            {
                var getQuestionsForVideoCategoryDto = new GetQuestionsForVideoCategoryDto();
                if (wsJsonDto.WSConnectionFailed)
                {
                    getQuestionsForVideoCategoryDto.WSConnectionFailed = true;
                }
                else if (wsJsonDto.WSThrewException)
                {
                    getQuestionsForVideoCategoryDto.WSThrewException = true;
                }
                else if (wsJsonDto.AppVersionNotSupported)
                {
                    getQuestionsForVideoCategoryDto.AppVersionNotSupported = true;
                }
                else
                {
                    // Questions are plain strings in server order.
                    getQuestionsForVideoCategoryDto.Questions = JsonConvert.DeserializeObject<List<string>>(wsJsonDto.JsonString);
                }
                // On failure Questions stays null, so callers must test the flags first.
                callback(getQuestionsForVideoCategoryDto);
            });
        }
    }
}
