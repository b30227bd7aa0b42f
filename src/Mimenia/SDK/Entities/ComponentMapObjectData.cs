using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// An entity's place on the map. It owns the MapObject of the view, keeps the footprint,
    /// flip, drag and click settings while there is no view, and turns a tap into the selection
    /// chain: OnSelectFirst handlers may take the tap; otherwise the object is pumped,
    /// OnSelectSecond is raised and the entity's window opens.
    /// </summary>
    public class ComponentMapObjectData : ComponentDataBase<ComponentMapObject, ComponentMapObjectSettings> {
        private struct ClickableEntry {
            public UnityEngine.Object Key;
            public bool Value;
            public int Priority;
        }

        /// <summary>
        /// Tap handlers, called in order with "is this the local player's own map"; the first one
        /// returning true takes the tap and ends the selection.
        /// </summary>
        public event Func<bool, bool> OnSelectFirst;
        /// <summary>
        /// Raised when a tap was not taken by OnSelectFirst, with the same flag.
        /// </summary>
        public event Action<bool> OnSelectSecond;

        public MapObject mapObject { get; private set; }

        /// <summary>
        /// A tap moves the camera to the object.
        /// </summary>
        public bool FocusOnTap { get; set; }

        private bool? flipped;
        private bool isDraggable = true;
        private bool? isDynamic;
        private MapObject.Type? objectType;
        private Vector3? mapSize;
        private readonly List<ClickableEntry> clickable = new List<ClickableEntry>();

        #region Settings with runtime overrides

        public MapObject.Type ObjectType {
            get { return objectType ?? (Settings != null ? Settings.ObjectType : MapObject.Type.Normal); }
            set { objectType = value; }
        }

        public MapObject.AreaType AreaMethod {
            get { return Settings != null ? Settings.AreaMethod : MapObject.AreaType.Normal; }
        }

        public bool UseSafety {
            get { return Settings != null && Settings.UseSafety; }
        }

        public bool Storeable {
            get { return Settings != null && Settings.Storeable; }
        }

        public bool IsDynamic {
            get { return isDynamic ?? (Settings != null && Settings.IsDynamic); }
            set { isDynamic = value; }
        }

        public bool IsDraggable {
            get { return isDraggable; }
            set {
                isDraggable = value;
                if (mapObject != null) {
                    mapObject.Draggable = value;
                }
            }
        }

        /// <summary>
        /// Footprint in cells; a flipped object has x and z swapped. Setting it replaces the
        /// designer size (and the flip no longer swaps it).
        /// </summary>
        public Vector3 MapSize {
            get {
                if (mapSize.HasValue) {
                    return mapSize.Value;
                }
                Vector3 size = Settings != null ? Settings.Size : Vector3.one;
                return IsFlipped ? new Vector3(size.z, size.y, size.x) : size;
            }
            set { mapSize = value; }
        }

        #endregion

        #region Flip

        /// <summary>
        /// Until set, a preset keeps the flip it was placed with.
        /// </summary>
        public bool IsFlipped {
            get { return flipped ?? DefaultFlipped(); }
            set { SetFlipped(value, true); }
        }

        public void SetFlipped(bool _isFlipped, bool _applyToMap) {
            flipped = _isFlipped;
            if (mapObject != null) {
                mapObject.SetFlipped(_isFlipped, _applyToMap);
            }
        }

        private bool DefaultFlipped() {
            return Entity != null && Entity.Defaults != null && Entity.Defaults.IsFlipped;
        }

        #endregion

        #region Clickable

        /// <summary>
        /// Clickable unless some owner says otherwise: the entry with the highest priority decides,
        /// the latest one among equal priorities.
        /// </summary>
        public bool IsClickable {
            get {
                if (clickable.Count == 0) {
                    return true;
                }
                ClickableEntry best = clickable[0];
                foreach (var entry in clickable) {
                    if (entry.Priority >= best.Priority) {
                        best = entry;
                    }
                }
                return best.Value;
            }
        }

        /// <summary>
        /// Sets the owner's say on clickability; an owner has one entry, replaced on each call.
        /// </summary>
        public void IsClickableSet(UnityEngine.Object _key, bool _value = true, int _priority = 0) {
            clickable.RemoveAll(e => e.Key == _key);
            clickable.Add(new ClickableEntry { Key = _key, Value = _value, Priority = _priority });
            ApplyClickable();
        }

        public void IsClickableReset(UnityEngine.Object _key) {
            if (clickable.RemoveAll(e => e.Key == _key) > 0) {
                ApplyClickable();
            }
        }

        private void ApplyClickable() {
            if (mapObject != null) {
                mapObject.IsClickable = IsClickable;
            }
        }

        #endregion

        #region Selection

        /// <summary>
        /// The tap chain. The map's select hook comes first (in drag mode it takes every tap).
        /// </summary>
        public void OnObjectSelect() {
            if (Entity == null) {
                return;
            }
            if (mapObject != null && MapObject.onMapObjectSelect != null && !MapObject.onMapObjectSelect(mapObject)) {
                return;
            }

            bool isCurrent = Entity.Player != null && Entity.Player.IsCurrent();
            if (OnSelectFirst != null) {
                foreach (Func<bool, bool> handler in OnSelectFirst.GetInvocationList()) {
                    if (handler(isCurrent)) {
                        return;
                    }
                    // A handler may have destroyed the entity.
                    if (Entity == null) {
                        return;
                    }
                }
            }

            Pump();
            if (FocusOnTap && GameCamera.instance != null && Entity.ViewObjectTransform != null) {
                GameCamera.instance.ShowObject(Entity.ViewObjectTransform);
            }

            OnSelectSecond.Execute(isCurrent);

            if (isCurrent && Settings != null && Settings.Window != null) {
                Type windowType = (Type)Settings.Window;
                if (windowType != null && GUIManager.Instance != null) {
                    var window = GUIManager.Instance.GetWindow(windowType);
                    if (window != null) {
                        window.Open(Entity);
                    }
                }
            }
        }

        public void Pump() {
            if (mapObject != null) {
                mapObject.Pump();
            }
        }

        /// <summary>
        /// The local position units walk to before entering the object.
        /// </summary>
        public Vector3 PreEntrancePosition() {
            Vector3 offset = Settings != null ? Settings.PreEntrancePosition : Vector3.zero;
            if (IsFlipped) {
                offset = new Vector3(offset.z, offset.y, offset.x);
            }
            return Entity.ViewObjectPosition + offset;
        }

        #endregion

        #region View

        public override void OnViewEnable(EntityView _viewObject) {
            mapObject = _viewObject.GetComponent<MapObject>();
            if (mapObject == null) {
                mapObject = _viewObject.gameObject.AddComponent<MapObject>();
            }
            mapObject.data = this;
            if (!isDraggable) {
                mapObject.Draggable = false;
            }
            mapObject.SetFlipped(IsFlipped, false);
            mapObject.IsClickable = IsClickable;
            mapObject.Init();
        }

        public override void OnViewDisable() {
            mapObject = null;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Only a flip that differs from the preset's is saved.
        /// </summary>
        public override JsonObject Serialize() {
            if (!flipped.HasValue || flipped.Value == DefaultFlipped()) {
                return null;
            }
            return new JsonObject {
                {"f", flipped.Value},
            };
        }

        public override void Deserialize(JsonObject _data) {
            if (_data != null && _data.ContainsKey("f")) {
                SetFlipped(JSONHelper.Get(_data, "f", false), false);
            }
        }

        #endregion
    }
}
