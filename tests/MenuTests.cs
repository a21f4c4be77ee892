/*
 * Plays the MainMenu and BriefingScene scenes and checks menu behaviour. The menu's panel
 * switching, quit and fade into the briefing are covered, as is carrying the saved settings into a
 * later game run. The tests also cover the briefing's key handling, how the menu music carries
 * over and then fades out, and button hover animation and sounds.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void SettingsAndBackSwapThePanelsQuitQuitsAndPlayFadesIntoTheBriefing()
    {
        Start("MainMenu");
        Run("click Settings", "wait 0.2");
        Assert.False(Active("MainMenuPanel"));
        Assert.True(Active("SettingsPanel"));
        Run("click Back", "wait 0.2");
        Assert.True(Active("MainMenuPanel"));
        Assert.False(Active("SettingsPanel"));

        Run("click Quit", "wait 0.4");
        Assert.True(Application.quitRequested);

        // The quit flag is cleared by hand so the Play step starts without it.
        Application.quitRequested = false;
        Run("click Play", "wait 1");
        Assert.Equal("MainMenu", Engine.sceneName);
        // 1 s into the fade the screen is partly covered, and the scene switches between 1 s and
        // 1.6 s.
        Assert.InRange(Get<Image>("FadeScreen").color.a, 0.5f, 0.9f);
        Run("wait 0.6");
        Assert.Equal("BriefingScene", Engine.sceneName);
    }

    [Fact]
    public void MenuSettingsAreSavedAndReadBackByTheGameInTheNextRun()
    {
        Start("MainMenu");
        Run("click Settings", "wait 0.2", "set Volume 0.4", "set Resolution 1", "set FOV 80", "set Sensitivity 2");

        Engine.Reset();
        // Engine.Reset starts a new run. The prefs path is set again to the same file so the game
        // reads the values saved above.
        PlayerPrefs.path = PlayerPrefs.path;
        Start("MainGame");
        Assert.Equal(0.4f, AudioListener.volume);
        Assert.Equal(2560, Screen.width);
        Assert.Equal(80f, Get<CinemachineCamera>("Camera").Lens.FieldOfView);
        // Sensitivity 2 becomes a gain of 2 on one camera axis and -2 on the other.
        Assert.Equal(new[] { 2f, -2f }, Get<CinemachineInputAxisController>("Camera").Controllers.Select(c => c.Input.LegacyGain));
        Assert.Equal(1, Get<TMPro.TMP_Dropdown>("Resolution").value);
    }

    [Fact]
    public void BriefingIgnoresKeysUntilThePromptShowsThenFadesTheMusicAndLoadsTheGame()
    {
        Start("BriefingScene");
        // Space at 3 s comes before the prompt. At 4.4 s the prompt is still fading in, so neither
        // press starts the exit.
        Run("wait 3", "key Space", "wait 1.4", "key Space");
        Assert.InRange(Get<CanvasGroup>("ContinueText").alpha, 0.3f, 0.99f);
        Run("wait 0.2");
        Assert.True(Get<Image>("FadeScreen").color.a < 0.01f);
        Assert.True(Get<AudioSource>("BriefingMusic").volume == 1f);

        Run("key Space", "wait 0.75");
        // 0.75 s after the accepted key the music is about halfway faded, and the game loads by
        // 1.65 s.
        Assert.InRange(Get<AudioSource>("BriefingMusic").volume, 0.3f, 0.7f);
        Run("wait 0.9");
        Assert.Equal("MainGame", Engine.sceneName);
        Assert.True(PersistentMusic.instance == null);
    }

    [Fact]
    public void OneMenuMusicCarriesIntoTheBriefing()
    {
        Start("MainMenu");
        Run("click Play", "wait 2");
        Assert.Equal("BriefingScene", Engine.sceneName);
        // Exactly one music object survives into the briefing, and it is the menu's own music.
        GameObject music = Assert.Single(Engine.Objects, go => go.GetComponent<PersistentMusic>() != null);
        Assert.Equal("MenuMusic", music.name);
        Assert.True(music.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void HoverGrowsTheButtonLeaveShrinksItAndBothPlayTheirClips()
    {
        Start("MainMenu");
        Run("hover Play", "wait 0.5");
        Assert.Equal(1.1f, Host.Find("Play").transform.localScale.x, 3);
        Run("leave Play", "wait 0.5");
        Assert.Equal(1f, Host.Find("Play").transform.localScale.x, 3);
        Run("click Settings");
        // The recorded clips are one hover clip and one click clip, in that order.
        Assert.Equal(new[] { "ui_hover", "ui_click" }, Get<AudioSource>("UI_SFX_Player").played.Select(clip => clip.name));
    }
}
