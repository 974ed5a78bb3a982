using UnityEngine;

/// <summary>
/// Button hook passing its serialized main menu action to MainMenuManager.
/// </summary>
public class MainMenuButtonManager : MonoBehaviour
{
    [SerializeField]
    private MainMenuManager.MainMenuButtons buttonType;
    public void ButtonClicked()
    {
        MainMenuManager._.MainMenuButtonClicked(buttonType);
    }
}
