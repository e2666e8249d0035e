/*
 * Drives a mobile HUD panel showing level, score, lives, moves, a score bar with three star
 * markers, and up to two collection targets. UpdateLevelProgress lays out the bar scale and star
 * markers on its first call, then resizes the bar on every call and toggles stars only when the
 * star count changes. InitTargets has to run before ProcessTarget, because it fills the targets,
 * targetPos and targetVal lists that ProcessTarget reads by the same index. ProcessTarget
 * refreshes one target's counter and starts a coroutine that flies a copy of that target's sprite
 * from a world point to its HUD icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MobileProgressPanel : MonoBehaviour, IHUDPanel 
{
	public TMPro.TextMeshProUGUI LevelLabel;
	public TMPro.TextMeshProUGUI ScoreLabel;
	public TMPro.TextMeshProUGUI LivesNumLabel;
	public TMPro.TextMeshProUGUI movesLabel;
	public RectTransform progress;
	public GameObject start1;
	public GameObject start2;
	public GameObject start3;
	public GameObject start1empty;
	public GameObject start2empty;
	public GameObject start3empty;
	public GameObject starParticle;

	public Transform target1;
	public Transform target2;
	public GameObject[] targetCheck;
	public GameObject targetCircle1;
	public GameObject targetCircle2;
	public GameObject targetPanel1;
	public GameObject targetPanel2;
	public TMPro.TextMeshProUGUI target1val;
	public TMPro.TextMeshProUGUI target2val;

	List<Transform> targetPos = new List<Transform>();
	List<TargetData> targets;
	List<TMPro.TextMeshProUGUI> targetVal = new List<TMPro.TextMeshProUGUI>();

	/// <summary>
	/// Bar scale, set once from the first progress data; zero means the bar and stars are not yet
	/// laid out.
	/// </summary>
	float progressMax;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	/// <summary>
	/// Starts at -1 so the first update always applies the star state, even a count of zero.
	/// </summary>
	float currentStars = -1f;

	public void UpdateLevelProgress(LevelProgressData lpd)
	{
		// Example: a star3Score of 1000 gives a progressMax of 1100, so reaching the third star
		// fills about 91% of the bar.
		if(progressMax == 0)
		{
			progressMax = lpd.star3Score*1.1f;
			setupStars(lpd);
		}
		// Maps the score onto a bar width from 0 to 292; with a progressMax of 1100, a score of
		// 550 gives 146. The clamp keeps scores past progressMax inside the bar.
		float width = Mathf.Clamp((float)lpd.currentScore/progressMax*292f, 0f, 292f);
		progress.sizeDelta = new Vector2(width, 58.5f);
		if(currentStars != lpd.stars)
		{
			currentStars = lpd.stars;
			updateStars(lpd.stars);
		}
	}

	/// <summary>
	/// Handles star counts from 0 to 3; any other value changes nothing. Counts from 1 to 3 only
	/// switch on the filled stars up to that count and hide that count's empty marker.
	/// </summary>
	void updateStars(int num)
	{
	
		if(num == 0)
		{
			start1empty.SetActive(true);
			start2empty.SetActive(true);
			start3empty.SetActive(true);
			start1.SetActive(false);
			start2.SetActive(false);
			start3.SetActive(false);
		}
		else if(num == 1)
		{
			start1empty.SetActive(false);
			start1.SetActive(true);
		}
		else if(num == 2)
		{
			start2empty.SetActive(false);
			start1.SetActive(true);
			start2.SetActive(true);
		}
		else if(num == 3)
		{
			start3empty.SetActive(false);
			start1.SetActive(true);
			start2.SetActive(true);
			start3.SetActive(true);
		}

	}

	void setupStars(LevelProgressData lpd)
	{
		// Scales scores to marker x positions so star 3 sits at 262; for example, a star1Score of
		// 300 out of 1000 puts star 1 at 78.6.
		float koef = 262f/lpd.star3Score;
		start1.GetComponent<RectTransform>().anchoredPosition = new Vector2(koef*(lpd.star1Score), 0f);
		start1empty.GetComponent<RectTransform>().anchoredPosition = new Vector2(koef*(lpd.star1Score), 0f);
		start2.GetComponent<RectTransform>().anchoredPosition = new Vector2(koef*(lpd.star2Score), 0f);
		start2empty.GetComponent<RectTransform>().anchoredPosition = new Vector2(koef*(lpd.star2Score), 0f);
		start3.GetComponent<RectTransform>().anchoredPosition = new Vector2(koef*(lpd.star3Score), 0f);
		start3empty.GetComponent<RectTransform>().anchoredPosition = new Vector2(koef*(lpd.star3Score), 0f);
		start1.SetActive(false);
		start2.SetActive(false);
		start3.SetActive(false);
		// Each filled star gets its own particle child, so the effect shows only while that star
		// is active.
		addParticleEffect(start1);
		addParticleEffect(start2);
		addParticleEffect(start3);
	}

	void addParticleEffect(GameObject parent)
	{
		GameObject go = (GameObject)Instantiate(starParticle);
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = new Vector3(21f, -16f, 0f);
		go.SetActive(true);
	}

	int currentLiveNum;
	public void SetLivesNum(int livesNum)
	{
        // The label is rewritten only when the count changes; because currentLiveNum starts at 0,
        // a first call with 0 leaves the label unchanged.
        if (currentLiveNum != livesNum)
        {
            currentLiveNum = livesNum;
			LivesNumLabel.text = livesNum.ToString();
        }
	}

	public void SetLevel(int levelNum)
	{
		LevelLabel.text = levelNum.ToString();
	}

	public void SetScore(int score)
	{
		// The "n0" format adds group separators and no decimals, so 12345 becomes 12,345 in an
		// English culture.
		ScoreLabel.text = score.ToString("n0");
	}

	public void SetMoves(int moves)
	{
		movesLabel.text = moves.ToString();
	}

	/// <summary>
	/// Shows zero, one or two target slots according to the count, then places one icon per target
	/// so that entry i uses slot i in targetVal and targetCheck.
	/// </summary>
	public void InitTargets(List<TargetData> targets)
	{
		this.targets = targets;
		targetPos = new List<Transform>();

		targetCheck[0].SetActive(false);
		targetCheck[1].SetActive(false);

		if(targets.Count == 1)
		{
			targetVal.Add(target1val);
			targetCircle1.SetActive(true);
			targetCircle2.SetActive(false);
			targetPanel1.SetActive(true);
			targetPanel2.SetActive(false);
			target1val.gameObject.SetActive(true);
			target2val.gameObject.SetActive(false);

		}
		else if(targets.Count == 0)
		{
			targetCircle1.SetActive(false);
			targetCircle2.SetActive(false);
			targetPanel1.SetActive(false);
			targetPanel2.SetActive(false);
			target1val.gameObject.SetActive(false);
			target2val.gameObject.SetActive(false);
		}
		else
		{
			targetCircle1.SetActive(true);
			targetCircle2.SetActive(true);
			targetPanel1.SetActive(true);
			targetPanel2.SetActive(true);
			targetVal.Add(target1val);
			targetVal.Add(target2val);
			target1val.gameObject.SetActive(true);
			target2val.gameObject.SetActive(true);
		}
		for(int i = 0; i < targets.Count; i++)
		{
			GameObject pref = targets[i].prefab;
			GameObject go = (GameObject)Instantiate(targets[i].prefab);

			// The first target attaches to target1 and every later one to target2.
			go.transform.parent = i == 0 ? target1 : target2;
			go.transform.position = go.transform.parent.position;
			go.transform.Translate(new Vector3(0.21f, -0.252f, 0f));
			go.transform.localScale = new Vector3(75f*pref.transform.localScale.x, 75f*pref.transform.localScale.y, 1f);
			targetPos.Add(go.transform);
			targetVal[i].text = targets[i].num.ToString();
			targetCheck[i].transform.position = targetVal[i].transform.position;
			// Puts the icon on the HUD sorting layer so it draws with the panel.
			go.GetComponent<SpriteRenderer>().sortingLayerName = "HUD";
			go.GetComponent<SpriteRenderer>().sortingOrder = 1;
		}
	}

	/// <summary>
	/// Finds td by reference in the stored list and treats td.num as the amount still needed; zero
	/// clears the number and shows the check mark.
	/// </summary>
	public void ProcessTarget(TargetData td, Vector2 origin)
	{
		bool completed = false;
		for(int i = 0; i < targets.Count; i++)
		{
			App.log(targetPos[i]);
			if(targets[i] == td)
			{
				if(td.num == 0)
				{
					targetVal[i].text = string.Empty;
					targetCheck[i].SetActive(true);
					completed = true;
				}
				else
				{
					targetVal[i].text = td.num.ToString();
					targetCheck[i].SetActive(false);
				}
				// The completed flag is passed so the sound plays only after the flying copy
				// arrives.
				StartCoroutine(animateTarget(td.prefab, targetPos[i], origin, completed));
			}
		}
	}

	/// <summary>
	/// Each frame, origin moves 5 × deltaTime of the way toward the target, and the target's
	/// position is read again each frame. The loop ends when the distance measured before that step
	/// is below deltaTime, which is about 0.016 at 60 fps.
	/// </summary>
	IEnumerator animateTarget(GameObject prefab, Transform target, Vector2 origin, bool completed = false)
	{
		bool done = false;

		GameObject go = (GameObject)Instantiate(prefab);
		go.transform.position = origin;
		go.transform.localScale = new Vector3(0.75f*prefab.transform.localScale.x, 0.75f*prefab.transform.localScale.y, 1f);
		while(!done)
		{
			// Z is set to -8 on every frame, and the position is set before the yield, so each
			// frame shows the origin from the previous step.
			go.transform.position = new Vector3(origin.x, origin.y, -8f);
			go.GetComponent<SpriteRenderer>().sortingLayerName = "HUD";
			go.GetComponent<SpriteRenderer>().sortingOrder = 1;
			yield return null;
			float dist = Vector2.Distance(target.position, origin);
			origin = Vector2.Lerp(origin, target.position, 5.0f * Time.deltaTime);
			if(dist < Time.deltaTime)
			{
				done = true;
			}
		}

		Destroy(go);
		if(completed)
		{
			Sound.Play("targetCompleted", 1f);
		}
	}

}
