/*
 * Shows a purchase dialog for one powerup. initParam fills the title, description and icon from a
 * PowerupMeta, then builds two price shields from the price list items for that powerup and marks
 * one as selected. The buy button sends the selected item to the payment manager and locks input
 * while it waits. paymentCallback then either grants the pack and closes through "quit", or shows
 * the error and slides the info panel down. Activate stores the callback that receives every
 * non-buy button name and the success result.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Holoville.HOTween;

public class DialogBuyPowerup: HelpDialogManager {

    public GameObject SelectShildPrefab;
    public GameObject ShildPlace1;
    public GameObject ShildPlace2;

    public TextMeshProUGUI title;
    public TextMeshProUGUI discription;
    public Button button0;
    public TextMeshProUGUI button1Text0;
    public GameObject[] powerupItems;
    public string[] powerupIds;
    public GameObject loading;
    public GameObject infoPanel;
    public TextMeshProUGUI errorMessage;

    /// <summary>
    /// The shields are created once, on the first initParam, and reused by later calls.
    /// </summary>
    private PowerupPriceShild shild0;
    private PowerupPriceShild shild1;
    private List<PriceListItem> items;
    private bool waitingMode;
    /// <summary>
    /// Index 0 or 1 into items. It starts from the default flag and changes with shield clicks.
    /// </summary>
    private int selected;
    private Action<string> dialogCallback;
    private DialogConfData dconf;
    /// <summary>
    /// The item is captured when buy is pressed, so the payment result is applied to the item that
    /// was actually sent for payment.
    /// </summary>
    private PriceListItem pl;

    /// <summary>
    /// The config is built here and registered with the base class in Awake.
    /// </summary>
    public DialogBuyPowerup() {
        this.dconf = new DialogConfData {
            name = "BuyPowerup",
            onScene = new List<string> {
                "level"
            },
            priority = 1,
            messages = new List<string> {
                "BuyPowerup"
            },
            actions = new Dictionary<string, List<string>> {
                {
                    "escape",
                    new List<string>{
                        "closeDialog"
                    }
                },
                {
                    "quit",
                    new List<string>{
                        "closeDialog"
                    }
                }
            }
        };
    }

    /// <summary>
    /// Each instance is parented without keeping its world position, then its position is zeroed
    /// and its scale reset so it sits exactly on its placeholder.
    /// </summary>
    void initShilds() {
        GameObject priceShild1 = (GameObject)Instantiate(SelectShildPrefab);
        priceShild1.transform.SetParent(ShildPlace1.transform, false);
        priceShild1.transform.localPosition = Vector3.zero;
        priceShild1.transform.localScale = new Vector3(1, 1, 1);
        this.shild0 = priceShild1.GetComponent<PowerupPriceShild>();

        GameObject priceShild2 = (GameObject)Instantiate(SelectShildPrefab);
        priceShild2.transform.SetParent(ShildPlace2.transform, false);
        priceShild2.transform.localPosition = Vector3.zero;
        priceShild2.transform.localScale = new Vector3(1, 1, 1);
        this.shild1 = priceShild2.GetComponent<PowerupPriceShild>();
    }

    public void initParam(object data) {
        this.loading.SetActive(false);
        // Throws InvalidCastException unless data is a PowerupMeta.
        PowerupMeta powerup = (PowerupMeta)data;
        string id = powerup.powerupId;
        string name = powerup.name;
        string levelNum = powerup.unlockLevel.ToString();
        string desc = powerup.desc_bundle;

        title.text = name;
        this.discription.text = App.text(desc);

        // powerupIds and powerupItems are parallel arrays. All icons are hidden, then the icon at
        // the matching id's index is shown; an unknown id leaves none visible.
        foreach (GameObject obj in this.powerupItems) {
            obj.SetActive(false);
        }
        int index = Array.FindIndex(this.powerupIds, (item) => item == id);

        if (index > -1) {
            this.powerupItems[index].SetActive(true);
        }

        List<PriceListItem> items = PriceList.FindManyItemByPowerupId(id);

        this.initPriceShilds(items);
    }


    /// <summary>
    /// Needs at least two items, and only the first two are shown.
    /// </summary>
    private void initPriceShilds(List<PriceListItem> items) {
        this.items = items;
        if (this.shild0 == null) {
            this.initShilds();
        }

        // Keeps exactly one default, and the flags are changed on the list items themselves. If
        // both or neither are flagged, the first wins. For example, [true,true] becomes
        // [true,false] and selects 0, while [false,true] is left as is and selects 1.
        if ((items[0].isDefault && items[1].isDefault) || (items[0].isDefault == false && items[1].isDefault == false)) {
            items[0].isDefault = true;
            items[1].isDefault = false;
        }

        this.selected = (items[0].isDefault == true) ? 0 : 1;

        // Each shield reports its own index back through this callback.
        this.shild0.init(0, items[0], (int num) => {
            this.shildClicked(num);
        });
        this.shild1.init(1, items[1], (int num) => {
            this.shildClicked(num);
        });
    }

    private void shildClicked(int num) {
        // Selection is frozen while a payment is in progress.
        if (this.waitingMode) {
            return;
        }

        this.selected = num;

        this.shild0.SetSelected(this.selected == 0);
        this.shild1.SetSelected(this.selected == 1);
    }

    void Awake() {
        this.SetDialogConfig(this.dconf);
        this.button0.gameObject.SetActive(true);
    }

    /// <summary>
    /// One switch for the pending-payment state: it disables buy, blocks shield clicks and shows
    /// the loading object.
    /// </summary>
    public void setWaitingMode(bool flag) {
        this.button0.interactable = !flag;
        this.waitingMode = flag;
        this.loading.SetActive(flag);
    }

    public void buttonClick(string name) {
        // Any click first resets the info panel to y = 0, undoing the slide-down left by a failed
        // payment.
        Vector3 pos = this.infoPanel.transform.localPosition;
        pos.y = 0;
        this.infoPanel.transform.localPosition = pos;
        if (name == "buy") {
            this.pl = this.items[this.selected];
            this.setWaitingMode(true);
            Session.communicationManager.Logger("Player clicked PlayOn button on the OutOfMoves Dialog.", 3);
            // The reply arrives in paymentCallback, which clears waiting mode.
            PaymentManager.GetInstance().Pay(this.pl, this.paymentCallback);

        } else {
            this.dialogCallback(name);
        }
    }

    private void paymentCallback(PaymentData pd) {
        this.setWaitingMode(false);
        App.log("Code = " + pd.code);
        // Code 0 is treated as success. Any other code is a failure, and pd.message is shown.
        if (pd.code == 0) {
            Sound.Play("addMoves");
            // Grants the purchased powerup pack, then closes through the "quit" action, which the
            // config maps to closeDialog.
            FinanceManager.AddPowerup(pl.powerUpId, pl.pack);
            this.dialogCallback("quit");
        } else {
            Sound.Play("heartLose");
            this.errorMessage.text = pd.message;
            Vector3 local = infoPanel.transform.localPosition;
            local.y = 0.0f;
            infoPanel.transform.localPosition = local;

            // The panel is snapped to y = 0 first, so the 0.5 s tween always runs from 0 to -220,
            // even after repeated failures.
            Vector3 targetPos = new Vector3(local.x, -220f, local.z);
            HOTween.To(infoPanel.transform, 0.5f, "localPosition", targetPos);
        }
    }

    public override void Activate(Action<string> callback) {
        base.Activate(callback);
        this.dialogCallback = callback;
        gameObject.SetActive(true);
        // The dialog is centred and scaled to zero width and height before the showHelpDialog
        // coroutine starts. The coroutine is looked up by name on this component.
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        gameObject.transform.localScale = new Vector3(0, 0, 1);
        StartCoroutine("showHelpDialog");
    }

    public override void Diactivate() {
        base.Diactivate();
        gameObject.SetActive(false);
    }
}
