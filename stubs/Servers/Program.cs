// Stands in for the outside servers (see Server.cs): starts them and prints the CA file and the port on the first lines.
using TradeCensus.Servers;

var port = args.SkipWhile(a => a != "--port").Skip(1).Select(int.Parse).DefaultIfEmpty(8443).First();
var data = args.SkipWhile(a => a != "--data").Skip(1).DefaultIfEmpty("servers-data").First();
using var server = Server.Start(port, data);
Console.WriteLine("CA " + server.CaPath);
Console.WriteLine("PORT " + server.Port);
server.Log = Console.Out;
await Task.Delay(Timeout.Infinite);
