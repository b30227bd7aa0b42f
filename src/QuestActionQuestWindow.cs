/*
 * Tutorial action that opens the quest window with the orders of its QuestActions root. Meanwhile
 * it allows UI camera input, and it completes either at once or when the window closes. End
 * removes the camera allowance and the close subscription.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class QuestActionQuestWindow : TutorialAction
{
	public const string Name = "Windows/ShowQuestWindow";

	private QuestsInterface UI;

	public bool WaitForClose = true;

	protected override void Begin()
	{
		QuestActions questActions = Root as QuestActions;
		// Under any other root it logs a warning and completes immediately.
		if (!questActions)
		{
			Debug.LogWarning("Cannot open quest window from normal tutorial.");
			Complete();
			return;
		}
		UI = GUIManager.Instance.GetWindow<QuestsInterface>();
		GameCamera.Allow(this, GameCamera.Restrictions.UI);
		if (WaitForClose)
		{
			UI.OnThisClosed += OnUIClose;
		}
		QuestsInterface.Show(questActions.Orders);
		if (!WaitForClose)
		{
			Complete();
		}
	}

	protected override void End()
	{
		GameCamera.Disallow(this);
		if ((bool)UI)
		{
			UI.OnThisClosed -= OnUIClose;
		}
	}

	private void OnUIClose()
	{
		Complete();
	}
}
