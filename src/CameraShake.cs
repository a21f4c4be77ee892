/*
 * Shakes the object around the local position saved in Start, using Perlin noise scaled by a
 * current intensity that eases toward a target set from outside. Each frame Update moves it toward
 * the target, rising at fadeInSpeed and falling at fadeOutSpeed; at zero the object eases back to
 * rest. SetIntensity clamps the target and can skip the easing.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    [Tooltip("Целевая сила тряски (0 = выключено). Управляется извне.")]
    [Range(0f, 1f)] public float intensity = 0f;

    [Tooltip("Максимальное смещение камеры в локальных координатах при intensity = 1")]
    public float maxOffset = 0.03f;
    public float noiseSpeed = 25f;

    [Header("Настройки плавности")]
    [Tooltip("Скорость плавного затухания тряски, когда её выключают")]
    public float fadeOutSpeed = 1.2f;
    [Tooltip("Скорость нарастания тряски")]
    public float fadeInSpeed = 4f;

    private Vector3 originalLocalPosition;
    private float seedX;
    private float seedY;
    private float currentIntensity = 0f;

    private void Start()
    {
        originalLocalPosition = transform.localPosition;
        // Separate random seeds give X and Y different noise rows, so the two axes don't move in
        // step.
        seedX = Random.value * 100f;
        seedY = Random.value * 100f;
    }

    private void Update()
    {
        // Плавное масштабирование интенсивности (шлейф исчезает красиво, без резкого обрыва)
        if (currentIntensity < intensity)
        {
            currentIntensity = Mathf.MoveTowards(currentIntensity, intensity, Time.deltaTime * fadeInSpeed);
        }
        else
        {
            currentIntensity = Mathf.MoveTowards(currentIntensity, intensity, Time.deltaTime * fadeOutSpeed);
        }

        if (currentIntensity <= 0f)
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, originalLocalPosition, Time.deltaTime * 5f);
            return;
        }

        // Шум Перлина для органичного, живого качания
        float x = (Mathf.PerlinNoise(Time.time * noiseSpeed, seedX) - 0.5f) * 2f * maxOffset * currentIntensity;
        float y = (Mathf.PerlinNoise(Time.time * noiseSpeed, seedY) - 0.5f) * 2f * maxOffset * currentIntensity;

        // PerlinNoise returns roughly 0 to 1, so each axis spans about -maxOffset to +maxOffset
        // times currentIntensity; for example, 0.03 at intensity 0.5 stays within ±0.015.
        transform.localPosition = originalLocalPosition + new Vector3(x, y, 0f);
    }

    public void SetIntensity(float value, bool immediate = false)
    {
        intensity = Mathf.Clamp01(value);
        if (immediate)
        {
            currentIntensity = intensity;
        }
    }
}
