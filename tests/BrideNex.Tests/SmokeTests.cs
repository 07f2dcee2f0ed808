using Xunit;

namespace BrideNex.Tests
{
  public class SmokeTests
  {
    [Fact]
    public void Runs()
    {
      Assert.True(true);
    }
  }
}
