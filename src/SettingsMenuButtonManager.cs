/*
 * Forwards a button click to the shared main menu manager with this button's configured settings
 * type.
 */
using UnityEngine;

public class SettingsMenuButtonManager : MonoBehaviour
{
    [SerializeField] private MainMenuManager.SettingsButtons buttonType;

    public void ButtonClicked() {
        MainMenuManager._.SettingsButtonClicked(buttonType);
    }
}
