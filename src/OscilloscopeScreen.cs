/*
 * Draws a scrolling trace of GameManager's power or pressure on a LineRenderer shaped like a
 * curved CRT. Each frame, Update decides whether this screen has power, either from the tumbler
 * picked by powerTumblerId or because GameManager forces screens on. Without power it hides the
 * line and fills the whole history with the current value, so the trace comes back flat instead of
 * showing stale data. With power it shifts the history one slot, appends the newest value plus a
 * sine wobble, and rebuilds every vertex in DrawGraph. It then tints the material by whether the
 * value is within tolerance of its target. Start must run first, since it sizes the buffer and the
 * line.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class OscilloscopeScreen : MonoBehaviour
{
    [Header("Связь с логикой")]
    public GameManager gameManager;
    /// <summary>
    /// Power reads currentPower and Pressure reads currentPressure; the choice also decides which
    /// target and tolerance UpdateColor compares against.
    /// </summary>
    public enum DataType { Power, Pressure }
    public DataType dataTypeToDisplay;

    [Header("Питание экрана (Цепь)")]
    [Tooltip("Номер тумблера (1, 2 или 3), который подает фазу на этот монитор")]
    public int powerTumblerId = 1;

    [Header("Настройки графика")]
    public int resolution = 100;
    public float graphWidth = 2f;
    public float graphHeight = 1f;

    [Header("Выпуклость монитора")]
    public float curveDepth = 0.1f;

    [Header("Масштаб значений")]
    public float maxValue = 120f;
    public float minValue = 0f;

    [Header("Аналоговый шум (ЭЛТ)")]
    public float noiseAmplitude = 0.05f;
    public float noiseSpeed = 20f;

    [Header("Оживление графика (Имитация сигнала)")]
    [Tooltip("Скорость бегущей волны")]
    public float visualWaveSpeed = 5f;
    [Tooltip("Размер волны (в процентах от шкалы), чтобы линия не казалась мертвой при заморозке")]
    public float visualWaveSize = 0.03f;

    [Header("Цвета")]
    [ColorUsage(true, true)]
    public Color normalColor = Color.green;
    [ColorUsage(true, true)]
    public Color dangerColor = Color.red;

    private LineRenderer lineRenderer;
    private float[] dataPoints;
    private Material lineMaterial;
    private Color currentLineColor;
    private bool wasActiveLastFrame = false; // Для отрисовки сразу без плавного перехода при включении

    void Start()
    {
        resolution = Mathf.Max(2, resolution);
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = resolution;
        lineRenderer.useWorldSpace = false;

        // Cached so UpdateColor can set _BaseColor every frame.
        lineMaterial = lineRenderer.material;
        currentLineColor = normalColor;

        // Линия начинается прозрачной в левом краю 
        // и плавно разгорается к ключу 0.7 градиента
        Gradient grad = new Gradient();
        // Both color keys are white, so the gradient changes only alpha along the line, from
        // transparent at the oldest end to opaque from 0.7 onward.
        grad.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(Color.white, 1.0f) },
            new GradientAlphaKey[] { new GradientAlphaKey(0.0f, 0.0f), new GradientAlphaKey(1.0f, 0.7f), new GradientAlphaKey(1.0f, 1.0f) }
        );
        lineRenderer.colorGradient = grad;

        dataPoints = new float[resolution];
        // Stays hidden until the first powered Update enables it.
        lineRenderer.enabled = false;
    }

    void Update()
    {
        if (gameManager == null)
        {
            lineRenderer.enabled = false;
            wasActiveLastFrame = false;
            return;
        }

        // ==========================================
        // 1. ПРОВЕРКА ПИТАНИЯ: Какая фаза идет именно на ЭТОТ монитор?
        // ==========================================
        bool hasPower = false;
        // powerTumblerId is 1-based: 1 reads tumblers[0]. An id outside 1..Length, a null array or
        // a null tumbler leaves hasPower false, so the screen lights only if it is forced on.
        if (gameManager.tumblers != null && powerTumblerId > 0 && powerTumblerId <= gameManager.tumblers.Length)
        {
            TumblerController assignedTumbler = gameManager.tumblers[powerTumblerId - 1];
            hasPower = (assignedTumbler != null && assignedTumbler.isOn);
        }

        // Экраны также могут быть принудительно включены через GameManager
        bool isScreenActive = hasPower || gameManager.AreScreensForcedOn();

        // Если питания нет -> монитор погашен, буфер заполняется текущим значением
        if (!isScreenActive)
        {
            lineRenderer.enabled = false;
            wasActiveLastFrame = false;
            // Keeping the buffer equal to the live value means the first powered frame draws a
            // flat line at the present reading.
            float deadVal = GetCurrentValue();
            for (int i = 0; i < resolution; i++)
            {
                dataPoints[i] = deadVal;
            }
            return;
        }

        lineRenderer.enabled = true;

        // ==========================================
        // 2. ЗАРИСОВКА ЭКРАНА
        // ==========================================
        // Сдвигаем буфер истории точек (экран бежит слева направо)
        for (int i = 0; i < resolution - 1; i++)
        {
            // The oldest sample at index 0 is dropped, and the newest goes in the last slot, drawn
            // at the right edge.
            dataPoints[i] = dataPoints[i + 1];
        }

        float targetValue = GetCurrentValue();
        float range = maxValue - minValue;

        // Накладываем имитацию сигнала поверх цифрового значения
        float waveOffset = Mathf.Sin(Time.time * visualWaveSpeed) * (range * visualWaveSize);
        // Only the stored sample gets the wobble. With range 120, a reading of 60 is stored
        // between 56.4 and 63.6, while UpdateColor still gets the raw 60.
        dataPoints[resolution - 1] = targetValue + waveOffset;

        DrawGraph();
        // snapColor is true on the first powered frame after being dark, so the line does not fade
        // in from an old color.
        UpdateColor(targetValue, !wasActiveLastFrame);
        wasActiveLastFrame = true;
    }

    private float GetCurrentValue()
    {
        if (gameManager == null) return 0f;
        return (dataTypeToDisplay == DataType.Power) ? gameManager.currentPower : gameManager.currentPressure;
    }

    private void UpdateColor(float logicalValue, bool snapColor)
    {
        if (gameManager == null) return;

        bool isInZone = false;
        if (dataTypeToDisplay == DataType.Power)
        {
            // Within the zone when |value - target| <= tolerance; for example, a target of 100
            // with tolerance 5 stays normal from 95 to 105 inclusive.
            isInZone = Mathf.Abs(logicalValue - gameManager.targetPower) <= gameManager.powerTolerance;
        }
        else
        {
            isInZone = Mathf.Abs(logicalValue - gameManager.targetPressure) <= gameManager.pressureTolerance;
        }

        Color targetZoneColor = isInZone ? normalColor : dangerColor;

        // Если только что включили экран - мгновенно (без смешивания) показываем цвет
        if (snapColor)
        {
            currentLineColor = targetZoneColor;
        }
        else
        {
            // t = deltaTime * 5 closes about 1/12 of the gap per frame at 60 fps. A frame longer
            // than 0.2 s gives t >= 1, so the color snaps.
            currentLineColor = Color.Lerp(currentLineColor, targetZoneColor, Time.deltaTime * 5f);
        }

        // A material whose shader lacks _BaseColor is never tinted.
        if (lineMaterial.HasProperty("_BaseColor"))
        {
            lineMaterial.SetColor("_BaseColor", currentLineColor);
        }
    }

    private void DrawGraph()
    {
        for (int i = 0; i < resolution; i++)
        {
            // Samples spread evenly across the width; with width 2 and resolution 100, i = 0 is at
            // x = -1 and i = 99 at x = 1.
            float x = Mathf.Lerp(-graphWidth / 2f, graphWidth / 2f, (float)i / (resolution - 1));

            // InverseLerp clamps to 0..1, so readings beyond minValue..maxValue pin to the bottom
            // or top edge before noise is added.
            float normalizedValue = Mathf.InverseLerp(minValue, maxValue, dataPoints[i]);
            float y = Mathf.Lerp(-graphHeight / 2f, graphHeight / 2f, normalizedValue);

            // Фоновые помехи старого осциллографа
            float staticNoise = (Mathf.PerlinNoise(Time.time * noiseSpeed, i * 0.1f) - 0.5f) * noiseAmplitude;
            // The noise is about ±noiseAmplitude/2 and is added after clamping, so the trace can
            // stray a little past the edges.
            y += staticNoise;

            float normalizedEdgeX = x / (graphWidth / 2f);
            float normalizedEdgeY = y / (graphHeight / 2f);

            // Each factor is 1 at the center and 0 at an edge. A point past an edge, which noise
            // can cause, gives a negative factor.
            float curveX = 1f - (normalizedEdgeX * normalizedEdgeX);
            float curveY = 1f - (normalizedEdgeY * normalizedEdgeY);

            // The bulge points toward -Z: the center (0,0) gets z = -curveDepth (-0.1 by default),
            // and any point on an edge gets z = 0.
            float z = -(curveX * curveY) * curveDepth;

            lineRenderer.SetPosition(i, new Vector3(x, y, z));
        }
    }
}
