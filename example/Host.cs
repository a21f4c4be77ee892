using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The host's part of Unity: starts a scene, turns typed commands into frames of input and prints
/// what the screen would show.
/// </summary>
public static class Host
{
    /// <summary>
    /// One frame of game time; Wait divides seconds by it, so one second is 60 frames.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    public static TextWriter output = Console.Out;
    /// <summary>
    /// Local position, rotation and scale of each transform as it stood when the scene loaded, or
    /// at its first look if it was made later; Moved reports differences from these.
    /// </summary>
    static readonly Dictionary<Transform, (Vector3 position, Quaternion rotation, Vector3 scale)> rest =
        new Dictionary<Transform, (Vector3, Quaternion, Vector3)>();
    /// <summary>
    /// How many entries of each source's played list earlier looks have already printed.
    /// </summary>
    static readonly Dictionary<AudioSource, int> heard = new Dictionary<AudioSource, int>();

    public static void Start(string scene)
    {
        // Scenes are registered before loading, since an unregistered name makes LoadScene throw
        // an ArgumentException, which Program reports.
        Scenes.Register();
        Engine.sceneLoaded = OnSceneLoaded;
        Engine.LoadScene(scene);
        // One frame runs Start on the new scene's scripts, and their first Update, before any
        // command.
        Frames(1);
    }

    static void OnSceneLoaded(string scene)
    {
        output.WriteLine($"-- scene {scene}");
        rest.Clear();
        // Engine.Objects holds children and objects kept across loads as well as roots, so every
        // transform's pose is recorded afresh.
        foreach (GameObject go in Engine.Objects) rest[go.transform] = Pose(go.transform);
    }

