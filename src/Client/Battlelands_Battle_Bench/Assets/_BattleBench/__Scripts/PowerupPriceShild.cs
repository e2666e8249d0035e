/*
 * Fills one price panel from a price-list entry and, when clicked, reports its id through a stored
 * callback. init must run before panelIsClicked, because the callback is assigned only there.
 */
using UnityEngine;
using TMPro;

public class PowerupPriceShild : MonoBehaviour {
    public int id;
    public TextMeshProUGUI price;
    public TextMeshProUGUI pack;
    public GameObject SelectionBox;
    public GameObject checkBox;
    public GameObject discountImage;
    public TextMeshProUGUI discount;

    System.Action<int> callback;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void panelIsClicked() {
        callback.Invoke(id);
    }

    public void init(int id, PriceListItem pli, System.Action<int> callback) {
        this.id = id;
        price.text = "$" + pli.price;
        pack.text = pli.pack.ToString();
        SetSelected(pli.isDefault);
        this.callback = callback;

        if (pli.discount != 0) {
            discountImage.SetActive(true);
            // A discount of 15 gives the text "-15%".
            discount.text = "-" + pli.discount + "%";
        }
        else {
            discountImage.SetActive(false);
        }
    }

    public void SetSelected(bool flag) {
        SelectionBox.SetActive(flag);
        checkBox.SetActive(flag);
    }
}
