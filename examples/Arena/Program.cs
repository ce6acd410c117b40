using System;
using EvsaRia.Arena;
using UnityEngine;

// Does the engine's part: builds the scene, starts play (GameManager.Awake starts the default run),
// then reads one command a line until 'quit' or the end of input.
ArenaScene scene = ArenaScene.Build();
EngineHost.StartPlay();
ArenaCommands commands = new ArenaCommands(scene);
Console.WriteLine(ArenaCommands.Help);
for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
{
    Console.WriteLine(commands.Execute(line));
    if (line.Trim() == "quit")
    {
        break;
    }
}
