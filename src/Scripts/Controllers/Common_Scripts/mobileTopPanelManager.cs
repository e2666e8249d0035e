/*
 * Runs the in-game top panel in two modes held in shortPowerMode: 0 shows the info panels and a
 * single powerup, 1 hides those panels and shows every powerup that can be shown. Start collects
 * the MobilePowerUpManager children of powerupSet. Horizontal swipes, the swipe button and
 * MoveStarted messages switch modes. Each switch zeroes currentScale, so FixedUpdate, which only
 * re-lays out when GLOBALS.screenScaleFactor differs from currentScale, resizes the panel and
 * refreshes panel visibility on its next step.
 */
using UnityEngine;
using System.Collections.Generic;

public class MobileTopPanelManager : MonoBehaviour
{
	public GameObject upperLeftBlock;
	public GameObject lowerLeftBlock;
	public GameObject levelPanel;
	public GameObject quitPanel;
	public GameObject soundPanel;
	public GameObject progressPanel;
	public GameObject targetPanel;
	public RectTransform shortPowerBlock;
	public GameObject powerupSet;
    public GameObject powerupMainBlock;
	List<MobilePowerUpManager> powerups = new List<MobilePowerUpManager>();

	float minPanelY;
	float currentScale;
	/// <summary>
	/// Multiplies GLOBALS.cameraPositionYOffset into extra panel height; powHight is the height
	/// below which the compact left-block layout is used.
	/// </summary>
	float mfactor = 201f;
	float powHight = 178;
	float minPanelYworld = 4.6f;
	Vector2 heightOrigin;
	Vector2 shortPowerBlockOrigin;

	List<Vector3> touchPositions = new List<Vector3>();
	Vector3 fp;
	Vector3 lp;
	float dragDistance;
	public int shortPowerMode;

	// Use this for initialization
	void Start()
	{
		heightOrigin = gameObject.GetComponent<RectTransform>().sizeDelta;
		shortPowerBlockOrigin = shortPowerBlock.sizeDelta;

		// Integer arithmetic: a 1080-pixel-wide screen gives 216 pixels, and 1079 truncates to
		// 215.
		dragDistance = Screen.width*20/100; //distance needed for a swipe - 20% of screen

		// Converts the world height minPanelYworld to a screen y; swipes must end above it.
		minPanelY = Camera.main.WorldToScreenPoint(new Vector3(0, minPanelYworld)).y;
        powerups.Clear();
		foreach(Transform powerSet in powerupSet.transform)
		{
			MobilePowerUpManager g = powerSet.gameObject.GetComponent<MobilePowerUpManager>();
			if(g != null)
			{
				powerups.Add(g);
			}
		}

		//check if no one powerup allowed
        if (!isOneAvailablePowerup())
        {
            upperLeftBlock.SetActive(false);
        }

		showOneSuitablePowerup();
	}

	void OnEnable()
	{
		Messenger<List<GameObject>, int>.AddListener("MoveStarted", onMoveStarted);
	}

	void OnDisable()
	{
		Messenger<List<GameObject>, int>.RemoveListener("MoveStarted", onMoveStarted);
	}

	void onMoveStarted(List<GameObject> chain, int moveLeftParam)
	{
		swipeToRight();
	}

	void Update()
	{
		foreach (Touch t in Input.touches)
		{
			if(t.phase == TouchPhase.Began)
			{
				// A new list for each touch start; only its first and last entries are read when a
				// touch ends.
				touchPositions = new List<Vector3>();
				touchPositions.Add(t.position);
			}
			if(t.phase == TouchPhase.Ended)
			{
				touchPositions.Add(t.position);
				fp = touchPositions[0];
				lp = touchPositions[touchPositions.Count - 1];

				// E.g. with dragDistance 216, a touch from (100, 900) to (400, 950) moves 300
				// across and 50 up, so it swipes right if 950 is above minPanelY.
				if(Mathf.Abs(lp.x - fp.x) > dragDistance && lp.y > minPanelY && Mathf.Abs(lp.x - fp.x) > Mathf.Abs(lp.y - fp.y))
				{//It's a drag
					if(lp.x > fp.x)
					{
						swipeToRight();
					}else
					{
						swipeToLeft();
					}
				}
			}
		}
	}

