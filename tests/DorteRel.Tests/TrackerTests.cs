/*
 * End-to-end checks of the tracker pages through a PhoneSession signed in as the seeded user. They
 * cover live polling of positions, the all-trackers map and its trail, map start positions,
 * drawing zones, the tracker list, one tracker's map, details and commands, and adding a tracker.
 * Reported fixes reach the app only through its polling, so most steps wait a few seconds or use
 * Until before reading the screen. Some tests also read app state directly, such as
 * Helper.myObjects, App.IsRealtime and the current Shell page. Tests that change the culture or
 * the camera variable restore it in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DorteRel.Customs;
using DorteRel.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace DorteRel.Tests
{
    /// <summary>
    /// The trackers' jobs, signed in as the seeded user: live positions, the maps, zones, the
    /// list, details, commands and adding a tracker.
    /// </summary>
    public class TrackerTests
    {
        /// <summary>
        /// IMEI of the seeded tracker shown as Van 1. Several tests report fixes for it.
        /// </summary>
        const string Van = "358480081523995";

        [Fact]
        public void LivePositions_ReachTheAppWhileAwake()
        {
            using var session = new PhoneSession();
            session.SignIn();
            // While the app is awake, the reported fix reaches Helper.myObjects within the
            // two-second wait.
            session.Report(Van, 34.09, -118.12, 20);
            session.Do("wait 2");
            Assert.Equal(34.09, Helper.myObjects.First(o => o.Imei == Van).Data.lat);

            // The poll's last tick may still fetch once; after it nothing reaches the app.
            session.Do("sleep", "wait 1.5");
            // Sleeping clears App.IsRealtime. The extra time after sleep lets any last fetch
            // finish before the next report.
            Assert.False(App.IsRealtime);
            // A fix reported while asleep does not reach Helper.myObjects, so the latitude stays
            // at 34.09.
            session.Report(Van, 34.095, -118.125, 20);
            session.Do("wait 2");
            Assert.Equal(34.09, Helper.myObjects.First(o => o.Imei == Van).Data.lat);

            // Resuming sets IsRealtime again, and the fix made while asleep, 34.095, then arrives.
            session.Do("resume", "wait 2");
            Assert.True(App.IsRealtime);
            Assert.Equal(34.095, Helper.myObjects.First(o => o.Imei == Van).Data.lat);
        }

        [Fact]
        public void TrackerMap_DrawsPinsAndATrailAfterThreeFixes()
        {
            using var session = new PhoneSession();
            session.SignIn();
            string screen = session.Do("wait 2.5");
            // Before any report, the street map is centred with a 1 km radius and each pin is
            // labelled with name and speed, with no trail yet.
            Assert.Contains("map Street: centre 34.0522,-118.2437, radius 1 km", screen);
            Assert.Contains("pin Van 1(35 kph) at 34.0857,-118.1118", screen);
            Assert.Contains("pin Car 2(0 kph)", screen);
            Assert.DoesNotContain("line LawnGreen", screen);

            // A trail needs three points: the seeded position plus two reports. The LawnGreen line
            // appears only after the second report and joins all three in order.
            session.Report(Van, 34.09, -118.12, 20);
            session.Do("wait 2.5");
            session.Report(Van, 34.1, -118.13, 25);
            screen = session.Do("wait 2.5");
            Assert.Contains("pin Van 1(25 kph) at 34.1,-118.13", screen);
            Assert.Contains("line LawnGreen width 8: 34.0857,-118.1118 34.09,-118.12 34.1,-118.13", screen);

            // Switching the map type redraws the map as Hybrid.
            screen = session.Do("tap Hybird");
            Assert.Contains("map Hybrid:", screen);
            // Each refresh takes back the pins it drew before.
            var pins = ((Page)Shell.Current.CurrentPage).FindByName<CustomMap>("map").CustomPins;
            // The count is taken once and compared after several refresh ticks during the
            // 4.5-second wait. A growing count would mean old pins were kept.
            int drawn = pins.Count;
            session.Do("wait 4.5");
            Assert.Equal(drawn, pins.Count);

            // The van leaves the account while the map is open; the others stay on it.
            Assert.True(PhoneSession.Call(() => new WebService().DeleteObject(Van)));
            session.Report("358480081524001", 34.07, -118.3, 30);
            screen = session.Do("wait 2.5");
            Assert.Contains("pin Car 2(30 kph) at 34.07,-118.3", screen);
            Assert.DoesNotContain("pin Van 1", screen);
        }

        [Fact]
        public void TrackerMap_StartPositionSkipsATrackerThatNeverReported()
        {
            using var session = new PhoneSession();
            session.SignIn();
            // Bike 4 is added with no fixes, so it has no position for the start-position rules to
            // use.
            session.Do("menu ADD GPS TRACKER", "type txt_name Bike 4", "type txt_imei 358480081524100", "tap Add", "tap Yes", "tap Close");
            // The start position is applied when the map page opens, so the test leaves for EVENTS
            // and opens the map again after changing the setting.
            session.Do("menu SETTINGS", "tap Fit", "menu EVENTS", "menu ALL TRACKER MAP");
            string screen = session.Do("wait 2.5");
            // With Fit, the centre and radius come only from trackers that have reported, so Bike
            // 4 does not move them.
            Assert.Contains("map Street: centre 34.05535,-118.2115, radius 19.", screen);

            // With Last, the map is opened, left and opened again so the second opening reads back
            // the last position, which must still match the Fit result.
            session.Do("menu SETTINGS", "tap Last", "menu EVENTS", "menu ALL TRACKER MAP", "wait 2.5", "menu EVENTS", "menu ALL TRACKER MAP");
            Assert.Contains("map Street: centre 34.05535,-118.2115, radius 19.", session.Do("wait 2.5"));
        }

        [Fact]
        public void Zones_AreDrawnCheckedCreatedPickedAndRemoved()
        {
            using var session = new PhoneSession();
            session.SignIn();
            // In zone mode each map tap adds a corner, and one corner draws nothing.
            session.Do("tap GeoFence_Clicked", "map 34.0 -118.3");
            Assert.DoesNotContain("DodgerBlue", session.Screen);
            // Two corners draw a blue line, and submitting with only two gives the
            // not-enough-points toast.
            Assert.Contains("line DodgerBlue width 4: 34,-118.3 34,-118.2", session.Do("map 34.0 -118.2"));
            session.Do("tap Submit");
            Assert.Contains("TOAST Not enough points", session.Output.ToString());
            // A third corner closes the shape into a polygon. Clear_Clicked removes the drawing.
            Assert.Contains("polygon DodgerBlue width 4: 34,-118.3 34,-118.2 34.1,-118.2", session.Do("map 34.1 -118.2"));
            Assert.DoesNotContain("DodgerBlue", session.Do("tap Clear_Clicked"));

            // Three corners without a name are refused with the name toast. After naming and
            // confirming, the saved zone is drawn red at width 8 instead of blue at width 4.
            session.Do("map 34.0 -118.3", "map 34.0 -118.2", "map 34.1 -118.2", "tap Submit");
            Assert.Contains("TOAST Please enter the zone name.", session.Output.ToString());
            string screen = session.Do("type txt_zonename Yard", "tap Submit", "tap Yes");
            Assert.Contains("polygon Red width 8: 34,-118.3 34,-118.2 34.1,-118.2", screen);

            // Picking the saved zone by name lists both zones and highlights the picked one in
            // blue at width 8. Removing it after confirmation clears its corners from the screen.
            screen = session.Do("tap GeoFence_Clicked", "pick pic_zone Yard");
            Assert.Contains("pic_zone: Yard {Depot | Yard}", screen);
            Assert.Contains("polygon DodgerBlue width 8: 34,-118.3", screen);
            screen = session.Do("tap RemoveZone_Tapped", "tap Yes");
            Assert.Contains("TOAST The zone Yard was successfully removed.", session.Output.ToString());
            Assert.DoesNotContain("34,-118.3", screen);
        }

        [Fact]
        public void TrackerList_ShowsBatteriesDeletesAndOpensATrackersMap()
        {
            using var session = new PhoneSession();
            session.SignIn();
            session.Do("menu TRACKER DETAILED MAP");
            string screen = session.Until("* Van 1");
            // Each row shows name, IMEI, battery text, a battery bar with its colour and an online
            // or offline icon. The 15% battery draws its bar in red.
            Assert.Contains("* Van 1\n  358480081523995\n  78%  bar 77% #FF00C000\n  <online.png>", screen);
            Assert.Contains("15%  bar 13% Red", screen);
            Assert.Contains("<offline.png>", screen);

            // DELETE 3 is the third row's delete button, and the toast names the tracker and its
            // IMEI. The 3.5-second wait lets the list refresh before the row is checked gone.
            screen = session.Do("tap DELETE 3", "tap Yes");
            Assert.Contains("TOAST The Trailer 3(358480081524019) was successfully deleted.", session.Output.ToString());
            Assert.DoesNotContain("Trailer 3", session.Do("wait 3.5"));

            // Tapping a row opens ObjectMapPage for that tracker with its status, battery, pin and
            // a command button.
            session.Do("tap Car 2");
            screen = session.Until("Status: Idle");
            Assert.Contains("== ObjectMapPage\nCar 2\nStatus: Idle", screen);
            Assert.Contains("15%  bar 13% Red", screen);
            Assert.Contains("pin Car 2(0 kph)", screen);
            Assert.Contains("[Command_Clicked]", screen);
        }

        [Fact]
        public void OneTrackersMap_FollowsItsFixesAndDrawsATrailAfterThree()
        {
            const string Car = "358480081524001";
            using var session = new PhoneSession();
            session.SignIn();
            session.Do("menu TRACKER DETAILED MAP");
            session.Until("* Car 2");
            session.Do("tap Car 2");
            string screen = session.Until("Status: Idle");
            Assert.Contains("pin Car 2(0 kph) at 34.0695,-118.3112", screen);

            // The fifth argument sets the battery, so 60 shows as 60% with the green bar and the
            // later 15 as 15% with the red bar.
            session.Report(Car, 34.07, -118.3, 30, 60);
            screen = session.Until("pin Car 2(30 kph)");
            Assert.Contains("== ObjectMapPage\nCar 2\nStatus: Moving", screen);
            Assert.Contains("pin Car 2(30 kph) at 34.07,-118.3", screen);
            Assert.Contains("60%  bar 60% #FF00C000", screen);
            // Last updated is parsed in the current culture and must fall within the last 15
            // seconds.
            DateTime updated = DateTime.Parse(Regex.Match(screen, "Last updated: (.+?)  ").Groups[1].Value);
            Assert.InRange(updated, DateTime.Now.AddSeconds(-15), DateTime.Now);
            // As on the all-trackers map, the trail needs three points, so it appears only after
            // the second report.
            Assert.DoesNotContain("line LawnGreen", screen);

            session.Report(Car, 34.08, -118.29, 25, 15);
            screen = session.Until("pin Car 2(25 kph)");
            Assert.Contains("15%  bar 13% Red", screen);
            Assert.Contains("line LawnGreen width 8: 34.0695,-118.3112 34.07,-118.3 34.08,-118.29", screen);

            // On a phone that writes decimal commas, zones still read and save with points.
            var culture = CultureInfo.CurrentCulture;
            // The culture is changed only inside try and put back in finally, so later tests keep
            // the original culture.
            try
            {
                // de-DE writes decimal commas, yet the new zone must still be drawn with points,
                // beside the seeded zone, both at width 4 on this page.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                session.Do("tap GeoFence_Clicked", "map 34.0 -118.3", "map 34.0 -118.2", "map 34.1 -118.2", "type txt_zonename Yard");
                screen = session.Do("tap Submit", "tap Yes");
                Assert.Contains("polygon Red width 4: 34.1107,-118.1568 ", screen);
                Assert.Contains("polygon Red width 4: 34,-118.3 34,-118.2 34.1,-118.2", screen);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TrackerDetails_ShowTheNewestFix()
        {
            using var session = new PhoneSession();
            session.SignIn();
            session.Do("menu TRACKER DETAILED MAP");
            session.Until("* Van 1");
            session.Do("tap Van 1", "tap Info_Clicked");
            string screen = session.Until("Name:\nVan 1");
            // Details show the newest fix: odometer in metres, the address as coordinates to five
            // decimals, altitude in metres, speed in kph and the battery percent.
            Assert.Contains("Name:\nVan 1\nStatus:\nMoving\nOdometer:\n26501 m\nAddress:\n34.08570, -118.11180\nAltitude:\n90 m", screen);
            Assert.Contains("Speed:\n35kph", screen);
            Assert.Contains("Battery:\n78%", screen);
        }

        [Fact]
        public void Commands_SendThePeriodAskTheWarningsAndShowTheLastCommand()
        {
            using var session = new PhoneSession();
            session.SignIn();
            session.Do("menu TRACKER DETAILED MAP");
            session.Until("* Van 1");
            session.Do("tap Van 1", "tap Command_Clicked");
            // The command page opens on the tracker's current mode.
            string screen = session.Until("Currrent mode:\nNormal");
            Assert.Contains("Currrent mode:\nNormal", screen);

            // The Shell shows the same page again when its menu entry is opened again.
            screen = session.Do("menu EVENTS", "menu TRACKER DETAILED MAP");
            // Coming back through the menu must show the command picker ready again, with no busy
            // marker left from before.
            Assert.Contains("pick_command: Locate now {Locate now | Report interval | Cut engine}", screen);
            Assert.DoesNotContain("(busy)", screen);

            screen = session.Do("pick pick_command Report interval");
            // Choosing Report interval shows the period picker, which starts at 10 seconds.
            Assert.Contains("Report every (seconds)\npick_period: 10 {10 | 30 | 60}", screen);
            // Submitting sends the command, shows the success toast and goes back to
            // ObjectMapPage.
            screen = session.Do("pick pick_period 30", "tap Submit");
            Assert.Contains("TOAST The command was successfully sent.", session.Output.ToString());
            Assert.Contains("== ObjectMapPage", screen);

            // Expanding the last-command section shows it waiting for the tracker, with the sent
            // text carrying the chosen 30-second period.
            screen = session.Do("tap Command_Clicked", "tap Expand");
            Assert.Contains("Last command execute status:\nWaiting for the tracker", screen);
            Assert.Matches(@"\* \d{4}-\d\d-\d\d \d\d:\d\d:\d\d TIMER,30#", screen);

            // Cut engine asks for confirmation and then shows a second warning. Answering No there
            // keeps the page on ObjectCommandPage and no RELAY text appears.
            session.Do("pick pick_command Cut engine", "tap Submit", "tap Yes");
            Assert.Contains("ALERT Warning: Send it only when the vehicle stands still.", session.Screen);
            screen = session.Do("tap No");
            Assert.Contains("== ObjectCommandPage", screen);
            Assert.DoesNotContain("RELAY", screen);
        }

        [Fact]
        public void AddTracker_HighlightsTheModelChecksCreatesAndScans()
        {
            using var session = new PhoneSession();
            // The barcode image goes in the session's data folder. DORTEREL_CAMERA is cleared in
            // finally so no other test scans it.
            string camera = Path.Combine(session.Data, "barcode.png");
            try
            {
                session.SignIn();
                // Swiping the model carousel to index 2 marks the picked model, GT100, with a
                // leading > and a colour different from the others.
                string screen = session.Do("menu ADD GPS TRACKER", "swipe carousel_model 2");
                Assert.Contains("> <" + session.Url + "/Content/img/models/gt100.png> GT100 #FFFF8F12", screen);
                Assert.Contains("  <" + session.Url + "/Content/img/models/ab500.png> AB500 #FF00A3E2", screen);

                // A name without an IMEI is refused with the invalid-input alert.
                Assert.Contains("ALERT Warning: Invalid input parameters.", session.Do("type txt_name Bike 4", "tap Add"));

                // With no camera variable, scanning leaves the typed 123 in place. With the
                // variable pointing at a written barcode, the scan fills the field with the
                // barcode's digits.
                Environment.SetEnvironmentVariable("DORTEREL_CAMERA", null);
                Assert.Contains("[txt_imei: 123]", session.Do("tap Close", "type txt_imei 123", "tap Scan_Clicked"));
                WriteBarcode(camera, "358480081524100");
                Environment.SetEnvironmentVariable("DORTEREL_CAMERA", camera);
                Assert.Contains("[txt_imei: 358480081524100]", session.Do("tap Scan_Clicked"));

                // After confirming, the tracker is created and the form is cleared for the next
                // one.
                screen = session.Do("tap Add", "tap Yes");
                Assert.Contains("ALERT Success: The object was created successfully.", screen);
                Assert.Contains("[txt_name: ]", screen);

                // The van's IMEI, already on the account, is refused, and the alert names the
                // number.
                screen = session.Do("tap Close", "type txt_name Bike 5", "type txt_imei " + Van, "tap Add", "tap Yes");
                Assert.Contains("ALERT Warning: The IMEI 358480081523995 is already registered.", screen);

                session.Do("tap Cancel", "menu TRACKER DETAILED MAP");
                screen = session.Until("* Bike 4");
                Assert.Contains("* Bike 4\n  358480081524100", screen);
                // The new tracker's map page shows no command button.
                Assert.DoesNotContain("[Command_Clicked]", session.Do("tap Bike 4"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DORTEREL_CAMERA", null);
            }
        }

        /// <summary>
        /// Draws the text as a CODE_128 barcode and saves it as a PNG for the scan step.
        /// </summary>
        static void WriteBarcode(string file, string text)
        {
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.CODE_128, Options = { Width = 400, Height = 120, Margin = 10 } };
            var pixels = writer.Write(text);
            // The raw pixel bytes are copied straight into the bitmap. It is therefore made with
            // the writer's width and height and four bytes per pixel in BGRA order.
            using var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888));
            System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            // The image made from the bitmap is used only to encode a PNG at quality 100, whose
            // bytes are written to the file.
            using var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(file, png.ToArray());
        }
    }
}
