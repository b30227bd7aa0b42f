/*
 * Holds every entity entry and answers cross-reference queries derived from job-queue recipe
 * settings. These queries find which entities can produce an item, what an entity produces, and
 * which entities use an item. Producer and produced lookups first try serialized per-id tables and
 * scan entries only when the id falls outside them. The class also offers lookups by name,
 * category and resolved behaviour, and holds per-category settings that EntityData.GetBehaviour
 * reads. GetNews compares pack availability at one level against the level below to report what a
 * level-up opens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Object = UnityEngine.Object;
using Player = Mimenia.SDK.Player;

public class EntityDatabase : Database
{
    /// <summary>
    /// Behaviour used when neither the entry nor its category sets one.
    /// </summary>
    public TypeSerialized DefaultBehaviour;
    /// <summary>
    /// Indexed by item id; the implicit conversions of ProducerInfo turn an element into either one
    /// entity or the whole list.
    /// </summary>
    [SerializeField]
    private ProducerInfo[] producers = new ProducerInfo[0];
    [SerializeField]
    private ProducedInfo[] produced = new ProducedInfo[0];
    public List<CategorySettings> categorySettings = new List<CategorySettings>();

    [Serializable]
    public class CategorySettings
    {
        /// <summary>
        /// Reads Unity RequireComponent attributes from the script type, inherited ones included.
        /// Each non-null required type is requested from instance.Components and added to
        /// _components unless already present. A null script, or one without the attribute, leaves
        /// the list untouched.
        /// </summary>
        public static void CheckRequiredComponents(Type _script, List<ScriptableObject> _components)
        {
            if (_script == null)
                return;
            if (!_script.IsDefined(typeof(RequireComponent), true))
                return;

            object[] attr = _script.GetCustomAttributes(typeof(RequireComponent), true);
            foreach (RequireComponent requirment in attr)
            {
                // Each RequireComponent holds up to three types; unused slots are null and are
                // skipped below.
                Type[] pTypes = new[]
                {
                    requirment.m_Type0,
                    requirment.m_Type1,
                    requirment.m_Type2
                };
                foreach (Type t in pTypes)
                {
                    if (t != null)
                    {
                        iComponent comp = instance.Components.RequestComponent(t);
                        if (_components.IndexOf((ScriptableObject)comp) < 0)
                            _components.Add((ScriptableObject)comp);
                    }
                }
            }
        }

        public Sprite Icon;
        public TypeSerialized CustomBehaviour;
        public EntityCategory category;
        public List<ScriptableObject> Components = new List<ScriptableObject>();
        public EntityCategory parentCategory;
    }

    public int storeId = 1;

    public CategorySettings GetSettings(EntityCategory _category)
    {
        return categorySettings.Find(t => t.category == _category);
    }

	/// <summary>
	/// Same lookup as GetProducers, but the implicit conversion keeps only the first producer.
	/// </summary>
	[JetBrains.Annotations.CanBeNullAttribute]
    public EntityData GetProducer(int _itemId)
    {
        // The table entry is used whenever the id is in range; only ids outside it are searched.
        if (producers.IsInRange(_itemId))
            return producers[_itemId];
        return FindProducer(_itemId);
    }

    [JetBrains.Annotations.CanBeNullAttribute]
    public List<EntityData> GetProducers(int _itemId)
    {
        if (producers.IsInRange(_itemId))
            return producers[_itemId];
        return FindProducer(_itemId);
    }

    /// <summary>
    /// Collects every entity whose job-queue settings hold a recipe for the item with a
    /// non-negative Time. It returns null rather than an empty list when nothing qualifies or the
    /// id is negative, so GetProducers can return null.
    /// </summary>
    private ProducerInfo FindProducer(int _itemId)
    {
        if (_itemId < 0)
            return null;
        ProducerInfo producerInfo = null;
        foreach (EntityData entity in entries)
        {
            ComponentJobQueueSettings pSettings = entity.GetSettings<ComponentJobQueueSettings>();
            if (pSettings != null)
            {
                ItemCraftData pCraft = pSettings.GetRecipe(_itemId);
                if (pCraft == null || pCraft.Time < 0)
                    continue;
                if (producerInfo == null)
                    producerInfo = new ProducerInfo();
                producerInfo.List.Add(entity);
            }
        }
        return producerInfo;
    }

    public List<ItemData> GetProduced(int _entityId)
    {
        if (produced.IsInRange(_entityId))
            return produced[_entityId];
        return FindProduced(_entityId);
    }

    /// <summary>
    /// Returns null for an unknown entity id and an empty list when the entity has no job queue;
    /// recipes with negative Time are left out, as in FindProducer.
    /// </summary>
    private ProducedInfo FindProduced(int _entityId)
    {
        EntityData pData = this[_entityId];
        if (pData == null)
            return null;
        ProducedInfo pInfo = new ProducedInfo();
        ComponentJobQueueSettings pSettings = pData.GetSettings<ComponentJobQueueSettings>();
        if (pSettings != null)
        {
            foreach (ItemCraftData pCraft in pSettings.RecipeList)
            {
                if (pCraft.Time >= 0)
                    pInfo.List.AddOnce(pCraft.Item.Data);
            }
        }
        return pInfo;
    }

    /// <summary>
    /// Unlike FindProducer, this relies on GotRecipe with no Time check, and it always returns a
    /// list, empty when no entity uses the item.
    /// </summary>
    public List<EntityData> GetUsers(int itemID)
    {
        List<EntityData> users = new List<EntityData>();
        foreach (EntityData entity in entries)
        {
            ComponentJobQueueSettings pSettings = entity.GetSettings<ComponentJobQueueSettings>();
            if (pSettings != null && pSettings.GotRecipe(itemID))
                users.Add(entity);
        }
        return users;
    }

    public new EntityData this[int id]
    {
        get { return (EntityData)base[id]; }
    }

    /// <summary>
    /// First entry whose name matches, or null.
    /// </summary>
    public EntityData this[string _name]
    {
        get { return (EntityData)entries.Find(e => e.name == _name); }
    }

    public DatabaseEntry GetByName(string pName)
    {
        return entries.Find(e => e.name.Equals(pName));
    }

    public List<DatabaseEntry> GetByCategory(EntityCategory cat)
    {
        return entries.FindAll(e => ((EntityData)e).Category == cat);
    }

    public List<DatabaseEntry> GetByCategory(params EntityCategory[] cat)
    {
        return entries.FindAll(e => cat.Contains(((EntityData)e).Category));
    }

    /// <summary>
    /// Matches on the behaviour resolved by GetBehaviour, so subclasses of TBehaviour count too.
    /// </summary>
    public List<DatabaseEntry> GetByBehaviour<TBehaviour>()
		where TBehaviour : EntityBase
	{
        return entries.FindAll(e =>
        {
            return typeof(TBehaviour).IsAssignableFrom(((EntityData)e).GetBehaviour());
        });
    }

    /// <summary>
    /// Shared instance taken from DataManager; EntityData reaches the database's settings through
    /// it.
    /// </summary>
    public static EntityDatabase instance
    {
        get { return DataManager.entities; }
    }

    public override string GetCategory(byte _index)
    {
        return ((EntityCategory)_index).ToString();
    }

    /// <summary>
    /// Result of GetNews: entities first buildable at a level, entities whose count limit grew,
    /// recipes tied to that level, and the player's objects that unlock at it.
    /// </summary>
    public class NewsReport
    {
        public struct EntityCapacity
        {
            public EntityData Entity;
            public Int32 Count;

            public EntityCapacity(EntityData _entity, Int32 _count)
            {
                Entity = _entity;
                Count = _count;
            }
        }

        public List<EntityData> NewEntities = new List<EntityData>();
        public List<ItemData> NewReceipes = new List<ItemData>();
        public List<EntityCapacity> IncreasedCapacity = new List<EntityCapacity>();
        public List<EntityBase> Unlocked = new List<EntityBase>();
    }

    public int maxRecepies;

    /// <summary> Получить данные о получаемых наград за переход уровней </summary>
    public static NewsReport GetNews(Int32 _level)
    {
        // Each entity is looked up with count 0 and unlimited population, so GetPackLast returns
        // the highest pack at or below the level.
        NewsReport pReport = new NewsReport();
        foreach (EntityData entity in instance.entries)
        {
            EntityData.CanBuyResult pResult = EntityData.CanBuyResult.Success;
            // FailInsufficientLevel here means no pack is open at _level yet, so the entity has
            // nothing new to report.
            EntityBuildData pLastPack = entity.GetPackLast(ref pResult, _level, Int32.MaxValue, 0);
            if (pLastPack == null || pResult.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel))
                continue;

            // pResult is reused; it is still Success after the check above, so any flag set now
            // reflects only the previous level.
            EntityBuildData pPrevPack = entity.GetPackLast(ref pResult, _level - 1, Int32.MaxValue, 0);
            // Example with packs (level 1, max 2) and (level 3, max 5): at level 3 the packs
            // differ and capacity grows by 3. At level 1 nothing is open at level 0, so the flag
            // is set and the entity counts as new. The flag must be checked because, when it is
            // set, the returned pack can equal pLastPack.
            if (pLastPack != pPrevPack || pResult.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel))
            {
                if (pPrevPack == null || pResult.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel))
                    pReport.NewEntities.Add(entity);
                else
                    pReport.IncreasedCapacity.Add(new NewsReport.EntityCapacity(entity, pLastPack.maxSelfCount - pPrevPack.maxSelfCount));
            }

            ComponentJobQueueSettings pSettings = entity.GetSettings<ComponentJobQueueSettings>();
            if (pSettings != null)
            {
                foreach (ItemCraftData craftData in pSettings.RecipeList)
                {
                    // Only recipes whose Level equals _level exactly are reported.
                    if (craftData.Level == _level)
                        pReport.NewReceipes.Add(craftData.Item.Data);
                }
            }
        }

        // Unlockables come from the current player's loaded entities, not from the database
        // entries.
        List<IUnlockable> pLoaded = Player.Current.Entities.GetEntities<IUnlockable>();
        foreach (IUnlockable loaded in pLoaded)
        {
            if (loaded.GetUnlockLevel() == _level)
                pReport.Unlocked.Add((EntityBase)loaded);
        }
        return pReport;
    }

    #region Internal classes
    /// <summary>
    /// Wraps a list so it can be stored in the serialized producers array; a null info converts to
    /// null.
    /// </summary>
    [Serializable]
    class ProducerInfo
    {
        public List<EntityData> List = new List<EntityData>();

        public static implicit operator ProducerInfo(List<EntityData> _list)
        {
            ProducerInfo pInfo = new ProducerInfo();
            pInfo.List = _list;
            return pInfo;
        }

        public static implicit operator EntityData(ProducerInfo _info)
        {
            // Converting to a single entity takes First(null) of the list.
            return _info == null ? null : _info.List.First(null);
        }

        public static implicit operator List<EntityData>(ProducerInfo _info)
        {
            return _info == null ? null : _info.List;
        }
    }

    [Serializable]
    class ProducedInfo
    {
        public List<ItemData> List = new List<ItemData>();

        public static implicit operator ProducedInfo(List<ItemData> _list)
        {
            ProducedInfo pInfo = new ProducedInfo();
            pInfo.List = _list;
            return pInfo;
        }

        public static implicit operator ItemData(ProducedInfo _info)
        {
            return _info == null ? null : _info.List.First(null);
        }

        public static implicit operator List<ItemData>(ProducedInfo _info)
        {
            return _info == null ? null : _info.List;
        }
    }

    /// <summary>
    /// Contract for the objects GetNews reports as unlocked; GetUnlockLevel is compared with the
    /// level reached.
    /// </summary>
    public interface IUnlockable
	{ 
		int GetUnlockLevel();		
        bool IsRepaired { get; }
        event Action<IUnlockable> OnRepaired;
	}
    #endregion
}
