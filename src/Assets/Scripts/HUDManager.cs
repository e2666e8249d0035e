/*
 * Relays game events to the HUD panel found on the object tagged platformView. While enabled it
 * listens to Messenger events and forwards score, moves, level and target data. After each score,
 * moves or level change it also refreshes level progress. A coroutine polls the lives count every
 * half second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HUDManager : MonoBehaviour
{
	private IHUDPanel HUDPanel;
	
	public List<GameObject> targetPrefabs;
	private List<TargetData> targets= new List<TargetData>();
	
	private void Awake() {
		GameObject goPlatform = GameObject.FindGameObjectWithTag("platformView");
		
		// Requires an object tagged platformView with an IHUDPanel component; otherwise every
		// later HUD call fails.
		HUDPanel = (IHUDPanel)goPlatform.GetComponent(typeof(IHUDPanel));
	}
	
	/// <summary>
	/// These subscriptions mirror OnDisable exactly, so handlers run only while the component is
	/// enabled.
	/// </summary>
	private void OnEnable() {
		Messenger<TargetData, Vector2>.AddListener("TargetInvolved", onTargetInvolved);
		Messenger<List<TargetData>>.AddListener("TargetIsSet", onTargetInit);
		Messenger<int>.AddListener("ScoreChanged", onScoreChanged);
		Messenger<int>.AddListener("MovesChanged", onMovesChanged);
		Messenger<int>.AddListener("LevelStarted", onLevelStarted);
		Messenger<int,int>.AddListener("StarProgress", onStarProgress);
		Messenger<int>.AddListener("StarCompleted", onStarCompleted);
	}
	
	private void OnDisable() {
		Messenger<TargetData, Vector2>.RemoveListener("TargetInvolved", onTargetInvolved);
		Messenger<List<TargetData>>.RemoveListener("TargetIsSet", onTargetInit);
		Messenger<int>.RemoveListener("ScoreChanged", onScoreChanged);
		Messenger<int>.RemoveListener("MovesChanged", onMovesChanged);
		Messenger<int>.RemoveListener("LevelStarted", onLevelStarted);
		Messenger<int,int>.RemoveListener("StarProgress", onStarProgress);
		Messenger<int>.RemoveListener("StarCompleted", onStarCompleted);
	}

	// Use this for initialization
	void Start()
	{
		StartCoroutine("syncPlayerVars");
	}

	/// <summary>
	/// Waits one frame first, then refreshes lives every 0.5 seconds until the coroutine is
	/// stopped.
	/// </summary>
	IEnumerator syncPlayerVars() {
		yield return null;

		while(true) {
			int livesNum = FinanceManager.GetLivesNum();
			
			HUDPanel.SetLivesNum(livesNum);
			
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	// Update is called once per frame
	void Update()
	{
	}
	
	private void onLevelStarted(int levelNum) {
		HUDPanel.SetLevel(levelNum);
		HUDPanel.UpdateLevelProgress(LevelManager.GetLevelProgressData());
	}
	
	private void onStarProgress(int num, int pers) {
	}
	
	private void onStarCompleted(int num) {
	}
	
	/// <summary>
	/// Keeps only targets whose type and kind match a prefab's TargetMeta, and stores that prefab
	/// on the TargetData. A target that matches two prefabs is added twice, carrying the last
	/// matching prefab.
	/// </summary>
	private void onTargetInit(List<TargetData> tds) {
		targets = new List<TargetData>();
		foreach(TargetData td in tds) {
			foreach(GameObject targetprefab in targetPrefabs) {
				TargetMeta meta = targetprefab.GetComponent<TargetMeta>();
				
				if (meta.type == td.type && meta.kind == td.kind) {
					td.prefab = targetprefab;
					targets.Add(td);
				}
			}
		}
		
		HUDPanel.InitTargets(targets);
	}
	
	/// <summary>
	/// Forwards a target only if it was registered by onTargetInit, compared with ==.
	/// </summary>
	private void onTargetInvolved(TargetData td, Vector2 targetPos) {
		
		foreach(TargetData hudtd in targets) {
			if (hudtd == td) {
				HUDPanel.ProcessTarget(td, targetPos);
			}
		}
	}
	
	private void onScoreChanged(int score) {
		HUDPanel.SetScore(score);
		
		HUDPanel.UpdateLevelProgress(LevelManager.GetLevelProgressData());
	}	
	
	private void onMovesChanged(int moves) {
		HUDPanel.SetMoves(moves);
		
		HUDPanel.UpdateLevelProgress(LevelManager.GetLevelProgressData());
	}
}
