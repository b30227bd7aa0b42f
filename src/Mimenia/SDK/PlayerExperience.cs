/*
 * Turns experience, held as an ordinary inventory item, into levels and rewards using a per-level
 * table reached through instance, which reads DataManager.levelData. Entries are indexed by level
 * - 1. check spends experience in threshold-sized chunks while raising Player.Current.level, and
 * the reward methods read the entry for the current or a given level.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK
{
	[System.Serializable]
	public class SingleLevedData
	{
		public int tutorialQuests;
		public int easyQuests;
		public int experience = 100;
		public float challengeChance = 0.05f;
		public List<Item> reward = new List<Item>();
	}

	public class PlayerExperience : MonoBehaviour
	{
		public SingleLevedData[] levels;

		public static PlayerLevelHandler LevelUpEvent;

		public static PlayerExperience instance
		{
			get
			{
				return DataManager.levelData;
			}
		}

		#region Logic

		public static int maxExp
		{
			get
			{
				// Returns -1 once the level reaches levels.Length, so the last table entry is
				// never used as a threshold and check stops.
				return Player.Current.level < instance.levels.Length ? instance.levels[Player.Current.level - 1].experience : -1;
			}
		}

		public static void check()
		{
			int expId = ItemDatabase.instance.expId;
			// maxExp is re-read after each level-up, so one call can gain several levels: with
			// thresholds 100 and 150 and 300 experience, level 1 becomes 3 with 50 left.
			for (var max = maxExp; max > 0 && Player.Current.Items.ItemCount(expId) >= max; max = maxExp)
			{
				UIMainInterface.MainInterface.LvlUpWindowCompleted = false;
				Player.Current.Items.RemoveItem(expId, max, null, StatisticTag.LEVELUP);
				Player.Current.level++;
			}
		}

		public static void TakeReward()
		{
			Player.Current.Items.AddItems(instance.levels[Player.Current.level - 1].reward, null, StatisticTag.LEVELUP, ProcessMethod.NoCheck, DisplayType.Normal);
		}

		public static List<Item> BasicReward(int level)
		{
			var l = new List<Item>
			{
				new Item(ItemDatabase.instance.basicCurrencyId, 0), 
				new Item(ItemDatabase.instance.bankCurrencyId, 0)
			};

			// Out-of-range levels yield both currencies with count 0.
			if (level < 1 || level > instance.levels.Length)
			{
				return l;
			}

			foreach (Item it in l)
			{
				Item tmp = instance.levels[level - 1].reward.Find(r => r.id == it.id);
				if (tmp != null)
				{
					it.Count = tmp.Count;
				}
			}

			return l;
		}

		#endregion
	}
}
