using UnityEngine;

// game analytics: dialog views go to the log
public class GA {
	private static GA instance;

	public static GA getInstance(){
		if (instance == null) {
			instance = new GA();
		}
		return instance;
	}

	public void OnDialogOpen(string name){
		Debug.Log("GA: dialog open " + name);
	}

	public void OnDialogClose(string name){
		Debug.Log("GA: dialog close " + name);
	}
}
