/*
 * Plays the MainGame scene through its console controls and checks the result after each step.
 * Tumbler order, tumbler resets, the tolerance hold and its drain, screen power and colour, and
 * button press animation are each checked through the status text, tumbler states, screens, audio
 * sources and button transforms. Each test drives the scene only with the click and wait commands
 * of the shared base class. The one exception writes the game's current values directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ConsoleTests : GameTest
{
    /// <summary>
    /// Snapshots each tumbler's isOn in the order of Game.tumblers, so Assert.Equal can compare all
    /// three at once.
    /// </summary>
    static bool[] Tumblers() => Game.tumblers.Select(t => t.isOn).ToArray();

    [Fact]
    public void TumblersInOrderStartTheBalancePhaseAndPowerTheScreens()
    {
        Start("MainGame");
        // An out-of-order sequence. The assertions below require it to leave the status on the
        // waiting text and the power screen disabled.
        Run("click Tumbler1", "click Tumbler3", "wait 0.5", "click Tumbler2", "click Tumbler3");
        Assert.StartsWith("СИСТЕМА ОЖИДАЕТ", Text("Status"));
        Assert.False(Get<LineRenderer>("PowerScreen").enabled);

        // The short final wait gives the scene time to update before the screens are checked.
        Run("wait 0.5", "click Tumbler1", "click Tumbler2", "click Tumbler3", "wait 0.1");
        Assert.StartsWith("ВНИМАНИЕ! ОТРЕГУЛИРУЙТЕ", Text("Status"));
        Assert.True(Get<LineRenderer>("PowerScreen").enabled);
        Assert.True(Get<LineRenderer>("PressureScreen").enabled);
    }

    [Fact]
    public void SwitchingOffTheLastTumblerStepsBackAndAnyOtherResetsAll()
    {
        Start("MainGame");
        // Tumbler2 was the last one switched on, so switching it off steps back one tumbler and
        // leaves only Tumbler1 on.
        Run("click Tumbler1", "click Tumbler2", "click Tumbler2");
        Assert.Equal(new[] { true, false, false }, Tumblers());
        // Tumbler1 is not the last one on, so switching it off clears all three.
        Run("click Tumbler2", "click Tumbler1");
        Assert.Equal(new[] { false, false, false }, Tumblers());
    }

    [Fact]
    public void ATumblerDuringTheBalanceSendsTheGameBackToPhaseOne()
    {
        Start("MainGame");
        // PowerUp changes power during the balance, and Tumbler3 then aborts it.
        Run("click Tumbler1", "click Tumbler2", "click Tumbler3", "click PowerUp", "click Tumbler3");
        Assert.StartsWith("СБОЙ СИНХРОНИЗАЦИИ", Text("Status"));
        Assert.Equal(new[] { false, false, false }, Tumblers());
        Assert.Equal("1500 МВт", Text("PowerCurrent"));
        // Back in phase one the power control has no effect, so the reset value of 1500 stays.
        Run("click PowerUp");
        Assert.Equal("1500 МВт", Text("PowerCurrent"));
    }

    [Fact]
    public void HoldingTheBalanceForTheStabilizationTimeStartsTheEmergency()
    {
        Start("MainGame");
        PlayToBalance();
        Assert.StartsWith("СИНХРОНИЗАЦИЯ СИСТЕМ", Text("Status"));
        Assert.True(Get<AudioSource>("Sync").isPlaying);
        // 2.9 s is just short of the hold, so the status still shows synchronisation. The further
        // 0.2 s passes it.
        Run("wait 2.9");
        Assert.StartsWith("СИНХРОНИЗАЦИЯ СИСТЕМ", Text("Status"));
        Run("wait 0.2");
        Assert.StartsWith("СИСТЕМА ДЕСТАБИЛИЗИРОВАНА", Text("Status"));
    }

    [Fact]
    public void TheControlsDoNothingInsideTolerance()
    {
        Start("MainGame");
        PlayToBalance();
        float power = Game.currentPower, pressure = Game.currentPressure;
        Run("click PowerUp", "click PressureDown");
        // Exact float equality holds only because no control changed either value.
        Assert.Equal(power, Game.currentPower);
        Assert.Equal(pressure, Game.currentPressure);
    }

    [Fact]
    public void TheHoldDrainsOneAndAHalfTimesAsFastOutsideTolerance()
    {
        Start("MainGame");
        Run("click Tumbler1", "click Tumbler2", "click Tumbler3");
        GameManager game = Game;
        // Setting the values directly skips the controls, so the hold starts exactly on target.
        game.currentPower = game.targetPower;
        game.currentPressure = game.targetPressure;
        Run("wait 1");
        game.currentPower = game.targetPower + 1000f;
        Run("wait 0.3");
        Assert.StartsWith("ВНИМАНИЕ!", Text("Status"));
        Assert.False(Get<AudioSource>("Sync").isPlaying);
        game.currentPower = game.targetPower;
        Run("wait 0.02");
        // Traced: 1.0 s held, minus 0.3 s × 1.5 = 0.45, plus 0.02 s gives 0.57, shown as 0.6.
        // Draining at the normal rate would give 0.72, shown as 0.7.
        Assert.Contains("УДЕРЖАНИЕ: 0.6 / 3.0", Text("Status"));
    }

    [Fact]
    public void ScreensShowTheirValueOnlyWhenPoweredOrForcedOnInTheZoneColour()
    {
        Start("MainGame");
        Run("click Tumbler1", "wait 0.1");
        LineRenderer power = Get<LineRenderer>("PowerScreen"), pressure = Get<LineRenderer>("PressureScreen");
        Assert.True(power.enabled);
        Assert.False(pressure.enabled);
        // With only Tumbler1 on, the power screen's material colour is pure red.
        Assert.Equal(Color.red, power.material.GetColor("_BaseColor"));

        Run("click Tumbler2", "click Tumbler3");
        Balance();
        Run("wait 2");
        // After balancing, the power colour has no red left and the pressure colour is full green,
        // both to two decimals.
        Assert.Equal(0f, power.material.GetColor("_BaseColor").r, 2);
        Assert.Equal(1f, pressure.material.GetColor("_BaseColor").g, 2);

        // Together with the earlier wait of 2 s this passes the hold, and Tumbler1 then clicks
        // during the emergency.
        Run("wait 1.2", "click Tumbler1", "wait 0.1");
        Assert.Equal(new[] { false, false, false }, Tumblers());
        // Both screens stay enabled although no tumbler is on. This is the forced-on case.
        Assert.True(power.enabled && pressure.enabled);
    }

    [Fact]
    public void AClickPressesTheButtonDownAndBackWithOneClick()
    {
        Start("MainGame");
        Transform button = Host.Find("PowerUp").transform;
        Run("click PowerUp", "wait 0.1");
        // Pressing moves the button toward negative local z.
        Assert.True(button.localPosition.z < -0.01f);
        Run("wait 0.5");
        Assert.Equal(0f, button.localPosition.z, 3);
        // One click records exactly one played clip.
        Assert.Single(Get<AudioSource>("PowerUp").played);
    }

    [Fact]
    public void LockOnPressKeepsTheButtonDownUntilReset()
    {
        Start("MainGame");
        PhysicalButtonController button = Get<PhysicalButtonController>("AZ5");
        button.lockOnPress = true;
        Run("click AZ5", "wait 1");
        // With lockOnPress set, the button stays at -0.02 after a full second instead of
        // returning.
        Assert.Equal(-0.02f, button.transform.localPosition.z, 3);
        button.ResetButton();
        Run("wait 0.1");
        Assert.Equal(0f, button.transform.localPosition.z, 3);
    }
}
