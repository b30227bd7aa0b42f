using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Plugins;
using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

[System.Serializable]
public class TaskData : DatabaseEntry
{
	public List<Expression.Arg> Arguments = new List<Expression.Arg>();
	
	[SerializeField]
	QuestType category;
	
	public WeightedList RequestList = new WeightedList()
	{
		CheckItemLevels = true
	};

	public WeightedList RewardList = new WeightedList()
	{
		CheckItemLevels = false
	};

	public List<PremadeQuest> PremadeQuests = new List<PremadeQuest>();
	public int PremadeQuestMaxID = -1;

	static Dictionary<Expression, float[]> weightCaches = new Dictionary<Expression, float[]>();

	static TaskData()
	{
		PlayerItems.ItemsUpdatedEventGlobal += ClearWeightCache;
	}
	
	#region API_FUNCTIONS
	static Expression.Arg[] GetItemInfo(Item _item)
	{
		return new Expression.Arg[]
		{
				new Expression.Arg("l", _item.Data.Level),
				new Expression.Arg("L", Player.Current.level),
				new Expression.Arg("P", _item.Data.BasicPrice),
				new Expression.Arg("E", _item.Data.ExpOnUse),
				new Expression.Arg("C", (int)_item.Count)
		};
	}
	
	static Expression.Arg[] GetItemInfo(ItemData _item)
	{
		return new Expression.Arg[]
		{
				new Expression.Arg("l", _item.Level),
				new Expression.Arg("L", Player.Current.level),
				new Expression.Arg("P", _item.BasicPrice),
				new Expression.Arg("E", _item.ExpOnUse),
				new Expression.Arg("C", Player.Current.Items.ItemCount(_item.id))
		};
	}
	
	public static int CalculateForItem(Expression _formula, Item _item, WeightedItemBase _group, params IList<Expression.Arg>[] _additionalArguments)
	{
		IList<Expression.Arg>[] lists = new IList<Expression.Arg>[3 + (_additionalArguments == null ? 0 : _additionalArguments.Length)];
		lists[0] = _formula.SavedArguments;
		lists[1] = _group.Arguments;
		lists[2] = GetItemInfo(_item);
		
		if(_additionalArguments != null)
		{
			for(int i = _additionalArguments.Length - 1; i >= 0; i--)
			{
				lists[3 + i] = _additionalArguments[i];
			}
		}
		
		return Mathf.RoundToInt((float)_formula.Evaluate(lists));
	}
	
	public static int CalculateForItem(Expression _formula, ItemData _item, WeightedItemBase _group, params IList<Expression.Arg>[] _additionalArguments)
	{
		IList<Expression.Arg>[] lists = new IList<Expression.Arg>[3 + (_additionalArguments == null ? 0 : _additionalArguments.Length)];
		lists[0] = _formula.SavedArguments;
		lists[1] = _group.Arguments;
		lists[2] = GetItemInfo(_item);
		
		if(_additionalArguments != null)
		{
			for(int i = _additionalArguments.Length - 1; i >= 0; i--)
			{
				lists[3 + i] = _additionalArguments[i];
			}
		}
		
		return Mathf.RoundToInt((float)_formula.Evaluate(lists));
	}
	
	public static int Calculate(Expression _formula, WeightedItemBase _group, params IList<Expression.Arg>[] _additionalArguments)
	{
		IList<Expression.Arg>[] lists = new IList<Expression.Arg>[2 + (_additionalArguments == null ? 0 : _additionalArguments.Length)];
		lists[0] = _formula.SavedArguments;
		lists[1] = _group.Arguments;
		
		if(_additionalArguments != null)
		{
			for(int i = _additionalArguments.Length - 1; i >= 0; i--)
			{
				lists[2 + i] = _additionalArguments[i];
			}
		}
		
		return Mathf.RoundToInt((float)_formula.Evaluate(lists));
	}
	
