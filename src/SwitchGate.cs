/*
 * Switches the player's movement mode when an object carrying PlayerMovement enters the gate's
 * trigger. It then blends the camera background toward a color chosen for the new mode and asks
 * the level generator to spawn the next tile relative to this gate. The blend runs over half a
 * second of frame time, starting from whatever color the camera shows at that moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwitchGate : MonoBehaviour
{
    public EplayerMovementState switchIntoState;
    private LevelGen levelGenScript;
    public float SpawnOffset;

    private void Awake() {
        levelGenScript = GameObject.Find("LevelGenManager").GetComponent<LevelGen>();
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if (other.GetComponent<PlayerMovement>() != null) {
            other.GetComponent<PlayerMovement>().updateState(switchIntoState);
            switchBGColor();
            // SpawnOffset and this gate's transform tell the generator where the next tile goes.
            levelGenScript.SpawnNextTile(SpawnOffset, transform);
        }
    }

    void hideGate() {
        foreach (GameObject child in GetComponents<GameObject>()) {
            child.SetActive(false);
        }
    }

    void switchBGColor() {
        // White is used for any mode with no case below.
        Color newColor = Color.white;
        
        switch (switchIntoState) {
            case EplayerMovementState.ZipZap:
                ColorUtility.TryParseHtmlString("#794E32", out newColor);
                break;
            case EplayerMovementState.Gravity:
                ColorUtility.TryParseHtmlString("#513279", out newColor);
                break;
            case EplayerMovementState.JumpDash:
                ColorUtility.TryParseHtmlString("#314D79", out newColor);
                break;
        }
        
        StartCoroutine(BlendBackground(newColor, 0.5f));
    }

    private IEnumerator BlendBackground(Color targetColor, float duration) {
        Color startColor = Camera.main.backgroundColor;
        float elapsed = 0f;

        while (elapsed < duration) {
            elapsed += Time.deltaTime;
            // With duration 0.5, after 0.25 s the color is halfway between the start and target
            // colors.
            Camera.main.backgroundColor = Color.Lerp(startColor, targetColor, elapsed / duration);
            yield return null;
        }

        Camera.main.backgroundColor = targetColor;
    }

}
