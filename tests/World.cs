using System;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's world for the tests: the stand-in server started once, the scenes registered, the
/// scripts' log kept, and the host's commands to drive them.
/// </summary>
static class World
{
    static readonly StringWriter log = new StringWriter();

    static World()
    {
        Console.SetOut(log);
        Program.Register();
    }

    public static string Log => log.ToString();

    public static void Load(string scene)
    {
        log.GetStringBuilder().Clear();
        Engine.QuitRequested = false;
        Assert.True(Engine.Load(scene));
        Engine.Frame();
    }

    /// <summary>
    /// Runs each command as the host does, with a frame after it.
    /// </summary>
    public static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Commands.Run(command);
            Engine.Frame();
        }
    }

    /// <summary>
    /// Runs the commands as a player whose locale writes decimals with a comma.
    /// </summary>
    public static void DoWithDecimalComma(params string[] commands)
    {
        CultureInfo before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Do(commands);
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
        }
    }

    public static void WaitFor(Func<bool> condition, float seconds)
    {
        Engine.Run(seconds, condition);
        Assert.True(condition(), "timed out");
    }

    public static GameObject Find(string name) => GameObject.Find(name);

    public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    public static string Text(string name) => Find<TMP_Text>(name).text;

    /// <summary>
    /// The label in a button's first child.
    /// </summary>
    public static string Label(string button) => Find(button).transform.GetChild(0).GetComponent<TMP_Text>().text;
}
