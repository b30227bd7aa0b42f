using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Designer values block: an entity's data only exposes the ComponentFilterSettings of its
    /// catalogue entry, the holder of the entry's filter data (key values, entry lists).
    /// </summary>
    public class ComponentFilter : ScriptableObject, iComponent {
        public iComponentData MakeData(EntityBase _entity) {
            var data = new ComponentDataBase<ComponentFilter, ComponentFilterSettings>();
            data.Init(this, _entity);
            return data;
        }

        public void Init() { }

        public void Update() { }

        public void ForceUpdate() { }
    }
}
