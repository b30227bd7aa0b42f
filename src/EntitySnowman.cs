/*
 * Snowman citizen that, while upgrading, records the item ids of quests sold by Santa and raises
 * OnItemAcquired with those items for its view. Init subscribes to the static global sale event
 * and Destroy unsubscribes, so the two must stay paired. Taps are routed by state, and the
 * acquired ids persist under the key "i".
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;

public class EntitySnowman : EntityCitizen {
	public List<int> ItemsAcquired = new List<int>();
	public event Action<Item[]> OnItemAcquired;

	protected override void Init() {
		base.Init();
		IsTemporary = false;
		EntityNPC.OnGlobalSold += Sold;
		GetData<ComponentMapObjectData>().OnSelectFirst += OnTap;
	}
	/// <summary>
	/// Returns true when one of the branches handles the tap, false when none applies.
	/// </summary>
	private bool OnTap( bool _b ) {
		if ( CurrentEntityState == EntityState.UPGRADE ) {
			EntitySanta _entitySanta = Player.Entities.GetEntity<EntitySanta>();
			if ( _entitySanta == null ) { return true; }
			if ( _entitySanta.ViewObject != null ) { _entitySanta.GetData<ComponentMapObjectData>().OnObjectSelect(); }
			else {
				// Without a Santa view, a hint is shown and the camera moves to the sleds instead.
				SoaringText.instance.Init( Language.Get( "tut5SantaFirst" ) );
				GameCamera.instance.ShowObject( Player.Entities.GetEntity<EntitySleds>().ViewObjectTransform );
			}
			return true;
		}
		if ( Quest != null ) {
			UIMobsInterface.Show( this );
			return true;
		}
		EntityGrot _grot = Player.Entities.GetEntity<EntityGrot>();
		if ( _grot != null && _grot.Quest != null ) {
			GameCamera.instance.ShowObject( _grot.ViewObjectTransform, isDoF:false );
			_grot.OnTap( true );
			return true;
		}
		return false;
	}
	public override void Destroy( bool _isClearing = false, bool _removeViewObject = true ) {
		base.Destroy( _isClearing, _removeViewObject );
		EntityNPC.OnGlobalSold -= Sold;
	}
	private void Sold( EntityNPC _entityNpc, QuestInfo _questInfo ) {
		if ( !( _entityNpc is EntitySanta ) ) { return; }
		if ( CurrentEntityState != EntityState.UPGRADE ) { return; }
		// Every task item id is added before the event fires, so handlers reading ItemsAcquired
		// already see the new items.
		foreach ( QuestTask _q in _questInfo.tasks ) { ItemsAcquired.AddOnce( _q.Item.id ); }
		OnItemAcquired?.Invoke( _QuestHelper.ToItems( _questInfo.tasks ) );
	}
	protected override bool CanTakeQuest() { return Quest is null && Player.Tasks.GotPremade( MainGenerator ); }
	protected override void CompleteQuest() {
		base.CompleteQuest();
		// A new quest is taken right after completion, subject to CanTakeQuest.
		TakeQuest();
	}
	protected override void OnViewEnable() {
		base.OnViewEnable();
		map.mapObject.gameObject.layer = LayersManager.clickableLayer;
	}
	protected override void OnStop( Unit _unit ) {
		// The isMoving guard makes the arrival events fire once per move, not on every stop.
		if ( isMoving ) {
			isMoving = false;
			map.IsClickableReset(this);
			onGlobalArrived?.Invoke( this );
			onArrived?.Invoke( this );
		}
		Target = null;
		PlayHello( (string)unit.appearance.IdleAnimationStates.GetRandom() );
		if ( Quest != null && onQuestRemind != null && _unit != null ) { onQuestRemind.Invoke( this, Quest, true ); }
	}
	public override JsonObject Serialize() {
		JsonObject _json = base.Serialize();
		// Outside the upgrade state no "i" key is written, so loading such a save leaves
		// ItemsAcquired empty.
		if ( CurrentEntityState != EntityState.UPGRADE ) { return _json; }
		JsonArray _itemArray = new JsonArray( ItemsAcquired.Count );
		foreach ( int _item in ItemsAcquired ) { _itemArray.Add( _item ); }
		_json[ "i" ] = _itemArray;
		return _json;
	}
	public override void Deserialize( JsonObject _data ) {
		base.Deserialize( _data );
		// Cleared first so loading onto an existing entity replaces the ids rather than appending
		// to them.
		ItemsAcquired.Clear();
		JsonArray _itemsArray = JSONHelper.Get<JsonArray>( _data, "i" );
		if ( _itemsArray != null ) {
			foreach ( object _v in _itemsArray ) { ItemsAcquired.Add( _v.Cast( -1 ) ); }
		}
	}
}
