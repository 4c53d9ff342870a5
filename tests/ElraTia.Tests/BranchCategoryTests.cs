/*
 * Each test signs in, drives the branch and category screen with text steps and checks the screen
 * text that Run returns. One test also checks the upload row that Continue writes to the app
 * database. Another turns on the server's static FailAll to get failure hints and then retries
 * them. The tests read a spinner's adapter directly to check where the hint sits.
 */
using System.Linq;
using Android.Widget;
using ElraTia.Droid;
using ElraTia.Gateways;
using Xunit;

namespace ElraTia.Tests
{
    public class BranchCategoryTests : DeviceTest
    {
        /// <summary>
        /// The expected item lists as the screen text shows them: quoted names joined by " | "
        /// after the word items.
        /// </summary>
        const string Categories = "items \"Customer Testimonial\" | \"Day on the Job\" | \"Open Message\"";
        const string FabrikamBranches = "items \"Fabrikam Denver\" | \"Fabrikam Austin\"";

        public BranchCategoryTests(ServerFixture server) : base(server) { }

        [Fact]
        public void BranchCategory_ListsTheUsersCategoriesAndTheLinesBranchesThenContinueWritesTheRow()
        {
            SignIn();
            Assert.Contains("spinnerCategory  CustomSpinner  shows hint \"Select a category\"  " + Categories, Run(Steps.ToBranchCategory));
            Assert.Contains("spinnerBranch  CustomSpinner  shows hint \"Select a branch\"  " + FabrikamBranches, Run("select spinnerBusinessLine Fabrikam"));

            Assert.Contains("== VideoExplainActivity ==", Run("select spinnerBranch Fabrikam Austin", "select spinnerCategory Day on the Job", "tap btnContinue"));
            var upload = new UploadGateway().GetUpload(App.FileName, Database.Connection);
            // Continue must have written the chosen branch and category as ids into the row for
            // the current file before the next screen opened.
            Assert.Equal((202, 12), (upload.BranchId, upload.VideoTypeId));
        }

        [Fact]
        public void Spinners_CountLeavesOutTheHintWhichShowsEmpty_ABranchTouchBeforeALineAlerts()
        {
            SignIn();
            var screen = Run(Steps.ToBranchCategory);
            var lines = Device.View<Spinner>("spinnerBusinessLine");
            // Position 4 is one past the four counted lines: the hint sits after the last real
            // item, Count leaves it out, and its view shows empty text with the hint set.
            var hint = (TextView)lines.Adapter.GetView(4, null, lines);

            Assert.Equal((4, "Select a business line"), (lines.Adapter.Count, lines.Adapter.GetItem(4).ToString()));
            Assert.Equal(("", "Select a business line"), (hint.Text, hint.Hint));
            // Before a business line is chosen, the branch adapter holds a single entry, and the
            // screen lists only the hint as its item.
            Assert.Equal(1, Device.View<Spinner>("spinnerBranch").Adapter.Count);
            Assert.Contains("spinnerBranch  CustomSpinner  shows hint \"Select a branch\"  items \"Select a branch\"", screen);
            Assert.Contains("dialog \"\": \"Please select a business line first.\"", Run("touch spinnerBranch"));
        }

        [Fact]
        public void FailureHints_RetryTheFetchOnTouch()
        {
            SignIn();
            // Every step but the last runs while the server still answers, so sign-in and the
            // earlier fetches succeed and only the last step and the line choice meet FailAll.
            Run(Steps.ToBranchCategory.SkipLast(1).ToArray());
            RallaTixServer.Server.FailAll = true;
            string screen;
            // FailAll is static, so the finally block resets it even when a step throws; otherwise
            // the later tests would see every route fail.
            try { screen = Run(Steps.ToBranchCategory.Last(), "select spinnerBusinessLine Fabrikam"); }
            finally { RallaTixServer.Server.FailAll = false; }

            Assert.Contains("spinnerBranch  CustomSpinner  shows hint \"Could not load branches. Tap to retry.\"", screen);
            Assert.Contains("spinnerCategory  CustomSpinner  shows hint \"Could not load categories. Tap to retry.\"", screen);
            screen = Run("touch spinnerBranch", "touch spinnerCategory");
            Assert.Contains(FabrikamBranches, screen);
            Assert.Contains(Categories, screen);
        }

        [Theory]
        [InlineData("", "Please select a business line.")]
        [InlineData("select spinnerCategory Day on the Job", "Please select a business line.")]
        [InlineData("select spinnerBusinessLine Fabrikam;select spinnerCategory Day on the Job", "Please select a branch.")]
        [InlineData("select spinnerBusinessLine Fabrikam;select spinnerBranch Fabrikam Austin", "Please select a category.")]
        public void Continue_NamesTheFirstMissingChoiceInScreenOrder(string choices, string message)
        {
            SignIn();
            Run(Steps.ToBranchCategory);

            // "".Split(';') yields one empty string, so the first row sends an empty step and then
            // taps Continue with nothing chosen.
            var screen = Run(choices.Split(';').Append("tap btnContinue").ToArray());
            // Staying on BranchCategoryActivity shows that Continue refused to move on; the error
            // text then names the first missing choice in screen order.
            Assert.Contains("== BranchCategoryActivity ==", screen);
            Assert.Contains("tvAddClientErrorMessage  TextView  \"" + message + "\"", screen);
        }
    }
}
