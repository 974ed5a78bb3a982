/*
 * Checks the level's JumpDash, Gravity and ZipZap movement, enemy bounces and Reset, then the
 * standalone GravityMovement and JumpDashMovement scenes, which run at 5 instead of 7. Each
 * Host.Press is one press of the input, and the tests read its effect on Body at once or after a
 * fixed run of time.
 */
using System.Collections;
using UnityEngine;
using Xunit;

public class MovementTests : GameTest
{
    /// <summary>
    /// A jump sets vy to 10 at once. A second press in the air dashes: vx goes from 7 to about 14.2
    /// and vy is held at 0, so y falls at most 0.15 in 0.1 s. The dash ends within 0.25 s, a third
    /// press before landing does nothing, and after landing jump and dash work again.
    /// </summary>
    [Fact]
    public void JumpDashRunsJumpsAndDashesOncePerAirTime()
    {
        Do("click Play", "wait 1");
        Assert.Equal(7f, Body.linearVelocityX);
        Assert.True(Player.isGrounded());

        Host.Press();
        Assert.Equal(10f, Body.linearVelocityY);
        Host.Run(0.1f);
        float y = Body.position.y;
        Host.Press();
        Assert.True(Player.inDash);
        Near(14.2f, Body.linearVelocityX);
        Host.Run(0.1f);
        Assert.Equal(0f, Body.linearVelocityY);
        Assert.InRange(Body.position.y, y - 0.15f, y);
        Host.Run(0.15f);
        Assert.False(Player.inDash);
        Assert.Equal(7f, Body.linearVelocityX);

        Host.Press();
        Assert.False(Player.inDash);

        FramesUntil(() => Player.isGrounded());
        Host.Press();
        Host.Run(0.1f);
        Host.Press();
        Assert.True(Player.inDash);
    }

    [Fact]
    public void JumpDashStaysInTheBand()
    {
        // A teleport to y 10 is pulled back within 0.05 s to just under 3.
        Do("click Play", "wait 0.5");
        Player.transform.position = new Vector3(0f, 10f, 0f);
        Host.Run(0.05f);
        Assert.InRange(Body.position.y, 2.9f, 3f);
    }

    [Fact]
    public void GravityFlipsOnEachPressAndHalvesVerticalSpeed()
    {
        // Gravity mode runs at 6 with gravity scale -2, so the body rises. Each press flips the
        // sign, and after the second flip the body settles near y 3.
        Do("click Play", "wait 0.5");
        Player.updateState(EplayerMovementState.Gravity);
        Host.Run(0.3f);
        Assert.Equal(-2f, Body.gravityScale);
        Assert.Equal(6f, Body.linearVelocityX);
        Assert.True(Body.linearVelocityY > 0f);

        float vy = Body.linearVelocityY;
        Host.Press();
        FramesUntil(() => Body.gravityScale > 0f, 0.1f);
        Assert.Equal(2f, Body.gravityScale);
        // The expected vy is half the old speed plus one 0.02 s step of gravity at scale 2. For
        // example, vy 4 before the press gives 2 − 9.81 × 2 × 0.02 = 1.6076.
        Near(vy / 2f - 9.81f * 2f * 0.02f, Body.linearVelocityY, 0.001f);

        Host.Press();
        Host.Run(2f);
        Assert.Equal(-2f, Body.gravityScale);
        Assert.InRange(Body.position.y, 2.98f, 3.02f);
    }

    [Fact]
    public void ZipZapMovesDiagonallyAndEachPressFlipsIt()
    {
        // ZipZap makes the body kinematic at (7, 7). A press turns it to (7, -7), and 1 s later y
        // is about -3.
        Do("click Play", "wait 0.5");
        Player.updateState(EplayerMovementState.ZipZap);
        Host.Run(0.1f);
        Assert.Equal(RigidbodyType2D.Kinematic, Body.bodyType);
        Assert.Equal(new Vector2(7f, 7f), Body.linearVelocity);

        Host.Press();
        Host.Run(0.05f);
        Assert.Equal(new Vector2(7f, -7f), Body.linearVelocity);
        Host.Run(1f);
        Near(-3f, Body.position.y, 0.15f);
    }

    [Fact]
    public void EnemyBouncesThePlayerWithAHitPause()
    {
        // The first enemy starts a hit pause with timeScale below 1 and sets the velocity to
        // (5.25, 12.5), which is 0.75 × 7 across and 1.25 × 10 up. timeScale is back to 1 within
        // 0.15 s.
        Do("click Play");
        FramesUntil(() => Time.timeScale < 1f);
        Assert.Equal(12.5f, Body.linearVelocityY);
        Assert.Equal(5.25f, Body.linearVelocityX);
        Host.Run(0.15f);
        Assert.Equal(1f, Time.timeScale);
    }

