/*
 * Dialog for renaming the city: OK passes the input field's text to CityBillboard and closes the
 * window, while the close button only closes it.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class BillboardInterface : WindowBase {
	[SerializeField] private Button closeButton;
	[SerializeField] private Button okButton;
	[SerializeField] private InputField inputField;

	private void RenameCity() {
		string inputName = inputField.text;
		CityBillboard.Instance.SetCityName(inputName);
		Close();
	}

	public override void OnOpen() {
		// Listeners are added on each open and cleared in OnClose, so opening the window again
		// does not stack duplicate handlers.
		closeButton.onClick.AddListener(() => { Close(); });
		okButton.onClick.AddListener(RenameCity);

		base.OnOpen();
	}

	public override void OnClose() {
		closeButton.onClick.RemoveAllListeners();
		okButton.onClick.RemoveAllListeners();

		base.OnClose();
	}

	internal static void Show() {
		GUIManager.Instance.GetWindow<BillboardInterface>().Open();
	}
}