    /// <summary>Runs one typed command; an unknown command or object prints one line saying so.</summary>
    public static void Run(string line)
    {
        // Repeated spaces give no empty words, and a blank line does nothing.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        try
        {
            switch (words[0])
            {
                case "key":
                    // A missing key name raises IndexOutOfRangeException and an unknown one
                    // FormatException; both end in the "cannot read" line below.
                    Input.PressKey(Key(words[1]));
                    Frames(1);
                    break;
                case "hold":
                    // Every word between the command and the last one names a key, and the last
                    // one is seconds: "hold W A 0.5" presses W and A, holds them through Round(0.5
                    // × 60) = 30 frames, then releases them without running another frame.
                    KeyCode[] keys = words.Skip(1).SkipLast(1).Select(Key).ToArray();
                    foreach (KeyCode key in keys)
                    {
                        Input.PressKey(key);
                        Input.HoldKey(key, true);
                    }
                    Wait(Number(words[words.Length - 1]));
                    foreach (KeyCode key in keys) Input.HoldKey(key, false);
                    break;
                case "mouse":
                    Input.MoveMouse(Number(words[1]), Number(words[2]));
                    Frames(1);
                    break;
                case "click":
                    // The press, the pointer-down handlers and the click wiring all run in the
                    // next frame's UI-event step, after Start and before Update.
                    Pointer(words[1], go =>
                    {
                        Input.PressKey(KeyCode.Mouse0);
                        foreach (IPointerDownHandler handler in go.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(new PointerEventData());
                        go.GetComponent<Wiring>()?.onClick?.Invoke();
                    });
                    break;
                case "hover":
                    Pointer(words[1], go => { foreach (IPointerEnterHandler handler in go.GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(new PointerEventData()); });
                    break;
                case "leave":
                    Pointer(words[1], go => { foreach (IPointerExitHandler handler in go.GetComponents<IPointerExitHandler>()) handler.OnPointerExit(new PointerEventData()); });
                    break;
                case "set":
                    // Parsed before Pointer, so a bad number prints "cannot read" and no frame
                    // runs.
                    float value = Number(words[2]);
                    Pointer(words[1], go =>
                    {
                        if (go.GetComponent<Slider>() is Slider slider) slider.value = value;
                        // A dropdown gets the value truncated: "set Resolution 2.7" selects 2.
                        if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) dropdown.value = (int)value;
                        go.GetComponent<Wiring>()?.onValueChanged?.Invoke(value);
                    });
                    break;
                case "wait":
                    Wait(Number(words[1]));
                    break;
                case "look":
                    Look();
                    break;
                default:
                    output.WriteLine($"unknown command: {words[0]}");
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            output.WriteLine($"cannot read: {line}");
        }
    }

    /// <summary>The object of that name in play, an active one first.</summary>
    public static GameObject Find(string name) =>
        Engine.Objects.Where(go => go.name == name).OrderBy(go => go.activeInHierarchy ? 0 : 1).FirstOrDefault();

    /// <summary>
    /// Math.Round picks the nearest frame count: 0.5 s gives 30 frames, and anything under half a
    /// frame, about 0.008 s, gives none.
    /// </summary>
    public static void Wait(float seconds) => Frames((int)Math.Round(seconds / FrameTime));

    static void Frames(int count)
    {
        // Stops early once the game has asked to quit, so the rest of a wait is skipped.
        for (int i = 0; i < count && !Application.quitRequested; i++) Engine.Frame(FrameTime);
    }

    static void Pointer(string name, Action<GameObject> act)
    {
        GameObject go = Find(name);
        if (go == null)
        {
            output.WriteLine($"no object: {name}");
            return;
        }
        // Activity is checked again inside the frame, so an object found inactive, or hidden
        // earlier in that frame, gets no event; the frame still runs and nothing is printed.
        Engine.Frame(FrameTime, () => { if (go.activeInHierarchy) act(go); });
    }

    static KeyCode Key(string name) =>
        Enum.TryParse(name, true, out KeyCode key) ? key : throw new FormatException();

    /// <summary>
    /// Invariant culture: the decimal point is always '.' whatever the machine's locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static (Vector3, Quaternion, Vector3) Pose(Transform t) => (t.localPosition, t.localRotation, t.localScale);

    /// <summary>Prints the scene, the engine settings and what each active object shows.</summary>
    public static void Look()
    {
        output.WriteLine(Invariant($"[{Engine.sceneName}] cursor {Cursor.lockState}{(Cursor.visible ? " visible" : " hidden")}, time scale {Time.timeScale}, volume {AudioListener.volume}{(AudioListener.pause ? " paused" : "")}, screen {Screen.width}x{Screen.height} {Screen.fullScreenMode}"));
        foreach (GameObject go in Engine.Objects.Where(go => go.activeInHierarchy))
        {
            // Every component is described, Transform included; those with nothing to show give
            // null and are dropped.
            List<string> shown = go.GetComponents<Component>().Select(Describe).Where(text => text != null).ToList();
            output.WriteLine(shown.Count > 0 ? $"  {go.name}: {string.Join("; ", shown)}" : $"  {go.name}");
        }
    }

    static string Describe(Component component)
    {
        switch (component)
        {
            // Line breaks become " / " so each object stays on one printed line.
            case TMP_Text text: return Invariant($"\"{text.text.Replace("\n", " / ")}\" {text.color}");
            case Image image: return Invariant($"image alpha {image.color.a:0.##}");
            case CanvasGroup group: return Invariant($"alpha {group.alpha:0.##}");
            case Slider slider: return Invariant($"slider {slider.value:0.##}");
            // A value outside the option list gives null here and prints as empty quotes.
            case TMP_Dropdown dropdown: return $"dropdown {dropdown.value} \"{dropdown.options.ElementAtOrDefault(dropdown.value)}\"";
            case Light light: return Invariant($"light {(light.enabled ? "on" : "off")} {light.intensity:0.##}");
            case AudioSource audio: return Sound(audio);
            case LineRenderer line: return line.enabled ? $"line on {line.material?.GetColor("_BaseColor")}" : "line off";
            case CinemachineCamera camera: return Invariant($"FOV {camera.Lens.FieldOfView:0.##}");
            case CinemachinePanTilt panTilt: return Invariant($"pan {panTilt.PanAxis.Value:0.##} tilt {panTilt.TiltAxis.Value:0.##}");
            case CinemachineInputAxisController input: return string.Join(", ", input.Controllers.Select(c => Invariant($"{c.Name} gain {c.Input.LegacyGain:0.##}")));
            // Only click wiring is shown; a control with just value wiring shows nothing here.
            case Wiring wiring: return wiring.onClick != null ? "(click)" : null;
            case Transform transform: return Moved(transform);
            default: return null;
        }
    }

    /// <summary>The clips a source started since the previous look, then what it still plays.</summary>
    static string Sound(AudioSource audio)
    {
        // A source not seen before counts as 0, so its first look lists every clip it has played.
        heard.TryGetValue(audio, out int seen);
        heard[audio] = audio.played.Count;
        List<string> shown = new List<string>();
        // With 3 clips played and 1 seen, Skip(1) lists the second and third; a null clip prints
        // an empty name.
        if (seen < audio.played.Count) shown.Add("played " + string.Join(", ", audio.played.Skip(seen).Select(clip => clip?.name)));
        if (audio.isPlaying) shown.Add(Invariant($"playing {audio.clip?.name} volume {audio.volume:0.##}"));
        return shown.Count > 0 ? string.Join("; ", shown) : null;
    }

    static string Moved(Transform t)
    {
        // A transform made after the scene loaded has its pose recorded at its first look, so that
        // look shows it unmoved.
        if (!rest.TryGetValue(t, out var at)) rest[t] = at = Pose(t);
        List<string> moved = new List<string>();
        if (Distance(t.localPosition, at.position) > 0.0005f) moved.Add($"position {t.localPosition}");
        // Dot product of the two unit quaternions; q and -q are the same rotation, hence the
        // absolute value below.
        float dot = t.localRotation.x * at.rotation.x + t.localRotation.y * at.rotation.y + t.localRotation.z * at.rotation.z + t.localRotation.w * at.rotation.w;
        // |dot| equals cos(θ/2) for a turn θ between the two, so 0.99999 ignores turns under about
        // 0.51 degrees.
        if (Math.Abs(dot) < 0.99999f) moved.Add($"rotation {t.localEulerAngles}");
        if (Distance(t.localScale, at.scale) > 0.0005f) moved.Add($"scale {t.localScale}");
        return moved.Count > 0 ? string.Join(" ", moved) : null;
    }

    static float Distance(Vector3 a, Vector3 b)
    {
        Vector3 d = a - b;
        return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
    }

    static string Invariant(FormattableString text) => FormattableString.Invariant(text);
}
