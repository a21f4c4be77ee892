using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Scales the button toward a hover size and plays sounds through one AudioSource shared by every
/// instance.
/// </summary>
public class ButtonHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [Header("Настройки увеличения")]
    public float hoverScaleMultiplier = 1.1f; // Коэффициент увеличения (1.1 = +10%)
    public float scaleSpeed = 15f; // Скорость плавной анимации увеличения

    [Header("Звуки")]
    public AudioClip hoverSound;  // Звук при наведении мыши (можно сделать коротким "тиком")
    public AudioClip clickSound;  // Звук при клике мыши

    private Vector3 originalScale;                 // Исходный масштаб кнопки
    private Vector3 targetScale;                   // Целевой масштаб, к которому мы плавно стремимся
    /// <summary>
    /// Static, so the first button to start creates the player and all later buttons reuse it,
    /// including in later scenes.
    /// </summary>
    private static AudioSource sfxSource;          // Единый аудиоплеер для всех кнопок (создается автоматически)

    private void Start()
    {
        // Запоминаем исходный размер кнопки при запуске (как ты её настроил в инспекторе)
        originalScale = transform.localScale;
        targetScale = originalScale;

        // Если звукового плеера еще нет — создаем его
        if (sfxSource == null)
        {
            GameObject audioObj = new GameObject("UI_SFX_Player");
            sfxSource = audioObj.AddComponent<AudioSource>();
            sfxSource.playOnAwake = false;
            sfxSource.spatialBlend = 0f; // Делаем звук 2D
            sfxSource.ignoreListenerPause = true; // Кнопки работают даже если игра в паузе
            // Without this the shared player would be destroyed on scene load while the static
            // field still pointed at it.
            DontDestroyOnLoad(audioObj); // Чтобы звуки не прерывались при переходе между сценами
        }
    }

    private void Update()
    {
        // Плавно трансформируем текущий масштаб кнопки к целевому значению (без рывков)
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.unscaledDeltaTime * scaleSpeed);
    }

    // Срабатывает, когда курсор наводится на кнопку
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Computed from originalScale, so repeated enters never compound the growth.
        targetScale = originalScale * hoverScaleMultiplier;
        if (hoverSound != null) sfxSource.PlayOneShot(hoverSound);
    }

    // Срабатывает, когда курсор уходит с кнопки
    public void OnPointerExit(PointerEventData eventData)
    {
        targetScale = originalScale; // Возвращаем исходный размер
    }

    // Срабатывает, когда курсор кликают на кнопку
    public void OnPointerDown(PointerEventData eventData)
    {
        if (clickSound != null) sfxSource.PlayOneShot(clickSound);
    }
}
