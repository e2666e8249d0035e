/*
 * Carries the date of the last levels config update.
 */
using System;

public class SyncLevelesConfigData
{
    public DateTime lastLevelsUpdateDate;
}
