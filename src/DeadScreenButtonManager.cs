/*
 * Forwards a click, with its Inspector-chosen button kind, to the dead screen manager.
 */
using UnityEngine;

public class DeadScreenButtonManager : MonoBehaviour
{
    [SerializeField] private DeadScreenManager.DeadScreenButtons buttonType;

    public void ButtonClicked()
    {
        DeadScreenManager._.DeadScreenButtonClicked(buttonType);
    }
}
