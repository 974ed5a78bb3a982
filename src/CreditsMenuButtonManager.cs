/*
 * Forwards a click, with its Inspector-chosen credits button kind, to the main menu manager.
 */
using UnityEngine;

public class CreditsMenuButtonManager : MonoBehaviour
{
    [SerializeField]
    private MainMenuManager.CreditsButtons buttonType;
    public void ButtonClicked()
    {
        MainMenuManager._.CreditsButtonClicked(buttonType);
    }
}
