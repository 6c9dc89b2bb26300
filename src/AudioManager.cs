/*
 * Plays background music and sound effects through three child AudioSources made by Init: a
 * looping music source, a one-shot effects source and a restartable alert source. Init must run
 * first, because every other method reads those sources. Music stops at once or fades out through
 * a coroutine kept in _fadeRoutine, which PlayBGM cancels before starting.
 */
using System.Collections;
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
    [Header("Background Music")]
    [SerializeField] AudioClip defaultBGM;
    [SerializeField][Range(0f, 1f)] private float defaultBGMVolume = 0.5f;

    private AudioSource _bgmSource;
    private AudioClip _currentBGMClip;
    private Coroutine _fadeRoutine;
    [SerializeField] private float bgmFadeOutSeconds = 1f;

    // ── SFX ───────────────────────────────────────────────
    [Header("SFX")]
    [SerializeField] AudioClip npcMessageSFX;
    [SerializeField] AudioClip alertSFX;
    [SerializeField] AudioClip successSFX;
    [SerializeField] AudioClip failSFX;
    [SerializeField][Range(0f, 1f)] private float defaultSFXVolume = 0.5f;

    private AudioSource _sfxSource;
    private AudioSource _alertSource;

    private float _bgmVolume = 0.5f;
    private float _sfxVolume = 0.5f;

    /// <summary>
    /// Guards Init so repeated calls do not create a second set of sources.
    /// </summary>
    private bool _isInitialized;

    public void Init()
    {
        if (_isInitialized) return;
        _isInitialized = true;

        _bgmSource = CreateAudioSource("BGM Source", loop: true);
        _sfxSource = CreateAudioSource("SFX Source", loop: false);
        _alertSource = CreateAudioSource("Alert Source", loop: false);

        SetBGMVolume(defaultBGMVolume);
        SetSFXVolume(defaultSFXVolume);

        if (defaultBGM != null)
            PlayBGM(defaultBGM);
    }

    /// <summary>
    /// Each source is parented to this object so it shares the manager's lifetime, and playOnAwake
    /// is off so nothing sounds until a Play call.
    /// </summary>
    private AudioSource CreateAudioSource(string name, bool loop)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(transform);

        AudioSource src = go.AddComponent<AudioSource>();
        src.loop = loop;
        src.playOnAwake = false;
        return src;
    }

    // ── BGM ───────────────────────────────────────────────
    public void PlayBGM(AudioClip clip)
    {
        if (clip == null) return;
        // 페이드 아웃 중이면 멈추고 볼륨 복구
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
            _bgmSource.volume = _bgmVolume;
        }
        // Requesting the clip that is already playing leaves it running from its current position
        // rather than restarting it.
        if (_currentBGMClip == clip && _bgmSource.isPlaying) return;

        _bgmSource.clip = clip;
        _bgmSource.Play();
        _currentBGMClip = clip;
    }

    public void StopBGM(bool immediate = false)
    {
        if (!_bgmSource.isPlaying) return;

        // Stopping a running fade first means a second non-immediate call starts a new fade from
        // the already lowered volume.
        if (_fadeRoutine != null) StopCoroutine(_fadeRoutine);

        if (immediate)
        {
            _bgmSource.Stop();
            _currentBGMClip = null;
        }
        else
        {
            _fadeRoutine = StartCoroutine(FadeOutAndStop());
        }
    }

    /// <summary>
    /// Lowers volume linearly on unscaled time, so it runs even at timeScale zero; a 1 second fade
    /// from 0.5 reaches 0.375 after 0.25 seconds.
    /// </summary>
    private IEnumerator FadeOutAndStop()
    {
        float startVolume = _bgmSource.volume;
        float t = 0f;

        while (t < bgmFadeOutSeconds)
        {
            t += Time.unscaledDeltaTime;
            _bgmSource.volume = Mathf.Lerp(startVolume, 0f, t / bgmFadeOutSeconds);
            yield return null;
        }

        _bgmSource.Stop();
        _currentBGMClip = null;
        // Restores the set volume after stopping so the next PlayBGM is not silent.
        _bgmSource.volume = _bgmVolume;
        _fadeRoutine = null;
    }

    public void PauseBGM(bool isPaused)
    {
        if (isPaused)
            _bgmSource.Pause();
        else
            _bgmSource.UnPause();
    }

    /// <summary>볼륨 설정 (0.0 ~ 1.0)</summary>
    public void SetBGMVolume(float volume)
    {
        _bgmVolume = Mathf.Clamp01(volume);
        _bgmSource.volume = _bgmVolume;
    }

    public void SetSFXVolume(float volume)
    {
        _sfxVolume = Mathf.Clamp01(volume);
        _sfxSource.volume = _sfxVolume;
        _alertSource.volume = _sfxVolume;
    }

    public float GetBGMVolume() => _bgmVolume;
    public float GetSFXVolume() => _sfxVolume;

    // ── SFX ───────────────────────────────────────────────
    public void PlaySFX(AudioClip clip)
    {
        if (clip == null) return;
        // PlayOneShot lets overlapping effects sound together without replacing each other.
        _sfxSource.PlayOneShot(clip);
    }


    public void PlayNPCMessageSFX() => PlaySFX(npcMessageSFX);

    public void PlaySuccessSFX() => PlaySFX(successSFX);

    public void PlayFailSFX() => PlaySFX(failSFX);

    public void PlayAlertBeep()
    {
        if (alertSFX == null) return;

        // Stopping first restarts the beep from its start on each call, and its own source lets
        // StopAlertBeep cut it without silencing other effects.
        _alertSource.Stop();
        _alertSource.clip = alertSFX;
        _alertSource.Play();
    }

    public void StopAlertBeep()
    {
        _alertSource.Stop();
    }
}
