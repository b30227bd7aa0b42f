using System;
using Mimenia.EXPression;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;

/// <summary>
/// Daily bonus object: hands out one bonus from a list per day, moves the position forward on
/// consecutive days and resets according to Logic.
/// </summary>
public class EntityDaily : EntityBase
{
	/// <summary>
	/// Логика работы ежедневного бонуса
	/// </summary>
	public enum LogicType
	{
		/// <summary>
		/// После получения предыдущий бонус будет равен нулю, если игрок не вошёл N дней
		/// </summary>
		ResetAfterNDays,
		/// <summary>
		/// После получения бонус будет равен нулю, если вошёл не в ежедневный день
		/// </summary>
		ResetIfNotDaily
	}

	/// <summary>
	/// Если истина - сущность будет принудительно скрыта пока значение не будет изменено вручную
	/// </summary>
	[SerializeField, Tooltip("Если истина - сущность будет принудительно скрыта пока значение не будет изменено вручную")]
	private bool isForcedHidden;
	public int LevelRequired = 1;
	[Id(typeof(QuestDatabase))] public int QuestRequired = -1;
	public LogicType Logic;

	[SerializeField, ExpressionArgument("L", 1, "Уровень игрока")]
	private ItemDynamic[] bonusListIntro = new ItemDynamic[0];

	[SerializeField]
	private ItemDynamic[] bonusListDefault = new ItemDynamic[0];
	private bool useIntroList = true;

	/// <summary>
	/// Принудительно скрыта ли сущность
	/// </summary>
	public bool IsForcedHidden
	{
		get { return isForcedHidden; }
		set
		{
			if(isForcedHidden != value)
			{
				isForcedHidden = value;
				if (isForcedHidden)
				{
					ViewObjectDestroy();
				}
				else
				{
					ViewObjectCreate();
				}
			}
		}
	}

	/// <summary>
	/// Доступна ли сущность
	/// </summary>
	public bool IsEnabled
	{
		get
		{
			if (isForcedHidden) return false;

			if (Player.level < LevelRequired) return false;

			QuestData quest = QuestDatabase.Instance[QuestRequired];
			if (quest != null && !Player.Quests.IsPlayingOrComplete(quest)) return false;

			return true;
		}
	}

	/// <summary>
	/// Список предметов-бонусов. Если игрок не вошёл в ежедневный день или N дней (см. Logic)
	/// текущий бонус сбросится до 0
	/// </summary>
	public Item[] BonusList
	{
		get
		{
			// The bonus formulas are evaluated with L as the player's level and F as the friend
			// count.
			return ItemDynamic.AsItems(useIntroList ? bonusListIntro : bonusListDefault, new Expression.Arg("L", Player.level), new Expression.Arg("F", SocialManager.friends.Count));
		}
	}

	/// <summary>
	/// Какую позицию сейчас нужно выдать
	/// </summary>
	public int BonusPosition { get; private set; }

	/// <summary>
	/// Бонус уже был выдан
	/// </summary>
	private bool isCollected;
	public bool IsCollected
	{
		get { return isCollected; }
		set
		{
			if(isCollected != value)
			{
				isCollected = value;
				if (isCollected)
				{
					OnBeforeCollected.Execute();
					// The reward is added before firstCollectDate is set, so only the first
					// collection of a streak sets the date.
					Player.Items.AddItem(BonusList[BonusPosition], ViewGameObject, StatisticTag.QUEST, ProcessMethod.OnlyInfiniteInventory, DisplayType.Drop);
					firstCollectDate = firstCollectDate ?? DateTime.Now.Date;
					OnCollected.Execute();
				}
				else ShowReady();
			}
		}
	}

	/// <summary>
	/// Событие, которое вызывается до выдачи бонуса
	/// </summary>
	public event Action OnBeforeCollected;
	/// <summary>
	/// Событие, которое вызывается после выдачи бонуса
	/// </summary>
	public event Action OnCollected;
	/// <summary>
	/// Событие, которое вызывает, в ключ тот момент, когда это оттображается в игре (но не была выдана - чтобы игрок мог увидеть о чём идёт речь в этот раз)
	/// </summary>
	public event Action OnReady;

	public void DoCollect()
	{
		IsCollected = true;
	}
	
