/*
 * Binds a UI slider to the UI master volume in both directions. User moves set the manager's
 * volume and play a hover sound as a preview. The manager pushes values back through SyncToVolume
 * without notifying, so they don't call back into it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVolumeSlider : MonoBehaviour
{
    [SerializeField]
    private Slider volumeSlider;

    private void Start()
    {
        if (volumeSlider == null)
        {
            Debug.LogError("volumeSlider is not assigned in UIVolumeSlider");
            return;
        }

        // Requires a UIAudioManager instance to exist by this Start.
        volumeSlider.SetValueWithoutNotify(UIAudioManager._.GetMasterVolume());
        volumeSlider.onValueChanged.AddListener(OnSliderChanged);
    }

    private void OnDestroy()
    {
        if (volumeSlider != null)
            volumeSlider.onValueChanged.RemoveListener(OnSliderChanged);
    }

    private void OnSliderChanged(float value)
    {
        if (UIAudioManager._ != null)
        {
            UIAudioManager._.SetMasterVolume(value);
            // Play a hover sound when adjusting so the user can hear the change
            UIAudioManager._.PlayHover();
        }
    }

    public void SyncToVolume(float volume)
    {
        // Updating without notify keeps a mute or unmute from being read as a slider move.
        if (volumeSlider != null)
            volumeSlider.SetValueWithoutNotify(volume);
    }
}
