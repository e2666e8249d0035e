/*
 * Sends the QuitLevel message on press, unless ShadowManager is active.
 */
using UnityEngine;

public class MobileQuitButton : MonoBehaviour
{


    public void QuitButtonPressed()
    {
        if (!ShadowManager.IsActive)
        {
            Messenger.Broadcast("QuitLevel");
        }
    }
}
