/*
 * Carries the last play date and the unlocked level.
 */
using System;

public class SyncPlayedLevelesRequestData
{
    public DateTime lastPlayDate;
    public int unlockedLevel;
}