	public static float Calculate(Expression _formula, params IList<Expression.Arg>[] _additionalArguments)
	{
		IList<Expression.Arg>[] lists = new IList<Expression.Arg>[1 + (_additionalArguments == null ? 0 : _additionalArguments.Length)];
		lists[0] = _formula.SavedArguments;
		
		if(_additionalArguments != null)
		{
			for(int i = _additionalArguments.Length - 1; i >= 0; i--)
			{
				lists[1 + i] = _additionalArguments[i];
			}
		}
		
		return (float)_formula.Evaluate(lists);
	}

	public static float CalculateWeight(Expression _weightFormula, ItemData _item, WeightedItemBase _group)
	{
		float[] cache;
		float cachedWeight;
		
		if(weightCaches.TryGetValue(_weightFormula, out cache))
		{
			cachedWeight = cache[_item.id];
			if(cachedWeight >= 0)
				return cachedWeight;
		}
		else
		{
			cache = new float[ItemDatabase.instance.maxID + 1];

			for(int i = cache.Length - 1; i >= 0; i--)
			{
				cache[i] = -1;
			}

			weightCaches.Add(_weightFormula, cache);
		}
		
		cachedWeight = (float)_weightFormula.Evaluate(new IList<Expression.Arg>[]
		{
				_weightFormula.SavedArguments,
				_group.Arguments,
				new Expression.Arg[]
				{
						new Expression.Arg("W", _group.Weight),
						new Expression.Arg("l", _item.Level),
						new Expression.Arg("C", Player.Current.Items.ItemCount(_item.id)),
						new Expression.Arg("L", Player.Current.level),
				}
		});
		
		cache[_item.id] = cachedWeight;
		return cachedWeight;
	}
	
	public static float CalculateWeight(Expression _weightFormula, ItemData _item, WeightedItemBase _group, Expression.Arg[] _additionalArguments)
	{
		float result = (float)_weightFormula.Evaluate(new IList<Expression.Arg>[]
		{
			_weightFormula.SavedArguments,
			_group.Arguments,
			_additionalArguments,
			new Expression.Arg[]
			{
				new Expression.Arg("W", _group.Weight),
				new Expression.Arg("l", _item.Level),
				new Expression.Arg("C", Player.Current.Items.ItemCount(_item.id)),
				new Expression.Arg("L", Player.Current.level),
			}
		});

		return result;
	}

