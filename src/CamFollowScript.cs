/*
 * Moves the camera toward a target each late frame once following is switched on. Horizontal
 * motion is smoothed toward the target plus xOffset. Vertical position is the fixed yOffset unless
 * followY is set. Switching follow on also eases yOffset to 0 over one second of physics steps.
 */
using System.Collections;
using UnityEngine;


public class CamFollowScript : MonoBehaviour
{

    public GameObject followTarget;                     // The object to follow
    public float yOffset = 2f;
    public float xOffset = 0f;
    public bool following = false;
    private bool followY = false;
    private Coroutine _yStartAdjust;

    private Transform initialTransform;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
    }

    private void Awake()
    {
        initialTransform = transform;
    }

    private void Reset()
    {
        transform.position = initialTransform.position;
        yOffset = 2f;
        followY = true;
    }
    // LateUpdate is called once per frame
    void LateUpdate()
    {
        if (!followTarget)
        {
            return;
        }

        if (!following)
        {
            return;
        }

        float targetX = followTarget.transform.position.x + xOffset;
        float targetY = followTarget.transform.position.y + yOffset;
        // The factor is deltaTime × 20: at 60 fps about 0.33 of the gap closes each frame, and
        // frames of 0.05 s or longer snap to the target because Lerp clamps to 1.
        float smoothedX = Mathf.Lerp(transform.position.x, targetX, Time.deltaTime * 20f);
        float smoothedY = Mathf.Lerp(transform.position.y, targetY, Time.deltaTime * 20f);

        // With followY off, yOffset is used as the world y, not as an offset from the target; z
        // stays at −10.
        transform.position = new Vector3(smoothedX, (followY ? smoothedY : yOffset), -10);
    }

    public void SetFollowState(bool newState)
    {
        following = newState;
        _yStartAdjust = StartCoroutine(YStartAdjustCoroutine());
    }

    public IEnumerator YStartAdjustCoroutine()
    {
        float elapsed = 0f;
        float oldY = yOffset;
        float endYOffset = 0;
        float duration = 1f;
        while (elapsed < duration)
        {
            // Advances one fixed step per physics tick; at a 0.02 s step this is 50 steps.
            elapsed += Time.fixedDeltaTime;
            yOffset = Mathf.Lerp(oldY, endYOffset, elapsed / duration);
            yield return new WaitForFixedUpdate();
        }
        yOffset = endYOffset;
    }
}
