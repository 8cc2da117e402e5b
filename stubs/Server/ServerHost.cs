// Stand-in for the tracking platform's REST server: the routes, and the pictures that the app
// loads from the server's Content folder. The main server's calls come with the API key header;
// calls to the user's own host need the bearer token that login gave, else they answer 401.
// Errors answer 4xx with {"Message": "..."}.
using System.Text.Json;

namespace DorteRel.Server
{
    public static class ServerHost
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            string seed = app.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            var platform = Platform.Load(seed, app.Logger);

            var api = app.MapGroup("api/v2");

            api.MapPost("login", (Credentials c, HttpRequest r) =>
                platform.Login(c.username, c.password, $"{r.Scheme}://{r.Host}"));
            api.MapPost("register", (NewUser u) => platform.Register(u));
            api.MapPost("forgot_password", (string email = null) => platform.ForgotPassword(email));
            api.MapGet("advertisements", () => Results.Ok(platform.Ads));
            api.MapGet("broadcasts", () => Results.Ok(platform.Broadcasts));
            api.MapGet("timezones", () => Results.Ok(Platform.Timezones()));
            api.MapGet("command", () => Results.Ok(platform.Commands));
            api.MapGet("command/object/{imei}", (string imei) => platform.CommandInfo(imei));
            api.MapPost("command/object", (CommandRequest c) => platform.SubmitCommand(c.Imei, c.Command));
            api.MapPost("report", (Report r) => platform.Report(r));
            // The app's pictures: the tutorial's and the tracker models'.
            app.MapMethods("Content/img/{**path}", new[] { "GET", "HEAD" }, (string path) => Platform.Picture(path));

            // The user's own host.
            api.MapGet("settings/{userId:int}", (int userId, HttpRequest r) =>
                platform.AsUser(r, userId, u => Results.Ok(u.Settings)));
            api.MapPost("settings/{userId:int}", (int userId, Setting s, HttpRequest r) =>
                platform.AsUser(r, userId, u => platform.SaveSettings(u, s)));
            api.MapGet("objects/{userId:int}", (int userId, HttpRequest r) =>
                platform.AsUser(r, userId, u => Results.Ok(platform.Objects(u))));
            api.MapDelete("objects/{imei}", (string imei, HttpRequest r) =>
                platform.AsUser(r, null, u => platform.DeleteObject(u, imei)));
            api.MapPost("object", (NewObject o, HttpRequest r) =>
                platform.AsUser(r, null, u => platform.CreateObject(u, o)));
            api.MapGet("events/{userId:int}", (int userId, HttpRequest r) =>
                platform.AsUser(r, userId, u => Results.Ok(platform.Events(u))));
            api.MapGet("zones/{userId:int}", (int userId, HttpRequest r) =>
                platform.AsUser(r, userId, u => Results.Ok(platform.Zones(u))));
            api.MapPost("zone", (NewZone z, HttpRequest r) =>
                platform.AsUser(r, null, u => platform.CreateZone(u, z)));
            api.MapDelete("zone/{id:int}", (int id, HttpRequest r) =>
                platform.AsUser(r, null, u => platform.DeleteZone(u, id)));
            api.MapPost("history", (HistoryRequest h, HttpRequest r) =>
                platform.AsUser(r, null, u => platform.History(u, h, false)));
            api.MapPost("history_v1", (HistoryRequest h, HttpRequest r) =>
                platform.AsUser(r, null, u => platform.History(u, h, true)));
            api.MapPost("images", (ImageRequest i, HttpRequest r) =>
                platform.AsUser(r, null, u => Results.Ok(platform.Images(i.paths))));

            return app;
        }
    }

    public record Credentials(string username, string password);
    public record NewUser(string Username, string Timezone, string Phonenumber, string Fullname);
    public record NewObject(string Name, string Imei, string Model);
    public record NewZone(string ZoneName, string ZoneType, string Vertices);
    public record CommandRequest(string Imei, string Command, string Model);
    public record HistoryRequest(string imei, JsonElement from, JsonElement to);
    public record ImageRequest(List<string> paths);
    public record Report(string imei, double lat, double lng, double speed, double angle, string param);
}
