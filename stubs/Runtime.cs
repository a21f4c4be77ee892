// Stand-in for Unity (not the engine): time, input, cursor, screen, PlayerPrefs, the application,
// the log and the inspector attributes, as the game's scripts call them. Input is set by the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        internal static float unscaledTime;
        internal static int frameCount;

        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = seconds;
            deltaTime = seconds * timeScale;
            time += deltaTime;
            unscaledTime += seconds;
            frameCount++;
        }
    }

    public enum KeyCode
    {
        None, Space, Return, Escape, LeftShift, UpArrow, DownArrow, LeftArrow, RightArrow, Mouse0,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        static float mouseX, mouseY;

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKey(KeyCode key) => pressed.Contains(key) || held.Contains(key);
        public static bool anyKeyDown => pressed.Count > 0;

        /// <summary>
        /// Horizontal and Vertical here jump straight to -1, 0 or 1 from the keys down in this
        /// frame, and opposite keys cancel to 0. Unity's default Input Manager axes instead move
        /// toward that target over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Mouse X" => mouseX,
            "Mouse Y" => mouseY,
            "Horizontal" => Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow),
            "Vertical" => Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow),
            _ => throw new ArgumentException($"Input Axis {axisName} is not setup.")
        };

        static float Pair(KeyCode key, KeyCode arrow) => GetKey(key) || GetKey(arrow) ? 1f : 0f;

        /// <summary>Host: the key goes down this frame (Mouse0 for a mouse button).</summary>
        public static void PressKey(KeyCode key) => pressed.Add(key);

        /// <summary>Host: the key stays held over the next frames until released.</summary>
        public static void HoldKey(KeyCode key, bool down)
        {
            if (down) held.Add(key);
            else held.Remove(key);
        }

        /// <summary>Host: mouse movement in axis units for this frame.</summary>
        public static void MoveMouse(float dx, float dy)
        {
            mouseX = dx;
            mouseY = dy;
        }

        internal static void EndFrame()
        {
            pressed.Clear();
            mouseX = mouseY = 0f;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;

        /// <summary>
        /// The new size and mode show at once here; Unity applies a resolution change only after
        /// the current frame is finished.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class PlayerPrefs
    {
        static string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin", "PlayerPrefs.txt");
        static Dictionary<string, string> values;

        /// <summary>Stand-in only: the plain file that Save writes and the next run reads.</summary>
        public static string path
        {
            get => file;
            set
            {
                file = value;
                values = null;
            }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out string text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out string text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllLines(file, Values.Select(pair => pair.Key + "\t" + pair.Value));
        }
    }

    public static class Application
    {
        /// <summary>Stand-in only: set by Quit, so the host knows to stop.</summary>
        public static bool quitRequested;

        /// <summary>Saves PlayerPrefs, as Unity does on quitting.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type requiredComponent;
        public RequireComponent(Type requiredComponent) { this.requiredComponent = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// This stub drops the header text, as it does the arguments of the other inspector
        /// attributes below. Unity keeps them in readonly fields such as header, tooltip, min and
        /// max.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute() { }
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspectorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr) { }
    }
}
