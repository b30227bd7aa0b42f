using System.Text;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Base of a component's per-entity data. TComp is the shared component that made it, TSet the
    /// settings type it reads from the entity's catalogue entry. Used as it is by components whose
    /// data only exposes the settings.
    /// </summary>
    public class ComponentDataBase<TComp, TSet> : iComponentData
        where TComp : ScriptableObject, iComponent
        where TSet : ScriptableObject, iComponentSettings {

        /// <summary>
        /// The save key: the capitals of the component's type name after "Component", lowercase,
        /// so ComponentJobQueue gives "jq" and ComponentMapObject gives "mo".
        /// </summary>
        private static readonly string nameShort = MakeNameShort(typeof(TComp).Name);

        public TComp Owner { get; private set; }
        public EntityBase Entity { get; private set; }

        /// <summary>
        /// False once Destroy ran; the owning component then drops this entry.
        /// </summary>
        internal bool IsAlive { get; private set; }

        /// <summary>
        /// What an entry without settings of this type gets: the settings' defaults.
        /// </summary>
        private static TSet defaults;

        /// <summary>
        /// The settings of the entity's EntityData, read on each use, so an entity that stands in
        /// for another (a builder) gets the settings of the entry it stands in for, also once that
        /// entry is known only after loading. An entry without them gets the defaults.
        /// </summary>
        public TSet Settings {
            get {
                TSet settings = Entity != null && Entity.EntityData != null ? Entity.EntityData.GetSettings<TSet>() : null;
                if (settings != null) {
                    return settings;
                }
                if (defaults == null) {
                    defaults = (TSet)ScriptableObject.CreateInstance(typeof(TSet));
                }
                return defaults;
            }
        }

        public iComponentSettings GetSettings {
            get { return Settings; }
        }

        /// <summary>
        /// Binds the data to its component and entity, then runs OnInit. Called once, from the
        /// component's MakeData.
        /// </summary>
        internal void Init(TComp _owner, EntityBase _entity) {
            Owner = _owner;
            Entity = _entity;
            IsAlive = true;
            OnInit();
        }

        protected virtual void OnInit() { }

        public virtual void UpdateSecond(float _delta) { }

        public virtual void OnStateChanged(byte _state) { }

        public virtual JsonObject Serialize() {
            return null;
        }

        public virtual void Deserialize(JsonObject _data) { }

        public string NameShort() {
            return nameShort;
        }

        public virtual void OnViewEnable(EntityView _viewObject) { }

        public virtual void OnViewDisable() { }

        public virtual void Destroy() {
            IsAlive = false;
        }

        private static string MakeNameShort(string _typeName) {
            const string prefix = "Component";
            if (_typeName.StartsWith(prefix) && _typeName.Length > prefix.Length) {
                _typeName = _typeName.Substring(prefix.Length);
            }

            var result = new StringBuilder();
            foreach (char c in _typeName) {
                if (char.IsUpper(c)) {
                    result.Append(char.ToLowerInvariant(c));
                }
            }

            return result.Length > 0 ? result.ToString() : _typeName.ToLowerInvariant();
        }
    }
}
