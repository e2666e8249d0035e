/*
 * Toggles the stored sound setting and shows the matching button; Awake seeds isOn with the
 * sound-off flag, so its own toggle turns isOn into sound-on.
 */
using UnityEngine;

public class MobileSoundButton : MonoBehaviour
{
	public GameObject normalButton;
	public GameObject pressedButton;

	bool isOn;

	void Awake()
	{
		isOn = StorageManager.GetInstance().IsSoundOff();
		SwitchButtons();
	}

	public void SwitchButtons()
	{
	    if (!ShadowManager.IsActive)
	    {
	        isOn = !isOn;
	        StorageManager.GetInstance().SetSoundOff(!isOn);
	        normalButton.SetActive(isOn);
	        pressedButton.SetActive(!isOn);
	    }
	}
}
