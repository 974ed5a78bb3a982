/*
 * Forwards a button click to the shared main menu manager with this button's configured social
 * type.
 */
using UnityEngine;

public class SocialButtonManager : MonoBehaviour
{
    [SerializeField] private MainMenuManager.SocialButtons buttonType;

    public void ButtonClicked() {
        MainMenuManager._.SocialButtonClicked(buttonType);
    }
}
