/*
 * Upgrade-hotel window: Awake hooks the close button to Close and the upgrade button to an empty
 * handler, then runs the base Awake.
 */
using Mimenia.SDK.GUI;

using UnityEngine;
using UnityEngine.UI;

public class UIUpgradeHotelInterface : WindowBase
{
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private Button upgradeButton;

	protected override void Awake()
	{
		closeButton.onClick.AddListener(CloseWindow);
		upgradeButton.onClick.AddListener(UpgradeHotel);
		base.Awake();
	}

	private void CloseWindow()
	{
		Close();
	}

	private void UpgradeHotel()
	{
	}
}
