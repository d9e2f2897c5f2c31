using Xunit;

namespace GuestMobileApp.Tests
{
    public class FirstRunTests
    {
        [Fact]
        public void TutorialThenLoginThenStoreLocator()
        {
            using var phone = new Phone();
            Assert.Contains("TutorialPage", phone.Screen);
            Assert.Contains("[GOT IT]", phone.Screen);

            Assert.Contains("LoginPage", phone.Do("tap \"GOT IT\""));
            var locator = phone.Do("tap Skip");
            Assert.Contains("StoreCityZipPage", locator);
            Assert.Contains("tabs: [City or Zip] | Current Location", locator);
        }
    }
}
