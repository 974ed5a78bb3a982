/*
 * Plays the game from text lines. Start resets Host, registers the scenes, loads one and steps one
 * frame. Run reads one command, acts on the world as input would, then usually steps a frame
 * before Program prints Status. Object commands find an active object by name and call its pointer
 * handlers or set its slider or toggle. Status reads the world back, including private fields
 * through reflection. Bad input only prints an error; the session ends on quit or when
 * Host.quitRequested is set.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Plays the game from typed commands, one a line, and describes the world after each.
/// </summary>
public static class Session
{
    public static void Start(string scene = "MainMenu")
    {
        // Register must come after Reset and before Load, which looks the scene up by the name
        // given here.
        Host.Reset();
        Scenes.Register();
        Host.Load(scene);
        Host.Frame();
    }

    /// <summary>Runs one command; false once the session is over.</summary>
    public static bool Run(string line)
    {
        // Words are split on spaces, so an object whose name contains a space cannot be addressed.
        // Words after the third are ignored.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line does nothing and steps no frame.
        if (words.Length == 0) return true;
        string arg = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            case "quit":
                return false;
            case "press":
                Host.Press();
                break;
            case "wait":
                // Invariant parsing means "0.5" works under any locale. Host.Run covers the whole
                // wait, so no extra frame follows.
                if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) return Error("wait takes seconds");
                Host.Run(seconds);
                return !Host.quitRequested;
            case "load":
                // Load returns without stepping a frame. A missing name is passed on as "".
                Host.Load(arg ?? "");
                return true;
            case "click":
            case "hover":
            case "slide":
            case "toggle":
                // GameObject.Find returns only active objects, so objects in a hidden panel cannot
                // be targeted.
                GameObject target = arg == null ? null : GameObject.Find(arg);
                if (target == null) return Error("no active object named " + arg);
                if (!Use(target, words[0], words.Length > 2 ? words[2] : null)) return true;
                break;
            default:
                return Error("unknown command " + words[0]);
        }
        // Press and object commands each step exactly one frame after acting.
        Host.Frame();
        return !Host.quitRequested;
    }

    private static bool Use(GameObject target, string verb, string value)
    {
        if (verb == "click")
        {
            // Every IPointerClickHandler on the object is called first, then the Button's onClick.
            // An object with both gets both.
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(new PointerEventData());
            target.GetComponent<Button>()?.onClick.Invoke();
        }
        else if (verb == "hover")
            foreach (IPointerEnterHandler handler in target.GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(new PointerEventData());
        else if (verb == "slide" && target.GetComponent<Slider>() != null
            && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            target.GetComponent<Slider>().value = v;
        else if (verb == "toggle" && target.GetComponent<Toggle>() != null && (value == "on" || value == "off"))
            target.GetComponent<Toggle>().isOn = value == "on";
        else return Error(verb + " doesn't fit " + target.name + " " + value);
        return true;
    }

    private static bool Error(string message)
    {
        // Error always returns true, so a bad command never ends the session.
        Console.WriteLine("error: " + message);
        return true;
    }

    public static string Status()
    {
        // A panel is listed only while it is active, because Find skips inactive objects.
        string status = "scene " + Host.activeScene + " | shown "
            + string.Join(",", new[] { "MainPanel", "SettingsPanel", "CreditsPanel", "DeadScreen" }.Where(p => GameObject.Find(p) != null));
        GameObject player = GameObject.Find("Player");
        if (player != null)
        {
            Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
            PlayerMovement movement = player.GetComponent<PlayerMovement>();
            status += F(" | player x {0:0.00} y {1:0.00} v {2}", rb.position.x, rb.position.y, rb.linearVelocity);
            if (movement != null)
                status += " mode " + movement.currentState + " grounded " + movement.isGrounded() + " dead " + Field(movement, "playerDead");
        }
        foreach (string text in new[] { "ScoreText", "HighScoreText", "DeadScoreText", "DeadHighScoreText" })
            if (GameObject.Find(text) != null)
                status += (text.StartsWith("Dead") ? " | dead screen " : " | ") + GameObject.Find(text).GetComponent<TextMeshProUGUI>().text;
        LevelGen levelGen = UnityEngine.Object.FindObjectOfType<LevelGen>();
        // lastInstances is read by reflection and must hold a collection, or the cast throws.
        if (levelGen != null) status += " | difficulty " + levelGen.getDifficulty() + " tiles " + ((ICollection)Field(levelGen, "lastInstances")).Count;
        // Camera.main finds only a camera tagged MainCamera.
        if (Camera.main != null)
            status += F(" | camera x {0:0.00} y {1:0.00} size {2:0.00} bg {3}", Camera.main.transform.position.x, Camera.main.transform.position.y,
                Camera.main.orthographicSize, Camera.main.backgroundColor);
        status += F(" | timeScale {0:0.00}", Time.timeScale);
        if (AudioDynamicLevel._ != null)
        {
            foreach (string source in new[] { "introLoop", "transition", "mainLoop" })
            {
                AudioSource s = (AudioSource)Field(AudioDynamicLevel._, source);
                status += F(" | {0} {1} pitch {2:0.00} vol {3:0.00}", source, s.isPlaying ? "playing" : "stopped", s.pitch, s.volume);
            }
            AudioMixer mixer = (AudioMixer)Field(AudioDynamicLevel._, "musicMixer");
            // A parameter that was never set makes GetFloat return false and leaves 0. The line
            // then prints 0 until the music code sets a value.
            mixer.GetFloat("MusicLowPassCutoff", out float cutoff);
            mixer.GetFloat("MusicVolume", out float volume);
            status += F(" | cutoff {0:0} musicVolume {1:0.00} dB", cutoff, volume);
        }
        if (UIAudioManager._ != null) status += F(" | master {0:0.00} muted {1}", UIAudioManager._.GetMasterVolume(), UIAudioManager._.IsMuted);
        VFXManager vfx = VFXManager.Instance;
        if (vfx != null)
            status += F(" | bands {0:0.00} {1:0.00} {2:0.00} {3:0.00} beat {4}", vfx.bandSubBass, vfx.bandBass, vfx.bandMid, vfx.bandHigh, vfx.kickBeatThisFrame);
        if (Host.drawn.Count > 0) status += " | gui " + string.Join(", ", Host.drawn);
        return status;
    }

    // A serialized or private value, as the inspector shows it.
    public static object Field(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// Invariant culture keeps '.' as the decimal point in every number of the status line.
    /// </summary>
    private static string F(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
}
