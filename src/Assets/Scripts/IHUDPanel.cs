/*
 * What a HUD panel shows: lives, level, progress, targets, score and moves; ProcessTarget also
 * takes a 2D origin.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IHUDPanel
{
	void SetLivesNum(int livesNum);
	void SetLevel(int levelNum);
	void UpdateLevelProgress(LevelProgressData lpd);
	void InitTargets(List<TargetData> targets);
	void ProcessTarget(TargetData td, Vector2 origin);
	void SetScore(int score);
	void SetMoves(int moves);
}
