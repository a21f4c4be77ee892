using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BriefingManager : MonoBehaviour
{
    [Header("Настройки экрана")]
    public Image fadeScreen;
    public string nextSceneName = "MainGame"; // Убедись, что имя совпадает с твоей игровой сценой!
    public float fadeDuration = 1.5f;

    [Header("Настройки текста продолжения")]
    public CanvasGroup continueTextGroup; // Сюда мы перетащим параметр Canvas Group от текста
    [Tooltip("Сколько секунд ждем перед появлением текста")]
    public float textDelay = 2.0f;
    [Tooltip("Скорость плавного появления текста")]
    public float textFadeDuration = 1.0f;

    private bool isTransitioning = false;
    private bool canSkip = false; // Можно ли нажать для продолжения (включится после появления текста)

    private void Start()
    {
        // Делаем текст невидимым в начале
        if (continueTextGroup != null)
        {
            continueTextGroup.alpha = 0f;
        }

        // Запускаем последовательность через корутину
        StartCoroutine(BriefingSequence());
    }

    private void Update()
    {
        // Пропускаем ТОЛЬКО если текст уже полностью появился (canSkip = true)
        if (canSkip && !isTransitioning && Input.anyKeyDown)
        {
            ContinueToGame();
        }
    }

    /// <summary>
    /// Public so a UI button can call it; it is ignored until the prompt has fully appeared and
    /// while a transition runs.
    /// </summary>
    public void ContinueToGame()
    {
        // Защита от вызова, если игра еще не готова
        if (isTransitioning || !canSkip) return;
        StartCoroutine(FadeOutAndLoad());
    }

    private IEnumerator BriefingSequence()
    {
        // Holding isTransitioning true during the fade-in keeps ContinueToGame from starting a
        // fade-out while the screen is still clearing.
        isTransitioning = true;

        // 1. ЭТАП: Начальный плавный рассвет (чернота уходит)
        if (fadeScreen != null)
        {
            Color startColor = fadeScreen.color;
            Color endColor = new Color(startColor.r, startColor.g, startColor.b, 0f);
            float timer = 0f;

            // With fadeDuration of zero or less the loop never runs and the fade screen keeps its
            // starting alpha; the last frame can also stop just short of zero.
            while (timer < fadeDuration)
            {
                timer += Time.deltaTime;
                fadeScreen.color = Color.Lerp(startColor, endColor, timer / fadeDuration);
                yield return null;
            }
        }

        // Input is still refused after this point until canSkip is set at the end of the sequence.
        isTransitioning = false;

        // 2. ЭТАП: Драматическая пауза
        // Ждем заданное время (Text Delay), чтобы игрок прочитал первый параграф
        yield return new WaitForSeconds(textDelay);

        // 3. ЭТАП: Плавное появление текста "Нажмите любую клавишу"
        if (continueTextGroup != null)
        {
            float timer = 0f;
            while (timer < textFadeDuration)
            {
                timer += Time.deltaTime;
                continueTextGroup.alpha = Mathf.Lerp(0f, 1f, timer / textFadeDuration);
                yield return null;
            }
            // Forces full opacity because the last lerp step may land slightly below 1.
            continueTextGroup.alpha = 1f;
        }

        // Теперь, когда текст на экране, разрешаем пропустить ролик!
        canSkip = true;
    }

    private IEnumerator FadeOutAndLoad()
    {
        isTransitioning = true;
        // Clearing canSkip as well as setting isTransitioning stops repeated key presses from
        // starting a second load coroutine.
        canSkip = false; // Блокируем повторное нажатие

        // Мгновенно начинаем приглушать музыку в PersistentMusic прямо сейчас!
        if (PersistentMusic.instance != null)
        {
            // Music fades over the same fadeDuration as the screen, so both reach silence and
            // black together.
            PersistentMusic.instance.FadeOutMusic(fadeDuration);
        }

        // Text fades from its current alpha, not from 1, so no jump is visible when the fade-out
        // starts.
        float startTextAlpha = continueTextGroup != null ? continueTextGroup.alpha : 0f;

        // Шторка затемнения темнеет
        if (fadeScreen != null)
        {
            // The opaque screen catches clicks so buttons underneath cannot be pressed during the
            // fade.
            fadeScreen.raycastTarget = true;
            Color startColor = fadeScreen.color;
            Color endColor = new Color(startColor.r, startColor.g, startColor.b, 1f);
            float timer = 0f;

            while (timer < fadeDuration)
            {
                timer += Time.deltaTime;
                float t = timer / fadeDuration;
                fadeScreen.color = Color.Lerp(startColor, endColor, t);

                // Текст тоже смягчается (уходит) одновременно с темнотой
                if (continueTextGroup != null)
                {
                    continueTextGroup.alpha = Mathf.Lerp(startTextAlpha, 0f, t);
                }

                yield return null;
            }
        }

        // Загружаем игровую сцену
        SceneManager.LoadScene(nextSceneName);
    }
}
