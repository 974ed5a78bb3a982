/*
 * Moves a 2D rigidbody forward at a fixed speed, and a single button flips the sign of its gravity
 * scale so that each press switches the body between rising and falling. Awake caches the
 * components and builds the input actions before OnEnable subscribes to them. FixedUpdate then
 * applies speed, vertical limits and band clamping on every physics step. Reset teleports the body
 * to x = -10 through a coroutine that hides the trail during the jump.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.InputSystem;

public class GravityMovement : MonoBehaviour
{

    [SerializeField] public float forwardSpeed = 5f;
    [SerializeField] public float minY = -3.00f;
    [SerializeField] public float maxY = 3.0f;
    [SerializeField] public float gravityForce = 3f;
    /// <summary>
    /// Toggled by each OneBtn performed event rather than tracking whether the button is held; true
    /// makes gravity negative, so the body rises.
    /// </summary>
    private bool flapHeld;
    [SerializeField] public float maxYSpeed = 7f;

    private Rigidbody2D rb;
    
    /// <summary>
    /// Value of flapHeld at the previous physics step, used to detect a toggle.
    /// </summary>
    private bool lastHeld;
    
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
        // The lambda is kept in a field so OnDisable can remove the same delegate it added.
        inputActions.PlayerMap.OneBtn.performed += oneBtnPerformed = ctx => { flapHeld = !flapHeld; }; 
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

    void FixedUpdate()
    {
        rb.gravityScale = flapHeld ? -gravityForce : gravityForce ;
        rb.linearVelocityX = forwardSpeed;
        rb.linearVelocityY = Mathf.Clamp(rb.linearVelocityY, -maxYSpeed, maxYSpeed);
        float clampedY = Mathf.Clamp(rb.position.y, minY, maxY);
        // Touching either band edge zeroes the vertical speed; with maxY 3, a body at y 3.4 is
        // clamped to 3 and stops rising.
        if (clampedY == minY || clampedY == maxY) {
            rb.linearVelocity = new Vector2(forwardSpeed, 0);
        }
        if (lastHeld != flapHeld) {
            // On the step after a toggle the vertical speed is halved, so a reversal starts from
            // half the old momentum.
            rb.linearVelocity = new Vector2(rb.linearVelocityX, rb.linearVelocityY/2);
        }
        rb.position = new Vector2(rb.position.x, clampedY);
        lastHeld = flapHeld;
    }
}
