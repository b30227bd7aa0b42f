/*
 * Shows the daily bonus entity. When the bonus is ready it shows a bubble with the current bonus
 * icon and reveals the chest. On collection it plays the character's happy animation and opens the
 * chest. It holds the item effects, releases them from the chest after 3 seconds, then hides the
 * chest 5 seconds later. Subscriptions made in Init are removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityDailyView : MonoBehaviour, IEntityView
{
	public Animator Character;
	public Animator Chest;
	

	private EntityDaily owner;

	private bool isHiding;

	public void Init(EntityBase _base, EntityData _data)
	{
		owner = _base as EntityDaily;
		if (owner == null)
		{
			return;
		}

		owner.OnReady += OnReady;
		owner.OnBeforeCollected += OnBeforeCollected;
		owner.OnCollected += OnCollected;

		if(Chest != null)
		{
			Chest.gameObject.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		if (owner == null)
		{
			return;
		}
		owner.OnReady -= OnReady;
		owner.OnBeforeCollected -= OnBeforeCollected;
		owner.OnCollected -= OnCollected;
		owner = null;
	}

	private void OnReady()
	{
		// A ready signal during the hide delay stops this component's coroutines and hides the
		// chest at once.
		if(isHiding)
		{
			StopAllCoroutines();
			if (Chest != null)
			{
				Chest.gameObject.SetActive(false);
			}
		}
		var item = owner.BonusList[owner.BonusPosition];
		Bubbles.ShowCustom(owner.BubbleNode, "coin", Bubbles.BDrop(item.Data.icon));
		if(Chest != null)
		{
			Chest.gameObject.SetActive(true);
		}
	}

	private void OnBeforeCollected()
	{
		Bubbles.Hide(owner.BubbleNode, "coin");
		// The delay begins only when a chest exists, matching the guarded EffectDelayEnd in
		// OnCollected.
		if(Chest != null)
		{
			owner.Player.Items.EffectDelayBegin();
		}
	}

	private void OnCollected()
	{
		if(Character != null)
		{
			Character.Play("happy");
		}
		if (Chest != null)
		{
			Chest.SetTrigger("Open");
			var effects = owner.Player.Items.EffectDelayEnd();
			// Effects are redirected so they play from the chest.
			foreach(var x in effects.Stack)
			{
				x.Object = Chest.gameObject;
			}
			this.CallTimeout(() => HideChest(effects), 3);
		}
	}

	private void HideChest(Mimenia.SDK.Items.PlayerItems.EffectStack _effects)
	{
		owner.Player.Items.EffectDelayExecute(_effects);
		Chest.SetTrigger("Hide");
		isHiding = true;
		this.CallTimeout(HideChest, 5);
	}

	public void HideChest()
	{
		if(Chest != null)
		{
			Chest.gameObject.SetActive(false);
		}
		isHiding = false;
	}
}
