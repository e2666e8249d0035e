/*
 * Implements the network service with no backend: every status check answers false, the profile
 * picture URL is empty, and sending or fetching does nothing. Methods that take a completion
 * callback invoke it at once, so callers waiting on it continue as if the request had finished.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class DummyService : INetworkService
{
    public string GetNetworkName()
    {
        return "Dummy";
    }

    public void StartService()
    {
    }

    public bool IsUserLoggedIn()
    {
        return false;
    }

    public bool IsFriendsDataReady()
    {
        return false;
    }

    public bool IsAllFriendsDataReady()
    {
        return false;
    }

    public bool IsRequestsDataReady()
    {
        return false;
    }

    public void GetFriendsData()
    {
    }

    public void GetAllFriendsData()
    {
    }

    public void InviteFriends()
    {
    }

    public string GetProfilePicURL(string uid, int size)
    {
        return string.Empty;
    }

    public void SendHeartToFriends(List<string> uids, Facebook.FacebookDelegate result = null)
    {
    }

    public void SendInviteToFriends(List<string> uids)
    {
    }

    /// <summary>
    /// Nothing is posted; the callback runs synchronously inside this call.
    /// </summary>
    public void SendNewsAboutLevelIsCompleted(int levelNum, LevelResult levelResult, Action callback)
    {
        callback();
    }

    public void AskForPass(List<string> uids)
    {
    }

    public void AskForLives(List<string> uids)
    {
    }

    public void SendLivesToFriends(List<RequestItem> items, Action callback)
    {
        callback();
    }

    public void SendPassesToFriends(List<RequestItem> items)
    {
    }

    /// <summary>
    /// No requests are read, so the callback runs at once with nothing loaded.
    /// </summary>
    public void readRequests(Action callback)
    {
        callback();
    }

    public void deleteRequest(string reqid)
    {
    }
}
