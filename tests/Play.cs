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
        Time.time = 0;
        Debug.output = log.Add;
        Input.axes.Clear();
        _beforeStart?.Invoke(dataPath);
        foreach (string store in new[] { "m_StoreController", "m_StoreExtensionProvider" })
        {
            //a new start of the app: the store is initialised anew
            typeof(IAPManager).GetField(store, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }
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

    // The main menu with the daily reward popup closed.
    public Play Menu() => Do("click DailyRewardManager.CloseDailyRewardPopup", "wait 0.5");

    // Level _level started from the level select, past the tutorial and the rate panel.
    public Play Level(int _level)
    {
        Menu();
        Game.levelCompleted = Math.Max(Game.levelCompleted, _level - 1);
        Game.isTutorialShowed = true;
        Game.isRated = true;
        Game.chestRewardManager.collectedChestRewards.Add(_level);
        return Do("click MenuManager.ShowLevelSelect", "click LevelButton" + _level + "/LevelButton.SelectLevel", "wait 1");
    }

    public bool Active(string _name) => Host.Objects().Any(g => g.name == _name && g.activeInHierarchy);

    public GameObject Find(string _name) => Host.Objects().First(g => g.name == _name);

    public List<Brick> Bricks() => Game.currentLevelBrickContainer.Cast<Transform>().Select(t => t.GetComponent<Brick>()).Where(b => b && !b.isDestroyed).ToList();

    // Restarts the game on the same data folder, as a new start of the app.
    public void Restart(string _scene = "Game")
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
        Host.Start(_scene);
        Engine.Step();
    }
}

public static class PlayExtensions
{
    // The components of type T on the children of _parent.
    public static T[] Children<T>(this GameObject _parent) where T : Component => _parent.transform.Children<T>();
    public static T[] Children<T>(this Transform _parent) where T : Component => _parent.Cast<Transform>().Select(t => t.GetComponent<T>()).Where(c => c).ToArray();

    // Keeps the paddle under the lowest ball, as a finger would, for _seconds.
    public static Play Follow(this Play _play, float _seconds)
    {
        for (int i = 0; i < _seconds * 60; i++)
        {
            GameManager game = GameManager.instance;
            GameObject ball = game.activeBalls.Where(b => b).OrderBy(b => b.transform.position.y).FirstOrDefault();
            float dx = ball && game.paddleGO ? ball.transform.position.x - game.paddleGO.transform.position.x : 0;
            _play.Do("drag " + (dx / (Engine.frameTime * 0.8f)).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        return _play;
    }

    // Keeps the paddle away from the ball until a life is lost, for _seconds at most.
    public static Play Miss(this Play _play, float _seconds)
    {
        int lifes = _play.Game.lifes;
        for (int i = 0; i < _seconds * 10 && _play.Game.lifes == lifes; i++)
        {
            GameObject ball = _play.Game.activeBalls.FirstOrDefault(b => b);
            if (ball)
            {
                _play.Game.paddleGO.transform.position = new Vector3(ball.transform.position.x > 0 ? -2.2f : 2.2f, -4);
            }
            _play.Do("wait 0.1");
        }
        return _play;
    }
}
