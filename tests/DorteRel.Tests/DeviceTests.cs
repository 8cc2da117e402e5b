/*
 * Drives the app end to end through PhoneSession, a simulated phone. Each test opens a session,
 * feeds it text commands such as tap, type, swipe and menu, and asserts on the screen text those
 * calls return, or on Output, where toasts land. Until waits for a text to appear. Restart
 * relaunches the app over the same stored data, which is how the later-start, broadcast and
 * log-out checks see what persists. Besides the screen, tests read shared static state afterwards:
 * the push plugin's tags, Application.Current.Properties and Services.Helper.myObjects.
 */
using System.IO;
using System.Text.Json.Nodes;
using Plugin.AzurePushNotification;
using Xamarin.Forms;
using Xunit;

namespace DorteRel.Tests
{
    /// <summary>
    /// The jobs from the start to the Shell and out again: first launch, tutorial, sign-in,
    /// register, forgot password, terms, later starts, broadcast dialog, log out.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void FirstLaunch_ShowsFirstPageThenLogin()
        {
            using var session = new PhoneSession();
            Assert.Contains("== FirstPage", session.Screen);
            Assert.Contains("Go To Login >", session.Screen);

            // A new session opens with the seeded broadcast dialog, as
            // Broadcast_ShowsOncePerBroadcast checks, so most tests close it before tapping
            // anything.
            session.CloseBroadcast();
            string screen = session.Do("tap Go To Login >");

            Assert.Contains("== LoginPage", screen);
            // Login stays disabled until chk_login is ticked; the sign-in test taps it while
            // disabled and it stays so.
            Assert.Contains("(Login) disabled", screen);
        }

        [Fact]
        public void Tutorial_LastImageOfTheFirstRunOpensLogin_HelpStays()
        {
            using var session = new PhoneSession();
            session.CloseBroadcast();
            string screen = session.Do("tap View Tutorial >");
            // The carousel index is zero-based: position 0 shows app-1.jpg and position 5 shows
            // app-6.jpg, so 13 is the last of the 14 pictures.
            Assert.Contains("carousel_tutorial: 0 of 14", screen);
            Assert.Contains("/Content/img/app_tutorials/app-1.jpg>", screen);

            Assert.Contains("app-6.jpg", session.Do("swipe carousel_tutorial 5"));
            session.Do("swipe carousel_tutorial 13");
            // On the first run, reaching the last picture moves on to login, read here through
            // Until rather than from the swipe's returned screen.
            Assert.Contains("== LoginPage", session.Until("== LoginPage"));

            session.Do("tap chk_login", "type txt_username " + PhoneSession.User, "type txt_password " + PhoneSession.Password, "tap Login");
            // Opened from the HELP menu after sign-in, the same carousel stays on its last picture
            // instead of going to login.
            session.Do("menu HELP", "swipe carousel_tutorial 13");
            Assert.Contains("carousel_tutorial: 13 of 14", session.Screen);
            Assert.Contains("[HELP]", session.Screen);
        }

        [Fact]
        public void SignIn_StoresTheUserRegistersThePushTagAndOpensTheShell()
        {
            using var session = new PhoneSession();
            session.CloseBroadcast();
            session.Do("tap Go To Login >", "tap Login");
            Assert.Contains("(Login) disabled", session.Screen);

            // With the box ticked but both fields empty, only a toast appears, and toasts are read
            // from Output rather than from the screen.
            session.Do("tap chk_login", "tap Login");
            Assert.Contains("TOAST Invalid username and password.", session.Output.ToString());

            string screen = session.Do("type txt_username " + PhoneSession.User, "type txt_password wrong", "tap Login");
            // A wrong password gets an alert instead, which must be dismissed with Cancel before
            // the next attempt.
            Assert.Contains("-- ALERT Warning: The user name or password is incorrect. Please contact our technical support", screen);

            screen = session.Do("tap Cancel", "type txt_password " + PhoneSession.Password, "tap Login");
            Assert.Contains("menu header: " + PhoneSession.User, screen);
            Assert.Contains("== ALL TRACKERS MAP", screen);
            // Sign-in registers exactly one push tag, the user name.
            Assert.Equal(new[] { PhoneSession.User }, CrossAzurePushNotification.Current.Tags);
            // The tracker pins appear only after the wait, not on the screen that first shows the
            // shell.
            Assert.Contains("pin Van 1(", session.Do("wait 2.5"));
        }

        [Fact]
        public void Register_ListsZonesChecksTheFieldsAndRefusesAKnownAddress()
        {
            using var session = new PhoneSession();
            session.CloseBroadcast();
            string screen = session.Do("tap Go To Login >", "tap REGISTER");
            Assert.Contains("(Sign up) disabled", screen);
            // The timezone picker starts with nothing chosen, shown as "-", and a filled list of
            // whatever length.
            Assert.Matches(@"pick_timezone: - \{\d+ items\}", screen);

            session.Do("tap chk_agreement", "type txt_email new.driver@example.com", "tap Sign up");
            // An address alone fails the field check; name and timezone are also needed, and Yes
            // confirms the submit.
            Assert.Contains("TOAST Invalid input parameters.", session.Output.ToString());

            screen = session.Do("type txt_name New Driver", "pick pick_timezone UTC+03:00", "tap Sign up", "tap Yes");
            Assert.Contains("-- ALERT Success: Your request was successfully submitted. Please check your email.", screen);
            Assert.Contains("== LoginPage", session.Do("tap OK"));

            // The same address a second time is refused, since the first request registered it.
            screen = session.Do("tap REGISTER", "tap chk_agreement", "type txt_email new.driver@example.com", "type txt_name New Driver",
                "pick pick_timezone UTC+03:00", "tap Sign up", "tap Yes");
            Assert.Contains("ALERT Warning: The e-mail address new.driver@example.com is already registered.", screen);

            screen = session.Do("tap Cancel", "tap Dalnovik User Agreement");
            // The agreement link opens the end-user agreement page in a web view.
            Assert.Contains("web: https://www.vendor.example/pages/end-user-agreement", screen);
        }

