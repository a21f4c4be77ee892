// Stand-in for Unity (not the engine) and its UI, TextMeshPro and Cinemachine packages: the
// components as the game's scripts call them. Nothing is drawn or heard; each keeps its state for
// the host to show.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object { }

    public static class AudioListener
    {
        public static float volume = 1f;
        public static bool pause;
    }

    /// <summary>No sound device: it keeps its state and remembers every clip it played.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public bool ignoreListenerPause;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public bool isPlaying { get; private set; }

        /// <summary>Stand-in only: every clip started by Play or PlayOneShot, oldest first.</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();

        public void Play()
        {
            isPlaying = true;
            played.Add(clip);
        }

        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => played.Add(clip);

        internal override void Wake()
        {
            if (playOnAwake && clip != null && enabled) Play();
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Material : Object
    {
        readonly HashSet<string> properties;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        /// <summary>Stand-in only: a material whose shader has the named properties.</summary>
        public Material(params string[] shaderProperties)
        {
            properties = new HashSet<string>(shaderProperties);
        }

        public Material(Material source)
        {
            name = source.name;
            properties = new HashSet<string>(source.properties);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public bool HasProperty(string name) => properties.Contains(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : default;
        // Нечего рендерить: ключевые слова шейдера не нужны
        public void EnableKeyword(string keyword) { }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        // Нечего рисовать: ключи градиента не нужны
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { }
    }

    public class LineRenderer : Behaviour
    {
        Material ownMaterial;
        bool instanced;

        public int positionCount;
        public bool useWorldSpace = true;
        public Gradient colorGradient = new Gradient();

        /// <summary>Reading it gives this renderer its own copy of the material, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (!instanced && ownMaterial != null) ownMaterial = new Material(ownMaterial);
                instanced = true;
                return ownMaterial;
            }
            set
            {
                ownMaterial = value;
                instanced = false;
            }
        }

        // Нечего рисовать: точки линии не нужны
        public void SetPosition(int index, Vector3 position) { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic { }

    public class Slider : Behaviour
    {
        /// <summary>
        /// Setting value here only stores it; Unity's Slider clamps it to minValue..maxValue and
        /// fires onValueChanged, so Host's set command calls the Wiring callback separately.
        /// </summary>
        public float value;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        Material material;

        public string text = "";
        public bool enableAutoSizing;
        public float fontSize = 36f;
        public float fontSizeMin = 18f;
        public float fontSizeMax = 72f;

        public Material fontMaterial => material ??= new Material("_GlowColor");
    }

    public class TMP_Dropdown : Behaviour
    {
        /// <summary>Stand-in only: the option labels, in order.</summary>
        public readonly List<string> options = new List<string>();
        /// <summary>
        /// Setting value here stores any int with no clamping or event; TextMeshPro's dropdown
        /// clamps it to the option range and fires onValueChanged.
        /// </summary>
        public int value;

        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> options) => this.options.AddRange(options);
        /// <summary>
        /// Does nothing here; in TextMeshPro it updates the caption to show the selected option.
        /// </summary>
        public void RefreshShownValue() { }
    }
}

namespace Unity.Cinemachine
{
    using UnityEngine;

    public struct LensSettings
    {
        public float FieldOfView;
    }

    public struct InputAxis
    {
        public float Value;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        public LensSettings Lens = new LensSettings { FieldOfView = 60f };
    }

    public class CinemachinePanTilt : MonoBehaviour
    {
        public InputAxis PanAxis;
        public InputAxis TiltAxis;
    }

    public class CinemachineInputAxisController : MonoBehaviour
    {
        public struct Reader
        {
            public float LegacyGain;
        }

        public class Controller
        {
            public string Name;
            public Reader Input;
        }

        public List<Controller> Controllers = new List<Controller>();
    }
}
