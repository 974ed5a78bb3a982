/*
 * Checks the main menu scene: panel switching, the website and exit buttons, the Play button, UI
 * sounds scaled by master volume, mute, the stored menu-music toggle, the music slider's decibel
 * mapping and the score reset. Tests act through click, hover, slide and toggle commands, then
 * read the scene, PlayerPrefs, the audio managers or the printed log.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    private static AudioSource Intro => (AudioSource)Field(AudioDynamicLevel._, "introLoop");

    private static AudioMixer Mixer => (AudioMixer)Field(AudioDynamicLevel._, "musicMixer");

    /// <summary>
    /// Only one panel is shown at a time. Exit makes Session.Run return false and sets
    /// quitRequested; Play loads Level with the cutoff mid-sweep.
    /// </summary>
    [Fact]
    public void MainMenuOpensPanelsLinksQuitsAndPlays()
    {
        Assert.NotNull(GameObject.Find("MainPanel"));
        Assert.Null(GameObject.Find("SettingsPanel"));
        Assert.Null(GameObject.Find("CreditsPanel"));

        Do("click Settings");
        Assert.NotNull(GameObject.Find("SettingsPanel"));
        Assert.Null(GameObject.Find("MainPanel"));
        Do("click SettingsBack", "click Credits");
        Assert.NotNull(GameObject.Find("CreditsPanel"));
        Do("click CreditsBack");
        Assert.NotNull(GameObject.Find("MainPanel"));
        Assert.Null(GameObject.Find("CreditsPanel"));

        Assert.Contains("Application.OpenURL https://onebutton.example/", Printed("click Website"));
        Assert.False(Session.Run("click Exit"));
        Assert.True(Host.quitRequested);

        Do("click Play", "wait 1.5");
        Assert.Equal("Level", Host.activeScene);
        Assert.True(Mixer.GetFloat("MusicLowPassCutoff", out float cutoff));
        Assert.InRange(cutoff, 1001f, 21999f);
    }

    /// <summary>
    /// At master 1, hover plays at 0.8 and click at 1.0. At master 0.5 they become 0.8 × 0.5 = 0.40
    /// and 1.0 × 0.5 = 0.50, and moving the slider itself plays the hover sound at the new level.
    /// </summary>
    [Fact]
    public void ButtonSoundsPlayAtEntryVolumeTimesMaster()
    {
        Assert.Contains("Hover starts (volume 0.80", Printed("hover Play"));
        Assert.Contains("Click starts (volume 1.00", Printed("click Settings"));

        Assert.Contains("Hover starts (volume 0.40", Printed("slide MasterVolume 0.5"));
        Assert.Equal(0.5f, UIAudioManager._.GetMasterVolume());
        Assert.Contains("Click starts (volume 0.50", Printed("click ResetScore"));
    }

    /// <summary>
    /// Toggling MuteToggle off mutes, dropping master and slider to 0; toggling it on restores both
    /// to the 0.3 set before.
    /// </summary>
    [Fact]
    public void MuteZeroesMasterAndUnmuteRestoresItWithTheSlider()
    {
        Do("click Settings", "slide MasterVolume 0.3", "toggle MuteToggle off");
        Assert.True(UIAudioManager._.IsMuted);
        Assert.Equal(0f, UIAudioManager._.GetMasterVolume());
        Assert.Equal(0f, Find<Slider>("MasterVolume").value);
        Assert.Contains("Hover starts (volume 0.00", Printed("hover SettingsBack"));

        Do("toggle MuteToggle on");
        Assert.False(UIAudioManager._.IsMuted);
        Assert.Equal(0.3f, UIAudioManager._.GetMasterVolume());
        Assert.Equal(0.3f, Find<Slider>("MasterVolume").value);
    }

    [Fact]
    public void SliderAboveZeroUnmutes()
    {
        Do("click Settings", "toggle MuteToggle off", "slide MasterVolume 0.6");
        Assert.False(UIAudioManager._.IsMuted);
        Assert.Equal(0.6f, UIAudioManager._.GetMasterVolume());
    }

    /// <summary>
    /// The toggle starts from the stored MainMenuMusic value, and each change sets the intro's
    /// volume to 1 or 0 and stores 1 or 0.
    /// </summary>
    [Fact]
    public void MenuMusicToggleStartsFromStoredStateAndStoresChanges()
    {
        PlayerPrefs.SetInt("MainMenuMusic", 0);
        Do("click Settings");
        Assert.False(Find<Toggle>("MenuMusicToggle").isOn);
        Assert.Equal(0f, Intro.volume);

        Do("toggle MenuMusicToggle on");
        Assert.Equal(1f, Intro.volume);
        Assert.Equal(1, PlayerPrefs.GetInt("MainMenuMusic"));
        Do("toggle MenuMusicToggle off");
        Assert.Equal(0f, Intro.volume);
        Assert.Equal(0, PlayerPrefs.GetInt("MainMenuMusic"));
    }

    /// <summary>
    /// Slider 0.5 gives about -6.02 dB, which is 20 × log10(0.5), and reads back as 0.5. Slider 0
    /// gives -80 dB rather than the minus infinity of log10(0).
    /// </summary>
    [Fact]
    public void MusicSliderSetsMixerVolumeInDecibels()
    {
        Do("click Settings", "slide MusicVolume 0.5");
        Assert.True(Mixer.GetFloat("MusicVolume", out float dB));
        Near(-6.02f, dB);
        Near(0.5f, AudioDynamicLevel._.GetMusicVolume(), 0.001f);

        Do("slide MusicVolume 0");
        Mixer.GetFloat("MusicVolume", out dB);
        Near(-80f, dB);
    }

    [Fact]
    public void ResetScoreZeroesTheStoredHighScore()
    {
        PlayerPrefs.SetInt("Score", 321);
        Do("click Settings", "click ResetScore");
        // The default of -1 tells a stored 0 apart from a missing key, so the reset must write 0,
        // not delete the score.
        Assert.Equal(0, PlayerPrefs.GetInt("Score", -1));
    }
}
