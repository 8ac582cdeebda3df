using Xunit;

namespace Ralsalio.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() => Assert.True(true);
    }
}
