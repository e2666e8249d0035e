/*
 * Holds one decor spot: its position loc and the vary list that DecorConfig cycles through by
 * block number.
 */
using System.Collections.Generic;

public class PlaceConf
{
	public UnityEngine.Vector3 loc;
	public List<int> vary;

	public PlaceConf ()
	{
	}
}
