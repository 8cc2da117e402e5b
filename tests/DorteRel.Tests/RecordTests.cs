/*
 * Drives the app end to end through a PhoneSession, signed in as the seeded user, to check the
 * events list, the history picker with its route and list tabs, broadcasts, settings and the ad
 * carousel. Each test builds its own session and disposes it through using. State left by one step
 * reaches a later one only through what the app saves and reloads, as Restart shows. Do runs
 * scripted menu choices, taps and picks and returns the screen text. Until waits for text to
 * appear, Output collects toasts, alerts and browser launches, and Report feeds a tracker fix to
 * the server.
 */
using System;
using Xunit;

namespace DorteRel.Tests
{
    /// <summary>
    /// Events, history, broadcasts, settings and ads, signed in as the seeded user.
    /// </summary>
    public class RecordTests
    {
        [Fact]
        public void Events_ListTheUsersEventsAndAReportedZoneCrossing()
        {
            using var session = new PhoneSession();
            session.SignIn();
            session.Do("menu EVENTS");
            // Until is used because the events list fills in after the page opens. The regex pins
            // each entry's layout: a bullet, the date and time, the IMEI, then the message
            // indented on the next line.
            string screen = session.Until("Battery low");
            Assert.Matches(@"\* \d+/\d+/\d{4} \d+:\d\d:\d\d [AP]?M?\s*358480081524001\n  Battery low \(15%\)", screen);
            Assert.Contains("Entered zone Depot", screen);

            // The van drives into the depot zone, then out again.
            session.Report("358480081523995", 34.1207, -118.1468, 10);
            session.Report("358480081523995", 34.2, -118.2, 30);
            // Opening another page and then EVENTS again makes the events page load afresh, so the
            // events from the new reports can show.
            session.Do("menu BROADCAST", "menu EVENTS");
            screen = session.Until("Left zone Depot");
            Assert.Contains("358480081523995\n  Left zone Depot", screen);
            // The new leave event is listed above the older seeded battery event, so the list runs
            // newest first.
            Assert.True(screen.IndexOf("Left zone Depot") < screen.IndexOf("Battery low"));
        }

        [Fact]
        public void History_ChecksTheRangeAndShowsRouteAndList()
        {
            using var session = new PhoneSession();
            session.SignIn();
            string screen = session.Do("menu HISTORY RECORDS");
            Assert.Contains("pick_objects: Van 1 {Van 1 | Car 2 | Trailer 3}", screen);
            // The picker opens on a range from yesterday's date to today's.
            DateTime now = DateTime.Now;
            Assert.Contains($"dtp_from: {now.AddDays(-1):yyyy-MM-dd}", screen);
            Assert.Contains($"dtp_to: {now:yyyy-MM-dd}", screen);

            // Picking today as the start day and the same time for both ends leaves an empty
            // range, which the page rejects with the invalid-range toast.
            session.Do($"pick dtp_from {now:yyyy-MM-dd}", $"pick tp_from {now:HH:mm}", $"pick tp_to {now:HH:mm}", "tap Show");
            Assert.Contains("TOAST Invalid time range. Please check them and try again.", session.Output.ToString());

            // A range from three to two days back holds no fixes, so the page shows the no-data
            // toast and does not open the tabs.
            session.Do($"pick dtp_from {now.AddDays(-3):yyyy-MM-dd}", $"pick dtp_to {now.AddDays(-2):yyyy-MM-dd}", "tap Show");
            Assert.Contains("TOAST There are no data for the period.", session.Output.ToString());

            // Setting the end time to 23:59 makes the range cover all of today. The page then
            // opens HistoryTabbedPage on the Route tab for the first object, Van 1.
            screen = session.Do($"pick dtp_from {now.AddDays(-1):yyyy-MM-dd}", $"pick dtp_to {now:yyyy-MM-dd}", "pick tp_to 23:59", "tap Show");
            Assert.Contains("== HistoryTabbedPage\nVan 1\n", screen);
            Assert.Contains("tabs: [Route] | List", screen);
            Assert.Matches(@"line Red width 8: 34\.0407,-118\.2468 ", screen);
            // Pins follow route order: a start pin at the first point of the red line, two parking
            // pins, then the end pin.
            Assert.Matches(@"pin Start .* at 34\.0407,-118\.2468\npin Parking .*\npin Parking .*\npin End ", screen);
            Assert.Contains("polygon Red width 8", screen);
            Assert.Contains("map Satellite", session.Do("tap Satellite"));

            // The List tab shows the summary in the default units, km and kph, with durations in
            // GetTimeString's form. One row follows for each start, drive, stop and end.
            screen = session.Do("tap List");
            Assert.Contains("Route length  26.50 km\nMove duration  1h 30m 0s\nStop duration  1h 30m 0s\nTop speed  35.00 kph", screen);
            Assert.Matches(@"route_start.png>  [\d-]+ [\d:]+\n\* <route_drive.png>  [\d-]+ [\d:]+  40m 0s\n\* <route_stop.png>  [\d-]+ [\d:]+  30m 0s", screen);
            Assert.Contains("<route_end.png>", screen);
        }

