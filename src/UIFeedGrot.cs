/*
 * Lets the player feed an EntityGrot by dragging the item from its quest's first task. Open
 * requires a grot with a quest, then opens the window and fills in the item. While the window is
 * open it listens for recipe drag start and end. A drag that moved the pointer tries to pay the
 * quest's task items, and a successful payment plays the grot's completion and closes the window.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.UI;

public class UIFeedGrot : WindowBase
{
	[SerializeField] private DragItemPrefab item;
	private EntityGrot _grot;
	private Vector2 startPosition;
	
	public override bool Open( EntityBase _entity )
	{
		_grot = _entity as EntityGrot;
		if(_grot == null || _grot.Quest == null)
			return false;
		
		if(Open())
		{
			Init(_grot);
			return true;
		}
		return false;
	}
	
	public override void OnOpen()
	{
		base.OnOpen();
		GameCamera.instance.Zoom(GameCamera.ZoomLevel.CLOSE);
		UIEventManager.onReciepeDragStart += ReciepeDragStart;
		UIEventManager.onReciepeDragEnd += ReciepeDragEnd;
	}
	
	public override void OnClose()
	{
		base.OnClose();
		UIEventManager.onReciepeDragStart -= ReciepeDragStart;
		UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
	}
	
	private void ReciepeDragStart(int itemId)
	{
		startPosition = Input.mousePosition;
	}
	
	private void ReciepeDragEnd()
	{
		// A drag that ends exactly where it started is treated as no drop.
		if(Vector2.Distance(startPosition, Input.mousePosition) > 0)
			OnRecieptEnter();
	}
	
	private void OnRecieptEnter()
	{
		TrySell();
	}
	
	private void TrySell()
	{
		// Payment is attempted only when the quest is ready or buyable.
		if(!(_grot.Quest.IsBuyable || _grot.Quest.ready))
			return;
		
		Payment.Pay(_QuestHelper.ToItems(_grot.Quest.tasks), StatisticTag.HOME_LOCATION, () => 
		{
			if(_grot != null)
			{
				_grot.PlayComplete();
				Close();
			}
		}, 
		null, _grot.ViewGameObject );
	}

	private void Init(EntityGrot grot)
	{
		QuestTask task = grot.Quest.tasks[0];
		((ClickableItemPrefab)item).Init(task.itemID, Player.Current.Items.ItemCount(task.itemID), task.itemCount, true);

		// The item is active under the same condition that TrySell checks.
		bool isComplete = grot.Quest.ready || grot.Quest.IsBuyable;
		item.SetActive(isComplete);
	}
}
