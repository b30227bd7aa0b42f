/*
 * Owns the drop tables for houses, garbage, farms, factories, bought clickers and clicker groups,
 * and hands out items when gameplay events fire. In edit mode, OnEnable rebuilds every table's
 * keys from the entity database and the clicker manager. It then precomputes, for each item ID,
 * which keys can drop that item and with what chance. In play mode, it registers itself as the
 * shared instance and subscribes handlers to collect and click events. Each handler picks the
 * table for the event's source, rolls it, and adds the result to the current player's items.
 * Static helpers answer which keys and entities drop a given item, reading the precomputed cache.
 */
using System.Collections.Generic;
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using JetBrains.Annotations;

/// <summary>
/// Makes OnEnable run in the editor as well, which is where the tables and the per-item cache are
/// rebuilt.
/// </summary>
[ExecuteInEditMode]
public class ToolsDropper : MonoBehaviour
{
    /// <summary>
    /// One key's probability of dropping a particular item, with the entity looked up from the key.
    /// </summary>
    [Serializable]
    public class KeyInfo
    {
        public string Key;
        
        public EntityData Entity;

        public float Chance;

        public KeyInfo(string _key, EntityData _entiy, float _chance)
        {
            Key = _key;
            Entity = _entiy;
            Chance = _chance;
        }

        public KeyInfo(string _key, float _chance)
        {
            Key = _key;
            Entity = EntityDatabase.instance[Key];
            Chance = _chance;
        }
    }

    /// <summary>
    /// Cached answer for one item: every KeyInfo that can drop it, their keys, the entities found
    /// for them, and a summed chance.
    /// </summary>
    [Serializable]
    public class ItemKeys
    {
        /// <summary>
        /// A plain sum of the key chances, not a combined probability, so it can exceed 1.
        /// GetAllItems only tests whether it is above zero.
        /// </summary>
        public float TotalChance;

        public KeyInfo[] Info = new KeyInfo[0];

        public string[] Keys = new string[0];
        public EntityData[] Entities = new EntityData[0];

        public ItemKeys()
        {
            
        }
        public ItemKeys(KeyInfo[] _names)
        {
            Info = _names;
            Keys = new string[_names.Length];

            List<EntityData> collityData = new List<EntityData>(_names.Length);
            
            for (int i = 0; i < Info.Length; i++)
            {
                Keys[i] = Info[i].Key;
                TotalChance += Info[i].Chance;
                EntityData de = EntityDatabase.instance[ Info[i].Key ];

                // Only keys that the database resolves become entities, so Entities can be shorter
                // than Keys and need not line up with it by index.
                if (de != null)
                {
                    collityData.Add(de);
                }
                
                
            }

            Entities = collityData.ToArray();
        }
    }
    
    #region Singleton
    private static ToolsDropper _instance;

    #endregion

    [SerializeField, Tooltip("Выпадение предметов при клике на дома")]
    DropSettings HouseDrops = new DropSettings();

    [SerializeField, Tooltip("Выпадение предметов при сборе мусора")]
    DropSettings GarbageDrops = new DropSettings();

    [SerializeField, Tooltip("Выпадение предметов при сборе c ферм")]
    DropSettings FarmDrops = new DropSettings();
    
    [SerializeField, Tooltip("Выпадение предметов при сборе c бизнесов")]
    DropSettings FactoryDrops = new DropSettings();
    
    [SerializeField, Tooltip("Выпадение предметов при сборе c покупаемых кликеров")]
    DropSettings BuyableClickersDrops = new DropSettings();

    #region Clicker Settings

    [Range(0, 1), Tooltip("Процент заполненности склада, после которого кликеры перестают давать предметы.")]
    public float ClickerStorageRate = 1;
    
    [Tooltip("Количество выпадаемого с кликера опыта")]
    public int ClickerExperienceGain = 1;

