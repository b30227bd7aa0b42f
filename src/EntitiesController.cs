/*
 * Keeps the live entities of a player: it hands out their IDs, holds entities put into storage,
 * queues their start and view creation, answers item-producibility queries and saves and loads
 * everything as JSON. IDs have two sources: default entities, placed in the scene as EntityDefault
 * records, keep fixed IDs, while other entities draw local IDs from a counter or from freed IDs.
 * Removed default IDs and freed local IDs are kept in the save, so defaults are not recreated on
 * load and IDs can be reused. New entities go through RegisterStart, which runs their Start and
 * then creates their views a few per frame before OnLoaded fires. A lazily built per-item counter
 * of live producers is kept up to date by entity create, destroy and repair events.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Besides the instance state, a static lookup of EntityDefault records by ID is shared through
/// GetDefaults and read through Player.Current.
/// </summary>
public class EntitiesController: PlayerStored {
    /// <summary>
    /// Next local ID for non-default entities when freeIDs is empty; saved under "max".
    /// </summary>
    [SerializeField, HideInInspector] private ushort maxId = START_ID;
    /// <summary>
    /// Counter for default entity IDs, starting at 10 and raised by each default ID handed out.
    /// </summary>
    [SerializeField, HideInInspector] private ushort maxIdDef = 10;

    /// <summary>
    /// Local IDs given back by removed non-default entities; GetNextID takes them from the front
    /// before raising maxId.
    /// </summary>
    private readonly List<ushort> freeIDs = new List<ushort> (32);
    private readonly List<EntityData> entitiesInStorage = new List<EntityData> ();
    private readonly List<EntityBase> entities = new List<EntityBase> ();
    /// <summary>
    /// IDs of default entities that are gone; on load these defaults are not recreated.
    /// </summary>
    private readonly List<ushort> removed = new List<ushort> ();
    private List<EntityBase> entitiesToStart = new List<EntityBase> (100);
    private List<EntityBase> entitiesToShow = new List<EntityBase> (100);
    public static event Action<EntitiesController> OnLoaded;

    /// <summary>
    /// Local IDs are combined with the default flag by EntityID.GetValue before being returned. A
    /// reused free ID is checked against every live non-default entity; on a clash the ID is logged
    /// and dropped, and the call recurses for the next one. For example, with freeIDs [12, 14] and
    /// a live entity holding 12, 12 is discarded and 14 is returned.
    /// </summary>
    public ushort GetNextID (bool _isDefault) {
        ushort id;
        if (_isDefault) {
            id = maxIdDef++;
        }
        else {
            if (freeIDs.Count > 0) {
                id = freeIDs[0];
                freeIDs.RemoveAt(0);

                foreach (EntityBase entity in entities) {
                    if (!entity.IsDefault && entity.IDLocal == id) {
                        Debug.LogError(
                            "Entity with ID " + id +
                            " already exists (" + entity.EntityData.name +
                            "). Searching for another free ID...");
                        return GetNextID(false);
                    }
                }
            }
            else {
                id = maxId++;
            }
        }

        return EntityID.GetValue(id, _isDefault);
    }

    public const ushort START_ID = 10;

    public const string NameShort = "en";
    public const string NameFull = "Entities";

    public override string GetNameShort () {
        return NameShort;
    }

    public override string GetNameFull () {
        return NameFull;
    }

    /// <summary>
    /// Counts stored entity records, not live entities.
    /// </summary>
    public int storageCount () {
        return entitiesInStorage.Count;
    }

    public List<EntityData> GetEntitiesInStorage (Predicate<EntityData> _match) {
        return entitiesInStorage.FindAll(_match);
    }

    public List<EntityData> GetEntitiesInStorage (EntityCategory _category) {
        return entitiesInStorage.FindAll(_e => _e.Category == _category);
    }

    public List<EntityData> GetEntitiesInStorage (int id) {
        return entitiesInStorage.FindAll(_e => _e.id == id);
    }

    /// <summary>
    /// Returns the live list itself, so changes by the caller alter the storage.
    /// </summary>
    public List<EntityData> GetEntitiesInStorage () {
        return entitiesInStorage;
    }

    /// <summary>
    /// Only the EntityData reference is kept; the entity itself is destroyed, and _forced is not
    /// read. The result is always true.
    /// </summary>
    public bool AddEntityInStorage (EntityBase entity, bool _forced = false) {
        entitiesInStorage.Add(entity.EntityData);
        entity.Destroy(false, true);
        return true;
    }

    public void RemoveEntityFromStorage (EntityBase entity) {
        entitiesInStorage.Remove(entity.EntityData);
    }

    public void RemoveEntityFromStorage (EntityData entity) {
        entitiesInStorage.Remove(entity);
    }


    /// <summary>
    /// The entity is destroyed first, then the price item is credited to the player, with the
    /// entity's ViewGameObject passed to AddItem.
    /// </summary>
    public void SaleEntity (EntityBase entity, Mimenia.SDK.Items.Item priceItem, bool isClearing =  false) {
        entity.Destroy(isClearing, true);
        Player.Items.AddItem(priceItem, entity.ViewGameObject, Mimenia.SDK.Plugins.StatisticTag.ItemSale);
    }

    /// <summary>
    /// An ID is drawn only when the entity has none (zero), so entities created with a fixed ID
    /// keep it.
    /// </summary>
    public void AddEntity (EntityBase _entity) {
        if ( _entity.ID == 0 ) {
            _entity.ID = GetNextID( _entity.IsDefault );
        }
        entities.Add(_entity);
    }

    /// <summary>
    /// Gives a 1-based ordinal among live entities with the same data id: every entity whose ID is
    /// lower than or equal to the given one is counted. For example, with IDs 5, 9 and 12 and the
    /// given entity at 9, the result is 2.
    /// </summary>
    public int GetEntityNo (EntityBase pEntity) {
        List<EntityBase> list = GetEntities( pEntity.EntityData.id );
        int index = 0;

        string list2 = string.Empty;
        for ( int i = list.Count - 1; i >= 0; --i ) {
            EntityBase entity = list[i];
            if ( entity.ID < pEntity.ID ) {
                index++;
                list2 += " " + entity.ID + " ";

            }
            else if ( entity.ID == pEntity.ID ) {
                index++;
                list2 += " [" + entity.ID + "] ";
            }
            else {
                list2 += " (" + entity.ID + ") ";
            }
        }
        return index;
    }

    /// <summary>
    /// When _isClearing is false the ID is recorded: default IDs go to removed so the default stays
    /// gone after a reload, and local IDs go back to freeIDs for reuse. When clearing, only the
    /// list entry is dropped.
    /// </summary>
    public void RemoveEntity (EntityBase _entity, bool _isClearing = false) {
        if ( !_isClearing ) {
            if ( _entity.IsDefault ) {
                removed.Add( _entity.ID );
            }
            else {
                ushort localID = _entity.IDLocal;
                freeIDs.AddOnce(localID);
            }
        }

        entities.Remove(_entity);
    }

    public EntityBase GetEntityByID (ushort _id) {
        return entities.Find(_e => _e.ID == _id);
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<EntityBase> GetEntities () {
        return entities;
    }

    public EntityBase GetEntity (string _name) {
        return entities.Find(t => t.EntityData.name == _name);
    }

    public EntityBase GetEntity (EntityData _data) {
        return entities.Find(t => t.EntityData == _data);
    }

    public EntityBase GetEntity (EntityCategory _category) {
        return entities.Find(t => t.EntityData.Category == _category);
    }

    /// <summary>
    /// Find yields null when nothing matches, and the cast then returns null.
    /// </summary>
    public T GetEntity<T> () where T: EntityBase {
        return (T) entities.Find(t => t is T);
    }

    public T GetEntity<T> (EntityCategory _category) where T: EntityBase {
        return (T) entities.Find(t => t.EntityData.Category == _category && t is T);
    }


    public List<EntityBase> GetEntities (int id) {
        return entities.FindAll(_e => _e.EntityData.id == id);
    }

    public List<EntityBase> GetEntities (EntityCategory _category) {
        return entities.FindAll(_e => _e.EntityData.Category == _category);
    }

    /// <summary>
    /// A non-zero mask matches entities of the category that have a recipe whose item tags share at
    /// least one bit with the mask. A zero mask matches only those having a recipe whose item
    /// TagMask is exactly zero.
    /// </summary>
    public List<EntityBase> GetEntities (EntityCategory _category, int _tagMask) {
        if ( _tagMask != 0 ) {
            return entities.FindAll(
                _e => _e.EntityData.Category == _category &&
                    _e.GetData<ComponentJobQueueData>().Settings.RecipeList.Find(t => ( t.Item.Data.TagMask & _tagMask ) > 0) != null);
        }
        return entities.FindAll(
            _e => _e.EntityData.Category == _category &&
                _e.GetData<ComponentJobQueueData>().Settings.RecipeList.Find(t => t.Item.Data.TagMask == _tagMask) != null);
    }


    public List<EntityBase> GetEntities (DatabaseEntry _shopItem) {
        if ( _shopItem == null ) return new List<EntityBase> (0);
        return entities.FindAll(_e => _e.EntityData == _shopItem);
    }

    /// <summary>
    /// The check for null is made on the object, so it works for any reference TBehaviour, such as
    /// interfaces.
    /// </summary>
    public List<TBehaviour> GetEntities<TBehaviour> (DatabaseEntry _shopItem) where TBehaviour: class {
        List<TBehaviour> list = new List<TBehaviour> ();
        foreach ( EntityBase entity in entities ) {
            if ( entity.EntityData != _shopItem ) continue;
            TBehaviour element = entity as TBehaviour;
            if ( (object) element != null ) {
                list.Add(element);
            }
        }
        return list;
    }

    public List<TBehaviour> GetEntities<TBehaviour> (EntityCategory _category) where TBehaviour: class {
        List<TBehaviour> list = new List<TBehaviour> ();
        foreach ( EntityBase entity in entities ) {
            if ( entity.EntityData.Category != _category ) continue;
            TBehaviour element = entity as TBehaviour;
            if ( (object) element != null ) {
                list.Add(element);
            }
        }
        return list;
    }

    public List<TBehaviour> GetEntities<TBehaviour> () where TBehaviour: class {
        List<TBehaviour> list = new List<TBehaviour> ();
        foreach ( EntityBase entity in entities ) {
            TBehaviour element = entity as TBehaviour;
            if ( (object) element != null ) {
                list.Add(element);
            }
        }
        return list;
    }

    public List<EntityBase> GetEntities (Type _type) {
        return entities.FindAll(_type.IsInstanceOfType);
    }

    public List<EntityBase> GetEntities (Predicate<EntityBase> _match) {
        return entities.FindAll(_match);
    }

    public EntityBase GetEntity (Predicate<EntityBase> _match) {
        return entities.Find(_match);
    }

    public int CountEntities (Predicate<EntityBase> _predicate) {
        int count = 0;
        for ( int i = entities.Count - 1; i >= 0; --i ) {
            if ( _predicate(entities[i]) ) {
                count++;
            }
        }
        return count;
    }

    #region Producers

    /// <summary>
    /// Unknown means no item or no known producer type; Available means at least one counted
    /// producer is live.
    /// </summary>
    public enum ProduceableResult { Unknown = 0, Available = 1, Unavailable = 2 }

    /// <summary>
    /// Indexed by item id. -2 means not computed yet, -1 means no producer type exists, and 0 or
    /// more is the number of live, usable producers.
    /// </summary>
    private int[] itemProducers;

    /// <summary>
    /// The first query subscribes to entity create and destroy events and builds the cache.
    /// Unsubscribing and dropping the cache is queued on onDestroyEvent. Each item's count is then
    /// filled lazily on its first query.
    /// </summary>
    public ProduceableResult IsProduceable (ItemData _item) {
        if ( _item == null ) {
            return ProduceableResult.Unknown;
        }

        if ( itemProducers == null ) {
            EntityBase.OnEntityCreate += EntityCreated;
            EntityBase.OnEntityDestroy += EntityDestroyed;
            onDestroyEvent += () => {
                EntityBase.OnEntityCreate -= EntityCreated;
                EntityBase.OnEntityDestroy -= EntityDestroyed;
                itemProducers = null;
            };

            // Sized to the highest item id plus one, so any valid item id indexes it directly.
            itemProducers = new int[ItemDatabase.instance.maxID + 1];
            for ( int i = itemProducers.Length - 1; i >= 0; i-- ) {
                itemProducers[i] = -2;
            }
        }

        int value = itemProducers[ _item.id ];
        if ( value == -2 ) {
            IsProduceableInit( _item.id );
            value = itemProducers[ _item.id ];
        }

        if ( value == -1 ) {
            return ProduceableResult.Unknown;
        }

        return value > 0 ? ProduceableResult.Available : ProduceableResult.Unavailable;
    }

    /// <summary>
    /// Sums, over every producer type of the item, the live entities whose actual data is that
    /// type. Unlockables not yet repaired are left out, and OnRepaired is hooked so they are added
    /// once repaired; removing the handler before adding it keeps a single subscription. For
    /// example, two producer types with one repaired building and one broken one give 1, so the
    /// item is Available.
    /// </summary>
    private void IsProduceableInit (int _itemId) {
        List<EntityData> list = EntityDatabase.instance.GetProducers( _itemId );
        if ( (object) list == null || list.Count == 0 ) {
            itemProducers[ _itemId ] = -1;
            return;
        }

        itemProducers[ _itemId ] = 0;
        for ( int i = list.Count - 1; i >= 0; i-- ) {
            EntityData data = list[ i ];
            itemProducers[ _itemId ] += CountEntities( _base => {
                if ( _base.EntityDataActual != data ) return false;
                var unlockable = _base as EntityDatabase.IUnlockable;
                if ( unlockable != null && !unlockable.IsRepaired ) {
                    unlockable.OnRepaired -= RecheckRepairable;
                    unlockable.OnRepaired += RecheckRepairable;
                    return false;
                }
                return true;
            } );
        }
    }

    /// <summary>
    /// Fires once per repair: the handler removes itself, then adds one to every item this entity
    /// produces.
    /// </summary>
    void RecheckRepairable (EntityDatabase.IUnlockable _item) {
        _item.OnRepaired -= RecheckRepairable;
        IsProduceableChanged( (EntityBase) _item, 1 );
    }

    /// <summary>
    /// Hooks OnRepaired for unlockables so a later repair is counted. IsProduceableChanged skips
    /// unrepaired unlockables, so a broken entity does not count yet.
    /// </summary>
    private void EntityCreated (EntityBase _entityBase) {
        var unlockable = _entityBase as EntityDatabase.IUnlockable;
        if ( unlockable != null ) {
            unlockable.OnRepaired -= RecheckRepairable;
            unlockable.OnRepaired += RecheckRepairable;
        }

        IsProduceableChanged( _entityBase, 1 );
    }

    /// <summary>
    /// The repair hook is removed so a destroyed entity cannot be counted again later.
    /// </summary>
    private void EntityDestroyed (EntityBase _entityBase, bool _b) {
        var unlockable = _entityBase as EntityDatabase.IUnlockable;
        if ( unlockable != null ) {
            unlockable.OnRepaired -= RecheckRepairable;
        }

        IsProduceableChanged( _entityBase, -1 );
    }

    /// <summary>
    /// For each item the entity's actual data produces, an item not yet computed is computed in
    /// full instead of adjusted. Otherwise _mod is added, unless the entity is an unlockable that
    /// is not repaired.
    /// </summary>
    private void IsProduceableChanged (EntityBase _entityBase, int _mod) {
        List<ItemData> list =
            EntityDatabase.instance.GetProduced( _entityBase.EntityDataActual.id );
        for ( int i = list.Count - 1; i >= 0; i-- ) {
            int itemId = list[ i ].id;
            if ( itemProducers[ itemId ] == -2 ) {
                IsProduceableInit( itemId );
            }
            else {
                var unlockable = _entityBase as EntityDatabase.IUnlockable;
                if ( unlockable == null || unlockable.IsRepaired ) {
                    itemProducers[ itemId ] += _mod;
                }
            }
        }
    }

    #endregion

    #region Components

    [HideInInspector] public Transform Transform;
    private bool noInsert;
    /// <summary>
    /// Component systems taken from the entity database; each is initialised in Awake, ticked in
    /// Update and forced after a load.
    /// </summary>
    private List<iComponent> components;

    /// <summary>
    /// Resets the static defaults lookup, so it is rebuilt from this player's defaults on the next
    /// query.
    /// </summary>
    private void Awake () {
        Transform = transform;
        defaultsSearch = null;

        components = EntityDatabase.instance.Components.GetComponents();

        foreach ( iComponent cmp in components ) {
            cmp.Init();
        }
    }

    private Coroutine startRoutine;
    private Coroutine showRoutine;

    /// <summary>
    /// Both coroutines are started on demand, and each clears its handle when done, so a later call
    /// starts a new batch. During the first frame of a show batch, non-default entities and
    /// defaults of the Default category are put at the front of the show queue, while other
    /// defaults go to the back. Once the batch is running (noInsert true), every entity is
    /// appended, so the loop's indices are not shifted.
    /// </summary>
    public void RegisterStart (EntityBase _entity) {
        if ( showRoutine == null ) {
            showRoutine = StartCoroutine( CallShow() );
        }

        if ( startRoutine == null ) {
            startRoutine = StartCoroutine( CallStart() );
        }

        entitiesToStart.Add( _entity );

        if ( noInsert || _entity.IsDefault && _entity.EntityData.Category !=
            EntityCategory.Default ) {
            entitiesToShow.Add( _entity );
        }
        else {
            entitiesToShow.Insert( 0, _entity );
        }
    }

    /// <summary>
    /// Waits until the end of the frame and then one more frame, so entities registered meanwhile
    /// are started together. Each Start is wrapped so that one failing entity is logged and the
    /// rest still start.
    /// </summary>
    private IEnumerator CallStart () {
        yield return new WaitForEndOfFrame();
        yield return null;

        for ( int i = 0; i < entitiesToStart.Count; i++ ) {
            if ( entitiesToStart[ i ] != null ) {
                try {
                    entitiesToStart[ i ].Start();
                }
                catch ( Exception e ) {
                    Debug.LogError( entitiesToStart[ i ].EntityData.name + ": " + e );
                }
            }
        }

        entitiesToStart.Clear();
        startRoutine = null;
    }

    /// <summary>
    /// View creation is spread out at five entities per frame. Entities appended while it runs are
    /// reached because the loop reads Count on each pass. OnLoaded fires only after the whole queue
    /// is done.
    /// </summary>
    private IEnumerator CallShow () {
        noInsert = false;

        yield return null;

        noInsert = true;

        int actionsPerFrame = 0;
        for ( int i = 0; i < entitiesToShow.Count; i++ ) {
            if ( entitiesToShow[ i ] == null ) {
                continue;
            }

            try {
                entitiesToShow[ i ].ViewObjectCreate();
            }
            catch ( Exception e ) {
                Debug.LogError( entitiesToShow[ i ].EntityData.name + ": " + e );
            }

            if ( ++actionsPerFrame >= 5 ) {
                actionsPerFrame = 0;
                yield return null;
            }
        }

        entitiesToShow.Clear();
        showRoutine = null;
        noInsert = false;
        OnLoaded.Execute( this );
    }

    private void Update () {
        foreach ( iComponent cmp in components ) {
            cmp.Update();
        }
    }

    /// <summary>
    /// Called at the end of Deserialize so components see the loaded entities at once.
    /// </summary>
    private void ForceUpdate () {
        foreach ( iComponent cmp in components ) {
            cmp.ForceUpdate();
        }
    }

    #endregion

    #region Save&Load
    [Serializable]
    public class EntityDefault {
        public ushort ID;
        public EntityData Entity;
        public Vector3 Position;
        public bool IsFlipped;
        public GameVersion OnlyFromVersion;
        public Transform HierarchyParent;
        public String SerializedInfo;

        public ushort[] Owns;
        public ushort Parent = 0;
    }

    [SerializeField, HideInInspector] private EntityDefault[] defaults;
    
    /// <summary>
    /// Reads the defaults of the current player's controller, not of this instance.
    /// </summary>
    private static EntityDefault[] Defaults {
        get { return Player.Current.Entities.defaults; }
    }

    #region Serialization

    /// <summary>
    /// Writes the keys "max", "list", "stlist", "rem", "fid" and "v" (3). Temporary entities are
    /// not saved: temporary defaults are added to removed, and the local IDs of temporary
    /// non-default entities are saved as free. The first loop calls BeforeSerialize on every entity
    /// that will be saved, and also on temporary defaults.
    /// </summary>
    public override JsonObject Serialize () {
        JsonObject retVal = new JsonObject ();

        retVal["max"] = maxId;

        List<ushort> ltemporaryCreated = new List<ushort>();
        JsonArray listJ = new JsonArray (entities.Count);
        foreach ( EntityBase entity in entities ) {
            if ( entity.IsDefault || !entity.IsTemporary ) {
                entity.BeforeSerialize();
                continue;
            }
            ltemporaryCreated.Add(entity.IDLocal);
        }
        foreach ( EntityBase entity in entities ) {
            if ( entity.IsTemporary ) {
                if ( entity.IsDefault ) {
                    removed.AddOnce( entity.ID );
                }
                continue;
            }
            JsonObject j = entity.Serialize ();
            if ( j == null ) {
                continue;
            } 
            listJ.Add ( j );
        }

        retVal["list"] = listJ;


        listJ = new JsonArray (entitiesInStorage.Count);
        // Storage is saved as data ids only; Deserialize resolves them through the entity
        // database.
        foreach (EntityData entity in entitiesInStorage) {
            listJ.Add(entity.id);
        }

        retVal["stlist"] = listJ;


        listJ = new JsonArray (removed.Count);
        foreach (ushort id in removed)
        {
            listJ.Add(id);
        }
        retVal["rem"] = listJ;


        listJ = new JsonArray(freeIDs.Count + ltemporaryCreated.Count);
        foreach (ushort id in freeIDs)
        {
            listJ.Add(id);
        }
        foreach (ushort id in ltemporaryCreated)
        {
            listJ.Add(id);
        }
        retVal["fid"] = listJ;

        retVal["v"] = 3;

        return retVal;
    }

    /// <summary>
    /// Expects BeforeDeserialize to have cleared the lists first. IDs are read before the defaults
    /// are built, so removed defaults are skipped. For version 1 or 2 saves, any local ID that a
    /// saved entity uses is removed from freeIDs, so GetNextID cannot hand it out twice.
    /// </summary>
    public override void Deserialize (JsonObject _data) {
        int version = JSONHelper.Get<int>(_data, "v", 1);
        maxId = JSONHelper.Get(_data, "max", START_ID);

        JsonArray array;
        if (version < 4)
        {
            array = JSONHelper.GetForced<JsonArray>(_data, "fid");
            foreach (object obj in array)
            {
                freeIDs.AddOnce(obj.Cast((ushort)0));
            }
            array = JSONHelper.GetForced<JsonArray>(_data, "rem");
            foreach (object obj in array)
            {
                removed.AddOnce(obj.Cast((ushort)0));
            }
        }
        else
        {
            array = JSONHelper.GetForced<JsonArray>(_data, "fid");
            foreach (object obj in array)
            {
                freeIDs.Add(obj.Cast((ushort)0));
            }
            array = JSONHelper.GetForced<JsonArray>(_data, "rem");
            foreach (object obj in array)
            {
                removed.Add(obj.Cast((ushort)0));
            }
        }



        foreach ( EntityDefault e in Defaults ) {
            if ( removed.Contains( e.ID ) ) continue;
            // A default added in a later game version is marked removed when loading an older
            // save, but only when there is save data.
            if ( e.OnlyFromVersion.IsDefined() && Player.VersionLoaded < e.OnlyFromVersion && _data != null ) {
                removed.Add(e.ID);
                continue;
            } 
            // Owned defaults wait for their parent to be removed; UpdateHiddens creates them at
            // that point.
            if ( e.Parent > 0 && !removed.Contains( e.Parent ) ) continue;

            EntityBase entityBase = EntityBase.Create(e.Entity, e.Position, e.ID, this);
            entityBase.Defaults = e;
        }
        
        // Entries whose id no longer resolves in the entity database are dropped.
        JsonArray storage = JSONHelper.Get<JsonArray>(_data, "stlist", null);
        entitiesInStorage.Clear();
        if (storage != null)
        {
            foreach (object entityId in storage)
            {
                var entityData = EntityDatabase.instance[entityId.Cast(-1)];
                if (entityData != null)
                {
                    entitiesInStorage.Add(entityData);
                }
            }
        }

        JsonArray list = JSONHelper.Get<JsonArray> (_data, "list", null);
        if ( list != null ) {
            if (version < 3)
            {
                foreach (JsonObject obj in list)
                {
                    ushort eId = JSONHelper.Get(obj, "eId", (ushort)0);
                    bool isDefault = EntityID.GetDefault(eId);
                    if (isDefault) continue;

                    ushort id = EntityID.GetID(eId);
                    int indexWriten = freeIDs.IndexOf(id);
                    if (indexWriten >= 0)
                    {
                        int entityDataId = JSONHelper.Get(obj, "sId", -1);
                        var ed = EntityDatabase.instance[entityDataId];
                        if (ed == null)
                        {
                            EntityBase entity = GetEntityByID(eId);
                            if (entity != null) ed = entity.EntityData;
                        }
                        Debug.LogError("Fixing existing ID found in FreeIDs: " + id + " for entity " + (ed != null? ed.name : "null"));
                        freeIDs.RemoveAt(indexWriten);
                    }
                }
            }

            // Every saved entity is created first; AfterDeserialize runs in a second pass, only
            // once all of them exist.
            foreach ( JsonObject data in list ) {
                EntityBase.Create (data, this);
            }

            foreach ( EntityBase entityBase in entities ) {
                if ( entityBase.JSONData != null ) entityBase.AfterDeserialize (entityBase.JSONData);
            }
        }

        ForceUpdate ();
    }

    /// <summary>
    /// Iterates over a snapshot, so the loop is not affected if Destroy removes entities from the
    /// live list. removed and freeIDs are cleared afterwards, so IDs recorded during the teardown
    /// are discarded.
    /// </summary>
    public override void BeforeDeserialize () {
        EntityBase[] _entities = entities.ToArray();
        foreach ( EntityBase entityBase in _entities ) {
            entityBase.Destroy( true, true );
        }
        entities.Clear();

        removed.Clear();
        freeIDs.Clear();
    }
    #endregion
    #endregion
    #region Events

    private event Action onDestroyEvent;
    /// <summary>
    /// Tears down all entities, runs the queued producer unsubscriptions and drops the static
    /// defaults lookup.
    /// </summary>
    private void OnDestroy () {
        
        BeforeDeserialize ();

        onDestroyEvent.Execute();
        onDestroyEvent = null;
        defaultsSearch = null;
    }

    /// <summary>
    /// Only the views are removed; the entities and their data stay, so they can be shown again.
    /// </summary>
    public override void OnDeactivated () {
        foreach ( EntityBase entity in entities ) {
            entity.ViewObjectDestroy ();
        }
    }

    public override void OnActivated () {}
    
    private void OnDisable () {
        if (!Application.isPlaying)
            return;
        EntityBase.OnEntityDestroy -= UpdateHiddens;
    }
    /// <summary>
    /// Removing the handler before adding it keeps a single subscription across repeated enables.
    /// Nothing is subscribed outside play mode.
    /// </summary>
    private void OnEnable () {
        if (!Application.isPlaying)
            return;
        EntityBase.OnEntityDestroy -= UpdateHiddens;
        EntityBase.OnEntityDestroy += UpdateHiddens;
    }
    /// <summary>
    /// Destroys during clearing are ignored, so teardown and reload do not create owned defaults.
    /// </summary>
    private void UpdateHiddens (EntityBase _entityBase, bool _isClearing) {
        if (_isClearing) return;

        EntityDefault entityBase = GetDefaults( _entityBase.ID );
        UpdateHiddens( entityBase );
    }

    /// <summary>
    /// Creates every default listed in Owns whose ID is not in removed, using the position from its
    /// own record.
    /// </summary>
    private void UpdateHiddens (EntityDefault _def) {
        if ( _def == null || _def.Owns.CountSafe() == 0 ) return;
        foreach ( ushort i in _def.Owns ) {
            if (removed.Contains(i)) continue;

            EntityDefault ed = GetDefaults( i );

            EntityBase.Create( ed.Entity, ed.Position, i, this );
        }
    }

    #endregion
    #region Static
    /// <summary>
    /// Starts from 9, so with no entities the result is 10, matching START_ID. For example, local
    /// IDs 12 and 15 give 16.
    /// </summary>
    public void RecalculateMaxID () {
        maxId = 9;
        foreach ( EntityBase dataEntity in entities ) {
            maxId = (ushort) Mathf.Max (maxId, dataEntity.IDLocal);
        }

        maxId += 1;
    }

    /// <summary>
    /// Returns null when no default record has this ID.
    /// </summary>
    public static Vector3? GetDefaultPosition (ushort _id) {
        var e = GetDefaults( _id );
        return e == null ? (Vector3?) null : e.Position;
    }

    public static Transform GetOriginalParent (ushort _id) {
        var e = GetDefaults( _id );
        return e != null ? e.HierarchyParent : null;
    }

    public static bool GetOriginalFlipped (ushort _id) {
        var e = GetDefaults( _id );
        return e != null && e.IsFlipped;
    }

    public static string GetSerializedJSON (ushort _id) {
        var e = GetDefaults( _id );
        return e != null ? e.SerializedInfo : null;
    }

    /// <summary>
    /// The lookup is built on the first call from the current player's defaults. Dictionary.Add
    /// throws if two records share an ID.
    /// </summary>
    private static EntityDefault GetDefaults (ushort _id) {
        if ( defaultsSearch == null ) {
            EntityDefault[] tmp = Defaults;
            defaultsSearch =
                new Dictionary<ushort, EntityDefault>(tmp.Length);
            for ( int i = tmp.Length - 1; i >= 0; i-- ) {
                defaultsSearch
                    .Add( tmp[i].ID, tmp[i] );
            }
        }

        EntityDefault value;
        if ( defaultsSearch.TryGetValue( _id, out value ) ) {
            return value;
        }

        return null;
    }

    private static Dictionary<ushort, EntityDefault> defaultsSearch;

    #endregion


    #region Foundations

    public bool FoundationsOn { get; set; }

    /// <summary>
    /// Entities of the Farm category and the entity passed in are skipped. Entities without a view
    /// are skipped too, but the flag is still set.
    /// </summary>
    public void ShowFoundations(EntityBase currentEntity = null) {
        foreach ( var _entityBase in GetEntities(x => x.EntityData.Category != EntityCategory.Farm) ) {
            if ( currentEntity != null && _entityBase == currentEntity ) continue;
            if ( _entityBase.ViewObject != null ) {
                _entityBase.ViewObject.ShowFoundation();
            }
        }
        FoundationsOn = true;
    }

    /// <summary>
    /// FoundationsOn is left as it is: UIConfirmBuyEntity reads it to show them again on its next
    /// open, and clears it itself when edit mode is turned off.
    /// </summary>
    public void HideFoundations () {
        // Unlike ShowFoundations, every category is covered, Farm included.
        foreach ( var _entityBase in GetEntities() ) {
            if ( _entityBase.ViewObject != null ) {
                _entityBase.ViewObject.HideFoundation();
            }
        }
    }

    #endregion
}
