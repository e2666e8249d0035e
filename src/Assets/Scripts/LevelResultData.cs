/// <summary>
/// A level's number, score and stars, as read by StepPointManager.
/// </summary>
public class LevelResultData
{
    public int level;
    public int score;
    public int stars;
}