    // ReSharper disable once Unity.RedundantSerializeFieldAttribute
    // Добавил, чтобы показать в инспекторе (удобнее проверять настройки)
    [SerializeField, Tooltip("Получения предметов при клике на кликеры.")]
    DropSettings ClickerDrops = new DropSettings();

#endregion

    /// <summary>
    /// This order sets the order of KeyInfo entries that FindKeys returns. A new array is built on
    /// each read.
    /// </summary>
    DropSettings[] All
    {
        get { return new[] { HouseDrops , GarbageDrops , FactoryDrops, FarmDrops, ClickerDrops, BuyableClickersDrops }; }
    }

    /// <summary>
    /// Rebuilds every table's key list from the databases. It returns early if either database is
    /// not loaded, and it skips the clicker tables when there is no clicker manager.
    /// </summary>
    private void InitDrop()
    {
        if (EntityDatabase.instance == null || ItemDatabase.instance == null)
        {
            return;
        }

        var _domes = EntityDatabase.instance.GetByCategory(EntityCategory.House);
        // Keys are entity names, which match the EntityData.name that Drop looks up at runtime.
        HouseDrops.Init(ToStrings(_domes));

        // Garbage
        // ReSharper disable once SuggestVarOrType_Elsewhere
        var _garbageList = EntityDatabase.instance.GetByBehaviour<EntityCollectable>();
        GarbageDrops.Init(ToStrings(_garbageList));

        _domes = EntityDatabase.instance.GetByCategory(EntityCategory.Farm);
        FarmDrops.Init(ToStrings(_domes));

        _domes = EntityDatabase.instance.GetByCategory(EntityCategory.Factory);
        FactoryDrops.Init(ToStrings(_domes));

        //CLICKERS
        BuyableClickersDrops.Init(ToStrings(EntityDatabase.instance.GetByCategory(EntityCategory.Clicker)));


        if (ClickerManager.Instance == null)
        {
            Debug.LogWarning("Clicker manager is not assigned!");
            return;
        }
        
        var _clickerIndices = new List<string>((ClickerManager.Instance.groups.Count + ClickerManager.Instance.temps.Count) * 3);
        var _clickerNames = new List<string>(_clickerIndices.Capacity);;
        foreach (var _group in ClickerManager.Instance.groups)
        {
            // Each group's key is its index. Temporary groups also get index_postfix for each
            // clicker that has both a postfix and a mode: group 3 with postfix gold gives key
            // 3_gold, displayed as "Name: gold".
            _clickerIndices.Add(_group.Index.ToString());
            _clickerNames.Add(_group.Name);
        }
        foreach (var _group in ClickerManager.Instance.temps)
        {
            _clickerIndices.Add(_group.Index.ToString());
            _clickerNames.Add(_group.Name);
            foreach (ClickerManager.ClickerObjectInfo _clicker in _group.Clickers)
            {
                if (string.IsNullOrEmpty(_clicker.Postfix) || _clicker.ObjectMode == ClickerManager.EClickMode.none)
                {
                    continue;
                }
                _clickerIndices.Add(_group.Index + "_" + _clicker.Postfix);
                _clickerNames.Add(_group.Name + ": " + _clicker.Postfix);
            }
        }
        // Both lists grow in step, so the counts match and Init assigns the display names.
        ClickerDrops.Init(_clickerIndices, _clickerNames);
        
        
        // ReSharper disable once LoopCanBeConvertedToQuery
        foreach (var _group in ClickerManager.Instance.temps)
        {
            // Makes sure each clicker whose object is item data drops that item from its own key.
            // If the item is missing, it is appended with weight 1 and the key stops using the
            // defaults.
            foreach (ClickerManager.ClickerObjectInfo _clicker in _group.Clickers)
            {
                if (_clicker.ObjectMode == ClickerManager.EClickMode.none || !(_clicker.Object is ItemData))
                {
                    continue;
                }
                // An empty postfix builds a key such as 3_, which was never added above, so
                // FindAll finds nothing for that clicker.
                string _key = _group.Index + "_" + _clicker.Postfix;
                var _items = ClickerDrops.DropChance.FindAll(setting => setting.Key == _key);
                foreach (DropSetting _setting in _items)
                {
                    bool _hasItem = false;
                    foreach (DropSetting.ItemDropSetting _itemSetting in _setting.Items)
                    {
                        if (_itemSetting.Item.Data == (ItemData)_clicker.Object)
                        {
                            _hasItem = true;
                            break;
                        }
                    }
                    if (_hasItem)
                    {
                        continue;
                    }
                    // Items is an array, so it is copied into a list, extended and then turned
                    // back into a new array.
                    _setting.Items = new List<DropSetting.ItemDropSetting>(_setting.Items)
                        {
                            new DropSetting.ItemDropSetting
                            {
                                Chance = 1,
                                Item = new Item((ItemData)_clicker.Object, 1)
                            }
                        }.ToArray();
                    _setting.UseDefaults = false;
                }
            }
        }
    }
    #region Drop
    
