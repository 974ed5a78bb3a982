using UnityEngine;

public class EnemyBounce : MonoBehaviour
{
    private BoxCollider2D collider;
    public bool isStrict = false;
    // Start is called before the first frame update
    void Start()
    {
        collider = GetComponent<BoxCollider2D>();
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if (other.GetComponent<PlayerMovement>() != null) {
            // Non-strict enemies bounce the player on any touch; strict ones only while it is
            // dashing.
            if (!isStrict) {
                other.GetComponent<PlayerMovement>().enemyHit();
                return;
            }

            if (other.GetComponent<PlayerMovement>().inDash) {
                other.GetComponent<PlayerMovement>().enemyHit();
            }
        }
    }
}
