// Stand-in for the GPS-tracker platform's REST server, which can't be had here. It serves every
// call of the app's WebService from state kept in memory and loaded at start from seed.json (or
// the file given with --seed); `dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080`.
using DorteRel.Server;

var app = ServerHost.Build(args);
app.Run();
