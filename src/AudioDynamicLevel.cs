/*
 * Runs the level music as one scene-surviving instance that drives three sources in sequence: a
 * looping intro, a one-shot transition and a main loop. The reveal raises the intro's pitch and
 * opens a mixer low-pass filter, then schedules the transition and the main loop on the audio
 * clock so each starts where the previous one ends. Player death winds the transition and main
 * loop down to pitch 0, then loops the intro again at half pitch behind the filter. Restart and
 * main-menu calls ramp the intro back up from there, and restart schedules the switch again. A UI
 * slider sets the mixer's music level in decibels.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using System.Collections;

public class AudioDynamicLevel : MonoBehaviour
{
    [SerializeField] private AudioSource introLoop;
    [SerializeField] private AudioSource transition;
    [SerializeField] private AudioSource mainLoop;

    [SerializeField] private AudioMixer musicMixer;

    [Header("Music Volume")]
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField, Range(0f, 1f)] private float defaultVolume = 0.5f;

    [SerializeField] private float revealDuration = 3f;
    [SerializeField] private float startPitch = 1f;
    [SerializeField] private float targetPitch = 1f;
    [SerializeField] private float startCutoff = 1000f;
    [SerializeField] private float targetCutoff = 22000f;
    [SerializeField] private float deathFadeOut = 2f;

    private Coroutine _revealCoroutine;
    private Coroutine _playerDeathCoroutine;
    private Coroutine _toMainMenuCoroutine;
    private Coroutine _toRestartCoroutine;

    /// <summary>
    /// The first instance to wake; a later copy destroys its own object, so callers always reach
    /// the kept one.
    /// </summary>
    public static AudioDynamicLevel _;

    void Awake()
    {
        if (_ == null)
        {
            _ = this;
        }
        else
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        // Pushes the default level to the mixer even when no slider is assigned.
        SetMusicVolume(defaultVolume);

        if (musicVolumeSlider != null)
        {
            musicVolumeSlider.minValue    = 0f;
            musicVolumeSlider.maxValue    = 1f;
            musicVolumeSlider.wholeNumbers = false;
            // Sets the starting value without firing the listener, which is only attached on the
            // next line.
            musicVolumeSlider.SetValueWithoutNotify(defaultVolume);
            musicVolumeSlider.onValueChanged.AddListener(SetMusicVolume);
        }
        else
        {
            Debug.LogWarning("musicVolumeSlider is not assigned in AudioDynamicLevel");
        }
    }

    private bool lastMenuMusicState;

    public void PlayRevealTransition()
    {
        introLoop.volume = 1f;
        // Stopping the running reveal keeps two coroutines from writing pitch and cutoff in the
        // same frame.
        if (_revealCoroutine != null)
        {
            StopCoroutine(_revealCoroutine);
        }
        _revealCoroutine = StartCoroutine(RevealCoroutine());
    }

    private IEnumerator RevealCoroutine()
    {
        float elapsed = 0f;

        while (elapsed < revealDuration)
        {
            // Unscaled time keeps the sweep moving even when Time.timeScale is zero.
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / revealDuration;
            // Smoothstep easing: t = 0.25 gives 0.0625 × 2.5 = 0.156, and t = 0.5 gives 0.5.
            float smoothT = t * t * (3f - 2f * t);

            introLoop.pitch = Mathf.Lerp(startPitch, targetPitch, smoothT);
            // The string must match a parameter exposed on the mixer, or the call has no effect.
            musicMixer.SetFloat("MusicLowPassCutoff", Mathf.Lerp(startCutoff, targetCutoff, smoothT));

            yield return null;
        }

        // The last frame can overshoot t past 1, and smoothstep then dips below 1, so the end
        // values are written exactly here.
        introLoop.pitch = targetPitch;
        musicMixer.SetFloat("MusicLowPassCutoff", targetCutoff);
        _revealCoroutine = null;
        // This coroutine's handle is not stored, so later StopCoroutine calls on the reveal handle
        // do not cancel it.
        StartCoroutine(SwitchClip());
    }

    private IEnumerator SwitchClip()
    {
        // With looping off, the intro finishes its current pass. Remaining seconds come from
        // samples: a 441000-sample clip at 44100 Hz read up to sample 220500 leaves 5 s.
        introLoop.loop = false;
        double remainingTime = (double)(introLoop.clip.samples - introLoop.timeSamples) / introLoop.clip.frequency;
        double timeAt = AudioSettings.dspTime + remainingTime;
        // The transition's length in seconds matches its playback time only at pitch 1.
        double timeAtMain = timeAt + transition.clip.length;

        transition.PlayScheduled(timeAt);
        mainLoop.PlayScheduled(timeAtMain);
        // All scheduling happens before this single yield.
        yield return null;
    }

    private IEnumerator PlayerDeath()
    {
        float elapsed = 0f;

        while (elapsed < revealDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / revealDuration;
            float smoothT = t * t * (3f - 2f * t);

            mainLoop.pitch = Mathf.Lerp(startPitch, 0f, smoothT);
            transition.pitch = Mathf.Lerp(startPitch, 0f, smoothT);
            musicMixer.SetFloat("MusicLowPassCutoff", Mathf.Lerp(targetCutoff, startCutoff, smoothT));

            yield return null;
        }

        mainLoop.pitch = 0f;
        transition.pitch = 0f;
        // Stopped sources get pitch 1 back so a later scheduled play runs at normal speed.
        mainLoop.Stop();
        transition.Stop();
        mainLoop.pitch = 1f;
        transition.pitch = 1f;

        // The intro may have stopped after its last non-looping pass, so it is played again and
        // set to loop at half pitch.
        introLoop.Play();
        introLoop.loop = true;
        introLoop.pitch = 0.5f;
        musicMixer.SetFloat("MusicLowPassCutoff", startCutoff);
        _playerDeathCoroutine = null;
    }

    public void PlayerDied()
    {
        if (_playerDeathCoroutine != null)
        {
            StopCoroutine(_playerDeathCoroutine);
        }
        _playerDeathCoroutine = StartCoroutine(PlayerDeath());
    }

    private IEnumerator ReturnToMainMenu()
    {
        float elapsed = 0f;

        while (elapsed < revealDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / revealDuration;
            float smoothT = t * t * (3f - 2f * t);

            // Starts from the half pitch that the death sequence leaves and leaves the cutoff
            // where it is.
            introLoop.pitch = Mathf.Lerp(0.5f, 0.75f, smoothT);

            yield return null;
        }

        introLoop.pitch = 0.75f;
        _toMainMenuCoroutine = null;
    }

    private IEnumerator RestartAudioUp()
    {
        float elapsed = 0f;

        while (elapsed < revealDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / revealDuration;
            float smoothT = t * t * (3f - 2f * t);

            introLoop.pitch = Mathf.Lerp(0.5f, 1f, smoothT);
            musicMixer.SetFloat("MusicLowPassCutoff", Mathf.Lerp(startCutoff, targetCutoff, smoothT));

            yield return null;
        }

        introLoop.pitch = 1f;
        musicMixer.SetFloat("MusicLowPassCutoff", targetCutoff);
        _toRestartCoroutine = null;
        // Reset before scheduling because SwitchClip times the main loop from the transition's
        // length at normal pitch.
        mainLoop.pitch = 1f;
        transition.pitch = 1f;
        StartCoroutine(SwitchClip());
    }

    public void ToMainMenu()
    {
        // The saved 1 or 0 is used directly as the volume, and the value is 1 when nothing has
        // been saved.
        introLoop.volume = PlayerPrefs.GetInt("MainMenuMusic", 1);
        
        if (_toMainMenuCoroutine != null)
        {
            StopCoroutine(_toMainMenuCoroutine);
        }
        _toMainMenuCoroutine = StartCoroutine(ReturnToMainMenu());
    }

    public void updateMainMenuMusicState(bool isEnabled)
    {
        introLoop.volume = isEnabled ? 1f : 0f;
        lastMenuMusicState = isEnabled;

        PlayerPrefs.SetInt("MainMenuMusic", isEnabled ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void Restart()
    {
        if (_toRestartCoroutine != null)
        {
            StopCoroutine(_toRestartCoroutine);
        }
        _toRestartCoroutine = StartCoroutine(RestartAudioUp());
    }

    // --- Music volume slider ---

    public void SetMusicVolume(float sliderValue)
    {
        // Linear slider value to decibels: 1 gives 0 dB, 0.5 about −6 dB, and 0 is clamped to
        // 0.0001, giving −80 dB.
        float dB = Mathf.Log10(Mathf.Clamp(sliderValue, 0.0001f, 1f)) * 20f;
        musicMixer.SetFloat("MusicVolume", dB);
    }

    public float GetMusicVolume()
    {
        if (musicMixer.GetFloat("MusicVolume", out float dB))
            return Mathf.Pow(10f, dB / 20f);
        return defaultVolume;
    }

    private void OnDestroy()
    {
        // Detaches from the slider so it stops calling into this destroyed component.
        if (musicVolumeSlider != null)
            musicVolumeSlider.onValueChanged.RemoveListener(SetMusicVolume);
    }
}
