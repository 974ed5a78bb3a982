using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Plays the UI hover and click sounds on pointer enter and click, each with its own switch.
/// Nothing plays when no UIAudioManager exists.
/// </summary>
public class UIButtonSounds : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
{
    [SerializeField] private bool playHoverSound = true;
    [SerializeField] private bool playClickSound = true;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (playHoverSound && UIAudioManager._ != null)
            UIAudioManager._.PlayHover();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (playClickSound && UIAudioManager._ != null)
            UIAudioManager._.PlayClick();
    }
}
