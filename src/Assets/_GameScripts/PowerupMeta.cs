/// <summary>
/// Describes a power-up: id, name, text bundle keys, type and unlock level.
/// </summary>
public class PowerupMeta
{
    public string powerupId;
    public string name;
    public string desc_bundle;
    public string instruction_bundle;
    public string type;
    public int unlockLevel;
}
