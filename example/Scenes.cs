/*
 * Builds every scene of the game in code and pairs each scene name with its builder through
 * Host.Scene. Each builder creates objects, adds components and fills their serialized private
 * fields by name through Add, which hands each (field, value) pair to Host.SetField, so those
 * strings must match the components' field names exactly. MainMenu and Level first call
 * MakeSounds, which synthesizes the clips once into static fields that later builds reuse. Small
 * helpers parent new objects under a given one, give colliders a box size in world units, and give
 * every button the UI click sounds.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// The engine's part: the game's scenes, built in code as the editor would lay them out. Art is
/// blank placeholders; the sounds are made here.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Layer index of the ground. Solid objects get the index itself, while groundLayer fields get
    /// it as a mask: 1 &lt;&lt; 6 = 64.
    /// </summary>
    public const int GroundLayer = 6;
    /// <summary>
    /// Width of one generated tile in world units. A tile's ground is centered at local x 20, so it
    /// spans x 0 to 40. Each tile's gate gets this width as its SpawnOffset.
    /// </summary>
    public const float TileLength = 40f;

    /// <summary>
    /// Clips shared by every scene build. They are null until MakeSounds first runs.
    /// </summary>
    private static AudioClip intro, transition, mainLoop, hover, click, explosion;

    /// <summary>
    /// This must run before a scene is loaded by name. Session.Start calls it after Host.Reset and
    /// before Host.Load.
    /// </summary>
    public static void Register()
    {
        Host.Scene("MainMenu", MainMenu);
        Host.Scene("Level", Level);
        Host.Scene("GravityMovement", GravityMovementScene);
        Host.Scene("JumpDashMovement", JumpDashMovementScene);
    }

    public static void MainMenu()
    {
        // This must come before any Source call. Source copies the clip reference held at that
        // moment, so a source built before the clips exist would keep a null clip.
        MakeSounds();
        MakeCamera("Main Camera");

        GameObject panels = new GameObject("Canvas");
        // The three panels sit under one Canvas. MainMenuManager.Start later leaves only mainPanel
        // active.
        GameObject main = Child("MainPanel", panels), settings = Child("SettingsPanel", panels), credits = Child("CreditsPanel", panels);

        Slider musicVolume = Child("MusicVolume", settings).AddComponent<Slider>();
        GameObject music = new GameObject("LevelMusicManager");
        // The intro source loops and plays on awake, so it starts by itself. The transition plays
        // once. The main loop loops but waits to be started. The music manager also gets a fresh
        // mixer and the settings panel's volume slider.
        AudioDynamicLevel level = Add<AudioDynamicLevel>(music, ("introLoop", Source("IntroLoop", music, intro, true, true)),
            ("transition", Source("Transition", music, transition, false, false)), ("mainLoop", Source("MainLoop", music, mainLoop, true, false)),
            ("musicMixer", new AudioMixer()), ("musicVolumeSlider", musicVolume));

        Toggle mute = Child("MuteToggle", settings).AddComponent<Toggle>();
        GameObject uiAudio = new GameObject("UIAudio");
        // The UI source has no clip of its own. The hover and click entries carry their clips and
        // volumes, 0.8 and 1.
        Add<UIAudioManager>(uiAudio, ("audioSource", Source("UIAudioSource", uiAudio, null, false, false)), ("muteToggle", mute),
            ("hoverSound", new UIAudioManager.UISoundEntry { clip = hover, volume = 0.8f }),
            ("clickSound", new UIAudioManager.UISoundEntry { clip = click, volume = 1f }));

        // playSceneName must name a scene registered in Register. Here it names the Level builder.
        Add<MainMenuManager>(new GameObject("MainMenuManager"), ("debugMode", true), ("mainPanel", main), ("settingsPanel", settings),
            ("creditsPanel", credits), ("playSceneName", "Level"), ("websiteURL", "https://onebutton.example/"));
        // One button per MainMenuButtons value, named by upper-casing the value's first letter:
        // play gives "Play" and exit gives "Exit". Each button carries its enum value as
        // buttonType.
        foreach (MainMenuManager.MainMenuButtons b in Enum.GetValues(typeof(MainMenuManager.MainMenuButtons)))
            MenuButton<MainMenuButtonManager>(Capitalized(b), main, b);
        // The action is passed as object. Each value must therefore be of the enum type held by
        // that manager's buttonType field.
        MenuButton<SocialButtonManager>("Website", main, MainMenuManager.SocialButtons.website);
        MenuButton<SettingsMenuButtonManager>("SettingsBack", settings, MainMenuManager.SettingsButtons.back);
        MenuButton<CreditsMenuButtonManager>("CreditsBack", credits, MainMenuManager.CreditsButtons.back);

        // The toggle's value changes go straight to the music manager's updateMainMenuMusicState.
        // They do not pass through a button manager.
        Child("MenuMusicToggle", settings).AddComponent<UIMenuMusicBtnLoad>().gameObject.AddComponent<Toggle>()
            .onValueChanged.AddListener(level.updateMainMenuMusicState);
        Slider master = Child("MasterVolume", settings).AddComponent<Slider>();
        Add<UIVolumeSlider>(master.gameObject, ("volumeSlider", master));
        UIMainMenuResetScore reset = Child("ResetScore", settings).AddComponent<UIMainMenuResetScore>();
        // The reset button calls resetScore directly and gets the UI sounds like every other
        // button.
        Button(reset.gameObject, reset.resetScore);
    }

    public static void Level()
    {
        MakeSounds();
        Camera cam = MakeCamera("Main Camera");
        // Everything else is placed at z = 0, so a camera at z -10 sits in front of the whole
        // scene.
        cam.transform.position = new Vector3(0f, 2f, -10f);
        GameObject post = Child("PostVolume", cam.gameObject);
        // The post-processing volume hangs under the camera and holds four effects. VFXManager
        // gets this same Volume below.
        post.AddComponent<Volume>().profile.components.AddRange(new VolumeComponent[]
            { new ChromaticAberration(), new Bloom(), new LensDistortion(), new ColorAdjustments() });

        GameObject player = new GameObject("Player");
        // StartGround's top edge is at -3.5 + 1/2 = -3. The player's center at -2.5 is therefore
        // half a unit above it, which is where a one-unit box would rest.
        player.transform.position = new Vector3(-10f, -2.5f, 0f);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<BoxCollider2D>();
        player.AddComponent<TrailRenderer>();
        PlayerMovement movement = Add<PlayerMovement>(player, ("playerSprite", player.AddComponent<SpriteRenderer>()),
            ("deathExplosionSFX", Source("Explosion", player, explosion, false, false)),
            ("deathParticles", Child("DeathParticles", player).AddComponent<ParticleSystem>()));
        // groundLayer is a bit mask, so the layer index is shifted: 1 << 6 = 64.
        movement.groundLayer = 1 << GroundLayer;

        Add<CamFollowScript>(cam.gameObject).followTarget = player;
        // A trigger column 1 wide and 20 tall at x -6, four units ahead of the player's start at x
        // -10. Its script gets the camera object.
        GameObject camStart = Solid("CamStartTrigger", null, -6f, 0f, 1f, 20f, true);
        Add<CamStartFollowScript>(camStart, ("Camera", cam.gameObject));

        // Three prefabs, one per mode, with difficulty 1 to 3. Only the Gravity tile raises its
        // enemy to y 2.5 and makes it strict. The generator is also given the player.
        Add<LevelGen>(new GameObject("LevelGenManager"), ("tilePrefabs", new List<LevelGenTile>
        {
            new LevelGenTile { prefab = Tile(EplayerMovementState.JumpDash, -2.5f, -2.5f, false), difficulty = 1 },
            new LevelGenTile { prefab = Tile(EplayerMovementState.Gravity, -2.5f, 2.5f, true), difficulty = 2 },
            new LevelGenTile { prefab = Tile(EplayerMovementState.ZipZap, -2.5f, 0f, false), difficulty = 3 }
        })).player = player;

        GameObject hud = new GameObject("HUD"), dead = Child("DeadScreen", hud);
        GameObject manager = new GameObject("GameManager");
        Add<ScoreScript>(manager, ("scoreText", Text("ScoreText", hud)), ("highScoreText", Text("HighScoreText", hud)));
        // DeadScreenManager shares the GameManager object with ScoreScript. Its texts live under
        // DeadScreen, apart from the HUD's ScoreText and HighScoreText.
        DeadScreenManager deadScreen = Add<DeadScreenManager>(manager, ("debugMode", true), ("deadScreenContainer", dead),
            ("scoreText", Text("DeadScoreText", dead)), ("highScoreText", Text("DeadHighScoreText", dead)));
        MenuButton<DeadScreenButtonManager>("Restart", dead, DeadScreenManager.DeadScreenButtons.restart);
        MenuButton<DeadScreenButtonManager>("MainMenu", dead, DeadScreenManager.DeadScreenButtons.mainMenu);

        // Parent object for the particle systems of the three rigs.
        GameObject particles = new GameObject("VFXManager_Particles");
        VFXManager vfx = new GameObject("VFXManager").AddComponent<VFXManager>();
        vfx.player = movement;
        vfx.targetCamera = cam;
        vfx.postVolume = post.GetComponent<Volume>();
        vfx.showMusicDebug = true;
        vfx.jumpDashRig = Rig("JumpDash", particles, false);
        vfx.gravityRig = Rig("Gravity", particles, false);
        vfx.zipZapRig = Rig("ZipZap", particles, true);
        // Every shape sprite is the one blank sprite. Only the three player sprites are distinct
        // objects.
        vfx.squareSprite = vfx.radialSprite = vfx.ringSprite = vfx.vignetteSprite = vfx.lineGridSprite = vfx.softSquareSprite = vfx.softHexSprite
            = new Sprite { name = "Blank" };
        vfx.playerJumpDashSprite = new Sprite { name = "PlayerJumpDash" };
        vfx.playerGravitySprite = new Sprite { name = "PlayerGravity" };
        vfx.playerZipZapSprite = new Sprite { name = "PlayerZipZap" };
        // The overlays are children of the camera, so they move with it.
        vfx.screenFlash = Child("ScreenFlash", cam.gameObject).AddComponent<SpriteRenderer>();
        vfx.screenVignette = Child("ScreenVignette", cam.gameObject).AddComponent<SpriteRenderer>();
        vfx.stateRail = Child("StateRail", cam.gameObject).AddComponent<SpriteRenderer>();

        // Centered at x 5 and 50 wide, the starting ground spans x -20 to 30 with its top at y -3.
        Solid("StartGround", null, 5f, -3.5f, 50f, 1f, false).layer = GroundLayer;
        // The first gate stands at x 10 and switches into JumpDash. Its SpawnOffset is 20, half of
        // TileLength.
        Gate(null, 10f, 0f, EplayerMovementState.JumpDash, 20f);
    }

    public static void GravityMovementScene()
    {
        MakeCamera("Main Camera");
        // A 400-wide ground spans x -200 to 200. These test scenes have no level generator, HUD or
        // VFX.
        Solid("Ground", null, 0f, -3.5f, 400f, 1f, false).layer = GroundLayer;
        Standalone().AddComponent<GravityMovement>();
    }

    public static void JumpDashMovementScene()
    {
        MakeCamera("Main Camera");
        Solid("Ground", null, 0f, -3.5f, 400f, 1f, false).layer = GroundLayer;
        // Of the two movement test scenes, only this one sets a groundLayer mask.
        Standalone().AddComponent<JumpDashMovement>().groundLayer = 1 << GroundLayer;
    }

    /// <summary>
    /// The same player body as in Level, without PlayerMovement and its sound, particles and
    /// fields.
    /// </summary>
    private static GameObject Standalone()
    {
        GameObject player = new GameObject("Player");
        player.transform.position = new Vector3(-10f, -2.5f, 0f);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<BoxCollider2D>();
        player.AddComponent<TrailRenderer>();
        player.AddComponent<SpriteRenderer>();
        return player;
    }

    // A tile of one mode, as a prefab spawned with its root at y = 8: the gate into its mode, ground,
    // an obstacle and an enemy.
    private static GameObject Tile(EplayerMovementState mode, float obstacleY, float enemyY, bool strictEnemy)
    {
        GameObject tile = new GameObject(mode + "Tile");
        // The root sits at y 8, and every child's y subtracts 8 so that it lands at the intended
        // world height. For example, the ground at local -11.5 ends up at world -3.5, the same
        // height as StartGround.
        tile.transform.position = new Vector3(0f, 8f, 0f);
        // Gate at local (0, -8), which is world y 0 at the tile's left edge. Its SpawnOffset is
        // the full tile width.
        Gate(tile, 0f, -8f, mode, TileLength);
        Solid("Ground", tile, TileLength / 2f, -11.5f, TileLength, 1f, false).layer = GroundLayer;
        // The obstacle sits at local x 25 and the enemy at x 12. Their world y values are the
        // obstacleY and enemyY arguments.
        Solid("Obstacle", tile, 25f, obstacleY - 8f, 1f, 1f, true).AddComponent<ObstacleScript>();
        Solid("Enemy", tile, 12f, enemyY - 8f, 1f, 1f, true).AddComponent<EnemyBounce>().isStrict = strictEnemy;
        return Host.Asset(tile);
    }

    private static void Gate(GameObject parent, float x, float y, EplayerMovementState mode, float spawnOffset)
    {
        // Each gate is a trigger 1 wide and 20 tall, centered on the given point.
        SwitchGate gate = Solid(mode + "Gate", parent, x, y, 1f, 20f, true).AddComponent<SwitchGate>();
        gate.switchIntoState = mode;
        gate.SpawnOffset = spawnOffset;
    }

    private static GameObject Solid(string name, GameObject parent, float x, float y, float width, float height, bool trigger)
    {
        // Without a parent, the object is a root. Its localPosition is then its world position.
        GameObject go = parent == null ? new GameObject(name) : Child(name, parent);
        go.transform.localPosition = new Vector3(x, y, 0f);
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        // An empty SpriteRenderer stands in for the object's art.
        go.AddComponent<SpriteRenderer>();
        return go;
    }

    /// <summary>
    /// Four particle systems per mode, named after the mode and placed under the shared parent.
    /// Only ZipZap sets rotateToVelocity.
    /// </summary>
    private static VFXManager.StateParticleRig Rig(string mode, GameObject parent, bool rotateToVelocity) => new VFXManager.StateParticleRig
    {
        continuous = Child(mode + "Continuous", parent).AddComponent<ParticleSystem>(),
        action = Child(mode + "Action", parent).AddComponent<ParticleSystem>(),
        impact = Child(mode + "Impact", parent).AddComponent<ParticleSystem>(),
        beat = Child(mode + "Beat", parent).AddComponent<ParticleSystem>(),
        rotateToVelocity = rotateToVelocity
    };

    private static Camera MakeCamera(string name)
    {
        // The MainCamera tag is what lets Camera.main, which Session.Status reads, find this
        // camera.
        GameObject go = new GameObject(name) { tag = "MainCamera" };
        Camera cam = go.AddComponent<Camera>();
        cam.backgroundColor = new Color(0.1f, 0.1f, 0.1f);
        return cam;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        // With worldPositionStays false, the child keeps its local transform under the parent.
        // Solid then sets localPosition relative to that parent.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static TextMeshProUGUI Text(string name, GameObject parent) => Child(name, parent).AddComponent<TextMeshProUGUI>();

    private static AudioSource Source(string name, GameObject parent, AudioClip clip, bool loop, bool playOnAwake)
    {
        AudioSource source = Child(name, parent).AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = loop;
        source.playOnAwake = playOnAwake;
        return source;
    }

    // A button whose click goes to its manager script of the given action, with the UI sounds.
    private static void MenuButton<T>(string name, GameObject parent, object action) where T : MonoBehaviour
    {
        T manager = Add<T>(Child(name, parent), ("buttonType", action));
        // This binds the public method named ButtonClicked on the manager. Delegate.CreateDelegate
        // throws ArgumentException if T has no parameterless void method of that name.
        Button(manager.gameObject, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), manager, "ButtonClicked"));
    }

    private static void Button(GameObject go, UnityAction action)
    {
        go.AddComponent<UIButtonSounds>();
        go.AddComponent<Button>().onClick.AddListener(action);
    }

    private static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        T component = go.AddComponent<T>();
        // Each field is set after AddComponent has returned, in the order given.
        foreach ((string field, object value) in fields) Host.SetField(component, field, value);
        return component;
    }

    /// <summary>
    /// Upper-cases only the first character, so "credits" gives "Credits". An empty string would
    /// throw.
    /// </summary>
    private static string Capitalized(object value) => char.ToUpper(value.ToString()[0]) + value.ToString().Substring(1);

    // Music with a steady beat at 120 a minute, short tones for the UI, a noise burst for the explosion.
    private static void MakeSounds()
    {
        // intro is assigned first, so a non-null intro means the clips were already made, and this
        // call returns at once.
        if (intro != null) return;
        // At one kick every 0.5 s, the 4 s intro holds 8 beats, the 2 s transition holds 4 and the
        // 8 s main loop holds 16. Looping clips therefore restart on a beat.
        intro = Clip("Intro", 4f, t => Beat(t, 220f));
        transition = Clip("Transition", 2f, t => Beat(t, 330f));
        mainLoop = Clip("MainLoop", 8f, t => Beat(t, 440f));
        // UI tones are 0.08 s sines at 880 Hz and 1320 Hz, with amplitude 0.3.
        hover = Clip("Hover", 0.08f, t => 0.3f * Mathf.Sin(2f * Mathf.PI * 880f * t));
        click = Clip("Click", 0.08f, t => 0.3f * Mathf.Sin(2f * Mathf.PI * 1320f * t));
        // The fixed seed gives the same explosion samples on every run. The samples are drawn in
        // order because Clip calls the wave from i = 0 upward.
        System.Random noise = new System.Random(1);
        // The noise decays by e^(-6t). At the clip's end, t = 0.6, the factor is e^-3.6 ≈ 0.027.
        explosion = Clip("Explosion", 0.6f, t => (float)(noise.NextDouble() * 2.0 - 1.0) * Mathf.Exp(-6f * t));
    }

    private static float Beat(float t, float tone)
    {
        // Time since the last kick restarts every 0.5 s, which is 120 kicks a minute. At t = 1.3,
        // sinceKick = 0.3.
        float sinceKick = t % 0.5f;
        // A 55 Hz kick fading by e^(-12·sinceKick), down to e^-3 ≈ 0.05 a quarter second in, plus
        // a steady tone at 0.15. The sum stays within ±0.95.
        return 0.8f * Mathf.Sin(2f * Mathf.PI * 55f * sinceKick) * Mathf.Exp(-12f * sinceKick) + 0.15f * Mathf.Sin(2f * Mathf.PI * tone * t);
    }

    private static AudioClip Clip(string name, float seconds, Func<float, float> wave)
    {
        const int rate = 22050;
        // One mono channel at 22050 samples a second. The length is truncated to whole samples: 4
        // s gives 88200.
        float[] data = new float[(int)(seconds * rate)];
        // Sample i is taken at time i / 22050 seconds.
        for (int i = 0; i < data.Length; i++) data[i] = wave((float)i / rate);
        AudioClip clip = AudioClip.Create(name, data.Length, 1, rate, false);
        clip.SetData(data, 0);
        return clip;
    }
}
