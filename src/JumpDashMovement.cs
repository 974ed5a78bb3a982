/*
 * Runs a one-button platformer controller: a press jumps when a short downward raycast finds
 * ground, and otherwise starts a single air dash. The dash coroutine holds vertical speed at zero
 * and eases horizontal speed from dashSpeed down to forwardSpeed. Meanwhile FixedUpdate keeps
 * forward speed, clamps height and refills the dash on landing. enemyHit cancels any dash,
 * launches the body upward and slower forward, and refills the dash after a short delay. The
 * shared flags inDash and inEnemyHit decide whether FixedUpdate may overwrite horizontal speed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.InputSystem;

public class JumpDashMovement : MonoBehaviour
{
    
    [Header("References")]
    public LayerMask groundLayer;
    public float forwardSpeed = 5f;
    public float minY = -4.66f;
    public float maxY = 4.66f;
    
    public float jumpSpeed = 5f;
    public float dashSpeed = 7f;
    public float dashDuration = 0.5f; // seconds
    
    private Rigidbody2D rb;
    /// <summary>
    /// One dash per airborne stretch; refilled by landing or by UnlockDash.
    /// </summary>
    private bool hasDash;
    /// <summary>
    /// Set by enemyHit so FixedUpdate leaves the reduced knock-back speed alone; cleared on landing
    /// or when a dash ends.
    /// </summary>
    private bool inEnemyHit = false;
    public bool inDash = false;
    private Coroutine _dashCoroutine;
    private Coroutine _dashUnlockCoroutine;
    private IA_Player inputActions;
    private System.Action<InputAction.CallbackContext> oneBtnPerformed;
    private TrailRenderer trail;

    // Start is called before the first frame update
    void Start()
    {
    }
    
    public void Reset() {
        StartCoroutine(TeleportRoutine(new Vector2(-10, 0)));
    }

    private IEnumerator TeleportRoutine(Vector2 newPosition) {
        trail.emitting = false;
        trail.Clear();

        transform.position = newPosition;

        // optional: wait one frame for trail to settle
        yield return null;

        trail.emitting = true;
    }

    private void OnEnable() {
        inputActions.PlayerMap.Enable();
        inputActions.PlayerMap.OneBtn.performed += oneBtnPerformed = ctx => { jumpInput(); }; 
    }

    private void OnDisable() {
        inputActions.PlayerMap.Disable();
        inputActions.PlayerMap.OneBtn.performed -= oneBtnPerformed;
    }

    private void Awake() {
        trail = GetComponent<TrailRenderer>();
        rb = GetComponent<Rigidbody2D>();
        inputActions = new IA_Player();
    }

    public bool isGrounded() {
        // Half the collider height; the ray starts at the transform position, so the extra 0.1
        // reaches just past the collider bottom when the pivot is centered.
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
        // With jumpSpeed 5 and forwardSpeed 5 the hit gives 6.25 up and 3.75 forward.
        rb.linearVelocityY = jumpSpeed * 1.25f;
        rb.linearVelocityX = forwardSpeed * 0.75f;

        if (_dashUnlockCoroutine != null) {
            StopCoroutine(_dashUnlockCoroutine);
            _dashUnlockCoroutine = null;
        }
        // Restarting the timer means repeated hits keep a single pending refill.
        _dashUnlockCoroutine = StartCoroutine(UnlockDash(0.1f));
    }
    
    public IEnumerator UnlockDash(float waitTime) {
        float elapsed = 0f;
        while (elapsed < waitTime)
        {
            // Counts in fixed steps, so 0.1 s at a 0.02 s step ends after about five steps.
            elapsed += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
        hasDash = true;
    }
    
    private void jumpInput()
    {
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
            // With dashSpeed 7, forwardSpeed 5 and dashDuration 0.5, after 0.25 s the speed is
            // Lerp(7, 5, 0.5) = 6.
            rb.linearVelocityX = Mathf.Lerp(dashSpeed, forwardSpeed, elapsed / dashDuration);
            rb.linearVelocityY = 0f;
            yield return new WaitForFixedUpdate();
        }
        rb.linearVelocityX = forwardSpeed;
        inDash = false;
        inEnemyHit = false;
    }

    void FixedUpdate() {
        // Forward speed is forced only outside a dash or knock-back, since both set their own
        // horizontal speed.
        if (!inDash && !inEnemyHit) {
            rb.linearVelocityX = forwardSpeed;
        }
        float clampedY = Mathf.Clamp(rb.position.y, minY, maxY);
        if (clampedY == minY || clampedY == maxY)
        {
            rb.linearVelocity = new Vector2(forwardSpeed, 0);
        }
        rb.position = new Vector2(rb.position.x, clampedY);
        
        // Landing refills the dash and ends knock-back.
        if (isGrounded()) {
            hasDash = true;
            inEnemyHit = false;
        }
    }
}
