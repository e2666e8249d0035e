/// <summary>
/// Plain holder of an entity, type and kind with a count.
/// </summary>
public class LimitData
{
	public string entity;
	public string type;
	public string kind;
	public int num;

	public LimitData ()
	{
	}
}
