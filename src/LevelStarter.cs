using UnityEngine;
using UnityEngine.UI;
using Unity.Cinemachine;
using System.Collections; // Необходимо для корутин

/// <summary>
/// Places the camera at a start point and fades a black overlay from opaque to clear when the scene
/// loads.
/// </summary>
public class LevelStarter : MonoBehaviour
{
    [Header("Настройки позиции")]
    [Tooltip("Объект, который нужно переместить (Main Camera, Player, или сам Cinemachine-виртуальный camera)")]
    public Transform playerCamera;
    [Tooltip("Точка, куда нужно поставить камеру на старте")]
    public Transform startingPoint;

    [Header("Настройки появления")]
    [Tooltip("Тот самый черный экран в Canvas")]
    public Image fadeScreen;
    public float fadeDuration = 2f;

    private void Awake()
    {
        // 1. Мгновенно ставим камеру в точку до того, как игрок увидит хоть один кадр
        SnapToStartingPoint();

        // 2. Запускаем эффект проявления экрана
        if (fadeScreen != null)
        {
            StartCoroutine(FadeInRoutine());
        }
    }

    /// <summary>
    /// Does nothing unless both the camera and the start point are assigned.
    /// </summary>
    public void SnapToStartingPoint()
    {
        if (playerCamera == null || startingPoint == null) return;

        // Ставим позицию и мировой поворот для объекта
        playerCamera.position = startingPoint.position;
        playerCamera.rotation = startingPoint.rotation;

        // ==== CINEMACHINE ====
        // Если это камера, контролируемая Cinemachine 3, 
        // то мы также обязаны записать углы в оси поворота
        CinemachinePanTilt panTilt = playerCamera.GetComponent<CinemachinePanTilt>();
        // Pan/tilt axes hold their own angles, so writing only the transform would be overwritten
        // by the axis values on the next camera update.
        if (panTilt != null)
        {
            Vector3 localEuler = startingPoint.eulerAngles;
            // Axis angles are relative to the parent, so the start rotation is brought into parent
            // space first.
            if (playerCamera.parent != null)
            {
                // Высчитываем локальность для правильного сохранения
                localEuler = (Quaternion.Inverse(playerCamera.parent.rotation) * startingPoint.rotation).eulerAngles;
            }
            
            float targetPan = localEuler.y;
            float targetTilt = localEuler.x;

            // Нормализуем углы для применения в осях
            if (targetPan > 180f) targetPan -= 360f;
            if (targetTilt > 180f) targetTilt -= 360f;

            panTilt.PanAxis.Value = targetPan;
            panTilt.TiltAxis.Value = targetTilt;
        }
    }

    private IEnumerator FadeInRoutine()
    {
        fadeScreen.gameObject.SetActive(true);
        // The overlay keeps catching clicks during the fade, and stops only once it is fully
        // clear.
        fadeScreen.raycastTarget = true; 
        
        Color startColor = fadeScreen.color;
        startColor.a = 1f;
        fadeScreen.color = startColor;

        Color endColor = new Color(startColor.r, startColor.g, startColor.b, 0f);
        
        float timer = 0f;
        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            // timer/fadeDuration passes 1 on the last frame; Color.Lerp clamps it, so alpha ends
            // at exactly 0.
            fadeScreen.color = Color.Lerp(startColor, endColor, timer / fadeDuration);
            yield return null; 
        }
        
        // При нулевой длительности цикл не идёт ни разу, поэтому прозрачность ставим явно
        fadeScreen.color = endColor;
        fadeScreen.raycastTarget = false;
    }
}
