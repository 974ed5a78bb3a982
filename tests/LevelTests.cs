/*
 * Drives the Level scene and checks the game's own scripts: the music sweeps at start, death,
 * restart and the return to the menu; the switch gate and the tile generator; death on an obstacle
 * and the stored high score; the dead screen's buttons; the score labels; and the camera follow.
 * Each test clicks Play, then moves time forward with waits, single frames or FramesUntil loops.
 * Private state is read through Field and forced through Host.SetField. Several checks come only
 * after an extra Host.Frame, because the change they look for shows up a frame after the call that
 * causes it.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class LevelTests : GameTest
{
    /// <summary>
    /// Reads an AudioSource field of AudioDynamicLevel._ by its field name: introLoop, transition
    /// or mainLoop.
    /// </summary>
    private static AudioSource Music(string source) => (AudioSource)Field(AudioDynamicLevel._, source);

    /// <summary>
    /// The music mixer's MusicLowPassCutoff. The tests expect 1000 at the end of the death sweep
    /// and 22000 once the level music has fully come in.
    /// </summary>
    private static float Cutoff
    {
        get
        {
            ((AudioMixer)Field(AudioDynamicLevel._, "musicMixer")).GetFloat("MusicLowPassCutoff", out float cutoff);
            return cutoff;
        }
    }

    private static bool Dead => (bool)Field(Player, "playerDead");

    private static string Text(string name) => Find<TextMeshProUGUI>(name).text;

    /// <summary>
    /// Each sweep is checked at 1.5 s, where the value must lie strictly between its end points,
    /// and again at 3.1 s, where it must have reached its end. A sweep that finishes before 1.5 s
    /// fails, and so does one that runs past 3.1 s.
    /// </summary>
    [Fact]
    public void LevelMusicRevealsSchedulesSweepsOnDeathRestartsAndReturns()
    {
        Do("click Play", "wait 1.5");
        // At 1.5 s after Play the cutoff must still be rising toward 22000, so it lies strictly
        // inside the range.
        Assert.InRange(Cutoff, 1001f, 21999f);
        Do("wait 1.6");
        Assert.Equal(1f, Music("introLoop").pitch);
        Assert.Equal(22000f, Cutoff);
        // Once the transition and main loop are playing, the intro stops looping. The log taken
        // over the next 3 s must show the intro ending before the transition starts, and the
        // transition ending before the main loop starts.
        Assert.False(Music("introLoop").loop);
        Assert.True(Music("transition").isPlaying && Music("mainLoop").isPlaying);
        string heard = Printed("wait 3");
        Assert.True(heard.IndexOf("Intro ends") < heard.IndexOf("Transition starts"));
        Assert.True(heard.IndexOf("Transition ends") < heard.IndexOf("MainLoop starts"));

        // After the death, the main loop and transition slow down together with equal pitch.
        // Within 3.1 s both have stopped, and the intro loops again at pitch 0.5 with the cutoff
        // back at 1000.
        FramesUntil(() => Dead);
        Host.Run(1.5f);
        Assert.InRange(Music("mainLoop").pitch, 0.01f, 0.99f);
        Assert.Equal(Music("mainLoop").pitch, Music("transition").pitch);
        Host.Run(1.6f);
        Assert.False(Music("mainLoop").isPlaying || Music("transition").isPlaying);
        Assert.True(Music("introLoop").isPlaying && Music("introLoop").loop);
        Assert.Equal(0.5f, Music("introLoop").pitch);
        Assert.Equal(1000f, Cutoff);

        // Restart raises the intro's pitch from 0.5 back to 1 over the same window, then starts
        // the level loops again.
        Do("click Restart", "wait 1.5");
        Assert.InRange(Music("introLoop").pitch, 0.51f, 0.99f);
        Do("wait 1.6");
        Assert.Equal(1f, Music("introLoop").pitch);
        Assert.Equal(22000f, Cutoff);
        Assert.True(Music("transition").isPlaying && Music("mainLoop").isPlaying);

        FramesUntil(() => Dead);
        // Lets the death sweep reach its end (pitch 0.5) before the menu is opened.
        Host.Run(3.1f);
        // Menu music is stored as off, so the intro stays at volume 0 while its pitch still moves
        // from 0.5 up to the menu's 0.75.
        PlayerPrefs.SetInt("MainMenuMusic", 0);
        Do("click MainMenu", "wait 1.5");
        Assert.Equal(0f, Music("introLoop").volume);
        Assert.InRange(Music("introLoop").pitch, 0.51f, 0.74f);
        Do("wait 1.6");
        Assert.Equal(0.75f, Music("introLoop").pitch);
    }

    /// <summary>
    /// The first JumpDash tile appears at (30, 8) and the camera background ends on the gate's
    /// colour. Entering JumpDash again then spawns a tile 40 units further on.
    /// </summary>
    [Fact]
    public void SwitchGateSetsModeBlendsBackgroundAndSpawnsTheNextTile()
    {
        Do("click Play");
        VFXManager.Instance.ownCameraBackground = false;
        FramesUntil(() => GameObject.Find("JumpDashTile(Clone)") != null);
        Assert.Equal(new Vector3(30f, 8f, 0f), GameObject.Find("JumpDashTile(Clone)").transform.position);
        Host.Run(0.6f);
        Assert.Equal("#314D79", Camera.main.backgroundColor.ToString());

        // Gravity is forced first, so the later return to JumpDash can only come from the player
        // reaching the gate.
        Player.updateState(EplayerMovementState.Gravity);
        Host.Run(0.1f);
        FramesUntil(() => Player.currentState == EplayerMovementState.JumpDash);
        Host.Frame();
        Queue<GameObject> tiles = (Queue<GameObject>)Field(Find<LevelGen>("LevelGenManager"), "lastInstances");
        // The queue then holds the first tile at x 30 and a new one at x 70.
        Assert.Equal(new[] { 30f, 70f }, tiles.Select(t => t.transform.position.x));
    }

    /// <summary>
    /// Calls SpawnNextTile directly, always with 40 and the JumpDashGate transform, and moves the
    /// player by hand to steer the difficulty.
    /// </summary>
    [Fact]
    public void LevelGenPicksTilesByDifficultyDropsOldOnesAndRaisesDifficultyOnly()
    {
        Do("click Play");
        LevelGen gen = Find<LevelGen>("LevelGenManager");
        Queue<GameObject> tiles = (Queue<GameObject>)Field(gen, "lastInstances");
        Transform gate = GameObject.Find("JumpDashGate").transform;
        // At the starting difficulty, which resetAll later shows to be 1, all 20 spawns are
        // JumpDash tiles.
        for (int i = 0; i < 20; i++) gen.SpawnNextTile(40f, gate);
        Assert.All(tiles, t => Assert.Equal("JumpDashTile(Clone)", t.name));

        // Putting the player at x 350 and running 0.05 s is enough for LevelGen to raise the
        // difficulty to 3.
        Player.transform.position = new Vector3(350f, 0f, 0f);
        Host.Run(0.05f);
        Assert.Equal(3, gen.getDifficulty());
        // The queue is capped at 20. One more spawn keeps the count at 20 by dropping the oldest
        // tile, and that tile is gone a frame later; a destroyed object compares equal to null
        // through Unity's overloaded equality.
        GameObject oldest = tiles.Peek();
        gen.SpawnNextTile(40f, gate);
        Assert.Equal(20, tiles.Count);
        Host.Frame();
        Assert.True(oldest == null);

        // Going back to x 150 leaves the difficulty at 3, because it is never lowered. Jumping
        // ahead to x 5000 gives 10.
        Player.transform.position = new Vector3(150f, 0f, 0f);
        Host.Run(0.2f);
        Assert.Equal(3, gen.getDifficulty());
        Player.transform.position = new Vector3(5000f, 0f, 0f);
        Host.Run(0.2f);
        Assert.Equal(10, gen.getDifficulty());

        // Of the 30 spawns at difficulty 2, only the last 20 stay in the queue. Among those,
        // Gravity tiles must appear and ZipZap tiles must not.
        gen.setDifficulty(2);
        for (int i = 0; i < 30; i++) gen.SpawnNextTile(40f, gate);
        Assert.Contains(tiles, t => t.name == "GravityTile(Clone)");
        Assert.DoesNotContain(tiles, t => t.name == "ZipZapTile(Clone)");

        // resetAll empties the queue and puts the difficulty back to 1. With isTutorial forced on,
        // a spawn adds nothing.
        gen.resetAll();
        Assert.Empty(tiles);
        Assert.Equal(1, gen.getDifficulty());
        Host.SetField(gen, "isTutorial", true);
        gen.SpawnNextTile(40f, gate);
        Assert.Empty(tiles);
    }

    /// <summary>
    /// A 10 s run ends on the first obstacle. The test checks every effect of the death: explosion
    /// sound, hidden sprite, a kinematic body at rest, death particles playing while
    /// VFXManager_Particles is gone, the dead screen, the saved best and the slowed music.
    /// </summary>
    [Fact]
    public void ObstacleKillsThePlayerAndTheDeadScreenStoresTheBest()
    {
        Do("click Play");
        string heard = Printed("wait 10");
        Assert.True(Dead);
        Assert.Contains("Explosion starts", heard);
        Assert.False(Find<SpriteRenderer>("Player").enabled);
        Assert.Equal(RigidbodyType2D.Kinematic, Body.bodyType);
        Assert.Equal(Vector2.zero, Body.linearVelocity);
        Assert.True(Find<ParticleSystem>("DeathParticles").isPlaying);
        Assert.Null(GameObject.Find("VFXManager_Particles"));
        Assert.NotNull(GameObject.Find("DeadScreen"));
        int best = PlayerPrefs.GetInt("Score");
        // Both dead-screen labels must show the stored value, so this run's score is the one that
        // was saved.
        Assert.InRange(best, 50, 56);
        Assert.Equal("Score: " + best, Text("DeadScoreText"));
        Assert.Equal("High Score: " + best, Text("DeadHighScoreText"));
        Assert.True(Music("mainLoop").pitch < 1f);
    }

    /// <summary>
    /// A stored best of 500 survives a weaker run. With resetScore forced on, nothing is saved, so
    /// the stored 0 is still 0 after the next death.
    /// </summary>
    [Fact]
    public void HighScoreIsNeitherLoweredNorSavedWithResetScore()
    {
        PlayerPrefs.SetInt("Score", 500);
        Do("click Play", "wait 10");
        Assert.True(Dead);
        Assert.Equal(500, PlayerPrefs.GetInt("Score"));
        Assert.Equal("High Score: 500", Text("DeadHighScoreText"));

        // Score is set to 0 before the restart, so any save of the new run's score would show.
        PlayerPrefs.SetInt("Score", 0);
        Do("click Restart");
        Host.SetField(DeadScreenManager._, "resetScore", true);
        Do("wait 10");
        Assert.True(Dead);
        Assert.Equal(0, PlayerPrefs.GetInt("Score"));
    }

    /// <summary>
    /// simulatePlayerDeath must produce exactly one death line within 0.5 s, not one per frame. The
    /// dead screen's buttons must lead back into the level at x -10, or to the menu.
    /// </summary>
    [Fact]
    public void DeadScreenRestartsTheLevelOrReturnsToTheMenu()
    {
        Do("click Play", "wait 1");
        Host.SetField(DeadScreenManager._, "simulatePlayerDeath", true);
        string printed = Printed("wait 0.5");
        Assert.Single(printed.Split('\n'), line => line.Contains("Player died"));
        Assert.NotNull(GameObject.Find("DeadScreen"));

        Do("click Restart");
        Assert.Equal("Level", Host.activeScene);
        Assert.Equal(-10f, Body.position.x);
        Do("wait 0.5");
        Assert.Null(GameObject.Find("DeadScreen"));
        Assert.InRange(Music("introLoop").pitch, 0.51f, 0.99f);

        Host.SetField(DeadScreenManager._, "simulatePlayerDeath", true);
        // The 0.1 s wait lets the forced death raise the dead screen before MainMenu is clicked.
        Do("wait 0.1", "click MainMenu");
        Assert.Equal("MainMenu", Host.activeScene);
        Assert.NotNull(GameObject.Find("MainPanel"));
        Do("wait 3.1");
        Assert.Equal(0.75f, Music("introLoop").pitch);
    }

    /// <summary>
    /// With a stored best of 20, the score label shows the player's x cut to an integer. Past x 25
    /// that distance exceeds 20, so the high score label follows the score and both labels turn
    /// yellow. Reset brings the score back to 0 and the high score label back to white.
    /// </summary>
    [Fact]
    public void ScoreShowsDistanceAndBestInYellowWhileBeatingIt()
    {
        PlayerPrefs.SetInt("Score", 20);
        Do("click Play", "wait 0.5");
        Assert.Equal("Score: 0", Text("ScoreText"));
        Assert.Equal("High Score: 20", Text("HighScoreText"));
        FramesUntil(() => Body.position.x > 10f);
        Host.Frame();
        Assert.Equal("Score: " + (int)Body.position.x, Text("ScoreText"));
        Assert.Equal(Color.white, Find<TextMeshProUGUI>("ScoreText").color);

        FramesUntil(() => Body.position.x > 25f);
        Host.Frame();
        Assert.Equal("High Score: " + (int)Body.position.x, Text("HighScoreText"));
        Assert.Equal(Color.yellow, Find<TextMeshProUGUI>("ScoreText").color);
        Assert.Equal(Color.yellow, Find<TextMeshProUGUI>("HighScoreText").color);

        Player.Reset();
        Host.Frame();
        Assert.Equal("Score: 0", Text("ScoreText"));
        Assert.Equal(Color.white, Find<TextMeshProUGUI>("HighScoreText").color);
    }

    /// <summary>
    /// The camera must not follow at 0.2 s, and starts once the player reaches its trigger. Its
    /// yOffset is between 0.7 and 1.3 after 0.5 s and reaches 0 after 1.1 s; the camera then sits
    /// within 0.5 of the player's x, at y 0.
    /// </summary>
    [Fact]
    public void CameraStartsFollowingAtTheTriggerAndLowersItsOffset()
    {
        Do("click Play");
        CamFollowScript follow = Find<CamFollowScript>("Main Camera");
        Host.Run(0.2f);
        Assert.False(follow.following);
        FramesUntil(() => follow.following);
        Host.Run(0.5f);
        Assert.InRange(follow.yOffset, 0.7f, 1.3f);
        Host.Run(0.6f);
        Assert.Equal(0f, follow.yOffset);
        Near(Body.position.x, Camera.main.transform.position.x, 0.5f);
        Near(0f, Camera.main.transform.position.y, 0.05f);
    }
}
