using UnityEngine;

public class ExplodeData
{
    /// <summary>
    /// "power", "drop"
    /// </summary>
    public string type { get; set; }

    /// <summary>
    /// "lamp.yellow" or "vice_versa.orange"
    /// </summary>
    public string kind { get; set; }
    public Vector2 loc { get; set; }

    public static ExplodeData InitWith(string iType, string iKind, Vector2 iLoc)
    {
        return new ExplodeData { type = iType, kind = iKind, loc = iLoc };
    }
}
