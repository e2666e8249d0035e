/*
 * Keeps requests in memory; GetAllRequests hands out a copy, so callers cannot change the list.
 */
using System.Collections.Generic;

public static class RequestManager
{
    private static List<RequestItem> requests = new List<RequestItem>();

    public static List<RequestItem> GetAllRequests()
    {
        return new List<RequestItem>(requests);
    }

    public static void AddRequest(string reqid, string uid, string name, string type)
    {
        requests.Add(new RequestItem() { reqid = reqid, uid = uid, name = name, type = type });
    }

    public static void RemoveRequest(string reqid)
    {
        // Removes every entry with this reqid, then asks the network service to delete it, even
        // when none matched.
        requests.RemoveAll(x => x.reqid == reqid);
        Session.NetworkService.deleteRequest(reqid);
    }
}
