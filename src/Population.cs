/*
 * Tracks each player's population value and limit from per-type figures read out of database
 * filter locals ("population" and "maxPopulation"). A static constructor subscribes to global
 * entity events. Creation and repair add a type's figures to the owner's Population, and
 * destruction subtracts them; each change raises the instance and static events. A lazily built
 * static cache maps every database entry to its PopulationInfo. Figures of builders still under
 * construction are summed into a separate cached total that the purchase check adds when testing a
 * new type against the limit.
 */
using System;
using System.Collections.Generic;
using Candlelight;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class Population : PlayerStored
{
	/// <summary>
	/// isFilled is true when either figure is nonzero, so a type with both at 0 is treated as
	/// having no population effect. Adding two infos sums both figures and recomputes isFilled.
	/// </summary>
	public struct PopulationInfo
	{
		public bool isFilled;

		public int Value;

		public int Limit;

		public PopulationInfo(DatabaseEntry _entry)
		{
			FilterValuesLocalData locals = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(_entry);
			// If the entry has no filter locals, every field stays at zero and isFilled is false.
			if ((bool)locals)
			{
				Value = locals.GetValue("population", 0);
				Limit = locals.GetValue("maxPopulation", 0);
				isFilled = Value != 0 || Limit != 0;
			}
			else
			{
				isFilled = false;
				Value = 0;
				Limit = 0;
			}
		}

		public PopulationInfo(int _value, int _limit)
		{
			Value = _value;
			Limit = _limit;
			isFilled = Value != 0 || Limit != 0;
		}

		public static PopulationInfo operator +(PopulationInfo _lhs, PopulationInfo _rhs)
		{
			return new PopulationInfo(_lhs.Value + _rhs.Value, _lhs.Limit + _rhs.Limit);
		}
	}

	public const string NameShort = "ppl";

	public const string NameFull = "Population";

	private static Action<Population> onValuesGlobalChanged;

	private static Action<int> onValuesDown;

	private static Action<int> onValuesUp;

	private static Action<int> onLimitUp;

	private Action onValuesChanged;

	private static Dictionary<EntityData, PopulationInfo> infos;

	private static PopulationInfo? incompleteInfo;

	[Tooltip("Начальный лимит населения")]
	public int LimitStart = 100;

	[SerializeField]
	[PropertyBackingField("Value")]
	private int value;

	[SerializeField]
	[PropertyBackingField("Limit")]
	private int limit;

	public static event Action<Population> OnValuesGlobalChanged
	{
		add
		{
			onValuesGlobalChanged = (Action<Population>)Delegate.Combine(onValuesGlobalChanged, value);
		}
		remove
		{
			onValuesGlobalChanged = (Action<Population>)Delegate.Remove(onValuesGlobalChanged, value);
		}
	}

	public static event Action<int> OnValuesDown
	{
		add
		{
			onValuesDown = (Action<int>)Delegate.Combine(onValuesDown, value);
		}
		remove
		{
			onValuesDown = (Action<int>)Delegate.Remove(onValuesDown, value);
		}
	}

	public static event Action<int> OnValuesUP
	{
		add
		{
			onValuesUp = (Action<int>)Delegate.Combine(onValuesUp, value);
		}
		remove
		{
			onValuesUp = (Action<int>)Delegate.Remove(onValuesUp, value);
		}
	}

	public static event Action<int> OnLimitUP
	{
		add
		{
			onLimitUp = (Action<int>)Delegate.Combine(onLimitUp, value);
		}
		remove
		{
			onLimitUp = (Action<int>)Delegate.Remove(onLimitUp, value);
		}
	}

	public event Action OnValuesChanged
	{
		add
		{
			onValuesChanged = (Action)Delegate.Combine(onValuesChanged, value);
		}
		remove
		{
			onValuesChanged = (Action)Delegate.Remove(onValuesChanged, value);
		}
	}

	/// <summary>
	/// Sums the figures of every EntityBuilder of the current player once. The total is then kept
	/// until OnBuilderConfirm or OnBuilderBuilt clears it. The loop starts from a default info, so
	/// the nullable already has a value when each builder is added.
	/// </summary>
	public static PopulationInfo IncompletePopulationInfo
	{
		get
		{
			if (!incompleteInfo.HasValue)
			{
				List<EntityBuilder> entities = Player.Current.Entities.GetEntities<EntityBuilder>();
				incompleteInfo = default(PopulationInfo);
				foreach (EntityBuilder item in entities)
				{
					PopulationInfo? populationInfo = incompleteInfo;
					incompleteInfo = (populationInfo.HasValue ? new PopulationInfo?(populationInfo.GetValueOrDefault() + GetPopulationInfo(item.Entity)) : null);
				}
			}
			return incompleteInfo.Value;
		}
	}

	static Population()
	{
		EntityBuilder.OnGlobalConfirm += OnBuilderConfirm;
		EntityBuilder.OnGlobalBuilt += OnBuilderBuilt;
		EntityBase.OnEntityCreate += OnEntityCreated;
		EntityBase.OnEntityDestroy += OnEntityDestroyed;
		EntityRepairable.OnEntityRepaired += OnEntityRepaired;
		EntityData.OnCanBuy += OnCanBuy;
	}

	/// <summary>
	/// A falsy entity yields the all-zero info. The first real call fills the cache from every
	/// database entry, sized maxID + 1. After that, looking up an entity that is not among those
	/// entries throws KeyNotFoundException.
	/// </summary>
	public static PopulationInfo GetPopulationInfo(EntityData _entity)
	{
		if ((bool)_entity == false)
		{
			return default(PopulationInfo);
		}
		if (infos == null)
		{
			infos = new Dictionary<EntityData, PopulationInfo>(EntityDatabase.instance.maxID + 1);
			var entries = EntityDatabase.instance.entries;
			foreach (EntityData entityData in entries)
			{
				infos.Add(entityData, new PopulationInfo(entityData));
			}
		}
		return infos[_entity];
	}

	/// <summary>
	/// _mlt is +1 when an entity appears and -1 when it goes away. Builders are skipped because
	/// their figures are counted in IncompletePopulationInfo. An unrepaired repairable contributes
	/// nothing until OnEntityRepaired calls this again. Example: Value 5 with _mlt -1 lowers value
	/// by 5 and raises OnValuesDown with 5, since the events get the per-type figure, not the
	/// product.
	/// </summary>
	private static void OnEntityAppear(EntityBase _entityBase, int _mlt)
	{
		if (_entityBase is EntityBuilder)
		{
			return;
		}
		PopulationInfo populationInfo = GetPopulationInfo(_entityBase.EntityData);
		EntityRepairable entityRepairable = _entityBase as EntityRepairable;
		if ((bool)entityRepairable && !entityRepairable.IsRepaired)
		{
			return;
		}
		if (populationInfo.isFilled)
		{
			Player player = _entityBase.Player;
			// The fields are written directly, bypassing the Value and Limit setters, so the
			// change event fires once below instead of twice.
			player.Population.value += populationInfo.Value * _mlt;
			player.Population.limit += populationInfo.Limit * _mlt;
			player.Population.onValuesChanged.Execute();
			if (populationInfo.Limit * _mlt > 0)
			{
				onLimitUp.Execute(populationInfo.Limit);
			}
			if (populationInfo.Value * _mlt > 0)
			{
				onValuesUp.Execute(populationInfo.Value);
			}
			else if (populationInfo.Value * _mlt < 0)
			{
				onValuesDown.Execute(populationInfo.Value);
			}
		}
	}

	private void Awake()
	{
		// Each instance forwards its own change event to the static OnValuesGlobalChanged, passing
		// itself.
		OnValuesChanged += delegate
		{
			onValuesGlobalChanged.Execute(this);
		};
	}

	public int Value
	{
		get
		{
			return value;
		}
		set
		{
			this.value = value;
			onValuesChanged.Execute();
		}
	}

	public int Limit
	{
		get
		{
			return limit;
		}
		set
		{
			limit = value;
			onValuesChanged.Execute();
		}
	}

	public override void BeforeDeserialize()
	{
		// Before loading, the population starts from zero with LimitStart as its limit.
		value = 0;
		limit = LimitStart;
	}

	public override JsonObject Serialize()
	{
		return null;
	}

	public override void Deserialize(JsonObject _data)
	{
	}

	private static void OnBuilderConfirm(EntityBuilder _builder, bool _b)
	{
		incompleteInfo = null;
	}

	private static void OnBuilderBuilt(EntityBase _base, bool _b)
	{
		incompleteInfo = null;
	}

	private static void OnEntityCreated(EntityBase _e)
	{
		OnEntityAppear(_e, 1);
	}

	private static void OnEntityDestroyed(EntityBase _base, bool _b)
	{
		// When the flag is true, the destruction leaves population unchanged.
		if (!_b)
		{
			OnEntityAppear(_base, -1);
		}
	}

	private static void OnEntityRepaired(EntityBase _entity)
	{
		OnEntityAppear(_entity, 1);
	}

	/// <summary>
	/// Only types that add a positive population are checked. Example: value 90, builders in
	/// progress 5, new type 10 and limit 100 gives 105 &gt; 100, so buying is refused and the
	/// message is set to FailPopulationLimit.
	/// </summary>
	private static void OnCanBuy(EntityData _entity, ref bool _buy, ref string _msg)
	{
		PopulationInfo populationInfo = GetPopulationInfo(_entity);
		if (!populationInfo.isFilled || populationInfo.Value <= 0)
		{
			return;
		}
		Player current = Player.Current;
		if (current.Population.Value + IncompletePopulationInfo.Value + populationInfo.Value > current.Population.Limit)
		{
			_buy = false;
			_msg = "FailPopulationLimit";
		}
	}
}
