using System;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test in a fresh engine with its own PlayerPrefs file, and plays the scenes that
/// example/ builds through the commands a player types.
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");

    protected GameTest()
    {
        Engine.Reset();
        PauseMenuManager.isPaused = false;
        PlayerPrefs.path = prefs;
        Host.output = TextWriter.Null;
    }

    public void Dispose() => File.Delete(prefs);

    protected static void Start(string scene) => Host.Start(scene);

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands) Host.Run(command);
    }

    protected static T Get<T>(string name) where T : Component => Host.Find(name).GetComponent<T>();

    protected static bool Active(string name) => Host.Find(name).activeInHierarchy;

    protected static string Text(string name) => Get<TMP_Text>(name).text;

    protected static GameManager Game => Get<GameManager>("GameManager");

    /// <summary>Clicks pressure, then power, toward their targets until both are inside tolerance.</summary>
    protected static void Balance()
    {
        GameManager game = Game;
        for (int i = 0; i < 40; i++)
        {
            float power = game.currentPower - game.targetPower, pressure = game.currentPressure - game.targetPressure;
            if (Math.Abs(pressure) > game.pressureTolerance) Run(pressure < 0f ? "click PressureUp" : "click PressureDown");
            else if (Math.Abs(power) > game.powerTolerance) Run(power < 0f ? "click PowerUp" : "click PowerDown");
            else return;
        }
    }

    /// <summary>Starts MainGame and plays it into the emergency.</summary>
    protected static void ReachEmergency()
    {
        Start("MainGame");
        PlayToEmergency();
    }

    /// <summary>Plays from phase 1 through the tumblers into a balance inside tolerance.</summary>
    protected static void PlayToBalance()
    {
        Run("click Tumbler1", "click Tumbler2", "click Tumbler3");
        Balance();
    }

    /// <summary>Plays from phase 1 through the tumblers and the balance into the emergency.</summary>
    protected static void PlayToEmergency()
    {
        PlayToBalance();
        Run("wait 3.1");
    }

    /// <summary>Waits until the emergency countdown shows that many seconds left.</summary>
    protected static void Countdown(float secondsLeft) => Host.Wait(Game.emergencyTimer - secondsLeft);
}
