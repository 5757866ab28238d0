// Stand-in for the PowerAssist monitoring server and the Wi-Fi dongle: a small HTTPS server on
// loopback that answers GET with the JSON file for the request path from a data folder and stores
// the body of a POST there. As a dongle (--dongle) a POST answers the stored body back.
//   dotnet run --project stubs/PowerAssistServer -- --port 8210 --data <folder> [--dongle]
using PowerAssistServer;

var port = 8210;
var data = Directory.GetCurrentDirectory();
var dongle = false;
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port": port = int.Parse(args[++i]); break;
        case "--data": data = args[++i]; break;
        case "--dongle": dongle = true; break;
        default: throw new ArgumentException($"Unknown option {args[i]}; use --port N --data <folder> [--dongle]");
    }
}

var app = StandInServer.Build(port, data, dongle);
Console.WriteLine($"Serving {Path.GetFullPath(data)} on https://localhost:{port}");
app.Run();
