/// <summary>
/// Plain holder pairing a level's final score with its earned stars.
/// </summary>
public class LevelResult
{
	public int score;
	public int stars;

	public LevelResult ()
	{
	}
}
