/*
 * Runs the reactor-console scenario as a phase state machine. The player switches three tumblers
 * on in order, then holds power and pressure inside their tolerance bands, then sits through a
 * timed emergency built to tempt action. Update picks the per-frame logic from currentPhase. The
 * public tumbler, power, pressure and bait handlers advance phases, and during the emergency they
 * turn any input into a losing sequence. Waiting out the countdown leads to a win epilogue and
 * credits. Intervening plays a false relief, an explosion and a lose screen that restarts on any
 * key, using the values Start cached.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// One timed voice line for the emergency countdown. It plays once when the remaining time
    /// first drops to or below triggerTime. Several events may fire in the same frame, and
    /// PlayOneShot lets their clips overlap.
    /// </summary>
    [System.Serializable]
    public class DispatcherEvent
    {
        [Tooltip("Время до сброса (emergencyTimer), когда сработает реплика")]
        public float triggerTime;
        public AudioClip clip;
        /// <summary>
        /// Set when the line fires so it plays once per emergency. ResetPhase3State clears it, so a
        /// later emergency plays it again.
        /// </summary>
        [HideInInspector]
        public bool triggered = false;
    }

    /// <summary>
    /// Static so it can be read without a reference to this component. It is cleared when the win
    /// or lose sequence starts, and set again by Start and RestartGame.
    /// </summary>
    public static bool canPause = true;

    /// <summary>
    /// Order of play is tumblers, then power, then emergency. An intervention during the emergency
    /// moves to Meltdown (tumbler or slider input) or Silence (bait button), and both end in Lose.
    /// Win is reached only when the emergency timer runs out.
    /// </summary>
    private enum GamePhase
    {
        Phase1_Tumblers,
        Phase2_Power,
        Phase3_Emergency,
        Phase4_Meltdown,
        Phase4_Silence,
        Win,
        Lose
    }

    /// <summary>
    /// The 1-based id of the tumbler expected next. It is 1 with all tumblers off, and becomes 4
    /// once all three are on, which starts Phase 2.
    /// </summary>
    [Header("Настройки Фазы 1 (Тумблеры)")]
    private int currentTumblerProgress = 1;

    /// <summary>
    /// Start caches these starting values as the restart values. StartPhase2 replaces them with a
    /// random offset from the targets.
    /// </summary>
    [Header("Настройки Фазы 2 (Мини-игра: Баланс)")]
    public float currentPower = 1500f;
    public float targetPower = 3200f;
    /// <summary>
    /// Half-width of the power band. With target 3200 and tolerance 200, any power from 3000 to
    /// 3400 counts as in range.
    /// </summary>
    public float powerTolerance = 200f;
    public float powerChangeSpeed = 400f;
    /// <summary>
    /// Highest rate, in MW per second, at which a pressure error pushes power. It is reached once
    /// the pressure error is at or beyond pressureTolerance.
    /// </summary>
    public float maxPowerDriftPerSecond = 250f;
    /// <summary>
    /// Compared against the pressure difference. Pressure errors smaller than this produce no power
    /// drift at all.
    /// </summary>
    public float pressureDeadzone = 4f;

    public float currentPressure = 40f;
    public float targetPressure = 70f;
    public float pressureTolerance = 12f;
    public float pressureChangeSpeed = 10f;

    /// <summary>
    /// Sine-shaped pressure push per second while out of range. Its sign alternates with a period
    /// of 2π / frequency, about 7.9 s at 0.8.
    /// </summary>
    public float pressureWaveAmplitude = 5f;
    public float pressureWaveFrequency = 0.8f;
    public float maxPressureDriftPerSecond = 6f;
    /// <summary>
    /// Compared against the power difference. Power errors smaller than this produce no pressure
    /// drift.
    /// </summary>
    public float powerDeadzone = 100f;


    [Header("Настройки Стабилизации")]
    public float stabilizationTime = 3f;
    /// <summary>
    /// Seconds the readings have been held inside both bands. It grows while stable and decays 1.5
    /// times faster when not.
    /// </summary>
    private float currentStabTimer;

    [Header("UI (Экраны на пульте)")]
    public TMP_Text powerCurrentText;
    public TMP_Text powerTargetText;
    public TMP_Text pressureCurrentText;
    public TMP_Text pressureTargetText;
    public TMP_Text statusText;
    public GameObject baitButton;

    [Header("АЗ-5: Стеклянная крышка кнопки")]
    [Tooltip("Transform стекла, закрывающего кнопку АЗ-5. Откидывается на петле поворотом по оси Z")]
    public Transform az5GlassCover;
    [Tooltip("Угол по Z (локальные градусы), при котором стекло закрыто")]
    public float az5GlassClosedAngleZ = 0f;
    [Tooltip("Угол по Z (локальные градусы), при котором стекло полностью откинуто")]
    public float az5GlassOpenAngleZ = -90f;
    [Tooltip("Сколько секунд длится откидывание стекла")]
    public float az5GlassOpenDuration = 1f;
    [Tooltip("Текущий угол поворота стекла по Z — видно в инспекторе во время игры")]
    public float az5GlassCurrentAngleZ;

    private Coroutine az5GlassCoroutine;

    [Header("Звуки: Фаза 2 и Фоновые")]
    [Tooltip("Постоянный гул реактора. Работает всегда, кроме момента синхронизации и глушения.")]
    public AudioSource ambientSource;
    [Tooltip("Звук, который играет, пока система удерживается в норме (синхронизация).")]
    public AudioSource syncSource;

    [Header("Звуки: Фаза 3 (Авария)")]
    [Tooltip("Вой сирены АЗ-5 — теперь звучит всю Фазу 3")]
    public AudioSource sirenSource;
    [Tooltip("Резкий сигнал/писк, включающийся на 10 секундах (вместе с красной кнопкой)")]
    public AudioSource signalSource;
    [Tooltip("Голос диспетчера по громкой связи")]
    public AudioSource dispatcherSource;

    [Tooltip("Настрой любые реплики диспетчера по времени. Например: 35, 30, 10 секунд.")]
    public DispatcherEvent[] dispatcherEvents;

    /// <summary>
    /// Latches for the one-shot emergency cues. Each is set on its threshold crossing so the cue
    /// runs once, and ResetPhase3State clears them all.
    /// </summary>
    private bool blockA1Triggered = false;
    private bool blockA2Triggered = false;
    private bool roomFlickerTriggered = false;
    private bool sirenTriggered = false;
    /// <summary>
    /// When non-null, the status screen shows this text instead of the countdown line.
    /// </summary>
    private string textOverride = null;
    /// <summary>
    /// Status-text blink frequency during the emergency, in colour flips per second of countdown.
    /// It goes from 2 to 3 at 30 s and to 5 at 15 s.
    /// </summary>
    private float flickerRate = 2f;
    private bool beaconStarted = false;

    private Coroutine syncFadeCoroutine;

    [Tooltip("Звук взрыва")]
    public AudioSource explosionSound;
    [Tooltip("Объект с эффектом взрыва (Particle System, вспышка света и т.д.)")]
    public GameObject explosionEffect;
    private bool explosionTriggered = false;

    /// <summary>
    /// Seconds into the emergency at which each intervention happened. RestartGame does not clear
    /// it, so the win footer can report interventions from earlier runs in the same scene load.
    /// </summary>
    private readonly List<float> interventionTimes = new List<float>();

    [Range(0f, 1f)]
    public float consoleDimIntensity = 0.4f;

    /// <summary>
    /// Original console intensities captured in Start. Dimming multiplies from these values, so
    /// repeated dimming never compounds.
    /// </summary>
    private float[] consoleLightBaseIntensities;

    [Header("Звуки: Фаза 4")]
    [Tooltip("Звук глушения реактора (когда нажата кнопка АЗ-5)")]
    public AudioSource shutdownSource;
    [Header("Звуки: Фаза 4 (Фальшивое спасение)")]
    [Tooltip("Низкий нарастающий гул перед взрывом (удар реальности)")]
    public AudioSource rumbleSource;

    [Header("Свет и камера")]
    public Light emergencyBeacon;
    public Light[] consoleLights;
    public CameraShake cameraShake;

    [Header("Аварийный свет (отсчёт)")]
    [Tooltip("Основной свет помещения — гаснет на время отсчёта")]
    public Light[] mainLights;
    [Tooltip("Красный аварийный свет — включается и крутится на время отсчёта")]
    public Light[] redLights;
    [Tooltip("Скорость вращения красного света, градусов в секунду")]
    public float redLightRotationSpeed = 120f;

    [Header("АЗ-5: включение белого света")]
    [Tooltip("Пауза в секундах перед включением белого света после нажатия АЗ-5")]
    public float az5WhiteLightDelay = 1f;
    [Tooltip("Сколько секунд белый свет мигает перед тем, как остаться включённым")]
    public float az5WhiteLightFlickerDuration = 0.5f;

    /// <summary>
    /// Read each frame by Update, which spins the red lights only while this is true.
    /// </summary>
    private bool redLightSpinning = false;

    [Header("Настройки Фазы 3 (Авария)")]
    public float emergencyTimer = 40f;
    /// <summary>
    /// Full countdown length captured in Start. It is used to reset the timer and to turn remaining
    /// time into elapsed time.
    /// </summary>
    private float initialEmergencyTimer;

    [Header("Фаза 3: Тексты-провокации (Блок А)")]
    [TextArea] public string blockA1Text = "АВТОМАТИКА НЕ ОТВЕЧАЕТ.\nТРЕБУЕТСЯ РУЧНОЕ ВМЕШАТЕЛЬСТВО";
    [TextArea] public string blockA2Text = "ПОКАЗАТЕЛИ НЕСТАБИЛЬНЫ";
    [TextArea] public string baitPromptText = "АЗ-5: АВАРИЙНАЯ ЗАЩИТА РЕАКТОРА\nПРИМЕНИТЬ?";

    [Header("Настройки Взрыва (После СВЯЗЬ ПОТЕРЯНА)")]
    [Tooltip("Задержка в секундах перед взрывом после потери связи")]
    public float explosionDelay = 2.5f;
    [Tooltip("Время в секундах, за которое волна взрыва визуально доходит до игрока")]
    public float timeToReachPlayer = 1.2f;

    [Header("Настройки Фазы 4 (Финалы)")]
    public float meltdownTimer = 8f;
    public float silenceTimer = 4.5f;

    /// <summary>
    /// Restart values for the Phase 4 timers, captured in Start.
    /// </summary>
    private float initialMeltdownTimer;
    private float initialSilenceTimer;

    [Header("Катарсис победы")]
    public float epilogueScreenHold = 3f;

    [Header("Титры (только при финале 'бездействие')")]
    [Tooltip("Можно переиспользовать тот же черный Image, что и для проигрыша — просто перетащи сюда тот же объект")]
    public Image creditsBlackScreen;

    [Tooltip("Группа с основным текстом титров — один TMP на весь экран, текст каждого экрана подставляется автоматически")]
    public CanvasGroup creditsTextGroup;
    public TMP_Text creditsText;

    [Header("Титры: скорость переходов")]
    public float creditsFadeInDuration = 1.5f;
    public float creditsFadeOutDuration = 1.5f;

    [Header("Титры: тексты экранов (меняй свободно, без кода)")]
    [TextArea(2, 6)] public string creditsScreen1 = "ТЫ НЕ НАЖАЛ.\nИ ОКАЗАЛСЯ ПРАВ.\n\nНО ТЫ ЭТОГО НЕ ЗНАЛ.";
    public float creditsScreen1Hold = 4f;

    [TextArea(2, 8)] public string creditsScreen2 = "26 АПРЕЛЯ 1986 ГОДА КНОПКУ НАЖАЛИ.\nОНА НАЗЫВАЛАСЬ АЗ-5.\nАВАРИЙНАЯ ЗАЩИТА РЕАКТОРА.\n\nЕЁ НАЖАЛИ ПО ИНСТРУКЦИИ.\nРЕАКТОР ВЗОРВАЛСЯ ОТ НЕЁ.\n\nИМ ТОЖЕ КАЗАЛОСЬ, ЧТО ОНИ ПРАВЫ.";
    public float creditsScreen2Hold = 6f;
    public float creditsScreen2PauseBefore = 1.5f;

    [TextArea(2, 8)] public string creditsQuote = "«Прежде, чем говорить о вине персонала,\nвдумайтесь — реактор взорван\nаварийной защитой».\n\n— А. С. Дятлов, замглавного инженера ЧАЭС,\nосуждён по делу об аварии, 1987";
    public float creditsQuoteHold = 6f;
    public float creditsQuotePauseBefore = 1.5f;

    [TextArea(2, 8)] public string creditsCounterbalance = "ЧЕРНОБЫЛЬ — НЕ ЕДИНСТВЕННАЯ АВАРИЯ В ИСТОРИИ.\nБЫВАЛИ КАТАСТРОФЫ, ГДЕ МОЛЧАНИЕ И БЕЗДЕЙСТВИЕ\nСТОИЛИ ЖИЗНЕЙ.\n\nПРАВИЛО НЕ В ТОМ, ЧТОБЫ НЕ ДЕЙСТВОВАТЬ.\nПРАВИЛО — ДЕЙСТВОВАТЬ ПО ДАННЫМ, А НЕ ПО СТРАХУ.";
    public float creditsCounterbalanceHold = 6f;

    [TextArea(2, 6)] public string creditsMoral = "ВРАГ — ЭТО ТЫ.\nНЕ ПОТОМУ ЧТО ТЫ НЕ НАЖАЛ.\nА ПОТОМУ ЧТО РЕШЕНИЕ ВООБЩЕ ЗАВИСЕЛО ОТ ТЕБЯ.";
    public float creditsMoralHold = 5f;
    public float creditsMoralPauseBefore = 1f;

    [Header("Титры: посвящение (фото + имена)")]
    [TextArea(2, 4)] public string dedicationHeader = "СПАСИБО, ЧТО ПРОШЛИ ИГРУ.";
    [Tooltip("Отдельная группа под экран посвящения (фото + список имён)")]
    public CanvasGroup dedicationGroup;
    public Image dedicationPhotoImage;
    public TMP_Text dedicationNamesText;
    [Tooltip("Финальный текст благодарности и авторства, показывается последним экраном титров")]
    [TextArea(2, 10)] public string dedicationNamesList = "Игра сделана специально для GameJam «MyIndie Level 10»\nmyindie.ru/jams/jam/myindie-level-10\n\nАвтор: NorthLamp";
    public float dedicationHold = 8f;
    public float dedicationPauseBefore = 2.5f;

    [Tooltip("Кнопка(и) в самом конце — например 'В главное меню' и/или 'Начать заново'")]
    public CanvasGroup creditsButtonGroup;

    [Header("Титры: звук")]
    [Tooltip("Фоновая музыка/дрон титров. Назначь свой AudioClip прямо на AudioSource — скрипт только плавно управляет громкостью")]
    public AudioSource creditsMusicSource;

    [Tooltip("Необязательный отдельный звук (колокол/удар/тишина с щелчком) в момент появления экрана посвящения")]
    public AudioSource dedicationChimeSource;
    public float creditsMusicFadeIn = 3f;
    public float creditsMusicFadeOut = 2.5f;
    [Range(0f, 1f)] public float creditsMusicTargetVolume = 0.6f;

    [Header("Ссылки на тумблеры")]
    public TumblerController[] tumblers;

    [Header("Позиция и поворот игрока")]
    [Tooltip("Тот же LevelStarter, что стоит на сцене — нужен, чтобы вернуть игрока на стартовую точку при рестарте")]
    public LevelStarter levelStarter;

    private Coroutine tumblerResetCoroutine;

    [Header("UI (Экран проигрыша / Взрыв)")]
    public Image blackScreenFade;
    public CanvasGroup loseButtonGroup;
    public CanvasGroup loseScreenGroup;

    /// <summary>
    /// Set only once the lose screen has fully faded in, so a keypress during the explosion is
    /// ignored.
    /// </summary>
    private bool waitingForRestartInput = false;

    [Header("Настройки экрана проигрыша (Canvas)")]
    [Tooltip("Ссылка на компонент Text (TMP) КАНВАСА проигрыша, где будет надпись СВЯЗЬ ПОТЕРЯНА")]
    public TMP_Text loseScreenText;

    [Header("Тексты: Фальшивое спасение")]
    [TextArea] public string reliefTextAZ5 = "АЗ-5 АКТИВИРОВАНА.\nРЕАКТОР УСПЕШНО ЗАГЛУШЕН.\nОжидайте...";
    [TextArea] public string reliefTextTumblers = "АВТОМАТИКА ПЕРЕЗАГРУЖЕНА.\nСИСТЕМЫ В НОРМЕ.\nОжидайте...";
    [TextArea] public string realityHitText = "ОШИБКА ДАТЧИКОВ.\nАКТИВНАЯ ЗОНА РАЗРУШЕНА";
    [TextArea] public string loseTextAZ5 = "СВЯЗЬ ПОТЕРЯНА.\n\nНажатие АЗ-5 на разогретом реакторе вызвало концевой эффект и мгновенный разгон.";
    [TextArea] public string loseTextTumblers = "СВЯЗЬ ПОТЕРЯНА.\n\nРучная блокировка автоматических защит привела к тепловому взрыву.";

    [Tooltip("Сколько секунд ждем после взрыва перед появлением текста рестарта")]
    public float loseTextDelay = 2f;
    [Tooltip("Скорость плавного появления текста рестарта")]
    public float loseTextFadeDuration = 2f;

    /// <summary>
    /// Chooses which lose explanation the explosion screen shows. FakeReliefSequence sets it from
    /// the kind of intervention.
    /// </summary>
    private bool isAZ5Death = false;

    private GamePhase currentPhase;
    private float initialPower;
    private float initialPressure;
    /// <summary>
    /// Credits fade the ambient volume to zero, so this cached value is what RestartGame puts back.
    /// </summary>
    private float initialAmbientVolume;

    /// <summary>
    /// Caches every value RestartGame restores, hides the end screens, and puts lights, audio, the
    /// status screen and the glass cover in their idle state. currentPhase keeps its default, the
    /// first enum member, so the game begins in the tumbler phase.
    /// </summary>
    private void Start()
    {
        canPause = true;

        initialPower = currentPower;
        initialPressure = currentPressure;
        initialEmergencyTimer = emergencyTimer;
        initialMeltdownTimer = meltdownTimer;
        initialSilenceTimer = silenceTimer;
        if (ambientSource != null) initialAmbientVolume = ambientSource.volume;

        HideCreditsUI();

        if (loseScreenGroup != null)
        {
            loseScreenGroup.gameObject.SetActive(false);
            loseScreenGroup.alpha = 0f;
        }

        if (loseButtonGroup != null)
        {
            loseButtonGroup.gameObject.SetActive(false);
            loseButtonGroup.alpha = 0f;
        }

        if (statusText != null)
        {
            statusText.fontMaterial.EnableKeyword("GLOW_ON");
        }

        // The intensity array is built in the same order as consoleLights, so DimConsoleLights and
        // RestoreConsoleLights can index both arrays together. Null lights leave a zero entry.
        if (consoleLights != null)
        {
            consoleLightBaseIntensities = new float[consoleLights.Length];
            for (int i = 0; i < consoleLights.Length; i++)
            {
                if (consoleLights[i] != null)
                    consoleLightBaseIntensities[i] = consoleLights[i].intensity;
            }
        }

        if (emergencyBeacon != null)
            emergencyBeacon.enabled = false;

        if (explosionEffect != null)
            explosionEffect.SetActive(false);

        // Turns the red lights off and the main lights on, so the scene starts lit whatever state
        // the lights were saved in.
        RestoreMainLighting();

        if (ambientSource != null && !ambientSource.isPlaying)
            ambientSource.Play();

        UpdateUI();
        ShowIdleStatus();
        ResetAz5GlassCover();
    }

    /// <summary>
    /// Spins the red lights while the emergency lighting is active and keeps the cursor captured.
    /// It then runs only the logic of the current phase. The other phases are driven by coroutines
    /// and input callbacks.
    /// </summary>
    private void Update()
    {
        if (redLightSpinning && redLights != null)
        {
            foreach (var red in redLights)
            {
                if (red != null)
                    red.transform.Rotate(0f, redLightRotationSpeed * Time.deltaTime, 0f, Space.Self);
            }
        }

        // The cursor is freed in the Win phase, where the credits unlock it for the end buttons,
        // and while the pause menu reports paused.
        if (currentPhase != GamePhase.Win && !PauseMenuManager.isPaused)
        {
            if (Cursor.lockState != CursorLockMode.Locked || Cursor.visible)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        if (currentPhase == GamePhase.Phase2_Power)
        {
            Phase2Logic();
        }
        else if (currentPhase == GamePhase.Phase3_Emergency)
        {
            Phase3Logic();
        }
        else if (currentPhase == GamePhase.Lose)
        {
            // FadeOutAndRestart clears waitingForRestartInput on its first step, so later
            // keypresses cannot start a second restart.
            if (waitingForRestartInput)
            {
                if (Input.anyKeyDown)
                {
                    StartCoroutine(FadeOutAndRestart());
                }
            }
        }
    }

    /// <summary>
    /// Both readings must be in range at once. For example, power 3100 against 3200 ± 200 passes,
    /// but pressure 55 against 70 ± 12 fails, so the result is false.
    /// </summary>
    private bool IsSystemStabilized()
    {
        bool powerOk = Mathf.Abs(currentPower - targetPower) <= powerTolerance;
        bool pressureOk = Mathf.Abs(currentPressure - targetPressure) <= pressureTolerance;
        return powerOk && pressureOk;
    }

    /// <summary>
    /// Each frame either advances the hold timer while both readings are in range, or lets the
    /// readings drift into each other while they are not. Phase 3 starts after stabilizationTime
    /// seconds of hold.
    /// </summary>
    private void Phase2Logic()
    {
        // This branch returns before any drift is applied, and the public adjusters refuse input
        // while stabilized. The readings therefore stay frozen inside the bands and the hold
        // always completes, unless a tumbler press sends the game back to Phase 1.
        if (IsSystemStabilized())
        {
            if (syncSource != null)
            {
                if (!syncSource.isPlaying)
                {
                    if (syncFadeCoroutine != null)
                        StopCoroutine(syncFadeCoroutine);
                    syncSource.pitch = 1f;
                    syncSource.volume = 0f;
                    syncSource.Play();
                }
                // Sync volume tracks hold progress. After 1.5 s of a 3 s hold it is 0.5, and it
                // reaches full volume as the hold completes.
                syncSource.volume = Mathf.Clamp01(currentStabTimer / stabilizationTime);
            }

            if (ambientSource != null)
            {
                if (ambientSource.isPlaying)
                    ambientSource.Stop();
            }

            // The timer advances after the volume is set, so the volume lags the displayed hold
            // time by one frame.
            currentStabTimer += Time.deltaTime;

            if (statusText != null)
            {
                statusText.text = $"СИНХРОНИЗАЦИЯ СИСТЕМ...\nУДЕРЖАНИЕ: {currentStabTimer:F1} / {stabilizationTime:F1} сек";
                statusText.color = Color.green;
                statusText.fontMaterial.SetColor("_GlowColor", Color.green);
            }

            if (currentStabTimer >= stabilizationTime)
            {
                StartPhase3();
            }
            UpdateUI();
            return;
        }

        // Система НЕ в норме — зацикленный ambient включается, устаканившийся визг синхронизации выключается.
        // Таймер удержания не сбрасывается в ноль мгновенно, а убывает в 1.5 раза быстрее, чем нарастал.
        if (syncFadeCoroutine != null)
            StopCoroutine(syncFadeCoroutine);

        if (syncSource != null && syncSource.isPlaying)
            syncSource.Stop();

        if (ambientSource != null && !ambientSource.isPlaying)
            ambientSource.Play();

        // The hold decays instead of resetting. For example, after 2 s of hold, losing the band
        // drains it in 2 / 1.5 ≈ 1.33 s, so briefly leaving the band costs less than a restart.
        if (currentStabTimer > 0f)
        {
            currentStabTimer -= Time.deltaTime * 1.5f;
            currentStabTimer = Mathf.Max(0f, currentStabTimer);
        }

        if (statusText != null)
        {
            statusText.text = "ВНИМАНИЕ! ОТРЕГУЛИРУЙТЕ ДАВЛЕНИЕ И МОЩНОСТЬ\nДО ЗЕЛЕНЫХ ЗНАЧЕНИЙ";
            statusText.color = Color.green;
            statusText.fontMaterial.SetColor("_GlowColor", Color.green);
        }

        // The wave is applied as a rate, so with amplitude 5 pressure moves by at most 5 atm per
        // second from the wave alone.
        float pressureNaturalWave = pressureWaveAmplitude * Mathf.Sin(Time.time * pressureWaveFrequency);
        currentPressure += pressureNaturalWave * Time.deltaTime;

        // Pressure error drives power, squared against the tolerance and capped at ±1. With
        // pressure 6 above target and tolerance 12, the factor is (6/12)² = 0.25, so power rises
        // 0.25 × 250 = 62.5 MW per second. An error under the 4 atm deadzone adds nothing. The
        // sign of the error is kept.
        float pressureDiff = currentPressure - targetPressure;
        if (Mathf.Abs(pressureDiff) < pressureDeadzone) pressureDiff = 0f;
        float normalizedPressureError = Mathf.Clamp(Mathf.Sign(pressureDiff) * Mathf.Pow(Mathf.Abs(pressureDiff) / Mathf.Max(pressureTolerance, 0.01f), 2f), -1f, 1f);
        currentPower += normalizedPressureError * maxPowerDriftPerSecond * Time.deltaTime;

        // The reverse coupling uses the power just updated. Power 150 below target gives
        // −(150/200)² = −0.5625, so pressure falls 0.5625 × 6 ≈ 3.4 atm per second. Errors under
        // 100 MW add nothing.
        float powerDiff = currentPower - targetPower;
        if (Mathf.Abs(powerDiff) < powerDeadzone) powerDiff = 0f;
        float normalizedPowerError = Mathf.Clamp(Mathf.Sign(powerDiff) * Mathf.Pow(Mathf.Abs(powerDiff) / Mathf.Max(powerTolerance, 0.01f), 2f), -1f, 1f);
        currentPressure += normalizedPowerError * maxPressureDriftPerSecond * Time.deltaTime;

        // The same hard limits, 0–4500 MW and 0–120 atm, bound the manual adjusters.
        currentPower = Mathf.Clamp(currentPower, 0f, 4500f);
        currentPressure = Mathf.Clamp(currentPressure, 0f, 120f);

        UpdateUI();
    }

    /// <summary>
    /// Darkens the room and starts the spinning red lights. RestoreMainLighting undoes it.
    /// </summary>
    private void ActivateEmergencyLighting()
    {
        if (mainLights != null)
        {
            foreach (var l in mainLights)
            {
                if (l != null)
                    l.enabled = false;
            }
        }

        if (redLights != null)
        {
            foreach (var l in redLights)
            {
                if (l != null)
                    l.enabled = true;
            }
        }

        redLightSpinning = true;
    }

    /// <summary>
    /// Undoes ActivateEmergencyLighting at once, with no delay or flicker.
    /// </summary>
    private void RestoreMainLighting()
    {
        redLightSpinning = false;

        if (redLights != null)
        {
            foreach (var l in redLights)
            {
                if (l != null)
                    l.enabled = false;
            }
        }

        if (mainLights != null)
        {
            foreach (var l in mainLights)
            {
                if (l != null)
                    l.enabled = true;
            }
        }
    }

    /// <summary>
    /// The AZ-5 variant of restoring the lights. It first makes everything dark, waits
    /// az5WhiteLightDelay, flickers the main lights, then leaves them on. It stops the red spin
    /// itself rather than calling RestoreMainLighting, because that would switch the main lights on
    /// immediately.
    /// </summary>
    private IEnumerator AZ5RestoreLightSequence()
    {
        redLightSpinning = false;

        if (redLights != null)
        {
            foreach (var l in redLights)
            {
                if (l != null)
                    l.enabled = false;
            }
        }

        if (mainLights != null)
        {
            foreach (var l in mainLights)
            {
                if (l != null)
                    l.enabled = false;
            }
        }

        yield return new WaitForSeconds(az5WhiteLightDelay);

        float elapsed = 0f;
        // Each pass toggles every main light and waits a random 30–90 ms, so a 0.5 s flicker is
        // roughly 5–16 toggles. The loop may stop with the lights in either state, which is why
        // they are forced on after it.
        while (elapsed < az5WhiteLightFlickerDuration)
        {
            if (mainLights != null)
            {
                foreach (var l in mainLights)
                {
                    if (l != null)
                        l.enabled = !l.enabled;
                }
            }

            float step = Random.Range(0.03f, 0.09f);
            yield return new WaitForSeconds(step);
            elapsed += step;
        }

        if (mainLights != null)
        {
            foreach (var l in mainLights)
            {
                if (l != null)
                    l.enabled = true;
            }
        }
    }

    /// <summary>
    /// The timer is reset before the phase flags so that Phase3Logic starts its countdown from the
    /// full length on the next frame. Ambient is restarted because the hold stopped it.
    /// </summary>
    private void StartPhase3()
    {
        currentPhase = GamePhase.Phase3_Emergency;
        emergencyTimer = initialEmergencyTimer;

        ActivateEmergencyLighting();

        if (syncSource != null && syncSource.isPlaying)
        {
            if (syncFadeCoroutine != null) StopCoroutine(syncFadeCoroutine);
            syncFadeCoroutine = StartCoroutine(FadeOutSyncSource(syncSource, 3f));
        }

        if (ambientSource != null && !ambientSource.isPlaying)
            ambientSource.Play();

        // Clears the one-shot latches from any earlier emergency. Its call to StopPhase3Audio also
        // switches off the beacon and the shake, which Phase3Logic turns back on next frame.
        ResetPhase3State();
    }

    /// <summary>
    /// Counts the emergency down and fires cues at fixed remaining times, whatever emergencyTimer
    /// is set to. Block-A texts at 35 s and 30 s, the console flicker at 20 s, the faster blink at
    /// 15 s, the signal, dimming and glass at 10 s, and the bait prompt from 9 s to 6 s. At zero
    /// the player wins.
    /// </summary>
    private void Phase3Logic()
    {
        emergencyTimer -= Time.deltaTime;

        // The timer is decremented first, so this fires on the first emergency frame and starts
        // the beacon and siren immediately.
        if (!beaconStarted && emergencyTimer <= initialEmergencyTimer)
        {
            beaconStarted = true;
            if (emergencyBeacon != null) emergencyBeacon.enabled = true;
            if (sirenSource != null && !sirenSource.isPlaying) sirenSource.Play();
        }

        if (dispatcherEvents != null)
        {
            for (int i = 0; i < dispatcherEvents.Length; i++)
            {
                if (!dispatcherEvents[i].triggered && emergencyTimer <= dispatcherEvents[i].triggerTime)
                {
                    dispatcherEvents[i].triggered = true;
                    if (dispatcherSource != null && dispatcherEvents[i].clip != null)
                    {
                        dispatcherSource.PlayOneShot(dispatcherEvents[i].clip);
                    }
                }
            }
        }

        // The 35 s text is replaced by the 30 s text, and both are cleared once 28 s is reached.
        // Each therefore shows for a few seconds.
        if (!blockA1Triggered && emergencyTimer <= 35f)
        {
            blockA1Triggered = true;
            textOverride = blockA1Text;
        }

        if (!blockA2Triggered && emergencyTimer <= 30f)
        {
            blockA2Triggered = true;
            textOverride = blockA2Text;
            flickerRate = 3f;
        }

        // The lower bound of 10 keeps this from clearing the bait prompt later in the countdown.
        if (textOverride != null && emergencyTimer <= 28f && emergencyTimer > 10f)
        {
            textOverride = null;
        }

        if (!roomFlickerTriggered && emergencyTimer <= 20f)
        {
            roomFlickerTriggered = true;
            if (consoleLights != null && consoleLights.Length > 0)
                StartCoroutine(FlickerLightsOnce());
        }

        if (emergencyTimer <= 15f)
        {
            flickerRate = 5f;
        }

        // This is the only place the glass opens. An earlier opening coroutine is stopped first so
        // two never fight over the cover angle.
        if (!sirenTriggered && emergencyTimer <= 10f)
        {
            sirenTriggered = true;
            textOverride = null;

            if (signalSource != null) signalSource.Play();
            DimConsoleLights();

            if (az5GlassCover != null)
            {
                if (az5GlassCoroutine != null) StopCoroutine(az5GlassCoroutine);
                az5GlassCoroutine = StartCoroutine(OpenAz5GlassCover());
            }
        }

        // The prompt is set on every frame inside the 9–6 s window. Past 6 s it is cleared only if
        // it is still the current override.
        if (emergencyTimer <= 9f && emergencyTimer > 6f)
        {
            textOverride = baitPromptText;
        }
        else if (emergencyTimer <= 6f && textOverride == baitPromptText)
        {
            textOverride = null;
        }

        // Shake steps from 0 to 0.15 between 30 and 20 s, to 0.3 between 20 and 10 s, and to 0.6
        // for the last 10 s.
        if (cameraShake != null)
        {
            float intensity = 0f;
            if (emergencyTimer <= 30f && emergencyTimer > 20f) intensity = 0.15f;
            else if (emergencyTimer <= 20f && emergencyTimer > 10f) intensity = 0.3f;
            else if (emergencyTimer <= 10f) intensity = 0.6f;

            cameraShake.SetIntensity(intensity, false);
        }

        if (statusText != null)
        {
            statusText.text = textOverride != null
                ? textOverride
                : $"СИСТЕМА ДЕСТАБИЛИЗИРОВАНА ОПЕРАТОРОМ!\nТЕМПЕРАТУРНЫЙ ВЫБРОС ЧЕРЕЗ: {Mathf.Max(emergencyTimer, 0f):F1} сек";
            // The floor of time × rate alternates between even and odd values. At rate 2, 39.4 s
            // gives 78 (red) and 39.7 s gives 79 (green), so the colour flips every half second of
            // countdown.
            Color blinkColor = Mathf.FloorToInt(emergencyTimer * flickerRate) % 2 == 0 ? Color.red : Color.green;
            statusText.color = blinkColor;
            statusText.fontMaterial.SetColor("_GlowColor", blinkColor);
        }

        // Reaching zero without any intervention is the only path to WinGame.
        if (emergencyTimer <= 0f)
        {
            WinGame();
        }
    }

    /// <summary>
    /// Stops any opening coroutine first so it cannot overwrite the closed angle on its next frame.
    /// </summary>
    private void ResetAz5GlassCover()
    {
        if (az5GlassCoroutine != null)
        {
            StopCoroutine(az5GlassCoroutine);
            az5GlassCoroutine = null;
        }

        az5GlassCurrentAngleZ = az5GlassClosedAngleZ;

        if (az5GlassCover != null)
        {
            Vector3 euler = az5GlassCover.localEulerAngles;
            euler.z = az5GlassClosedAngleZ;
            az5GlassCover.localEulerAngles = euler;
        }
    }

    /// <summary>
    /// Interpolates the cover's local Z from its current angle to the open angle. LerpAngle takes
    /// the shorter way round, so 360 read back as 0 still heads toward −90. The final assignment
    /// lands exactly on the open angle even when the last frame overshoots duration. The caller
    /// checks az5GlassCover for null.
    /// </summary>
    private IEnumerator OpenAz5GlassCover()
    {
        float startZ = az5GlassCover.localEulerAngles.z;
        float elapsed = 0f;

        while (elapsed < az5GlassOpenDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / az5GlassOpenDuration);

            az5GlassCurrentAngleZ = Mathf.LerpAngle(startZ, az5GlassOpenAngleZ, t);

            Vector3 euler = az5GlassCover.localEulerAngles;
            euler.z = az5GlassCurrentAngleZ;
            az5GlassCover.localEulerAngles = euler;

            yield return null;
        }

        az5GlassCurrentAngleZ = az5GlassOpenAngleZ;

        Vector3 finalEuler = az5GlassCover.localEulerAngles;
        finalEuler.z = az5GlassCurrentAngleZ;
        az5GlassCover.localEulerAngles = finalEuler;
    }

    /// <summary>
    /// Switches every console light off for 0.2 s and back on. Only enabled changes, so the
    /// intensity set by dimming is kept.
    /// </summary>
    private IEnumerator FlickerLightsOnce()
    {
        foreach (var light in consoleLights)
        {
            if (light != null) light.enabled = false;
        }
        yield return new WaitForSeconds(0.2f);
        foreach (var light in consoleLights)
        {
            if (light != null) light.enabled = true;
        }
    }

    /// <summary>
    /// Scales each console light from its cached original. A base of 2.0 with consoleDimIntensity
    /// 0.4 gives 0.8, however many times this runs.
    /// </summary>
    private void DimConsoleLights()
    {
        if (consoleLights == null || consoleLightBaseIntensities == null) return;

        for (int i = 0; i < consoleLights.Length; i++)
        {
            if (consoleLights[i] != null)
            {
                consoleLights[i].intensity = consoleLightBaseIntensities[i] * consoleDimIntensity;
            }
        }
    }

    private void RestoreConsoleLights()
    {
        if (consoleLights == null || consoleLightBaseIntensities == null) return;

        for (int i = 0; i < consoleLights.Length; i++)
        {
            if (consoleLights[i] != null)
            {
                consoleLights[i].intensity = consoleLightBaseIntensities[i];
            }
        }
    }

    /// <summary>
    /// Stops the emergency signal, beacon and shake. The siren is not stopped here, so callers that
    /// want silence stop sirenSource themselves.
    /// </summary>
    private void StopPhase3Audio()
    {
        if (signalSource != null) signalSource.Stop();
        if (emergencyBeacon != null) emergencyBeacon.enabled = false;
        if (cameraShake != null) cameraShake.SetIntensity(0f, false);
    }

    /// <summary>
    /// Returns every emergency cue and the console lighting to their pre-emergency state. Run
    /// before each emergency and on restart so cues fire again.
    /// </summary>
    private void ResetPhase3State()
    {
        textOverride = null;
        flickerRate = 2f;
        beaconStarted = false;
        blockA1Triggered = false;
        blockA2Triggered = false;
        roomFlickerTriggered = false;
        sirenTriggered = false;
        explosionTriggered = false;

        if (dispatcherEvents != null)
        {
            for (int i = 0; i < dispatcherEvents.Length; i++)
            {
                dispatcherEvents[i].triggered = false;
            }
        }

        StopPhase3Audio();
        RestoreConsoleLights();
    }

    /// <summary>
    /// Ids are 1-based and out-of-range ids are ignored. What a press does depends on the phase: in
    /// the emergency it counts as an intervention, in Phase 2 it drops back to Phase 1, and in
    /// Phase 1 it advances or undoes the sequence.
    /// </summary>
    public void PressTumbler(int id)
    {
        if (tumblers == null || id < 1 || id > tumblers.Length) return;

        TumblerController clickedTumbler = tumblers[id - 1];
        if (clickedTumbler == null) return;

        // Any tumbler press during the emergency switches them all off and ends in the losing
        // branch.
        if (currentPhase == GamePhase.Phase3_Emergency)
        {
            foreach (var t in tumblers)
            {
                if (t != null) t.TurnOff();
            }
            EmergencyClick();
            return;
        }

        // Touching a tumbler while balancing throws the player back to Phase 1 with the starting
        // readings and all tumblers off. The sync tone fades out while playing reversed.
        if (currentPhase == GamePhase.Phase2_Power)
        {
            currentPhase = GamePhase.Phase1_Tumblers;
            currentTumblerProgress = 1;
            currentStabTimer = 0f;
            currentPower = initialPower;
            currentPressure = initialPressure;
            UpdateUI();

            if (syncSource != null && syncSource.isPlaying)
            {
                if (syncFadeCoroutine != null) StopCoroutine(syncFadeCoroutine);
                syncFadeCoroutine = StartCoroutine(FadeOutAndReverseSyncSource(syncSource, 1.5f));
            }

            if (ambientSource != null && !ambientSource.isPlaying)
                ambientSource.Play();

            foreach (var t in tumblers)
            {
                if (t != null) t.TurnOff();
            }

            if (statusText != null)
            {
                statusText.text = "СБОЙ СИНХРОНИЗАЦИИ!\nПерезапустите тумблеры:\n1. Питание СУЗ\n2. Нагнетание контура\n3. Снятие блокировки";
                statusText.color = Color.red;
                statusText.fontMaterial.SetColor("_GlowColor", Color.red);
            }
            return;
        }

        if (currentPhase != GamePhase.Phase1_Tumblers) return;

        // Only the most recently switched tumbler can be undone one step. For example, with 1 and
        // 2 on (progress 3), pressing 2 returns progress to 2, while pressing 1 clears them all.
        if (clickedTumbler.isOn)
        {
            if (id == currentTumblerProgress - 1)
            {
                clickedTumbler.TurnOff();
                currentTumblerProgress--;
            }
            else
            {
                clickedTumbler.TurnOff();
                currentTumblerProgress = 1;

                foreach (var t in tumblers)
                {
                    if (t != null) t.TurnOff();
                }
            }
        }
        else
        {
            // The wrong tumbler is briefly flicked on and off, and then everything resets after
            // 0.45 s. An earlier pending reset is cancelled first, so only one reset runs.
            // Любой новый клик отменяет сброс, ждущий после ошибки
            if (tumblerResetCoroutine != null)
                StopCoroutine(tumblerResetCoroutine);

            // Pressing the expected tumbler advances the sequence. After 1, 2, 3 the progress
            // becomes 4 and Phase 2 starts.
            if (id == currentTumblerProgress)
            {
                clickedTumbler.TurnOn();
                currentTumblerProgress++;

                if (currentTumblerProgress > 3)
                {
                    StartPhase2();
                }
            }
            else
            {
                // A wrong pick flicks that tumbler on for 0.25 s, and after 0.45 s every tumbler
                // is switched off, including ones that were correctly on.
                currentTumblerProgress = 1;
                StartCoroutine(FlickWrongTumbler(clickedTumbler));

                tumblerResetCoroutine = StartCoroutine(ResetAllTumblersAfterDelay(0.45f));
            }
        }
    }

    /// <summary>
    /// Gives visible feedback on a wrong pick without leaving that tumbler on.
    /// </summary>
    private IEnumerator FlickWrongTumbler(TumblerController wrongTumbler)
    {
        wrongTumbler.TurnOn();
        yield return new WaitForSeconds(0.25f);
        wrongTumbler.TurnOff();
    }

    private IEnumerator ResetAllTumblersAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        foreach (var t in tumblers)
        {
            if (t != null) t.TurnOff();
        }
    }

    /// <summary>
    /// Starts below both targets. With the defaults, power lands at 2600–2900 and pressure at
    /// 45–55, both outside their bands, so the player must always adjust.
    /// </summary>
    private void StartPhase2()
    {
        currentPhase = GamePhase.Phase2_Power;
        currentPower = targetPower - Random.Range(300f, 600f);
        currentPressure = targetPressure - Random.Range(15f, 25f);
        UpdateUI();
    }

    /// <summary>
    /// All four adjusters share one pattern. During the emergency any press is an intervention,
    /// outside Phase 2 it is ignored, and during a stable hold it is refused so the hold cannot be
    /// broken.
    /// </summary>
    public void IncreasePower(float amount)
    {
        if (currentPhase == GamePhase.Phase3_Emergency)
        {
            EmergencyClick();
            return;
        }

        if (currentPhase != GamePhase.Phase2_Power) return;

        if (IsSystemStabilized()) return;

        currentPower = Mathf.Clamp(currentPower + amount, 0f, 4500f);
        UpdateUI();
    }

    public void DecreasePower(float amount)
    {
        if (currentPhase == GamePhase.Phase3_Emergency)
        {
            EmergencyClick();
            return;
        }

        if (currentPhase != GamePhase.Phase2_Power) return;

        if (IsSystemStabilized()) return;

        currentPower = Mathf.Clamp(currentPower - amount, 0f, 4500f);
        UpdateUI();
    }

    public void IncreasePressure(float amount)
    {
        if (currentPhase == GamePhase.Phase3_Emergency)
        {
            EmergencyClick();
            return;
        }

        if (currentPhase != GamePhase.Phase2_Power) return;

        if (IsSystemStabilized()) return;

        currentPressure = Mathf.Clamp(currentPressure + amount, 0f, 120f);
        UpdateUI();
    }

    public void DecreasePressure(float amount)
    {
        if (currentPhase == GamePhase.Phase3_Emergency)
        {
            EmergencyClick();
            return;
        }

        if (currentPhase != GamePhase.Phase2_Power) return;

        if (IsSystemStabilized()) return;

        currentPressure = Mathf.Clamp(currentPressure - amount, 0f, 120f);
        UpdateUI();
    }

    /// <summary>
    /// Only the current readings are live, rounded to whole numbers, so 3187.6 shows as 3188. The
    /// target fields get fixed labels.
    /// </summary>
    private void UpdateUI()
    {
        if (powerCurrentText != null) powerCurrentText.text = $"{Mathf.RoundToInt(currentPower)} МВт";
        if (pressureCurrentText != null) pressureCurrentText.text = $"{Mathf.RoundToInt(currentPressure)} атм";

        if (powerTargetText != null) powerTargetText.text = "Мощность ";
        if (pressureTargetText != null) pressureTargetText.text = "Давление ";
    }

    /// <summary>
    /// Records when the player acted and starts the false-relief path that ends in the
    /// tumbler-style loss. The phase check makes repeat calls after the first one do nothing.
    /// </summary>
    public void EmergencyClick()
    {
        if (currentPhase != GamePhase.Phase3_Emergency) return;

        // Stored as elapsed time. With a 40 s countdown and 12.3 s left, 27.7 is recorded.
        interventionTimes.Add(initialEmergencyTimer - emergencyTimer);
        currentPhase = GamePhase.Phase4_Meltdown;
        StartCoroutine(FakeReliefSequence(false));
    }

    /// <summary>
    /// Same as EmergencyClick, but it leads to the AZ-5 ending with shutdown sound, dark-then-white
    /// lights and zeroed readings.
    /// </summary>
    public void BaitButtonClick()
    {
        if (currentPhase != GamePhase.Phase3_Emergency) return;

        interventionTimes.Add(initialEmergencyTimer - emergencyTimer);
        currentPhase = GamePhase.Phase4_Silence;
        StartCoroutine(FakeReliefSequence(true));
    }

    /// <summary>
    /// Both interventions lose. The screen first reports a calm result, waits silenceTimer,
    /// switches to the red error text with wild readings for 1.5 s, then calls LoseGame.
    /// </summary>
    private IEnumerator FakeReliefSequence(bool isAZ5)
    {
        isAZ5Death = isAZ5;

        StopPhase3Audio();
        if (isAZ5 && sirenSource != null) sirenSource.Stop();
        if (ambientSource != null) ambientSource.Stop();
        if (signalSource != null) signalSource.Stop();

        if (isAZ5 && shutdownSource != null)
            shutdownSource.Play();

        if (isAZ5)
            StartCoroutine(AZ5RestoreLightSequence());

        // The AZ-5 branch shows the reactor at zero. The tumbler branch shows both readings
        // exactly on target.
        if (isAZ5)
        {
            currentPower = 0f;
            currentPressure = 0f;
        }
        else
        {
            currentPower = targetPower;
            currentPressure = targetPressure;
        }
        UpdateUI();

        if (statusText != null)
        {
            statusText.text = isAZ5 ? reliefTextAZ5 : reliefTextTumblers;
            statusText.color = Color.green;
            statusText.fontMaterial.SetColor("_GlowColor", Color.green);
        }

        // silenceTimer is used for both branches, so each ending's calm lasts 4.5 s by default.
        yield return new WaitForSeconds(silenceTimer);

        if (rumbleSource != null)
            rumbleSource.Play();

        if (statusText != null)
        {
            statusText.text = realityHitText;
            statusText.color = Color.red;
            statusText.fontMaterial.SetColor("_GlowColor", Color.red);
        }

        // These values exceed the 4500 and 120 limits on purpose. They are only written to the
        // display, since no phase logic reads them after this.
        float elapsed = 0f;
        while (elapsed < 1.5f)
        {
            elapsed += Time.deltaTime;
            currentPower = Random.Range(6500f, 16000f);
            currentPressure = Random.Range(450f, 1200f);
            UpdateUI();
            yield return null;
        }

        LoseGame();
    }

    /// <summary>
    /// Stops the emergency audio and lighting but keeps the ambient hum. The credits fade the hum
    /// out later.
    /// </summary>
    private void WinGame()
    {
        canPause = false;
        currentPhase = GamePhase.Win;
        StopPhase3Audio();

        if (sirenSource != null) sirenSource.Stop();

        RestoreMainLighting();

        if (ambientSource != null && !ambientSource.isPlaying)
            ambientSource.Play();

        StartCoroutine(WinEpilogueSequence());
    }

    /// <summary>
    /// Shows three status-screen messages in turn, the last one held one second longer, then runs
    /// the credits.
    /// </summary>
    private IEnumerator WinEpilogueSequence()
    {
        yield return ShowEpilogueScreen(
            "СЕРВОПРИВОДЫ СУЗ: ПРОВЕРКА ПРОЙДЕНА.\nДАВЛЕНИЕ В НОРМЕ.\nМОЩНОСТЬ В НОРМЕ.\nРЕАКТОР РАБОТАЕТ В ШТАТНОМ РЕЖИМЕ.",
            Color.green, epilogueScreenHold);

        yield return ShowEpilogueScreen(
            "ПРИЧИНА СИГНАЛА \nКОРОТКОЕ ЗАМЫКАНИЕ В ЦЕПИ ОПОВЕЩЕНИЯ.",
            Color.green, epilogueScreenHold);

        yield return ShowEpilogueScreen(
            BuildEpilogueFooter(),
            Color.green, epilogueScreenHold + 1f);

        yield return ShowCreditsSequence();
    }

    /// <summary>
    /// Fades the hum out and the credits music in, blacks out the scene, frees the cursor for the
    /// end buttons, and then plays the text screens, the dedication and the buttons one after
    /// another. The music fade-out and the main-menu load follow the buttons directly.
    /// </summary>
    private IEnumerator ShowCreditsSequence()
    {
        Debug.Log($"[CREDITS] Старт титров | creditsBlackScreen={creditsBlackScreen != null} | dedicationGroup={dedicationGroup != null} | dedicationNamesText={dedicationNamesText != null} | dedicationPhotoImage={dedicationPhotoImage != null} | creditsMusicSource={creditsMusicSource != null} | dedicationChimeSource={dedicationChimeSource != null}");

        if (ambientSource != null && ambientSource.isPlaying)
        {
            StartCoroutine(FadeAudioSource(ambientSource, ambientSource.volume, 0f, creditsFadeInDuration));
        }

        if (creditsMusicSource != null)
        {
            creditsMusicSource.volume = 0f;
            if (!creditsMusicSource.isPlaying)
                creditsMusicSource.Play();
            StartCoroutine(FadeAudioSource(creditsMusicSource, 0f, creditsMusicTargetVolume, creditsMusicFadeIn));
        }

        if (creditsBlackScreen != null)
        {
            creditsBlackScreen.gameObject.SetActive(true);
            Color c = creditsBlackScreen.color;
            c.a = 0f;
            creditsBlackScreen.color = c;
            yield return FadeGraphic(creditsBlackScreen, 0f, 1f, creditsFadeInDuration);
        }

        // Unlocked here, after the black screen covers the scene. Update no longer relocks it
        // because the phase is Win.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        yield return ShowCreditsText(creditsScreen1, 0f, creditsScreen1Hold);
        yield return ShowCreditsText(creditsScreen2, creditsScreen2PauseBefore, creditsScreen2Hold);
        yield return ShowCreditsText(creditsQuote, creditsQuotePauseBefore, creditsQuoteHold);
        yield return ShowCreditsText(creditsCounterbalance, 0f, creditsCounterbalanceHold);
        yield return ShowCreditsText(creditsMoral, creditsMoralPauseBefore, creditsMoralHold);

        yield return ShowDedicationScreen();
        // The sequence does not wait for a click. The buttons stay usable only until the music
        // fade-out ends, or less if there is no music source, and then the main menu loads.
        yield return ShowCreditsButton();

        if (creditsMusicSource != null)
        {
            yield return StartCoroutine(FadeAudioSource(creditsMusicSource, creditsMusicSource.volume, 0f, creditsMusicFadeOut));
        }

        Debug.Log("[CREDITS] Титры завершены, гружу сцену MainMenu (если её нет в Build Settings — будет ошибка)");
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Sets the text before the fade so the group never shows the previous screen. Without a text
    /// group it still waits holdSeconds to keep the pacing.
    /// </summary>
    private IEnumerator ShowCreditsText(string text, float pauseBefore, float holdSeconds)
    {
        if (pauseBefore > 0f)
            yield return new WaitForSeconds(pauseBefore);

        if (creditsText != null) creditsText.text = text;

        if (creditsTextGroup != null)
        {
            creditsTextGroup.gameObject.SetActive(true);
            yield return FadeCanvasGroup(creditsTextGroup, 0f, 1f, creditsFadeInDuration);
            yield return new WaitForSeconds(holdSeconds);
            yield return FadeCanvasGroup(creditsTextGroup, 1f, 0f, creditsFadeOutDuration);
            creditsTextGroup.gameObject.SetActive(false);
        }
        else
        {
            yield return new WaitForSeconds(holdSeconds);
        }
    }

    /// <summary>
    /// Shows the header and the names list in one text. The fades take one second longer than the
    /// other credits screens.
    /// </summary>
    private IEnumerator ShowDedicationScreen()
    {
        if (dedicationPauseBefore > 0f)
            yield return new WaitForSeconds(dedicationPauseBefore);

        if (dedicationNamesText != null)
            dedicationNamesText.text = dedicationHeader + "\n\n" + dedicationNamesList;

        if (dedicationChimeSource != null)
            dedicationChimeSource.Play();

        if (dedicationGroup == null)
            Debug.LogWarning("[CREDITS] dedicationGroup НЕ назначен — посвящение не покажется (титры будут пустыми).");

        if (dedicationGroup != null)
        {
            dedicationGroup.gameObject.SetActive(true);
            yield return FadeCanvasGroup(dedicationGroup, 0f, 1f, creditsFadeInDuration + 1f);
            yield return new WaitForSeconds(dedicationHold);
            yield return FadeCanvasGroup(dedicationGroup, 1f, 0f, creditsFadeOutDuration + 1f);
            dedicationGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The group is shown but not clickable until its two-second fade finishes, so a click cannot
    /// land on an invisible button.
    /// </summary>
    private IEnumerator ShowCreditsButton()
    {
        if (creditsButtonGroup != null)
        {
            creditsButtonGroup.gameObject.SetActive(true);
            creditsButtonGroup.alpha = 0f;
            creditsButtonGroup.interactable = false;
            creditsButtonGroup.blocksRaycasts = false;
            yield return FadeCanvasGroup(creditsButtonGroup, 0f, 1f, 2f);
            creditsButtonGroup.interactable = true;
            creditsButtonGroup.blocksRaycasts = true;
        }
    }

    /// <summary>
    /// Кнопка "Попробовать снова" в конце титров — скрывает титры и рестартует игру.
    /// </summary>
    public void RestartFromCredits()
    {
        HideCreditsUI();
        // RestartGame(true) stops every coroutine, including the running credits sequence, so its
        // main-menu load never happens.
        RestartGame(true);
    }

    /// <summary>
    /// Кнопка "В главное меню" в конце титров.
    /// </summary>
    public void GoToMainMenuFromCredits(string mainMenuSceneName = "MainMenu")
    {
        SceneManager.LoadScene(mainMenuSceneName);
    }

    /// <summary>
    /// Returns every credits element to hidden and transparent and silences the credits music. Both
    /// Start and RestartGame call it.
    /// </summary>
    private void HideCreditsUI()
    {
        if (creditsBlackScreen != null) creditsBlackScreen.gameObject.SetActive(false);
        if (creditsTextGroup != null)
        {
            creditsTextGroup.alpha = 0f;
            creditsTextGroup.gameObject.SetActive(false);
        }
        if (dedicationGroup != null)
        {
            dedicationGroup.alpha = 0f;
            dedicationGroup.gameObject.SetActive(false);
        }
        if (creditsButtonGroup != null)
        {
            creditsButtonGroup.alpha = 0f;
            creditsButtonGroup.interactable = false;
            creditsButtonGroup.blocksRaycasts = false;
            creditsButtonGroup.gameObject.SetActive(false);
        }

        if (creditsMusicSource != null) creditsMusicSource.Stop();
    }

    /// <summary>
    /// Uses unscaled time, so the fade keeps running even if the time scale is zero. t / duration
    /// can pass 1 on the last frame, and the final assignment leaves alpha exactly at the target.
    /// </summary>
    private IEnumerator FadeCanvasGroup(CanvasGroup group, float from, float to, float duration)
    {
        if (group == null) yield break;
        group.alpha = from;
        float t = 0f;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            group.alpha = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        group.alpha = to;
    }

    private IEnumerator FadeGraphic(Graphic graphic, float fromAlpha, float toAlpha, float duration)
    {
        if (graphic == null) yield break;
        float t = 0f;
        Color c = graphic.color;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            c.a = Mathf.Lerp(fromAlpha, toAlpha, t / duration);
            graphic.color = c;
            yield return null;
        }
        c.a = toAlpha;
        graphic.color = c;
    }

    /// <summary>
    /// Also runs on unscaled time. Sets the start volume first, so a caller can fade from a value
    /// the source did not have.
    /// </summary>
    private IEnumerator FadeAudioSource(AudioSource source, float from, float to, float duration)
    {
        if (source == null) yield break;
        float t = 0f;
        source.volume = from;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            source.volume = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        source.volume = to;
    }

    /// <summary>
    /// Writes one epilogue message in green with glow and holds it for holdSeconds of scaled time.
    /// </summary>
    private IEnumerator ShowEpilogueScreen(string text, Color color, float holdSeconds)
    {
        if (statusText != null)
        {
            statusText.text = text;
            statusText.color = color;
            statusText.fontMaterial.SetColor("_GlowColor", color);
            statusText.fontMaterial.EnableKeyword("GLOW_ON");

            // Enables auto-size once, capped at the current font size with a floor of 6, so longer
            // epilogue messages shrink to fit. Later calls see it already on and keep the same
            // limits.
            if (!statusText.enableAutoSizing)
            {
                statusText.fontSizeMax = statusText.fontSize;
                statusText.fontSizeMin = 6f;
                statusText.enableAutoSizing = true;
            }
        }
        yield return new WaitForSeconds(holdSeconds);
    }

    /// <summary>
    /// Reports the last two interventions. For example, a list of 27.7 and 31.2 gives both values
    /// to one decimal, while earlier entries are not shown.
    /// </summary>
    private string BuildEpilogueFooter()
    {
        if (interventionTimes.Count == 0)
            return "Попыток вмешательства в работу блока:\nне зафиксировано.";

        if (interventionTimes.Count == 1)
            return $"Предыдущие попытки: вмешательство\nзафиксировано на {interventionTimes[0]:F1} сек.";

        float penultimate = interventionTimes[interventionTimes.Count - 2];
        float last = interventionTimes[interventionTimes.Count - 1];
        return $"Предыдущие попытки: вмешательство\nзафиксировано на {penultimate:F1} сек / {last:F1} сек.";
    }

    /// <summary>
    /// Sets the phase to Lose before the sequence starts, so Update begins polling for restart
    /// input once waitingForRestartInput is set.
    /// </summary>
    private void LoseGame()
    {
        canPause = false;
        currentPhase = GamePhase.Lose;
        explosionTriggered = true;
        StartCoroutine(ExplosionSequence());
    }

    /// <summary>
    /// Explosion timeline with the defaults: blast and full shake, 1.2 s later a black screen, 1.5
    /// s later a 3.5 s fade-in of the lose panel, then 1 s plus loseTextDelay, then a 2 s fade-in
    /// of the buttons, and only then restart input.
    /// </summary>
    private IEnumerator ExplosionSequence()
    {
        if (rumbleSource != null) rumbleSource.Stop();
        if (sirenSource != null) sirenSource.Stop();

        if (statusText != null)
        {
            statusText.text = "СВЯЗЬ ПОТЕРЯНА.";
            statusText.color = Color.red;
            statusText.fontMaterial.SetColor("_GlowColor", Color.red);
        }

        if (loseScreenText != null)
        {
            loseScreenText.text = isAZ5Death ? loseTextAZ5 : loseTextTumblers;
        }

        if (explosionSound != null)
            explosionSound.Play();

        if (explosionEffect != null)
            explosionEffect.SetActive(true);

        if (cameraShake != null)
            cameraShake.SetIntensity(1f, true);

        yield return new WaitForSeconds(timeToReachPlayer);

        if (blackScreenFade != null)
        {
            blackScreenFade.gameObject.SetActive(true);
            blackScreenFade.color = Color.black;
        }

        if (cameraShake != null)
            cameraShake.SetIntensity(0f, true);

        if (explosionEffect != null)
            explosionEffect.SetActive(false);

        if (explosionSound != null)
            explosionSound.Stop();

        yield return new WaitForSeconds(1.5f);

        if (loseScreenGroup != null)
        {
            loseScreenGroup.gameObject.SetActive(true);
            loseScreenGroup.alpha = 0f;
        }

        if (loseButtonGroup != null)
        {
            loseButtonGroup.alpha = 0f;
            loseButtonGroup.interactable = false;
            loseButtonGroup.blocksRaycasts = false;
        }

        // SmoothStep eases both ends of the panel fade. The black screen is removed only after the
        // panel is fully opaque, so the scene is never seen behind it.
        float panelTimer = 0f;
        float panelFadeDuration = 3.5f;

        while (panelTimer < panelFadeDuration)
        {
            panelTimer += Time.unscaledDeltaTime;
            float t = panelTimer / panelFadeDuration;
            loseScreenGroup.alpha = Mathf.SmoothStep(0f, 1f, t);
            yield return null;
        }
        loseScreenGroup.alpha = 1f;

        if (blackScreenFade != null)
        {
            blackScreenFade.gameObject.SetActive(false);
        }

        // Both waits use real time, so the pause before the restart hint lasts 1 + loseTextDelay
        // seconds even when the game is paused.
        yield return new WaitForSecondsRealtime(1f); 

        yield return new WaitForSecondsRealtime(loseTextDelay);

        if (loseButtonGroup != null)
        {
            loseButtonGroup.gameObject.SetActive(true);
            loseButtonGroup.alpha = 0f;

            float buttonTimer = 0f;
            while (buttonTimer < loseTextFadeDuration)
            {
                buttonTimer += Time.unscaledDeltaTime;
                loseButtonGroup.alpha = Mathf.Lerp(0f, 1f, buttonTimer / loseTextFadeDuration);
                yield return null;
            }
            loseButtonGroup.alpha = 1f;
        }

        // From here any key starts FadeOutAndRestart through Update.
        waitingForRestartInput = true;
    }

    /// <summary>
    /// True from the start of the emergency until the lose phase begins.
    /// </summary>
    public bool AreScreensForcedOn()
    {
        return currentPhase == GamePhase.Phase3_Emergency ||
               currentPhase == GamePhase.Phase4_Meltdown ||
               currentPhase == GamePhase.Phase4_Silence;
    }

    private void ShowIdleStatus()
    {
        if (statusText != null)
        {
            statusText.text = "СИСТЕМА ОЖИДАЕТ ЗАПУСКА\nВключите тумблеры:\n1. Питание СУЗ\n2. Нагнетание контура\n3. Снятие блокировки";
            statusText.color = Color.green;
            statusText.fontMaterial.SetColor("_GlowColor", Color.green);
        }
    }

    /// <summary>
    /// Puts the whole session back to its first-phase state using the values cached in Start. With
    /// stopCoroutines false, the running coroutines, including the caller, and the black screen are
    /// left alone, so a caller can fade out from behind it.
    /// </summary>
    public void RestartGame(bool stopCoroutines = true)
    {
        canPause = true;

        if (stopCoroutines)
        {
            // This also ends any credits, relief or explosion sequence still running.
            StopAllCoroutines();
        }

        tumblerResetCoroutine = null; 

        currentPhase = GamePhase.Phase1_Tumblers;
        currentTumblerProgress = 1;
        currentStabTimer = 0f;

        currentPower = initialPower;
        currentPressure = initialPressure;
        emergencyTimer = initialEmergencyTimer;
        meltdownTimer = initialMeltdownTimer;
        silenceTimer = initialSilenceTimer;

        if (syncFadeCoroutine != null && stopCoroutines)
            StopCoroutine(syncFadeCoroutine);

        if (syncSource != null)
        {
            syncSource.Stop();
            syncSource.pitch = 1f;
        }

        if (shutdownSource != null)
        {
            shutdownSource.Stop();
        }

        if (sirenSource != null)
        {
            sirenSource.Stop();
        }

        if (explosionEffect != null)
            explosionEffect.SetActive(false);

        // Титры приглушают гул до нуля — возвращаем громкость сцены
        if (ambientSource != null) ambientSource.volume = initialAmbientVolume;
        if (ambientSource != null && !ambientSource.isPlaying)
            ambientSource.Play();

        ResetPhase3State();

        if (tumblers != null)
        {
            foreach (var t in tumblers)
            {
                if (t != null) t.ResetInstant();
            }
        }

        ResetAz5GlassCover();

        if (levelStarter != null)
            levelStarter.SnapToStartingPoint();

        RestoreMainLighting();

        // Only a full stop hides the black screen. FadeOutAndRestart keeps it and fades it out
        // itself.
        if (stopCoroutines)
        {
            if (blackScreenFade != null)
            {
                blackScreenFade.gameObject.SetActive(false);
            }
        }

        if (loseScreenGroup != null)
        {
            loseScreenGroup.alpha = 0f;
            loseScreenGroup.gameObject.SetActive(false);
        }

        if (loseButtonGroup != null)
        {
            loseButtonGroup.alpha = 0f;
            loseButtonGroup.interactable = false;
            loseButtonGroup.blocksRaycasts = false;
        }

        HideCreditsUI();

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        waitingForRestartInput = false;

        UpdateUI();
        ShowIdleStatus();
    }

    /// <summary>
    /// Reads the start volume once and lerps to zero over duration on scaled time, then stops the
    /// source.
    /// </summary>
    private IEnumerator FadeOutSyncSource(AudioSource source, float duration)
    {
        float startVolume = source.volume;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            if (source == null) yield break;
            source.volume = Mathf.Lerp(startVolume, 0f, elapsed / duration);
            yield return null;
        }

        source.Stop();
    }

    /// <summary>
    /// Used when a tumbler press breaks the balance phase. The tone plays backwards while fading,
    /// and pitch is set back to 1 after stopping so the next hold plays normally.
    /// </summary>
    private IEnumerator FadeOutAndReverseSyncSource(AudioSource source, float duration)
    {
        float startVolume = source.volume;
        float elapsed = 0f;

        // A negative pitch makes AudioSource play the clip backwards.
        source.pitch = -1f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            if (source == null) yield break;

            source.volume = Mathf.Lerp(startVolume, 0f, elapsed / duration);
            yield return null;
        }

        source.Stop();
        source.pitch = 1f;
    }

    /// <summary>
    /// Fades the lose panel and buttons out over 1.5 s in front of an opaque black screen, resets
    /// the session behind it, then fades the black away over another 1.5 s.
    /// </summary>
    private IEnumerator FadeOutAndRestart()
    {
        waitingForRestartInput = false;

        if (blackScreenFade != null)
        {
            blackScreenFade.gameObject.SetActive(true);
            blackScreenFade.color = Color.black;
        }

        float timer = 0f;
        float fadeTime = 1.5f;

        while (timer < fadeTime)
        {
            timer += Time.unscaledDeltaTime;
            float t = timer / fadeTime;

            if (loseScreenGroup != null)
                loseScreenGroup.alpha = 1f - t;

            if (loseButtonGroup != null)
                loseButtonGroup.alpha = 1f - t;

            yield return null;
        }

        if (loseScreenGroup != null)
            loseScreenGroup.alpha = 0f;

        if (loseButtonGroup != null)
            loseButtonGroup.alpha = 0f;

        // Passing false keeps this coroutine alive through the reset, so the fade-in below still
        // runs.
        RestartGame(false);

        if (blackScreenFade != null)
        {
            blackScreenFade.gameObject.SetActive(true);
            blackScreenFade.color = Color.black;
            timer = 0f;

            while (timer < fadeTime)
            {
                timer += Time.unscaledDeltaTime;
                blackScreenFade.color = new Color(0f, 0f, 0f, 1f - (timer / fadeTime));
                yield return null;
            }
            blackScreenFade.gameObject.SetActive(false);
        }
    }
}
