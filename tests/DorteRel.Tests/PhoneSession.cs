using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using DorteRel.Device;
using DorteRel.Models;
using DorteRel.Server;
using DorteRel.Services;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorteRel.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port and the phone stand-in running the app on this
    /// thread, with a data folder of its own; commands go to the phone as a user types them.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        public const string User = "demo@dorterel.example";
        public const string Password = "demo1234";

        public WebApplication Server { get; private set; }
        public string Url { get; private set; }
        public string Data { get; } = Path.Combine(Path.GetTempPath(), "dorterel-test-" + Guid.NewGuid().ToString("N"));
        public StringWriter Output { get; private set; }
        public Phone Phone { get; private set; }
        public string Screen { get; private set; }

        static PhoneSession()
        {
            // The app, its server and what earlier tests left running share this process's pool.
            System.Threading.ThreadPool.SetMinThreads(32, 32);
        }

        public PhoneSession()
        {
            UseServer(null);
            Start();
        }

        /// <summary>
        /// Runs a new server, from the given seed file or the standard one; the phone reaches it
        /// from its next start.
        /// </summary>
        public void UseServer(string seed)
        {
            // Off the phone's main thread, whose loop is not running here.
            if (Server != null)
            {
                Task.Run(() => Server.StopAsync()).Wait();
            }
            var args = new List<string> { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" };
            if (seed != null)
            {
                args.AddRange(new[] { "--seed", seed });
            }
            Server = ServerHost.Build(args.ToArray());
            Task.Run(() => Server.StartAsync()).Wait();
            Url = Server.Urls.First();
        }

        /// <summary>
        /// Starts the app on the phone, as a user opens it.
        /// </summary>
        public string Start()
        {
            Helper.myObjects = new List<GPSObject>();
            Helper.myAds = new List<AdvertisementModel>();
            Helper.myCommands = new List<GPSCommand>();
            Helper.myImages = new List<ImageResource>();
            Helper.ObjectPositions.Clear();
            App.IsRealtime = true;
            Output = new StringWriter();
            Phone = new Phone(Url, Data, Output);
            Screen = Phone.Start();
            return Screen;
        }

        /// <summary>
        /// Quits the app and opens it again.
        /// </summary>
        public string Restart()
        {
            Do("quit");
            Phone.Dispose();
            return Start();
        }

        public string Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Screen = Phone.Run(command);
            }
            return Screen;
        }

        /// <summary>
        /// Lets time pass until the screen shows the text, for at most the given seconds.
        /// </summary>
        public string Until(string text, double seconds = 10)
        {
            for (double waited = 0; !Screen.Contains(text) && waited < seconds; waited += 0.5)
            {
                Do("wait 0.5");
            }
            return Screen;
        }

        /// <summary>
        /// Closes the newest broadcast's dialog, which the app shows once it has loaded it.
        /// </summary>
        public string CloseBroadcast()
        {
            Until("-- dialog");
            return Do("tap Cancel");
        }

        /// <summary>
        /// First launch past the broadcast, then the seeded user signs in.
        /// </summary>
        public string SignIn()
        {
            CloseBroadcast();
            return Do("tap Go To Login >", "tap chk_login", "type txt_username " + User, "type txt_password " + Password, "tap Login");
        }

        /// <summary>
        /// A tracker's own report of a fix, as the tracker sends it to the platform.
        /// </summary>
        public void Report(string imei, double lat, double lng, double speed, int battery = 80)
        {
            using var client = new HttpClient();
            var body = new { imei, lat, lng, speed, angle = 90, param = "{\"batp\":\"" + battery + "\"}" };
            client.PostAsJsonAsync(Url + "/api/v2/report", body).Result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Runs an app call off the main thread and waits for it.
        /// </summary>
        public static T Call<T>(Func<Task<T>> call) => Task.Run(call).Result;

        public void Dispose()
        {
            Phone.Dispose();
            Server.StopAsync().Wait();
            Directory.Delete(Data, true);
        }
    }
}
