/*
 * Finds the player's EntityTrader, gets the EntityTraderView among its view children and calls
 * SetIdle with active. If either is missing an error is logged, and the action completes on every
 * path.
 */
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;
using Mimenia.SDK;

public class TutorialActionChangeActiveWizard : TutorialAction
{
	public const string Name = "Visual/ChangeActiveWizard";

	[SerializeField]
	private bool active;

	public TutorialActionChangeActiveWizard()
	{
	}

	protected override void Begin()
	{
		EntityTrader entity = Player.Current.Entities.GetEntity<EntityTrader>();
		if (entity == null)
		{
			Debug.LogError("WizardStore not found");
			this.Complete();
			return;
		}
		EntityTraderView viewComponentInChildren = entity.GetViewComponentInChildren<EntityTraderView>();
		if (viewComponentInChildren == null)
		{
			Debug.LogError("View not found");
			this.Complete();
			return;
		}
		viewComponentInChildren.SetIdle(this.active);
		this.Complete();
	}
}
