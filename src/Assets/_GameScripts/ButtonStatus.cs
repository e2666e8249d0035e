/// <summary>
/// Five button states, from Normal to Selected.
/// </summary>
public enum ButtonStatus
{
    Normal,
    Hover,
    Clicked,
    Disabled,
    Selected
}
