/*
 * Tests the camera, start fade, pause menu, settings and free flight by starting a scene through
 * GameTest, driving it with Run steps written as strings (key, click, set, wait, mouse, hold) and
 * then checking found objects, their components and the static state in Time, Cursor,
 * AudioListener and PauseMenuManager. Timing assertions rest on the wait lengths in those steps,
 * so changing a duration in the game code can move a check across its threshold.
 */
using System;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraTests : GameTest
{
    [Fact]
    public void TheLevelStartsAtTheStartPointAndTheFadeClears()
    {
        Start("MainGame");
        Transform camera = Host.Find("Camera").transform, start = Host.Find("StartPoint").transform;
        // Only y and z are compared with the start point; x is left free.
        Assert.Equal((start.position.y, start.position.z), (camera.position.y, camera.position.z));
        Assert.Equal(15f, Get<CinemachinePanTilt>("Camera").TiltAxis.Value, 3);
        Assert.Equal(0f, Get<CinemachinePanTilt>("Camera").PanAxis.Value, 3);
        Assert.True(Get<Image>("StartFade").color.a > 0.9f);
        Run("wait 2.1");
        Assert.Equal(0f, Get<Image>("StartFade").color.a);
        Assert.False(Get<Image>("StartFade").raycastTarget);
        // The fade is made opaque again so that the second starter has something to clear. The
        // component is added while its object is inactive, so both fields are already set when the
        // object turns on. With a duration of zero, the fade must be fully clear within a single
        // 0.1 step.
        Get<Image>("StartFade").color = Color.black;
        GameObject instant = new GameObject("InstantStarter");
        instant.SetActive(false);
        LevelStarter starter = instant.AddComponent<LevelStarter>();
        starter.fadeScreen = Get<Image>("StartFade");
        starter.fadeDuration = 0f;
        instant.SetActive(true);
        Run("wait 0.1");
        Assert.Equal(0f, Get<Image>("StartFade").color.a);
        Assert.False(Get<Image>("StartFade").raycastTarget);
    }

    [Fact]
    public void EscapePausesAndResumesAndTheMenuButtonLeaves()
    {
        Start("MainGame");
        Run("key Escape");
        Assert.True(PauseMenuManager.isPaused && AudioListener.pause && Cursor.visible);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Get<AudioSource>("PauseMusic").isPlaying);
        Run("key Escape");
        Assert.False(PauseMenuManager.isPaused || Cursor.visible);
        Assert.Equal(1f, Time.timeScale);
        // Leaving for the main menu from a paused game must also restore the time scale to 1 and
        // unpause audio.
        Run("key Escape", "click MainMenu");
        Assert.Equal("MainMenu", Engine.sceneName);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
    }

    [Fact]
    public void PauseSettingsSetTheLensAndBothGainsFromTheirBase()
    {
        Start("MainGame");
        // Sensitivity is set twice, and the gains must be 3 and -3, not 6 and -6. So the last
        // value replaces the earlier one instead of stacking on it, and the second controller
        // keeps its opposite sign.
        Run("key Escape", "click Settings", "set FOV 70", "set Sensitivity 2", "set Sensitivity 3");
        Assert.Equal(70f, Get<CinemachineCamera>("Camera").Lens.FieldOfView);
        Assert.Equal(new[] { 3f, -3f }, Get<CinemachineInputAxisController>("Camera").Controllers.Select(c => c.Input.LegacyGain));
    }

    [Fact]
    public void EscapeClosesTheSettingsFirstAndDoesNothingOnceTheGameIsLost()
    {
        Start("MainGame");
        Run("key Escape", "click Settings", "key Escape");
        Assert.False(Active("PauseSettings"));
        Assert.True(Active("PausePanel") && PauseMenuManager.isPaused);
        Run("click Resume");

        ReachEmergency();
        // Once these steps have run, Escape must neither pause the game nor open the panel.
        Run("click AZ5", "wait 6.1", "key Escape");
        Assert.False(PauseMenuManager.isPaused);
        Assert.False(Active("PausePanel"));
    }

    [Fact]
    public void TheShakeEasesBackToZero()
    {
        ReachEmergency();
        Transform camera = Host.Find("Camera").transform;
        Vector3 home = camera.localPosition;
        Countdown(9f);
        // The offset is measured as |dx|+|dy| from the rest position, sampled over 30 steps of
        // 0.02 s (0.6 s in all). It must pass 0.001 at some point and fall below 0.0001 after the
        // three-second wait.
        float most = 0f;
        for (int i = 0; i < 30; i++)
        {
            Run("wait 0.02");
            most = Math.Max(most, Math.Abs(camera.localPosition.x - home.x) + Math.Abs(camera.localPosition.y - home.y));
        }
        Assert.True(most > 0.001f);
        Run("click AZ5", "wait 3");
        Assert.True(Math.Abs(camera.localPosition.x - home.x) + Math.Abs(camera.localPosition.y - home.y) < 0.0001f);
    }

    [Fact]
    public void FreeFlightTurnsWithTheMouseAndFliesWithTheKeys()
    {
        Start("FreeFlight");
        Transform camera = Host.Find("Camera").transform;
        Run("mouse 45 0", "hold W 1");
        // A yaw of 90 turns forward from +z to +x, which is why holding W shows up in position.x.
        Assert.Equal(90f, camera.localEulerAngles.y, 2);
        Assert.Equal(10f, camera.position.x, 2);
        Run("hold LeftShift E 0.5");
        Assert.Equal(15f, camera.position.y, 2);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }
}
