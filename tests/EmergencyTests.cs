/*
 * Plays MainGame into the emergency and checks what the countdown and each ending do. Countdown
 * checkpoints verify texts, camera shake, lights, sounds and the glass cover. Letting the timer
 * run out, pressing AZ5, or touching any other control leads to a different ending. The epilogue
 * and credits, the restart key and the retry button are checked afterwards. Epilogue texts carry
 * intervention times over from earlier runs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EmergencyTests : GameTest
{
    [Fact]
    public void TheCountdownRunsItsTextsSoundsLightsShakeAndGlassInOrder()
    {
        ReachEmergency();
        GameManager game = Game;
        Assert.True(game.emergencyBeacon.enabled && game.sirenSource.isPlaying);
        Assert.True(game.redLights.All(l => l.enabled) && game.mainLights.All(l => !l.enabled));
        // Countdown reads the timer when it is called, so successive calls chain. Each one waits
        // only the gap to the next number of seconds left.
        Countdown(33f);
        Assert.Equal(game.blockA1Text, Text("Status"));
        Assert.Equal(0f, game.cameraShake.intensity);
        Countdown(29f);
        Assert.Equal(game.blockA2Text, Text("Status"));
        // The camera shake rises in steps: 0 at 33 s left, 0.15 at 29, 0.3 at 19 and 0.6 at 8.
        Assert.Equal(0.15f, game.cameraShake.intensity);
        Countdown(19f);
        Assert.StartsWith("СИСТЕМА ДЕСТАБИЛИЗИРОВАНА ОПЕРАТОРОМ!\nТЕМПЕРАТУРНЫЙ ВЫБРОС ЧЕРЕЗ: 19.0", Text("Status"));
        Assert.Equal(0.3f, game.cameraShake.intensity);
        Assert.False(game.signalSource.isPlaying);
        Countdown(8f);
        Assert.Equal(game.baitPromptText, Text("Status"));
        Assert.Equal(0.6f, game.cameraShake.intensity);
        Assert.True(game.signalSource.isPlaying);
        // By 8 s left, the glass cover has rotated to 270° around z and the console light is
        // dimmed to 0.4.
        Assert.Equal(270f, game.az5GlassCover.localEulerAngles.z, 2);
        Assert.Equal(0.4f, game.consoleLights[0].intensity, 3);
        Countdown(1f);
        // The dispatcher clips play in countdown order, and exactly these three play before 1 s is
        // left.
        Assert.Equal(new[] { "dispatcher_35", "dispatcher_30", "dispatcher_10" }, game.dispatcherSource.played.Select(c => c.name));
    }

    [Fact]
    public void WaitingTheCountdownOutGivesTheEpilogueTheCreditsAndTheMenu()
    {
        ReachEmergency();
        // A negative value waits 0.1 s past zero, so the timer runs out.
        Countdown(-0.1f);
        Assert.StartsWith("СЕРВОПРИВОДЫ СУЗ: ПРОВЕРКА ПРОЙДЕНА.", Text("Status"));
        Assert.False(Game.sirenSource.isPlaying);
        Run("wait 6.5");
        Assert.Equal("Попыток вмешательства в работу блока:\nне зафиксировано.", Text("Status"));
        Run("wait 7");
        Assert.Equal(Game.creditsScreen1, Text("CreditsText"));
        Assert.True(Cursor.visible);
        // After 62 s the credit buttons are fully shown, but the scene has not changed yet. The
        // menu loads on its own within a further 2.6 s.
        Run("wait 62");
        Assert.Equal(1f, Get<CanvasGroup>("CreditsButtons").alpha);
        Assert.Equal("MainGame", Engine.sceneName);
        Run("wait 2.6");
        Assert.Equal("MainMenu", Engine.sceneName);
    }

    [Fact]
    public void TheMenuButtonAtTheEndOfTheCreditsLoadsTheMenu()
    {
        ReachEmergency();
        Countdown(0f);
        // 75.2 s after zero the credits end, and the menu button is clickable.
        Run("wait 75.2", "click ToMainMenu");
        Assert.Equal("MainMenu", Engine.sceneName);
    }

    [Fact]
    public void AZ5GivesTheFalseReliefTheExplosionAndItsLoseTextThenAKeyRestarts()
    {
        ReachEmergency();
        Countdown(8f);
        Run("click AZ5");
        GameManager game = Game;
        Assert.Equal(game.reliefTextAZ5, Text("Status"));
        Assert.True(game.shutdownSource.isPlaying);
        Assert.Equal("0 МВт", Text("PowerCurrent"));
        // The false relief lasts until 4.6 s after the press. The explosion follows 1.5 s later.
        Run("wait 4.6");
        Assert.Equal(game.realityHitText, Text("Status"));
        Run("wait 1.5");
        Assert.Equal("СВЯЗЬ ПОТЕРЯНА.", Text("Status"));
        Assert.True(game.explosionEffect.activeSelf);
        Run("wait 5", "key Space", "wait 7");
        Assert.Equal(game.loseTextAZ5, Text("LoseText"));
        Assert.Equal(1f, game.loseButtonGroup.alpha);

        // A key on the lose screen restarts the game. After 3.5 s phase one is back, and the
        // tumblers work again.
        Run("key Space", "wait 3.5");
        Assert.StartsWith("СИСТЕМА ОЖИДАЕТ ЗАПУСКА", Text("Status"));
        Assert.False(Active("LoseScreen"));
        Run("click Tumbler1", "click Tumbler2", "click Tumbler3", "wait 0.1");
        Assert.StartsWith("ВНИМАНИЕ!", Text("Status"));
    }

    [Fact]
    public void ATumblerOrAButtonDuringTheEmergencyGivesTheTumblerLoseText()
    {
        foreach (string control in new[] { "Tumbler2", "PressureDown" })
        {
            // Each pass resets the engine so that both controls start from a fresh scene.
            Engine.Reset();
            ReachEmergency();
            Run("click " + control);
            Assert.Equal(Game.reliefTextTumblers, Text("Status"));
            Assert.Equal("3200 МВт", Text("PowerCurrent"));
            // Clicking Tumbler2 switches it off, so all tumblers are on only in the PressureDown
            // pass.
            Assert.Equal(control != "Tumbler2", Game.tumblers.All(t => t.isOn));
            Run("wait 20");
            Assert.Equal(Game.loseTextTumblers, Text("LoseText"));
        }
    }

    [Fact]
    public void TheEpilogueNamesTheLastInterventions()
    {
        ReachEmergency();
        Countdown(30f);
        // AZ5 with 30 s left is expected below as an intervention at 10.x seconds. The restart
        // keeps that record.
        Run("click AZ5", "wait 20", "key Space", "wait 3.5");
        PlayToEmergency();
        Countdown(-0.1f);
        Run("wait 6.5");
        Assert.Matches(@"^Предыдущие попытки: вмешательство\nзафиксировано на 10\.\d сек\.$", Text("Status"));

        // Retry after the credits reloads MainGame with the ambient sound at full volume.
        Run("wait 69", "click Retry", "wait 3");
        Assert.Equal("MainGame", Engine.sceneName);
        Assert.True(Game.ambientSource.isPlaying && Game.ambientSource.volume == 1f);
        PlayToEmergency();
        Countdown(20f);
        Run("click Tumbler1", "wait 20", "key Space", "wait 3.5");
        PlayToEmergency();
        Countdown(-0.1f);
        Run("wait 6.5");
        // The second run's intervention, at 20 s left, is listed after the first, separated by a
        // slash.
        Assert.Matches(@"^Предыдущие попытки: вмешательство\nзафиксировано на 10\.\d сек / 20\.\d сек\.$", Text("Status"));
    }
}
