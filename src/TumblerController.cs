using UnityEngine;

/// <summary>
/// Lever switch that swings smoothly between its off and on angles and clicks each time its state
/// changes.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class TumblerController : MonoBehaviour
{
    [Header("Настройки рычага")]
    [Tooltip("Угол рычага по локальной оси X, когда тумблер выключен")]
    public float offAngle = -30f;
    [Tooltip("Угол рычага по локальной оси X, когда тумблер включён")]
    public float onAngle = 30f;
    public float speed = 15f;

    [Header("Звук")]
    public AudioClip clickSound;

    [HideInInspector]
    public bool isOn = false;

    private Quaternion startLocalRotation;
    private float currentAngle;
    private AudioSource audioSource;

    void Awake()
    {
        startLocalRotation = transform.localRotation;
        currentAngle = isOn ? onAngle : offAngle;
        audioSource = GetComponent<AudioSource>();

        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1f;
        audioSource.minDistance = 1f;
        audioSource.maxDistance = 5f;

        ApplyAngle();
    }

    void Update()
    {
        // Рычаг плавно доходит до угла своего состояния
        currentAngle = Mathf.Lerp(currentAngle, isOn ? onAngle : offAngle, Time.deltaTime * speed);
        ApplyAngle();
    }

    public void TurnOn()
    {
        SetState(true);
    }

    public void TurnOff()
    {
        SetState(false);
    }

    /// <summary>
    /// Switches off and snaps the lever to its off angle at once, without a click.
    /// </summary>
    public void ResetInstant()
    {
        isOn = false;
        currentAngle = offAngle;
        ApplyAngle();
    }

    private void SetState(bool on)
    {
        // Щелчок только при смене положения
        if (isOn == on) return;
        isOn = on;
        if (clickSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(clickSound);
        }
    }

    private void ApplyAngle()
    {
        transform.localRotation = startLocalRotation * Quaternion.Euler(currentAngle, 0f, 0f);
    }
}
