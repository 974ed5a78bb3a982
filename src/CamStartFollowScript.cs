/*
 * A 2D trigger that turns on camera following when an object carrying PlayerMovement enters it.
 */
using UnityEngine;

public class CamStartFollowScript : MonoBehaviour
{
    [SerializeField]
    private GameObject Camera;
    private CamFollowScript camFollowScript;

    private void Awake()
    {
        // The assigned camera object must carry a CamFollowScript.
        camFollowScript = Camera.GetComponent<CamFollowScript>();
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.GetComponent<PlayerMovement>() != null)
        {
            camFollowScript.SetFollowState(true);
        }

    }
}
