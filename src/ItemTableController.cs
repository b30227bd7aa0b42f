/*
 * Shows a job queue's drops, and optionally its current job's growth frames, on a fixed set of
 * child TableItem slots, and listens to the queue's events while enabled. Awake finds the
 * EntityView and its ComponentJobQueueData, subscribes and fills the table. Each drop update then
 * runs UpdateIcons, which keeps slots whose drops are still listed, resets the rest and hands
 * empty slots to ApplyDrop or ApplyJob. With ActiveTimeout above zero only one slot, itemActive,
 * is live and clickable, and once it empties a Timeout coroutine delays the next one. While drops
 * exist, an optional coroutine shakes, jumps or pulses one occupied slot at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

[ExecuteInEditMode]
public class ItemTableController : MonoBehaviour
{
	/// <summary>
	/// Found in Awake on the same GameObject; not serialized, so it stays null until Awake
	/// succeeds.
	/// </summary>
	[NonSerialized] [HideInInspector] public EntityView View;

	[NonSerialized] [HideInInspector] public ComponentJobQueueData Data;

	private bool isSubscribed = false;

	/// <summary>
	/// Filled by FindIcons in child order; UpdateIcons may swap entries so the active slot sits
	/// last.
	/// </summary>
	[SerializeField] private TableItem[] icons;

	[Candlelight.PropertyBackingField("IsClickable")] [SerializeField] private bool isClickable;

	[Candlelight.PropertyBackingField("DisableAutoScale")] [SerializeField] private bool disableAutoScale = false;

	public bool SplitDrop = false;

	public bool UseGrowthAnimation;

	public Sprite[] GrowthFrames = new Sprite[0];

	public Sprite CustomProductionSprite;

	public ItemSprite[] CustomProductonSprites;

	/// <summary>
	/// The setter pushes the value to every slot, so it has to be reassigned after the slots
	/// change.
	/// </summary>
	public bool IsClickable
	{
		get { return isClickable; }
		set
		{
			isClickable = value;
			foreach (TableItem icon in icons)
			{
				icon.IsClickable = value;
			}
		}
	}

	/// <summary>
	/// Each slot's AutoScale receives the inverse of this value.
	/// </summary>
	public bool DisableAutoScale
	{
		get { return disableAutoScale; }
		set
		{
			disableAutoScale = value;
			foreach (TableItem icon in icons)
			{
				icon.AutoScale = !value;
			}
		}
	}

	/// <summary>
	/// With no slots only this component is removed; without a view or data, every slot is cleared
	/// first through Destroy().
	/// </summary>
	private void Awake()
	{
		if (icons.Length == 0)
		{
			Debug.LogError("No icons listed. You probably do not have any ItemTable objects inside or forgot to apply the prefab. Object: " + name);
			Destroy(this);
			return;
		}

		View = GetComponent<EntityView>();

		if (View == null)
		{
			Destroy();
			return;
		}

		Data = View.Entity.GetData<ComponentJobQueueData>();
		if (Data == null)
		{
			Debug.LogError("Item Table Error! Entity does not have ComponentJobQueueData. Object:" + name);
			Destroy();
			return;
		}

		// Unity calls OnEnable again after Awake; isSubscribed keeps that second call from adding
		// the handlers twice.
		OnEnable();

		// A job already running when the table loads gets its growth frame now instead of waiting
		// for the next OnProduceBegin.
		if (UseGrowthAnimation && Data.GetCurrentJob() != null)
		{
			BeginGrowth(Data, Data.GetCurrentJob());
		}

		UpdateTable(Data);
	}

	/// <summary>
	/// Clears every slot with Set(null, true) before removing the component, so no stale icons
	/// remain.
	/// </summary>
	private void Destroy()
	{
		for (int i = icons.Length - 1; i >= 0; i--)
		{
			icons[i].Set(null, true);
		}

		Destroy(this);
	}

	/// <summary>
	/// Reassigning both flags runs their setters, which copies the stored values onto the newly
	/// found slots.
	/// </summary>
	public void FindIcons()
	{
		icons = GetComponentsInChildren<TableItem>();
		foreach (TableItem icon in icons)
		{
			icon.Owner = this;
		}

		IsClickable = isClickable;
		DisableAutoScale = disableAutoScale;
	}

	private void OnEnable()
	{
		if (TimeoutRoutine != null)
			TimeoutRoutine = StartCoroutine(Timeout());

		// Data stays null when Awake bailed out, so nothing is subscribed then.
		if (Data == null || isSubscribed) return;
		isSubscribed = true;

		Data.OnDropUpdate += UpdateTable;

		// OnDisable unsubscribes under the same two conditions, so those fields need the same
		// values then as now.
		if (ActiveTimeout > 0)
			Data.OnTryClaim += OnTryClaim;

		if (UseGrowthAnimation)
		{
			Data.OnProduceBegin += BeginGrowth;
			Data.OnProduceUpdate += UpdateGrowth;
			Data.OnProduceFinish += EndGrowth;
		}
	}

	private void OnDisable()
	{
		if (TimeoutRoutine != null)
			StopCoroutine(TimeoutRoutine);

		if (Data == null || !isSubscribed) return;
		isSubscribed = false;

		Data.OnDropUpdate -= UpdateTable;

		if (ActiveTimeout > 0)
			Data.OnTryClaim -= OnTryClaim;

		if (UseGrowthAnimation)
		{
			Data.OnProduceBegin -= BeginGrowth;
			Data.OnProduceUpdate -= UpdateGrowth;
			Data.OnProduceFinish -= EndGrowth;
		}
	}

	/// <summary>
	/// Refuses a claim while the timeout coroutine is pending; the AND keeps a refusal from another
	/// handler.
	/// </summary>
	private void OnTryClaim(ComponentJobQueueData _data, ref bool _isAllowed)
	{
		_isAllowed &= TimeoutRoutine == null;
	}

	/// <summary>
	/// Copies the drop list, places the drops through ApplyDrop, then starts the idle animation if
	/// none is running.
	/// </summary>
	private void UpdateTable(ComponentJobQueueData _data)
	{
		UpdateIcons(new List<EntityDrop>(_data.GetDrop()), ApplyDrop);
		AnimStart();
	}

	[Tooltip("Если больше нуля, но одновременно будет активен лишь один элемент на столе, а остальные будут в последней Growth-фазе или невидимы. Следующий элемент станет активен черезе указанное количество секунд.")]
	public float ActiveTimeout = 0;

	private Coroutine TimeoutRoutine = null;

	/// <summary>
	/// Clearing TimeoutRoutine lets ApplyDrop make the active slot clickable and OnTryClaim allow
	/// claims again; then only the slots holding activeDrop are redrawn.
	/// </summary>
	private IEnumerator Timeout()
	{
		yield return new WaitForSeconds(ActiveTimeout);
		TimeoutRoutine = null;
		UpdateActives<EntityDrop>(ApplyDrop);
	}

	private TableItem __itemActive;

	/// <summary>
	/// In timeout mode, clearing a non-null active slot starts the wait before another slot may go
	/// live; every set also refreshes activeDrop.
	/// </summary>
	private TableItem itemActive
	{
		get { return __itemActive; }
		set
		{
			if (ActiveTimeout > 0 && __itemActive != null && value == null && TimeoutRoutine == null)
				TimeoutRoutine = StartCoroutine(Timeout());
			__itemActive = value;
			activeDrop = __itemActive == null ? null : __itemActive.Drop;
		}
	}

	private EntityProduction __activeDrop;

	/// <summary>
	/// Falls back to the active slot's drop when unset, and forgets a drop whose Count has reached
	/// zero, so callers see null for a spent drop.
	/// </summary>
	private EntityProduction activeDrop
	{
		get
		{
			if (__activeDrop == null)
			{
				__activeDrop = __itemActive == null ? null : __itemActive.Drop;
			}
			else if (__activeDrop.Count == 0)
			{
				__activeDrop = null;
			}

			return __activeDrop;
		}
		set { __activeDrop = value; }
	}

	/// <summary>
	/// Picks the sprite for one slot: the live slot, or any slot outside timeout mode, gets a drop
	/// sprite, and other slots show the last growth frame. A null sprite makes Set use the drop
	/// alone.
	/// </summary>
	private void ApplyDrop(TableItem _tableItem, EntityDrop _entityDrop)
	{
		Sprite sprite = null;
		if (itemActive != null)
		{
			// Example with ActiveTimeout 2: the active slot empties, clearing it starts Timeout,
			// this slot becomes active, but since TimeoutRoutine is now set it is unclickable and
			// shows the last growth frame until Timeout redraws it.
			if (itemActive.Drop == null || itemActive.Drop.Count == 0)
			{
				itemActive = null;
			}
		}

		if (ActiveTimeout > 0 && itemActive == null)
			itemActive = _tableItem;

		if (itemActive != null)
		{
			_tableItem.IsClickable = _tableItem.Drop == itemActive.Drop && TimeoutRoutine == null;
		}

		if ((itemActive == null || itemActive == _tableItem) && TimeoutRoutine == null)
		{
			if (_entityDrop != null && _entityDrop.Count > 0)
			{
				// A slot flagged CustomDrop uses its own sprite, otherwise the shared
				// CustomProductionSprite; a matching ItemSprite entry then wins, the first match
				// only.
				sprite = !_tableItem.CustomDrop ? CustomProductionSprite : _tableItem.CustomDropSprite;

				if (CustomProductonSprites != null && CustomProductonSprites.Length > 0)
				{
					foreach (ItemSprite itemSprite in CustomProductonSprites)
					{
						if (itemSprite.Item != _entityDrop.AsItem)
						{
							continue;
						}

						sprite = itemSprite.Sprite;
						break;
					}
				}
			}
		}
		else
		{
			sprite = GrowthFrames.Last();
		}

		if (sprite == null)
		{
			_tableItem.Set(_entityDrop);
		}
		else
		{
			_tableItem.Set(_entityDrop, sprite);
		}
	}

	[Serializable]
	public class ItemSprite
	{
		public ItemData Item;
		public Sprite Sprite;
	}

	private void ApplyJob(TableItem _tableItem, EntityJob _entityDrop)
	{
		_tableItem.Set(_entityDrop.AsItem.icon);
	}

	/// <summary>
	/// Because the list holds only this job, UpdateIcons resets every slot showing anything else
	/// before the job takes a free slot and gets its first frame.
	/// </summary>
	private void BeginGrowth(ComponentJobQueueData _data, EntityJob _entityJob)
	{
		itemActive = null;

		List<EntityJob> list = new List<EntityJob>();
		list.Add(_entityJob);
		UpdateIcons<EntityJob>(list, ApplyJob);

		UpdateGrowth(_data, _entityJob);
	}

	private void EndGrowth(ComponentJobQueueData _data, EntityJob _entityJob)
	{
		itemActive = null;

		// Resets every slot showing the finished job.
		for (int i = icons.Length - 1; i >= 0; i--)
		{
			if (icons[i].Drop == _entityJob)
				icons[i].Reset();
		}
	}

	private void UpdateGrowth(ComponentJobQueueData _data, EntityJob _job)
	{
		if (icons.Length == 0)
		{
			return;
		}

		for (int i = icons.Length - 1; i >= 0; i--)
		{
			if (icons[i].Drop != _job)
			{
				continue;
			}

			// A slot flagged CustomGrowth uses its own frame set instead of GrowthFrames.
			bool custom = icons[i].CustomGrowth;

			int growthFramesLength = (custom ? icons[i].CustomGrowthSprites : GrowthFrames).Length;

			// The index rises as Timer falls: with 4 frames and Length 10, Timer 10 gives 4 -
			// floor(3.6) - 1 = 0 and Timer 1 gives 4 - 0 - 1 = 3, the last frame.
			int n = growthFramesLength -
					Mathf.FloorToInt(
							growthFramesLength *
							((_job.Timer - 1) / (float) _job.Length)
					) - 1;

			icons[i].Set((custom ? icons[i].CustomGrowthSprites : GrowthFrames).GetClamped(n));
		}
	}

	/// <summary>
	/// Tracks how much of one drop is still to be placed; Count starts at the drop's own Count and
	/// is spent per slot.
	/// </summary>
	private class TableElement
	{
		public EntityProduction Item;
		public int Count;

		public TableElement(EntityProduction _element)
		{
			Item = _element;
			Count = _element.Count;
		}

		public TableElement()
		{
			Item = null;
			Count = 0;
		}
	}

	/// <summary>
	/// Works in three passes: build a remaining count per listed drop, keep slots whose drop is
	/// still listed and spend their share while resetting the rest, then fill empty slots in list
	/// order. With SplitDrop a drop of Count 3 takes three slots; without it one slot holds it.
	/// </summary>
	private void UpdateIcons<T>(List<T> drops, Action<TableItem, T> _applyIcon) where T : EntityProduction
	{
		Dictionary<EntityProduction, TableElement> _activeDrops = new Dictionary<EntityProduction, TableElement>();

		foreach (T ep in drops)
		{
			// Dictionary.Add throws on a duplicate key, so the list must not repeat a drop.
			_activeDrops.Add(ep, new TableElement(ep));
		}

		// Swaps the active slot with the last entry so it is filled after every other slot.
		if (itemActive != null)
		{
			int n = icons.IndexOf(itemActive);
			if (n >= 0)
			{
				TableItem _last = icons.Last();
				icons[icons.Length - 1] = itemActive;
				icons[n] = _last;
			}
		}

		if (itemActive != null)
		{
			if (activeDrop == null)
			{
				activeDrop = itemActive.Drop;
			}

			// The active slot is cleared to be refilled below; activeDrop keeps what it held.
			itemActive.Reset();
		}

		foreach (TableItem icon in icons)
		{
			EntityProduction ep = icon.Drop;
			if (ep != null)
			{
				TableElement td;
				// A drop that is no longer listed gets an empty element, so its slot is reset.
				if (!_activeDrops.ContainsKey(ep))
					td = new TableElement();
				else
					td = _activeDrops[ep];

				if (td.Count <= 0)
				{
					icon.Reset();
				}
				else
				{
					td.Count -= SplitDrop ? 1 : ep.Count;
				}
			}
			else
			{
				icon.Reset();
			}
		}

		// With nothing listed, every slot has gone through Reset and nothing is left to fill.
		if (drops.Count == 0)
		{
			return;
		}

		UpdateActives(_applyIcon);

		int i = 0;
		TableElement _current = null;
		foreach (TableItem _slot in icons)
		{
			if (_slot.Drop != null) continue;

			if (_current == null)
			{
				// i persists across slots, so drops are used in list order and spent ones are
				// skipped.
				while (i < drops.Count)
				{
					_current = _activeDrops[drops[i++]];
					if (_current.Count <= 0)
					{
						_current = null;
						continue;
					}

					break;
				}
			}

			// All listed drops are placed; the remaining empty slots stay empty.
			if (_current == null)
			{
				return;
			}

			_applyIcon(_slot, (T) _current.Item);
			_slot.Drop = _current.Item;
			if (_slot == itemActive)
			{
				activeDrop = _slot.Drop;
			}

			_current.Count -= SplitDrop ? 1 : _current.Item.Count;
			if (_current.Count <= 0)
				_current = null;
		}
	}

	/// <summary>
	/// Reapplies the icon to each slot holding activeDrop; nothing happens when it is null or
	/// spent.
	/// </summary>
	private void UpdateActives<T>(Action<TableItem, T> _applyIcon) where T : EntityProduction
	{
		if (activeDrop != null)
			foreach (TableItem icon in icons)
			{
				if (icon.Drop == activeDrop)
				{
					_applyIcon(icon, (T) activeDrop);
				}
			}
	}

	private void AnimStop()
	{
		if (AnimRoutine != null)
		{
			StopCoroutine(AnimRoutine);
			AnimRoutine = null;
			if (trans)
			{
				trans.localPosition = position;
				trans.localScale = scale;
			}
		}
	}

	/// <summary>
	/// Runs at most one animation, and only when an animation is chosen and the queue reports
	/// drops.
	/// </summary>
	private void AnimStart()
	{
		if (Animation == 0 || AnimRoutine != null)
			return;
		if (Data == null || !Data.GotDrop())
			return;

		trans = null;
		DropIndex = 0;

		IEnumerator _anim = null;
		switch (Animation)
		{
			case AnimationType.Shaking:
				_anim = AnimShake();
				break;

			case AnimationType.Jumping:
				_anim = AnimJump();
				break;

			case AnimationType.Pulsing:
				_anim = AnimPulse();
				break;
		}

		if (_anim != null)
			AnimRoutine = StartCoroutine(_anim);
	}

	private int DropIndex = 0;

	/// <summary>
	/// Steps round-robin to the next slot holding a drop and stores its transform, scale and
	/// position for ResetDrop and AnimStop. With three slots and DropIndex 0 it checks 1, 2, then
	/// 0. Returning false ends the animation loop.
	/// </summary>
	private bool GetDrop()
	{
		if (Data == null || !Data.GotDrop())
		{
			trans = null;
			return false;
		}

		for (int i = 0; i < icons.Length; i++)
		{
			DropIndex = (DropIndex = ++DropIndex % icons.Length);
			if (icons[DropIndex].Drop != null)
			{
				trans = icons[DropIndex].transform;
				scale = trans.localScale;
				position = trans.localPosition;
				return true;
			}
		}

		trans = null;
		return false;
	}

	private void ResetDrop()
	{
		if (trans != null)
		{
			trans.localPosition = position;
			trans.localScale = scale;
		}
	}

	public enum AnimationType
	{
		None,
		Shaking,
		Jumping,
		Pulsing
	}

	public AnimationType Animation;

	/// <summary>
	/// Slot being animated; null breaks the frame loops.
	/// </summary>
	private Transform trans;
	private Vector3 scale;
	private Vector3 position;

	private Coroutine AnimRoutine;

	private IEnumerator AnimJump()
	{
		Vector3[] offsets = new Vector3[7];
		offsets[0] = Vector3.zero;
		offsets[1] = Vector3.zero;
		offsets[2] = Vector3.up * .1f;
		offsets[3] = Vector3.up * .12f;
		offsets[4] = Vector3.up * .09f;
		offsets[5] = Vector3.zero;
		offsets[6] = Vector3.zero;

		Vector3[] scales = new Vector3[10];
		scales[0] = Vector3.one;
		scales[1] = new Vector3(1.05f, .95f, 1);
		scales[2] = new Vector3(.95f, 1.05f, 1);
		scales[3] = new Vector3(.99f, 1.01f, 1);
		scales[4] = Vector3.one;

		scales[5] = new Vector3(.99f, 1.01f, 1);
		scales[6] = new Vector3(.95f, 1.05f, 1);
		scales[7] = new Vector3(.93f, 1.10f, 1);
		scales[8] = new Vector3(1.08f, .92f, 1);
		scales[9] = Vector3.one;

		float time;
		while (GetDrop())
		{
			// Time advances at 1.1 times frame time, so one hop lasts about 0.91 seconds before
			// the slot is restored and rests 1.5 to 3 seconds.
			for (time = 0; time < 1; time += Time.deltaTime * 1.1f)
			{
				if (trans == null)
					break;

				trans.localPosition = position + offsets.Lerp(time);
				trans.localScale = Vector3.Scale(scales.Lerp(time), scale);
				yield return null;
			}

			ResetDrop();
			yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3));
		}

		AnimStop();
	}

	private IEnumerator AnimShake()
	{
		Vector3[] offsets = new Vector3[5];
		for (int i = offsets.Length - 1; i >= 0; i--)
		{
			// Offsets are drawn once per animation run, so every shake repeats the same path.
			offsets[i] = Vector2.one.RandomXY(-0.01f, 0.01f);
		}

		float time;
		while (GetDrop())
		{
			for (time = 0; time < 1; time += Time.deltaTime)
			{
				if (trans == null)
					break;

				// sin(pi * time) is zero at both ends, so the slot starts and finishes at its
				// stored position.
				trans.localPosition = position + offsets.Lerp(time) * Mathf.Sin(Mathf.PI * time);
				yield return null;
			}

			ResetDrop();
			yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3));
		}

		AnimStop();
	}

	private IEnumerator AnimPulse()
	{
		float time;
		while (GetDrop())
		{
			for (time = 0; time < 1; time += Time.deltaTime)
			{
				if (trans == null)
					break;

				// Scale peaks at 1.1 times the stored scale at time 0.5 and returns to it at 1.
				trans.localScale = scale * (1 + 0.1f * Mathf.Sin(Mathf.PI * time));
				yield return null;
			}

			ResetDrop();
			yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 3));
		}

		AnimStop();
	}
}
