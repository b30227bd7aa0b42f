/*
 * Holds weighted item drop tables keyed by entity name and rolls drops from them. Each DropSetting
 * lists items with byte weights, and its Init writes a running total into every entry so that
 * GetRandomItem can pick an item by comparing one random integer against those totals.
 * DropSettings pairs a shared default table with one table per key. The default table's Mode
 * decides whether a key's own list replaces the default list, competes with it, or drops alongside
 * it. MakeInfo applies the same rules in closed form to report each key's probability of dropping
 * a given item. Init must run, directly or through OnAfterDeserialize, before any roll, because
 * the per-item running totals are not serialized.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
public class DropSetting
{
    /// <summary>
    /// DropSettings reads only DropChanceDefault.Mode, so a per-key setting's Mode has no effect
    /// there.
    /// </summary>
    public enum DropMode
    {
        [Tooltip("Override: Уникальные списки предметов будут замещать собой общий список."), ]
        Override,
        
        [Tooltip("Merge: Списки будут совмещены.")]
        Merge,
        
        [Tooltip("DropBoth: Выпадение общих и уникальных предметов будут рассчитываться отдельно, и могут выпасть сразу оба.")]
        DropBoth
    }
    
    [System.Serializable]
    public class ItemDropSetting
    {
        public Item Item;

        /// <summary>
        /// Running total of weights up to and including this entry, filled by DropSetting.Init. It
        /// stays zero until Init runs.
        /// </summary>
        [System.NonSerialized]
        public int ChanceSum;

        /// <summary>
        /// Relative weight: entries weighted 1 and 3 get running totals 1 and 4, so the second is
        /// picked three times as often.
        /// </summary>
        public byte Chance = 1;
    }

    /// <summary>
    /// A value of -1 marks the total as not yet computed, and the ChanceSum getter then fills it
    /// lazily.
    /// </summary>
    private int chanceSum = - 1;

    /// <summary>
    /// Starts at a 100 percent chance with an empty item list, so ChanceSum is 0.
    /// </summary>
    public DropSetting()
    {
        Chance = 100;
        Items = new ItemDropSetting[0];
    } 
    
    public DropSetting(string _key)
        : this()
    {
        Key = _key;
    }

    /// <summary>
    /// When true, rolls and listings use the shared default table's Items instead of this one's.
    /// </summary>
    public bool UseDefaults = true;

    /// <summary>
    /// Percent chance that a roll yields anything. Init overwrites it with the default table's
    /// chance unless CustomChance is set.
    /// </summary>
    [Range(0, 100)] public byte Chance;

    public ItemDropSetting[] Items;
    public bool CustomChance;

    [Tooltip("Override: Уникальные списки предметов будут замещать собой общий список.Merge: Списки будут совмещены.DropBoth: Выпадение общих и уникальных предметов будут рассчитываться отдельно, и могут выпасть сразу оба.")]
    public DropMode Mode;
    
    /// <summary>
    /// Lookup key inside DropSettings and the entity or clicker name that drops are rolled for. It
    /// must be unique within DropChance, because the index dictionary uses Add.
    /// </summary>
    public string Key = string.Empty;
    [SerializeField]
    private string name;
    public string Name
    {
        get
        {
            // Falls back to Key when no display name is set, for example after DropSettings.Init
            // clears the names.
            return string.IsNullOrEmpty( name ) ? Key : name;
        }
        set { name = value; }
    }

    public int ChanceSum
    {
        get
        {
            // Once computed, the cached value is returned until Init rebuilds it.
            if (chanceSum >= 0)
            {
                return chanceSum;
            }
            chanceSum = 0;
            for (int i = 0; i < Items.Length; i++)
            {
                chanceSum += Items[i].Chance;
            }
            return chanceSum;
        }
        private set { chanceSum = value; }
    }

    /// <summary>
    /// Adopts the default chance unless CustomChance is set, then rebuilds the total and each
    /// entry's running total in one pass. Example: weights 2, 5, 3 give running totals 2, 7, 10 and
    /// a ChanceSum of 10.
    /// </summary>
    public void Init(byte _defaultChance)
    {
        if (!CustomChance)
        {
            Chance = _defaultChance;
        }
        // Setting 0 marks the cache as valid, so each += below reads the stored value instead of
        // triggering a lazy recompute.
        ChanceSum = 0;
        for (int i = 0; i < Items.Length; i++)
        {
            ChanceSum += Items[i].Chance;
            Items[i].ChanceSum = ChanceSum;
        }
    }

    /// <summary>
    /// The seed runs from 0 up to but not including ChanceSum, and the first item whose running
    /// total exceeds it wins. Returns null for an empty list.
    /// </summary>
    public Item GetRandomItem()
    {
        // With running totals 2, 7, 10, seeds 0–1 pick the first item, seeds 2–6 the second and
        // seeds 7–9 the third, so each item wins in proportion to its weight.
        int seed = Random.Range(0, ChanceSum);
        for (int i = 0; i < Items.Length; i++)
        {
            if (Items[i].ChanceSum > seed)
            {
                return Items[i].Item;
            }
        }
        return null;
    }

    public Item[] GetAllItems()
    {
        // Lists items in table order and keeps duplicates.
        Item[] ret = new Item[Items.Length];
        for (int i = 0; i < Items.Length; i++)
        {
            ret[i] = Items[i].Item;
        }
        return ret;
    }

    public bool Contains(ItemData _item)
    {
        foreach (ItemDropSetting itemDropSetting in Items)
        {
            // Matches on the item's data rather than on the Item object itself.
            if (itemDropSetting.Item.Data == _item)
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// A shared default table plus one table per key. Unity calls OnAfterDeserialize after loading, and
/// that call rebuilds every running total.
/// </summary>
[System.Serializable]
public class DropSettings : ISerializationCallbackReceiver
{
    /// <summary>
    /// Its Mode and Chance govern every key, and its Items are the list used whenever a key has
    /// UseDefaults set.
    /// </summary>
    public DropSetting DropChanceDefault = new DropSetting();

    /// <summary>
    /// Per-key tables, which Init keeps in the order of the key list it is given.
    /// </summary>
    public System.Collections.Generic.List<DropSetting> DropChance = new System.Collections.Generic.List<DropSetting>();
    
    /// <summary>
    /// Lazy index from key to setting, built from DropChance on its first use and then kept.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, DropSetting> elems;
    private System.Collections.Generic.Dictionary<string, DropSetting> _elems
    {
        get {
            if (elems == null)
            {
                elems = new System.Collections.Generic.Dictionary<string, DropSetting>(DropChance.Count);
                foreach (DropSetting _setting in DropChance)
                {
                    // Dictionary.Add throws if two settings share a Key.
                    elems.Add(_setting.Key, _setting);
                }
            }
            return elems;
        }
    }

    /// <summary>
    /// Rolls one drop for a key's setting and returns one or two items, or null when nothing drops.
    /// </summary>
    [CanBeNull]
    public Item[] GetItem(DropSetting _info)
    {
        // Percent threshold: the key's own chance if CustomChance is set, otherwise the default
        // chance. A Random.value × 100 above the threshold means no drop, so a threshold of 30
        // passes roughly 30 percent of rolls.
        float _sureUpgradeChanceProcent = _info.CustomChance? _info.Chance : DropChanceDefault.Chance;

        switch (DropChanceDefault.Mode)
        {
            // Override: a single gate on the threshold, then one pick from either the default list
            // or the key's own list, never from both.
            case DropSetting.DropMode.Override:
                if (Random.value * 100f > _sureUpgradeChanceProcent)
                {
                    return null;
                }
                
                // If the chosen list is empty, this is a one-element array holding null.
                return new[]
                {
                    _info.UseDefaults ? DropChanceDefault.GetRandomItem() : _info.GetRandomItem()
                };
                
            // DropBoth: the default list rolls against the default chance and the key's list rolls
            // against the threshold. The two rolls are independent, so both, either or neither may
            // drop.
            case DropSetting.DropMode.DropBoth:
		        {
		            Item _basic = Random.value * 100f > DropChanceDefault.Chance ? null : DropChanceDefault.GetRandomItem();
		            // A key that uses the defaults adds no unique roll, because the default roll
		            // above already covers its list.
		            Item _unique = ( _info.UseDefaults || Random.value * 100f > _sureUpgradeChanceProcent )
		                ? null
		                : _info.GetRandomItem();
		
		            if (_basic != null && _unique != null)
                    {
    			        return new[]{ _basic , _unique };
                    }
                    
                    if (_basic != null)
                    {
    			        return new[]{ _basic };
                    }
    			        
                    if (_unique != null)
                    {
                        return new[] { _unique };
                    }
    	        }
                // Reached when neither roll produced an item.
                return null;
            // Merge, and any other mode: a key that uses the defaults gates on the threshold and
            // then picks from the default list.
            default:
                
                if (_info.UseDefaults)
                {
                    if (Random.value * 100f > _sureUpgradeChanceProcent)
                    {
                        return null;
                    }
                    
                    return new[]
                    {
                        DropChanceDefault.GetRandomItem()
                    };
                }
                
                // An integer in [0, D+U) that is below the default total D picks the default
                // list.
                if (Random.Range(0, DropChanceDefault.ChanceSum + _info.ChanceSum) < DropChanceDefault.ChanceSum)
                {
                    // With a default total of 10 and a key total of 30, the default list is chosen
                    // one time in four and is then still gated by the default table's own chance.
                    return Random.value * 100f > DropChanceDefault.Chance ? null : new[] { DropChanceDefault.GetRandomItem() };
                }

                // Otherwise the key's own list is used, gated by the threshold.
                return Random.value * 100f > _sureUpgradeChanceProcent ? null : new[] { _info.GetRandomItem() };
        }
    }
    
    [CanBeNull]
    public Item[] GetItem(string _key)
    {
        DropSetting _ref;
        return _elems.TryGetValue(_key, out _ref) ? GetItem(_ref) : null;
    }

    /// <summary>
    /// Unlike GetItem, this does no roll: it returns every possible item for the key, or null for
    /// an unknown key.
    /// </summary>
    public Item[] GetAllItem(string _key)
    {
        DropSetting _ref;
        return _elems.TryGetValue(_key, out _ref) ? GetAllItems(_ref) : null;
    }

    public Item[] GetAllItems(DropSetting _info)
    {
        return _info.UseDefaults ? DropChanceDefault.GetAllItems() :  _info.GetAllItems();
    }

    /// <summary>
    /// Gives the probability that one roll over _settings yields _item. Each matching entry
    /// contributes its weight times _settingsChance's percent, divided by the list's total weight,
    /// and the contributions are summed.
    /// </summary>
    private static float CalculateChance( DropSetting _settings, DropSetting _settingsChance, ItemData _item )
    {
        float _ret = 0;
        
        // The last entry's running total is the list's total weight, so Init must have run first.
        // Example: a chance of 50, a total of 10 and a matching weight of 2 give 0.5 × 2 / 10 =
        // 0.1. An empty list gives a scale of 0.
        float _scale = _settings.Items.Length <= 0 ? 0 : _settingsChance.Chance * 0.01f / _settings.Items[ _settings.Items.Length - 1 ].ChanceSum;

        foreach (DropSetting.ItemDropSetting _itemSettings in _settings.Items)
        {
            if (_itemSettings.Item.Data != _item)
            {
                continue;
            }

            _ret += _itemSettings.Chance * _scale;
        }

        return _ret;
    }

    /// <summary>
    /// Mirrors GetItem's branching in closed form to give one key's probability of dropping _item.
    /// It returns null when that probability is not positive.
    /// </summary>
    private static ToolsDropper.KeyInfo MakeInfo(DropSetting _set, DropSetting _setDefaults, ItemData _item)
    {
        float _chance = 0;

        // Picks the same chance source as the threshold in GetItem.
        DropSetting _chanceSettings = _set.CustomChance ? _set : _setDefaults;

        switch (_setDefaults.Mode)
        {
            case DropSetting.DropMode.Override:
                _chance = CalculateChance( _set.UseDefaults ? _setDefaults : _set, _chanceSettings, _item );
                break;
            case DropSetting.DropMode.DropBoth:
                _chance = CalculateChance( _setDefaults, _setDefaults, _item );
                if (!_set.UseDefaults)
                {
                    // Independent rolls combine as 1 − (1 − a)(1 − b): for example, 0.2 and 0.5
                    // give 0.6.
                    _chance = 1 - (1 - _chance) * (1 - CalculateChance(_set, _chanceSettings, _item));
                }
                break;
            default:
                if (_set.UseDefaults)
                {
                    _chance = CalculateChance(_setDefaults, _chanceSettings, _item);
                }
                else
                {
                    // In Merge mode, each list's chance is weighted by how often it is picked,
                    // which is its total weight over the combined total.
                    float _totalChance = _setDefaults.ChanceSum + _set.ChanceSum;
                    _chance = CalculateChance( _setDefaults, _setDefaults, _item ) * _setDefaults.ChanceSum / _totalChance;
                    _chance += CalculateChance(_set.UseDefaults ? _setDefaults : _set, _chanceSettings, _item) * _chanceSettings.ChanceSum / _totalChance;
                }
                break;
        }
        return _chance <= 0 ? null : new ToolsDropper.KeyInfo(_set.Key, _chance);
    }

    /// <summary>
    /// Builds one KeyInfo per key that can drop _item. Entries with the same Key are merged as
    /// independent chances.
    /// </summary>
    public System.Collections.Generic.List<ToolsDropper.KeyInfo> GetAllKeys(ItemData _item)
    {
        System.Collections.Generic.List<ToolsDropper.KeyInfo> _ret = new System.Collections.Generic.List<ToolsDropper.KeyInfo>(DropChance.Count + 1);
        foreach (DropSetting _setting in DropChance)
        {
            ToolsDropper.KeyInfo _key = MakeInfo( _setting, DropChanceDefault, _item );
            if (_key != null)
            {
                var _elem = _ret.Find(t => t.Key == _key.Key);
                if (_elem == null)
                {
                    _ret.Add(_key);
                }
                else
                {
                    // Merging 0.5 with 0.5 gives 0.75.
                    _elem.Chance = 1 - (1 - _elem.Chance) * (1 - _key.Chance);
                }
            }
        }
        return _ret;
    }

    /// <summary>
    /// Brings DropChance in line with _keys. It drops settings whose key is gone, adds a fresh
    /// setting for each new key, sorts the settings into _keys order, rebuilds the running totals
    /// and then assigns display names by position.
    /// </summary>
    public void Init(System.Collections.Generic.IList<string> _keys, System.Collections.Generic.IList<string> _displayNames = null)
    {
        System.Collections.Generic.List<string> _checkNew = new System.Collections.Generic.List<string>(_keys);

        // Walks backwards so that RemoveAt never shifts entries that have not been visited yet.
        for (int i = DropChance.Count - 1; i >= 0; i--)
        {
            if (!_checkNew.Contains(DropChance[i].Key))
            {
                DropChance.RemoveAt(i);
            }
            else
            {
                // Each occurrence is removed only once, so a second setting with the same key
                // misses on its later check and is removed as a duplicate.
                _checkNew.Remove(DropChance[i].Key);
            }
        }

        foreach (string _key in _keys)
        {
            if (DropChance.Find(_setting => _setting.Key == _key) == null)
            {
                DropChance.Add(new DropSetting(_key));
            }
        }

        // Sorts by position in _keys: keys [b, a] put the b setting first.
        DropChance.Sort((s1, s2) => _keys.IndexOf(s1.Key) - _keys.IndexOf(s2.Key));

        // Called directly so that chances and running totals are rebuilt after these edits, not
        // only after loading.
        OnAfterDeserialize();
        // Names are paired by index, which holds because the sort matched DropChance to the _keys
        // order. A count mismatch clears every name, so Name falls back to Key.
        if (_displayNames != null && _displayNames.Count == _keys.Count)
        {
            for (int i = 0; i < DropChance.Count; i++)
            {
                DropChance[i].Name = _displayNames[i];
            }
        }
        else
        {
            foreach (DropSetting _dropSetting in DropChance)
            {
                _dropSetting.Name = null;
            }
        }
    }

    /// <summary>
    /// Nothing is written back before saving, because the running totals are rebuilt on load.
    /// </summary>
    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // The default table initializes with its own chance, which leaves that chance unchanged.
        // Each key then copies it unless CustomChance is set.
        DropChanceDefault.Init(DropChanceDefault.Chance);
        for (int i = DropChance.Count - 1; i >= 0; i--) 
        {
            DropChance[i].Init(DropChanceDefault.Chance);
        }
    } 
}
