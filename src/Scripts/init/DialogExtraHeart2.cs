/*
 * Shows the "ExtraHeart2" message on the level scene, and both its escape and quit actions close
 * the dialog and then switch softly to the map. The constructor builds the config, and Awake
 * registers it and creates two buttons that report clicks to the base handler.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogExtraHeart2 :  DialogManager, IDialog
{
    private DialogConfData dconf;
   	public Transform closeDialogButtonPlace;
    public Transform gotItPlace;
  
    public GameObject closeButtonPrefab;
    public GameObject gotItButtonPrefab;

    private GameObject closeButton;
    private GameObject gotItButton;

    public DialogExtraHeart2():base()
    {
        // Built in the constructor so the config already exists when Awake registers it.
        dconf = new DialogConfData {
            name = "extraHeart2",
            onScene = new List<string> { "level" },
            messages = new List<string> { "ExtraHeart2" },
            actions = new Dictionary<string,List<string>>() {
                { "escape", new List<string>() { "closeDialog", "softSwitchToMap" } },
                { "quit", new List<string>() { "closeDialog", "softSwitchToMap" } }
            },
        };
    }

    void Awake()
    {
        SetDialogConfig(dconf);

        // Both buttons share ButtonClicked, and each stored field takes the object initButton
        // returns.
        closeButton = initButton(closeButton, closeButtonPrefab, closeDialogButtonPlace, ButtonClicked);
        gotItButton = initButton(gotItButton, gotItButtonPrefab, gotItPlace, ButtonClicked);      
    }
   
	protected override void Start () {
        base.Start();
	}


    public override void Activate(System.Action<string> callback)
    {
        base.Activate(callback);
    }

    public override void ButtonClicked(string type)
    {
        base.ButtonClicked(type);
    }

    /// <summary>
    /// Explicit interface implementation that returns the inherited config.
    /// </summary>
    DialogConfData IDialog.GetDialogConfig()
    {
        return GetDialogConfig();
    }
}