    public void swipeButtonClicked()
    {
        if (shortPowerMode == 0)
        {
            swipeToLeft();
        }
        else
        {
            swipeToRight();
        }
    }

	void swipeToLeft()
	{
		if(shortPowerMode == 0)
		{
			shortPowerMode = 1;
			currentScale = 0f;

			foreach(MobilePowerUpManager g in powerups)
			{
				g.ShowIfPossible();
			}
		}
	}

	void swipeToRight()
	{
		if(shortPowerMode == 1)
		{
			shortPowerMode = 0;
			currentScale = 0f;
			showOneSuitablePowerup();
		}
	}

	void showOneSuitablePowerup()
	{
		string powerupId = findFirstSuitablePowerup();
		foreach(MobilePowerUpManager g in powerups)
		{
			if(g.PowerUpId != powerupId)
			{
				g.Hide();
			}
			else
			{
				g.ShowIfPossible();
			}
		}
	}

	string findFirstSuitablePowerup()
	{
		// The first powerup is the fallback even when unusable, and it is returned at once if
		// stocked; otherwise the first later one that is suitable and stocked wins. An empty list
		// returns null.
		string result = null;
		foreach(MobilePowerUpManager g in powerups)
		{
			if(result == null)
			{
				result = g.PowerUpId;
				if(FinanceManager.GetPowerup(g.PowerUpId) > 0)
				{
					break;
				}
			}
			else if(g.isSuitableToShow() && FinanceManager.GetPowerup(g.PowerUpId) > 0)
			{
				result = g.PowerUpId;
				break;
			}
		}
		return result;
	}

    bool isOneAvailablePowerup()
    {
        foreach (MobilePowerUpManager g in powerups)
        {
            if (FinanceManager.IsPowerupVisible(g.PowerUpId))
            {
                return true;
            }
        }
        return false;
    }

	void FixedUpdate()
	{
		if(currentScale != GLOBALS.screenScaleFactor)
		{
			currentScale = GLOBALS.screenScaleFactor;

			gameObject.transform.localScale = new Vector3(currentScale * 1f, currentScale * 1f, 1f);
			float nheight = heightOrigin.y + GLOBALS.cameraPositionYOffset*mfactor;
			Vector2 v = new Vector2(heightOrigin.x, nheight);
			gameObject.GetComponent<RectTransform>().sizeDelta = v;

			shortPowerBlock.sizeDelta = new Vector2(shortPowerBlockOrigin.x, shortPowerBlockOrigin.y + GLOBALS.cameraPositionYOffset*mfactor);
			// Panel visibility is refreshed only here, which is why mode switches reset
			// currentScale.
			levelPanel.SetActive(shortPowerMode == 0);
			quitPanel.SetActive(shortPowerMode == 0);
			soundPanel.SetActive(shortPowerMode == 0);
			progressPanel.SetActive(shortPowerMode == 0);
			targetPanel.SetActive(shortPowerMode == 0);

			// E.g. heightOrigin.y 150 and offset 0.1 give 150 + 20.1 = 170.1, below 178, so the
			// compact layout is used.
			if(nheight < powHight)
			{
                if (isOneAvailablePowerup())
                {
                    upperLeftBlock.SetActive(true);
                }
				lowerLeftBlock.SetActive(true);
				powerupMainBlock.SetActive(false);
			}
			else
			{
				upperLeftBlock.SetActive(false);
				lowerLeftBlock.SetActive(false);
				if(isOneAvailablePowerup())
				{
					powerupMainBlock.SetActive(true);
				}
			}
		}
	}
}