        [Fact]
        public void Broadcasts_ListNewestFirst()
        {
            using var session = new PhoneSession();
            session.SignIn();
            session.Do("menu BROADCAST");
            string screen = session.Until("* web:");
            Assert.Contains("* web: <p>Maintenance on Sunday 02:00-03:00 UTC: live positions may pause.</p>\n* web: <p>Welcome to DorteRel.", screen);
        }

        [Fact]
        public void Settings_AreSavedOnLeavingAndShowInTheUnits()
        {
            using var session = new PhoneSession();
            session.SignIn();
            string screen = session.Do("menu SETTINGS");
            // The settings page opens on the seeded choices: the Defalt map start position and
            // kilometres.
            Assert.Contains("(o) Defalt  ( ) Fit  ( ) Last", screen);
            Assert.Contains("(o) Kilometer  ( ) Mile", screen);

            session.Do("menu EVENTS");
            // Leaving without a change saves nothing, so no success toast appears.
            Assert.DoesNotContain("TOAST The settings was successfully updated.", session.Output.ToString());

            // Saving happens on leaving the page, which the toast after the next menu choice
            // shows.
            session.Do("menu SETTINGS", "tap 150%", "tap Mile", "menu ALL TRACKER MAP");
            Assert.Contains("TOAST The settings was successfully updated.", session.Output.ToString());

            string now = DateTime.Now.ToString("yyyy-MM-dd");
            // The same seeded route now reads in miles: 26.50 km shows as 16.47 mi and the 35.00
            // kph top speed as 21.75 mph, about 0.6214 miles per kilometre.
            screen = session.Do("menu HISTORY RECORDS", $"pick dtp_to {now}", "pick tp_to 23:59", "tap Show", "tap List");
            Assert.Contains("Route length  16.47 mi", screen);
            Assert.Contains("Top speed  21.75 mph", screen);

            // A new fix comes in the user's unit.
            session.Report("358480081523995", 34.09, -118.12, 40);
            // A fix reported at 40 kph shows on the map pin as 24.85 mph.
            session.Do("menu ALL TRACKER MAP");
            Assert.Contains("pin Van 1(24.85 mph)", session.Until("pin Van 1(24.85 mph)"));

            // Restart relaunches the app on the same saved data, so the settings read after it
            // come from storage and not from the open page.
            screen = session.Restart();
            screen = session.Do("menu SETTINGS");
            Assert.Contains("( ) 100%  (o) 150%  ( ) 200%", screen);
            Assert.Contains("( ) Kilometer  (o) Mile", screen);
        }

        [Fact]
        public void Settings_AdsAndNotificationsKeepTheirRules()
        {
            using var session = new PhoneSession();
            session.SignIn();
            string screen = session.Do("menu SETTINGS");
            // With ads shown, both notification boxes start unticked and locked.
            Assert.Contains("Show advertisements  [x] chk_ads\nEmail notification  [ ] chk_emailnotify locked\nMobile notification  [ ] chk_pushnotify locked", screen);

            // Turning ads off unlocks both notification boxes without ticking them.
            screen = session.Do("tap chk_ads");
            Assert.Contains("Show advertisements  [ ] chk_ads\nEmail notification  [ ] chk_emailnotify\nMobile notification  [ ] chk_pushnotify", screen);
            // Turning ads back on ticks both notification boxes and locks them again.
            screen = session.Do("tap chk_ads");
            Assert.Contains("Show advertisements  [x] chk_ads\nEmail notification  [x] chk_emailnotify locked\nMobile notification  [x] chk_pushnotify locked", screen);

            // With ads off, the mobile box can be ticked on its own while the email box stays
            // clear.
            screen = session.Do("tap chk_ads", "tap chk_pushnotify");
            Assert.Contains("Show advertisements  [ ] chk_ads\nEmail notification  [ ] chk_emailnotify\nMobile notification  [x] chk_pushnotify", screen);

            session.Do("menu EVENTS");
            // With ads off, the events page shows no carousel, and the same box states read back
            // after a restart.
            Assert.DoesNotContain("carousel_ad", session.Screen);
            session.Restart();
            Assert.Contains("Show advertisements  [ ] chk_ads\nEmail notification  [ ] chk_emailnotify\nMobile notification  [x] chk_pushnotify", session.Do("menu SETTINGS"));
        }

        [Fact]
        public void Ads_OpenTheBrowserOrWarn()
        {
            using var session = new PhoneSession();
            session.SignIn();
            // Every listed page shows the carousel on the first of its two ads, with the ad's
            // title as the tappable item.
            foreach (string page in new[] { "ADD GPS TRACKER", "BROADCAST", "EVENTS", "HISTORY RECORDS", "TRACKER DETAILED MAP", "SETTINGS" })
            {
                Assert.Contains("carousel_ad: 0 of 2\n[Ad_Tapped]  Spare trackers 20% off", session.Do("menu " + page));
            }

            // Tapping the first ad opens its link in the browser. The second ad, reached by
            // swiping to index 1, shows the no-browser toast.
            session.Do("tap Spare trackers 20% off");
            Assert.Contains("BROWSER https://shop.dorterel.example/trackers", session.Output.ToString());
            session.Do("swipe carousel_ad 1", "tap Fleet plans for business");
            Assert.Contains("TOAST No browser may be installed on your device.", session.Output.ToString());
        }
    }
}
