using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine world is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from empty prefs and a fresh world in the example's main menu and plays it with typed commands.
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        PlayerPrefs.DeleteAll();
        Session.Start();
    }

    protected static void Do(params string[] commands)
    {
        foreach (string command in commands) Session.Run(command);
    }

    /// <summary>What the run printed: log lines and the sounds heard.</summary>
    protected static string Printed(params string[] commands)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try { Do(commands); }
        finally { Console.SetOut(console); }
        return printed.ToString();
    }

    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    protected static object Field(object target, string name) => Session.Field(target, name);

    protected static PlayerMovement Player => Find<PlayerMovement>("Player");

    protected static Rigidbody2D Body => Find<Rigidbody2D>("Player");

    protected static void FramesUntil(Func<bool> condition, float seconds = 20f)
    {
        for (int i = 0; i < seconds * 60 && !condition(); i++) Host.Frame();
        Assert.True(condition(), "the condition never held");
    }

    protected static void Near(float expected, float actual, float within = 0.01f) =>
        Assert.InRange(actual, expected - within, expected + within);
}