    /// <summary>
    /// Only the factory and farm categories are handled, and any other category is ignored. The key
    /// gets a single-item list of its own with CustomChance set, so its current Chance is not
    /// replaced by the default on the next Init. The new entry keeps the default weight of 1.
    /// </summary>
    public void ForceAddDrop(EntityCategory category, string entityName, Item drop)
    {
        DropSettings targetSettings = null;
        switch (category)
        {
            case EntityCategory.Factory:
                targetSettings = FactoryDrops;
                break;
            case EntityCategory.Farm:
                targetSettings = FarmDrops;
                break;
        }

        if (targetSettings != null)
        {
            var elem = targetSettings.DropChance.Find(x => x.Key == entityName);
            if (elem == null)
            {
                elem = new DropSetting(entityName);
                targetSettings.DropChance.Add(elem);
            }

            elem.UseDefaults = false;
            elem.CustomChance = true;
            elem.Items = new[] {new DropSetting.ItemDropSetting {Item = drop}};
        }
    }

    /// <summary>
    /// Lists every possible drop from the entity's table without rolling. It returns null for
    /// categories that have no table and for names that have no key.
    /// </summary>
    public static Item[] GetEntityDrop(EntityData entityData)
    {
        Item[] _hd = null;

        DropSettings targetSettings;
        switch (entityData.Category)
        {
            case EntityCategory.House:
                targetSettings = Instance.HouseDrops;
                break;
            case EntityCategory.Factory:
                targetSettings = Instance.FactoryDrops;
                break;
            case EntityCategory.Farm:
                targetSettings = Instance.FarmDrops;
                break;
            case EntityCategory.Clicker:
                targetSettings = Instance.BuyableClickersDrops;
                break;
            default:
                targetSettings = null;
                break;
        }

        if (targetSettings != null)
        {
            _hd = targetSettings.GetAllItem(entityData.name);
        }

        return _hd;
    }

    /// <summary>
    /// Handlers read Instance when the event fires. The subscribed flag in OnEnable keeps them from
    /// being added twice per component; OnDestroy removes them.
    /// </summary>
    private void Subscribe()
    {
        // Garbage always uses the garbage table whatever its category, and the handler's bool is
        // passed through as the forced flag.
        EntityCollectable.OnCollect += collectableHandler = (_collectable, _b) => Drop(_collectable, Instance.GarbageDrops, _b);
        // Producers pick their table by entity category, and other categories produce no drop.
        EntityProducer.OnCollect += producerHandler = _collectable =>
        {
            DropSettings targetSettings;
            switch (_collectable.EntityData.Category)
            {
                case EntityCategory.House:
                    targetSettings = Instance.HouseDrops;
                    break;
                case EntityCategory.Factory:
                    targetSettings = Instance.FactoryDrops;
                    break;
                case EntityCategory.Farm:
                    targetSettings = Instance.FarmDrops;
                    break;
                case EntityCategory.Clicker:
                    targetSettings = Instance.BuyableClickersDrops;
                    break;
                default:
                    targetSettings = null;
                    break;
            }

            if (targetSettings != null)
            {
                Drop(_collectable, targetSettings);
            }
        };
        ClickerManager.OnClicked += OnClick;
    }

