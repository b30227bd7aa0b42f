/*
 * Unity view of the snowman that shows sprite overlays for each configured item the owner has
 * acquired. Init stores the owner and runs OnEnable, which subscribes to the owner's state and
 * item events; OnDisable removes them. Entering the upgrade state plays the build animation and
 * shows only acquired overlays, while other states restore all renderers.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

public class EntitySnowmanView : MonoBehaviour, IEntityView {
	// FIELDS
	[NonSerialized] public EntitySnowman Owner;
	public Animator Anim;
	/// <summary>
	/// Maps one item id to the renderers it reveals and the sprite each one gets.
	/// </summary>
	[Serializable] private class ItemModifier {
		[Id( typeof( ItemDatabase ) )] public int ItemID;
		[Serializable] public class SpriteLink {
			public SpriteRenderer Renderer;
			public Sprite Sprite;
		}
		public SpriteLink[] Links = new SpriteLink[ 0 ];
	}
	[SerializeField] private ItemModifier[] mods = new ItemModifier[ 0 ];
	public StringHashed Idle = "stay";
	public StringHashed Build = "birth_1";
	/// <summary>
	/// Set by UpdateView so StateChanged knows to re-enable every renderer once the state leaves
	/// upgrade.
	/// </summary>
	private bool renderersDisabled = false;
	// METHODS
	private void Reset() {
		Anim = GetComponentInChildren<Animator>( true );
	}
	public void Init( EntityBase _base, EntityData _data ) {
		Owner = _base as EntitySnowman;
		OnEnable();
	}
	private void OnEnable() {
		if ( Owner == null ) { return; }
		// Unsubscribing first keeps handlers from being added twice when Init and Unity both call
		// OnEnable.
		OnDisable();
		Owner.OnStateChangedEvent += StateChanged;
		Owner.OnItemAcquired += Sold;
		// Applies the current state at once instead of waiting for the next change.
		StateChanged( Owner, Owner.CurrentEntityState );
	}
	private void OnDisable() {
		if ( Owner == null ) { return; }
		Owner.OnStateChangedEvent -= StateChanged;
		Owner.OnItemAcquired -= Sold;
	}
	private void Sold( Item[] _items ) {
		for ( int _i = 0; _i < mods.Length; _i++ ) {
			ItemModifier _m = mods[ _i ];
			if ( !Owner.ItemsAcquired.Contains( _m.ItemID ) ) { continue; }
			// Puffs play for every acquired item that has links, not only for those in _items.
			foreach ( var _l in _m.Links ) { ClickerObjectBase.PlayPuff( _l.Renderer.transform.position, "Puff" ); }
		}
		UpdateView();
	}
	public void UpdateView() {
		renderersDisabled = true;
		for ( int _i = 0; _i < mods.Length; _i++ ) { foreach ( var _l in mods[ _i ].Links ) { _l.Renderer.enabled = false; } }
		for ( int _i = 0; _i < mods.Length; _i++ ) {
			ItemModifier _m = mods[ _i ];
			if ( !Owner.ItemsAcquired.Contains( _m.ItemID ) ) { continue; }
			foreach ( var _l in _m.Links ) {
				_l.Renderer.enabled = true;
				_l.Renderer.sprite = _l.Sprite;
			}
		}
	}
	private void StateChanged( EntityBase _entityBase, EntityState _entityState ) {
		switch ( _entityState ) {
			case EntityState.UPGRADE:
				Anim.Play( Build.Hash );
				UpdateView();
				break;
			default:
				if ( renderersDisabled ) {
					for ( int _i = 0; _i < mods.Length; _i++ ) { foreach ( var _l in mods[ _i ].Links ) { _l.Renderer.enabled = true; } }
					renderersDisabled = false;
				}
				Anim.Play( Idle.Hash );
				break;
		}
	}
}
