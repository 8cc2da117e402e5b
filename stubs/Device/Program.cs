// The phone stand-in that runs the app. The Android head can't be built here (no Android
// workload), so this console program takes its part: it hosts App, prints the visible screen as
// text and takes a user's taps and typing as commands on standard input, one a line.
//   Device [--server URL] [--data DIR]
using DorteRel.Device;

string server = "http://127.0.0.1:5080";
string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorteRel");
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--server") server = args[i + 1];
    else if (args[i] == "--data") data = args[i + 1];
}

using var phone = new Phone(server, data, Console.Out);
Console.WriteLine(Phone.Help);
phone.Start();
string line;
while (!phone.Quit && (line = Console.ReadLine()) != null)
{
    if (Console.IsInputRedirected)
    {
        Console.WriteLine("> " + line);
    }
    phone.Run(line);
}
