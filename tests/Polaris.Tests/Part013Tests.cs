using Xunit;

namespace Polaris.Tests
{
    public class Part013Tests
    {
        [Fact]
        public void Placeholder() { Assert.True(true); }
    }
}
