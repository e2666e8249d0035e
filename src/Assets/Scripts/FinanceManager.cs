/*
 * Keeps lives and power-up counts on top of StorageManager and answers pass, lottery and price
 * questions. Restored lives are worked out lazily: every read of the count first credits whole
 * intervals passed since the stored lives date. The date marks the start of the current restore
 * interval, so spending a life at the cap starts the clock, and each credit moves the date on by
 * whole intervals.
 */
using System;
using System.Collections.Generic;

public static class FinanceManager
{
    public const int maxLivesNum = 5;
    public const int maxPowerupNum = 5;

    //--- lives: one comes back every GLOBALS.liveRestoreInterval seconds while below the maximum

    public static int GetLivesNum()
    {
        // Crediting first means callers always get the count with restores applied.
        restoreLives();
        return StorageManager.GetInstance().GetLivesNum();
    }

    public static void IncreaseLivesNum()
    {
        StorageManager sm = StorageManager.GetInstance();
        // At the cap the extra life is dropped.
        int lives = GetLivesNum();
        if (lives < maxLivesNum)
        {
            sm.SetLivesNum(lives + 1);
        }
    }

    public static void DecreaseLivesNum(int num)
    {
        StorageManager sm = StorageManager.GetInstance();
        int lives = GetLivesNum();
        // The clock starts only when leaving the full state; below the cap the running interval
        // goes on. The count never drops under zero.
        if (lives >= maxLivesNum)
        {
            sm.SetLivesDate(DateTime.UtcNow);
        }
        sm.SetLivesNum(Math.Max(0, lives - num));
    }

    public static float secondsLeftToLive
    {
        get
        {
            // E.g. a date 1000 s ago with an 1800 s interval leaves 800 s; after GetLivesNum has
            // credited, less than one interval has passed since the date.
            if (GetLivesNum() >= maxLivesNum)
            {
                return 0;
            }
            double passed = (DateTime.UtcNow - StorageManager.GetInstance().GetLivesDate()).TotalSeconds;
            return (float)(GLOBALS.liveRestoreInterval - passed);
        }
    }

    private static void restoreLives()
    {
        StorageManager sm = StorageManager.GetInstance();
        int lives = sm.GetLivesNum();
        if (lives >= maxLivesNum)
        {
            return;
        }

        DateTime start = sm.GetLivesDate();
        // E.g. 4000 s since start at 1800 s each: 2 lives back, and the date moves to start + 3600
        // s so the other 400 s count toward the next; reaching the cap sets it to now instead.
        double restored = Math.Floor((DateTime.UtcNow - start).TotalSeconds / GLOBALS.liveRestoreInterval);
        if (restored >= 1)
        {
            lives = (int)Math.Min(maxLivesNum, lives + restored);
            sm.SetLivesNum(lives);
            sm.SetLivesDate(lives >= maxLivesNum ? DateTime.UtcNow : start.AddSeconds(restored * GLOBALS.liveRestoreInterval));
        }
    }

    //--- power-ups

    public static int GetPowerup(string id)
    {
        return StorageManager.GetInstance().GetPowerupNum(id);
    }

    public static void AddPowerup(string id, int num)
    {
        StorageManager.GetInstance().SetPowerupNum(id, GetPowerup(id) + num);
    }

    public static void SubPowerup(string id, int num)
    {
        StorageManager.GetInstance().SetPowerupNum(id, Math.Max(0, GetPowerup(id) - num));
    }

    public static bool IsPowerupVisible(string id)
    {
        // An id missing from GLOBALS.powerupMeta throws KeyNotFoundException.
        return StorageManager.GetInstance().GetUnlockedLevel() >= GLOBALS.powerupMeta[id].unlockLevel;
    }

    public static bool IsPowerupAvailableToAdd(string id, int num)
    {
        // With a maximum of 5, holding 4 allows adding 1 but not 2.
        return GetPowerup(id) + num <= maxPowerupNum;
    }

    //--- pass, lottery, prices

    public static bool IsPassActive()
    {
        StorageManager sm = StorageManager.GetInstance();
        // Blocks hold 20 levels; e.g. with 1 passed block, the pass is active once the unlocked
        // level is above 40.
        return sm.GetUnlockedLevel() > (sm.GetPassedBlocks() + 1) * 20;
    }

    public static bool IsFreeLotoTicketAvailable()
    {
        // A stored lottery time of -1 means a free ticket is waiting.
        return StorageManager.GetInstance().GetLotoTime() == -1;
    }

    public static int LotoTicketsNum()
    {
        return StorageManager.GetInstance().GetLotoTicketNum();
    }

    public static PriceListItem GetMovePriceForAttempt(int attempt)
    {
        List<PriceListItem> items = PriceList.FindManyItemByPowerupId("moves");
        // Attempts past the end reuse the last item: with three items, attempt 5 gets index 2.
        return items[Math.Min(attempt, items.Count - 1)];
    }
}