    private bool subscribed;
    /// <summary>
    /// Stored so that OnDestroy removes the very delegates that were added; a fresh lambda would
    /// not match them.
    /// </summary>
    private Func<EntityCollectable, bool, bool> collectableHandler;
    private Action<EntityProducer> producerHandler;
    /// <summary>
    /// Falls back to a scene search when unset, for example in edit mode, where OnEnable never
    /// assigns it.
    /// </summary>
    public static ToolsDropper Instance
    {
        get
        {
            if(_instance == null)
                _instance = FindObjectOfType<ToolsDropper>();
            return _instance;
        } 
        set { _instance = value; }
    }

    /// <summary>
    /// Returns the item IDs that some key can drop and that have at least one producer. It reads
    /// the cache, which is indexed by item ID.
    /// </summary>
    public List<int> GetAllItems()
    {
        List<int> _ret = new List<int>();
        for (int i = 0; i < item2Keys.Length; i++)
        {
            if (item2Keys[i].TotalChance > 0 && ItemDatabase.instance[i].GetProducers(Extensions.ProducerType.Everything).Count > 0)
            {
                _ret.Add(i);
            }
        }
        return _ret;
    }

    public static List<int> GetAllDropItems()
    {
        return Instance.GetAllItems();
    }

    /// <summary>
    /// Clicker group keys are the group index as text, so this lists a group's whole drop list.
    /// Postfixed keys are not reached this way.
    /// </summary>
    public static Item[] GetAllDropItems(int _index)
    {
        return Instance.ClickerDrops.GetAllItem(_index.ToString());
    }

    /// <summary>
    /// Returns true for any player other than the current one and whenever the roll gives nothing.
    /// False comes only from the capacity check or from AddItems.
    /// </summary>
    private static bool Drop(Player _player, DropSettings _setting, string _key, GameObject _object = null, bool _forced = false, bool _noStorageDialogue = false)
    {
        if (!_player.IsCurrent())
        {
            return true;
        }
        Item[] _item = _setting.GetItem(_key);
        if (_item != null)
        {
            // With the no-dialogue flag set, a failed capacity check returns before AddItems is
            // tried.
            if (_noStorageDialogue)
            {
                // The forced flag switches both calls from Reject to NoCheck.
                if (!_player.Items.CanAddItems(_item, _forced ? ProcessMethod.NoCheck : ProcessMethod.Reject, false))
                {
                    return false;
                }
            }
            return _player.Items.AddItems(_item, _object, StatisticTag.DropFromProducer, _forced ? ProcessMethod.NoCheck : ProcessMethod.Reject);
        }
        return true;
    }

    private static bool Drop(EntityBase _entity, DropSettings _settings, bool _forced = false, bool _noStorageDialogue = false)
    {
        // The key is the entity data's name, which matches the keys built in edit mode.
        return Drop(_entity.Player, _settings, _entity.EntityData.name, _entity.ViewGameObject, _forced, _noStorageDialogue);
    }

    private static bool Drop(iComponentData _cmp, DropSettings _settings, bool _forced = false, bool _noStorageDialogue = false)
    {
        return Drop(_cmp.Entity, _settings, _forced, _noStorageDialogue);
    }
#endregion

#region EditoronlyFunc

    private void OnEnable()
    {
        // In play mode it registers the shared instance and subscribes once. In edit mode it
        // rebuilds the tables and the per-item cache from the current databases.
        if (Application.isPlaying)
        {
            Instance = this;
            if (!subscribed)
            {
                Subscribe();
                subscribed = true;
            }
        }
        else
        {
            InitDrop();
            CacheData();
        }
    }

