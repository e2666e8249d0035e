/// <summary>
/// Plain record of one request: request id, user id, name and type.
/// </summary>
public class RequestItem
{
    public string reqid;
    public string uid;
    public string name;
    public string type;
}
