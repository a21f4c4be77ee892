/*
 * Runs the main menu. On start it frees the cursor, shows the main panel, and loads saved volume,
 * FOV, sensitivity and resolution from PlayerPrefs into the settings widgets. The public methods
 * are meant as UI callbacks. Panel switches and quitting wait a short delay in a coroutine, and
 * starting the game fades a full-screen image to opaque before loading the briefing scene. The
 * PlayerPrefs keys match those PauseMenuManager reads. Here only volume and resolution take
 * effect, while FOV and sensitivity are only stored.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;

public class MainMenuManager : MonoBehaviour
{
    [Header("Панели")]
    public GameObject mainMenuPanel;
    public GameObject settingsPanel;

    [Header("Элементы настроек")]
    public Slider volumeSlider; 
    public TMP_Dropdown resolutionDropdown; 
    public Slider fovSlider; 
    public Slider sensitivitySlider; 

    [Header("Переход между сценами")]
    public Image fadeScreen;
    public float fadeDuration = 1.5f;

    void Start()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        mainMenuPanel.SetActive(true);
        settingsPanel.SetActive(false);

        // The listener volume is applied only when a saved value exists; otherwise only the slider
        // is set to 1 and AudioListener keeps its current volume.
        if (PlayerPrefs.HasKey("GameVolume"))
        {
            float savedVolume = PlayerPrefs.GetFloat("GameVolume");
            AudioListener.volume = savedVolume;
            if (volumeSlider != null) volumeSlider.value = savedVolume;
        }
        else if (volumeSlider != null)
        {
            volumeSlider.value = 1f;
        }

        // ЗАГРУЗКА FOV
        if (fovSlider != null)
        {
            // The default of 60 is used when no FOV was ever saved; the value is only shown on the
            // slider, not applied to a camera.
            float savedFOV = PlayerPrefs.GetFloat("GameFOV", 60f);
            fovSlider.value = savedFOV;
        }

        // ЗАГРУЗКА SENSITIVITY
        if (sensitivitySlider != null)
        {
            float savedSens = PlayerPrefs.GetFloat("MouseSensitivity", 1f);
            sensitivitySlider.value = savedSens;
        }

        if (resolutionDropdown != null)
        {
            resolutionDropdown.ClearOptions();

            // The option order must match SetResolution: index 0 is 1920x1080 and index 1 is
            // 2560x1440.
            List<string> options = new List<string>();
            options.Add("Full HD (1920x1080)");
            options.Add("2K (2560x1440)");

            resolutionDropdown.AddOptions(options);

            int savedResolution = PlayerPrefs.GetInt("GameResolution", 0);
            resolutionDropdown.value = savedResolution;
            resolutionDropdown.RefreshShownValue();

            // The saved index is re-saved and the display mode applied each time the menu starts;
            // an index other than 0 or 1 is stored but changes nothing.
            SetResolution(savedResolution);
        }
    }

    public void PlayGame()
    {
        StartCoroutine(PlayGameRoutine());
    }

    /// <summary>
    /// Lerps from the image's current color to the same RGB at alpha 1. The timer passes
    /// fadeDuration on the last frame and Color.Lerp clamps, so the final frame is opaque; 1.5 s at
    /// 60 fps is about 90 frames. If fadeDuration is 0 or less the loop never runs and the scene
    /// loads without any color change.
    /// </summary>
    private IEnumerator PlayGameRoutine()
    {
        if (fadeScreen != null)
        {
            fadeScreen.gameObject.SetActive(true);
            // While raycastTarget is on, the image catches clicks in its area, so buttons it
            // covers cannot start a second fade.
            fadeScreen.raycastTarget = true;

            Color startColor = fadeScreen.color;
            Color endColor = new Color(startColor.r, startColor.g, startColor.b, 1f);

            float timer = 0f;
            while (timer < fadeDuration)
            {
                timer += Time.deltaTime;
                fadeScreen.color = Color.Lerp(startColor, endColor, timer / fadeDuration);
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.3f);
        }

        // Загружаем экран с описанием комнат
        SceneManager.LoadScene("BriefingScene");
    }

    public void OpenSettings()
    {
        StartCoroutine(OpenSettingsRoutine());
    }

    private IEnumerator OpenSettingsRoutine()
    {
        // Each click starts its own coroutine, so rapid clicks just repeat the same panel swap
        // after the delay.
        yield return new WaitForSeconds(0.15f);
        mainMenuPanel.SetActive(false);
        settingsPanel.SetActive(true);
    }

    // Вызывается при перемещении ползунка FOV (Слайдер)
    public void SetFOV(float fov)
    {
        PlayerPrefs.SetFloat("GameFOV", fov);
        PlayerPrefs.Save();
    }

    // Вызывается при перемещении ползунка Мышки (Слайдер)
    public void SetSensitivity(float sensitivity)
    {
        PlayerPrefs.SetFloat("MouseSensitivity", sensitivity);
        PlayerPrefs.Save();
    }

    public void QuitGame()
    {
        StartCoroutine(QuitGameRoutine());
    }

    private IEnumerator QuitGameRoutine()
    {
        yield return new WaitForSeconds(0.3f);
        Debug.Log("Выход из игры...");
        Application.Quit();
    }

    public void CloseSettings()
    {
        StartCoroutine(CloseSettingsRoutine());
    }

    private IEnumerator CloseSettingsRoutine()
    {
        yield return new WaitForSeconds(0.15f);
        settingsPanel.SetActive(false);
        mainMenuPanel.SetActive(true);
    }

    public void SetVolume(float volume)
    {
        AudioListener.volume = volume;
        // Unlike the other setters, this does not call PlayerPrefs.Save, so the volume is written
        // to disk only by a later Save or on normal quit.
        PlayerPrefs.SetFloat("GameVolume", volume);
    }

    public void SetResolution(int resolutionIndex)
    {
        PlayerPrefs.SetInt("GameResolution", resolutionIndex);
        PlayerPrefs.Save();

        if (resolutionIndex == 0)
        {
            Screen.SetResolution(1920, 1080, FullScreenMode.ExclusiveFullScreen);
            Debug.Log("Установлено: 1920x1080");
        }
        else if (resolutionIndex == 1)
        {
            Screen.SetResolution(2560, 1440, FullScreenMode.ExclusiveFullScreen);
            Debug.Log("Установлено: 2560x1440");
        }
    }
}