    private void OnDestroy()
    {
        // Edit-mode instances never subscribe, so they skip this block and touch no events.
        if (subscribed)
        {
            EntityCollectable.OnCollect -= collectableHandler;
            EntityProducer.OnCollect -= producerHandler;
            ClickerManager.OnClicked -= OnClick;
            subscribed = false;
        }
    }

    /// <summary>
    /// Builds one ItemKeys per item ID from 0 to maxID. Null database entries get an empty
    /// ItemKeys, because FindKeys returns an empty list for them.
    /// </summary>
    private void CacheData()
    {
        item2Keys = new ItemKeys[ItemDatabase.instance.maxID + 1];
        for (int i = item2Keys.Length - 1; i >= 0; i--)
        {
            item2Keys[i] = new ItemKeys(FindKeys(ItemDatabase.instance[i]).ToArray());
        }
    }
    
        #region Editoronly

        /// <summary>
        /// Serialized so that play mode can read the cache built in edit mode instead of
        /// recomputing it.
        /// </summary>
        [SerializeField]
        private ItemKeys[] item2Keys = new ItemKeys[0];

        /// <summary>
        /// Collects KeyInfo from every table in All order. A key present in two tables appears
        /// twice, because merging happens only within one table.
        /// </summary>
        private List<KeyInfo> FindKeys(ItemData _item)
    {
        List<KeyInfo> ret = new List<KeyInfo>();
        if (_item == null)
        {
            return ret;
        }
        foreach (DropSettings t in All)
        {
            ret.AddRange(t.GetAllKeys(_item));
        }
        return ret;
    }

    /// <summary>
    /// Never returns null. It returns an empty ItemKeys when there is no instance, the cached entry
    /// for an in-range ID, or otherwise a freshly computed entry.
    /// </summary>
    [NotNull]
    public static ItemKeys GetDropperInfo(int _itemId)
    {
        if (Instance == null)
        {
            return new ItemKeys();
        }
        if (Instance.item2Keys.IsInRange( _itemId ))
        {
            return Instance.item2Keys[_itemId];
        }

        // Out-of-range IDs, such as the -1 that GetDropperKeys passes for a null item, reach this
        // fresh lookup.
        return new ItemKeys( Instance.FindKeys( ItemDatabase.instance[ _itemId ] ).ToArray() );
    }
    public static string[] GetDropperKeys(ItemData _item)
    {
        return GetDropperInfo( _item != null ? _item.id : - 1 ).Keys;
    }

    public static EntityData[] GetDroppers(ItemData _item)
    {
        return GetDropperInfo( _item != null ? _item.id : - 1 ).Entities;
    }

    /// <summary>
    /// Entry names in list order, as used for the table keys.
    /// </summary>
    private string[] ToStrings(List<DatabaseEntry> _entries)
    {
        string[] _data = new string[_entries.Count];

        for (int i = _data.Length - 1; i >= 0; i--)
        {
            _data[i] = _entries[i].name;
        }

        return _data;
    }
    #endregion

    /// <summary>
    /// Builds the same key format as InitDrop: the group index, plus an underscore and the postfix
    /// when the clicked element has one. Experience is granted on every click, even when there is
    /// no group.
    /// </summary>
    private bool OnClick(ClickerManager.ClickerGroup _group, object _element, GameObject _go)
    {
        if (_group != null)
        {
            string _key = _group.Index.ToString();
            var _info = _element as ClickerManager.ClickerObjectInfo;
            if (_info != null && !string.IsNullOrEmpty(_info.Postfix))
            {
                _key += "_" + _info.Postfix;
            }
            // Drop's result is ignored, so this handler returns true even when the items could not
            // be added.
            Drop(Player.Current, ClickerDrops, _key, _go);
        }
        Player.Current.Items.AddItem(Player.Current.Items.Experience.id, ClickerExperienceGain, _go, StatisticTag.ClickerUp);
            
        return true;
    }
#endregion
}
