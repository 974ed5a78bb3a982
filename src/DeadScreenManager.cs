using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Shows the dead screen, records the best score and routes restart or menu buttons.
/// </summary>
public class DeadScreenManager : MonoBehaviour
{
    public static DeadScreenManager _;

    [SerializeField] private bool debugMode;
    [SerializeField] private bool resetScore;
    [SerializeField] private bool simulatePlayerDeath;
    [SerializeField] private string mainMenuSceneName = "MainMenu"; // Fallback name

    [SerializeField] private GameObject deadScreenContainer;
    [SerializeField] private TextMeshProUGUI scoreText;
    [SerializeField] private TextMeshProUGUI highScoreText;

    public enum DeadScreenButtons
    {
        restart,
        mainMenu
    }

    private ScoreScript ScoreScript;
    private AudioDynamicLevel audioDynamicLevelManager;

    private void Awake()
    {
        // The kept music manager, not a reloaded scene's duplicate that destroys itself. Before any
        // has woken, the active object named exactly LevelMusicManager is the one that will be kept.
        audioDynamicLevelManager = AudioDynamicLevel._ != null ? AudioDynamicLevel._ : GameObject.Find("LevelMusicManager").GetComponent<AudioDynamicLevel>();
        ScoreScript = GetComponent<ScoreScript>();

        // A second instance logs an error but stays alive; the first one keeps handling calls.
        if (_ == null) _ = this;
        else Debug.LogError("There are more than 1 DeadScreenManager's in the scene");
    }

    private void Start()
    {
        deadScreenContainer.SetActive(false);
    }

    private void Update()
    {
        // Debug: set the flag to simulate player death
        if (simulatePlayerDeath)
        {
            // Cleared first so the simulated death fires only once per flag set.
            simulatePlayerDeath = false;
            PlayerDied();
        }
    }

    // Called when player health is 0 or player falls off map
    public void PlayerDied()
    {
        DebugMessage("Player died – showing Dead Screen");
        UpdateScoreDisplay();
        deadScreenContainer.SetActive(true);
        // Read before any save so the comparison uses the previous best.
        int currentHighScore = PlayerPrefs.GetInt("Score", 0);
        // Index 0 of getScores is the current score, index 1 the high score.
        int finalScore = ScoreScript.getScores()[0];

        // Don't save high score if reset
        if (resetScore) return;

        if (currentHighScore < finalScore)
        {
            PlayerPrefs.SetInt("Score", finalScore);
            PlayerPrefs.Save();
        }
    }

    // Updates score labels with current score and high score
    private void UpdateScoreDisplay()
    {
        int currentScore = ScoreScript.getScores()[0];
        int currentHighScore = ScoreScript.getScores()[1];

        if (scoreText != null)
        {
            scoreText.text = "Score: " + currentScore.ToString();
            // Only scoreText is checked; highScoreText is assumed assigned alongside it.
            highScoreText.text = "High Score: " + currentHighScore.ToString();
        }
        else
        {
            Debug.LogWarning("scoreText is not assigned in DeadScreenManager");
        }
    }

    public void SetScore(int score)
    {

    }

    // Handles button clicks from dead screen buttons
    public void DeadScreenButtonClicked(DeadScreenButtons buttonClicked)
    {
        DebugMessage("Button Clicked: " + buttonClicked.ToString());

        switch (buttonClicked)
        {
            case DeadScreenButtons.restart:
                RestartGame();
                break;

            case DeadScreenButtons.mainMenu:
                GoToMainMenu();
                break;

            default:
                Debug.LogError("Button clicked that wasn't implemented in DeadScreenManager");
                break;
        }
    }

    // Reloads the current scene
    private void RestartGame()
    {
        DebugMessage("Restarting game...");
        // Reloading the active scene; the persistent music object is not reloaded, so its audio is
        // restarted next.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        audioDynamicLevelManager.Restart();
    }

    // Loads the main menu scene
    private void GoToMainMenu()
    {
        DebugMessage("Returning to Main Menu...");
        SceneManager.LoadScene(mainMenuSceneName);
        audioDynamicLevelManager.ToMainMenu();

    }

    private void DebugMessage(string message)
    {
        if (debugMode) Debug.Log(message);
    }

}
