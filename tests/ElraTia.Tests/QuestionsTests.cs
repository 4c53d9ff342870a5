/*
 * Drives the questions screen reached through Steps.ToQuestions. It covers the numbered question
 * text, the permissions Record asks for, empty and failed loads with tap-to-retry, a denied or
 * cancelled permission, and the thank-you screen's two exits.
 */
using System.Linq;
using Xunit;

namespace ElraTia.Tests
{
    public class QuestionsTests : DeviceTest
    {
        public QuestionsTests(ServerFixture server) : base(server) { }

        [Fact]
        public void Questions_AreNumberedAndRecordAsksForThePermissionsThenOpensTheVideoScreen()
        {
            SignIn();
            // The server sends each question without a number or period. The screen numbers them
            // and adds a period and a blank line after each; the dump shows the breaks escaped as
            // \n.
            Assert.Contains("tvQuestions  TextView  \"1. Describe a typical day at work.\\n\\n2. Share what you enjoy most about your work.\\n\\n\"", Run(Steps.ToQuestions));

            Assert.Contains("permission prompt: android.permission.RECORD_AUDIO, android.permission.READ_PHONE_STATE", Run("tap btnRecord"));
            Assert.Contains("== VideoActivity ==", Run("allow"));
        }

        [Theory]
        [InlineData("Open Message", false, "There are no questions for this category.", "There are no questions for this category.")]
        [InlineData("Day on the Job", true, "The questions could not be loaded. Tap here to try again.", "1. Describe a typical day at work.")]
        public void Questions_NoneOrAFailureShowTheirTextAndATapRetriesAFailure(string category, bool failing, string shown, string afterTap)
        {
            SignIn();
            // Runs every step except Continue, with the category swapped, so FailAll can be set
            // before the questions load.
            Run(Steps.ToQuestions.SkipLast(1).Select(c => c.Replace("Day on the Job", category)).ToArray());
            RallaTixServer.Server.FailAll = failing;
            // FailAll is reset in finally so the retry tap and later tests reach a working server.
            try { Assert.Contains("tvQuestions  TextView  \"" + shown, Run("tap btnContinue")); }
            finally { RallaTixServer.Server.FailAll = false; }

            // With no questions the tap changes nothing; after a failure it reloads and shows the
            // first question.
            Assert.Contains("tvQuestions  TextView  \"" + afterTap, Run("tap tvQuestions"));
        }

        /// <summary>A cancelled request answers with no results, which counts as a denial.</summary>
        [Theory]
        [InlineData("deny")]
        [InlineData("cancel")]
        public void Record_ADeniedPermission_ToastsAndLeavesRecordUsable(string answer)
        {
            SignIn();
            Run(Steps.ToQuestions);

            var screen = Run("tap btnRecord", answer);
            Assert.Contains("== VideoExplainActivity ==", screen);
            Assert.Contains("toast \"Permission denied\"", screen);
            // The record button is still listed with no disabled or hidden mark.
            Assert.Contains("btnRecord  ImageButton\n", screen);
        }

        [Theory]
        [InlineData("btn_activity_thank_you_main_menu", "== MainActivity ==", "== LoginActivity ==", "amy")]
        [InlineData("btn_activity_thank_you_logout", "== LoginActivity ==", "(no activity)", null)]
        public void ThankYou_IgnoresBackThenLeadsToTheMainScreenOrLogsOut(string button, string opens, string thenBack, string user)
        {
            SignIn();
            Run(Steps.ToQuestions);
            // Records for about 1.5 s and saves. Back on the thank-you screen leaves it where it
            // is.
            var screen = Run("tap btnRecord", "allow", "tap rpbvDefinedRecord", "wait 1.5", "tap rpbvDefinedRecord", "tap btnSave", "back");

            Assert.Contains("== ThankYouActivity ==", screen);
            Assert.Contains(opens, Run("tap " + button));
            // Main menu keeps amy signed in while logout clears the name; both clear the current
            // file.
            Assert.Equal((user, null), (App.UserName, App.FileName));
            // Back from the main screen reaches the login screen beneath it; after logout no
            // activity is left.
            Assert.Contains(thenBack, Run("back"));
        }
    }
}
