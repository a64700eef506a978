// FXServer's part, played by the stand-in host: starts the resource, then carries players' events to it.
// Input lines: <player> <event> [json array of arguments]
using CitizenFX.Core;
using CitizenFX.Core.Native;
using JalbeLix.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

// The first argument, when given, is the resource folder; its last path part becomes the resource
// name.
Host.ResourcePath = args.Length > 0 ? args[0] : "TelleRen-Trains";
new ServerMain();
// TriggerEvent returns true when a handler called CancelEvent.
if (Host.TriggerEvent("onResourceStart", null, API.GetCurrentResourceName()))
    Console.WriteLine("onResourceStart was cancelled");
PrintSent();

string line;
while ((line = Console.ReadLine()) != null)
{
    // The limit of 3 keeps a JSON array that contains spaces in one part.
    string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length < 2)
        continue;

    //A new player id connects that player
    Player player = Host.Players.Find(p => p.Handle == parts[0]);
    if (player == null)
        Host.Players.Add(player = new Player(parts[0]));

    try
    {
        // Only plain values are accepted: a nested array or object fails the JValue cast and is
        // printed as an error.
        object[] eventArgs = parts.Length > 2 ? JArray.Parse(parts[2]).Select(t => ((JValue)t).Value).ToArray() : new object[0];
        Host.TriggerEvent(parts[1], player, eventArgs);
    }
    catch (Exception ex)
    {
        Console.WriteLine($"error: {ex.GetBaseException().Message}");
    }
    PrintSent();
}

void PrintSent()
{
    foreach (SentEvent sent in Host.Sent)
        Console.WriteLine($"-> {(sent.Target == null ? "all" : "player " + sent.Target.Handle)} {sent.Name} {JsonConvert.SerializeObject(sent.Args)}");
    // Clearing after printing shows each sent event once.
    Host.Sent.Clear();
}