    /// <summary>
    /// With isStrict set, the first tile's enemy lets a running player pass: no upward kick and no
    /// hit pause up to x 44.
    /// </summary>
    [Fact]
    public void StrictEnemyIgnoresARunningPlayer()
    {
        Do("click Play");
        FramesUntil(() => GameObject.Find("JumpDashTile(Clone)") != null);
        GameObject.Find("JumpDashTile(Clone)").GetComponentInChildren<EnemyBounce>().isStrict = true;
        float highest = 0f;
        FramesUntil(() => { highest = Mathf.Max(highest, Body.linearVelocityY); return Body.position.x > 44f; });
        Assert.True(highest < 1f);
        Assert.Equal(1f, Time.timeScale);
    }

    /// <summary>
    /// The same strict enemy bounces a player that jumps at x 39.3 and dashes 0.04 s later, and the
    /// bounce ends the dash.
    /// </summary>
    [Fact]
    public void StrictEnemyBouncesADashingPlayer()
    {
        Do("click Play");
        FramesUntil(() => GameObject.Find("JumpDashTile(Clone)") != null);
        GameObject.Find("JumpDashTile(Clone)").GetComponentInChildren<EnemyBounce>().isStrict = true;
        FramesUntil(() => Body.position.x >= 39.3f);
        Host.Press();
        Host.Run(0.04f);
        Host.Press();
        FramesUntil(() => Time.timeScale < 1f, 0.5f);
        Assert.Equal(12.5f, Body.linearVelocityY);
        Assert.False(Player.inDash);
    }

    /// <summary>
    /// Reset puts the player at x -10 in JumpDash at once, but the tile queue empties only on the
    /// next frame. After a death, Reset also makes the body dynamic again, running at 7.
    /// </summary>
    [Fact]
    public void ResetSendsThePlayerBackAndClearsTheLevelAFrameLater()
    {
        Do("click Play", "wait 4");
        Player.updateState(EplayerMovementState.Gravity);
        Host.Run(0.2f);
        LevelGen levelGen = Find<LevelGen>("LevelGenManager");
        Assert.Single((ICollection)Field(levelGen, "lastInstances"));

        Player.Reset();
        VFXManager.Instance.NotifyRestart();
        Assert.Equal(-10f, Player.transform.position.x);
        Assert.Equal(EplayerMovementState.JumpDash, Player.currentState);
        Assert.Single((ICollection)Field(levelGen, "lastInstances"));
        Host.Frame();
        Assert.Empty((ICollection)Field(levelGen, "lastInstances"));
        Host.Run(0.2f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(3f, Body.gravityScale);

        Player.PlayerDied();
        Player.Reset();
        Host.Run(0.2f);
        Assert.Equal(RigidbodyType2D.Dynamic, Body.bodyType);
        Assert.Equal(7f, Body.linearVelocityX);
    }

    /// <summary>
    /// GravityMovement starts at gravity scale 3, resting near y -2.5; after one press it settles
    /// near y 3 at scale -3.
    /// </summary>
    [Fact]
    public void StandaloneGravityRunsFlipsAndStaysInTheBand()
    {
        Session.Start("GravityMovement");
        Host.Run(0.5f);
        Assert.Equal(5f, Body.linearVelocityX);
        Assert.Equal(3f, Body.gravityScale);
        Near(-2.5f, Body.position.y, 0.02f);

        Host.Press();
        Host.Run(2f);
        Assert.Equal(-3f, Body.gravityScale);
        Assert.InRange(Body.position.y, 2.98f, 3.02f);
    }

    /// <summary>
    /// JumpDashMovement jumps with vy 5, and its dash ends within 0.6 s and cannot repeat in the
    /// air. enemyHit sets (3.75, 6.25), which is 0.75 and 1.25 times 5. A teleport to y 10 is
    /// pulled back to between 4.6 and 4.66.
    /// </summary>
    [Fact]
    public void StandaloneJumpDashJumpsDashesOnceBouncesAndStaysInTheBand()
    {
        Session.Start("JumpDashMovement");
        JumpDashMovement player = Find<JumpDashMovement>("Player");
        Host.Run(0.5f);
        Assert.Equal(5f, Body.linearVelocityX);

        Host.Press();
        Assert.Equal(5f, Body.linearVelocityY);
        Host.Run(0.1f);
        Host.Press();
        Assert.True(player.inDash);
        Assert.Equal(0f, Body.linearVelocityY);
        Host.Run(0.6f);
        Assert.False(player.inDash);
        Host.Press();
        Assert.False(player.inDash);

        player.enemyHit();
        Assert.Equal(new Vector2(3.75f, 6.25f), Body.linearVelocity);

        player.transform.position = new Vector3(0f, 10f, 0f);
        Host.Run(0.05f);
        Assert.InRange(Body.position.y, 4.6f, 4.66f);
    }
}
