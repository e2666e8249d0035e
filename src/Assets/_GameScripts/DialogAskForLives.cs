/*
 * Friends-picker dialog that adds "AskForLives" to its config messages before base setup and, on
 * "send", asks the selected friends for lives, then closes.
 */
using UnityEngine;

public class DialogAskForLives : FriendsSelector
{
	public DialogAskForLives ()
	{
	}

    protected override void Awake()
    {
        dconf.messages.Add("AskForLives");
        base.Awake();
    }

    public override void ButtonClicked(string type)
    {
        if (type == "send")
        {
            Session.NetworkService.AskForLives(shildPanel.GetSelectedUids());
            base.ButtonClicked("closeDialog");
        }
        else
        {
            base.ButtonClicked(type);
        }
    }
}
