/// <summary>
/// Carries one passed block number.
/// </summary>
public class SyncPassedBlocks
{
    public int block;
}
