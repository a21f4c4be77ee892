/*
 * Builds the game's scenes in code. Register hands Engine a builder for each of four names, and
 * Engine.LoadScene runs a builder while building is set, so no component's Awake runs until every
 * object exists and every field below is assigned. Builders create named objects, fill the
 * scripts' public fields with references, and attach a Wiring whose delegates Host's click and set
 * commands call in place of UI event listeners. Names matter because Host finds objects by name;
 * clips are new AudioClips that carry only a name.
 */
using System;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Host wiring that a scene file keeps for a UI button or control: its OnClick and OnValueChanged
/// listeners.
/// </summary>
public class Wiring : MonoBehaviour
{
    /// <summary>
    /// Called by Host's click command after the object's pointer-down handlers.
    /// </summary>
    public Action onClick;
    /// <summary>
    /// Called by Host's set command with the typed number, after any Slider or Dropdown value is
    /// set.
    /// </summary>
    public Action<float> onValueChanged;
}

/// <summary>
/// The scenes that the editor's scene files would hold, built in code: objects, components,
/// inspector values, references and event wiring. Clips and images are blank placeholders.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // These names are the only ones Host.Start, scene loads and nextSceneName can use; Engine
        // refuses any other.
        Engine.RegisterScene("MainMenu", MainMenu);
        Engine.RegisterScene("BriefingScene", Briefing);
        Engine.RegisterScene("MainGame", MainGame);
        Engine.RegisterScene("FreeFlight", FreeFlight);
    }

    static void MainMenu()
    {
        MainMenuManager menu = Add<MainMenuManager>("MainMenuManager");
        // A bare root object: the buttons below are its children, so deactivating the panel makes
        // them inactive in the hierarchy, and Host's click on them then does nothing.
        menu.mainMenuPanel = new GameObject("MainMenuPanel");
        Button("Play", menu.mainMenuPanel, menu.PlayGame);
        Button("Settings", menu.mainMenuPanel, menu.OpenSettings);
        Button("Quit", menu.mainMenuPanel, menu.QuitGame);

        menu.settingsPanel = new GameObject("SettingsPanel");
        (menu.volumeSlider, menu.resolutionDropdown, menu.fovSlider, menu.sensitivitySlider) =
            Settings(menu.settingsPanel, menu.SetVolume, menu.SetResolution, menu.SetFOV, menu.SetSensitivity, menu.CloseSettings);

        // Transparent and active, unlike the opaque fades the other scenes start with.
        menu.fadeScreen = Overlay("FadeScreen", 0f, true);
        Music("MenuMusic", "menu_music");
    }

    static void Briefing()
    {
        BriefingManager briefing = Add<BriefingManager>("BriefingManager");
        briefing.fadeScreen = Overlay("FadeScreen", 1f, true);
        briefing.continueTextGroup = Add<CanvasGroup>("ContinueText");
        // The text sits on the same object as the CanvasGroup, so Look shows the prompt's words
        // and alpha on one line.
        briefing.continueTextGroup.gameObject.AddComponent<TMP_Text>().text = "Нажмите любую клавишу";
        briefing.nextSceneName = "MainGame";
        Music("BriefingMusic", "briefing_music");
    }

    static void MainGame()
    {
        GameManager game = Add<GameManager>("GameManager");
        game.powerCurrentText = Text("PowerCurrent");
        game.powerTargetText = Text("PowerTarget");
        game.pressureCurrentText = Text("PressureCurrent");
        game.pressureTargetText = Text("PressureTarget");
        game.statusText = Text("Status");

        // Three tumblers placed 0.3 apart, at x = -0.3, 0 and 0.3.
        game.tumblers = new TumblerController[3];
        for (int i = 0; i < 3; i++)
        {
            // A copy for each pass: the loop variable i is shared by every pass, so a lambda
            // reading it would see 3 after the loop, and each tumbler would call PressTumbler(4).
            int id = i + 1;
            TumblerController tumbler = Add<TumblerController>("Tumbler" + id);
            tumbler.transform.localPosition = new Vector3(-0.3f + 0.3f * i, 1f, 0.5f);
            tumbler.clickSound = Clip("tumbler_click");
            // Clicking TumblerN calls GameManager.PressTumbler(N) rather than the tumbler's own
            // methods.
            Wire(tumbler.gameObject).onClick = () => game.PressTumbler(id);
            game.tumblers[i] = tumbler;
        }

        ConsoleButton("PowerUp", () => game.IncreasePower(100f));
        ConsoleButton("PowerDown", () => game.DecreasePower(100f));
        ConsoleButton("PressureUp", () => game.IncreasePressure(5f));
        ConsoleButton("PressureDown", () => game.DecreasePressure(5f));
        // The AZ5 button is also handed to GameManager as baitButton; its click runs SingleClick,
        // then BaitButtonClick.
        game.baitButton = ConsoleButton("AZ5", game.BaitButtonClick);
        game.az5GlassCover = new GameObject("AZ5Glass").transform;

        // Looping but not playing on wake, so these stay silent until the game plays them.
        game.ambientSource = Sound("Ambient", "reactor_hum", true);
        game.syncSource = Sound("Sync", "sync_whine", true);
        game.sirenSource = Sound("Siren", "az5_siren", true);
        game.signalSource = Sound("Signal", "signal_beep", true);
        // No clip of its own; each dispatcher event carries a clip named from its trigger time,
        // such as "dispatcher_35".
        game.dispatcherSource = Sound("Dispatcher", null, false);
        game.dispatcherEvents = new[] { Dispatcher(35f), Dispatcher(30f), Dispatcher(10f) };
        game.explosionSound = Sound("ExplosionSound", "explosion", false);
        game.explosionEffect = new GameObject("ExplosionEffect");
        game.shutdownSource = Sound("Shutdown", "shutdown", false);
        game.rumbleSource = Sound("Rumble", "rumble", false);

        game.emergencyBeacon = Add<Light>("Beacon");
        game.consoleLights = new[] { Add<Light>("ConsoleLight1"), Add<Light>("ConsoleLight2") };
        game.mainLights = new[] { Add<Light>("MainLight1"), Add<Light>("MainLight2") };
        game.redLights = new[] { Add<Light>("RedLight1"), Add<Light>("RedLight2") };

        GameObject camera = new GameObject("Camera");
        CinemachineCamera virtualCamera = camera.AddComponent<CinemachineCamera>();
        camera.AddComponent<CinemachinePanTilt>();
        CinemachineInputAxisController input = camera.AddComponent<CinemachineInputAxisController>();
        // Look prints these gains; tilt's is -1, the opposite sign to pan's.
        input.Controllers.Add(new CinemachineInputAxisController.Controller { Name = "Look X (Pan)", Input = new CinemachineInputAxisController.Reader { LegacyGain = 1f } });
        input.Controllers.Add(new CinemachineInputAxisController.Controller { Name = "Look Y (Tilt)", Input = new CinemachineInputAxisController.Reader { LegacyGain = -1f } });
        game.cameraShake = camera.AddComponent<CameraShake>();

        Transform start = new GameObject("StartPoint").transform;
        start.position = new Vector3(0f, 1.6f, -1f);
        // The start point stands 1.6 up and 1 back, turned 15 degrees about X.
        start.rotation = Quaternion.Euler(15f, 0f, 0f);
        LevelStarter starter = Add<LevelStarter>("LevelStarter");
        starter.playerCamera = camera.transform;
        starter.startingPoint = start;
        // StartFade is opaque and active, BlackScreen below is opaque but inactive, and
        // CreditsBlackScreen is transparent and inactive.
        starter.fadeScreen = Overlay("StartFade", 1f, true);
        game.levelStarter = starter;

        game.blackScreenFade = Overlay("BlackScreen", 1f, false);
        game.loseScreenGroup = Add<CanvasGroup>("LoseScreen");
        game.loseScreenText = Text("LoseText", game.loseScreenGroup.gameObject);
        game.loseButtonGroup = Add<CanvasGroup>("RestartPrompt");

        game.creditsBlackScreen = Overlay("CreditsBlackScreen", 0f, false);
        game.creditsTextGroup = Add<CanvasGroup>("CreditsTextGroup");
        game.creditsText = Text("CreditsText", game.creditsTextGroup.gameObject);
        game.dedicationGroup = Add<CanvasGroup>("Dedication");
        game.dedicationPhotoImage = Add<Image>("DedicationPhoto", game.dedicationGroup.gameObject);
        game.dedicationNamesText = Text("DedicationNames", game.dedicationGroup.gameObject);
        game.creditsButtonGroup = Add<CanvasGroup>("CreditsButtons");
        // Each label is a child of its button and both are named "Label", so Host's Find("Label")
        // gives the Retry one; the buttons themselves are found as Retry and ToMainMenu.
        Text("Label", Button("Retry", game.creditsButtonGroup.gameObject, game.RestartFromCredits)).text = "Попробовать снова";
        Text("Label", Button("ToMainMenu", game.creditsButtonGroup.gameObject, () => game.GoToMainMenuFromCredits())).text = "В главное меню";
        game.creditsMusicSource = Sound("CreditsMusic", "credits_music", true);
        game.dedicationChimeSource = Sound("DedicationChime", "chime", false);

        // The power screen is tied to tumbler 1, the pressure screen to tumbler 2.
        Oscilloscope("PowerScreen", game, OscilloscopeScreen.DataType.Power, 1);
        Oscilloscope("PressureScreen", game, OscilloscopeScreen.DataType.Pressure, 2);

        PauseMenuManager pause = Add<PauseMenuManager>("PauseMenu");
        pause.pauseMenuPanel = new GameObject("PausePanel");
        Button("Resume", pause.pauseMenuPanel, pause.ResumeGame);
        Button("Settings", pause.pauseMenuPanel, pause.OpenSettings);
        Button("MainMenu", pause.pauseMenuPanel, pause.LoadMainMenu);
        pause.settingsPanel = new GameObject("PauseSettings");
        (pause.volumeSlider, pause.resolutionDropdown, pause.fovSlider, pause.sensitivitySlider) =
            Settings(pause.settingsPanel, pause.SetVolume, pause.SetResolution, pause.SetFOV, pause.SetSensitivity, pause.CloseSettings);
        // The pause menu gets the camera built above and its input controller.
        pause.virtualCamera = virtualCamera;
        pause.inputController = input;
        pause.pauseMusic = Sound("PauseMusic", "pause_music", true);
    }

    static void FreeFlight()
    {
        Add<FlyCamera>("Camera");
    }

    static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        // A null parent leaves the object at the root.
        go.transform.parent = parent?.transform;
        // While a scene builds, AddComponent defers Awake, so fields set after this call are in
        // place when Awake runs.
        return go.AddComponent<T>();
    }

    static TMP_Text Text(string name, GameObject parent = null) => Add<TMP_Text>(name, parent);

    /// <summary>
    /// A null name gives no clip, as for the Dispatcher source.
    /// </summary>
    static AudioClip Clip(string name) => name == null ? null : new AudioClip { name = name };

    static Wiring Wire(GameObject go) => go.AddComponent<Wiring>();

    /// <summary>
    /// A black Image whose alpha 1 hides what is behind it and 0 shows it; active decides whether
    /// it is present at start.
    /// </summary>
    static Image Overlay(string name, float alpha, bool active)
    {
        Image image = Add<Image>(name);
        image.color = new Color(0f, 0f, 0f, alpha);
        image.gameObject.SetActive(active);
        return image;
    }

    static GameObject Button(string name, GameObject panel, Action onClick)
    {
        ButtonHoverEffect hover = Add<ButtonHoverEffect>(name, panel);
        hover.hoverSound = Clip("ui_hover");
        hover.clickSound = Clip("ui_click");
        Wire(hover.gameObject).onClick = onClick;
        // Returns the object so callers can parent a label to it.
        return hover.gameObject;
    }

    /// <summary>The settings panel's controls, the same in the main menu and the pause menu.</summary>
    static (Slider, TMP_Dropdown, Slider, Slider) Settings(GameObject panel, Action<float> volume, Action<int> resolution,
        Action<float> fov, Action<float> sensitivity, Action back)
    {
        // Controls are made in tuple order, so they appear in Engine.Objects, and in Look, as
        // Volume, Resolution, FOV, Sensitivity, then Back.
        var controls = (Slider("Volume", panel, volume), Dropdown(panel, resolution), Slider("FOV", panel, fov), Slider("Sensitivity", panel, sensitivity));
        Button("Back", panel, back);
        return controls;
    }

    static TMP_Dropdown Dropdown(GameObject panel, Action<int> onValueChanged)
    {
        TMP_Dropdown dropdown = Add<TMP_Dropdown>("Resolution", panel);
        // Host passes a float; the cast truncates, so "set Resolution 1.9" reaches the handler as
        // 1.
        Wire(dropdown.gameObject).onValueChanged = value => onValueChanged((int)value);
        return dropdown;
    }

    static Slider Slider(string name, GameObject panel, Action<float> onValueChanged)
    {
        Slider slider = Add<Slider>(name, panel);
        Wire(slider.gameObject).onValueChanged = onValueChanged;
        return slider;
    }

    static GameObject ConsoleButton(string name, Action onClick)
    {
        PhysicalButtonController button = Add<PhysicalButtonController>(name);
        button.clickSound = Clip("button_click");
        // SingleClick runs before the console action on every click.
        Wire(button.gameObject).onClick = () =>
        {
            button.SingleClick();
            onClick();
        };
        return button.gameObject;
    }

    static AudioSource Sound(string name, string clip, bool loop)
    {
        AudioSource source = Add<AudioSource>(name);
        source.clip = Clip(clip);
        source.loop = loop;
        // Overrides AudioSource's own default of true, so no source made here starts by itself.
        source.playOnAwake = false;
        return source;
    }

    static void Music(string name, string clip)
    {
        AudioSource source = Sound(name, clip, true);
        // Music sources alone start when the scene wakes.
        source.playOnAwake = true;
        source.gameObject.AddComponent<PersistentMusic>();
    }

    static GameManager.DispatcherEvent Dispatcher(float triggerTime) =>
        new GameManager.DispatcherEvent { triggerTime = triggerTime, clip = Clip("dispatcher_" + triggerTime) };

    static void Oscilloscope(string name, GameManager game, OscilloscopeScreen.DataType data, int tumblerId)
    {
        OscilloscopeScreen screen = Add<OscilloscopeScreen>(name);
        screen.gameManager = game;
        screen.dataTypeToDisplay = data;
        screen.powerTumblerId = tumblerId;
        // The material declares only _BaseColor, so HasProperty is true for that name alone; Look
        // prints this colour.
        screen.GetComponent<LineRenderer>().material = new Material("_BaseColor");
    }
}
