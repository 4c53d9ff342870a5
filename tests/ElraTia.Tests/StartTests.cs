/*
 * Checks that the app starts with a container and a splash screen that ignores Back, then shows
 * the ambassador sign-in after 2.5 s.
 */
using Xunit;

namespace ElraTia.Tests
{
    public class StartTests : DeviceTest
    {
        public StartTests(ServerFixture server) : base(server) { }

        [Fact]
        public void Start_ShowsTheSplashIgnoringBackThenTheAmbassadorSignIn()
        {
            Assert.NotNull(App.Container);
            Assert.Contains("SplashActivity", Run("back"));

            Assert.Contains("LoginActivity", Run("wait 2.5"));
        }
    }
}
