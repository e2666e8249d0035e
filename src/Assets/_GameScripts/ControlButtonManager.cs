/*
 * Swaps among child visuals to show a clickable button's state and, on click, either broadcasts a
 * named message or passes its type string to a registered callback. SetStatus alone changes state:
 * it hides every visual, then shows the one for the new state. Mouse handlers drive it, and a
 * coroutine reverts a click after 0.3 seconds.
 */
using UnityEngine;
using System.Collections;

public class ControlButtonManager : MonoBehaviour
{
    public bool IsDialogButton = false;
    public GameObject NormalButton;
    public GameObject HoverButton;
    public GameObject ClickedButton;
    public GameObject DisabledButton;
    public GameObject SelectedButton;
    public string sendMessage;
    public string type;

    /// <summary>
    /// Lets a click on a selected button return to Selected rather than Normal; only SetStatus sets
    /// or clears it.
    /// </summary>
    bool isSelected = false;
    ButtonStatus status = ButtonStatus.Normal;

    System.Action<string> callback = null;

    public void SetActionCallback(System.Action<string> callback)
    {
        this.callback = callback;
    }

    void Start()
    {
    }

    void Update()
    {
    }

    void OnMouseUpAsButton()
    {
        Debug.Log("######## Clicking on the button");

        // While ShadowManager reports active, only buttons flagged IsDialogButton respond.
        if ((IsDialogButton == false) && (ShadowManager.IsActive == true))
        {
            return;
        }

        if (status == ButtonStatus.Disabled) return;
        SetStatus(ButtonStatus.Clicked);
        StartCoroutine("backToNormal");

        // An empty type broadcasts sendMessage; any other type goes to the callback set through
        // SetActionCallback.
        if (type == string.Empty)
        {
            Messenger.Broadcast(sendMessage);
        }
        else
        {
            callback(type);
        }
    }

    void OnMouseEnter()
    {
        if ((IsDialogButton == false) && (ShadowManager.IsActive == true))
        {
            return;
        }

        // Hover and exit leave Disabled and Selected alone, so the selected look survives the
        // mouse passing over.
        if (status == ButtonStatus.Disabled || status == ButtonStatus.Selected) return;
        SetStatus(ButtonStatus.Hover);
    }

    void OnMouseExit()
    {
        if ((IsDialogButton == false) && (ShadowManager.IsActive == true))
        {
            return;
        }

        if (status == ButtonStatus.Disabled || status == ButtonStatus.Selected) return;
        SetStatus(ButtonStatus.Normal);
    }

    IEnumerator backToNormal()
    {
        yield return new WaitForSeconds(0.3f);
        // A button disabled during the 0.3 second delay stays disabled; otherwise it returns to
        // Selected if it was selected before the click.
        if (status != ButtonStatus.Disabled)
        {
            if (isSelected)
            {
                SetStatus(ButtonStatus.Selected);
            }
            else
            {
                SetStatus(ButtonStatus.Normal);
            }
        }
    }

    public ButtonStatus GetStatus()
    {
        return status;
    }

    public void SetStatus(ButtonStatus nstatus)
    {
        // Once disabled, only a change to Normal is accepted: Disabled to Hover is dropped, while
        // Disabled to Normal re-enables the button.
        if (status == ButtonStatus.Disabled && nstatus != ButtonStatus.Normal) return;
        status = nstatus;
        NormalButton.SetActive(false);
        HoverButton.SetActive(false);
        ClickedButton.SetActive(false);
        if (DisabledButton != null)
        {
            DisabledButton.SetActive(false);
        }
        if (SelectedButton != null)
        {
            SelectedButton.SetActive(false);
        }

        if (status == ButtonStatus.Normal)
        {
            NormalButton.SetActive(true);
            isSelected = false;
        }

        if (status == ButtonStatus.Hover)
        {
            HoverButton.SetActive(true);
        }

        if (status == ButtonStatus.Clicked)
        {
            ClickedButton.SetActive(true);
        }

        if (status == ButtonStatus.Disabled)
        {
            DisabledButton.SetActive(true);
        }

        if (status == ButtonStatus.Selected)
        {
            SelectedButton.SetActive(true);
            isSelected = true;
        }
    }
}
