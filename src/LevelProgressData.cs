/*
 * Plain data holder for a level's progress: moves left, score, earned stars, three star thresholds
 * and targets.
 */
using System.Collections.Generic;

public class LevelProgressData
{
	public int levelNum;
	public int moveLeft;
	public int currentScore;
	public int stars;
	public int star1Score;
	public int star2Score;
	public int star3Score;
	public int attemptsToExtend;
	public List<TargetData> targets;

	public LevelProgressData ()
	{
	}
}
