/*
 * Base model for each placed entity: a ScriptableObject holding its EntityData, packed ID, state
 * and one component-data object per component. It registers with an EntitiesController and may own
 * an EntityView in the scene. Create builds an instance from data or from saved JSON, and
 * Serialize and Deserialize round-trip it through short JSON keys. A state change runs a fixed
 * chain: subclass hook, component notification, stored value, event. The view is built in two
 * stages so that a parent's view can be created while a child attaches to it, and
 * ViewObjectDestroy keeps the last position for the next build.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    public abstract class EntityBase : ScriptableObject, ISerializable<JsonObject> {
        /// <summary>
        /// These static events fire for every entity; the instance events below only fire for this
        /// one.
        /// </summary>
        public static event Action<EntityBase> OnEntityCreate;
        public static event Action<EntityBase, bool> OnEntityDestroy;
        public static event Action<EntityView, bool> OnEntityVisibility;

        public event Action<bool> OnThisEntityDestroy;
        public event Action<EntityView, bool> OnThisEntityVisibility;

        /// <summary>
        /// The getter reads the data's name, while the setter writes the Unity object name, so a
        /// value that is set is not read back.
        /// </summary>
        public new string name {
            get { return EntityData.name; }
            set {
                base.name = value;
            }
        }
      
        public override string ToString() {
            return EntityData.name + " - " + ID;
        }

        private ushort _ID = 0;
        public ushort ID {
            get {
                return _ID;
            }
            set {
                _ID = value;
            }
        }

        /// <summary>
        /// Both are decoded from the packed ID through EntityID, so they change whenever ID is set.
        /// </summary>
        public bool IsDefault {
            get { return EntityID.GetDefault(ID); }
        }

        public ushort IDLocal {
            get { return EntityID.GetID(ID); }
        }

        public bool IsTemporary { get; protected set; }
        protected EntityType entityType = EntityType.Undefined;
        [CanBeNull] public EntityView ViewObject { get; protected set; }

        [CanBeNull]
        public GameObject ViewGameObject {
            get {
                return ViewObject != null ? ViewObject.gameObject : null;
            }
        }

        private EntityData _mEntityData;

        /// <summary>
        /// Local position kept while no view exists; ViewObjectCreateBase places a new view at it.
        /// </summary>
        private Vector3 viewObjectPosition;
        
        /// <summary>
        /// With a view, reads and writes go to the live transform, and writes update this cache
        /// too.
        /// </summary>
        public Vector3 ViewObjectPosition {
            get {
                if (ViewObject != null) {
                    return ViewObject.Transform.localPosition;
                }

                return viewObjectPosition;
            }
            set {
                viewObjectPosition = value;
                
                if (ViewObject != null) {
                    ViewObject.Transform.localPosition = value;
                }
            }
        }
        
        /// <summary>
        /// Without a view the getter returns the cached local position unconverted, and the setter
        /// does nothing; with one, the cache is refreshed from the new local position.
        /// </summary>
        public Vector3 ViewObjectWorldPosition {
            get {
                if (ViewObject != null) {
                    return ViewObject.Transform.position;
                }

                return viewObjectPosition;
            }
            set {
                if (ViewObject != null) {
                    ViewObject.Transform.position = value;
                    viewObjectPosition = ViewObject.Transform.localPosition;
                }
            }
        }

        [CanBeNull]
        public Transform ViewObjectTransform {
            get { return ViewObject != null ? ViewObject.Transform : null; }
        }
        
        [CanBeNull]
        public Transform BubbleNode {
            get { return ViewObject != null ? ViewObject.BubbleNode : null; }
        }
        
        [NonSerialized]
        public EntitiesController Controller;

        /// <summary>
        /// Needs Controller to be set, which Create does before registering the entity.
        /// </summary>
        public Player Player {
            get {
                return Controller.Player;
            }
        }

        private EntityBase parent;
        
        public EntityBase Parent {
            get {
                return parent;
            }
            // Setting the parent reparents an existing view at once.
            set {
                parent = value;
                ViewObjectUpdateParent();
            }
        }

        public JsonObject JSONData { get; set; }
        public EntitiesController.EntityDefault Defaults { get; set; }
        private EntityState m_currentEntityState;

        public virtual EntityData EntityData { get { return _mEntityData; } }
        public EntityData EntityDataActual { get { return _mEntityData; } }

        public EntityState CurrentEntityState {
            get { return m_currentEntityState; }
            // The setter always runs the whole StateChange chain, even for the current value;
            // ViewObjectCreate relies on that to replay state to a fresh view.
            set { StateChange(value); }
        }

        public event Action<EntityBase, EntityState> OnStateChangedEvent;

        public void StateChange(EntityState _newState) {
            // A subclass may replace the requested state here; components and listeners only see
            // the returned value.
            _newState = OnStateChanged(_newState);

            foreach (iComponentData _componentData in componentData) {
                // Components are told before the field is stored, so a component reading
                // CurrentEntityState in its callback still sees the old state.
                _componentData.OnStateChanged((byte)_newState);
            }

            m_currentEntityState = _newState;
            OnAfterStateChanged(_newState);
            if (OnStateChangedEvent != null) {
                OnStateChangedEvent(this, m_currentEntityState);
            }
        }

        public void StateChange(iComponentData _sender, EntityState _newState) {
            // The sender is not used; this behaves like setting CurrentEntityState.
            CurrentEntityState = _newState;
        }

        public void StateReset(iComponentData _sender) {
            // Resets to state 0.
            StateChange(_sender, 0);
        }

        protected virtual EntityState OnStateChanged(EntityState _newState) {
            return _newState;
        }
        
        protected virtual void OnAfterStateChanged(EntityState _newState) {}

        protected virtual void OnLevelChanged(EntityLevelData _levelData) { }

        protected virtual void Init() { }
        public virtual void Start() { }

        public virtual void OnBuilt() { }

        /// <summary>
        /// Builds and registers an entity from data. Returns null for null data, uses ID 0 when
        /// none is given and the active player's controller when none is passed.
        /// </summary>
        public static EntityBase Create(EntityData _data, Vector3 _position, ushort? _id = null, [CanBeNull] EntitiesController _controller = null) {
            if (_data == null) {
                return null;
            }

            EntityBase _base = (EntityBase)CreateInstance(_data.GetBehaviour());
            
            _base._mEntityData = _data;
            _base.ID = _id == null ? (ushort)0 : _id.Value;

            if (_controller == null) {
                _controller = Player.Active.Entities;
            }

            // _position arrives in world space and is stored in controller-local space: with the
            // controller at (10,0,0) and no rotation or scale, world (12,0,5) becomes local
            // (2,0,5).
            var _worldMatrix = _controller.Transform.worldToLocalMatrix;
            _position = _worldMatrix.MultiplyPoint3x4(_position);
            
            _base.ViewObjectPosition = _position;

            var _components = _data.ComponentList();
            
            _base.components = _components;
            _base.componentData = new List<iComponentData>(_components.Count);
            // One data object per component, in the same order as the components list.
            foreach (iComponent _component in _components) {
                _base.componentData.Add(_component.MakeData(_base));
            }

            // Controller is set before AddEntity so that Player and Controller work during
            // registration.
            _base.Controller = _controller;
            _controller.AddEntity(_base);

            // Stored editor JSON for this ID overwrites serialized fields after the component data
            // exists but before Init runs.
            string _dataJson = EntitiesController.GetSerializedJSON(_base.ID);
            if (!string.IsNullOrEmpty(_dataJson)) {
                _base.EditorDeserialize(_dataJson);
            }

            _base.Init();
            // Init runs before the controller is asked to start the entity, and OnEntityCreate
            // fires last, on a fully set-up instance.
            _controller.RegisterStart(_base);
            
            if (OnEntityCreate != null) {
                OnEntityCreate(_base);
            }

            return _base;
        }

        /// <summary>
        /// Loads an entity from saved JSON. An existing entity with the same "eId" is reused and
        /// moved; otherwise one is built from the "sId" database entry.
        /// </summary>
        public static EntityBase Create(JsonObject _data, [NotNull] EntitiesController _controller) {
            ushort _eID = JSONHelper.Get<ushort>(_data, "eId");

            EntityBase _base = _controller.GetEntityByID(_eID);

            Vector3 _currentPosition;
            if (_base != null) {
                _currentPosition = _base.ViewObjectPosition;
            } else {
                _currentPosition = Vector3.zero;
            }

            // x and z fall back to the current position and y is never read, so a new entity gets
            // y 0 and an existing one keeps its height.
            Vector3 _position = new Vector3(JSONHelper.Get<float>(_data, "x", _currentPosition.x),
                _currentPosition.y, JSONHelper.Get<float>(_data, "z", _currentPosition.z));
            
            if (_base == null) {
                int _curentEntity = JSONHelper.Get<int>(_data, "sId", -1);

                // A missing "sId" gives -1; if the database yields null for the id, nothing is
                // created and null is returned.
                EntityData _entityData = EntityDatabase.instance[_curentEntity];
                
                if (_entityData == null) {
                    return null;
                }

                // The position is controller-local, so it is turned back into world space because
                // Create converts it to local again.
                _base = Create(_entityData, _controller.Transform.TransformPoint(_position), _eID, _controller);
            }
            else {
                _base.ViewObjectPosition = _position;
            }

            _base.JSONData = _data;
            _base.Deserialize(_data);
            
            return _base;
        }

        public virtual void Destroy(bool _isClearing = false, bool _removeViewObject = true) {
            // Unity's overloaded equality makes a destroyed object equal null, so a second Destroy
            // only logs an error.
            if (this == null) {
                Debug.LogError("Trying to destroy already destroyed object");
                return;
            }
            
            // Order: leave the controller, fire the instance event then the static event, deal
            // with the view, destroy component data, then the object itself.
            Controller.RemoveEntity(this, _isClearing);

            if (OnThisEntityDestroy != null) {
                OnThisEntityDestroy(_isClearing);
            }
            
            if (OnEntityDestroy != null) {
                OnEntityDestroy(this, _isClearing);
            }
            
            if (_removeViewObject) {
                ViewObjectDestroy();
            }
            else if (ViewObject != null) {
                foreach (var _componentData in componentData) {
                    _componentData.OnViewDisable();
                }

                ViewObject.Entity = null;
            }

            foreach (var _componentData in componentData) {
                _componentData.Destroy();
            }

            DestroyObject(this);
        }

        public virtual void BeforeSerialize() {}

        public virtual JsonObject Serialize() {
            // Short keys: "eId" ID, "sId" data id, "x"/"z" position, "st" state, "cm" component
            // data.
            var _position = ViewObjectPosition;

            JsonObject _result = new JsonObject {
                {"eId", ID},
            };

            // The data id is only written when the packed ID lacks the default flag.
            if (IsDefault == false) {
                _result["sId"] = EntityData.id;
            }

            // x and z are written only without defaults or when the position differs from the
            // default one; y is never written.
            if (Defaults == null || _position != Defaults.Position) {
                _result["x"] = _position.x;
                _result["z"] = _position.z;
            }

            if (CurrentEntityState != 0) {
                _result["st"] = (byte)CurrentEntityState;
            }

            JsonObject _components = null;
            // Only components that return a non-null object are stored, keyed by NameShort, and
            // "cm" is left out when none do.
            foreach (iComponentData _componentDatum in componentData) {
                JsonObject _JsonObject = _componentDatum.Serialize();
                if (_JsonObject != null) {
                    if (_components == null) {
                        _components = new JsonObject();
                    }
                    
                    _components[_componentDatum.NameShort()] = _JsonObject;
                }
            }

            if (_components != null) {
                _result["cm"] = _components;
            }
            
            // The result is cached in JSONData, as it is on load.
            JSONData = _result;
            
            return _result;
        }
        
        public virtual void Deserialize(JsonObject _data) {
            var _components = JSONHelper.Get<JsonObject>(_data, "cm");

            if (_components != null) {
                foreach (var _component in _components) {
                    var _JsonObject = (JsonObject)_component.Value;
                    // Each saved entry goes to the first component data with the same short name;
                    // entries without a match are ignored.
                    var _data1 = componentData.Find(t => {
                        return t.NameShort() == _component.Key;
                    });

                    if (_data1 != null) {
                        _data1.Deserialize(_JsonObject);
                    }
                }
            }

            // State is applied last, through the setter, so the full state-change chain runs after
            // the components have loaded.
            CurrentEntityState = (EntityState)JSONHelper.Get<byte>(_data, "st");
        }

        public virtual void AfterDeserialize(JsonObject _data) {
            
        }
        
        public EntityView ViewObjectCreate(Vector3 _position) {
            // The position is stored first, so a new view is built there; if a view already
            // exists, the setter moves it and that view is returned.
            ViewObjectPosition = _position;
            return ViewObjectCreate();
        }

        public EntityView ViewObjectCreate() {
            return ViewObjectCreate(EntityData);
        }

        protected bool IsInitializing { get; private set; }

        public EntityView ViewObjectCreate(EntityData _entity) {
            if (ViewObject != null) {
                return ViewObject;
            }

            return ViewObjectCreate(_entity, ViewObjectCreateBase(_entity));
        }

        /// <summary>
        /// Stage one: instantiate the prefab, make sure it has an EntityView, link view and entity
        /// both ways, activate it and parent it. Returns the existing view if there is one.
        /// </summary>
        private EntityView ViewObjectCreateBase(EntityData _entity) {
            if (ViewObject != null) {
                return ViewObject;
            }

            if (_entity == null) {
                Debug.LogError("EntityData is null! Cannot create object");
                return null;
            }
            
            IsInitializing = true;

            GameObject _prefab = ViewObjectInstantiate(_entity);

            if (_prefab == null) {
                return null;
            }
            _prefab.name = _entity.name;
            EntityView _view = _prefab.GetComponent<EntityView>();
            if (_view == null) {
                _view = _prefab.AddComponent<EntityView>();
            }

            // The local position is set before parenting; ViewObjectUpdateParent parents with
            // worldPositionStays false, so the value stays local to the new parent.
            _view.transform.localPosition = ViewObjectPosition;

            _view.Entity = this;
            this.ViewObject = _view;
            // Activation runs the view's Awake, which sets the Transform field that
            // ViewObjectUpdateParent uses, so this must come first.
            _prefab.SetActive(true);
            ViewObjectUpdateParent();

            IsInitializing = false;
            return _view;
        }

        /// <summary>
        /// Stage two: components, then each IEntityView in the hierarchy (this view included), then
        /// the subclass hook, and finally a replay of the current state.
        /// </summary>
        private EntityView ViewObjectCreate(EntityData _entity, EntityView _view) {
            EntityView _prefab = _view;
            if (_prefab == null) {
                IsInitializing = false;
                return null;
            }
            IsInitializing = true;
            
            foreach (var _Component in componentData) {
                _Component.OnViewEnable(ViewObject);
            }

            foreach (var _EntityView in _prefab.ViewInterfaces) {
                _EntityView.Init(this, _entity);
            }

            OnViewEnable();
            CurrentEntityState = CurrentEntityState;
            
            // Any of those callbacks may have destroyed the view, so it is checked before the
            // visibility events fire.
            if (ViewObject == null) {
                Debug.LogError("View Object " + name + " got deleted during initialization event.");
                return null;
            }
            
            if (OnThisEntityVisibility != null) {
                OnThisEntityVisibility(ViewObject, true);
            }
            
            if (OnEntityVisibility != null) {
                OnEntityVisibility(ViewObject, true);
            }
            IsInitializing = false;
            return ViewObject;
        }

        private void ViewObjectUpdateParent() {
            if (ViewObject == null) {
                return;
            }

            Transform _parent;
            
            if (parent != null) {
                if (parent.ViewObject != null) {
                    _parent = parent.ViewObject.ChildNode;
                }
                else {
                    // A parent without a view gets its base object built first so this view can go
                    // under its ChildNode; the parent's second stage runs after the attach, and
                    // building the parent's base parents it in turn up the chain.
                    EntityView _view = parent.ViewObjectCreateBase(parent.EntityData);
                    this.ViewObject.Transform.SetParent(_view.ChildNode, false);
                    
                    parent.ViewObjectCreate(parent.EntityData, _view);
                    return;
                }
            }
            else {
                // Entities without a parent sit directly under the controller's transform.
                _parent = Controller.Transform;
            }

            this.ViewObject.Transform.SetParent(_parent, false);
        }
        

        protected virtual GameObject ViewObjectInstantiate(EntityData _entity) {
            // The prefab is made inactive during Instantiate so the clone starts inactive and its
            // Awake waits for activation after the entity link is set; the prefab is then made
            // active again.
            _entity.prefab.SetActive(false);
            var _go = Instantiate(_entity.prefab);
            _entity.prefab.SetActive(true);
            return _go;
        }

        protected virtual void OnViewEnable() {
        }

        public void ViewObjectDestroy() {
            if (ViewObject == null) {
                return;
            }

            // The last local position is saved so that a later ViewObjectCreate restores it.
            ViewObjectPosition = ViewObject.Transform.localPosition;

            if (OnThisEntityVisibility != null) {
                OnThisEntityVisibility(ViewObject, false);
            }

            if (OnEntityVisibility != null) {
                OnEntityVisibility(ViewObject, false);
            }

            foreach (var _componentData in componentData) {
                _componentData.OnViewDisable();
            }

            OnViewDisable();
            // Callbacks above may already have destroyed the view, so it is checked again.
            if (ViewObject != null) {
                ViewObjectDestructor();
                ViewObject = null;
            }
        }

        protected virtual void ViewObjectDestructor() {
            UnityEngine.Object.Destroy(ViewObject.gameObject);
        }

        protected virtual void OnViewDisable() {
        }

        public T GetViewComponent<T>() where T : Component {
            // Both lookups return null while the entity has no view.
            if (ViewObject == null) {
                return null;
            }

            return ViewObject.GetComponent<T>();
        }

        public T GetViewComponentInChildren<T>() where T : Component {
            if (ViewObject == null) {
                return null;
            }

            return ViewObject.GetComponentInChildren<T>(true);
        }

        /// <summary>
        /// The next entity of the same category after this one (by ID, wrapping round), or null.
        /// With _producing only entities whose current job makes the item _itemId count.
        /// </summary>
        public EntityBase GetNextByCategory(bool _producing, int _itemId) {
            EntityBase first = null;
            EntityBase next = null;
            foreach (var _entity in Controller.GetEntities(EntityData.Category)) {
                if (_entity == this) {
                    continue;
                }
                if (_producing) {
                    var _jobs = _entity.GetData<ComponentJobQueueData>();
                    var _job = _jobs == null ? null : _jobs.GetCurrentJob();
                    if (_job == null || _job.ID != _itemId) {
                        continue;
                    }
                }
                // With IDs 3, 7 and 9 in the category and this at 7, next becomes 9; at 9 no ID is
                // larger, so first, 3, is returned.
                if (first == null || _entity.ID < first.ID) {
                    first = _entity;
                }
                if (_entity.ID > ID && (next == null || _entity.ID < next.ID)) {
                    next = _entity;
                }
            }
            return next ?? first;
        }
        
        /// <summary>
        /// componentData and components are filled together in Create, one data object per
        /// component in the same order.
        /// </summary>
        private List<iComponentData> componentData;
        private List<ScriptableObject> components;

        public List<iComponentData> GetData() {
            return componentData;
        }
        
        protected TComp GetComponent<TComp>() where TComp : ScriptableObject, iComponent {
            // First component of the requested type, or null.
            return components.Find(t => t is TComp) as TComp;
        }

        public TData GetData<TData>() where TData : class, iComponentData {
            return componentData.Find(t => t is TData) as TData;
        }

        public iComponentData GetData(Type _type) {
            // First data object whose type is the given type or derives from it.
            return componentData.Find(_type.IsInstanceOfType);
        }

        public TSettings GetSettings<TSettings>() where TSettings : class, iComponentSettings {
            // Finds the first component data whose settings object is of the requested type and
            // returns that settings object, or null.
            var _data = componentData.Find(t => t.GetSettings is TSettings);
            return (TSettings)(_data == null ? null : _data.GetSettings);
        }

        public void EditorDeserialize(string _json) {
            // Unity's JsonUtility overwrites this object's serialized fields from the JSON,
            // leaving fields not in it unchanged.
            JsonUtility.FromJsonOverwrite(_json, this);
        }
    }
}
