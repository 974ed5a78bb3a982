/*
 * Combines three movement modes for one player body behind a single button: ZipZap flies
 * diagonally up or down, Gravity flips the sign of gravity, and JumpDash jumps from the ground or
 * air-dashes. currentState can be changed at any time through updateState. FixedUpdate compares it
 * with lastState and runs the matching Init method once, on the first step of a new mode, before
 * that mode's tick. Death freezes the body and stops all ticking until Reset. Each physics step
 * also raises the level generator's difficulty from the distance travelled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.InputSystem;

public class PlayerMovement : MonoBehaviour
{
    [SerializeField]private SpriteRenderer playerSprite;
    [SerializeField] private AudioSource deathExplosionSFX;
    [SerializeField] private ParticleSystem deathParticles;
    
    [Header("References")]
    public LayerMask groundLayer;
    private bool hasDash;
    private bool inEnemyHit;
    public bool inDash;
    private Rigidbody2D rb;
    
    //Zig-Zag Specific Variables
    [SerializeField] public float forwardSpeed = 5f;
    [SerializeField] public float diagonalY = 4f;
    /// <summary>
    /// Toggled on every press in every mode, so its value carries over into a later mode; ZipZap
    /// and Gravity read it as up versus down.
    /// </summary>
    private bool flapHeld;
    
    [SerializeField] public float minY = -3.00f;
    [SerializeField] public float maxY = 3.0f;
    
    //Gravity Specific Variables
    [SerializeField] public float gravityForce = 3f;
    [SerializeField] public float maxYSpeed = 7f;
    private bool lastHeld;
    
    //JumpDash Variables
    public float jumpSpeed = 5f;
    public float dashSpeed = 7f;
    public float dashDuration = 0.5f; // seconds
    
    private Coroutine _dashCoroutine;
    private Coroutine _dashUnlockCoroutine;
    
    //Input Setup
    private IA_Player inputActions;
    private System.Action<InputAction.CallbackContext> oneBtnPerformed;
    private TrailRenderer trail;
    
    public EplayerMovementState currentState = EplayerMovementState.JumpDash;
    /// <summary>
    /// Set to currentState at the end of each FixedUpdate; a difference means a mode change arrived
    /// since the last step.
    /// </summary>
    private EplayerMovementState lastState = EplayerMovementState.JumpDash;
    private LevelGen levelGenScript;
    private GameObject vfxObj;
    public float SpawnOffset;
    
    /// <summary>
    /// While true, FixedUpdate and jumpInput do nothing.
    /// </summary>
    private bool playerDead = false;
    /// <summary>
    /// Captured in Start so Reset can undo the infinite trail time set in PlayerDied.
    /// </summary>
    private float originalTrailTime = 1.0f;
    
    /// <summary>
    /// Back to x = -10 in JumpDash mode, alive. InitJumpDash runs at once, since a player already
    /// in JumpDash shows FixedUpdate no state change.
    /// </summary>
    public void Reset() {
        StartCoroutine(TeleportRoutine(new Vector2(-10, 0)));
        updateState(EplayerMovementState.JumpDash);
        InitJumpDash();
        playerDead = false;
        playerSprite.enabled = true;
        // PlayerDied set the trail time to infinity and disabled the trail; this restores both.
        trail.time = originalTrailTime;
        trail.enabled = true;
        vfxObj.SetActive(true);
    }

    private IEnumerator TeleportRoutine(Vector2 newPosition) {
        trail.emitting = false;
        trail.Clear();

        transform.position = newPosition;

        // optional: wait one frame for trail to settle
        yield return null;

        trail.emitting = true;
        // The level is rebuilt only after the one-frame wait, once the body already sits at the
        // start position.
        levelGenScript.resetAll();
    }

    private void OnEnable() {
        inputActions.PlayerMap.Enable();
        // Each press toggles flapHeld in every mode, but jumps or dashes only in JumpDash.
        inputActions.PlayerMap.OneBtn.performed += oneBtnPerformed = ctx => {
            flapHeld = !flapHeld; 
            
            if (currentState == EplayerMovementState.JumpDash) {
                jumpInput();
            }
        }; 
    }
    
    // The handler goes with the enable, so a re-enabled player has one, not two.
    private void OnDisable() {
        inputActions.PlayerMap.Disable();
        inputActions.PlayerMap.OneBtn.performed -= oneBtnPerformed;
    }

    private void Awake() {
        trail = GetComponent<TrailRenderer>();
        rb = GetComponent<Rigidbody2D>();
        // Gravity stays zero until an Init method sets the mode's body type and gravity.
        rb.gravityScale = 0;
        inputActions = new IA_Player();
        // Keeps the first FixedUpdate from treating the inspector-chosen mode as a change, since
        // Start already ran its Init.
        lastState = currentState;
        
        // Requires objects named LevelGenManager and VFXManager_Particles in the scene.
        levelGenScript = GameObject.Find("LevelGenManager").GetComponent<LevelGen>();
        
        vfxObj = GameObject.Find("VFXManager_Particles");
        
    }
    
    void Start()
    {
        switch (currentState) {
            case EplayerMovementState.ZipZap:
                InitZipZap();
                break;
            case EplayerMovementState.Gravity:
                InitGravity();
                break;
            case EplayerMovementState.JumpDash:
                InitJumpDash();
                break;
        }
        // Read once here, before any death changes the trail time.
        originalTrailTime = trail.time;
    }

    private void FixedUpdate() {
        if (playerDead) return;
        bool changed = currentState != lastState;

        switch (currentState) {
            case EplayerMovementState.ZipZap:
                if (changed) InitZipZap();
                ZipZapTick();
                break;
            case EplayerMovementState.Gravity:
                if (changed) InitGravity();
                GravityTick();
                break;
            case EplayerMovementState.JumpDash:
                if (changed) {
                    InitJumpDash();
                }
                MovementJumpTick();
                break;
        }

        lastState     = currentState;
        checkForDifficultyIncrease();
    }

    // INITIALIZERS (called when entering the state)
    void InitGravity() {
        rb.bodyType     = RigidbodyType2D.Dynamic;
        forwardSpeed    = 6f;
        gravityForce    = 2f;
        maxYSpeed       = 7f;
        // A 45 degree tilt is used for both flying modes; JumpDash sets it back to 0.
        transform.rotation = Quaternion.Euler(new Vector3(0, 0, 45));
        
        // Coming from JumpDash, flapHeld is forced true so the new mode starts by rising, whatever
        // the toggle count was.
        if (lastState == EplayerMovementState.JumpDash) {
            flapHeld = true;
        }

    }

    void InitZipZap() {
        rb.bodyType     = RigidbodyType2D.Kinematic;
        forwardSpeed    = 7f;
        diagonalY       = 7f;
        transform.rotation = Quaternion.Euler(new Vector3(0, 0, 45));
        
        if (lastState == EplayerMovementState.JumpDash) {
            flapHeld = true;
        }
    }

    void InitJumpDash() {
        rb.bodyType     = RigidbodyType2D.Dynamic;
        // Only JumpDash uses the rigidbody's own gravity at a fixed scale of 3; Gravity mode
        // rewrites the scale every tick from gravityForce.
        rb.gravityScale = 3f;
        forwardSpeed    = 7f;
        jumpSpeed = 10;
        dashSpeed = 15;
        dashDuration = 0.2f;
        transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        hasDash = true;
        // inDash is reset below because a stopped dash coroutine never reaches its own closing
        // lines.
        if (_dashCoroutine != null) {
            StopCoroutine(_dashCoroutine);
        }
        inDash = false;
    }

    // EACH FRAME LOGIC
    void GravityTick() {
        // Same toggle scheme as GravityMovement: true rises, false falls, and the vertical speed
        // is halved once after each toggle.
        rb.gravityScale    = flapHeld ? -gravityForce : gravityForce;
        rb.linearVelocityX = forwardSpeed;
        rb.linearVelocityY = Mathf.Clamp(rb.linearVelocityY, -maxYSpeed, maxYSpeed);
        float clampedY = Mathf.Clamp(rb.position.y, minY, maxY);
        if (clampedY == minY || clampedY == maxY) {
            rb.linearVelocity = new Vector2(forwardSpeed, 0);
        }
        if (lastHeld != flapHeld) {
            rb.linearVelocity = new Vector2(rb.linearVelocityX, rb.linearVelocityY/2);
        }
        rb.position = new Vector2(rb.position.x, clampedY);
        lastHeld = flapHeld;
    }

    void ZipZapTick() {
        // With diagonalY 7 and forwardSpeed 7, the body moves at (7, 7) when flapHeld is true and
        // at (7, -7) otherwise.
        float targetYVel = flapHeld ? diagonalY : -diagonalY;
        rb.linearVelocity = new Vector2(forwardSpeed, targetYVel);
        // The body is kinematic in this mode, so only the position is clamped; the set velocity
        // keeps pushing into the edge and is clamped again each step.
        float clampedY = Mathf.Clamp(rb.position.y, minY, maxY);
        rb.position = new Vector2(rb.position.x, clampedY);
    }

    void MovementJumpTick() {
        if (!inDash && !inEnemyHit) {
            rb.linearVelocityX = forwardSpeed;
        }
        float clampedY = Mathf.Clamp(rb.position.y, minY, maxY);
        if (clampedY == minY || clampedY == maxY) {
            rb.linearVelocity = new Vector2(forwardSpeed, 0);
        }
        rb.position = new Vector2(rb.position.x, clampedY);
        
        if (isGrounded()) {
            hasDash = true;
            inEnemyHit = false;
        }
    }

    public bool isGrounded() {
        float bottomOfBoxCollider = GetComponent<BoxCollider2D>().bounds.extents.y;
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, bottomOfBoxCollider + 0.1f, groundLayer);
        return hit.collider != null; // Must be grounded prior to jump
    }

    public void enemyHit() {
        inEnemyHit = true;

        if (_dashCoroutine != null) {
            StopCoroutine(_dashCoroutine);
            _dashCoroutine = null;
        }

        inDash = false;
        // With the JumpDash values jumpSpeed 10 and forwardSpeed 7, the knock-back is 12.5 up and
        // 5.25 forward.
        rb.linearVelocityY = jumpSpeed * 1.25f;
        rb.linearVelocityX = forwardSpeed * 0.75f;

        if (_dashUnlockCoroutine != null) {
            StopCoroutine(_dashUnlockCoroutine);
            _dashUnlockCoroutine = null;
        }
        // Restarting the timer means repeated hits keep a single pending refill, due 0.1 s after
        // the last hit.
        _dashUnlockCoroutine = StartCoroutine(UnlockDash(0.1f));
    }
    
    public IEnumerator UnlockDash(float waitTime) {
        float elapsed = 0f;
        while (elapsed < waitTime)
        {
            elapsed += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
        hasDash = true;
    }
    
    public void updateState(EplayerMovementState newState) {
        currentState = newState;
    }

    private void jumpInput()
    {
        // Input is ignored after death even though the handler stays subscribed.
        if (playerDead) return;
        if (isGrounded()) { // normal jump
            rb.linearVelocityY = jumpSpeed;
        } else { // AIR-DASH
            if (hasDash) {
                hasDash = false;
                if (_dashCoroutine != null) {
                    StopCoroutine(_dashCoroutine);
                    _dashCoroutine = null;
                }
                _dashCoroutine = StartCoroutine(DashCoroutine());
            }
        }
    }

    public IEnumerator DashCoroutine() {
        float elapsed = 0f;
        inDash = true;
        while (elapsed < dashDuration)
        {
            elapsed += Time.fixedDeltaTime;
            // With the JumpDash values 15, 7 and 0.2 s, at 0.1 s the forward speed is Lerp(15, 7,
            // 0.5) = 11.
            rb.linearVelocityX = Mathf.Lerp(dashSpeed, forwardSpeed, elapsed / dashDuration);
            rb.linearVelocityY = 0f;
            yield return new WaitForFixedUpdate();
        }
        rb.linearVelocityX = forwardSpeed;
        inDash = false;
        inEnemyHit = false;
    }

    public void PlayerDied() {
        if (_dashCoroutine != null) { 
            StopCoroutine(_dashCoroutine);
        }
        
        // An infinite time keeps existing trail points from expiring; Reset restores the saved
        // time.
        trail.time = Mathf.Infinity;
        trail.enabled = false;
        playerSprite.enabled = false;
        deathParticles.Play();
        // Kinematic with zero velocity holds the body where it died.
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.linearVelocity = Vector2.zero;
        playerDead = true;
        deathExplosionSFX.Play();
        vfxObj.SetActive(false);
    }
    
    private void checkForDifficultyIncrease() {
        // One level per 100 units of x, with negative x counted as 0; x = 250 gives 2, applied
        // only when above the generator's current difficulty.
        int xDifficulty = Mathf.FloorToInt(Mathf.Clamp(transform.position.x,0,Mathf.Infinity) / 100);
        if (xDifficulty > levelGenScript.getDifficulty()) {
            // The stored value is kept between 1 and 10.
            levelGenScript.setDifficulty(Mathf.Clamp(xDifficulty,1,10));
            Debug.Log("NewDifficulty: " + xDifficulty);
        }
    }
}
