/*
 * Extension methods on Player that derive progress from the PlayerExperience table and the held
 * experience count: the amount still needed for the next level or a given level, a grant of
 * exactly that amount, and which quarter of the current bar is filled.
 */
using Mimenia.SDK;
using UnityEngine;

namespace Mimenia.SDK
{
	public static class _PlayerExperience
	{
		/// <summary>
		/// Получить сколько опыта нужно до следующего уровня
		/// </summary>
		public static int ExpNeedToLevel(this Player _player)
		{
			if (!PlayerExperience.instance.levels.IsInRange(_player.level - 1))
			{
				return 0;
			}

			return PlayerExperience.instance.levels[_player.level - 1].experience - (int) _player.Items.Experience.Count;
		}

		public static int ExpNeedToLevel(this Player _player, int _level)
		{
			if (_player.level >= _level)
			{
				return 0;
			}

			int val = 0;

			// Sums thresholds from the current level up to the one before _level, skipping indexes
			// outside the table. Going from level 2 to 4 adds entries 1 and 2, then subtracts held
			// experience, floored at 0.
			for (int i = _player.level - 1; i < _level - 1; ++i)
			{
				if (PlayerExperience.instance.levels.IsInRange(i))
				{
					val += PlayerExperience.instance.levels[i].experience;
				}
			}

			return Mathf.Max(val - (int)_player.Items.Experience.Count, 0);
		}

		/// <summary>
		/// Заполняет прогресс до максимума
		/// </summary>
		public static void LevelUp(this Player _player)
		{
			// Only adds the items; the level changes when PlayerExperience.check runs.
			_player.Items.AddItem(_player.Items.Experience.id, _player.ExpNeedToLevel(), null, Plugins.StatisticTag.LEVELUP);
		}

		public static int LevelQuater(this Player _player)
		{
			// The quarter size is the threshold divided by 4. With threshold 100 and 60
			// experience, 60 / 25 gives quarter 2, and the result is clamped to 0..3.
			int perQuater = PlayerExperience.instance.levels[_player.level - 1].experience >> 2;
			int quater = (int)_player.Items.Experience.Count / perQuater;

			if (quater <= 0)
			{
				return 0;
			}

			if (quater >= 3)
			{
				return 3;
			}

			return quater;
		}
	}
}