        [Fact]
        public void ForgotPassword_ChecksTheAddressAndShowsTheServersAnswer()
        {
            using var session = new PhoneSession();
            session.CloseBroadcast();
            session.Do("tap Go To Login >", "tap Forgot?", "tap Done");
            // An empty address gives only a toast; an unknown one is answered with a warning alert
            // carrying the server's message.
            Assert.Contains("TOAST Invalid email address.", session.Output.ToString());

            string screen = session.Do("type txt_email nobody@example.com", "tap Done", "tap Yes");
            Assert.Contains("ALERT Warning: No user is registered with the e-mail address nobody@example.com.", screen);

            // The seeded user name is also its registered e-mail address, so it passes as one
            // here.
            screen = session.Do("tap Cancel", "type txt_email " + PhoneSession.User, "tap Done", "tap Yes");
            Assert.Contains("ALERT Success: Your request was successfully submitted.", screen);
        }

        [Fact]
        public void Terms_ShowTheAgreementAndTheOverlayGoesOnceLoaded()
        {
            using var session = new PhoneSession();
            session.CloseBroadcast();
            string screen = session.Do("tap Go To Login >", "tap Terms and Conditions");
            Assert.Contains("== AGREEMENT", screen);
            Assert.Contains("web: https://www.vendor.example/pages/privacy-policy", screen);
            // The busy overlay is already gone in the screen returned for the tap, since the page
            // has loaded by then.
            Assert.DoesNotContain("(busy)", screen);
        }

        [Fact]
        public void LaterStarts_OpenTheShellForAStoredUser_AndWaitForTheNetwork()
        {
            using var session = new PhoneSession();
            session.CloseBroadcast();
            session.Do("tap Go To Login >");
            // After only reaching login, a restart comes back to LoginPage rather than FirstPage,
            // and no user is stored yet.
            Assert.Contains("== LoginPage", session.Restart());

            session.Do("tap chk_login", "type txt_username " + PhoneSession.User, "type txt_password " + PhoneSession.Password, "tap Login");
            // Signing in with chk_login ticked stores the user, so the next restart opens the
            // shell directly.
            Assert.Contains("menu header: " + PhoneSession.User, session.Restart());

            session.Do("network off");
            // With the network off, a stored user gets the no-internet screen, and Try again keeps
            // it there until the network returns.
            Assert.Contains("No internet connection", session.Restart());
            Assert.Contains("No internet connection", session.Do("tap Try again"));
            Assert.Contains("== ALL TRACKERS MAP", session.Do("network on", "tap Try again"));
        }

        [Fact]
        public void Broadcast_ShowsOncePerBroadcast()
        {
            using var session = new PhoneSession();
            // The broadcast's HTML message shows in a web view inside a dialog; after Cancel it
            // does not come back, even on restart.
            Assert.Contains("-- dialog\nweb: <p>Maintenance on Sunday", session.Until("-- dialog"));
            Assert.DoesNotContain("-- dialog", session.Do("tap Cancel"));
            Assert.DoesNotContain("-- dialog", session.Restart());

            // The platform publishes a newer broadcast.
            string seed = Path.Combine(session.Data, "seed.json");
            // To publish a newer broadcast, the build's seed is copied with one more entry into
            // the session's data folder, and the server is pointed at that copy before the
            // restart.
            var platform = JsonNode.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "seed.json")));
            platform["Broadcasts"].AsArray().Add(new JsonObject { ["Id"] = 3, ["msg"] = "<p>New maps</p>", ["created_at"] = "2026-12-12T09:00:00Z" });
            File.WriteAllText(seed, platform.ToJsonString());
            session.UseServer(seed);
            session.Restart();
            Assert.Contains("-- dialog\nweb: <p>New maps</p>", session.Until("-- dialog"));
        }

        [Fact]
        public void LogOut_UnregistersClearsTheUserAndShowsLogin()
        {
            using var session = new PhoneSession();
            // SignIn brings the session to the shell with a user stored.
            session.SignIn();
            string screen = session.Do("menu LOG OUT");

            Assert.Contains("== LoginPage", screen);
            // Log out undoes what sign-in stored: the push tag, the User and Settings properties
            // and the loaded objects, so a restart lands on login again.
            Assert.Empty(CrossAzurePushNotification.Current.Tags);
            Assert.False(Application.Current.Properties.ContainsKey("User"));
            Assert.False(Application.Current.Properties.ContainsKey("Settings"));
            Assert.Empty(Services.Helper.myObjects);
            Assert.Contains("== LoginPage", session.Restart());
        }
    }
}
