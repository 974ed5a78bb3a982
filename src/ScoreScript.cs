/*
 * Shows the player's x position, floored at 0, as the current score, and the highest value seen as
 * the high score, which starts from the saved Score preference. Both texts turn yellow once the
 * score passes the high score and return to white whenever the player is left of x = 0.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreScript : MonoBehaviour
{
    private float highScore;
    private float currentScore;
    private GameObject player;
    
    [SerializeField] private TextMeshProUGUI scoreText;
    [SerializeField] private TextMeshProUGUI highScoreText;

    private void Awake() {
        player = GameObject.Find("Player");
        highScore = PlayerPrefs.GetInt("Score", 0);
    }

    void Update() {
        currentScore = Mathf.Clamp(player.transform.position.x, 0 , float.MaxValue);
        
        if (currentScore > highScore) {
            highScore = currentScore;
            scoreText.color = Color.yellow;
            highScoreText.color = Color.yellow;
        }
        
        scoreText.text = "Score: " + ((int)currentScore);
        highScoreText.text = "High Score: " + ((int)highScore);

        if (player.transform.position.x < 0) {
            scoreText.color = Color.white;
            highScoreText.color = Color.white;
        }
    }

    public int[] getScores() {
        // Both values are truncated toward zero, so x = 12.9 reports 12.
        return new int[] { (int)currentScore, (int)highScore };
    }
}
