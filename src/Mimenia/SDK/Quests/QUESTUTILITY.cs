/*
 * Turns quest tasks and rewards into item arrays, swaps a quest's required items for its rewards,
 * and runs a tutorial step that lays out a quest reward and finishes after the player takes it.
 * The step subscribes to claim, progress and slider-animation events in Begin, routes every path
 * into the CompleteTimout coroutine, and drops all subscriptions and coroutines in End.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace Mimenia.SDK.Quests {
	public static class _QuestHelper {
	    /// <summary>
	    /// Copies index for index, so the array keeps list order.
	    /// </summary>
	    public static Item[] ToItems(this IList<QuestTask> _tasks) {
	        var items = new Item[_tasks.Count];
	        for (int n = _tasks.Count - 1; n >= 0; --n)
	            items[n] = _tasks[n].Item;
	        return items;
	    }
	    public static Item[] ToItems(this IList<QuestReward> _tasks) {
	        var items = new Item[_tasks.Count];
	        for (int n = _tasks.Count - 1; n >= 0; --n)
	            items[n] = _tasks[n].Item;
	        return items;
	    }

		public static void TryExchangeItems(this QuestInfo _quest, System.Action _onSuccess = null, Player _player = null, GameObject _target = null, ProcessMethod _method = ProcessMethod.Reject) {
			if (_player == null)
				_player = Player.Current;

			var needItems = _quest.tasks.ToItems();
			var recieve = _quest.rewards.ToItems();
			// If the player could pay but has no room for the rewards, the storage-extension
			// window lists them and nothing is paid.
			if (_player.Items.CanRemoveItems(needItems) && !_player.Items.CanAddItems(recieve, _method, false)) {
	            UIExtendStorageInterface.Show(recieve);
	            return;
	        }

			Payment.Pay(needItems, StatisticTag.QUEST, delegate {
				// Rewards are added with NoCheck, so no second room test runs after payment.
				_player.Items.AddItems(recieve, _target, StatisticTag.QUEST, ProcessMethod.NoCheck, DisplayType.Normal);
				_onSuccess.Execute();
			}, null, _target);
	    }
	}
}

public class QuestActionPutReward : TutorialAction {
	public const string Name = "Quests/PUT_REWARD";
	public const string Description = "Выкладывает награду за квест в меню где игрок вручную должен её забрать. После действия игрока квест продолжается с этого момента.";

	[Tooltip("Если FALSE, то окно квеста автоматически откроется при выполенни всех условий и заставит игрока забрать награду.")]
	public QuestActions.AutoCollectMode CollectMode = QuestActions.AutoCollectMode.Manual;

	private QuestActions quest;
	private bool gotExp = false;
	protected override void Begin() {
		quest = Root as QuestActions;
		if (quest == null || quest.Orders == null) {
			Debug.LogWarning("Can be used in quests only!");
			Complete();
			return;
		}
		// gotExp selects the 5-second wait in CompleteTimout and makes CheckAnim wait for the
		// experience item's animation.
		gotExp = quest.GetReward().Find(t => t.id == ItemDatabase.instance.expId) != null;

		Player.Current.Quests.PutReward(quest.Orders);
		CBQuestManager.OnQuestClaimed += Waiting;
        if (gotExp) {
			Mimenia.SDK.GUI.UIItemCountSlider.OnAnimationEnd += CheckAnim;
        }

        if (CollectMode != QuestActions.AutoCollectMode.Manual) {
			if (TryComplete())
				return;

			CBQuestManager.OnQuestUpdateProgress += CheckProgress;
		}
    }

	void CheckProgress(QuestActions _questActions, QuestLogic _questLogic) {
		if (_questActions == quest) {
			TryComplete();
		}
	}

	bool TryComplete() {
		foreach (var obj in quest.GetObjectives()) {
			if (!obj.IsComplete) {
				return false;
			}
		}

		if (!Player.Current.Items.CanAddItems(quest.GetReward())) {
			return false;
		}

		// AutoOpen shows the quest window and continues when it closes; other non-manual modes go
		// straight to OnQuestClosed.
		switch (CollectMode) {
			case QuestActions.AutoCollectMode.AutoOpen:
				GUIManager.Instance.GetWindow<QuestsInterface>().OnThisClosed += OnQuestClosed;
				QuestsInterface.Show(this.quest.Orders, true);
				break;
			default:
				OnQuestClosed();
				break;
        }

		return true;
    }

	void OnQuestClosed() {
		GUIManager.Instance.GetWindow<QuestsInterface>().OnThisClosed -= OnQuestClosed;
		// When the orders are not complete yet and GetReward reports success, no countdown starts
		// here and completion is left to the Waiting and CheckAnim handlers.
		if (!quest.Orders.IsComplete && Player.Current.Quests.GetReward(quest.Orders)) {
			return;
		}

		StartCoroutine(CompleteTimout());
	}

	protected override void End() {
		StopAllCoroutines();
		GUIManager.OnWindowClosed -= GuiManagerOnOnWindowClosed;
		UIItemCountSlider.OnAnimationEnd -= CheckAnim;
		CBQuestManager.OnQuestClaimed -= Waiting;
		CBQuestManager.OnQuestUpdateProgress -= CheckProgress;
	}

	void Waiting(QuestData _quest, List<Item> _items) {
		if (quest.OwnerQuest == _quest) {
			StartCoroutine(CompleteTimout());
		}
	}

	/// <summary>
	/// With an experience reward, waits 5 seconds as a fallback and completes unless already
	/// complete. Otherwise it waits 0.1 seconds and completes only when no window is open, or else
	/// runs again after the next window closes.
	/// </summary>
	IEnumerator CompleteTimout() {
		if (gotExp) {
			yield return new WaitForSeconds(5f);

			gotExp = false;
			if (!IsComplete)
				Complete();
			yield break;
		}

		yield return new WaitForSeconds(0.1f);
		if (!GUIManager.Instance.AnyWindowsOpened(true, false)) {
			Complete();
		} else {
			GUIManager.OnWindowClosed += GuiManagerOnOnWindowClosed;
		}
	}

	/// <summary>
	/// Once the experience animation ends and the reward is no longer pending, this stops the
	/// 5-second fallback and starts the short path. Animations of other items are ignored while
	/// gotExp is set.
	/// </summary>
	void CheckAnim(Item _item) {
		if (gotExp && _item.id != ItemDatabase.instance.expId)
			return;

		if (Player.Current.Quests.GetRewardsPending().Contains(this.quest.Orders))
			return;


		UIItemCountSlider.OnAnimationEnd -= CheckAnim;
        gotExp = false;
        StopAllCoroutines();
        StartCoroutine(CompleteTimout());
	}

	void GuiManagerOnOnWindowClosed(WindowBase _windowBase) {
		GUIManager.OnWindowClosed -= GuiManagerOnOnWindowClosed;
		StartCoroutine(CompleteTimout());
	}
}
