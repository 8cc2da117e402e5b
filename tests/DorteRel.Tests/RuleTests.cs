using System;
using System.Collections.Generic;
using System.Linq;
using DorteRel.Models;
using DorteRel.Services;
using DorteRel.Services.DistanceCalculation;
using DorteRel.Views;
using Xunit;

namespace DorteRel.Tests
{
    /// <summary>
    /// The rules the history, settings and time pages rest on.
    /// </summary>
    public class RuleTests
    {
        static GPSObjectInfo Fix(int minute, double speed, double lat = 54.0, double lng = 25.0)
        {
            return new GPSObjectInfo { dt_tracker = new DateTime(2026, 1, 1, 10, minute, 0, DateTimeKind.Utc), speed = speed, lat = lat, lng = lng };
        }

        [Fact]
        public void HistoryV1_ListsStartStopsDrivesAndEndInTimeOrder()
        {
            var routes = new List<GPSObjectInfo> { Fix(0, 0), Fix(30, 50), Fix(59, 0) };
            var response = new HistoryResponse
            {
                routes = routes,
                stops = new List<HistoryStop> { new HistoryStop { dt_start = Fix(40, 0).dt_tracker.ToLocalTime(), dt_end = Fix(45, 0).dt_tracker.ToLocalTime(), duration = "5 min" } },
                drives = new List<HistoryDrive> { new HistoryDrive { dt_start = Fix(10, 0).dt_tracker.ToLocalTime(), dt_end = Fix(40, 0).dt_tracker.ToLocalTime(), duration = "30 min" } },
                top_speed = 50,
                avg_speed = 40,
                drives_duration_time = 1800,
                stops_duration = 300,
                route_length = 20,
            };
            var model = new HistoryModel { Historis = routes };

            model.MakeHistoryDataV1(response);
            model.MakeSummaryV1(response);

            Assert.Equal(new[] { RouteType.Start, RouteType.Moving, RouteType.Parking, RouteType.End }, model.HistoryDetails.Select(s => s.Route));
            Assert.Equal("5 min", model.HistoryDetails[2].Duration);
            Assert.Equal(50, model.Summary.TopSpeed);
            Assert.Equal(40, model.Summary.AverageSpeed);
            Assert.Equal(1800, model.Summary.MoveDuration);
            Assert.Equal(300, model.Summary.StopDuration);
            Assert.Equal(20, model.Summary.RouteLength);
        }

        [Fact]
        public void HistoryV1_WithoutRoutesKeepsDetailsEmpty()
        {
            var model = new HistoryModel();
            model.MakeHistoryDataV1(new HistoryResponse { routes = new List<GPSObjectInfo>() });
            Assert.Empty(model.HistoryDetails);
        }

        [Fact]
        public void HistorySummary_SplitsTimeBySpeedAndAveragesOverMovingHours()
        {
            // 0.1 degree of latitude is about 11.1 km, driven in 30 minutes, then 30 minutes
            // standing.
            var model = new HistoryModel { Historis = new List<GPSObjectInfo> { Fix(0, 30, 54.0), Fix(30, 0, 54.1), Fix(59, 0, 54.1) } };
            // The last fix's own interval is never counted.
            model.Historis[2].dt_tracker = model.Historis[1].dt_tracker.AddMinutes(30);

            HistorySummary summary = model.GetHistorySummary();

            Assert.Equal(30, summary.TopSpeed);
            Assert.Equal(1800, summary.MoveDuration);
            Assert.Equal(1800, summary.StopDuration);
            Assert.InRange(summary.RouteLength, 11.0, 11.2);
            Assert.InRange(summary.AverageSpeed, 22.0, 22.4);
        }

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
            var setting = new UserSetting { Unit = "km,l,c", MapStartPosition = "default", MapIconSize = 1.0 };
            var clone = setting.Clone();
            Assert.False(setting.IsChanged(clone));
            clone.MapIconSize = 1.5;
            Assert.True(setting.IsChanged(clone));
            clone = setting.Clone();
            clone.EmailNotify = true;
            Assert.True(setting.IsChanged(clone));
        }

        [Theory]
        [InlineData(3, 0, "UTC +3:00")]
        [InlineData(5, 45, "UTC +5:45")]
        [InlineData(-3, -30, "UTC -3:30")]
        public void Timezone_ShowsSignedHoursAndMinutes(int hours, int minutes, string expected)
        {
            Assert.Equal(expected, new TimezoneResponse { Offset = new TimeSpan(hours, minutes, 0) }.GetTimeString());
        }

        [Theory]
        [InlineData(3, "+ 3")]
        [InlineData(-5, "- 5")]
        [InlineData(0, "+ 0")]
        public void Helper_TimeZoneStringIsReadBackByTheHistoryPage(int hours, string expected)
        {
            string text = Helper.ProcessTimeZoneString(TimeSpan.FromHours(hours));
            Assert.Equal(expected, text);
            var noon = new DateTime(2026, 1, 1, 12, 0, 0);
            Assert.Equal(noon.AddHours(hours), HistorySelectPage.convUserTimeZoneOfUser(text, noon));
        }

        [Fact]
        public void Helper_ServerTimesAreUtcAndShownInDeviceTime()
        {
            var server = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Unspecified);
            var expected = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc).ToLocalTime();
            Assert.Equal(expected, Helper.ConvertTimeZoneToDeviceTime(server));
            var device = DateTime.Now;
            Assert.Equal(device, Helper.ConvertTimeZoneToDeviceTime(device));
        }

        [Theory]
        [InlineData("{\"batp\":\"76\"}", 76)]
        [InlineData("{\"batv\":\"4.1\"}", 5)]
        [InlineData("not json", 5)]
        public void Fix_PreProcessTakesTheBatteryFromParam(string param, double battery)
        {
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
            Assert.Equal(expected, HistoryListPage.GetTimeString(seconds));
        }

        [Fact]
        public void GeoCodeCalc_GivesGreatCircleDistances()
        {
            // One degree of latitude is about 111.2 km, or 69.1 miles.
            Assert.InRange(GeoCodeCalc.CalcDistance(54, 25, 55, 25, GeoCodeCalcMeasurement.Kilometers), 111.0, 111.4);
            Assert.InRange(GeoCodeCalc.CalcDistance(54, 25, 55, 25, GeoCodeCalcMeasurement.Miles), 69.0, 69.2);
            Assert.Equal(0, GeoCodeCalc.CalcDistance(54, 25, 54, 25, GeoCodeCalcMeasurement.Kilometers));
        }
    }
}
