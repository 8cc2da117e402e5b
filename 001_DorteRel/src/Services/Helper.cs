using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DorteRel.Models;
using DorteRel.Services.DistanceCalculation;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DorteRel.Services
{
    /// <summary>
    /// Shared state of the signed-in session and small helpers used by the pages. The lists are
    /// never null; they are emptied on log-out.
    /// </summary>
    public static class Helper
    {
        public static List<GPSObject> myObjects = new List<GPSObject>();
        public static List<AdvertisementModel> myAds = new List<AdvertisementModel>();
        public static List<GPSCommand> myCommands = new List<GPSCommand>();
        public static List<ImageResource> myImages = new List<ImageResource>();
        public static HistoryModel myHistory;

        /// <summary>
        /// The recent fixes of each tracker by IMEI; the maps draw the trails from it.
        /// </summary>
        public static Dictionary<string, List<GPSObjectInfo>> ObjectPositions = new Dictionary<string, List<GPSObjectInfo>>();

        /// <summary>
        /// The user that WebService.Login stored as JSON under "User", or null when nobody is
        /// signed in.
        /// </summary>
        public static Task<UserModel> CheckAppUser()
        {
            UserModel user = null;
            if (Application.Current.Properties.TryGetValue("User", out object json) && json is string text)
            {
                user = JsonConvert.DeserializeObject<UserModel>(text);
            }
            return Task.FromResult(user);
        }

        /// <summary>
        /// Loads what the pages need after sign-in, then starts the live positions.
        /// </summary>
        public static async Task InitializeApp()
        {
            WebService service = new WebService();
            await service.GetUserSetting();
            await service.GetAdvertisements();
            List<GPSObject> objects = await service.GetObjects();
            if (objects != null)
            {
                myObjects = objects;
            }
            await CheckObjectsImages();
            App.UpdateGPSRealtime();
        }

        public static void ClearApp()
        {
            Application.Current.Properties.Remove("User");
            Application.Current.Properties.Remove("Settings");
            Application.Current.SavePropertiesAsync();
            myObjects = new List<GPSObject>();
            myAds = new List<AdvertisementModel>();
            myCommands = new List<GPSCommand>();
            myImages = new List<ImageResource>();
            myHistory = null;
            ObjectPositions.Clear();
        }

        /// <summary>
        /// Gives each tracker its icon, fetching the icons not held yet, and its connection image.
        /// </summary>
        public static async Task CheckObjectsImages()
        {
            List<GPSObject> objects = myObjects;
            List<string> missing = objects.Select(s => s.Icon)
                .Where(s => !string.IsNullOrEmpty(s) && !myImages.Any(i => i.Path == s))
                .Distinct().ToList();
            if (missing.Count > 0)
            {
                await new WebService().LoadImages(missing);
            }
            foreach (GPSObject obj in objects)
            {
                obj.Profile = myImages.FirstOrDefault(s => s.Path == obj.Icon)?.Image;
                obj.ConnectionStatus = ImageSource.FromFile(obj.Connection + ".png");
            }
        }

        /// <summary>
        /// The newest broadcast not seen yet: its Id is above the stored "LatestBroadcast".
        /// </summary>
        public static async Task<Broadcast> GetNewBroadCast()
        {
            int latest = -1;
            if (Application.Current.Properties.TryGetValue("LatestBroadcast", out object seen))
            {
                latest = Convert.ToInt32(seen);
            }
            List<Broadcast> broadcasts = await new WebService().GetBroadcasts();
            return broadcasts.FirstOrDefault(s => s.Id > latest);
        }

        /// <summary>
        /// The settings cached under "Settings", fetched first when absent; never null. The cached
        /// path completes at once, so a caller may read Result on the main thread.
        /// </summary>
        public static async Task<UserSetting> GetSetting()
        {
            if (!Application.Current.Properties.ContainsKey("Settings"))
            {
                await new WebService().GetUserSetting();
            }
            UserSetting setting = null;
            if (Application.Current.Properties.TryGetValue("Settings", out object json) && json is string text)
            {
                setting = JsonConvert.DeserializeObject<UserSetting>(text);
            }
            return setting ?? new UserSetting();
        }

        public static bool IsShowAds()
        {
            return !Application.Current.Properties.TryGetValue("ShowAds", out object show) || (bool)show;
        }

        public static async Task LoadCommands()
        {
            if (myCommands.Count == 0)
            {
                await new WebService().GetCommands();
            }
        }

        /// <summary>
        /// Server times are UTC; the pages show device time.
        /// </summary>
        public static DateTime ConvertTimeZoneToDeviceTime(DateTime time)
        {
            if (time.Kind == DateTimeKind.Local)
            {
                return time;
            }
            return DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// Kilometres between two points.
        /// </summary>
        public static double GetDistanceFromPosition(double lat1, double lng1, double lat2, double lng2)
        {
            return GeoCodeCalc.CalcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.Kilometers);
        }

        public static ImageSource GetImageSource(string base64)
        {
            byte[] bytes = Convert.FromBase64String(base64);
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public static Position GetCenterPosition(List<Position> positions)
        {
            return new Position(positions.Average(s => s.Latitude), positions.Average(s => s.Longitude));
        }

        /// <summary>
        /// The arrow image turned by angle, with the text under it, as a base64 PNG.
        /// </summary>
        public static string GetImageWithString(Stream image, int angle, string text)
        {
            using (SKBitmap arrow = SKBitmap.Decode(image))
            using (SKPaint paint = new SKPaint { TextSize = 24, IsAntialias = true, Color = SKColors.Black })
            {
                int width = Math.Max(arrow.Width, (int)paint.MeasureText(text) + 4);
                int height = arrow.Height + 30;
                using (SKSurface surface = SKSurface.Create(new SKImageInfo(width, height)))
                {
                    SKCanvas canvas = surface.Canvas;
                    canvas.Clear(SKColors.Transparent);
                    canvas.Save();
                    canvas.RotateDegrees(angle, width / 2f, arrow.Height / 2f);
                    canvas.DrawBitmap(arrow, (width - arrow.Width) / 2f, 0);
                    canvas.Restore();
                    canvas.DrawText(text, 2, height - 6, paint);
                    using (SKImage snapshot = surface.Snapshot())
                    using (SKData png = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                    {
                        return Convert.ToBase64String(png.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// The offset in whole hours as the server stores it: "+ 3", "- 5".
        /// </summary>
        public static string ProcessTimeZoneString(TimeSpan offset)
        {
            return (offset < TimeSpan.Zero ? "- " : "+ ") + Math.Abs(offset.Hours);
        }
    }
}
