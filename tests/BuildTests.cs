using Xunit;

namespace DrawAutoNet.Tests
{
    public class BuildTests
    {
        [Fact]
        public void ScrambledStringsReturnTheirOwnName() => Assert.Equal("Kb", Resources.Strings.Kb());
    }
}