	public QuestInfo Generate(ItemData _targetItem = null, params Expression.Arg[] _customArguments)
	{
		QuestInfo result = new QuestInfo();
		result.Owner = this;
		result.state = QuestState.Active;
		
		TaskDatabase.CategorySettings settings = TaskDatabase.instance.Settings.Find(t=>t.Category == Category);
		
		Expression.Arg randomArgument = new Expression.Arg("R", Random.value);

		Expression.Arg[] baseArgs = new Expression.Arg[Arguments.Count
			+ (_customArguments == null ? 0 : _customArguments.Length)
			+ (1 + (1))];
		int index = 0;

		foreach(Expression.Arg arg in Arguments)
		{
			baseArgs[index++] = arg;
		}

		if(_customArguments != null)
		{
			foreach(Expression.Arg arg in _customArguments)
			{
				baseArgs[index++] = arg;
			}
		}
		
		baseArgs[index++] = randomArgument;
		baseArgs[index] = new Expression.Arg("L", Player.Current.level);

		// item price

		float totalTaskPrice = Calculate(settings.TaskPrice, baseArgs);
		float taskSize = Calculate(settings.TaskSize, baseArgs);
		int taskPositionsMax = Mathf.RoundToInt(Calculate(settings.TaskPositionsMax, baseArgs));
		Expression.Arg basePriceArgument = new Expression.Arg("PF", totalTaskPrice);

		float taskSizeFact = 0;

		List<TempItem> taskItems = new List<TempItem>();

		WeightedList.ParsedList listCached = RequestList.ParseList(settings.TaskWeightFormula, _customArguments);

		// Task output
		if (_targetItem == null)
		{
			// calc totalTaskPrice items count
			while(taskItems.Count < taskPositionsMax)
			{
				WeightedItem randomWeightedTaskItem = RequestList.FindRandom(listCached);
				if (randomWeightedTaskItem == null)
					break;

				listCached.Use(randomWeightedTaskItem);

				float sizeNew = taskSizeFact + randomWeightedTaskItem.SourceList.Size;
				if (sizeNew > taskSize)
					continue;

				taskItems.Add(new TempItem(randomWeightedTaskItem, settings));
				taskSizeFact = sizeNew;
			}
		}
		else
		{
			// Single item target
			WeightedItem singleItem = listCached.List.Find(t => t.Item == _targetItem);
			if (singleItem != null)
			{
				taskItems.Add(new TempItem(singleItem, settings));

				taskSizeFact = singleItem.SourceList.Size;
			}
			else
			{
				// Can't make this quest with current item
				return null;
			}
		}
		
		for (int i = 0; i < taskItems.Count; i++)
		{
			var t = taskItems[i];
			WeightedItem weightedItem = t.Source;

			int itemCountNew = Mathf.Max(Mathf.RoundToInt(totalTaskPrice * weightedItem.SourceList.Size / (taskSizeFact * t.CalculatedPriceTask)), 1);
			int itemCount = Mathf.Max(1, CalculateForItem(settings.TaskItemCount, weightedItem.Item, weightedItem.SourceList,
				new IList<Expression.Arg>[]
				{
					baseArgs,
					new Expression.Arg[]
					{
						basePriceArgument,
						new Expression.Arg("S", weightedItem.SourceList.Size),
						new Expression.Arg("SF", taskSizeFact),
						new Expression.Arg("P", t.CalculatedPriceTask)
					}
				}));

			t.Item = new Item(weightedItem.Item, itemCount);

			if (itemCount != itemCountNew)
			{
				taskSizeFact += weightedItem.SourceList.Size * (((float)itemCount - (float)itemCountNew) / itemCountNew);

				for (int j = i - 1; j >= 0; j--)
				{
					var citem = taskItems[j];
					citem.Item.Count = (ProtectedValue)Mathf.Max(1, CalculateForItem(settings.TaskItemCount, citem.Source.Item, citem.Source.SourceList,
						new IList<Expression.Arg>[]
						{
							baseArgs,
							new Expression.Arg[]
							{
								basePriceArgument,
								new Expression.Arg("S", citem.Source.SourceList.Size),
								new Expression.Arg("SF", taskSizeFact),
								new Expression.Arg("P", citem.CalculatedPriceTask)
							}
						}));
				}
			}
		}
		
		Item[] priceItems = new Item[settings.CurrencyRewards.Count];
		for (int i = priceItems.Length - 1; i >= 0; i--)
		{
			priceItems[i] = new Item(settings.CurrencyRewards[i].Type);
		}

		foreach (TempItem taskItem in taskItems)
		{
			result.tasks.Add(new QuestTask()
			{
				itemCount = (int)taskItem.Item.Count,
				itemID = taskItem.Item.id,
				type = QuestTaskType.Items_Get
			});
			
			for (int i = priceItems.Length - 1; i >= 0; i--)
			{
				Item refITem = priceItems[i];
				refITem.Count = (ProtectedValue)((int) refITem.Count + CalculateForItem(settings.CurrencyRewards[i].PriceFormula, taskItem.Item, taskItem.Source.SourceList, new IList<Expression.Arg>[]
				{
					baseArgs
				}));
			}
		}

		int taskPrimaryCount = 0;

		for (int i = 0; i < priceItems.Length; i++)
		{
			Item refITem = priceItems[i];
			if (refITem.id == ItemDatabase.instance.basicCurrencyId)
			{
				taskPrimaryCount = (int)refITem.Count;
			}

			if((int)refITem.Count > 0)
				result.rewards.Add(new QuestReward
				                   {
					itemID = refITem.id,
					itemCount = (int)refITem.Count,
					type = QuestRewardType.Items,
					visibility = settings.CurrencyRewards[i].Visibility
				});
		}

		float showProbability = Calculate(settings.ItemDropProbability, baseArgs,
			new Expression.Arg[]
			{
				new Expression.Arg("P", taskPrimaryCount),
				basePriceArgument
			});
		if (Random.value > showProbability)
		{
			return result;
		}

		// item reward

		taskItems.Clear();
		taskSizeFact = 0;
		taskSize = Calculate(settings.RewardSize, baseArgs);
		taskPositionsMax = Mathf.RoundToInt(Calculate(settings.RewardPositionsMax, baseArgs));

		// calc rewardPrice items
		listCached = RewardList.ParseList(settings.RewardWeightFormula);
		while(taskItems.Count < taskPositionsMax)
		{
			WeightedItem randomWeightedTaskItem = RewardList.FindRandom(listCached);
			if (randomWeightedTaskItem == null)
				break;

			listCached.Use(randomWeightedTaskItem);

			float sizeNew = taskSizeFact + randomWeightedTaskItem.SourceList.Size;
			if (sizeNew > taskSize)
				continue;

			taskItems.Add(new TempItem(randomWeightedTaskItem, settings));
			taskSizeFact = sizeNew;
		}
		
		foreach (TempItem taskItem in taskItems)
		{
			int itemCount = Mathf.Max(1, CalculateForItem(settings.RewardItemCount, taskItem.Source.Item, taskItem.Source.SourceList,
			                                              new IList<Expression.Arg>[]
			{
				baseArgs,
				new Expression.Arg[]
				{
					basePriceArgument,
					new Expression.Arg("S", taskItem.Source.SourceList.Size),
					new Expression.Arg("SF", taskSizeFact),
					new Expression.Arg("P", taskItem.CalculatedPriceReward)
				}
			}));

			result.rewards.Add(new QuestReward
			{
				itemID = taskItem.Source.Item.id,
				itemCount = itemCount,
				visibility = taskItem.Source.SourceList.Visibility,
				type = QuestRewardType.Items
			});
		}

		return result;
	}
	#endregion
	
