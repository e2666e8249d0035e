/*
 * Runs the board-targeting step of using a powerup. An "ActivatePowerup" message carries a
 * PowerupMeta, which slides the panel in, shows that powerup's text and icon, and sets the static
 * isPowerupModeOn flag. While the flag is set, FixedUpdate reads taps or clicks, raycasts into the
 * board and selects a gem or obstacle. Tapping the same target twice, or pressing Apply, goes
 * through clickedButton("use"), which broadcasts "AddPowerUp" with the selection and spends one
 * owned powerup. Every call to clickedButton closes the panel and clears the selection.
 */
using System;
using UnityEngine;

using TMPro;
using Holoville.HOTween;

/// <summary>
/// Holds what the player has picked as the powerup target. Either selectedGem or selectedItem is
/// set, never both, and selectedType names which one.
/// </summary>
public class SelectedEntity
{
    public string selectedType = string.Empty;
    public Gem selectedGem = null;
    public Obstacle selectedItem = null;
};

public class ApplyPowerupManager : MonoBehaviour
{
    /// <summary>
    /// Static, so other scripts can see that targeting is in progress. It is set by ActivatePowerup
    /// and cleared only by clickedButton.
    /// </summary>
    public static bool isPowerupModeOn = false;

    public GameObject ApplyButton;
    public GameObject content;

    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI instructionText;

    public GameObject closeButton;

    /// <summary>
    /// Parallel to powerupIds: the icon at index i belongs to the id at index i.
    /// </summary>
    public GameObject[] powerupItems;
    public string[] powerupIds;

    public RectTransform panel;
    CanvasGroup canvasGroup;

    PowerupMeta meta;
    /// <summary>
    /// Starts at 0, so the first FixedUpdate always applies the current scale factor.
    /// </summary>
    float currentScale = 0;
    float mfactor = 201.0f;

    SelectedEntity selectedEntity = new SelectedEntity();

    /// <summary>
    /// Touches are accepted only if their ray origin is within 0 to 4.2 in x and 0 to 5.2 in y, in
    /// world units.
    /// </summary>
    Vector2 workAreaLimit = new Vector2(4.2f, 5.2f);

    void Awake()
    {
        content.SetActive(false);

        canvasGroup = GetComponent < CanvasGroup>();

        if (canvasGroup != null)
        {
            // The panel ignores input until a powerup is activated, so the board behind it still
            // gets taps.
            canvasGroup.blocksRaycasts = false;
        }
    }

    void OnEnable()
    {
        Messenger<object>.AddListener("ActivatePowerup", ActivatePowerup);
    }

    void OnDisable()
    {
        Messenger<object>.RemoveListener("ActivatePowerup", ActivatePowerup);
    }

    void ActivatePowerup(object data)
    {
        isPowerupModeOn = true;

        if (canvasGroup != null)
        {
            canvasGroup.blocksRaycasts = true;
        }

        RectTransform cont = content.GetComponent<RectTransform>();

        if (cont != null)
        {
            // The content starts 200 units above its resting place and HOTween slides it back to
            // zero over 0.3 seconds.
            cont.anchoredPosition = new Vector2(0, 200);
            content.SetActive(true);

            HOTween.To(cont, 0.3f, "anchoredPosition", new Vector2(0, 0));
        }
        else
        {
            content.transform.localPosition = new Vector3(0, 500, 0);
            content.SetActive(true);

            HOTween.To(content.transform, 0.3f, "localPosition", new Vector3(0, 0, 0));
        }

        // The cast throws if the message carries anything other than a PowerupMeta.
        meta = (PowerupMeta)data;

        string msg = meta.desc_bundle;
        descriptionText.text = App.text(msg);

        string powid = meta.powerupId;
        showPowerupIcon(powid);

        string instr = meta.instruction_bundle;
        if (instr != null)
        {
            instructionText.text = App.text(instr);
        }

        string movePowerupType = meta.type;

        // A "box" powerup needs no target, so Apply is shown at once. Other types show the
        // instruction text until a target is selected.
        if (movePowerupType == "box")
        {
            ApplyButton.SetActive(true);
            instructionText.gameObject.SetActive(false);
        }
        else
        {
            ApplyButton.SetActive(false);
            instructionText.gameObject.SetActive(true);
        }
    }

