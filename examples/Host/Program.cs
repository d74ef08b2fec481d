using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

/// <summary>
/// The host's part of what Unity does: starts the stand-in server, registers the scenes, loads the
/// one named by the first argument and runs frames in real time, turning the commands read from
/// standard input, one a line, into the player's clicks, keys and mouse.
/// </summary>
public static class Program
{
    public static void Register()
    {
        StandInServer.Start();
        Engine.Register("T5_Scene", T5Scene.Build);
        Engine.Register("TTT_WebsiteScene", TttScene.Build);
        Engine.Register("NN_Scene", NnScene.Build);
    }

    public static void Main(string[] args)
    {
        Register();
        string scene = args.Length > 0 ? args[0] : "T5_Scene";
        if (!Engine.Load(scene))
            Console.WriteLine("No scene named " + scene + " is registered");
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!Engine.QuitRequested && !lines.IsCompleted)
        {
            Engine.Frame();
            Thread.Sleep(10);
            while (!Engine.QuitRequested && lines.TryTake(out string line))
                Commands.Run(line);
        }
    }
}
