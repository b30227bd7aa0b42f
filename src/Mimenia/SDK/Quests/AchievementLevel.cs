/*
 * Declares one achievement level: a goal count, the items given as its reward and a string id.
 */
using UnityEngine;
using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Entities;

namespace Mimenia.SDK.Quests
{
	[Serializable]
	public class AchievementLevel
	{
		public int goal;
		public Item[] reward;
		public string id;
	}
	
}
