/*
 * Controls the main menu as a single instance stored in _. Start leaves only the main panel
 * showing. Each button calls one of the four ButtonClicked methods with its enum value, which
 * switches panels, loads the play scene, opens the website or quits. ShowPanel keeps at most one
 * of the three panels active.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows the main, settings and credits panels and routes the menu buttons.
/// </summary>
public class MainMenuManager : MonoBehaviour
{
    /// <summary>
    /// Holds the first instance to wake. A later one only logs an error and is not stored.
    /// </summary>
    public static MainMenuManager _;

    [SerializeField] private bool debugMode;
    [SerializeField] private string playSceneName = "Level";
    [SerializeField] private string websiteURL;

    [SerializeField] private GameObject mainPanel;
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private GameObject creditsPanel;

    public enum MainMenuButtons
    {
        play,
        settings,
        credits,
        exit
    }

    public enum SettingsButtons
    {
        back
    }

    public enum CreditsButtons
    {
        back
    }

    public enum SocialButtons
    {
        website
    }

    private void Awake()
    {
        // A later instance still runs Start and ShowPanel with its own panels.
        if (_ == null) _ = this;
        else Debug.LogError("There are more than 1 MainMenuManager's in the scene");
    }

    private void Start()
    {
        ShowPanel(mainPanel);
    }

    public void MainMenuButtonClicked(MainMenuButtons buttonClicked)
    {
        DebugMessage("Button Clicked: " + buttonClicked.ToString());

        switch (buttonClicked)
        {
            case MainMenuButtons.play:
                // LoadScene takes effect at the next frame, so this transition call still runs in
                // the menu scene. It needs AudioDynamicLevel._ to be set, or it throws.
                SceneManager.LoadScene(playSceneName);
                AudioDynamicLevel._.PlayRevealTransition();
                break;

            case MainMenuButtons.settings:
                ShowPanel(settingsPanel);
                break;

            case MainMenuButtons.credits:
                ShowPanel(creditsPanel);
                break;

            case MainMenuButtons.exit:
                // Application.Quit does nothing in the editor.
                Application.Quit();
                break;

            // Reached only by an integer cast to a value outside the enum.
            default:
                Debug.LogError("Button clicked that wasn't implemented in MainMenuManager");
                break;
        }
    }

    public void SettingsButtonClicked(SettingsButtons buttonClicked)
    {
        DebugMessage("Button Clicked: " + buttonClicked.ToString());

        switch (buttonClicked)
        {
            case SettingsButtons.back:
                ShowPanel(mainPanel);
                break;

            default:
                Debug.LogError("Button clicked that wasn't implemented in MainMenuManager");
                break;
        }
    }

    public void CreditsButtonClicked(CreditsButtons buttonClicked)
    {
        DebugMessage("Button Clicked: " + buttonClicked.ToString());

        switch (buttonClicked)
        {
            case CreditsButtons.back:
                ShowPanel(mainPanel);
                break;

            default:
                Debug.LogError("Button clicked that wasn't implemented in MainMenuManager");
                break;
        }
    }

    public void SocialButtonClicked(SocialButtons buttonClicked)
    {
        DebugMessage("Button Clicked: " + buttonClicked.ToString());

        switch (buttonClicked)
        {
            case SocialButtons.website:
                Application.OpenURL(websiteURL);
                break;

            default:
                Debug.LogError("Button clicked that wasn't implemented in MainMenuManager");
                break;
        }
    }

    // Shows only the given panel
    private void ShowPanel(GameObject panel)
    {
        // A panel that is none of the three leaves all three hidden.
        mainPanel.SetActive(panel == mainPanel);
        settingsPanel.SetActive(panel == settingsPanel);
        creditsPanel.SetActive(panel == creditsPanel);
    }

    private void DebugMessage(string message)
    {
        if (debugMode) Debug.Log(message);
    }
}
