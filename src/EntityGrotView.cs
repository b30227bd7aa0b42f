/*
 * View for the grot entity. It wires itself to the owner's select and result callbacks, and once
 * the player is loaded it picks a starting animation from the activating quest's state. Tapping
 * opens the feed window while that quest is in progress; otherwise it shows help text and moves
 * the camera to the snowman. The result sequence locks the camera, hides the UI and plays "yes" or
 * "no", then completes the owner's quest and restores camera and UI.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

public class EntityGrotView : MonoBehaviour, IEntityView
{
	[SerializeField, Tooltip("квест, активирующий пещеру")]
	private QuestData activatedQuest;
	[SerializeField]
	private string helpTag = "help_snowman";
	private Animator animator;
	public EntityGrot Owner { get; set; }

	public void Init(EntityBase _base, EntityData _data)
	{
		Owner = _base as EntityGrot;
		animator = GetComponentInChildren<Animator>(true);

		if (Owner != null)
		{
			Owner.OnSelect += OnSelect;
			Owner.OnPlayResult += OnPlayResult;
		}

		// Applies at once if the player is already loaded, otherwise waits for OnAfterLoaded;
		// OnDestroy unsubscribes.
		if (Player.Current != null && Player.Current.Loaded)
		{ ChangeStartAnimation(Player.Current, true); }
		else
		{ Player.OnAfterLoaded += ChangeStartAnimation; }
	}

	/// <summary>
	/// The two quest checks are independent. A quest in progress plays "wait" and gives the owner a
	/// quest.
	/// </summary>
	private void ChangeStartAnimation(Player player, bool isFirst)
	{
		if (!player.IsCurrent())
		{ return; }

		if (animator != null)
		{
			if (player.Quests.IsPlaying(activatedQuest))
			{
				animator.Play("wait");

				if (Owner != null)
				{ Owner.GiveQuest(); }
			}
			if (player.Quests.IsComplete(activatedQuest))
			{ animator.Play("on"); }
		}
	}

	private void OnPlayResult(bool canTake)
	{
		StartCoroutine(PlayResultAnimation(canTake));
	}

	/// <summary>
	/// Unhides the UI in case the object is destroyed mid-sequence.
	/// </summary>
	private void OnDestroy()
	{
		UIEventManager.SetUIHidden(false, this);

		Player.OnAfterLoaded -= ChangeStartAnimation;
	}

	IEnumerator PlayResultAnimation(bool canTake)
	{
		// The current zoom is kept so it can be restored at the end.
		float zoom = GameCamera.instance.zoom;
		GameCamera.instance.Zoom(GameCamera.ZoomLevel.LEVEL_1);
		GameCamera.Block();
		UIEventManager.SetUIHidden(true, this);

		string res = canTake ? "yes" : "no";
		animator.Play(res);

		AudioController.Play("exp");

		yield return new WaitForSeconds(5.0f);

		// On a refusal, the item of the quest's first task is added to the player without being
		// displayed.
		if (!canTake)
		{
			Player.Current.Items.AddItem(Owner.Quest.tasks[0].Item, Owner.ViewGameObject, StatisticTag.TaskReward, _display: DisplayType.DoNotShow);
			AudioController.Play("angry");
		}
		else
		{
			AudioController.Play("eating");
		}

		yield return new WaitForSeconds(3.0f);

		Owner.CompleteQuest();

		UIEventManager.SetUIHidden(false, this);
		GameCamera.Block(GameCamera.Restrictions.None);
		GameCamera.instance.Zoom(zoom);
	}

	private void OnSelect()
	{
		if (Player.Current.Quests.IsPlaying(activatedQuest))
		{ GUIManager.Instance.OpenWindow<UIFeedGrot>(Owner); }
		else if (!Player.Current.Quests.IsComplete(activatedQuest))
		{
			SoaringText.instance.Init(helpTag.Localize());

			EntitySnowman snowman = Player.Current.Entities.GetEntity<EntitySnowman>();
			if (snowman == null)
			{ return; }

			GameCamera.instance.ShowObject(snowman.ViewObjectTransform, null, false, Vector3.zero, true);
		}
	}
}
