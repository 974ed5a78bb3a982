/*
 * Plays hover and click one-shots through one scene-surviving instance, scaling each by a master
 * volume. The mute toggle stores the current level and sets it to 0, then restores it on unmute.
 * After either change it pushes the value to whichever UIVolumeSlider is in the scene. Slider
 * moves come back through SetMasterVolume, and any move above 0 clears the mute state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAudioManager : MonoBehaviour
{
    public static UIAudioManager _;

    [Header("Master Volume")]
    [SerializeField, Range(0f, 1f)]
    private float masterVolume = 1f;

    [SerializeField]
    private AudioSource audioSource;

    [Header("UI Sounds")]
    [SerializeField]
    private UISoundEntry hoverSound;
    [SerializeField]
    private UISoundEntry clickSound;

    [Header("Mute")]
    [SerializeField]
    private Toggle muteToggle;
    private bool isMuted;
    /// <summary>
    /// Holds the level that unmuting restores.
    /// </summary>
    private float volumeBeforeMute = 1f;

    private void Awake()
    {
        if (_ == null)
        {
            _ = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        if (muteToggle != null)
        {
            // The toggle reads as "sound on". It is set before the listener is attached, so no
            // handler fires here.
            muteToggle.isOn = !isMuted;
            muteToggle.onValueChanged.AddListener(OnMuteToggleChanged);
        }
    }

    private void OnMuteToggleChanged(bool soundOn)
    {
        isMuted = !soundOn;
        if (!soundOn)
        {
            volumeBeforeMute = masterVolume;
            masterVolume = 0f;
        }
        else
        {
            masterVolume = volumeBeforeMute;
        }
        SyncSlider();
    }

    private void SyncSlider()
    {
        // Looked up at call time, so the slider in the currently loaded scene is found.
        UIVolumeSlider slider = FindFirstObjectByType<UIVolumeSlider>();
        if (slider != null)
        {
            slider.SyncToVolume(masterVolume);
        }
    }

    public void PlayHover()
    {
        PlaySound(hoverSound);
    }

    public void PlayClick()
    {
        PlaySound(clickSound);
    }

    private void PlaySound(UISoundEntry entry)
    {
        if (entry == null || entry.clip == null) return;
        // For example, an entry volume of 0.8 at a master volume of 0.5 plays at 0.4.
        float finalVolume = Mathf.Clamp01(entry.volume * masterVolume);
        audioSource.PlayOneShot(entry.clip, finalVolume);
    }

    // --- Volume ---
    public void SetMasterVolume(float volume)
    {
        masterVolume = Mathf.Clamp01(volume);
        // Moving the slider above zero counts as unmuting; the toggle shows it without firing its
        // handler, so the next press mutes the level just chosen.
        if (volume > 0f && isMuted)
        {
            isMuted = false;
            if (muteToggle != null) muteToggle.SetValueWithoutNotify(true);
        }
    }

    public float GetMasterVolume()
    {
        return masterVolume;
    }

    public bool IsMuted => isMuted;

    // --- Data Structures ---
    [System.Serializable]
    public class UISoundEntry
    {
        public AudioClip clip;
        [Range(0f, 1f)] public float volume = 1f;
    }
}