	#region PROPERTIES
	public QuestType Category
	{
		get
		{
			return category;
		}
		set
		{
			if(category == value) return;
			
			SettingsFree();
			category = value;
			SetChanged();
		}
	}
	#endregion
	
	#region DATABASE_ENTRY
	public override List<ScriptableObject> ComponentList()
	{
		return null;
	}
	
	public override DatabaseEntry Duplicate(int _id)
	{
		DatabaseEntry clone = base.Duplicate(_id);
		((TaskData)clone).Category = Category;
		
		return clone;
	}
	
	public override string GetCategoryKey()
	{
		return Category.ToString();
	}
	
	public override byte GetCategoryID()
	{
		return (byte)Category;
	}
	
	public override void SetCategory(byte _categoryID)
	{
		Category = (QuestType)_categoryID;
	}
	#endregion

	static void ClearWeightCache(Player _player, int _id, int _count, StatisticTag _tag)
	{
		foreach(var pair in weightCaches)
		{
			if(pair.Value.IsInRange(_id))
				pair.Value[_id] = -1;
		}
	}
	
	#region INTERNAL_CLASSES
	private class TempItem
	{
		public Item Item;
		public WeightedItem Source;
		public float CalculatedPriceTask;
		public float CalculatedPriceReward;

		public TempItem(WeightedItem _source, TaskDatabase.CategorySettings _settings)
		{
			Source = _source;
			CalculatedPriceTask = Source.Item.BasicPrice;
			CalculatedPriceReward = CalculatedPriceTask;

			Calculate(_settings);
		}

