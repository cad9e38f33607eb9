using System;
using ExampleHost;

// Starts the host: loads the plugins in the given folder (default: beside this program), fills the game's content,
// lays the stage and reads commands from standard input, one a line.
var host = new Host(Console.Out);
host.LoadPlugins(args.Length > 0 ? args[0] : AppContext.BaseDirectory);
host.StartStage();
string line;
while ((line = Console.ReadLine()) != null)
    host.Execute(line);
