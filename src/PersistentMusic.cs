using UnityEngine;
using System.Collections;

/// <summary>
/// Single music object that survives scene loads; the first instance wins.
/// </summary>
public class PersistentMusic : MonoBehaviour
{
    // Глобальная ссылка на этот объект
    public static PersistentMusic instance;
    
    private AudioSource audioSource;

    void Awake()
    {
        // Проверяем, существует ли уже такая музыка в памяти
        if (instance == null)
        {
            instance = this;
            audioSource = GetComponent<AudioSource>();
            
            // Главный фокус: музыка не умирает при переходе на новую сцену
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Если сцена перезагрузилась или вернулась - удаляем дубликат, чтобы музыка не глитчила
            Destroy(gameObject);
        }
    }

    // Плавное затухание музыки
    public void FadeOutMusic(float duration)
    {
        if (audioSource != null)
        {
            StartCoroutine(FadeOutRoutine(duration));
        }
    }

    /// <summary>
    /// Once the fade ends, the object is destroyed and instance becomes null, so the next scene
    /// with a PersistentMusic object starts a new one.
    /// </summary>
    private IEnumerator FadeOutRoutine(float duration)
    {
        float startVolume = audioSource.volume;
        float timer = 0f;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(startVolume, 0f, timer / duration);
            yield return null;
        }

        audioSource.Stop();
        
        // После выключения удаляем глобальный аудио-объект
        Destroy(gameObject);
    }
}
