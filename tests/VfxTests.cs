/*
 * Play-mode tests that drive the game through the GameTest host and check what VFXManager.Instance
 * applies to the camera, background sprites, particle rigs, player sprite and trail,
 * post-processing volume and score text. Each test clicks Play, then changes mode, position or
 * input and advances simulated time before asserting, so the waits must be long enough for each
 * transition to settle.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class VfxTests : GameTest
{
    private static VFXManager Vfx => VFXManager.Instance;

    /// <summary>
    /// Only enabled SpriteRenderers whose names start with "BG_L" count, and the scene is searched
    /// again on every access, so each count reflects the current frame.
    /// </summary>
    private static SpriteRenderer[] Background => Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name.StartsWith("BG_L") && r.enabled).ToArray();

    private static int BackgroundNodes => Background.Length;

    /// <summary>
    /// Returns the first component of type T in the profile of the "PostVolume" Volume; First
    /// throws if the profile has none.
    /// </summary>
    private static T Post<T>() => Find<Volume>("PostVolume").profile.components.OfType<T>().First();

    [Fact]
    public void EffectsFollowTheModeAndTheDeath()
    {
        Do("click Play", "wait 0.5");
        Assert.Equal(Vfx.jumpDashBackground, Camera.main.backgroundColor);
        Assert.Equal(58, BackgroundNodes);
        Assert.True(Vfx.jumpDashRig.continuous.isPlaying);
        Assert.Same(Vfx.playerJumpDashSprite, Find<SpriteRenderer>("Player").sprite);
        Assert.Equal(0f, Player.transform.rotation.zAngle);

        Vfx.radialSprite = null;
        Player.updateState(EplayerMovementState.Gravity);
        Host.Run(1.5f);
        // Compares formatted strings rather than exact floats, so blended colours only need to
        // match at the printed precision.
        Assert.Equal(Vfx.gravityBackground.ToString(), Camera.main.backgroundColor.ToString());
        Assert.Equal(66, BackgroundNodes);
        Assert.All(Background, r => Assert.True(r.sprite != null && r.sharedMaterial != null));
        Assert.True(Vfx.gravityRig.continuous.isPlaying);
        Assert.False(Vfx.jumpDashRig.continuous.isPlaying);
        Assert.Same(Vfx.playerGravitySprite, Find<SpriteRenderer>("Player").sprite);
        // The player must face along its velocity within 3 degrees; a velocity of (4, 4) gives
        // Atan2 of 45 degrees.
        Near(Mathf.Atan2(Body.linearVelocityY, Body.linearVelocityX) * Mathf.Rad2Deg, Player.transform.rotation.zAngle, 3f);
        Assert.Equal(Color.Lerp(Vfx.gravityAccent, Color.white, 0.45f), Find<TrailRenderer>("Player").colorGradient.colorKeys[1].color);
        Near(-8f, Post<ColorAdjustments>().saturation.value, 0.3f);

        Player.PlayerDied();
        Host.Run(2f);
        Assert.Equal(Vfx.deathBackgroundColor.ToString(), Camera.main.backgroundColor.ToString());
    }

    [Fact]
    public void MomentsShakeZoomAndPause()
    {
        Do("click Play", "wait 1");
        Assert.Equal(5f, Camera.main.orthographicSize);
        // A single press does not start the action rig; the second press does, and also widens the
        // camera past 5.02.
        Host.Press();
        Host.Run(0.1f);
        Assert.False(Vfx.jumpDashRig.action.isPlaying);
        Host.Press();
        Host.Run(0.05f);
        Assert.True(Vfx.jumpDashRig.action.isPlaying);
        Assert.True(Camera.main.orthographicSize > 5.02f);

        Assert.False(Vfx.jumpDashRig.impact.isPlaying);
        FramesUntil(() => Player.isGrounded());
        // The impact rig is checked one frame after the player lands, hence the extra frame.
        Host.Frame();
        Assert.True(Vfx.jumpDashRig.impact.isPlaying);

        Player.updateState(EplayerMovementState.ZipZap);
        Host.Run(0.05f);
        Assert.True(Vfx.zipZapRig.impact.isPlaying);
        Assert.Equal(1f, Time.timeScale);

        Player.Reset();
        // The hit pause is expected two frames after Reset and is expected to end within the next
        // 0.1 seconds.
        Host.Frame();
        Host.Frame();
        Assert.Equal(Vfx.hitPauseScale, Time.timeScale);
        Host.Run(0.1f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void MusicDrivesBandsBeatsPostProcessingAndTheOverlay()
    {
        Do("click Play");
        int kicks = 0;
        // Counts kick beats over 120 frames of music and expects between 2 and 8.
        for (int i = 0; i < 120; i++)
        {
            Host.Frame();
            if (Vfx.kickBeatThisFrame) kicks++;
        }
        Assert.InRange(kicks, 2, 8);
        Assert.True(Vfx.bandSubBass > 0.1f);
        Assert.True(Vfx.jumpDashRig.beat.isPlaying);
        Assert.True(Post<Bloom>().intensity.overrideState);
        Assert.InRange(Post<Bloom>().intensity.value, 0.6f, 1.4f);
        Assert.InRange(Post<ChromaticAberration>().intensity.value, 0.12f, 1f);
        Assert.StartsWith("sub:", Host.drawn[0]);
    }

    [Fact]
    public void ScoreMilestonesPopOnceEachAndTheComboShowsFromTheSecond()
    {
        PlayerPrefs.SetInt("Score", 1000);
        Do("click Play", "wait 0.5");
        Transform score = GameObject.Find("ScoreText").transform;
        // Crossing x 101 pops the score above scale 1.2 and shows no combo label yet; by 0.6
        // seconds the text is white again.
        Player.transform.position = new Vector3(101f, 0f, 0f);
        Host.Run(0.2f);
        Assert.True(score.localScale.x > 1.2f);
        Assert.Null(GameObject.Find("VFXManager_ComboStreakLabel"));
        Host.Run(0.4f);
        Assert.Equal(Color.white.ToString(), Find<TextMeshProUGUI>("ScoreText").color.ToString());

        Player.transform.position = new Vector3(251f, 0f, 0f);
        Host.Run(0.2f);
        TextMeshProUGUI combo = Find<TextMeshProUGUI>("VFXManager_ComboStreakLabel");
        Assert.Equal("x2", combo.text);

        // Going back to 90 and crossing 101 again leaves the combo at x2; only 501 raises it to
        // x3.
        Player.transform.position = new Vector3(90f, 0f, 0f);
        Host.Run(0.3f);
        Player.transform.position = new Vector3(101f, 0f, 0f);
        Host.Run(0.2f);
        Assert.Equal("x2", combo.text);
        Player.transform.position = new Vector3(501f, 0f, 0f);
        Host.Run(0.2f);
        Assert.Equal("x3", combo.text);
    }
}
