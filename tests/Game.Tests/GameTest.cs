/*
 * What the game's tests share: one world at a time, started afresh by the game's start (Player)
 * with empty PlayerPrefs and a fixed random seed, and short ways to reach a scene and its objects.
 */
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
    protected Player p;

    protected GameTest()
    {
        System.Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_PATH",
            Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid() + ".txt"));
        Random.InitState(2);
        p = new Player(TextWriter.Null);
    }

    /// <summary>Plays the chosen practice level from the front end: 1 the shop, 2 the race.</summary>
    protected void Play(int level)
    {
        p.Do("click Btn_Practice");
        p.Do("click Btn_Level" + level);
        p.Do("click Btn_Play");
        p.Wait(0.5f);
    }

    protected static GameObject Find(string name)
    {
        return Player.Find(name);
    }

    protected static T Get<T>(string name) where T : Component
    {
        return Player.Find(name).GetComponent<T>();
    }

    protected static string Text(string name)
    {
        return Get<TextMeshProUGUI>(name).text;
    }

    protected static GameManager GM
    {
        get { return Get<GameManager>("GameManager"); }
    }
}