		public void Calculate(TaskDatabase.CategorySettings _settings)
		{
			if (_settings.TaskPositionPrice.IsDefined() || _settings.RewardPositionPrice.IsDefined())
			{
				Expression.Arg[] customArgs = GetItemInfo(Source.Item);

				if (_settings.TaskPositionPrice.IsDefined())
				{
					CalculatedPriceTask = (float)_settings.TaskPositionPrice.Evaluate(new IList<Expression.Arg>[]
					{
						_settings.TaskPositionPrice.SavedArguments,
						Source.SourceList.Arguments,
						customArgs
					});
				}

				if (_settings.RewardPositionPrice.IsDefined())
				{
					CalculatedPriceReward = (float)_settings.RewardPositionPrice.Evaluate(new IList<Expression.Arg>[]
					{
						_settings.RewardPositionPrice.SavedArguments,
						Source.SourceList.Arguments,
						customArgs
					});
				}
			}
		}
	}

	[System.Serializable]
	public class TagItem
	{
		public ItemData Item;
		public int TagMask = -1;
	}

	public abstract class WeightedItemBase
	{
		public float Weight = 1f;
		public List<Expression.Arg> Arguments = new List<Expression.Arg>();

		public float WeightLeft;

		public float WeightRight;

		public short MaxCount = 1;

		public WeightedItemBase()
		{
		}

		public WeightedItemBase(WeightedItemBase _item)
		{
			Weight = _item.Weight;
			Arguments = _item.Arguments;
			WeightLeft = _item.WeightLeft;
			WeightRight = _item.WeightRight;
			MaxCount = _item.MaxCount;
		}

		public abstract IList<ItemData> GetItems();
	}
	
	[System.Serializable]
	public class WeightedItems : WeightedItemBase
	{
		public List<TagItem> Items = new List<TagItem>();
		public float Size = 1f;
		public QuestRewardVisibility Visibility = QuestRewardVisibility.Normal;
		
		public override IList<ItemData> GetItems()
		{
			List<ItemData> result = new List<ItemData>();
			if(Items == null)
			{
				return result;
			}
			
			foreach(TagItem ti in Items)
			{
				if(ti.Item != null)
				{
					result.Add(ti.Item);
				}
				else
				{
					result.AddRange(ItemDatabase.instance.GetByTag(ti.TagMask));
				}
			}
			
			return result;
		}
	}
	
	public class WeightedItem : WeightedItemBase
	{
		public WeightedItems SourceList;
		public ItemData Item;

		public WeightedItem()
		{
		}

		public WeightedItem(WeightedItem _item) : base(_item)
		{
			Item = _item.Item;
			SourceList = _item.SourceList;
		}
		
		public override IList<ItemData> GetItems()
		{
			return new ItemData[] { Item };
		}
	}
	
	[System.Serializable]
	public class WeightedList
	{
		[Tooltip("Проверка доступности уровня игры до использования при вычислении и сборе")]
		public bool CheckItemLevels = true;
		[Tooltip("Проверка производимости объекта перед использования при вычислении и сборе")]
		public bool CheckProduceable;

		private ParsedList defaultList;
		
		public List<WeightedItems> SourceList = new List<WeightedItems>();
		
		int levelParsed = -1;
		
		public List<ItemData> GetItems()
		{
			List<ItemData> result = new List<ItemData>();
			foreach(WeightedItems wi in SourceList)
			{
				foreach(ItemData it in wi.GetItems())
				{
					if(!CheckItemAvailable(it))
						continue;

					result.Add(it);
				}
			}

			return result;
		}

		private bool CheckItemAvailable(ItemData _item)
		{
			if (CheckItemLevels && _item.Level > Player.Current.level)
				return false;

			if(CheckProduceable && Player.Current.Entities.IsProduceable(_item) == EntitiesController.ProduceableResult.Unavailable)
				return false;

			return true;
		}
		
