using System;
using System.Linq;
using DorteRel.Models;
using DorteRel.Services;
using Xamarin.Forms;
using Xunit;

namespace DorteRel.Tests
{
    /// <summary>
    /// The app's own WebService against the server stand-in: the answers the pages show.
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public void Calls_AnswerTheMessagesThePagesShow()
        {
            using var session = new PhoneSession();
            var service = new WebService();

            Assert.Equal("The user name or password is incorrect.", PhoneSession.Call(() => service.Login(PhoneSession.User, "nope")));
            Assert.Equal("No user is registered with the e-mail address nobody@example.com.", PhoneSession.Call(() => service.ForgotPassword("nobody@example.com")));

            // Without a token the user's own host refuses.
            Application.Current.Properties["User"] = "{\"UserId\":1,\"Token\":\"1.forged\",\"Host\":\"" + session.Url + "\"}";
            Assert.Null(PhoneSession.Call(() => service.GetObjects()));

            Assert.Equal("OK", PhoneSession.Call(() => service.Login(PhoneSession.User, PhoneSession.Password)));
            Assert.Equal(3, PhoneSession.Call(() => service.GetObjects()).Count);
            Assert.Equal("The IMEI 358480081523995 is already registered.", PhoneSession.Call(() => service.CreateObject("Again", "358480081523995", "GT300")));
        }

        [Fact]
        public void HistoryV1_FindsTheStopsAndDrivesOfTheRange()
        {
            using var session = new PhoneSession();
            var service = new WebService();
            PhoneSession.Call(() => service.Login(PhoneSession.User, PhoneSession.Password));

            // The seeded user's time zone is UTC; the van drove, stood 30 minutes, drove, stood an
            // hour and drove again in the last three hours.
            DateTime now = DateTime.UtcNow;
            HistoryResponse history = PhoneSession.Call(() => service.GetHistoryV1("358480081523995", now.AddHours(-4), now));

            Assert.Equal(36, history.routes.Count);
            Assert.Equal(new[] { "0 h 30 min 0 s", "1 h 0 min 0 s" }, history.stops.Select(s => s.duration));
            Assert.Equal(new[] { "0 h 40 min 0 s", "0 h 30 min 0 s", "0 h 20 min 0 s" }, history.drives.Select(d => d.duration));
            Assert.Equal(5400, history.stops_duration);
            Assert.Equal(5400, history.drives_duration_time);
            Assert.Equal(26.5, history.route_length);
            Assert.Equal(history.drives[0].dt_end, history.stops[0].dt_start);

            // A range before the first fix holds nothing.
            Assert.Empty(PhoneSession.Call(() => service.GetHistoryV1("358480081523995", now.AddHours(-10), now.AddHours(-5))).routes);
        }
    }
}
