/*
 * Holds the static catalogue of purchasable items and lookups over it. The static constructor
 * fills items once, before the class is first used, with one PriceListItem per product. Each entry
 * carries its per-store ids, the power-up it grants, a count per unit, a pack size, a price and a
 * discount. The Find methods filter items by bundleId or powerUpId. The single-item lookups return
 * the first match in list order, or null; the many-item lookup returns every match.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PriceList 
{
    /// <summary>
    /// Public and writable, so any code can replace or edit the list that the Find methods read.
    /// </summary>
    public static List<PriceListItem> items;

    static PriceList()
    {
        List<PriceListItem> li = new List<PriceListItem>();
        // num is how many of the power-up one unit grants, 10 moves here; pack keeps its default
        // of 1 when not set.
        li.Add(new PriceListItem(){ bundleId = "moves10",       iosId = "moves10",        winId = "moves10",        googleId = "moves10",     fbId = "moves10.php",         fbGraphId = "FB_GRAPH_ID_MOVES10",  powerUpId = "moves",   price= 0.99,    num = 10 });
        li.Add(new PriceListItem(){ bundleId = "moves20",       iosId = "moves20",        winId = "moves20",        googleId = "moves20",     fbId = "moves20.php",         fbGraphId = "FB_GRAPH_ID_MOVES20",  powerUpId = "moves",   price = 1.99,   num = 20 });
        li.Add(new PriceListItem(){ bundleId = "pass",          iosId = "pass",           winId = "pass",           googleId = "pass",        fbId = "pass.php",            fbGraphId = "FB_GRAPH_ID_PASS",  powerUpId = "pass",    price = 1.99,   num = 1 });
        li.Add(new PriceListItem(){ bundleId = "setOfLives",    iosId = "setOfLives",     winId = "setOfLives",     googleId = "setOfLives",  fbId = "setOfLives.php",      fbGraphId = "FB_GRAPH_ID_SETOFLIVES",  powerUpId = "setOfLives",    price = 0.99,   num = 1 });
        li.Add(new PriceListItem(){ bundleId = "bombMoves5",    iosId = "bombMoves5",     winId = "bombMoves5",     googleId = "bombMoves5",  fbId = "bombMoves5.php",      fbGraphId = "FB_GRAPH_ID_BOMBMOVES5",  powerUpId = "bombMoves",      price = 0.99,   num = 5 });
        li.Add(new PriceListItem(){ bundleId = "shufflep2",     iosId = "shufflep2",      winId = "shufflep2",      googleId = "shufflep2",   fbId = "shufflep2.php",       fbGraphId = "FB_GRAPH_ID_SHUFFLEP2",  powerUpId = "shuffle", pack = 2,     price = 0.99,  num = 1 });
        // discount is an integer set only on some larger packs; entries without it keep the
        // default of 0.
        li.Add(new PriceListItem(){ bundleId = "shufflep5",     iosId = "shufflep5",      winId = "shufflep5",      googleId = "shufflep5",   fbId = "shufflep5.php",       fbGraphId = "FB_GRAPH_ID_SHUFFLEP5",  powerUpId = "shuffle", price= 1.99,   pack = 5,  num = 1, discount = 19  } );
            
        // isDefault is set on exactly three entries, one each in the moveextend, bombextend and
        // solution groups; all other entries keep false.
        li.Add(new PriceListItem(){ bundleId = "moveextend5p3", iosId = "moveextend5p3",  winId = "moveextend5p3",  googleId = "moveextend5p3", fbId = "moveextend5p3.php",   fbGraphId = "FB_GRAPH_ID_MOVEEXTEND5P3",  powerUpId = "moveextend", isDefault = true,   pack = 3,     price = 0.99,  num = 5  });
        li.Add(new PriceListItem(){ bundleId = "moveextend5p7", iosId = "moveextend5p7",  winId = "moveextend5p7",  googleId = "moveextend5p7", fbId = "moveextend5p7.php",   fbGraphId = "FB_GRAPH_ID_MOVEEXTEND5P7",  powerUpId = "moveextend",                      pack = 7,     price = 1.99,  num = 5, discount = 13  });
        
        li.Add(new PriceListItem(){ bundleId = "bombextend5",   iosId = "bombextend5",    winId = "bombextend5",    googleId = "bombextend5", fbId = "bombextend5.php",     fbGraphId = "FB_GRAPH_ID_BOMBEXTEND5",  powerUpId = "bombextend",    price = 0.99,  isDefault = true, pack = 1,     num = 5  });
        li.Add(new PriceListItem(){ bundleId = "bombextend5p6", iosId = "bombextend5p6",  winId = "bombextend5p6",  googleId = "bombextend5p6", fbId = "bombextend5p6.php",   fbGraphId = "FB_GRAPH_ID_BOMBEXTEND5P6",   powerUpId = "bombextend",    price = 4.99,   pack = 6,     num = 5, discount = 15  });

        // FindOneItemByPowerupId("solution") returns this entry rather than solutionp6 because it
        // comes first in the list, whatever isDefault says.
        li.Add(new PriceListItem(){ bundleId = "solution",    iosId = "solution",    winId = "solution",    googleId = "solution", fbId = "solution.php",    fbGraphId = "FB_GRAPH_ID_SOLUTION",   isDefault = true,   powerUpId = "solution",    price = 0.99,  num = 5  });
        li.Add(new PriceListItem(){ bundleId = "solutionp6",  iosId = "solutionp6",  winId = "solutionp6",  googleId = "solutionp6", fbId = "solutionp6.php",    fbGraphId = "FB_GRAPH_ID_SOLUTIONP6",   powerUpId = "solution",    price = 4.99,   pack = 6,     num = 5, discount = 15  });

		
		li.Add(new PriceListItem(){ bundleId = "ax",	iosId = "ax",    winId = "ax",    googleId = "ax", fbId = "ax.php",    fbGraphId = "FB_GRAPH_ID_AX",	powerUpId = "ax",    price = 0.99,  num = 1 });
		li.Add(new PriceListItem(){ bundleId = "axp6",  iosId = "axp6",  winId = "axp6",  googleId = "axp6", fbId = "axp6.php",    fbGraphId = "FB_GRAPH_ID_AXP6",  powerUpId = "ax",    price = 4.99,   pack = 6, discount = 15, num = 1 });

        li.Add(new PriceListItem(){ bundleId = "gibrid",	iosId = "gibrid",    winId = "gibrid",    googleId = "gibrid",	fbId = "gibrid.php",    fbGraphId = "FB_GRAPH_ID_GIBRID",  powerUpId = "gibrid", pack = 1,    price = 0.99,  num = 1 });
        li.Add(new PriceListItem(){ bundleId = "gibridp6",  iosId = "gibridp6",  winId = "gibridp6",  googleId = "gibridp6", fbId = "gibridp6.php",  fbGraphId = "FB_GRAPH_ID_GIBRIDP6",  powerUpId = "gibrid",    price = 4.99,	num = 1,  pack = 6, discount = 20 });

        items = li;
    }

    public static PriceListItem FindOneItemByBundle( string name )
    {
        // ToArray copies the list before filtering. The predicate compares with string ==, so
        // matching is exact and case-sensitive, and an unknown name gives null.
        return items.ToArray().Where( delegate( PriceListItem item ) { 
            return item.bundleId == name;
        }).FirstOrDefault();
    }

    public static PriceListItem FindOneItemByPowerupId( string id )
    {
        // Several entries share a powerUpId, so this picks the earliest one; for example,
        // "moveextend" yields moveextend5p3, not moveextend5p7.
        return items.ToArray().Where( delegate( PriceListItem item ) { 
            return item.powerUpId == id;
        }).FirstOrDefault();
    }

    public static List<PriceListItem> FindManyItemByPowerupId( string id )
    {
        // Returns a new list in catalogue order, empty when nothing matches; for example,
        // "shuffle" gives shufflep2 then shufflep5.
        return items.ToArray().Where( delegate( PriceListItem item ) { 
            return item.powerUpId == id;
        }).ToList();
    }
}

/// <summary>
/// One catalogue entry. fbGraphId starts as an empty string and pack as 1, while the other strings
/// start null and the numbers start at zero.
/// </summary>
public class PriceListItem
{
    public string bundleId;
    public string iosId;
    public string winId;
    public string googleId;
    public string fbId;
    public string fbGraphId = string.Empty;
    public string powerUpId;
    public int num;
    public int pack = 1;
    public double price;
    public bool isDefault;
    public int discount;
}
