using Xunit;

namespace DorteRel.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void FirstLaunch_ShowsFirstPageThenLogin()
        {
            using var session = new PhoneSession();
            Assert.Contains("== FirstPage", session.Screen);
            Assert.Contains("Go To Login >", session.Screen);

            string screen = session.Do("tap Cancel", "tap Go To Login >");

            Assert.Contains("== LoginPage", screen);
            Assert.Contains("(Login) disabled", screen);
        }
    }
}
