/// <summary>
/// Pairs an action id with a data string.
/// </summary>
public class PostPackData
{
    public string actionId;
    public string data;
}