    void FixedUpdate()
    {
        if (currentScale != GLOBALS.screenScaleFactor)
        {
            currentScale = GLOBALS.screenScaleFactor;

            if (panel != null)
            {
                content.transform.localScale = new Vector3(1, 1, 1) * currentScale;

                // The panel height grows with the camera offset. For example, an offset of 0.5
                // gives 105.2 + 0.5 * 201 = 205.7.
                float height = 105.2f + GLOBALS.cameraPositionYOffset * mfactor;

                Vector2 size = new Vector2(405, height);
                panel.sizeDelta = size;
            }
            else
            {
                gameObject.transform.localScale = new Vector3(1, 1, 1) * currentScale;
            }
        }

        if (isPowerupModeOn)
        {
        Vector3 origin = Vector3.zero;

        // A mouse click is converted to world space without the work-area check that touches get.
        if (Input.GetMouseButtonDown(0))
        {
            origin = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }


        // Only touches that have just begun and fall inside workAreaLimit count. If several
        // qualify, the last one wins and replaces any mouse point.
        if (Input.touchCount != 0)
        {
            Touch[] touch = Input.touches;

            foreach (Touch t in touch)
            {
                Ray ray1 = Camera.main.ScreenPointToRay(t.position);

                if (t.phase != TouchPhase.Began) continue;
                if (ray1.origin.x < 0.0f) continue;
                if (ray1.origin.x >= workAreaLimit.x) continue;

                if (ray1.origin.y < 0.0f) continue;
                if (ray1.origin.y >= workAreaLimit.y) continue;

                origin = ray1.origin;
            }
        }

        // Vector3.zero means that no input arrived this frame, so a point exactly at the world
        // origin is ignored.
        if (origin != Vector3.zero)
        {
                RaycastHit2D[] hits = new RaycastHit2D[3];
                // The ray goes up to 20 units along this object's forward axis. Only the first of
                // up to three hits is examined.
                Physics2D.RaycastNonAlloc(origin, gameObject.transform.forward, hits, 20.0f);

            int hitNum = 0;

            if (hits[hitNum].rigidbody == null)
            {
                return;
            }

                App.log(hits[hitNum].rigidbody.gameObject.name);

                if (hits[hitNum].rigidbody.gameObject.tag == "gem")
            {
                        Gem gg = hits[hitNum].rigidbody.gameObject.GetComponent<Gem>();

                        if (isAllowToReplaceGem(gg, meta.powerupId))
                        {
                            unselectAll();

                            selectedEntity.selectedType = "gem";

                            // unselectAll clears the highlight but keeps the reference, so a
                            // second tap on the same gem applies the powerup at once.
                            if (selectedEntity.selectedGem == gg)
                            {
                                clickedButton("use");
                                return;
                            }
                            else
                            {
                                selectedEntity.selectedGem = gg;
                                selectedEntity.selectedItem = null;

                                selectedEntity.selectedGem.Select();

                                showUseButton();
                            }
                        }
                }
                else if (hits[hitNum].rigidbody.gameObject.tag == "obstacle")
                {
                    // Only the "ax" powerup can target obstacles. For any other powerup, tapping
                    // an obstacle does nothing.
                    if (meta.powerupId == "ax")
                    {
                        unselectAll();

                        selectedEntity.selectedType = "obstacle";

                        if (selectedEntity.selectedItem == hits[hitNum].rigidbody.gameObject.GetComponent<Obstacle>())
                        {
                            clickedButton("use");
                            return;
                        }
                        else
                        {
                            selectedEntity.selectedItem = hits[hitNum].rigidbody.gameObject.GetComponent<Obstacle>();
                            selectedEntity.selectedGem = null;
                            selectedEntity.selectedItem.Select();

                            showUseButton();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Decides whether a gem is a valid target. "ax" also accepts gems that react to explosions.
    /// "gibrid" accepts tied or removable gems whose color is not "any". Every other powerup
    /// accepts removable gems only.
    /// </summary>
    bool isAllowToReplaceGem(Gem cgem, string powid)
    {
        if (powid == "ax")
        {
            return cgem.isRemovable() || cgem.isExplodeSensible();
        }
        if (powid == "gibrid")
        {
            return (cgem.stage == "tied" || cgem.isRemovable()) && cgem.color != "any";
        }

        return cgem.isRemovable();
    }

    void showUseButton()
    {
        ApplyButton.SetActive(true);
        instructionText.gameObject.SetActive(false);
    }

    void unselectAll()
    {
        if (selectedEntity.selectedGem != null)
        {
            selectedEntity.selectedGem.Unselect();
        }
        if (selectedEntity.selectedItem != null)
        {
            selectedEntity.selectedItem.Unselect();
        }
    }

    /// <summary>
    /// Any name other than "use" only closes the panel. "use" broadcasts and spends a powerup only
    /// if a price-list item exists for the powerup and the player owns at least one.
    /// </summary>
    public void clickedButton(string name)
    {
        if (name == "use")
        {
            PriceListItem pl = PriceList.FindOneItemByPowerupId(meta.powerupId);

            if (pl != null)
            {
                int num = FinanceManager.GetPowerup(meta.powerupId);

                if (num > 0)
                {
                    Messenger<PriceListItem, object>.Broadcast("AddPowerUp", pl, selectedEntity);
                    FinanceManager.SubPowerup(meta.powerupId, 1);
                }
            }
        }

        if (canvasGroup != null)
        {
            canvasGroup.blocksRaycasts = false;
        }

        content.SetActive(false);
        isPowerupModeOn = false;

        unselectAll();
        // A fresh object is used so that the next activation does not start with an old target.
        selectedEntity = new SelectedEntity();
    }

    /// <summary>
    /// powid must be present in powerupIds. Otherwise IndexOf returns -1 and the indexing fails
    /// after all the icons have already been hidden.
    /// </summary>
    private void showPowerupIcon(string powid)
    {
        int powIndex = System.Array.IndexOf(powerupIds, powid);

        foreach (GameObject o in powerupItems)
        {
            o.SetActive(false);
        }

        powerupItems[powIndex].SetActive(true);
    }
}
