// The start: the Unity player's part. It builds the scenes from the game's classes, runs frames in
// real time and passes a player's commands in, one a line from standard input:
//   wait <seconds>                          run the loop that long
//   call <path> <Component>.<Method> [args] what a button wired in the scene does (args: numbers,
//                                           true/false, text, @<path> for an object)
//   click <path>                            invoke that object's Button.onClick
//   type <path> <text>                      set an input field's text
//   key <KeyCode>                           press a key for one frame
//   mouse <x> <y>|@<path> down|up|move      the pointer at a screen point (or over an object)
//   push key=value ...                      the device receives a push message
//   push                                    the device receives the pushes the server kept for its user
//   show [<path>]                           print the active objects under the path
//   quit
// A path names objects from the first part down, active ones first; "name[n]" picks the n-th child so named.
// Options: --scene <name> (first scene, default SplashScreen), --play-mode <PlayMode> (the Game
// scene's own playMode), --server <scheme://host:port> (default http://127.0.0.1:7350), --device <id>,
// --data <folder> (persistent data), and --until-maintain <epoch>, --force-version <n>,
// --notice-version <n> (the versions and maintenance time the start hands to the connection).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (var i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
        string Option(string key, string fallback) => options.TryGetValue(key, out var v) ? v : fallback;

        Application.persistentDataPath = Path.GetFullPath(Option("data", Path.Combine(Path.GetTempPath(), "pool-host", Option("device", "device-1"))));
        SystemInfo.deviceUniqueIdentifier = Option("device", "device-1");
        Scenes.Options = options;
        Scenes.Register();

        Engine.Install();
        Engine.StartScene(Option("scene", "SplashScreen"));

        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        var last = clock.Elapsed.TotalSeconds;
        var waitUntil = 0.0;
        while (!Engine.QuitRequested)
        {
            var now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)Math.Min(now - last, 0.1));
            last = now;
            if (now >= waitUntil)
            {
                if (commands.IsCompleted) break;
                if (commands.TryTake(out var command))
                {
                    var wait = Commands.Run(command);
                    if (wait < 0) break;
                    waitUntil = clock.Elapsed.TotalSeconds + wait;
                }
            }
            Thread.Sleep(Math.Max(0, 16 - (int)((clock.Elapsed.TotalSeconds - now) * 1000)));
        }
        Engine.Quit();
        Console.Out.Flush();
        return 0;
    }
}
