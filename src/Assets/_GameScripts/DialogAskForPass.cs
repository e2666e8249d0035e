/*
 * Friends-picker dialog that adds "AskForPass" to its config messages before base setup and, on
 * "send", asks the selected friends for a pass, then closes.
 */
using UnityEngine;

public class DialogAskForPass : FriendsSelector
{
	public DialogAskForPass ()
	{
	}

    protected override void Awake()
    {
        dconf.messages.Add("AskForPass");
        base.Awake();
    }

    public override void ButtonClicked(string type)
    {
        if (type == "send")
        {
            Session.NetworkService.AskForPass(shildPanel.GetSelectedUids());
            base.ButtonClicked("closeDialog");
        }
        else
        {
            base.ButtonClicked(type);
        }
    }
}
