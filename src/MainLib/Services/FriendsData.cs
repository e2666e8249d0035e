/*
 * Plain record per friend: id, name, picture, unlocked level, last visit.
 */
using System;

public class FriendsData
{
    public string uid;
    public string first_name;
    public bool isPlayer;
    public string picture_url;
    public int unlockedLevel;
    public DateTime last_visit;
}
