/// <summary>
/// Plain record pairing a uid and name with an integer score.
/// </summary>
public class LBEntry {
    public string uid;
    public string name;
    public int score;
}
