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
                bouncePlayer(other.GetComponent<PlayerMovement>());
                return;
            }

            if (other.GetComponent<PlayerMovement>().inDash) {
                bouncePlayer(other.GetComponent<PlayerMovement>());
            }
        }
    }

    // Bounces the player and lets the visual effects show the impact and hit pause.
    private void bouncePlayer(PlayerMovement player) {
        player.enemyHit();
        if (VFXManager.Instance != null) {
            VFXManager.Instance.NotifyEnemyBounce(transform.position, player.transform.position);
        }
    }
}
