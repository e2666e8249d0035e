/*
 * Draws Vectrosity lines through chains of game objects, or a small circle when the chain has one
 * object. Every created line is kept in a static list so cleanLines can destroy them together, and
 * each line's colour depends on how many lines already exist.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class lineDrawer{

	static int powerCircleSegments = 30;
	static List<VectorLine> lines = new List<VectorLine> ();
	static List<Color> colors = new List<Color>() {
		Color.blue,
		Color.green,
		Color.cyan,
		Color.red
	};

	public static void drawLine(List<GameObject> chain){
		// The first four lines get blue, green, cyan and red in turn, and any later line is white.
		Color lineColor = (lines.Count < colors.Count ? colors[lines.Count] : Color.white);

		if (chain.Count > 1) {
			VectorLine line = new VectorLine ("MyLine", new Vector3[2], lineColor, null, 7f);

			lines.Add (line);
			// One width per segment, since n points give n - 1 segments.
			int[] wids = new int[chain.Count - 1];

			line.Resize (chain.Count);

			int ind = 0;
			foreach (GameObject gem in chain) {
				float x = gem.transform.position.x;
				float y = gem.transform.position.y;
				// Shifted 0.5 toward negative z relative to the object.
				float z = gem.transform.position.z - 0.5f;
				Vector3 loc = new Vector3 (x, y, z);

				line.points3[ind] = loc;

				if (ind < chain.Count - 1) {
					wids[ind] = gameUtils.RandomIntInRange (5, 7);
				}

				ind++;
			}

			line.SetWidths (wids);

			line.smoothWidth = true;

			line.Draw3D ();
		} else {
			Vector3 loc = chain[0].transform.position;
			Vector3[] zeros = new Vector3[powerCircleSegments + 1];
			VectorLine line = new VectorLine ("powerCircle", zeros, lineColor, null, 0.5f);
			line.lineWidth = 7f;

			lines.Add (line);

			Vector3 lloc = new Vector3(loc.x, loc.y, -2);

			line.MakeCircle (lloc, 0.05f, powerCircleSegments);
			line.Draw3D();
		}
	}

	public static void cleanLines(){
		foreach (VectorLine line in lines) {
			VectorLine drawn = line;
			VectorLine.Destroy (ref drawn);
		}

		// Clearing the list restarts the colour sequence at blue.
		lines.Clear ();
	}
}
