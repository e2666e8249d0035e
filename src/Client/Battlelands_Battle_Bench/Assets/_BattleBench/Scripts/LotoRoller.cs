/*
 * Runs the lottery wheel by building a long horizontal strip of cell copies, scrolling it through
 * an eight-cell window and granting what stops under the centre slot. prepareCells rebuilds the
 * strip, records each usable id with its weight and picture, and picks the winner before the spin
 * starts. spinTheWheel then eases the offset to a distance that lands on that winner, and
 * showCurrentWheel redraws the window each frame. grantThePrize plays the reward animation,
 * updates the loto ticket or time state in storage, and clears spinning at the very end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class LotoRoller : MonoBehaviour {
    public Transform winTarget;
    public Transform winStartPlace;
    public string winMessage;

    public GameObject[] cells;
    public float offset;

    /// <summary>
    /// Winning id chosen in prepareCells; spinTheWheel reads it, so it must be set before the
    /// coroutine starts.
    /// </summary>
    string winPowid;
    List<GameObject> boxes = new List<GameObject>();

    /// <summary>
    /// Usable ids mapped to their draw weight, in the order they were first met.
    /// </summary>
    Dictionary<string, int> actives = new Dictionary<string, int>();
    /// <summary>
    /// Only ids found in powerupMeta get a picture here, so grantOnePowerup can only show those
    /// ids.
    /// </summary>
    Dictionary<string, GameObject> activePic = new Dictionary<string, GameObject>();
    public float width = 0;


    /// <summary>
    /// Stays true until grantThePrize has finished every reward animation.
    /// </summary>
    public bool spinning = false;

    void Start () {
        prepareCells();
        showCurrentWheel();
	}

    public void SpinTheWheel() {
            spinning = true;
            // Rebuilds the strip and draws a new winner before the coroutine reads winPowid.
            prepareCells();

            StartCoroutine("spinTheWheel");
            Sound.Play("slotStarts",1f);
    }

    void Update () {
	
	}

    void addCell(int num, GameObject go) {
        go.transform.SetParent(transform, true);
        go.transform.localPosition = new Vector3(num * width - offset, 0, 0);
        boxes.Add(go);
    }

    /// <summary>
    /// Returns the id's position in the enumeration order of actives, or 0 if the id is absent.
    /// </summary>
    private int indexOfActivePowerId(string winPowid) {
        int i = 0;
        foreach(KeyValuePair<string, int> el in actives) {
            if (el.Key == winPowid)
                return i;
            i ++;
        }
        return 0;
    }

    private int indexOfPowerId(string winPowid) {
        for (int i = 0; i < this.cells.Length; i ++) {
            string pid = this.cells[i].GetComponent<LotoCell>().powerupId;
            if (pid == winPowid)
                return i;
        }
        return 0;
    }

    IEnumerator spinTheWheel() {
        // Counts whole cells to travel. For example, with 5 actives, width 1, winner index 2 and a
        // random part of 0.5, distance is 100 - 4 + 2 + 0.5 = 98.5, so floor gives 98 and the
        // centre slot 98 + 4 = 102 is 20 full cycles plus 2. That is the winner if the strip
        // repeats every actives.Count boxes in that order.
        float distance = (width * actives.Count * 20) - (4 * width)  + ( indexOfActivePowerId(winPowid) * width + gameUtils.RandomFloatInRange(width / 5, width - width / 5));
        float rectime = distance / 10f;
        float stime = Time.time;
        float toffset = 0;
        string current = showCurrentWheel();
        while (true) {
            toffset = Time.time - stime;
            if (toffset > rectime)
                break;

            // Multiplying by 10 undoes the division in rectime, so the eased value finishes near
            // distance.
            offset = Mathfx.Hermite(0, rectime, (toffset / rectime)) * 10;
            current = showCurrentWheel();
            yield return null;
        }
        // Snaps to the exact distance, because the loop stops at a frame boundary.
        offset = distance;
        current = showCurrentWheel();
        Sound.Play("slotStops", 1f);

        StartCoroutine( grantThePrize(current));
    }

    IEnumerator grantThePrize(string current)
    {
        StorageManager sm = StorageManager.GetInstance();
        if (current != "jackpot")
        {
            winMessage = App.text("loto_you_won") + GLOBALS.powerupMeta[current].name + ".";
            yield return StartCoroutine(grantOnePowerup(current));
        }
        else
        {
            winMessage = App.text("loto_you_won") + "Jackpot!";
            // A jackpot grants one of each active id other than the jackpot itself, one after
            // another.
            foreach (KeyValuePair<string, int> active in actives)
            {
                if (active.Key != "jackpot") {
                    yield return StartCoroutine(grantOnePowerup(active.Key));
                }
            }
        }
        // A stored loto time of -1 is replaced with 0 and no ticket is used; otherwise one ticket
        // is used, never going below 0.
        if (sm.GetLotoTime() == -1)
        {
            sm.SetLotoTime(0);
        }
        else {
            int num = sm.GetLotoTicketNum();
            num = num > 0 ? num - 1 : 0 ;
            sm.SetLotoTicketNum(num);
        }

        Session.communicationManager.sendSyncLotoTime();
        spinning = false;
    }

    IEnumerator grantOnePowerup (string current){
        GameObject winGO = activePic[current];
        GameObject copy = (GameObject)Instantiate(winGO);
        copy.transform.position = winStartPlace.position;

        // The copy flies to the target over 1s, shrinks to zero from 0.9s to 1.1s, and is
        // destroyed at 1.2s, after which the powerup is added.
        HOTween.To(copy.transform, 1f, "position", winTarget.transform.position, false, EaseType.EaseInCubic, 0);
        HOTween.To(copy.transform, 0.2f, "localScale", Vector3.zero, false, EaseType.EaseInCubic, 0.9f);
		yield return new WaitForSeconds (0.4f);
		Sound.Play ("winShot", 1f);
		yield return new WaitForSeconds (0.8f);
        Destroy(copy);
        FinanceManager.AddPowerup(current, 1);
        yield return null;
    }

    /// <summary>
    /// Lays out the eight-cell window from offset and returns the id in the centre slot.
    /// </summary>
    string showCurrentWheel() {
        int i_width = Mathf.FloorToInt(offset / width);
        // pr_width is the part of the first visible cell still showing. For example, offset 2.25
        // and width 1 give i_width 2 and pr_width 0.75.
        float pr_width = 1 - ( offset - (width * i_width)) / width;

        for (int i = 0; i < boxes.Count; i ++) {
            boxes[i].transform.localPosition = new Vector3(i * width - offset,0, 0);
            if (i < i_width)
                boxes[i].SetActive(false);
            else if (i == i_width)
            {
                boxes[i].SetActive(true);
                boxes[i].transform.localScale = new Vector3(pr_width, 1, 1);
                // Shrinking the cell and shifting it right by half the lost width keeps its right
                // edge in place, so it appears clipped on the left.
                boxes[i].transform.localPosition = new Vector3(i * width - offset + (width / 2f) * (1 - pr_width), 0, 0);
            }
            else if (i == i_width + 8)
            {
                // The last slot gets the opposite fraction (0.25 in the example), so the window
                // always spans exactly eight cell widths.
                pr_width = 1 - pr_width;
                boxes[i].SetActive(true);
                boxes[i].transform.localScale = new Vector3(pr_width, 1, 1);
                boxes[i].transform.localPosition = new Vector3(i * width - offset - (width / 2f) * (1 - pr_width), 0, 0);
            }
            else if (i > i_width + 8)
                boxes[i].SetActive(false);
            else {
                boxes[i].SetActive(true);
                boxes[i].transform.localScale = new Vector3(1, 1, 1);
            }
        }

        transform.localScale = new Vector3(1, 1, 1);
        return boxes[i_width + 4].GetComponent<LotoCell>().powerupId;
    }

    /// <summary>
    /// Places copies of the cell prefabs in repeated passes until 300 boxes exist. Ids in
    /// powerupMeta are kept only if visible and addable. Ids missing from powerupMeta are always
    /// kept but get no picture.
    /// </summary>
    void prepareCells() {
        if (boxes.Count != 0)
        {
            foreach (GameObject box in boxes)
                Destroy(box);
            
            boxes.Clear();
        }

        actives.Clear();
        activePic.Clear();

        StorageManager sm = StorageManager.GetInstance();

        GameObject newbox;
        int count = 300;

        while (count > 0) {
            for (int i = 0; i < cells.Length; i++) {
                newbox = (GameObject)Instantiate(cells[i]);
                LotoCell cell = newbox.GetComponent<LotoCell>();
                string powerId = cell.powerupId;
                if (GLOBALS.powerupMeta.ContainsKey(powerId)) {
                    if (FinanceManager.IsPowerupVisible(powerId) && FinanceManager.IsPowerupAvailableToAdd(powerId, 1)) {
                        count--;
                        addCell(i, newbox);
                        if (!actives.ContainsKey(powerId)) {
                            actives.Add(powerId, cell.factor);
                            activePic.Add(powerId, cell.powerupPic);
                        }
                    }
                    else
                        Destroy(newbox);
                }
                else {
                    if (!actives.ContainsKey(powerId)) {
                        actives.Add(powerId, cell.factor);
                    }
                    addCell(i, newbox);
                    count--;
                }
            }
        }

        // Wraps the offset into a single cycle so the next spin starts from a small value at the
        // same visual position.
        if (offset != 0)
            offset = offset % (width * actives.Count);

        winPowid = calculatePowId();
    }

    /// <summary>
    /// Weighted draw: each id is listed as many times as its factor, so factors a=1 and b=3 give b
    /// a 3-in-4 chance.
    /// </summary>
    string calculatePowId() {
        List<string> powLine = new List<string>();

        foreach(KeyValuePair<string, int> el in actives) {
            for (int i = 0; i < el.Value;i ++) {
                powLine.Add(el.Key);
            }
        }
        gameUtils.Shuffle<string>(powLine);

        // The integer Random.Range excludes the upper bound, so the index always falls inside the
        // list.
        int krand = Random.Range(0, powLine.Count);

        return powLine[krand];
    }
}
