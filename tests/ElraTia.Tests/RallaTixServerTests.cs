/*
 * Calls the core library's web clients directly against the services the fixture hosts, without a
 * device. Each client method reports through a callback, and Call turns that callback into an
 * awaitable result. App.OSType and App.VersionCode are set for every test because the clients send
 * them, as the version test shows. Dispose clears Server.FailAll, a static flag that other test
 * classes also use.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElraTia.Clients;
using ElraTia.Dtos;
using ElraTia.Enums;
using ElraTia.Includes.Classes;
using RallaTixServer;
using Xunit;

namespace ElraTia.Tests
{
    /// <summary>
    /// The core library's clients against the stand-in services, as the app calls them.
    /// </summary>
    public class RallaTixServerTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly UserWebClient _users = new UserWebClient();
        private readonly RallaTixWebClient _rallaTix = new RallaTixWebClient();

        private readonly ServerFixture _fixture;

        public RallaTixServerTests(ServerFixture fixture)
        {
            _fixture = fixture;
            App.OSType = EnumOSType.Android;
            App.VersionCode = "1.0";
        }

        public void Dispose()
        {
            Server.FailAll = false;
        }

        /// <summary>
        /// Passes a callback that stores its argument, awaits the call's task, then returns what
        /// was stored. If the callback never ran, the result is default, which is null for these
        /// DTO classes.
        /// </summary>
        private static async Task<T> Call<T>(Func<Action<T>, Task> call)
        {
            T result = default;
            await call(r => result = r);
            return result;
        }

        /// <summary>
        /// Ambassadors sign in at the ambassador URL and report Success; coworkers sign in at the
        /// RallaTix URL and report HasError. Each kind is therefore checked with its own flags.
        /// </summary>
        private Task<LoginDto> Amy(string password) => Call<LoginDto>(cb => _users.AmbassadorLogin(Config.AMBASSADOR_WS_URL, "amy", password, cb));

        private Task<CoworkerLoginDto> Carl(string password) => Call<CoworkerLoginDto>(cb => _users.CoworkerLogin(Config.RALLATIX_WS_URL, "carl", password, cb));

        [Fact]
        public async Task KnownUsersSignInWithANewToken()
        {
            var amy = await Amy("secret1");
            Assert.True(amy.Success);
            Assert.Equal(("amy", "Amy Archer", "Amy", "Archer", "amy@company.example", 1001L), (amy.Username, amy.Fullname, amy.FirstName, amy.LastName, amy.Email, amy.UserId));
            var carl = await Carl("secret3");
            Assert.False(carl.HasError);
            Assert.Equal(("carl", "Carl Carter", "carl@company.example", (long?)3001), (carl.Username, carl.Fullname, carl.Email, carl.UserId));
            Assert.NotEmpty(amy.Token);
            Assert.NotEqual(amy.Token, carl.Token);
            // A second sign-in by the same user gets a different token, so a new token is issued
            // on each sign-in.
            Assert.NotEqual(amy.Token, (await Amy("secret1")).Token);
        }

        [Fact]
        public async Task WrongPasswordIsRefused()
        {
            var amy = await Amy("secret3");
            // A wrong password is a plain refusal: neither success nor any error flag is set.
            Assert.False(amy.Success || amy.WSThrewException || amy.AppVersionNotSupported);
            var carl = await Carl("secret1");
            Assert.True(carl.HasError);
            Assert.NotEmpty(carl.ErrorMessage);
        }

        [Fact]
        public async Task VersionBelowLowestIsNotSupported()
        {
            App.VersionCode = "0.9";
            Assert.True((await Amy("secret1")).AppVersionNotSupported);
            Assert.True((await Carl("secret3")).AppVersionNotSupported);
            Assert.True((await Call<LikenessReleaseFormDto>(cb => _rallaTix.GetLikenessReleaseForm(Config.RALLATIX_WS_URL, cb))).AppVersionNotSupported);
            // "1" passes just as "1.0" does, after "0.9" was refused for both sign-ins and the
            // form.
            App.VersionCode = "1";
            Assert.True((await Amy("secret1")).Success);
        }

        [Fact]
        public async Task FailingServiceThrew()
        {
            // With FailAll set every call errors, and the clients report this as WSThrewException.
            Server.FailAll = true;
            Assert.True((await Amy("secret1")).WSThrewException);
            Assert.True((await Carl("secret3")).WSThrewException);
        }

        [Fact]
        public async Task AnotherErrorStatusThrew_AndAnUnreachableServiceFailedToConnect()
        {
            // An unknown path returns an error status, also reported as WSThrewException; a closed
            // port is reported as WSConnectionFailed instead.
            Assert.True((await Call<LoginDto>(cb => _users.AmbassadorLogin(_fixture.BaseUrl + "/none", "amy", "secret1", cb))).WSThrewException);
            Assert.True((await Call<LikenessReleaseFormDto>(cb => _rallaTix.GetLikenessReleaseForm(_fixture.BaseUrl + "/none", cb))).WSThrewException);
            Assert.True((await Call<LoginDto>(cb => _users.AmbassadorLogin(ServerFixture.ClosedUrl, "amy", "secret1", cb))).WSConnectionFailed);
            Assert.True((await Call<LikenessReleaseFormDto>(cb => _rallaTix.GetLikenessReleaseForm(ServerFixture.ClosedUrl, cb))).WSConnectionFailed);
        }

        [Fact]
        public async Task ReleaseTextHasLineBreaks()
        {
            var form = await Call<LikenessReleaseFormDto>(cb => _rallaTix.GetLikenessReleaseForm(Config.RALLATIX_WS_URL, cb));
            // The form's line breaks arrive as Environment.NewLine.
            Assert.StartsWith("LIKENESS RELEASE" + Environment.NewLine + Environment.NewLine + "I give", form.LikenessReleaseForm);
        }

        [Fact]
        public async Task PickerDataComesFromTheDataFile()
        {
            // The numeric arguments are ids looked up in the data file: 2 yields its two Fabrikam
            // branches in file order, 3 yields categories 31 and 32, and 12 yields two questions.
            var branches = await Call<GetBranchesResultDto>(cb => _rallaTix.GetBranchesForBusinessLine(Config.RALLATIX_WS_URL, 2, cb));
            Assert.Equal(new[] { "Fabrikam Denver", "Fabrikam Austin" }, branches.Branches.Select(b => b.Name));
            var categories = await Call<GetCategoriesResultDto>(cb => _rallaTix.GetVideoCategories(Config.RALLATIX_WS_URL, 3, cb));
            Assert.Equal(new[] { 31, 32 }, categories.Categories.Select(c => c.Id));
            var questions = await Call<GetQuestionsForVideoCategoryDto>(cb => _rallaTix.GetQuestionsForVideoCategory(Config.RALLATIX_WS_URL, 12, cb));
            Assert.Equal(new[] { "Describe a typical day at work", "Share what you enjoy most about your work" }, questions.Questions);
        }
    }
}
