/*
 * Moves a 3D push button between its rest and pressed positions and plays a positional click as it
 * goes down. Callers drive it three ways. HoldDown must be called every frame while held, because
 * LateUpdate clears the hold. SingleClick either starts a timed press or, with lockOnPress,
 * latches the button down until ResetButton. LateUpdate merges these into one pressed state, eases
 * the position toward it, and plays the click only on the frame that state turns on.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PhysicalButtonController : MonoBehaviour
{
    [Header("Настройки смещения")]
    [Tooltip("Куда и на сколько сдвигается кнопка при нажатии (в локальных координатах)")]
    public Vector3 pressOffset = new Vector3(0, 0, -0.02f); 
    /// <summary>
    /// Scales the per-frame lerp factor. At 60 fps, 20 gives t ≈ 0.33, moving a third of the
    /// remaining distance each frame; a frame of 0.05 s or longer snaps the button.
    /// </summary>
    public float speed = 20f; 
    
    [Tooltip("Как долго кнопка остается нажатой при обычном клике (если фиксация выключена)")]
    public float autoReleaseTime = 0.15f;

    [Header("Режим работы")]
    [Tooltip("Если true, кнопка зафиксируется в нижнем положении после нажатия")]
    public bool lockOnPress = false;

    [Header("Звук")]
    public AudioClip clickSound;
    
    private Vector3 startLocalPosition;
    private AudioSource audioSource;
    
    private bool isHeld = false; 
    private float clickTimer = 0f; 
    private bool isLocked = false; // Зафиксирована ли кнопка
    private bool isPhysicallyDown = false; 

    void Start()
    {
        // The rest position is captured once, so moving the button's local position later is not
        // picked up.
        startLocalPosition = transform.localPosition;
        audioSource = GetComponent<AudioSource>();
        
        audioSource.playOnAwake = false;
        // A full 3D blend makes the click fade with distance between minDistance and maxDistance.
        audioSource.spatialBlend = 1f;
        audioSource.minDistance = 1f;
        audioSource.maxDistance = 5f;
    }

    public void HoldDown()
    {
        isHeld = true;
    }

    public void SingleClick()
    {
        // ЛОГИКА ФИКСАЦИИ:
        if (lockOnPress)
        {
            isLocked = true; // Просто оставляем кнопку в нажатом состоянии
        }
        else
        {
            clickTimer = autoReleaseTime; // Автоматически отпустится через таймер
        }
    }

    // Сброс кнопки через код
    public void ResetButton()
    {
        isLocked = false;
        clickTimer = 0f;
        isHeld = false;
        isPhysicallyDown = false;
        transform.localPosition = startLocalPosition;
    }

    void LateUpdate()
    {
        // Кнопка считается нажатой, если:
        // 1. Её удерживают (isHeld)
        // 2. Работает таймер (clickTimer > 0)
        // 3. ИЛИ если кнопка была зафиксирована (isLocked)
        bool isVisuallyPressed = isHeld || clickTimer > 0f || isLocked;

        if (clickTimer > 0f)
        {
            // The timer is decremented after the pressed state is read, so even a tiny
            // autoReleaseTime keeps the button down for at least one frame.
            clickTimer -= Time.deltaTime;
        }

        Vector3 targetLocalPos = isVisuallyPressed ? (startLocalPosition + pressOffset) : startLocalPosition;

        transform.localPosition = Vector3.Lerp(transform.localPosition, targetLocalPos, Time.deltaTime * speed);

        // Edge detection: the click plays only on the frame the button goes from up to down, not
        // every frame it stays down.
        if (isVisuallyPressed && !isPhysicallyDown)
        {
            PlayClick();
        }
        
        isPhysicallyDown = isVisuallyPressed;
        // The hold lasts one frame unless HoldDown is called again before the next LateUpdate.
        isHeld = false; 
    }

    void PlayClick()
    {
        if (clickSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(clickSound);
        }
    }
}
