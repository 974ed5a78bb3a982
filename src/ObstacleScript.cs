/*
 * Kills the player on trigger contact: when an enabled obstacle is touched by an object carrying
 * PlayerMovement, it notifies that player, the death screen manager and the level music manager,
 * then resets the camera background color. Start finds both managers by object name, so objects
 * with those names must exist in the scene.
 */
using UnityEngine;

public class ObstacleScript : MonoBehaviour
{
    private BoxCollider2D collider;
    private Color defaultColor;
    [SerializeField] private bool isEnabled = true;
    private DeadScreenManager deadScreenManager;
    private AudioDynamicLevel audioDynamicLevelManager;

    // Start is called before the first frame update
    void Start()
    {
        ColorUtility.TryParseHtmlString("#314D79", out defaultColor);
        collider = GetComponent<BoxCollider2D>();
        deadScreenManager = GameObject.Find("GameManager").GetComponent<DeadScreenManager>();
        audioDynamicLevelManager = GameObject.Find("LevelMusicManager").GetComponent<AudioDynamicLevel>();
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if (!isEnabled) {
            return;
        }
        
        if (other.GetComponent<PlayerMovement>() != null) {
            other.GetComponent<PlayerMovement>().PlayerDied();
            deadScreenManager.PlayerDied();
            audioDynamicLevelManager.PlayerDied();
            
            Camera.main.backgroundColor = defaultColor;
        }
    }
}
