/*
 * Drives one power-up button. Each frame it reads the owned count and visibility from
 * FinanceManager and shows the count, a buy icon or a lock. A click, ignored while ShadowManager
 * is active, broadcasts DisabledPowerup, BuyPowerup or ActivatePowerup with the meta.
 */
using UnityEngine;
using TMPro;

public class MobilePowerUpManager : MonoBehaviour
{
	public string PowerUpId;
	public TextMeshProUGUI countLabel;
	public GameObject lockedIcon;
	public GameObject buyIcon;

	void Update()
	{
		int num = FinanceManager.GetPowerup(PowerUpId);
		bool visible = FinanceManager.IsPowerupVisible(PowerUpId);
		countLabel.text = num.ToString();
		// Exactly one is shown: the count when visible and owned, buy when visible with none, the
		// lock when hidden.
		countLabel.gameObject.SetActive(visible && num > 0);
		buyIcon.SetActive(visible && num == 0);
		lockedIcon.SetActive(!visible);
	}

	public void ShowIfPossible()
	{
		gameObject.SetActive(GLOBALS.powerupMeta.ContainsKey(PowerUpId));
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public bool isSuitableToShow()
	{
		return FinanceManager.IsPowerupVisible(PowerUpId);
	}

	public void PowerUpClicked()
	{
		if (ShadowManager.IsActive)
		{
			return;
		}

		PowerupMeta meta = GLOBALS.powerupMeta[PowerUpId];
		if (!FinanceManager.IsPowerupVisible(PowerUpId))
		{
			Messenger<object>.Broadcast("DisabledPowerup", meta);
		}
		else if (FinanceManager.GetPowerup(PowerUpId) == 0)
		{
			Messenger<object>.Broadcast("BuyPowerup", meta);
		}
		else
		{
			Messenger<object>.Broadcast("ActivatePowerup", meta);
		}
	}
}
