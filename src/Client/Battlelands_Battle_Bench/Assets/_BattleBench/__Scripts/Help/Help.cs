public class Help {
    // the scene whose LevelStarted shows the tips
    public static string GetTriggerName() {
        return "level";
    }
}
