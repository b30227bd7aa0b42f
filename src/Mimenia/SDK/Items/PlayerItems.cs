/*
 * Keeps a player's item counts split across capacity-limited storages, and binds each item id to
 * one storage by category bits when the cache is built. Adds and removes go through the bound
 * storage, which applies capacity by the chosen ProcessMethod, then raise instance and global
 * events. The visual end event can be queued on a shared static stack and replayed later. Item
 * requesters on the player are summed per id whenever one reports an update. Save data keeps each
 * storage's level and items under its tag, plus the ids already shown; loading stashes each
 * storage's JSON, restores levels, then re-adds items through the id bindings.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.IAP;
using Mimenia.SDK.GUI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mimenia.SDK.Items
{
	public class PlayerItems:PlayerStored
    {
        /// <summary>
        /// Implemented by components on the player that want items; RefreshRequestList calls
        /// GetItemRequested for every id from 0 to maxID whenever OnUpdate fires.
        /// </summary>
        public interface IItemRequester
        {
	        event Action OnUpdate;
	        int GetItemRequested(int _itemId);
        }
        public const string NameShort = "it";
        public const string NameFull = "Items";

        public static event Action<GameObject, int> OnGlobalStorageUp;

        /// <summary>
        /// A public static field rather than an event, so any code can assign or invoke it;
        /// Purchase invokes it after a successful buy.
        /// </summary>
        public static Action<VirtualGood> OnGlobalPurchased;
        
        [Tooltip("Список ресурсов")] [SerializeField] [ContextMenuItem("Sort by Names", "SortByName")] 
        private List<Item> itemsDefault = new List<Item>();

        /// <summary>
        /// Indexed by item id, sized maxID + 1; a true entry means the item has been added at least
        /// once, which drives the isFirst flag in AddItem and is saved under "s".
        /// </summary>
        private bool[] shownItems;
        [FormerlySerializedAs("storages")]
        public Storage[] Storages = new Storage[1];
        /// <summary>
        /// Maps each item id to the storage that holds it; filled by InitCache and read by
        /// GetStorage(int), so it must be built before any add, remove or lookup.
        /// </summary>
        private Storage[] storageBindings;

        public override string GetNameShort()
        {
            return NameShort;
        }

        public override string GetNameFull()
        {
            return NameFull;
        }

        public override bool CanSave()
        {
            return true;
        }

        public Item Coins
        {
            // GetItemForced creates a zero-count entry in the bound storage when none exists, so
            // these properties never return null and reading them can add an entry.
            get { return GetItemForced(ItemDatabase.instance.basicCurrencyId); }
        }

        public Item Experience
        {
	        get { return GetItemForced(ItemDatabase.instance.expId); }
        }

        public Item Gems
        {
            get { return GetItemForced(ItemDatabase.instance.bankCurrencyId); }
        }

        /// <summary>
        /// Любой предмет был обновлен рефлектовать в данной переменной.
        /// </summary>
        public event PlayerItemsHandler ItemsUpdatedEvent;

        public event PlayerItemsHandlerVisual ItemUpdatedEventEnd;

        public static event Action<int, int, GameObject, StatisticTag> OnGlobalItemsUpdate;
        public static event Action<Player, int, int, StatisticTag> ItemsUpdatedEventGlobal;

        public static event PlayerItemsHandlerVisualGlobal ItemUpdatedEventEndGlobal;

        /// <summary>
        /// Builds the id caches first, then subscribes forwarders that relay each instance event to
        /// its static counterpart with this component's Player attached.
        /// </summary>
        private void Awake()
        {
            InitCache();

            ItemsUpdatedEvent += (_id, _count, _tag) =>
            {
	            if (ItemsUpdatedEventGlobal != null)
	            {
		            ItemsUpdatedEventGlobal(Player, _id, _count, _tag);
	            }
            };
	        ItemUpdatedEventEnd += (_id, _count, _o, _type, _time) =>
	        {
		        if (ItemUpdatedEventEndGlobal != null) ItemUpdatedEventEndGlobal(Player, _id, _count, _o, _type, _time);
	        };
        	
        }

        /// <summary>
        /// Builds the caches only once unless forced. For each database item it searches the
        /// storages from last to first and binds the item to the first one whose CategoryMask has
        /// the bit for the item's category, so a later storage wins over an earlier one with the
        /// same bit. Items matching no storage fall back to Storages[0]. Example: category 3 gives
        /// 1 &lt;&lt; 3 = 8, and a mask of 12 includes it.
        /// </summary>
        public void InitCache(bool _forced = false)
        {
	        if (!_forced && shownItems != null && shownItems.Length > 0)
	        {
		        return;
	        }

	        shownItems = new bool[ItemDatabase.instance.maxID + 1];
	        storageBindings = new Storage[shownItems.Length];
	        // Each storage gets its owner before items are bound, because Storage.TryUpgrade and
	        // DeserializeItems call back through Owner.
	        foreach (Storage storage in Storages)
	        {
		        storage.Owner = this;
	        }
	        foreach (ItemData item in ItemDatabase.instance.entries)
	        {
		        bool bound = false;
		        for (int i = Storages.Length - 1; i >= 0; i--)
		        {
			        Storage storage = Storages[i];
			        if ((storage.CategoryMask & (1 << (byte)item.Category)) <= 0)
			        	continue;
			        
			        storageBindings[item.id] = storage;
			        bound = true;
			        break;
		        }
		        if (!bound)
			        storageBindings[item.id] = Storages[0];
            }
        }

        /// <summary>
        /// Process all requesters
        /// </summary>
        private IItemRequester[] requesters;

        private int[] requestCount;
        /// <summary>
        /// Runs after Awake, so requestCount stays null until then and GetItemRequested(int)
        /// returns 0 in the meantime.
        /// </summary>
        private void Start()
        {
	        requesters = Player.GetComponents<IItemRequester>();
	        foreach (IItemRequester requester in requesters)
	        {
		        requester.OnUpdate += RefreshRequestList;
	        }
	        requestCount = new int[ItemDatabase.instance.maxID + 1];
	        // Counts are zeroed before a load so that totals from the previous state do not linger
	        // until a requester next fires OnUpdate.
	        Player.OnBeforeLoad += ResetRequesters;
        }

        private void OnDestroy()
        {
	        Player.OnBeforeLoad -= ResetRequesters;
        }

        private void ResetRequesters(Player _player, bool _b)
        {
	        for (int j = requestCount.Length - 1; j >= 0; j--)
	        {
		        requestCount[j] = 0;
	        }
        }

        /// <summary>
        /// Rebuilds every total from scratch: zeroes the array, then adds each requester's request
        /// for each id. Example: two requesters asking 3 and 5 of id 7 give requestCount[7] = 8.
        /// </summary>
        private void RefreshRequestList()
        {
	        for (int j = requestCount.Length - 1; j >= 0; j--)
	        {
		        requestCount[j] = 0;
	        }
	        for (int cur = requesters.Length - 1; cur >= 0; cur--)
	        {
		        for (int j = requestCount.Length - 1; j >= 0; j--)
		        {
			        requestCount[j] += requesters[cur].GetItemRequested(j);
		        }
	        }
        }

        public int GetItemRequested(int _itemId)
        {
	        return requestCount != null ? requestCount.Get(_itemId) : 0;
        }
        /// <summary>
        /// Asks one requester directly and bypasses the cached totals.
        /// </summary>
        public int GetItemRequested(IItemRequester _requester, int _itemId)
        {
	        return _requester.GetItemRequested(_itemId);
        }
        
        public static void MultResources(List<Item> _resources, float _multiplier)
        {
	        Item.BoostItems(_resources, _multiplier, false);
        }

	    /// <summary>
	    /// Merges items into a list without repeating entries that compare equal with Item's ==
	    /// operator; equal entries are combined with +=. A null destination becomes a new list that
	    /// holds the given items themselves, while items added to an existing list are cloned.
	    /// Empty or null input returns the destination, or a new empty list, unchanged.
	    /// </summary>
	    [NotNull]
	    public static List<Item> AddItemsToListWithoutDuplicates(IList<Item> addItems, List<Item> destinationList = null)
	    {
		    if (addItems == null || addItems.Count == 0)
		    {
			    return destinationList ?? new List<Item>();
		    }
		    if (destinationList == null)
		    {
			    destinationList = new List<Item>();
			    destinationList.AddRange(addItems);
		    }
		    else
			    for (int i = 0; i < addItems.Count; i++)
			    {
				    bool merged = false;
				    for (int j = 0; j < destinationList.Count; j++)
				    {
					    if (destinationList[j] == addItems[i])
					    {
						    destinationList[j] += addItems[i];
						    merged = true;
						    break;
					    }
				    }
				    if (!merged)
				    {
					    destinationList.Add(addItems[i].Clone());
				    }
			    }

		    return destinationList;
	    }

	    [NotNull]
	    public static List<Item> AddItemsToListWithoutDuplicates(Item _item, [CanBeNull] List<Item> _destinationList = null)
	    {
		    if (_item == null)
		    {
			    return _destinationList ?? new List<Item>();
		    }

		    if (_destinationList == null)
		    {
			    _destinationList = new List<Item> { _item };
		    }
		    else
		    {
			    for (int i = 0; i < _destinationList.Count; i++)
			    {
				    if (_destinationList[i] != _item)
					    continue;
				    _destinationList[i] += _item;
				    return _destinationList;
			    }
			    
			    _destinationList.Add(new Item(_item));
		    }

		    return _destinationList;
	    }

	    /// <summary>
	    /// Static, so one delay stack is shared by every PlayerItems instance; a non-empty stack
	    /// defers ItemUpdatedEventEnd for all of them.
	    /// </summary>
	    private static Stack<EffectStack> tempStack = new Stack<EffectStack>();
		
	    private static bool delayEffects
	    {
		    get { return tempStack.Count > 0; }
	    }
		
	    public class OnItemUpdateStack
	    {
		    public int ID, Count;
		    public GameObject Object;
		    public DisplayType Type;
		    public bool IsFirstItem;
			
		    public OnItemUpdateStack(int _id, int _count, GameObject _o, DisplayType _type, bool _isFirstItem)
		    {
			    ID = _id;
			    Count = _count;
			    Object = _o;
			    Type = _type;
			    IsFirstItem = _isFirstItem;
		    }
	    }
		
	    /// <summary>
	    /// One delay frame, holding the visual updates recorded while it was on top of the stack.
	    /// </summary>
	    public class EffectStack
	    {
		    public List<OnItemUpdateStack> Stack = new List<OnItemUpdateStack>();
	    }
	    
	    /// <summary>
	    /// Common notifier for adds and removes. The global and ItemsUpdatedEvent notifications
	    /// always fire at once. Only the visual end event is queued into the top frame while delays
	    /// are active. Removals pass a negative count.
	    /// </summary>
	    private void OnItemsUpdate(int pId, int pCount, GameObject pObject, StatisticTag pStatisticTag, DisplayType _type = DisplayType.Normal, bool _isFirstItem = false)
	    {
		    OnGlobalItemsUpdate.Execute(pId, pCount, pObject, pStatisticTag);
		    if (ItemsUpdatedEvent != null)
			    ItemsUpdatedEvent(pId, pCount, pStatisticTag);

		    if (!delayEffects)
		    {
			    if (ItemUpdatedEventEnd != null)
				    ItemUpdatedEventEnd(pId, pCount, pObject, _type, _isFirstItem);
		    }
		    else
		    {
			    tempStack.Peek().Stack.Add(new OnItemUpdateStack(pId, pCount, pObject, _type, _isFirstItem));
		    }
	    }
	    
	    /// <summary>
	    /// Calls are meant to run as Begin, then the item changes, then End to pop the frame, then
	    /// Execute to replay it. Nested frames keep their own records, and popping an inner frame
	    /// does not move its records into the outer one.
	    /// </summary>
	    public void EffectDelayBegin()
	    {
		    tempStack.Push(new EffectStack());
	    }

	    public EffectStack EffectDelayEnd()
	    {
		    return tempStack.Pop();
	    }

	    /// <summary>
	    /// Replays the recorded updates in their recorded order through this instance's
	    /// ItemUpdatedEventEnd; if nothing is subscribed, the records are dropped.
	    /// </summary>
	    public void EffectDelayExecute(EffectStack _stack)
	    {
		    if (ItemUpdatedEventEnd != null)
			    foreach (OnItemUpdateStack stack in _stack.Stack)
			    {
				    ItemUpdatedEventEnd(stack.ID, stack.Count, stack.Object, stack.Type, stack.IsFirstItem);
			    }
	    }
		
		[Obsolete("Use Purchase instead")]
	    public static void purchase(string _sku)
	    {
		    Purchase(_sku);
	    }
		/// <summary> На данный момент метод напрямую работает с ресурсами.
		/// В будущем не исключена перестройка метода на работу с BankBundle </summary>
		public static void Purchase(string _sku)
		{
			VirtualGood virtualGood = BankBundles.getBySKU(_sku);
			if (virtualGood == null)
			{
				Debug.LogError("Not found good for " + _sku);
				return;
			}

			Player.Current.Items.AddItem(virtualGood.id, virtualGood.amount, null, StatisticTag.BUY, ProcessMethod.NoCheck);
			GUIManager.Instance.CloseAllWindows(false);

			BankBundles.AddBuy(_sku);

			Player.Current.Save(false, false);

			OnGlobalPurchased.Execute(virtualGood);
		}

		public Item GetItem(string _name)
        {
	        ItemData data = ItemDatabase.instance[_name];
	        return data != null ? GetItem(data.id) : null;
        }
        
        /// <summary>
        /// Goes through the id's bound storage, so an item is found only in the storage it is
        /// currently bound to.
        /// </summary>
        public Item GetItem(int _id)
        {
	        return GetStorage(_id).GetItem(_id);
        }
        
        [NotNull]
        protected Item GetItemForced(int _id)
        {
	        return GetStorage(_id).GetItemForced(_id);
        }
        
        [Obsolete("Use GetItems() instead")]
        public List<Item> GetItemTypesByCategory(ItemCategory _category)
        {
	        return GetItems(_category);
        }

        /// <summary>
        /// Only storages whose mask includes the category are asked, and each one filters its own
        /// items by the item data's category.
        /// </summary>
        [NotNull]
        public List<Item> GetItems(ItemCategory _category)
        {
	        List<Item> items = new List<Item>();
	        foreach (Storage storage in Storages)
	        {
		        if ((storage.CategoryMask & (1 << (byte)_category)) > 0)
		        {
			        items.AddRange(storage.GetItems(_category));
		        }
	        }

	        return items;
        }
        
        /// <summary>
        /// Добавляет предмет в предметы пользователя, обрабатывает дополнительные события.
        /// </summary>
        /// <param name="_statisticTag">Источник прихода ресурса</param>
        /// <param name="_display">Отображение</param>
        public bool AddItem(int _id, int _count, GameObject _object, StatisticTag _statisticTag, ProcessMethod _method = ProcessMethod.Reject, DisplayType _display = DisplayType.Normal)
        {
	        // The range is maxID + 1 entries, from shownItems.
	        if (!shownItems.IsInRange(_id))
	        {
		        Debug.LogError("Item with ID " + _id + " is out of bounds");
		        return true;
	        }
	        
	        // The storage applies capacity according to _method; on rejection no events fire and
	        // the shown flag is left unchanged.
	        if (!GetStorage(_id).Add(_id, _count, _method))
		        return false;

	        // isFirst is true only for the first successful add since the shown flags were last
	        // reset or loaded.
	        bool isFirst = !shownItems[_id];
	        shownItems[_id] = true;

	        OnItemsUpdate(_id, _count, _object, _statisticTag, _display, isFirst);
	        // Experience gains also trigger the level check.
	        if (_id == ItemDatabase.instance.expId)
		        PlayerExperience.check();
	        
	        return true;
        }
        
        public bool AddItem(Item _item, GameObject _object, StatisticTag _statisticTag, ProcessMethod _method = ProcessMethod.Reject, DisplayType _display = DisplayType.Normal)
        {
	        if (_item == null)
		        return false;
	        return AddItem(_item.id, (int) _item.Count, _object, _statisticTag, _method, _display);
        }

        public bool AddItems(IList<Item> _itemList, GameObject _object, StatisticTag _statisticTag, ProcessMethod _method = ProcessMethod.Reject, DisplayType _display = DisplayType.Normal)
        {
	        if (_itemList == null || _itemList.Count == 0)
		        return true;

	        // NoCheck skips the capacity pre-check. Otherwise the whole list is checked by storage
	        // totals first, and a failure opens the storage-extension window for the storage that
	        // would overflow.
	        if (_method != ProcessMethod.NoCheck && !CanAddItems(_itemList, _method, true))
		        return false;
	        
	        foreach (Item item in _itemList)
	        {
		        // Null and non-positive entries are skipped, and the results of the individual
		        // adds are not checked.
		        if (item == null || item.Count <= 0)
			        continue;

		        AddItem(item.id, (int) item.Count, _object, _statisticTag, _method, _display);
	        }

	        return true;
        }
        /// <summary>
        /// Удаляет указанное количество предмета, обрабатывает дополнительные события.
        /// </summary>
        /// <param name="_statisticTag">Источник ухода ресурса</param>
        public bool RemoveItem(int _id, int _count, GameObject _object, StatisticTag _statisticTag)
        {
	        // Fails without side effects when the bound storage lacks the item or holds less than
	        // _count.
	        if (!GetStorage(_id).Remove(_id, _count))
		        return false;

	        OnItemsUpdate(_id, -_count, _object, _statisticTag);
	        return true;
        }
	    
	    public bool RemoveItem(ItemData _item, int _count, GameObject _object, StatisticTag _statisticTag)
	    {
		    if (_item == null)
			    return false;
		    return RemoveItem(_item.id, _count, _object, _statisticTag);
	    }
	    
	    public bool RemoveItem(Item _item, GameObject _object, StatisticTag _statisticTag)
	    {
		    if (_item == null)
			    return false;
		    return RemoveItem(_item.id, (int) _item.Count, _object, _statisticTag);
	    }
	    
	    public bool RemoveItems(IList<Item> _itemList, GameObject _object, StatisticTag _statisticTag)
	    {
		    // The whole list is checked before anything is removed, so a shortage of any one item
		    // leaves every count untouched; a null list passes the check and removes nothing.
		    if (!CanRemoveItems(_itemList))
			    return false;
		    if (_itemList == null)
			    return true;
		    foreach (Item item in _itemList)
		    {
			    RemoveItem(item.id, (int) item.Count, _object, _statisticTag);
		    }

		    return true;
	    }

        /// <returns>Количество купленных или добытых предметов. </returns>
        public int ItemCount(int _id)
        {
            Item item = GetItem(_id);
            return item != null ? (int) item.Count : 0;
        }
        
        /// <returns>Количество купленных или добытых предметов. </returns>
        public int ItemCount(string _name)
        {
            Item item = GetItem(_name);
            return item != null ? (int) item.Count : 0;
        }
        
        /// <summary>
        /// Capacity check for a single id against its bound storage; true when GetStorageTight
        /// finds no blocking storage.
        /// </summary>
        public bool CanAddItem(int _id, int _count, ProcessMethod _method = ProcessMethod.Reject)
        {
	        return GetStorageTight(_id, _count, _method) == null;
        }

        public bool CanAddItems(IList<Item> _itemList, ProcessMethod _method = ProcessMethod.Reject, bool _showExtentMessage = false)
        {
	        Storage storage = GetStorageTight(_itemList, _method);
	        if (storage == null)
		        return true;
	        if (_showExtentMessage)
		        UIExtendStorageInterface.Show(storage);
	        return false;
        }

        public bool CanRemoveItem(int _id, int _count)
        {
	        // Counts come from the bound storage, so an item held in a different storage counts as
	        // zero.
	        return ItemCount(_id) >= _count;
        }

        public bool CanRemoveItem(Item _item)
        {
	        return _item != null && CanRemoveItem(_item.id, (int) _item.Count);
        }

        public bool CanRemoveItems(IList<Item> _itemList)
        {
	        if (_itemList == null)
		        return true;
	        foreach (Item item in _itemList)
	        {
		        if (!CanRemoveItem(item))
			        return false;
	        }

	        return true;
        }

        /// <summary>
        /// Returns how many are missing, never negative. Example: needing 10 while holding 4 gives
        /// 6; holding 12 gives 0.
        /// </summary>
        public int NotEnought(int _id, int _count)
        {
            int missing = _count - ItemCount(_id);
            return missing <= 0 ? 0 : missing;
        }

        public int NotEnought(Item _item)
        {
	        return _item != null ? NotEnought(_item.id, (int) _item.Count) : 0;
        }

        [CanBeNull]
        public List<Item> NotEnought(IList<Item> _itemList)
        {
            List<Item> lackedItems = null;
            for (int i = _itemList.Count - 1; i >= 0; i--)
            {
	            Item item = _itemList[i];
                int curItemLack = (int) item.Count - ItemCount(item.id);
                if (curItemLack > 0)
                {
                    if (lackedItems == null)
                        lackedItems = new List<Item>(i + 1);
                    lackedItems.Add(new Item(item.id, curItemLack));
                }
            }
            return lackedItems;
        }

        /// <summary>
        /// Resets all counts and shown flags; shownItems can still be null here if the cache has
        /// not been built yet.
        /// </summary>
        public override void BeforeDeserialize()
        {
	        foreach (Storage storage in Storages)
	        {
		        storage.Clear();
	        }
	        if (shownItems == null)
		        return;
	        for (int i = shownItems.Length - 1; i >= 0; i--)
	        {
		        shownItems[i] = false;
	        }
        }

        /// <summary>
        /// Loading runs in stages: clear every storage, stash each saved storage object by its tag,
        /// restore levels, apply the legacy single-level and flat item formats when present, then
        /// re-add items, and finally rebuild the shown flags.
        /// </summary>
        public override void Deserialize(JsonObject _data)
        {
	        foreach (Storage storage in Storages)
	        {
		        storage.Clear();
	        }

	        JsonArray storages = _data.Get<JsonArray>("st");
	        if (storages != null)
	        {
		        for (int i = storages.Count - 1; i >= 0; i--)
		        {
			        JsonObject storageData = (JsonObject) storages[i];
			        string storageTag = storageData.Get<string>("n");
			        // Storages are matched by localized-name tag, so renaming a tag orphans its
			        // saved data, which is only logged.
			        Storage storage = Array.Find(Storages, _storage => _storage.StorageName.Tag == storageTag);
			        if (storage != null)
			        {
				        storage.BeforeDeserialize(storageData);
			        }
			        else
			        {
				        Debug.LogError("Storage with tag " + storageTag + " not found");
			        }
		        }		
	        }

	        foreach (Storage storage in Storages)
	        {
		        storage.DeserializeStorage();
	        }
	        //Old save support
	        int storageLevel = _data.Get("lv", -1);
	        if (storageLevel >= 0)
	        {
		        Storages[0].StorageLevel = storageLevel;
	        }
	        
	        JsonArray items = _data.Get<JsonArray>("i");
	        if (items != null)
	        {
		        // The legacy flat list under "i" is loaded from empty storages, with each item
		        // routed through its id binding and capacity ignored.
		        foreach (Storage storage in Storages)
		        {
			        storage.Clear();
		        }
		        foreach (JsonObject item in items)
		        {
			        Item item1 = new Item(item);
			        if (item1.Data != null)
			        {
				        GetStorage(item1.id).Add(item1.id, (int) item1.Count, ProcessMethod.NoCheck);
			        }
		        }
	        }

	        // Saves without a storage array get the inspector defaults instead, added through
	        // their bound storages with no capacity check.
	        if (storages != null)
	        {
		        foreach (Storage storage in Storages)
		        {
			        // Items are re-added through Owner.GetStorage, so an item saved in one storage
			        // lands in whichever storage it is now bound to.
			        storage.DeserializeItems();
		        }
	        }
	        else
	        {
		        foreach (Item item in itemsDefault)
		        {
			        GetStorage(item.id).Add(item, ProcessMethod.NoCheck);
		        }
	        }
	        
	        JsonArray shows = _data.Get<JsonArray>("s");
	        // Without a saved shown list, experience, both currencies and every held item are
	        // marked as shown, so none of them counts as a first add afterwards.
	        if (shows == null || shows.Count == 0)
	        {
		        shownItems[ItemDatabase.instance.expId] = true;
		        shownItems[ItemDatabase.instance.bankCurrencyId] = true;
		        shownItems[ItemDatabase.instance.basicCurrencyId] = true;
		        foreach (Storage storage in Storages)
		        {
			        foreach (Item tItem in storage.GetItems())
			        {
				        shownItems[tItem.id] = true;
			        }
		        }
	        }
	        else
	        {
		        foreach (object tShow in shows)
		        {
			        // Saved ids outside the current array, for example after maxID shrinks, are
			        // ignored.
			        int shownItemId = tShow.Cast(0);
			        if (shownItems.IsInRange(shownItemId))
			        {
				        shownItems[shownItemId] = true;
			        }
		        }
	        }
        }

        /// <summary>
        /// Writes "st" as one object per storage and "s" as the shown ids, listed from highest to
        /// lowest because the loop runs backwards.
        /// </summary>
        public override JsonObject Serialize()
        {
	        JsonObject data = new JsonObject();
	        JsonArray storages = new JsonArray();
	        foreach (Storage storage in Storages)
	        {
		        storages.Add(storage.Serialize());
	        }

	        data["st"] = storages;
	        JsonArray showedItems = new JsonArray(shownItems.Length);
	        for (int i = shownItems.Length - 1; i >= 0; i--)
	        {
		        if (shownItems[i])
		        {
			        showedItems.Add(i);
		        }
	        }

	        data["s"] = showedItems;
	        return data;
        }

        /// <summary>
        /// Возвращает хранилище для указанного предмета 
        /// </summary>
        [NotNull]
        public Storage GetStorage(int _itemId)
        {
	        // Ids outside the binding array fall back to the first storage, so the method never
	        // returns null as long as Storages is not empty.
	        if (storageBindings.IsInRange(_itemId))
	        {
		        return storageBindings[_itemId];
	        }

	        return Storages[0];
        }
        
        /// <summary>
        /// Возвращает хранилище по указанному тэгу, либо основное(первое в списке) хранилище
        /// </summary>
        public Storage GetStorage(string _tag = null)
        {
	        if (string.IsNullOrEmpty(_tag))
	        {
		        return Storages[0];
	        }

	        return Array.Find(Storages, _storage => _storage.StorageName.Tag == _tag) ?? Storages[0];
        }
        
        /// <summary>
        /// Возвращает хранящилище, в котором предмет невозможно добавить
        /// </summary>
        [CanBeNull]
        public Storage GetStorageTight(int _id, int _count, ProcessMethod _method = ProcessMethod.Reject)
        {
	        Storage st = GetStorage(_id);
	        return !st.CanAdd(_id, _count, _method) ? st : null;
        }
        
        [CanBeNull]
        public Storage GetStorageTight(IList<Item> _itemsAdding, ProcessMethod _method = ProcessMethod.Reject)
        {
	        // Sums the load each storage would take and returns the first storage, in array order,
	        // that would go past Size; NoCheck or a null list always passes. Weightless and null
	        // items add nothing. Reject counts the full item count, while other methods count 1
	        // per item. Example: Size 60 with 55 stored and Reject items of 3 and 4 bound to it
	        // gives 62 > 60, so that storage is returned.
	        if (_itemsAdding == null || _method == ProcessMethod.NoCheck)
		        return null;
	        int[] stWeights = new int[Storages.Length];
	        foreach (Item item in _itemsAdding)
	        {
		        if (item == null || item.IsWeightless)	continue;
		        int i = Storages.IndexOf(GetStorage(item.id));
		        stWeights[i] += _method != ProcessMethod.Reject ? 1 : (int) item.Count;
	        }

	        for (int i = 0; i < stWeights.Length; i++)
	        {
		        Storage storage = Storages[i];
		        int w = stWeights[i];
		        if (w > 0 && storage.CurrentAmount + w > storage.Size)
			        return storage;
	        }

	        return null;
        }

        public void RecalcStorage(int _capacity)
        {
	        // Keeps 70% of the requested capacity, rounded up, and never less than what a storage
	        // already holds, then raises levels until Size reaches that amount. Example: 100
	        // becomes 70; with default size 60 and bonus 20, level 0 (60) rises to level 1 (80).
	        _capacity = Mathf.CeilToInt(_capacity * 0.7f);
	        foreach (Storage st in Storages)
	        {
		        int cap = Mathf.Max(st.CurrentAmount, _capacity);
		        while (st.Size < cap)
		        {
			        st.StorageLevel++;
		        }
	        }
        }
        
        [Serializable]
        public class Storage
        {
	        public static event Action<Storage, GameObject> OnStorageUpdate;

	        [NonSerialized] public PlayerItems Owner;
	        
	        public StringLocale StorageName = string.Empty;
	        public Sprite StorageIcon;
	        /// <summary>
	        /// One bit per ItemCategory value; InitCache and GetItems(ItemCategory) test bit (1
	        /// &lt;&lt; category).
	        /// </summary>
	        public int CategoryMask;
            
            [SerializeField] private List<Item> Items = new List<Item>();
            [Tooltip("Начальная вместимость склада")] [SerializeField] private int defaultSize = 60;
            [Tooltip("Дополнительное место при улучшении")] [SerializeField] private int bonusSize = 20;
            private int currentAmount;

            [Tooltip("Ресурсы необходимые для улучшения склада")]
            public List<UpgradeItemsLevel> StorageUpgradeItems = new List<UpgradeItemsLevel>();
            [Tooltip("Уровень склада")]
	        public int StorageLevel;

            public int CurrentAmount
            {
	            get => currentAmount;
	            private set => currentAmount = value;
            }

            public int Size
            {
	            // Example: default 60, bonus 20, level 2 gives 60 + 20 * 2 = 100.
	            get { return defaultSize + bonusSize * StorageLevel; }
            }

            public int MaxCapacity
            {
	            // Add's overflow test compares against this value, one more than Size.
	            get { return Size + 1; }
            }

            public int NextSize
            {
	            get { return defaultSize + bonusSize * (StorageLevel + 1); }
            }

            /// <summary>
            /// Возврашает стоимость улучшения склада
            /// </summary>
            public List<Item> UpgradePrice()
	        {
		        List<Item> list = new List<Item>{};
	        
		        if (StorageUpgradeItems.Count == 0)
		        {
			        return null;
		        }

		        int prevLevel = int.MaxValue;
		        bool first = true;
		        for (int i = StorageUpgradeItems.Count - 1; i >= 0; i--)
		        {
			        UpgradeItemsLevel ui = StorageUpgradeItems[i];
	        
			        if (ui.Level <= StorageLevel)
			        {
				        if (ui.Inherited || first)
				        {
					        int mult = Mathf.Min(prevLevel, StorageLevel) - ui.Level + 1;
					        if (mult > 0)
					        {
						        foreach (Item item in ui.UpgradeItems)
						        {
							        AddItemsToListWithoutDuplicates(new Item(item.Data, (int) item.Count * mult), list);
						        }

						        first = false;
					        }
				        }
			        }
			        // Updated even for skipped entries, so a skipped level range is not charged to
			        // an earlier entry.
			        prevLevel = ui.Level - 1;
		        }

		        return list;
	        }
            /// <summary>
            /// Найдена возможность улучшить склад.
            /// Метод попытается вычесть необходимые ресурсы из Player.CurPlayer и в результате увеличит уровень улучшения на 1. 
            /// В случае успеха будет выведено сообщение об успешном улучшении.
            /// В случае неудачи будет выведено сообщение о недостаточности средств.</summary>
            /// <param name="_mapObject">Объект-заказчик</param>
            public bool TryUpgrade(GameObject _mapObject = null)
            {
	            // Prices come from UpgradePrice; a null price passes RemoveItems, which then
	            // removes nothing and reports success.
	            if (Owner.RemoveItems(UpgradePrice(), null, StatisticTag.RECIPE))
	            {
		            StorageLevel++;
		            if (_mapObject != null)
		            {
			            ClickerObjectBase.PlayPuff(_mapObject.transform.position, "Puff");
		            }
		            OnStorageUpdate.Execute(this, _mapObject);
		            return true;
	            }

	            return false;
            }
            
            [Serializable]
            public class UpgradeItemsLevel
            {
	            public int Level;
	            public bool Inherited = true;
	            public List<Item> UpgradeItems = new List<Item>();
            }
            
            [CanBeNull]
            public Item GetItem(string _name)
            {
	            foreach (Item item in Items)
	            {
		            if (item.name == _name)
		            {
			            return item;
		            }
	            }

	            return null;
            }

            [CanBeNull]
            public Item GetItem(int _id)
            {
	            foreach (Item item in Items)
	            {
		            if (item.id == _id)
		            {
			            return item;
		            }
	            }

	            return null;
            }
            
            [NotNull]
            public Item GetItemForced(int _id)
            {
	            Item existing = GetItem(_id);
	            if (existing == null)
	            {
		            existing = new Item(_id, 0);
		            Items.Add(existing);
	            }

	            return existing;
            }
            
            [NotNull]
            public List<Item> GetItems()
	        {
		        return Items;
	        }
            [NotNull]
            public List<Item> GetItems(ItemCategory _category)
	        {
		        // Initial capacity is only a size guess; the list grows as needed.
		        List<Item> r = new List<Item>(Items.Count / 2);
		        foreach (Item item in Items)
		        {
			        if (item.Data.Category == _category)
			        {
				        r.Add(item);
			        }
		        }

		        return r;
	        }
	        
	        /// <summary>
	        /// Predicts whether an add would be accepted. Truncate needs only some free room, while
	        /// Reject needs the whole count to fit: CurrentAmount + _count &lt; Size + 1, that is
	        /// at most Size. Items with no data and weightless items always pass. A MaxCapacity of
	        /// zero or less means no limit.
	        /// </summary>
	        public bool CanAdd(int _id, int _count, ProcessMethod _method = ProcessMethod.Reject)
	        {
		        switch (_method)
		        {
			        case ProcessMethod.NoCheck: return true;
			        case ProcessMethod.Truncate:
				        Item existing = GetItemForced(_id);
				        if (existing.Data == null || existing.IsWeightless)
					        return true;
				        return MaxCapacity <= 0 || MaxCapacity - CurrentAmount > 0;
			        case ProcessMethod.Reject:
				        existing = GetItemForced(_id);
				        if (existing.Data == null || existing.IsWeightless)
					        return true;
				        return MaxCapacity <= 0 || CurrentAmount + _count < MaxCapacity;
			        default:
				        Debug.LogError("Unknown method: " + _method);
				        return false;
		        }
	        }

	        public bool CanRemove(int _id, int _count)
	        {
		        if (_count == 0)
		        {
			        return true;
		        }

		        Item item = GetItem(_id);
		        return item != null && !(item.Count < _count);
	        }

	        /// <summary>
	        /// Applies capacity only to weighted items and never with NoCheck. Reject fails when
	        /// the total would exceed Size + 1. Truncate cuts the count to the room left up to Size
	        /// + 1 and fails when there is none. Failures show the extension window only for the
	        /// current player, and an accepted total above Size shows it as well. Example: 58 of
	        /// Size 60 plus 5 with Truncate stores 3.
	        /// </summary>
	        public bool Add(int _id, int _count, ProcessMethod _method = ProcessMethod.Reject)
	        {
		        Item current = GetItemForced(_id);
		        if (_method != ProcessMethod.NoCheck && !current.IsWeightless)
		        {
			        int resCount = CurrentAmount + _count;
			        if (resCount > MaxCapacity)
			        {
				        switch (_method)
				        {
					        case ProcessMethod.Reject:
					        default:
						        if (Player.Current.IsCurrent())
							        UIExtendStorageInterface.Show(this);
						        return false;
					        case ProcessMethod.Truncate:
						        _count = MaxCapacity - CurrentAmount;
						        if (_count <= 0)
						        {
							        if (Player.Current.IsCurrent())
								        UIExtendStorageInterface.Show(this);
							        return false;
						        }

						        break;
				        }
			        }

			        if (resCount > Size && Player.Current.IsCurrent())
				        UIExtendStorageInterface.Show(this);
		        }

		        current += _count;

		        // Weightless items change their own count but never the storage total.
		        if (!current.IsWeightless)
			        CurrentAmount += _count;
		        return true;
	        }
	        
	        public bool Add(ItemData _item, int _count, ProcessMethod _method = ProcessMethod.Reject)
	        {
		        if (_item == null)
			        return false;
		        return Add(_item.id, _count, _method);
	        }
	        
	        public bool Add(Item _item, ProcessMethod _method = ProcessMethod.Reject)
	        {
		        if (_item == null)
			        return true;
		        return Add(_item.id, (int) _item.Count, _method);
	        }
	        
	        /// <summary>
	        /// Succeeds only when the item exists with at least _count; an entry that reaches zero
	        /// is kept in the list.
	        /// </summary>
	        public bool Remove(int _id, int _count)
	        {
		        Item item = GetItem(_id);
		        if (item != null && (int) item.Count - _count >= 0)
		        {
			        item -= _count;
			        if (!item.IsWeightless)
				        CurrentAmount -= _count;
			        return true;
		        }

		        return false;
	        }
	        
	        public bool Remove(ItemData _item, int _count)
	        {
		        if (_item == null)
			        return true;
		        return Remove(_item.id, _count);
	        }
	        
	        public bool Remove(Item _item)
	        {
		        if (_item == null)
			        return true;
		        return Remove(_item.id, (int) _item.Count);
	        }

	        /// <summary>
	        /// Also drops any stashed load data, so it must not run between BeforeDeserialize and
	        /// the later load stages for a storage that still needs that data.
	        /// </summary>
	        public void Clear()
	        {
		        Items.Clear();
		        CurrentAmount = 0;
		        jsonData = null;
	        }
	        
	        /// <summary>
	        /// Entries with non-positive counts are left out, so zero-count placeholders created by
	        /// GetItemForced are not saved.
	        /// </summary>
	        public JsonObject Serialize()
	        {
		        JsonObject data = new JsonObject();

		        JsonArray itemsData = new JsonArray(Items.Count);
		        foreach (Item item in Items)
		        {
			        if (item == null || item.Count <= 0)
				        continue;

			        itemsData.Add(item.Serialize());
		        }

		        data["i"] = itemsData;
		        data["lv"] = StorageLevel;
		        data["n"] = StorageName.Tag;
		        return data;
	        }

	        private JsonObject jsonData = null;
	        /// <summary>
	        /// Stage one of loading: keeps the raw object until DeserializeStorage and
	        /// DeserializeItems read it.
	        /// </summary>
	        public void BeforeDeserialize(JsonObject _data)
	        {
		        jsonData = _data;
	        }

	        public void DeserializeStorage()
	        {
		        StorageLevel = jsonData.Get("lv", 0);
	        }

	        /// <summary>
	        /// Final stage: re-adds each known item with NoCheck through the owner's id binding,
	        /// then drops the stash; items whose data is missing from the database are skipped.
	        /// </summary>
	        public void DeserializeItems()
	        {
		        JsonArray items = jsonData.Get<JsonArray>("i");
		        if (items != null)
		        {
			        foreach (JsonObject item in items)
			        {
				        Item item1 = new Item(item);
				        if (item1.Data != null)
				        {
					        Owner.GetStorage(item1.id).Add(item1.id, (int) item1.Count, ProcessMethod.NoCheck);
				        }
			        }
		        }
		        jsonData = null;
	        }
        }
    }
}
