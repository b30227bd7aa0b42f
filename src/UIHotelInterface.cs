/*
 * Hotel window whose Awake wires the close button to Close and the upgrade button to an empty
 * handler before the base Awake runs.
 */
using Mimenia.SDK.GUI;

using UnityEngine;
using UnityEngine.UI;

public class UIHotelInterface : WindowBase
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