		private ParsedList ParseListCached(Expression _weightFormula = null, Expression.Arg[] _customArguments = null)
		{
			if(levelParsed != Player.Current.level || CheckProduceable)
				defaultList = null;

			bool calculateWeight = _weightFormula != null && _weightFormula.IsDefined();

			if (!calculateWeight && defaultList != null)
				return defaultList;

			levelParsed = Player.Current.level;

			float maxWeight = 0;
			List<WeightedItem> weightedItems = new List<WeightedItem>();
					
			foreach(WeightedItems group in SourceList)
			{
				group.WeightLeft = maxWeight;

				foreach(ItemData item in group.GetItems())
				{
					if(!CheckItemAvailable(item))
						continue;

					float weight;
					if (_customArguments != null)
						weight = calculateWeight ? CalculateWeight(_weightFormula, item, group, _customArguments) : group.Weight;
					else
						weight = calculateWeight ? CalculateWeight(_weightFormula, item, group) : group.Weight;

					if (weight <= 0)
						continue;

					WeightedItem citem = new WeightedItem()
					{
						Item = item,
						Weight = weight,
						WeightLeft = maxWeight,
						WeightRight = maxWeight + weight,
						SourceList = group,
						MaxCount = group.MaxCount
					};
							
					maxWeight += weight;
					weightedItems.Add(citem);
				}

				group.WeightRight = maxWeight;
			}
					
			ParsedList cachedResult = new ParsedList
			{
				List = weightedItems,
				MaxWeight = maxWeight
			};

			if(!calculateWeight)
				defaultList = cachedResult;

			return cachedResult;
		}
		
		public ParsedList ParseList(Expression _weightFormula = null, Expression.Arg[] _customArguments = null)
		{
			ParsedList cachedResult = ParseListCached(_weightFormula, _customArguments);
			if(cachedResult != defaultList)
				return cachedResult;

			ParsedList result = new ParsedList(cachedResult);
			return result;
		}
		
		public float GetTotalWeight(Expression _weightFormula = null)
		{
			ParsedList cachedResult = ParseListCached(_weightFormula);
			return cachedResult.MaxWeight;
		}
		
		public ItemData FindRandom(Expression _weightFormula = null)
		{
			ParsedList cachedResult = ParseListCached(_weightFormula);
			WeightedItem item = FindRandom(cachedResult);
			
			return item.Item;
		}
		
		public WeightedItem Find(ItemData _item, Expression _weightFormula = null)
		{
			ParsedList cachedResult = ParseListCached(_weightFormula);
			return Find(cachedResult, _item);
		}
		
		public WeightedItem Find(ParsedList _cache, ItemData _item)
		{
			return _cache.List.Find(t => t.Item == _item);
		}
		
		public WeightedItem FindRandom(ParsedList _cache)
		{
			if(_cache.List.Count <= 0) return null;
			
			float randomWeight = Random.Range(0, _cache.MaxWeight);
			int left = 0;
			int right = _cache.List.Count - 1;
			
			while(true)
			{
				// A weight at or past the last item's right edge (float drift after Use) picks the last.
				if(left > right)
					return _cache.List[right];
				int middle = (left + right) >> 1;
				WeightedItem middleItem = _cache.List[middle];
				
				if(randomWeight >= middleItem.WeightLeft && randomWeight < middleItem.WeightRight)
				{
					return middleItem;
				}
				else if(randomWeight >= middleItem.WeightRight)
				{
					left = middle + 1;
				}
				else
				{
					right = middle;
				}
			}
		}

		public class ParsedList
		{
			public float MaxWeight;
			public List<WeightedItem> List = new List<WeightedItem>();
			
			public ParsedList()
			{
			}
			
			public ParsedList(ParsedList _list)
			{
				MaxWeight = _list.MaxWeight;
				List = new List<WeightedItem>(_list.List.Count);
				foreach(WeightedItem i in _list.List)
				{
					List.Add(new WeightedItem(i));
				}
			}

			public void Use(WeightedItem _item)
			{
				for(int i = List.Count - 1; i >= 0; i--)
				{
					WeightedItem listElement = List[i];
					if(listElement != _item && (listElement.SourceList != _item.SourceList || --listElement.MaxCount > 0))
						continue;

					float weightToRemove = listElement.Weight;
					this.MaxWeight -= weightToRemove;

					for (int j = List.Count - 1; j > i; j--)
					{
						List[j].WeightRight -= weightToRemove;
						List[j].WeightLeft -= weightToRemove;
					}

					List.RemoveAt(i);
				}
			}
		}
	}
	#endregion
}
