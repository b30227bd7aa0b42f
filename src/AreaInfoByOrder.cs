/*
 * Picks unlock requirements, price, rewards and time for an area from a shared ordered table
 * rather than from the area itself. The table row depends on how many areas are already unlocked
 * or in progress. Each override reads CurrentInfo. When it is null, the area is unlockable, free
 * and unrewarded, with zero unlock time.
 */
using UnityEngine;
using System.Collections.Generic;

using Mimenia.SDK.Items;

public class AreaInfoByOrder : AreaInfoController
{
	[HideInPlay]
	public int AreasUnlocked;

	public StringLocale PopulationNeedTag = "population_need";
	public StringLocale LevelNeededTag = "Level_needed";
	
	[System.Serializable]
	public class UnlockInfo
	{		
		public int Level;
		public int Population;
		public int UnlockTime;
		
		public List<Item> Price = new List<Item>();
		public List<Item> Rewards = new List<Item>();
	}
	public UnlockInfo[] OrderedInfo = new UnlockInfo[1];
		
	public UnlockInfo CurrentInfo
	{
		get
		{
            // Row index is unlocked plus in-progress minus default-unlocked areas, e.g. 5
            // unlocked, 1 in progress and 2 default selects entry 4.
            return OrderedInfo.GetClamped(AreaManager.instance.AreasUnlocked.Count + AreaManager.instance.AreasInProgress.Count - AreaManager.instance.UnlockedByDefaultCount);
		}
	}



	public override bool GetAreaUnlockable(Area _area)
	{
		if(CurrentInfo == null) return true;

		// A positive level on the area wins; zero or negative falls back to the ordered row.
		// Population below follows the same rule.
		var reqLevel = (_area.Level <= 0) ? CurrentInfo.Level : _area.Level;

		var player = Mimenia.SDK.Player.Current;
		if(player.level < reqLevel)
		{
			var msg = Language.Get(LevelNeededTag.Tag, reqLevel.ToString());
			SoaringText.instance.Init(msg);
			return false;
		}

		var reqPopuln = (_area.Population <= 0) ? CurrentInfo.Population : _area.Population;
				
		// A population shortfall shows a people prompt instead of a text with the required number.
		if(player.Population.Value < reqPopuln)
		{
			NeedPeopleMessages.Instance.Show(false);
			return false;
		}

		return true;
	}
	
	public override List<Item> GetAreaPrice(Area _area, List<Item> _customPrice)
	{
		if(CurrentInfo == null) return new List<Item>();

		return CurrentInfo.Price;
	}
	
	public override List<Item> GetAreaReward(Area _area, List<Item> _customReward)
	{
		if(CurrentInfo == null) return new List<Item>();

		return CurrentInfo.Rewards;
	}
	
	public override int GetAreaUnlockTime(Area _area, int _customTime)
	{
		if(CurrentInfo == null) return 0;

		return CurrentInfo.UnlockTime;
	}
}
