/// <summary>
/// Compile-time string constant naming the map scene.
/// </summary>
public class TriggerNames {
    public const string mapScene = "map";
}
