/*
 * Keeps the game's item entries and looks them up by id, name, category or tag bit mask. It also
 * holds three special items: the basic currency, the bank currency and experience. Their id
 * properties read -1 while the item is unset. GetByTag(string) turns a tag name into a one-bit
 * mask and hands it to GetByTag(int). GetByTag(int) caches each list it builds in a dictionary
 * keyed by the trimmed mask. The two conversion rates come from the bank currency's BasicPrice.
 */
using Mimenia.SDK.Items;
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ItemDatabase : Database {
    /// <summary>
    /// The tag at position i is bit i of an item's TagMask; GetByTag drops any mask bits at or
    /// above Tags.Length.
    /// </summary>
    public string[] Tags = new string[1];//Index 0 must be empty

    public int basicCurrencyId {
        get {
            if(basicCurrency == null) return -1;
            return basicCurrency.id;
        }
        private set {
            // Resolves the id through the typed indexer, so the private setter stores the entry
            // rather than the number.
            basicCurrency = this[value];
        }
    }
    public ItemData basicCurrency;

    public int bankCurrencyId {
        get {
            if(bankCurrency == null) return -1;
            return bankCurrency.id;
        }
        private set {
            bankCurrency = this[value];
        }
    }
    public ItemData bankCurrency;

    public int expId {
        get {
            if(exp == null) return -1;
            return exp.id;
        }
        private set {
            exp = this[value];
        }
    }
    public ItemData exp;

    /// <summary>
    /// Hides the base indexer and casts its result; a non-null entry that is not an ItemData throws
    /// InvalidCastException.
    /// </summary>
    public new ItemData this[int id] {
        get {
            return (ItemData)base[id];
        }
    }

    public ItemData this[string _name]
    {
        get
        {
            // Returns the first entry with exactly this name, or null when none matches.
            return (ItemData)entries.Find(t => t.name == _name);
        }
    }

    public List<DatabaseEntry> getByCategory(ItemCategory cat) {
        return entries.FindAll(e => (e as ItemData).Category == cat);
    }

    public List<DatabaseEntry> getByCategory(List<ItemCategory> cat) {
        // Builds a new list on each call, holding every entry whose category is in the given list.
        return entries.FindAll(e => cat.Contains((e as ItemData).Category));
    }

    public static ItemDatabase instance {
        get {
            return DataManager.items;
        }
    }

    public override string GetCategory(byte _index)
    {
        return ((ItemCategory)_index).ToString();
    }

    public float SoftToHard {
        get {
            // Reciprocal of the bank price: a BasicPrice of 50 gives 0.02 per soft unit.
            return 1f / bankCurrency.BasicPrice;
        }
    }
    public int HardToSoft {
        get {
            return bankCurrency.BasicPrice;
        }
    }

    [Serializable]
    public class CategorySettings
    {
        public ItemCategory category;
        public bool craftProduct, craftComponent;
        public DisplayType DropEffect;
        public List<ScriptableObject> Components = new List<ScriptableObject>();
    }

    public List<ItemDatabase.CategorySettings> categorySettings = new List<ItemDatabase.CategorySettings>();

    /// <summary>
    /// One shared empty list, returned for empty or unknown tag queries, so every caller gets the
    /// same instance.
    /// </summary>
    List<ItemData> nullResult = new List<ItemData>(0);

    /// <summary>
    /// Maps a trimmed tag mask to the items carrying all of its bits; the lists returned from here
    /// are the cached instances themselves.
    /// </summary>
    private readonly Dictionary<int, List<ItemData>> tag2Items = new Dictionary<int, List<ItemData>>();
    public int maxComponents;

  

    public List<ItemData> GetByTag(int _tagMask)
    {
        if(_tagMask == 0)
        {
            return nullResult;
        }
        // Keeps only the low Tags.Length bits: with 3 tags, ~(-1 << 3) is 0b111, so a mask of
        // 0b1010 becomes 0b010.
        _tagMask &= ~(-1 << Tags.Length);
        if(_tagMask == 0)
        {
            return nullResult;
        }
        if(tag2Items.TryGetValue(_tagMask, out List<ItemData> tagItems))
        {
            return tagItems;
        }
        tagItems = new List<ItemData>();
        foreach(ItemData item in this.entries)
        {
            // An item must carry every requested bit: a mask of 0b110 needs both tag 1 and tag 2.
            if((item.TagMask & _tagMask) == _tagMask)
            {
                tagItems.Add(item);
            }
        }
        tag2Items.Add(_tagMask, tagItems);
        return tagItems;
    }

    public List<ItemData> GetByTag(string _tag)
    {
        if(_tag == null)
        {
            return nullResult;
        }
        // Uses the tag's position in the shared instance's Tags; a tag at position 2 gives mask 4.
        int tagMask = 1 << instance.Tags.IndexOf(_tag);
        return GetByTag(tagMask);
    }

    public int GetIDByName(string pName)
    {
        DatabaseEntry tEntry = this.entries.Find(e => e.name.Equals(pName));
        // Gives -1 when no entry has this name.
        return tEntry == null ? -1 : tEntry.id;
    }
    public DatabaseEntry GetItemDataByName(string pName)
    {
        return this.entries.Find(e => e.name.Equals(pName));
    }
    /// <summary>
    /// Returns the first entry whose name matches, or null.
    /// </summary>
    public ItemData GetByName(string pName)
    {
        foreach(ItemData item in entries)
        {
            if(item.name.Equals(pName)) return item;
        }
        return null;
    }
}
