using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts a scene through the player's own code, in a data folder of the test's own, and presses
/// what a player presses.
/// </summary>
public class Play
{
    public readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    public readonly List<string> log = new List<string>();

    public Play(string _scene = "Game", Action<string> _beforeStart = null)
    {
        Directory.CreateDirectory(dataPath);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
        UnityEngine.Random.generator = new System.Random(7);
        Debug.output = log.Add;
        Input.axes.Clear();
        _beforeStart?.Invoke(dataPath);
        Host.Start(_scene);
        Engine.Step();
    }

    public GameManager Game => GameManager.instance;

    public Play Do(params string[] _commands)
    {
        foreach (string command in _commands)
        {
            Host.Execute(command, TextWriter.Null);
        }
        return this;
    }

    public string Show() => Host.Show();

    // Restarts the game on the same data folder, as a new start of the app.
    public void Restart(string _scene = "Game")
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
        Host.Start(_scene);
        Engine.Step();
    }
}
