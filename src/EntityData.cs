/*
 * Describes a buildable entity as an ordered array of shop packs. Each pack gives the level, count
 * limit, price, time, reward, parent and population needs for one stage of ownership. Most getters
 * choose one pack through GetPack or GetPackLast, using the player's level, population and current
 * count of this entity, and fall back to Player.Current when no player is passed. They then read
 * one field, or return zero or null when no pack fits. CanBuy combines the pack checks, an
 * external veto event and parent requirements into flag results.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Player = Mimenia.SDK.Player;

[Serializable]
public class EntityData : DatabaseEntry
{
    [SerializeField]
    private EntityCategory category;

    #region Gameplay variables

    /// <summary>
    /// GetPack stops at the first pack whose level exceeds the player's, so packs are expected in
    /// rising level order; a new entry starts with one default pack.
    /// </summary>
    public EntityBuildData[] shopPacks = new[] { new EntityBuildData() };

    #endregion

    #region Icons

    public int levelCount;
    public TypeSerialized IndividualBehaviour;
    public Sprite IconGUI;
    public GameObject prefab; 
    #endregion

    #region Data structs
    /// <summary>
    /// Result of CanBuy: the failure flags plus a message. The implicit conversions let CanBuy
    /// return a bare CanBuyResult and let callers treat the info as a result.
    /// </summary>
    public struct CanBuyInfo
    {
        public CanBuyResult Type;
        public string Message;

        public CanBuyInfo(CanBuyResult _type, string _msg)
        {
            Type = _type;
            Message = _msg;
        }

        /// <summary>
        /// The message falls back to the enum name; with the Flags attribute a combined value
        /// prints as a comma-separated list, e.g. "FailLimitReached, FailNeedParent".
        /// </summary>
        public CanBuyInfo(CanBuyResult _type)
        {
            Type = _type;
            Message = _type.ToString();
        }

        public static implicit operator CanBuyInfo(CanBuyResult _result)
        {
            return new CanBuyInfo(_result);
        }
        public static implicit operator CanBuyResult(CanBuyInfo _result)
        {
            return _result.Type;
        }
    }

    /// <summary>
    /// Signature of OnCanBuy handlers; setting _canBuy to false vetoes the purchase and _message
    /// becomes the reported text.
    /// </summary>
    public delegate void CanBuyDelegate(EntityData _entity, ref bool _canBuy, ref string _message);

    /// <summary>
    /// Each failure has its own bit so CanBuy can report several at once; Success is zero, meaning
    /// no flag is set.
    /// </summary>
    [Flags]
    public enum CanBuyResult : byte
    {
        Success = 0,
        FailNotBuyable = 1,
        FailInsufficientLevel = 2,
        FailLimitReached = 4,
        FailNeedParent = 8,
        FailPoplulationLimit = 16,
        FailCustom = 32,
    }

    #endregion

    #region Properties

    public EntityCategory Category
    {
        get
        {
            return category;
        }

        set
        {
            // Unchanged values return early, so SettingsFree and SetChanged run only on a real
            // change; SettingsFree runs while the old category is still set.
            if (category == value)
                return;
            SettingsFree();
            category = value;
            SetChanged();
        }
    }

    #endregion

    /// <summary>
    /// Resolves the behaviour type in order: the entry's own IndividualBehaviour, then the
    /// category's CustomBehaviour from EntityDatabase settings, then the database's
    /// DefaultBehaviour.
    /// </summary>
    public Type GetBehaviour()
    {
        EntityDatabase.CategorySettings pSettings = EntityDatabase.instance.categorySettings.Find(_c => _c.category == category);
        if (IndividualBehaviour != null)
            return IndividualBehaviour;
        Type pType = (pSettings.CustomBehaviour != null) ? pSettings.CustomBehaviour : EntityDatabase.instance.DefaultBehaviour;
        return pType;
    }

    /// <summary>
    /// The maximum comes from the pack GetPackLast picks, so it reflects the highest stage
    /// currently reachable; 0 when no pack fits.
    /// </summary>
    public int GetMaximum(Player _player = null)
    {
        EntityBuildData buildData = GetPackLast(_player);
        return (buildData != null) ? buildData.maxSelfCount : 0;
    }

    /// <summary>
    /// Smallest level across all packs: the first pack's level is taken, then any lower one
    /// replaces it; returns -1 when shopPacks is empty.
    /// </summary>
    public int GetMinLevel()
    {
        int level = -1;
        foreach (EntityBuildData entityBuildData in shopPacks)
        {
            if (level > entityBuildData.level || level < 0)
                level = entityBuildData.level;
        }
        return level;
    }

    public Item GetPrice(Player _player = null)
    {
        EntityBuildData buildData = GetPack(_player);
        // Without a pack the price is zero of the database's basic currency rather than null.
        return (buildData != null) ? new Item(buildData.itemType, buildData.price) : new Item(ItemDatabase.instance.basicCurrency, 0);
    }

    /// <summary>
    /// Price of the pack that applies with one fewer copy owned, the stage the most recent copy was
    /// bought under; owning 3 looks up the pack for a count of 2.
    /// </summary>
    public Item SellPrice(Player _player = null)
    {
        if (_player == null)
            _player = Player.Current;
        EntityBuildData currentPack = GetPack(_player.level, _player.Entities.GetEntities(this).Count - 1, _player.Population.Value);
        return (currentPack != null) ? new Item(currentPack.itemType, currentPack.price) : new Item(ItemDatabase.instance.basicCurrency, 0);
    }

    public int GetBuildTime(Player _player = null)
    {
        EntityBuildData buildData = GetPack(_player);
        return (buildData != null) ? buildData.time : 0;
    }

    public int GetBuildReward(Player _player = null)
    {
        EntityBuildData buildData = GetPack(_player);
        return (buildData != null) ? buildData.expOnBuild : 0;
    }

    public EntityData GetParent(Player _player = null)
    {
        EntityBuildData buildData = GetPack(_player);
        return (buildData != null) ? buildData.Parent : null;
    }

    public int GetParentsRequired(Player _player = null)
    {
        EntityBuildData buildData = GetPack(_player);
        return (buildData != null) ? buildData.minParentCount : 0;
    }

    /// <summary>
    /// Static, so every handler receives every entity's check; the entity is passed as the first
    /// argument.
    /// </summary>
    public static event CanBuyDelegate OnCanBuy;

    /// <summary>
    /// Flags accumulate instead of returning on the first failure, with three exceptions. Empty
    /// packs give FailNotBuyable. A null pack from GetPackLast returns the flags so far. A veto
    /// from OnCanBuy returns at once with FailCustom and the handler's message, skipping the parent
    /// check.
    /// </summary>
    public CanBuyInfo CanBuy(Player _player = null)
    {
        if (shopPacks.Length == 0)
            return CanBuyResult.FailNotBuyable;
        if (_player == null)
            _player = Player.Current;
        CanBuyResult result = CanBuyResult.Success;
        // This also sets FailInsufficientLevel when no reachable pack has room; the pack returned
        // in that case is the next one to unlock.
        EntityBuildData lastCapacityPack = GetPackLast(ref result, _player);
        if (lastCapacityPack == null)   //Вернется только при сломаной базе данных
            return result;
        EntityBuildData currentPack = GetPack(_player);
        // Population must reach the current pack's PopulationRequired; being equal is enough.
        if (currentPack != null && _player.Population.Value < currentPack.PopulationRequired)
            result |= CanBuyResult.FailPoplulationLimit;
        // A maxSelfCount of zero or below means no limit, so only positive limits can fail here.
        if (lastCapacityPack.maxSelfCount > 0 && _player.Entities.GetEntities(this).Count >= lastCapacityPack.maxSelfCount)
            result |= CanBuyResult.FailLimitReached;
        if (OnCanBuy != null)
        {
            // Handlers share pCan and pMessage by reference, so each sees the changes made by
            // handlers invoked before it.
            Boolean pCan = true;
            String pMessage = CanBuyResult.FailCustom.ToString();
            OnCanBuy(this, ref pCan, ref pMessage);
            if (!pCan)
                return new CanBuyInfo(result | CanBuyResult.FailCustom, pMessage);
        }
        if (lastCapacityPack.Parent == null) //если сущность является базовой
            return result;
        // Whether a parent is needed is decided by the last capacity pack, but the count is
        // checked against the current pack's Parent and minParentCount.
        if (currentPack == null || _player.Entities.GetEntities(currentPack.Parent).Count < currentPack.minParentCount) //Если нет раодителя и родитель необходим
            result |= CanBuyResult.FailNeedParent;
        return result;
    }

    [CanBeNull]
    public EntityBuildData GetPackLast(Player _player = null)
    {
        if (_player == null)
            _player = Player.Current;
        return GetPackLast(_player.level, _player.Population.Value, _player.Entities.GetEntities(this).Count);
    }

    [CanBeNull]
    public EntityBuildData GetPackLast(int _level, int _population, int _count)
    {
        CanBuyResult _result = CanBuyResult.Success;
        return GetPackLast(ref _result, _level, _population, _count);
    }
    [CanBeNull]
    public EntityBuildData GetPackLast(ref CanBuyResult _result, Player _player = null)
    {
        if (_player == null)
            _player = Player.Current;
        return GetPackLast(ref _result, _player.level, _player.Population.Value, _player.Entities.GetEntities(this).Count);
    }

    /// <summary>
    /// Scans packs from the last back and skips any above _level. It returns the first pack whose
    /// maxSelfCount is zero or below, or is still above _count. If none fits, it sets
    /// FailInsufficientLevel and returns the first pack with a higher level, or null. Example with
    /// packs (level 1, max 2), (3, 4), (5, 6): level 4 with count 3 gives the second pack. With
    /// count 4 both reachable packs are full, so the flag is set and the level 5 pack is returned.
    /// </summary>
    [CanBeNull]
    public EntityBuildData GetPackLast(ref CanBuyResult _result, int _level, int _population, int _count)
    {
        //сначала ищем с конца, а затем с начала по количеству максимум ОС
        for (int i = shopPacks.Length - 1; i >= 0; --i)
        {
            EntityBuildData pack = shopPacks[i];

            if (_level < pack.level)  //. если уровень выше соответствующего для пака, то проверяем какой следующий пак.
                continue;

            if (_count < pack.maxSelfCount || pack.maxSelfCount <= 0) //. затем проверяем меньше ли количество, чем у сущностей в паке. Если меньше, значит это пак подходит.
                return pack;
        }

        _result |= CanBuyResult.FailInsufficientLevel;
        for (int i = 0; i < shopPacks.Length; ++i)
        {
            if (_level < shopPacks[i].level)
                return shopPacks[i];
        }
        return null;
    }

    /// <summary> Получить описание паках для покупки</summary>
    [CanBeNull]
    public EntityBuildData GetPack(Player _player = null)
    {
        // A null player means the current player; the count is how many of this entity that player
        // already has.
        if (_player == null)
            _player = Player.Current;
        return GetPack(_player.level, _player.Entities.GetEntities(this).Count, _player.Population.Value);
    }

    /// <summary> Получить описание паках для покупки *Отдается максимальный по количеству из разрешенных при минимально достигнутом уровне во всех паках* </summary>
    [CanBeNull]
    public EntityBuildData GetPack(int _level, int _count, int _population)
    {
        // Walks packs in order until one exceeds _level. A pack has room when the count is below
        // its maxSelfCount or its maxSelfCount is negative. Among such packs the first is kept. A
        // later one replaces it only if its PopulationRequired is below _population and its
        // maxSelfCount is smaller than the kept pack's.
        EntityBuildData pCurrent = null;
        for (int i = 0; i < shopPacks.Length; ++i)
        {
            EntityBuildData pack = shopPacks[i];
            if (_level < pack.level)
                break;
            if (_count < pack.maxSelfCount || pack.maxSelfCount < 0)
            {
                // && binds tighter than ||, so this reads: nothing kept yet, or both the
                // population test and the smaller-limit test pass.
                if (pCurrent == null || pack.PopulationRequired < _population && pack.maxSelfCount < pCurrent.maxSelfCount)
                    pCurrent = pack;
            }
        }

        // Without a match the fallback is GetPackLast, which may return a pack above _level or
        // null.
        return pCurrent ?? GetPackLast(_level, _population, _count);
    }

    public override List<ScriptableObject> ComponentList()
    {
        return EntityConnections.CategoryComponentList(Category);
    }

    /// <summary>
    /// Category is copied through the setter, so the duplicate goes through the same settings
    /// handling as a direct change.
    /// </summary>
    public override DatabaseEntry Duplicate(int _id)
    {
        DatabaseEntry duplicate = base.Duplicate(_id);
        ((EntityData)duplicate).Category = Category;
        return duplicate;
    }

    public override string GetCategoryKey()
    {
        return Category.ToString();
    }

    public override byte GetCategoryID()
    {
        return (byte)Category;
    }

    /// <summary>
    /// Goes through the Category setter, so a changed ID runs SettingsFree and SetChanged.
    /// </summary>
    public override void SetCategory(byte _categoryID)
    {
        Category = (EntityCategory)_categoryID;
    }
}

#region Дополнительные классы

/// <summary>
/// One purchase stage of an entity: the requirements, cost and reward that apply while this pack is
/// selected.
/// </summary>
[Serializable]
public class EntityBuildData
{
    [SerializeField, DatabaseEntryFilter("currency")]
    private ItemData _itemType;

    #region Building

    /// <summary> Required entity level to build </summary>
    public int level = 1;
    /// <summary> Maximum of current building count </summary>
    public int maxSelfCount = -1;
    public List<Item> FinalizePrice;
    /// <summary> Cost </summary>
    public int price;
    /// <summary> Reward on building (no setup job or requests) </summary>
    public int expOnBuild;
    /// <summary> Build time. total build time </summary>
    public int time;
    /// <summary> Parent structure (ignore if null)</summary>
    public EntityData Parent = null;
    /// <summary> Required parents count to build </summary>
    public int minParentCount;
    /// <summary> Человек необходимо для сборки </summary>
    public int PopulationRequired;

    /// <summary> Тип ресурса для цены сборки. Переопределяет базовое </summary>
    public ItemData itemType
    {
        get
        {
            // When no currency is assigned, the first entry of the Currency category in
            // ItemDatabase is taken and stored in the serialized field. Later reads skip the
            // lookup. The field stays null if that category is empty.
            if (_itemType == null)
            {
                List<DatabaseEntry> pList = ItemDatabase.instance.getByCategory(ItemCategory.Currency);
                if (pList.Count > 0)
                    _itemType = (ItemData)pList[0];
            }
            return _itemType;
        }
        set { _itemType = value; }
    }

    public Item Item
    {
        get { return new Item(itemType, price); }
    }

    /// <summary>
    /// MemberwiseClone copies fields shallowly, so the clone shares the FinalizePrice list and the
    /// Parent reference with the original.
    /// </summary>
    public EntityBuildData Clone()
    {
        return (EntityBuildData)MemberwiseClone();
    }

    #endregion Building
}

#endregion Дополнительные классы
