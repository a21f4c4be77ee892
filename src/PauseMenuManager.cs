/*
 * Runs the in-game pause menu and applies the saved settings to the live Cinemachine camera. Start
 * hides both panels and records the inspector's mouse gains as a baseline. It then loads volume,
 * resolution, FOV and sensitivity from PlayerPrefs and applies them through the same setters the
 * sliders call. Update toggles pause on Escape unless GameManager.canPause forbids entering it;
 * when settings are open, Escape closes them first. Pausing freezes Time.timeScale, pauses
 * AudioListener and frees the cursor; resuming or leaving for the menu undoes the time and audio
 * changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Unity.Cinemachine; // Подключаем пространство имен для Cinemachine 3

public class PauseMenuManager : MonoBehaviour
{
    [Header("Панели")]
    public GameObject pauseMenuPanel;
    public GameObject settingsPanel;

    [Header("Элементы настроек")]
    public Slider volumeSlider;
    public TMP_Dropdown resolutionDropdown;
    public Slider fovSlider;
    public Slider sensitivitySlider; 

    [Header("Ссылки на Cinemachine")]
    public CinemachineCamera virtualCamera; 
    public CinemachineInputAxisController inputController; 

    [Header("Звук паузы")]
    public AudioSource pauseMusic;

    /// <summary>
    /// Static, so it outlives scene loads; ResumeGame and LoadMainMenu are what reset it to false.
    /// </summary>
    public static bool isPaused = false;

    // Сохраняем изначальные усиления мыши из инспектора, чтобы множитель работал корректно с нуля, а не накапливался
    private float basePanGain = 1f;
    /// <summary>
    /// Both baselines stay 1 when the input controller is missing or has fewer than two axes.
    /// </summary>
    private float baseTiltGain = 1f;

    void Start()
    {
        if (pauseMenuPanel != null) pauseMenuPanel.SetActive(false);
        if (settingsPanel != null) settingsPanel.SetActive(false);

        // ==========================================
        // 1. Запоминаем базовые настройки мыши при старте
        // ==========================================
        if (inputController != null && inputController.Controllers.Count >= 2)
        {
            // Запоминаем стандартные значения для X (обычно Pan) и Y (обычно Tilt)
            basePanGain = inputController.Controllers[0].Input.LegacyGain;
            // Baselines are read by position (index 0 for pan, index 1 for tilt), while
            // SetSensitivity picks axes by name, so both assume the same axis order.
            baseTiltGain = inputController.Controllers[1].Input.LegacyGain;
            
            // Если там 0, ставим базовый 1
            if (basePanGain == 0) basePanGain = 1f;
            if (baseTiltGain == 0) baseTiltGain = 1f;
        }

        // ==========================================
        // 2. Загрузка Громкости
        // ==========================================
        if (PlayerPrefs.HasKey("GameVolume"))
        {
            float savedVolume = PlayerPrefs.GetFloat("GameVolume");
            AudioListener.volume = savedVolume;
            if (volumeSlider != null) volumeSlider.value = savedVolume;
        }
        else
        {
            // Unlike the main menu, a missing key here also resets the listener to full volume.
            AudioListener.volume = 1f;
            if (volumeSlider != null) volumeSlider.value = 1f;
        }

        // ==========================================
        // 3. Загрузка Разрешения
        // ==========================================
        if (resolutionDropdown != null)
        {
            resolutionDropdown.ClearOptions();

            System.Collections.Generic.List<string> options = new System.Collections.Generic.List<string>();
            options.Add("Full HD (1920x1080)");
            options.Add("2K (2560x1440)");

            resolutionDropdown.AddOptions(options);

            int savedResolution = PlayerPrefs.GetInt("GameResolution", 0);
            resolutionDropdown.value = savedResolution;
            resolutionDropdown.RefreshShownValue();

            SetResolution(savedResolution);
        }

        // ==========================================
        // 4. ПРИНУДИТЕЛЬНАЯ ЗАГРУЗКА ОБЕИХ НАСТРОЕК КАМЕРЫ
        // ==========================================
        float savedFOV = PlayerPrefs.GetFloat("GameFOV", 60f);
        if (fovSlider != null) fovSlider.value = savedFOV;
        // Здесь уже срабатывает PlayerPrefs.Save() внутри метода SetFOV
        SetFOV(savedFOV);

        float savedSens = PlayerPrefs.GetFloat("MouseSensitivity", 1f);
        if (sensitivitySlider != null) sensitivitySlider.value = savedSens;
        // Must run after the baseline gains are captured above; otherwise the multiplier would
        // scale the defaults of 1.
        SetSensitivity(savedSens);

        if (pauseMusic != null)
        {
            // Lets this source keep playing while PauseGame sets AudioListener.pause.
            pauseMusic.ignoreListenerPause = true;
        }
    }

    void Update()
    {
        // Update still runs when timeScale is 0, so Escape can also unpause.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // ==========================================
            // БЛОКИРОВКА ПАУЗЫ
            // Если пауза запрещена (canPause == false) и игра не на паузе,
            // мы ничего не делаем (игнорируя нажатие ESC для входа в паузу)
            // ==========================================
            if (!GameManager.canPause && !isPaused)
            {
                // Only entering pause is blocked; while paused, Escape still resumes or closes
                // settings.
                return;
            }

            // Если настройки открыты — закрываем настройки
            if (settingsPanel != null && settingsPanel.activeSelf)
            {
                // Escape from settings returns to the pause panel and the game stays paused.
                CloseSettings();
            }
            else
            {
                if (isPaused) ResumeGame();
                else PauseGame();
            }
        }
    }

    public void ResumeGame()
    {
        pauseMenuPanel.SetActive(false);
        if (settingsPanel != null) settingsPanel.SetActive(false);
        Time.timeScale = 1f;
        isPaused = false;

        // Returns to a locked, hidden cursor for mouse look; the main menu's Start unlocks it
        // again.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        AudioListener.pause = false;

        if (pauseMusic != null)
        {
            pauseMusic.Stop();
        }
    }

    private void PauseGame()
    {
        pauseMenuPanel.SetActive(true);
        // Moving the panel to last sibling draws it above its siblings under the same parent, so
        // it also receives clicks first.
        pauseMenuPanel.transform.SetAsLastSibling();

        // Stops scaled time, so physics, Time.deltaTime-driven motion and WaitForSeconds all halt
        // until the scale is restored.
        Time.timeScale = 0f;
        isPaused = true;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Pauses every AudioSource except ones with ignoreListenerPause, such as pauseMusic.
        AudioListener.pause = true;

        if (pauseMusic != null)
        {
            pauseMusic.Play();
        }
    }

    public void LoadMainMenu()
    {
        // timeScale and AudioListener.pause are global and outlive the scene load, so they are
        // restored before loading the menu.
        Time.timeScale = 1f;
        isPaused = false;
        AudioListener.pause = false;
        SceneManager.LoadScene("MainMenu");
    }

    public void OpenSettings()
    {
        pauseMenuPanel.SetActive(false);
        settingsPanel.SetActive(true);
        settingsPanel.transform.SetAsLastSibling();
    }

    public void CloseSettings()
    {
        settingsPanel.SetActive(false);
        pauseMenuPanel.SetActive(true);
        pauseMenuPanel.transform.SetAsLastSibling();
    }

    public void SetVolume(float volume)
    {
        AudioListener.volume = volume;
        // No PlayerPrefs.Save here, unlike the other setters.
        PlayerPrefs.SetFloat("GameVolume", volume);
    }

    public void SetResolution(int resolutionIndex)
    {
        PlayerPrefs.SetInt("GameResolution", resolutionIndex);
        PlayerPrefs.Save();

        // The indices match the dropdown options built in Start; any other index is saved but
        // leaves the screen unchanged.
        if (resolutionIndex == 0)
        {
            Screen.SetResolution(1920, 1080, FullScreenMode.ExclusiveFullScreen);
        }
        else if (resolutionIndex == 1)
        {
            Screen.SetResolution(2560, 1440, FullScreenMode.ExclusiveFullScreen);
        }
    }

    public void SetFOV(float fov)
    {
        PlayerPrefs.SetFloat("GameFOV", fov);
        PlayerPrefs.Save();

        // ПРИМЕНЕНИЕ FOV ДЛЯ CINEMACHINE 3
        if (virtualCamera != null)
        {
            // LensSettings is a struct, so the lens is copied, edited and assigned back; editing a
            // field of the returned copy would not reach the camera.
            LensSettings lens = virtualCamera.Lens; 
            lens.FieldOfView = fov; 
            virtualCamera.Lens = lens;             
        }
    }

    public void SetSensitivity(float sensitivityMultiplier)
    {
        PlayerPrefs.SetFloat("MouseSensitivity", sensitivityMultiplier);
        PlayerPrefs.Save();

        // ПРИМЕНЕНИЕ СЕНСЫ ДЛЯ CINEMACHINE 3
        if (inputController != null)
        {
            // Проходим по всем осям контроллера (горизонтальная и вертикальная мыши)
            foreach (var controller in inputController.Controllers)
            {
                CinemachineInputAxisController.Reader reader = controller.Input;
                
                // Мы определяем ось через её Имя (для Pan/Tilt оси называются X и Y, либо Pan и Tilt)
                if (controller.Name.Contains("X") || controller.Name.Contains("Pan"))
                {
                    // Gain is baseline times multiplier, not current gain times multiplier, so
                    // repeated calls do not compound. With a base of 2, a multiplier of 1.5 always
                    // gives 3.
                    reader.LegacyGain = basePanGain * sensitivityMultiplier; 
                }
                else if (controller.Name.Contains("Y") || controller.Name.Contains("Tilt"))
                {
                    reader.LegacyGain = baseTiltGain * sensitivityMultiplier; 
                }

                // The edited reader is written back to the controller entry.
                controller.Input = reader; 
            }
        }
    }
}
