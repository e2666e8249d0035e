/*
 * Contract for a social-network back end: starting, login state, loading friend and request data,
 * and sending invites, hearts, lives, passes and level news. Loading methods return nothing, so
 * results become known only through the Is...Ready checks or the Action and FacebookDelegate
 * callbacks.
 */
using System;
using System.Collections.Generic;

public interface INetworkService
{
    string GetNetworkName();
    void StartService();
    bool IsUserLoggedIn();
    bool IsFriendsDataReady();
    bool IsAllFriendsDataReady();
    bool IsRequestsDataReady();
    void GetFriendsData();
    void GetAllFriendsData();
    void InviteFriends();
    string GetProfilePicURL(string uid, int size);
    void SendHeartToFriends(List<string> uids, Facebook.FacebookDelegate result = null);
    void SendInviteToFriends(List<string> uids);
    void SendNewsAboutLevelIsCompleted(int levelNum, LevelResult levelResult, Action callback);
    void AskForPass(List<string> uids);
    void AskForLives(List<string> uids);
    void SendLivesToFriends(List<RequestItem> items, Action callback);
    void SendPassesToFriends(List<RequestItem> items);
    void readRequests(Action callback);
    void deleteRequest(string reqid);
}
