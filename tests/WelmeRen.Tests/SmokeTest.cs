using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace WelmeRen.Tests
{
    public class SmokeTest
    {
        [Fact]
        public void Smoke() { Assert.Equal(3.5, WelmeRen.Beans.BeanHelper.StringToDouble("3.5")); }
    }
}
