using UnityEngine;

public class UIMainMenuResetScore : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Zeroes the "Score" key that ScoreScript loads as the high score.
    /// </summary>
    public void resetScore() {
        PlayerPrefs.SetInt("Score", 0);
        PlayerPrefs.Save();
    }
}
