/*
 * Unit checks on the models and helpers behind the history, settings and time pages, built from
 * plain objects without a session. They cover how HistoryModel orders and localises history rows
 * and copies the summary totals. They also cover how UserSetting reads its comma-separated unit
 * string and spots changes, and the time-zone text written at registration and read back by the
 * history page. The last checks are battery parsing in PreProcess and the duration strings of the
 * history list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorteRel.Models;
using DorteRel.Services;
using DorteRel.Views;
using Xunit;

namespace DorteRel.Tests
{
    /// <summary>
    /// The rules the history, settings and time pages rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Builds a fix at a given minute past ten UTC with the given speed and a fixed position,
        /// so only time and speed vary between fixes.
        /// </summary>
        static GPSObjectInfo Fix(int minute, double speed)
        {
            return new GPSObjectInfo { dt_tracker = new DateTime(2026, 1, 1, 10, minute, 0, DateTimeKind.Utc), speed = speed, lat = 54.0, lng = 25.0 };
        }

        [Fact]
        public void HistoryV1_ListsStartStopsDrivesAndEndInTimeOrder()
        {
            // Fixes at minutes 0, 30 and 59 give the first and last points. A drive from minute 10
            // to 40 and a stop from 40 to 45 lie between them.
            var routes = new List<GPSObjectInfo> { Fix(0, 0), Fix(30, 50), Fix(59, 0) };
            var response = new HistoryResponse
            {
                routes = routes,
                stops = new List<HistoryStop> { new HistoryStop { dt_start = Fix(40, 0).dt_tracker, dt_end = Fix(45, 0).dt_tracker, duration = "5 min" } },
                drives = new List<HistoryDrive> { new HistoryDrive { dt_start = Fix(10, 0).dt_tracker, dt_end = Fix(40, 0).dt_tracker, duration = "30 min" } },
                top_speed = 50,
                avg_speed = 40,
                drives_duration_time = 1800,
                stops_duration = 300,
                route_length = 20,
            };
            var model = new HistoryModel { Histories = routes };

            // On a phone eight hours west of the server's UTC.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // The old TZ value is kept first so the finally block can put it back even if
            // MakeHistoryDataV1 throws, and no later test runs in the shifted zone.
            UseTimeZone("America/Los_Angeles");
            try
            {
                // Only the detail rows are built under the shifted zone. Their times are turned
                // into local time, so the stop at 10:40 UTC becomes 02:40.
                model.MakeHistoryDataV1(response);
            }
            finally
            {
                UseTimeZone(zone);
            }
            // The summary copies the response's totals as they are, so it does not depend on the
            // time zone.
            model.MakeSummaryV1(response);

            // Rows come out in time order even though stops come before drives in the response:
            // start, the drive at minute 10, the stop at minute 40, then the end.
            Assert.Equal(new[] { RouteType.Start, RouteType.Moving, RouteType.Parking, RouteType.End }, model.HistoryDetails.Select(s => s.Route));
            Assert.Equal("5 min", model.HistoryDetails[2].Duration);
            Assert.Equal(new DateTime(2026, 1, 1, 2, 40, 0), model.HistoryDetails[2].From);
            Assert.Equal(50, model.Summary.TopSpeed);
            Assert.Equal(40, model.Summary.AverageSpeed);
            Assert.Equal(1800, model.Summary.MoveDuration);
            Assert.Equal(300, model.Summary.StopDuration);
            Assert.Equal(20, model.Summary.RouteLength);
        }

        /// <summary>
        /// Sets TZ and clears TimeZoneInfo's cache so that TimeZoneInfo.Local is read again from
        /// the new value. Passing null removes the variable.
        /// </summary>
        static void UseTimeZone(string zone)
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }

        /// <summary>
        /// Unit holds distance, capacity and temperature separated by commas. A missing or empty
        /// part falls back to km, l or c, and speed is mph only when distance is mi. The row ",g,"
        /// shows empty parts taking their defaults while a filled middle part is kept.
        /// </summary>
        [Theory]
        [InlineData(null, "km", "l", "c", "kph")]
        [InlineData("mi,g,f", "mi", "g", "f", "mph")]
        [InlineData(",g,", "km", "g", "c", "kph")]
        [InlineData("mi", "mi", "l", "c", "mph")]
        public void UserSetting_ReadsUnitsWithDefaults(string unit, string distance, string capacity, string temperature, string speed)
        {
            var setting = new UserSetting { Unit = unit };
            var units = setting.GetUnit();
            Assert.Equal(distance, units["unit_distance"]);
            Assert.Equal(capacity, units["unit_capacity"]);
            Assert.Equal(temperature, units["unit_temperature"]);
            Assert.Equal(speed, setting.GetSpeedUnit());
        }

        [Fact]
        public void UserSetting_IsChangedComparesEveryFieldOfAClone()
        {
            // Clone must give an equal copy, so IsChanged is false until one field, here
            // EmailNotify, differs.
            var setting = new UserSetting { Unit = "km,l,c", MapStartPosition = "default", MapIconSize = 1.0 };
            var clone = setting.Clone();
            Assert.False(setting.IsChanged(clone));
            clone.EmailNotify = true;
            Assert.True(setting.IsChanged(clone));
        }

        [Theory]
        [InlineData(3, "+ 3")]
        [InlineData(-5, "- 5")]
        public void Register_TimeZoneItSendsIsReadBackByTheHistoryPage(int hours, string expected)
        {
            // RegisterPage sends the zone as ProcessTimeZoneString makes it; HistorySelectPage
            // reads it back from the user's settings.
            string text = Helper.ProcessTimeZoneString(TimeSpan.FromHours(hours));
            // The text is the sign, a space and the hour count, so +3 hours gives "+ 3" and -5
            // hours gives "- 5".
            Assert.Equal(expected, text);
            var noon = new DateTime(2026, 1, 1, 12, 0, 0);
            // Reading that text back adds the offset to the time, so noon becomes 15:00 for "+ 3"
            // and 07:00 for "- 5".
            Assert.Equal(noon.AddHours(hours), HistorySelectPage.convUserTimeZoneOfUser(text, noon));
        }

        [Theory]
        [InlineData("{\"batp\":\"76\"}", 76)]
        [InlineData("not json", 5)]
        public void Fix_PreProcessTakesTheBatteryFromParam(string param, double battery)
        {
            // battery starts at 5 so the second row can show that text which is not JSON leaves it
            // unchanged. The first row sets it from the batp value, 76.
            var fix = new GPSObjectInfo { param = param, battery = 5 };
            fix.PreProcess();
            Assert.Equal(battery, fix.battery);
        }

        [Theory]
        [InlineData(0, "0s")]
        [InlineData(61, "1m 1s")]
        [InlineData(90000, "25h 0s")]
        public void HistoryList_TimeStringKeepsCountingHours(double seconds, string expected)
        {
            // Hours are not folded into days. 90000 seconds is 25 whole hours and shows as 25h 0s
            // with the zero minutes left out, while 61 seconds shows as 1m 1s and zero as 0s.
            Assert.Equal(expected, HistoryListPage.GetTimeString(seconds));
        }
    }
}
