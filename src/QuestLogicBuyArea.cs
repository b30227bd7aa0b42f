/*
 * Completes when a particular purchasable area is unlocked. In Auto mode SelectArea picks the
 * cheapest locked area whose level is below the player's level, and its index is saved under "i";
 * in Manual mode AreaIndex is the configured value and is not serialized. Completion comes from
 * the global unlock event or, at start, from AreaManager's unlocked state, and the bonus reward
 * converts RewardPerCoin using the area's base price.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;

public class QuestLogicBuyArea :  QuestLogic
{
	public enum SelectionKind
	{
		[Tooltip("Выбор зоны покупки вручную")]
		Manual,
		[Tooltip("Выбирает самую дешевую ещё не купленную зону")]
		Auto,
	}

	public SelectionKind		Kind;

	public	int					AreaIndex = -1;

	public const string Name = "Quests/BuyArea";
	public const string Description = "Купить определённую территорию";

	public ItemFloat[]	RewardPerCoin = new ItemFloat[0];

	public override Item[]		GetBonusReward()
	{
		// No bonus without per-coin rates or a resolved area.
		if (RewardPerCoin.Length == 0 || Target == null)
			return null;
		return ItemHelper.Convert(RewardPerCoin, Target.BasicPrice);
	}

	Area	Target
	{
		get { return AreaManager.instance[AreaIndex]; }
		set { AreaIndex = value != null ? value.Index : -1; }
	}

	protected override void		OnQuestBegin()
	{
		base.OnQuestBegin();
		SelectArea();
		Area.OnGlobalUnlocked += CheckUnlocked;
	}

	public override void		InitObjectives(bool _forced = false)
	{
		// An area already chosen is kept unless the call is forced.
		if (Target != null && !_forced)
			return;
		SelectArea();
	}

	void						SelectArea()
	{
		// Skipped when IsLoaded is set, so the index restored by Deserialize stays; if no area
		// qualifies, Target becomes null and ShouldAbandon returns true.
		if (Kind == SelectionKind.Auto && !IsLoaded)
		{
			Area minArea = null;
			int minPrice = int.MaxValue;
			foreach (Area area in AreaManager.instance.Areas)
				if (!area.Unlocked && area.Level < Player.Current.level)
					if (area.BasicPrice < minPrice)
					{
						minPrice = area.BasicPrice;
						minArea = area;
					}
			Target = minArea;
		}
	}

	public override bool		ShouldAbandon()			{ return Target == null; }

	protected override void		OnStart()
	{
		if (CheckComplete())
			Complete();
	}
	protected override void		OnEnd()					{ Area.OnGlobalUnlocked -= CheckUnlocked; }

	void						CheckUnlocked(Area _area, bool _b)
	{
		if (_area.Index == AreaIndex && _b)
		{
			Extensions.Execute(onProgressUpdate);
			Complete();
		}
	}

	bool						CheckComplete()
	{
		// Reports incomplete unless the active player is the current one.
		if (!Player.Active.IsCurrent())
			return false;
		return AreaManager.GetUnlocked(AreaIndex);
	}

	public override QuestActions.Objective	GetObjectivesInfo()
	{
		return new QuestActions.Objective(
			this,
			Language.Get("QuestBuyArea") + ": " + (Target != null ? Target.name.CapitalLocalize() : "???"),
			Language.Get("QuestBuyArea_hint"),
			Icons.area.GetSprite(),
			CheckComplete());
	}

	public override void	Show()
	{
		if (Target != null)
			ShowObject(Target.gameObject);
	}

	public override JsonObject	Serialize()
	{
		JsonObject obj = base.Serialize();
		if (Kind == SelectionKind.Manual)
			return obj;
		obj["i"] = AreaIndex;
		return obj;
	}
	public override void		Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		if (Kind == SelectionKind.Auto)
			AreaIndex = JSONHelper.Get(_data, "i", -1);
	}
}
