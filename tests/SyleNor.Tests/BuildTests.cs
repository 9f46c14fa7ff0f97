using Xunit;

namespace SyleNor.Tests
{
    public class BuildTests
    {
        [Fact]
        public void LibraryAssemblyLoads()
        {
            Assert.Equal("SyleNor", System.Reflection.Assembly.Load("SyleNor").GetName().Name);
        }
    }
}