	protected override void Init()
	{
		base.Init();
		ComponentMapObjectData data = GetData<ComponentMapObjectData>();
		data.IsClickableSet(this, true, 10);
		data.IsDraggable = false;

		// An empty intro list is skipped so BonusList is never indexed in an empty array for that
		// reason.
		if(useIntroList && bonusListIntro.Length == 0)
		{
			useIntroList = false;
		}
		
		if (Player.level < LevelRequired)
		{
			// Until the level or quest gate is met the view is not created; these handlers retry
			// on level-up or quest start.
			Mimenia.SDK.Player.OnLevelUp += TryCreate;
		}

		QuestData quest = QuestDatabase.Instance[QuestRequired];
		if (quest != null && !Player.Quests.IsPlayingOrComplete(quest))
		{
			CBQuestManager.OnQuestBegin += TryCreate;
		}
	}

	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
	{
		// Unsubscribing from the static events keeps them from holding on to a destroyed entity.
		Mimenia.SDK.Player.OnLevelUp -= TryCreate;
		CBQuestManager.OnQuestBegin -= TryCreate;
		base.Destroy(_isClearing, _removeViewObject);
	}

	private void TryCreate(Mimenia.SDK.Player _player)
	{
		ViewObjectCreate();
	}
	private void TryCreate(QuestActionsOrder _questActionsOrder)
	{
		if(_questActionsOrder.OwnerQuest.id == QuestRequired)
		{
			ViewObjectCreate();
		}
	}

	protected override GameObject ViewObjectInstantiate(EntityData _entity)
	{
		if (!IsEnabled) return null;
		return base.ViewObjectInstantiate(_entity);
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		if (!IsCollected)
		{
			ShowReady();
		}
	}

	private void ShowReady()
	{
		OnReady.Execute();
	}

	public override JsonObject Serialize()
	{
		JsonObject data = base.Serialize();

		// A day change during play advances the streak before saving, treating it as a consecutive
		// day.
		if(Mimenia.SDK.Player.Current.IsDateChangedNow)
		{
			SkipToNextDay(true);
		}

		data["cl"] = this.IsCollected;
		data["b"] = this.BonusPosition;

		if (this.firstCollectDate != null) data["dt"] = this.firstCollectDate.Value.ToBinary();
		if(useIntroList) data["in"] = true;
		if (isForcedHidden) data["h"] = true;
		return data;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		this.isCollected = JSONHelper.Get(_data, "cl", false);
		this.firstCollectDate = _data != null && _data.ContainsKey("dt") ? DateTime.FromBinary(JSONHelper.Get(_data, "dt", default(long))) : (DateTime?)null;
		// Without any data the intro list stays in use; with data it is only kept if "in" was
		// saved, and never when the intro list is empty.
		this.useIntroList = !(_data != null && !_data.ContainsKey("in")) && bonusListIntro.Length > 0;
		this.BonusPosition = JSONHelper.Get(_data, "b", 0);
		this.isForcedHidden = JSONHelper.Get(_data, "h", false);

		if(Mimenia.SDK.Player.Current.IsDateChanged)
		{
			SkipToNextDay(Mimenia.SDK.Player.Current.IsDaily);
		}
	}

	private DateTime? firstCollectDate;

	public void SkipToNextDay(bool _isDaily)
	{
		bool reset;
		switch (Logic)
		{
			case LogicType.ResetIfNotDaily:
			{
				reset = !_isDaily;
				if (!reset && isCollected)
				{
					// Position stops at the last entry; once the last entry of the intro list is
					// collected, the default list follows from position 0.
					if (useIntroList && BonusPosition >= BonusList.Length - 1)
					{
						reset = true;
					}
					BonusPosition = Math.Min(BonusList.Length - 1, BonusPosition + 1);
				}
				break;
			}
			case LogicType.ResetAfterNDays:
			{
				// Resets when more days have passed since the first collection than the list has
				// entries (for 7 entries, after 7 days), when the position is already past the
				// end, or when advancing a collected bonus runs past the end. The increment
				// happens only if the first two checks are false.
				reset = (firstCollectDate != null && DateTime.Now > firstCollectDate.Value.AddDays(BonusList.Length)) || (BonusPosition >= BonusList.Length || (isCollected && ++BonusPosition >= BonusList.Length ));
				break;
			}
			default: reset = false; break;
		}
		if (reset)
		{
			BonusPosition = 0;
			firstCollectDate = null;
			useIntroList = false;
		}
		// A new day always reopens the bonus and raises OnReady.
		IsCollected = false;
	}
}
