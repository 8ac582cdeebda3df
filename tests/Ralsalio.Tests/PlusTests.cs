using Ralsalio.Plus;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// Plus (001): what the arguments of a start mean (Startup.Main and the launches of the other
    /// parts hand them to App, which opens that window).
    /// </summary>
    public class PlusTests
    {
        public PlusTests()
        {
            TestEnv.Init();
        }

        [Theory]
        [InlineData(null, StartWindow.Gallery)]
        [InlineData("", StartWindow.Gallery)]
        [InlineData("Search", StartWindow.Search)]
        [InlineData("Directory", StartWindow.Directory)]
        [InlineData(@"C:\Cards\Jane Citizen.ASTR", StartWindow.CardFile)]
        [InlineData("AB12CD", StartWindow.Card)]
        public void StartArguments_ChooseTheWindow(string Argument, StartWindow Expected)
        {
            string[] Args = Argument == null ? new string[0] : new[] { Argument };

            Assert.Equal(Expected, StartArguments.Window(Args));
        }
    }
}
