/*
 * Turns player movement and music into visual feedback: camera shake and zoom, background colour,
 * particle bursts, a scrolling procedural background, post-processing values and score pop
 * animations. Update reads inputs in a fixed order (hit-pause timer, background fade, music
 * analysis, colour blending, event detection, visuals, score), then decays the shared kick values
 * such as shakeTrauma and chromaKick. LateUpdate spends those values on the camera, screen
 * sprites, background nodes and post-processing. Other scripts reach the Notify methods through
 * the static Instance and feed the same kick fields. The score display and volume profile are
 * bound by member name through reflection and cached after the first attempt.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// An order of 10000 runs this component's Update and LateUpdate after scripts at the default order
/// 0. Values those scripts write earlier in the same phase are therefore already in place when this
/// component reads them or overrides them, such as the camera background colour.
/// </summary>
[DefaultExecutionOrder(10000)]
[DisallowMultipleComponent]
public class VFXManager : MonoBehaviour
{
    [Header("Scene refs")]
    public PlayerMovement player;
    public Camera targetCamera;
    public AudioSource musicSource;
    public AudioDynamicLevel audioDynamicLevel;

    [Header("Sprite assets (used for background nodes and as fallback for scene FX)")]
    public Sprite squareSprite;
    public Sprite radialSprite;
    public Sprite ringSprite;
    public Sprite vignetteSprite;
    public Sprite lineGridSprite;
    public Sprite softSquareSprite;
    public Sprite softHexSprite;

    /// <summary>
    /// These three sprites are placed through localPosition and localScale sized to the camera
    /// view, so they line up with the screen only when they are children of the camera. Their local
    /// z is kept as authored.
    /// </summary>
    public SpriteRenderer screenFlash;
    public SpriteRenderer screenVignette;
    public SpriteRenderer stateRail;

    [Tooltip("Material driving the background blur veil. Uses OneButton/BackgroundFrostBlur for a frosted-glass feel.")]
    public Material bgBlurMaterial;

    [Tooltip("Material applied to all background nodes. Defaults to Sprites/Default when null.")]
    public Material bgNodeMaterial;

    [Header("Player state visuals")]
    public Sprite playerJumpDashSprite;
    public Sprite playerGravitySprite;
    public Sprite playerZipZapSprite;

    [Tooltip("Per-state toggle. JumpDash stays at 0 by default so the arrow reads horizontally; Gravity/ZipZap follow velocity.")]
    public bool rotatePlayerJumpDash = false;
    public bool showMusicDebug;

    [Header("Palette - JumpDash")]
    public Color jumpDashBackground = new Color(0.08f, 0.17f, 0.31f);
    public Color jumpDashAccent = new Color(0.22f, 0.70f, 1.00f);

    [Header("Palette - Gravity")]
    public Color gravityBackground = new Color(0.16f, 0.09f, 0.26f);
    public Color gravityAccent = new Color(0.75f, 0.22f, 1.00f);

    [Header("Palette - ZipZap")]
    public Color zipZapBackground = new Color(0.26f, 0.15f, 0.08f);
    public Color zipZapAccent = new Color(1.00f, 0.55f, 0.05f);

    [Header("Palette - Shared")]
    public Color playerCore = new Color(0.74f, 0.42f, 1.00f);

    /// <summary>
    /// Death is detected in Update when the player's child SpriteRenderer is disabled. From then on
    /// the background blends toward this colour at deathColorSmoothing instead of colorSmoothing.
    /// </summary>
    [Tooltip("Background color the camera transitions to when the player dies. Manager owns the bg color (overriding ObstacleScript).")]
    public Color deathBackgroundColor = new Color(0.30f, 0.04f, 0.06f);

    [Range(0.5f, 12f), Tooltip("How quickly the bg blends to deathBackgroundColor when death is detected.")]
    public float deathColorSmoothing = 5f;

    [Header("Player rotation")]
    [Tooltip("If true, the player transform smoothly follows its velocity direction while in the configured states.")]
    public bool enablePlayerVelocityRotation = true;
    public bool rotatePlayerGravity = true;
    public bool rotatePlayerZipZap = true;
    [Range(2f, 40f), Tooltip("Rotation slerp speed. Higher = snappier follow. 16 reads as immediate but smooth.")]
    public float playerRotationSpeed = 16f;
    [Range(0f, 4f), Tooltip("If the player's velocity magnitude is below this threshold, rotation is left alone so a fresh state-entry pose can settle.")]
    public float playerRotationMinVelocity = 0.5f;

    [Header("State particle rigs")]
    public StateParticleRig jumpDashRig = new StateParticleRig();
    public StateParticleRig gravityRig = new StateParticleRig();
    public StateParticleRig zipZapRig = new StateParticleRig { rotateToVelocity = true };

    [Header("Background")]
    public bool buildBackground = true;
    [Tooltip("Fallback layer config used when the per-state arrays below are empty.")]
    public BackgroundLayer[] backgroundLayers =
    {
        new BackgroundLayer { name="Far", count=22, parallax=0.10f, depth=10f, sizeRange=new Vector2(0.6f,1.6f), alpha=0.30f, spinRange=new Vector2(-6f,6f),  swaySpeed=new Vector2(0.1f,0.4f), musicReactivity=0.6f, tint=Color.white, shapeMode=BgShapeMode.Squares },
        new BackgroundLayer { name="Mid",  count=18, parallax=0.22f, depth=8f,  sizeRange=new Vector2(0.5f,1.6f), alpha=0.32f, spinRange=new Vector2(-12f,12f),swaySpeed=new Vector2(0.2f,0.65f), musicReactivity=1f,   tint=Color.white, shapeMode=BgShapeMode.Radials },
        new BackgroundLayer { name="Near", count=10, parallax=0.42f, depth=6f,  sizeRange=new Vector2(0.7f,2.4f), alpha=0.32f, spinRange=new Vector2(-22f,22f),swaySpeed=new Vector2(0.3f,0.85f), musicReactivity=1.4f, tint=Color.white, shapeMode=BgShapeMode.Rings }
    };
    /// <summary>
    /// Every build reseeds System.Random with this value, so a given layer array always produces
    /// the same node layout. Switching back to a state recreates its previous arrangement.
    /// </summary>
    public int backgroundSeed = 93;
    [Range(0f, 2f), Tooltip("Multiplier on every background node's alpha. 0 hides the background, 1 is the baked default, 2 maxes contrast.")]
    public float backgroundVisibility = 1f;

    [Header("Background per state (overrides backgroundLayers when populated; rebuilds on state change)")]
    [Tooltip("Layer config used while the player is in JumpDash. Cube-fitting blocky shapes. Deep parallax bands.")]
    public BackgroundLayer[] jumpDashLayers =
    {
        new BackgroundLayer { name="JD-Far",  count=26, parallax=0.07f, depth=18f, sizeRange=new Vector2(0.4f,1.2f), alpha=0.28f, spinRange=new Vector2(-4f,4f),  swaySpeed=new Vector2(0.08f,0.35f), musicReactivity=0.5f, tint=Color.white, shapeMode=BgShapeMode.SoftSquares },
        new BackgroundLayer { name="JD-Mid",  count=20, parallax=0.20f, depth=9f,  sizeRange=new Vector2(0.7f,1.8f), alpha=0.34f, spinRange=new Vector2(-10f,10f),swaySpeed=new Vector2(0.18f,0.6f),  musicReactivity=1.0f, tint=Color.white, shapeMode=BgShapeMode.SoftSquares },
        new BackgroundLayer { name="JD-Near", count=12, parallax=0.55f, depth=3f,  sizeRange=new Vector2(1.0f,2.6f), alpha=0.38f, spinRange=new Vector2(-22f,22f),swaySpeed=new Vector2(0.32f,0.9f),  musicReactivity=1.5f, tint=Color.white, shapeMode=BgShapeMode.SoftSquares }
    };

    [Tooltip("Layer config used while the player is in Gravity. Circle-fitting soft round shapes. Tall vertical parallax.")]
    public BackgroundLayer[] gravityLayers =
    {
        new BackgroundLayer { name="GR-Far",  count=30, parallax=0.05f, depth=22f, sizeRange=new Vector2(0.3f,1.0f), alpha=0.26f, spinRange=new Vector2(-2f,2f),  swaySpeed=new Vector2(0.12f,0.45f), musicReactivity=0.6f, tint=Color.white, shapeMode=BgShapeMode.Radials },
        new BackgroundLayer { name="GR-Mid",  count=22, parallax=0.18f, depth=10f, sizeRange=new Vector2(0.7f,2.0f), alpha=0.34f, spinRange=new Vector2(-6f,6f),  swaySpeed=new Vector2(0.22f,0.7f),  musicReactivity=1.1f, tint=Color.white, shapeMode=BgShapeMode.Radials },
        new BackgroundLayer { name="GR-Near", count=14, parallax=0.60f, depth=2.5f, sizeRange=new Vector2(1.1f,3.0f), alpha=0.40f, spinRange=new Vector2(-12f,12f), swaySpeed=new Vector2(0.38f,1.05f), musicReactivity=1.8f, tint=Color.white, shapeMode=BgShapeMode.Radials }
    };

    [Tooltip("Layer config used while the player is in ZipZap. Hex-fitting angular shapes. Tightest near band for snappy motion.")]
    public BackgroundLayer[] zipZapLayers =
    {
        new BackgroundLayer { name="ZZ-Far",  count=24, parallax=0.09f, depth=16f, sizeRange=new Vector2(0.5f,1.3f), alpha=0.28f, spinRange=new Vector2(-8f,8f),   swaySpeed=new Vector2(0.12f,0.5f), musicReactivity=0.6f, tint=Color.white, shapeMode=BgShapeMode.SoftHex },
        new BackgroundLayer { name="ZZ-Mid",  count=20, parallax=0.26f, depth=7f,  sizeRange=new Vector2(0.6f,1.7f), alpha=0.34f, spinRange=new Vector2(-18f,18f), swaySpeed=new Vector2(0.24f,0.78f), musicReactivity=1.2f, tint=Color.white, shapeMode=BgShapeMode.SoftHex },
        new BackgroundLayer { name="ZZ-Near", count=12, parallax=0.62f, depth=2f,  sizeRange=new Vector2(0.9f,2.4f), alpha=0.38f, spinRange=new Vector2(-32f,32f), swaySpeed=new Vector2(0.42f,1.1f),  musicReactivity=1.6f, tint=Color.white, shapeMode=BgShapeMode.SoftHex }
    };

    [Header("Background transitions")]
    [Tooltip("If true, NotifyStateSwitch triggers a fade-out, layer swap, and fade-in.")]
    public bool enableBackgroundStateTransitions = true;
    [Range(0.5f, 8f)] public float backgroundFadeOutSpeed = 4.0f;
    [Range(0.5f, 8f)] public float backgroundFadeInSpeed = 2.5f;

    [Header("Background blur veil")]
    [Tooltip("Color and alpha of the frosted veil. Light cool tones read as frosted glass; pure black reads as a darkening layer.")]
    public Color backgroundBlurTint = new Color(0.62f, 0.70f, 0.86f, 0.22f);
    [Range(0f, 0.3f)] public float blurMusicReactivity = 0.04f;

    [Header("Vignette & rail")]
    public Color vignetteBaseTint = new Color(0f, 0f, 0f, 0.25f);
    [Range(0f, 1f)] public float backgroundLineGridStrength = 0.35f;
    public float backgroundLineGridSpeed = 0.6f;

    [Header("Color smoothing")]
    [Range(0.5f, 12f)] public float colorSmoothing = 3.5f;
    [Range(0f, 1f)] public float backgroundSaturationPump = 0.35f;

    [Header("Music reactivity - master")]
    public bool reactToMusic = true;
    public bool useAudioListenerFallback = true;
    /// <summary>
    /// SampleMusic clamps this to at least 0.1 s before scheduling the next RefreshMusicSource
    /// call.
    /// </summary>
    public float refreshMusicSourceInterval = 0.5f;

    [Header("Music reactivity - bands")]
    [Range(0.5f, 12f)] public float subBassGain = 4.0f;
    [Range(0.5f, 12f)] public float bassGain = 3.0f;
    [Range(0.5f, 12f)] public float midGain = 2.5f;
    [Range(0.5f, 12f)] public float highGain = 2.0f;
    /// <summary>
    /// Both are rates in units per second for Envelope's MoveTowards. At 22 a band climbs from 0 to
    /// 1 in about 0.045 s, and at a release of 6 it falls back in about 0.17 s.
    /// </summary>
    public float musicAttack = 22f;
    public float musicRelease = 6f;

    [Header("Music reactivity - beat (onset)")]
    [Range(0.5f, 6f), Tooltip("Higher = fewer false positives but misses softer beats.")]
    public float beatSensitivity = 1.6f;
    /// <summary>
    /// Minimum seconds between two kick beats. offbeatCooldown does the same for off-beats, and
    /// each has its own timestamp.
    /// </summary>
    public float beatCooldown = 0.16f;
    public float offbeatCooldown = 0.10f;

    [Header("Music reactivity - gains")]
    [Range(0f, 2f)] public float backgroundMusicGain = 1.1f;
    [Range(0f, 2f)] public float playerMusicGain = 0.55f;

    [Header("Camera shake & flash")]
    public float cameraShake = 0.32f;
    public float dashShake = 0.14f;
    public float landingShake = 0.10f;
    public float obstacleHitShake = 0.65f;
    public float baseOrthographicPunch = 0.22f;
    [Tooltip("How fast camera trauma decays per second. Lower = shakes last longer.")]
    [Range(0.5f, 4f)] public float traumaDecay = 1.4f;
    [Tooltip("How fast the orthographic punch eases back per second. Lower = punches felt longer.")]
    [Range(0.5f, 4f)] public float orthoPunchDecay = 1.6f;
    [Tooltip("How fast the screen flash fades per second. Lower = flashes linger.")]
    [Range(1f, 10f)] public float flashDecay = 3.2f;
    [Tooltip("Multiplier on the actual camera offset applied during shake. Higher = more dramatic.")]
    [Range(0.5f, 4f)] public float shakeMagnitude = 1.6f;

    [Header("Camera ownership")]
    public bool ownCameraBackground = true;

    [Header("Hit pause")]
    [Tooltip("Briefly freezes Time.timeScale on big impacts (obstacleHit / enemy bounce). Makes hits feel weighty.")]
    public bool enableHitPause = true;
    [Range(0.01f, 0.2f), Tooltip("How long the freeze lasts in real (unscaled) seconds.")]
    public float hitPauseDuration = 0.07f;
    [Range(0.01f, 0.5f), Tooltip("Time scale during the freeze. 0.05 is near-stop; 0.5 is a softer pause.")]
    public float hitPauseScale = 0.05f;

    [Header("Score juice")]
    [Tooltip("If true, the manager polls ScoreScript via reflection each frame and animates the score TMP on milestone crossings.")]
    public bool driveScoreView = true;
    [Tooltip("Score values that trigger a milestone pop. Order matters - the manager iterates in sequence. Empty disables milestones.")]
    public int[] scoreMilestones = { 100, 250, 500, 1000, 2500, 5000, 10000, 20000, 50000 };
    [Tooltip("Local scale multiplier the score text pops to at a milestone."), Range(1f, 3f)]
    public float scorePopScale = 1.7f;
    [Tooltip("Seconds the milestone pop animation runs."), Range(0.05f, 1.5f)]
    public float scorePopDuration = 0.55f;
    [Tooltip("Color the score flashes to on a milestone (lerps back to its current text color).")]
    public Color scoreMilestoneFlashColor = new Color(1f, 0.95f, 0.35f);
    [Tooltip("Optional camera shake amount added on each milestone. 0 = none."), Range(0f, 0.5f)]
    public float scoreMilestoneShake = 0.18f;

    [Header("Combo streak feedback")]
    [Tooltip("If true, consecutive milestones within comboWindowSeconds show an 'x2 / x3' streak label above the score.")]
    public bool enableComboStreak = true;
    [Tooltip("Time window between milestones that still counts as a streak. After this, streak resets to 1."), Range(2f, 30f)]
    public float comboWindowSeconds = 10f;
    [Tooltip("Color of the streak label, gradient through tier thresholds (x2,x3,x5,x8+).")]
    public Color comboColorTier1 = new Color(1f, 0.95f, 0.35f);
    public Color comboColorTier2 = new Color(1f, 0.55f, 0.20f);
    public Color comboColorTier3 = new Color(1f, 0.30f, 0.55f);
    public Color comboColorTier4 = new Color(0.55f, 0.40f, 1f);
    [Tooltip("Seconds the streak label stays fully visible before fading out."), Range(0.2f, 4f)]
    public float comboLabelLifetime = 1.6f;

    [Header("Post-processing (URP Volume - bind via 'OneButton/VFX/Setup All')")]
    [Tooltip("Reference to the URP Volume that lives under the camera with a profile containing Chromatic Aberration / Bloom / Lens Distortion overrides.")]
    public Component postVolume; // typed Component so VFXManager has no compile-time URP dependency
    [Tooltip("Baseline chromatic aberration intensity (always on). 0.10-0.15 is clearly visible at idle."), Range(0f, 1f)]
    public float chromaticBase = 0.12f;
    [Tooltip("How much chromaKick adds on top of baseline. Each impact spikes this, then it decays with the chroma trace."), Range(0f, 2f)]
    public float chromaticPunch = 1.0f;
    [Tooltip("Baseline bloom intensity. Beats and impacts add a brief kick on top."), Range(0f, 3f)]
    public float bloomBase = 0.6f;
    [Tooltip("How much a detected kick beat adds to bloom briefly."), Range(0f, 3f)]
    public float bloomBeatPunch = 0.8f;
    [Tooltip("Lens distortion intensity that rides camera shake trauma. 0 = disabled."), Range(0f, 1f)]
    public float lensDistortionPunch = 0.30f;
    public bool debugPostProcessing;

    [Header("Per-state color grading (drives URP ColorAdjustments)")]
    [Tooltip("If true, the manager tweens ColorAdjustments saturation/contrast/hueShift to each state's target.")]
    public bool enableColorGrading = true;
    [Tooltip("Saturation / contrast / hueShift triple per state. Values match URP ColorAdjustments ranges (-100..100, -100..100, -180..180).")]
    public Vector3 jumpDashGrade = new Vector3(0f, 5f, 0f);
    public Vector3 gravityGrade  = new Vector3(-8f, -2f, -6f);
    public Vector3 zipZapGrade   = new Vector3(12f, 8f, 6f);
    [Range(0.2f, 8f)] public float colorGradeSmoothing = 2.5f;

    /// <summary>
    /// Set in Awake, so the instance that woke last wins. OnDestroy clears it only if it still
    /// points at the instance being destroyed.
    /// </summary>
    public static VFXManager Instance { get; private set; }

    private Rigidbody2D playerRb;
    private SpriteRenderer playerSprite;
    private TrailRenderer playerTrail;
    private Transform bgRoot;
    private Sprite fallbackSquareSprite;
    private Sprite fallbackRadialSprite;
    private Sprite fallbackRingSprite;
    private Sprite fallbackVignetteSprite;
    private Sprite fallbackSoftSquareSprite;
    private Sprite fallbackSoftHexSprite;
    private Material fallbackSpriteMaterial;
    /// <summary>
    /// lastState, lastDash, lastGrounded, lastPlayerX and lastVelocityY are last-frame snapshots.
    /// DetectPlayerMoments compares against them to find edges such as dash start, landing and
    /// teleport.
    /// </summary>
    private EplayerMovementState lastState;
    private bool lastDash;
    private bool lastGrounded;
    private float lastPlayerX;
    private float lastVelocityY;
    /// <summary>
    /// Trauma is kept in 0..1 by AddShake. ApplyCameraFX squares it, so small kicks shake far less
    /// than large ones.
    /// </summary>
    private float shakeTrauma;
    private float orthoPunch;
    private float flashAlpha;
    private float vignetteKick;
    private float chromaKick;
    private float beat;
    private float hitPauseTimer;
    /// <summary>
    /// Orthographic size captured once in Awake. orthoPunch is added on top of this base, and the
    /// camera is eased back toward it every LateUpdate.
    /// </summary>
    private float baseOrtho;
    private Color currentBg;
    private Color currentAccent;
    private Vector3 cameraAdditiveOffset;
    private float cameraSeed;
    /// <summary>
    /// While true, the next UpdateBackgroundNodes enables the node renderers after positioning
    /// them. BuildBackground sets it again after each rebuild.
    /// </summary>
    private bool firstLateUpdate;
    private float nextSourceRefresh;
    private bool rebuildBackgroundNextFrame;
    /// <summary>
    /// Set by NotifyStateSwitch. While true the background fades out, and on reaching zero it
    /// rebuilds for the current state and starts fading back in.
    /// </summary>
    private bool bgRebuildOnFadeOut;
    /// <summary>
    /// Global multiplier on background node alpha during state transitions. It is 1 when idle and 0
    /// at the moment of the rebuild.
    /// </summary>
    private float bgTransitionAlpha = 1f;
    private readonly List<BgNode> bgNodes = new List<BgNode>(120);
    /// <summary>
    /// Unity's spectrum calls need a power-of-two buffer. 1024 bins leave room for the 384 bins
    /// SampleMusic reads, and prevSpectrum keeps last frame's bins for the flux calculation.
    /// </summary>
    private float[] musicSampleBuffer = new float[1024];
    private float[] musicSpectrum = new float[1024];
    private float[] prevSpectrum = new float[1024];
    /// <summary>
    /// Band levels are smoothed envelopes. Their inputs are clamped to 0..1 in SampleMusic, and
    /// every visual that reacts to music reads them.
    /// </summary>
    public float bandSubBass;
    public float bandBass;
    public float bandMid;
    public float bandHigh;
    public float onsetEnvelope;
    /// <summary>
    /// Recomputed every analysed frame from the rolling flux mean and deviation. The initial value
    /// matters only until the first frame with signal.
    /// </summary>
    public float onsetThreshold = 0.05f;
    /// <summary>
    /// Reset to false at the start of each SampleMusic. A beat is therefore visible for exactly one
    /// frame, to DispatchBeatParticles in Update and to UpdatePostProcessing in LateUpdate.
    /// </summary>
    public bool kickBeatThisFrame;
    public bool offBeatThisFrame;
    /// <summary>
    /// Starting at -10 s puts the first possible beat well past either cooldown.
    /// </summary>
    private float lastKickBeatTime = -10f;
    private float lastOffBeatTime = -10f;
    /// <summary>
    /// Exponentially smoothed mean and mean absolute deviation of spectral flux. Together they set
    /// the adaptive beat threshold.
    /// </summary>
    private float fluxRollingMean;
    private float fluxRollingDev;
    /// <summary>
    /// Each reference stays null when the volume profile lacks the matching override or parameter.
    /// Every writer checks for null before use.
    /// </summary>
    private FloatParamRef caIntensity;
    private FloatParamRef bloomIntensity;
    private FloatParamRef lensDistortionIntensity;
    private FloatParamRef colorAdjSaturation;
    private FloatParamRef colorAdjContrast;
    private FloatParamRef colorAdjHueShift;
    private Vector3 currentGrade;
    /// <summary>
    /// Latching pair: once either is true, EnsurePostBindings stops scanning. A failure is never
    /// retried for the same component.
    /// </summary>
    private bool postCachedSuccess;
    private bool postCachedFailed;
    /// <summary>
    /// Bloom boost from the most recent kick beat. It decays at 2.4 per second.
    /// </summary>
    private float bloomKickEnv;
    private Color scoreTextBaseColor = Color.white;
    private Vector3 scoreTextBaseScale = Vector3.one;
    /// <summary>
    /// The first MonoBehaviour whose type is named ScoreScript, found once by EnsureScoreBindings.
    /// </summary>
    private UnityEngine.Object scoreScript;
    private MethodInfo scoreGetScoresMethod;
    private Component scoreTextComponent;
    private Transform scoreTextTransform;
    private PropertyInfo scoreTextColorProp;
    private int lastScoreSeen = -1;
    /// <summary>
    /// Position in scoreMilestones of the next threshold to watch. Once it equals the array length,
    /// no more milestones fire.
    /// </summary>
    private int nextMilestoneIndex;
    private float scorePopTimer;
    /// <summary>
    /// Latches after a failed search for the score script or its getScores method. The scene is
    /// then never searched again.
    /// </summary>
    private bool scoreCacheFailed;
    /// <summary>
    /// Count of milestones reached within comboWindowSeconds of each other. It is 0 once the window
    /// has lapsed.
    /// </summary>
    private int comboStreak;
    /// <summary>
    /// Starting far in the past makes the first milestone always begin a fresh streak of 1.
    /// </summary>
    private float lastMilestoneTime = -100f;
    private Component comboLabelText;
    private Transform comboLabelTransform;
    private Vector3 comboLabelBaseScale = Vector3.one;
    private PropertyInfo comboLabelTextProp;
    private PropertyInfo comboLabelColorProp;
    /// <summary>
    /// Real seconds left for the combo label. When it reaches zero, TickComboLabel clears the text
    /// and restores the scale.
    /// </summary>
    private float comboLabelTimer;

    /// <summary>
    /// Fills missing references by searching the scene and caches the player's Rigidbody2D, sprite
    /// and trail. It then paints the camera with the starting state's background. Fallback sprites
    /// are created before BuildBackground because PickSpriteForLayer falls back to them whenever
    /// sprite fields are empty.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }

        if (player == null)
        {
            player = FindObjectOfType<PlayerMovement>();
        }

        if (audioDynamicLevel == null)
        {
            audioDynamicLevel = FindObjectOfType<AudioDynamicLevel>();
        }

        // Chooses a music source before the first SampleMusic. After that, SampleMusic refreshes
        // it on its own interval.
        RefreshMusicSource();

        if (player != null)
        {
            playerRb = player.GetComponent<Rigidbody2D>();
            playerSprite = player.GetComponentInChildren<SpriteRenderer>();
            playerTrail = player.GetComponent<TrailRenderer>();
            lastState = player.currentState;
            lastPlayerX = player.transform.position.x;
        }

        if (targetCamera != null)
        {
            // baseOrtho is read only here. Later size changes made by other code are eased back
            // toward this value by ApplyCameraFX.
            baseOrtho = targetCamera.orthographicSize;
            EplayerMovementState startState = player != null ? player.currentState : EplayerMovementState.JumpDash;
            currentBg = GetLook(startState).background;
            currentAccent = GetLook(startState).accent;
            targetCamera.backgroundColor = currentBg;
        }

        // Picks the Perlin noise row that ApplyCameraFX samples, so the shake pattern differs
        // between runs.
        cameraSeed = UnityEngine.Random.Range(10f, 1000f);
        firstLateUpdate = true;
        WarnIfSpritesMissing();
        CreateFallbackAssets();
        BuildBackground();

        // Clears every rig, including particles already emitted, before starting only the current
        // state's continuous system.
        StopAllRigs();
        StartContinuousForCurrentState();
    }

    /// <summary>
    /// Runs on inspector edits, even outside play mode. It only raises a flag, and Update performs
    /// the rebuild, which happens only while playing.
    /// </summary>
    private void OnValidate()
    {
        rebuildBackgroundNextFrame = true;
    }

    /// <summary>
    /// If the component is destroyed mid hit-pause, TickHitPause will not run again. The time scale
    /// is therefore restored here so the game does not stay slowed.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        if (hitPauseTimer > 0f)
        {
            hitPauseTimer = 0f;
            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// Same restore as OnDestroy, because a disabled component receives no more Update calls to end
    /// the pause.
    /// </summary>
    private void OnDisable()
    {
        if (hitPauseTimer > 0f)
        {
            hitPauseTimer = 0f;
            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// Runs nothing until a player exists, and re-finds the main camera each frame while it is
    /// missing.
    /// </summary>
    private void Update()
    {
        if (player == null)
        {
            return;
        }

        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }

        if (targetCamera == null)
        {
            return;
        }

        if (rebuildBackgroundNextFrame && Application.isPlaying)
        {
            rebuildBackgroundNextFrame = false;
            RebuildBackground();
        }

        // The order is important. The hit pause sets this frame's time scale first. The fade runs
        // before any node colours are computed, and SampleMusic must run before anything reads
        // kickBeatThisFrame or the band levels.
        TickHitPause();
        TickBackgroundTransition();
        SampleMusic();

        Look look = GetLook(player.currentState);
        // A disabled player sprite is the only sign of death used here.
        bool isDying = playerSprite != null && !playerSprite.enabled;
        Color targetBg = isDying ? deathBackgroundColor : look.background;
        // Exponential blending is frame-rate independent. With colorSmoothing 3.5 at 60 fps,
        // bgBlend = 1 - e^(-3.5/60) ≈ 0.057 per frame, and the accent uses about 0.2, clamped to
        // 1.
        float bgBlend = 1f - Mathf.Exp(-(isDying ? deathColorSmoothing : colorSmoothing) * Time.deltaTime);
        float accentBlend = 1f - Mathf.Exp(-colorSmoothing * Time.deltaTime);
        currentAccent = Color.Lerp(currentAccent, look.accent, Mathf.Min(1f, accentBlend * 3.5f));
        currentBg = Color.Lerp(currentBg, targetBg, bgBlend);
        if (ownCameraBackground)
        {
            targetCamera.backgroundColor = currentBg;
        }

        // Event detection runs before the visual updates, so bursts and shakes triggered this
        // frame already affect this frame's colours and rigs.
        DetectPlayerMoments(look);
        UpdatePlayerVisuals(look);
        UpdateContinuousRig(look);
        DispatchBeatParticles();
        TickScore();
        TickComboLabel();

        // These are linear decays in scaled time, so they slow down during a hit pause. At
        // traumaDecay 1.4, a full trauma of 1 reaches zero in about 0.71 s.
        shakeTrauma = Mathf.MoveTowards(shakeTrauma, 0f, Time.deltaTime * Mathf.Max(0.5f, traumaDecay));
        orthoPunch = Mathf.MoveTowards(orthoPunch, 0f, Time.deltaTime * Mathf.Max(0.5f, orthoPunchDecay));
        flashAlpha = Mathf.MoveTowards(flashAlpha, 0f, Time.deltaTime * Mathf.Max(1f, flashDecay));
        vignetteKick = Mathf.MoveTowards(vignetteKick, 0f, Time.deltaTime * 1.6f);
        chromaKick = Mathf.MoveTowards(chromaKick, 0f, Time.deltaTime * 2.6f);
        // A running clock in seconds that drives every sine wobble. It is not a beat count.
        beat += Time.deltaTime;
    }

    private void LateUpdate()
    {
        if (player == null)
        {
            return;
        }

        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }

        if (targetCamera == null)
        {
            return;
        }

        // Camera offset and zoom come first, then the screen sprites, which size themselves from
        // the camera's just-updated orthographic size.
        ApplyCameraFX();
        UpdateScreenFlash();
        UpdateVignette();
        UpdateStateRail();
        UpdateBackgroundNodes(firstLateUpdate);
        UpdatePostProcessing();
        // Cleared only after UpdateBackgroundNodes has enabled freshly built nodes at their
        // correct positions.
        firstLateUpdate = false;

        // Written again at the very end of the frame, replacing any colour another LateUpdate set
        // in between.
        if (ownCameraBackground)
        {
            targetCamera.backgroundColor = currentBg;
        }
    }

    /// <summary>
    /// Draws the band levels and flux as bars when showMusicDebug is on. The flux bar is scaled so
    /// that the threshold lands at half width.
    /// </summary>
    private void OnGUI()
    {
        if (!showMusicDebug)
        {
            return;
        }
        GUI.color = new Color(1f, 1f, 1f, 0.85f);
        GUI.Label(new Rect(10f, 60f, 540f, 20f),
            $"sub:{bandSubBass:0.00} bass:{bandBass:0.00} mid:{bandMid:0.00} hi:{bandHigh:0.00}  flux:{onsetEnvelope:0.00}  thr:{onsetThreshold:0.00}");
        DrawBar(10, 80, bandSubBass, new Color(1f, 0.1f, 0.1f));
        DrawBar(10, 90, bandBass, new Color(1f, 0.5f, 0.1f));
        DrawBar(10, 100, bandMid, new Color(0.9f, 0.9f, 0.2f));
        DrawBar(10, 110, bandHigh, new Color(0.4f, 1f, 0.6f));
        DrawBar(10, 124, Mathf.Clamp01(onsetEnvelope / Mathf.Max(0.001f, onsetThreshold * 2f)), new Color(0.4f, 0.7f, 1f));
        GUI.color = Color.white;
    }

    /// <summary>
    /// Bar width is 220 px times the value clamped to 0..1.
    /// </summary>
    private void DrawBar(int x, int y, float v, Color c)
    {
        GUI.color = c;
        GUI.Box(new Rect(x, y, 220f * Mathf.Clamp01(v), 6f), GUIContent.none);
    }

    /// <summary>
    /// Shared by external callers and DetectPlayerMoments. With defaults it adds 0.208 trauma, a
    /// 0.154 ortho punch, a vignette kick of 0.36 and a chroma kick of about 0.25. In play mode it
    /// also starts the background fade-out and swap.
    /// </summary>
    public void NotifyStateSwitch(EplayerMovementState newState, Vector3 position)
    {
        StopContinuousForOtherStates(newState);
        StartContinuousForState(newState);
        PlayImpact(newState, position);
        AddShake(cameraShake * 0.65f, baseOrthographicPunch * 0.7f, 0.45f);
        if (Application.isPlaying && enableBackgroundStateTransitions)
        {
            bgRebuildOnFadeOut = true;
        }
    }

    /// <summary>
    /// The heaviest response: +0.65 trauma, a 0.396 punch, vignette 0.8 and chroma 0.55, plus a hit
    /// pause.
    /// </summary>
    public void NotifyObstacleHit(Vector3 position)
    {
        PlayImpact(player != null ? player.currentState : EplayerMovementState.JumpDash, position);
        AddShake(obstacleHitShake, baseOrthographicPunch * 1.8f, 1.0f);
        TriggerHitPause();
    }

    /// <summary>
    /// The impact burst is placed halfway between the bounce point and the player.
    /// </summary>
    public void NotifyEnemyBounce(Vector3 bouncePosition, Vector3 playerPosition)
    {
        EplayerMovementState s = player != null ? player.currentState : EplayerMovementState.JumpDash;
        PlayImpact(s, (bouncePosition + playerPosition) * 0.5f);
        AddShake(cameraShake * 0.6f, baseOrthographicPunch * 0.9f, 0.55f);
        TriggerHitPause();
    }

    /// <summary>
    /// Resets the timer to the full duration rather than adding to it, so hits in quick succession
    /// extend the pause but never stack it. The time scale changes on the next TickHitPause.
    /// </summary>
    private void TriggerHitPause()
    {
        if (!enableHitPause || !Application.isPlaying) return;
        hitPauseTimer = hitPauseDuration;
    }

    /// <summary>
    /// Counts down in unscaled time, so the freeze lasts real seconds whatever the scale. With
    /// defaults, about 4 frames at 60 fps run at a scale of 0.05 before the time scale snaps back
    /// to 1.
    /// </summary>
    private void TickHitPause()
    {
        if (hitPauseTimer <= 0f) return;
        hitPauseTimer -= Time.unscaledDeltaTime;
        if (hitPauseTimer <= 0f)
        {
            hitPauseTimer = 0f;
            Time.timeScale = 1f;
        }
        else
        {
            Time.timeScale = Mathf.Clamp(hitPauseScale, 0.01f, 1f);
        }
    }

    /// <summary>
    /// Resets snapshot, rig, fade, pause and combo state for a new run. The lastPlayerX snapshot
    /// stops the respawn position from being read as a backward teleport.
    /// </summary>
    public void NotifyRestart()
    {
        StopAllRigs();
        if (player != null)
        {
            lastState = player.currentState;
            lastPlayerX = player.transform.position.x;
        }
        StartContinuousForCurrentState();
        RefreshMusicSource();
        bgRebuildOnFadeOut = false;
        bgTransitionAlpha = 1f;
        if (hitPauseTimer > 0f) { hitPauseTimer = 0f; Time.timeScale = 1f; }
        comboStreak = 0;
        comboLabelTimer = 0f;
        if (comboLabelTransform != null) comboLabelTransform.localScale = comboLabelBaseScale;
        if (comboLabelText != null && comboLabelTextProp != null)
        {
            try { comboLabelTextProp.SetValue(comboLabelText, string.Empty); } catch { }
        }
    }

    /// <summary>
    /// Rebuilds for the player's current state, because BuildBackground chooses its layers through
    /// LayersForState.
    /// </summary>
    public void RebuildBackground()
    {
        ClearBackground();
        BuildBackground();
    }

    /// <summary>
    /// With defaults, a full fade-out at 4/s takes 0.25 s and the fade-in at 2.5/s takes 0.4 s. A
    /// state switch during a fade-in starts fading out again from the current alpha.
    /// </summary>
    private void TickBackgroundTransition()
    {
        if (bgRebuildOnFadeOut)
        {
            bgTransitionAlpha = Mathf.MoveTowards(bgTransitionAlpha, 0f, Time.deltaTime * Mathf.Max(0.5f, backgroundFadeOutSpeed));
            if (bgTransitionAlpha <= 0.001f)
            {
                bgTransitionAlpha = 0f;
                bgRebuildOnFadeOut = false;
                RebuildBackground();
            }
        }
        else if (bgTransitionAlpha < 1f)
        {
            bgTransitionAlpha = Mathf.MoveTowards(bgTransitionAlpha, 1f, Time.deltaTime * Mathf.Max(0.5f, backgroundFadeInSpeed));
        }
    }

    /// <summary>
    /// Detects edges by comparing live player values with the previous frame's snapshots.
    /// lastVelocityY must still hold last frame's value when the landing check reads it, so it is
    /// updated only further down.
    /// </summary>
    private void DetectPlayerMoments(Look look)
    {
        // A state change seen here follows the same path as an external NotifyStateSwitch call,
        // including the background swap.
        if (player.currentState != lastState)
        {
            NotifyStateSwitch(player.currentState, player.transform.position);
            lastState = player.currentState;
        }

        // A backward jump of more than 3 world units within one frame is read as an obstacle hit.
        // The rigs are then cleared and restarted at the new position.
        if (player.transform.position.x < lastPlayerX - 3f)
        {
            NotifyObstacleHit(player.transform.position);
            StopAllRigs();
            StartContinuousForCurrentState();
        }

        bool dashing = player.inDash;
        // Fires only on the frame the dash starts, not for the whole time inDash stays true.
        if (dashing && !lastDash)
        {
            // The burst is placed 0.3 units behind the player along x.
            Vector3 dashOrigin = player.transform.position - Vector3.right * 0.3f;
            PlayAction(player.currentState, dashOrigin);
            AddShake(dashShake, baseOrthographicPunch * 0.5f, 0.10f);
        }
        lastDash = dashing;

        bool groundedNow = false;
        // Grounding is queried only in JumpDash. In other states groundedNow stays false, so
        // entering JumpDash while already on the ground can count as a landing if the last
        // vertical speed was above 1.4.
        if (player.currentState == EplayerMovementState.JumpDash)
        {
            groundedNow = player.isGrounded();
            // A landing needs more than 1.4 units per second of vertical speed on the previous
            // frame, so small steps and settling produce no burst.
            if (groundedNow && !lastGrounded && Mathf.Abs(lastVelocityY) > 1.4f)
            {
                Vector3 landingPos = player.transform.position + Vector3.down * 0.28f;
                PlayImpact(player.currentState, landingPos);
                AddShake(landingShake, baseOrthographicPunch * 0.33f, 0.25f);
            }
        }
        lastGrounded = groundedNow;

        if (playerRb != null)
        {
            float currentVelY = playerRb.linearVelocity.y;
            // Outside JumpDash, a sharp vertical change plays the action burst. A change from -2
            // to +1 flips sign, and a change from 0 to -4 is a jolt of 4. Mathf.Sign returns 1 for
            // 0.
            if (player.currentState != EplayerMovementState.JumpDash)
            {
                float velDelta = currentVelY - lastVelocityY;
                bool directionFlip = Mathf.Sign(currentVelY) != Mathf.Sign(lastVelocityY) && Mathf.Abs(currentVelY) > 0.5f;
                bool jolt = Mathf.Abs(velDelta) > 3.5f;
                if (directionFlip || jolt)
                {
                    PlayAction(player.currentState, player.transform.position);
                    chromaKick = Mathf.Max(chromaKick, 0.22f);
                }
            }
            lastVelocityY = currentVelY;
        }

        // Stored last so the teleport check on the next frame compares against this frame's
        // position.
        lastPlayerX = player.transform.position.x;
    }

    /// <summary>
    /// The music terms are small: with bandBass 1 and playerMusicGain 0.55, the trail widens by
    /// 16.5% and a full high band whitens the sprite by about 10%.
    /// </summary>
    private void UpdatePlayerVisuals(Look look)
    {
        float bassScale = (reactToMusic ? bandBass : 0f) * playerMusicGain * 0.3f;
        float hiPulse = (reactToMusic ? bandHigh : 0f) * playerMusicGain * 0.18f;

        if (playerSprite != null)
        {
            // A dash pulls the tint 80% of the way toward the state accent, and normal movement
            // pulls it 35%.
            Color targetPlayer = Color.Lerp(playerCore, look.accent, player.inDash ? 0.8f : 0.35f);
            // Only RGB is steered, and the sprite's current alpha is kept.
            targetPlayer.a = playerSprite.color.a;
            targetPlayer = Color.Lerp(targetPlayer, Color.white, hiPulse);
            // The blend factor is deltaTime × 11, about 0.18 per frame at 60 fps.
            playerSprite.color = Color.Lerp(playerSprite.color, targetPlayer, Time.deltaTime * 11f);
            // The sprite is swapped only when the state has a sprite assigned and it differs from
            // the current one.
            Sprite wanted = SpriteForState(player.currentState);
            if (wanted != null && playerSprite.sprite != wanted)
            {
                playerSprite.sprite = wanted;
            }
        }

        if (playerTrail != null)
        {
            playerTrail.emitting = true;
            // The trail length eases toward 0.5 s while dashing and 0.26 s otherwise, at 6 per
            // second.
            playerTrail.time = Mathf.Lerp(playerTrail.time, player.inDash ? 0.50f : 0.26f, Time.deltaTime * 6f);
            playerTrail.widthMultiplier = Mathf.Lerp(playerTrail.widthMultiplier, (player.inDash ? 0.34f : 0.18f) * (1f + bassScale), Time.deltaTime * 8f);
            // The gradient is rebuilt every frame from the current look, fading from a whitened
            // accent to accent2 while alpha falls from 0.95 to 0.
            Gradient grad = new Gradient();
            Color start = Color.Lerp(Color.white, look.accent, 0.4f);
            Color end = look.accent2;
            grad.SetKeys(
                new GradientColorKey[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0.95f, 0f), new GradientAlphaKey(0f, 1f) }
            );
            playerTrail.colorGradient = grad;
        }

        UpdatePlayerRotation();
    }

    /// <summary>
    /// Writes the player transform's rotation directly. States not matched by the switch use the
    /// JumpDash toggle.
    /// </summary>
    private void UpdatePlayerRotation()
    {
        if (!enablePlayerVelocityRotation || player == null || playerRb == null) return;

        bool allowed = player.currentState switch
        {
            EplayerMovementState.JumpDash => rotatePlayerJumpDash,
            EplayerMovementState.Gravity => rotatePlayerGravity,
            EplayerMovementState.ZipZap => rotatePlayerZipZap,
            _ => rotatePlayerJumpDash
        };
        if (!allowed) return;

        Vector2 vel = playerRb.linearVelocity;
        // Below the minimum speed the rotation is left as it is. The comparison uses squared
        // magnitude, so 0.5 compares against 0.25.
        if (vel.sqrMagnitude < playerRotationMinVelocity * playerRotationMinVelocity) return;

        // A velocity of (3, 3) gives a target of 45°. The slerp factor at speed 16 and 60 fps is
        // about 0.23 per frame.
        float angleDeg = Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg;
        Quaternion target = Quaternion.Euler(0f, 0f, angleDeg);
        float t = 1f - Mathf.Exp(-Mathf.Max(0.5f, playerRotationSpeed) * Time.deltaTime);
        player.transform.rotation = Quaternion.Slerp(player.transform.rotation, target, t);
    }

    /// <summary>
    /// StopEmittingAndClear also removes particles already alive, so nothing from the old state
    /// lingers.
    /// </summary>
    private void StopAllRigs()
    {
        StopRig(jumpDashRig);
        StopRig(gravityRig);
        StopRig(zipZapRig);
    }

    private void StartContinuousForCurrentState()
    {
        StartContinuousForState(player != null ? player.currentState : EplayerMovementState.JumpDash);
    }

    /// <summary>
    /// Play(true) also starts child systems. The isPlaying check keeps a running system from being
    /// restarted every call.
    /// </summary>
    private void StartContinuousForState(EplayerMovementState s)
    {
        StateParticleRig rig = GetRig(s);
        if (rig == null || rig.continuous == null) return;
        if (!rig.continuous.isPlaying)
        {
            rig.continuous.Play(true);
        }
    }

    /// <summary>
    /// StopEmitting lets particles already emitted finish their lifetimes, so a state switch fades
    /// the old trail out instead of cutting it.
    /// </summary>
    private void StopContinuousForOtherStates(EplayerMovementState keep)
    {
        EplayerMovementState[] all = { EplayerMovementState.JumpDash, EplayerMovementState.Gravity, EplayerMovementState.ZipZap };
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i] == keep) continue;
            StateParticleRig rig = GetRig(all[i]);
            if (rig != null && rig.continuous != null && rig.continuous.isPlaying)
            {
                rig.continuous.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }

    private void StopRig(StateParticleRig rig)
    {
        if (rig == null) return;
        if (rig.continuous != null) rig.continuous.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        if (rig.action != null) rig.action.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        if (rig.impact != null) rig.impact.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        if (rig.beat != null) rig.beat.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    /// <summary>
    /// Keeps the current state's continuous system playing and pinned to the player every frame. It
    /// restarts the system if something else stopped it.
    /// </summary>
    private void UpdateContinuousRig(Look look)
    {
        StateParticleRig rig = GetRig(player.currentState);
        if (rig == null || rig.continuous == null) return;

        if (!rig.continuous.isPlaying)
        {
            rig.continuous.Play(true);
        }
        rig.continuous.transform.position = player.transform.position;

        // When rotateToVelocity is set, the system's Z angle follows the velocity direction. At
        // near-zero speed the last angle is kept.
        if (rig.rotateToVelocity && playerRb != null)
        {
            Vector2 vel = playerRb.linearVelocity;
            if (vel.sqrMagnitude > 0.0001f)
            {
                float angleDeg = Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg;
                rig.continuous.transform.rotation = Quaternion.Euler(0f, 0f, angleDeg);
            }
        }

        if (reactToMusic)
        {
            ParticleSystem.EmissionModule em = rig.continuous.emission;
            float baseRate = 35f;
            // Base rate 35 per second. With bandBass 1, bandMid 0.5 and gain 0.55, the rate is 35
            // × (1 + 0.66 + 0.165) ≈ 64. With reactToMusic off, the rate set most recently stays
            // in place.
            em.rateOverTime = baseRate * (1f + bandBass * playerMusicGain * 1.2f + bandMid * playerMusicGain * 0.6f);
        }
    }

    /// <summary>
    /// Moves the state's one-shot action system to the event position and plays it. Its angle
    /// follows the velocity only for rigs marked rotateToVelocity.
    /// </summary>
    private void PlayAction(EplayerMovementState s, Vector3 position)
    {
        StateParticleRig rig = GetRig(s);
        if (rig == null || rig.action == null) return;

        rig.action.transform.position = position;
        if (rig.rotateToVelocity && playerRb != null)
        {
            Vector2 vel = playerRb.linearVelocity;
            if (vel.sqrMagnitude > 0.0001f)
            {
                float angleDeg = Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg;
                rig.action.transform.rotation = Quaternion.Euler(0f, 0f, angleDeg);
            }
        }
        rig.action.Play(true);
    }

    /// <summary>
    /// Shared by state switches, obstacle hits, enemy bounces and landings. Each plays the impact
    /// system of the relevant state at the given point.
    /// </summary>
    private void PlayImpact(EplayerMovementState s, Vector3 position)
    {
        StateParticleRig rig = GetRig(s);
        if (rig == null || rig.impact == null) return;
        rig.impact.transform.position = position;
        rig.impact.Play(true);
    }

    /// <summary>
    /// Only kick beats spawn beat particles. Off-beats are detected but not used here.
    /// </summary>
    private void DispatchBeatParticles()
    {
        if (!kickBeatThisFrame) return;
        StateParticleRig rig = GetRig(player.currentState);
        if (rig == null || rig.beat == null) return;
        rig.beat.transform.position = player.transform.position;
        rig.beat.Play(true);
    }

    /// <summary>
    /// Unknown enum values fall back to the JumpDash entries. The sprite, layer and grade lookups
    /// below follow the same rule.
    /// </summary>
    private StateParticleRig GetRig(EplayerMovementState s)
    {
        return s switch
        {
            EplayerMovementState.JumpDash => jumpDashRig,
            EplayerMovementState.Gravity => gravityRig,
            EplayerMovementState.ZipZap => zipZapRig,
            _ => jumpDashRig
        };
    }

    private Sprite SpriteForState(EplayerMovementState s)
    {
        return s switch
        {
            EplayerMovementState.JumpDash => playerJumpDashSprite,
            EplayerMovementState.Gravity => playerGravitySprite,
            EplayerMovementState.ZipZap => playerZipZapSprite,
            _ => playerJumpDashSprite
        };
    }

    /// <summary>
    /// A null or empty per-state array falls back to backgroundLayers, which may itself be empty.
    /// BuildBackground then builds nothing.
    /// </summary>
    private BackgroundLayer[] LayersForState(EplayerMovementState s)
    {
        BackgroundLayer[] pick = s switch
        {
            EplayerMovementState.JumpDash => jumpDashLayers,
            EplayerMovementState.Gravity => gravityLayers,
            EplayerMovementState.ZipZap => zipZapLayers,
            _ => jumpDashLayers
        };
        return pick != null && pick.Length > 0 ? pick : backgroundLayers;
    }

    private void UpdateScreenFlash()
    {
        if (screenFlash == null) return;
        screenFlash.color = new Color(0f, 0f, 0f, 0f);
        flashAlpha = 0f;
    }

    /// <summary>
    /// The sprite is scaled to the full view size plus 8% overscan. With ortho 5 and a 16:9 aspect,
    /// that is about 19.2 × 10.8 units.
    /// </summary>
    private void UpdateVignette()
    {
        if (screenVignette == null || targetCamera == null) return;

        float height = targetCamera.orthographicSize * 2f;
        float width = height * targetCamera.aspect;
        Vector3 prevLocal = screenVignette.transform.localPosition;
        screenVignette.transform.localPosition = new Vector3(0f, 0f, prevLocal.z);
        screenVignette.transform.localScale = new Vector3(width * 1.08f, height * 1.08f, 1f);
        // Extra alpha is added to the base tint. A vignette kick of 0.8 adds 0.36, and a full
        // sub-bass band adds 0.198 at a gain of 1.1. A full bass band shifts the colour 30% toward
        // the accent.
        float extra = vignetteKick * 0.45f + (reactToMusic ? bandSubBass * backgroundMusicGain * 0.18f : 0f);
        Color vTint = vignetteBaseTint;
        vTint.a = vignetteBaseTint.a + extra;
        if (reactToMusic)
        {
            vTint = Color.Lerp(vTint, new Color(currentAccent.r, currentAccent.g, currentAccent.b, vTint.a), bandBass * 0.3f);
        }
        screenVignette.color = vTint;
    }

    /// <summary>
    /// A vertical bar whose left edge sits on the left edge of the view. Its thickness starts at
    /// 0.12, wobbles by ±0.01, and grows with chromaKick and sub-bass.
    /// </summary>
    private void UpdateStateRail()
    {
        if (stateRail == null || targetCamera == null) return;

        float height = targetCamera.orthographicSize * 2f;
        float width = height * targetCamera.aspect;
        float thickness = 0.12f + Mathf.Sin(beat * 8f) * 0.01f + chromaKick * 0.04f + (reactToMusic ? bandSubBass * 0.06f : 0f);

        Vector3 prevLocal = stateRail.transform.localPosition;
        // The centre is offset by half the thickness, so widening the bar grows it inward from the
        // screen edge.
        stateRail.transform.localPosition = new Vector3(-width * 0.5f + thickness * 0.5f, 0f, prevLocal.z);
        stateRail.transform.localScale = new Vector3(thickness, height, 1f);
        stateRail.color = WithAlpha(currentAccent, 0.92f);
    }

    /// <summary>
    /// Runs at most one full scan per component. A null postVolume returns without latching, so
    /// assigning one later still binds it.
    /// </summary>
    private void EnsurePostBindings()
    {
        if (postCachedSuccess || postCachedFailed) return;
        if (postVolume == null) return;

        // The profile property is tried first and sharedProfile second. A missing property or null
        // profile latches the failure.
        PropertyInfo profileProp = postVolume.GetType().GetProperty("profile")
                                 ?? postVolume.GetType().GetProperty("sharedProfile");
        if (profileProp == null) { postCachedFailed = true; return; }
        object profile = profileProp.GetValue(postVolume);
        if (profile == null) { postCachedFailed = true; return; }

        PropertyInfo comps = profile.GetType().GetProperty("components");
        if (comps == null) { postCachedFailed = true; return; }
        System.Collections.IList list = comps.GetValue(profile) as System.Collections.IList;
        if (list == null) { postCachedFailed = true; return; }

        for (int i = 0; i < list.Count; i++)
        {
            object vc = list[i];
            if (vc == null) continue;
            // Overrides are matched by their runtime type name only, so any class named, for
            // example, Bloom would be bound.
            string tn = vc.GetType().Name;
            if (tn == "ChromaticAberration")
            {
                caIntensity = BindFloatParam(vc, "intensity");
            }
            else if (tn == "Bloom")
            {
                bloomIntensity = BindFloatParam(vc, "intensity");
            }
            else if (tn == "LensDistortion")
            {
                lensDistortionIntensity = BindFloatParam(vc, "intensity");
            }
            else if (tn == "ColorAdjustments")
            {
                colorAdjSaturation = BindFloatParam(vc, "saturation");
                colorAdjContrast = BindFloatParam(vc, "contrast");
                colorAdjHueShift = BindFloatParam(vc, "hueShift");
            }
        }

        // The bindings count as a success if any of chromatic aberration, bloom, lens distortion
        // or saturation bound. Contrast or hue shift alone are not enough.
        postCachedSuccess = (caIntensity != null || bloomIntensity != null || lensDistortionIntensity != null || colorAdjSaturation != null);
        if (!postCachedSuccess) postCachedFailed = true;
    }

    /// <summary>
    /// Needs a public instance field holding an object that has a public writable value property.
    /// The overrideState field is optional, and FloatParamRef skips it when absent.
    /// </summary>
    private FloatParamRef BindFloatParam(object component, string fieldName)
    {
        FieldInfo fi = component.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.Instance);
        if (fi == null) return null;
        object param = fi.GetValue(component);
        if (param == null) return null;
        PropertyInfo valueProp = param.GetType().GetProperty("value", BindingFlags.Public | BindingFlags.Instance);
        if (valueProp == null || !valueProp.CanWrite) return null;
        FieldInfo overrideState = param.GetType().GetField("overrideState", BindingFlags.Public | BindingFlags.Instance);
        return new FloatParamRef { parameter = param, valueProp = valueProp, overrideStateField = overrideState };
    }

    /// <summary>
    /// Binds to the score script once. Both early exits mean the scene search runs until it either
    /// finds the script or latches a failure.
    /// </summary>
    private void EnsureScoreBindings()
    {
        if (scoreCacheFailed || scoreScript != null) return;

        Type scoreScriptType = null;
        // Scans every loaded MonoBehaviour and takes the first whose type name matches exactly.
        UnityEngine.Object[] all = UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour));
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i] == null) continue;
            if (all[i].GetType().Name == "ScoreScript")
            {
                scoreScript = all[i];
                scoreScriptType = all[i].GetType();
                break;
            }
        }
        if (scoreScript == null || scoreScriptType == null) { scoreCacheFailed = true; return; }
        scoreGetScoresMethod = scoreScriptType.GetMethod("getScores", BindingFlags.Public | BindingFlags.Instance);
        if (scoreGetScoresMethod == null) { scoreCacheFailed = true; return; }

        // The display is found through the non-public scoreText field. If it is absent, milestones
        // are still counted and shaken, but there is no pop or combo label.
        FieldInfo textField = scoreScriptType.GetField("scoreText", BindingFlags.Instance | BindingFlags.NonPublic);
        if (textField != null)
        {
            scoreTextComponent = textField.GetValue(scoreScript) as Component;
            if (scoreTextComponent != null)
            {
                scoreTextTransform = scoreTextComponent.transform;
                scoreTextBaseScale = scoreTextTransform.localScale;
                scoreTextColorProp = scoreTextComponent.GetType().GetProperty("color", BindingFlags.Public | BindingFlags.Instance);
                if (scoreTextColorProp != null)
                {
                    try { scoreTextBaseColor = (Color)scoreTextColorProp.GetValue(scoreTextComponent); }
                    catch { scoreTextBaseColor = Color.white; }
                }
            }
        }

        // Skips milestones already passed. With an initial score of 300, the loop ends at index 2,
        // so 500 is next. With 60000 the index becomes 9, the array length, and no milestone
        // remains.
        int initial = ReadScore();
        if (initial >= 0)
        {
            lastScoreSeen = initial;
            nextMilestoneIndex = 0;
            if (scoreMilestones != null)
            {
                for (int i = 0; i < scoreMilestones.Length; i++)
                {
                    if (scoreMilestones[i] > initial) { nextMilestoneIndex = i; break; }
                    nextMilestoneIndex = i + 1;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first element of getScores, or -1 when the call fails, returns a non-array or
    /// returns an empty array. Callers treat negative values as no reading.
    /// </summary>
    private int ReadScore()
    {
        if (scoreGetScoresMethod == null || scoreScript == null) return -1;
        try
        {
            int[] s = scoreGetScoresMethod.Invoke(scoreScript, null) as int[];
            if (s != null && s.Length >= 1) return s[0];
        }
        catch { }
        return -1;
    }

    /// <summary>
    /// Polls the score each frame and fires at most one milestone per frame. It then advances the
    /// pop animation.
    /// </summary>
    private void TickScore()
    {
        if (!driveScoreView) return;
        EnsureScoreBindings();
        if (scoreScript == null) return;

        int current = ReadScore();
        if (current < 0) return;

        if (scoreMilestones != null && nextMilestoneIndex < scoreMilestones.Length)
        {
            int threshold = scoreMilestones[nextMilestoneIndex];
            // The index alone keeps each threshold to one firing, so one passed in the same frame
            // as the last still fires on the next. A score already above the threshold when the
            // bindings were made is skipped by the index setup in EnsureScoreBindings.
            if (current >= threshold)
            {
                TriggerScoreMilestone();
                nextMilestoneIndex++;
            }
        }
        lastScoreSeen = current;

        if (scoreTextTransform != null && scorePopTimer > 0f)
        {
            scorePopTimer -= Time.deltaTime;
            // n runs from 0 to 1 over the pop. sin(nπ) peaks halfway, so with scale 1.7 and
            // duration 0.55 s the text reaches 1.7× at about 0.275 s.
            float n = Mathf.Clamp01(1f - scorePopTimer / Mathf.Max(0.05f, scorePopDuration));
            float pop = Mathf.Sin(n * Mathf.PI) * (scorePopScale - 1f);
            scoreTextTransform.localScale = scoreTextBaseScale * (1f + pop);
            if (scoreTextColorProp != null && scoreTextComponent != null)
            {
                try
                {
                    // The flash blends back to scoreTextBaseColor, which it reaches at n = 1.
                    Color flashed = Color.Lerp(scoreMilestoneFlashColor, scoreTextBaseColor, n);
                    scoreTextColorProp.SetValue(scoreTextComponent, flashed);
                }
                catch { }
            }
            // Sets the base scale exactly at the end, because the last sine sample need not land
            // on zero.
            if (scorePopTimer <= 0f && scoreTextTransform != null)
            {
                scoreTextTransform.localScale = scoreTextBaseScale;
            }
        }
    }

    /// <summary>
    /// Feeds the shared shake and chroma fields and tracks the streak. A streak label appears only
    /// from the second consecutive milestone.
    /// </summary>
    private void TriggerScoreMilestone()
    {
        scorePopTimer = scorePopDuration;
        if (scoreMilestoneShake > 0f) AddShake(scoreMilestoneShake, baseOrthographicPunch * 0.4f, 0.25f);
        chromaKick = Mathf.Max(chromaKick, 0.30f);

        // Unscaled time keeps hit pauses from stretching the streak window.
        float now = Time.unscaledTime;
        if (enableComboStreak)
        {
            // Milestones at 5 s and 12 s with a 10 s window give a streak of 2. A third at 25 s
            // resets it to 1.
            if (now - lastMilestoneTime <= comboWindowSeconds && comboStreak >= 1) comboStreak++;
            else comboStreak = 1;
            lastMilestoneTime = now;

            if (comboStreak >= 2) ShowComboLabel(comboStreak);
        }
    }

    /// <summary>
    /// Writes the text "x" followed by the streak number and sets the tier colour at full alpha. It
    /// then starts the shrink-and-fade from 1.7× scale.
    /// </summary>
    private void ShowComboLabel(int streak)
    {
        EnsureComboLabel();
        if (comboLabelText == null || comboLabelTextProp == null) return;
        try { comboLabelTextProp.SetValue(comboLabelText, "x" + streak); } catch { }
        Color c = ColorForComboTier(streak);
        if (comboLabelColorProp != null)
        {
            try { comboLabelColorProp.SetValue(comboLabelText, c); } catch { }
        }
        comboLabelTimer = comboLabelLifetime;
        if (comboLabelTransform != null)
        {
            comboLabelTransform.localScale = comboLabelBaseScale * 1.7f;
        }
    }

    /// <summary>
    /// Builds the label on first use by cloning the score text's component type onto a new sibling
    /// object. The label therefore uses the same text system and shares the parent canvas.
    /// </summary>
    private void EnsureComboLabel()
    {
        if (comboLabelText != null) return;

        EnsureScoreBindings();
        if (scoreTextComponent == null) return;
        Transform parent = scoreTextComponent.transform.parent;
        // Without a parent, the label becomes a child of the score text itself.
        if (parent == null) parent = scoreTextComponent.transform;

        GameObject go = new GameObject("VFXManager_ComboStreakLabel");
        go.transform.SetParent(parent, false);
        System.Type t = scoreTextComponent.GetType();
        Component mt = go.AddComponent(t);
        comboLabelText = mt;

        CopyMemberValue(scoreTextComponent, mt, "font");
        // The label font is 1.4× the score font, through CopyMemberValue's float multiplier.
        CopyMemberValue(scoreTextComponent, mt, "fontSize", 1.4f);
        CopyMemberValue(scoreTextComponent, mt, "alignment");
        CopyMemberValue(scoreTextComponent, mt, "fontStyle");

        comboLabelTextProp = t.GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
        comboLabelColorProp = t.GetProperty("color", BindingFlags.Public | BindingFlags.Instance);

        RectTransform srcRect = scoreTextComponent.transform as RectTransform;
        RectTransform dstRect = mt.transform as RectTransform;
        if (dstRect != null && srcRect != null)
        {
            dstRect.anchorMin = srcRect.anchorMin;
            dstRect.anchorMax = srcRect.anchorMax;
            dstRect.pivot = srcRect.pivot;
            // Anchored like the score text and raised by its rect height plus 4 units, so it sits
            // just above it.
            dstRect.anchoredPosition = srcRect.anchoredPosition + new Vector2(0f, srcRect.rect.height + 4f);
            dstRect.sizeDelta = srcRect.sizeDelta;
        }

        comboLabelTransform = mt.transform;
        // The base scale is captured after creation and before any pop scaling is applied.
        comboLabelBaseScale = comboLabelTransform.localScale;

        if (comboLabelTextProp != null)
        {
            try { comboLabelTextProp.SetValue(mt, string.Empty); } catch { }
        }
    }

    /// <summary>
    /// A streak of 2 uses tier 1, 3–4 use tier 2, 5–7 use tier 3, and 8 or more use tier 4.
    /// </summary>
    private Color ColorForComboTier(int streak)
    {
        if (streak >= 8) return comboColorTier4;
        if (streak >= 5) return comboColorTier3;
        if (streak >= 3) return comboColorTier2;
        return comboColorTier1;
    }

    /// <summary>
    /// Expires the streak once the window has passed without a new milestone. This check runs only
    /// after the label has been created.
    /// </summary>
    private void TickComboLabel()
    {
        if (comboLabelTransform == null) return;
        if (enableComboStreak && comboStreak > 0)
        {
            float now = Time.unscaledTime;
            if (now - lastMilestoneTime > comboWindowSeconds) comboStreak = 0;
        }

        // When idle, the label is cleared and reset every frame.
        if (comboLabelTimer <= 0f)
        {
            if (comboLabelTextProp != null)
            {
                try { comboLabelTextProp.SetValue(comboLabelText, string.Empty); } catch { }
            }
            comboLabelTransform.localScale = comboLabelBaseScale;
            return;
        }

        comboLabelTimer -= Time.unscaledDeltaTime;
        float n = Mathf.Clamp01(1f - comboLabelTimer / Mathf.Max(0.05f, comboLabelLifetime));
        // The scale eases from 1.7 to 1 by n = 2/3. Alpha fades linearly from n = 0.5 to 1, which
        // is 0.8 s to 1.6 s at the default lifetime.
        float pop = Mathf.Lerp(1.7f, 1f, Smooth01(n * 1.5f));
        comboLabelTransform.localScale = comboLabelBaseScale * pop;
        if (comboLabelColorProp != null && n > 0.5f)
        {
            try
            {
                Color col = (Color)comboLabelColorProp.GetValue(comboLabelText);
                col.a = Mathf.Lerp(1f, 0f, (n - 0.5f) * 2f);
                comboLabelColorProp.SetValue(comboLabelText, col);
            }
            catch { }
        }
    }

    /// <summary>
    /// Copies one public member by name, trying a readable and writable property before a field.
    /// Floats are multiplied when a multiplier is given, and any reflection or type error is
    /// swallowed.
    /// </summary>
    private static void CopyMemberValue(object src, object dst, string memberName, float multiplier = 1f)
    {
        try
        {
            PropertyInfo p = src.GetType().GetProperty(memberName, BindingFlags.Public | BindingFlags.Instance);
            if (p != null && p.CanRead && p.CanWrite)
            {
                object v = p.GetValue(src);
                if (v is float f && multiplier != 1f) v = f * multiplier;
                p.SetValue(dst, v);
                return;
            }
            FieldInfo fi = src.GetType().GetField(memberName, BindingFlags.Public | BindingFlags.Instance);
            if (fi != null)
            {
                object v = fi.GetValue(src);
                if (v is float f && multiplier != 1f) v = f * multiplier;
                fi.SetValue(dst, v);
            }
        }
        catch { }
    }

    /// <summary>
    /// Writes the bound volume parameters every LateUpdate. Each parameter is written only if it
    /// bound.
    /// </summary>
    private void UpdatePostProcessing()
    {
        if (postVolume == null) return;
        EnsurePostBindings();
        if (!postCachedSuccess) return;

        // A kick beat raises the bloom envelope to bloomBeatPunch. It decays over about a third of
        // a second at the default 0.8.
        if (kickBeatThisFrame) bloomKickEnv = Mathf.Max(bloomKickEnv, bloomBeatPunch);
        bloomKickEnv = Mathf.MoveTowards(bloomKickEnv, 0f, Time.deltaTime * 2.4f);

        float caTarget = 0f, bloomTarget = 0f, lensTarget = 0f;

        if (caIntensity != null)
        {
            // At rest this is 0.12. After an obstacle hit, chromaKick 0.55 × punch 1 gives 0.67,
            // clamped to 0..1.
            caTarget = Mathf.Clamp(chromaticBase + chromaKick * chromaticPunch, 0f, 1f);
            caIntensity.Set(caTarget);
        }

        if (bloomIntensity != null)
        {
            bloomTarget = bloomBase + bloomKickEnv;
            bloomIntensity.Set(bloomTarget);
        }

        if (lensDistortionIntensity != null)
        {
            // The sign is negative, so lens distortion grows with trauma. Trauma 0.65 with punch
            // 0.3 gives -0.195.
            lensTarget = -Mathf.Clamp01(shakeTrauma) * lensDistortionPunch;
            lensDistortionIntensity.Set(lensTarget);
        }

        // Logs about once a second at 60 fps so the console is not flooded.
        if (debugPostProcessing && Time.frameCount % 60 == 0)
        {
            Debug.Log($"[VFXManager] PP driving values: CA={caTarget:0.00} Bloom={bloomTarget:0.00} Lens={lensTarget:0.00} (chromaKick={chromaKick:0.00} bloomKickEnv={bloomKickEnv:0.00} trauma={shakeTrauma:0.00})");
        }

        if (enableColorGrading && (colorAdjSaturation != null || colorAdjContrast != null || colorAdjHueShift != null))
        {
            Vector3 target = GradeForState(player != null ? player.currentState : EplayerMovementState.JumpDash);
            // currentGrade starts at zero and eases toward the state's grade at
            // colorGradeSmoothing. This happens only once at least one ColorAdjustments parameter
            // has bound.
            float gb = 1f - Mathf.Exp(-Mathf.Max(0.2f, colorGradeSmoothing) * Time.deltaTime);
            currentGrade = Vector3.Lerp(currentGrade, target, gb);
            if (colorAdjSaturation != null) colorAdjSaturation.Set(Mathf.Clamp(currentGrade.x, -100f, 100f));
            if (colorAdjContrast != null) colorAdjContrast.Set(Mathf.Clamp(currentGrade.y, -100f, 100f));
            if (colorAdjHueShift != null) colorAdjHueShift.Set(Mathf.Clamp(currentGrade.z, -180f, 180f));
        }
    }

    private Vector3 GradeForState(EplayerMovementState s)
    {
        return s switch
        {
            EplayerMovementState.JumpDash => jumpDashGrade,
            EplayerMovementState.Gravity => gravityGrade,
            EplayerMovementState.ZipZap => zipZapGrade,
            _ => jumpDashGrade
        };
    }

    /// <summary>
    /// Logs once per Awake when any of the square, radial, ring or vignette sprites is unassigned.
    /// </summary>
    private void WarnIfSpritesMissing()
    {
        if (squareSprite == null || radialSprite == null || ringSprite == null || vignetteSprite == null)
        {
            Debug.LogWarning("[VFXManager] Some sprite assets are not assigned. Falling back to procedural sprites. For best quality run 'OneButton/VFX/Bake VFX Sprite Assets' and assign the PNGs to the manager.", this);
        }
    }

    /// <summary>
    /// The procedural sprites and material that the Effective getters fall back to: white shapes on
    /// a 64 px texture, alpha by shape, drawn with the default sprite shader.
    /// </summary>
    private void CreateFallbackAssets()
    {
        fallbackSquareSprite = FallbackSprite("Square", (x, y) => 1f);
        // Alpha falls linearly from 1 at the centre to 0 at distance 1, so the corners are
        // transparent.
        fallbackRadialSprite = FallbackSprite("Radial", (x, y) => 1f - Mathf.Sqrt(x * x + y * y));
        // A thin band peaking at radius 0.8 that reaches zero 0.125 away on either side.
        fallbackRingSprite = FallbackSprite("Ring", (x, y) => 1f - Mathf.Abs(Mathf.Sqrt(x * x + y * y) - 0.8f) * 8f);
        // Fully opaque out to 0.75 from the centre on each axis, then fading to 0 at the edge.
        fallbackSoftSquareSprite = FallbackSprite("SoftSquare", (x, y) => (1f - Mathf.Max(x, y)) * 4f);
        // The same soft edge as the square, bounded by y and a slanted term, giving angled sides.
        fallbackSoftHexSprite = FallbackSprite("SoftHex", (x, y) => (1f - Mathf.Max(x * 0.866f + y * 0.5f, y)) * 4f);
        fallbackSpriteMaterial = new Material(Shader.Find("Sprites/Default"));
    }

    // x and y run from 0 at the centre to 1 at the edges.
    private static Sprite FallbackSprite(string name, Func<float, float, float> alpha)
    {
        const int size = 64;
        Texture2D texture = new Texture2D(size, size);
        for (int py = 0; py < size; py++)
        {
            for (int px = 0; px < size; px++)
            {
                // Pixel centres map symmetrically. Pixel 0 gives 0.984 and pixel 31 gives 0.016,
                // so the image is mirrored across both axes.
                float x = Mathf.Abs((px + 0.5f) / size * 2f - 1f);
                float y = Mathf.Abs((py + 0.5f) / size * 2f - 1f);
                // The texture is white, so SpriteRenderer colours fully determine the hue, and the
                // alpha function's result is clamped to 0..1.
                texture.SetPixel(px, py, new Color(1f, 1f, 1f, Mathf.Clamp01(alpha(x, y))));
            }
        }
        texture.Apply();
        // A pixels-per-unit value equal to the texture size makes each fallback sprite exactly one
        // world unit across, with a centred pivot.
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), size);
        sprite.name = "VFXManager_Fallback" + name;
        return sprite;
    }

    /// <summary>
    /// An assigned asset always wins over the procedural fallback.
    /// </summary>
    private Sprite EffectiveSquare() { return squareSprite != null ? squareSprite : fallbackSquareSprite; }
    private Sprite EffectiveRadial() { return radialSprite != null ? radialSprite : fallbackRadialSprite; }
    private Sprite EffectiveRing() { return ringSprite != null ? ringSprite : fallbackRingSprite; }
    private Sprite EffectiveSoftSquare() { return softSquareSprite != null ? softSquareSprite : fallbackSoftSquareSprite; }
    private Sprite EffectiveSoftHex() { return softHexSprite != null ? softHexSprite : fallbackSoftHexSprite; }
    private Material EffectiveBgNodeMaterial() { return bgNodeMaterial != null ? bgNodeMaterial : fallbackSpriteMaterial; }

    /// <summary>
    /// Destroys each node and then the root. Immediate destruction is used outside play mode, where
    /// the deferred Destroy is not available.
    /// </summary>
    private void ClearBackground()
    {
        for (int i = 0; i < bgNodes.Count; i++)
        {
            if (bgNodes[i] != null && bgNodes[i].transform != null)
            {
                if (Application.isPlaying) Destroy(bgNodes[i].transform.gameObject);
                else DestroyImmediate(bgNodes[i].transform.gameObject);
            }
        }
        bgNodes.Clear();

        if (bgRoot != null)
        {
            if (Application.isPlaying) Destroy(bgRoot.gameObject);
            else DestroyImmediate(bgRoot.gameObject);
            bgRoot = null;
        }
    }

    /// <summary>
    /// Builds one disabled SpriteRenderer per node under a new root. Each node gets seeded random
    /// offsets, speed, size, spin and phase for UpdateBackgroundNodes to animate.
    /// </summary>
    private void BuildBackground()
    {
        if (!buildBackground || targetCamera == null)
        {
            return;
        }

        EplayerMovementState s = player != null ? player.currentState : EplayerMovementState.JumpDash;
        // Layers come from the player's current state, which is how a rebuild after a state switch
        // changes the background's look.
        BackgroundLayer[] layers = LayersForState(s);
        if (layers == null || layers.Length == 0)
        {
            return;
        }

        bgRoot = new GameObject("VFXManager_Background").transform;
        bgRoot.SetParent(transform, false);

        // A fresh seeded generator makes the layout repeatable. Nodes draw their values in the
        // fixed order seedX, seedY, speed, size, spin, phase, so reordering them changes every
        // layout.
        System.Random random = new System.Random(backgroundSeed);
        int created = 0;
        for (int layerIndex = 0; layerIndex < layers.Length; layerIndex++)
        {
            BackgroundLayer layer = layers[layerIndex];
            if (layer == null || layer.count <= 0)
            {
                continue;
            }

            for (int i = 0; i < layer.count; i++)
            {
                Sprite wantedSprite = PickSpriteForLayer(layer, i);
                GameObject go = new GameObject("BG_L" + layerIndex + "_" + (created++).ToString("000"));
                go.transform.SetParent(bgRoot, false);
                SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = wantedSprite;
                sr.sharedMaterial = EffectiveBgNodeMaterial();
                // Sorting orders start at -900, rise by 30 per layer and fall by 1 per node. Later
                // layers (near, by default order) draw in front of earlier ones. A layer over 30
                // nodes overlaps the previous layer's range.
                sr.sortingOrder = -900 + layerIndex * 30 - i;
                // Nodes stay hidden and transparent until the first LateUpdate positions them, so
                // none shows at the origin.
                sr.enabled = false;
                sr.color = new Color(0f, 0f, 0f, 0f);

                BgNode node = new BgNode
                {
                    transform = go.transform,
                    renderer = sr,
                    layer = layer,
                    seedX = Rand(random, -34f, 34f),
                    seedY = Rand(random, -6f, 6f),
                    speed = Rand(random, layer.swaySpeed.x, layer.swaySpeed.y),
                    size = Rand(random, layer.sizeRange.x, layer.sizeRange.y),
                    spin = Rand(random, layer.spinRange.x, layer.spinRange.y),
                    phase = Rand(random, 0f, 6.28318f)
                };
                bgNodes.Add(node);
            }
        }

        // Makes the next UpdateBackgroundNodes enable the new nodes.
        firstLateUpdate = true;
    }

    /// <summary>
    /// Shape modes with a dedicated sprite return it. Mixed cycles by node index through square,
    /// radial and ring, so index 4 gets radial.
    /// </summary>
    private Sprite PickSpriteForLayer(BackgroundLayer layer, int index)
    {
        Sprite square = EffectiveSquare();
        Sprite radial = EffectiveRadial();
        Sprite ring = EffectiveRing();
        switch (layer.shapeMode)
        {
            case BgShapeMode.Squares: return square;
            case BgShapeMode.Radials: return radial;
            case BgShapeMode.Rings: return ring;
            case BgShapeMode.SoftSquares: return EffectiveSoftSquare();
            case BgShapeMode.SoftHex: return EffectiveSoftHex();
        }
        int r = index % 3;
        return r == 0 ? square : (r == 1 ? radial : ring);
    }

    /// <summary>
    /// Places every node relative to the camera each frame. Position, rotation, scale and colour
    /// are all recomputed from the node's seeds, the beat clock and the music bands.
    /// </summary>
    private void UpdateBackgroundNodes(bool firstFrame)
    {
        if (!buildBackground || targetCamera == null) return;

        float cameraX = targetCamera.transform.position.x;
        // cameraY is the orthographic half-height and cameraWidth is the half-width, not the
        // camera's position.
        float cameraY = targetCamera.orthographicSize;
        float cameraWidth = cameraY * targetCamera.aspect;
        float musicMid = reactToMusic ? bandMid * backgroundMusicGain : 0f;
        float musicBass = reactToMusic ? bandBass * backgroundMusicGain : 0f;

        for (int i = 0; i < bgNodes.Count; i++)
        {
            BgNode node = bgNodes[i];
            if (node == null || node.transform == null || node.renderer == null) continue;

            BackgroundLayer layer = node.layer;
            float worldWrapWidth = cameraWidth * 3.2f;
            // Nodes wrap over 3.2 half-widths starting 1.2 half-widths left of the camera. With
            // ortho 5 at 16:9, x spans from 10.7 units left to 17.8 units right of the camera. The
            // offset shifts by parallax times camera travel.
            float x = cameraX - cameraWidth * 1.2f + Mathf.Repeat(node.seedX + cameraX * layer.parallax, worldWrapWidth);
            float sway = Mathf.Sin(beat * (3f + node.speed * 5f) + node.phase) * 0.18f * (0.4f + musicMid * layer.musicReactivity);
            // y is clamped to within 0.4 of ±orthoSize around world y = 0, not around the camera's
            // y.
            float y = Mathf.Clamp(node.seedY + Mathf.Sin(beat * node.speed + node.seedX) * 0.25f + sway, -cameraY + 0.4f, cameraY - 0.4f);

            // The layer depth becomes the node's world z.
            node.transform.position = new Vector3(x, y, layer.depth);
            node.transform.rotation = Quaternion.Euler(0f, 0f, beat * node.spin + node.seedX * 9f);
            // A full bass band at gain 1.1 and reactivity 1.4 enlarges nodes by about 28%.
            float pumpScale = 1f + musicBass * layer.musicReactivity * 0.18f;
            node.transform.localScale = Vector3.one * node.size * pumpScale;

            // The colour mix starts 45% of the way from the background to the accent and moves
            // further toward the accent with the mid and bass bands, clamped to 1.
            float saturation = Mathf.Clamp01(0.45f + musicMid * layer.musicReactivity * 0.18f + musicBass * layer.musicReactivity * backgroundSaturationPump);
            Color col = Color.Lerp(currentBg, currentAccent, saturation);
            col *= layer.tint;
            float layerAlpha = layer.alpha * backgroundVisibility * bgTransitionAlpha;
            // Base alpha plus up to 0.04 of per-node flicker plus a mid-band term, all scaled by
            // the transition alpha so the swap fade hides everything.
            col.a = layerAlpha + 0.04f * Mathf.Abs(Mathf.Sin(beat * node.speed + i)) * bgTransitionAlpha
                  + musicMid * layer.musicReactivity * 0.06f * bgTransitionAlpha;
            node.renderer.color = col;

            if (firstFrame)
            {
                node.renderer.enabled = true;
            }
        }
    }

    /// <summary>
    /// Adds a smoothed Perlin offset to the camera's current position and eases the orthographic
    /// size toward baseOrtho plus the punch.
    /// </summary>
    private void ApplyCameraFX()
    {
        // Squaring the trauma turns 0.32 into about 0.10. With shakeMagnitude 1.6 the offset stays
        // within about 0.16 units.
        float shake = shakeTrauma * shakeTrauma;
        float nx = Mathf.PerlinNoise(cameraSeed, Time.time * 24f) * 2f - 1f;
        float ny = Mathf.PerlinNoise(cameraSeed + 91.1f, Time.time * 24f) * 2f - 1f;
        Vector3 desired = new Vector3(nx, ny, 0f) * shake * Mathf.Max(0.1f, shakeMagnitude);
        // The offset itself is smoothed at 24 per second, so it rises and falls over a few frames
        // instead of jumping.
        cameraAdditiveOffset = Vector3.Lerp(cameraAdditiveOffset, desired, Time.deltaTime * 24f);

        // The offset is added on top of the position the camera already has this frame.
        targetCamera.transform.position += cameraAdditiveOffset;
        targetCamera.orthographicSize = Mathf.Lerp(targetCamera.orthographicSize, baseOrtho + orthoPunch, Time.deltaTime * 18f);
    }

    /// <summary>
    /// Trauma accumulates up to 1, while punch, vignette and chroma take the larger of the current
    /// and new value. Repeated small hits build shake without exaggerating the other kicks.
    /// </summary>
    private void AddShake(float amount, float punch, float flash)
    {
        shakeTrauma = Mathf.Clamp01(shakeTrauma + amount);
        orthoPunch = Mathf.Max(orthoPunch, punch);
        vignetteKick = Mathf.Max(vignetteKick, flash * 0.8f);
        chromaKick = Mathf.Max(chromaKick, flash * 0.55f);
    }

    /// <summary>
    /// Gravity and ZipZap have their own colours. Every other state gets the JumpDash palette, and
    /// accent2 is the accent lightened toward white.
    /// </summary>
    private Look GetLook(EplayerMovementState state)
    {
        Look look = default;

        switch (state)
        {
            case EplayerMovementState.Gravity:
                look.background = gravityBackground;
                look.accent = gravityAccent;
                look.accent2 = Color.Lerp(gravityAccent, Color.white, 0.45f);
                break;
            case EplayerMovementState.ZipZap:
                look.background = zipZapBackground;
                look.accent = zipZapAccent;
                look.accent2 = Color.Lerp(zipZapAccent, Color.white, 0.38f);
                break;
            default:
                look.background = jumpDashBackground;
                look.accent = jumpDashAccent;
                look.accent2 = Color.Lerp(jumpDashAccent, Color.white, 0.42f);
                break;
        }

        return look;
    }

    /// <summary>
    /// Reads the music once per frame, updates the four band envelopes, and runs onset detection on
    /// spectral flux. The result is at most one kick or one off-beat flag per frame.
    /// </summary>
    private void SampleMusic()
    {
        kickBeatThisFrame = false;
        offBeatThisFrame = false;

        if (!reactToMusic)
        {
            DecayBands();
            return;
        }

        if (Time.time >= nextSourceRefresh)
        {
            nextSourceRefresh = Time.time + Mathf.Max(0.1f, refreshMusicSourceInterval);
            RefreshMusicSource();
        }

        // The assigned source is preferred. The audio listener output is used only when that
        // source is absent, stopped or silent and the fallback is enabled.
        bool hasSignal = TryGetSampleData(musicSource);

        if (!hasSignal && useAudioListenerFallback)
        {
            AudioListener.GetOutputData(musicSampleBuffer, 0);
            AudioListener.GetSpectrumData(musicSpectrum, 0, FFTWindow.BlackmanHarris);
            float silence = 0f;
            // The listener path applies the same silence test as TryGetSampleData, summing the
            // first 32 samples of channel 0.
            for (int i = 0; i < 32; i++) silence += Mathf.Abs(musicSampleBuffer[i]);
            if (silence > 0.0001f) hasSignal = true;
        }

        if (!hasSignal)
        {
            DecayBands();
            return;
        }

        // The bands sum fixed bin ranges of 0–8, 8–24, 24–96 and 96–384, each times its gain. The
        // sums are clamped to 1 before the envelope.
        float sub = SumRange(musicSpectrum, 0, 8) * subBassGain;
        float bass = SumRange(musicSpectrum, 8, 24) * bassGain;
        float mid = SumRange(musicSpectrum, 24, 96) * midGain;
        float high = SumRange(musicSpectrum, 96, 384) * highGain;

        bandSubBass = Envelope(bandSubBass, Mathf.Clamp01(sub));
        bandBass = Envelope(bandBass, Mathf.Clamp01(bass));
        bandMid = Envelope(bandMid, Mathf.Clamp01(mid));
        bandHigh = Envelope(bandHigh, Mathf.Clamp01(high));

        float totalPositiveDelta = 0f;
        float peakPositiveDelta = 0f;
        float secondPositiveDelta = 0f;

        // Flux counts only rising bins among the first 384. prevSpectrum is updated as the loop
        // goes, so each frame compares with the last frame that had signal.
        int bins = Mathf.Min(Mathf.Min(384, prevSpectrum.Length), musicSpectrum.Length);
        for (int i = 0; i < bins; i++)
        {
            float delta = musicSpectrum[i] - prevSpectrum[i];
            if (delta > 0f)
            {
                totalPositiveDelta += delta;
                // Rising energy in bins below 24 counts as the low part, and everything above
                // counts as the rest. Comparing the two decides between a kick and an off-beat.
                if (i < 24) peakPositiveDelta += delta;
                else secondPositiveDelta += delta;
            }
            prevSpectrum[i] = musicSpectrum[i];
        }

        // Both rolling statistics adapt with a time constant of about 0.5 s.
        float rollingBlend = 1f - Mathf.Exp(-2f * Time.deltaTime);
        fluxRollingMean = Mathf.Lerp(fluxRollingMean, totalPositiveDelta, rollingBlend);
        float absDev = Mathf.Abs(totalPositiveDelta - fluxRollingMean);
        fluxRollingDev = Mathf.Lerp(fluxRollingDev, absDev, rollingBlend);

        onsetEnvelope = totalPositiveDelta;
        // The threshold is mean plus sensitivity times deviation. With a mean of 0.02, a deviation
        // of 0.01 and sensitivity 1.6, flux must exceed 0.036.
        onsetThreshold = fluxRollingMean + fluxRollingDev * beatSensitivity;

        if (totalPositiveDelta > onsetThreshold && totalPositiveDelta > 0.001f)
        {
            // A frame over the threshold is a kick when low-bin flux dominates and the kick
            // cooldown has passed. Otherwise it is an off-beat, subject to its own cooldown.
            if (peakPositiveDelta > secondPositiveDelta && (Time.time - lastKickBeatTime) > beatCooldown)
            {
                lastKickBeatTime = Time.time;
                kickBeatThisFrame = true;
            }
            else if (secondPositiveDelta >= peakPositiveDelta && (Time.time - lastOffBeatTime) > offbeatCooldown)
            {
                lastOffBeatTime = Time.time;
                offBeatThisFrame = true;
            }
        }
    }

    /// <summary>
    /// Without signal the bands fall linearly at the release rate. There is no attack, and the flux
    /// statistics stay frozen.
    /// </summary>
    private void DecayBands()
    {
        bandSubBass = Mathf.MoveTowards(bandSubBass, 0f, Time.deltaTime * musicRelease);
        bandBass = Mathf.MoveTowards(bandBass, 0f, Time.deltaTime * musicRelease);
        bandMid = Mathf.MoveTowards(bandMid, 0f, Time.deltaTime * musicRelease);
        bandHigh = Mathf.MoveTowards(bandHigh, 0f, Time.deltaTime * musicRelease);
    }

    /// <summary>
    /// Rises at musicAttack and falls at musicRelease, so hits register quickly and fade more
    /// slowly.
    /// </summary>
    private float Envelope(float current, float target)
    {
        float speed = target > current ? musicAttack : musicRelease;
        return Mathf.MoveTowards(current, target, Time.deltaTime * speed);
    }

    /// <summary>
    /// Sums the half-open range from start to end, trimmed to the array length. An empty or
    /// inverted range gives 0.
    /// </summary>
    private static float SumRange(float[] spectrum, int start, int end)
    {
        if (spectrum == null) return 0f;
        end = Mathf.Min(end, spectrum.Length);
        if (start >= end) return 0f;

        float total = 0f;
        for (int i = start; i < end; i++)
        {
            total += spectrum[i];
        }
        return total;
    }

    /// <summary>
    /// A source counts as live only when it is enabled, playing and not silent over its first 32
    /// output samples of channel 0. Only then is its spectrum fetched into musicSpectrum.
    /// </summary>
    private bool TryGetSampleData(AudioSource src)
    {
        if (src == null || !src.enabled || !src.isPlaying)
        {
            return false;
        }

        src.GetOutputData(musicSampleBuffer, 0);
        float energy = 0f;
        for (int i = 0; i < 32; i++)
        {
            energy += Mathf.Abs(musicSampleBuffer[i]);
        }
        if (energy <= 0.0001f)
        {
            return false;
        }

        src.GetSpectrumData(musicSpectrum, 0, FFTWindow.BlackmanHarris);
        return true;
    }

    /// <summary>
    /// Prefers a playing source from AudioDynamicLevel. Otherwise it takes the loudest playing
    /// active source in the scene, and it keeps the previous source when none is playing.
    /// </summary>
    public void RefreshMusicSource()
    {
        if (audioDynamicLevel != null)
        {
            AudioSource pulled = PickFromAudioDynamicLevel(audioDynamicLevel);
            if (pulled != null)
            {
                musicSource = pulled;
                return;
            }
        }

        AudioSource[] sources = FindObjectsOfType<AudioSource>();
        AudioSource best = null;
        float bestScore = -1f;
        for (int i = 0; i < sources.Length; i++)
        {
            AudioSource src = sources[i];
            if (src == null || !src.isActiveAndEnabled || !src.isPlaying)
            {
                continue;
            }
            // Looping sources get a 1.5× bonus, so a loop at volume 0.6 scores 0.9 and beats a
            // one-shot at 0.8.
            float score = src.volume * (src.loop ? 1.5f : 1.0f);
            if (score > bestScore)
            {
                bestScore = score;
                best = src;
            }
        }

        if (best != null)
        {
            musicSource = best;
        }
    }

    /// <summary>
    /// Reads the three sources from private or public fields by name. A playing main loop always
    /// wins, because its bonus of 1 plus a volume in 0..1 cannot be beaten when it is checked
    /// first.
    /// </summary>
    private AudioSource PickFromAudioDynamicLevel(AudioDynamicLevel adl)
    {
        AudioSource intro = GetField<AudioSource>(adl, "introLoop");
        AudioSource transition = GetField<AudioSource>(adl, "transition");
        AudioSource main = GetField<AudioSource>(adl, "mainLoop");

        AudioSource[] candidates = { main, transition, intro };
        AudioSource best = null;
        float bestScore = -1f;
        for (int i = 0; i < candidates.Length; i++)
        {
            AudioSource c = candidates[i];
            if (c == null) continue;
            if (!c.isActiveAndEnabled || !c.isPlaying) continue;
            float score = c.volume + (c == main ? 1.0f : 0f);
            if (score > bestScore) { bestScore = score; best = c; }
        }
        return best;
    }

    /// <summary>
    /// Returns null for a missing instance or field, or for a value that is not of type T.
    /// </summary>
    private static T GetField<T>(object instance, string name) where T : class
    {
        if (instance == null) return null;
        FieldInfo fi = instance.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
        return fi == null ? null : fi.GetValue(instance) as T;
    }

    /// <summary>
    /// Smoothstep. An input of 0.25 gives 0.156 and 0.5 gives 0.5, with zero slope at both ends.
    /// </summary>
    private static float Smooth01(float x)
    {
        x = Mathf.Clamp01(x);
        return x * x * (3f - 2f * x);
    }

    /// <summary>
    /// Uniform in [min, max), drawn from the shared seeded generator.
    /// </summary>
    private static float Rand(System.Random random, float min, float max)
    {
        return min + (max - min) * (float)random.NextDouble();
    }

    private static Color WithAlpha(Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }

    /// <summary>
    /// Mixed is the fallback in PickSpriteForLayer and cycles square, radial and ring by node
    /// index.
    /// </summary>
    public enum BgShapeMode
    {
        Mixed = 0,
        Squares = 1,
        Radials = 2,
        Rings = 3,
        SoftSquares = 4,
        SoftHex = 5,
    }

    /// <summary>
    /// One set of particle systems per movement state. Continuous follows the player, action plays
    /// on dashes and velocity jolts, impact plays on switches, hits and landings, and beat plays on
    /// kick beats.
    /// </summary>
    [Serializable]
    public class StateParticleRig
    {
        [Tooltip("Continuous looping particle system that follows the player while this state is active.")]
        public ParticleSystem continuous;
        [Tooltip("Particle system that plays once per dash / state action.")]
        public ParticleSystem action;
        [Tooltip("Particle system that plays once on impact (state switch flash, ground slam).")]
        public ParticleSystem impact;
        [Tooltip("Particle system that plays once per detected music beat. Optional.")]
        public ParticleSystem beat;
        /// <summary>
        /// In code, the continuous and action systems are turned to the angle of the velocity
        /// direction.
        /// </summary>
        [Tooltip("If true, the action and continuous systems rotate around Z to face opposite the player's current velocity. Use for ZipZap-style diagonal trails.")]
        public bool rotateToVelocity;
    }

    /// <summary>
    /// One band of background nodes. Its values are read live each frame by UpdateBackgroundNodes,
    /// except count, sizeRange, spinRange and swaySpeed, which are sampled only when the background
    /// is built.
    /// </summary>
    [Serializable]
    public class BackgroundLayer
    {
        [Tooltip("Friendly name shown in the inspector. Cosmetic only.")]
        public string name = "Layer";
        [Tooltip("Which sprite shape to use for this layer.")]
        public BgShapeMode shapeMode = BgShapeMode.Mixed;
        /// <summary>
        /// Number of nodes created for this layer. A value of zero or less skips the layer.
        /// </summary>
        [Range(0, 200)] public int count = 20;
        /// <summary>
        /// How much camera travel shifts the layer's wrap offset. 0.1 moves it one tenth as fast as
        /// the camera.
        /// </summary>
        [Range(0f, 1f)] public float parallax = 0.18f;
        public float depth = 8f;
        public Vector2 sizeRange = new Vector2(0.4f, 1.4f);
        [Range(0f, 1f)] public float alpha = 0.18f;
        /// <summary>
        /// Spin rate in degrees per beat-clock second, drawn once per node from this range.
        /// </summary>
        public Vector2 spinRange = new Vector2(-12f, 12f);
        public Vector2 swaySpeed = new Vector2(0.15f, 0.7f);
        /// <summary>
        /// Scales every music term for the layer's nodes: sway, size pump, colour saturation and
        /// alpha flicker.
        /// </summary>
        [Range(0f, 2f)] public float musicReactivity = 1f;
        public Color tint = Color.white;
    }

    /// <summary>
    /// The colours a state resolves to. accent2 is used only as the trail gradient's end colour.
    /// </summary>
    private struct Look
    {
        public Color background;
        public Color accent;
        public Color accent2;
    }

    /// <summary>
    /// Per-node data frozen at build time. seedX sets the horizontal offset and also acts as a
    /// phase for the vertical wobble and base rotation.
    /// </summary>
    private class BgNode
    {
        public Transform transform;
        public SpriteRenderer renderer;
        public BackgroundLayer layer;
        public float seedX;
        public float seedY;
        public float speed;
        public float size;
        public float spin;
        public float phase;
    }

    /// <summary>
    /// Holds a volume parameter object and the reflected members needed to write its value.
    /// </summary>
    private class FloatParamRef
    {
        public object parameter;
        public PropertyInfo valueProp;
        public FieldInfo overrideStateField;
        /// <summary>
        /// Writes the value and then marks the parameter as overridden, so the volume applies the
        /// new value instead of its default.
        /// </summary>
        public void Set(float v)
        {
            if (parameter == null || valueProp == null) return;
            valueProp.SetValue(parameter, v);
            if (overrideStateField != null) overrideStateField.SetValue(parameter, true);
        }
    }
}
