/*
 * Drives a horizontal life-restore meter. A coroutine that runs every 0.1s maps pers (0–100) to
 * the positions and widths of three sprite pieces and to the light's alpha. It then recomputes
 * pers from the lives state and updates the clock text. Each tick draws the pers value from the
 * previous tick.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class HProgressMeter : MonoBehaviour
{
    public GameObject pright;
    public GameObject pmiddle;
    public GameObject plight;

    public TextMeshPro clock;

    [Range(0.0f,100.0f)]
    public float pers;

    private float m_max;

    private float r_min = -1.28f;
    private float r_max = 1.34f;

    private float m_min = -1.31f;
    private float ms_max = 1.18f;

	// Use this for initialization
	void Start () {
	    
	}

    void OnDisable()
    {
        // Works because the coroutine was started by name; after re-enabling, StartMetertUpdater
        // must be called again.
        StopCoroutine("updateMeter");
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void StartMetertUpdater() {
        StartCoroutine("updateMeter");
    }

    IEnumerator updateMeter() {
        while (true)
        {
            // At pers 50 the right piece sits at -1.28 + 0.5 × 2.62 = 0.03, and the middle sits at
            // -0.065 with scale 0.59.
            float r_pos = r_min + pers * (r_max - r_min) / 100;
            float m_pos = m_min + pers * (m_max - m_min) / 100;
            float ms_scale = ms_max * pers / 100; 

            pright.transform.localPosition = new Vector3(r_pos, pright.transform.localPosition.y, pright.transform.localPosition.z);

            pmiddle.transform.localPosition = new Vector3(m_pos, pmiddle.transform.localPosition.y, pmiddle.transform.localPosition.z);
            pmiddle.transform.localScale = new Vector3(ms_scale, 1, 1);

            plight.transform.localPosition = new Vector3(m_pos, plight.transform.localPosition.y, plight.transform.localPosition.z);
            plight.transform.localScale = new Vector3(ms_scale, 1, 1);
            plight.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, pers / 50);

            int ln = FinanceManager.GetLivesNum();
            if (ln == FinanceManager.maxLivesNum)
            {
                pers = 100;
				clock.text = App.text("live_num_full");
            }
            else {
                // Fraction of the restore interval already passed. For example, 150 of 600 seconds
                // left gives 75; the cap below keeps it from going over 100.
                pers = 100 - (( FinanceManager.secondsLeftToLive / GLOBALS.liveRestoreInterval) * 100);
                if (pers >= 100) {
                    pers = 100;
                }
                clock.text = gameUtils.getClockString(FinanceManager.secondsLeftToLive);
            }


            yield return new WaitForSeconds(0.1f);
        }
    }
}
